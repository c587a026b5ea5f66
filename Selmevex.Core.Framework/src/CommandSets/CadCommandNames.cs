/*
 * Defines the command name strings and converts between them, the ECadCommandType enum and display
 * labels. Each name equals its own constant identifier and ends in "Cmd". GetCommandNameFromEnum
 * adds that suffix to an enum member name. GetCommandEnumFromStringName removes the last three
 * characters and parses the rest, so the two round-trip only where an enum member matches a name
 * minus its suffix. Friendly labels come from a fixed table, and any name missing from it is
 * returned unchanged.
 */
using System;
using System.Collections.Generic;

namespace Selmevex.Core.Framework.CommandSets
{
    public static class CadCommandNames
    {
        /// <summary>
        /// Holds 16 entries, keyed by the constants below, which are compile-time values and can be
        /// used here. The default comparer is ordinal and case-sensitive, so "importcmd" finds no
        /// label. A duplicate key would throw while the class is first initialized. Eleven of the
        /// constants have no entry, among them AddOverlayTextBoxCmd, AddWatermarkCmd and every
        /// command in the second group.
        /// </summary>
        private static readonly Dictionary<string, string> friendlyMapping = new Dictionary<string, string>()
                                                                                {
                                                                                        { AddAttributesCmd, "Add Data Connector" },
                                                                                        { ChangeAttributesCmd, "Attributes" },
                                                                                        { DeleteCmd, "Delete" },
                                                                                        { SetInitialPositionCmd, "Set Initial Position" },
                                                                                        { ExportCmd, "Export" },
                                                                                        { ImportCmd, "Import" },
                                                                                        { RestructureProductCmd, "Reorganize" },
                                                                                        { TessellateCmd, "Tessellate" },
                                                                                        { ViewCmd, "Add View" },
                                                                                        { AnimationCmd, "Animation" },
                                                                                        { QueryCmd, "Query" },
                                                                                        { ProcessPlanningCmd, "Process Planning" },
                                                                                        { AddAnnotationsCmd, "Add Annotations" },
                                                                                        { AddCharmCmd, "Add A 3D Primitive Object" },
                                                                                        { InspectionPlanningCmd, "Inspection Planning" },
                                                                                        { GenerateInspectionCharacteristicCmd, "Generate Inspection Characteristic" }
                                                                                };

        public static string GetCommandNameFromEnum(Selmevex.Core.Framework.Utility.ECadCommandType inCmdType)
        {
            // Uses the enum member's name, so a member named Import gives "ImportCmd". A value
            // with no named member gives its number instead, for example "7Cmd".
            return (inCmdType.ToString() + "Cmd");
        }

        public static Selmevex.Core.Framework.Utility.ECadCommandType GetCommandEnumFromStringName(string commandName)
        {
            // The suffix is never checked: the last three characters are cut whatever they are, so
            // "ImportCmd" becomes "Import". A null name throws NullReferenceException, and a name
            // under three characters throws ArgumentOutOfRangeException. Matching ignores case. An
            // unknown name throws ArgumentException, and a numeric remainder such as "3" from
            // "3Cmd" parses as the value 3.
            return (Selmevex.Core.Framework.Utility.ECadCommandType)Enum.Parse(typeof(Selmevex.Core.Framework.Utility.ECadCommandType), commandName.Substring(0, commandName.Length - 3), true);
        }

        /// <summary>
        /// Converts the command name into a user friendly action name.  Used when reporting actions in the
        /// import and export reports.
        /// </summary>
        public static string GetUserFriendlyActionNameFromCommandName(string commandName)
        {
            string friendlyName = null;
            // On a miss, TryGetValue sets friendlyName to null, and the branch below replaces it
            // with the raw name. For example, "FillHolesCmd" comes back as "FillHolesCmd". A null
            // commandName throws ArgumentNullException here.
            bool success = friendlyMapping.TryGetValue(commandName, out friendlyName);

            if (!success)
            {
                friendlyName = commandName;
            }

            return friendlyName;
        }

        public const string ImportCmd = "ImportCmd";
        public const string ExportCmd = "ExportCmd";
        public const string DeleteCmd = "DeleteCmd";
        public const string SetInitialPositionCmd = "SetInitialPositionCmd";
        public const string AddAttributesCmd = "AddAttributesCmd";
        public const string AddAnnotationsCmd = "AddAnnotationsCmd";
        public const string AddOverlayTextBoxCmd = "AddOverlayTextBoxCmd";
        public const string AddCharmCmd = "AddCharmCmd";
        public const string ViewCmd = "ViewCmd";
        public const string AnimationCmd = "AnimationCmd";
        public const string ChangeAttributesCmd = "ChangeAttributesCmd";
        public const string TessellateCmd = "TessellateCmd";
        public const string RestructureProductCmd = "RestructureProductCmd";
        public const string QueryCmd = "QueryCmd";
        public const string ProcessPlanningCmd = "ProcessPlanningCmd";
        public const string InspectionPlanningCmd = "InspectionPlanningCmd";
        public const string GenerateInspectionCharacteristicCmd = "GenerateInspectionCharacteristicCmd";
        public const string AddOrUpdateDocumentPropertiesCmd = "AddOrUpdateDocumentPropertiesCmd";
        public const string GetDocumentPropertiesCmd = "GetDocumentPropertiesCmd";
        public const string AddWatermarkCmd = "AddWatermarkCmd";
        public const string DeleteWatermarkCmd = "DeleteWatermarkCmd";
        public const string ExecutePlugInsCmd = "ExecutePlugInsCmd";

        /// <summary>
        /// None of these commands has a label in friendlyMapping, so their reports show the raw
        /// constant.
        /// </summary>
        public const string CollapseAssemblyCmd = "CollapseAssemblyCmd";
        public const string RemoveFacesCmd = "RemoveFacesCmd";
        public const string FillHolesCmd = "FillHolesCmd";
        public const string RemoveFilletsCmd = "RemoveFilletsCmd";
        public const string SuppressViewCmd = "SuppressViewCmd";
    }
}
