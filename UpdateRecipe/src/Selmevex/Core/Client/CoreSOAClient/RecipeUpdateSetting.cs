/*
 * Describes one find-and-replace instruction for a recipe setting. When a field is not given, the
 * parsers set ActionId and SequenceNumber to -1 and ActionType and FormatId to empty strings.
 */
namespace Selmevex.Core.Client.CoreSOAClient
{
    public struct RecipeUpdateSetting
    {
        public int ActionId { get; set; }
        public string ActionType { get; set; }
        public string FormatId { get; set; }
        public string SettingName { get; set; }
        public string SettingValue { get; set; }
        public string ReplacementValue { get; set; }
        public int SequenceNumber { get; set; }
	}
}
