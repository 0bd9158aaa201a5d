/*
 * Checks editing through the window's controls: flow-view editors for single items, the summary
 * grid for array nodes, number parsing and range limits, and the browser's filter, change tracking
 * and help. Each test connects the sample device in configurable mode and changes a control or a
 * data row. It then checks the matching ConfigItem or ArrayNode row and, where writing is
 * involved, the values read back from the device.
 */
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using SinkConfigTool;
using Xunit;

namespace SinkConfigTool.Tests
{
    /// <summary>
    /// In the window collection, so no other window test runs alongside.
    /// </summary>
    [Collection("window")]
    public class EditingTests
    {
        [Fact]
        public void FlowViewEditorsSetTheItemsAndTheEnablerGatesItsGroup()
        {
            new SampleDevice();
            using (var window = new TestWindow())
            {
                window.ConnectSample(configurable: true);
                window.Select("General");
                // Each control is set as a user would set it, and the item behind it must follow.
                window.Find<ComboBox>("Input Mode").Text = "Bluetooth";
                CheckedListBox features = window.Find<CheckedListBox>("Features");
                features.SelectedIndex = 1;
                features.SetItemChecked(1, true);
                TestWindow.All<CheckBox>(window).Single(box => box.Text == "Tones Enabled").Checked = false;

                // Bluetooth is stored as enum value 3, and the bit field must hold 7 once entry 1
                // is checked.
                Assert.Equal((ushort)3, ((ConfigItem.CfgItm_Enum)window.Item("Input Mode")).getValue());
                Assert.Equal((ushort)7, ((ConfigItem.CfgItm_BitField)window.Item("Features")).getValue());
                Assert.False(((ConfigItem.CfgItm_Gen<bool>)window.Item("Tones Enabled")).getValue());
                window.Select("Tone Settings");
                // Clearing Tones Enabled must disable the editors in the Tone Settings group.
                Assert.False(window.Find<NumericUpDown>("Volume Trim").Enabled);
                Assert.Empty(window.Reports);
            }
        }

        [Fact]
        public void PatternArrayRowsAreInsertedAndDeleted()
        {
            new SampleDevice();
            using (var window = new TestWindow())
            {
                window.ConnectSample(configurable: true);
                window.Select("Events");
                SCT_SummaryGridView grid = TestWindow.All<SCT_SummaryGridView>(window).Single();
                var events = (ArrayNode)window.ConfigSet.getNodeData()["Events"];
                // OnCellContentClick is protected, so it is invoked through reflection to act as a
                // click on a button cell.
                MethodInfo click = typeof(DataGridView).GetMethod("OnCellContentClick", BindingFlags.NonPublic | BindingFlags.Instance);

                // Insert on row 0 takes two rows to three. Two deletes on row 0 then leave one
                // row, whose event is 0x103.
                click.Invoke(grid, new object[] { new DataGridViewCellEventArgs(grid.Columns["Insert"].Index, 0) });
                Assert.Equal(3, events.ItemArray.Rows.Count);
                click.Invoke(grid, new object[] { new DataGridViewCellEventArgs(grid.Columns["Delete"].Index, 0) });
                click.Invoke(grid, new object[] { new DataGridViewCellEventArgs(grid.Columns["Delete"].Index, 0) });
                Assert.Equal(1, events.ItemArray.Rows.Count);
                Assert.Equal(0x103, System.Convert.ToInt32(events.ItemArray.Rows[0]["Event"]));

                // A row added with only its event set can't be written; the other groups still are.
                System.Data.DataRow added = events.ItemArray.NewRow();
                // Only Event is set, so the row's other columns stay empty.
                added["Event"] = 0x102;
                events.ItemArray.Rows.Add(added);
                ((ConfigItem.CfgItm_Gen<bool>)window.Item("Tones Enabled")).setValue(false);
                Assert.True(window.writeDevice());
                Assert.True(window.readDevice());
                Assert.False(((ConfigItem.CfgItm_Gen<bool>)window.Item("Tones Enabled")).getValue());
                events = (ArrayNode)window.ConfigSet.getNodeData()["Events"];

                // A second write and read leave Events at one row, so the incomplete row never
                // reaches the device.
                Assert.True(window.writeDevice());
                Assert.True(window.readDevice());
                Assert.Equal(1, ((ArrayNode)window.ConfigSet.getNodeData()["Events"]).ItemArray.Rows.Count);
                Assert.Empty(window.Reports);
            }
        }

