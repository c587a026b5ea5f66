using System;
using Selmevex.Core.Framework.Applications;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Documents.Script;

namespace Selmevex.Core.Component.UI.Interfaces.DataObjects
{
    /// <summary>
    /// The application's hold on the project as the panels' controllers use it: the recipe, the
    /// CAD document it runs on, the table of shared variables and commands, and the events the
    /// modules pass on to each other.
    /// </summary>
    public interface ICadBaseController
    {
        event EventHandler<BrokeredEventArgs> BrokeredEvent;

        ICadDocument CadDocument { get; }
        ICadProduct CadProduct { get; }
        ICadScriptDocument CadScriptDocument { get; }

        /// <summary>
        /// The shared variables and the UI commands bound to them.
        /// </summary>
        IScriptDocument CommandContainer { get; }

        void SetVariableInCommandContainer<T>(string variableName, T value);
    }
}
