using System;
using System.IO;
using System.Windows.Forms;
using System.Data;
using System.Collections.Generic;

using ConfigItem;

namespace SinkConfigTool
{
    public class AovDataPanel : CompositeNodePanel
    {
        ushort aovPhrasePrompt_FixColCount;
        Button resetAovData_Button;
        SCT_UserOptions UserOptions;
        CfgItemTable items;

        private const string PROMPT_COL_NAME = "AoV Audio Prompt File";
        private const string PHRASE_COL_NAME = "AoV Phrase File";
        private const string INDEX_COL_NAME = "AoV Phrase Index";

        private const string AOV_PHRASE_PROMPT_MAPPING = "AoV Phrase File and associated Audio Prompt File Mapping";

        private const string HELP_TEXT_EVENT_AOV_MAPPING = "This table maps AoV phrase files with an associated audio prompt file. To configure, " +
                                                            "first specify the AoV phrase file.  Secondly, specify the audio prompt to play when " + 
                                                            "that phrase file is selected within the application. Once the table is complete, the " +
                                                            "AoV data configuration can be created using the 'Generate' button.";

        private const string HELP_TEXT_GENERATE_AOV_DATA_BUTTON = "Click to write the AoV Data configured in the '" + AOV_PHRASE_PROMPT_MAPPING + "' table " +
                                                                  "to the application file system folder.";

        private const string HELP_TEXT_RESET_AOV_DATA_BUTTON = "Click to delete all AoV Data currently configured in the application. " +
                                                               "This operation will 'clean' the application file system folder by removing all files related to the AoV phrase files " +
                                                               "and associated AoV audio prompts. It will also clear the '" + AOV_PHRASE_PROMPT_MAPPING + "' table. Note: to complete the removal of " +
                                                               "AoV Data from the target device it is necessary to build and write the application file system folder to the device.";

        private const string PROGRAMMATIC_WRITE_DESC = "You are about to update the connected device with the configured AoV phrase and associated prompt mapping.\n\n" +
                                                       "There are two things to note:\n\n" +
                                                       "Firstly, this operation will result in all the current changes made to the Configuration Set loaded in the " +
                                                       "Configuration Tool being written to the connected device.\n\n" +
                                                       "Secondly, both the Config Store and the application file system on the device must be updated to complete " +
                                                       "the AoV data configuration.\n\n" +
                                                       "To update the Config Store part immediately (recommended), click OK. The application file system will not be updated " + 
                                                       "until the application file system is next built and programmed to the device using the IDE.";

        protected override string getHeaderName()
        {
            return PROMPT_COL_NAME;
        }

        protected override string getProgrammaticWriteDesc()
        {
            return PROGRAMMATIC_WRITE_DESC;
        }

        public AovDataPanel() { }

