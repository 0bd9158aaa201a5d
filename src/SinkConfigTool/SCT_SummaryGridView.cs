/*
 * Shows one array node's DataTable as an editable grid. Columns are an unbound index column first,
 * then one column per config item in table order, then Delete and Insert button columns for
 * variable-length arrays. Each config item's type and attributes set its column kind, width, hex
 * format and highlight. Edits pass through keystroke filtering, parse-time clamping, range
 * validation and bitfield display formatting, and clicking a bitfield cell opens an editing
 * dialog. Grid column N maps to table column N-1 and grid row N to table row N, so RefreshView
 * must run after inserts, deletes and new rows to renumber the index column and toggle the Insert
 * column against MaxRows. The static ConfigSet.isChanged and isValid flags are shared with the
 * rest of the program.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using System.Data;
using System.Globalization;

namespace SinkConfigTool
{
    /// <summary>
    /// A DataGridView bound to a node's item table. Its column layout must stay in step with the
    /// table's column order, because several handlers convert grid indexes to table indexes by
    /// subtracting one.
    /// </summary>
    public class SCT_SummaryGridView : DataGridView
    {
        /// <summary>
        /// Pixels added to the measured button caption when sizing the Delete and Insert columns.
        /// </summary>
        private const ushort BUTTON_BORDER_APX = 10;
        /// <summary>
        /// Starting width of an enum column and the padding added to each measured lookup text,
        /// leaving room for the drop-down arrow.
        /// </summary>
        private const ushort DGVIEW_COMBOBOX_DROPDOWN_BUTTON_WIDTH_APX = 25;
        /// <summary>
        /// Starting width and per-word padding used when a header's width is fitted to its widest
        /// word.
        /// </summary>
        private const ushort STRING_BORDER_APX = 7;
        /// <summary>
        /// Name of the lookup-table column that holds a comma-separated list of grid column names
        /// to disable for that enum choice. Only enum columns whose lookup has this column drive
        /// the disabling logic.
        /// </summary>
        private const string DISABLE_COLUMNS = "Columns To Disable";

        /// <summary>
        /// Supplies the column definitions (ItemArray.Columns), the bound table (ItemArray) and the
        /// row limit (MaxRows). RefreshView and RefilterColumns do nothing when it is null.
        /// </summary>
        private ArrayNode selectedNode;
        /// <summary>
        /// Read for whether help tooltips are shown and whether modified items are highlighted.
        /// </summary>
        private SCT_UserOptions userOptions; 

        //this constructor is used only to create a fixture for the designer
        public SCT_SummaryGridView()
        {
        }

        /// <summary>
        /// Binds the grid to the node's table, wires every event handler, then builds the columns.
        /// Column headers are set to auto-size only after the columns exist, so headers can grow to
        /// fit text that is split into words.
        /// </summary>
        public SCT_SummaryGridView(SCT_UserOptions userOpts, ArrayNode selectedNode, string filterText)
        {
            this.selectedNode = selectedNode;
            this.userOptions = userOpts;

            // The grid reaches the DataTable through this BindingSource. PasteFromClipboardToCell,
            // SGV_DrawBitFieldDialog, Control_KeyPress and getBoundData all cast DataSource back
            // to BindingSource and then to DataTable.
            BindingSource source = new BindingSource();
            source.DataSource = selectedNode.ItemArray;
            this.DataSource = source;

            this.Dock = DockStyle.Fill;
            this.AutoGenerateColumns = false;
            // Edit mode starts as soon as a cell is entered, so the EditingControlShowing
            // keystroke filter is attached on entry rather than on a second click.
            this.EditMode = DataGridViewEditMode.EditOnEnter;
            this.SelectionMode = DataGridViewSelectionMode.CellSelect;
            this.AllowUserToResizeColumns = true;
            this.RowHeadersVisible = true;
            this.CausesValidation = true;

            this.EnableHeadersVisualStyles = false;

            // An empty DataError handler suppresses the grid's default error dialog for conversion
            // failures.
            this.DataError += new DataGridViewDataErrorEventHandler(this.SGV_DataError);
            this.EditingControlShowing += new DataGridViewEditingControlShowingEventHandler(this.SGV_KeystrokeFiltering);

            this.CellParsing += new DataGridViewCellParsingEventHandler(this.SGV_CheckDataRangeAndTruncate);
            // CellContentClick fires only for clicks on a button cell's content. CellClick fires
            // for any cell and is used for the bitfield dialog.
            this.CellContentClick += new DataGridViewCellEventHandler(this.SGV_InsDelButtonHandler);
            this.CellClick += new DataGridViewCellEventHandler(this.SGV_DrawBitFieldDialog);

            // CellValueChanged also fires for the manual OnCellValueChanged calls made after a
            // paste, so pasted enum values drive column disabling too.
            this.CellValueChanged += new DataGridViewCellEventHandler(this.SGV_CellChanged_ColumnDisable);
            this.CurrentCellDirtyStateChanged += new EventHandler(this.SGV_CellDirtyStateChanged);
            this.SelectionChanged += new EventHandler(this.SGV_CellSelected);
            this.UserAddedRow += new DataGridViewRowEventHandler(this.SGV_NewUserRow_RefreshView);
            this.DefaultValuesNeeded += new DataGridViewRowEventHandler(this.SGV_SetNewRowDefaults);
            this.CellToolTipTextNeeded += new DataGridViewCellToolTipTextNeededEventHandler(this.SGV_SetCellToolTipText);
            this.CellFormatting += new DataGridViewCellFormattingEventHandler(this.SGV_CellFormatBitFieldAsText);

            this.Validated += new EventHandler(this.SGV_Validated);
            this.DataBindingComplete += new DataGridViewBindingCompleteEventHandler(this.SGV_BindingComplete);
            this.RowValidated += new DataGridViewCellEventHandler(this.SGV_RowValidated);
            this.CellValidating += new DataGridViewCellValidatingEventHandler(this.SGV_CellValidating);

            // Column creation needs userOptions and selectedNode, so it runs after both fields are
            // assigned.
            InitColumns(filterText);

            this.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;

            indicateConfigSetValidity();
        }

        /// <summary>
        /// Uses a dark background when the static ConfigSet.isValid flag is true and a light one
        /// when it is false. The background only shows outside the cells.
        /// </summary>
        private void indicateConfigSetValidity()
        {
            this.BackgroundColor = ConfigSet.isValid ? SystemColors.ControlDark : SystemColors.ControlLight;
        }

        /// <summary>
        /// Builds the columns in a fixed order: the index column, then one per table column in the
        /// table's own order, then Delete and Insert for VariableLenArrayNode. Any change to that
        /// order breaks the minus-one mapping used by Control_KeyPress, getConfigItemFromColumn and
        /// setBoundDataCellValue.
        /// </summary>
        private void InitColumns(string filterText)
        {
            //initialise the first column which displays the index of each row
            DataGridViewTextBoxColumn indexColumn = new DataGridViewTextBoxColumn();
            // The index column has no DataPropertyName, so it is unbound. RefreshView fills it
            // with each row's position.
            indexColumn.ReadOnly = true;
            indexColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
            if (userOptions.IsHelpEnabled())
                indexColumn.ToolTipText = "This column displays the index of each Row.";

            this.Columns.Add(indexColumn);

            foreach (ConfigItem.CfgItm_Base column in selectedNode.ItemArray.Columns)
            {
                DataGridViewColumn dataGridViewColumn = null;
                switch (column.GetTypeId())
                {
                    // Enum falls through to EnumDisabler. Both become combo columns fed by the
                    // item's lookup table, storing the Value field and showing the Display field.
                    case ConfigItem.eTypeId.Enum:

                    case ConfigItem.eTypeId.EnumDisabler:
                        DataGridViewComboBoxColumn ComboColumn = new DataGridViewComboBoxColumn();
                        ConfigItem.CfgItm_Enum enumItem = (ConfigItem.CfgItm_Enum)column;
                        ComboColumn.DataSource = enumItem.GetLUT();
                        ComboColumn.ValueMember = "Value";
                        ComboColumn.DisplayMember = "Display";

                        SetEnumColWidth(ComboColumn, column);

                        // A combo with DisplayStyle Nothing draws only its text, so a read-only
                        // enum looks like a plain label.
                        if (!column.userWriteable)
                        {
                            //working out how to display the readonly value seupt as a label instead was a pain in the arse
                            ComboColumn.DisplayStyle = DataGridViewComboBoxDisplayStyle.Nothing;
                            ComboColumn.ReadOnly = true;
                        }
                        else
                            ComboColumn.DisplayStyle = DataGridViewComboBoxDisplayStyle.ComboBox;
                        dataGridViewColumn = ComboColumn;
                        dataGridViewColumn.Name = column.ColumnName;
                        break;

                    // Int16 falls through to Int32. Both use a plain text column with no format,
                    // so they are shown in decimal.
                    case ConfigItem.eTypeId.Int16:

                    case ConfigItem.eTypeId.Int32:
                        dataGridViewColumn = new DataGridViewTextBoxColumn();
                        dataGridViewColumn.Name = column.ColumnName;
                        SetHdrColWidth(dataGridViewColumn);
                        break;
                    /*  if the presentHex attribute is specified 
                     *  we must create the cell format property programmatically
                     *  or else the DataTable will throw an exception 
                     *  the format specifier will change how the Type is presented to the user
                     *  B=drop leading Zeroes, C=Currency, D=Decimal, E=Exp, F=Fixed-point, G=General, N=Number, P=percent, X=Hex
                     */
                    case ConfigItem.eTypeId.UInt16:
                        DataGridViewTextBoxColumn SglColumn = new DataGridViewTextBoxColumn();
                        // The X4 format shows the stored number as four uppercase hex digits. For
                        // example, 255 is shown as 00FF.
                        if (column.GetAttributes().presentHex == true)
                        {
                            SglColumn.DefaultCellStyle.Format = "X4";
                        }
                        dataGridViewColumn = SglColumn;
                        dataGridViewColumn.Name = column.ColumnName;
                        SetHdrColWidth(dataGridViewColumn);
                        break;

                    case ConfigItem.eTypeId.UInt32:
                        DataGridViewTextBoxColumn LngColumn = new DataGridViewTextBoxColumn();
                        if (column.GetAttributes().presentHex == true)
                        {
                            // X8 pads to eight hex digits. For example, 4096 is shown as 00001000.
                            LngColumn.DefaultCellStyle.Format = "X8";
                        }
                        dataGridViewColumn = LngColumn;
                        dataGridViewColumn.Name = column.ColumnName;
                        SetHdrColWidth(dataGridViewColumn);
                        break;

                    case ConfigItem.eTypeId.Bool:
                        dataGridViewColumn = new DataGridViewCheckBoxColumn();
                        dataGridViewColumn.Name = column.ColumnName;
                        SetHdrColWidth(dataGridViewColumn);
                        break;

                    case ConfigItem.eTypeId.Bitfield:
                        // Bitfields use button cells, so a click opens SGV_DrawBitFieldDialog
                        // rather than in-place editing. Without presentHex,
                        // SGV_CellFormatBitFieldAsText replaces the shown number with text.
                        DataGridViewButtonColumn HexColumn = new DataGridViewButtonColumn();
                        //if the presentHex attribute is specified we must create the cell format property
                        // programmatically or else the DataTable will throw an exception 
                        if (column.GetAttributes().presentHex == true)
                        {
                            HexColumn.DefaultCellStyle.Format = "X4";
                        }
                        dataGridViewColumn = HexColumn;
                        dataGridViewColumn.Name = column.ColumnName;
                        SetHdrColWidth(dataGridViewColumn);
                        break;

                    case ConfigItem.eTypeId.AsciiString:
                        DataGridViewTextBoxColumn StringColumn = new DataGridViewTextBoxColumn();
                        dataGridViewColumn = StringColumn;
                        dataGridViewColumn.Name = column.ColumnName;
                        SetHdrColWidth(dataGridViewColumn);
                        break;

                    default:
                        ErrorCollector.Report(ErrorCollector.Severity.DIAGNOSTIC,
                            ErrorCollector.Channel.CONFIG_SET, "Unhandled Config Item type in SGV.InitColumns");
                        break;
                }

                // Highlighting is applied per column here, before the column joins the grid.
                paintColumnHelper(dataGridViewColumn, column, filterText);

                // Binding by column name ties each grid column to the table column that has the
                // same name as the config item.
                dataGridViewColumn.DataPropertyName = column.ColumnName;
                if (userOptions.IsHelpEnabled())
                {
                    dataGridViewColumn.ToolTipText = column.Help;
                }
                // Sorting stays off, so a grid row index is always the same as its table row
                // index. The Insert and Delete handlers and paste rely on that when they index the
                // table by grid row.
                dataGridViewColumn.SortMode = DataGridViewColumnSortMode.NotSortable;
                this.Columns.Add(dataGridViewColumn);
            }

            // Only variable-length arrays get row buttons. Fixed arrays keep their row count.
            if (selectedNode is VariableLenArrayNode)
            {
                //create a column showing an Insert and delete buttons
                DataGridViewButtonColumn DelButtonColumn = new DataGridViewButtonColumn();
                DelButtonColumn.Text = "Delete";
                DelButtonColumn.Name = "Delete";
                DelButtonColumn.HeaderText = "";
                // With UseColumnTextForButtonValue, every cell in the column shows the column
                // Text. SGV_InsDelButtonHandler identifies the action by that Text.
                DelButtonColumn.UseColumnTextForButtonValue = true;
                // One Graphics object measures both captions and is disposed after the second
                // measurement.
                Graphics g = this.CreateGraphics();
                DelButtonColumn.Width = (int)g.MeasureString("Delete", this.Font).Width + BUTTON_BORDER_APX;
                if (userOptions.IsHelpEnabled())
                {
                    DelButtonColumn.ToolTipText = "Click to Delete the Row.";
                }
                this.Columns.Add(DelButtonColumn);

                DelButtonColumn = new DataGridViewButtonColumn();
                DelButtonColumn.Text = "Insert";
                DelButtonColumn.Name = "Insert";
                DelButtonColumn.HeaderText = "";
                DelButtonColumn.UseColumnTextForButtonValue = true;
                DelButtonColumn.Width = (int)g.MeasureString("Insert", this.Font).Width + BUTTON_BORDER_APX;
                g.Dispose();
                if (userOptions.IsHelpEnabled())
                {
                    DelButtonColumn.ToolTipText = "Click to Insert a new, uninitialised, Row (*before* the Row clicked).";
                }
                this.Columns.Add(DelButtonColumn);
            }
        }

        /// <summary>
        /// Colours the cells and header of a column with the filter colour when the filter matches,
        /// or when change tracking is on and the item is modified.
        /// </summary>
        private void paintColumnHelper(DataGridViewColumn baseColumn, ConfigItem.CfgItm_Base item, string filterText)
        {
            bool filterMatches = false;

            // An empty or null filter never matches, so only tracked modifications can highlight
            // in that case.
            if (!string.IsNullOrEmpty(filterText))
            {
                CompareInfo comparer = CultureInfo.InvariantCulture.CompareInfo;
                // The item matches when its own matchesFilter accepts the text, or when its column
                // name contains the text in any letter case. For example, the filter "gain"
                // matches a column named "Mic Gain".
                if (item.matchesFilter(filterText) || comparer.IndexOf(item.ColumnName, filterText, CompareOptions.IgnoreCase) >= 0)
                {
                    filterMatches = true;
                }
            }

            // && binds tighter than ||, so this reads as (tracking on and item modified) or filter
            // match.
            if (userOptions.IsTrackEnabled() && item.IsModified() || filterMatches)
            {
                baseColumn.DefaultCellStyle.BackColor = ConfigSetBrowserPanel.FILTER_COLOUR;
                baseColumn.HeaderCell.Style.BackColor = ConfigSetBrowserPanel.FILTER_COLOUR;
            }
        }

        /// <summary>
        /// Sets the combo width from the widest lookup entry. The width starts at 25, and each
        /// entry's measured text plus 25 replaces it when larger. For example, entries measuring 30
        /// and 52 pixels give a final width of 77.
        /// </summary>
        public void SetEnumColWidth(DataGridViewComboBoxColumn ComboColumn, ConfigItem.CfgItm_Base item)
        {
            Graphics g = this.CreateGraphics();
            //intialise the column width to accomodate the drop-down button
            ComboColumn.Width = DGVIEW_COMBOBOX_DROPDOWN_BUTTON_WIDTH_APX;
            // Only the first field of each lookup row is measured and cast to string, so that
            // field must hold text.
            foreach (System.Data.DataRow row in ((ConfigItem.CfgItm_Enum)item).GetLUT().Rows)
            {
                int width = (int)g.MeasureString((string)row[0], this.Font).Width + DGVIEW_COMBOBOX_DROPDOWN_BUTTON_WIDTH_APX;
                if (width >= ComboColumn.Width)
                {
                    ComboColumn.Width = width;
                }
            }
            g.Dispose();
        }

        /// <summary>
        /// Turns off auto-sizing and sizes the column to its widest whitespace-separated word plus
        /// padding. With the header height set to auto-size, a long header wraps one word per line
        /// instead of widening the column.
        /// </summary>
        private void SetHdrColWidth(DataGridViewColumn BaseColumn)
        {
            BaseColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
            Graphics g = this.CreateGraphics();
            //intialise the column width to some aesthetic value
            BaseColumn.Width = STRING_BORDER_APX;

            // Split() with no arguments splits on any whitespace. A header made of one word is
            // measured whole.
            string[] lines = BaseColumn.Name.Split();
            foreach (var i in lines)
            {
                int width = (int)g.MeasureString(i, this.Font).Width + STRING_BORDER_APX;
                if (width > BaseColumn.Width)
                    BaseColumn.Width = width;
            }
            g.Dispose();
        }

        /// <summary>
        /// Fills a fresh DataRow with a type-appropriate zero or initial value for every column,
        /// because the table does not accept nulls here. The col counter assumes the config items
        /// appear in the same order as the row's fields.
        /// </summary>
        private void SetRowDefaults(DataRow newRow)
        {
            int col = 0;
            foreach (ConfigItem.CfgItm_Base column in selectedNode.ItemArray.Columns)
            {
                switch (column.GetTypeId())
                {
                    case ConfigItem.eTypeId.Enum:
                    case ConfigItem.eTypeId.EnumDisabler:
                        // Enums start at their item's initialiser value rather than zero, which
                        // may not be a valid lookup entry.
                        newRow[col] = ((ConfigItem.CfgItm_Enum)column).getInitialiserValue();
                        break;
                    case ConfigItem.eTypeId.UInt16:
                        newRow[col] = Convert.ToInt32((ushort)0);
                        break;
                    case ConfigItem.eTypeId.UInt32:
                        newRow[col] = Convert.ToInt32((uint)0);
                        break;
                    case ConfigItem.eTypeId.Bitfield:
                        // Bitfields are seeded with the string "0", unlike the numeric columns,
                        // which get an Int32 0.
                        newRow[col] = Convert.ToString((ushort)0);
                        break;
                    case ConfigItem.eTypeId.Bool:
                        newRow[col] = Convert.ToBoolean(false);
                        break;
                    case ConfigItem.eTypeId.Int16:
                    case ConfigItem.eTypeId.Int32:
                        newRow[col] = Convert.ToInt32(0);
                        break;
                    case ConfigItem.eTypeId.AsciiString:
                        newRow[col] = "";
                        break;
                    default:
                        // Reaching this case means the row stays partly filled, and the exception
                        // travels to the Insert click handler.
                        throw new Exception("Unknown Config Item type in creation of new row");
                }
                col++;
            }
        }

        /// <summary>
        /// Puts the formatted text of each selected text or combo cell on the clipboard, and "true"
        /// or "false" for a checkbox. Every cell overwrites the previous one, so only the last cell
        /// enumerated remains. Button cells such as bitfields are skipped.
        /// </summary>
        public void CopyFromCellToClipboard()
        {
            foreach (DataGridViewCell cell in this.SelectedCells)
            {
                if ((cell is DataGridViewComboBoxCell) || (cell is DataGridViewTextBoxCell))
                {
                    // FormattedValue is the shown text. A hex-formatted column therefore copies
                    // hex digits, which PasteFromClipboardToCell reads back as hex for the same
                    // column.
                    Clipboard.SetDataObject(cell.FormattedValue, true);
                }
                else if (cell is DataGridViewCheckBoxCell)
                {
                    DataGridViewCheckBoxCell check = (DataGridViewCheckBoxCell)cell;
                    Clipboard.SetDataObject(((check.Value.Equals(true))) ? ("true") : ("false"), true);
                }
            }
        }

        /// <summary>
        /// The clipboard text goes into every selected cell. Combos match it against the Display
        /// text, checkboxes take exactly "true", and text cells take it as their column shows it:
        /// text, hex or decimal. Unparseable text stores 0 and reports an error. Writes go to the
        /// DataTable by grid row index, and OnCellValueChanged is raised by hand so the disable
        /// logic runs.
        /// </summary>
        public void PasteFromClipboardToCell()
        {
            IDataObject dataObj = Clipboard.GetDataObject();
            // Nothing happens when the clipboard holds no text.
            if (dataObj.GetDataPresent(DataFormats.Text))
            {
                string clipBoardString = (string)(dataObj.GetData(DataFormats.Text));
                DataGridViewSelectedCellCollection cellCollection = this.SelectedCells;
                // Writes go straight to the table by grid row index, which holds only because
                // sorting is disabled.
                DataTable set = (DataTable)((BindingSource)this.DataSource).DataSource;

                foreach (DataGridViewCell cell in cellCollection)
                {
                    Boolean changedValue = false;
                    if (cell is DataGridViewComboBoxCell)
                    {
                        DataGridViewComboBoxCell combo = (DataGridViewComboBoxCell)cell;
                        DataTable comboLUT = (DataTable)combo.DataSource;
                        // The lookup is searched by its Display text, so the pasted text must
                        // exactly match a shown choice. When no row matches, the cell is left
                        // alone and no change event is raised.
                        foreach (System.Data.DataRow row in comboLUT.Rows)
                        {
                            if (row["Display"].Equals(clipBoardString)) //constant taken from ConfigItem class
                            {
                                set.Rows[combo.RowIndex][this.Columns[combo.ColumnIndex].Name] = row["Value"];
                                changedValue = true;
                                break;
                            }
                        }
                    }
                    if (cell is DataGridViewCheckBoxCell)
                    {
                        DataGridViewCheckBoxCell check = (DataGridViewCheckBoxCell)cell;
                        DataRow thisRow = set.Rows[check.RowIndex];
                        // Only the exact lowercase "true" sets the box. Any other text, including
                        // "True", stores false.
                        Boolean val = (clipBoardString == "true") ? (true) : (false);
                        thisRow[this.Columns[check.ColumnIndex].Name] = val;
                        changedValue = true;
                    }
                    if (cell is DataGridViewTextBoxCell)
                    {
                        DataGridViewTextBoxCell text = (DataGridViewTextBoxCell)cell;
                        DataRow thisRow = set.Rows[text.RowIndex];
                        // Starts at 0 so that a failed parse still stores a defined value.
                        object number = 0;
                        try
                        {
                            // Read as the column shows it: text, hex or decimal.
                            ConfigItem.CfgItm_Base item = getConfigItemFromColumn(text.ColumnIndex);
                            // The string column stores the text as is. Later edits still pass
                            // through CellParsing truncation, but this direct write does not.
                            if (item.GetTypeId() == ConfigItem.eTypeId.AsciiString)
                                number = clipBoardString;
                            else if (item.GetAttributes().presentHex)
                                number = Convert.ToInt64(clipBoardString, 16);
                            else
                                number = Convert.ToInt64(clipBoardString);
                        }
                        catch (ArgumentOutOfRangeException e)
                        {
                            // In this branch the stored value stays at its initial 0.
                            ErrorCollector.Report(ErrorCollector.Severity.ERROR,
                                ErrorCollector.Channel.INPUT_DATA, e.Message);
                        }
                        catch (Exception e) when (e is FormatException || e is OverflowException)
                        {
                            number = 0;
                            ErrorCollector.Report(ErrorCollector.Severity.ERROR,
                                ErrorCollector.Channel.INPUT_DATA, "Value from Clipboard invalid" + e.Message);
                        }

                        // The value is written even after a failed parse, so bad text replaces the
                        // cell with 0 after the error is reported.
                        thisRow[this.Columns[text.ColumnIndex].Name] = number;
                        changedValue = true;
                    }
                    //detailing what changed with the set
                    if (changedValue == true)
                    {
                        // The grid does not raise CellValueChanged for direct table writes.
                        // Raising it here lets SGV_CellChanged_ColumnDisable set isChanged and
                        // re-evaluate disabled columns for each pasted cell.
                        DataGridViewCellEventArgs ev = new DataGridViewCellEventArgs(cell.ColumnIndex, cell.RowIndex);
                        OnCellValueChanged(ev);
                    }
                }
            }
        }

        /// <summary>
        /// Commits any in-progress cell edit to the bound table. Callers need this before reading
        /// or saving the data, or the last typed value is lost.
        /// </summary>
        public void FinaliseEdits()
        {
            EndEdit();
        }

        //EVENT HANDLERS
        private void SGV_DataError(object sender, DataGridViewDataErrorEventArgs anError)
        {
        }

        /// <summary>
        /// Handles Insert and Delete button clicks on body rows; header clicks have RowIndex -1 and
        /// are ignored. Both paths end with RefreshView, which renumbers the index column and
        /// rechecks MaxRows.
        /// </summary>
        private void SGV_InsDelButtonHandler(object sender, DataGridViewCellEventArgs e)
        {
            DataGridViewButtonColumn column = Columns[e.ColumnIndex] as DataGridViewButtonColumn;
            if ((column != null) && (e.RowIndex != -1))
            {
                if (column.Text == "Insert")
                {
                    // A click on the placeholder new row commits pending edits instead of
                    // inserting. Toggling the dirty flag around EndEdit forces the grid to push
                    // the current cell's value into the table.
                    bool clickedNewRow = this.Rows[e.RowIndex].IsNewRow;
                    if (clickedNewRow)
                    {
                        ((BindingSource)this.DataSource).EndEdit();
                        NotifyCurrentCellDirty(true);
                        this.EndEdit();
                        NotifyCurrentCellDirty(false);
                    }
                    //as long as the new rows "Below" are not being prepended, but its underlying data added
                    //do not allow insertions at the rowcount location (after the last row)
                    if (!clickedNewRow)
                    {
                        // The new row is inserted at the clicked row's index, so it lands before
                        // the clicked row. For example, clicking Insert on row 2 puts the new row
                        // at position 2 and moves the old row 2 to position 3.
                        DataRowView dataRowView = this.Rows[e.RowIndex].DataBoundItem as DataRowView;
                        if (dataRowView != null)
                        {
                            DataRow newRow = dataRowView.Row.Table.NewRow();
                            // Defaults must be filled before InsertAt because the table does not
                            // accept null fields.
                            SetRowDefaults(newRow);
                            //DataTable does not support null values, thus must insert a default dataRow
                            dataRowView.Row.Table.Rows.InsertAt(newRow, e.RowIndex);
                        }
                    }
                }
                else if (column.Text == "Delete")
                {
                    DataRowView dataRowView = Rows[e.RowIndex].DataBoundItem as DataRowView;
                    // The placeholder row is never deleted. Only committed rows are removed, and
                    // removal marks the set as changed.
                    if (dataRowView != null && dataRowView.IsNew == false)
                    {
                        dataRowView.Row.Table.Rows.RemoveAt(e.RowIndex);
                        ConfigSet.isChanged = true;
                    }
                }
                RefreshView();
            }
        }

        /// <summary>
        /// Clearing the selection of a read-only cell keeps the index column, disabled cells and
        /// read-only enums from looking selectable.
        /// </summary>
        private void SGV_CellSelected(object sender, EventArgs e)
        {
            if (this.CurrentCell != null)
            {
                // if the content might become editable, deny it by deselecting the cell
                if (this.CurrentCell.ReadOnly)
                {
                    this.ClearSelection();
                }
                else
                    HandleIfComboBoxChanged();
            }
        }

        /// <summary>
        /// Runs on every dirty-state change so that choosing a disabler enum value commits at once,
        /// instead of waiting until the user leaves the cell.
        /// </summary>
        private void SGV_CellDirtyStateChanged(object sender, EventArgs e)
        {
            HandleIfComboBoxChanged();
        }

        /// <summary>
        /// Commits the edit immediately only for combo cells whose lookup contains the disable-list
        /// column. This makes CellValueChanged and the column disabling fire while the drop-down is
        /// still the current cell.
        /// </summary>
        private void HandleIfComboBoxChanged()
        {
            if (this.CurrentCell is DataGridViewComboBoxCell)
            {
                DataGridViewComboBoxColumn column = Columns[this.CurrentCell.ColumnIndex] as DataGridViewComboBoxColumn;
                if ((column != null) && (this.CurrentCell.RowIndex != -1))
                {
                    DataTable set = column.DataSource as DataTable;
                    if (set != null && set.Columns.Contains(DISABLE_COLUMNS))
                        CommitEdit(DataGridViewDataErrorContexts.Commit);
                }
            }
        }

        /// <summary>
        /// Applies an enum choice's disable list to its own row. It first reactivates every
        /// non-index cell in the row, then greys out and zeroes the cells named in the chosen
        /// lookup row. Switching from a disabling choice to one with no list therefore re-enables
        /// the earlier cells.
        /// </summary>
        private void SGV_CellChanged_ColumnDisable(object sender, DataGridViewCellEventArgs e)
        {
            // Index-column and header changes are ignored, and so is the change made by
            // RefreshView renumbering column 0.
            if (e.ColumnIndex == 0 || e.RowIndex == -1)
                return;

            // Any cell change outside the index column marks the set as changed, even when the
            // column is not a combo.
            ConfigSet.isChanged = true;
            //is this cell a combobox type
            DataGridViewComboBoxColumn column = Columns[e.ColumnIndex] as DataGridViewComboBoxColumn;
            if (column == null)
                return;

            //does this column contain a disabler dataset
            DataTable set = column.DataSource as DataTable;
            if (set == null || !set.Columns.Contains(DISABLE_COLUMNS))
                return;

            //get columns that need to disabled
            string disabledColumns = getDisabledColumns(set, e);

            // Reactivation covers all cells in the row except the index column, including Delete
            // and Insert buttons and cells disabled by another disabler in the same row.
            foreach (DataGridViewCell cell in Rows[e.RowIndex].Cells)
            {
                if (cell.ColumnIndex != 0)
                    ActivateCell(cell);
            }

            //and deactivate all the disabled columns cells in the row
            if (!string.IsNullOrEmpty(disabledColumns))
            {
                // Each name must exactly match a grid column Name; a space after a comma becomes
                // part of the name. For example, "Level,Delay" disables the Level and Delay cells
                // of this row.
                foreach (string disableColumn in disabledColumns.Split(','))
                {
                    DeactivateCell(this[this.Columns[disableColumn].Index, e.RowIndex]);
                }
            }

            RefreshView();
        }

        /// <summary>
        /// Returns the disable list for the shown text of the changed cell. It looks for the lookup
        /// row whose Display equals that text, and returns null when none matches or the field is
        /// not a string.
        /// </summary>
        private string getDisabledColumns(DataTable table, DataGridViewCellEventArgs e)
        {
            string disabledColumns = null;
            string ment = this[e.ColumnIndex, e.RowIndex].FormattedValue as string;

            foreach (DataRow row in table.Rows)
            {   // find the appropriate row in the lookup
                if (row["Display"] as string == ment)
                {
                    disabledColumns = row[DISABLE_COLUMNS] as string;
                    break;
                }
            }
            return disabledColumns;
        }

        /// <summary>
        /// Writes 0 into the cell's value, which reaches the bound table, then makes the cell
        /// read-only and draws it grey on grey so its text cannot be seen.
        /// </summary>
        private void DeactivateCell(DataGridViewCell cell)
        {
            uint value = 0;
            cell.Value = value;
            cell.ReadOnly = true;
            // We need to set the border colour for a cell given the chance it's a combobox.  For some reason a non
            // displayed combox is autimatically "focused" and does not have a HotTrack forecolour, which is yellowy.
            cell.Style.BackColor = Color.DarkGray;
            cell.Style.ForeColor = Color.DarkGray;
            // A combo with DisplayStyle Nothing hides its drop-down arrow, so a disabled enum
            // cannot be opened.
            if (cell is DataGridViewComboBoxCell)
            {   // special define just for combos
                ((DataGridViewComboBoxCell)cell).DisplayStyle = DataGridViewComboBoxDisplayStyle.Nothing;
            }
        }

        /// <summary>
        /// Undoes DeactivateCell by restoring editability, the grid's default colours and a visible
        /// drop-down. The zero written on deactivation stays in place.
        /// </summary>
        private void ActivateCell(DataGridViewCell cell)
        {
            cell.ReadOnly = false;
            cell.Style.BackColor = DefaultCellStyle.BackColor;
            cell.Style.ForeColor = DefaultCellStyle.ForeColor;
            if (cell is DataGridViewComboBoxCell)
            {   // special define just for combos
                ((DataGridViewComboBoxCell)cell).DisplayStyle = DataGridViewComboBoxDisplayStyle.ComboBox;
            }
        }

        /// <summary>
        /// After a user-added row, renumbers the index column. It also runs Validate on a
        /// SplitContainer two parents up, when the grid is placed inside one.
        /// </summary>
        private void SGV_NewUserRow_RefreshView(object sender, DataGridViewRowEventArgs e)
        {
            RefreshView();
            SplitContainer ancestor = this.Parent?.Parent as SplitContainer;
            if (ancestor != null)
                ancestor.Validate();
        }

        /// <summary>
        /// Writes each row's position into the unbound index column, then shows or hides the Insert
        /// column and the new-row placeholder against MaxRows. When AllowUserToAddRows is on,
        /// Rows.Count includes the placeholder. For example, with MaxRows 4, four data rows plus
        /// the placeholder make 5 rows, so adding is switched off. A count exactly equal to MaxRows
        /// leaves both settings as they were.
        /// </summary>
        public void RefreshView()
        {
            if (selectedNode == null)
                return;

            int rowNum;
            //update the first column of rows to synchronise their index number
            for (rowNum = 0; rowNum < this.Rows.Count; rowNum++)
            {
                // The placeholder row gets a number too, equal to the data row count.
                DataGridViewCell cell = this[0, rowNum];
                cell.Value = cell.RowIndex;
            }

            // enable and disable the insert row at max rows by checking max row
            DataGridViewButtonColumn column = Columns["Insert"] as DataGridViewButtonColumn;

            if (this.Rows.Count > selectedNode.MaxRows)
            {
                this.AllowUserToAddRows = false;

                if (column != null)
                    column.Visible = false;
            }
            else if (this.Rows.Count < selectedNode.MaxRows)
            {
                this.AllowUserToAddRows = true;

                if (column != null)
                    column.Visible = true;
            }
        }

        /// <summary>
        /// Reapplies the disable list of the first disabler enum column to every row; it disables
        /// cells and never reactivates them. It works only with the first such column, and only
        /// when the grid shows more than one row.
        /// </summary>
        public void RefilterColumns()
        {
            if (selectedNode == null)
                return;

            int columnIndex;
            Boolean foundFirstDisabler = false;
            DataTable disablerTable = null;

            for (columnIndex = 0; columnIndex < Columns.Count; columnIndex++)
            {
                DataGridViewComboBoxColumn column = Columns[columnIndex] as DataGridViewComboBoxColumn;
                if (column != null)
                {
                    DataTable enumSet = column.DataSource as DataTable;
                    if (enumSet != null)
                    {
                        if (enumSet.Columns.Contains(DISABLE_COLUMNS))
                        {
                            foundFirstDisabler = true;
                            disablerTable = enumSet;
                            // Breaking here leaves columnIndex on the disabler column, which the
                            // row loop below reads.
                            break;
                        }
                    }
                }
            }

            if (foundFirstDisabler && Rows.Count > 1)
            {
                for (int display = 0; display < this.Rows.Count; display++)
                {
                    // Matches on the shown text, the same way getDisabledColumns does. A row with
                    // no matching lookup entry gets an empty list and is skipped.
                    string rowMessage = this[columnIndex, display].FormattedValue as string;
                    string disabledMessage = "";

                    foreach (System.Data.DataRow row in disablerTable.Rows)
                    {   // find the appropriate row in the lookup
                        if (row["Display"] as string == rowMessage)
                        {
                            disabledMessage = row[DISABLE_COLUMNS] as string;
                            break;
                        }
                    }

                    if (disabledMessage != null && !disabledMessage.Equals(""))
                    {
                        string[] stringSeparators = disabledMessage.Split(',');
                        // Every cell in the row is compared with every listed name. Only cells
                        // whose column Name exactly equals a name are deactivated.
                        for (int item = 0; item < this.Columns.Count; item++)
                        {
                            DataGridViewCell cell = this[item, display];
                            foreach (string separator in stringSeparators)
                            {
                                if (cell.OwningColumn.Name == separator)
                                {
                                    DeactivateCell(cell);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs on any body-cell click but acts only on bitfield columns. It copies the cell's
        /// value into the shared bitfield item, shows the bit dialog, and writes the result back as
        /// an Int32 only when the user presses OK.
        /// </summary>
        private void SGV_DrawBitFieldDialog(object sender, DataGridViewCellEventArgs e)
        {
            if ((e.ColumnIndex == -1) || (e.RowIndex == -1))
                return;

            NotifyCurrentCellDirty(true);
            string columnName = Columns[e.ColumnIndex].Name;
            // Matches by column name. For any column that is not a bitfield, including the index
            // and button columns, the cast gives null and nothing further happens.
            ConfigItem.CfgItm_BitField item = selectedNode.ItemArray.Columns[columnName] as ConfigItem.CfgItm_BitField;

            if (item != null)
            {
                BindingSource bindingSource = (BindingSource)this.DataSource;
                DataTable dataTable = (DataTable)bindingSource.DataSource;

                // Resetting the bindings will reset the datatable column, in this case clearing all values back to DBNull
                // we need this to ensure the datatable gets cleared.
                bindingSource.ResetBindings(true);

                DataRow row = dataTable.Rows[e.RowIndex];
                // An empty field becomes 0 so the UInt16 conversion below cannot fail on DBNull.
                if (row[columnName] == DBNull.Value)
                    row[columnName] = Convert.ToInt32(0);

                // The value goes through UInt16, so it must lie within 0 to 65535. The item object
                // belongs to the column and is reused as scratch state for whichever row was
                // clicked.
                item.setValue(Convert.ToUInt16(row[columnName]));        // force the integer to a bitfield
                SCT_BitFieldDialog bitfieldGUI = new SCT_BitFieldDialog(item);
                RefreshView();          //this is required to refresh the dataset with any changes to the dataset reset above
                if (bitfieldGUI.ShowDialog() == DialogResult.OK)
                {
                    // A cancelled dialog leaves the row as it was.
                    row[columnName] = Convert.ToInt32(item.getValue());
                }
                this.EndEdit();
                /*  repainting the view is required to reformat the text string following
                 *  the dialog code possibly causing multi-cell changes to the contents */
                RefreshView();
            }
        }

        /// <summary>
        /// CellParsing handler that turns typed text into stored values and caps numbers at the
        /// item's maximum. A capped value is replaced by the maximum rather than rejected.
        /// Bitfields and hex unsigned columns are parsed as hex here, and string columns are
        /// truncated to their fixed length.
        /// </summary>
        private void SGV_CheckDataRangeAndTruncate(object sender, DataGridViewCellParsingEventArgs e)
        {
            if ((e != null) && (e.Value != null))
            {
                // Empty text and DBNull are left to the grid's default parsing.
                if (!e.Value.Equals("") && (e.Value != DBNull.Value))
                {
                    string columnName = Columns[e.ColumnIndex].Name;
                    ConfigItem.CfgItm_Base item = selectedNode.ItemArray.Columns[columnName] as ConfigItem.CfgItm_Base;

                    if (item != null)
                    {
                        if (item.GetTypeId() == ConfigItem.eTypeId.Bitfield)
                        {
                            ConfigItem.CfgItmAttr attributes = item.GetAttributes();
                            // The maximum is 2^sizeInBits - 1 times the multiplier, cast to
                            // ushort. For example, 4 bits with multiplier 1 give 15.
                            ushort max = (ushort)((Convert.ToUInt16(Math.Pow(2, attributes.sizeInBits) - 1)) * attributes.multiplier);

                            try
                            {
                                // AllowHexSpecifier accepts bare hex digits only. For example,
                                // "1F" parses to 31, which is above a maximum of 15, so it is
                                // replaced by 15 below.
                                e.Value = int.Parse(Convert.ToString(e.Value), System.Globalization.NumberStyles.AllowHexSpecifier);
                                if (Convert.ToUInt16(e.Value) > max)
                                {
                                    throw new ArgumentOutOfRangeException("Value out of range");
                                }
                                e.ParsingApplied = true;
                            }
                            catch (OverflowException)
                            {
                                // Formatting the maximum as hex and parsing it back yields the
                                // maximum as an int.
                                e.Value = int.Parse(max.ToString("X"), System.Globalization.NumberStyles.AllowHexSpecifier);
                                e.ParsingApplied = true;
                            }
                            catch (ArgumentOutOfRangeException)
                            {
                                e.Value = int.Parse(max.ToString("X"), System.Globalization.NumberStyles.AllowHexSpecifier);
                                e.ParsingApplied = true;
                            }
                            catch (FormatException)
                            {
                                // For non-hex text, ParsingApplied stays false, so the grid
                                // attempts its own conversion.
                                ErrorCollector.Report(ErrorCollector.Severity.ERROR,
                                    ErrorCollector.Channel.INPUT_DATA, "Input not a hex value");
                                e.ParsingApplied = false;
                            }
                        }
                        if (item.GetTypeId() == ConfigItem.eTypeId.UInt16)
                        {
                            ConfigItem.CfgItmAttr attributes = item.GetAttributes();
                            ushort max;
                            // A range maximum other than long.MaxValue is taken as an explicit
                            // limit and overrides the bit-width limit. For example, a 16-bit item
                            // with range maximum 1000 caps at 1000.
                            if (attributes.range.GetMax() != long.MaxValue)
                                max = Convert.ToUInt16(attributes.range.GetMax());
                            else
                                max = (ushort)((Convert.ToUInt16(Math.Pow(2, attributes.sizeInBits) - 1)) * attributes.multiplier);

                            try
                            {
                                // Without presentHex, e.Value stays the typed string.
                                // Convert.ToUInt16 below reads it as decimal, and ParsingApplied
                                // stays false when the value is in range.
                                if (attributes.presentHex)
                                {
                                    e.Value = ushort.Parse(Convert.ToString(e.Value), System.Globalization.NumberStyles.AllowHexSpecifier);
                                    e.ParsingApplied = true;
                                }
                                if (Convert.ToUInt16(e.Value) > max)
                                {
                                    throw new ArgumentOutOfRangeException("Value out of range");
                                }
                            }
                            catch (ArgumentOutOfRangeException)
                            {
                                // The capped value is stored as a ushort.
                                e.Value = max;
                                e.ParsingApplied = true;
                            }
                            catch (OverflowException)
                            {
                                e.Value = max;
                                e.ParsingApplied = true;
                            }
                        }
                        if (item.GetTypeId() == ConfigItem.eTypeId.UInt32)
                        {
                            ConfigItem.CfgItmAttr attributes = item.GetAttributes();
                            ConfigItem.CfgItmAttrMW attributesMW = attributes as ConfigItem.CfgItmAttrMW;
                            // The width is the sum of the two word sizes. For example, 16 + 16
                            // bits give a maximum of 4294967295 with multiplier 1.
                            double bits = attributesMW.MsSizeInBits + attributesMW.LsSizeInBits;
                            uint max = (uint)((Convert.ToUInt32(Math.Pow(2, bits) - 1)) * attributes.multiplier);

                            try
                            {
                                if (attributesMW.presentHex)
                                {
                                    e.Value = uint.Parse(Convert.ToString(e.Value), System.Globalization.NumberStyles.AllowHexSpecifier);
                                    e.ParsingApplied = true;
                                }
                                // Without presentHex, the text is compared after decimal
                                // conversion but left unparsed, so an in-range value goes through
                                // the grid's default parsing.
                                if (Convert.ToUInt32(e.Value) > max)    //inclusive of zero to allow the user to set 0 a value
                                {
                                    throw new ArgumentOutOfRangeException("Value out of range");
                                }
                            }
                            catch (ArgumentOutOfRangeException)
                            {
                                e.Value = uint.Parse(max.ToString("X"), System.Globalization.NumberStyles.AllowHexSpecifier);
                                e.ParsingApplied = true;
                            }
                            catch (OverflowException)
                            {
                                e.Value = uint.Parse(max.ToString("X"), System.Globalization.NumberStyles.AllowHexSpecifier);
                                e.ParsingApplied = true;
                            }
                            catch (Exception z)
                            {
                                ErrorCollector.Report(ErrorCollector.Severity.ERROR,
                                    ErrorCollector.Channel.INPUT_DATA, z.Message);
                                e.ParsingApplied = false;
                            }
                        }
                    }


                    // String values longer than the item's fixed length are cut down to fit. For
                    // example, with fixedLength 8, "ABCDEFGHIJ" becomes "ABCDEFGH".
                    if (item.GetTypeId() == ConfigItem.eTypeId.AsciiString)
                    {
                        ConfigItem.CfgItm_Str asciiStringItem = item as ConfigItem.CfgItm_Str;
                        String cellstr = e.Value as string;
                        if (cellstr.Length > asciiStringItem.fixedLength)
                        {
                            e.Value = cellstr.Substring(0, asciiStringItem.fixedLength);
                            e.ParsingApplied = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Filters typed characters by the current column's config item. A rejected key is thrown
        /// as an exception and caught below, where the character becomes 0. Backspace (8) is
        /// allowed for the numeric groups. UInt32 without presentHex, Bool and enum items match no
        /// branch, so their keys pass.
        /// </summary>
        private void Control_KeyPress(object sender, KeyPressEventArgs e)
        {
            try
            {
                // Only text editing controls get past this cast. For other editing controls, the
                // cast fails and the catch below zeroes every key.
                DataGridViewTextBoxEditingControl textBox = (DataGridViewTextBoxEditingControl)sender;
                DataTable set = (DataTable)((BindingSource)textBox.EditingControlDataGridView.DataSource).DataSource;
                // Subtracting one skips the index column and maps the grid column to its table
                // column.
                ushort column = (ushort)(textBox.EditingControlDataGridView.CurrentCell.ColumnIndex - 1);
                ConfigItem.CfgItm_Base typeIdentifier = set.Columns[column] as ConfigItem.CfgItm_Base;
                ConfigItem.CfgItmAttr attributes = typeIdentifier.GetAttributes();
                ConfigItem.eTypeId group = typeIdentifier.GetTypeId();

                if (group == ConfigItem.eTypeId.Int16 || group == ConfigItem.eTypeId.Int32)
                {
                    // only [0-9], the "-" char, and backspace are allowed here
                    if ((Char.IsDigit(e.KeyChar) == false) && e.KeyChar != 8 && e.KeyChar != '-')
                        throw new Exception("Non-numeric characters are forbidden for type " + group.ToString());
                }
                else if (group == ConfigItem.eTypeId.UInt16 && attributes.presentHex == false)
                {
                    // only [0-9] and backspace are allowed here
                    if ((Char.IsDigit(e.KeyChar) == false) && e.KeyChar != 8)
                        throw new Exception("Non-numeric characters are forbidden for type " + group.ToString());
                }
                else if ((group == ConfigItem.eTypeId.Bitfield)
                    || (group == ConfigItem.eTypeId.UInt16 && attributes.presentHex == true)
                    || (group == ConfigItem.eTypeId.UInt32 && attributes.presentHex == true))
                {
                    // only [0-9], [a-f], [A-F], and backspace are allowed here
                    if ((Uri.IsHexDigit(e.KeyChar) == false) && e.KeyChar != 8)
                        throw new Exception("Non alpha-numeric characters are forbidden for type " + group.ToString());
                }
                else if (group == ConfigItem.eTypeId.AsciiString)
                {
                    //prevent control character being added (like pasting from the clipboard) - backspace for example
                    if (Char.IsControl(e.KeyChar) == false)
                    {   // apply more checks as defined by the configItem
                        ConfigItem.CfgItm_Str stringItem = typeIdentifier as ConfigItem.CfgItm_Str;
                        if (stringItem != null)
                        {
                            e.Handled = !stringItem.isInputValid(e.KeyChar.ToString());
                        }
                    }
                }
            }
            catch (Exception)
            {   // if any exceptions are thrown we need to catch them and not let them propagate up, we'll just terminate in this case
                // Setting KeyChar to 0 stops the key from being typed while keeping the exception
                // inside this handler.
                e.KeyChar = (char)0;
            }
        }

        /// <summary>
        /// Editing controls are reused between cells, so the handler is detached before it is
        /// attached again, and the filter runs once per keystroke.
        /// </summary>
        private void SGV_KeystrokeFiltering(object sender, DataGridViewEditingControlShowingEventArgs e)
        {   //fetch the event and pass it the KeyPress event function above (Control_KeyPress)
            e.Control.KeyPress -= new KeyPressEventHandler(Control_KeyPress);
            e.Control.KeyPress += new KeyPressEventHandler(Control_KeyPress);
        }

        /// <summary>
        /// Fills the placeholder row's cells when the user starts a new row. Tooltips are copied
        /// from the column, enums get their initialiser, text cells get "0", and checkboxes get
        /// false. The set is marked as changed. The index cell gets RowCount - 1, which is the new
        /// row's position.
        /// </summary>
        private void SGV_SetNewRowDefaults(object sender, DataGridViewRowEventArgs e)
        {
            foreach (DataGridViewCell cell in e.Row.Cells)
            {
                cell.ToolTipText = cell.OwningColumn.ToolTipText;
                if (cell is DataGridViewComboBoxCell)
                {
                    ConfigItem.CfgItm_Enum item = selectedNode.ItemArray.Columns[cell.OwningColumn.Name] as ConfigItem.CfgItm_Enum;
                    if (item != null)
                    {
                        ((DataGridViewComboBoxCell)cell).Value = item.getInitialiserValue();
                    }
                }
                if (cell is DataGridViewTextBoxCell)
                {
                    // Column 0 is the index column, so it gets the row position instead of the "0"
                    // placed in other text cells.
                    if (((DataGridViewTextBoxCell)cell).ColumnIndex == 0)
                        ((DataGridViewTextBoxCell)cell).Value = Convert.ToString(this.RowCount - 1);
                    else
                        ((DataGridViewTextBoxCell)cell).Value = Convert.ToString((ushort)0);
                }
                if (cell is DataGridViewCheckBoxCell)
                {
                    ((DataGridViewCheckBoxCell)cell).Value = Convert.ToBoolean(false);
                }
            }
            ConfigSet.isChanged = true;
        }

        /// <summary>
        /// Replaces each body cell's tooltip with its column's help text. Columns whose header
        /// starts with the literal below keep the tooltip the grid supplies.
        /// </summary>
        private void SGV_SetCellToolTipText(object sender, DataGridViewCellToolTipTextNeededEventArgs e)
        {   // if the event was not triggered by the index / left hand column then set a tool tip if the column has one
            // required as default cell values are coming back with generic tool tips stating the column heading, which will always be the same
            if (e.RowIndex > -1 && e.ColumnIndex > -1)
                if (!Columns[e.ColumnIndex].HeaderText.StartsWith("Audio Prompt Set"))
                    e.ToolTipText = Columns[e.ColumnIndex].ToolTipText;
        }

        /// <summary>
        /// For bitfield columns without presentHex, shows the text that GetBitsSetAsConCatString
        /// builds from the stored number, instead of the number. Hex bitfields keep their X4
        /// format.
        /// </summary>
        private void SGV_CellFormatBitFieldAsText(object sender, DataGridViewCellFormattingEventArgs e)
        {
            if (e != null)
            {
                if (e.Value != null)
                {
                    if (!e.Value.Equals("") && (e.Value != DBNull.Value))
                    {
                        string columnName = Columns[e.ColumnIndex].Name;
                        ConfigItem.CfgItm_BitField item = selectedNode.ItemArray.Columns[columnName] as ConfigItem.CfgItm_BitField;

                        if (item != null)
                        {
                            if (!item.GetAttributes().presentHex)
                            {
                                // The stored value passes through UInt16, so it must fit 0 to
                                // 65535.
                                e.Value = item.GetBitsSetAsConCatString(Convert.ToUInt16(e.Value));
                                e.FormattingApplied = true;
                            }
                        }
                    }
                }
            }
        }

        private void SGV_Validated(object sender, EventArgs e)
        {
        }

        private void SGV_RowValidated(object sender, DataGridViewCellEventArgs e)
        {
        }

        private void SGV_BindingComplete(object sender, DataGridViewBindingCompleteEventArgs e)
        {
        }

        /// <summary>
        /// Checks integer cells against the item's range before the value is committed. Text that
        /// does not parse cancels the commit. An out-of-range number writes the nearest limit to
        /// the bound data and also cancels the commit. For example, with range 0 to 100, typing 150
        /// stores 100.
        /// </summary>
        private void SGV_CellValidating(object sender, DataGridViewCellValidatingEventArgs e)
        {
            // e.g. 123 | 0x123 | -12 | etc
            // ignore negative values (like in column 0)
            if (e.RowIndex > -1 && e.ColumnIndex > 0)
            {
                ConfigItem.CfgItm_Base configItm = getConfigItemFromColumn(e.ColumnIndex);
                if (configItm != null && configItm.isInteger())
                {
                    ConfigItem.CfgItmAttr cfgAttr = configItm.GetAttributes();
                    long number;
                    long min = cfgAttr.range.GetMin();
                    long max = cfgAttr.range.GetMax();

                    // determine if parsing fails
                    bool parseSuccess;

                    if (cfgAttr.presentHex)
                    {
                        // HexNumber parses bare hex digits with optional surrounding white space
                        // and no 0x prefix. For example, "FF" gives 255.
                        parseSuccess = Int64.TryParse(e.FormattedValue.ToString(), System.Globalization.NumberStyles.HexNumber,
                            System.Globalization.CultureInfo.InvariantCulture, out number);
                    }
                    else
                    {
                        // The decimal parse uses the current culture.
                        parseSuccess = Int64.TryParse(e.FormattedValue.ToString(), out number);
                    }

                    if (!parseSuccess)
                    {   // if it fails, don't save the incorrect value
                        // Cancelling keeps the cell in edit mode and leaves the stored value
                        // unchanged.
                        e.Cancel = true;
                        return;
                    }

                    // check backing data set for range conditions
                    if (number < min)
                    {   // if value too small, reset to min
                        // The limit is written to the bound row directly, because the cancelled
                        // edit would otherwise leave the old value in place.
                        setBoundDataCellValue(e.RowIndex, e.ColumnIndex, min);
                        e.Cancel = true;
                        return;
                    }
                    if (number > max)
                    {   // if value too large, reset to max
                        setBoundDataCellValue(e.RowIndex, e.ColumnIndex, max);
                        e.Cancel = true;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the config item behind a grid column, or null when nothing is bound or the
        /// column lies past the table's columns. For example, grid column 3 gives table column 2.
        /// In a table with 5 columns, the Delete column at grid index 6 becomes 5, which is not
        /// below 5, so the result is null.
        /// </summary>
        private ConfigItem.CfgItm_Base getConfigItemFromColumn(int columnIndex)   // does not have access to index column
        {
            accountForRowIndexColumn(ref columnIndex);
            DataTable boundDataSet = getBoundData();

            if (boundDataSet == null)
            {
                return null;
            }
            // column access should be fine when we can retrieve the bound dataset
            if (columnIndex < boundDataSet.Columns.Count)
            {
                return boundDataSet.Columns[columnIndex] as ConfigItem.CfgItm_Base;
            }
            return null;
        }

        /// <summary>
        /// Writes a value by grid coordinates into the bound data, converting the column index to
        /// the table index first.
        /// </summary>
        private void setBoundDataCellValue(int rowIndex, int columnIndex, long value)   // no row index first column
        {
            accountForRowIndexColumn(ref columnIndex);
            // Through the grid row's own data, which for the placeholder row is not in the table yet.
            DataRowView rowView = Rows[rowIndex].DataBoundItem as DataRowView;
            // When the row has no DataRowView, the value goes to the table row with the same
            // index, which relies on grid and table order matching.
            if (rowView != null)
                rowView[columnIndex] = value;
            else
                getBoundData().Rows[rowIndex][columnIndex] = value;
        }

        /// <summary>
        /// Decrements the index by one, so that grid column N refers to table column N-1.
        /// </summary>
        private void accountForRowIndexColumn(ref int colIndex)     
        {   // because the first column is a row-index (i.e. does not represent underlying data)
            // decrement column index taking account of this
            Math.Max(--colIndex, 0);
        }

        /// <summary>
        /// Returns the DataTable behind the grid's BindingSource, or null when that source is not a
        /// DataTable.
        /// </summary>
        private DataTable getBoundData()
        {
            return (this.DataSource as BindingSource).DataSource as DataTable;
        }
    }
}
