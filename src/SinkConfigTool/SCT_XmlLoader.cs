/*
 * Loads a configuration set XML document into in-memory structures. SCT_XmlLoader wraps the stream
 * in an XmlReader that ignores whitespace and checks the ConfigSet root for hardware and software
 * variants. It then passes the reader to SCT_XmlDefineReader for the definitions and to
 * SCT_XmlReader for the config items, and both share the same pattern and list dictionaries. The
 * module structure, item dictionary, optional hash and rewound stream are returned together as an
 * SCT_XmlConfigSet. RawDeviceConfigSet only bundles a stream reader with its hash and device info.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using ConfigItem;

namespace SinkConfigTool
{
    /* Purpose: Import [Configuration Set Definintion] XML as Virtual Class instances to enable 
     * dynamic configuration editing/display/output of a sink device's Config Store data.
     */

    public class RawDeviceConfigSet
    {
        public StreamReader xmlSr;
        public string configSetHash;
        public IDeviceInfo deviceInfo;

        public RawDeviceConfigSet(StreamReader sr, string md5, IDeviceInfo devInfo)
        {

            xmlSr = sr;
            configSetHash = md5;
            deviceInfo = devInfo;
        }
    }

    public class SCT_XmlLoader
    {
        private SCT_NodeDict PatternDict;
        private SCT_ListDict ListDict;
        private SCT_NodeDict setDict;
        private ModuleStructure ModStruct;

        private Stream xmlStream;
        private XmlReader xmlReader;
        private String configSetHash;
        private const String ERROR_CFG_SET_FAIL = "The import of the Configuration Set definitions has failed.";
        private const String ERROR_CFG_SET_ATTR = "Variant information in the Configuration Set definitions is incomplete.";
        private const String ERROR_BAD_CFG_SET_VER = "No or malformed Configuration Set element in the XML Definitions.";

        public static XmlReaderSettings createXmlReaderSettings()
        {
            return new XmlReaderSettings()
            {
                IgnoreWhitespace = true
            };
        }

        public SCT_XmlLoader(
                             StreamReader     sr
                            )
        {
            // Reads straight from the underlying stream, so that this same stream can be rewound
            // and handed on after the import.
            xmlStream = sr.BaseStream;
            createDictionaryObjects();
            xmlReader = XmlReader.Create(xmlStream, createXmlReaderSettings());
            // This constructor has no hash; the RawDeviceConfigSet overload sets one afterwards.
            configSetHash = null;
        }

        public SCT_XmlLoader(RawDeviceConfigSet rawConfigSet)
            : this(rawConfigSet.xmlSr)
        {
            configSetHash = rawConfigSet.configSetHash;
        }
  
        // Import entry point.
        public SCT_XmlConfigSet ImportConfigSet()
        {
            // Created before the variant check, because that check stores its results in it.
            ModStruct = new ModuleStructure();
            getConfigSetSupportedVariants(xmlReader);
            try
            {
                SCT_XmlDefineReader define_r = new SCT_XmlDefineReader(xmlReader, PatternDict, ListDict);


                // The definitions are read first and leave the reader just after DefineGroup.
                // SCT_XmlReader then continues from there, using the dictionaries they filled.
                define_r.readDefineGroup(ModStruct);


                SCT_XmlReader r = new SCT_XmlReader(PatternDict, ListDict);


                SCT_NodeDict _dict = r.ReadConfigSet(xmlReader);

                setDict = _dict;
            }
            catch (XmlException error)
            {
                // Only XmlException becomes a diagnostic report plus SCT_Exception; other
                // exceptions pass up unchanged.
                ErrorCollector.Report(ErrorCollector.Severity.DIAGNOSTIC, ErrorCollector.Channel.XML, error.Message);
                throw new SCT_Exception(ERROR_CFG_SET_FAIL);
            }

            //Bit of a hack because translation table for Input Tag (stream buttons) 
            //and some bitfields (stream buttons) should really be defined in the XML

            initButtonTranslationReference();

            // The stream must be seekable, because this rewind lets SCT_XmlConfigSet read the
            // document again from the start.
            xmlStream.Seek(0, SeekOrigin.Begin);
            return new SCT_XmlConfigSet(ModStruct, setDict, configSetHash, xmlStream);

        }

        private void initButtonTranslationReference()
        {
            CfgItm_Base t = setDict.TryGetConfigItem("Input Tag");
            if (t != null)
            {
                // This sets a static reference, so the Input Tag table from the latest import
                // applies to every CfgItm_BitField_Ref. Without that item, the previous value is
                // kept.
                CfgItm_BitField_Ref.refItemArray = (CfgItemTable) t.Table;
            }
        }

        private void createDictionaryObjects()
        {
            PatternDict = new SCT_NodeDict();
            ListDict    = new SCT_ListDict();
            setDict     = new SCT_NodeDict();
        }

        private void getConfigSetSupportedVariants(XmlReader xmlToRead)
        {
            try
            {
                // A missing ConfigSet root and any XML parse error met while reaching it both end
                // up as ERROR_BAD_CFG_SET_VER.
                if (!xmlToRead.IsStartElement(SCT_Xml.ELEMENT_CONFIG_SET))
                {
                    throw new XmlException();
                }

                ModStruct.HwVariant = xmlToRead.GetAttribute(SCT_Xml.ATTRIB_HW_VARIANT);
                ModStruct.SwVariant = xmlToRead.GetAttribute(SCT_Xml.ATTRIB_SW_VARIANT);
              
                // An absent or empty HwVariant or SwVariant attribute is rejected.
                if (String.IsNullOrEmpty(ModStruct.HwVariant)
                    ||
                    String.IsNullOrEmpty(ModStruct.SwVariant)
                   )
                {
                    throw new SCT_Exception(ERROR_CFG_SET_ATTR);
                }

                // Moves into ConfigSet so that the reader sits at its first child, where the
                // DefineGroup check expects it.
                xmlToRead.Read();
            }
            catch (XmlException)
            {
                throw new SCT_Exception(ERROR_BAD_CFG_SET_VER);
            }
        }
        
     }
}
