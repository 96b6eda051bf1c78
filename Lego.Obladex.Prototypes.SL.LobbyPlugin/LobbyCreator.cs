/*
 * Supplies a lobby control through MEF: the exported creator gets the editor by import and passes
 * it to each new lobby page it builds.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;
using Lego.Obladex.Prototypes.SL.Lobby;
using NationalInstruments.X3.PluginInterfaces;

namespace Lego.Obladex.Prototypes.SL.LobbyPlugin
{
    [Export(typeof (ICreateLobby))]
    public class LobbyCreator : ICreateLobby
    {
        [Import]
        public IX3Editor X3Editor { get; set; }

        public Control Create()
        {
            Lobby.MainPage lobbyControl = new Lobby.MainPage();
            // X3Editor stays null until MEF composition fills the import.
            lobbyControl.Init(X3Editor);
            return lobbyControl;
        }
    }
}
