/*
 * Builds the lobby's menu-wheel model from content packs, each described by a pack XML file,
 * either by scanning folders on disk (LoadFromDisk) or by downloading a lobby XML and the packs it
 * lists (Load). Both paths first apply text direction and localized strings from a lobby XML, then
 * parse each pack through LoadContentPack into a WheelCategory holding groups, projects, preview
 * sub-entries and attachments, and report the results through the loaded event. Packs, categories
 * and projects are filtered by teacher or student edition, datalogging permission and editor
 * language. ContentPacks is the shared state: the disk path fills it while scanning, and the web
 * path fills it with pending downloads that the completion handler marks done. The disk path also
 * updates and saves the CacheManager lookup tables, and pack parsing records pack versions there.
 */
using System;
using System.IO;
using Path = System.IO.Path;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Net;
using System.Windows;
using Lego.Obladex.Prototypes.SL.MenuWheel;

using System.Windows.Controls;
using System.Windows.Shapes;

using NationalInstruments.X3.PluginInterfaces;

namespace Lego.Obladex.Prototypes.SL.Lobby
{
    public class DynamicLoader
    {
        /// <summary>
        /// Listeners receive the sender and one WheelCategory per pack; on the web path only packs
        /// that loaded successfully are included.
        /// </summary>
        public delegate void DataLoaded(object sender, IEnumerable<WheelCategory> cps);
        /// <summary>
        /// Raised once per load: synchronously at the end of LoadFromDisk, or from the last pack
        /// download completion after Load.
        /// </summary>
        public event DataLoaded loaded;

        /// <summary>
        /// LoadContentPack overwrites this from each pack's toggleColor element, which leaves it
        /// null if the element is absent, before that pack's sub-entries are built, so each
        /// SubEntry takes the color of the pack being parsed.
        /// </summary>
        string ToggleColor = "#606060";

        /// <summary>
        /// State for one pack while it is loaded; the same class serves both the disk and the web
        /// path.
        /// </summary>
        class PackToLoad
        {
            /// <summary>
            /// Set by LoadContentPack from the version element, defaulting to 1.0.0, and compared
            /// with the cached version in IsVersionChanged.
            /// </summary>
            public string version;
            /// <summary>
            /// Name of the pack XML relative to folderPath: always pack.xml on disk, the src
            /// attribute of the lobby entry on the web.
            /// </summary>
            public string src;
            /// <summary>
            /// A directory path on disk or an absolute URI on the web; every media and attachment
            /// path of the pack is built from it.
            /// </summary>
            public string folderPath;
            /// <summary>
            /// Stays null until LoadContentPack succeeds for this pack.
            /// </summary>
            public WheelCategory contentPackToLoad;
            /// <summary>
            /// Non-null while this pack's download is pending; the completion handler sets it to
            /// null to mark the pack finished.
            /// </summary>
            public WebClient client;
        }

        /// <summary>
        /// Weight given to a pack whose XML has no weight element.
        /// </summary>
        const double MAX_WEIGHT = 100;
        /// <summary>
        /// Packs of the current load; Load replaces it, while LoadFromDisk adds to it.
        /// </summary>
        IEnumerable<PackToLoad> ContentPacks;

        /// <summary>
        /// Joins folderPath and the video element's text with a forward slash, e.g. folder packs/A
        /// and video intro.mp4 give packs/A/intro.mp4; null when there is no video child.
        /// </summary>
        private string GetVideoSrc(XElement el, PackToLoad p)
        {
            string result = null;
            XElement video = el.Element("video");
            if (video != null)
            {
                result = p.folderPath + "/" + video.Value;
            }
            return result;
        }

       

        /// <summary>
        /// Poster image of the video: the src attribute of video/img joined to folderPath; null if
        /// either element is missing.
        /// </summary>
        private string GetVideoImage(XElement el, PackToLoad p)
        {
            string result = null;
            XElement video = el.Element("video");
            if (video != null)
            {
                var img = video.Element("img");
                if(img != null)
                    result = p.folderPath + "/" + (string)img.Attribute("src");
 
            }
            return result; 
        }

        

        
  
