using System;
using System.Collections.Generic;
using System.IO;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using NationalInstruments.X3.PluginInterfaces;
using System.Text;


namespace Lego.Obladex.Prototypes.SL.Lobby
{
    /// <summary>
    /// Reads one packaged project archive and fills Title, Description, ThumbnailPath, ImagePath
    /// and VideoPath from its specially named entries. All work happens in the constructor, and the
    /// properties stay null when the file is missing or nothing matches.
    /// </summary>
    public class X3ZContentExtractor
    {
        /// <summary>
        /// Represents title file name.
        /// </summary>
        private const string titleFileName = "___ProjectTitle";
        /// <summary>
        /// Represents description file name.
        /// </summary>
        private const string descriptionFileName = "___ProjectDescription";
        /// <summary>
        /// Represents thumbnail file name.
        /// </summary>
        private const string thumbnailFileName = "___ProjectThumbnail";
        /// <summary>
        /// Represents video file name.
        /// </summary>
        private const string videoFileName = "___ProjectVideo";
        /// <summary>
        /// Represents image file name.
        /// </summary>
        private const string imageFileName = "___ProjectImage";
        /// <summary>
        /// Represents thumbnail name of the project which has a video.
        /// </summary>
        private const string videoOverlayImage = "___ProjectVideoOverlayImage";
        /// <summary>
        /// Represents linked image file name.
        /// </summary>
        private const string linkImageFileName = "___LinkProjectImage";
        /// <summary>
        /// Represents linked thumbnail file name.
        /// </summary>
        private const string linkThumbnailFileName = "___LinkProjectThumbnail";
        /// <summary>
        /// Represents linked video file name.
        /// </summary>
        private const string linkVideoFileName = "___LinkProjectVideo";
        /// <summary>
        /// Represents linked video overlay image file name.
        /// </summary>
        private const string linkVideoOverlayImage = "___LinkProjectVideoOverlayImage";
        /// <summary>
        /// Separates the zip file name from the entry name in lookup keys.
        /// </summary>
        private const string ZipDataKeySeperator = "---";

        /// <summary>
        /// Opened by ExtractFileContents and closed in its finally block, together with the file
        /// stream it reads from.
        /// </summary>
        private ZipFile zippedFile;

        /// <summary>
        /// Represents path of the zip file.
        /// </summary>
        private string zipFileName;
        /// <summary>
        /// Represents editor instance.
        /// </summary>
        private IX3Editor editor;

        /// <summary>
        /// Gets or sets human readable title
        /// </summary>
        public string Title { get; set; }
        /// <summary>
        /// Gets or sets human readable description
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        /// Gets or sets human readable path of the thumbnail
        /// </summary>
        public string ThumbnailPath { get; set; }
        /// <summary>
        /// Gets or sets human readable path of the image
        /// </summary>
        public string ImagePath { get; set; }
        /// <summary>
        /// Gets or sets human readable path of the video
        /// </summary>
        public string VideoPath { get; set; }
        /// <summary>
        /// Gets or sets cache manager instance
        /// </summary>
        private CacheManager cache = CacheManager.Instance;


        /// <summary>
        /// Constructor used to call necessary function for required properties
        /// </summary>
        /// <param name="_editor">editor instance</param>
        /// <param name="zipFilePath">zip file path</param>
        /// <param name="extractedproject">extracted project status</param>
        public X3ZContentExtractor(IX3Editor _editor, string zipFilePath, ExtractProject extractedproject, bool isVersionChange)
        {
            // The editor is stored before the existence check because the link entries need it to
            // resolve project paths.
            editor = _editor;
            try
            {
                // A missing archive is not an error: the extractor is still created, with every
                // property left null.
                if (File.Exists(zipFilePath))
                {
                    this.zipFileName = zipFilePath;
                    // Exceptions are swallowed, so a failure part way through can leave some
                    // properties set and others null.
                    ExtractFileContents(extractedproject, isVersionChange);
                }

            }
            catch (Exception)
            {
            }
        }
        
