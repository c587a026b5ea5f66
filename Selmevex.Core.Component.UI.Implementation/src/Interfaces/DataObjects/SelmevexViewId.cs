using System;

namespace Selmevex.Core.Component.UI.Interfaces.DataObjects
{
    /// <summary>
    /// Identifies a view panel of the Workstation, such as the 3D view.
    /// </summary>
    public class SelmevexViewId
    {
        public SelmevexViewId(Guid id, string name)
        {
            Id = id;
            Name = name;
        }

        public Guid Id { get; }
        public string Name { get; }
    }
}
