/*
 * Marks a query as belonging to a recipe or a view.
 */
namespace Selmevex.Core.Framework.Documents
{
    public enum QueryCategory
    {
        Recipe,
        View
    }
}
