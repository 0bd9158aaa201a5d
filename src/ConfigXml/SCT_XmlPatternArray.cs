using System;
using System.Xml;
using System.Data;
using System.Collections.Generic;

using SinkConfigTool;
using ConfigItem;

namespace ConfigXml
{
    // Class to contain methods/data used to read a group of pattern array nodes.
    public class SCT_XmlPatternArray
    {
        /// <summary>
        /// The reader is shared with the caller, and every method reads attributes from whatever
        /// node it is currently positioned on, so call order matters.
        /// </summary>
        XmlReader reader;

        // Collection of pattern arrays in device config
        SCT_NodeDict patternDict;

        // Config Item Lists
        SCT_ListDict listDict;

        private const string ERROR_BAD_ARRAY_ATTRIB = " node doesn't have expected attributes.";
        private const string ERROR_BAD_NUM_ARRAY_ATTRIB = " node doesn't have expected number of attributes.";
        private const string ERROR_BAD_ARRAY_LENGTH = "Illegal PatternArray length specification encountered.";
        private const string ERROR_VAR_LENGTH_MULTI_BLOCK_ARRAY = "Variable length multiple block array nodes are not supported.";

        public SCT_XmlPatternArray(XmlReader xmlReader, SCT_NodeDict patterns, SCT_ListDict lists)
        {
            reader = xmlReader;
            patternDict = patterns;
            listDict = lists;
        }

        // Create ArrayNode to contain map of range-pattern data such as regions of interest and pre-configured modes. 
        public ArrayNode createSummarisableNode(SCT_NodeDict parentNode, ref String PatternArrayId)
        {
            ArrayNode xmlPatternArray;
            BaseNode patternNode = null;

            // first get the pattern array node's <id, basenode> from the passed in the dictionary. 
            foreach (KeyValuePair<string, BaseNode> patternArrayNode in parentNode)
            {
                PatternArrayId = patternArrayNode.Key;
                patternNode = patternArrayNode.Value;
            }
                
            // we have the basenode. Check if if's a composite or sgv type. 
            if (patternNode is CompositeNode)
            {
                xmlPatternArray = CreateComposite_TypeNode(patternNode);
            }
            else
            {
                xmlPatternArray = CreateSGV_TypeNode();
            }
            return xmlPatternArray;
            
        }

        // Create XML items within pattern arrays.
        public CfgItemTable createItemArray(UInt16 cfgBlockId, ref String patternName, ref String id)
        {
            CfgItemTable pArray = new CfgItemTable();

            // Get ID.
            id = reader.GetAttribute("Id");

            // First lookup the pattern referred to as a base item to use in the pattern table we are building. 
            patternName = reader.GetAttribute("Pattern");

            BaseNode copyFromBaseNode;
            // An unknown pattern name gives back a table with no columns rather than failing.
            if (patternDict.TryGetValue(patternName, out copyFromBaseNode))
            {
                // copy it's config items to the pattern table. 
                foreach (CfgItm_Base copyFromItem in copyFromBaseNode.Items.Columns)
                {
                    copyConfigItemToPatternTable(pArray, cfgBlockId, copyFromItem);
                }
            }
            return pArray;
        }

        /// <summary>
        /// Appends one row, then advances the reader once per column, so the XML must hold exactly
        /// one child node per column, in column order.
        /// </summary>
        public void readRowValues(CfgItemTable itemArray, UInt16 blockId)
        {
            DataRow newRow = itemArray.NewRow();
            itemArray.Rows.Add(newRow);

            // The reader moves on for every column, including ones that are not real config items,
            // so those still use up one node each.
            foreach (CfgItm_Base item in itemArray.Columns)
            {
                CfgItmAttr attribs;

                // Find out if the ConfigItem holds a valid value or not. 
                if (item.isRealConfigItem(out attribs))
                {
                    String strVal = reader.GetAttribute("value");
                    attribs.blockId = blockId;
                    item.setDataColumn(strVal, ref newRow);
                }

                // Go to next Config Item node at this level.
                reader.Read();
            }
        }

