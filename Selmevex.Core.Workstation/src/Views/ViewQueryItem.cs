namespace Selmevex.Core.Workstation
{
    /// <summary>
    /// A query a view uses, with the opacity of what it finds; the query is picked among the
    /// view model's available view queries.
    /// </summary>
    public class ViewQueryItem : PropertyChangedNotifier
    {
        private AvailableViewQueryItem selectedQuery;
        private int opacityPercent;

        public ViewQueryItem(ViewsViewModel viewModel, ViewItem parent)
        {
            ViewModel = viewModel;
            Parent = parent;
        }

        public ViewsViewModel ViewModel { get; }

        public ViewItem Parent { get; }

        public AvailableViewQueryItem SelectedQuery
        {
            get => selectedQuery;
            set => Set(ref selectedQuery, value);
        }

        public int OpacityPercent
        {
            get => opacityPercent;
            set => Set(ref opacityPercent, value);
        }
    }
}
