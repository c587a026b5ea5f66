using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Selmevex.Core.Framework.Licensing;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swpublished;

namespace Selmevex.Core.Solidworks.Addin
{
    /// <summary>
    /// The add-in the CAD host loads. It starts only with its licence, follows the host's active
    /// document, and keeps one event handler for each document it follows.
    /// </summary>
    [ComVisible(true)]
    [Guid("5b1f7c3e-8a42-4d6e-9c1a-2e7d94f0b813")]
    public class QuasaRix : ISwAddin
    {
        private readonly Dictionary<ModelDoc2, DocumentEventHandler> openDocs = new Dictionary<ModelDoc2, DocumentEventHandler>();
        private SldWorks iSwApp;

        public bool ConnectToSW(object ThisSW, int Cookie)
        {
            if (!CoreLicenseManager.IsSolidworkAddinEnabled())
            {
                Console.WriteLine("Core SolidWorks Add-in license could not be obtained.");
                return false;
            }
            AttachToHost(ThisSW);
            return true;
        }

        /// <summary>
        /// What connecting does behind the licence check: keeps the host and follows its active
        /// document, now and each time another becomes active.
        /// </summary>
        public void AttachToHost(object ThisSW)
        {
            iSwApp = (SldWorks)ThisSW;
            iSwApp.ActiveDocChangeNotify += OnDocChange;
            OnDocChange();
        }

        private int OnDocChange()
        {
            var modelDoc = (ModelDoc2)iSwApp.ActiveDoc;
            if (modelDoc != null && !HasOpenDoc(modelDoc))
            {
                AttachModelDocEventHandler(modelDoc);
            }
            return 0;
        }

        public bool DisconnectFromSW()
        {
            if (iSwApp != null)
            {
                iSwApp.ActiveDocChangeNotify -= OnDocChange;
                iSwApp = null;
            }
            foreach (var modelDoc in openDocs.Keys.ToList())
            {
                DetachModelDocEventHandler(modelDoc);
            }
            return true;
        }

        /// <summary>
        /// An assembly gets an AssemblyEventHandler hooked to its events, any other document a plain
        /// DocumentEventHandler. Callers check HasOpenDoc first; a document is followed once.
        /// </summary>
        public void AttachModelDocEventHandler(ModelDoc2 modelDoc)
        {
            if (modelDoc is AssemblyDoc assembly)
            {
                var handler = new AssemblyEventHandler(modelDoc, this);
                assembly.UserSelectionPostNotify += handler.OnUserSelectionPostNotify;
                assembly.NewSelectionNotify += handler.OnNewSelection;
                assembly.DestroyNotify += handler.OnDestroy;
                assembly.ComponentStateChangeNotify2 += handler.ComponentStateChangeNotify2;
                openDocs.Add(modelDoc, handler);
            }
            else
            {
                openDocs.Add(modelDoc, new DocumentEventHandler(modelDoc, this));
            }
        }

        public void DetachModelDocEventHandler(ModelDoc2 modelDoc)
        {
            if (openDocs[modelDoc] is AssemblyEventHandler handler)
            {
                var assembly = (AssemblyDoc)modelDoc;
                assembly.UserSelectionPostNotify -= handler.OnUserSelectionPostNotify;
                assembly.NewSelectionNotify -= handler.OnNewSelection;
                assembly.DestroyNotify -= handler.OnDestroy;
                assembly.ComponentStateChangeNotify2 -= handler.ComponentStateChangeNotify2;
            }
            openDocs.Remove(modelDoc);
        }

        public bool HasOpenDoc(ModelDoc2 modelDoc)
        {
            return modelDoc != null && openDocs.ContainsKey(modelDoc);
        }
    }
}
