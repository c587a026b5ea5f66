using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.Documents.Script.Commands
{
    /// <summary>
    /// Common part of the recipe commands that work on a PDF document (document properties,
    /// watermarks): each action names its PDF document, and an action that can't be done fails
    /// with the reason, without stopping the others.
    /// </summary>
    public abstract class PdfDocumentCmd : CadCommand
    {
        private readonly Func<string, ICommandArgs> createCommandArgs;
        private readonly Func<ICommandArgs, string> getDocumentFilename;

        protected PdfDocumentCmd(string commandName, Func<string, ICommandArgs> createCommandArgs, Func<ICommandArgs, string> getDocumentFilename)
            : base(CadCommandNames.GetUserFriendlyActionNameFromCommandName(commandName), CadCommandNames.GetUserFriendlyActionNameFromCommandName(commandName), 0, 0)
        {
            CommandName = commandName;
            this.createCommandArgs = createCommandArgs;
            this.getDocumentFilename = getDocumentFilename;
        }

        public override string CommandName { get; }

        public override ICommandArgs CreateCommandArgs()
        {
            return createCommandArgs(CommandName);
        }

        /// <summary>
        /// Does the work of one action on its PDF document; throws when it can't.
        /// </summary>
        protected abstract void Execute(ICommandArgs args, string documentFilename);

        public override ICommandOutputArgs ExecuteCommand(IScriptDocument recipe, IEnumerable<ICommandArgs> argsList, ProgressTracker progressTracker, bool refreshErrorChecking = true)
        {
            ICommandOutputArgs output = CoreCommandOutputArgs.SucceededArgs;
            foreach (ICommandArgs args in argsList.Where(a => !(a is ICadCommandArgs cadArgs) || cadArgs.ExecuteMode != EExecuteType.NoAction))
            {
                string documentFilename = getDocumentFilename(args);
                try
                {
                    Execute(args, documentFilename);
                }
                catch (Exception exception)
                {
                    AddFailure(output, args, documentFilename, $"{UserFriendlyActionName} on '{documentFilename}' failed: {exception.Message}");
                }
            }

            return output;
        }

        /// <summary>
        /// Reads the PDF document into memory, so that it can be saved in place; a missing file
        /// or one that is not a PDF ends with that reason.
        /// </summary>
        public static PdfDocument OpenPdf(string filename, PdfDocumentOpenMode openMode)
        {
            if (string.IsNullOrEmpty(filename))
                throw new ArgumentException("No PDF document is named.");
            if (!File.Exists(filename))
                throw new FileNotFoundException($"The file '{filename}' does not exist.", filename);
            byte[] content = File.ReadAllBytes(filename);
            if (PdfReader.TestPdfFile(content) == 0)
                throw new InvalidDataException($"The file '{filename}' is not a PDF document.");
            return PdfReader.Open(new MemoryStream(content), openMode);
        }
    }
}
