/*
 * Holds the usage text for each command-line command and prints it to the console.
 * WriteProgramUsage takes the reason the program was invoked and writes the matching block with a
 * "Usage:" prefix. For Help, and for any reason without its own case, it writes a full listing of
 * all blocks followed by the options that apply to every command. The blocks are verbatim strings,
 * so each doubled quote prints as one quote and their embedded line breaks print as written.
 * Adding a command takes both a new case and a new entry in the full listing.
 */
using System;

namespace Selmevex.Core.Client.CoreSOAClient {
   /// <summary>
   /// Constants for the program's usage statement.
   /// </summary>
   internal static class ProgramUsageConstants {
      /// <summary>
      /// Two forms are documented. The JSON file form matches what
      /// RecipeUpdateSettingParser.ParseRecipeUpdateJson accepts. Each quoted -recipeupdate string
      /// holds the name='value' pairs that ParseRecipeUpdateSetting accepts. replacementOptionValue
      /// is the only pair shown without brackets because that parser throws when it is missing;
      /// every other key it accepts is listed here as optional.
      /// </summary>
      private const string RunRecipe = @"   Run a recipe on Selmevex Core Server:
   ACSCLI -runrecipe [runId] -recipename <recipeName>
          [-runmetadata <runMetaData>]
          [-runpriority <high | normal | low>]
          [-recipeupdatefile mysettings.json
          [-waituntildone <maxruntimeinminutes>]
          [-quiet]
          [-contentid <contentId>]
          [-componentid <componentId>]
    -or-
   ACSCLI -runrecipe [runId] -recipename <recipeName>
          [-runmetadata <runMetaData>]
          [-runpriority <high | normal | low>]
          [-recipeupdate ""[actionId='<actionId1>'] [actionType='<actionType1>'] [formatId='<formatId1>'] [sequenceNumber='<sequenceNumber1>'] [optionKey='<optionKey1>'] [optionValue='<optionValue1>'] replacementOptionValue='<replacementOptionValue1>'""]
          [-recipeupdate ""[actionId='<actionId2>'] [actionType='<actionType2>'] [formatId='<formatId2>'] [sequenceNumber='<sequenceNumber2>'] [optionKey='<optionKey2>'] [optionValue='<optionValue2>'] replacementOptionValue='<replacementOptionValue2>'""]
          ...
          [-waituntildone <maxruntimeinminutes>]
          [-quiet]
          [-contentid <contentId>]
          [-componentid <componentId>]
";

      /// <summary>
      /// Shows the settings as plain text; the Json variant below prints them in the form that a
      /// -recipeupdatefile file takes.
      /// </summary>
      private const string GetRecipeInfo = @"   Get the current settings that are in use in a recipe. These settings can also be modified when running a recipe:
   ACSCLI -getrecipeinfo -recipename <recipeName>";

      /// <summary>
      /// The bracketed output is a JSON array, the older form that ParseRecipeUpdateJson still
      /// accepts and reads as a list of updates with no copy or delete entries.
      /// </summary>
      private const string GetRecipeInfoJson = @"   Get the current settings in the recommended form for specifying new settings when running a recipe. Add the command output, including the [] brackets to a .json file and reference the .json file when using the -runrecipe parameter:
   ACSCLI -getrecipeinfojson -recipename <recipeName>";

      private const string FetchRecipe = @"   Fetch a deployed recipe from Selmevex Core Server:
   ACSCLI -fetchrecipe -recipename <recipeName> -caxfile <caxFile>";

      private const string DeployRecipe = @"   Deploy a recipe (.cax file) to Selmevex Core Server:
   ACSCLI -deployrecipe -recipename <recipeName> -caxfile <caxFile>";

      private const string DeleteRecipe = @"   Delete a deployed recipe from Selmevex Core Server:
   ACSCLI -deleterecipe -recipename <recipeName>";

      private const string ListRecipes = @"   List the recipes that have been deployed to Selmevex Core Server:
   ACSCLI -listrecipes";

      /// <summary>
      /// Shares the -runmetadata, -runpriority, -waituntildone and -quiet tail with the other
      /// run-based commands; the bracketed run id is optional.
      /// </summary>
      private const string GetDocumentProperties = @"   Get document properties from a PDF file:
   ACSCLI -getdocumentproperties [runId] -document <pdf file name> -outcsv <csvFile>
          [-runmetadata <runMetaData>]
          [-runpriority <high | normal | low>]
          [-waituntildone <maxruntimeinminutes>]
          [-quiet]";

      /// <summary>
      /// Each -property string carries one name='...' value='...' pair in the form
      /// ParsePropertyUpdateSetting accepts. That parser rejects a missing or empty name and a
      /// missing value, but allows value=''.
      /// </summary>
      private const string SetDocumentProperties = @"   Set PDF document properties:
   ACSCLI -setdocumentproperties [runId] -document <pdf file name>
          [-property ""name='<name1>' value='<value1>'""]
          [-property ""name='<name2>' value='<value2>'""]
          ...
          [-runmetadata <runMetaData>]
          [-runpriority <high | normal | low>]
          [-waituntildone <maxruntimeinminutes>]
          [-quiet]";

      /// <summary>
      /// -formatoptions separates pairs with $ and a key from its value with a space. -miscoutputs
      /// puts | between a path and its options, : inside an option, ? between options and ; between
      /// outputs. The other list flags use ; between files.
      /// </summary>
      private const string GeneratePdf = @"   This functionality has been deprecated - please use -runrecipe instead of -generatepdf:
   ACSCLI -generatepdf [runId] -recipeid <recipeId> -cadfile <inputCadFileLocation>
          [-embedpdf <pdfFile1;pdfFile2;..>]
          [-outpdf <pdfFilePath>]
          [-runmetadata <runMetaData>]
          [-runpriority <high | normal | low>]
          [-template <templatePath>]
          [-attachfiles <file1;file2;..>]
          [-importdata <file1;file2;..>]
          [-formatoptions <option1Key option1Value$option2Key option2Value$..>]
          [-miscoutputs <outFilePath|formatoption1Key:formatoption1Value?formatoption2Key:formatoption2Value;..>]
          [-waituntildone <maxruntimeinminutes>]
          [-quiet]";

      /// <summary>
      /// Each default shown matches the initial value set by the PdfWatermarkTextParams,
      /// PdfAddWatermarkParams and PdfPageRange constructors, for example font Arial at size 72,
      /// opacity 1.0 and endpage int.MaxValue. -txtcolor takes three components from 0 to 255 in
      /// red, green, blue order, so 255,0,0 is red.
      /// </summary>
      private const string WaterMarkPdf = @"   Add a watermark to a PDF file:
   ACSCLI -watermarkpdf [runId] -cadfile <inputPDFFileLocation> -txt <watermarkText>
          [-font <textFontName default:Arial>]
          [-fontsize <fontSize default:72>]
          [-txtalign <textAlignment default:center (left|center|right)>]
          [-txtcolor <textColor default:0,0,0 (values 0 to 255 in order of red,green,blue)>]
          [-rot <textRotationInDegrees default:0.0>]
          [-hdist <horizontalDistance default:0.0]
          [-halign <horizontalAlignment default:center (left|center|right)>]
          [-vdist <verticalDistance default:0.0]
          [-valign <verticalAlignment default:center (top|center|bottom)>]
          [-startpage <startPageIndex default:0>]
          [-endpage <endPageIndex default:maxintvalue>]
          [-pagesubset <pageSubset default:all (odd|even|all)>]
          [-scale <scaleRelativeToTargetPage default:1.0 (0.0 to 1.0 (100%))>]
          [-opacity <opacity default:1.0 (0.0 to 1.0 (100%))>]
          [-percentagevals <usePercentageForUnits default:true>]
          [-showonscreen <showonScreenDisplay default:true>]
          [-showonprint <showWhenPrinting default:true>]
          [-fixedprint <constantPositionAndSize default:false>]
          [-zOrderTop <putWatermarkInForeground default: true>]
          [-runmetadata <runMetaData>]
          [-runpriority <high | normal | low>]
          [-waituntildone <maxruntimeinminutes>]
          [-quiet]";

      /// <summary>
      /// Takes the same run options as the watermark command but no text or placement options.
      /// </summary>
      private const string RemovePdfWaterMark = @"   Remove a watermark from a PDF file:
   ACSCLI -removepdfwatermark [runId] -cadfile <inputPDFFileLocation>
          [-runmetadata <runMetaData>]
          [-runpriority <high | normal | low>]
          [-waituntildone <maxruntimeinminutes>]
          [-quiet]";

      /// <summary>
      /// Unlike most PDF commands here, disassemble and assemble document no -waituntildone or
      /// -quiet option.
      /// </summary>
      private const string DisassemblePdf = @"   Disassemble a PDF file:
   ACSCLI -disassemblepdf [runId] -cadfile <inputPDFFileLocation>
          [-outfolder <folderLocationToSaveFiles>]
          [-delete <deleteAttachments>]
          [-runmetadata <runMetaData>]
          [-runpriority <high | normal | low>]";

      private const string AssemblePdf = @"   Assemble a PDF file:
   ACSCLI -assemblepdf [runId] -cadFile <inputPDFFileLocation> -attachFiles <file1;file2;..>
          [-runmetaData <runMetaData>]
          [-runpriority <high | normal | low>]";

      /// <summary>
      /// The comments and fields commands share one shape: a PDF input and an optional CSV output.
      /// </summary>
      private const string GetCommentsPdf = @"   Extract comments from a PDF file:
   ACSCLI -getpdfcomments [runId] -cadFile <inputPDFFileLocation>
          [-outcsv <csvFile>]
          [-runmetaData <runMetaData>]
          [-runpriority <high | normal | low>]";

      private const string GetFieldsPdf = @"   Extract form field data from a PDF file:
   ACSCLI -getpdffields [runId] -cadFile <inputPDFFileLocation>
          [-outcsv <csvFile>]
          [-runmetaData <runMetaData>]
          [-runpriority <high | normal | low>]";

      /// <summary>
      /// The commands from here through Log act on an existing run id or metadata instead of
      /// starting a run, so none of them lists -runpriority or -runmetadata.
      /// </summary>
      private const string KillRun = @"   Terminate an Selmevex Core Server Run:
   ACSCLI -kill <runId>";

      private const string RunStatus = @"   Get the Selmevex Core Server Run status:
   ACSCLI -status <runId>";

      private const string GetRun = @"   Get the Selmevex Core Server Run information:
   ACSCLI -getrun <runId>";

      private const string GetRunsByMetaData = @"   Get the Selmevex Core Server information for Runs with this metadata:
   ACSCLI -getrunsbymeta <metaData>
          [-runstatus] <status>";

      private const string Log = @"   Get the Selmevex Core Server Run log:
   ACSCLI -log <runId>";

      /// <summary>
      /// Printed only at the end of the full listing, so a single command's usage never shows
      /// -servername or -logfile.
      /// </summary>
      private const string GenericHelp = @"--- The following options can be added to any ACSCLI command: ---

   -servername              (Overrides the servername setting specified in the ACSCLI.exe.config file. Syntax:  [http[s]://]servername. Example:  https://myserver)
   -logfile <logFilePath>   (Logs the output to a file.)

";

      /// <summary>
      /// Example: InvokeReason.Kill writes "Usage:  " and then the KillRun block, so the first line
      /// shows the prefix followed by the block's three leading spaces and its description.
      /// </summary>
      public static void WriteProgramUsage(InvokeReason reason)
      {
         // Help is the one reason that gets the listing without the prefix. A reason with no case
         // below still gets "Usage:" and then reaches the default listing.
         if (reason != InvokeReason.Help)
         {
            // Write rather than WriteLine keeps the prefix on the same line as the first line of
            // the chosen block.
            Console.Write("Usage:  ");
         }
         // Each case maps one reason to one block. Several constants are named differently from
         // their reason, such as Kill printing KillRun and GetPdfComments printing GetCommentsPdf.
         switch (reason)
         {
            case InvokeReason.DeployRecipe:
               Console.WriteLine(DeployRecipe);
               break;
            case InvokeReason.ListRecipes:
               Console.WriteLine(ListRecipes);
               break;
            case InvokeReason.GetRecipeInfo:
               Console.WriteLine(GetRecipeInfo);
               break;
            case InvokeReason.GetRecipeInfoJson:
               Console.WriteLine(GetRecipeInfoJson);
               break;
            case InvokeReason.RunRecipe:
               Console.WriteLine(RunRecipe);
               break;
            case InvokeReason.FetchRecipe:
               Console.WriteLine(FetchRecipe);
               break;
            case InvokeReason.DeleteRecipe:
               Console.WriteLine(DeleteRecipe);
               break;
            case InvokeReason.GetDocumentProperties:
               Console.WriteLine(GetDocumentProperties);
               break;
            case InvokeReason.SetDocumentProperties:
               Console.WriteLine(SetDocumentProperties);
               break;
            case InvokeReason.GeneratePdf:
               Console.WriteLine(GeneratePdf);
               break;
            case InvokeReason.Kill:
               Console.WriteLine(KillRun);
               break;
            case InvokeReason.Status:
               Console.WriteLine(RunStatus);
               break;
            case InvokeReason.GetRun:
               Console.WriteLine(GetRun);
               break;
            case InvokeReason.GetRunsByMetaData:
               Console.WriteLine(GetRunsByMetaData);
               break;
            case InvokeReason.Log:
               Console.WriteLine(Log);
               break;
            case InvokeReason.WaterMarkPdf:
               Console.WriteLine(WaterMarkPdf);
               break;
            case InvokeReason.RemoveWatermark:
               Console.WriteLine(RemovePdfWaterMark);
               break;
            case InvokeReason.DisAssemblePdf:
               Console.WriteLine(DisassemblePdf);
               break;
            case InvokeReason.AssemblePdf:
               Console.WriteLine(AssemblePdf);
               break;
            case InvokeReason.GetPdfComments:
               Console.WriteLine(GetCommentsPdf);
               break;
            case InvokeReason.GetPdfFields:
               Console.WriteLine(GetFieldsPdf);
               break;
            // The listing puts one empty line between blocks and an extra one before GenericHelp.
            // Its order differs from both the declaration order above and the case order, so a new
            // command has to be placed here by hand.
            default:
               Console.WriteLine(@"--- Supported commands:  ---");
               Console.WriteLine("");
               Console.WriteLine(DeployRecipe);
               Console.WriteLine("");
               Console.WriteLine(ListRecipes);
               Console.WriteLine("");
               Console.WriteLine(GetRecipeInfo);
               Console.WriteLine("");
               Console.WriteLine(GetRecipeInfoJson);
               Console.WriteLine("");
               Console.WriteLine(RunRecipe);
               Console.WriteLine("");
               Console.WriteLine(FetchRecipe);
               Console.WriteLine("");
               Console.WriteLine(DeleteRecipe);
               Console.WriteLine("");
               Console.WriteLine(GeneratePdf);
               Console.WriteLine("");
               Console.WriteLine(KillRun);
               Console.WriteLine("");
               Console.WriteLine(RunStatus);
               Console.WriteLine("");
               Console.WriteLine(GetRun);
               Console.WriteLine("");
               Console.WriteLine(GetRunsByMetaData);
               Console.WriteLine("");
               Console.WriteLine(Log);
               Console.WriteLine("");
               Console.WriteLine(WaterMarkPdf);
               Console.WriteLine("");
               Console.WriteLine(RemovePdfWaterMark);
               Console.WriteLine("");
               Console.WriteLine(AssemblePdf);
               Console.WriteLine("");
               Console.WriteLine(DisassemblePdf);
               Console.WriteLine("");
               Console.WriteLine(GetCommentsPdf);
               Console.WriteLine("");
               Console.WriteLine(GetFieldsPdf);
               Console.WriteLine("");
               Console.WriteLine(GetDocumentProperties);
               Console.WriteLine("");
               Console.WriteLine(SetDocumentProperties);
               Console.WriteLine("");
               Console.WriteLine("");
               Console.WriteLine(GenericHelp);
               Console.WriteLine("");
               break;
         }
      }
   }
}
