using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Selmevex.Core.Component.Render.Implementation.Toolkits;
using Selmevex.Core.Framework;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Documents.Script;
using Selmevex.Core.Framework.DynamicObjectModel;
using Selmevex.Core.Framework.Primitives.Mesh;
using Selmevex.Core.Framework.Properties;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.Math;
using Selmevex.CoreSdkApi.Entities;
using Selmevex.CoreSdkApi.Math;
using Selmevex.CoreSdkApi.Query;
using CadDoc = Selmevex.Core.Framework.Documents.ICadDocument;
using IRenderer = Selmevex.Core.Framework.IRenderer;

namespace Selmevex.CoreSdkApi
{
    /// <summary>
    /// Class for the encapsulation of the Core SDK API.
    /// </summary>
    public class SdkApi : IDisposable, ISdkApi
    {
        #region Fields

        // The document used for all the api retrieval and method calls
        private CadDoc document;

        // The recipe used to manage creating and modifying the product view
        private readonly IScriptDocument recipe;

        // The action id used when creating and modifying objects in the document 
        private readonly Int32 actionId;

        // We were using the CadFastRenderCadViewer since that was the only renderer that implemented IRayPicker.
        // Replaced it with the R&D renderer that's created by RenderTargetFactory.
        private IRenderer renderer;

        // Mapping that allows for the conversion of late bound attribute ids.
        private readonly LateBindingAttributeIdResolver lbaidResolver = new LateBindingAttributeIdResolver();

        #endregion


        #region Methods

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="document">The document used for all the api retrieval and method calls</param>
        /// <param name="recipe">The recipe used to manage creating and modifying the product view</param>
        /// <param name="actionId">The action id used when creating and modifying objects in the document</param>
        public SdkApi(CadDoc document, IScriptDocument recipe, int actionId)
        {
            this.document = document;
            this.recipe = recipe;
            this.actionId = actionId;
        }


        #region IDisposable Members

        /// <summary>
        /// Releases the resources used by the instance
        /// </summary>
        public void Dispose()
        {

            // Dispose only drops references and does not release the renderer itself. If the API
            // is used again after this, the first call that reaches document throws.
            document = null;
            renderer = null;

        }

        #endregion

        #endregion


        #region IApiBaseClass

        // We'll create a new renderer when the API is used instead of taking and attempting to cast whatever is set as the
        // global targeted render engine
        /// <summary>
        /// Abstraction for creating a render target for use in SDK API scenarios.
        /// </summary>
        private IRenderer RenderTarget
        {
            get
            {
                if (renderer != null)
                {
                    return renderer;
                }

                // We need to create a new renderer to avoid disrupting the currently used one.
                renderer = new RenderTargetFactory().ExecuteTool();
                // A factory that returns null is treated as fatal, because FindObjectsByLocation
                // cannot pick anything without a render target.
                if (renderer == null)
                    throw new ApplicationException("Unable to get a render target for API applications");

                return renderer;
            }
        }

        #endregion


        #region ISdkApi

        #region Annotations

        /// <summary>
        /// Add's an annotation to the document.
        /// </summary>
        /// <param name="annotation">The annotation to add to the document.</param>
        /// <param name="location">Where the center of the GDT should be placed in 3D space.</param>
        /// <param name="orientation">The orientation of the GDT annotation when first placed.</param>
        /// <param name="planeNormal">The plane normal from which the GDT annotation was placed.</param>
        /// <param name="scale">The scale of the GDT annotation.</param>
        /// <param name="layerDepthFactor">The layer depth factor.  Used to move entities deeper in the annotation over entities in the foreground so there's no z-fighting.</param>
        /// <returns>Information about the annotation that was added to the document.</returns>
        public SdkAnnotationInfo AddAnnotation(ISdkAnnotation annotation, ISdkVertex3D location, ISdkVector3D orientation, ISdkVector3D planeNormal, Single scale, Single layerDepthFactor = 0.0001f)
        {
            ICadProduct product = document.GetProduct();
            ISdkTextRenderer textRenderer = new SdkTextRenderer();
            ISdkAnnotationGeometry transformedAnnotationGeometry = annotation.GetGeometry(textRenderer);
            // Prefixing "SDK:" to a new GUID gives each added annotation a name that differs from
            // every other added one. The datum type and root-assembly parent are the same for
            // every annotation added here.
            CadDocGdtAnnotation addedAnnotation = new CadDocGdtAnnotation("SDK:" + Guid.NewGuid().ToString(), GdtType.Datum, product.RootAssembly);
            (addedAnnotation as CadDocEntity).Name = (addedAnnotation as CadDocDisplayableChild).OriginalPublishedName = annotation.Name;
            (addedAnnotation as CadDocEntity).ActionId = actionId;
            (addedAnnotation as CadDocDisplayableChild).VisualRepresentation = CoreObjectFromSdkObjectFactory.CreatePrimitives(transformedAnnotationGeometry,
                                                                                                                               location, orientation, planeNormal, scale, layerDepthFactor);

            // The annotation is tagged with this instance's actionId, and that tag is what
            // RemoveMyAnnotations later uses to decide whether it may remove it.
            product.RootAssembly.AddGdt(addedAnnotation);
            // The occurrence tree must be rebuilt before looking up the new annotation's
            // occurrence. First() throws if no occurrence exists.
            product.RebuildOccurrenceTree();

            ICadChildOccurrence addedAnnotationOccurrence = product.GetChildOccurrencesForEntity(addedAnnotation.Id).First();

            return new SdkAnnotationInfo(new SdkEntityHandle(addedAnnotation.Id, addedAnnotation.TypeOfEntity), new SdkEntityHandle(addedAnnotationOccurrence.Id, addedAnnotationOccurrence.TypeOfEntity));
        }

