using System;

namespace Selmevex.Core.Framework.CommandSets
{
    /// <summary>
    /// Binds a command parameter to a script variable: before the command runs the variable's
    /// value is put into the parameter, and an output parameter's value is put back into the
    /// variable afterwards.
    /// </summary>
    [Serializable]
    public class CoreCommandParameterBinding
    {
        public CoreCommandParameterBinding(string parameterName, string variableName)
        {
            ParameterName = parameterName;
            VariableName = variableName;
        }

        public string ParameterName { get; }

        public string VariableName { get; }
    }
}