        /// <summary>
        /// Path from the img child's src attribute under folderPath, or null with no img child;
        /// used for packs, categories and previews alike.
        /// </summary>
        private string getImagerySrc(XElement el, PackToLoad p)
        {
            string result = null;
            XElement img = el.Element("img");
            if (img != null)
            {
                result = p.folderPath + "/" + (string)img.Attribute("src");
            }
            return result;
        }

        /// <summary>
        /// Returns null, not an empty array, when there is no element or no attachments element;
        /// each attachment needs src, desc and index attributes or Value throws.
        /// </summary>
        private WheelAttachment[] gatherAttachments(XElement el, PackToLoad pack)
        {
            if (el == null || el.Element("attachments") == null)
                return null;

            // The query is deferred, and ToArray below runs it inside this method, so a missing
            // attribute throws here. Each attachment receives folderPath plus the separator as its
            // base.
            IEnumerable<WheelAttachment> result =

                from projectAttachment in el.Element("attachments").Elements("attachment")
                select new WheelAttachment(
                    pack.folderPath + Path.DirectorySeparatorChar,
                    projectAttachment.Attribute("src").Value,
                    projectAttachment.Attribute("desc").Value,                    
                    null,
                    projectAttachment.Attribute("index").Value
                )
                ;


            return result.ToArray();
        }

        /// <summary>
        /// Flattens the tags child into one comma-separated string; e.g. a tag with type
        /// teacherVersion, category true and no text yields teacherVersion_true, which
        /// ContainsTeacherTag checks. Tags with an empty type are skipped, and a tag with a type
        /// but no category contributes only its type, ignoring its text. Returns null without a
        /// tags child, and the tags element's own text when no tag qualified.
        /// </summary>
        private string getTags(XElement tags)
        {
            var tagEls = tags.Element("tags");
            string type = "", category = "";
            if (tagEls == null)
                return null;
            String concatenatedList = null;
            String current;
            foreach (XElement tag in tagEls.Elements("tag"))
            {
                type = ((string)tag.Attribute("type")).Trim().Replace("\n", "");
                category = ((string)tag.Attribute("category")).Trim().Replace("\n", "");
                if (!String.IsNullOrEmpty(type))
                {
                    // A tag with both type and category becomes "type_category_value", and
                    // "type_category" when the value is empty, so a caption tag with category
                    // Experiment and an empty value yields "cmpCaption_Experiment", the string
                    // isMLSFullVersion looks for.
                    if (!String.IsNullOrEmpty(category))
                    {
                        current = type + "_" + category;
                        if (!String.IsNullOrEmpty(tag.Value.Trim()))
                            current += "_" + tag.Value.Trim().Replace("\n", ""); //super hack To verify if this project is a Team or Race challenge by including Team or Race in its tags
                    }
                    else
                        current = type;
                    // Two qualifying tags a_b and c give a_b,c.
                    if (concatenatedList == null)
                        concatenatedList = current;
                    else concatenatedList += "," + current;
                }
            }
            if (concatenatedList != null)
                return concatenatedList;
            else return tagEls.Value;
        }



