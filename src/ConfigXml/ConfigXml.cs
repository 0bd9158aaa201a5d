using System;
using System.Collections.Generic;
using System.Xml;
using ConfigItem;
using SinkConfigTool;
using System.Linq;

namespace ConfigXml
{
	#region SCT_Attrib concrete classes
	/// <summary>
	/// SCT_Attrib is the base class that is used to create "Attrib" classes.
	/// </summary>
	public abstract class SCT_Attrib
	{
		protected string			rawXmlAttribute;		// raw attribute string based the attribute node in the XML file

		protected abstract void parseXml();					// derived class parses rawXmlParam here

		/// <summary>
		/// SCT_Attrib constructor for derived classes to use to create attribute objects.
		/// </summary>
		/// <param name="attribute">This is the attribute string to be converted.</param>
		public SCT_Attrib(string attribute)
		{
			rawXmlAttribute = attribute;
			return;
		}

		/// <summary>
		/// Tokenises an attribute string based on a delimiter string.
		/// 
		/// Method exposed for possible use by external code. All whitespace is trimmed.
		/// </summary>
		/// <param name="str">String to tokenise.</param>
		/// <param name="delimStr">Delimiter string.</param>
		/// <returns>An array of strings, being the tokens.</returns>
		public static string[] tokenise(String str, string delimStr)
		{
			// Every character of delimStr splits on its own, so the string is a set of delimiters,
			// not a sequence.
			Char[] delims = delimStr.ToCharArray();
			// Empty tokens are dropped before trimming, so "a, ,b" gives three tokens: "a", "" and
			// "b".
			string[] cleanedTokens = str.Split(delims, StringSplitOptions.RemoveEmptyEntries);

			for (int i = 0; i < cleanedTokens.Length; i++)
			{
				cleanedTokens[i] = cleanedTokens[i].Trim();
			}

			return cleanedTokens;
		}

		/// <summary>
		/// Tokenises the <c>rawXmlAttribute</c> string based on a delimiter string.
		/// 
		/// Usage follows from the existing pattern of derived classes. All whitespace is trimmed.
		/// </summary>
		/// <param name="delimStr">Delimiter string.</param>
		/// <returns>An array of strings, being the tokens.</returns>
		protected string[] tokenise(string delimStr)
		{
			return SCT_Attrib.tokenise(rawXmlAttribute, delimStr);
		}

		/// <summary>
		/// Extracts an attribute token by removing its field header.
		/// </summary>
		/// <param name="tokens">The tokens of the attribute.</param>
		/// <param name="tokenNum">Index of the token to extract.</param>
		/// <param name="fieldHdr">Expected field header of the token.</param>
		protected void parseToken(string[] tokens, ushort tokenNum, string fieldHdr)
		{
			// The header match is case-sensitive and must sit at the very start of the trimmed
			// token. A missing token makes tokens[tokenNum] throw IndexOutOfRangeException.
			if(tokens[tokenNum].StartsWith(fieldHdr))
			{
				tokens[tokenNum] = tokens[tokenNum].Substring(fieldHdr.Length);
			}
			else
			{
				throw new Exception("Incorrect string detected for " + this.ToString()
						+ ", correct field header should be "
						+ fieldHdr);
			}
		}

		/// <summary>
		/// A static field that is not readonly, so any assignment changes how every attribute
		/// subclass tokenises.
		/// </summary>
		public static string DELIMITER = ",";
	}


	/// <summary>
	/// This class encapsulates attribute code for the EnableControl.
	/// </summary>
	public class SCT_Attrib_EnableControl : SCT_Attrib
	{
		private string	cfgItemId;					// CfgDataItem name of which CfgDataItem this EnableControl attribute
		private ushort	idToEnable;					// in the parent CfgDataItemTable changes the EnabledState of

		public const string	enableValStr = "ValueToEnable=";		// match to the attribute name tag in CfgItemSetData.xml
		public const string	configItemStr = "ConfigItemId=";		// match to the attribute name tag in CfgItemSetData.xml

		/// <summary>
		/// SCT_Attrib_EnableControl constructor.
		/// </summary>
		/// <param name="rawXmlAttribute">Raw attribute read from the XML file.</param>
		public SCT_Attrib_EnableControl(string rawXmlAttribute)
			: base (rawXmlAttribute)
		{
			cfgItemId = null;
			idToEnable = 0;
			// parseXml runs inside the constructor, so the object is fully parsed or left with its
			// defaults once construction returns.
			parseXml();
			return;
		}

		/// <summary>
		/// Returns the CfgDataItem name property this SCT_Attrib_EnableControl.
		/// </summary>
		/// <returns>This function returns the CfgDataItem name.</returns>
		public string getCgfItemId()
		{
			return(cfgItemId);
		}

		/// <summary>
		/// Returns the idToEnable property this SCT_Attrib_EnableControl.
		/// </summary>
		/// <returns>This function returns the idToEnable.</returns>
		public ushort getIdToEnable()
		{
			return(idToEnable);
		}

