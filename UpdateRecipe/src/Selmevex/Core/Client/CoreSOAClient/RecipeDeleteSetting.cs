/*
 * Names an action, by its ID, that is to be removed from the recipe.
 */
namespace Selmevex.Core.Client.CoreSOAClient
{
    public struct RecipeDeleteSetting
    {
        public int ActionId { get; set;}
    }
}
