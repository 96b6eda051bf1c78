// Stand-in for the editor's plug-in interfaces that the parts call (called members only); the host
// program implements them.
using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace NationalInstruments.X3.PluginInterfaces
{
    public interface IX3Editor
    {
        /// <summary>The family name with the editor's fallback fonts, for a FontFamily.</summary>
        string GetFontFamilyStringWithFallbacks(string family);

        /// <summary>The editor's resource folder; content packs lie under ContentPacks/Education/&lt;language&gt;.</summary>
        string ResourcesRoot { get; }

        /// <summary>The editor's language, e.g. "en-US"; it names the content pack folder.</summary>
        string LanguageString { get; }

        /// <summary>True for the teacher build of the editor.</summary>
        bool TeacherVersion { get; }

        /// <summary>Whether this build may make datalogging projects.</summary>
        bool AllowDatalogging();

        /// <summary>The paths of the projects opened last.</summary>
        IEnumerable<string> RecentProjects { get; }

        /// <summary>Raised when the editor closes.</summary>
        event EventHandler ApplicationExit;

        /// <summary>The file a link entry of a project archive points at.</summary>
        string GetPathFromProjectPathAndLinkName(string projectPath, string linkName);

        void CreateNewProgrammingProject();
        void CreateNewDataloggingProject();
        void ShowOpenProjectDialog();
        void CreateNewProjectFromTemplate(string path);
        void OpenProject(string path);
        void OpenUrl(string url);
        void OpenPdf(string path);

        /// <summary>Marks the block with this id in the editor's block palette.</summary>
        void HighlightBlockInPalette(string blockId);

        /// <summary>Whether third-party controls may be edited (the lesson is being authored).</summary>
        bool EditableThirdPartyControls { get; }

        /// <summary>Asks the user for a file, adds it to the lesson's media dictionary and hands back its key (null when cancelled).</summary>
        void PromptAndAddFileToMediaDictionary(object owner, Action<string> onAdded);
    }

    /// <summary>What the lobby plug-in exports: the editor calls Create to get the lobby's view.</summary>
    public interface ICreateLobby
    {
        Control Create();
    }
}
