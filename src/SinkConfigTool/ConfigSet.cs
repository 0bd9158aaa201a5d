/*
 * Holds a configuration set and the GUI glue around it. SCT_XmlConfigSet keeps a node dictionary,
 * its module structure, a hash and the XML text. mergeIn rejects an incompatible incoming set,
 * then exports both node dictionaries to packed binaries, merges them and imports the result;
 * assign overwrites values from a defaults reader. ConfigSet carries two static flags shared
 * across the GUI. LeafPaneAbstractor lets the browser place one panel into a splitter pane whose
 * enabled state follows ConfigSet.isValid.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SinkConfigTool
{
    //---------------------------
    /// <summary>
    /// This class holds a configuration set read from XML together with its
    /// module structure and hash.
    /// </summary>
    public class SCT_XmlConfigSet : IConfigSet
    {
        #region data
        private SCT_NodeDict nodes;
        private ConfigItem.ModuleStructure modStruct;
        private string hash;
        private string xml;
        #endregion
        #region functions
        /// <summary>
        /// Leaves every field null, so the getters return null, and isCompatibleTo, mergeIn, assign
        /// and getXmlStream need fields set by another constructor.
        /// </summary>
        public SCT_XmlConfigSet()
        {
        }
        //---
        public SCT_XmlConfigSet(ConfigItem.ModuleStructure inModStruct, SCT_NodeDict inNodes)
        {
            nodes = inNodes;
            modStruct = inModStruct;
        }
        //---
        public SCT_XmlConfigSet(ConfigItem.ModuleStructure inModStruct, SCT_NodeDict inNodes, string configSetHash, Stream xmlStream)
            : this(inModStruct, inNodes)
        {
            hash = configSetHash;
            // Reads the whole stream to its end as text; the text is kept so getXmlStream can hand
            // out a fresh stream on each call.
            xml = new StreamReader(xmlStream).ReadToEnd();
        }
        //---
        public bool isCompatibleTo(IConfigSet compareTo)
        {
            return modStruct.isCompatibleTo(compareTo.getModStruct());
        }
        //---
        public SCT_NodeDict getNodeData()
        {
            return nodes;
        }
        //---
        public ConfigItem.ModuleStructure getModStruct()
        {
            return modStruct;
        }
        //---
        public string getHash()
        {
            return hash;
        }
        //---
        public Stream getXmlStream()
        {
            // UTF-8, as the text was read, so every character is kept.
            BufferedStream xmlStream = new BufferedStream(new MemoryStream());
            byte[] xmlBytes = Encoding.UTF8.GetBytes(xml);
            xmlStream.Write(xmlBytes, 0, xmlBytes.Length);
            // Rewinds so the caller reads from the first byte; without it, reads would start at
            // the end and return nothing.
            xmlStream.Seek(0, SeekOrigin.Begin);
            return xmlStream;
        }
        //---
        public void mergeIn(IConfigSet configSetToMergeIn)
        {
            // Any result other than the enum's default value is turned into an
            // IncompatibleConfigSetException; a difference not listed below gives an empty
            // message.
            ConfigItem.ModuleStructure.ModDiff difference = modStruct.CompatibilityTo(configSetToMergeIn.getModStruct());
            if (difference != default(ConfigItem.ModuleStructure.ModDiff))
            {
                string message = "";
                switch (difference)
                {
                    case ConfigItem.ModuleStructure.ModDiff.DiffHardwareVariant:
                        message = "Configuration Set hardware variants are incompatible.\nHardware variant of loaded Configuration Set data is: " +
                                  modStruct.HwVariant + "\nHardware variant of selected file is: " + configSetToMergeIn.getModStruct().HwVariant;
                        break;
                    case ConfigItem.ModuleStructure.ModDiff.DiffSoftwareVariant:
                        message = "Configuration Set software variants are incompatible.\nSoftware Variant of loaded Configuration Set is: " +
                                  modStruct.SwVariant + "\nSoftware variant of selected file is: " + configSetToMergeIn.getModStruct().SwVariant;
                        break;
                    case ConfigItem.ModuleStructure.ModDiff.DiffNoCommonModules:
                        message = "The selected file doesn't contain any Configuration Modules that are also in the loaded Configuration Set.";
                        break;
                    case ConfigItem.ModuleStructure.ModDiff.DiffModuleHashes:
                        message = "At least one Configuration Module has an incompatible structure in the selected file.\nFirst (or only) module that differs: " +
                                  modStruct.DifferingModule;
                        break;
                }
                throw new ConfigItem.IncompatibleConfigSetException(message);
            }

            // Values are merged only when Export returns false for the loaded nodes and then for
            // the incoming nodes; otherwise the method returns without changing anything.
            SCT_PackedBin mergedValues = new SCT_PackedBin();
            if (!nodes.Export(mergedValues))
            {
                SCT_NodeDict incomingNodes = configSetToMergeIn.getNodeData();
                SCT_PackedBin incomingValues = new SCT_PackedBin();
                if (!incomingNodes.Export(incomingValues))
                {
                    // The map comes from the incoming module structure compared against the loaded
                    // one and is handed to Merge with the incoming values; the merged result is
                    // then imported back into the loaded nodes, so this set changes in place.
                    SortedDictionary<ushort, ushort> blockIdMap = configSetToMergeIn.getModStruct().GetBlockIdMap(modStruct);
                    mergedValues.Merge(incomingValues, blockIdMap);
                    nodes.Import(mergedValues);
                }
            }
        }
        //---
        public void assign(IDefaultValues defaultsReader)
        {
            // Replaces the hash with the reader's and imports its default values over the current
            // nodes; modStruct is left as it was.
            hash = defaultsReader.getHash();
            nodes.Import(defaultsReader.getDefaultValues());
        }
        #endregion
    }
    //---------------------------
    /// <summary>
    /// This class encapsulates the known data the GUI has stored on the XML configuration set 
    /// </summary>
    public class ConfigSet
    {
        #region data
        /// <summary>
        /// Static, so one value is shared across the whole GUI: isValid decides the tree's text
        /// colour and whether a leaf pane is enabled.
        /// </summary>
        public static bool isChanged;
        public static bool isValid;
        #endregion
    }
    //---------------------------
    /// <summary>
    /// This class allows the configuration set browser to embed output panels
    /// without caring how the output panels get embedded.
    /// </summary>
    public class LeafPaneAbstractor : ILeafPaneControl
    {
        #region data
        private System.Windows.Forms.SplitterPanel theLeafPane;
        #endregion
        #region functions
        public LeafPaneAbstractor(System.Windows.Forms.SplitterPanel container_panel)
        {
            theLeafPane = container_panel;
        }
        //---
        public bool hasPanel()
        {
            // True only when the pane's first control is a Panel; an empty pane or another control
            // type gives false, and getPanel then returns null.
            return ((theLeafPane.Controls.Count != 0) && (theLeafPane.Controls[0] is System.Windows.Forms.Panel));
        }
        //---
        public void putPanel(System.Windows.Forms.Panel control)
        {
            // Adds without clearing, so callers clear first, as the browser's AfterSelect handler
            // does; each call enables or disables the pane from ConfigSet.isValid.
            theLeafPane.Controls.Add(control);
            theLeafPane.Enabled = ConfigSet.isValid;
        }
        //---
        public System.Windows.Forms.Panel getPanel()
        {
            if (hasPanel())
            {
                return (theLeafPane.Controls[0] as System.Windows.Forms.Panel);
            }
            else
            {
                return null;
            }
        }
        //---
        public void clear()
        {
            theLeafPane.Controls.Clear();
        }
        #endregion
    }
}
