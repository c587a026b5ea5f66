namespace Selmevex.Core.Framework.Utility
{
    /// <summary>
    /// Kinds of CAD command. None is -1 so that it stays outside the zero-based run of real
    /// commands.
    /// </summary>
    public enum ECadCommandType
    {
        None = -1,
        Import,
        AddAttributes,
        View,
        AddAnnotations,
        Animation,
        Query,
        RestructureProduct,
        Delete,
        SetInitialPosition,
        ChangeAttributes,
        ProcessPlanning,
        InspectionPlanning,
        GenerateInspectionCharacteristic,
        AddCharm,
        AddOverlayTextBox,
        Tessellate,
        Export,
        AddOrUpdateDocumentProperties,
        GetDocumentProperties,
        AddWatermark,
        DeleteWatermark,
        ExecutePlugIns,
        /// <summary>
        /// EndMarker sits after ExecutePlugIns and before CollapseAssembly. Inserting members
        /// before it shifts the implicit values of everything after.
        /// </summary>
        EndMarker,
        CollapseAssembly,
        /// <summary>
        /// Not a recipe command: the stage after all of them, where an edit that changes no
        /// command (a view's name, its queries) is regenerated from.
        /// </summary>
        Save,
        /// <summary>
        /// Not recipe commands either: kinds of action a query carries. QueryRecipe is the
        /// generation of inspection characteristics from the query's results.
        /// </summary>
        QueryRecipe,
        TransformationInspector,
        Create18496File
    }
}