        public AovDataPanel(SCT_UserOptions ptrUserOpts, CfgItemTable selectedItemTable, string csbFilterText, 
                             string selectedConfigGroupAddress, ArrayNode ptrSelectedPatternArray, IDeviceConnectionInfo ptrDevice)
        {
            // Layout starts at row 1; each Controls.Add uses the current row and then moves on to
            // the next.
            ushort numFixRows = 1;

            // Remember user preferences
            UserOptions = ptrUserOpts;

            // And the ConfigItems
            items = selectedItemTable;

            // Keep map node handy
            nodeHandle = ptrSelectedPatternArray;

            Dock = DockStyle.Fill;
            this.Name = "AovPromptsPanel";
            this.AutoScroll = true;

            // Add sub-heading with the name of the selected config group.
            Controls.Add(new ConfigGroupLabel(selectedConfigGroupAddress), 1, numFixRows++);


            // Create Config Table UI Control (wrapping DataGridView set bound to ItemArray DataTable)
            FlowLayoutPanel bindingsPanel = getNewFlowPanel();
            Controls.Add(bindingsPanel, 1, numFixRows++);

            // Create the binding between the control and the ConfigItemTable storage
            if (nodeHandle == null)
            {
                throw new Exception("Missing AoV Phrase File and associated Audio Prompt Map");
            }

            event_Map = new SCT_SummaryGridView(UserOptions, nodeHandle, csbFilterText);
            event_Map.Name = AOV_PHRASE_PROMPT_MAPPING;

            // Handle audio prompt file selection.
            event_Map.CellClick += Prompt_SetInputFile;
            event_Map.CellFormatting += Prompt_CellFormatting;
            event_Map.DefaultValuesNeeded += Prompt_CellInitialize;

            // Handle AoV phrase file selection.
            event_Map.CellClick += AovPhrase_SetInputFile;
            event_Map.CellFormatting += AovPhrase_CellFormatting;
            event_Map.DefaultValuesNeeded += AovPhrase_CellInitialize;
                
            // Prompt before phrase: each insert goes ahead of the last two columns, so the order
            // of these calls fixes their order in the grid.
            generateColumns(PROMPT_COL_NAME);
            generateColumns(PHRASE_COL_NAME);

            // Remember the number of fixed columns.
            aovPhrasePrompt_FixColCount = Convert.ToUInt16(nodeHandle.ItemArrayInitialLength + 3); 

            event_Map.Height = 300;

            Controls.Add(getCfgItemNameLabel(event_Map.Name), 1, numFixRows++);
            Controls.Add(event_Map, 1, numFixRows++);

            if (UserOptions.IsHelpEnabled())
            {
                Label label = getHelpLabelCtrl(HELP_TEXT_EVENT_AOV_MAPPING);
                Controls.Add(label, 1, numFixRows++);
            }

            // Don't expose the phrase index via GUI. It is auto-generated.
            event_Map.Columns[INDEX_COL_NAME].ReadOnly = true;
            event_Map.Columns[INDEX_COL_NAME].Visible = false;

            // Config buttons
            bindingsPanel = getNewFlowPanel();
            Button generateAovData_Button = new Button { Text = "Generate" };
            generateAovData_Button.Click += AovData_Generate;

            // ptrDevice must not be null here.
            if (!ptrDevice.isDeviceConfigurable())
                generateAovData_Button.Enabled = false;

            bindingsPanel.Controls.Add(getCfgItemNameLabel("Generate AoV Data"));
            bindingsPanel.Controls.Add(generateAovData_Button);

            if (UserOptions.IsHelpEnabled())
            {
                Label label = getHelpLabelCtrl(HELP_TEXT_GENERATE_AOV_DATA_BUTTON);
                bindingsPanel.Controls.Add(label);
            }

            Controls.Add(bindingsPanel, 1, numFixRows++);

            bindingsPanel = getNewFlowPanel();
            resetAovData_Button = new Button { Text = "Reset" };
            resetAovData_Button.Click += AovData_Reset;

            bindingsPanel.Controls.Add(getCfgItemNameLabel("Delete Configured AoV Data"));
            bindingsPanel.Controls.Add(resetAovData_Button);

            if (!ptrDevice.isDeviceConfigurable())
                resetAovData_Button.Enabled = false;

            if (UserOptions.IsHelpEnabled())
            {
                Label label = getHelpLabelCtrl(HELP_TEXT_RESET_AOV_DATA_BUTTON);
                bindingsPanel.Controls.Add(label);
            }

            Controls.Add(bindingsPanel, 1, numFixRows++);
        }

