/*
 * Puts a Windows Forms window in front of a device manager and a tool state machine, and passes
 * user actions and machine callbacks between them. Each tool strip button calls a User… event on
 * the state machine, then re-enables the buttons from what the machine now allows. The machine
 * reports back through the indicate… methods, and errors come in through recieveReport. Both are
 * moved onto the UI thread without waiting, and the tool strip is refreshed after each one. Yes/no
 * questions from the machine block their caller until the user answers. The configSet field holds
 * whichever set was last shown in the browser.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace SinkConfigTool
{
    /// <summary>
    /// The main window: a configuration set browser on the left, the leaf pane on the right, a
    /// tool strip of user events for the state machine and a status strip. It answers the state
    /// machine's questions, shows what it indicates and every error report.
    /// </summary>
    public class SCT_Main : Form, IUserQuery, IToolFiniteStateMachineObserver, IErrorListener, IDeviceWriteInitiator
    {
        #region data
        private const string TITLE = "Sink Configuration Tool";
        private const string BUILD_DIR_DIALOG_DESC = "Please select the build folder that holds the Configuration Set Definitions XML and the const_config_data defaults.\n";
        /// <summary>
        /// File pattern searched in a build folder for the C source whose text yields the
        /// const_config_data defaults.
        /// </summary>
        private const string CONST_CONFIG_DATA_FILES = "*.c";
        private const string DIRTY_PATTERN_ARRAY = "A pattern array cell is still being edited. Please finish the edit (press Enter or select another cell) and try again.";
        private const string NO_BUILD_FOLDER_CONTENT = "The build folder holds no Configuration Set Definitions XML and const_config_data defaults that could be loaded: ";
        private const string QUERY_DEVICE_CONNECT = "The connected device's Configuration Set Definitions differ from the loaded Configuration Set.\n\n" +
            "Take the device's Configuration Set? The loaded Configuration Set and its values will be dropped.";
        /// <summary>
        /// Appended to the message the state machine passes to queryUserConfirmFileLoad, so the
        /// user sees both the reason and the consequence.
        /// </summary>
        private const string QUERY_FILE_LOAD = "\n\nLoad the file anyway? The device will be disconnected.";

        private SCT_DeviceManager dm;
        private ToolFiniteStateMachine fsm;
        private SCT_UserOptions userOptions;
        private ConfigSetBrowserPanel browser;
        /// <summary>
        /// Replaced only by showConfigSet; indicateConfigSetDumpLoaded_Online redraws this field
        /// rather than a set it is given.
        /// </summary>
        private IConfigSet configSet;

        private SplitContainer splitContainer;
        private ToolStrip deviceStrip;
        private ToolStrip fileStrip;
        private ToolStripComboBox deviceList;
        private ToolStripButton connectButton;
        private ToolStripButton disconnectButton;
        private ToolStripButton toggleModeButton;
        private ToolStripButton readButton;
        private ToolStripButton writeButton;
        private ToolStripButton loadButton;
        private ToolStripButton saveButton;
        private ToolStripButton buildFolderButton;
        private ToolStripButton exportButton;
        private ToolStripButton trackChangesButton;
        private ToolStripButton showHelpButton;
        private StatusStrip statusStrip;
        private ToolStripProgressBar uploadProgress;
        private ToolStripStatusLabel deviceLabel;
        private ToolStripStatusLabel statusLabel;
        #endregion

        #region functions
        /// <summary>
        /// The order matters: the state machine needs the device manager, and the browser built in
        /// initialiseComponents needs the state machine and userOptions. The controls must exist
        /// before refreshDeviceList and updateToolStrip touch deviceList and the buttons.
        /// </summary>
        public SCT_Main(AhiWrapper ahi)
        {
            dm = new SCT_DeviceManager(ahi);
            fsm = new ToolFiniteStateMachine(dm, this, this);
            // The manager is created before the machine that observes it, so the observer link is
            // set up afterwards.
            dm.setObserver(fsm);
            ErrorCollector.SetListener(this);
            ConfigSetCache.findAllStoredXML(dm.getXMLHashStore());
            userOptions = new SCT_UserOptions();

            initialiseComponents();
            refreshDeviceList();
            updateToolStrip();
        }

        /// <summary>
        /// The state machine, as the window drives it.
        /// </summary>
        public ToolFiniteStateMachine StateMachine
        {
            get { return fsm; }
        }

        public ConfigSetBrowserPanel Browser
        {
            get { return browser; }
        }

        public IConfigSet ConfigSet
        {
            get { return configSet; }
        }

        public string Status
        {
            get { return statusLabel.Text; }
        }

        public string DeviceStatus
        {
            get { return deviceLabel.Text; }
        }

        #region user actions
        /// <summary>
        /// Keeps the previous selection when it is still in the new list; otherwise the first
        /// device is selected. With old selection "A", list ["B","A"] keeps "A", and list ["B"]
        /// selects "B". An empty list leaves nothing selected, which keeps Connect disabled.
        /// </summary>
        public string[] refreshDeviceList()
        {
            string[] devices = fsm.UserGetAvaillableDeviceListEvent();
            object selected = deviceList.SelectedItem;
            deviceList.Items.Clear();
            deviceList.Items.AddRange(devices);
            if (selected != null && deviceList.Items.Contains(selected))
            {
                deviceList.SelectedItem = selected;
            }
            else if (devices.Length > 0)
            {
                deviceList.SelectedIndex = 0;
            }
            updateToolStrip();
            return devices;
        }

        public void connect(string device)
        {
            // Set before the event so the text is visible while it runs; later observer
            // indications overwrite it.
            setStatus("Connecting to " + device + "...");
            fsm.UserConnectDeviceEvent(device);
            updateToolStrip();
        }

        public void disconnect()
        {
            fsm.UserDisconnectDeviceEvent();
            updateToolStrip();
        }

        public void toggleMode()
        {
            // Like connect, the status is set first, and indicateDeviceModeChanged later replaces
            // it with the resulting mode.
            setStatus("Changing the device mode...");
            fsm.UserDeviceModeToggleEvent();
            updateToolStrip();
        }

        public bool readDevice()
        {
            bool isRead = fsm.UserReadDeviceEvent();
            setStatus(isRead ? "Read the configuration from the device." : "Reading the device failed.");
            updateToolStrip();
            return isRead;
        }

        /// <summary>
        /// An uncommitted pattern-array edit stops the write before the state machine is asked. An
        /// error is reported and false is returned.
        /// </summary>
        public bool writeDevice()
        {
            if (isEditPending())
            {
                return false;
            }
            bool isWritten = fsm.UserWriteDeviceEvent();
            setStatus(isWritten ? "Wrote the configuration to the device." : "Writing the device failed.");
            updateToolStrip();
            return isWritten;
        }

        /// <summary>
        /// Called from outside the window to start a write; the success flag from writeDevice is
        /// dropped.
        /// </summary>
        public void triggerDeviceWrite()
        {
            writeDevice();
        }

        /// <summary>
        /// Loads a dump (or definitions) file; one that fails to load is reported.
        /// </summary>
        public void loadConfigSetDump(string path)
        {
            // Passing true reports a parse or IO failure on the XML channel. In that case the
            // state machine is never told, and only the tool strip is refreshed.
            IConfigSet loaded = loadConfigSetFile(path, true);
            if (loaded != null)
            {
                // Status text for a successful load comes later from
                // indicateConfigSetDumpLoaded_Offline or _Online.
                fsm.UserLoadConfigSetDumpEvent(loaded);
            }
            updateToolStrip();
        }

        /// <summary>
        /// Returns false both for a pending edit and for a failed save.
        /// </summary>
        public bool saveConfigSetDump(string path)
        {
            if (isEditPending())
            {
                return false;
            }
            // The state machine hands back the failure as a value rather than throwing; null means
            // the file was written.
            Exception error = fsm.UserSaveConfigSetDumpEvent(path);
            if (error != null)
            {
                ErrorCollector.Report(ErrorCollector.Severity.ERROR, ErrorCollector.Channel.FILE, error.Message);
            }
            else
            {
                setStatus("Saved the Configuration Set to " + path);
            }
            updateToolStrip();
            return error == null;
        }

        /// <summary>
        /// Loads the definitions XML of a build folder with the defaults of its const_config_data.
        /// </summary>
        public void loadBuildFolder(string folder)
        {
            // Each XML file is tried in turn and the first one that parses as a configuration set
            // wins. Failures are not reported here, because the folder may hold other XML; with
            // several candidates, which wins depends on Directory.GetFiles order, which .NET does
            // not guarantee.
            SCT_XmlConfigSet loaded = null;
            foreach (string xmlFile in Directory.GetFiles(folder, "*.xml"))
            {
                loaded = loadConfigSetFile(xmlFile, false);
                if (loaded != null)
                {
                    break;
                }
            }

            ConstConfigDataGetter defaults = null;
            foreach (string sourceFile in Directory.GetFiles(folder, CONST_CONFIG_DATA_FILES))
            {
                try
                {
                    // A file is accepted when ConstConfigDataGetter does not throw on its text;
                    // any exception moves on to the next .c file.
                    defaults = new ConstConfigDataGetter(File.ReadAllText(sourceFile));
                    break;
                }
                catch (Exception)
                {
                    // Not the file that holds const_config_data.
                }
            }

            // Both parts are required; one missing part gives a single error naming the folder and
            // leaves the state machine untouched.
            if (loaded == null || defaults == null)
            {
                ErrorCollector.Report(ErrorCollector.Severity.ERROR, ErrorCollector.Channel.FILE, NO_BUILD_FOLDER_CONTENT + folder);
                return;
            }
            try
            {
                // The defaults are merged into the loaded set before the state machine sees it, so
                // a set whose defaults fail to apply is never passed on.
                loaded.assign(new ConfigSetDefaultValuesImporter(defaults.getTLV()));
            }
            catch (Exception e)
            {
                ErrorCollector.Report(ErrorCollector.Severity.ERROR, ErrorCollector.Channel.INPUT_DATA, e.Message);
                return;
            }
            fsm.UserLoadConfigBuildFolderEvent(loaded);
            setStatus("Loaded the build folder " + folder);
            updateToolStrip();
        }

        /// <summary>
        /// With no settings, the export asks the user for them.
        /// </summary>
        public void exportToConfigModules(UserExportSettings settings)
        {
            // The Export button passes null. Progress text arrives through
            // indicateConfigSetExportStarting and indicateConfigSetExported.
            fsm.UserExportConfigSetToConfigModuleDefs(settings);
            updateToolStrip();
        }

        public void toggleTrackChanges()
        {
            // The check mark is read back from the options instead of being flipped locally, so
            // the button and the options cannot disagree.
            userOptions.ToggleTrack();
            trackChangesButton.Checked = userOptions.IsTrackEnabled();
            // The leaf pane is redrawn so the tracking display follows the new setting at once.
            browser.redrawLeafPane();
        }

        public void toggleHelp()
        {
            browser.toggleHelpDisplay();
            // The check mark is read from the shared userOptions after the browser has toggled its
            // help display.
            showHelpButton.Checked = userOptions.IsHelpEnabled();
        }
        #endregion

        #region IUserQuery
        public bool queryUserConfirmFileLoad(string message)
        {
            // Invoke blocks the state machine's thread until the user answers, because the machine
            // needs the answer to continue. It returns object, hence the cast.
            return (bool)onUiThreadAndWait(() => askUser(message + QUERY_FILE_LOAD));
        }

        public bool queryUserConfirmDeviceConnect()
        {
            return (bool)onUiThreadAndWait(() => askUser(QUERY_DEVICE_CONNECT));
        }
        #endregion

        #region IErrorListener
        public void recieveReport(ErrorCollector.Severity severity, string channel, string report)
        {
            // Queued without waiting, so the reporting thread is not held up while the dialog is
            // open; the channel becomes the dialog caption.
            onUiThread(() => showReport(severity, channel, report));
        }
        #endregion

        #region IToolFiniteStateMachineObserver
        public void indicateDeviceModeChanged(bool isConfigurable)
        {
            // Every indication below goes through onUiThread, so it may run after the caller has
            // returned when called from a device or export thread.
            onUiThread(() =>
            {
                setStatus(isConfigurable ? "The device is in configurable mode." : "The device is in normal mode.");
                browser.redrawLeafPane();
            });
        }

        public void indicateConfigSetUploadStarting()
        {
            onUiThread(() =>
            {
                uploadProgress.Value = 0;
                uploadProgress.Visible = true;
            });
        }

        public void indicateConfigSetUploadProgress(ushort percentage)
        {
            // ToolStripProgressBar rejects a Value above Maximum (100 by default) with an
            // exception, so a report of 120 shows as 100.
            onUiThread(() => uploadProgress.Value = Math.Min(percentage, uploadProgress.Maximum));
        }

        public void indicateConfigSetUploaded(IConfigSet uploadedConfigSet, IDeviceInfo deviceInfo)
        {
            onUiThread(() =>
            {
                // The upload is over, so the progress bar is hidden before the uploaded set
                // replaces the browser contents.
                uploadProgress.Visible = false;
                showConfigSet(uploadedConfigSet);
                showDeviceInfo(deviceInfo);
                setStatus("Uploaded the Configuration Set Definitions from the device.");
            });
        }

        public void indicateDeviceDisconnected(bool isError)
        {
            onUiThread(() =>
            {
                uploadProgress.Visible = false;
                deviceLabel.Text = "No device";
                setStatus(isError ? "The device was disconnected after an error." : "The device is disconnected.");
                // The device list is refreshed because the released device may now be listed
                // again.
                refreshDeviceList();
            });
        }

        public void indicateCompatibleDeviceConnected(IDeviceInfo deviceInfo)
        {
            onUiThread(() =>
            {
                // No set is shown here: the loaded set stays in the browser, and only the device
                // label changes.
                uploadProgress.Visible = false;
                showDeviceInfo(deviceInfo);
                setStatus("Connected a device compatible with the loaded Configuration Set.");
            });
        }

        public void indicateConfigSetDumpLoaded_Offline(IConfigSet loadedConfigSet)
        {
            onUiThread(() =>
            {
                showConfigSet(loadedConfigSet);
                setStatus("Loaded the Configuration Set.");
            });
        }

        public void indicateConfigSetDumpLoaded_Online()
        {
            onUiThread(() =>
            {
                // The merge changes the current set in place, so this redraws configSet. It
                // depends on configSet already holding the set in use online.
                showConfigSet(configSet);
                setStatus("Merged the file into the Configuration Set.");
            });
        }

        public void indicateDeviceRead(IConfigSet readConfigSet)
        {
            // No status is set here; readDevice writes the outcome once the event returns.
            onUiThread(() => showConfigSet(readConfigSet));
        }

        public void indicateConfigSetExportStarting()
        {
            onUiThread(() => setStatus("Exporting to the Configuration Module definitions..."));
        }

        public void indicateConfigSetExported(bool succeeded)
        {
            onUiThread(() => setStatus(succeeded ? "Exported to the Configuration Module definitions." :
                                                   "The export to the Configuration Module definitions did not complete."));
        }
        #endregion

        /// <summary>
        /// Asks a yes/no question.
        /// </summary>
        protected virtual bool askUser(string question)
        {
            // Owned by this window, so the box is modal over it; only Yes counts as consent, and
            // closing the box counts as No.
            return MessageBox.Show(this, question, TITLE, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
        }

        protected virtual void showReport(ErrorCollector.Severity severity, string channel, string report)
        {
            // Any severity other than ERROR gets the warning icon.
            MessageBox.Show(this, report, channel, MessageBoxButtons.OK,
                            severity == ErrorCollector.Severity.ERROR ? MessageBoxIcon.Error : MessageBoxIcon.Warning);
        }

        private SCT_XmlConfigSet loadConfigSetFile(string path, bool reportFailure)
        {
            try
            {
                // The using block closes the file even when ImportConfigSet throws.
                using (StreamReader reader = new StreamReader(path))
                {
                    return new SCT_XmlLoader(reader).ImportConfigSet();
                }
            }
            catch (Exception e)
            {
                // Any exception, IO or parse, ends in null; reportFailure only decides whether the
                // user hears about it.
                if (reportFailure)
                {
                    ErrorCollector.Report(ErrorCollector.Severity.ERROR, ErrorCollector.Channel.XML, path + ":\n" + e.Message);
                }
                return null;
            }
        }

        private bool isEditPending()
        {
            // A cell still being edited has not yet put its value into the configuration set.
            // Saving or writing now would miss that value.
            if (browser.isDirtyPatternArrayPresent())
            {
                ErrorCollector.Report(ErrorCollector.Severity.ERROR, ErrorCollector.Channel.INPUT_DATA, DIRTY_PATTERN_ARRAY);
                return true;
            }
            return false;
        }

        private void showConfigSet(IConfigSet newConfigSet)
        {
            // The field is replaced before the browser is rebuilt from the set's node data. The
            // set must not be null, because getNodeData is called on it.
            configSet = newConfigSet;
            browser.update(configSet.getNodeData());
            updateToolStrip();
        }

        private void showDeviceInfo(IDeviceInfo deviceInfo)
        {
            if (deviceInfo == null)
            {
                // A null info still means a device is attached, so the label says "Connected"
                // rather than "No device".
                deviceLabel.Text = "Connected";
            }
            else
            {
                // For example, product 42 with no build id gives "Product 42, app build unknown".
                deviceLabel.Text = "Product " + deviceInfo.getProductId() + ", app build " +
                                   (deviceInfo.getAppBuildId() ?? "unknown");
            }
        }

        private void setStatus(string status)
        {
            statusLabel.Text = status;
        }

        /// <summary>
        /// Each button is enabled when the state machine has a transition for its event.
        /// </summary>
        private void updateToolStrip()
        {
            // Connect also needs a device selected, since the click handler passes SelectedItem.
            // The Track Changes and Show Help buttons are never disabled.
            connectButton.Enabled = fsm.isEventAllowed(ToolFiniteStateMachine.Events.ConnectDevice) && deviceList.SelectedItem != null;
            disconnectButton.Enabled = fsm.isEventAllowed(ToolFiniteStateMachine.Events.DisconnectDevice);
            toggleModeButton.Enabled = fsm.isEventAllowed(ToolFiniteStateMachine.Events.DeviceModeToggle);
            readButton.Enabled = fsm.isEventAllowed(ToolFiniteStateMachine.Events.ReadDevice);
            writeButton.Enabled = fsm.isEventAllowed(ToolFiniteStateMachine.Events.WriteDevice);
            loadButton.Enabled = fsm.isEventAllowed(ToolFiniteStateMachine.Events.LoadConfigSetDump);
            saveButton.Enabled = fsm.isEventAllowed(ToolFiniteStateMachine.Events.SaveConfigSetDump);
            buildFolderButton.Enabled = fsm.isEventAllowed(ToolFiniteStateMachine.Events.LoadBuildFolder);
            exportButton.Enabled = fsm.isEventAllowed(ToolFiniteStateMachine.Events.ExportConfigSet);
        }

        /// <summary>
        /// Observer and error calls arrive on device and export threads; they run on the UI
        /// thread, and the tool strip follows the state they leave.
        /// </summary>
        private void onUiThread(Action action)
        {
            // Wrapping the action means the buttons always reflect the state the action leaves
            // behind.
            Action andUpdate = () => { action(); updateToolStrip(); };
            if (InvokeRequired)
            {
                // BeginInvoke returns at once, so a call from a worker thread completes before the
                // action runs. On the UI thread the action runs immediately instead.
                BeginInvoke(andUpdate);
            }
            else
            {
                andUpdate();
            }
        }

        private object onUiThreadAndWait(Func<object> query)
        {
            // Unlike onUiThread, this waits for the result and does not refresh the tool strip.
            return InvokeRequired ? Invoke(query) : query();
        }

        private ToolStripButton addButton(ToolStrip strip, string text, EventHandler onClick)
        {
            ToolStripButton button = new ToolStripButton(text);
            button.DisplayStyle = ToolStripItemDisplayStyle.Text;
            button.Click += onClick;
            strip.Items.Add(button);
            return button;
        }

        private void initialiseComponents()
        {
            Text = TITLE;
            ClientSize = new Size(1250, 760);

            splitContainer = new SplitContainer();
            splitContainer.Dock = DockStyle.Fill;
            // Lets a leaf pane taller or wider than the right panel scroll.
            splitContainer.Panel2.AutoScroll = true;
            // The leaf pane is drawn into the right panel through LeafPaneAbstractor, while the
            // browser itself sits in the left panel.
            browser = new ConfigSetBrowserPanel(new SCT_NodeDict(), userOptions, new LeafPaneAbstractor(splitContainer.Panel2), fsm);
            splitContainer.Panel1.Controls.Add(browser);

            deviceStrip = new ToolStrip();
            deviceStrip.Items.Add(new ToolStripLabel("Device:"));
            deviceList = new ToolStripComboBox();
            deviceList.DropDownStyle = ComboBoxStyle.DropDownList;
            deviceList.AutoSize = false;
            deviceList.Width = 250;
            // The list is re-read each time it is opened, so newly attached devices appear without
            // restarting the tool.
            deviceList.DropDown += (sender, e) => refreshDeviceList();
            // A new selection can change whether Connect is allowed.
            deviceList.SelectedIndexChanged += (sender, e) => updateToolStrip();
            deviceStrip.Items.Add(deviceList);
            // The items are the strings added by refreshDeviceList.
            connectButton = addButton(deviceStrip, "Connect", (sender, e) => connect(deviceList.SelectedItem as string));
            disconnectButton = addButton(deviceStrip, "Disconnect", (sender, e) => disconnect());
            toggleModeButton = addButton(deviceStrip, "Toggle Mode", (sender, e) => toggleMode());
            deviceStrip.Items.Add(new ToolStripSeparator());
            readButton = addButton(deviceStrip, "Read from Device", (sender, e) => readDevice());
            writeButton = addButton(deviceStrip, "Write to Device", (sender, e) => writeDevice());

            fileStrip = new ToolStrip();
            loadButton = addButton(fileStrip, "Load Config Set", loadButton_Click);
            saveButton = addButton(fileStrip, "Save Config Set", saveButton_Click);
            buildFolderButton = addButton(fileStrip, "Load Build Folder", buildFolderButton_Click);
            exportButton = addButton(fileStrip, "Export to Config Modules", (sender, e) => exportToConfigModules(null));
            fileStrip.Items.Add(new ToolStripSeparator());
            trackChangesButton = addButton(fileStrip, "Track Changes", (sender, e) => toggleTrackChanges());
            trackChangesButton.Checked = userOptions.IsTrackEnabled();
            showHelpButton = addButton(fileStrip, "Show Help", (sender, e) => toggleHelp());
            showHelpButton.Checked = userOptions.IsHelpEnabled();

            statusStrip = new StatusStrip();
            uploadProgress = new ToolStripProgressBar();
            // Hidden until indicateConfigSetUploadStarting shows it.
            uploadProgress.Visible = false;
            deviceLabel = new ToolStripStatusLabel("No device");
            deviceLabel.BorderSides = ToolStripStatusLabelBorderSides.Right;
            statusLabel = new ToolStripStatusLabel("Ready.");
            // Spring makes the status label take the strip's remaining width.
            statusLabel.Spring = true;
            statusLabel.TextAlign = ContentAlignment.MiddleLeft;
            statusStrip.Items.Add(uploadProgress);
            statusStrip.Items.Add(deviceLabel);
            statusStrip.Items.Add(statusLabel);

            // WinForms docks controls in reverse of the order they are added. The bottom status
            // strip is placed first, then the device strip at the top with the file strip below
            // it, and the Fill split container gets what is left.
            Controls.Add(splitContainer);
            Controls.Add(fileStrip);
            Controls.Add(deviceStrip);
            Controls.Add(statusStrip);
            // Gives the browser panel a starting width of 320 pixels.
            splitContainer.SplitterDistance = 320;
        }

        private void loadButton_Click(object sender, EventArgs e)
        {
            // A null path means the dialog was cancelled, and nothing is loaded.
            string path = SCT_FileManager.getLoadDumpFilePath();
            if (path != null)
            {
                loadConfigSetDump(path);
            }
        }

        private void saveButton_Click(object sender, EventArgs e)
        {
            DialogResult result = DialogResult.None;
            // A null path means no file was chosen, and nothing is saved.
            string path = SCT_FileManager.getSaveDumpFilePath(ref result);
            if (path != null)
            {
                saveConfigSetDump(path);
            }
        }

        private void buildFolderButton_Click(object sender, EventArgs e)
        {
            // A null folder means the folder dialog was cancelled.
            string folder = SCT_FileManager.getBuildDirPath(BUILD_DIR_DIALOG_DESC);
            if (folder != null)
            {
                loadBuildFolder(folder);
            }
        }
        #endregion
    }
}
