using SolidWorks.Interop.sldworks;

namespace Selmevex.Core.Solidworks.Addin
{
    /// <summary>
    /// Follows one document for the add-in; AssemblyEventHandler adds the assembly events.
    /// </summary>
    public class DocumentEventHandler
    {
        protected readonly ModelDoc2 document;
        protected readonly QuasaRix userAddin;

        public DocumentEventHandler(ModelDoc2 modDoc, QuasaRix addin)
        {
            document = modDoc;
            userAddin = addin;
        }

        /// <summary>
        /// The add-in reads the selection when it publishes, so nothing is kept here.
        /// </summary>
        protected void HandleUserSelectionPostNotify()
        {
        }

        /// <summary>
        /// Stops following the document: its events are unhooked and it leaves the add-in's table.
        /// </summary>
        protected void OnDetachEventHandlers()
        {
            userAddin.DetachModelDocEventHandler(document);
        }
    }
}
