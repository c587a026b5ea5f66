using Selmevex.Core.Component.UI.Implementation.DataObjects.Selection;
using Selmevex.Core.Component.UI.Interfaces.DataObjects;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Workstation.Controllers
{
    /// <summary>
    /// Base of the controllers of the transformation inspector's tabs: the application's hold on
    /// the project, the script of shared variables and commands, and the selection, read against
    /// the current product and recipe.
    /// </summary>
    public abstract class TransformationInspectorTabController
    {
        protected readonly ICadBaseController appController;
        protected readonly IScriptDocument commandContainer;
        private readonly IBasicSelection selection;

        protected TransformationInspectorTabController(IBasicSelection selection, ICadBaseController appController, IScriptDocument commandContainer)
        {
            this.selection = selection;
            this.appController = appController;
            this.commandContainer = commandContainer;
        }

        /// <summary>
        /// The kind of recipe action the tab works on.
        /// </summary>
        public abstract ECadCommandType TabCommandType { get; }

        protected IBasicSelection Selection => selection;

        protected ICadProduct Product => appController.CadProduct;

        /// <summary>
        /// The selection read against the current product and recipe.
        /// </summary>
        protected IRichSelection CurrentSelection => new RichSelection(selection, Product, appController.CadScriptDocument);
    }
}
