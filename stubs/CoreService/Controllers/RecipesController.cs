// Stand-in for the Core Service server, of which only WatermarkController (006) is here: the
// recipe routes, worked through the project's own recipe code on the store.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Xml.Serialization;
using CoreServiceAPI.Controllers;
using Selmevex.Core.Component.Automation.Implementation.Documents;
using Selmevex.Core.Framework.Documents.Script;
using Selmevex.Core.Framework.Formats;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.WebService;

namespace CoreServiceStandIn.Controllers
{
    /// <summary>
    /// The body of a recipe deployment: the recipe XML with its CoreXmlFragment root.
    /// </summary>
    public class RecipeUpload
    {
        public string StringData { get; set; }
    }

    public class RecipesController : ApiController
    {
        /// <summary>
        /// GET recipes: the deployed recipes.
        /// </summary>
        public IEnumerable<RecipeMetadata> Get()
        {
            return CoreServiceStore.ListRecipes().Select(r => new RecipeMetadata { Id = r.Key, Name = r.Value }).ToList();
        }

        /// <summary>
        /// GET recipes?recipeName=: the settings of the recipe that a run can replace.
        /// </summary>
        public RecipeSetting[] GetRecipeInfo(string recipeName)
        {
            var visitor = new GetRecipeSettingsVisitor();
            ReadStoredRecipe(recipeName, out _).AcceptVisitor(visitor);
            return visitor.TransformAvailableSettingsToRecipeSettings();
        }

        /// <summary>
        /// GET recipes/{name}: the recipe as it was deployed.
        /// </summary>
        public RecipeTransmission Get(string id)
        {
            string contents = CoreServiceStore.GetRecipe(id, out _) ?? throw NotDeployed(id);
            return new RecipeTransmission { Contents = contents };
        }

        /// <summary>
        /// PUT recipes/{name}: deploys the recipe once the project's recipe code has read it.
        /// </summary>
        public HttpResponseMessage Put(string id, [FromBody] RecipeUpload recipe)
        {
            if (string.IsNullOrEmpty(recipe?.StringData))
                throw Refusal.Of(HttpStatusCode.BadRequest, $"No recipe was sent to deploy as '{id}'.", "RecipeIsNotValid");
            ReadRecipe(id, recipe.StringData);
            CoreServiceStore.DeployRecipe(id, recipe.StringData);
            return Request.CreateResponse(HttpStatusCode.OK);
        }

        /// <summary>
        /// DELETE recipes/{name}.
        /// </summary>
        public HttpResponseMessage Delete(string id)
        {
            if (!CoreServiceStore.DeleteRecipe(id))
                throw NotDeployed(id);
            return Request.CreateResponse(HttpStatusCode.OK);
        }

        /// <summary>
        /// POST Recipes: runs the recipe, with the setting replacements asked for applied to a
        /// copy of it that is kept for this run only.
        /// </summary>
        public HttpResponseMessage Post([FromBody] RunRecipeServiceInputParameters parameters)
        {
            if (parameters == null)
                throw Refusal.Of(HttpStatusCode.BadRequest, "No run parameters were sent.", "RecipeIsNotValid");
            string dbConnectionString = ControllerCommon.GetDbConnectionString();
            CadScriptDocument recipe = ReadStoredRecipe(parameters.RecipeName, out Guid recipeId);

            bool temporaryRecipe = false;
            if (parameters.RecipeUpdates != null && parameters.RecipeUpdates.Count > 0)
            {
                var visitor = new FindAndReplaceRecipeVisitor();
                foreach (var update in parameters.RecipeUpdates)
                {
                    visitor.AddFindAndReplaceItem(
                        update.ActionId,
                        RecipeUpdateSetting.GetActionType(update.ActionType),
                        string.IsNullOrEmpty(update.FormatId) ? FormatId.WildcardId : new FormatId(update.FormatId),
                        update.SequenceNumber,
                        update.SettingName,
                        update.SettingValue,
                        update.ReplacementValue);
                }

                recipe.AcceptVisitor(visitor);
                if (visitor.NumberOfReplacementsMade == 0)
                {
                    throw Refusal.Of(HttpStatusCode.BadRequest,
                        $"{parameters.RecipeUpdates.Count} recipe replacements were asked for, but none was found in recipe '{parameters.RecipeName}'.",
                        "FormatOptionNotFound");
                }

                recipeId = Guid.Empty;
                PublishingHelpers.UpdateOrOverwriteRecipe("RunRecipe_" + Guid.NewGuid(), recipe, ref recipeId, dbConnectionString, true);
                temporaryRecipe = true;
            }

            Run run = ControllerCommon.CreateAndSaveRun(parameters.RunId, parameters.RunMetaData, dbConnectionString, recipeId, temporaryRecipe, parameters.RunPriority);
            PublishingHelpers.StartAutomationRun(run, dbConnectionString);

            HttpResponseMessage response = Request.CreateResponse(HttpStatusCode.Accepted);
            response.Headers.Location = new Uri(Url.Link("DefaultApi", new { controller = "Runs", id = run.Id }));
            return response;
        }

        private static CadScriptDocument ReadStoredRecipe(string name, out Guid recipeId)
        {
            string contents = CoreServiceStore.GetRecipe(name, out recipeId) ?? throw NotDeployed(name);
            return ReadRecipe(name, contents);
        }

        /// <summary>
        /// Reads the recipe XML (CoreXmlFragment root) the way the service stores it.
        /// </summary>
        internal static CadScriptDocument ReadRecipe(string name, string contents)
        {
            ControllerCommon.InitializeCore();
            IXmlSerializable recipe = new CadScriptDocument();
            try
            {
                XmlHelpers.ReadXmlTextIntoSerializableObject(contents, ref recipe);
            }
            catch (Exception exception)
            {
                throw Refusal.Of(HttpStatusCode.BadRequest, $"Recipe '{name}' can not be read: {exception.Message.Replace('\r', ' ').Replace('\n', ' ')}", "RecipeIsNotValid");
            }

            return (CadScriptDocument)recipe;
        }

        private static HttpResponseException NotDeployed(string name)
        {
            return Refusal.Of(HttpStatusCode.NotFound, $"Recipe '{name}' is not deployed on this server.", "RecipeCannotBeRetrievedFromDatabase");
        }
    }
}
