/*
 * Orders match results from success through warnings (1 to 3) to errors (4 to 6), so a value above
 * 3 is an error.
 */
namespace Selmevex.Core.Framework.Documents
{
    public enum EFingerprintMatchCodes
    {
        Success, //0
        WarningSolelyBySignature, //1
        WarningSolelyByName, //2
        WarningOnComponent, //3
        ErrorNameConflictsWithSignature, //4
        ErrorNotFound, //5
        ErrorFoundButNotUnique, //6
        ExactMatch = Success //0, another name for Success
    }
}
