using System;
using System.Collections.Generic;

namespace SinkConfigTool
{
    /// <summary>
    /// Class that describes possible control on node access based on values of config items
    /// Item with id 'ConfigItemId' can enable the node only if this item has value'ValueToEnable'
    /// </summary>
    public class EnableControl
    {
        public EnableControl()
        {
            valToEnable = 0;
            configItemId = "";
        }

        public EnableControl(ushort val, string enablerId)
        {
            valToEnable = val;
            configItemId = enablerId;
        }


        public ushort GetEnableVal()
        {
            return valToEnable;
        }

        public string GetConfigItemId()
        {
            return configItemId;
        }

        /// <summary>
        /// CfgPatch-esque output helper
        /// </summary>
        /// <returns>String that fully describes current object</returns>
        public string Value()
        {
            return "ValueToEnable=" + valToEnable + ",ConfigItemId=" + configItemId;
        }

        private ushort valToEnable;
        private string configItemId;
    }

    /// <summary>
    /// Basic node is a base node class that defines common interface to all
    /// config sets nodes in the application
    /// </summary>
    public class BaseNode
    {
        public ConfigItem.CfgItemTable Items;       // Table of configuration items this node owns
        public SCT_NodeDict Nodes;                  // Dictionary of sub nodes that current node owns
        public EnableControl Enable;                        // Enable control object in case there is a dependency on value of some other item

        protected string nodeAddress;
        public static string nodeType = "Basic";
        
        /// <summary>
        /// Property to define which type of node this is
        /// </summary>
        public virtual string Type { get { return nodeType; } }

        /// <summary>
        /// Basic constructor
        /// </summary>
        public BaseNode()
        {
            Items = null;
            Nodes = null;
            Enable = null;
        }


        /// <summary>
        /// Parametrised constructor that associates Items table and Nodes dictionary with current node
        /// </summary>
        /// <param name="items"></param>
        /// <param name="nodes"></param>
        public BaseNode(ConfigItem.CfgItemTable items, SCT_NodeDict nodes)
            :this()
        {
            this.Items  = items;
            this.Nodes = nodes;
        }

        /// <summary>
        /// Imports value of node's Items from packed bin
        /// </summary>
        /// <param name="packedBin">source bin to import from</param>
        public virtual void Import(SCT_PackedBin packedBin)
        {
            if (Items != null)
            {
                // Items are kept as table columns, each one a config item.
                foreach (ConfigItem.CfgItm_Base item in Items.Columns)
                {
                    try
                    {
                        item.setValue(packedBin);
                    }
                    catch (ConfigItemNotPresentException e)
                    {
                        string paramTag = "'" + getNodeAddress() + " > " + item.Name + "'";
                        ErrorCollector.Report(ErrorCollector.Severity.DIAGNOSTIC, ErrorCollector.Channel.CONFIG_SET,
                            "Error during import of:\n\t" + paramTag + "\n" + e.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Exports value of node's Items to given packed bin
        /// </summary>
        /// <param name="packedBin">bin to export to</param>
        public virtual void Export(IPackedBinInsert packedBin)
        {
            if (Items != null)
            {
                foreach (ConfigItem.CfgItm_Base item in Items.Columns)
                {
                    item.getValue(ref packedBin);
                }
            }
        }

        /// <summary>
        /// Exports value of node's Items to given XML writer
        /// </summary>
        /// <param name="writer">Writer to export to</param>
        public virtual void Export(SCT_XmlWriter writer)
        {
            if (Items != null)
            {
                foreach (ConfigItem.CfgItm_Base item in Items.Columns)
                {
                    writer.writeItem(item);
                }
            }
        }

        /// <summary>
        /// Attempt to find and return the configuration item of this node
        /// </summary>
        /// <param name="Id">Name of the config item to return</param>
        /// <returns>ConfigItem value if found. Null otherwise</returns>
        public virtual ConfigItem.CfgItm_Base TryGetConfigItem(string Id)
        {
            ConfigItem.CfgItm_Base ret = null;

            // Returns null when the node has no item table or no item with that id.
            if (Items != null && Items.Columns.Contains(Id))
            {
                ret = Items.Columns[Id] as ConfigItem.CfgItm_Base;
            }

            return ret;
        }

        public void setNodeAddress(string input)
        {
            nodeAddress = input;
        }
        public string getNodeAddress()
        {
            return nodeAddress;
        }
        /// <summary>
        /// Assigns EnableControl to the node
        /// </summary>
        /// <param name="id">Value of the CfgItm this is dependent on if it is to be modified.</param>
        /// <param name="enablerId">Id of the CfgItm this is dependent on if it is to be modified.</param>
        public void SetEnabler(ushort id, string enablerId)
        {
            Enable = new EnableControl(id, enablerId);
        }

        /// <summary>
        /// Getter for EnableControl
        /// </summary>
        /// <returns>Enabler of this node</returns>
        public EnableControl GetEnabler()
        {
            return Enable;
        }
    }

    /// <summary>
    /// Basic node with support for Expert mode
    /// </summary>
    public class ExpertNode : BaseNode
    {
        public bool Visible;
        /// <summary>
        /// Static field that hides BaseNode.nodeType; the override of Type is what makes an
        /// ExpertNode report "Expert".
        /// </summary>
        public static string nodeType = "Expert";

        public override string Type { get { return nodeType; } }
        public ExpertNode()
        {
            // Expert nodes start out hidden.
            Visible = false;
        }
    }
}