        /// <summary>
        /// Removes a annotations that were added by the SDK API from the document.
        /// </summary>
        /// <param name="annotationHandles">The annotations to remove from the document.</param>
        public void RemoveMyAnnotations(ISdkEntityHandle[] annotationHandles)
        {
            ICadProduct product = document.GetProduct();
            ICadAssembly rootAssembly = product.RootAssembly;
            var annotationIdsToCleanUp = new HashSet<Int32>();

            foreach (ISdkEntityHandle annotationHandle in annotationHandles)
            {
                // Only definition handles resolve to ICadGdtAnnotation. An occurrence handle or an
                // unknown id throws here. Any annotations removed earlier in the loop stay
                // removed.
                ICadGdtAnnotation annotation = ResolveEntityHandle(annotationHandle) as ICadGdtAnnotation;
                if (annotation == null)
                {
                    throw new Exception("Annotations must be removed by the definition handle, not the occurrence handle.");
                }

                // Annotations created under a different actionId are skipped silently rather than
                // rejected.
                if (annotation.ActionId == actionId)
                {
                    annotationIdsToCleanUp.Add(annotation.Id);
                    rootAssembly.RemoveGdt(annotation);
                }
            }

            // The views and the tree are touched only when something was actually removed.
            if (annotationIdsToCleanUp.Count > 0)
            {
                foreach (INamedView recipeView in ((CadScriptDocument)recipe).Views)
                {
                    // Null occurrences are ignored. A product view is replaced only for recipe
                    // views that report they changed.
                    if (recipeView.RemoveAnnotations(gdtOccurrence => gdtOccurrence != null && annotationIdsToCleanUp.Contains(gdtOccurrence.Gdt.Id), product))
                    {
                        UpdateProductViewFromRecipe(recipeView);
                    }
                }

                // The tree is rebuilt once, after all views have been updated, rather than once
                // per annotation.
                product.RebuildOccurrenceTree();
            }
        }

        #endregion


        #region Views

        /// <summary>
        /// Updates the product view from the recipe.
        /// </summary>
        /// <param name="recipeView">The view in the recipe that serves as our reference.</param>
        private void UpdateProductViewFromRecipe(INamedView recipeView)
        {
            // A deep copy is stored so that the product view and the recipe view do not share
            // state. Later edits to the recipe view need another call to take effect.
            document.GetProduct().ReplaceUserDefinedView(recipeView.DeepCopy(document));
        }

        /// <summary>
        /// Gets all of the views from the product and constructs a collection of matching API view objects.
        /// </summary>
        /// <returns>A collection of API view objects.</returns>
        public ISdkView[] GetViews()
        {
            ICadProduct product = document.GetProduct();
            List<ISdkView> sdkViews = new List<ISdkView>();
            // One map is shared across every CreateSdkView call, so that visible sets worked out
            // for one view can be reused by the next.
            var viewToVisibleSetMap = new Dictionary<Int32, ICadOccurrence[]>();

            foreach (INamedView currentView in product.UserDefinedViews)
            {
                sdkViews.Add(SdkObjectFromCoreFrameworkObjectFactory.CreateSdkView(currentView, true, true, document, viewToVisibleSetMap));
            }

            var exportViewIdLookup = new Dictionary<Int32, INamedView>();
            foreach (INamedView currentView in product.RootComponentForExport.Views)
            {
                // Add throws if two export views share an id.
                exportViewIdLookup.Add(currentView.Id, currentView);
            }

            foreach (INamedView currentView in product.ImportedViews)
            {
                // Imported views are never user-editable. The last flag is true only when the same
                // view id also exists among the export views.
                sdkViews.Add(SdkObjectFromCoreFrameworkObjectFactory.CreateSdkView(currentView, false, exportViewIdLookup.ContainsKey(currentView.Id), document, viewToVisibleSetMap));
            }

            return sdkViews.ToArray();
        }

