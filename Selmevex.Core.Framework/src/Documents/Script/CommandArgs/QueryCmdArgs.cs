/*
 * Holds one recipe query: its name, category and logging flag, the query expression, and an
 * ordered list of action args that run on what the query finds. Reading takes two steps.
 * ReadXmlAttributes sets the scalar fields and empties the action list. ReadXmlElement then
 * handles one child at a time, loading the Query element or building one action per QueryAction
 * element through the command set. WriteXmlContent emits the same layout, and Clone gives a copy
 * its own expression and its own action objects.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.DynamicObjectModel;
using Selmevex.Core.Framework.Factory;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.Documents.Script.CommandArgs
{
    /// <summary>
    /// A query of the recipe: its name, category and expression, and the actions run on what it
    /// finds. In a recipe: Action name="..." category="..." logNumberOfResults="..." holding the
    /// Query element and one QueryAction command="..." element per action, around the action's
    /// own Action element.
    /// </summary>
    [Serializable]
    public class QueryCmdArgs : CadCommandArgs, IQueryCmdArgs
    {
        /// <summary>
        /// The order is the order in which QueryAction elements were read or actions were added,
        /// and it is the order they are written back.
        /// </summary>
        private List<ICadCommandArgs> actions = new List<ICadCommandArgs>();

        public QueryCmdArgs(string commandName) : base(commandName)
        {
        }

        public string Name { get; set; }
        public QueryCategory Category { get; set; }
        public QueryExpression Query { get; set; } = new QueryExpression();
        public bool LogNumberOfResults { get; set; }

        public IEnumerable<ICadCommandArgs> Actions => actions;

        /// <summary>
        /// The query's own id comes first, then each action's id in list order. For example, a
        /// query with id 5 and actions 7 and 9 gives [5, 7, 9].
        /// </summary>
        public override int[] ActionIds => new[] { ActionId }.Concat(actions.Select(a => a.ActionId)).ToArray();

        public void AddAction(ICadCommandArgs args) => actions.Add(args);

        /// <summary>
        /// Removes every action of that type and reports whether at least one was removed.
        /// </summary>
        public bool RemoveActions(ECadCommandType commandType) => actions.RemoveAll(a => a.CadCommandType == commandType) > 0;

        public bool HasAction(ECadCommandType commandType) => actions.Any(a => a.CadCommandType == commandType);

        /// <summary>
        /// Returns a list copy, so a caller may remove actions while walking the result.
        /// </summary>
        public IEnumerable<ICadCommandArgs> GetActions(ECadCommandType commandType) => actions.Where(a => a.CadCommandType == commandType).ToList();

        public override ICommandArgs Clone()
        {
            var clone = (QueryCmdArgs)base.Clone();
            clone.Query = Query?.DeepCopy();
            clone.actions = actions.Select(a => (ICadCommandArgs)a.Clone()).ToList();
            return clone;
        }

        protected override void ReadXmlAttributes(XmlReader reader, IFingerprintCatalog fingerprintCatalog)
        {
            Name = reader.GetAttribute("name");
            string category = reader.GetAttribute("category");
            // A missing category reads as Recipe. Enum.Parse is case-sensitive here and throws on
            // a name that isn't a QueryCategory member.
            Category = category == null ? QueryCategory.Recipe : (QueryCategory)Enum.Parse(typeof(QueryCategory), category);
            // Only the exact text true sets the flag. Anything else, including a missing
            // attribute, gives false, which fits what XmlConvert.ToString writes.
            LogNumberOfResults = reader.GetAttribute("logNumberOfResults") == "true";
            // Clearing here keeps a second read from appending the new QueryAction actions to the
            // old ones.
            actions.Clear();
        }

        protected override bool ReadXmlElement(XmlReader reader, Version scriptVersion, IFingerprintCatalog fingerprintCatalog)
        {
            if (reader.LocalName == "Query")
            {
                Query = new QueryExpression();
                Query.ReadXml(reader, scriptVersion);
                reader.Read();
                return true;
            }

            if (reader.LocalName != "QueryAction")
                return false;
            string commandName = reader.GetAttribute("command");
            // The command is looked up by name in the current command set. An unknown name stops
            // reading with an error naming the query and the command.
            var command = ((ICommandSetProvider)CoreToolkitFactory.Instance).GetCommandSet().GetNewCommandInstance(commandName)
                          ?? throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "The query '{0}' uses the command '{1}', which is not available.", Name, commandName));
            var action = (ICadCommandArgs)command.CreateCommandArgs();
            // Steps inside QueryAction, skips whitespace to the nested Action element, and lets
            // the action read it. It then consumes the closing QueryAction tag.
            reader.ReadStartElement();
            reader.MoveToContent();
            action.ReadXml(reader, scriptVersion, fingerprintCatalog);
            reader.MoveToContent();
            reader.ReadEndElement();
            actions.Add(action);
            return true;
        }

        protected override void WriteXmlContent(XmlWriter writer, IFingerprintCatalog fingerprintCatalog)
        {
            // A null name is left out, so it reads back as null.
            if (Name != null)
                writer.WriteAttributeString("name", Name);
            writer.WriteAttributeString("category", Category.ToString());
            writer.WriteAttributeString("logNumberOfResults", XmlConvert.ToString(LogNumberOfResults));
            Query?.WriteXml(writer);
            foreach (var action in actions)
            {
                writer.WriteStartElement("QueryAction");
                writer.WriteAttributeString("command", action.CommandName);
                action.WriteXml(writer, fingerprintCatalog);
                writer.WriteEndElement();
            }
        }
    }
}
