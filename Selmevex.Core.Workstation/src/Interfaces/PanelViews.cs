namespace Selmevex.Core.Workstation.Interfaces
{
    /// <summary>
    /// The Find panel: it shows the view model it is given.
    /// </summary>
    public interface IFindView
    {
        FindViewModel ViewModel { get; set; }
    }

    /// <summary>
    /// A view of the recipe's queries (the Queries and View Queries panels, the query inspector):
    /// it shows the view model it is given.
    /// </summary>
    public interface IQueryView
    {
        QueryViewModel ViewModel { get; set; }
    }

    /// <summary>
    /// The Workspace panel: it shows the view model it is given.
    /// </summary>
    public interface IWorkspaceView
    {
        WorkspaceViewModel ViewModel { get; set; }
    }
}
