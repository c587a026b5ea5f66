using System.Collections.Generic;
using Selmevex.Core.Framework.Documents;

namespace Selmevex.Core.Component.Cad.Implementation.Formats {
    /// <summary>
    /// A PMI model view of an import: the view made of it, and the GD&amp;T and transform ids it
    /// lists, with their types at the same index.
    /// </summary>
    public class ViewInstance {
        public INamedView view;
        public string viewId;
        public int selmevexComponentId;
        public List<string> gdtIds = new List<string>();
        public List<int> gdtTypes = new List<int>();
    }
}
