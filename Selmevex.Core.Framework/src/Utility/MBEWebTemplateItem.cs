/*
 * Immutable holder for a template's name, description and identifier, set once in the constructor
 * and exposed through get-only properties.
 */
namespace Selmevex.Core.Framework.Utility
{
    public class MBEWebTemplateItem
    {
        public string TemplateName { get; }
        public string TemplateDescription { get; }
        public string TemplateId { get; }

        public MBEWebTemplateItem(string templateName, string templateDescription, string templateId)
        {
            TemplateName = templateName;
            TemplateDescription = templateDescription;
            TemplateId = templateId;
        }
    }
}
