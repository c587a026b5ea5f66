/*
 * One search condition: an attribute name, an operator and search text, optionally negated,
 * applied to related entities of one type.
 */
namespace Selmevex.CoreSdkApi.Query
{
    public interface ISdkQueryToken
    {
        SdkQueryRelationship Relationship { get; }

        SdkEntityType EntityType { get; }

        string AttributeName { get; }

        bool Not { get; }

        SdkQueryOperator Operator { get; }

        string SearchText { get; }
    }
}
