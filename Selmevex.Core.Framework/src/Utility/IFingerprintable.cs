namespace Selmevex.Core.Framework.Utility
{
    /// <summary>
    /// An object that can be identified by a fingerprint.
    /// </summary>
    public interface IFingerprintable
    {
        int PrimaryId { get; }           // eg the CAD entity ID for a CAD entity that has one
        ICoreFingerprint Fingerprint { get; }
    }
}
