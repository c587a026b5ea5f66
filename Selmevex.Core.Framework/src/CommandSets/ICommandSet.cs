using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.CommandSets
{
    /// <summary> Interface for command sets to define and execute icommands </summary>
    public interface ICommandSet
    {
        /// <summary> Method to get an new command instance </summary>
        /// <param name="commandName">name of command to get, not null</param>
        ICommand GetNewCommandInstance(string commandName);
    }
}
