/*
 * Defines the Pro/Toolkit status codes and the PMI import scope, plus the inner types of the
 * partial CAD format class. The main one is a settings class of import preferences. Every property
 * reads and writes through the base indexer, using the property's own name as the key. Setting
 * ShowAdvancedOptions, and constructing the class, shows or hides the advanced properties as one
 * group. AcceptVisitor passes seven of the preferences to a recipe visitor, each with its current
 * value and a delegate that writes back into the same instance. The remaining enums give names to
 * simplified-rep actions, plane types and annotation types.
 */
using System.Reflection;

using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.Formats;
using Selmevex.Core.Framework.Preferences;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Component.Cad.Implementation.Formats
{
    /// <summary>
    /// Status codes that may be returned from Pro/Toolkit API functions.
    /// </summary>
    public enum ProToolkitErrorCodes
    {
        /// <summary>
        /// The application has no Pro/Engineer License.
        /// </summary>
        NoLicense = -40,
        /// <summary>
        /// The application has no Pro/Engineer application License.
        /// </summary>
        NoAppLicense = -92,
        /// <summary>
        /// An expected outcome from a Pro/Engineer operation
        /// </summary>
        NoError = 0
    }

    /// <summary>
    /// Controls how PMI is imported.
    /// </summary>
    public enum EPmiScope
    {
        /// <summary>
        /// Only gdt at the top level are imported.
        /// </summary>
        TopLevel,
        /// <summary>
        /// All gdt everywhere in the model are imported.
        /// </summary>
        All,
        /// <summary>
        /// No gdt are imported.
        /// </summary>
        None,
        /// <summary>
        /// Only top level notes and the gdts displayed in the top level combined state views are imported.
        /// </summary>
        DisplayedInViews
    }

    public partial class ProEngineerAdvancedFileFormat : CadFileFormat
    {
        #region Inner Types

        /// <summary>
        /// The ProEngineerAdvancedFileFormatImportPreferences class is a set of preferences used
        /// when importing a Pro/E part or assembly.
        /// </summary>
        [Obfuscation(Exclude = true)]
        protected class ProEngineerAdvancedFileFormatImportPreferences : CoreApplicationSettings
        {
            #region Constructor

            /// <summary>
            /// Toolkit File Format Import Preferences.
            /// </summary>
            public ProEngineerAdvancedFileFormatImportPreferences()
            {
                //Adjust the browsable status of advanced options.
                ChangeAdvancedBrowsableState(ShowAdvancedOptions);
            }

            #endregion

            #region Private Methods

            /// <summary>
            /// Changes the browsable state of the advanced import options.
            /// </summary>
            /// <param name="value">
            /// True to show; false to hide.
            /// </param>
            private void ChangeAdvancedBrowsableState(bool value)
            {
                // Each call passes one property name with the same flag. The thirteen names here
                // are exactly the properties declared Browsable(false), so a new advanced
                // preference stays hidden in every state unless its name is added to this list.
                ChangeBrowsableState(nameof(PmiImportScope), value);
                ChangeBrowsableState(nameof(AttributeImportScope), value);
                ChangeBrowsableState(nameof(PreserveImportedAttributeNames), value);
                ChangeBrowsableState(nameof(SupplementalGeometryImportScope), value);
                
                // The two tessellation settings sit in their own category, but they are switched
                // together with the filtering settings, so turning advanced options off hides both
                // categories at once.
                ChangeBrowsableState(nameof(MeshChordHeight), value);
                ChangeBrowsableState(nameof(MeshAngleControl), value);

                // ImportQuilts controls whether quilts are brought in at all. DisplayQuilts,
                // further down, only sets their default visibility, so both must be listed to hide
                // every quilt option.
                ChangeBrowsableState(nameof(ImportQuilts), value);

                // The six display flags go last. They are toggled here but never handed to the
                // visitor in AcceptVisitor.
                ChangeBrowsableState(nameof(DisplayDatumAxes), value);
                ChangeBrowsableState(nameof(DisplayDatumPlanes), value);
                ChangeBrowsableState(nameof(DisplayDatumPoints), value);
                ChangeBrowsableState(nameof(DisplayDatumCsys), value);
                ChangeBrowsableState(nameof(DisplayQuilts), value);
                ChangeBrowsableState(nameof(DisplayCurves), value);
            }

            #endregion

            #region Preference Properties

            /// <summary>
            /// Key strings for the PreferenceKey attributes. Their text is separate from the
            /// property name, which is the key the getters and setters pass to the indexer.
            /// </summary>
            private const string FamilyInstanceNameKey = "Selmevex.Core.CadAdapter.ProEngineerAdvanced.FamilyInstanceName";
            private const string SimplifiedRepNameKey = "Selmevex.Core.CadAdapter.ProEngineerAdvanced.SimplifiedRepName";
            private const string MeshChordHeightKey = "Selmevex.Core.CadAdapter.ProEngineerAdvanced.MeshChordHeight";
            private const string MeshAngleControlKey = "Selmevex.Core.CadAdapter.ProEngineerAdvanced.MeshAngleControl";
            private const string PmiImportScopeKey = "Selmevex.Core.CadAdapter.ProEngineerAdvanced.PmiScope";
            /// <summary>
            /// These two keys use an Import segment instead of ProEngineerAdvanced, as does the
            /// inline key on PreserveImportedAttributeNames.
            /// </summary>
            private const string AttributeImportScopeKey = "Selmevex.Core.CadAdapter.Import.AttributesScope";
            private const string SupplementalGeometryImportScopeKey = "Selmevex.Core.CadAdapter.Import.SupplementalGeometryScope";
            /// <summary>
            /// The key of the one preference that controls the browsable state of the rest.
            /// </summary>
            private const string ShowAdvancedOptionsKey = "Selmevex.Core.CadAdapter.ProEngineerAdvanced.ShowAdvancedOptions";

            /// <summary>
            /// Specify a named instance from a family table
            /// </summary>
            [PreferenceKeyAttribute(ProEngineerAdvancedFileFormatImportPreferences.FamilyInstanceNameKey)]
            [System.ComponentModel.Category("Creo Parametric Advanced MBD Import Preferences")]
            [System.ComponentModel.DisplayName("Specify a named instance from a family table")]
            [System.ComponentModel.Description("The system will import the named instance from the family table. Leave the name blank and the system will prompt the user during import to choose a particular name from all instances found in the model's family table. If the user types in a name that cannot be found in the family table, the name in this field is appended with the text '(Not Found)' and the generic is imported. If a model does not contain any family table instances, this field is ignored and marked 'N/A'")]
            [System.Configuration.DefaultSettingValue("")]
            [System.Configuration.UserScopedSettingAttribute]
            [System.ComponentModel.Browsable(true)]
            public string FamilyInstanceName
            {
                get
                {
                    // The cast to string lets a null stored value through, so callers must handle
                    // null as well as a blank name.
                    return (string)this[nameof(FamilyInstanceName)];
                }
                set
                {
                    // The text is stored unchanged; this setter does no lookup against a family
                    // table.
                    this[nameof(FamilyInstanceName)] = value;
                }
            }

            /// <summary>
            /// Specify a named simplified rep
            /// </summary>
            [PreferenceKeyAttribute(ProEngineerAdvancedFileFormatImportPreferences.SimplifiedRepNameKey)]
            [System.ComponentModel.Category("Creo Parametric Advanced MBD Import Preferences")]
            [System.ComponentModel.DisplayName("Specify a named simplified rep")]
            [System.ComponentModel.Description("The system will import the named simplified rep. Leave the name blank and the system will import the default simplified rep. Enter 'Default Envelope Rep' to import the default envelope rep.")]
            [System.Configuration.DefaultSettingValue("")]
            [System.Configuration.UserScopedSettingAttribute]
            [System.ComponentModel.Browsable(true)]
            public string SimplifiedRepName
            {
                get
                {
                    // Like FamilyInstanceName, the value is returned as stored. Text such as
                    // 'Default Envelope Rep' is passed on verbatim for later code to interpret.
                    return (string)this[nameof(SimplifiedRepName)];
                }
                set
                {
                    // No validation happens here; any string is accepted and stored.
                    this[nameof(SimplifiedRepName)] = value;
                }
            }

            /// <summary>
            /// Show advanced options.
            /// </summary>
            [PreferenceKeyAttribute(ProEngineerAdvancedFileFormatImportPreferences.ShowAdvancedOptionsKey)]
            [System.ComponentModel.Category("More Import Options")]
            [System.ComponentModel.DisplayName("Show advanced options")]
            [System.ComponentModel.Description("Show advanced options.")]
            [System.Configuration.DefaultSettingValue("false")]
            [System.Configuration.UserScopedSettingAttribute]
            [System.ComponentModel.RefreshProperties(System.ComponentModel.RefreshProperties.All)]
            [System.ComponentModel.Browsable(true)]
            public bool ShowAdvancedOptions
            {
                get
                {
                    // This is an unboxing cast, so the stored object must be a boxed bool. A null
                    // would throw NullReferenceException rather than read as false.
                    return (bool)this[nameof(ShowAdvancedOptions)];
                }
                set
                {
                    // The value is stored before the browsable state changes, so by the time the
                    // grid refreshes all properties (RefreshProperties.All), the getter already
                    // returns the new flag.
                    this[nameof(ShowAdvancedOptions)] = value;
                    // Passing value instead of re-reading the property keeps the group in step
                    // with this assignment. For example, setting true un-hides all thirteen
                    // advanced properties in one step.
                    ChangeAdvancedBrowsableState(value);
                }
            }

            /// <summary>
            /// Chord height for Brep faces.
            /// </summary>
            [PreferenceKey(MeshChordHeightKey)]
            [System.ComponentModel.Category("More Import Options: Tessellated Brep Control Preferences")]
            [System.ComponentModel.DisplayName("Tessellation Chord Height")]
            [System.ComponentModel.Description("Specifies the maximum chord height in millimeters.")]
            [System.Configuration.DefaultSettingValue("0.2")]
            [System.Configuration.UserScopedSetting]
            [System.ComponentModel.Browsable(false)]
            public double MeshChordHeight
            {
                get
                {
                    // An unboxing cast needs a boxed double exactly. A stored int or string throws
                    // InvalidCastException instead of converting. The description states the unit
                    // as millimeters.
                    return (double)this[nameof(MeshChordHeight)];
                }
                set
                {
                    // Any double is stored as given; neither zero nor a negative chord height is
                    // rejected here.
                    this[nameof(MeshChordHeight)] = value;
                }
            }

            /// <summary>
            /// Angle control dial for mesh manager.
            /// </summary>
            [PreferenceKey(MeshAngleControlKey)]
            [System.ComponentModel.Category("More Import Options: Tessellated Brep Control Preferences")]
            [System.ComponentModel.DisplayName("Tessellation Angle Control")]
            [System.ComponentModel.Description("Regulates the amount of additional improvement provided along curves with small radii. The range is 0.0 to 1.0 where 0 results in no additional improvement.")]
            [System.Configuration.DefaultSettingValue("0.5")]
            [System.Configuration.UserScopedSetting]
            [System.ComponentModel.Browsable(false)]
            public double MeshAngleControl
            {
                get
                {
                    // Read back with the same unboxing rule as MeshChordHeight.
                    return (double)this[nameof(MeshAngleControl)];
                }
                set
                {
                    // The 0.0 to 1.0 range in the description is not enforced by this setter. A
                    // caller must keep the value inside it, for example 0.5, the declared default.
                    this[nameof(MeshAngleControl)] = value;
                }
            }
            
            /// <summary>
            /// Specifies whether to import quilts.
            /// </summary>
            [PreferenceKey("Selmevex.Core.CadAdapter.ProEngineerAdvanced.ImportQuilts")]
            [System.ComponentModel.Category("More Import Options: Filtering")]
            [System.ComponentModel.DisplayName("Import Quilts")]
            [System.ComponentModel.Description("If checked, quilt surfaces will be imported as supplemental geometry.")]
            [System.Configuration.DefaultSettingValue("false")]
            [System.Configuration.UserScopedSetting]
            [System.ComponentModel.Browsable(false)]
            public bool ImportQuilts
            {
                get
                {
                    // This flag decides whether quilts are imported as supplemental geometry.
                    // Their default visibility is the separate DisplayQuilts flag.
                    return (bool)this[nameof(ImportQuilts)];
                }
                set
                {
                    // ImportQuilts is not passed to the visitor in AcceptVisitor, so it is changed
                    // only through this setter.
                    this[nameof(ImportQuilts)] = value;
                }
            }

            /// <summary>
            /// Controls filtering of PMI.
            /// </summary>
            [PreferenceKeyAttribute("Selmevex.Core.CadAdapter.ProEngineerAdvanced.PmiScope")]
            [System.ComponentModel.Category("More Import Options: Filtering")]
            [System.ComponentModel.DisplayName("Import GD&T")]
            [System.ComponentModel.Description("Specifies how to import GD&T data. None means no GD&T is imported. TopLevel means GD&T that resides at the top level component. All means GD&T from all components. DisplayedInViews (recommended) means all top level notes and any GD&T annotations that are displayed in the top level combined state views.")]
            [System.Configuration.DefaultSettingValue("DisplayedInViews")]
            [System.Configuration.UserScopedSetting]
            [System.ComponentModel.Browsable(false)]
            public EPmiScope PmiImportScope
            {
                get
                {
                    // EPmiScope members have implicit values: TopLevel 0, All 1, None 2,
                    // DisplayedInViews 3. Reordering them changes the number behind each stored
                    // name.
                    return (EPmiScope)this[nameof(PmiImportScope)];
                }
                set
                {
                    // The enum is stored as given; a value cast from an out-of-range integer is
                    // not rejected.
                    this[nameof(PmiImportScope)] = value;
                }
            }
            
            /// <summary>
            /// Specifies whether to resolve attributes from top level component or all components or none.
            /// </summary>
            [PreferenceKey(AttributeImportScopeKey)]
            [System.ComponentModel.Category("More Import Options: Filtering")]
            [System.ComponentModel.DisplayName("Import Attributes")]
            [System.ComponentModel.Description("Specifies whether to import attributes data from top level component or all components or none.")]
            [System.Configuration.DefaultSettingValue("All")]
            [System.Configuration.UserScopedSetting]
            [System.ComponentModel.Browsable(false)]
            public EScope AttributeImportScope
            {
                get
                {
                    // The same unboxing rule applies, with EScope as the type. The declared
                    // default is All, while supplemental geometry defaults to TopLevel.
                    return (EScope)this[nameof(AttributeImportScope)];
                }
                set
                {
                    // The visitor writes back through this setter via the delegate built in
                    // AcceptVisitor.
                    this[nameof(AttributeImportScope)] = value;
                }
            }
            
            /// <summary>
            /// Specifies whether to resolve supplemental geometry from top level component or all components or none.
            /// </summary>
            [PreferenceKey(SupplementalGeometryImportScopeKey)]
            [System.ComponentModel.Category("More Import Options: Filtering")]
            [System.ComponentModel.DisplayName("Import Supplemental Geometry")]
            [System.ComponentModel.Description("Specifies whether to import supplemental geometry data (e.g. datum planes, coord systems) from top level component or all components or none.")]
            [System.Configuration.DefaultSettingValue("TopLevel")]
            [System.Configuration.UserScopedSetting]
            [System.ComponentModel.Browsable(false)]
            public EScope SupplementalGeometryImportScope
            {
                get
                {
                    // Read back exactly like AttributeImportScope. The two scopes are independent
                    // settings even though they share the EScope type.
                    return (EScope)this[nameof(SupplementalGeometryImportScope)];
                }
                set
                {
                    this[nameof(SupplementalGeometryImportScope)] = value;
                }
            }

            /// <summary>
            /// Specifies whether to preserve top level attribute  names on import.
            /// </summary>
            [PreferenceKey("Selmevex.Core.CadAdapter.Import.PreserveImportedAttributeNames")]
            [System.ComponentModel.Category("More Import Options: Filtering")]
            [System.ComponentModel.DisplayName("Preserve Top-Level Attribute Names")]
            [System.ComponentModel.Description("Enable this option to preserve the names of imported top-level attributes if child components contain attributes of the same name and a different attribute type. In an assembly, components may have attributes that share the same name but may have different data types due to attribute schema changes over the lifecycle of a product where an attribute data type may be changed from (for example) Float to String. This option is disabled by default.")]
            [System.Configuration.DefaultSettingValue("false")]
            [System.Configuration.UserScopedSetting]
            [System.ComponentModel.Browsable(false)]
            public bool PreserveImportedAttributeNames
            {
                get
                {
                    // The default is false, matching the description's statement that the option
                    // is off unless enabled.
                    return (bool)this[nameof(PreserveImportedAttributeNames)];
                }
                set
                {
                    // This flag is not visited in AcceptVisitor, so only direct assignment changes
                    // it.
                    this[nameof(PreserveImportedAttributeNames)] = value;
                }
            }

            /// <summary>
            /// Controls display state of datum axes.
            /// </summary>
            [PreferenceKey("Selmevex.Core.CadAdapter.ProEngineerAdvanced.DisplayDatumAxes")]
            [System.ComponentModel.Category("More Import Options: Supplemental Geometry Default Display Preferences")]
            [System.ComponentModel.DisplayName("Display Datum Axes")]
            [System.ComponentModel.Description("This setting defines the default display state for datum axes in combined views. The default may be overridden by Layer States or the Detail Tree.")]
            [System.Configuration.DefaultSettingValue("false")]
            [System.Configuration.UserScopedSetting]
            [System.ComponentModel.Browsable(false)]
            public bool DisplayDatumAxes
            {
                get
                {
                    // This and the other display flags only set default visibility in combined
                    // views. Per their descriptions, layer states or the detail tree may override
                    // it.
                    return (bool)this[nameof(DisplayDatumAxes)];
                }
                set
                {
                    // Stored as given; unlike ShowAdvancedOptions, nothing else reacts to the
                    // change.
                    this[nameof(DisplayDatumAxes)] = value;
                }
            }
            /// <summary>
            /// Controls display state of datum planes.
            /// </summary>
            [PreferenceKey("Selmevex.Core.CadAdapter.ProEngineerAdvanced.DisplayDatumPlanes")]
            [System.ComponentModel.Category("More Import Options: Supplemental Geometry Default Display Preferences")]
            [System.ComponentModel.DisplayName("Display Datum Planes")]
            [System.ComponentModel.Description("This setting defines the default display state for datum planes in combined views. The default may be overridden by Layer States.")]
            [System.Configuration.DefaultSettingValue("false")]
            [System.Configuration.UserScopedSetting]
            [System.ComponentModel.Browsable(false)]
            public bool DisplayDatumPlanes
            {
                get
                {
                    // Same pattern as DisplayDatumAxes: a boxed bool read through the indexer by
                    // property name.
                    return (bool)this[nameof(DisplayDatumPlanes)];
                }
                set
                {
                    this[nameof(DisplayDatumPlanes)] = value;
                }
            }
            /// <summary>
            /// Controls display state of datum points.
            /// </summary>
            [PreferenceKey("Selmevex.Core.CadAdapter.ProEngineerAdvanced.DisplayDatumPoints")]
            [System.ComponentModel.Category("More Import Options: Supplemental Geometry Default Display Preferences")]
            [System.ComponentModel.DisplayName("Display Datum Points")]
            [System.ComponentModel.Description("This setting defines the default display state for datum points in combined views. The default may be overridden by Layer States.")]
            [System.Configuration.DefaultSettingValue("false")]
            [System.Configuration.UserScopedSetting]
            [System.ComponentModel.Browsable(false)]
            public bool DisplayDatumPoints
            {
                get
                {
                    // Declared default false, like every other display flag in this class.
                    return (bool)this[nameof(DisplayDatumPoints)];
                }
                set
                {
                    this[nameof(DisplayDatumPoints)] = value;
                }
            }
            /// <summary>
            /// Controls display state of datum csys.
            /// </summary>
            [PreferenceKey("Selmevex.Core.CadAdapter.ProEngineerAdvanced.DisplayDatumCsys")]
            [System.ComponentModel.Category("More Import Options: Supplemental Geometry Default Display Preferences")]
            [System.ComponentModel.DisplayName("Display Datum Csys")]
            [System.ComponentModel.Description("This setting defines the default display state for datum Csys in combined views. The default may be overridden by Layer States.")]
            [System.Configuration.DefaultSettingValue("false")]
            [System.Configuration.UserScopedSetting]
            [System.ComponentModel.Browsable(false)]
            public bool DisplayDatumCsys
            {
                get
                {
                    // Renaming this property changes the indexer key nameof produces, so the
                    // setting would be read under a new name.
                    return (bool)this[nameof(DisplayDatumCsys)];
                }
                set
                {
                    this[nameof(DisplayDatumCsys)] = value;
                }
            }

            /// <summary>
            /// Controls display state of quilt surfaces.
            /// </summary>
            [PreferenceKey("Selmevex.Core.CadAdapter.ProEngineerAdvanced.DisplayQuilts")]
            [System.ComponentModel.Category("More Import Options: Supplemental Geometry Default Display Preferences")]
            [System.ComponentModel.DisplayName("Display Quilt Surfaces")]
            [System.ComponentModel.Description("This setting defines the default display state for quilt surfaces in combined views. The default may be overridden by Layer States.")]
            [System.Configuration.DefaultSettingValue("false")]
            [System.Configuration.UserScopedSetting]
            [System.ComponentModel.Browsable(false)]
            public bool DisplayQuilts
            {
                get
                {
                    // Visibility only; whether quilts are imported at all is ImportQuilts.
                    return (bool)this[nameof(DisplayQuilts)];
                }
                set
                {
                    this[nameof(DisplayQuilts)] = value;
                }
            }
            /// <summary>
            /// Controls display state of curves.
            /// </summary>
            [PreferenceKey("Selmevex.Core.CadAdapter.ProEngineerAdvanced.DisplayCurves")]
            [System.ComponentModel.Category("More Import Options: Supplemental Geometry Default Display Preferences")]
            [System.ComponentModel.DisplayName("Display Cosmetic Curves")]
            [System.ComponentModel.Description("This setting defines the default display state for cosmetic curves in combined views. The default may be overridden by Layer States.")]
            [System.Configuration.DefaultSettingValue("false")]
            [System.Configuration.UserScopedSetting]
            [System.ComponentModel.Browsable(false)]
            public bool DisplayCurves
            {
                get
                {
                    // The last of the six display flags; it is also the last name in
                    // ChangeAdvancedBrowsableState.
                    return (bool)this[nameof(DisplayCurves)];
                }
                set
                {
                    this[nameof(DisplayCurves)] = value;
                }
            }
            #endregion

            #region Public Methods

            /// <summary>
            /// overridden to visit preferences
            /// </summary>
            public override void AcceptVisitor(
                ActionInfo owningActionInfo, 
                FormatId formatId, 
                IRecipeVisitor visitor)
            {
                // The mapper builds the lookup from this instance. Each entry is then fetched by
                // property name, so every name used below must appear in what GetKeys returns.
                var prefDic = PreferenceOptionMapper.GetKeys(this);

                //visit the settings - note the delegates that access these are called lazily
                visitor.VisitSimplePreference(owningActionInfo, formatId, prefDic[nameof(MeshChordHeight)], MeshChordHeight, val => MeshChordHeight = val);
                // Each call passes the current value as a snapshot and a lambda that captures
                // this. A later write through the lambda goes through the property setter into
                // this same settings instance.
                visitor.VisitSimplePreference(owningActionInfo, formatId, prefDic[nameof(MeshAngleControl)], MeshAngleControl, val => MeshAngleControl = val);

                // The three scope preferences follow the two mesh settings. Both kinds of scope
                // are visited, while PreserveImportedAttributeNames, ImportQuilts and the display
                // flags are not.
                visitor.VisitSimplePreference(owningActionInfo, formatId, prefDic[nameof(PmiImportScope)], PmiImportScope, val => PmiImportScope = val);
                visitor.VisitSimplePreference(owningActionInfo, formatId, prefDic[nameof(AttributeImportScope)], AttributeImportScope, val => AttributeImportScope = val);
                visitor.VisitSimplePreference(owningActionInfo, formatId, prefDic[nameof(SupplementalGeometryImportScope)], SupplementalGeometryImportScope, val => SupplementalGeometryImportScope = val);

                // The two name preferences go last. Seven preferences are visited in total;
                // ShowAdvancedOptions is not among them.
                visitor.VisitSimplePreference(owningActionInfo, formatId, prefDic[nameof(FamilyInstanceName)], FamilyInstanceName, val => FamilyInstanceName = val);
                visitor.VisitSimplePreference(owningActionInfo, formatId, prefDic[nameof(SimplifiedRepName)], SimplifiedRepName, val => SimplifiedRepName = val);
            }

            #endregion
        }

		#endregion

        #region Internal Types

        /// <summary>
        /// Actions that a simplified representation may apply to an item.
        /// </summary>
        protected enum ProSimpRepActionType
        {
            /// <summary>
            /// No action.
            /// </summary>
            PRO_SIMPREP_NONE,
            /// <summary>
            /// Reverses original action (include/exclude).
            /// </summary>
            PRO_SIMPREP_REVERSE,
            /// <summary>
            /// Includes the item.
            /// </summary>
            PRO_SIMPREP_INCLUDE,
            /// <summary>
            /// Excludes the item.
            /// </summary>
            PRO_SIMPREP_EXCLUDE,
            /// <summary>
            /// Substitutes one item with another.
            /// </summary>
            PRO_SIMPREP_SUBSTITUTE,
            /// <summary>
            /// Lightweight geometry only (no graphics).
            /// </summary>
            PRO_SIMPREP_GEOM,
            /// <summary>
            /// Graphics only with no high quality geometry.
            /// </summary>
            PRO_SIMPREP_GRAPHICS,
            /// <summary>
            /// Represents the symbolic form of the object.
            /// </summary>
            PRO_SIMPREP_SYMB,
            /// <summary>
            /// Replaces each item with a box whose boundaries are all item boundaries and whose interior is filled in.
            /// </summary>
            PRO_SIMPREP_BOUNDBOX,
            /// <summary>
            /// Replaces the item with a default envelope.
            /// </summary>
            PRO_SIMPREP_DEFENV,
            /// <summary>
            /// Lightweight geometry only (no graphics).
            /// </summary>
            PRO_SIMPREP_LIGHT_GRAPH
        }
        /// <summary>
        /// Both members have explicit values, so reordering them leaves their numbers unchanged.
        /// Casting an integer outside these two values gives an unnamed ProPlaneType, which a
        /// switch must handle with a default branch.
        /// </summary>
        private enum ProPlaneType
        {
            ProPlane3D = 222,
            ProPlaneFlatToScreen = 223
        }

        /// <summary>
        /// Annotation types.
        /// </summary>
        private enum ProGdtType
        {
            /// <summary>
            /// The annotation kinds run contiguously from 700 to 711, one value per member. Adding
            /// a kind means choosing a new explicit number that does not collide with these.
            /// </summary>
            ProNote = 700,
            ProDimension = 701,
            ProRefDimension = 702,
            ProFeatureControlFrame = 703,
            ProDatumTarget = 704,
            ProLineWeld = 705,
            ProSpotWeld = 706,
            ProSurfaceFinish = 707,
            ProSymbolInstance = 708,
            ProDatumFeatureSymbol = 709,
            ProCosmeticThread = 710,
            ProTable = 711,
            /// <summary>
            /// Unknown has its own explicit value outside the 700 to 711 run, so a range check on
            /// that run excludes it.
            /// </summary>
            Unknown = 666
        }
        #endregion
    }
}
