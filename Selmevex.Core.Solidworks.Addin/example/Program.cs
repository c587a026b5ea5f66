namespace Selmevex.Core.Solidworks.Addin.Example
{
    /// <summary>
    /// Does what the CAD host does with the add-in: loads it, connects it and, when the host
    /// closes, disconnects it. The add-in starts only with its licence; refused, it says so and
    /// the host goes no further.
    /// </summary>
    internal static class Program
    {
        private static int Main()
        {
            var addin = new QuasaRix();
            // The host hands in its application object and a cookie; this example has no application.
            if (!addin.ConnectToSW(null, 1))
                return 1;
            addin.DisconnectFromSW();
            return 0;
        }
    }
}
