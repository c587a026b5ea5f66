/*
 * Marks a class as a command-set member and supplies the name the command set registers it under.
 */
using System;

namespace Selmevex.Core.Framework.CommandSets
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CoreCommandSetMemberAttribute : Attribute
    {
        public CoreCommandSetMemberAttribute(string commandName)
        {
            this.CommandName = commandName;
        }

        public string CommandName { get; }
    }
}
