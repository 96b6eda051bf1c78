/*
 * Builds wheel projects from the editor's recent-project list. For each recent path whose file
 * still exists, a content extractor reads its title, description, images, video and thumbnail, and
 * the results become one WheelProject that holds a single SubEntry. The whole array is handed to
 * the projectsloaded handlers, and only after that does the cache manager rebuild its recent-file
 * table.
 */
using System.Collections.Generic;
using System.IO;
using Lego.Obladex.Prototypes.SL.MenuWheel;
using NationalInstruments.X3.PluginInterfaces;

namespace Lego.Obladex.Prototypes.SL.Lobby
{
    /// <summary>
    /// this class is used to Get the Recent Projects from X3Editor
    /// </summary>
    public class RecentProjectsLoader
    {
        #region private member variables

        private const string textToggleColor = "#606060";
        private static string recentFileImagePath = "images/Recent_file_placeholder.png";

        #endregion

        #region delegates
        /// <summary>
        /// delegate is used to return the project item 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="projects"></param>
        public delegate void ProjectsLoaded(object sender, WheelProject[] projects);

        /// <summary>
        /// event is used to deligate the projects
        /// </summary>
        public event ProjectsLoaded projectsloaded;     

        #endregion delegates

        #region methods

        /// <summary>
        /// this method is used to load the recent projects
        /// </summary>
        public void Load()
        {
            var editor = X3EditorWrapper.GetInstance();

            // The cache's previous recent files are cleared before the list is rebuilt, and its
            // lookup table is updated only after the handlers have run.
            CacheManager cacheManager = CacheManager.Instance;
            List<WheelProject> projects = new List<WheelProject>();
            if (editor != null)
            {
                var recentFiles = editor.RecentProjects;

                cacheManager.ClearPreviousRecentFiles();

                foreach (var path in recentFiles)
                {
                    // Paths whose files no longer exist are skipped and yield no project.
                    if (File.Exists(path))
                    {
                        string thumbnailPath = null;
                        X3ZContentExtractor lobbyContentExtractor;
                        var contentPackPath = string.Concat(editor.ResourcesRoot, Path.DirectorySeparatorChar, "ContentPacks", Path.DirectorySeparatorChar);

                        // Files under the editor's ResourcesRoot/ContentPacks/ folder are
                        // extracted as template projects; all others are extracted as recent
                        // projects.
                        if (path.StartsWith(contentPackPath))
                        {
                            lobbyContentExtractor = new X3ZContentExtractor(editor, path, ExtractProject.TemplateProject, true);
                        }
                        else
                        {
                            lobbyContentExtractor = new X3ZContentExtractor(editor, path, ExtractProject.RecentProject, true);
                        }

                        // No thumbnail from the extractor gives the placeholder image. A thumbnail
                        // path that names a missing file leaves thumbnailPath null.
                        if (lobbyContentExtractor.ThumbnailPath == null)
                        {
                            thumbnailPath = recentFileImagePath;
                        }
                        else if (File.Exists(lobbyContentExtractor.ThumbnailPath))
                        {
                            thumbnailPath = lobbyContentExtractor.ThumbnailPath;
                        }

                        List<SubEntry> childList = new List<SubEntry>();
                        // The fallback title is the file name up to its first dot, so
                        // "robot.v2.x3z" gives "robot". An extracted non-empty title replaces it.
                        var title = Path.GetFileName(path).Split('.')[0];
                        if (!string.IsNullOrEmpty(lobbyContentExtractor.Title))
                        {
                            title = lobbyContentExtractor.Title;
                        }

                        childList.Add(new SubEntry(title, lobbyContentExtractor.Description, lobbyContentExtractor.ImagePath, lobbyContentExtractor.VideoPath, lobbyContentExtractor.ImagePath, true, RecentProjectsLoader.textToggleColor, null)); // Solution Level WheelMenu
                        projects.Add(new WheelProject(thumbnailPath, title, childList, null, path, null, false)); //WheelIndex=0
                    }
                }
            }

            // The event is raised even when the editor is missing, in which case the array is
            // empty. It is invoked directly, so a handler must be subscribed before Load is
            // called.
            this.projectsloaded(this, projects.ToArray());
            cacheManager.UpdateRecentFileLUT();
        } 
        #endregion methods

    }
}
