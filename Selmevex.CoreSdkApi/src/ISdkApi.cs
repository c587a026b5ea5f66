using System;
using System.Collections.Generic;
using Selmevex.CoreSdkApi.Entities;
using Selmevex.CoreSdkApi.Math;
using Selmevex.CoreSdkApi.Query;

namespace Selmevex.CoreSdkApi
{
    /// <summary>
    /// Provides the public API used by 'PlugIn' libraries that can be added to Model Publisher.
    /// Each 'PlugIn' library can be selected from the Model Publisher ribbon menu and will have access to this API.
    /// See the <see cref="ISdkPlugIn"/> for more details.
    /// </summary>
    public interface ISdkApi
    {
        /// <summary>
        /// layerDepthFactor defaults to 0.0001 and applies per geometry layer.
        /// </summary>
        SdkAnnotationInfo AddAnnotation(ISdkAnnotation annotation,
                                        ISdkVertex3D location,
                                        ISdkVector3D orientation,
                                        ISdkVector3D planeNormal,
                                        float scale,
                                        float layerDepthFactor = 0.0001f);

        /// <summary>
        /// Removes the annotations, created by this PlugIn, for the specified annotation handles.
        /// </summary>
        /// <param name="annotationHandles">
        /// The annotation handles for the annotations (if any) added by this
        /// PlugIn to be removed. Annotation handles added by other PlugIns will
        /// not be removed and will be ignored.
        /// </param>
        void RemoveMyAnnotations(ISdkEntityHandle[] annotationHandles);

        /// <summary>
        /// Adds the given occurrence handles to the visible set of the specified view.
        /// </summary>
        void AddVisibleOccurrencesToView(ISdkView view, IEnumerable<ISdkEntityHandle> handles);

        /// <summary>
        /// Gets all the saved views.
        /// </summary>
        /// <returns>An array containing all of the saved views.</returns>
        ISdkView[] GetViews();

        /// <summary>
        /// The number of time a view has been updated.
        /// </summary>
        int GetViewUpdateCount(ISdkView view);

        /// <summary>
        /// Adds the view to the workspace as a view the user can edit.
        /// </summary>
        void AddUserEditableView(ISdkView view);

        /// <summary>
        ///  Gets an array containing the names of all the attributes for the given
        ///  <see cref="SdkEntityType"/>.
        /// </summary>
        /// <returns>An array of all the attribute names for the specified entity type</returns>
        /// <param name="entityType">The type of entity for which to retrieve the attribute names</param>
        /// <remarks>
        ///  This method returns the union of the attribute names for all the entities of the given
        ///  <see cref="SdkEntityType"/>.
        /// </remarks>
        string[] GetAttributeNames(SdkEntityType entityType);

        /// <summary>
        /// Performs a search on the workspace entities and returns the entities that match the given
        /// query. Depending on the SdkQueryVerbosity, the query may search for workspace attributes,
        /// entity attributes of a specific type, or all entity attributes. In addition there is also a
        /// built-in attribute called .Type which can be used to search for a specific entity type by
        /// its string representation.
        /// </summary>
        /// <param name="query">The query.</param>
        /// <param name="resultEntityType">The super set of the types of entities to be returned.</param>
        /// <returns>An array of handles of entities that match the query.</returns>
        ISdkEntityHandle[] Search(ISdkQueryExpression query, SdkEntityType resultEntityType = SdkEntityType.Invalid);

        /// <summary>
        /// Gets the value of the given entity attribute.
        /// </summary>
        /// <param name="entityHandle">The handle of the entity to get attribute from.</param>
        /// <param name="attributeName">The name of the entity attribute to get.</param>
        /// <returns>The value of the entity attribute.</returns>
        object GetEntityAttribute(ISdkEntityHandle entityHandle, string attributeName);

        /// <summary>
        /// Sets the value of the given entity attribute.
        /// </summary>
        /// <remarks>
        /// Null may not be specified for the attribute value.
        /// Note that an entity attribute name which begins with "Core" is considered "internal"
        /// and may not be specified.  An attempt to set an entity attribute which begins
        /// with "Core" will result in an exception being thrown.
        /// </remarks>
        /// <param name="entityHandle">The handle of the entity.</param>
        /// <param name="attributeName">The name of the entity attribute.</param>
        /// <param name="attributeValue">The value to set the entity attribute to.</param>
        void SetEntityAttribute(ISdkEntityHandle entityHandle, string attributeName, object attributeValue);

