using System.Globalization;
using System.Linq;
using System.Xml;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Framework.Documents.Script.CommandArgs
{
    /// <summary>
    /// The recipe's form of the parts of a scene that process steps and animation frames keep: a
    /// Camera element, and Placement fp="..." placement="..." coordinateSystem="..."
    /// animationPlacement="..." animationCoordinateSystem="..." and Color fp="..." value="r g b a"
    /// elements (matrices as Matrix4x4 writes them).
    /// </summary>
    internal static class SceneXml
    {
        /// <summary>
        /// Writes what a view shows: its Camera, a Show fp="..." element per occurrence shown, and
        /// its Placement and Color elements.
        /// </summary>
        public static void WriteViewContent(XmlWriter writer, INamedView view, IFingerprintCatalog fingerprintCatalog)
        {
            WriteCamera(writer, view);
            foreach (var fingerprint in view.EntitiesToShow)
            {
                writer.WriteStartElement("Show");
                writer.WriteAttributeString("fp", fingerprintCatalog.AddToOrUpdateCatalog(fingerprint));
                writer.WriteEndElement();
            }

            foreach (var placement in view.Placement)
                WritePlacement(writer, fingerprintCatalog.AddToOrUpdateCatalog(placement.Key), placement.Value);
            foreach (var color in view.ColorOverride)
                WriteColor(writer, fingerprintCatalog.AddToOrUpdateCatalog(color.Key), color.Value);
        }

        /// <summary>
        /// Reads into the view the content WriteViewContent wrote, from the element the reader is
        /// on, and leaves the reader after that element.
        /// </summary>
        public static void ReadViewContent(XmlReader reader, INamedView view, IFingerprintCatalog fingerprintCatalog)
        {
            if (!reader.IsEmptyElement)
            {
                reader.ReadStartElement();
                while (reader.MoveToContent() == XmlNodeType.Element)
                {
                    ICoreFingerprint Fingerprint() => fingerprintCatalog.GetFingerprint(reader.GetAttribute("fp"));
                    switch (reader.LocalName)
                    {
                        case "Camera": view.CopySettingsFrom(ReadCamera(reader)); break;
                        case "Show": view.AddEntityToShow(Fingerprint()); reader.Skip(); break;
                        case "Placement": view.AddPlacement(Fingerprint(), ReadPlacement(reader)); break;
                        case "Color": view.AddColorOverride(Fingerprint(), ReadColor(reader)); break;
                        default: reader.Skip(); break;
                    }
                }
            }

            reader.Read();
        }

        public static void WriteCamera(XmlWriter writer, ICameraSettings camera)
        {
            var settings = new CameraSettings();
            settings.CopySettingsFrom(camera);
            writer.WriteStartElement("Camera");
            settings.WriteXml(writer);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads the Camera element the reader is on and leaves the reader after it.
        /// </summary>
        public static CameraSettings ReadCamera(XmlReader reader)
        {
            var camera = new CameraSettings();
            camera.ReadXml(reader);
            reader.Read();
            return camera;
        }

        public static void WritePlacement(XmlWriter writer, string fingerprint, PlacementInfo placement)
        {
            writer.WriteStartElement("Placement");
            writer.WriteAttributeString("fp", fingerprint);
            writer.WriteAttributeString("placement", placement.Placement.ToString());
            writer.WriteAttributeString("coordinateSystem", placement.CoordinateSystem.ToString());
            writer.WriteAttributeString("animationPlacement", placement.AnimationPlacement.ToString());
            writer.WriteAttributeString("animationCoordinateSystem", placement.AnimationCoordinateSystem.ToString());
            writer.WriteEndElement();
        }

        public static PlacementInfo ReadPlacement(XmlReader reader)
        {
            Matrix4x4 Matrix(string name)
            {
                var matrix = new Matrix4x4();
                matrix.FromString(reader.GetAttribute(name));
                return matrix;
            }

            var placement = new PlacementInfo(Matrix("placement"), Matrix("coordinateSystem"), Matrix("animationPlacement"), Matrix("animationCoordinateSystem"));
            reader.Skip();
            return placement;
        }

        public static void WriteColor(XmlWriter writer, string fingerprint, Color4f color)
        {
            writer.WriteStartElement("Color");
            writer.WriteAttributeString("fp", fingerprint);
            writer.WriteAttributeString("value", string.Join(" ", new[] { color.R, color.G, color.B, color.A }.Select(v => v.ToString("R", CultureInfo.InvariantCulture))));
            writer.WriteEndElement();
        }

        public static Color4f ReadColor(XmlReader reader)
        {
            var values = reader.GetAttribute("value").Split(' ').Select(v => float.Parse(v, NumberStyles.Float, CultureInfo.InvariantCulture)).ToArray();
            reader.Skip();
            return new Color4f(values[0], values[1], values[2], values[3]);
        }
    }
}
