/*
 * Deletes and fills the AoV audio prompt folders under the application image directory.
 * cleanFileSystem gets that directory from SCT_FileManager and removes the aov headers, prompts
 * and phrase_files trees under it. copyPhraseFilesToFileSystem places one source file in a
 * phrase_files subfolder of the given destination. Both turn file-system failures into
 * SCT_Exception, so callers catch one exception type that carries the underlying message.
 */
using System;
using System.IO;

namespace SinkConfigTool
{
    /* Based on Voice Prompts Panel Code, but modified to understand the AoV Input - Output codebase specifically.
     */
    public static class AovFileSystemManager
    {

        public static bool cleanFileSystem(String description)
        {
            bool tidiedImageFolder = false;
            String imageDirPath = SCT_FileManager.getImageDirPath(description);

            // A null path means no image directory was obtained, so nothing is deleted and false
            // is returned.
            if (imageDirPath != null)
            {
                deleteDirIfExists(Path.Combine(imageDirPath, @".\aov\headers"));
                deleteDirIfExists(Path.Combine(imageDirPath, @".\aov\prompts"));
                deleteDirIfExists(Path.Combine(imageDirPath, @".\aov\phrase_files"));
                tidiedImageFolder = true;
            }
            return tidiedImageFolder;
        }

        public static void copyPhraseFilesToFileSystem(string source, string destination)
        {
            try
            {
                // A missing source file is skipped without any report.
                if (File.Exists(source))
                {
                    String phraseDir = destination + "\\phrase_files\\";
                    FileInfo soundFile = new FileInfo(source);
                    String wavFileName = soundFile.Name;
                    if (!Directory.Exists(phraseDir))
                    {
                        Directory.CreateDirectory(phraseDir);
                    }
                    
                    // The copy keeps the source file name and overwrites any file of that name
                    // already in phrase_files.
                    soundFile.CopyTo(phraseDir + wavFileName, true);
                }
            }
            catch (Exception e)
            {
                throw new SCT_Exception("Error trying to copy phrase files" + e.Message);
            }
        }
        private static void deleteDirIfExists(string dirPath)
        {
            try
            {
                if (Directory.Exists(dirPath))
                {
                    // The recursive delete removes the folder together with all its files and
                    // subfolders.
                    Directory.Delete(dirPath, true);
                }
            }
            catch (Exception e)
            {
                throw new SCT_Exception("Error trying to delete directory:" + e.Message);
            }
        }
    }
}