		#region Private functions and properties
		protected override void parseXml()
		{
			try
			{
				string[] tokens = tokenise(DELIMITER);
				parseToken(tokens, 0, enableValStr);
				parseToken(tokens, 1, configItemStr);
		
				idToEnable = Convert.ToUInt16(tokens[0]);
				cfgItemId = tokens[1];
			}
			catch(Exception except)
			{
				// A malformed attribute is reported as a diagnostic and not thrown, leaving
				// idToEnable as 0 and cfgItemId as null. Callers must allow for those defaults.
				ErrorCollector.Report(ErrorCollector.Severity.DIAGNOSTIC,
						ErrorCollector.Channel.XML,
						except.Message + "in Configuration Set Definitions XML file.");
			}
		}
		#endregion
	}


	/// <summary>
	/// This class encapsulates attribute code for a value range.
	/// </summary>
	public class SCT_Attrib_Range : SCT_Attrib
	{
		private long	min;					// applicable range minimum
		private long	max;					// applicable range maximum

		public const string	rangeMinStr   = "Min=";			// match to the attribute name tag in CfgItemSetData.xml
		public const string	rangeMaxStr   = "Max=";			// match to the attribute name tag in CfgItemSetData.xml

		/// <summary>
		/// SCT_Attrib_Range constructor.
		/// </summary>
		/// <param name="rawXmlAttribute">Raw attribute read from the XML file.</param>
		public SCT_Attrib_Range(string rawXmlAttribute)
			: base (rawXmlAttribute)
		{
			min = 0;
			max = 0;
			parseXml();
			return;
		}

		/// <summary>
		/// Returns the min property this SCT_Attrib_Range.
		/// </summary>
		/// <returns>This function returns the min.</returns>
		public long getMin()
		{
			return(min);
		}

		/// <summary>
		/// Returns the max property this SCT_Attrib_Range.
		/// </summary>
		/// <returns>This function returns the max.</returns>
		public long getMax()
		{
			return(max);
		}

		#region Private functions and properties
		protected override void parseXml()
		{
			try
			{
				string[] tokens = tokenise(DELIMITER);
				parseToken(tokens, 0, rangeMinStr);
				parseToken(tokens, 1, rangeMaxStr);
		
				// Parse errors go to ErrorCollector, so a bad range leaves min and max at 0 and
				// they stay in use.
				min = Convert.ToInt64(tokens[0]);
				max = Convert.ToInt64(tokens[1]);
			}
			catch(Exception except)
			{
				ErrorCollector.Report(ErrorCollector.Severity.DIAGNOSTIC,
						ErrorCollector.Channel.XML,
						except.Message + "in Configuration Set Definitions XML file.");
			}
		}
		#endregion
	}


	/// <summary>
	/// SCT_Attrib_Location is the base class that is used to create "Attrib" classes.
	/// </summary>
	public abstract class SCT_Attrib_Location : SCT_Attrib
	{
		public ushort		cfgBlockId;					// index to the block  to be read from
		public ushort		wordOffset;					// this marks the offset by which the item is located from
														// the beginning of configuration block

		protected const string BLOCK_ID_IS_OVERLOADED_BY_PATTERN_ARRAY = "Relative";
		protected const string blockIdStr = "BlockId=";
		protected const string wordOffsetStr = "Word=";

		/// <summary>
		/// SCT_Attrib_Location constructor for derived classes to use to create attribute objects.
		/// </summary>
		/// <param name="rawXmlAttribute">This is the attribute string to be converted.</param>
		public SCT_Attrib_Location(string rawXmlAttribute)
			: base(rawXmlAttribute)
		{}

		/// <summary>
		/// The raw attribute is empty because the values are given directly; parseXml is not called
		/// on this path.
		/// </summary>
		public SCT_Attrib_Location(ushort blockId, ushort wordOffs) : base("")
		{
			cfgBlockId = blockId; 
			wordOffset = wordOffs;
		}
		
		public abstract void writeXml(XmlWriter xmlWriter);
	}


	/// <summary>
	/// This class encapsulates attribute code for what represents a single item location.
	/// </summary>
	public class SCT_Attrib_LocationItem : SCT_Attrib_Location
	{
		private CfgItmAttr LocationData;				// attributes to read -> intermediate result

		private const string bitOffsetStr = "Bit=";
		private const string bitMaskSizeStr = "Size=";

		/// <summary>
		/// SCT_Attrib_LocationItem constructor.
		/// </summary>
		/// <param name="rawXmlAttribute">Raw attribute read from the XML file.</param>
		public SCT_Attrib_LocationItem(string rawXmlAttribute) : base (rawXmlAttribute)
		{
			LocationData = new CfgItmAttr();
			parseXml();
			return;
		}

		/// <summary>
		/// Returns the location attributes read from the XML attribute.
		/// </summary>
		/// <returns>This function returns a CfgItmAttr structure.</returns>
		public CfgItmAttr getLocationData()
		{
			return (LocationData);
		}

