using System;
using Selmevex.Core.Framework.Preferences;

namespace Selmevex.Core.Framework.Utility
{
    /// <summary>
    /// Names of template tokens. Each token is written between Start and End, for example
    /// "{{{RECORD_NUMBER}}}".
    /// </summary>
    public static class QueryJsTokens
    {
        /// <summary>
        /// Start and End mark where every token begins and ends. Changing either one changes how
        /// all existing template text is matched.
        /// </summary>
        public const string Start = "{{{";
        public const string End = "}}}";

        public const string AutosizeColumn = "AUTOSIZE_COLUMN";
        public const string RecordNumber = "RECORD_NUMBER";
        public const string RecordCount = "RECORD_COUNT";
        public const string Records = "RECORDS";
        public const string TableRowNumber = "TABLE_ROW_NUMBER";
        public const string TableRowCount = "TABLE_ROW_COUNT";
        /// <summary>
        /// GroupWith ends with an underscore, so it is a prefix rather than a whole token name, and
        /// the rest of the name follows it.
        /// </summary>
        public const string GroupWith = "GROUPWITH_";
        public const string Style = "STYLE";
        public const string Items = "ITEMS";
        public const string Include = "INCLUDE";
        public const string PageNumber = "PAGE_NUMBER";
        public const string PageCount = "PAGE_COUNT";
        public const string Settings = "SETTINGS";
        public const string PreserveField = "PRESERVE_FIELD";


        /// <summary>
        /// Only these eight names count as special variables. AutosizeColumn, GroupWith, Style,
        /// Items, Include and PreserveField are left out of this list.
        /// </summary>
        public static readonly string[] SpecialVariableNames =  new [] {RecordNumber, RecordCount, Records, TableRowNumber, TableRowCount, PageNumber, PageCount, Settings };
    }


    /// <summary>
    /// In the importexport options dictionary, these text strings signify a
    /// preference override that was not available as a discrete parameter in the
    /// older, version ~70 API.
    /// </summary>
    public static class SpecialImportExportOptionKeys
    {
        /// <summary>
        /// Each current key has an obsolete fully qualified twin. They are separate dictionary
        /// keys, so renaming either string changes which options entries it matches.
        /// </summary>
        public const string MBEWebExportContentName = "ContentName";
        [Obsolete("Please use " + nameof(MBEWebExportContentName) + " instead.")]
        public const string DeprecatedMBEWebExportContentName = "Selmevex.Core.Component.Cad.Implementation.Formats.MBEWebFormat.DocumentName";

        public const string MBEWebExportContentId = "ContentId";
        [Obsolete("Please use " + nameof(MBEWebExportContentId) + " instead.")]
        public const string DeprecatedMBEWebExportContentId = "Selmevex.Core.Component.Cad.Implementation.Formats.MBEWebFormat.DocumentId";

        public const string MBEWebServerUrl = "ServerBaseUrl";
        [Obsolete("Please use " + nameof(MBEWebServerUrl) + " instead.")]
        public const string DeprecatedMBEWebServerUrl = "Selmevex.Core.Component.Cad.Implementation.Formats.MBEWebFormat.ServerBaseUrl";

        public const string MBEWebContentPropertiesKey = "ContentProperties";
        [Obsolete("Please use " + nameof(MBEWebContentPropertiesKey) + " instead.")]
        public const string MBEWebDeprecatedContentPropertiesKey = "Selmevex.Core.Component.Cad.Implementation.Formats.MBEWebFormat.DocumentProperties";

        public const string MBEWebUploadLoginKey = "ServerUsername";
        [Obsolete("Please use " + nameof(MBEWebUploadLoginKey) + " instead.")]
        public const string MBEWebDeprecatedServerUsernameKey = "Selmevex.Core.Component.Cad.Implementation.Formats.MBEWebFormat.ServerUsername";

        /// <summary>
        /// The value associated with this key can be either a hashed and salted value, in
        /// which case it will simply be sent up as is, or an encrypted password via
        /// the <see cref="MBEWebUploadUnencryptedPasswordKey"/> key.
        /// </summary>
        public const string MBEWebUploadPasswordKey = "ServerPassword";

