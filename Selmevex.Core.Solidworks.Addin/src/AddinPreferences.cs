/*
 * Exposes the add-in's per-user preferences as typed properties over the indexer that
 * ApplicationSettingsBase supplies. The base class loads and saves them. Each getter reads the
 * stored value under a string key and casts it to the property's type, and each setter writes the
 * value back under the same key. ApplicationSettingsBase matches setting metadata by property
 * name, so each key string must stay identical to its property's name. Each DefaultSettingValue
 * string is turned into the property's type when no saved value exists. The Category, DisplayName
 * and Description attributes only group and label the properties for a property-grid style editor.
 */
using System.ComponentModel;
using System.Configuration;
using System.Drawing;

namespace Selmevex.Core.Solidworks.Addin
{
    // This class stores your add-in'spreferences. It inherits from ApplicationSettingsBase, which provides the
    // means for saving and retrieving the preferences.

    public class AddInPreferences : ApplicationSettingsBase
    {

        [Category("PDF Publishing")]
        [DisplayName("Template File")]
        [Description("The full path of the file that will be used as the PDF template.")]
        [DefaultSettingValue("")]
        [UserScopedSetting]
        public string PdfTemplatePath
        {
            // The cast is an unboxing or reference cast, so the stored object must already be of
            // the property's type; a value of any other type throws InvalidCastException here
            // rather than being converted.
            get { return (string)this["PdfTemplatePath"]; }
            set { this["PdfTemplatePath"] = value; }
        }

        [Category("PDF Publishing")]
        [DisplayName("Output Path")]
        [Description("The PDF output path.")]
        [DefaultSettingValue("")]
        [UserScopedSetting]
        public string OutputPath
        {
            get { return (string)this["OutputPath"]; }
            set { this["OutputPath"] = value; }
        }

        [Category("PDF Publishing")]
        [DisplayName("Remember Output Path")]
        [Description("Set this to true to use the specified output path by default.")]
        [DefaultSettingValue("False")]
        [UserScopedSetting]
        public bool RememberOutputPath
        {
            get { return (bool)this["RememberOutputPath"]; }
            set { this["RememberOutputPath"] = value; }
        }

        /// <summary>
        /// The "TopLevel" default is converted by member name into RecipeCreator.Scope. Renaming
        /// that enum member breaks conversion of the default. The two Scope properties below work
        /// the same way.
        /// </summary>
        [Category("PDF Publishing")]
        [DefaultSettingValue("TopLevel")]
        [UserScopedSetting]
        public RecipeCreator.Scope ExportGdtScope
        {
            get { return (RecipeCreator.Scope)this["ExportGdtScope"]; }
            set { this["ExportGdtScope"] = value; }
        }

        [Category("PDF Publishing")]
        [DefaultSettingValue("TopLevel")]
        [UserScopedSetting]
        public RecipeCreator.Scope ExportSupplementalGeometryScope
        {
            get { return (RecipeCreator.Scope)this["ExportSupplementalGeometryScope"]; }
            set { this["ExportSupplementalGeometryScope"] = value; }
        }

        [Category("PDF Publishing")]
        [DefaultSettingValue("TopLevel")]
        [UserScopedSetting]
        public RecipeCreator.Scope ExportAttributeScope
        {
            get { return (RecipeCreator.Scope)this["ExportAttributeScope"]; }
            set { this["ExportAttributeScope"] = value; }
        }

        [Category("PDF Publishing")]
        [DefaultSettingValue("False")]
        [UserScopedSetting]
        public bool ExportVisualizationDataOnly
        {
            get { return (bool)this["ExportVisualizationDataOnly"]; }
            set { this["ExportVisualizationDataOnly"] = value; }
        }

