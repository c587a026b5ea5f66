/*
 * Lists a query's comparisons: equality, ordering, prefix, suffix, substring, null, regex, table
 * column.
 */
namespace Selmevex.Core.Framework.Documents
{
    public enum QueryOperator
    {
        Equals,
        GreaterThan,
        LessThan,
        StartsWith,
        EndsWith,
        Contains,
        IsNull,
        RegularExpression,
        InTableColumn
    }
}
