namespace Selmevex.Core.Workstation
{
    /// <summary>
    /// A view query of the recipe that a view can use. Two items are the same query when they
    /// have the same id, whatever their names.
    /// </summary>
    public class AvailableViewQueryItem : PropertyChangedNotifier
    {
        private string name;

        public AvailableViewQueryItem(int id, string name)
        {
            Id = id;
            this.name = name;
        }

        public int Id { get; }

        public string Name
        {
            get => name;
            set => Set(ref name, value);
        }

        public override bool Equals(object obj) => obj is AvailableViewQueryItem other && other.Id == Id;

        public override int GetHashCode() => Id.GetHashCode();
    }
}
