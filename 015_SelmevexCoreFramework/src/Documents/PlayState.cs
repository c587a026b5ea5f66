namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// Animation playing state. OthersPlaying means some other sequence is playing, not this one.
    /// </summary>
    public enum PlayState
    {
        NonePlaying,
        Playing,
        OthersPlaying
    }
}
