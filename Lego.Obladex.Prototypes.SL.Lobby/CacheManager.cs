using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using NationalInstruments.X3.PluginInterfaces;
using System.Windows;

namespace Lego.Obladex.Prototypes.SL.Lobby
{
    /// <summary>
    /// Process-wide cache of extracted lobby assets. It holds two lookup tables persisted as
    /// "key,value" lines, plus the temp files created in this session.
    /// </summary>
    public class CacheManager
    {
        /// <summary>
        /// Instance of cache
        /// </summary>
        static CacheManager instance;
        /// <summary>
        /// Both paths stay null when no editor was available at first access, and every later path
        /// built from them will then be wrong.
        /// </summary>
        public string lobbyCachePath;
        //contains pointer strings to locations which map to assets extracted and placed in LUT
        public Dictionary<string, string> TempLUT = new Dictionary<string, string>();
        public Dictionary<string, string> PackVersionLUT = new Dictionary<string, string>();
        public string assetsCachePath;
        char seperator = Path.DirectorySeparatorChar;
        string specialFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        /// <summary>
        /// Temp files from non-template extractions. UpdateRecentFileLUT persists them so the next
        /// session can delete them.
        /// </summary>
        public List<string> recentFileNames = new List<string>();

        CacheManager()
        {
        }

        /// <summary>
        /// Loads initial Lookup table
        /// </summary>
        private void LoadLUT()
        {
            // Without an editor instance nothing is loaded and both tables start empty.
            IX3Editor editor = X3EditorWrapper.GetInstance();
            if (editor != null)
            {
                try
                {
                    lobbyCachePath = specialFolderPath + seperator + "LEGO" + seperator + "MINDSTORMS EV3" + seperator +
                                              "LobbyCache" + seperator + "Education";
                    assetsCachePath = lobbyCachePath + seperator + "AssetsCache";
                    //this creates the LobbyCache folder if its not present
                    if (!Directory.Exists(lobbyCachePath))
                        Directory.CreateDirectory(lobbyCachePath);

                    //this is the text file where the mapping between project path zip file contents and the exported path is contained 
                    string pathToPackVersionLUTFile = lobbyCachePath + seperator + "packversion.lut";
                    string pathtoLUTFile = lobbyCachePath + seperator + "tempfiles.lut";

                    //lodaing the entire LUT into the memory
                    LoadLUTs(pathToPackVersionLUTFile, PackVersionLUT);
                    LoadLUTs(pathtoLUTFile, TempLUT);
                }
                catch (Exception ex)
                {
                    // This also reports malformed LUT lines from LoadLUTs. Any table entries read
                    // before the failure stay loaded.
                    MessageBox.Show(ex.Message);
                }
            }

        }
        /// <summary>
        /// Loads individual LUT and parses them
        /// </summary>
        /// <param name="lutPath">LUT file path</param>
        /// <param name="LookUp">LUT path</param>
        private void LoadLUTs(string lutPath, Dictionary<string, string> LookUp)
        {
            if (File.Exists(lutPath))
            {
                //this method is good for really large files, but  nonexistant file exceptions
                //let us hide in here for the config data in case the user deletes it from under us.
                foreach (var line in File.ReadLines(lutPath))
                {
                    // Each line splits at commas into key and value, so neither may contain a
                    // comma. A line with no comma throws here. A repeated key keeps its last
                    // value.
                    string[] keyValue = line.Split(',');
                    LookUp[keyValue[0]] = keyValue[1];
                }
            }
        }
        /// <summary>
        /// Sets lookuo table at the end of the session.
        /// </summary>
        public void SaveLUT()
        {
            IX3Editor editor = X3EditorWrapper.GetInstance();
            if (editor != null)
            {
                //Wrapped up in a try because sometimes X3 wont let you access a file, and keeps it locked for later. When you close x3 when its in that state, you 
                //will crash.
                try
                {
                    // The pack table is written first. If it throws, tempfiles.lut is not written,
                    // because both calls share one try block.
                    SaveUpdatedLUT(true);
                    SaveUpdatedLUT(false);
                }
                 catch (Exception)
                {
                }
            }
        }
        /// <summary>
        /// Saves LUT in the Lobby Cache folder as packversion.lut and tempfiles.lut
        /// </summary>
        /// <param name="isPackLUT">states whether or not to save packversion.lut or tempfiles.lut</param>
        void SaveUpdatedLUT(bool isPackLUT)
        {
            string lutfilename = isPackLUT ? "packversion.lut" : "tempfiles.lut";
            string pathtoLUTFile = lobbyCachePath + seperator + lutfilename;
            // The old file is deleted before writing, so a failure between the two steps leaves no
            // LUT file on disk.
            if (File.Exists(pathtoLUTFile))
                File.Delete(pathtoLUTFile);

            //the lut file is in the format of 
            //originalPackVersionPath,currentProjectExtractLocation\n
            const string delimiter = ",";
            StringBuilder sb = new StringBuilder();
            Dictionary<string, string> currentLUT = isPackLUT ? PackVersionLUT : TempLUT;
            foreach (string key in currentLUT.Keys)
            {
                {
                    sb.AppendLine(key + delimiter + currentLUT[key]);
                }
            }
            File.WriteAllText(pathtoLUTFile, sb.ToString());
        }

