namespace Selmevex.Core.Workstation
{
    /// <summary>
    /// The Workstation's images (Resources.resx): the product-structure tree's image lists and
    /// the text box images, read by name through a ResourceManager made for this type.
    /// </summary>
    internal class Resources
    {
    }
}