        /// <summary>
        /// Rules enforced here: LocationPatternArray is required; extra blocks need a fixed count;
        /// otherwise either a fixed or a maximum count is required.
        /// </summary>
        private ArrayNode CreateSGV_TypeNode()
        {
                UInt16 numPatterns = 0;
                bool isMaxDefined = false;
                bool isFixedDefined = false;
                bool isExtraBlocksDefined = false;
                String[] extraBlocks = new String[0];
                bool isReadOnlyHeader = false;

                // Check it has the ones we are expecting.
                ArrayNode XMLPatternArray = null;
                SCT_Attrib_LocationPattern safeLocationPattern = null;
                String isString = reader.GetAttribute("LocationPatternArray");

                // Is it one of "normal" pattern array nodes.
                if (!String.IsNullOrEmpty(isString))
                {
                    safeLocationPattern = new SCT_Attrib_LocationPattern(isString);
                }
                else
                {
                    throw new XmlException("PatternArray LocationPattern " + ERROR_BAD_ARRAY_ATTRIB);
                }

                // Get max number of array rows to generate.
                isString = reader.GetAttribute("MaxNumPatterns");
                if (!String.IsNullOrEmpty(isString))
                {
                    isMaxDefined = true;
                    // Convert.ToUInt16 throws on values outside 0 to 65535 or on non-numeric text,
                    // which aborts the whole node.
                    numPatterns = Convert.ToUInt16(isString);
                }

                // Or instead get fixed number specified
                isString = reader.GetAttribute("FixedNumPatterns");
                // When both MaxNumPatterns and FixedNumPatterns are present, the fixed value
                // overwrites the max value and a fixed array is built.
                if (!String.IsNullOrEmpty(isString))
                {
                    isFixedDefined = true;
                    numPatterns = Convert.ToUInt16(isString);
                }

                isString = reader.GetAttribute("Presentation");
                if (!String.IsNullOrEmpty(isString))
                {
                    // Exact, case-sensitive match; any other Presentation value is ignored.
                    if (isString.Equals("ReadOnlyHeader"))
                    {
                        isReadOnlyHeader = true;
                    }
                }

                isString = reader.GetAttribute("AdditionalBlocks");
                if (!String.IsNullOrEmpty(isString))
                {
                    extraBlocks = SCT_Attrib.tokenise(isString, ",");
                    isExtraBlocksDefined = true;
                }

            {
                if (isExtraBlocksDefined)
                {
                    if (!isFixedDefined)
                    {
                        throw new XmlException(ERROR_VAR_LENGTH_MULTI_BLOCK_ARRAY);
                    }
                    // MaxRows is not set on this branch; the pattern count is passed to the
                    // constructor instead.
                    XMLPatternArray = new MultipleBlockArrayNode(safeLocationPattern, numPatterns, safeLocationPattern.cfgBlockId, extraBlocks);
                }
                else
                {
                    // Set it's fixed / variable length attribute
                    if (isFixedDefined)
                    {
                        XMLPatternArray = new ArrayNode(safeLocationPattern);
                    }
                    else if (isMaxDefined)
                    {
                        XMLPatternArray = new VariableLenArrayNode(safeLocationPattern);
                    }
                    else
                    {
                        throw new XmlException(ERROR_BAD_ARRAY_LENGTH);
                    }
                    XMLPatternArray.MaxRows = numPatterns;
                }
                XMLPatternArray.readOnlyHeader = isReadOnlyHeader;
            }
                return XMLPatternArray;
        }

        /// <summary>
        /// The passed node only selects VPrompts versus AovData; anything that is not a
        /// VPromptsNode becomes an AovDataNode.
        /// </summary>
        private CompositeNode CreateComposite_TypeNode(BaseNode node)
        {
            //  check attributes for the composite node type. 
            SCT_Attrib_LocationPattern safeLocationPattern = null;
            String isString = reader.GetAttribute("LocationPatternArray");

            if (!String.IsNullOrEmpty(isString))
            {
                safeLocationPattern = new SCT_Attrib_LocationPattern(isString);
            }
            else
            {
                // Couldn't find any of the required attributes.
                throw new XmlException("Composite" + ERROR_BAD_ARRAY_ATTRIB);
            }

            // get max rows. 
            isString = reader.GetAttribute("MaxNumPatterns");
            UInt16 composite_rows = 0;
            // A missing MaxNumPatterns leaves MaxRows at 0 rather than raising an error.
            if (!String.IsNullOrEmpty(isString))
            {
                composite_rows = Convert.ToUInt16(isString);
            }

            CompositeNode xmlPatternArray;
            if (node is VPromptsNode)
            {
                xmlPatternArray = new VPromptsNode(safeLocationPattern);
            }
            else // AovData case. 
            {
                xmlPatternArray = new AovDataNode(safeLocationPattern);
            }

            xmlPatternArray.MaxRows = composite_rows;

            return xmlPatternArray;
        }

