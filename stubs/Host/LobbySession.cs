// The editor's start of the lobby plug-in (the LobbyPlugin part): MEF composes the plug-in's assemblies with the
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

        /// <summary>
        /// The lobby's own App in the browser, where no editor calls MainPage.Init: the pack loader
        /// (X3EditorWrapper) and the wheel tiles of the MenuWheel part (TextManipulation) still look the editor up,
        /// so the host puts its editor stand-in there.
        /// </summary>
        public static Session InBrowser(Options options)
        {
            var editor = new Editor(options);
            Lego.Obladex.Prototypes.SL.Lobby.X3EditorWrapper.Initialize(editor);
            Lego.Obladex.Prototypes.SL.MenuWheel.Common.TextManipulation.X3Editor = editor;
            return InBrowser(options, () => new Lego.Obladex.Prototypes.SL.Lobby.App());
        }
    }
}
