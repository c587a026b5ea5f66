namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// Animation playing state. OthersPlaying means some other sequence is playing, not this one.
    /// </summary>
    public enum PlayState
    {
        NonePlaying,
        Playing,
        OthersPlaying,
        // The names the process planning tab uses for the states above.
        Stopped = NonePlaying,
        Disabled = OthersPlaying
    }
}
