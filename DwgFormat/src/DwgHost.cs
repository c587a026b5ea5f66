using Autodesk.AutoCAD.DatabaseServices;

namespace Selmevex.Core.Component.Cad.Implementation.Formats
{
    /// <summary>
    /// The host services DwgImport starts the drawing library with. The import only reads a
    /// drawing it names itself, so it asks nothing more of the host.
    /// </summary>
    class DwgHost : HostApplicationServices
    {
    }
}
