/*
 * Builds the audio prompt page of the configuration tool. The page has a spinner for the number of
 * prompt sets, a grid mapping events to prompt files with one column per set, and Generate and
 * Reset buttons. The spinner updates the prompt set count item and adds or removes trailing prompt
 * columns. Generate collects each distinct file name from the prompt columns, numbers them, fills
 * Prompt Index from set 1, and runs VoicePromptTool. On success it stores the file count and
 * requests a device write. Reset cleans the prompt folders, zeroes the count items and empties the
 * grid before requesting a write.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using ConfigItem;


namespace SinkConfigTool
{
    public class VoicePromptsPanel : CompositeNodePanel
    {
        /// <summary>
        /// The number of grid columns before the first Audio Prompt Set column; prompt set numbers
        /// count on from here.
        /// </summary>
        private ushort eventToVP_FixColCount;
        private Button resetVP_Button;
        private NumericUpDown numLangCtrl;

        private SCT_UserOptions UserOptions;
        private CfgItemTable items;

        private const String PROMPT_COL_NAME = "Audio Prompt Set";
        private const String INDEX_COL_NAME = "Prompt Index";
        public const String CFG_ITM_NUM_PROMPTS_SETS = "Number of Audio Prompt Sets";
        public const String CFG_ITM_NUM_PROMPTS      = "Audio Prompts Count";
        private const String EVENT_VP_MAPPING = "Event to Audio Prompt File Mapping";

        private const string HELP_TEXT_EVENT_VP_MAPPING =
            "This table maps audio prompt files with the application System and User Events that cause them to be played. " +
            "Each row represents the audio prompt mappings for a single event, with an associated state mask. To configure an audio prompt, " +
            "first select the event the audio prompt is for. Secondly, set the state mask that will be applied. Thirdly, specify the audio prompt file to " +
            "use and its associated metadata (e.g. encoding information). Multiple audio prompts can be mapped to a single event; to do this ensure the 'Number of Audio Prompt Sets' is " +
            "greater than 1 and assign an audio prompt file in each 'Audio Prompt Set' column. Once the table is complete, the audio prompt configuration can be created using the 'Generate' button.";

        private const string HELP_TEXT_GENERATE_VP_BUTTON =
            "Click to write the audio prompts configured in the 'Event to Audio Prompt File Mapping' table to the application file system folder.";

        private const string HELP_TEXT_RESET_VP_BUTTON =
            "Click to delete all audio prompts currently configured in the application. " +
            "This operation will 'clean' the application file system folder by removing all files related to the audio prompts. " +
            "It will also clear the 'Event to Audio Prompt File Mapping' table. Note: to complete the removal of audio prompts from the target device it is " +
            "necessary to build and write the application file system folder to the device.";

        private const string PROGRAMMATIC_WRITE_DESC =
            "You are about to update the connected device with the configured audio prompt to event mappings.\n\n" +
            "There are two things to note:\n\n" +
            "Firstly, this operation will result in all the current changes made to the Configuration Set loaded in the Configuration Tool being written to the connected device.\n\n" +
            "Secondly, both the Config Store and the application file system on the device must be updated to complete the audio prompt configuration.\n\n" +
            "To update the Config Store part immediately (recommended), click OK. The application file system will not be updated until the application file system is next built and programmed to the device using the IDE.";

        protected override string getHeaderName()
        {
            return PROMPT_COL_NAME;
        }

        protected override string getProgrammaticWriteDesc()
        {
            return PROGRAMMATIC_WRITE_DESC;
        }

        /*
         * A constructor used to instantiate an 'Invisible' VoicePromptsPanel.
         */
        public VoicePromptsPanel()
        {

        }

        public VoicePromptsPanel(
                      SCT_UserOptions ptrUserOpts,
                      CfgItemTable selectedItemTable,
                      String csbFilterText,
                      String selectedConfigGroupAddress,
                      ArrayNode ptrSelectedPatternArray,
                      IDeviceConnectionInfo ptrDevice)
        {
            // Layout rows start at 1, and every section goes in column 1 on the next row.
            ushort row = 1;

            UserOptions = ptrUserOpts;
            items = selectedItemTable;
            nodeHandle = ptrSelectedPatternArray;

            Dock = DockStyle.Fill;
            Name = "VoicePromptsPanel";
            AutoScroll = true;

            Controls.Add(new ConfigGroupLabel(selectedConfigGroupAddress), 1, row++);

            // The prompt set count item must exist in the table as a ushort item, or construction
            // fails.
            CfgItm_Gen<ushort> numPromptSetsItem = items.Columns[CFG_ITM_NUM_PROMPTS_SETS] as CfgItm_Gen<ushort>;
            if (numPromptSetsItem == null)
            {
                throw new Exception("Missing Num Languages Config Item");
            }

            // Number of Languages Control - Skip Cell, as it will [usually] not be satisfied in first cell.
            FlowLayoutPanel numVPLangPanel = getNewFlowPanel();

            numLangCtrl = new NumericUpDown();
            numLangCtrl.Name = numPromptSetsItem.Name;
            // Value is set before the handler is attached, so construction does not fire
            // VPrompts_NumLangChanged.
            numLangCtrl.Value = numPromptSetsItem.getValue();
            numLangCtrl.Maximum = 100;
            numLangCtrl.Minimum = 0;
            numLangCtrl.ValueChanged += VPrompts_NumLangChanged;

            paintItemHelper(numPromptSetsItem, numLangCtrl, csbFilterText);

            numVPLangPanel.Controls.Add(getCfgItemNameLabel(numPromptSetsItem.Name));
            numVPLangPanel.Controls.Add(numLangCtrl);

            if (UserOptions.IsHelpEnabled() && numPromptSetsItem.Help != null && !numPromptSetsItem.Help.Equals(""))
            {
                Label helpLabel = getHelpLabelCtrl(numPromptSetsItem.Help);
                numVPLangPanel.Controls.Add(helpLabel);
            }
            Controls.Add(numVPLangPanel, 1, row++);

            // Event to Voice Prompt Mapping Table - Skip Cell, as it will not [always] be satisfied in first cell.
            if (nodeHandle == null)
            {
                // The pattern array behind the grid is required.
                throw new Exception("Missing Voice Prompt Event Map");
            }
            event_Map = new SCT_SummaryGridView(UserOptions, nodeHandle, csbFilterText);
            event_Map.Name           = EVENT_VP_MAPPING;
            event_Map.CellClick     += Prompt_SetInputFile;
            event_Map.CellFormatting += Prompt_CellFormatting;
            event_Map.DefaultValuesNeeded += Prompt_CellInitialize;

            // Every column past this fixed count is an Audio Prompt Set column. For example, an
            // initial item length of 4 gives 7 fixed columns, so the eighth column is set 1.
            eventToVP_FixColCount    = Convert.ToUInt16(nodeHandle.ItemArrayInitialLength + 3);
            event_Map.Height         = 300;

            Controls.Add(getCfgItemNameLabel(EVENT_VP_MAPPING), 1, row++);
            Controls.Add(event_Map, 1, row++);

            if (UserOptions.IsHelpEnabled())
            {
                Label helpLabel = getHelpLabelCtrl(HELP_TEXT_EVENT_VP_MAPPING);
                Controls.Add(helpLabel, 1, row++);
            }
            // Generate fills Prompt Index, so users cannot edit it.
            event_Map.Columns[INDEX_COL_NAME].ReadOnly = true;

            // Generate Voice Prompts Folder - Skip Cell, as it will [usually] not be satisfied in first cell.
            FlowLayoutPanel generateVPsPanel = getNewFlowPanel();

            Button generateVP_Button = new Button();
            generateVP_Button.Text = "Generate";
            generateVP_Button.Click += VPrompts_Generate;

            // Both buttons stay disabled when the connected device cannot be configured.
            if (ptrDevice.isDeviceConfigurable() == false)
            {
                generateVP_Button.Enabled = false;
            }

            generateVPsPanel.Controls.Add(getCfgItemNameLabel("Generate Audio Prompts"));
            generateVPsPanel.Controls.Add(generateVP_Button);

            if (UserOptions.IsHelpEnabled())
            {
                Label helpLabel = getHelpLabelCtrl(HELP_TEXT_GENERATE_VP_BUTTON);
                generateVPsPanel.Controls.Add(helpLabel);
            }
            Controls.Add(generateVPsPanel, 1, row++);

            // Reset Action Button - Skip Cell, as it will [usually] not be satisfied in first cell.
            FlowLayoutPanel resetVPsPanel = getNewFlowPanel();

            resetVP_Button = new Button();
            resetVP_Button.Text = "Reset";
            resetVP_Button.Click += VPrompts_Reset;

            if (ptrDevice.isDeviceConfigurable() == false)
            {
                resetVP_Button.Enabled = false;
            }

            resetVPsPanel.Controls.Add(getCfgItemNameLabel("Delete Configured Audio Prompts"));
            resetVPsPanel.Controls.Add(resetVP_Button);

            if (UserOptions.IsHelpEnabled())
            {
                Label helpLabel = getHelpLabelCtrl(HELP_TEXT_RESET_VP_BUTTON);
                resetVPsPanel.Controls.Add(helpLabel);
            }
            Controls.Add(resetVPsPanel, 1, row++);

            // Now that the grid exists, this adds or removes prompt columns to match the stored
            // count.
            short configuredNumPrompts = Convert.ToInt16(numPromptSetsItem.getValue());
            updateVP_LangColumns(configuredNumPrompts);

        }

        /*
         * Prepares data for the programmatic writing of audio prompts into the device.
         */
        private void VPrompts_Generate(object sender, EventArgs e)
        {
            string configFilePath = SCT_FileManager.userPath + @"\VP_Config.txt";
            string imageDirPath = SCT_FileManager.getImageDirPath(FIND_APP_FS_FOLDER_DIALOG_DESC);

            if (imageDirPath != null)
            {
                string fileName = "";
                ushort dictCount = 0;
                Dictionary<String, ushort> pathDict = new Dictionary<String, ushort>();

                // Columns are scanned one by one, with rows inside each, so file names get indices
                // in order of first appearance. If set 1 holds a.wav and b.wav and set 2 holds
                // a.wav and c.wav, they get 0, 1 and 2.
                foreach (DataGridViewColumn column in event_Map.Columns)
                {
                    if (column.HeaderText.StartsWith(PROMPT_COL_NAME))
                    {
                        for (int rowIndex = 0; rowIndex < event_Map.Rows.Count; rowIndex++)
                        {
                            DataGridViewCell cell = event_Map[column.Index, rowIndex];
                            // Null, DBNull and empty cells are skipped.
                            if (cell.Value != null && cell.Value != Convert.DBNull && !string.IsNullOrEmpty((string)cell.Value))
                            {
                                fileName = (string)cell.Value;

                                DataGridViewCell cell1 = event_Map[INDEX_COL_NAME, rowIndex];
                                ushort index = 0;

                                // A repeated file name reuses its earlier index, so each distinct
                                // file appears in the dictionary once.
                                if (!pathDict.TryGetValue(fileName, out index))
                                {
                                    // key not present in dictionary - add it, and use dictCount as its index
                                    pathDict.Add(fileName, dictCount);
                                    index = dictCount;
                                    dictCount++;
                                }
                                // Only set 1 writes the Prompt Index cell, so in the example above
                                // the two rows get 0 and 1. The header match is exact, so set 10
                                // does not count.
                                if (column.HeaderText.Equals(PROMPT_COL_NAME + " 1"))
                                {
                                    cell1.Value = index;
                                }
                            }
                        }
                    }
                }
                // With no file names anywhere, an error is reported and the tool is not run.
                if (dictCount == 0)
                {
                    ErrorCollector.Report(ErrorCollector.Severity.ERROR, ErrorCollector.Channel.INPUT_DATA, "No Audio Prompts files defined.");
                    return;
                }
                VoicePromptTool tool = new VoicePromptTool(imageDirPath, configFilePath, pathDict);

                // The count item, the device write request and the Custom indicator are updated
                // only when the tool reports success. The count stored is the number of distinct
                // files.
                if (tool.RunVoicePromptTool())
                {
                    (items.Columns[CFG_ITM_NUM_PROMPTS] as CfgItm_Gen<ushort>).setValue(Convert.ToUInt16(pathDict.Count));
                    requestProgrammaticWriteConfigSet();
                    VPromptFileSystemManager.replaceDefaultPromptSetIndicator(imageDirPath);
                }
            }
        }
        /*
         * Removes voice prompt related folder and files from the image directory.
         */
        private void VPrompts_Reset(object sender, EventArgs e)
        {
            // Config items are cleared and a write requested only after a directory was obtained
            // and cleaned.
            if (VPromptFileSystemManager.cleanFileSystem(FIND_APP_FS_FOLDER_DIALOG_DESC))
            {
                VPrompts_ClearConfigItems();
                requestProgrammaticWriteConfigSet();
            }
        }

        private void VPrompts_NumLangChanged(object sender, EventArgs e)
        {
            NumericUpDown changingCtrl = sender as NumericUpDown;
            // Ignores events from other senders and events that arrive while the spinner text is
            // empty.
            if (changingCtrl != null && !string.IsNullOrEmpty(changingCtrl.Text))
            {
                if (items != null)
                {
                    // Only the prompt set count control rebuilds the columns. Any control whose
                    // name matches a ushort item in the table has that item updated.
                    if (changingCtrl.Name.Equals(CFG_ITM_NUM_PROMPTS_SETS))
                    {
                        updateVP_LangColumns(Convert.ToInt16(changingCtrl.Value));
                    }
                    CfgItm_Gen<ushort> item;
                    if ((item = items.Columns[changingCtrl.Name] as CfgItm_Gen<ushort>) != null)
                    {
                        try
                        {
                            item.setValue(Convert.ToUInt16(changingCtrl.Value));
                        }
                        catch (OverflowException)
                        {
                            // A value beyond ushort range is clamped to 65535 in both the item and
                            // the control.
                            item.setValue(65535);
                            changingCtrl.Value = 65535;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The difference between the wanted and the present column count is positive when columns
        /// must be added and negative when they must be removed. With 5 fixed columns, 6 present
        /// and 3 sets wanted, 5 + 3 - 6 gives 2 columns to add.
        /// </summary>
        private void updateVP_LangColumns(short numVP_LangsConfigured)
        {
            // Number of columns currently in the grid. Based on constructor, so send a prayer if you change that first.
            short numCurrentlyConstructedColumns = (short)event_Map.Columns.Count;
            // Number of additional degrees of new construction required. 
            int numColsToConfigure = Convert.ToInt16(eventToVP_FixColCount) + numVP_LangsConfigured - numCurrentlyConstructedColumns;

            foreach (DataGridViewColumn vpColumn in event_Map.Columns)
            {
                if (vpColumn.HeaderText.StartsWith(PROMPT_COL_NAME))
                {
                    // Existing prompt columns are made read-only against direct typing.
                    vpColumn.ReadOnly = true;
                }
            }
            for (; numColsToConfigure > 0; numColsToConfigure--)
            {
                // Each new column takes the next set number. Continuing the example, 6 - 5 + 1
                // gives Audio Prompt Set 2, and then 3.
                String newName = PROMPT_COL_NAME + " " + (event_Map.Columns.Count - eventToVP_FixColCount + 1);
                generateColumns(newName);
            }
            for (; numColsToConfigure < 0; numColsToConfigure++)
            {
                // Removal always takes the highest-numbered set: with 5 fixed columns and 8
                // present, Audio Prompt Set 3 goes first, then 2. The matching column in the bound
                // DataTable is removed too when it exists, so the grid and its data stay in step.
                String colNameToRemove = PROMPT_COL_NAME + " " + (event_Map.Columns.Count - eventToVP_FixColCount);
                DataTable boundDataTable = getBoundDataTable();
                if (boundDataTable.Columns.Contains(colNameToRemove))
                {
                    boundDataTable.Columns.Remove(colNameToRemove);
                }
                event_Map.Columns.Remove(colNameToRemove);
            }
        }
        /*
         * Set all Voice Prompt Related Configuration Items to default values. 
         */
        private void VPrompts_ClearConfigItems()
        {
            // Setting the spinner to 0 raises ValueChanged if the value differs. Through
            // VPrompts_NumLangChanged, that removes every prompt column and zeroes the prompt set
            // count item.
            numLangCtrl.Value = 0;
            // Clear removes every row of the bound table, which empties the event map.
            getBoundDataTable().Clear();

            CfgItm_Gen<ushort> numPromptsItem = items.Columns[CFG_ITM_NUM_PROMPTS] as CfgItm_Gen<ushort>;
            if (numPromptsItem != null)
            {
                numPromptsItem.setValue(0);
            }
        }

        private void paintItemHelper(CfgItm_Base item, Control ctrlHandle, string filterText)
        {
            // A modified item, with tracking on, gets the modified colour; otherwise an item that
            // matches the filter text gets the filter colour.
            if (UserOptions.IsTrackEnabled() && item.IsModified())
            {
                ctrlHandle.BackColor = ConfigSetBrowserPanel.MODIFIED_COLOUR;
            }
            else if (item.matchesFilter(filterText))
            {
                ctrlHandle.BackColor = ConfigSetBrowserPanel.FILTER_COLOUR;
            }
        }
    }
}