		public static string AttributeValue(CfgItmAttr att)
		{
			string locationAttribVal = 
				blockIdStr + att.blockId + ", " + 
				wordOffsetStr + att.wordPos + ", " + 
				bitOffsetStr + att.bitPos + ", " + 
				bitMaskSizeStr + att.sizeInBits;

			return locationAttribVal;
		}

		#region Private functions and properties

		public override void writeXml(XmlWriter xmlWriter)
		{
		}

		protected override void parseXml()
		{
			string[] tokens = tokenise(DELIMITER);

			// The token count is not checked, so fewer than four tokens throws
			// IndexOutOfRangeException before SCT_Exception can be raised. Extra tokens are
			// ignored.
			if ((tokens[0].StartsWith(blockIdStr)) &&
				(tokens[1].StartsWith(wordOffsetStr)) &&
				(tokens[2].StartsWith(bitOffsetStr)) &&
				(tokens[3].StartsWith(bitMaskSizeStr)))
			{
				string cleanVal = tokens[0].Substring(blockIdStr.Length);
				// The literal "Relative" stands in for a block id and maps to 0; the real block is
				// supplied elsewhere by a pattern array.
				if (cleanVal == BLOCK_ID_IS_OVERLOADED_BY_PATTERN_ARRAY)
				{
					LocationData.blockId = 0;
				}
				else
				{
					LocationData.blockId = Convert.ToUInt16(cleanVal);
				}

				cleanVal = tokens[1].Substring(wordOffsetStr.Length);
				LocationData.wordPos = Convert.ToUInt16(cleanVal);

				cleanVal = tokens[2].Substring(bitOffsetStr.Length);
				LocationData.bitPos = Convert.ToUInt16(cleanVal);

				cleanVal = tokens[3].Substring(bitMaskSizeStr.Length);
				LocationData.sizeInBits = Convert.ToUInt16(cleanVal);
			}
			else
			{
				throw new SinkConfigTool.SCT_Exception("Could not read Location data attribute of CfgItem.");
			}
		}
		#endregion
	}


	/// <summary>
	/// This class encapsulates attribute code for what represents a pattern array location.
	/// </summary>
	public class SCT_Attrib_LocationPattern : SCT_Attrib_Location
	{
		public ushort		patternSizeInWords;				// size (in 16bit words) of the repetitive (pattern) part

		private const string patternSizeStr = "PatternSize=";

		// Constructor for SCT_Attrib_Location to use to build the attribute from values.
		public SCT_Attrib_LocationPattern(ushort blockId, ushort wordOffs, ushort pattSize)
			: base(blockId, wordOffs)
		{
			patternSizeInWords = pattSize;
			return;
		}

		// Constructor for SCT_Attrib_Location to use to build the attribute from an XML reader.
		public SCT_Attrib_LocationPattern(string rawXmlAttribute)
			: base (rawXmlAttribute)
		{
			parseXml();
			return;
		}

		public override void writeXml(XmlWriter xmlWriter)
		{
			// The format mirrors what parseXml accepts: the same headers, separated by ", ", which
			// tokenise splits on commas and then trims.
			string patternLocationAttribValue = 
				blockIdStr + cfgBlockId + ", " +
				wordOffsetStr + wordOffset + ", " +
				patternSizeStr + patternSizeInWords;

			xmlWriter.WriteAttributeString("LocationPatternArray",
											patternLocationAttribValue);
		}

		#region Private functions and properties
		protected override void parseXml()
		{
			string[] tokens = tokenise(DELIMITER);

			if (tokens.Length == 3)
			{
				// A token with the wrong header is skipped silently and its field keeps its
				// default of 0. Only the token count is enforced.
				if (tokens[0].StartsWith(blockIdStr))
				{
					string cleanVal = tokens[0].Substring(blockIdStr.Length);
					cfgBlockId = Convert.ToUInt16(cleanVal);
				}

				if (tokens[1].StartsWith(wordOffsetStr))
				{
					string cleanVal = tokens[1].Substring(wordOffsetStr.Length);
					wordOffset = Convert.ToUInt16(cleanVal);
				}

				if (tokens[2].StartsWith(patternSizeStr))
				{
					string cleanVal = tokens[2].Substring(patternSizeStr.Length);
					patternSizeInWords = Convert.ToUInt16(cleanVal);
				}
			}
			else
			{
				throw new System.Xml.XmlException("PatternArray LocationPattern Attribute ");
			}
		}
		#endregion
	}


	/// <summary>
	/// This class encapsulates attribute code for what represents a CfgItm_Str.
	/// </summary>
	public class SCT_Attrib_LocationString : SCT_Attrib_Location
	{
		/// <summary>
		/// Two characters pack into each 16-bit word, so a MaxStrLenBytes of 10 takes 5 words.
		/// </summary>
		public ushort		maxStrLenBytes;				// strings in RAM hold two chars per word and
														// there is no allowance for a NULL terminator
														// The LocationString attributes should
														// indicate the max number of chars expected to
														// prevent writing outside the file

		private const string maxStrLenBytesStr = "MaxStrLenBytes=";

