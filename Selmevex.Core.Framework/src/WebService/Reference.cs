/*
 * Defines data contracts for a service request that runs a recipe. One class carries a run id,
 * recipe name, metadata, priority, content and component ids, and a list of setting updates. Two
 * structs describe a single recipe setting, one of them with a replacement value. Every member is
 * a plain field-backed property marked as a data member, so the wire shape follows the property
 * names. RecipeUpdateSetting also turns action type text into an ECadCommandType.
 */
namespace Selmevex.Core.Framework.WebService {
    using System.Runtime.Serialization;

    /// <summary>
    /// With no Name or Namespace given, the contract name comes from the class name and its
    /// namespace from the CLR namespace, so renaming either changes what clients see.
    /// </summary>
    [DataContractAttribute()]
    public class RunRecipeServiceInputParameters {

        private System.Guid RunIdField;

        private string RecipeNameField;

        private string RunMetaDataField;

        private string RunPriorityField;

        private System.Collections.Generic.List<RecipeUpdateSetting> RecipeUpdatesField;

        private string ContentIdField;

        private string ComponentIdField;

        /// <summary>
        /// Strings start empty and RunId starts as Guid.Empty, while RecipeUpdates stays null until
        /// assigned. A DataContractSerializer does not call this constructor when it creates the
        /// object, so members missing from a message are left at null there.
        /// </summary>
        public RunRecipeServiceInputParameters() {
            this.RunIdField = System.Guid.Empty;
            this.RecipeNameField = string.Empty;
            this.RunMetaDataField = string.Empty;
            this.RunPriorityField = string.Empty;
            this.ContentIdField = string.Empty;
            this.ComponentIdField = string.Empty;
        }
        
        /// <summary>
        /// Without a Name, each data member uses its property name on the wire, and members without
        /// an Order are serialized in alphabetical order.
        /// </summary>
        [DataMemberAttribute()]
        public System.Guid RunId {
            get {
                return this.RunIdField;
            }
            set {
                this.RunIdField = value;
            }
        }
        
        [DataMemberAttribute()]
        public string RecipeName {
            get {
                return this.RecipeNameField;
            }
            set {
                this.RecipeNameField = value;
            }
        }
        
        [DataMemberAttribute()]
        public string RunMetaData {
            get {
                return this.RunMetaDataField;
            }
            set {
                this.RunMetaDataField = value;
            }
        }
        
        /// <summary>
        /// Kept as free text; nothing here checks or parses it.
        /// </summary>
        [DataMemberAttribute()]
        public string RunPriority {
            get {
                return this.RunPriorityField;
            }
            set {
                this.RunPriorityField = value;
            }
        }
        
        /// <summary>
        /// The list holds structs, so changing one item means reading it, changing the copy and
        /// storing it back at the same index.
        /// </summary>
        [DataMemberAttribute()]
        public System.Collections.Generic.List<RecipeUpdateSetting> RecipeUpdates {
            get {
                return this.RecipeUpdatesField;
            }
            set {
                this.RecipeUpdatesField = value;
            }
        }
        
        [DataMemberAttribute()]
        public string ContentId {
            get {
                return this.ContentIdField;
            }
            set {
                this.ContentIdField = value;
            }
        }
        
        [DataMemberAttribute()]
        public string ComponentId {
            get {
                return this.ComponentIdField;
            }
            set {
                this.ComponentIdField = value;
            }
        }
    }
    
    /// <summary>
    /// Represents a name-value pair of a recipe setting.
    /// </summary>
    [DataContractAttribute()]
    public struct RecipeSetting {

        /// <summary>
        /// As a struct, a default RecipeSetting has zero for ActionId and SequenceNumber and null
        /// for each string.
        /// </summary>
        private int ActionIdField;

        private string ActionTypeField;

        private string FormatIdField;

        private int SequenceNumberField;

        private string SettingNameField;

        private string SettingValueField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int ActionId {
            get {
                return this.ActionIdField;
            }
            set {
                this.ActionIdField = value;
            }
        }
        
        /// <summary>
        /// Kept as text; GetActionType on RecipeUpdateSetting can turn such text into an
        /// ECadCommandType.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ActionType {
            get {
                return this.ActionTypeField;
            }
            set {
                this.ActionTypeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string FormatId {
            get {
                return this.FormatIdField;
            }
            set {
                this.FormatIdField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int SequenceNumber {
            get {
                return this.SequenceNumberField;
            }
            set {
                this.SequenceNumberField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string SettingName {
            get {
                return this.SettingNameField;
            }
            set {
                this.SettingNameField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string SettingValue {
            get {
                return this.SettingValueField;
            }
            set {
                this.SettingValueField = value;
            }
        }
    }

    /// <summary>
    /// Represents a name-value pair of a recipe setting with a replacement value.
    /// </summary>
    [DataContractAttribute()]
    public struct RecipeUpdateSetting {

        /// <summary>
        /// Holds the same members as RecipeSetting plus ReplacementValue, with the same zero and
        /// null defaults.
        /// </summary>
        private int ActionIdField;

        private string ActionTypeField;

        private string FormatIdField;

        private int SequenceNumberField;

        private string SettingNameField;

        private string SettingValueField;

        /// <summary>
        /// Defaults to null like the other strings, since the struct has no constructor that sets
        /// it.
        /// </summary>
        private string ReplacementValueField;

        [System.Runtime.Serialization.DataMemberAttribute()]
        public int ActionId {
            get {
                return this.ActionIdField;
            }
            set {
                this.ActionIdField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ActionType {
            get {
                return this.ActionTypeField;
            }
            set {
                this.ActionTypeField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string FormatId {
            get {
                return this.FormatIdField;
            }
            set {
                this.FormatIdField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public int SequenceNumber {
            get {
                return this.SequenceNumberField;
            }
            set {
                this.SequenceNumberField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string SettingName {
            get {
                return this.SettingNameField;
            }
            set {
                this.SettingNameField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string SettingValue {
            get {
                return this.SettingValueField;
            }
            set {
                this.SettingValueField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ReplacementValue {
            get {
                return this.ReplacementValueField;
            }
            set {
                this.ReplacementValueField = value;
            }
        }

        /// <summary>
        /// Parses with Enum.TryParse, which is case-sensitive and also accepts numeric text, so 7
        /// becomes the value 7 whether or not a member has it. Null or unmatched text gives None.
        /// </summary>
        public static Selmevex.Core.Framework.Utility.ECadCommandType GetActionType(string actionTypeText) {
            return System.Enum.TryParse(actionTypeText, out Selmevex.Core.Framework.Utility.ECadCommandType type) ? type : Selmevex.Core.Framework.Utility.ECadCommandType.None;
        }
    }
}