        /// <summary>
        /// Retrieves the update count for a given view.
        /// </summary>
        /// <param name="view">The view for which we're retrieving the update count.</param>
        /// <returns>The update count of the specified view.</returns>
        public Int32 GetViewUpdateCount(ISdkView view)
        {
            if (ResolveEntityHandle(view.Handle) is INamedView viewFromProduct)
                return viewFromProduct.UpdateCount;

            // -1 means the handle did not resolve to a view. It is not a valid update count.
            return -1;
        }


        /// <summary>
        /// Adds a user-editable view to a product.
        /// </summary>
        /// <param name="view">The view to add to the product.</param>
        public void AddUserEditableView(ISdkView view)
        {
            ICadProduct product = document.GetProduct();
            var viewToVisibleOccurrenceMap = new Dictionary<Int32, ICadOccurrence[]>();
            // Handles that do not resolve, or that resolve to something other than an occurrence,
            // are dropped without error.
            var visibleSet = new EntityVisibilityMap(view.VisibleEntities
                                                                    .Select(ve => ResolveEntityHandle(ve))
                                                                    .Where(e => e != null)
                                                                    .OfType<ICadOccurrence>()
                                                                    .Select(o => o.Id), document, viewToVisibleOccurrenceMap);

            // Occurrences hidden by collapsed assemblies are gathered so that targeting one of
            // them raises the exception caught below.
            var occurrencesThatAreUnavailableDueToCollapse = product.GetOccurrencesThatAreUnavailableDueToCollapse();
            // Entities required by plug-in actions recorded in the recipe are always included in
            // the view's visible set.
            var idsOfPlugInActions = new HashSet<int>(((ICadScriptDocument)recipe).PlugInActions.Select(pia => pia.ActionId));
            // New views are always shaded and carry this instance's actionId. That is why
            // AddVisibleOccurrencesToView later accepts them.
            NamedView newView = new NamedView(view.Name, RenderMode.Shaded, actionId, document, null)
                                {
                                    Projection = view.IsPerspective ? EViewProjectionMode.Perspective : EViewProjectionMode.Ortho,
                                    CapturedSelectionBoundingBox = CoreObjectFromSdkObjectFactory.CreateBoundingBox(view.CapturedSelectionBoundingBox),
                                    FieldOfView = view.FieldOfView,
                                    Position = CoreObjectFromSdkObjectFactory.CreatePoint3D(view.Position),
                                    TargetDistance = view.TargetDistance,
                                    UpVector = CoreObjectFromSdkObjectFactory.CreateVector3D(view.UpVector),
                                    ViewDirection = CoreObjectFromSdkObjectFactory.CreateVector3D(view.ViewDirection),
                                    WindowSize = view.WindowSize
                                };

            foreach (ISdkPlane3D plane in view.ClippingPlanes)
            {
                newView.AddClippingPlane(CoreObjectFromSdkObjectFactory.CreatePlane3D(plane));
            }

            try
            {
                NamedView.AddVisibleEntities(newView, document, occurrence => visibleSet.GetVisibility(occurrence),
                                             occurrencesThatAreUnavailableDueToCollapse, includeHiddenEntities: false,
                                             configuratorScriptRequiringIdsToAlwaysAlsoInclude: idsOfPlugInActions);
            }
            catch (CannotTargetEntitiesUnderCollapsedAssemblyException)
            {
                // The rethrown exception carries only the view name. The original exception is not
                // kept as the inner exception.
                throw new Exception($"Unable to add new view '{view.Name}':  Cannot target entities under collapsed assemblies.");
            }

            // Occurrences of assemblies that contain nothing visible are mapped to themselves.
            // ToDictionary throws if the same occurrence appears twice.
            var collapsedOccurrenceMap = product.Assemblies
                                                .Where(a => !a.ContainsAnythingThatCanBeSeen)
                                                .SelectMany(a => a.Occurrences)
                                                .ToDictionary(o => (ICadComponentOccurrence)o, o => (ICadComponentOccurrence)o);

            // 1000 and 10 are only initial capacities and do not limit the size.
            MapMap<ICadOccurrence, String, Boolean> occurrenceToViewMapping = new MapMap<ICadOccurrence, String, Boolean>(1000, 10);
            // Optimisation runs before AddView, so the recipe receives the optimised visible set.
            newView.OptimizeAndTrackVisibleOccurrences(document, collapsedOccurrenceMap, occurrenceToViewMapping, viewToVisibleOccurrenceMap, idsOfPlugInActions);

            ((ICadScriptDocument)recipe).AddView(newView, product, new ProgressTracker());
        }

        #endregion


        #region Attributes

        /// <summary>
        /// Retrieves the value of an attribute value from the workspace object.
        /// </summary>
        /// <param name="attributeName">The name of the attribute whose value to retrieve.</param>
        /// <returns>The value of the requested attribute from the workspace.</returns>
        public object GetWorkspaceAttribute(String attributeName)
        {
            // An unknown name yields InvalidId rather than an exception from the resolver.
            DynamicAttributeId attributesId = GetAttributeId(attributeName, StandardDynamicObjectTypes.WorkspaceType);