		/// <summary>
		/// SCT_Attrib_LocationString constructor.
		/// </summary>
		/// <param name="rawXmlAttribute">Raw attribute read from the XML file.</param>
		public SCT_Attrib_LocationString(string rawXmlAttribute) : base (rawXmlAttribute)
		{
			parseXml();
			return;
		}

		public static string AttributeValue(CfgItmAttr att, ushort maxStrLen)
		{
			string strMetadataString =
                blockIdStr + att.blockId + ", " +
                wordOffsetStr + att.wordPos + ", " +
				maxStrLenBytesStr + maxStrLen;

			return strMetadataString;
		}

		#region Private functions and properties

		public override void writeXml(XmlWriter xmlWriter)
		{
		}

		protected override void parseXml()
		{
			string[] tokens = tokenise(DELIMITER);

			if (tokens.Length == 3)
			{
				if (tokens[0].StartsWith(blockIdStr))
				{
					string cleanVal = tokens[0].Substring(blockIdStr.Length);
					if (cleanVal == BLOCK_ID_IS_OVERLOADED_BY_PATTERN_ARRAY)
					{
						cfgBlockId = 0;
					}
					else
					{
						cfgBlockId = Convert.ToUInt16(cleanVal);
					}
				}


				if (tokens[1].StartsWith(wordOffsetStr))
				{
					string cleanVal = tokens[1].Substring(wordOffsetStr.Length);
					wordOffset = Convert.ToUInt16(cleanVal);
				}

				if (tokens[2].StartsWith(maxStrLenBytesStr))
				{
					string cleanVal = tokens[2].Substring(maxStrLenBytesStr.Length);
					maxStrLenBytes = Convert.ToUInt16(cleanVal);
				}
			}
			else
			{
				throw new System.Xml.XmlException("PatternArray LocationString Attribute ");
			}
		}
		#endregion		
	}


	/// <summary>
	/// This class encapsulates attribute code for what represents a CfgItm_UInt32.
	/// </summary> 
	public class SCT_Attrib_LocationULong : SCT_Attrib_Location
	{
		private CfgItmAttrMW LocationData;				// attributes to read -> intermediate result

		private const string msWordOffset = "MsWord=";
		private const string msBitOffsetStr = "MsBit=";
		private const string msBitMaskSizeStr = "MsSize=";

		private const string lsWordOffset = "LsWord=";
		private const string lsBitOffsetStr = "LsBit=";
		private const string lsBitMaskSizeStr = "LsSize=";

		/// <summary>
		/// SCT_Attrib_LocationULong constructor.
		/// </summary>
		/// <param name="rawXmlAttribute">Raw attribute read from the XML file.</param>
		public SCT_Attrib_LocationULong(string rawXmlAttribute) : base (rawXmlAttribute)
		{
			LocationData = new CfgItmAttrMW();
			parseXml();
			return;
		}

		/// <summary>
		/// Returns the location attributes read from the XML attribute.
		/// </summary>
		/// <returns>This function returns a CfgItmAttrMW structure.</returns>
		public CfgItmAttrMW getLocationData()
		{
			return (LocationData);
		}

		public static string AttributeValue(CfgItmAttrMW att)
		{
			string locationAttribVal = 
				blockIdStr + att.blockId + ", " + 
				msWordOffset + att.MsWordPos + ", " + 
				msBitOffsetStr + att.MsBitPos + ", " + 
				msBitMaskSizeStr + att.MsSizeInBits + ", " +
				lsWordOffset + att.LsWordPos + ", " + 
				lsBitOffsetStr + att.LsBitPos + ", " + 
				lsBitMaskSizeStr + att.LsSizeInBits;

			return locationAttribVal;
		}

		#region Private functions and properties


		public override void writeXml(XmlWriter xmlWriter)
		{
		}

		protected override void parseXml()
		{
			string[] tokens = tokenise(DELIMITER);

			if ((tokens.Length == 7)					 	 &&
				(tokens[0].StartsWith(blockIdStr))       && 
				(tokens[1].StartsWith(msWordOffset))     && 
				(tokens[2].StartsWith(msBitOffsetStr))   && 
				(tokens[3].StartsWith(msBitMaskSizeStr)) && 
				(tokens[4].StartsWith(lsWordOffset))     && 
				(tokens[5].StartsWith(lsBitOffsetStr))   && 
				(tokens[6].StartsWith(lsBitMaskSizeStr)))
			{
				CfgItmAttrMW attribsRead = new CfgItmAttrMW();            

				// block Id
				string cleanVal = tokens[0].Substring(blockIdStr.Length);
				if (cleanVal == BLOCK_ID_IS_OVERLOADED_BY_PATTERN_ARRAY)
				{
					attribsRead.blockId = 0;
				}
				else
				{
					attribsRead.blockId = Convert.ToUInt16(cleanVal);
				}

				cleanVal = tokens[1].Substring(msWordOffset.Length);
				attribsRead.MsWordPos = Convert.ToUInt16(cleanVal);

				cleanVal = tokens[2].Substring(msBitOffsetStr.Length);
				attribsRead.MsBitPos = Convert.ToUInt16(cleanVal);

				cleanVal = tokens[3].Substring(msBitMaskSizeStr.Length);
				attribsRead.MsSizeInBits = Convert.ToUInt16(cleanVal);

				cleanVal = tokens[4].Substring(lsWordOffset.Length);
				attribsRead.LsWordPos = Convert.ToUInt16(cleanVal);

				cleanVal = tokens[5].Substring(lsBitOffsetStr.Length);
				attribsRead.LsBitPos = Convert.ToUInt16(cleanVal);

				cleanVal = tokens[6].Substring(lsBitMaskSizeStr.Length);
				attribsRead.LsSizeInBits = Convert.ToUInt16(cleanVal);

				// The result is assigned only after all seven fields parse, so a conversion
				// failure partway through leaves the earlier LocationData unchanged.
				LocationData = attribsRead;
			}
			else
			{
				throw new SinkConfigTool.SCT_Exception("Could not read LocationUlong data attribute of CfgItem.");
			}
		}
		#endregion
	}


