namespace Selmevex.Core.Framework.CommandSets
{
    /// <summary>
    /// Fingerprinted argument of the AddCharmCmd action, which adds a 3D primitive object (a
    /// charm) to the script in the same way an annotation is added.
    /// </summary>
    public interface IAddCharmCmdArgs : IFingerprintBasedArgs
    {
    }
}
