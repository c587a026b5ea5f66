/*
 * Handles an assembly document's events for the add-in. When a component's model becomes resolved
 * or fully resolved, it asks the add-in to attach a document event handler to that model, unless
 * the add-in already tracks that model. The notify entry points all lead to ComponentStateChange.
 * Display-state and visual-property changes fetch the component's model and treat it as resolved.
 * OnDestroy detaches this handler's events.
 */
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace Selmevex.Core.Solidworks.Addin
{
    public class AssemblyEventHandler : DocumentEventHandler
    {
        private readonly AssemblyDoc doc;

        /// <summary>
        /// The base constructor runs first and sets document. The cast then throws
        /// InvalidCastException if the model is not an assembly.
        /// </summary>
        public AssemblyEventHandler(ModelDoc2 modDoc, QuasaRix addin) : base(modDoc, addin) { doc = (AssemblyDoc)document; }

        #region Event Handler Methods
        /// <summary>
        /// Each handler returns 0 to the event source once its work is done.
        /// </summary>
        public int OnUserSelectionPostNotify()
        {
            HandleUserSelectionPostNotify();
            return 0;
        }

        public int OnDestroy(int destroyType)
        {
            OnDetachEventHandlers();
            return 0;
        }

        public int OnNewSelection()
        {
            return 0;
        }

        /// <summary>
        /// The explicit cast throws when componentModel is a non-null object that is not a
        /// ModelDoc2; a null input stays null. Only the two resolved states attach a handler, and
        /// every other suppression state falls through and returns 0.
        /// </summary>
        protected int ComponentStateChange(object componentModel, short newCompState)
        {
            var modeldoc = (ModelDoc2) componentModel;
            switch ((swComponentSuppressionState_e)newCompState)
            {
                case swComponentSuppressionState_e.swComponentFullyResolved:
                {
                    // The non-short-circuit '&' still calls HasOpenDoc when modeldoc is null. The
                    // HasOpenDoc check keeps a second handler from being attached to a document
                    // that is already followed.
                    if ((modeldoc != null) & !userAddin.HasOpenDoc(modeldoc))
                    {
                        userAddin.AttachModelDocEventHandler(modeldoc);
                    }
                }
                    break;
                case swComponentSuppressionState_e.swComponentResolved:
                {
                    if ((modeldoc != null) & !userAddin.HasOpenDoc(modeldoc))
                    {
                        userAddin.AttachModelDocEventHandler(modeldoc);
                    }
                }
                    break;
            }
            return 0;
        }

        /// <summary>
        /// Used by the display and visual-property handlers, which have no suppression state to
        /// pass, so the model is always handled as resolved.
        /// </summary>
        protected int ComponentStateChange(object componentModel)
        {
            ComponentStateChange(componentModel, (short)swComponentSuppressionState_e.swComponentResolved);
            return 0;
        }

        public int ComponentStateChangeNotify2(object componentModel, string CompName, short oldCompState, short newCompState)
        {
            return ComponentStateChange(componentModel, newCompState);
        }

        private int ComponentStateChangeNotify(object componentModel, short oldCompState, short newCompState)
        {
            return ComponentStateChange(componentModel, newCompState);
        }

        private int ComponentDisplayStateChangeNotify(object swObject)
        {
            // The sender is cast to Component2, and that component's model document is passed on
            // to ComponentStateChange.
            ModelDoc2 modDoc = (ModelDoc2)((Component2)swObject).GetModelDoc();
            return ComponentStateChange(modDoc);
        }

        private int ComponentVisualPropertiesChangeNotify(object swObject)
        {
            ModelDoc2 modDoc = (ModelDoc2)((Component2)swObject).GetModelDoc();
            return ComponentStateChange(modDoc);
        }
        #endregion
    }
}
