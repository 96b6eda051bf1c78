// The editor stand-in: what the host offers the plug-ins, over this machine's folders (the options).
// Every call that reaches it is printed as it happens.
using System;
using System.Collections.Generic;
using System.IO;
using NationalInstruments.GuidedHelpFramework.Interfaces;
using NationalInstruments.X3.PluginInterfaces;

namespace Host
{
    public class Editor : IX3Editor, IGuidedHelpAPI
    {
        private readonly Options options;
        private readonly MediaFolder media;

        public Editor(Options options)
        {
            this.options = options;
            media = new MediaFolder(options.Media);
        }

        private static void Print(string call) { Console.WriteLine("editor: " + call); }

        public string GetFontFamilyStringWithFallbacks(string family) { return family + ", Arial"; }
        public string ResourcesRoot { get { return options.ResourcesRoot; } }
        public string LanguageString { get { return options.Language; } }
        public bool TeacherVersion { get { return options.Teacher; } }
        public bool AllowDatalogging() { return options.Datalogging; }
        public IEnumerable<string> RecentProjects { get { return options.Recent; } }
        public bool EditableThirdPartyControls { get { return options.Editable; } }
        public IMediaDictionary MediaDictionary { get { return media; } }

        public event EventHandler ApplicationExit;

        internal void Exit()
        {
            Print("ApplicationExit");
            ApplicationExit?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>A link entry of a project names a file that lies beside the project.</summary>
        public string GetPathFromProjectPathAndLinkName(string projectPath, string linkName)
        {
            return Path.Combine(Path.GetDirectoryName(projectPath) ?? "", linkName);
        }

        public void CreateNewProgrammingProject() { Print("CreateNewProgrammingProject()"); }
        public void CreateNewDataloggingProject() { Print("CreateNewDataloggingProject()"); }
        public void ShowOpenProjectDialog() { Print("ShowOpenProjectDialog()"); }
        public void CreateNewProjectFromTemplate(string path) { Print("CreateNewProjectFromTemplate(" + path + ")"); }
        public void OpenProject(string path) { Print("OpenProject(" + path + ")"); }
        public void OpenUrl(string url) { Print("OpenUrl(" + url + ")"); }
        public void OpenPdf(string path) { Print("OpenPdf(" + path + ")"); }
        public void HighlightBlockInPalette(string blockId) { Print("HighlightBlockInPalette(" + blockId + ")"); }

        /// <summary>The file prompt reads a path on standard input; the file is added to the media dictionary under its name.</summary>
        public void PromptAndAddFileToMediaDictionary(object owner, Action<string> onAdded)
        {
            Print("PromptAndAddFileToMediaDictionary: file path?");
            string path = Console.ReadLine()?.Trim();
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                Print(string.IsNullOrEmpty(path) ? "cancelled" : "no file " + path);
                onAdded(null);
                return;
            }
            string key = media.Add(path);
            Print("added " + key);
            onAdded(key);
        }
    }

    /// <summary>The lesson's media dictionary: files of the media folder, and those added by the prompt.</summary>
    public class MediaFolder : IMediaDictionary
    {
        private readonly string folder;
        private readonly Dictionary<string, byte[]> added = new Dictionary<string, byte[]>();

        public MediaFolder(string folder) { this.folder = folder; }

        public string Add(string path)
        {
            string key = Path.GetFileName(path);
            added[key] = File.ReadAllBytes(path);
            return key;
        }

        public byte[] GetFileData(string fileName)
        {
            if (fileName == null)
                return null;
            if (added.TryGetValue(fileName, out var bytes))
                return bytes;
            string path = folder == null ? null : Path.Combine(folder, fileName);
            return path != null && File.Exists(path) ? File.ReadAllBytes(path) : null;
        }
    }
}
