namespace Selmevex.Core.Component.UI.Interfaces.DataObjects
{
    /// <summary>
    /// What a reorganize (restructure) of the product does with what is chosen.
    /// </summary>
    public interface IReorganizeSettings
    {
        RestructureType RestructureType { get; }
    }

    /// <summary>
    /// The kinds of reorganize the Workstation offers, each with its settings variable
    /// (CreateAssemblySettings, CollapseAssemblySettings, ...; the tree's drag and drop moves).
    /// </summary>
    public enum RestructureType
    {
        None,
        Delete,
        CreateAssembly,
        CollapseAssembly,
        UncollapseAssembly,
        DeepCopyInPlace,
        MoveInstanceToAssembly
    }
}