	/// <summary>
	/// This class reads an XML enum item's key & value attributes into a lookup table.
	/// </summary>
	public class SCT_Attrib_Kvp
	{
		public static void Read_EnumKeyValuePair_Attribute(CfgItm_LUT List_Table, XmlReader xmlReader, bool trimSpacesFromKey)
		{
			string value_string = xmlReader.GetAttribute("value");
			string key_string = xmlReader.GetAttribute("key");

			if (trimSpacesFromKey)
			{
				// With trimming off, a key with surrounding spaces is stored as it stands and
				// counts as a different key from its trimmed form.
				key_string = key_string.Trim();
			}
			// Only a lowercase "0x" prefix switches to hex; for example "0x1F" gives 31. Any other
			// value is parsed as decimal. A missing value or key attribute throws
			// NullReferenceException.
			if (value_string.StartsWith("0x"))
			{
				// List_Table.Add is assumed to reject a duplicate key, so the same key appearing
				// twice would fail the import.
				List_Table.Add(key_string, Convert.ToUInt16(value_string.Remove(0, 2), 16));  
			}
			else
			{  
				List_Table.Add(key_string, Convert.ToUInt16(value_string));
			}
		}
	}


	/// <summary>
	/// This class encapsulates the workings of converting an XML node (in this case "ConfigItem")
	/// within the current node context into an CfgItemTable.
	/// It holds references to the XML reader and the list dictionary.
	/// </summary>
	public class SCT_XmlItemTable
	{
		#region Data
		// Private objects
		private XmlReader reader;
		private SCT_ListDict listDict;
		#endregion

		#region Error reports
		private const string ERROR_BAD_CFG_ITM_ID    = "XML reader has encountered a Config Item without an Id attribute.";
		private const string ERROR_BAD_CFG_ITM_TYPE  = "XML reader has encountered an unknown Config Item type.";
		private const string ERROR_BAD_BITFIELD      = "XML reader has encountered a BitField type Config Item with an incomplete definition.";
		private const string ERROR_BAD_ENUM_DISABLER = "XML reader has encountered a Enum Disabler type Config Item with an incomplete definition.";
		private const string ERROR_BAD_ENUM          = "XML reader has encountered a Enum type Config Item with an incomplete definition.";
		private const string ERROR_UNDEFINED_LIST    = "XML reader has encountered a List reference in a Config Item that wasn't previously defined.";
		private const string ERROR_UNDEFINED_LOCATION= "XML reader has encountered a Config Item definition without a Location attribute.";
		#endregion


		#region Constructors etc
		/// <summary>
		/// This is the constructor for SCT_XmlItemTable.
		/// </summary>
		/// <param name="xmlReader">Initial value of the reader property.</param>
		/// <param name="lists">Initial value of the listDict property</param>
		public SCT_XmlItemTable(XmlReader xmlReader, SCT_ListDict lists)
		{
			reader = xmlReader;
			listDict = lists;
		}
		#endregion

		#region External Functions and properties