        /// <summary>
        /// Reads text file from hard disk and shares the contents
        /// </summary>
        /// <param name="filePath">Disk path of the file</param>
        /// <returns>text file contents</returns>
        private string GetTextFileContents(string filePath)
        {
            string content;
            if (File.Exists(filePath))
            {
                using (StreamReader read = new StreamReader(filePath))
                {
                    content = read.ReadToEnd();
                }
            }
            else
            {
                // A missing file gives an empty title or description, not null.
                return string.Empty;
            }

            return (content);
        }
        /// <summary>
        /// Updates thumbnail property
        /// </summary>
        /// <param name="filePath">Disk path of the thumbnail file</param>
        private void LoadThumbnail(string filePath)
        {
            ThumbnailPath = filePath;
        }
        /// <summary>
        /// Updates image property
        /// </summary>
        /// <param name="filePath">Disk path of the image file</param>
        private void LoadImage(string filePath)
        {
            ImagePath = filePath;
        }

        /// <summary>
        /// The overlay image is written to ImagePath, the same property as the project image.
        /// Whichever of the two entries comes later in archive order wins.
        /// </summary>
        private void LoadVideoOverlayImage(string filePath)
        {
            ImagePath = filePath;
        }
        /// <summary>
        /// Updates video property
        /// </summary>
        /// <param name="filePath">Disk path of the video file</param>
        private void LoadVideo(string filePath)
        {
            VideoPath = filePath;
        }
        /// <summary>
        /// Updates title property
        /// </summary>
        /// <param name="filePath">Disk path of the title property</param>
        private void LoadTitle(string filePath)
        {
            Title = GetTextFileContents(filePath);
        }
        /// <summary>
        /// Updates description property
        /// </summary>
        /// <param name="filePath">Disk path of the description file</param>
        private void LoadDescription(string filePath)
        {
            Description = GetTextFileContents(filePath);
        }
        /// <summary>
        /// Creates temperory file for storing each file contained in itself
        /// </summary>
        /// <returns>filepath</returns>
        private string CreateTempFile()
        {
            // The name is temp folder + GUID + "_" + timestamp + ".tmp", for example
            // "<temp>\<guid>_201401021530451234.tmp". The GUID alone makes a collision very
            // unlikely.
            string filePath = Path.GetTempPath() + Guid.NewGuid().ToString() + "_" + string.Format("{0:yyyyMMddhhmmssffff}", DateTime.Now) + ".tmp";
            try
            {
                // Only one retry is made. The empty using block just creates the file, so
                // File.OpenWrite can open it later.
                if (File.Exists(filePath))
                {
                    filePath = Path.GetTempPath() + Guid.NewGuid().ToString() + "_" + string.Format("{0:yyyyMMddhhmmssffff}", DateTime.Now) + ".tmp";
                }
                using (var target = File.Create(filePath))
                {
                }
            }
            catch (Exception)
            {
            }
            // The path is returned even when creation failed, because the exception is swallowed.
            return filePath;
        }
        /// <summary>
        /// Extracts zip file present at zipfile entry
        /// </summary>
        /// <param name="zippedFile">ZipFile</param>
        /// <param name="entry">zip file entry</param>
        /// <param name="extractedproject">extracted project status</param>
        /// <returns>extracted file path</returns>
        private string ExtractZipEntryToDisk(ZipFile zippedFile, ZipEntry entry, ExtractProject extractedproject, bool isVersionChange)
        {
            // Copy buffer size in bytes.
            const int BLOCKSIZE = 4096;
            //getting the keys by the path of thte packaged file name and the zip entry
            string key = zippedFile.Name + ZipDataKeySeperator + entry.Name;
            //we need not have use case for packed project versio change as that already has the extracted project inplace.
            if (extractedproject == ExtractProject.TemplateProject && cache.TempLUT.ContainsKey(key) && !isVersionChange)
            {
                // A cached path is reused only when the file is still on disk. Otherwise the entry
                // is extracted again and the LUT entry is replaced.
                if (File.Exists(cache.TempLUT[key]))
                    //return already extracted file
                    return cache.TempLUT[key];
            }
            byte[] data = new byte[BLOCKSIZE];
            Stream extractStream = null;
            string filename = entry.Name;
            // This compares the entry's file name, as the caller does, so a title in any folder of
            // the archive gets the file-name substitution below.
            if (Path.GetFileName(filename).Equals(titleFileName))
            {
                if (extractedproject == ExtractProject.TemplateProject)
                {
                    extractStream = zippedFile.GetInputStream(entry);
                }
                else
                {
                    //extracting filename for lookup from packed project path.
                    string projectName = Path.GetFileName(zippedFile.Name).Split('.')[0];
                    // For packed projects the title is the archive file name up to its first dot,
                    // for example "Robot.v2.zip" gives "Robot". The title entry's own contents are
                    // ignored.
                    extractStream = new MemoryStream(Encoding.UTF8.GetBytes(projectName));
                }
            }
            else
            {
                extractStream = zippedFile.GetInputStream(entry);
            }

            // Every entry is copied to a fresh temp file first. Template assets are moved out of
            // it afterwards, and other assets stay there.
            string tempFile = CreateTempFile();
            using (FileStream targetFile = File.OpenWrite(tempFile))
            {
                StreamUtils.Copy(extractStream, targetFile, data);
            }

            //here we are checking whether the assetscache folder is in place in the 'lobbycache folder'
            if (!Directory.Exists(cache.assetsCachePath))
            {
                // The assets folder must exist before File.Move below, which does not create
                // directories.
                Directory.CreateDirectory(cache.assetsCachePath);
            }

            //we havent deleted the files we created as they may be on the screen
            if (extractedproject == ExtractProject.TemplateProject)
            {
                // The file keeps its unique temp name inside the assets folder, so different
                // archives never share an asset file.
                string tempNewFile = cache.assetsCachePath + Path.DirectorySeparatorChar + Path.GetFileName(tempFile);
                FileInfo fileInfo = new FileInfo(tempNewFile);
                //deleting the file if it exists in the assetscache folder
                if (File.Exists(fileInfo.FullName))
                {
                    File.Delete(fileInfo.FullName);
                }
                //putting the assets in place
                File.Move(tempFile, fileInfo.FullName);
                if (cache.TempLUT.ContainsKey(key))
                {
                    cache.TempLUT.Remove(key);
                }
                //adding the path and its new location in the cache in case we need it later
                cache.TempLUT[key] = fileInfo.FullName;
                return (fileInfo.FullName);
            }
            else
            {
                //adding path and its location in temp folder to list for final deletion
                cache.recentFileNames.Add(tempFile);
                return tempFile;
            }

        }
        /// <summary>
        /// Checks whether content present in zip file for thumbnail file has been modified.
        /// </summary>
        /// <returns>status of file as true if modified else zip file content </returns>
        private bool LoadThumbnailFileContent(bool isVersionChange)
        {
            // On a version change the lookup is skipped, so the caller always resolves the link
            // through the editor again. The same rule holds for the three sibling methods below.
            if (!isVersionChange)
            {
                // The key is the archive path + "---" + link entry name, for example
                // "C:\p\a.zip---___LinkProjectThumbnail". This is the same form that AddToLUTFile
                // writes.
                string filelocation = CheckZipEntryAsFileKeyInLUT(zipFileName + ZipDataKeySeperator + linkThumbnailFileName);
                // A stored path is used as is. Whether the file still exists is not checked here.
                if (!string.IsNullOrEmpty(filelocation))
                {
                    LoadThumbnail(filelocation);
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Checks whether content present in zip file for video overlay image file has been modified.
        /// </summary>
        /// <returns>status of file as true if modified else zip file content</returns>
        private bool LoadOverlayImageContent(bool isVersionChange)
        {
            if (!isVersionChange)
            {
                string filelocation = CheckZipEntryAsFileKeyInLUT(zipFileName + ZipDataKeySeperator + linkVideoOverlayImage);
                if (!string.IsNullOrEmpty(filelocation))
                {
                    LoadVideoOverlayImage(filelocation);
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Checks whether content present in zip file for image file has been modified.
        /// </summary>
        /// <returns>status of file as true if modified else zip file content</returns>
        private bool LoadImageContent(bool isVersionChange)
        {
            if (!isVersionChange)
            {
                string filelocation = CheckZipEntryAsFileKeyInLUT(zipFileName + ZipDataKeySeperator + linkImageFileName);
                if (!string.IsNullOrEmpty(filelocation))
                {
                    LoadImage(filelocation);
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Checks whether content present in zip file for video file has been modified.
        /// </summary>
        /// <returns>status of file as true if modified else zip file content</returns>
        private bool LoadVideoContent(bool isVersionChange)
        {
            if (!isVersionChange)
            {
                string filelocation = CheckZipEntryAsFileKeyInLUT(zipFileName + ZipDataKeySeperator + linkVideoFileName);
                if (!string.IsNullOrEmpty(filelocation))
                {
                    LoadVideo(filelocation);
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Checks whether content present in zip file has been modified.
        /// </summary>
        /// <returns>status of file as true if modified else zip file content</returns>
        private string CheckZipEntryAsFileKeyInLUT(string filename)
        {
            // Returns an empty string, never null, when the key is absent.
            string filelocation = string.Empty;
            if (cache.TempLUT.ContainsKey(filename))
                filelocation = cache.TempLUT[filename];
            return filelocation;
        }
        /// <summary>
        /// Updates cache with temp files
        /// </summary>
        /// <param name="extractedproject">extracted project status flag</param>
        /// <param name="key">key to uniquely identify temp file for speed retrieval next time</param>
        /// <param name="value">temp file name</param>
        private void AddToLUTFile(ExtractProject extractedproject, string key, string value)
        {
            // Only template projects are recorded. Link paths for other projects are resolved
            // through the editor every time.
            if (extractedproject == ExtractProject.TemplateProject)
            {
                if (cache.TempLUT.ContainsKey(key))
                    cache.TempLUT.Remove(key);
                //updating the Lookup table with the path  and its location in temp folder
                cache.TempLUT[key] = value;
            }
        }

        /// <summary>
        /// This function lists the content of the zip file, tries to read the relevant files we require 
        /// to present lobby information and route the extracted results to the appropriate load function
        /// so that thumbnails and text can be displayed to the user.
        /// </summary>
        /// <param name="extractedproject">extracted project flag</param>
        private void ExtractFileContents(ExtractProject extractedproject, bool isVersionChange)
        {
            FileStream fs = null;
            try
            {
                //we have to open the file this way as we arent allowed to use default .net c# ZipFile implementation.
                // Here we are going to read from packed project, original read from the template project and the user read from before selecting lobby most recnet list
                // read the 'zip content' of the files

                fs = File.OpenRead(zipFileName);
                // Entries are matched on file name only, so a lobby file in any folder of the
                // archive counts. If a name appears twice, the later entry overwrites the
                // property.
                zippedFile = new ZipFile(fs);


                foreach (ZipEntry entry in zippedFile)
                {
                    string filename = entry.Name;
                    if (entry.IsFile)
                    {

                        //test if this is one of the lobby files. If it is, save to disk and load it.
                        string extractedfilename = Path.GetFileName(filename);
                        if (extractedfilename.Equals(titleFileName))
                        {
                            string tempFile = ExtractZipEntryToDisk(zippedFile, entry,extractedproject,isVersionChange);
                            LoadTitle(tempFile);
                        }
                        else if (extractedfilename.Equals(descriptionFileName))
                        {
                            string tempFile = ExtractZipEntryToDisk(zippedFile, entry,extractedproject,isVersionChange);
                            LoadDescription(tempFile);
                        }
                        else if (extractedfilename.Equals(thumbnailFileName))
                        {
                            string tempFile = ExtractZipEntryToDisk(zippedFile, entry,extractedproject,isVersionChange);
                            LoadThumbnail(tempFile);
                        }
                        else if (extractedfilename.Equals(linkThumbnailFileName))
                        {
                            //checking whether there is a modification in current file else load extracted file
                            if (!LoadThumbnailFileContent(isVersionChange))
                            {
                                //does the file exist in the project folder?
                                string path = editor.GetPathFromProjectPathAndLinkName(zipFileName, linkThumbnailFileName);
                                // The editor-resolved path is cached as is, so on later runs
                                // LoadThumbnailFileContent returns it without asking the editor.
                                AddToLUTFile(extractedproject, zipFileName + ZipDataKeySeperator + linkThumbnailFileName, path);
                                LoadThumbnail(path);
                            }
                        }
                        else if (extractedfilename.Equals(imageFileName))
                        {
                            string tempFile = ExtractZipEntryToDisk(zippedFile, entry,extractedproject,isVersionChange);
                            LoadImage(tempFile);
                        }
                        else if (extractedfilename.Equals(linkImageFileName))
                        {
                            //checking whether there is a modification in current file else load extracted file
                            if (!LoadImageContent(isVersionChange))
                            {
                                //does the file exist in the project folder?
                                string path = editor.GetPathFromProjectPathAndLinkName(zipFileName, linkImageFileName);
                                AddToLUTFile(extractedproject, zipFileName + ZipDataKeySeperator + linkImageFileName, path);
                                LoadImage(path);
                            }
                        }
                        else if (extractedfilename.Equals(videoFileName))
                        {
                            string tempFile = ExtractZipEntryToDisk(zippedFile, entry,extractedproject,isVersionChange);
                            LoadVideo(tempFile);
                        }
                        else if (extractedfilename.Equals(linkVideoFileName))
                        {
                            //checking whether there is a modification in current file else load extracted file
                            if (!LoadVideoContent(isVersionChange))
                            {
                                //does the file exist in the project folder?
                                string path = editor.GetPathFromProjectPathAndLinkName(zipFileName, linkVideoFileName);
                                AddToLUTFile(extractedproject, zipFileName + ZipDataKeySeperator + linkVideoFileName, path);
                                LoadVideo(path);
                            }
                        }

                        else if (extractedfilename.Equals(videoOverlayImage))
                        {
                            string tempFile = ExtractZipEntryToDisk(zippedFile, entry,extractedproject,isVersionChange);
                            LoadVideoOverlayImage(tempFile);
                        }
                        else if (extractedfilename.Equals(linkVideoOverlayImage))
                        {
                            //checking whether there is a modification in current file else load extracted file
                            if (!LoadOverlayImageContent(isVersionChange))
                            {
                                //does the file exist in the project folder?
                                string path = editor.GetPathFromProjectPathAndLinkName(zipFileName, linkVideoOverlayImage);
                                AddToLUTFile(extractedproject, zipFileName + ZipDataKeySeperator + linkVideoOverlayImage, path);
                                LoadVideoOverlayImage(path);
                            }
                        }
                    }
                }
            }
            finally
            {
                if (zippedFile != null)
                {
                    // Setting IsStreamOwner makes Close also close fs, which otherwise stays open
                    // and keeps the archive locked.
                    zippedFile.IsStreamOwner = true; // Makes close also shut the underlying stream
                    zippedFile.Close(); // Ensure we release resources
                }
                else if (fs != null)
                {
                    // A file that is not a zip archive is closed here, as no ZipFile owns it.
                    fs.Close();
                }
            }

        }

    }
}
