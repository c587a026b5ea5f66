/*
 * Immutable record of one query condition: the relationship and entity type it applies to, the
 * attribute name, a Not flag, the comparison operator and the search text, all fixed at
 * construction.
 */
namespace Selmevex.CoreSdkApi.Query
{
    public class SdkQueryToken : ISdkQueryToken
    {
        public SdkQueryToken(
            SdkQueryRelationship relationship,
            SdkEntityType entityType,
            string attributeName,
            bool not,
            SdkQueryOperator queryOperator,
            string searchText)
        {
            Relationship = relationship;
            EntityType = entityType;
            AttributeName = attributeName;
            Not = not;
            Operator = queryOperator;
            SearchText = searchText;
        }

        public SdkQueryRelationship Relationship { get; }
        public SdkEntityType EntityType { get; }
        public string AttributeName { get; }
        public bool Not { get; }
        public SdkQueryOperator Operator { get; }
        public string SearchText { get; }
    }
}
