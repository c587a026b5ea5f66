/*
 * Collects command descriptions from one assembly or from every .dll in a folder, and keeps only
 * those that pass validation. Each non-abstract type that CoreLoadAssembly.GetTypes returns for
 * the ICommand name is wrapped with its member attribute. It is then checked for a non-empty name
 * and a real ICommand implementation, and dropped silently if a check fails. An assembly that
 * throws while loading is logged and skipped, so the other files still contribute. A
 * DirectoryNotFoundException returns the entries gathered so far.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Selmevex.Core.Framework.Logging;
using Selmevex.Core.Framework.Logging.Documents;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.CommandSets
{
    public class CommandInformationProvider
    {
        public IList<ICommandInformation> GetAllCommandInformation(string commandSetPath)
        {
            var allCommandInformation = new List<ICommandInformation>();
            try
            {
                var path = new DirectoryInfo(commandSetPath);
                // DirectoryInfo also accepts a file path; the Directory attribute bit chooses
                // between scanning the folder and loading the path as one assembly.
                if ((path.Attributes & FileAttributes.Directory) > 0)
                {
                    foreach (var file in path.GetFiles("*.dll"))
                    {
                        GetCommandInformationFromAssembly(file.FullName, allCommandInformation);
                    }
                }
                else
                {
                    GetCommandInformationFromAssembly(commandSetPath, allCommandInformation);
                }
            }
            catch (DirectoryNotFoundException)
            {
            }
            return allCommandInformation.AsReadOnly();
        }

        private static ICommandInformation GetInformationFromType(Type commandType)
        {
            return new CommandInformation(commandType, GetCommandSetMemberAttribute(commandType));
        }

        private static void ValidateCommand(ICommandInformation commandInfo)
        {
            if (commandInfo == null)
            {
                throw new CoreException("Command Info is null!");
            }
            // A type that lacks CoreCommandSetMemberAttribute arrives with a null name and stops
            // here.
            if (string.IsNullOrEmpty(commandInfo.CommandName))
            {
                throw new CoreException("Command name is missing!");
            }
            if (commandInfo.CommandType == null)
            {
                throw new CoreException("Command type is missing!");
            }
            if (!TypeImplementsICommand(commandInfo.CommandType))
            {
                throw new CoreException("Command does not implement ICommand!");
            }
        }

        private static void GetCommandInformationFromAssembly(string commandAssemblyFullPath,
            ICollection<ICommandInformation> allCommandInformation)
        {
            try
            {
                var commandElements = CoreLoadAssembly.GetTypes(commandAssemblyFullPath, typeof (ICommand).FullName);
                foreach (var commandElement in commandElements)
                {
                    if (commandElement.IsAbstract)
                    {
                        continue; //Ignoring abstract class elements
                    }

                    var commandInfo = GetInformationFromType(commandElement);
                    // Rejections are swallowed per type, so one unnamed class does not cost the
                    // assembly's other commands.
                    try
                    {
                        ValidateCommand(commandInfo);
                    }
                    catch (CoreException)
                    {
                        continue;
                    }

                    allCommandInformation.Add(commandInfo);
                }
            }
            catch (Exception e)
            {
                // Reached for failures outside validation; types already added from this assembly
                // stay in the list.
                LoggingDocument.Instance.Log(LoggingLevel.Error, "error", "Exception in GetCommandInformationFromAssembly: " + e.ToString());
            }
        }

        private static CoreCommandSetMemberAttribute GetCommandSetMemberAttribute(ICustomAttributeProvider commandType)
        {
            // Inherited attributes are ignored, so a subclass of a named command has no name
            // unless it declares its own attribute.
            return commandType?.GetCustomAttributes(false).OfType<CoreCommandSetMemberAttribute>().FirstOrDefault();
        }

        private static bool TypeImplementsICommand(Type type)
        {
            var filterCriteria = typeof(ICommand);
            var interfaceFilter = new TypeFilter(InterfaceFilter);
            // FindInterfaces also covers inherited interfaces; any match against ICommand means
            // the type qualifies.
            var implementedInterface = type.FindInterfaces(interfaceFilter, filterCriteria);
            return (implementedInterface.Length > 0);
        }

        private static bool InterfaceFilter(Type typeObj, object criteriaObj)
        {
            return typeObj == criteriaObj as Type;
        }
    }
}