            if (attributesId == DynamicAttributeId.InvalidId)
            {
                throw new Exception($"Attribute '{attributeName}' does not exist in the Workspace.");
            }

            return document.Workspace.GetAttributeValue(attributesId);
        }

        /// <summary>
        /// Sets the value of an attribute on the workspace object.
        /// </summary>
        /// <param name="attributeName">The name of the attribute.</param>
        /// <param name="attributeValue">The value to set the attribute to.</param>
        public void SetWorkspaceAttribute(String attributeName, Object attributeValue)
        {
            // A null value skips the type check. This means null can be set on an attribute of any
            // type.
            if (attributeValue != null)
            {
                IDynamicAttributeType definedAttribute = document.Workspace.ObjectType.GetAttribute(DynamicAttributeId.CreateImportedId(attributeName));
                // The types must match exactly. For example, an attribute created with an Int32
                // value rejects an Int64 or a subclass of Int32's type.
                if (definedAttribute != null && definedAttribute.DataType != attributeValue.GetType())
                {
                    throw new Exception("Cannot change the data type of an attribute after the attribute has been created.");
                }
            }

            // We needed to add call FinishAttributeImport.
            document.Workspace.AddImportedAttributeValue(attributeName, attributeValue, actionId);
            // Values added as imports do not take effect until the import is finished.
            // FinishAttributeImport must therefore follow every AddImportedAttributeValue.
            document.Workspace.FinishAttributeImport(actionId, new string[0]);
        }

        #endregion


        #region Searching

        /// <summary>
        /// Gets a collection of entities that match the specified query expression.
        /// </summary>
        /// <param name="query">The query to execute.</param>
        /// <param name="resultEntityType">The type of entity to use for return results.</param>
        /// <returns>A collection of SDK entity handles that represent the results from the query.</returns>
        public ISdkEntityHandle[] Search(ISdkQueryExpression query, SdkEntityType resultEntityType = SdkEntityType.Invalid)
        {
            var productSearcher = new ProductSearcher(document, includeHiddenObjects: false, includeVisibility: true);
            var expression = new Selmevex.Core.Framework.DynamicObjectModel.QueryExpression();

            foreach (IEnumerable<ISdkQueryToken> tokenGroup in query.Tokens)
            {
                // Each outer enumerable becomes its own group, and the tokens inside it are added
                // to that group.
                expression.AddGroup();
                foreach (ISdkQueryToken token in tokenGroup)
                {
                    // The attribute is matched by name only, with no data connector.
                    expression.AddToken(new Selmevex.Core.Framework.DynamicObjectModel.QueryToken
                                        {
                                            ColumnSpecification = null,
                                            Lbaid = new LateBindingAttributeId(AttributeDataConnectorId.InvalidId, token.AttributeName),
                                            Not = token.Not,
                                            ObjectTypeId = CoreObjectFromSdkObjectFactory.CreateObjectTypeId(token.EntityType),
                                            Operator = CoreObjectFromSdkObjectFactory.GetQueryOperator(token.Operator),
                                            Relationship = CoreObjectFromSdkObjectFactory.GetQueryRelationship(token.Relationship),
                                            SearchText = token.SearchText
                                        });
                }
            }

            var results = productSearcher.Search(expression, null);

            // With the default Invalid type, results are returned as found, with no conversion and
            // no removal of duplicates.
            if (resultEntityType == SdkEntityType.Invalid)
            {
                return results.Select(SdkObjectFromCoreFrameworkObjectFactory.CreateSdkEntityHandle).ToArray();
            }

            return ConvertEntities(results, resultEntityType);
        }

        /// <summary>
        /// Converts a collective of source entities into a different entity type and down-selects the results.
        /// </summary>
        /// <param name="sourceEntities">The source entities to convert.</param>
        /// <param name="targetEntityType">The entity type use for conversion.</param>
        /// <returns>A collection of entity handles that were converted from the source to the specified entity type.</returns>
        private static ISdkEntityHandle[] ConvertEntities(IEnumerable<ICadEntity> sourceEntities, SdkEntityType targetEntityType)
        {
            var converter = new EntityConverter(CoreObjectFromSdkObjectFactory.CreateObjectTypeId(targetEntityType));
            // Entities that have no counterpart of the target type are dropped. Distinct collapses
            // several sources that convert to the same entity, for example two occurrences of one
            // part.
            return sourceEntities.Select(e => converter.ConvertEntity(e))
                                 .Where(e => e != null)
                                 .Distinct()
                                 .Select(SdkObjectFromCoreFrameworkObjectFactory.CreateSdkEntityHandle)
                                 .ToArray();
        }