        // Clone an ConfigItem.
        private void clonePatternConfigItem(ref CfgItm_Base copyFromItem, ref CfgItm_Base newItem)
        {
            eTypeId enumTypeId = copyFromItem.GetTypeId();
            switch (enumTypeId)
            {
                case eTypeId.Bool:
                    // Create new Config Item representing either Y or N.
                    var BoolCfgItm = copyFromItem as CfgItm_Gen<Boolean>;
                    newItem = BoolCfgItm.Clone() as CfgItm_Gen<Boolean>;
                    newItem.DataType = System.Type.GetType("System.Boolean");
                    break;

                case eTypeId.Enum:
                    {
                        // Create corresponding Config Item in pattern table.
                        var IntItm = copyFromItem as CfgItm_Enum;
                        newItem = IntItm.Clone() as CfgItm_Enum;
                        newItem.DataType = System.Type.GetType("System.Int32");
                    }
                    break;
              
                case eTypeId.EnumDisabler:
                    {
                        var IntItm = copyFromItem as CfgItm_EnumDisabler;
                        newItem = IntItm.Clone() as CfgItm_EnumDisabler;
                        newItem.DataType = System.Type.GetType("System.Int32");
                    }
                    break;

                case eTypeId.Bitfield:
                    {
                        var IntItm = copyFromItem as CfgItm_BitField;
                        newItem = IntItm.Clone() as CfgItm_BitField;
                        newItem.DataType = System.Type.GetType("System.Int32");
                    }
                    break;

                case eTypeId.Int16:
                    {
                        var Int16Itm = copyFromItem as CfgItm_Gen<Int16>;
                        newItem = Int16Itm.Clone() as CfgItm_Gen<Int16>;
                        newItem.DataType = System.Type.GetType("System.Int16");
                    }
                    break;

                case eTypeId.UInt16:
                    {
                        var UInt16Itm = copyFromItem as CfgItm_Gen<UInt16>;
                        newItem = UInt16Itm.Clone() as CfgItm_Gen<UInt16>;
                        newItem.DataType = System.Type.GetType("System.UInt16");
                    }
                    break;

                case eTypeId.UInt32:
                    {
                        var UInt32Itm = copyFromItem as CfgItm_UInt32;
                        newItem = UInt32Itm.Clone() as CfgItm_UInt32;
                        newItem.DataType = System.Type.GetType("System.UInt32");
                    }
                    break;

                case eTypeId.AsciiString:
                    {
                        // declare new pattern table column of type DataColumn
                        
                        var stringItm = copyFromItem as CfgItm_Str;
                        newItem = stringItm.Clone() as CfgItm_Str;
                        newItem.DataType = System.Type.GetType("System.String");
                    }
                    break;

                default:
                    ErrorCollector.Report(ErrorCollector.Severity.DIAGNOSTIC, ErrorCollector.Channel.CONFIG_SET,
                        "Unhandled Config Item type in XMLReader.ClonePatternConfigItem");
                    return;
            }
            // Columns accept nulls so that new pattern rows can start unpopulated.
            newItem.AllowDBNull = true;
            newItem.Caption = copyFromItem.Name;
            newItem.ColumnName = copyFromItem.Name;
        }

        // Clone a config item into pattern table.
        private void copyConfigItemToPatternTable(CfgItemTable patternTable, UInt16 cfgBlockId, CfgItm_Base copyFromItem)
        {
            CfgItm_Base newCfgItm = null;
            clonePatternConfigItem(ref copyFromItem, ref newCfgItm);
            // An unhandled type was reported and gets no column.
            if (newCfgItm == null)
                return;

            // Config Items all start off with same configBlockId (usually LOCAL_CFG_BLOCK)
            // but in this case we need to override the base configBlockId retrieved from the
            // pattern record itself. So copy out the config item's attributes and override it.
            CfgItmAttr cfgItmAttr_cpy = newCfgItm.GetAttributes();
            cfgItmAttr_cpy.blockId = cfgBlockId;
            newCfgItm.SetAttributes(cfgItmAttr_cpy);

            patternTable.Columns.Add(newCfgItm);
        }        
    }
}