		/// <summary>
		/// This public function is the user to execute the Sub macro of underlying 
		/// XML reading actions.
		/// </summary>
		/// <returns>This function returns a new CfgItemTable object.</returns>
		public CfgItemTable import()
		{
			CfgItemTable Table = new CfgItemTable();

			// We enter the DO loop with the assumption that the caller positioned the XML reader to
			// the first ConfigItem node
			do
			{
				string cfgItemId = reader.GetAttribute("Id");
				if (cfgItemId == null)
				{
					throw new XmlException(ERROR_BAD_CFG_ITM_ID);
				}

				string cfgItemDescText = reader.GetAttribute("Desc");			// help box description is optional

				CfgItmAttr attrib = null;

				// three possible ways to give the Location...
				//    1. attribute LocationItem="BlockId, Word, Bit, Size"
				//    2. attribute LocationString="BlockId, Word, MaxStrLenBytes"
				//    3. attribute LocationUlong="BlockId, MsWord, MsBit, MsSize, LsWord, LsBit, LsSize"

				string strAttrib = reader.GetAttribute("LocationItem");						// read item location
				// The location attributes are checked in order, and a later one overwrites an
				// earlier one, so LocationUlong takes precedence if several are given.
				if (!string.IsNullOrEmpty(strAttrib))
				{
					SCT_Attrib_LocationItem attribLocation = new SCT_Attrib_LocationItem(strAttrib);
					attrib = attribLocation.getLocationData();
				}

                ushort maxStrBytes = 0;
				strAttrib = reader.GetAttribute("LocationString");						// read string location and size
				if (!string.IsNullOrEmpty(strAttrib))
				{
					SCT_Attrib_LocationString attribLocation = new SCT_Attrib_LocationString(strAttrib);
					attrib = new CfgItmAttr();
					attrib.blockId = attribLocation.cfgBlockId;
					attrib.wordPos = attribLocation.wordOffset;
					// A string is placed as a run of whole words, so its size per word is fixed at
					// 16 bits.
					attrib.sizeInBits = 16;
                    maxStrBytes = attribLocation.maxStrLenBytes;
				}

				strAttrib = reader.GetAttribute("LocationUlong");						// read item MS & LS locations
				if (!string.IsNullOrEmpty(strAttrib))
				{
					SCT_Attrib_LocationULong attribLocation = new SCT_Attrib_LocationULong(strAttrib);
					attrib = attribLocation.getLocationData();	
				}

				if (attrib == null)
				{
					throw new XmlException(ERROR_UNDEFINED_LOCATION);
				}

				strAttrib = reader.GetAttribute("Multiplier");							// multiplier is optional
				if (strAttrib != null)
				{
					attrib.multiplier = Convert.ToInt16(strAttrib);
				}

				strAttrib = reader.GetAttribute("PresentHex");							// presentHex is optional
				if (strAttrib != null)
				{
					// The comparison is exact and case-sensitive, so "True" or "1" read as false.
					attrib.presentHex = (strAttrib.Equals("true") ? true : false);
				}

				strAttrib = reader.GetAttribute("EnableTrackBar");						// enableTrackBar is optional
				if (strAttrib != null)
				{
					attrib.enableTrackBar = (strAttrib.Equals("true") ? true : false);
				}

				strAttrib = reader.GetAttribute("Range");								// read optional range limit
				if (!string.IsNullOrEmpty(strAttrib))
				{
					SCT_Attrib_Range attribLocation = new SCT_Attrib_Range(strAttrib);
					attrib.range.Set(attribLocation.getMin(), attribLocation.getMax());
				}


				// This is the main part of the import function
				// 1. determine the element type
				// 2. setup any list data

				string cfgItemType = reader.GetAttribute("Type");
				// A missing Type attribute makes cfgItemType null, and the first Equals call below
				// then throws NullReferenceException.
				string strValue = reader.GetAttribute("value");
				int value = 0;
				if (strValue != null)
				{
					// radix handling is up to the config item
					if (cfgItemType.Equals("bool")  ||
						cfgItemType.Equals("bitfield")      ||
						cfgItemType.Equals("enum")          ||
						cfgItemType.Equals("enum_disabler") ||
						cfgItemType.Equals("uint")          ||
						cfgItemType.Equals("ulong"))
					{
						// Default values for these types are always hex, even without a "0x"
						// prefix, so "10" means 16. Values for "int" are decimal.
						value = Convert.ToInt32(strValue, 16);
					}
					else if (cfgItemType.Equals("int"))
					{
						value = Convert.ToInt32(strValue);
					}
				}

				CfgItm_Base newItem = null;

				if (cfgItemType.Equals("bool"))
				{
					bool boolValue = false;
					if (strValue != null && value != 0)
					{
						boolValue = true;
					}
					newItem = new CfgItm_Gen<bool>(cfgItemId, eTypeId.Bool, attrib, boolValue);
				}
				else if (cfgItemType.Equals("int"))
				{
					if (strValue == null)
					{
						// With no default given, the item starts at its range minimum. An unset
						// range gives 0.
						value = (short)(attrib.range.GetMin());
					}
					newItem = new CfgItm_Gen<Int16>(cfgItemId, eTypeId.Int16, attrib, Convert.ToInt16(value));
				}
				else if (cfgItemType.Equals("uint"))
				{
					if (strValue == null)
					{
						value = (ushort)(attrib.range.GetMin());
					}
					newItem = new CfgItm_Gen<UInt16>(cfgItemId, eTypeId.UInt16, attrib, Convert.ToUInt16(value));
				}
				else if (cfgItemType.Equals("ulong"))
				{
					// The "as" cast yields null unless the location came from LocationUlong.
					CfgItm_UInt32 temp = new CfgItm_UInt32(cfgItemId, eTypeId.UInt32, attrib as CfgItmAttrMW);
					newItem = temp;
					if (strValue != null)
						{   
						// The value is parsed again as a full 32-bit hex number, since the earlier
						// Int32 parse overflows above 0x7FFFFFFF.
						UInt32 val32 = Convert.ToUInt32(strValue, 16);
						temp.Initialise(val32);
					}
				}
				else if (cfgItemType.Equals("AsciiString"))
				{
                    bool useNullTerminator = false;
                    string validChars = reader.GetAttribute("ValidChars");
					// The null terminator is always off here, so the whole MaxStrLenBytes can hold
					// characters.
					CfgItm_Str temp = new CfgItm_Str(cfgItemId, eTypeId.AsciiString, attrib, useNullTerminator, maxStrBytes, validChars);
					newItem = temp;
					if (strValue != null)
					{
						temp.Initialise(strValue);
					}
				}		  
				else if(cfgItemType.Equals("enum"))
				{
					// Sorting is turned on only by "true". Anything else leaves the attribute's
					// current sortEnums value as it is.
					string showOrderedStr = reader.GetAttribute("ShowOrdered");
					if (showOrderedStr != null && showOrderedStr.Equals("true"))
					{
						attrib.sortEnums = true;
					}

					CfgItm_LUT LUT = new CfgItm_LUT();
					// Reading the child nodes moves the shared reader into this item's subtree;
					// the ReadToNextSibling at the end of the loop then depends on where this
					// leaves it.
					setupEnumLUT(LUT, attrib.sortEnums);
					CfgItm_Enum temp;
					if (strValue == null)
					{
						temp = new CfgItm_Enum(cfgItemId, eTypeId.Enum, LUT, attrib);
					}
					else
					{
						// The default is parsed as hex straight from strValue, matching the parse
						// of value above.
						temp = new CfgItm_Enum(cfgItemId, eTypeId.Enum, LUT,
							attrib, Convert.ToUInt16(strValue, 16)); 
					}
					newItem = temp;
				}
				else if(cfgItemType.Equals("enum_disabler"))
				{
					// setup the LUT for validValues
					// setup the col to hold the Disables for elements of the LUT list
					CfgItm_LUT LUT = new CfgItm_LUT();
					CfgItm_Disables DisableCol = new CfgItm_Disables();
					setupEnumDisablerLUT(LUT, DisableCol);
					CfgItm_EnumDisabler temp = new CfgItm_EnumDisabler(cfgItemId, eTypeId.EnumDisabler, LUT, DisableCol, attrib);
					if (strValue != null)
					{
						// The value is applied both as the current setting, which selects its
						// symbol, and as the initial value.
						temp.setValue(Convert.ToUInt16(value));
						temp.Initialise(Convert.ToUInt16(value));
					}
					newItem = temp;
				}
				else if(cfgItemType.Equals("bitfield"))
				{
					// setup the LUT for validValues
					CfgItm_LUT ValidValues = new CfgItm_LUT();
					setupBitFieldLUT(ValidValues);
					CfgItm_BitField temp = new CfgItm_BitField(cfgItemId, eTypeId.Bitfield, ValidValues, attrib);
					// Set the current bit setting according to the configuration item's default value.
					if (strValue != null)
					{
						temp.setValue(Convert.ToUInt16(value));
					}
					newItem = temp;
				}
				else
				{
					// error that xml value for Type is unrecognised #BadCfgItemXml
					throw new XmlException(ERROR_BAD_CFG_ITM_TYPE);
				}

				// Help is null when Desc is absent.
				newItem.Help = cfgItemDescText;
				Table.Columns.Add(newItem);

			// The DO loop requires us to move onto the next ConfigItem node in preparation for the next
			// iteration of the loop. If this is the last item in the list, we won't be able to read the
			// next item so the while() test fails as do we.
			} while(reader.ReadToNextSibling("ConfigItem"));

			return(Table);
		}
		#endregion

