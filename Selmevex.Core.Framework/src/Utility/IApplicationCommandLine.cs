/*
 * Read-only start-up options: a file to open and three launch switches.
 */
namespace Selmevex.Core.Framework.Utility
{
    public interface IApplicationCommandLine
    {
        string FileToOpen { get; }
        bool SplashScreenDisabled { get; }
        bool StartMinimized { get; }
        bool AutoExit { get; }
    }
}
