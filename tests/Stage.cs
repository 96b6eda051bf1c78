// Shared set-up: a fresh host (clock, window, message boxes) and an editor that records its calls.
using System;
using System.Collections.Generic;
using System.Windows;
using NationalInstruments.X3.PluginInterfaces;
using SilverlightStandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>The editor as the tests play it: settings to set, and a record of each call.</summary>
    public class FakeEditor : IX3Editor
    {
        /// <summary>
        /// Each recording method appends one entry shaped as Name(argument), so tests compare this
        /// list with expected strings; a null argument concatenates as empty, so OpenProject(null)
        /// records "OpenProject()".
        /// </summary>
        public readonly List<string> Calls = new List<string>();
        /// <summary>
        /// ResourcesRoot returns this, so resource lookups in tests resolve under the system temp
        /// folder unless a test changes it.
        /// </summary>
        public string Root = System.IO.Path.GetTempPath();
        public string Language = "en-US";
        /// <summary>
        /// Editable starts true, while Teacher and Datalogging start false until a test sets them.
        /// </summary>
        public bool Teacher, Datalogging, Editable = true;
        public List<string> Recent = new List<string>();
        /// <summary>The key the file prompt answers with (null: cancelled).</summary>
        public Func<string> Prompt = () => null;

        public string GetFontFamilyStringWithFallbacks(string family) { return family; }
        public string ResourcesRoot { get { return Root; } }
        public string LanguageString { get { return Language; } }
        public bool TeacherVersion { get { return Teacher; } }
        public bool AllowDatalogging() { return Datalogging; }
        public IEnumerable<string> RecentProjects { get { return Recent; } }
        public bool EditableThirdPartyControls { get { return Editable; } }
        public event EventHandler ApplicationExit;
        /// <summary>
        /// Raises ApplicationExit synchronously on the caller's thread; with no subscribers it does
        /// nothing.
        /// </summary>
        public void Exit() { ApplicationExit?.Invoke(this, EventArgs.Empty); }
        /// <summary>
        /// Resolves the link name against the folder holding the project, e.g. "C:\p\a.ev3" with
        /// "img.png" gives "C:\p\img.png".
        /// </summary>
        public string GetPathFromProjectPathAndLinkName(string projectPath, string linkName) { return System.IO.Path.Combine(System.IO.Path.GetDirectoryName(projectPath), linkName); }
        public void CreateNewProgrammingProject() { Calls.Add("CreateNewProgrammingProject()"); }
        public void CreateNewDataloggingProject() { Calls.Add("CreateNewDataloggingProject()"); }
        public void ShowOpenProjectDialog() { Calls.Add("ShowOpenProjectDialog()"); }
        public void CreateNewProjectFromTemplate(string path) { Calls.Add("CreateNewProjectFromTemplate(" + path + ")"); }
        public void OpenProject(string path) { Calls.Add("OpenProject(" + path + ")"); }
        public void OpenUrl(string url) { Calls.Add("OpenUrl(" + url + ")"); }
        public void OpenPdf(string path) { Calls.Add("OpenPdf(" + path + ")"); }
        public void HighlightBlockInPalette(string blockId) { Calls.Add("HighlightBlockInPalette(" + blockId + ")"); }
        /// <summary>
        /// Calls onAdded at once with whatever Prompt returns, so the default null reaches the
        /// callback as a cancelled choice; owner is ignored.
        /// </summary>
        public void PromptAndAddFileToMediaDictionary(object owner, Action<string> onAdded) { onAdded(Prompt()); }
    }

    /// <summary>
    /// xUnit creates a new instance for each test, so the constructor runs before it and Dispose
    /// after; because these write static state, test parallelization is turned off for the
    /// assembly.
    /// </summary>
    public abstract class Stage : IDisposable
    {
        /// <summary>
        /// Collects every line Report writes while this test runs.
        /// </summary>
        protected readonly List<string> Output = new List<string>();
        protected readonly FakeEditor Editor = new FakeEditor();

        /// <summary>
        /// Resets shared static state before each test, then points the menu-wheel text code at
        /// this test's FakeEditor so its calls land in Editor.Calls.
        /// </summary>
        protected Stage()
        {
            Clock.Reset();
            Plugin.OutOfBrowser = true;
            Report.Output = Output.Add;
            new Application();
            Lego.Obladex.Prototypes.SL.MenuWheel.Common.TextManipulation.X3Editor = Editor;
        }

        /// <summary>
        /// Runs the clock after attaching, so work queued by the element is processed before the
        /// test inspects it; returns the same element for chaining.
        /// </summary>
        protected static T Show<T>(T element) where T : UIElement
        {
            Screen.Attach(element);
            Clock.Run();
            return element;
        }

        public void Dispose()
        {
            // Fails the test if anything reported an error, even when its own asserts passed.
            Assert.Empty(Report.Errors);
            // Sends later report output to the console instead of this finished test's list.
            Report.Output = text => Console.WriteLine(text);
        }
    }
}

namespace Tests
{
    /// <summary>The lesson's media dictionary as the tests play the guided help.</summary>
    public class FakeGuide : NationalInstruments.GuidedHelpFramework.Interfaces.IGuidedHelpAPI, NationalInstruments.GuidedHelpFramework.Interfaces.IMediaDictionary
    {
        public readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
        /// <summary>
        /// Logs every requested name in order, including nulls and names that are not in Files.
        /// </summary>
        public readonly List<string> Reads = new List<string>();
        public NationalInstruments.GuidedHelpFramework.Interfaces.IMediaDictionary MediaDictionary { get { return this; } }
        /// <summary>
        /// Returns null both for a null name and for a name missing from Files.
        /// </summary>
        public byte[] GetFileData(string fileName) { Reads.Add(fileName); return fileName != null && Files.TryGetValue(fileName, out var b) ? b : null; }

        /// <summary>The bytes of a PNG of the given size (its header is all the stand-in reads).</summary>
        public static byte[] Png(int width, int height)
        {
            // Bytes that are not written below stay zero.
            var b = new byte[33];
            new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10, 0, 0, 0, 13, (byte)'I', (byte)'H', (byte)'D', (byte)'R' }.CopyTo(b, 0);
            // Width is stored big-endian in bytes 16 to 19: a width of 300 gives 0, 0, 1, 44.
            b[16] = (byte)(width >> 24); b[17] = (byte)(width >> 16); b[18] = (byte)(width >> 8); b[19] = (byte)width;
            // Height is stored the same way in bytes 20 to 23.
            b[20] = (byte)(height >> 24); b[21] = (byte)(height >> 16); b[22] = (byte)(height >> 8); b[23] = (byte)height;
            b[24] = 8; b[25] = 6;
            return b;
        }

        public static System.Windows.Media.Imaging.BitmapImage Bitmap(int width, int height)
        {
            var bitmap = new System.Windows.Media.Imaging.BitmapImage();
            // Builds the image from generated bytes, so a test gets a bitmap of the given size
            // with no file on disk.
            bitmap.SetSource(new System.IO.MemoryStream(Png(width, height)));
            return bitmap;
        }
    }
}