        /// <summary>
        /// This key can be used to provide an encrypted password instead of using the preference
        /// value specified by <see cref="MBEWebUploadPasswordKey"/>.  MBEWeb has a feature that
        /// will allow the configuration of ViewWise such that the password will still be
        /// stored in a hashed and salted way, but that it will also store an encrypted value.
        /// The encrypted value is what ultimately needs to be sent to MBEWeb.
        /// </summary>
        public const string MBEWebUploadUnencryptedPasswordKey = "ServerPasswordValue";
        /// <summary>
        /// The obsolete password key points callers to MBEWebUploadPasswordKey, not to the
        /// unencrypted-password key.
        /// </summary>
        [Obsolete("Please use " + nameof(MBEWebUploadPasswordKey) + " instead.")]
        public const string MBEWebDeprecatedServerPasswordKey = "Selmevex.Core.Component.Cad.Implementation.Formats.MBEWebFormat.ServerPassword";

        public const string MBEWebAttachmentsKey = "Attachments";

        public const string MBEWebContentDescriptionKey = "ContentDescription";

        public const string MBEWebEnableFullCertificateValidationKey = "EnableFullCertificateValidation";

        public const string MBEWebServerTimeoutKey = "ServerTimeout";

        public const string MBEWebViewScopeKey = "ViewScope";

        public const string MBEWebImageQualityKey = "ImageQuality";

        public const string MBEWebCrossSectionCapColorKey = "CrossSectionCapColor";

        public const string MBEWebUsePartOccurrenceColorKey = "UsePartOccurrenceColor";

        public const string MBEWebPointFontKey = "PointFont";

        public const string MBEWebMinimumPacketDownloadSizeInKilobytesKey = "MinimumPacketDownloadSizeInKilobytes";

        public const string MBEWebTemplateIdKey = "TemplateId";
        
        public const string MBEWebThumbnailWidthKey = "ThumbnailWidth";

        public const string MBEWebThumbnailHeightKey = "ThumbnailHeight";

        public const string MBEWebAppendWhenRepublishingKey = "AppendWhenRepublishing";

        public const string MBEWebPopupCalloutAttributes = "PopupCalloutAttributes";

        public const string MBEWebPopupCalloutAssembly = "PopupCalloutAssembly";

        /// <summary>
        /// The axis and unit keys contain spaces, unlike the other keys, and must be matched
        /// exactly as written.
        /// </summary>
        public const string MBEWeb3DXAxisKey = "X Axis Label";

        public const string MBEWeb3DYAxisKey = "Y Axis Label";

        public const string MBEWeb3DZAxisKey = "Z Axis Label";

        public const string MBEWeb3DUnitOfMeasurementKey = "Unit of Measurement";

        public const string MBEWebRemoveUndesiredIllustrationLinesKey = "RemoveUndesiredIllustrationLines";

        public const string MBEWebPreserveViewAspectRatioKey = "PreserveViewAspectRatio";

        public const string MBEWebViewAspectRatioKey = "ViewAspectRatio";

        [Obsolete("Please use " + nameof(MBEWebTemplateIdKey) + " instead.")]
        public const string MBEWebTemplateFileKey = "Selmevex.Core.Component.Cad.Implementation.Formats.MBEWebFormat.TemplateFile";

        /// <summary>
        /// This key is a plain string, while PdfEmbeddedFilesKey below is a PreferenceKeyAttribute,
        /// so the two reach their values through different types.
        /// </summary>
        public const string CadAdapterPreserveImportAttributesKey =
            "Selmevex.Core.CadAdapter.Import.PreserveImportedAttributeNames";

        /// <summary>
        /// This is static readonly because an attribute instance cannot be a compile-time constant.
        /// It is created once and shared.
        /// </summary>
        public static readonly PreferenceKeyAttribute PdfEmbeddedFilesKey = new PreferenceKeyAttribute("Selmevex.Core.CadAdapter.Export.Pdf.EmbeddedFiles");
    }

    /// <summary>
    /// Immutable pair that identifies one action in a recipe. ToString gives text such as
    /// "ActionId=3 ActionType=&lt;type&gt;".
    /// </summary>
    public class ActionInfo
    {
        public ActionInfo(int actionId, ECadCommandType actionType)
        {
            ActionId = actionId;
            ActionType = actionType;
        }

        public int ActionId { get; }
        public ECadCommandType ActionType { get; }

        public override string ToString() => string.Format("ActionId={0} ActionType={1}", ActionId, ActionType);
    }

}