        /// <summary>
        /// Converts an array of SDK entity handles into a different entity type and down-selects the results.
        /// </summary>
        /// <param name="sourceHandles">The SDK entity handles to convert.</param>
        /// <param name="targetEntityType">The entity type use for conversion.</param>
        /// <returns>A collection of entity handles that were converted from the source to the specified entity type.</returns>
        public ISdkEntityHandle[] ConvertEntityHandles(ISdkEntityHandle[] sourceHandles, SdkEntityType targetEntityType)
        {
            // Handles that do not resolve pass null to the converter.
            return ConvertEntities(sourceHandles.Select(h => ResolveEntityHandle(h)), targetEntityType);
        }

        #endregion


        #region Focused On Entity

        /// <summary>
        /// Retrieves the value of an attribute value from the specified entity.
        /// </summary>
        /// <param name="entityHandle">The handle identifying the specific entity to retrieve the attribute data from.</param>
        /// <param name="attributeName">The name of the attribute whose value to retrieve.</param>
        /// <returns>The value of the requested attribute from the specified entity.</returns>
        public object GetEntityAttribute(ISdkEntityHandle entityHandle, String attributeName)
        {
            ICadEntity entity = ResolveEntityHandle(entityHandle);
            // Unlike GetWorkspaceAttribute, this does not check for InvalidId. An unknown name is
            // passed straight to GetAttributeValue.
            DynamicAttributeId attributesId = GetAttributeId(attributeName, entity.ObjectType);
            return entity.GetAttributeValue(attributesId);
        }

        /// <summary>
        /// Converts an SDK entity handle into a core cad entity using its id.
        /// </summary>
        /// <param name="handle">The SDK entity handle to convert into a core cad entity.</param>
        /// <param name="resolveFromRecipe">Whether or not we should resolve the entity from the recipe.</param>
        /// <returns>The core framework entity that corresponds to the SDK entity handle id.</returns>
        private ICadEntity ResolveEntityHandle(ISdkEntityHandle handle, Boolean resolveFromRecipe = false)
        {
            // Int32 ids name entities and Guid ids name views. Any other id type resolves to null.
            if (handle.PrimaryId is Int32 id)
            {
                return document.GetProduct().EntityById(id);
            }
            else if (handle.PrimaryId is Guid guid)
            {
                // Recipe views and product views are separate objects. Edits meant for the recipe
                // must resolve from it.
                if (resolveFromRecipe)
                {
                    return ((CadScriptDocument)recipe).GetViewById(new ViewId(guid));
                }
                return document.GetProduct().GetViewById(new ViewId(guid));
            }
            return null;
        }

        /// <summary>
        /// Retrieves an attribute id from the late bind id using the resolver.
        /// </summary>
        /// <param name="attributeName">The attribute name to resolve.</param>
        /// <param name="objectType">The object type of the attribute to resolve.</param>
        /// <returns>The attribute id that</returns>
        private DynamicAttributeId GetAttributeId(String attributeName, IDynamicObjectType objectType)
        {
            return lbaidResolver.GetAttributeId(objectType, new LateBindingAttributeId(AttributeDataConnectorId.InvalidId, attributeName));
        }

        /// <summary>
        /// Sets the value of an attribute on the specified entity.
        /// </summary>
        /// <param name="entityHandle">The handle identifying the specific entity to set the attribute on.</param>
        /// <param name="attributeName">The name of the attribute.</param>
        /// <param name="attributeValue">The value to set the attribute to.</param>
        public void SetEntityAttribute(ISdkEntityHandle entityHandle, String attributeName, Object attributeValue)
        {
            ICadEntity entity = ResolveEntityHandle(entityHandle);
            if (attributeValue != null)
            {
                IDynamicAttributeType definedAttribute = entity.ObjectType.GetAttribute(DynamicAttributeId.CreateImportedId(attributeName));
                if (definedAttribute != null && definedAttribute.DataType != attributeValue.GetType())
                {
                    throw new Exception("Cannot change the data type of an attribute after the attribute has been created.");
                }
            }

            // We needed to call both AddImportedAttributeValue first and then FinishAttributeImport
            var lbaid = new LateBindingAttributeId(AttributeDataConnectorId.InvalidId, attributeName);
            var actualAttributeId = lbaidResolver.GetAttributeId(entity.ObjectType, lbaid);
            // A name the resolver does not know is created as an imported attribute. Known
            // attributes are set directly.
            if (actualAttributeId == DynamicAttributeId.InvalidId)
            {
                entity.AddImportedAttributeValue(attributeName, attributeValue, actionId);
                entity.FinishAttributeImport(actionId, new string[0]);
                // The resolver's invalid result for this type and name is cleared so that the next
                // lookup can find the attribute just imported.
                lbaidResolver.ClearInvalidId(entity.ObjectType, lbaid);
            }
            else
            {
                entity.SetAttributeValue(actualAttributeId, attributeValue, actionId);
            }
        }

