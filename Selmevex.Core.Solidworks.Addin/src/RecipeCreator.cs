namespace Selmevex.Core.Solidworks.Addin
{
    /// <summary>
    /// The choices the publishing preferences offer for the recipe the add-in creates.
    /// </summary>
    public class RecipeCreator
    {
        /// <summary>How far an export reaches; the members of the framework's EScope.</summary>
        public enum Scope
        {
            TopLevel,
            All,
            None
        }

        /// <summary>The quality of the visualization mesh.</summary>
        public enum Quality
        {
            Low,
            Medium,
            High
        }
    }
}
