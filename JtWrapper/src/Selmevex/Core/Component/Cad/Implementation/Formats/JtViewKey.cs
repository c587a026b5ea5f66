namespace Selmevex.Core.Component.Cad.Implementation.Formats {
    /// <summary>
    /// Identifies a PMI model view of an import: the JT id of the node that owns it and its view id.
    /// </summary>
    public class JtViewKey {
        public string componentId;
        public string viewId;

        public unsafe JtViewKey(JtkUnitHierarchy* jtComponent, string viewId) {
            componentId = JtOpen.GetJtkId((JtkHierarchy*)jtComponent);
            this.viewId = viewId;
        }

        public override bool Equals(object obj) {
            return obj is JtViewKey other && other.componentId == componentId && other.viewId == viewId;
        }

        public override int GetHashCode() {
            return componentId.GetHashCode() ^ (viewId ?? "").GetHashCode();
        }

        public override string ToString() {
            return componentId + " " + viewId;
        }
    }
}
