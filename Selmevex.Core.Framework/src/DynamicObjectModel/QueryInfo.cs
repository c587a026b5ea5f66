/*
 * Pairs a QueryExpression with an integer id, a name and a QueryCategory; all four are set once by
 * the constructor and exposed as read-only properties.
 */
using System;
using Selmevex.Core.Framework.Documents;

namespace Selmevex.Core.Framework.DynamicObjectModel;

/// <summary>
/// Encapsulates a query to be used with the IDomainDataQueryService.
/// </summary>
[Serializable]
public class QueryInfo
{
    public QueryCategory Category { get; }

    public QueryInfo(int id, string name, QueryExpression queryExpression, QueryCategory category)
    {
        Category = category;
        Id = id;
        Name = name;
        QueryExpression = queryExpression;
    }

    public int Id { get; }
    public string Name { get; }
    public QueryExpression QueryExpression { get; }
}
