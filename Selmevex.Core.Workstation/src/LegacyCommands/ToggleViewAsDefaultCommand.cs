namespace Selmevex.Core.Workstation.LegacyCommands
{
    /// <summary>
    /// Makes the view the recipe's default view, or, when it is, leaves the recipe without one.
    /// </summary>
    public class ToggleViewAsDefaultCommand : ViewCommand
    {
        public ToggleViewAsDefaultCommand() : base("ToggleViewAsDefault", "Set As Default View")
        {
            AddProjectSavedOutput();
        }

        public override void Execute(object commandParameter)
        {
            var view = GetRecipeView();
            bool makeDefault = !view.IsDefault;
            foreach (var recipeView in Recipe.Views)
                recipeView.IsDefault = false;
            view.IsDefault = makeDefault;
            RecordEdit();
        }
    }
}
