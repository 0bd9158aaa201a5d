using System;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using System.Threading;

namespace SinkConfigTool
{
    public class ExportStatus
    {
        /// <summary>
        /// A default-constructed status carries the default ExportResult and an empty message.
        /// </summary>
        public ExportResult result = new ExportResult();
        public string message = "";
        public ExportStatus() { }
        public ExportStatus(ExportResult outcome)
        {
            this.result = outcome;
        }
        public ExportStatus(ExportResult outcome, string text)
        {
            this.result = outcome;
            this.message = text;            
        }
    }
    /// <summary>
    /// Raised when the import tool exits with a non-zero code; the details are in the tool's own
    /// log.
    /// </summary>
    public class ConfigImportException : Exception
    {
        private const string ERROR_CONFIG_IMPORT_HAD_EXCEPTION =
            "An exception occurred during the Config_Import.exe processing. More detailed information about" +
            " the exception can be found in the generated log file.\n\n";

        public ConfigImportException() : base(ERROR_CONFIG_IMPORT_HAD_EXCEPTION) { }
    }

    /// <summary> 
    /// This class is the mediator responsible for exporting a configuration set using the Config_Import.exe tool.
    /// </summary>
    /// <description>
    /// Config_Import.exe takes the following parameters:
    /// 
    ///  * The data to that the tool processes;
    ///    - the input Global (top-level) interface;
    ///    - the input module structures;
    ///    - a configuration dump file containing all of the GUI-managed data.
    ///  * The variants to use during processing;
    ///    - chip hardware variant;
    ///    - chip software variant.
    ///  * The location for writing the new generated module fragments:
    ///    - directory path at which to write new generated module fragments.
    ///  * The log file configuration:
    ///    - specify the file to create and dump debug information post-processing;
    ///    - specify the verbosity level at which to dump message.
    /// </description>  
    public class ConfigSetDefaultValuesExporter
    {
        private string tempConfigDumpFilePath;

        private indicateExportOutcomeCb exportStatusIndDelegate;
        private indicateExportStartingCb exportStartingDelegate;
        private UserExportSettings exportSettings;

        /// <summary> Constructor </summary>
        /// <param name="configDumpFilePath"> File location where a config dump containing the current
        /// GUI config set will be saved.</param>
        /// <param name="indication_starting_callback"> Callback method to be launched when an export starts.</param>
        /// <param name="indication_callback"> Callback method to be launched when an export is complete.</param>
        /// <param name="userExportSettings"> Optional.  UserExportSettings object containing any export settings
        /// that we should use instead of launching a GUI for the user to choose the settings.</param>
        public ConfigSetDefaultValuesExporter(String configDumpFilePath, indicateExportStartingCb indication_starting_callback,
                                              indicateExportOutcomeCb indication_callback, UserExportSettings userExportSettings)
        {
            this.tempConfigDumpFilePath = configDumpFilePath;
            this.exportStartingDelegate = indication_starting_callback;
            this.exportStatusIndDelegate = indication_callback;
            this.exportSettings = userExportSettings;

            // If the user didn't pass in the settings they'd like to use when exporting,
            // launch the GUI so the user can choose them now.
            if (exportSettings == null)
            {
                // With no settings supplied, a modal dialog asks for them; cancelling reports
                // Cancelled_By_User and no export runs.
                using (var exportOptions = new ExportConfigSetDialog())
                {
                    exportOptions.ShowDialog();
                    if (exportOptions.DialogResult == DialogResult.OK)
                    {
                        this.exportSettings = exportOptions.getUserSettings();
                    }
                    else
                    {
                        //  If user cancelled, update export status indicator and return.
                        this.exportStatusIndDelegate(new ExportStatus(ExportResult.Cancelled_By_User));
                    }
                }
            }

            // If we have the user's setting, spawn a background thread to export the config set.
            if (exportSettings != null)
            {
                // The starting callback runs on the calling thread, before the background thread
                // exists.
                this.exportStartingDelegate();

                var thread = new System.Threading.Thread(exportThread);
                // STA apartment state on the worker thread.
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
            }
        }

        /// <summary> Generates and reports on the status of a configuration set export.
        /// This method is intended to be launched in a background thread to ensure
        /// the GUI remains responsive.</summary>
        private void exportThread()
        {
            // Any exception is caught and reported as a failure with its message, so the outcome
            // callback always runs.
            ExportStatus exportOutcome = new ExportStatus();
            try
            {
                launchImportPyScript(exportSettings);
                exportOutcome = new ExportStatus(ExportResult.Completed_Successfully);
            }
            catch (Exception exceptionDetails)
            {
                exportOutcome = new ExportStatus(ExportResult.Failed_Error_Occurred, exceptionDetails.Message);
            }

            // Settings are saved as the last used even when the export failed.
            SCT_FileManager.setLastUserExportSettings(this.exportSettings);
            // Called on the worker thread, so a callback that touches controls must marshal to the
            // UI thread.
            exportStatusIndDelegate(exportOutcome);
        }

        /// <summary> Runs Config_Import.exe from the command line. </summary>
        /// <param name="user"> The settings specifying how Config_Import.exe should run.</param>
        private void launchImportPyScript(UserExportSettings user)
        {
            ProcessStartInfo startInfo = this.configureCommandLine(user);

            // Run command and check the exit code.
            int exitCode = startProcess(startInfo);

            if (exitCode != 0)
            {
                throw new ConfigImportException();
            }
        }

        /// <summary> Convert the user options into a command line invocation. </summary>
        /// <returns> Command line invocation with command line switches as specified by user. </returns>
        private ProcessStartInfo configureCommandLine(UserExportSettings user)
        {
            var startInfo = new ProcessStartInfo();
            startInfo.CreateNoWindow = true;
            // Direct process launch is required for redirection; the tool is found through the
            // working directory or PATH.
            startInfo.UseShellExecute = false;
            // Standard error is redirected and read to its end before waiting for the exit.
            startInfo.RedirectStandardError = true;

            startInfo.FileName = "config_import.exe";
            startInfo.Arguments += " --global " + SCT_FileManager.quoteFilepath(user.globalFilePath);
            startInfo.Arguments += " --modules " + SCT_FileManager.quoteFilepath(user.sourceModulesDirPath);
            startInfo.Arguments += " --config_dump " + SCT_FileManager.quoteFilepath(this.tempConfigDumpFilePath);

            String outputModuleDir = (user.overwriteSourceModules ? user.sourceModulesDirPath : user.targetModulesDirPath);
            startInfo.Arguments += " --output_dir " + SCT_FileManager.quoteFilepath(outputModuleDir);

            startInfo.Arguments += " --log_filepath " + SCT_FileManager.quoteFilepath(user.logFilePath);
            // One --verbose per level from 0, so logVerbosity 2 passes the switch three times.
            for (int verbosityLevel = 0; verbosityLevel <= user.logVerbosity; verbosityLevel++)
            {
                startInfo.Arguments += " --verbose";
            }

            if (user.useCurrentConfigSetVariants == false)
            {
                // Variant values are appended unquoted.
                startInfo.Arguments += " --hw_variant " + user.newHwVariant;
                startInfo.Arguments += " --sw_variant " + user.newSwVariant;
            }

            return startInfo;
        }
        private int startProcess(ProcessStartInfo startInfo)
        {
            using (var childProcess = Process.Start(startInfo))
            {
                // Reading stderr first keeps a full pipe from blocking the tool.
                childProcess.StandardError.ReadToEnd();
                // Blocks the worker thread until the tool finishes.
                childProcess.WaitForExit();
                return childProcess.ExitCode;
            }
        }
    }
}
