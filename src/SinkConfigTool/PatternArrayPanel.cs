/*
 * Puts a node-address label above an SCT_SummaryGridView built from the given options, array node
 * and filter text, inside a scrolling panel that fills its parent. The panel counts as dirty only
 * while the grid's current cell is dirty.
 */
using System.Windows.Forms;

namespace SinkConfigTool
{
    public class PatternArrayPanel : TableLayoutPanel,IDirtyControl
    {
        SCT_SummaryGridView patternArray;

        /// <summary>
        /// This constructor leaves patternArray null, so getSGV and isDirty only work on panels
        /// built with the four-argument constructor.
        /// </summary>
        public PatternArrayPanel() { }

        public PatternArrayPanel(string nodeAddress, SCT_UserOptions userOptions, ArrayNode selectedArrayNode, string filterText)
        {
            this.Dock = DockStyle.Fill;
            this.AutoScroll = true;

            ConfigGroupLabel configGroupLabel = new ConfigGroupLabel(nodeAddress);
            Controls.Add(configGroupLabel, 1, 1);

            // Create Summary View
            patternArray = new SCT_SummaryGridView(userOptions, selectedArrayNode, filterText);
            Controls.Add(patternArray, 1, 2);
        }

        public SCT_SummaryGridView getSGV()
        {
            return patternArray;
        }

        public virtual bool isDirty()
        {
            return patternArray.IsCurrentCellDirty;
        }
    }
}
