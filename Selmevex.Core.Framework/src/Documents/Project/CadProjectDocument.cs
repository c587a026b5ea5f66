using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Selmevex.Core.Framework.Documents.Script;
using Selmevex.Core.Framework.Documents.Script.CommandArgs;
using Selmevex.Core.Framework.Fingerprints;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.Documents.Project
{
    /// <summary>
    /// A Workstation project (.cpx): the recipe, and the named views the user made, which the
    /// recipe file itself does not hold. In a file the root element CpxFileFormat holds a Recipe
    /// element (the recipe's commands, as in a .cax file) and a View name="..." isDefault="..."
    /// renderMode="..." element per view, holding what the view shows.
    /// </summary>
    [XmlRoot("CpxFileFormat")]
    public class CadProjectDocument : ICadProjectDocument, IXmlSerializable
    {
        private readonly IFingerprintCatalog fingerprintCatalog = new DoNothingFingerprintCatalog();

        public CadProjectDocument() : this(new CadScriptDocument())
        {
        }

        public CadProjectDocument(CadScriptDocument recipe)
        {
            Recipe = recipe;
        }

        public CadScriptDocument Recipe { get; }

        /// <summary>
        /// Once the recipe has been run into the document, the fingerprints of the recipe's
        /// actions and views are pointed at the document's entities.
        /// </summary>
        public void PostSerialize(ICadDocument cadDocument, ICadScriptDocument scriptDocument)
        {
            ICadProduct product = cadDocument?.GetProduct();
            if (product == null)
                return;
            scriptDocument.FixFingerprintEntityIds(product);
            foreach (INamedView view in scriptDocument.Views)
                view.FixFingerprintEntityIds(product);
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            reader.MoveToContent();
            if (reader.IsEmptyElement)
            {
                reader.Read();
                return;
            }

            reader.ReadStartElement();
            while (reader.MoveToContent() == XmlNodeType.Element)
            {
                switch (reader.LocalName)
                {
                    case "Recipe":
                        Recipe.ReadXml(reader);
                        break;
                    case "View":
                        var view = new NamedView(reader.GetAttribute("name"), (RenderMode)Enum.Parse(typeof(RenderMode), reader.GetAttribute("renderMode") ?? nameof(RenderMode.Solid)), 0, null, null)
                        {
                            IsDefault = reader.GetAttribute("isDefault") == "true"
                        };
                        SceneXml.ReadViewContent(reader, view, fingerprintCatalog);
                        Recipe.Views.Add(view);
                        break;
                    default:
                        reader.Skip();
                        break;
                }
            }

            reader.ReadEndElement();
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("Recipe");
            Recipe.WriteXml(writer);
            writer.WriteEndElement();
            foreach (INamedView view in Recipe.Views)
            {
                writer.WriteStartElement("View");
                writer.WriteAttributeString("name", view.Name ?? "");
                writer.WriteAttributeString("isDefault", XmlConvert.ToString(view.IsDefault));
                writer.WriteAttributeString("renderMode", view.RenderMode.ToString());
                SceneXml.WriteViewContent(writer, view, fingerprintCatalog);
                writer.WriteEndElement();
            }
        }
    }
}
