/*
 * Parses the definitions section of a configuration set XML document and holds the element and
 * attribute names that the XML readers share. SCT_XmlDefineReader moves one forward-only XmlReader
 * through a DefineGroup in a fixed order. The DefineBlockList enum comes first, then any
 * DefineModule elements, then any mix of DefineList and DefinePattern elements. Block and module
 * results go into the ModuleStructure that is passed in. Lists and patterns go into the
 * dictionaries given at construction, which the caller also uses for the rest of the document. An
 * incomplete definition raises XmlException.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using ConfigItem;

namespace SinkConfigTool
{
    public class SCT_Xml
    {
        public const string ELEMENT_CONFIG_SET = "ConfigSet";
        public const string ATTRIB_HW_VARIANT  = "HwVariant";
        public const string ATTRIB_SW_VARIANT  = "SwVariant";

        public const string ELEMENT_DEFINE_GROUP  = "DefineGroup";
        public const string ELEMENT_DEFINE_BLOCKS = "DefineBlockList";
        public const string ELEMENT_DEFINE_MODULE = "DefineModule";
        public const string ELEMENT_DEFINE_LIST    = "DefineList";
        public const string ELEMENT_DEFINE_PATTERN = "DefinePattern";
        public const string ATTRIB_SHORT_ID    = "ShortId";
        public const string ATTRIB_CONFIG_BLOCK   = "ConfigBlock";
        public const string ATTRIB_HASH           = "Hash";


        public const string ELEMENT_CONFIG_GROUP = "ConfigGroup";
        public const string ATTRIB_ENABLE_CONTROL = "EnableControl";
        public const string ATTRIB_NODE = "Node";
        
        public const string ELEMENT_CONFIG_ITEM = "ConfigItem";
        public const string ATTRIB_ID = "Id";
        /// <summary>
        /// This maps to the same attribute name as ATTRIB_SHORT_ID.
        /// </summary>
        public const string ATTRIB_TAG = "ShortId";
        public const string ATTRIB_TYPE = "Type";
        public const string ATTRIB_DESCRIPTION = "Desc";

        // Derived / Used By ConfigItem Classes
        public const string ATTRIB_LOCATION_ITEM = "LocationItem"; // CfgItem_Def NonIndexed.
        public const string ATTRIB_HEX = "PresentHex";  // CfgItem_Def, _Generic, _UInt16, _UInt8 
        public const string ATTRIB_MULTIPLIER = "Multiplier"; // Cfg_Gen  
        public const string ATTRIB_TRACKBAR = "EnableTrackBar"; // CfgItem_Gen_UInt16 
        public const string ATTRIB_STRLEN = "StrLenBytes"; // CfgItem_String
        public const string ATTRIB_RANGE = "Range"; // CfgItem_String
        public const string ATTRIB_ORDERED = "ShowOrdered"; // CfgItem_String
        public const string ATTRIB_VALID_CHARS = "ValidChars"; // CfgItem_String
        public const string ATTRIB_LOCATION_STRING = "LocationString"; // CfgItem_String
        public const string ATTRIB_LOCATION_ULONG = "LocationUlong";
        
        // Constructor-less ConfigItemtypes
        public const string ELEMENT_CONFIG_PATT_ARRAY = "ConfigPatternArray";
        public const string ATTRIB_PATTERN = "Pattern";
        public const string ATTRIB_LOCATION_PATTERN = "LocationPatternArray";
        public const string ATTRIB_VAR_LEN_MAX = "MaxNumPatterns";
        public const string ATTRIB_FIXED_LEN = "FixedNumPatterns";
        public const string ATTRIB_PRESENTATION = "Presentation";
        public const string ATTRIB_EXTRA_BLKS = "AdditionalBlocks";

    public const string ELEMENT_ENUM  = "enum";
        public const string ELEMENT_BITFIELD = "bitfield";
        public const string ATTRIB_KEY = "key";
        public const string ATTRIB_VALUE = "value";
        public const string ATTRIB_DISPLAY_VALUE = "displayValue";
        public const string ATTRIB_DISABLE = "disable";
        
        public const string ELEMENT_LIST = "List";
        public const string ATTRIB_USE = "use";
        public const string ATTRIB_PREFIX = "prefix";
        
        public const string ELEMENT_PATTERN_ARRAY_ROW = "PatternArrayRow";
        public const string ELEMENT_PATTERN_ARRAY_ITEM = "PatternArrayConfigItem";
        
    }

    public class SCT_XmlDefineReader
    {
        private SCT_NodeDict patternDict;
        private SCT_ListDict listDict;
        private XmlReader reader;

        private const String ERROR_BAD_DEF_LIST    = "XML reader has encountered a DefineList with an incomplete definition.";
        private const String ERROR_BAD_BLOCK_LIST  = "XML reader has encountered a DefineBlockList with an incomplete definition.";
        private const String ERROR_UNEXPECTED_ELEMENT_IN_DEFINE = "XML reader has encountered an unexpected element in a DefineList or DefineBlockList.";
        private const String ERROR_MISSING_DEF_GRP = "XML reader cannot read the DefineGroup section of the XML definitions.";
        private const String ERROR_MISSING_BLOCK_LIST = "XML reader cannot read the DefineBlockList section of the XML definitions.";
        private const String ERROR_BAD_DEFINE_MODULE  = "XML reader missing attribute for DefineModule item - incomplete definition.";

        /// <summary>
        /// The reader and both dictionaries are held by reference, so definitions read here are
        /// visible to every other holder of the same dictionaries.
        /// </summary>
        public SCT_XmlDefineReader(XmlReader inReader, SCT_NodeDict patterns, SCT_ListDict lists)
        {
            reader = inReader;
            listDict = lists;
            patternDict = patterns;
        }

        /// <summary>
        /// The reader must be on the DefineGroup start element when this is called. On return, the
        /// group's end tag has been consumed if the reader stopped on one.
        /// </summary>
        public void readDefineGroup(ModuleStructure modStruct)
        {
            open();

            // Block Enum is a special case, wants to be an accessor to the LUT (to patch things into the ConfigStore),
            // but also the XML reader needs the elements to make a Module structure.
            modStruct.BlockName2Id = readCfgBlockDefinitions();
            modStruct.ModuleDefs = readModuleDefines();
            // The loop stops at the first node that is neither a DefineList start nor a
            // DefinePattern start, normally the DefineGroup end tag.
            while (currElementIsDefineGroupContent())
            {
                if (reader.IsStartElement(SCT_Xml.ELEMENT_DEFINE_LIST))
                {
                    readListDefinition();
                }
                else if (reader.IsStartElement(SCT_Xml.ELEMENT_DEFINE_PATTERN))
                {
                    // The ShortId is read here, while the reader is still on DefinePattern,
                    // because the called method moves off that element before it stores the
                    // pattern.
                    readItemFromPatternDefinition(reader.GetAttribute(SCT_Xml.ATTRIB_SHORT_ID));
                }
                else
                {
                    throw new Exception("XML Define Reader encountered unexpected element" + reader.Name);
                }
            }
            close();
        }

        private void open()
        {
            // IsStartElement first skips whitespace, comments and processing instructions, so
            // these cannot make the check fail.
            if (reader.IsStartElement(SCT_Xml.ELEMENT_DEFINE_GROUP))
            {
                // Steps inside the group so that the next check sees its first child.
                reader.Read();
            }
            else
            {
                throw new XmlException(ERROR_MISSING_DEF_GRP);
            }
        }
        private void close()
        {
            // Only an end tag is consumed; any other node is left for the caller.
            if (reader.NodeType == XmlNodeType.EndElement)
            {
                reader.Read();
            }
        }

        private bool currElementIsDefineGroupContent()
        {
            return reader.IsStartElement(SCT_Xml.ELEMENT_DEFINE_PATTERN)
                   ||
                   reader.IsStartElement(SCT_Xml.ELEMENT_DEFINE_LIST);
        }
                             

        private void readItemFromPatternDefinition(string name)
        {
            // Moves from the DefinePattern start to its first child, which must be a ConfigItem
            // for anything to be stored.
            reader.Read();
            if (reader.IsStartElement(SCT_Xml.ELEMENT_CONFIG_ITEM))
            {
                BaseNode node = new BaseNode();
                // The item table reads from this same reader and uses the list dictionary as it
                // has been filled so far.
                ConfigXml.SCT_XmlItemTable itemTable = new ConfigXml.SCT_XmlItemTable(reader, listDict);
                node.Items = itemTable.import();
                // Consumes the end tag that follows the imported items, when the reader stops on
                // one.
                if (reader.NodeType == XmlNodeType.EndElement)
                {
                    reader.Read();
                }
                // The pattern is stored under its ShortId. A pattern with no leading ConfigItem
                // child is never added.
                patternDict.Add(name, node);
            }
        }      
        private CfgItm_LUT readCfgBlockDefinitions()
        {
            CfgItm_LUT result = null;

            // DefineBlockList is required as the group's first child and must have at least one
            // enum descendant; if either is missing, XmlException is raised.
            if (reader.IsStartElement(SCT_Xml.ELEMENT_DEFINE_BLOCKS))
            {
                if (reader.ReadToDescendant(SCT_Xml.ELEMENT_ENUM))
                {
                    result = new CfgItm_LUT();

                    // Each enum element adds one key/value pair to the table. After the last enum,
                    // ReadToNextSibling returns false and leaves the reader on the DefineBlockList
                    // end tag.
                    do
                    {
                        ConfigXml.SCT_Attrib_Kvp.Read_EnumKeyValuePair_Attribute(result, reader, true);
                    } while (reader.ReadToNextSibling(SCT_Xml.ELEMENT_ENUM));

                    // Steps past that end tag so that the module defines can be read next.
                    consumeExpectedEndElement();
                }
                else
                {
                    throw new XmlException(ERROR_BAD_BLOCK_LIST);
                }
            }
            else
            {
                throw new XmlException(ERROR_MISSING_BLOCK_LIST);
            }
            // The result is never null here, because both failure branches throw.
            return result;
        }


        private CfgItm_DefMod readModuleDefines()
        {
            CfgItm_DefMod result = new CfgItm_DefMod();
            // Zero DefineModule elements are allowed and give an empty result.
            while(reader.IsStartElement(SCT_Xml.ELEMENT_DEFINE_MODULE))
            {
                string id   =  reader.GetAttribute(SCT_Xml.ATTRIB_ID);
                string blockstring = reader.GetAttribute(SCT_Xml.ATTRIB_CONFIG_BLOCK);
                string hash = reader.GetAttribute(SCT_Xml.ATTRIB_HASH);

                // ConfigBlock lists the module's block names, split on SCT_Attrib.DELIMITER.
                string[] blkArray = ConfigXml.SCT_Attrib.tokenise(blockstring, ConfigXml.SCT_Attrib.DELIMITER);
              
                // Id, Hash and at least one block token are all required.
                if (blkArray.Length < 1 || hash == null || id == null)
                    throw new XmlException(ERROR_BAD_DEFINE_MODULE);


                ModuleData newMod = new ModuleData(new List<string>(blkArray), hash);

                // Each module is keyed by its Id.
                result[id] = newMod;

                // A single Read moves to the next node, and the loop goes on only while that node
                // is another DefineModule start.
                reader.Read();
            }
            
            return result;
        }

        

        private void readListDefinition()
        {
            // ShortId becomes the key in the shared dictionary, while Id is recorded as the list's
            // first reference with the value 0.
            string name = reader.GetAttribute(SCT_Xml.ATTRIB_SHORT_ID);

            string id = reader.GetAttribute(SCT_Xml.ATTRIB_ID);
     
            // A list needs at least one enum descendant, otherwise XmlException is raised.
            if (reader.ReadToDescendant(SCT_Xml.ELEMENT_ENUM))
            {
                CfgItm_LUT list = new CfgItm_LUT();
                list.listReferences.Add(id, 0);
        
                do
                {
                    ConfigXml.SCT_Attrib_Kvp.Read_EnumKeyValuePair_Attribute(list, reader, false);
                } while (reader.ReadToNextSibling(SCT_Xml.ELEMENT_ENUM));

                // ReadToNextSibling has left the reader on the DefineList end tag, which is
                // consumed before the list is stored.
                consumeExpectedEndElement();
                // Add on this Dictionary throws ArgumentException if an earlier list already used
                // the same ShortId.
                listDict.Add(name, list);
            }
            else
            {
                throw new XmlException(ERROR_BAD_DEF_LIST);
            }
        }     

        /// <summary>
        /// Called after the enum loops, where the reader must sit on the parent's end tag. Any
        /// other node counts as unexpected content and raises XmlException.
        /// </summary>
        private void consumeExpectedEndElement()
        {
            if (reader.NodeType == XmlNodeType.EndElement)
            {
                reader.Read();
            }
            else
            {
                throw new XmlException(ERROR_UNEXPECTED_ELEMENT_IN_DEFINE);
            }
        }
    }
}