        /// <summary>
        /// The caller decides which projects are still present or not. if they dont exist, they get removed from the
        /// current state of the LUT before saving. 
        /// </summary>
        /// <param name="presentProjectTemppath">collection of </param>
        public void UpdateLUT(string[] presentTempkeys, string emptyProjectPath)
        {
            try
            {
                // The pack table is pruned before TempLUT. Only the TempLUT pass then deletes
                // unreferenced asset files.
                UpdateLUT(PackVersionLUT, presentTempkeys, emptyProjectPath, true);
                UpdateLUT(TempLUT, presentTempkeys, emptyProjectPath, false);
            }
             catch (Exception)
            {
            }
        }

        /// <summary>
        /// Updates the LUT with the temp projects so that removes old ones
        /// </summary>
        /// <param name="updatedLUT">LUT to be updated</param>
        /// <param name="presentTempKeys">Temporary projects</param>
        /// <param name="emptyProjectPath">Empty project path</param>
        /// <param name="isPackLUT">true to ignore empty project path</param>
        private void UpdateLUT(Dictionary<string, string> updatedLUT, string[] presentTempkeys, string emptyProjectPath, bool isPackLUT)
        {
            // When isPresent is true the entry is kept, not removed. If presentTempkeys is
            // empty the inner loop never runs, the flag stays false, and the table is cleared.
            bool isPresent = false;
            Dictionary<string, string> tempLUT = new Dictionary<string, string>();
            try
            {
                foreach (string lutKey in updatedLUT.Keys)
                {
                    foreach (string presentKey in presentTempkeys)
                    {
                        // Pack keys must contain "<present key><separator>pack.xml". For example,
                        // present key "C:\T\P1" keeps the key "C:\T\P1\pack.xml". TempLUT keys
                        // only need to contain the present key.
                        string tempForChecking = isPackLUT ? presentKey + seperator + "pack.xml" : presentKey;
                        if (lutKey.Contains(tempForChecking))
                        {
                            isPresent = true;
                            break;
                        }
                        else if (lutKey.Contains(emptyProjectPath) && !isPackLUT)
                        {
                            //this is added in this mode for the empty project
                            isPresent = true;
                            break;
                        }
                        else
                            isPresent = false;
                    }
                    if (isPresent)
                        tempLUT[lutKey] = updatedLUT[lutKey];
                }

                //we check whether the present or not and update it accordingly
                if (tempLUT != null && tempLUT.Count > 0)
                {
                    // The kept entries replace the field with a new dictionary object, so callers
                    // holding the old dictionary keep seeing the unpruned contents.
                    if (isPackLUT)
                    {
                        PackVersionLUT = tempLUT;
                    }
                    else
                    {
                        TempLUT = tempLUT;
                    }
                }
                else
                    //we have no such keys, empty the Lookup contents
                {
                    if (isPackLUT)
                        PackVersionLUT.Clear();
                    else
                        TempLUT.Clear();
                }
                // Assets are pruned only after TempLUT holds its final contents, because any file
                // not listed as a value there is deleted.
                if (!isPackLUT)
                    UpdateAssetsCache();
            }
           catch (Exception)
            {
            }
        }

        /// <summary>
        /// Updates the cache of assets by deleting what is not requried when software starts
        /// </summary>
        private void UpdateAssetsCache()
        {
            try
            {
                if (Directory.Exists(assetsCachePath))
                {
                    var files = Directory.EnumerateFiles(assetsCachePath);
                    // Matching is an exact string comparison with the stored LUT values, so a file
                    // whose path is spelled differently in TempLUT is deleted.
                    foreach (string file in files)
                        if (!TempLUT.ContainsValue(file) && File.Exists(file))
                            File.Delete(file);
                }
            }
             catch (Exception)
            {
            }
        }

        /// <summary>
        /// Clears the projects in the temp folder and entries in the LUT file.
        /// </summary>
        public void ClearPreviousRecentFiles()
        {
            try
            {
                // recentfiles.lut holds one temp-file path per line, written by
                // UpdateRecentFileLUT in an earlier session.
                string tempfileStoredLUT = lobbyCachePath + seperator + "recentfiles.lut";
                //check if file exists and read all files to be deleted
                if (File.Exists(tempfileStoredLUT))
                {
                    foreach (var file in File.ReadLines(tempfileStoredLUT))
                    {
                        if (File.Exists(file))
                            File.Delete(file);
                    }
                    File.Delete(tempfileStoredLUT);
                }
                //clear the list
                recentFileNames.Clear();
            }

                    catch (Exception)
            {
            }

        }

        /// <summary>
        /// Update the list of files that have been just opened.
        /// </summary>
        public void UpdateRecentFileLUT()
        {
            try
            {
                //should the file already exist, we should zap it
                string tempfileStoredLUT = lobbyCachePath + seperator + "recentfiles.lut";
                if (File.Exists(tempfileStoredLUT))
                {
                    // The file is fully rewritten from recentFileNames each time. An empty list
                    // leaves an empty file.
                    File.Delete(tempfileStoredLUT);
                }
                //write into the file.
                StringBuilder sb = new StringBuilder();
                foreach (string file in recentFileNames)
                {
                    sb.AppendLine(file);
                }
                File.WriteAllText(tempfileStoredLUT, sb.ToString());
            }
                   catch (Exception)
            {
            }
        }

        /// <summary>
        /// Gets unique cache manager instance when required
        /// </summary>
        public static CacheManager Instance
        {
            get
            {
                // Created on first access, and the LUT files are read only then. Later calls
                // return the same instance.
                if (instance == null)
                {
                    instance = new CacheManager();
                    instance.LoadLUT();
                }
                return instance;
            }
        }
    }
}