        /// <summary>
        /// Gets all attribute names for an entity with the specified entity type.
        /// </summary>
        /// <param name="entityType">The type of entity for which to retrieve attribute names.</param>
        /// <returns>A collection of attribute names that correspond to the specified entity type.</returns>
        public String[] GetAttributeNames(SdkEntityType entityType)
        {
            // The display names of every attribute defined on the type are returned, not only
            // attributes that have values.
            return StandardDynamicObjectTypes.TypeById(CoreObjectFromSdkObjectFactory.CreateObjectTypeId(entityType))
                                             .Attributes
                                             .Select(a => a.DisplayName)
                                             .ToArray();
        }

        #endregion


        #region General

        /// <summary>
        /// Removes any attributes on the product, parts, and occurrences that were added via the SDK API.
        /// </summary>
        public void RemoveMyAttributes()
        {
            // Attributes added under this actionId live at three levels: the workspace, individual
            // entities and the object types. All three are cleared.
            foreach (DynamicAttributeId attributeId in document.Workspace.GetImportedAttributeIdsWithActionId(actionId))
            {
                document.Workspace.RemoveImportedAttribute(attributeId);
            }

            foreach (ICadEntity entity in document.GetProduct().AllEntities)
            {
                entity.RemoveImportedAttributesWithActionId(actionId);
            }

            foreach (IDynamicObjectType objectType in StandardDynamicObjectTypes.AllTypes)
            {
                objectType.RemoveAttributesWithActionId(actionId);
            }
        }

        /// <summary>
        /// Retrieves the bounding box for a 3D entity.
        /// </summary>
        /// <param name="entityHandle">The handle identifying the specific entity to retrieve a bounding box for.</param>
        /// <returns>The bounding box for the specified 3D entity.</returns>
        /// <exception cref="Exception">GetBoundingBox only accepts part and annotation handles.</exception>
        public ISdk3DBoundingBox GetBoundingBox(ISdkEntityHandle entityHandle)
        {
            ICadEntity entity = ResolveEntityHandle(entityHandle);

            if (entity is ICadPartOccurrence occurrence)
            {
                ICadPart part = occurrence.ReferencedPart;
                if (part != null)
                {
                    // The part's box is copied before transforming, so the part's own BBox is left
                    // unchanged. An occurrence uses the fully resolved transform through its
                    // parents.
                    Selmevex.Core.Framework.Utility.Math.BBox bounds = new Selmevex.Core.Framework.Utility.Math.BBox(part.BBox.Min, part.BBox.Max);
                    bounds.Transform(occurrence.GetFullyResolvedTransform());
                    return SdkObjectFromCoreFrameworkObjectFactory.CreateBoundingBox(bounds);
                }
            }

            if (entity is CadDocInstance instance)
            {
                ICadPart part = instance.ReferencedPart;
                if (part != null)
                {
                    Selmevex.Core.Framework.Utility.Math.BBox bounds = new Selmevex.Core.Framework.Utility.Math.BBox(part.BBox.Min, part.BBox.Max);
                    // An instance applies only its own Transform, not the parents' transforms.
                    bounds.Transform(instance.Transform);
                    return SdkObjectFromCoreFrameworkObjectFactory.CreateBoundingBox(bounds);
                }
            }

            if (entity is ICadPart)
            {
                // A part's box is returned in the part's own coordinates, with no transform
                // applied.
                return SdkObjectFromCoreFrameworkObjectFactory.CreateBoundingBox((entity as ICadPart).BBox);
            }

            if (entity is ICadGdtAnnotation)
            {
                return SdkObjectFromCoreFrameworkObjectFactory.CreateBoundingBox((entity as ICadGdtAnnotation).VisualRepresentation.GetBBox());
            }

            // Any other type, or a handle that does not resolve, ends here.
            throw new Exception("GetBoundingBox only accepts part and annotation handles.");
        }

        /// <summary>
        /// Retrieves the list of vertices in a 3D coordinate system for a part entity.
        /// </summary>
        /// <param name="entityHandle">The handle identifying the specific entity to retrieve the part vertices for.</param>
        /// <returns>The list of vertices in a 3D coordinate system for a part entity.</returns>
        /// <exception cref="Exception">GetPartVertices only accepts part handles.</exception>
        public ISdkVertex3D[] GetPartVertices(ISdkEntityHandle entityHandle)
        {
            ICadPart part = ResolveEntityHandle(entityHandle) as ICadPart;

            if (part != null)
            {
                // Mesh positions are returned as stored, with no occurrence transform applied.
                return part.GetMesh().PositionList.Select(SdkObjectFromCoreFrameworkObjectFactory.CreateVertex3D).ToArray();
            }

            throw new Exception("GetPartVertices only accepts part handles.");
        }

