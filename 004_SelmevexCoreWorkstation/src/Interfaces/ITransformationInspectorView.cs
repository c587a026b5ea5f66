namespace Selmevex.Core.Workstation.Interfaces
{
    /// <summary>
    /// The transformation inspector panel, whose tabs show the view models their controllers
    /// give it.
    /// </summary>
    public interface ITransformationInspectorView
    {
        InspectionPlanningViewModel InspectionPlanningViewModel { get; set; }
        ProcessPlanningViewModel ProcessPlanningViewModel { get; set; }
    }
}
