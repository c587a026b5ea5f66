/*
 * Comparison that a query token applies between an attribute and its search text.
 */
namespace Selmevex.CoreSdkApi.Query
{
    public enum SdkQueryOperator
    {
        Equals,
        GreaterThan,
        LessThan,
        StartsWith,
        EndsWith,
        Contains,
        IsNull,
        RegularExpression
    }
}
