// The Lobby part's own App in the browser: the packs listed in lobbyInBrowser.xml, downloaded beside the app.
using System;
using System.IO;
using System.Windows;
using Lego.Obladex.Prototypes.SL.Lobby;
using MainPage = Lego.Obladex.Prototypes.SL.Lobby.MainPage;
using SilverlightStandIn;
using Xunit;

namespace Tests.Lobby
{
    /// <summary>
    /// Serves two packs from a ClientBin folder beside app.xap and starts the app with OutOfBrowser
    /// off, so it reads its pack list from lobbyInBrowser.xml there. The list names B, A and a pack
    /// with no folder. The wheel shows only the two that exist, ordered by weight (A is 1, B is 2)
    /// rather than by listing order.
    /// </summary>
    public class InBrowserTests : LobbyStage
    {
        [Fact]
        public void The_browser_start_reads_every_listed_pack_from_the_served_folder()
        {
            string bin = Path.Combine(Temp, "site", "ClientBin");
            Pack("A", "Robot Educator", 1, Category("Basics", ""));
            Pack("B", "Design Engineering", 2, Category("Projects", "") + Category("Experiments", ""));
            foreach (var pack in new[] { "A", "B" })
                Write(Path.Combine(bin, pack, "pack.xml"), File.ReadAllText(Path.Combine(PackFolder(pack), "pack.xml")));
            Write(Path.Combine(bin, "lobbyInBrowser.xml"), "<Lobby><Textdirection>LEFT</Textdirection><LocalizedContent/>" +
                "<ContentPack name=\"B\" src=\"pack.xml\"/><ContentPack name=\"A\" src=\"pack.xml\"/><ContentPack name=\"Gone\" src=\"pack.xml\"/></Lobby>");
            Plugin.OutOfBrowser = false;
            Plugin.Source = new Uri(Path.Combine(bin, "app.xap"));
            X3EditorWrapper.Initialize(Editor);
            var app = new App();
            Plugin.Start(app);
            Page = (MainPage)app.RootVisual;
            Show(Page);
            // Gone has no folder and is left out without stopping the start.
            Assert.Equal(new[] { "Robot Educator", "Design Engineering" }, Wheel(0));
            Assert.Equal(new[] { "Basics" }, Wheel(1));
            // The browser asks for the pack's background by its address beside the app.
            Assert.Equal(new Uri(Path.Combine(bin, "A", "bg.png")), ((System.Windows.Media.Imaging.BitmapImage)Page.bgimage2.Source).UriSource);
        }
    }
}