        /// <summary>
        /// Gets the value of the given workspace attribute.
        /// </summary>
        /// <param name="attributeName">The name of the workspace attribute to get.</param>
        /// <returns>The value of the workspace attribute.</returns>
        object GetWorkspaceAttribute(string attributeName);

        /// <summary>
        /// Sets the value of the given workspace attribute.
        /// </summary>
        /// <remarks>
        /// Null may not be specified for the attribute value.
        /// Note that a workspace attribute name which begins with "Core" is considered
        /// "internal" and may not be specified.  An attempt to set a workspace attribute
        /// name which begins with "Core" will result in an exception being thrown.
        /// </remarks>
        /// <param name="attributeName">The name of the workspace attribute.</param>
        /// <param name="attributeValue">The value to set the workspace attribute to.</param>
        void SetWorkspaceAttribute(string attributeName, object attributeValue);

        /// <summary>
        /// Removes all entity and workspace attributes that were added by this
        /// plugin service.  Note that the PlugIn model ID is used to determine
        /// ownership of the attributes that are removed.
        /// </summary>
        void RemoveMyAttributes();

        /// <summary>
        /// Returns the entity's axis-aligned bounds in world space.
        /// </summary>
        ISdk3DBoundingBox GetBoundingBox(ISdkEntityHandle entityHandle);

        ISdkVertex3D[] GetPartVertices(ISdkEntityHandle entityHandle);

        /// <summary>
        /// Given the user selection coordinates (world space), find the uniquely identified user
        /// pickable target, from among component occurrences (in the active product structure), to
        /// emulate "picking" (mouse hovering) and determine if it satisfies the given requirement(s).
        /// Additionally, identify any other eligible entities (of the requested "child" kind of the
        /// uniquely identified target), including the target itself, currently visible (only
        /// n-levels). Return the eligible entities in a sorted dictionary keyed by entity handle,
        /// with values representing their distances from the user selection coordinates, in
        /// ascending order.
        /// </summary>
        /// <param name="visibleEntities">
        /// The entities (usually component occurrences) currently visible in the current view, to
        /// search for candidate objects, including the target object to emulate "picking" (mouse
        /// hovering) at the given location.
        /// </param>
        /// <param name="objectLocation">
        /// The user selection coordinates, assumed to be in the world space, to emulate the screen
        /// space (z = 0.0), user "picking" (or hovering the mouse) at the given location.
        /// </param>
        /// <param name="maxDistance">
        /// The maximum threshold distance (the diagonal size of the default view volume is
        /// <see cref="float.MaxValue"/>) from the user selection coordinates at or within which to
        /// search for candidate objects. Additionally, all returned eligible (of requested
        /// entityType) ancestors of a candidate object must also be at or within this distance from
        /// user selection coordinates.
        /// </param>
        /// <param name="resultEntityType">
        /// The super set of the types of entities to be returned; entities returned may also be
        /// ancestors of the uniquely identified candidate object. A candidate object is a
        /// root-visible object where all of its "non-virtual" ancestors are transparent and it
        /// satisfies the constraints imposed by the parameter maxDistance.
        /// </param>
        /// <returns>
        /// An empty dictionary if the "picking" could not uniquely identify a target (ambiguous or
        /// otherwise), else one or more "non-virtual" entities, including the target. A virtual or
        /// NULL entity cannot be part of the returned entities.
        /// </returns>
        Dictionary<ISdkEntityHandle, float> FindObjectsByLocation(
            IEnumerable<ISdkEntityHandle> visibleEntities,
            ISdkVertex3D objectLocation,
            float maxDistance = float.MaxValue,
            SdkEntityType resultEntityType = SdkEntityType.Component);

        /// <summary>
        /// GetTransform and SetTransform exchange a 4 by 4 matrix for the entity; the value set is
        /// what a later GetTransform returns.
        /// </summary>
        ISdkMatrix4X4 GetTransform(ISdkEntityHandle entityHandle);

        void SetTransform(ISdkEntityHandle entityHandle, ISdkMatrix4X4 transformMatrix);

        ISdk3DGeometry GetGeometry(ISdkEntityHandle entityHandle);

        /// <summary>
        /// Maps each source handle to the corresponding entity of the target type.
        /// </summary>
        ISdkEntityHandle[] ConvertEntityHandles(ISdkEntityHandle[] sourceHandles, SdkEntityType targetEntityType);
    }
}
