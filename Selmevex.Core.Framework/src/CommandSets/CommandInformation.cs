/*
 * Pairs a command type with the name from its member attribute, which the provider then validates
 * and the command set indexes by name and by type.
 */
using System;
using System.Globalization;
using Selmevex.Core.Framework.Logging.Documents;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.CommandSets
{
    public class CommandInformation : ICommandInformation
    {
        private readonly CoreCommandSetMemberAttribute commandSetMemberAttribute;

        public CommandInformation(Type commandType, CoreCommandSetMemberAttribute commandSetMemberAttribute)
        {
            this.CommandType = commandType;
            this.commandSetMemberAttribute = commandSetMemberAttribute;
        }

        public string CommandName
        {
            get
            {
                // Null when the type has no attribute; the provider's validation then rejects the
                // entry because the name is empty.
                return this.commandSetMemberAttribute?.CommandName;
            }
        }

        public Type CommandType { get; }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "Command:  '{0}';  Type:  '{1}'", this.CommandName, this.CommandType);
        }
    }
}
