namespace Selmevex.Core.Client.CoreSOAClient
{
    enum InvokeReason
    {
        None = 0,
        GeneratePdf = 1,
        Status = 2,
        Kill = 3,
        Log = 4,
        WaterMarkPdf = 5,
        DisAssemblePdf = 6,
        AssemblePdf = 7,
        RemoveWatermark = 8,
        GetPdfComments = 9,
        GetPdfFields = 10,
        /// <summary>
        /// Value 11 is unassigned, so a gap in the numbering is expected and later values are not
        /// shifted down to fill it.
        /// </summary>
        RunRecipe = 12,
        GetRecipeInfo = 13,
        GetDocumentProperties = 14,
        SetDocumentProperties = 15,
        DeployRecipe = 16,
        FetchRecipe = 17,
        ListRecipes = 18,
        DeleteRecipe = 19,
        GetRun = 20,
        GetRecipeInfoJson = 21,
        GetRunsByMetaData = 22,
        Help
    }

    /// <summary>
    /// Both alignment enums use 0 for the left or top edge, 1 for the center and 2 for the right or
    /// bottom edge.
    /// </summary>
    enum PdfHorizAlign
    {
        kPDHorizLeft = 0,
        kPDHorizCenter = 1,
        kPDHorizRight = 2
    }

    enum PdfPageSpec
    {
        /// <summary>
        /// The three values are negative so they cannot collide with a real page number or range
        /// bound; keep any new selector negative and distinct from -3, -4 and -5.
        /// </summary>
        kPDAllPages = -3, // Do not change these values, they must not conflict with the current page range for the pdf.
        kPDOddPagesOnly = -4,
        kPDEvenPagesOnly = -5
    }

    enum PdfVertAlign
    {
        kPDVertTop = 0,
        kPDVertCenter = 1,
        kPDVertBottom = 2
    }

    /// <summary>
    /// The sign carries the meaning: zero is success, negatives are failures and positives report
    /// the state of a run.
    /// </summary>
    public enum ReturnCodes
    {
        // Error codes < 0
        Success = 0,
        Error = -1,
        IncorrectArgs = -2,
        InvalidRecipeId = -3,
        InvalidCadLocation = -4,
        InvalidRunId = -5,
        ExceptionThrown = -6, // Use this when the exception is not one of the above
        RecipeCannotBeRetreivedFromDatabase = -7,
        RecipeIsNotValid = -8,
        RecipeContainsNoOrMoreThanOneImportAction = -9, // This is for invalid recipes
        RecipeContainsNoOrMoreThanOneExportAction = -10, // This is for invalid recipes
        RecipeImportCommandModificationError = -11, // We weren't able to set the import action as we requested it set
        RecipeExportCommandModificationError = -12, // We weren't able to set the export action as we requested it set
        RecipeIsMissingTheSpecifiedConnector = -13,
        RecipeConnectorModificationError = -14, // We weren't able to set the connector as we requested it set
        RecipeCannotBeSaved = -15,
        /// <summary>
        /// -16 is unassigned; existing values stay fixed because callers may compare the raw
        /// numbers.
        /// </summary>
        AutomationProcessPathCannotBeObtained = -17, 
        AutomationProcessCannotBeStarted = -18,
        InvalidServerName = -19,
        ServerConnectionError = -20,
        InvalidLogFile = -21,
        InvalidProtocol = -22,
        ProcessDoesNotExist = -23,
        FormatOptionNotFound = -24,
        NoWaterMarkTextSpecified = -25,
        InvalidRunPriority = -26,
        InvalidRecipeName = -27,
        InvalidRunMetaData = -28,

        // Ok codes

        RunCompleted = 1,
        RunQueued = 2,
        RunAccepted = 3,
        RunInProgress = 4,
        /// <summary>
        /// A run can finish and still be reported with an error or warning, which callers must not
        /// treat as success.
        /// </summary>
        RunCompletedWithError = 5,
        RunCompletedWithWarning = 6,
        RunKilled = 7,
        RunError = 8,
    }
}
