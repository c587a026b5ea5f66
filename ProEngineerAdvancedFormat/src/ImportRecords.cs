using Selmevex.Core.Framework.Documents;

namespace Selmevex.Core.Component.Cad.Implementation.Formats
{
    /// <summary>
    /// An assembly or part made for a Component element of the translator's XML, with the owner
    /// name, type and PTC id that instances and PMI owners are matched against.
    /// </summary>
    public class CreatedComponent
    {
        public string ownerName;
        public string type;
        public int ptcId;
        public ICadDagComponent component;

        public CreatedComponent(string name, string componentType, int id, ICadDagComponent comp)
        {
            ownerName = name;
            type = componentType;
            ptcId = id;
            component = comp;
        }
    }

    /// <summary>
    /// An explode line and the explode state it belongs to; it is shown only in the views of
    /// that state.
    /// </summary>
    public class ExplodeLineInfo
    {
        public ICadSupplementalGeometry suppGeom;
        public string explodeStateName;

        public ExplodeLineInfo(ICadSupplementalGeometry geometry, string stateName)
        {
            suppGeom = geometry;
            explodeStateName = stateName;
        }
    }

    /// <summary>
    /// A layer blanked in a component; items of a layer of the same name in its child components
    /// are hidden too.
    /// </summary>
    public class BlankLayer
    {
        public string layerName;
        public ICadDagComponent component;

        public BlankLayer(string name, ICadDagComponent comp)
        {
            layerName = name;
            component = comp;
        }
    }
}
