/*
 * Browses a configuration set: a filter text box sits in a fixed top row and a tree of the node
 * dictionary fills the row below. Selecting a tree node clears the leaf pane and builds a panel
 * chosen by the node's Tag type, passing the filter text, the node's address and the user options.
 * Typing in the filter highlights matching nodes and items, then reselects the current node so the
 * leaf pane is rebuilt. ConfigSet.isValid greys the tree and sets the leaf pane's enabled state,
 * and nodes whose Enable control is off get a disabled, greyed panel.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Globalization;

namespace SinkConfigTool
{
    public class ConfigSetBrowserPanel : TableLayoutPanel, IConfigSetBrowser, IGuiConfigSetModified
    {
        #region data
        /// <summary>
        /// Handler signatures matching TreeView.AfterSelect and TextBox.TextChanged, used to pass
        /// this panel's private handlers into the nested controls.
        /// </summary>
        delegate void selectedNodeChangedListener(object sender, TreeViewEventArgs e);
        delegate void filterTextChangedListener(object sender, EventArgs e);

        private SCT_NodeDict configSet;
        private SCT_UserOptions UserOptions;
        private ILeafPaneControl LeafPane;
        private IDeviceConnectionInfo device;
        public const string CONFIGURATION_SET = "Configuration Set";
        private ConfigSetTreeView treeView;
        private ConfigSetFilter filter;
        /// <summary>
        /// Tree node background colours: FILTER_COLOUR marks names matching the filter,
        /// MODIFIED_COLOUR marks the selected node and its ancestors after a change.
        /// </summary>
        public static Color FILTER_COLOUR = Color.Yellow;
        public static Color MODIFIED_COLOUR = Color.MediumSpringGreen;
        #endregion
        #region functions
        public ConfigSetBrowserPanel(SCT_NodeDict ptrDict, SCT_UserOptions ptrUserOpts, ILeafPaneControl ptrLeafPane, 
            IDeviceConnectionInfo ptrDevice)
        {
            // Set member variables.
            configSet = ptrDict;
            UserOptions = ptrUserOpts;
            LeafPane = ptrLeafPane;
            device = ptrDevice;

            Dock = System.Windows.Forms.DockStyle.Fill;
            this.ColumnCount = 1;
            this.RowCount = 2;
     
            // Create filter panel.
            this.filter = new ConfigSetFilter(new filterTextChangedListener(this.configSetFilter_TextChanged));
            this.Controls.Add(this.filter, 0, 0);

            // Create tree view panel.
            this.treeView = new ConfigSetTreeView(new selectedNodeChangedListener(this.configSetTreeView_AfterSelect));
            this.Controls.Add(this.treeView, 0, 1);

            // Row 0 keeps a fixed 30-pixel height for the filter; row 1 takes all remaining height
            // for the tree.
            this.RowStyles.Add(new RowStyle(SizeType.Absolute, 30));
            this.RowStyles.Add(new RowStyle(SizeType.Percent, 100));

            // Nothing is selected on this first call, so only the root is selected and the leaf
            // pane shows the default root pane.
            this.treeView.populate(configSet);
        }
   
        /// <summary>
        /// This method may be used for testing purposes only.  It Selects the
        /// specified configuration group in the tree view as if it were
        /// manually-selected by the user.
        /// </summary>
        /// <param name="node">Name of node to select.</param>
        public void TEST_SelectConfigGroup(String node)
        {
            // Searches every tree level by node Name, which is the dictionary key, and runs the
            // selection handler on the first match; an unknown name does nothing.
            this.treeView.selectNode(node);
        }
        //---
        public void update(SCT_NodeDict ConfigSet)
        {
            this.configSet = ConfigSet;
            // Rebuilds the tree and reselects the previously selected node by name if it still
            // exists; otherwise the root stays selected.
            this.treeView.populate(this.configSet);
        }
        //---
        public bool isDirtyPatternArrayPresent()
        {
            // True only when the leaf pane holds a CompositeNodePanel or PatternArrayPanel that
            // reports itself dirty; no panel or any other panel type gives false.
            bool isPAdirty = false;
            System.Windows.Forms.Control childControl = this.LeafPane.getPanel();
            if (childControl is CompositeNodePanel)
            {
                isPAdirty = (childControl as CompositeNodePanel).isDirty();
            }
            else if (childControl is PatternArrayPanel)
            {
                isPAdirty = (childControl as PatternArrayPanel).isDirty();
            }
            return isPAdirty;
        }
        //---
        public void redrawLeafPane()
        {
            TreeNode source = this.treeView.SelectedNode;
            // Clearing the selection first makes assigning the same node back a real change, so
            // AfterSelect fires and the leaf pane is rebuilt with the current filter and options.
            this.treeView.SelectedNode = null;
            this.treeView.SelectedNode = source;
        }
        //---
        public void toggleHelpDisplay()
        {
            this.UserOptions.ToggleHelp();
            // The toggled help setting only shows once the leaf pane is rebuilt from the updated
            // user options.
            this.redrawLeafPane(); 
        }
        //---
        public void markParentConfigGroupModified()
        {
            TreeNode currentNode = this.treeView.SelectedNode;
            // Walks from the selected node up to the root, so the whole path is coloured; with
            // nothing selected nothing happens.
            while (currentNode != null)
            {
                currentNode.BackColor = ConfigSetBrowserPanel.MODIFIED_COLOUR;
                currentNode = currentNode.Parent;
            }
        }
        //---
        private void configSetTreeView_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // populate and selectNode call OnAfterSelect directly without changing the selection,
            // so the handler sets SelectedNode itself before the getters below read it.
            this.LeafPane.clear();
            this.treeView.SelectedNode = e.Node;

            // Checked before ArrayNode, so a node matching both gets a composite panel; the
            // composite node is also cast to ArrayNode, which throws if it is not one.
            CompositeNode compositeNode = this.getSelectedConfigGroup() as CompositeNode;
            if (compositeNode != null)
            {
                CompositeNodePanel compositePanel;
                if (compositeNode is VPromptsNode)
                {
                    compositePanel = new VoicePromptsPanel(this.UserOptions, compositeNode.Items, this.filter.getFilterText(),
                        this.getSelectedConfigGroupAddress(), (ArrayNode)compositeNode, this.device);
                }
                else
                {
                    compositePanel = new AovDataPanel(this.UserOptions, compositeNode.Items, this.filter.getFilterText(),
                        this.getSelectedConfigGroupAddress(), (ArrayNode)compositeNode, this.device);
                }
                // Disabling acts on the new panel itself, while putPanel sets the enabled state of
                // the containing pane from ConfigSet.isValid.
                this.disableLeafPaneHelper(compositeNode, compositePanel);
                this.LeafPane.putPanel(compositePanel);
                compositePanel.event_Map.RefreshView();
                compositePanel.AutoScroll = true;
                return;
            }

            ArrayNode arrayNode = this.getSelectedConfigGroup() as ArrayNode;
            if (arrayNode != null)
            {
                PatternArrayPanel patternPanel = new PatternArrayPanel(this.getSelectedConfigGroupAddress(), this.UserOptions,
                    arrayNode, this.filter.getFilterText());
                this.LeafPane.putPanel(patternPanel);
                // Here the panel is placed first, and only its summary grid is disabled,
                // refiltered and refreshed.
                SCT_SummaryGridView summaryGrid = patternPanel.getSGV();
                this.disableLeafPaneHelper(arrayNode, summaryGrid);
                summaryGrid.RefilterColumns();
                summaryGrid.RefreshView();
                return;
            }

            // Any other BaseNode gets the flow view, and the return skips the root-pane check.
            BaseNode baseNode = this.getSelectedConfigGroup();
            if (baseNode != null)
            {
                // Only the flow view gets the enable message, which is null unless the node's
                // Enable control is off, along with this browser itself.
                SCT_BasicFlowView flowView = new SCT_BasicFlowView(this, this.UserOptions, baseNode.Items, this.filter.getFilterText(),
                    this.getSelectedConfigGroupEnableInfo(), this.getSelectedConfigGroupAddress());
                this.disableLeafPaneHelper(baseNode, flowView);
                this.LeafPane.putPanel(flowView);
                flowView.AutoScroll = true;
                return;
            }

            // Reached only when the selected node's Tag is not a BaseNode; the root gets the
            // default pane, and any other such node leaves the pane empty.
            if (this.treeView.SelectedNode.Text.Equals(CONFIGURATION_SET))
            {
                this.LeafPane.putPanel(this.createDefaultLeafPane());
            }
        }
        //---
        private void configSetFilter_TextChanged(object sender, EventArgs e)
        {
            // Runs on every text change: highlights the tree, rebuilds the leaf pane with the new
            // filter, and collapses back to the root's children once the filter is empty.
            String activeFilter = this.filter.getFilterText();
            this.treeView.filter(activeFilter);
            this.redrawLeafPane();
            if (String.IsNullOrEmpty(activeFilter))
            {
                this.treeView.collapseToConfigSetRoot();
            }
        }
        //---
        private BaseNode getSelectedConfigGroup()
        {
            // Null when the node's Tag is not a BaseNode, which holds for the root created by
            // populate.
            return this.treeView.SelectedNode.Tag as BaseNode;
        }
        //---
        private ConfigItem.CfgItemTable getSelectedConfigItems()
        {
            return this.getSelectedConfigGroup().Items;
        }
        //---
        private String getSelectedConfigGroupAddress()
        {
            // Builds the path from the selected node upward; for a chain Configuration Set, Audio,
            // Mixer it gives "Configuration Set > Audio > Mixer".
            TreeNode node = this.treeView.SelectedNode;
            String address = node.Text;
            while (node.Parent != null)
            {
                node = node.Parent;
                address = node.Text + " > " + address;
            }
            return address;
        }
        //---
        private String getSelectedConfigGroupEnableInfo()
        {
            String enableInfo = null;
            BaseNode node = this.treeView.SelectedNode.Tag as BaseNode;
            // Gives a message naming the enabling control only when the node has an Enable control
            // and the node dictionary reports it disabled; otherwise null.
            if ((node != null) && (node.Enable != null) && !this.configSet.isEnabled(node))
            {
                enableInfo = "The following Configuration Items are enabled by the \"" + node.Enable.GetConfigItemId() +
                    "\" control in the parent node.";
            }
            return enableInfo;
        }
        //---
        private void disableLeafPaneHelper(BaseNode selectedNode, System.Windows.Forms.Control leafPane)
        {
            // Same condition as the enable message; a disabled pane also gets grey text.
            if ((selectedNode.Enable != null) && !this.configSet.isEnabled(selectedNode))
            {
                leafPane.Enabled = false;
                leafPane.ForeColor = SystemColors.GrayText;
            }
        }
        //---
        private FlowLayoutPanel createDefaultLeafPane()
        {
            FlowLayoutPanel defaultPane = new FlowLayoutPanel();
            defaultPane.Dock = System.Windows.Forms.DockStyle.Fill;
            defaultPane.FlowDirection = FlowDirection.TopDown;
            // Shows the root's address label above a hint to pick a sub-node.
            defaultPane.Controls.Add(new ConfigGroupLabel(this.getSelectedConfigGroupAddress()));

            Label hintLabel = new Label();
            hintLabel.Text = "Please select a sub-node to see Configuration Items.";
            hintLabel.TextAlign = ContentAlignment.BottomLeft;
            hintLabel.AutoSize = true;
            hintLabel.ForeColor = Color.DarkSlateGray;
            hintLabel.Margin = new System.Windows.Forms.Padding(30, 10, 0, 5);
            defaultPane.Controls.Add(hintLabel);
            return defaultPane;
        }
        //---
        private class ConfigSetTreeView : System.Windows.Forms.TreeView
        {
            public ConfigSetTreeView(selectedNodeChangedListener nodeChangedListener)
            {
                // Both Anchor and Dock are set; Dock Fill decides the layout inside the table
                // cell.
                this.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom |
                    System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
                this.Dock = System.Windows.Forms.DockStyle.Fill;

                MenuItem collapseAllMenuItem = new MenuItem("Collapse All");
                MenuItem expandAllMenuItem = new MenuItem("Expand All");

                collapseAllMenuItem.Click += new System.EventHandler(this.collapseToConfigSetRoot);
                expandAllMenuItem.Click += new System.EventHandler(this.expandAll);

                ContextMenu collapseExpandMenu = new ContextMenu();
                collapseExpandMenu.MenuItems.Add(collapseAllMenuItem);
                collapseExpandMenu.MenuItems.Add(expandAllMenuItem);
                this.ContextMenu = collapseExpandMenu;

                // Selection changes reach the browser's handler through the passed delegate.
                this.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(nodeChangedListener.Invoke);
                // Greys the text if the shared ConfigSet.isValid is false at construction;
                // populate repeats this check.
                this.indicateConfigSetValidity();
            }
            public void selectNode(string nodeName)
            {
                TreeNode[] match = this.Nodes.Find(nodeName, true);
                if ((match != null) && (match.Length > 0))
                {
                    OnAfterSelect(new TreeViewEventArgs(match[0]));
                }
            }
            #region Populate
            public void populate(SCT_NodeDict configSet)
            {
                // BeginUpdate and EndUpdate keep the tree from redrawing while every node is
                // rebuilt.
                this.BeginUpdate();
                String selection = null;

                // The selection is remembered by Name, because Clear drops every TreeNode object.
                if (this.SelectedNode != null)
                {
                    selection = this.SelectedNode.Name;
                }
                this.Nodes.Clear();
                this.Nodes.Add(CONFIGURATION_SET);

                TreeNode rootNode = this.Nodes[0];
                rootNode.Name = CONFIGURATION_SET;
                this.bindToConfigSet(rootNode, configSet);
                rootNode.NodeFont = new Font(this.Font, FontStyle.Underline);
                rootNode.Expand();

                // Selecting the root first means a saved name that no longer exists leaves the
                // root selected with its default pane.
                OnAfterSelect(new TreeViewEventArgs(rootNode));
                if (selection != null)
                {
                    this.selectNode(selection);
                }
                indicateConfigSetValidity();
                this.EndUpdate();
            }
            private void indicateConfigSetValidity()
            {
                this.ForeColor = ConfigSet.isValid ? SystemColors.ControlText : SystemColors.GrayText;
            }
            private void bindToConfigSet(TreeNode parentTreeNode, SCT_NodeDict cfgSet)
            {
                foreach (KeyValuePair<string, BaseNode> node in cfgSet)
                {
                    // Name and Tag are both set so selectNode can find the node by key and the
                    // browser can read its BaseNode.
                    TreeNode n = parentTreeNode.Nodes.Add(node.Key);
                    n.Name = node.Key;
                    n.Tag = node.Value;
                    // Expert nodes are added and then removed, so they and their subtrees never
                    // appear; any other node with child nodes is bound recursively.
                    if (node.Value is ExpertNode)
                    {
                        n.Remove();
                    }
                    else if (node.Value.Nodes != null)
                    {
                        this.bindToConfigSet(n, node.Value.Nodes);
                    }
                }
            }
            private String getConfigSetAddress(TreeNode node)
            {
                String address = node.Text;
                while (node.Parent != null)
                {
                    node = node.Parent;
                    address = node.Text + " > " + address;
                }
                return address;
            }
            #endregion
            #region Filter
            public void filter(String activeFilter)
            {
                foreach (TreeNode treeNode in this.Nodes)
                {
                    // Only top-level nodes are reset and collapsed here; the root itself is never
                    // matched against the filter, only its descendants.
                    treeNode.BackColor = Color.Empty;
                    treeNode.Collapse();
                    this.filter(treeNode, activeFilter);
                }
            }
            private void filter(TreeNode treeNode, String activeFilter)
            {
                foreach (TreeNode child in treeNode.Nodes)
                {
                    CompareInfo compare = CultureInfo.InvariantCulture.CompareInfo;
                    // Case-insensitive substring match under the invariant culture; an empty
                    // filter matches nothing, so clearing it removes every highlight. For example,
                    // "mic" matches a node named "Mic Gain".
                    bool isMatch = !String.IsNullOrEmpty(activeFilter) &&
                        (compare.IndexOf(child.Text, activeFilter, CompareOptions.IgnoreCase) >= 0);
                    if (isMatch)
                    {
                        child.BackColor = FILTER_COLOUR;
                    }
                    else
                    {
                        // Every child's background is set on each pass, which replaces any
                        // MODIFIED_COLOUR marking before highlightConfigGroup runs.
                        child.BackColor = Color.Empty;
                    }

                    // The node's Items, and for an ArrayNode also its ItemArray, are each given
                    // the filter and the tree node to highlight.
                    BaseNode b_node = child.Tag as BaseNode;
                    if (b_node != null)
                    {
                        ConfigItem.CfgItemTable items = b_node.Items;
                        if (items != null)
                        {
                            items.highlightConfigGroup(activeFilter, child);
                        }
                        ArrayNode a_node = child.Tag as ArrayNode;
                        if (a_node != null)
                        {
                            items = a_node.ItemArray;
                            if (items != null)
                            {
                                items.highlightConfigGroup(activeFilter, child);
                            }
                        }
                    }

                    // Recurses into every child whether or not it matched, so the whole subtree is
                    // processed.
                    this.filter(child, activeFilter);
                }
            }
            #endregion
            #region collapse/expand TreeView functions
            private void expandAll(System.Object sender, System.EventArgs e)
            {
                this.ExpandAll();
            }
            private void collapseToConfigSetRoot(System.Object sender, System.EventArgs e)
            {
                this.collapseToConfigSetRoot();
            }
            public void collapseToConfigSetRoot()
            {
                this.CollapseAll();
                // Needs a populated tree: Nodes[0] is the root added by populate and is kept
                // expanded.
                this.Nodes[0].Expand();
            }
            #endregion
        }
        //---
        private class ConfigSetFilter : TableLayoutPanel
        {
            /// <summary>
            /// Its text is the filter string the browser reads for both tree highlighting and new
            /// leaf panels.
            /// </summary>
            private TextBox filterText;

            public ConfigSetFilter(filterTextChangedListener filterChangedListener)
            {
                this.ColumnCount = 2;
                this.RowCount = 1;

                Label filterLabel = new Label();
                filterLabel.Text = "Filter:";
                filterLabel.AutoSize = true;
                filterLabel.Margin = new System.Windows.Forms.Padding(5, 6, 5, 5);
                filterLabel.Dock = System.Windows.Forms.DockStyle.Left;
                filterLabel.Anchor = AnchorStyles.Bottom | AnchorStyles.Top;
                this.Controls.Add(filterLabel, 0, 0);

                this.filterText = new TextBox();
                this.filterText.Anchor = AnchorStyles.Left | AnchorStyles.Right;
                this.filterText.Dock = DockStyle.Fill;
                this.Controls.Add(this.filterText, 1, 0);

                // Fires on every keystroke, so filtering and the leaf-pane rebuild run once per
                // change.
                this.filterText.TextChanged += new System.EventHandler(filterChangedListener.Invoke);
                this.Dock = System.Windows.Forms.DockStyle.Fill;
            }
            public string getFilterText()
            {
                return this.filterText.Text;
            }
        }
        #endregion
    }
}
