/*
 * Converts between the configuration-set XML and the in-memory tree of nodes. SCT_XmlReader walks
 * nested ConfigGroup elements recursively and builds SCT_NodeDict dictionaries keyed by each
 * group's Id. The Node attribute chooses the class of each node, and the reader hands item runs to
 * SCT_XmlItemTable and pattern arrays to SCT_XmlPatternArray, giving both its shared pattern and
 * list dictionaries. Every reader helper works on one XmlReader cursor kept in a field and leaves
 * it after the element it consumed. SCT_XmlWriter emits the same element vocabulary: openConfigSet
 * must come first, then nested open/close group and pattern-array calls with items and rows
 * between them, and closeConfigSet last, which closes the underlying writer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.Data;
using ConfigItem;
using ConfigXml;

namespace SinkConfigTool
{

    /// <summary>
    /// The pattern and list dictionaries are fixed at construction and reused by every
    /// ReadConfigSet call; the XmlReader is supplied per call.
    /// </summary>
    public class SCT_XmlReader
    {
        /// <summary>
        /// Shared cursor: ReadConfigSet sets it, and every private helper reads from and advances
        /// it, so one instance must not parse two documents at the same time.
        /// </summary>
        private XmlReader reader;
        private SCT_NodeDict PatternDict;
        private SCT_ListDict ListDict;

        private const string ERROR_BAD_CFG_GRP_ID     = "XML reader has encountered a Config Group without an Id attribute.";
        private const string ERROR_BAD_CFG_GRP_NODE   = "XML reader has encountered a Config Group without a Node attribute.";

        public SCT_XmlReader(SCT_NodeDict patterns, SCT_ListDict lists)
        {
            this.ListDict = lists;
            this.PatternDict = patterns;
        }

        /// <summary>
        /// Expects the reader at or before the first ConfigGroup; IsStartElement skips whitespace
        /// and comments first. If the first content element is something else, an empty dictionary
        /// is returned and the reader is not advanced.
        /// </summary>
        public SCT_NodeDict ReadConfigSet(XmlReader currReader)
        {
            reader = currReader;
            SCT_NodeDict newConfigSet = new SCT_NodeDict();
            if(reader.IsStartElement("ConfigGroup"))
            {
                do
                {
                    // Top-level addresses start from the literal root name, e.g. group "Audio"
                    // becomes "Configuration Set > Audio".
                    recursiveReader(newConfigSet, "Configuration Set");
                } while (reader.IsStartElement("ConfigGroup"));
            }

            return newConfigSet;
        }

        private void recursiveReader(SCT_NodeDict parentDict, string parentAddress)
        {
            // A missing or empty Id stops the whole parse with an XmlException.
            string id = reader.GetAttribute("Id");
            if (String.IsNullOrEmpty(id))
            {
                throw new XmlException(ERROR_BAD_CFG_GRP_ID);
            }

            // createNode and checkForEnableControl read attributes of the current element, so they
            // must run before reader.Read() moves off it.
            BaseNode currNode = createNode();
            checkForEnableControl(currNode);
            currNode.setNodeAddress( parentAddress + " > " + id);
            // The node is registered before its children are read; a pattern array read later
            // under the same Id replaces this entry and takes over its enabler (see
            // transferEnableControl).
            parentDict.Add(id, currNode);
            // A group written as an empty element has no children and no end tag.
            bool isEmptyGroup = reader.IsEmptyElement;

            reader.Read(); // Get past start element.
            // Read() has already moved past the self-closing tag to the next sibling, so nothing
            // else is consumed here.
            if (isEmptyGroup)
                return;
            // Each pass reads at most one child subgroup and then at most one content block chosen
            // by the node's class; the loop goes on while the next element is a ConfigGroup,
            // ConfigPatternArray or ConfigItem.
            do
            {
                if(reader.IsStartElement("ConfigGroup"))
                {   // Sub group detected.

                    // The child dictionary is created lazily, so a group without subgroups keeps
                    // Nodes as null.
                    if (currNode.Nodes == null)
                    {
                        debugSubGrp(id + " creating firstsubgroup node");
                        // Create sub group dictionary if needed.
                        currNode.Nodes = new SCT_NodeDict();
                    } else
                    {
                        debugSubGrp(id + " creating sibling node");
                    }

                    // A child's address extends this node's address, e.g. "Configuration Set >
                    // Audio > Tones".
                    recursiveReader(currNode.Nodes, currNode.getNodeAddress());
                }

                if (currNode is CompositeNode)
                {
                    debugSubGrp(id + " is  a composite node");
                    // currNode is reassigned to the returned ArrayNode, so later passes of this
                    // loop test the ArrayNode rather than the node created above.
                    currNode = importPatternArray(parentDict);
                    // When importing parent node it will just return a ConfigPatternArray when the parent
                    //   is an DE_NODE_COMPOSITE type.  The remaining opportunity is reading in the child
                    //   ConfigItems.  The parent (as created) will not have an ItemTable so readItems
                    //   must be false in this situation and ConfigItems created.
                    SCT_XmlItemTable itemTable = new SCT_XmlItemTable(reader, ListDict);
                    currNode.Items = itemTable.import();
                }
                else if (currNode is ArrayNode) // Parent is Pattern Array
                {   // Additional pattern(s) detected.
                    // Each additional ConfigPatternArray is stored in parentDict under its own Id,
                    // alongside this group's entry.
                    if (reader.IsStartElement("ConfigPatternArray"))
                    {
                        debugSubGrp(id + " has config pattern array...");
                        /* Pattern Array */
                        importPatternArray(parentDict);
                    }
                } else if(currNode != null)     // Parent is standard Config Group
                {
                    // Items is assigned, not added to, so the item table that was read most
                    // recently is the one this group keeps.
                    if (reader.IsStartElement("ConfigItem"))
                    {
                        debugSubGrp(id + " has config items...");
                        /* Config Items */
                        SCT_XmlItemTable itemTable = new SCT_XmlItemTable(reader, ListDict);
                        currNode.Items = itemTable.import();
                    }
                }
            } while (reader.IsStartElement("ConfigGroup") || reader.IsStartElement("ConfigPatternArray") || reader.IsStartElement("ConfigItem"));
            // { Sub group(s) or any other children elements }
            if (reader.NodeType == XmlNodeType.EndElement)
                    reader.Read(); // Consume the end tag.
        }

        /// <summary>
        /// Maps the Node attribute to a node class by comparing it with each class's static
        /// nodeType string; a missing or unmatched value throws XmlException, and VPromptsNode and
        /// AovDataNode are built with a null argument.
        /// </summary>
        private BaseNode createNode()
        {
            BaseNode currNode;
            string nodeType = reader.GetAttribute("Node");
            if (nodeType == BaseNode.nodeType)
            {   // Basic Node.
                currNode = new BaseNode();
            }
            else if (nodeType == ExpertNode.nodeType)
            {   // Expert Node.
                currNode = new ExpertNode();
            }
            else if (nodeType == ArrayNode.nodeType)
            {   // Pattern Array Node.
                currNode = new ArrayNode();
            }
            else if (nodeType == VPromptsNode.nodeType)
            {
                currNode = new VPromptsNode(null);
            }
            else if (nodeType == AovDataNode.nodeType)
            {
                currNode = new AovDataNode(null);
            }
            else
            {
                throw new XmlException(ERROR_BAD_CFG_GRP_NODE);
            }

            return currNode;
        }

        /// <summary>
        /// EnableControl is optional; when present, SCT_Attrib_EnableControl splits it into the id
        /// to enable and the config item id that SetEnabler stores on the node.
        /// </summary>
        private void checkForEnableControl(BaseNode childNode)
        {
            string enableControl = reader.GetAttribute("EnableControl");
            if(enableControl != null)
            {
                SCT_Attrib_EnableControl enablerPointer = new SCT_Attrib_EnableControl(enableControl);
                childNode.SetEnabler(enablerPointer.getIdToEnable(), enablerPointer.getCgfItemId());
            }
        }

        /// <summary>
        /// Copies the enabler from the placeholder node that recursiveReader registered under the
        /// array's Id onto the new ArrayNode. It must run before the placeholder is overwritten at
        /// that Id, or the lookup would find the array itself.
        /// </summary>
        private void transferEnableControl(SCT_NodeDict parentNode, string patternArrayId, BaseNode newNode)
        {
            BaseNode currNode = null;
            {
                // Get another opportunity to get an enable control...
                if (parentNode.TryGetValue(patternArrayId, out currNode) && currNode.Enable != null)
                {
                    newNode.Enable = currNode.GetEnabler();
                }
            }
        }

        private void debugSubGrp(string debugInfo)
        {
        }

        /// <summary>
        /// Expects the reader on a ConfigPatternArray start element. createSummarisableNode fills
        /// arrayId through ref, and createItemArray builds the DataTable whose columns are the
        /// pattern's items while setting PatternName and Id through ref.
        /// </summary>
        private ArrayNode importPatternArray(SCT_NodeDict parentNode)
        {
            string arrayId = "";
            SCT_XmlPatternArray patternReader = new SCT_XmlPatternArray(this.reader, PatternDict, ListDict);
            ArrayNode patternArray = patternReader.createSummarisableNode(parentNode, ref arrayId);
            patternArray.ItemArray = patternReader.createItemArray(patternArray.getCfgBlockId(), ref patternArray.PatternName, ref patternArray.Id);
            // Records the column count before any rows are read, as a ushort.
            patternArray.ItemArrayInitialLength = (ushort)patternArray.ItemArray.Columns.Count;
            // A read-only header locks column 0 both against user writes and as a DataColumn.
            if (patternArray.readOnlyHeader)
            {
                CfgItm_Base itemColZero = (patternArray.ItemArray.Columns[0] as CfgItm_Base);
                itemColZero.userWriteable = false;
                itemColZero.ReadOnly = true;
            }
            transferEnableControl(parentNode, arrayId, patternArray);
            parentNode[arrayId] = patternArray; // Place node in tree at the point of arrayId.

            // Moves past the element that carried the array's attributes, so the next content is
            // the first row, if any.
            reader.Read(); // Get past attributes end element.
            // { Pattern Row Data }
            if (reader.IsStartElement("PatternArrayRow"))
            {
                // For each row: step past the PatternArrayRow start, let readRowValues consume its
                // items, then ReadEndElement, which throws XmlException unless the row's end tag
                // comes next.
                do
                {
                    reader.Read();
                    patternReader.readRowValues(patternArray.ItemArray, patternArray.getCfgBlockId());
                    reader.ReadEndElement();
                } while (reader.IsStartElement("PatternArrayRow"));
                // Consumes the end tag after the last row; this happens only when at least one row
                // was present.
                reader.ReadEndElement();
            }

            return patternArray;
        }

    }

    /// <summary>
    /// Writes XML in the element vocabulary that SCT_XmlReader reads; the caller controls nesting
    /// through open/close pairs, and the caller's XmlWriter is used as given.
    /// </summary>
    public class SCT_XmlWriter
    {
        private XmlWriter xmlWriter;
        /// <summary>
        /// Transforms a stored enum value before it is written; only bitfields use it, to turn a
        /// mask into a bit position.
        /// </summary>
        private delegate ushort TransformValueDelegate(ushort leastBitPos);

        public SCT_XmlWriter(XmlWriter writer)
        {
            xmlWriter = writer;
        }

        /// <summary>
        /// Must be the first call: writes the XML declaration and the root ConfigSet element with
        /// its variant attributes.
        /// </summary>
        public void openConfigSet(string hwVariant, string swVariant)
        {
            this.xmlWriter.WriteStartDocument();
            this.xmlWriter.WriteStartElement("ConfigSet");
            this.xmlWriter.WriteAttributeString("HwVariant", hwVariant);
            this.xmlWriter.WriteAttributeString("SwVariant", swVariant);
        }

        /// <summary>
        /// Also closes the XmlWriter, so no later call on this instance can write.
        /// </summary>
        public void closeConfigSet()
        {
            this.xmlWriter.WriteEndElement();       // Close Config Set Element
            this.xmlWriter.WriteEndDocument();      // Finish XML Document
            this.xmlWriter.Close();
        }

        /// <summary>
        /// Attributes can only be added while the start tag is still open, so
        /// writeConfigGroupEnabler must follow directly, before any child element is written.
        /// </summary>
        public void openConfigGroup(string type, string id)
        {
            this.xmlWriter.WriteStartElement("ConfigGroup");
            this.xmlWriter.WriteAttributeString("Node", type);
            this.xmlWriter.WriteAttributeString("Id", id);
        }

        public void writeConfigGroupEnabler(string enable)
        {
            this.xmlWriter.WriteAttributeString("EnableControl", enable);
        }

        public void closeConfigGroup()
        {
            // Can be called for either Config Group or Config Item.
            closeElementHelper();
        }

        /// <summary>
        /// Scans copyFrom from its current position for the first node named DefineGroup and copies
        /// that subtree with its attributes into the output; if none is found, nothing is written.
        /// </summary>
        public void writeDefineGroup(Stream copyFrom)
        {
            XmlReader reader = XmlReader.Create(copyFrom, SCT_XmlLoader.createXmlReaderSettings());
            reader.MoveToContent();
            // Name is checked before Read, so a root element named DefineGroup is itself copied;
            // Read returns false at the end of the stream, which ends the scan.
            do
            {
                // Seek the define group contents.
            } while (reader.Name != "DefineGroup" && reader.Read());

            // Write the Define Group to the output Xml stream.
            if(reader.Name == "DefineGroup")
            {
                this.xmlWriter.WriteNode(reader, true);
            }
        }

        /// <summary>
        /// Writes location attributes first, then Pattern and Id; the length and AdditionalBlocks
        /// attributes must be written before the first row element.
        /// </summary>
        public void openConfigPatternArray(SCT_Attrib_LocationPattern location, string pattern, string id)
        {
            this.xmlWriter.WriteStartElement("ConfigPatternArray");

            // If adding in new attribute types that must be optional be sure the member are
            //  declared using a Nullable type to allow it to be checked in the SCT_XmlInfo class.
            location.writeXml(this.xmlWriter);
            this.xmlWriter.WriteAttributeString("Pattern", pattern);
            this.xmlWriter.WriteAttributeString("Id", id);

        }

        public void writeConfigPatternFixLen(string len)
        {
            this.xmlWriter.WriteAttributeString("FixedNumPatterns", len);
        }

        public void writeConfigPatternVarLen(string len)
        {
            this.xmlWriter.WriteAttributeString("MaxNumPatterns", len);
        }

        /// <summary>
        /// Element 0 is left out and the rest are joined with commas, e.g. {10, 11, 12} gives
        /// "11,12"; arrays with zero or one element write an empty attribute.
        /// </summary>
        public void writeConfigPatternMultiBlock(ushort[] blocks)
        {
            string blockStr = "";
            if(blocks.Length > 1)
            {
                blockStr += string.Format("{0}", blocks[1]);
                for (int i = 2; i < blocks.Length; i++)
                {
                    blockStr += string.Format(",{0}", blocks[i]);
                }
            }

            this.xmlWriter.WriteAttributeString("AdditionalBlocks", blockStr);
        }

        /// <summary>
        /// Writes one row element with Id "Row n" and a child for each column that
        /// isRealConfigItem. A null currRow writes zero values and empty display text, and leaves
        /// out string values entirely.
        /// </summary>
        public void writeItemRow(DataTable dt, DataRow currRow, ushort row)
        {
            this.xmlWriter.WriteStartElement("PatternArrayRow");
            this.xmlWriter.WriteAttributeString("Id", string.Format("Row {0}", row));
            // Every column is cast to CfgItm_Base, so a DataTable holding any other column type
            // throws InvalidCastException here.
            foreach(CfgItm_Base dc in dt.Columns)
            {
                CfgItmAttr dcAttr;
                if (dc.isRealConfigItem(out dcAttr))
                {
                    this.xmlWriter.WriteStartElement("PatternArrayConfigItem");
                    this.xmlWriter.WriteAttributeString("Id", dc.Name);
                    eTypeId itemType = dc.GetTypeId();
                    switch (itemType)
                    {
                        case eTypeId.UInt32:
                            uint val32 = 0;
                            if (currRow != null)
                            {
                                val32 = System.Convert.ToUInt32(currRow[dc.Name]);
                                // Table values are divided by the item's multiplier before
                                // writing, e.g. 500 with multiplier 10 is written as "0x00000032".
                                val32 = System.Convert.ToUInt32(val32 / dcAttr.multiplier);
                            }
                            this.xmlWriter.WriteAttributeString("value", string.Format("0x{0:X8}", val32));
                            break;

                        // Int16 is written as signed decimal, not hex, after the same multiplier
                        // division.
                        case eTypeId.Int16:
                            short valS16 = 0;
                            if (currRow != null)
                            {
                                valS16 = System.Convert.ToInt16(currRow[dc.Name]);
                                valS16 = (short)(valS16 / dcAttr.multiplier);
                            }
                            this.xmlWriter.WriteAttributeString("value", string.Format("{0}", valS16));
                            break;

                        case eTypeId.AsciiString:
                            if (currRow != null)
                            {
                                this.xmlWriter.WriteAttributeString("value", currRow[dc.Name] as string);
                                this.xmlWriter.WriteAttributeString("displayValue", currRow[dc.Name] as string);
                            }
                            break;

                        // Covers the other types (UInt16, Bool, enums, bitfields): 4-digit hex
                        // plus the item's own text translation of the row value.
                        default:
                            ushort val16 = 0;
                            if (currRow != null)
                            {
                                val16 = System.Convert.ToUInt16(currRow[dc.Name]);
                                val16 = System.Convert.ToUInt16(val16 / dcAttr.multiplier);
                            }
                            this.xmlWriter.WriteAttributeString("value", string.Format("0x{0:X4}", val16));
                            string translation = "";
                            if (currRow != null)
                            {
                                translation = dc.getDisplayValue(currRow[dc.Name]);
                            }
                            this.xmlWriter.WriteAttributeString("displayValue", translation);
                            break;
                    }

                    this.xmlWriter.WriteEndElement();
                }
            }
            this.xmlWriter.WriteEndElement();
        }

        public void closeConfigPatternArray()
        {
            // Can be called for either Config Group or Config Item.
            closeElementHelper();
        }

        /// <summary>
        /// Attributes are written in order (location, Type, Id, Desc, optional numeric attributes,
        /// then value and displayValue) before any enum child elements, because XmlWriter accepts
        /// no attributes after a child element.
        /// </summary>
        public void writeItem(CfgItm_Base cfgItem)
        {
            CfgItmAttr attr = cfgItem.GetAttributes();
            eTypeId itemType = cfgItem.GetTypeId();
            this.xmlWriter.WriteStartElement("ConfigItem");
            writeLocationAttributeHelper(cfgItem);
            this.xmlWriter.WriteAttributeString("Type",  CfgItmAttr.TypeName(itemType));
            this.xmlWriter.WriteAttributeString("Id",    cfgItem.Name);
            this.xmlWriter.WriteAttributeString("Desc",  cfgItem.Help);

            if (eTypeId.Int16  == itemType ||
                eTypeId.UInt16 == itemType ||
                eTypeId.Int32  == itemType ||
                eTypeId.UInt32 == itemType)
            {
                writeNumericAttributesHelper(attr);
            }
            else if(eTypeId.Enum == itemType && attr.sortEnums)
            {
                this.xmlWriter.WriteAttributeString("ShowOrdered", "true");
            }

            // Value as 8-digit hex and display as decimal, e.g. 300 gives "0x0000012C" and "300".
            if (eTypeId.UInt32 == itemType)
            {
                CfgItm_UInt32 cfgItem32 = (CfgItm_UInt32)cfgItem;
                uint val32 = cfgItem32.getValue();
                this.xmlWriter.WriteAttributeString("value",         string.Format("0x{0:X8}", val32));
                this.xmlWriter.WriteAttributeString("displayValue",    string.Format("{0}", val32));
            }
            else if (eTypeId.AsciiString == itemType)
            {
                CfgItm_Str cfgItem16 = (CfgItm_Str)cfgItem;
                this.xmlWriter.WriteAttributeString("value",         cfgItem16.getValue());
            }
            else if (eTypeId.Int16 == itemType)
            {
                CfgItm_Gen<short> cfgItemGS16 = (CfgItm_Gen<short>)cfgItem;
                short valGS16 = cfgItemGS16.getValue();
                // Int16 is the reverse of other types: value is signed decimal, while
                // displayValue holds the 16 bit two's complement hex, e.g. -2 gives 0xFFFE.
                this.xmlWriter.WriteAttributeString("value", string.Format("{0}", valGS16));
                ushort hex = (ushort)(valGS16 & 0xFFFF);
                this.xmlWriter.WriteAttributeString("displayValue", string.Format("0x{0:X4}", hex));
            }
            else
            {
                ushort val16 = 0;
                // A bool is written as 0 or 1, e.g. true gives "0x0001".
                if (eTypeId.Bool == itemType)
                {
                    CfgItm_Gen<bool> cfgItemBool = (CfgItm_Gen<bool>)cfgItem;
                    val16 = System.Convert.ToUInt16(cfgItemBool.getValue());
                }
                else
                {
                    // Items that are not CfgItm_Gen<ushort> fall back to 0x0000 for value, while
                    // displayValue still comes from the item.
                    CfgItm_Gen<ushort> cfgItemU16 = cfgItem as CfgItm_Gen<ushort>;
                    if (cfgItemU16 != null)
                    {
                        val16 = cfgItemU16.getValue();
                    }
                }
                this.xmlWriter.WriteAttributeString("value", string.Format("0x{0:X4}", val16));
                this.xmlWriter.WriteAttributeString("displayValue", cfgItem.getDisplayValue());
                if (eTypeId.Enum == itemType || eTypeId.EnumDisabler == itemType ||
                    eTypeId.Bitfield == itemType)
                {
                    // Enum, EnumDisabler and Bitfield items are cast to CfgItm_Enum, so an item of
                    // these types that is not one throws InvalidCastException.
                    writeEnumChildElementsHelper((CfgItm_Enum)cfgItem);
                }
            }

            this.xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Flushes buffered output and then closes the writer; the finally block closes it even if
        /// Flush throws, and that exception still propagates.
        /// </summary>
        public void handleError()
        {
            if(xmlWriter != null)
            {
                try { xmlWriter.Flush(); }
                finally { xmlWriter.Close(); }
            }
        }

        private void closeElementHelper()
        {
            this.xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Strings get a LocationString built from their attributes and fixed length. For other
        /// types, LocationAttribute returns the attribute name and fills in its value through ref.
        /// </summary>
        private void writeLocationAttributeHelper(CfgItm_Base cfgItem)
        {
            CfgItmAttr attr = cfgItem.GetAttributes();
            eTypeId itemType = cfgItem.GetTypeId();
            if (eTypeId.AsciiString == itemType)
            {
                CfgItm_Str cs = (CfgItm_Str)cfgItem;
                this.xmlWriter.WriteAttributeString("LocationString",
                    SCT_Attrib_LocationString.AttributeValue(attr, cs.fixedLength));
                return;
            }

            string code = "";
            string locDesc = attr.LocationAttribute(ref code);
            this.xmlWriter.WriteAttributeString(locDesc, code);
        }

        /// <summary>
        /// Optional attributes are written only when they differ from their defaults: a multiplier
        /// of 1 and a null or default range are left out.
        /// </summary>
        private void writeNumericAttributesHelper(CfgItmAttr attr)
        {
            // Accomodate optional attributes.
            if (attr.presentHex)
            {
                this.xmlWriter.WriteAttributeString("PresentHex", "true");
            }

            if (1 != attr.multiplier)
            {
                this.xmlWriter.WriteAttributeString("Multiplier", string.Format("{0}", attr.multiplier));
            }

            if (attr.enableTrackBar)
            {
                this.xmlWriter.WriteAttributeString("EnableTrackBar", "true");
            }

            if (attr.range != null && !attr.range.IsDefault())
            {
                this.xmlWriter.WriteAttributeString("Range", attr.range.Value());
            }

        }

        /// <summary>
        /// When the lookup table references shared lists, only List elements are written and the
        /// inline key/value pairs are skipped. Otherwise each pair becomes an enum or bitfield
        /// element, and EnumDisabler adds a disable attribute taken from its table.
        /// </summary>
        private void writeEnumChildElementsHelper(CfgItm_Enum cfgEnumItem)
        {
            // Write out the enum.
            eTypeId itemType = cfgEnumItem.GetTypeId();
            bool bitField = (eTypeId.Bitfield == itemType);
            CfgItm_LUT vals = (CfgItm_LUT)cfgEnumItem.GetText2Val();
            if (vals.listReferences.Count != 0)
            {
                foreach (KeyValuePair<string, ushort> pattern in vals.listReferences)
                {
                    this.xmlWriter.WriteStartElement("List");
                    this.xmlWriter.WriteAttributeString("use", pattern.Key);
                    if (pattern.Value != 0)
                    {
                        // X2 pads to at least two digits, e.g. 5 gives "0x05" while 0x1A3 gives
                        // "0x1A3"; a zero prefix is left out.
                        this.xmlWriter.WriteAttributeString("prefix", string.Format("0x{0:X2}", pattern.Value));
                    }
                    this.xmlWriter.WriteEndElement();
                }
            }
            else
            {
                string element = bitField ? "bitfield" : "enum";
                TransformValueDelegate t = null;
                CfgItm_Disables dt = null;
                if (true == bitField)
                {
                   t = new TransformValueDelegate(getLeastBitPos);
                }
                else if(eTypeId.EnumDisabler == itemType)
                {
                    dt = ((CfgItm_EnumDisabler)cfgEnumItem).GetDisableTable();
                }
                outputKeyValues(vals, element, t, dt);
            }
        }

        /// <summary>
        /// Counts trailing zero bits, e.g. 0x0008 gives 3 and 0x0001 gives 0; the val != 0 guard
        /// ends the loop at once for 0, so 0 also gives 0.
        /// </summary>
        static private ushort getLeastBitPos(ushort val)
        {
            ushort t = 0;
            while (val != 0 && 0 == (val % 2))
            {
                t++;
                val = (ushort)(val / 2);
            }
            return t;

        }

        /// <summary>
        /// Writes one element per pair in dictionary enumeration order, with the value passed
        /// through transform when one is given.
        /// </summary>
        private void outputKeyValues(Dictionary<string, ushort> pairs, string elementName, TransformValueDelegate transform, Dictionary<string, string> disabler)
        {
            foreach (KeyValuePair<string, ushort> pattern in pairs)
            {
                this.xmlWriter.WriteStartElement(elementName);
                this.xmlWriter.WriteAttributeString("key", pattern.Key);
                ushort val = pattern.Value;
                if (transform != null)
                {
                    val = transform(val);
                }
                this.xmlWriter.WriteAttributeString("value", string.Format("{0}", val));
                if (disabler != null)
                {
                    // The disabler indexer throws KeyNotFoundException if an enum key has no entry
                    // in the disable table.
                    this.xmlWriter.WriteAttributeString("disable", disabler[pattern.Key]);
                }
                this.xmlWriter.WriteEndElement();
            }
        }

    }

}
