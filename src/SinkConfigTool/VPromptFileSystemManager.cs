/*
 * Clears the voice prompt output from the application image directory and marks the prompt set as
 * custom. cleanFileSystem asks SCT_FileManager for the directory, rewrites the indicator file, and
 * then removes the headers and prompts folders. replaceDefaultPromptSetIndicator is public as
 * well, so a caller can mark the set without deleting anything.
 */
using System;
using System.IO;

namespace SinkConfigTool
{
    public static class VPromptFileSystemManager
    {
        private const String UAE_ERROR_VPS =
            "\nUnable to update the configured voice prompt files. We suggest that to remedy this you either check the file permissions in/or delete the application file system folder.";

        public static bool cleanFileSystem(String description)
        {
            bool tidiedImageFolder = false;
            String imageDirPath = SCT_FileManager.getImageDirPath(description);

            // Null means no directory was obtained, so nothing changes and false is returned.
            if (imageDirPath != null)
            {
                replaceDefaultPromptSetIndicator(imageDirPath);
                deleteDirIfExists(Path.Combine(imageDirPath, @".\headers"));
                deleteDirIfExists(Path.Combine(imageDirPath, @".\prompts"));
                tidiedImageFolder = true;
            }
            return tidiedImageFolder;
        }

        public static void replaceDefaultPromptSetIndicator(string imageDirPath)
        {
            string indicatorFilePath = Path.Combine(imageDirPath, "audio_prompt_config.dranebex");
            try
            {
                // Whatever the file held before, it ends up holding only the line Custom.
                if (File.Exists(indicatorFilePath))
                {
                    File.Delete(indicatorFilePath);
                }
                StreamWriter indicatorWriter = File.CreateText(indicatorFilePath);
                indicatorWriter.WriteLine("Custom");
                indicatorWriter.Close();
            }
            catch (UnauthorizedAccessException e)
            {
                // Access denial is reported with remedy text instead of being thrown, so
                // cleanFileSystem goes on to delete the folders. Other IO exceptions propagate.
                SCT_FileManager.reportUnauthorizedAccessEx(e.Message + UAE_ERROR_VPS);
            }
        }

        private static void deleteDirIfExists(string dirPath)
        {
            try
            {
                if (Directory.Exists(dirPath))
                {
                    Directory.Delete(dirPath, true);
                }
            }
            catch (Exception e)
            {
                // Any failure, including a partial delete, surfaces as SCT_Exception with the
                // underlying message.
                throw new SCT_Exception("Error trying to delete directory:" + e.Message);
            }
        }
    }
}
