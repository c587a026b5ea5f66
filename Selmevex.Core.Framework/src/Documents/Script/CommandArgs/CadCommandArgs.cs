using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Xml;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.DynamicObjectModel;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.Documents.Script.CommandArgs
{
    /// <summary>
    /// Base of the recipe actions: one action of a command, with its action id and execute mode.
    /// In a recipe an action is an "Action" element; subclasses add their attributes and child
    /// elements through ReadXmlContent and WriteXmlContent.
    /// </summary>
    [Serializable]
    public abstract class CadCommandArgs : ICadCommandArgs
    {
        public const string ActionElementName = "Action";

        /// <summary>
        /// Action ids are unique in the process: every new action takes the next id, and an action
        /// read from a recipe moves the counter past its id.
        /// </summary>
        private static int highestActionId;

        protected CadCommandArgs(string commandName)
        {
            CommandName = commandName;
            ActionId = AllocateNewActionId();
            ExecuteMode = EExecuteType.ApplyAction;
        }

        public string CommandName { get; }

        public int ActionId { get; private set; }

        public virtual int[] ActionIds => new[] { ActionId };

        public virtual bool ClearMyAttributesBeforeExecute => false;

        public ActionInfo ActionInfo => new ActionInfo(ActionId, CadCommandType);

        public virtual ECadCommandType CadCommandType => CadCommandNames.GetCommandEnumFromStringName(CommandName);

        public EExecuteType ExecuteMode { get; set; }

        public int AllocateNewActionId()
        {
            return Interlocked.Increment(ref highestActionId);
        }

        public void ChangeActionId(int newId)
        {
            ActionId = newId;
            NoteActionIdInUse(newId);
        }

        private static void NoteActionIdInUse(int actionId)
        {
            int highest;
            while (actionId > (highest = highestActionId))
            {
                Interlocked.CompareExchange(ref highestActionId, actionId, highest);
            }
        }

        /// <summary>
        /// A copy with the same action id; deep enough that changing the copy leaves this action
        /// as it is.
        /// </summary>
        public virtual ICommandArgs Clone()
        {
            return (ICommandArgs)MemberwiseClone();
        }

        public virtual ICommandArgs Preprocess(IDictionary<string, string> preprocessorVariables)
        {
            return Clone();
        }

        /// <summary>
        /// The same action: the same command and the same action id.
        /// </summary>
        public virtual bool Matches(ICommandArgs arg)
        {
            return arg != null && arg.CommandName == CommandName && arg.ActionId == ActionId;
        }

        public virtual bool MergeFrom(ICommandArgs args)
        {
            return false;
        }

        public virtual IEnumerable<AttributeUsage> GetAttributeUsages()
        {
            return Enumerable.Empty<AttributeUsage>();
        }

        public virtual void AcceptVisitor(IRecipeVisitor visitor)
        {
        }

        /// <summary>
        /// An action that no query drives targets no entities.
        /// </summary>
        public virtual void PrepareForQuery(ICadProduct product, ICadEntity[] resultSet,
            out IEnumerable<ICadEntity> targetedEntities, out Action<ICommandArgs, ICadEntity> setupArgsAction,
            out Func<ICadCommand> createCommandFunc)
        {
            targetedEntities = Enumerable.Empty<ICadEntity>();
            setupArgsAction = null;
            createCommandFunc = null;
        }

        /// <summary>
        /// Reads the Action element the reader is on, and leaves the reader after it.
        /// </summary>
        public void ReadXml(XmlReader reader, Version scriptVersion, IFingerprintCatalog fingerprintCatalog)
        {
            reader.MoveToContent();
            string actionId = reader.GetAttribute("actionId");
            if (actionId != null)
                ChangeActionId(int.Parse(actionId, CultureInfo.InvariantCulture));
            string executeMode = reader.GetAttribute("executeMode");
            if (executeMode != null)
                ExecuteMode = (EExecuteType)Enum.Parse(typeof(EExecuteType), executeMode);
            ReadXmlAttributes(reader, fingerprintCatalog);

            if (reader.IsEmptyElement)
            {
                reader.Read();
                return;
            }

            reader.ReadStartElement();
            while (reader.MoveToContent() == XmlNodeType.Element)
            {
                if (!ReadXmlElement(reader, scriptVersion, fingerprintCatalog))
                    reader.Skip();
            }

            reader.ReadEndElement();
        }

        public void WriteXml(XmlWriter writer, IFingerprintCatalog fingerprintCatalog)
        {
            writer.WriteStartElement(ActionElementName);
            writer.WriteAttributeString("actionId", ActionId.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("executeMode", ExecuteMode.ToString());
            WriteXmlContent(writer, fingerprintCatalog);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads the subclass's attributes of the Action element.
        /// </summary>
        protected virtual void ReadXmlAttributes(XmlReader reader, IFingerprintCatalog fingerprintCatalog)
        {
        }

        /// <summary>
        /// Reads one child element the reader is on and returns true, or returns false to have it
        /// skipped.
        /// </summary>
        protected virtual bool ReadXmlElement(XmlReader reader, Version scriptVersion, IFingerprintCatalog fingerprintCatalog)
        {
            return false;
        }

        /// <summary>
        /// Writes the subclass's attributes first, then its child elements.
        /// </summary>
        protected virtual void WriteXmlContent(XmlWriter writer, IFingerprintCatalog fingerprintCatalog)
        {
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0} action {1}", CommandName, ActionId);
        }
    }
}