        /// <summary>
        /// Builds one WheelProject per Project under the category's Projects element, which must be
        /// present; returns null when no editor instance is available. Projects whose tags fail
        /// isMLSFullVersion are left out, and the same isDatalogging value goes to every project of
        /// the category.
        /// </summary>
        private WheelProject[] gatherProjects(XElement category, PackToLoad pack,bool isVersionChange,bool isDatalogging)
        {
            IX3Editor editor = X3EditorWrapper.GetInstance();
            if (editor == null)
                return null;
            var projectEls = category.Element("Projects");
            List<WheelProject> projectList = new List<WheelProject>();

            foreach (XElement projectEl in projectEls.Elements("Project"))
            {
                string projectPath = projectEl.Element("projectPath").Value;
                String filePath = null;
                // An empty projectPath points at the built-in FreePlayProgram.ev3 in the editor
                // language's Internal folder, the same path LoadFromDisk passes to the cache as
                // the startup project.
                if (String.IsNullOrEmpty(projectPath))
                {
                    filePath = editor.ResourcesRoot + Path.DirectorySeparatorChar + "ContentPacks" + Path.DirectorySeparatorChar + "Education" + Path.DirectorySeparatorChar + editor.LanguageString + Path.DirectorySeparatorChar + "Internal" + Path.DirectorySeparatorChar + "FreePlayProgram.ev3";
                }
                else
                {
                    filePath = pack.folderPath + Path.DirectorySeparatorChar + projectPath;
                    // Pack XML paths use forward slashes; they are converted so the path uses the
                    // local separator.
                    filePath = filePath.Replace('/', Path.DirectorySeparatorChar);
                }
                String tags = getTags(projectEl);
                if (!isMLSFullVersion(tags))
                    continue;
                // The extractor supplies the title, thumbnail, description and media paths used
                // below; isVersionChange is the pack-level result of IsVersionChanged.
                var extractor = new X3ZContentExtractor(editor, filePath, ExtractProject.TemplateProject,isVersionChange);
                projectList.Add(new WheelProject(
                    extractor.ThumbnailPath,
                    extractor.Title,
                    gatherSubEntriesFromProjectFile(projectEl, pack, extractor),
                    gatherAttachments(projectEl, pack),
                    filePath,
                    getTags(projectEl),
                    isDatalogging
                 ));
            }
            return projectList.ToArray();
        }

        /// <summary>
        /// Returns false only when an entry is exactly cmpCaption_Experiment and the editor does
        /// not allow datalogging; null tags or no such entry give true.
        /// </summary>
        private bool isMLSFullVersion(string tags)
        {
            IX3Editor editor = X3EditorWrapper.GetInstance();
            if (tags != null)
            {
                var splittedTags = tags.Split(',');                
                foreach (String tag in splittedTags)
                {
                    if (tag == "cmpCaption_Experiment")
                    {
                        if (editor.AllowDatalogging())
                            return true;
                        else return false;
                    }
                }
            }
            return true;
        }

        #region Preview subentries taken from the project file
        /// <summary>
        /// This and the next two helpers take paths from the extractor, not from the preview
        /// element, turning an empty path into null.
        /// </summary>
        private string GetVideoSrcFromProjectFile(XElement el, X3ZContentExtractor extractor)
        {
            String result = null;

            if (!String.IsNullOrEmpty(extractor.VideoPath))
                result = extractor.VideoPath;
            return result;
        }

        /// <summary>
        /// The video poster and the still image both come from extractor.ImagePath.
        /// </summary>
        private string GetVideoImageFromProjectFile(XElement el, X3ZContentExtractor extractor)
        {
            String result = null;
            if (!String.IsNullOrEmpty(extractor.ImagePath))
                result = extractor.ImagePath;
            return result;
        }

        private string getImagerySrcFromProjectFile(XElement el, X3ZContentExtractor extractor)
        {
            string result = null;
            if(!String.IsNullOrEmpty(extractor.ImagePath))
                result = extractor.ImagePath;
            return result;
        }

        /// <summary>
        /// Returns exactly one SubEntry built from the extractor; only the attachments come from
        /// the project's preview element, and they are null when there is none.
        /// </summary>
        private List<SubEntry> gatherSubEntriesFromProjectFile(XElement el, PackToLoad pack, X3ZContentExtractor extractor)
        {
            List<SubEntry> result = new List<SubEntry>();


            result.Add(new SubEntry(
                                extractor.Title, 
                                extractor.Description,
                                getImagerySrcFromProjectFile(el.Element("preview"), extractor),
                                GetVideoSrcFromProjectFile(el.Element("preview"), extractor),
                                GetVideoImageFromProjectFile(el.Element("preview"), extractor),
                                true,
                                this.ToggleColor,
                                gatherAttachments(el.Element("preview"), pack)
                ));


            return result;
        }
        #endregion