		#region Private functions and properties
		/// <summary>
		/// This function handles reading the List_Table for an enumeration CfgItm_??? type.
		/// </summary>
		/// <param name="List_Table">Out param: This is an loaded IStringValue directory - ie value_string -> match code.</param>
		/// <param name="sortEnumLUT">If set, the lookup table is sorted by key.</param>
		private void setupEnumLUT(CfgItm_LUT List_Table, bool sortEnumLUT)
		{
			// The ConfigItem node has several sub-nodes so it may not be set to the node we want.
			reader.Read();						// Go down the next xml level
			// skip over ##XmlComments##
			while(reader.NodeType == XmlNodeType.Comment)
			{
				reader.Read();
			}
			if(reader.Name.Equals("enum"))		// Start reading the enums created using the Sink config editor
			{
				do
				{
					SCT_Attrib_Kvp.Read_EnumKeyValuePair_Attribute(List_Table, reader, false);
				} while (reader.ReadToNextSibling("enum"));
			}
			else if(reader.Name.Equals("List"))	// Start reading the enums created using the build perl scripts
			{
				do
				{                   
					string list_name = reader.GetAttribute("use");          
					CfgItm_LUT temp_List_Table = null;

					// Lists must be defined before they are referenced, because the lookup goes
					// only through the already-loaded listDict.
					if (!listDict.TryGetValue(list_name, out temp_List_Table))
					{
						throw new XmlException(ERROR_UNDEFINED_LIST);
					}

					// Handle optional list prefix attribute
					ushort slot_offset = 0;
					ushort slot_increment = 0;
					string prefix = reader.GetAttribute("prefix");
					if (prefix != null)
					{
						// The prefix must carry a two-character prefix such as "0x" and is hex.
						// For example "0x02" gives increment 2 and offset 0x200.
						slot_increment = Convert.ToUInt16(prefix.Remove(0, 2), 16);
						slot_offset = Convert.ToUInt16(slot_increment << 8);
					}
					
					// Now iterate through the list and copy the list to the caller's List_Table substituting any prefix offset:
					foreach (KeyValuePair<string, ushort> pair in temp_List_Table)
					{
						// Convert.ToUInt16 throws OverflowException if offset plus value goes past
						// 0xFFFF. A key already present from another list also fails Add.
						List_Table.Add(pair.Key, Convert.ToUInt16(slot_offset + pair.Value));
					}
					// The increment, not the offset, is stored per list name, so the list
					// reference records the prefix as it was written.
					List_Table.listReferences.Add(list_name, slot_increment);
				} while (reader.ReadToNextSibling("List"));
			}
			else
			{
				throw new XmlException(ERROR_BAD_ENUM);
			}

			// Sort enum lookup table by alphabet
			// Note: bitfields are not sorted irrespective of the value set in the config file as they are checkboxes, not enums
			if(sortEnumLUT)
			{
				//Create a sorted dictionary based on the provided list
				SortedDictionary<string, ushort> temp_List_Table_Sorted = new SortedDictionary<string, ushort>();

				// A copy through a SortedDictionary orders the keys ordinally by the default
				// comparer. This works only if List_Table keeps insertion order after Clear.
				foreach(KeyValuePair<string, ushort> pair in List_Table)
				{
					temp_List_Table_Sorted.Add(pair.Key, pair.Value);
				}
				//Clear the source dictionary so we can overwrite it with the sorted version
				List_Table.Clear();

				//Overwrite source dictionary with sorted one
				foreach(KeyValuePair<string, ushort> pair in temp_List_Table_Sorted)
				{
					List_Table.Add(pair.Key, pair.Value);
				}
			}
		}


