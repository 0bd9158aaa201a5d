/*
 * Base panel for composite-node pages: it holds a summary grid (event_Map) bound to the ItemArray
 * table of the node in nodeHandle, and supplies shared prompt-column handlers, column creation,
 * layout helpers and a device-write request. Subclasses set nodeHandle and event_Map first, then
 * wire the Prompt_* handlers and call generateColumns. The handlers act only on columns whose
 * header contains getHeaderName(), so an override of that method decides which columns count as
 * prompt columns. Clicking such a cell opens a prompt dialog, stores the chosen string in the
 * bound DataTable row, and formatting then shows only the file name with the full path as a
 * tooltip.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Data;
using System.Collections.Generic;

using ConfigItem;

namespace SinkConfigTool
{
    // Base panel for composite nodes holding a summary grid of prompt/file mappings.
    public class CompositeNodePanel : TableLayoutPanel, IDirtyControl
    {
        public SCT_SummaryGridView event_Map;
        protected ArrayNode nodeHandle;

        public const ushort NUM_UNBOUND_COLUMNS = 3;
        public const ushort INSERT_BUTTON_COLUMN = 1;
        public const ushort DELETE_BUTTON_COLUMN = 1;
        public const ushort OFFSET_TO_ADD_COLS_AT = 2;

        protected const string myColumnName = "BASE";
        protected const string ERROR_PROGRAMMATIC_WRITE = "Can't access Main Form in order to write to the device. You will need to perform a manual write by clicking on the 'Write to Device' ToolStrip button.";
        protected const string FIND_APP_FS_FOLDER_DIALOG_DESC = "Please select the folder that contains the application file system that the IDE shall build and write to the device.\n";
        protected const string myProgrammaticWriteDesc = "This description shall be updated in the child classes";

        /// <summary>
        /// The same list instance is passed to every prompt dialog this panel opens.
        /// </summary>
        private List<string> configuredPrompts = new List<string>();

        public CompositeNodePanel() { }

        public virtual bool isDirty()
        {
            // Reflects only an uncommitted edit in the grid's current cell, not rows already
            // committed to the bound table.
            return event_Map.IsCurrentCellDirty;
        }

        protected virtual string getHeaderName()
        {
            return myColumnName;
        }

        protected virtual string getProgrammaticWriteDesc()
        {
            return myProgrammaticWriteDesc;
        }

        // Event handler for the audio prompt selection.
        protected void Prompt_SetInputFile(object sender, DataGridViewCellEventArgs e)
        {
            // Don't respond on header/selection column.
            if (e.ColumnIndex == -1 || e.RowIndex == -1)
                return;

            DataGridViewTextBoxColumn tcol = event_Map.Columns[e.ColumnIndex] as DataGridViewTextBoxColumn;
            // Contains rather than StartsWith, so any header that includes the name matches. For
            // example, with the override returning "AoV Audio Prompt File", a header with extra
            // text after that name still matches.
            if (tcol != null && tcol.HeaderText.Contains(getHeaderName()))
            {
                // disable cell editing
                tcol.ReadOnly = true;

                // A second filter: the header must also contain "Audio Prompt", so a subclass
                // whose header name lacks that text gets no dialog.
                if (tcol.HeaderText.Contains("Audio Prompt"))
                {
                    SCT_SetPromptDialog promptDialog = new SCT_SetPromptDialog(configuredPrompts);
                    if (promptDialog.ShowDialog() == DialogResult.OK)
                    {
                        BindingSource item_bind = (BindingSource)event_Map.DataSource;
                        DataTable source = (DataTable)item_bind.DataSource;
                        // The chosen string is written straight into the DataTable row by column
                        // name, not through the grid cell. That works because generateColumns
                        // gives the bound column and the grid column the same name.
                        item_bind.ResetBindings(true);

                        // And update the underlying data row and column
                        source.Rows[e.RowIndex][tcol.HeaderText] = promptDialog.GetResultPromptString();
                    }

                    // Selection is cleared and the view refreshed only if the grid manages to
                    // commit its edit.
                    if (event_Map.EndEdit())
                    {
                        event_Map.ClearSelection();
                        event_Map.RefreshView();
                    }
                }
            }
        }

        protected void Prompt_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            // Don't respond on header/selection column.
            if (e.ColumnIndex == -1 || e.RowIndex == -1)
                return;

            if (event_Map.Columns[e.ColumnIndex].HeaderText.Contains(getHeaderName()) && (e.Value != null))
            {
                string strVal = e.Value as string;
                // Values without a backslash are left for the grid's default formatting.
                if (strVal != null && !String.IsNullOrEmpty(strVal) && strVal.Contains("\\"))
                {
                    // The substring starts at the last backslash, so the backslash is kept. For
                    // example, "C:\p\a.wav" is displayed as file="...\a.wav, and the full path
                    // goes in the tooltip.
                    string justFileName = strVal.Substring(strVal.LastIndexOf('\\'));

                    e.Value = "file=\"..." + justFileName;
                    event_Map[e.ColumnIndex, e.RowIndex].ToolTipText = strVal;

                    // Setting FormattingApplied tells the grid to use e.Value as the final display
                    // value.
                    e.FormattingApplied = true;
                }
            }
        }

        protected void Prompt_CellInitialize(object sender, DataGridViewRowEventArgs e)
        {
            foreach (DataGridViewCell cell in e.Row.Cells)
            {
                DataGridViewTextBoxCell tcol = cell as DataGridViewTextBoxCell;
                if (tcol != null)
                {
                    if (event_Map.Columns[tcol.ColumnIndex].HeaderText.Contains(getHeaderName()))
                    {
                        // New empty strings to start with.
                        tcol.Value = "";
                    }
                }
                else
                {
                    DataGridViewButtonCell bcol = cell as DataGridViewButtonCell;
                    // New rows start State Mask button cells at the text "0".
                    if (bcol != null && event_Map.Columns[bcol.ColumnIndex].HeaderText.StartsWith("State Mask"))
                    {
                        bcol.Value = Convert.ToString((ushort)0);
                    }
                }
            }
        }

        // Add a string column to the bound table and a matching grid column.
        protected void generateColumns(string columnName)
        {
            DataTable boundTable = getBoundDataTable();
            // A column name already in the bound table adds neither a table column nor a grid
            // column, so repeated calls with the same name do nothing.
            if (!boundTable.Columns.Contains(columnName))
            {
                CfgItm_Str newItem = new CfgItm_Str(columnName, eTypeId.AsciiString, null, false, 0);
                newItem.DataType = System.Type.GetType("System.String");
                newItem.ColumnName = columnName;
                newItem.AllowDBNull = true;
                newItem.Caption = columnName;
                boundTable.Columns.Add(newItem);

                DataGridViewTextBoxColumn gridCol = new DataGridViewTextBoxColumn();
                gridCol.SortMode = DataGridViewColumnSortMode.NotSortable;
                DataGridViewCellStyle cellStyle = gridCol.DefaultCellStyle;
                cellStyle.WrapMode = DataGridViewTriState.True;
                gridCol.DefaultCellStyle = cellStyle;
                gridCol.HeaderText = columnName;
                gridCol.Name = columnName;
                // The column is read-only, so its text changes only through the cell-click
                // handlers.
                gridCol.ReadOnly = true;
                gridCol.DataPropertyName = columnName;

                // The new column is inserted before the last two grid columns. Successive calls
                // therefore keep their call order: in AovDataPanel the prompt column comes before
                // the phrase column. The grid needs at least two columns already, or the index is
                // negative.
                event_Map.Columns.Insert(event_Map.Columns.Count - 2, gridCol);
            }
        }

        protected CfgItemTable getBoundDataTable()
        {
            if (nodeHandle == null)
            {
                // Every bound-table access goes through here, so a panel without a node fails with
                // this message.
                throw new Exception("Missing Map Node");
            }
            return nodeHandle.ItemArray;
        }

        protected FlowLayoutPanel getNewFlowPanel()
        {
            FlowLayoutPanel panel = new FlowLayoutPanel();
            panel.FlowDirection = FlowDirection.TopDown;
            setCtrlBorderSpacing(panel);
            return panel;
        }

        protected Label getHelpLabelCtrl(string inString)
        {
            Label label = new Label { Text = inString, TextAlign = ContentAlignment.BottomLeft, AutoSize = true };
            Size maxSize = label.MaximumSize;
            // Limiting the width to 600 makes long help text wrap instead of widening the panel.
            maxSize.Width = 600;
            label.MaximumSize = maxSize;
            label.ForeColor = Color.DarkSlateGray;
            label.Margin = new Padding(30, 10, 0, 5);
            return label;
        }

        protected Label getCfgItemNameLabel(string inString)
        {
            return new Label { Text = inString, TextAlign = ContentAlignment.BottomLeft, AutoSize = true };
        }

        // Ask the main form to write the configuration set to the device.
        protected void requestProgrammaticWriteConfigSet()
        {
            // The result is null both when the panel is not yet on a form and when the form does
            // not implement IDeviceWriteInitiator. Both cases fall through to the diagnostic
            // report.
            IDeviceWriteInitiator writeInitiator = this.FindForm() as IDeviceWriteInitiator;
            if (writeInitiator != null)
            {
                // Cancel skips the write with no further message, and the subclass decides the
                // wording shown here.
                if (MessageBox.Show(getProgrammaticWriteDesc(), "Audio Prompts Confirmation",
                                    MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation) == DialogResult.OK)
                {
                    writeInitiator.triggerDeviceWrite();
                }
            }
            else
            {
                ErrorCollector.Report(ErrorCollector.Severity.DIAGNOSTIC, ErrorCollector.Channel.CONFIG_SET, ERROR_PROGRAMMATIC_WRITE);
            }
        }

        private void setCtrlBorderSpacing(Control ctrl)
        {
            ctrl.AutoSize = true;
            ctrl.Margin = new Padding(5, 10, 0, 5);
        }
    }
}
