/*
 * An entity fingerprint that can be compared exactly, fully or within a tolerance, and written out
 * through a fingerprint catalog.
 */
namespace Selmevex.Core.Framework.Utility
{
    public interface ICoreFingerprint
    {
        bool IsRoot { get; }
        bool IsBalloon { get; }

        string ToString(IFingerprintCatalog fingerprintCatalog);
        int CompareWithTolerance(ICoreFingerprint fingerprint);
        int CompareWith(ICoreFingerprint fingerprint);
        string GetTargetName();
        bool FullEquals(ICoreFingerprint obj);
    }
}
