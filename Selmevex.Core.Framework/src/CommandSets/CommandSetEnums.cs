namespace Selmevex.Core.Framework.CommandSets
{
    /// <summary> Constants shared by commands </summary>
    public static class CommandConstants
    {
        /// <summary>
        /// Thread name given to the background worker that runs commands.
        /// </summary>
        public const string BackgroundThreadName = "UI Command Background Worker";
    }

    /// <summary> Mode for deleting attributes </summary>
    public enum AttributeDeleteMode
    {
        None = 0,
        DeleteSpecified = 1,
        DeleteAllExceptSpecified = 2
    }

    /// <summary> Response to a confirmation request </summary>
    public enum ConfirmationResponse
    {
        Yes = 0,
        No = 1,
        Cancel = 2
    }

    /// <summary> Actions for restructuring the product tree </summary>
    public enum ERestructureAction
    {
        /// <summary>
        /// The numeric values are part of the contract; change them only together with every place
        /// that stores them.
        /// </summary>
        DEFAULT = 0,
        MoveInstanceToAssembly = 1,
        CreateInstance = 2,
        CopyInstanceToAssembly = 3,
        ChangeInstanceReference = 4,
        CollapseAssembly = 5,
        CreateAssembly = 6,
        CopyPart = 7,
        CopyAssembly = 8
    }

    /// <summary> Slots for the variant keys of the document states </summary>
    public enum EVariantKeySlots
    {
        /// <summary>
        /// The slot numbers have gaps, 2 to 4 are unused, so do not treat them as a continuous
        /// range.
        /// </summary>
        InitialState = 0,
        PostDeleteState = 1,
        PostApplyColorsState = 5,
        PostTessellateState = 6,
        FinalState = 7
    }
}