        // handler for the AoV data generation cmd button. 
        private void AovData_Generate(object sender, EventArgs e)
        {
            // Construct the path to output file (always 'user')
            string configFilePath = SCT_FileManager.userPath + "\\Aov_Config.txt";
            
            // Find app file system root directory
            string outputFolder = SCT_FileManager.getImageDirPath(FIND_APP_FS_FOLDER_DIALOG_DESC);
            if (outputFolder == null) return;

            // create phrase sub-folder
            outputFolder += "\\aov";
            if (!Directory.Exists(outputFolder)) Directory.CreateDirectory(outputFolder);

            string aovPromptStr = "";
            string aovPhraseStr = "";
            ushort prompt_id = 0;
            ushort phrase_id = 0;

            // Use Maps here to make sure only one instance of each prompt and phrase file gets written to disk as duplicates are possible. 
            Dictionary<string, ushort> aovPromptLookup = new Dictionary<string, ushort>();
            Dictionary<string, ushort> aovPhraseLookup = new Dictionary<string, ushort>();

            // Phrases and prompts get ids in row order, starting at 0; a duplicate path reuses its
            // first id. For example, phrases A, B, A give ids 0, 1, 0.
            foreach (DataGridViewColumn col in event_Map.Columns)
            {
                if (col.HeaderText.StartsWith(PHRASE_COL_NAME))
                {
                    // only interested in the values
                    for (int indexRow = 0; indexRow < event_Map.Rows.Count; indexRow++)
                    {
                        // Check cell has a value against it already. It's made a default value, but user may not 
                        // have populated it. 
                        DataGridViewCell cellVal = event_Map[col.Index, indexRow];
                        // Cells holding DBNull or an empty string are skipped and receive no
                        // index.
                        if ((cellVal.Value != null) && (cellVal.Value != System.Convert.DBNull) && !String.IsNullOrEmpty((String)cellVal.Value))
                        {
                            // Get the file path string.
                            aovPhraseStr = (String)cellVal.Value;

                            // now get the row index cell to store the mapping index to the phrase file name, 
                            DataGridViewCell indexCell = event_Map[INDEX_COL_NAME, indexRow];
                            ushort index = 0;

                            // If not found assign the mapping index and insert the new phrase.
                            if (!aovPhraseLookup.TryGetValue(aovPhraseStr, out index))
                            {
                                aovPhraseLookup.Add(aovPhraseStr, phrase_id);
                                index = phrase_id;
                                phrase_id++;
                            }

                            // assign indexed value to the index cell in the GUI
                            if (col.HeaderText.Equals(PHRASE_COL_NAME))
                            {
                                indexCell.Value = index;
                            }
                        }
                    }
                }

                if (col.HeaderText.StartsWith(PROMPT_COL_NAME))
                {
                    // only interested in the values
                    for (int indexRow = 0; indexRow < event_Map.Rows.Count; indexRow++)
                    {
                        // Check cell has a value against it already. It's made a default value, but user may not 
                        // have populated it. 
                        DataGridViewCell cellVal = event_Map[col.Index, indexRow];
                        if ((cellVal.Value != null) && (cellVal.Value != System.Convert.DBNull) && !String.IsNullOrEmpty((String)cellVal.Value))
                        {
                            // Get the file path string.
                            aovPromptStr = (String)cellVal.Value;

                            // now get the row index cell to store the mapping index to the prompt file name, 
                            DataGridViewCell indexCell = event_Map[INDEX_COL_NAME, indexRow];
                            ushort index = 0;

                            // If not found assign the mapping index and insert the new prompt.
                            if (!aovPromptLookup.TryGetValue(aovPromptStr, out index))
                            {
                                aovPromptLookup.Add(aovPromptStr, prompt_id);
                                index = prompt_id;
                                prompt_id++;
                            }

                            // assign indexed value to the index cell in the GUI
                            if (col.HeaderText.Equals(PROMPT_COL_NAME))
                            {
                                indexCell.Value = index;
                            }
                        }
                    }
                }
            }

            // The check is on distinct counts only, not on each row being paired: two rows with
            // the same phrase but different prompts give 1 against 2 and stop here.
            if (aovPromptLookup.Keys.Count != aovPhraseLookup.Keys.Count)
            {
                ErrorCollector.Report(ErrorCollector.Severity.ERROR, ErrorCollector.Channel.INPUT_DATA, "An unequal number of AoV Phrase and Prompt files have been specified.");
                return;
            }

            if (prompt_id == 0)
            {
                ErrorCollector.Report(ErrorCollector.Severity.ERROR, ErrorCollector.Channel.INPUT_DATA, "No AoV Audio Prompts files defined.");
                return;
            }

            if (phrase_id == 0)
            {
                ErrorCollector.Report(ErrorCollector.Severity.ERROR, ErrorCollector.Channel.INPUT_DATA, "No AoV Phrase Files defined.");
                return;
            }

            // Create Voice Prompt Tool with output dir and config file.
            VoicePromptTool vpt = new VoicePromptTool(outputFolder, configFilePath, aovPromptLookup);

            // Call the dll to build the aov_config file. 
            if (vpt.RunVoicePromptTool())
            {
                // Access Aov_Num_Prompts config item from ConfigItem.cs
                CfgItm_Gen<ushort> aovNumberValueHandle = items.Columns[0] as CfgItm_Gen<ushort>;

                // And set its value.
                aovNumberValueHandle.setValue(Convert.ToUInt16(aovPromptLookup.Count));

                // Now we want to request the device refresh in a fashion similar to Application file storage refresh. 
                requestProgrammaticWriteConfigSet();

                foreach(KeyValuePair<string, ushort> phraseToPromptMapping in aovPhraseLookup)
                {
                    // copy files to the appropriate aov_wwdf folder - IDE will automatically build it on the next build
                    AovFileSystemManager.copyPhraseFilesToFileSystem(phraseToPromptMapping.Key, outputFolder);
                }
            }
        }

