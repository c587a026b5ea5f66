/*
 * The name and type by which the command set indexes a command.
 */
using System;

namespace Selmevex.Core.Framework.CommandSets
{
    public interface ICommandInformation
    {
        string CommandName { get; }
        Type CommandType { get; }
    }
}
