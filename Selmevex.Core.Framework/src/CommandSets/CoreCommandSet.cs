/*
 * Holds validated command entries in two dictionaries, one keyed by command name and one by type,
 * and builds a new command object on each request by name. An unknown name or a failed
 * construction is logged and yields null rather than throwing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Selmevex.Core.Framework.Logging;
using Selmevex.Core.Framework.Logging.Documents;

namespace Selmevex.Core.Framework.CommandSets
{
    public class CoreCommandSet : ICommandSet
    {
        private readonly Dictionary<string, ICommandInformation> commandNameToInfoMap = new Dictionary<string, ICommandInformation>();
        private readonly Dictionary<Type, ICommandInformation> commandTypeToInfoMap = new Dictionary<Type, ICommandInformation>();

        public int CommandCount
        {
            // Counts distinct names, so two types registered under one name count once.
            get { return this.commandNameToInfoMap.Count; }
        }

        public ICommand GetNewCommandInstance(string commandName)
        {
            ICommand commandInstance = null;
            // A null name throws ArgumentNullException from the dictionary; an unknown name leaves
            // commandInfo null.
            this.commandNameToInfoMap.TryGetValue(commandName, out ICommandInformation commandInfo);

            if (commandInfo != null)
            {
                var exceptionMessage = "The command does not implement ICommand";

                try
                {
                    // Needs a public parameterless constructor; a constructor exception is caught,
                    // and its text replaces the default message in the log.
                    commandInstance = Activator.CreateInstance(commandInfo.CommandType) as ICommand;
                }
                catch (Exception e)
                {
                    exceptionMessage = e.ToString();
                }

                if (commandInstance == null)
                {
                    LoggingDocument.Instance.Log(LoggingLevel.Error, "error",
                                     string.Format(CultureInfo.CurrentCulture, "'{0}' could not be instantiated. Error:  {1}",
                                                   commandInfo.CommandType.FullName, exceptionMessage));
                }
            }
            else
            {
                LoggingDocument.Instance.Log(LoggingLevel.Error, "error",
                                 string.Format(CultureInfo.CurrentCulture, "'{0}' is not a member of the command set.", commandName));
            }

            return commandInstance;
        }

        public void AddCommandInfo(ICommandInformation commandInfo)
        {
            // Indexer assignment overwrites, so a later entry with the same name or type replaces
            // the earlier one without error.
            this.commandNameToInfoMap[commandInfo.CommandName] = commandInfo;
            this.commandTypeToInfoMap[commandInfo.CommandType] = commandInfo;
        }
    }
}
