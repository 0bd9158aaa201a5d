/*
 * Writes the keys of a supplied dictionary, one per line, to a configuration file. It then runs
 * voice_prompt_tool.exe on that file and an output directory. The tool's exit code decides the
 * result: zero is success. Codes one to eight are turned into readable messages and sent, with the
 * tool's stderr text, to ErrorCollector on the AUDIO_PROMPTS channel. A failure to write the file
 * is also reported there and returns false. A failure to start the process is thrown as
 * SCT_Exception.
 */
using System.Diagnostics;
using System.Collections.Generic;
using System.IO;

namespace SinkConfigTool
{
    public class VoicePromptTool
    {
        // Voice Prompt Tool exit codes
        private const ushort VP_PY_SUCCESS = 0x0;
        /// <summary>
        /// Codes 1 to 8 each have a message in checkVoicePromptToolErrorCodeReturn; any other
        /// non-zero code gets the generic "Unknown error" text.
        /// </summary>
        private const ushort VP_PY_FAIL_COMPRESSION = 0x1;
        private const ushort VP_PY_FAIL_CHANNELS = 0x2;
        private const ushort VP_PY_FAIL_SAMPLE_RATE = 0x3;
        private const ushort VP_PY_FAIL_BPS = 0x4;
        private const ushort VP_PY_FAIL_NOT_THERE = 0x5;
        private const ushort VP_PY_FAIL_OPTIONS = 0x6;
        private const ushort VP_PY_FAIL_DESTINATION = 0x7;
        private const ushort VP_PY_FAIL_FILE_EXTENSION = 0x8;
        
        /// <summary>
        /// Holds the stderr text of the last run, which is appended to the error report.
        /// </summary>
        private string errorMessage = "";
        private string promptOutputDirectory = "";
        private string voicePromptToolConfigFilePath = "";
        private Dictionary<string, ushort> voicePromptToolDict = new Dictionary<string, ushort>();      // Dictionary of Actual Audio File Path (supplied in the configset definitions) & Virtual Audio Path
        private System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo();

        /// <summary>
        /// The dictionary reference is kept, not copied, so changes the caller makes before
        /// RunVoicePromptTool show up in the written file.
        /// </summary>
        public VoicePromptTool(string filesystemDirectory, string configFilePath, Dictionary<string, ushort> configDictionary) 
        {
            promptOutputDirectory = filesystemDirectory;
            voicePromptToolConfigFilePath = configFilePath;
            voicePromptToolDict = configDictionary;
        }

        /// <summary>
        /// The file must be written first because its path is passed to the tool with -c. If
        /// writing fails, the tool is not launched and false is returned.
        /// </summary>
        public bool RunVoicePromptTool() 
        {
            bool voiceToolResult = false;
           
            if(createConfigurationFile()) 
            {
                setUpVoicePromptToolArgumets();
                voiceToolResult = runVoicePromptToolScript();
            } 

            return voiceToolResult;
        }

        private bool createConfigurationFile() 
        {
            bool fileCreatedSuccess = false;
            try
            {
                // Overwrites any existing file. Only UnauthorizedAccessException is caught; other
                // IO exceptions reach the caller.
                // Disposed even when a write fails, so the file is not left open.
                using (System.IO.TextWriter tw = System.IO.File.CreateText(voicePromptToolConfigFilePath))
                if (tw != null)
                {
                    // Writes in dictionary enumeration order; an empty dictionary gives an empty
                    // file that still counts as success.
                    foreach (KeyValuePair<string, ushort> dict in voicePromptToolDict)
                    {
                        tw.WriteLine(dict.Key);
                    }
                    tw.Close();
                    // Set only after every key has been written.
                    fileCreatedSuccess = true;
                }
            }
            catch(System.UnauthorizedAccessException e)
            {
                // Denied access is reported as an ERROR on the FILE channel instead of being
                // thrown.
                ErrorCollector.Report(ErrorCollector.Severity.ERROR, ErrorCollector.Channel.FILE, e.Message + "\nUnable to Store Application Data for Audio Prompts  \nPlease contact your administrator. ");
                fileCreatedSuccess = false;
            }
            return fileCreatedSuccess;
        }

        private void setUpVoicePromptToolArgumets() 
        {
            startInfo.CreateNoWindow = true;
            // UseShellExecute must be false for RedirectStandardError to be allowed.
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardError = true;

            // The name has no directory, so the operating system's executable search locates the
            // tool.
            startInfo.FileName = "voice_prompt_tool.exe";

            // Quotes keep paths with spaces as one argument; directory prompts and file vp.txt
            // give: -i "prompts" -c "vp.txt".
            startInfo.Arguments = " -i " + "\"" + promptOutputDirectory + "\"";        
            startInfo.Arguments += " -c " + "\"" + voicePromptToolConfigFilePath + "\"";
        }

        private bool runVoicePromptToolScript() 
        {
            int n;

            try
            {
                using (Process p = System.Diagnostics.Process.Start(startInfo))
                {
                    // Reading stderr to its end before WaitForExit stops the child from blocking
                    // on a full pipe while the parent waits.
                    errorMessage = p.StandardError.ReadToEnd();
                    p.WaitForExit();
                    // ExitCode is read before the using block disposes the process.
                    n = p.ExitCode;
                }
            }
            catch (System.Exception e)
            {
                // Launch or read failures, such as the executable not being found, reach the
                // caller as an exception rather than as a false result.
                throw new SCT_Exception("Error invoking Python script:" + e.Message);
            }

            if (n == VP_PY_SUCCESS)
            {
                return true;
            }
            else
            {
                // Non-zero codes are reported first, then false is returned.
                checkVoicePromptToolErrorCodeReturn(n);
                return false;
            }
        }

        private void checkVoicePromptToolErrorCodeReturn(int returnValue) 
        {
            string description = "";
            // For example, exit code 5 gives "Specified input file does not exist.", and 9 or any
            // negative code falls to the default.
            switch (returnValue)
            {
                case VP_PY_FAIL_COMPRESSION:
                    description = "Invalid or unexpected encoding format found.";
                    break;
                case VP_PY_FAIL_CHANNELS:
                    description = "Number of audio channels doesn't match expectation for chosen compression or reflect specified input argument.";
                    break;
                case VP_PY_FAIL_SAMPLE_RATE:
                    description = "Sample Rate of input file is incorrect.";
                    break;
                case VP_PY_FAIL_BPS:
                    description = "Expects 16 bits per sample.";
                    break;
                case VP_PY_FAIL_NOT_THERE:
                    description = "Specified input file does not exist.";
                    break;
                case VP_PY_FAIL_OPTIONS:
                    description = "Incorrect options supplied to Py script.";
                    break;
                case VP_PY_FAIL_DESTINATION:
                    description = "Could not create destination file.";
                    break;
                case VP_PY_FAIL_FILE_EXTENSION:
                    description = "Specified input file extension does not match the specified content.";
                    break;
                default:
                    description = "Unknown error occured.";
                    break;
            }

            // The description and the captured stderr are separated by a blank line.
            ErrorCollector.Report(ErrorCollector.Severity.ERROR, ErrorCollector.Channel.AUDIO_PROMPTS,
                                    "Error whilst invoking Audio Prompt command line tool: " + description + "\n\n" + errorMessage);
        }
    }
}
