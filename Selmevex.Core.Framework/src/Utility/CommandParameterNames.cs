/*
 * String keys for command parameters. Callers use each constant's value as the key, so changing a
 * value changes the key.
 */
namespace Selmevex.Core.Framework.Utility
{
    public static class CommandParameterNames
    {
        /// <summary>
        /// The value is the same string as VariableNames.InspectorReorganizeSettings, so the two
        /// constants give equal keys.
        /// </summary>
        public const string UIReorganizeSettings = "InspectorReorganizeSettings";
        public const string UIAttributeSettings = "UIAttributeSettings";
        public const string UIDeleteSettings = "UIDeleteSettings";
        public const string UITessellationSettings = "UITessellationSettings";
        public const string CreateAssembly = "CreateAssembly";
        public const string Selection = "Selection";
        public const string AllowRoot = "AllowRoot";
        public const string UIInspectionPlanSettings = "UIInspectionPlanSettings";
        public const string SetInitialPosition = "SetInitialPosition";
    }
}