        /// <summary>
        /// One SubEntry per preview child, in document order; a missing title or description
        /// becomes null through the string cast. Reads ToggleColor, so it has to run after
        /// LoadContentPack has set the pack's color.
        /// </summary>
        private List<SubEntry> gatherSubEntries(XElement el, PackToLoad pack)
        {
            IEnumerable<SubEntry> result =
                from preview in el.Elements("preview")
                select new SubEntry(
                                    (string)preview.Element("title"),
                                    (string)preview.Element("description"),
                                    getImagerySrc(preview, pack),
                                    GetVideoSrc(preview, pack),
                                    GetVideoImage(preview, pack),
                                    true,
                                    this.ToggleColor,
                                    gatherAttachments(preview, pack)
                );

            return new List<SubEntry>(result);
        }


        /// <summary>
        /// Disk variant: reads folderPath plus src and parses it; the FileNotFoundException for a
        /// folder without the file is caught by LoadContentPacksFromDisk, which then skips that
        /// folder.
        /// </summary>
        bool LoadContentPack(PackToLoad p)
        {

            string xmlPath = p.folderPath + Path.DirectorySeparatorChar + p.src;

            string xmlData = null;
            if (File.Exists(xmlPath))
                xmlData = File.ReadAllText(xmlPath);
            else
                throw new FileNotFoundException("pack.xml does not exist for this content pack");
            return LoadContentPack(p, xmlData);
        }

        /// <summary>
        /// Parses the first ContentPack element into p.contentPackToLoad and returns true. Returns
        /// false and leaves the result null for empty data, a teacher-only pack on a non-teacher
        /// editor, or a pack limited to another editor language.
        /// </summary>
        bool LoadContentPack(PackToLoad p, string xmlData)
        {
            IX3Editor editor = X3EditorWrapper.GetInstance();
            if (!String.IsNullOrEmpty(xmlData))
            {
                XElement packEl = XDocument.Parse(xmlData).Elements("ContentPack").First();
                string title = (string)packEl.Element("title");
                string weight = (string)packEl.Element("weight");
                double weightDouble = MAX_WEIGHT;
                // Content pack version
                p.version = "1.0.0";
                string version = (string)packEl.Element("version");
                if (!string.IsNullOrEmpty(version))
                    p.version = version;

                string onlyShowForSpecificLanguages = (string)packEl.Element("OnlyShowForEditorLanguage");              

                if (packEl.Element("OnlyShowForTeacher") != null)
                    if (!editor.TeacherVersion)
                        return false;                
                
                // The comparison ignores case, so OnlyShowForEditorLanguage ENG matches editor
                // language eng.
                if (!string.IsNullOrEmpty(onlyShowForSpecificLanguages))
                  if (onlyShowForSpecificLanguages.ToLower() != editor.LanguageString.ToLower())
                      return false;

                if (!String.IsNullOrEmpty(weight))
                {
                    // Parsed with the invariant culture, so 12.5 reads as 12.5 under any system
                    // locale; a non-numeric weight throws and the pack is dropped by the caller's
                    // catch.
                    weightDouble = Convert.ToDouble(weight, System.Globalization.CultureInfo.InvariantCulture);
                }

                string imgSrc = getImagerySrc(packEl, p);

                // The pack needs a background element with a src attribute; without the element
                // this line throws and the pack is dropped.
                string backgroundSource = p.folderPath + Path.DirectorySeparatorChar + (string)packEl.Element("background").Attribute("src");
                string toggleColor = (string)packEl.Element("toggleColor");
                ToggleColor = toggleColor;
                string PackTags = getTags(packEl);
                // Has to come after p.version is set above, since the comparison uses it; it also
                // records the new version in the cache table.
                bool isVersionChange = IsVersionChanged(p); 
                // Unlike gatherAttachments, a missing attachments element gives an empty array
                // here rather than null.
                var packAttachments = from attachment in packEl.Elements("attachments").Elements("attachment")
                                         select new WheelAttachment(
                                         p.folderPath + Path.DirectorySeparatorChar,
                                         attachment.Attribute("src").Value,
                                         attachment.Attribute("desc").Value,
                                         null,
                                         attachment.Attribute("index").Value);

                    

                // Deferred until categories.ToArray() below. A category is dropped if it carries
                // teacherVersion_true on a non-teacher editor, or has a datalogging element on a
                // student editor that does not allow datalogging.
                var categories =
                    from category in
                    packEl.Elements("Categories").Elements("Category").Where(category => !ExcludeCategoryFromLobby(getTags(category)) && !ExcludeCategoryForStudentIfDatalogging(category))
                    select new WheelGroup(
                        getImagerySrc(category, p),
                        category.Element("title").Value,
                        gatherSubEntries(category, p),
                        gatherProjects(category, p,isVersionChange,isCategoryDatalogging(category)),
                        gatherAttachments(category, p),
                        getTags(category),
                        isCategoryDatalogging(category)
                    );

                // Arguments are evaluated left to right, so the pack's own previews are built
                // before the category and attachment queries run.
                p.contentPackToLoad = new WheelCategory(
                    imgSrc,
                    backgroundSource,
                    title,
                    gatherSubEntries(packEl, p),
                    categories.ToArray(),
                    packAttachments.ToArray(),
                    toggleColor,
                    PackTags,
                    weightDouble
                );
                return true;
            }

            return false;
        }

