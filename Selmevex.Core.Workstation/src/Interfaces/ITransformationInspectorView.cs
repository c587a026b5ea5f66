namespace Selmevex.Core.Workstation.Interfaces
{
    /// <summary>
    /// The transformation inspector panel: a tab for each kind of recipe action, the one shown
    /// named by its command (ActiveCommandName, such as "QueryCmd"); its tabs show the view
    /// models their controllers give it.
    /// </summary>
    public interface ITransformationInspectorView
    {
        string ActiveCommandName { get; set; }
        IQueryView QueryView { get; }
        ReorganizeToolViewModel ReorganizeToolViewModel { get; set; }
        ReorganizeToolViewModel SimplifyToolViewModel { get; set; }
        InspectionPlanningViewModel InspectionPlanningViewModel { get; set; }
        ProcessPlanningViewModel ProcessPlanningViewModel { get; set; }
    }
}
