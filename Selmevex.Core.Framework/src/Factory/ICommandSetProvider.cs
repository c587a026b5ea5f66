/*
 * Contract for anything that hands out a command set.
 */
using Selmevex.Core.Framework.CommandSets;

namespace Selmevex.Core.Framework.Factory
{
    public interface ICommandSetProvider
    {
        ICommandSet GetCommandSet();
    }
}
