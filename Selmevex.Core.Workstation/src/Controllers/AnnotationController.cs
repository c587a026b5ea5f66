using System.ComponentModel;
using Selmevex.Core.Component.UI.Implementation.CommonControls;
using Selmevex.Core.Component.UI.Interfaces.DataObjects;
using Selmevex.Core.Framework.Applications;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Workstation.Controllers
{
    /// <summary>
    /// The annotation tools: they start placing a text box or an arrow in the 3D view (the view
    /// then tells the window where it was put), and give the 3D view the text height of new
    /// annotations. Annotations can be placed while the project's document has parts and the 3D
    /// view shows the document or a view, not an animation frame, which keeps its own scene.
    /// </summary>
    public class AnnotationController
    {
        private readonly IScriptDocument stateTable;
        private readonly AnnotationToolViewModel viewModel;
        private readonly ICadBaseController appController;
        private readonly ViewSelection viewSelection;

        public AnnotationController(IScriptDocument stateTable, AnnotationToolViewModel viewModel, IBasicSelection selection, ICadBaseController appController, ViewSelection viewSelection)
        {
            this.stateTable = stateTable;
            this.viewModel = viewModel;
            this.appController = appController;
            this.viewSelection = viewSelection;
            viewModel.PlaceOverlayTextBoxCommand = new DumbCommand(() =>
            {
                if (viewModel.CanPlace)
                    Renderer?.Renderer?.StartOverlayTextBoxPlacement();
            });
            viewModel.PlaceArrowCommand = new DumbCommand(() =>
            {
                if (viewModel.CanPlace)
                    Renderer?.Renderer?.StartArrowCharmPlacement();
            });
            viewModel.PropertyChanged += ViewModel_PropertyChanged;
            viewSelection.PropertyChanged += (sender, e) => UpdateCanPlace();
            appController.BrokeredEvent += (sender, e) =>
            {
                if (e.EventType == BrokeredEventType.NewDocument || e.EventType == BrokeredEventType.ProjectLoad || e.EventType == BrokeredEventType.ModelLoad)
                    UpdateCanPlace();
            };
            UpdateCanPlace();
        }

        private ICoreRenderer Renderer => stateTable.GetVariable(VariableNames.RenderView) as ICoreRenderer;

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(AnnotationToolViewModel.TextHeight) && Renderer != null)
                Renderer.AnnotationTextHeight = viewModel.TextHeight;
        }

        private void UpdateCanPlace() =>
            viewModel.CanPlace = (appController.CadProduct?.PartCount ?? 0) > 0 && viewSelection.AnimationFrameContainedViewId == ViewId.InvalidId;
    }
}