        /// <summary>
        /// True only for a category with a datalogging element, on a teacher editor that does not
        /// allow datalogging; when datalogging is allowed the flag is always false.
        /// </summary>
        bool isCategoryDatalogging(XElement category)
        {
            IX3Editor editor = X3EditorWrapper.GetInstance();
            if (editor.AllowDatalogging())
                return false;
            var datalog = category.Element("datalogging");
            if (datalog != null && editor.TeacherVersion)
                return true;
            else return false;
        }

        /// <summary>
        /// Returns false when the cache table already holds this exact version for the pack's XML
        /// path; otherwise stores pack.version under that path and returns true, so a pack seen for
        /// the first time counts as changed. Example: cached 1.0.0 and pack 1.1.0 give true, and
        /// the entry becomes 1.1.0.
        /// </summary>
        bool IsVersionChanged(PackToLoad pack)
        {
            CacheManager cacheManagerInstance = CacheManager.Instance;

            string packPath = pack.folderPath + Path.DirectorySeparatorChar + pack.src;

            if (cacheManagerInstance.PackVersionLUT.Count > 0 && cacheManagerInstance.PackVersionLUT.ContainsKey(packPath))
            {
                string version = cacheManagerInstance.PackVersionLUT[packPath];

                if (version.Equals(pack.version))
                {
                    return false;
                }
            }

            if (cacheManagerInstance.PackVersionLUT.ContainsKey(packPath))
            {
              cacheManagerInstance.PackVersionLUT.Remove(packPath);
            }

            cacheManagerInstance.PackVersionLUT[packPath] = pack.version;

            return true;
        }
        /// <summary>
        /// To Load Localized Desciption from Lobby.xml file
        /// </summary>
        /// <param name="lobbyXMLDirPath"></param>
        /// <param name="fileName"></param>
        void LoadLobbyXML(string lobbyXMLDirPath, string fileName)
        {
            // Nothing happens when the file is missing; when present, it needs a Lobby root with
            // at least one Textdirection element, or First throws.
            string xmlPath = lobbyXMLDirPath + Path.DirectorySeparatorChar + fileName;
            if (File.Exists(xmlPath))
            {
                string xmlData = File.ReadAllText(xmlPath, System.Text.Encoding.UTF8);
                XDocument xmlDocument = XDocument.Parse(xmlData);
                XElement textDir = xmlDocument.Element("Lobby").Elements("Textdirection").First();
                TextDirection.SetTextDirection(textDir.Value);
                Dictionary<string, String> localizedData = new Dictionary<string, string>();
                // Keys are element names, so two LocalizedContent children with the same name make
                // Add throw.
                foreach (XElement data in xmlDocument.Element("Lobby").Elements("LocalizedContent").Elements())
                {
                    //Dictionary KEY = "ctl_x_x"
                    //Dictionary VALUE = "Localized string" 
                    localizedData.Add(data.Name.LocalName, data.Value);
                }
                LocalizedContentProvider.Load(localizedData);
            }
        }