        // handler for the AoV data reset cmd button. 
        private void AovData_Reset(object sender, EventArgs e)
        {
            // Clean up the file system from phrase pack files and aov audio prompt files
            if (AovFileSystemManager.cleanFileSystem(FIND_APP_FS_FOLDER_DIALOG_DESC))
            {
                // clear the gui
                AovPrompts_ClearConfigItems();

                // And update the user on the current configset write state to the device
                requestProgrammaticWriteConfigSet();
            }
        }

        // Event handler for the phrase file selection.
        private void AovPhrase_SetInputFile(object sender, DataGridViewCellEventArgs e)
        {
            // Don't respond on header/selection column.
            if (e.ColumnIndex == -1 || e.RowIndex == -1)
                return;

            // we're only interested in columns of type (System.Windows.Forms.DataGridViewTextBoxColumn)
            DataGridViewTextBoxColumn tcol = event_Map.Columns[e.ColumnIndex] as DataGridViewTextBoxColumn;
            if (tcol != null)
            {
                // Only respond if has the right col name. 
                if (tcol.HeaderText.StartsWith(PHRASE_COL_NAME))
                {
                    // disable cell editing
                    tcol.ReadOnly = true;

                    // Pop up a dlg to select the source phrase file. 
                    string path = SCT_FileManager.getAovPhraseDirPath();
                    
                    // A null path, meaning nothing was chosen, leaves the cell unchanged but still
                    // ends the edit.
                    if(path != null)
                    {
                        // This is just a normal set val action. 
                        BindingSource item_bind = (BindingSource)event_Map.DataSource;
                        DataTable source = (DataTable)item_bind.DataSource;
                        item_bind.ResetBindings(true);
                    
                        // And update the underlying data row and column
                        source.Rows[e.RowIndex][tcol.HeaderText] = path;
                    }
                    
                    // Redisplay controls after adjustment
                    if (event_Map.EndEdit())
                    {
                        event_Map.ClearSelection();
                        event_Map.RefreshView();
                    }
                }
            }
        }

        private void AovPhrase_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            // Don't respond on header/selection column.
            if (e.ColumnIndex == -1 || e.RowIndex == -1)
                return;

            if (event_Map.Columns[e.ColumnIndex].HeaderText.StartsWith(PHRASE_COL_NAME) && (e.Value != null))
            {
                string strVal = e.Value as string;
                if(strVal != null && !String.IsNullOrEmpty(strVal) && strVal.Contains("\\"))
                {
                    int lastSlashIndex = strVal.LastIndexOf('\\');
                    string justFileName = strVal.Substring(lastSlashIndex);
                    
                    e.Value = "file=\"..." + justFileName;
                    event_Map[e.ColumnIndex, e.RowIndex].ToolTipText = strVal;
                
                    e.FormattingApplied = true;
                }
            }
        }

        private void AovPhrase_CellInitialize(object sender, DataGridViewRowEventArgs e)
        {
            foreach (DataGridViewCell cell in e.Row.Cells)
            {
                // we're only interested in columns of type (System.Windows.Forms.DataGridViewTextBoxColumn)
                DataGridViewTextBoxCell tcol = cell as DataGridViewTextBoxCell;
                if (tcol != null)
                {
                    if (event_Map.Columns[tcol.ColumnIndex].HeaderText.StartsWith(PHRASE_COL_NAME))
                    {
                        // New empty strings to start with.
                        tcol.Value = "";
                    }
                }
            }
        }

        private void AovPrompts_ClearConfigItems()
        {
            // Removes the rows but keeps the columns, so the grid layout survives.
            getBoundDataTable().Clear();

            // reset the aov number of blocks back to zero.
            CfgItm_Gen<UInt16> item = items.Columns[0] as CfgItm_Gen<UInt16>;
            if(item != null)
            {
                item.setValue(0);
            }
        }
    }
}
