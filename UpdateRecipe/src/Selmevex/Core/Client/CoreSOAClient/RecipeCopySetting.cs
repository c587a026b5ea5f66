/*
 * Names an action to copy by ID, plus updates applied only to that copy.
 */
using System.Collections.Generic;

namespace Selmevex.Core.Client.CoreSOAClient
{
    public struct RecipeCopySetting
    {
        public int ActionId {get;set;}
        public List<RecipeUpdateSetting> CopyUpdates;
    }
}
