// The LobbyPlugin and Lobby parts: content packs and project archives made on disk, and the lobby composed with MEF
// and shown as the editor does it.
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using Lego.Obladex.Prototypes.SL.Lobby;
using Lego.Obladex.Prototypes.SL.LobbyPlugin;
using Lego.Obladex.Prototypes.SL.MenuWheel;
using NationalInstruments.X3.PluginInterfaces;
using SilverlightStandIn;
using MainPage = Lego.Obladex.Prototypes.SL.Lobby.MainPage;

namespace Tests.Lobby
{
    public abstract class LobbyStage : Stage
    {
        /// <summary>A 1x1 PNG: the stand-in reads its size.</summary>
        internal static readonly byte[] Png = FakeGuide.Png(1, 1);

        protected readonly string Temp = Path.Combine(Path.GetTempPath(), "lobby-" + Guid.NewGuid().ToString("N"));
        protected MainPage Page;

        protected LobbyStage()
        {
            // The cache lies under LocalApplicationData; the editor and the cache are kept once per process.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateDirectory(Path.Combine(Temp, "data")).FullName);
            Reset(typeof(X3EditorWrapper), "X3Editor");
            Reset(typeof(CacheManager), "instance");
            Editor.Root = Path.Combine(Temp, "res");
            Lobby("LEFT", "<View>View</View><FeatureNotSupported>Not here</FeatureNotSupported><UpgradeUrl>http://upgrade.example/</UpgradeUrl><Open>Open</Open>");
        }

        private static void Reset(Type type, string field) { type.GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null); }

        protected string Language { get { return Path.Combine(Editor.Root, "ContentPacks", "Education", Editor.Language); } }

        protected void Lobby(string direction, string texts)
        {
            Write(Path.Combine(Language, "lobby.xml"), "<Lobby><Textdirection>" + direction + "</Textdirection><LocalizedContent>" + texts + "</LocalizedContent></Lobby>");
        }

        internal static void Write(string path, string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }

        /// <summary>A project archive: title, description and pictures as the lobby reads them, and extra entries.</summary>
        internal static string Archive(string path, string title, params (string name, byte[] data)[] more)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                var entries = new List<(string, byte[])> { ("___ProjectTitle", Text(title)), ("___ProjectDescription", Text(title + " tutorial")), ("___ProjectThumbnail", Png), ("___ProjectImage", Png) };
                foreach (var (name, data) in entries.Concat(more))
                    using (var s = zip.CreateEntry(name).Open())
                        s.Write(data, 0, data.Length);
            }
            return path;
        }

        internal static byte[] Text(string text) { return System.Text.Encoding.UTF8.GetBytes(text); }

        /// <summary>Tags as the packs write them: "TYPE_Category_Value", or "TYPE_Category" (such as "cmpCaption_Open") with no value.</summary>
        internal static string Tags(params string[] tags)
        {
            return "<tags>" + string.Concat(tags.Select(t => t.Split('_')).Select(t =>
                "<tag type=\"" + t[0] + "\" category=\"" + t[1] + "\">" + (t.Length == 3 ? t[2] : "") + "</tag>")) + "</tags>";
        }

        /// <summary>A Project element whose archive is made in the pack's Projects folder (no archive when title is null).</summary>
        internal static string Project(string pack, string file, string title, string tags, string more = "")
        {
            if (title != null)
                Archive(Path.Combine(pack, "Projects", file), title);
            return "<Project><projectPath>Projects/" + file + "</projectPath><preview/>" + tags + more + "</Project>";
        }

        internal static string Category(string title, string projects, string more = "")
        {
            return "<Category><title>" + title + "</title><preview><title>" + title + "</title><description>About " + title + "</description></preview>" + more + "<Projects>" + projects + "</Projects></Category>";
        }

        /// <summary>Writes pack.xml of a pack folder under Core/.</summary>
        protected string Pack(string folder, string title, double weight, string categories, string tags = "", string more = "", string color = "#FF8800", string background = "bg.png")
        {
            string dir = Path.Combine(Language, "Core", folder);
            Directory.CreateDirectory(dir);
            File.WriteAllBytes(Path.Combine(dir, background), Png);
            Write(Path.Combine(dir, "pack.xml"), "<ContentPack><title>" + title + "</title><weight>" + weight + "</weight>" + more +
                "<img src=\"tile.png\"/><background src=\"" + background + "\"/><toggleColor>" + color + "</toggleColor>" + tags +
                "<preview><title>" + title + "</title><description>The " + title + " pack</description></preview><Categories>" + categories + "</Categories></ContentPack>");
            return dir;
        }

        protected string PackFolder(string folder) { return Path.Combine(Language, "Core", folder); }

        /// <summary>The editor's start: MEF composes the LobbyPlugin part with the editor, Create() builds the lobby, the window shows it.</summary>
        protected MainPage Start()
        {
            var container = new CompositionContainer(new AggregateCatalog(new AssemblyCatalog(typeof(LobbyCreator).Assembly), new AssemblyCatalog(typeof(MainPage).Assembly)));
            container.ComposeExportedValue<IX3Editor>(Editor);
            Page = (MainPage)container.GetExportedValue<ICreateLobby>().Create();
            return Show(Page);
        }

        protected static string[] Captions(StraightWheelMenu wheel)
        {
            return wheel.Children.OfType<MenuItem>().Select(i => i.Entry.Caption).ToArray();
        }

        protected string[] Wheel(int index) { return Captions(Page.wheelsCtl.GetWheel(index)); }

        protected static void Keys(params Key[] keys)
        {
            foreach (var key in keys)
            {
                Input.Key(key);
                Clock.Advance(400);
            }
        }

        protected string Cache { get { return Directory.GetFiles(Path.Combine(Temp, "data"), "packversion.lut", SearchOption.AllDirectories).Single().Replace("packversion.lut", ""); } }
    }
}