		private void setupEnumDisablerLUT(CfgItm_LUT List_Table, CfgItm_Disables DisableTable)
		{
			if(reader.ReadToDescendant("enum"))		// Start reading the enums created using the Sink config editor
			{
				do
				{
					// Handle optional "disable="<value1>, <value2>, ..." attribute.
					// This lists the bits in the current field that need to be disabled
					// for it's parent element when it is enabled.
					string Value = reader.GetAttribute("disable");
					// An empty disable attribute is stored as null, so "no disables" has one
					// representation.
					if(String.IsNullOrEmpty(Value))
					{
						Value = null;
					}
					// The disable entry is keyed by the untrimmed key, matching the
					// trimSpacesFromKey=false call that follows.
					DisableTable.Add(reader.GetAttribute("key"), Value);
					SCT_Attrib_Kvp.Read_EnumKeyValuePair_Attribute(List_Table, reader, false);
				} while (reader.ReadToNextSibling("enum"));
			}
			else
			{
				throw new XmlException(ERROR_BAD_ENUM_DISABLER);
			}
		}


		private void setupBitFieldLUT(CfgItm_LUT List_Table)
		{
			// The ConfigItem node has several sub-nodes so it may not be set to the node we want.
			reader.Read();						// Go down the next xml level
			// skip over ##XmlComments##
			while(reader.NodeType == XmlNodeType.Comment)
			{
				reader.Read();
			}

			if(reader.Name.Equals("bitfield"))		// Start reading the enums created using the Sink config editor
			{
				do
				{
					// The value is a bit index, so value 3 becomes mask 0x0008. An index of 16 or
					// more overflows ushort and is truncated by the cast.
					ushort Value = (ushort)(1 << Convert.ToUInt16(reader.GetAttribute("value")));
					List_Table.Add(reader.GetAttribute("key"), Value);
				} while (reader.ReadToNextSibling("bitfield"));
			}
			else if(reader.Name.Equals("List"))		// Start reading the enums created using the build perl scripts
			{
				do
				{
					string list_name = reader.GetAttribute("use");          
					CfgItm_LUT temp_List_Table = null;

					if (!listDict.TryGetValue(list_name, out temp_List_Table))
					{
						throw new XmlException(ERROR_UNDEFINED_LIST);
					}
					foreach (KeyValuePair<string, ushort> pair in temp_List_Table)
					{
						// List values are treated as bit indices here, unlike the enum path, which
						// adds them as values with an offset.
						List_Table.Add(pair.Key, (ushort)(1 << pair.Value));
					}
					// Bitfield lists have no prefix, so 0 is recorded as the increment.
					List_Table.listReferences.Add(list_name, 0);
				} while (reader.ReadToNextSibling("List"));
			}
			else
			{
				throw new XmlException(ERROR_BAD_BITFIELD);
			}
		}
		#endregion
	}
	#endregion
}
