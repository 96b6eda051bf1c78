// The editor's start of the lobby plug-in (part 001): MEF composes the plug-in's assemblies with the
// editor stand-in, the editor asks the exported ICreateLobby for its view and shows it.
using Lego.Obladex.Prototypes.SL.LobbyPlugin;
using NationalInstruments.X3.PluginInterfaces;

namespace Host
{
    public class LobbySession : PluginSession
    {
        public LobbySession(Options options)
            : base(options, typeof(LobbyCreator).Assembly, typeof(Lego.Obladex.Prototypes.SL.Lobby.MainPage).Assembly)
        {
            Attach(Container.GetExportedValue<ICreateLobby>().Create());
        }
    }
}
