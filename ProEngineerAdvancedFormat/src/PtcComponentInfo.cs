using Selmevex.Core.Framework.Documents;

namespace Selmevex.Core.Component.Cad.Implementation.Formats
{
    /// <summary>
    /// The types of components.
    /// </summary>
    public enum ComponentType
    {
        /// <summary>
        /// A part.
        /// </summary>
        Part = 90,
        /// <summary>
        /// An assembly.
        /// </summary>
        Assembly = 91
    }

    /// <summary>
    /// A structure that hold supplementary information about components.
    /// </summary>
    public class PtcComponentInfo
    {
        #region Fields
        /// <summary>
        /// PTC feature id of the component.
        /// </summary>
        public int featId;

        /// <summary>
        /// Component.  Can be an Ptc.Part or Ptc.Assembly.
        /// </summary>
        public ICadDagComponent component;

        /// <summary>
        /// Old name of the step file.
        /// </summary>
        public string oldStepName;

        /// <summary>
        /// The component type.
        /// </summary>
        public ComponentType componentType;

        /// <summary>
        /// The name of the component.
        /// </summary>
        public string componentName;
        #endregion

        #region Constructor
        /// <summary>
        /// Builds the component info.
        /// </summary>
        public PtcComponentInfo(int id, ICadDagComponent comp, string stepName)
        {
            featId = id;
            component = comp;
            oldStepName = stepName;

            // Anything that is not an ICadAssembly counts as a Part, including a null component,
            // although the next line then throws.
            componentType = (component is ICadAssembly) ? ComponentType.Assembly : ComponentType.Part;
            // This line throws if component is null or does not implement ICadEntity. string.Copy
            // also throws on a null Name. The name is captured once here, so a later rename of the
            // component does not show in componentName.
            componentName = string.Copy(((ICadEntity)component).Name);
        }
        #endregion
    }

    /// <summary>
    /// Supplementary information about a split gdt
    /// </summary>
    public class SplitGdtInfo
    {
        /// <summary>
        /// Original gd&amp;t
        /// </summary>
        public ICadGdtAnnotation gdtOriginal;

        /// <summary>
        /// Copy of the gd&amp;t
        /// </summary>
        public ICadGdtAnnotation gdtCopy;
    }
}
