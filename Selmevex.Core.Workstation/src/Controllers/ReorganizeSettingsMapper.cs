using System;
using System.Collections.Generic;
using System.Linq;
using Selmevex.Core.Component.UI.Implementation.DataObjects;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Documents.Script;

namespace Selmevex.Core.Workstation.Controllers
{
    /// <summary>
    /// Maps between a reorganize tool and the settings its command runs with, and shows in the
    /// tool what the recipe already does to the entities chosen in the current product.
    /// </summary>
    public class ReorganizeSettingsMapper
    {
        private readonly Func<ICadProduct> getCurrentProduct;

        public ReorganizeSettingsMapper(Func<ICadProduct> getCurrentProduct)
        {
            this.getCurrentProduct = getCurrentProduct;
        }

        public ReorganizeSettings ToReorganizeSettings(ReorganizeToolViewModel tool) => new ReorganizeSettings { RestructureType = tool.RestructureType };

        public DeleteSettings ToDeleteSettings(ReorganizeToolViewModel tool) => new DeleteSettings { DeleteAction = tool.DeleteAction, SizeThreshold = tool.SizeThreshold };

        /// <summary>
        /// The tool takes the delete the recipe makes of all the entities (when they share one).
        /// </summary>
        public void ShowRecipeSettings(ICadScriptDocument recipe, IEnumerable<ICadEntity> entities, ReorganizeToolViewModel tool)
        {
            var product = getCurrentProduct();
            if (product == null || recipe == null)
                return;
            var deletes = entities.Select(e => recipe.GetDeleteCommandArgsForEntity(e, product)).ToList();
            if (deletes.Count == 0 || deletes.Any(d => d == null) || deletes.Select(d => d.DeleteAction).Distinct().Count() != 1)
                return;
            tool.DeleteAction = deletes[0].DeleteAction;
            tool.SizeThreshold = deletes[0].SizeThreshold;
        }
    }
}