        /// <summary>
        /// Treats every subdirectory of _basepath as a pack holding pack.xml; folders whose pack is
        /// filtered out or fails to parse are skipped silently. A missing _basepath gives an empty
        /// list.
        /// </summary>
        private List<PackToLoad> LoadContentPacksFromDisk(string _basepath)
        {
            List<PackToLoad> ContentPacksFromDisk = new List<PackToLoad>();
            if (Directory.Exists(_basepath))
            {
                string searchPattern = "*";
                var directories = Directory.EnumerateDirectories(_basepath, searchPattern);

                // Enumerate package folder
                foreach (var directory in directories)
                 {
                     var pack = new PackToLoad
                     {
                         folderPath = directory,
                         src = "pack.xml",
                         contentPackToLoad = null
                     };

                    try
                    {
                        if (LoadContentPack(pack))
                            ContentPacksFromDisk.Add(pack);
                    }
                    catch (FileNotFoundException)
                    {
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            return ContentPacksFromDisk;
        }


        /// <summary>
        /// Expects base/ContentPacks/Education/language/group/pack/pack.xml. Lobby text is loaded
        /// only from the folder named after the editor language, but packs are gathered from every
        /// language folder, and OnlyShowForEditorLanguage in each pack limits which ones load.
        /// </summary>
        public void LoadFromDisk(string _basepath,String fileName)
        {
            string ContentPackpath = _basepath + Path.DirectorySeparatorChar + "ContentPacks" + Path.DirectorySeparatorChar + "Education";

            string searchPattern = "*"; //* is a wildcard for matching all folders within basepath

            IX3Editor editor = X3EditorWrapper.GetInstance();

            if (Directory.Exists(ContentPackpath))
            {
                var languageDirectories = Directory.EnumerateDirectories(ContentPackpath, searchPattern);

                foreach (var directory in languageDirectories)
                {
                    DirectoryInfo di = new DirectoryInfo(directory);

                    if (editor != null && di.Name == editor.LanguageString)
                    {
                        LoadLobbyXML(directory, fileName);//Load Localized or UnLocalized Desciption from xml files
                    }

                    if (Directory.Exists(directory))
                    {
                        var directories = Directory.EnumerateDirectories(directory, searchPattern);
                        foreach (var dir in directories)
                        {
                            var pack = LoadContentPacksFromDisk(dir);
                            // ContentPacks is not cleared first, so a later call concatenates onto
                            // the packs of earlier loads.
                            if (ContentPacks == null)
                                ContentPacks = pack;
                            else
                                ContentPacks = ContentPacks.Concat(pack);
                        }
                    }
                }
            }

            // Empty collections when nothing was found, so listeners and UpdateLUT still get
            // non-null sequences.
            IEnumerable<WheelCategory> packs = new List<WheelCategory>();
            IEnumerable<String> folderPaths = new List<String>();

            if (ContentPacks != null)
            {
                packs = (from cp in ContentPacks select cp.contentPackToLoad);
                folderPaths = (from cp in ContentPacks select cp.folderPath);
            }
            
            // Raised on the calling thread, before the cache tables are updated.
            this.loaded(this, packs);  //This event will Just load all Banners and LEGO? Images 
            
            String startupProjectPath = editor.ResourcesRoot + Path.DirectorySeparatorChar + "ContentPacks" + Path.DirectorySeparatorChar + "Education" + Path.DirectorySeparatorChar + editor.LanguageString + Path.DirectorySeparatorChar + "Internal" + Path.DirectorySeparatorChar + "FreePlayProgram.ev3";
            // take the packs loaded above and create a lookup table with project path as key 
            // value string is made of projectTile,ThumbnailImagePath
            CacheManager cacheManagerInstance = CacheManager.Instance;
            // Receives the pack folder paths and the built-in startup project path; SaveLUT then
            // runs after this update and after the version entries IsVersionChanged wrote during
            // parsing.
            cacheManagerInstance.UpdateLUT(folderPaths.ToArray(),startupProjectPath);
            cacheManagerInstance.SaveLUT();
        }

        /// <summary>
        /// Web variant: the path is resolved against the host's source URI and downloaded
        /// asynchronously, and the result arrives in xmlClient_DownloadStringCompleted.
        /// </summary>
        public void Load(string path)
        {
            WebClient xmlClient = new WebClient();
            xmlClient.DownloadStringCompleted += new DownloadStringCompletedEventHandler(xmlClient_DownloadStringCompleted);
            xmlClient.DownloadStringAsync(new Uri(Application.Current.Host.Source, path));
        }

        /// <summary>
        /// On a failed download nothing is set and loaded is never raised. Otherwise it applies
        /// text direction and localized strings as LoadLobbyXML does, starts one download per
        /// ContentPack element with its own WebClient, and then replaces ContentPacks with the list
        /// of pending packs.
        /// </summary>
        void xmlClient_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            if (e.Error == null)
            {
                XDocument xdoc = XDocument.Parse(e.Result);

                var packs = new List<PackToLoad>();
                XElement textDir = xdoc.Element("Lobby").Elements("Textdirection").First();
                TextDirection.SetTextDirection(textDir.Value);
                Dictionary<string, String> localizedData = new Dictionary<string, string>();
                foreach (XElement data in xdoc.Element("Lobby").Elements("LocalizedContent").Elements())
                {
                    localizedData.Add(data.Name.LocalName, data.Value);
                }
                LocalizedContentProvider.Load(localizedData);
                
                foreach(var item in xdoc.Element("Lobby").Elements("ContentPack")){
                    string name = item.Attribute("name").Value;
                    var pack = new PackToLoad
                    {
                        folderPath = new Uri(Application.Current.Host.Source, name).AbsoluteUri,
                        src = item.Attribute("src").Value,
                        contentPackToLoad = null,
                        client = new WebClient()
                    };
                    pack.client.DownloadStringCompleted += new DownloadStringCompletedEventHandler(client_DownloadStringCompleted);
                    pack.client.DownloadStringAsync(new Uri(pack.folderPath + "/" + pack.src));
                    packs.Add(pack);
                }
                ContentPacks = packs;
            }     
        }



        /// <summary>
        /// Hides a datalogging category from a student editor that does not allow datalogging;
        /// isCategoryDatalogging covers the teacher case.
        /// </summary>
        private bool ExcludeCategoryForStudentIfDatalogging(XElement category)
        {
            IX3Editor editor = X3EditorWrapper.GetInstance();
            var datalog = category.Element("datalogging");
            if (datalog != null && !editor.AllowDatalogging() && !editor.TeacherVersion)
                return true;
            return false;  
        }

        /// <summary>
        /// True only when the tags include teacherVersion_true and the editor is not a teacher
        /// version.
        /// </summary>
        private Boolean ExcludeCategoryFromLobby(string tags)
        {
            if (ContainsTeacherTag(tags))
            {
                if (isTeacherVersion())
                    return false;
                else
                    return true;
            }
            return false;
        }

        /// <summary>
        /// A missing editor counts as non-teacher.
        /// </summary>
        private Boolean isTeacherVersion()
        {
            IX3Editor editor = X3EditorWrapper.GetInstance();
            if (editor != null)
                if (editor.TeacherVersion)
                    return true;
            return false;
        }

        /// <summary>
        /// Each comma-separated entry must match exactly, so teacherVersion_true_x does not count.
        /// </summary>
        private Boolean ContainsTeacherTag(string tags)
        {
            if (tags != null)
            {
                var splittedTags = tags.Split(',');
                foreach (String tag in splittedTags)
                {
                    if (tag == "teacherVersion_true")
                        return true;
                }
            }
            return false;
        }

        void client_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            // As on disk, a pack that fails to download or to load is dropped; loaded is raised
            // once every listed pack has been read.
            var pack = ContentPacks.First(p => p.client == sender);
            // Clearing client marks this pack finished; the All check below relies on it.
            pack.client = null;
            try
            {
                if (e.Error == null)
                    LoadContentPack(pack, e.Result);
            }
            catch (Exception)
            {
            }
            // Example: with three listed packs, the first two completions still find a pending
            // client, and the third raises loaded.
            if (ContentPacks.All(p => p.client == null))
                this.loaded(this, from cp in ContentPacks where cp.contentPackToLoad != null select cp.contentPackToLoad);
        }
    }
}