        /// <summary>
        /// The "Medium" default must name a member of RecipeCreator.Quality for the default to
        /// convert.
        /// </summary>
        [Category("PDF Publishing")]
        [DefaultSettingValue("Medium")]
        [UserScopedSetting]
        public RecipeCreator.Quality ExportVisualizationMeshQuality
        {
            get { return (RecipeCreator.Quality)this["ExportVisualizationMeshQuality"]; }
            set { this["ExportVisualizationMeshQuality"] = value; }
        }

        [Category("PDF Publishing")]
        [DefaultSettingValue("False")]
        [UserScopedSetting]
        public bool AttachStepFileToPdf
        {
            get { return (bool)this["AttachStepFileToPdf"]; }
            set { this["AttachStepFileToPdf"] = value; }
        }

        [Category("PDF Publishing")]
        [DefaultSettingValue("True")]
        [UserScopedSetting]
        public bool OpenPdfAutomatically
        {
            get { return (bool)this["OpenPdfAutomatically"]; }
            set { this["OpenPdfAutomatically"] = value; }
        }

		/// <summary>
		/// The numeric default string is converted into a Color when no saved value exists.
		/// </summary>
		[Category("PDF Publishing")]
        [DefaultSettingValue("-3613456")]
		[UserScopedSetting]
		public Color SceneBackgroundColor
		{
			get { return (Color)this["SceneBackgroundColor"]; }
			set { this["SceneBackgroundColor"] = value; }
		}


        /// <summary>
        /// The lowercase "true" default still converts, because Boolean parsing ignores case; other
        /// bool defaults here are written "True" or "False".
        /// </summary>
        [Category("PDF Publishing")]
        [DefaultSettingValue("true")]
        [UserScopedSetting]
        public bool ToolbarVisible
        {
            get { return (bool)this["ToolbarVisible"]; }
            set { this["ToolbarVisible"] = value; }
        }

        [Category("PDF Publishing")]
        [DefaultSettingValue("")]
        [UserScopedSetting]
        public int[] CustomColors
        {
            get { return (int[])this["CustomColors"]; }
            set { this["CustomColors"] = value; }
        }

        /// <summary>
        /// The string holds one "SectionId,attach,embed" entry per section, each ending in ';'.
        /// ObjectOrderViewModel.InitFromString reads this format and ObjectOrderViewModel.ToString
        /// writes it. Each SectionId must be a PdfSectionId member name, and the two flags must
        /// parse as bools.
        /// </summary>
        [Category("PDF Publishing")]
        [DefaultSettingValue("TitleBlock,false,true;Template,false,true;BomTables,false,true;Objects,false,true;ExternalContent,false,true")]
        [UserScopedSetting]
        public string ObjectOrder
        {
            get { return (string)this["ObjectOrder"]; }
            set { this["ObjectOrder"] = value; }
        }

        [Category("PDF Publishing")]
        [DefaultSettingValue("false")]
        [UserScopedSetting]
        public bool ExportEmptyParts
        {
            get { return (bool)this["ExportEmptyParts"]; }
            set { this["ExportEmptyParts"] = value; }
        }

        /// <summary>
        /// This is the only preference under the "PDF Import" category; all the others fall under
        /// "PDF Publishing".
        /// </summary>
        [Category("PDF Import")]
        [DefaultSettingValue("false")]
        [UserScopedSetting]
        public bool RepairImportedData
        {
            get { return (bool)this["RepairImportedData"]; }
            set { this["RepairImportedData"] = value; }
        }

        [Category("PDF Publishing")]
        [DefaultSettingValue("True")]
        [UserScopedSetting]
        public bool FitViewsToVisibleGDT
        {
            get { return (bool)this["FitViewsToVisibleGDT"]; }
            set { this["FitViewsToVisibleGDT"] = value; }
        }

        [Category("PDF Publishing")]
        [DefaultSettingValue("True")]
        [UserScopedSetting]
        public bool OptimizeForReader11
        {
            get { return (bool)this["OptimizeForReader11"]; }
            set { this["OptimizeForReader11"] = value; }
        }
    }

}
