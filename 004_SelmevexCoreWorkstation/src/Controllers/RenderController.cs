using System;
using System.ComponentModel;
using Selmevex.Core.Component.UI.Implementation.CommonControls;
using Selmevex.Core.Component.UI.Interfaces.DataObjects;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Workstation.Controllers
{
    /// <summary>
    /// The controller of the 3D view (MvcView). When the user changes the camera, the placements
    /// or what is shown in the 3D view, the 3D view becomes what was chosen last
    /// ("ViewSelection": Viewport), so the view or frame chosen before counts as changed; this
    /// is held while a controller shows a view or frame itself (DisableViewSelectionUpdate).
    /// </summary>
    public class RenderController
    {
        private readonly ICadBaseController appController;
        private int viewSelectionUpdatesHeld;

        public RenderController(ICoreRenderer mvcView, ICadBaseController appController)
        {
            MvcView = mvcView;
            this.appController = appController;
            mvcView.PropertyChanged += MvcView_PropertyChanged;
            mvcView.PlacementDirty += (sender, e) => ViewChangedByUser();
            mvcView.EntityVisibilityChanged += (sender, e) =>
            {
                if (!e.ChangingView)
                    ViewChangedByUser();
            };
        }

        public ICoreRenderer MvcView { get; }

        public void DisableViewSelectionUpdate() => viewSelectionUpdatesHeld++;

        public void EnableViewSelectionUpdate() => viewSelectionUpdatesHeld--;

        private void MvcView_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ICoreRenderer.CameraSettings))
                ViewChangedByUser();
        }

        private void ViewChangedByUser()
        {
            if (viewSelectionUpdatesHeld > 0 || MvcView.ChangingView)
                return;
            if (appController.CommandContainer.GetVariable(VariableNames.ViewSelection) is ViewSelection viewSelection)
                viewSelection.LatestSelectionType = ViewSelection.SelectionType.Viewport;
        }
    }
}
