/*
 * User-scoped settings that hold a single string, the path to the XML file, shown in a property
 * grid under "File" with a file-name editor. The value is stored through the settings indexer
 * under the property's name. AcceptVisitor hands a recipe visitor the preference key, the current
 * path and a callback that writes a new path back.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Configuration;
using System.Drawing.Design;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.Formats;
using Selmevex.Core.Framework.Preferences;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Component.Cad.Implementation.AttributeDataConnectors
{
    public class ExternalXmlConnectorPreferences : CoreApplicationSettings
    {
        /// <summary>
        /// GetPrimaryFilePreferenceKey on the connector returns this same key, so both sides name
        /// the file setting the same way.
        /// </summary>
        public const String PrimaryFileKey = "Selmevex.Core.AttributeDataConnectors.ExternalXmlDataConnector.Filename";

        /// <summary>
        /// The path to an XML file conforming to the Selmevex External Xml schema.
        /// </summary>
        [PreferenceKey(ExternalXmlConnectorPreferences.PrimaryFileKey)]
        [Editor(typeof(CoreFileNameEditor), typeof(UITypeEditor))]
        [Category("File")]
        [DisplayName("XML file path")]
        [Description("The path to an XML file that conforms to the Selmevex External XML schema.")]
        [DefaultSettingValue("")]
        [UserScopedSetting]
        public String Filename
        {
            // With the empty-string default, an unset path reads as "" rather than null.
            get { return (String)this[nameof(Filename)]; }
            set { this[nameof(Filename)] = value; }
        }

        public override void AcceptVisitor(ActionInfo owningActionInfo, FormatId formatId, IRecipeVisitor visitor)
        {
            // The key is looked up under nameof(Filename), so it must match the property name used
            // by the indexer.
            var keys = PreferenceOptionMapper.GetKeys(this);
            // The visitor changes the path only through the lambda, which assigns Filename on this
            // instance.
            visitor.VisitFilenamePreference(owningActionInfo, formatId,
                keys[nameof(Filename)],
                Filename, (String newFilename) => { Filename = newFilename; });
        }
    }
}
