/*
 * Holds the callbacks a connector uses to reach its recipe document, its CadProduct and an
 * optional offline-value source; the recipe and product properties call their delegates on every
 * read, so they return the current value rather than a snapshot.
 */
using System;
using Selmevex.Core.Framework.Documents;

namespace Selmevex.Core.Framework.DynamicObjectModel
{
    public class AttributeDataConnectorModel
    {
        private readonly Func<IScriptDocument> getRecipeDelegate;
        private readonly Func<object> getCadProductDelegate;

        public AttributeDataConnectorModel(Func<IScriptDocument> getRecipeDelegate, Func<object> getCadProductDelegate, Func<IDynamicObject, DynamicAttributeId, object> getOfflineValueDelegate)
        {
            this.getRecipeDelegate = getRecipeDelegate;
            GetOfflineValue = getOfflineValueDelegate;
            this.getCadProductDelegate = getCadProductDelegate;
        }

        /// <summary>
        /// May be null; AttributeDataConnector.GetOfflineValue checks for that and falls back to
        /// the attribute's DefaultOfflineValue.
        /// </summary>
        public Func<IDynamicObject, DynamicAttributeId, object> GetOfflineValue { get; }

        public IScriptDocument CadTransformerRecipe => getRecipeDelegate();

        public object CadProduct => getCadProductDelegate();
    }
}