        /// <summary>
        /// Types the text into the grid's cell as a user does, and leaves the cell.
        /// </summary>
        private static void typeIntoCell(SCT_SummaryGridView grid, string column, int row, string text)
        {
            // BeginEdit(true) selects the cell's text, and EndEdit commits it through the grid's
            // own parsing. The cell value is therefore whatever the grid made of the text.
            grid.CurrentCell = grid[column, row];
            grid.BeginEdit(true);
            grid.EditingControl.Text = text;
            grid.EndEdit();
        }

        [Fact]
        public void NumbersEnteredAreParsedAndKeptInTheirRange()
        {
            var device = new SampleDevice();
            // Default Volume's maximum is widened to 40000 and Event Volume gets a maximum of 100,
            // so both the editor limit and clamping can be checked.
            device.Xml = device.Xml
                .Replace("Range=\"Min=0, Max=150\"", "Range=\"Min=0, Max=40000\"")
                .Replace("Desc=\"Volume of the event's tone.\"", "Desc=\"Volume of the event's tone.\" Range=\"Min=0, Max=100\"");
            using (var window = new TestWindow())
            {
                window.ConnectSample(configurable: true);
                window.Select("Tone Settings");
                Assert.Equal(40000, window.Find<NumericUpDown>("Default Volume").Maximum);

                window.Select("Tones");
                SCT_SummaryGridView grid = TestWindow.All<SCT_SummaryGridView>(window).Single();
                // The Tones group is shown only as a grid, with no flow view.
                Assert.Empty(TestWindow.All<SCT_BasicFlowView>(window));
                // 3000000000 is above int's maximum, so it must be stored as a uint.
                typeIntoCell(grid, "Tone Duration", 0, "3000000000");
                Assert.Equal(3000000000u, ((ArrayNode)window.ConfigSet.getNodeData()["Tones"]).ItemArray.Rows[0]["Tone Duration"]);

                window.Select("Events");
                grid = TestWindow.All<SCT_SummaryGridView>(window).Single();
                var events = (ArrayNode)window.ConfigSet.getNodeData()["Events"];
                // 150 is above the new maximum of 100, so 100 is stored.
                typeIntoCell(grid, "Event Volume", 0, "150");
                Assert.Equal(100, System.Convert.ToInt32(events.ItemArray.Rows[0]["Event Volume"]));
                Assert.Empty(window.Reports);
            }
        }

        [Fact]
        public void FilterTrackChangesAndHelpChangeWhatTheBrowserShows()
        {
            new SampleDevice();
            using (var window = new TestWindow())
            {
                window.ConnectSample(configurable: true);
                TreeView tree = window.Browser.Controls.OfType<TreeView>().Single();
                // Typing into the browser's filter box gives FILTER_COLOUR to Tone Settings, which
                // holds Volume Trim; Tones has no match and stays uncoloured.
                window.Browser.Controls.OfType<TableLayoutPanel>().Single().Controls.OfType<TextBox>().Single().Text = "trim";
                Assert.Equal(ConfigSetBrowserPanel.FILTER_COLOUR, tree.Nodes.Find("Tone Settings", true).Single().BackColor);
                Assert.Equal(Color.Empty, tree.Nodes.Find("Tones", true).Single().BackColor);

                window.toggleTrackChanges();
                window.Select("Tone Settings");
                NumericUpDown trim = window.Find<NumericUpDown>("Volume Trim");
                // With tracking on, the changed editor and the General node must both take
                // MODIFIED_COLOUR.
                trim.Value = -1;
                Assert.Equal(ConfigSetBrowserPanel.MODIFIED_COLOUR, trim.BackColor);
                Assert.Equal(ConfigSetBrowserPanel.MODIFIED_COLOUR, tree.Nodes.Find("General", true).Single().BackColor);

                // Help counts as shown when any label carries Volume Trim's help text.
                System.Func<bool> helpShown = () => TestWindow.All<Label>(window).Any(l => l.Text == "Trim applied to every tone, in dB.");
                Assert.True(helpShown());
                // Toggling help off must remove that label's text from the window.
                window.toggleHelp();
                Assert.False(helpShown());
            }
        }
    }
}
