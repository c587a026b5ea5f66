using System;
using System.Collections.Generic;
using System.Linq;
using Selmevex.Core.Framework.CommandSets;

namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// Command and binding list of a script command
    /// </summary>
    public class ScriptCommandContainer
    {
        /// <summary>
        /// The command must not be null; bindingInfo is not checked, and ToString enumerates it.
        /// </summary>
        public ScriptCommandContainer(ICommand command, IList<CoreCommandParameterBinding> bindingInfo)
        {
            if (command == null)
            {
                throw new ArgumentNullException("command", "The command cannot be null.");
            }
            Command = command;
            BindingList = bindingInfo;
        }

        public ICommand Command { get; private set; }

        public IList<CoreCommandParameterBinding> BindingList { get; private set; }

        /// <summary>
        /// Returns a <see cref="T:System.String"/> that represents the current <see cref="T:System.Object"/>.
        /// </summary>
        /// <returns>
        /// A <see cref="T:System.String"/> that represents the current <see cref="T:System.Object"/>.
        /// </returns>
        public override string ToString()
        {
            // Produces, for example, "Cmd   (Inst)   {a=xb=y}". Bindings are joined without a
            // separator. A null BindingList throws here.
            return string.Format("{0}   ({1})   {{{2}}}", Command.CommandName, Command.InstanceName,
                BindingList.Aggregate("", (s, binding) => s + binding.ParameterName + "=" + binding.VariableName));
        }
    }
}
