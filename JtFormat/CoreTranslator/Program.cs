using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;

namespace Selmevex.Core.CoreTranslator
{
  /// <summary>
  /// The translation process. Started with the name of the IPC port to listen on, it publishes a
  /// <see cref="TranslationService"/> there, writes the service's URL on its standard output once
  /// it listens, and ends when its standard input is closed (by the caller, or by the caller's end).
  /// </summary>
  public static class Program
  {
    public static int Main(string[] args)
    {
      if (args.Length != 1)
      {
        Console.Error.WriteLine("Usage: CoreTranslator <IPC port name>");
        return 2;
      }

      IChannel channel = TranslationService.CreateChannel(args[0]);
      ChannelServices.RegisterChannel(channel, false);
      RemotingServices.Marshal(new TranslationService(), TranslationService.ServiceName);
      Console.WriteLine(TranslationService.GetUrl(args[0]));

      Console.In.ReadToEnd();
      ChannelServices.UnregisterChannel(channel);
      return 0;
    }
  }
}
