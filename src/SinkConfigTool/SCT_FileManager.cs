/*
 * Remembers the folder last used for each kind of file dialog in a text file of "tag=path" lines
 * under the user's application data folder. Each picker reads its stored folder with
 * getLastPathData and falls back to a path relative to the executable when none is stored. It then
 * shows the dialog and, on OK, saves the chosen directory back with setLastPath. Export settings
 * are kept separately as serialized text in their own file. UnauthorizedAccessException from these
 * writes is reported through ErrorCollector.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace SinkConfigTool
{
    /// <summary>
    /// File manager for Sink Config Tool related file loading, storage and remembering last used
    /// path for the specific location.
    /// </summary>
    public static class SCT_FileManager
    {
        /// <summary>
        /// Holds one line per tag, for example "ImageDir==C:\img". Tags that already end in "=" get
        /// a second "=" from setLastPath.
        /// </summary>
        private static readonly string configFilePath = userPath + "\\CfgOpts.txt";
        private static readonly string uesFilePath = userPath + "\\ExportUserSettings.xml";
        private const string UAE_ERROR = "\n Unable to Store Application Data for Path Information.\n Please contact your administrator. ";
        private const string DUMP_FILE = "ConfigSetDumpDir";
        /// <summary>
        /// Resolved against the executable's folder by createFullDefaultPathFromFragment, not
        /// against the current directory.
        /// </summary>
        private const string REL_PATH_SINK = ".\\..\\..\\apps\\sink";

        /// <summary>
        /// These four folder pickers differ only in their tag and their default sub-folder. Each
        /// returns null when the user cancels.
        /// </summary>
        public static string getBuildDirPath(string description)
        {
            string path = REL_PATH_SINK;
            return getDirPathHelper(description, "BuildDir=", path);
        }

        public static string getImageDirPath(string description)
        {
            string path = Path.Combine(REL_PATH_SINK, "image");
            return getDirPathHelper(description, "ImageDir=", path);
        }

        public static string getSourceModulesDirPath(string description)
        {
            string path = Path.Combine(REL_PATH_SINK, "module_configurations");
            return getDirPathHelper(description, "SrcModulesDir=", path);
        }

        public static string getTargetModulesDirPath(string description)
        {
            string path = Path.Combine(REL_PATH_SINK, "module_configurations"); ;
            return getDirPathHelper(description, "TgtModulesDir=", path);
        }

        /// <summary>
        /// Opens a file dialog box for VPs directory
        /// </summary>
        /// <returns>Returns selected path for the specific location</returns>
        public static string getVPsDirPath()
        {
            var folderBrowserDialog = new OpenFileDialog();

            // The tag is stored and looked up with an extra "=", so for "VPsDir=" the line
            // "VPsDir==C:\vp" gives back "C:\vp".
            string lastPath = getLastPathData("VPsDir=");
            if (lastPath != null)
            {
                folderBrowserDialog.InitialDirectory = lastPath;
            }
            else
            {
                folderBrowserDialog.InitialDirectory = createFullDefaultPathFromFragment(".\\SampleAudioPrompts");
            }
            folderBrowserDialog.Filter = "All files (*.*)|*.*";
            folderBrowserDialog.FilterIndex = 1;
            folderBrowserDialog.RestoreDirectory = true;

            if (folderBrowserDialog.ShowDialog() == DialogResult.OK)
            {
                // Only the folder is remembered, but the full file name is returned.
                string selectedPath = Path.GetDirectoryName(folderBrowserDialog.FileName);
                setLastPath("VPsDir=", selectedPath);
                return folderBrowserDialog.FileName;
            }
            return null;
        }

        /// <summary>
        /// Opens a file dialog box for AOV directory
        /// </summary>
        /// <returns>Returns selected path for the specific location</returns>
        public static string getAovPhraseDirPath()
        {
            var folderBrowserDialog = new OpenFileDialog();

            string lastPath = getLastPathData("AovPhraseDir=");
            if (lastPath != null)
            {
                folderBrowserDialog.InitialDirectory = lastPath;
            }
            else
            {
                folderBrowserDialog.InitialDirectory = createFullDefaultPathFromFragment(".\\SampleAudioPrompts");
            }
            folderBrowserDialog.Filter = "Binary (*.bin)|*.bin";
            folderBrowserDialog.FilterIndex = 1;
            folderBrowserDialog.RestoreDirectory = true;

            if (folderBrowserDialog.ShowDialog() == DialogResult.OK)
            {
                string selectedPath = Path.GetDirectoryName(folderBrowserDialog.FileName);
                setLastPath("AovPhraseDir=", selectedPath);
                return folderBrowserDialog.FileName;
            }
            return null;
        }

        /// <summary>
        /// Read on every access, which lets the static path fields above be built from it.
        /// </summary>
        public static string userPath
        {
            get
            {
                return System.Windows.Forms.Application.UserAppDataPath;
            }
        }

        public static string getLoadDumpFilePath()
        {
            OpenFileDialog loadFileDialog = new OpenFileDialog();
            return getFilePathHelper(loadFileDialog, DUMP_FILE);
        }

        /// <summary>
        /// The caller gets both the path, which is null unless OK, and the dialog result through
        /// result.
        /// </summary>
        public static string getSaveDumpFilePath(ref DialogResult result)
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            return getFilePathHelper(saveFileDialog, DUMP_FILE, ref result);
        }

        public static string getExportGlobalConfigFilePath()
        {
            OpenFileDialog loadFileDialog = new OpenFileDialog();
            return getFilePathHelper(loadFileDialog, "ExportGlobalDir");
        }

        public static string getExportLogFilePath()
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.FilterIndex = 1;
            saveFileDialog.Filter = "Text files (*.txt)|*.txt|All files (*.*)|*.*";
            // A non-empty DefaultExt keeps getFilePathHelper from replacing these text filters
            // with its XML ones.
            saveFileDialog.DefaultExt = "txt";
            return getFilePathHelper(saveFileDialog, "ExportLogDir");
        }

        /// <summary>
        /// Returns null when no settings have been saved yet.
        /// </summary>
        public static UserExportSettings getLastUserExportSettings()
        {
            UserExportSettings ues = null;
            if (File.Exists(uesFilePath))
            {
                Stream reader = File.OpenRead(uesFilePath);
                if (reader != null)
                {
                    ues = UserExportSettings.Deserialise(new StreamReader(reader).ReadToEnd());
                    reader.Close();
                }
            }

            return ues;
        }

        public static void setLastUserExportSettings(UserExportSettings ues)
        {
            // CreateText overwrites any earlier settings file.
            string uesStr = ues.Serialise();

            try
            {
                StreamWriter writer = File.CreateText(uesFilePath);
                writer.Write(uesStr);
                writer.Close();
            }
            catch (UnauthorizedAccessException uae)
            {
                reportUnauthorizedAccessEx(uae.Message + UAE_ERROR);
            }
        }

        public static void reportUnauthorizedAccessEx(string uaeMessage)
        {
            ErrorCollector.Report(ErrorCollector.Severity.ERROR,
                                    ErrorCollector.Channel.FILE,
                                    "File Write Access Failure: " + uaeMessage);
        }

        /// <summary>
        /// Trims the path and quotes it only if it contains a space, so " C:\My Dir\a.xml " becomes
        /// "\"C:\My Dir\a.xml\"" while "C:\a.xml" is left unquoted.
        /// </summary>
        public static string quoteFilepath(string filePath)
        {
            filePath = filePath.Trim();

            if (filePath.Contains(" "))
            {
                filePath = "\"" + filePath + "\"";
            }
            return filePath;
        }

        /// <summary>
        /// The tag passed here must match the one used to save, because a cancelled dialog leaves
        /// the stored path unchanged.
        /// </summary>
        private static string getDirPathHelper(string description, string tag, string path)
        {
            var folderBrowserDialog = new FolderBrowserDialog();

            string lastPath = getLastPathData(tag);
            if (lastPath != null)
            {
                folderBrowserDialog.SelectedPath = lastPath;
            }
            else
            {
                folderBrowserDialog.SelectedPath = createFullDefaultPathFromFragment(path);
            }
            folderBrowserDialog.Description = description;

            if (folderBrowserDialog.ShowDialog() == DialogResult.OK)
            {
                setLastPath(tag, folderBrowserDialog.SelectedPath);
                return folderBrowserDialog.SelectedPath;
            }
            return null;
        }

        private static string createFullDefaultPathFromFragment(string pathFragment)
        {
            // For an executable in C:\t\bin, the fragment ".\..\..\apps\sink" becomes C:\apps\sink
            // after GetFullPath removes the dot segments.
            return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), pathFragment));
        }

        private static string getFilePathHelper(FileDialog dlg, string tag)
        {
            DialogResult result = DialogResult.None;
            return getFilePathHelper( dlg, tag, ref result);
        }

        private static string getFilePathHelper(FileDialog dlg, string tag, ref DialogResult result)
        {
            string path = null;
            result = DialogResult.None;

            // Null comes back from getLastPathData when nothing is stored for this tag, and the
            // check below replaces it with the default.
            dlg.InitialDirectory = getLastPathData(tag);
            // Initial Directory shouldn't be NULL or empty as it is normally it's set as the last User's Dump Session Directory
            // In case of first time dump session was created, initialDirectory will have to created by default as "../.../apps/sink"
            if (String.IsNullOrEmpty(dlg.InitialDirectory))
            {
                dlg.InitialDirectory = createFullDefaultPathFromFragment(REL_PATH_SINK);
            }
            /* PROVIDE HARD CODED FILTER INDEXES because we actually want to filter for XML Files (OpenFile)
             * and don't particularly mind what kind of files to store our Dumps in(SaveFile).
             */
            if (dlg.DefaultExt == "")
            {
                // Applied only to dialogs that have no default extension set, which leaves the log
                // export's filters alone.
                setupFileDialogFilters(dlg);
            }

            result = dlg.ShowDialog();
            if (result == DialogResult.OK)
            {
                // Only the directory is stored, so the next dialog opens in the same folder
                // without picking the same file.
                setLastPath(tag, Path.GetDirectoryName(dlg.FileName));
                path = dlg.FileName;
            }

            return path;
        }

        /// <summary>
        /// Looks for the first line that starts with the tag plus "=" and returns the rest of that
        /// line with the tag removed. Returns null if the file or the line is missing.
        /// </summary>
        private static string getLastPathData(string pathRequested)
        {
            string path = null;
            if (File.Exists(configFilePath))
            {
                Stream reader = File.OpenRead(configFilePath);
                if (reader != null)
                {
                    StreamReader sr = new StreamReader(reader);
                    if (sr != null)
                    {
                        string temp = null;
                        bool notFound = false;

                        // The flag ends the scan at the first match, so later duplicate lines are
                        // ignored.
                        while (((temp = sr.ReadLine()) != null) && !notFound)
                        {
                            if (temp.StartsWith(pathRequested + "="))
                            {
                                path = temp.Replace(pathRequested + "=", "");
                                notFound = true;
                            }
                        }
                        sr.Close();
                    }
                    reader.Close();
                }
            }
            return path;
        }

        private static void setLastPath(string pathId, string pathToSet)
        {
            // Changes are copied into a temp file first, so the live file is never half written.
            string tempFile = userPath + "\\tempCfgPaths.txt";
            string oldFile = userPath + "\\oldCfgPaths.txt";
            StreamWriter writer = null;

            if (File.Exists(configFilePath))
            {
                Stream reader = null;
                if ((reader = File.OpenRead(configFilePath)) != null)
                {
                    StreamReader sr = new StreamReader(reader);
                    try
                    {
                        if ((writer = File.CreateText(tempFile)) != null)
                        {
                            string temp;
                            bool found = false;
                            while ((temp = sr.ReadLine()) != null)
                            {
                                // Replaces the matching line in place and copies every other line
                                // through unchanged.
                                if (temp.StartsWith(pathId))
                                {
                                    writer.WriteLine(pathId + "=" + pathToSet);
                                    found = true;
                                }
                                else
                                {
                                    writer.WriteLine(temp);
                                }
                            }
                            if (!found)
                            {
                                // Appends the tag when no line matched. This is how a new tag is
                                // first added to an existing file.
                                writer.WriteLine(pathId + "=" + pathToSet);
                            }
                            writer.Close();
                        }
                    }
                    catch (UnauthorizedAccessException uae)
                    {
                        reportUnauthorizedAccessEx(uae.Message + UAE_ERROR);
                    }

                    sr.Close();
                    reader.Close();
                }

                if (File.Exists(tempFile) && File.Exists(configFilePath))
                {
                    // Swaps the temp file in as the config file and keeps the previous contents as
                    // oldCfgPaths.txt.
                    File.Replace(tempFile, configFilePath, oldFile);
                }
            }
            else
            {
                try
                {
                    // With no config file yet, it is created holding just this one entry.
                    writer = File.CreateText(configFilePath);
                    writer.WriteLine(pathId + "=" + pathToSet);
                    writer.Close();
                }
                catch (UnauthorizedAccessException uae)
                {
                    reportUnauthorizedAccessEx(uae.Message + UAE_ERROR);
                }
            }
        }

        private static void setupFileDialogFilters(FileDialog dlg)
        {
            dlg.FilterIndex = 1;
            // The XML filter comes first, so FilterIndex 1 makes it the initial selection.
            dlg.Filter = "XML files (*.xml)|*.xml|All files (*.*)|*.*";
        }

    }
}