        /// <summary>
        /// Finds objects by projecting from an XYZ location to the selected objects for a maximum distance.
        /// </summary>
        /// <param name="visibleEntities">Specifies which objects are visible.  Only these specified items can be returned as resultant objects.</param>
        /// <param name="objectLocationInWorldCoords">The location to project from.</param>
        /// <param name="maxDistance">The max distance to search.  Specify -1 for infinity.</param>
        /// <param name="resultEntityType">The type of entity to find.</param>
        /// <returns>A list of entity handles that indicate which objects were found and their distance from the specified object location.</returns>
        public Dictionary<ISdkEntityHandle, Single> FindObjectsByLocation(IEnumerable<ISdkEntityHandle> visibleEntities, ISdkVertex3D objectLocationInWorldCoords, Single maxDistance = Single.MaxValue, SdkEntityType resultEntityType = SdkEntityType.Component)
        {
            var foundItems = new Dictionary<ISdkEntityHandle, Single>();

            EntityConverter entityConverter = null;
            if (resultEntityType == SdkEntityType.ComponentOccurrence)
            {
                // Nothing to do here since we only use part occurrences below.
            }
            else if (resultEntityType == SdkEntityType.Component)
            {
                entityConverter = new EntityConverter(CoreObjectFromSdkObjectFactory.CreateObjectTypeId(resultEntityType));
            }
            else
            {
                // Only ComponentOccurrence and Component are supported. Any other type is rejected
                // before the renderer is touched.
                throw new ArgumentException("resultEntityType");
            }

            // The scene is built from the document only once per cached renderer. Later changes to
            // the product are not re-read here.
            if (!RenderTarget.HasRootNode())
            {
                RenderTarget.BuildScene(document);
            }

            // First, hide everything; only the given entities are shown below, so only they can
            // be picked.
            foreach (var entity in document.GetProduct().AllEntities)
            {
                RenderTarget.SetObjectVisibility(entity.Id, EHideShowMode.Hidden, true);
            }

            // Each handle must resolve to an entity, because a null result throws at the type
            // checks below. Bodies, display meshes and imported views act on their own id. Parts,
            // sketches and assemblies act on their occurrences instead. Any other entity type is
            // ignored.
            foreach (ISdkEntityHandle entityHandle in visibleEntities)
            {
                var entity = ResolveEntityHandle(entityHandle);

                if (entity.TypeOfEntity == EntityType.Body ||
                    entity.TypeOfEntity == EntityType.DisplayMesh ||
                    entity.TypeOfEntity == EntityType.ImportedView)
                {
                    RenderTarget.SetObjectVisibility(entity.Id, EHideShowMode.Show_Flat, true);
                    continue;
                }

                if (entity.TypeOfEntity == EntityType.Part)
                {
                    foreach (var occurrence in (entity as ICadPart).Occurrences)
                    {
                        RenderTarget.SetObjectVisibility(occurrence.Id, EHideShowMode.Show_Flat, true);
                    }
                    continue;
                }

                if (entity.TypeOfEntity == EntityType.Sketch)
                {
                    // A sketch is read as an ICadBody, and the occurrences of its owning component
                    // are the ones affected.
                    var body = entity as ICadBody;
                    var ownerId = body.OwnerComponentId;
                    foreach (var occurrence in document.GetProduct().GetOccurrencesForEntity(ownerId))
                    {
                        RenderTarget.SetObjectVisibility(occurrence.Id, EHideShowMode.Show_Flat, true);
                    }
                    continue;
                }

                if (entity.TypeOfEntity == EntityType.Assembly)
                {
                    foreach (var occurrence in (entity as ICadAssembly).Occurrences)
                    {
                        RenderTarget.SetObjectVisibility(occurrence.Id, EHideShowMode.Show_Flat, true);
                    }
                    continue;
                }
            }

            var pickPoint = CoreObjectFromSdkObjectFactory.CreatePoint3D(objectLocationInWorldCoords);
            var results = new Dictionary<Int32, Single>();
            // Results come back keyed by entity id, with the value being the picked distance for
            // that id.
            RenderTarget.PickObjects(pickPoint, maxDistance, results);

            foreach (var result in results)
            {
                ICadEntity entity = document.GetProduct().EntityById(result.Key);

                // Only part occurrences are reported, whatever else the picker returns. For the
                // Component type, each occurrence is first converted to its component. If two
                // occurrences map to the same handle, the later entry's distance replaces the
                // earlier one.
                if (entity is ICadPartOccurrence)
                {
                    if (entityConverter != null)
                    {
                        entity = entityConverter.ConvertEntity(entity);
                    }
                    var entityHandle = SdkObjectFromCoreFrameworkObjectFactory.CreateSdkEntityHandle(entity);
                    foundItems[entityHandle] = result.Value;
                }
            }

            return foundItems;
        }

