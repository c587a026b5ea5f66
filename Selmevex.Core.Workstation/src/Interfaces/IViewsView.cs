using System.Windows.Threading;

namespace Selmevex.Core.Workstation.Interfaces
{
    /// <summary>
    /// The Views panel: it shows the view model it is given, on its dispatcher's thread.
    /// </summary>
    public interface IViewsView
    {
        Dispatcher Dispatcher { get; }
        ViewsViewModel ViewModel { get; set; }
    }
}