        /// <summary>
        /// Retrieves the 4x4 transform matrix of a part instance or assembly.
        /// </summary>
        /// <param name="entityHandle">The handle identifying the specific entity to retrieve a transform for.</param>
        /// <returns>The 4x4 transform matrix of a part instance or assembly.</returns>
        /// <exception cref="Exception">UpdateTransform only accepts part instance and assembly instance handles.</exception>
        public ISdkMatrix4X4 GetTransform(ISdkEntityHandle entityHandle)
        {
            if (ResolveEntityHandle(entityHandle) is ICadInstance instance)
            {
                return SdkObjectFromCoreFrameworkObjectFactory.CreateMatrix4X4(instance);
            }
            throw new Exception("UpdateTransform only accepts part instance and assembly instance handles.");
        }

        /// <summary>
        /// Sets the 4x4 transform matrix of a part instance or assembly.
        /// </summary>
        /// <param name="entityHandle">The handle identifying the specific entity to set the transform for.</param>
        /// <param name="transformMatrix">The transform to use for the part instance or assembly.</param>
        /// <exception cref="Exception">UpdateTransform only accepts part instance and assembly instance handles.</exception>
        public void SetTransform(ISdkEntityHandle entityHandle, ISdkMatrix4X4 transformMatrix)
        {
            if (ResolveEntityHandle(entityHandle) is ICadInstance instance)
            {
                instance.SetTransform(CoreObjectFromSdkObjectFactory.CreateMatrix4X4(transformMatrix));
            }
            else
            {
                throw new Exception("UpdateTransform only accepts part instance and assembly instance handles.");
            }
        }


        /// <summary>
        /// Retrieves the 3D geometry associated with an entity.
        /// </summary>
        /// <param name="entityHandle">The handle identifying the specific entity to retrieve 3D geometry for.</param>
        /// <returns>The 3D geometry associated with an entity.</returns>
        public ISdk3DGeometry GetGeometry(ISdkEntityHandle entityHandle)
        {
            ICadEntity entity = ResolveEntityHandle(entityHandle);
            if (entity is ICadSupplementalGeometry supplementalGeometryEntity)
            {
                return new Sdk3DGeometry(SdkObjectFromCoreFrameworkObjectFactory.CreateSdk3DGeometryGroups(supplementalGeometryEntity.VisualRepresentation, new Selmevex.Core.Framework.Utility.Math.Matrix4x4()));
            }

            if (entity is ICadSupplementalGeometryOccurrence supplementalGeometryOccurrence)
            {
                // An occurrence's geometry is placed by its parent's fully resolved transform.
                return new Sdk3DGeometry(SdkObjectFromCoreFrameworkObjectFactory.CreateSdk3DGeometryGroups(supplementalGeometryOccurrence.SupplementalGeometry.VisualRepresentation, supplementalGeometryOccurrence.Parent.GetFullyResolvedTransform()));
            }

            throw new ArgumentException("GetGeometry only accepts Supplemental Geometry and Supplemental Geometry Occurrence handles.");
        }

        #endregion

        /// <summary>
        /// Adds to the visible occurrences of a previously defined non-imported view.
        /// </summary>
        /// <remarks>
        /// The added visible entities will be appended to any pre-existing visible entities that already existed in the specified view.
        /// Specified absolute refere paths without item instance numbers will not be affected by the hide or show operations.
        /// </remarks>
        /// <param name="view">The view we're adding visible occurrence to.</param>
        /// <param name="handles">The list of entity handles that indicate which occurrences to add.</param>
        /// <exception cref="Exception">AddVisibleItemsToView only accepts non-imported views.</exception>
        public void AddVisibleOccurrencesToView(ISdkView view, IEnumerable<ISdkEntityHandle> handles)
        {
            // The view is resolved from the recipe rather than the product, because the recipe
            // copy is the one edited and later copied to the product.
            if (!(ResolveEntityHandle(view.Handle, resolveFromRecipe: true) is INamedView existingView))
            {
                throw new Exception($"AddVisibleItemsToView only accepts views that were authored in Selmevex Core and the specified view '{view.Name}' is an imported view.");
            }

            // We'll remove existing annotations that were previously added by a Plug-In since they could become invalid if additional items are added
            // when setting the visibility of entities in the view.
            existingView.RemoveAnnotations(gdtOccurrence => gdtOccurrence?.ActionId == actionId, document.GetProduct());

            foreach (var handle in handles)
            {
                ICadEntity entity = ResolveEntityHandle(handle);
                if (entity == null)
                {
                    throw new Exception($"The entity for entity handle '{handle}' was not found.");
                }
                // Only entities created under this instance's actionId may be shown. Entities that
                // pass this check before a later one fails have already been added.
                if (entity.ActionId != actionId)
                {
                    throw new Exception($"AddVisibleItemsToView does not accept items that were not created with the SDK API. The specified entity handle '{handle}' was not created via the API.");
                }
                // Entities are recorded by fingerprint, and the new entries are appended to the
                // view's existing visible set.
                existingView.AddEntityToShow(entity.Fingerprint);
            }

            // The product view is replaced with a copy of the edited recipe view, so the change
            // appears in the product.
            UpdateProductViewFromRecipe(existingView);
        }

        #endregion
    }
}
