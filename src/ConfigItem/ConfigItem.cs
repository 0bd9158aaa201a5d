using System;
using System.Collections.Generic;

namespace ConfigItem
{
	/// <summary>
	/// A CfgItm_UInt32 is a class that represents a single configuration
	/// element. The CfgItm_UInt32 has the same layout as its parent
	/// CfgItm_Gen except that the UInt32 will use a CfgItmAttrMW as
	/// well as a CfgItmAttr.
	/// </summary>
	public class CfgItm_UInt32 : CfgItm_Gen<UInt32>, ICloneable
	{
		#region Data
		/// <summary>
		/// This configuration item's CfgItmAttrMW.
		/// </summary>
		protected CfgItmAttrMW cfgAttribMw;
		#endregion

		#region Creators
		/// <summary>
		/// Constructor for building the item out of an XML reader
		/// </summary>
		public CfgItm_UInt32()
		{}

		/// <summary>
		/// Constructor for building the item out of base class values
		/// </summary>
		public CfgItm_UInt32(string cfgName, eTypeId typeId, CfgItmAttrMW cfgAttr)
			: base(cfgName, typeId)
		{
			// The multi-word attribute is stored before Initialise runs, so the default value is
			// set with the location already in place.
			cfgAttribMw = cfgAttr;
			Initialise(0);
			return;
		}
		#endregion

		#region System Overrides
		/// <summary>
		/// This method is be used to clone the current CfgItem saving
		/// having to use reflection to figure our which type to create.
		/// It will duplicate the current CfgItem's attributes.
		/// </summary>
		public override object Clone()
		{
			CfgItm_UInt32 _clone = new CfgItm_UInt32();
			Clone(_clone);
			// Clone(_clone) copies only the base members, so the multi-word attribute is
			// deep-copied here; without it the clone would share its location with the original.
			_clone.cfgAttribMw = (CfgItmAttrMW)cfgAttribMw.Clone();		// specific to UInt32
			return(_clone);
		}
		#endregion

		#region Base Class Overrides
		/// <summary>
		/// This function can be called on the contained column type
		/// to retrieve the type's internal attributes.
		/// </summary>
		/// <returns>Returns the contained column's attributes.</returns>
		public override CfgItmAttr GetAttributes()
		{
			return(cfgAttribMw);
		}

		/// <summary>
		/// This function can be called on the contained column type
		/// to replace the type's internal attributes with new ones.
		/// </summary>
		/// <param name="newAttrib">This is a reference to the new
		/// attributes obtained from an XML file.</param>
		public override void SetAttributes(CfgItmAttr newAttrib)
		{
			// The "as" cast turns a plain CfgItmAttr into null and does not throw, so only a
			// CfgItmAttrMW keeps a usable location.
			cfgAttribMw = (newAttrib as CfgItmAttrMW);
			return;
		}
		#endregion
	}


	/// <summary>
	/// A CfgItm_Str is a class that represents a single configuration
	/// element. The CfgItm_Str has the same layout as its parent
	/// CfgItm_Gen except that it holds a string with a maximum length
	/// and an optional regular expression for valid input.
	/// </summary>
	public class CfgItm_Str : CfgItm_Gen<string>, ICloneable
	{
		#region Data
		/// <summary>
		/// With the terminator set, a fixedLength of 10 leaves room for 9 characters.
		/// </summary>
		public bool useNullTerminator;			// if set this string's max length is fixedLength-1 chars
		public ushort fixedLength;				// max string size
		public string validCharsRegExp;

		public const ushort MAX_CHAR_LIMIT = 128;
		#endregion

		#region Creators
		/// <summary>
		/// Constructor for CfgItm_Str that does not set the ValidChars attributes
		/// </summary>
		public CfgItm_Str()
		{}

		// Constructor for building the item out of base class values & attributes
		public CfgItm_Str(string cfgName, eTypeId typeId, CfgItmAttr cfgAttr,
		                  bool usesNullTerm, ushort strLen)
			: base(cfgName, typeId, cfgAttr, "")
		{
			useNullTerminator = usesNullTerm;
			fixedLength = strLen;
		}

		/// <summary>
		/// Constructor for CfgItm_Str
		/// </summary>
		/// <param name="cfgName">Name of this configuration item</param>
		/// <param name="typeId">eTypeId for this item</param>
		/// <param name="cfgAttr">Attributes of this CfgItm_Str</param>
		/// <param name="usesNullTerm">Does the string use a NULL terminator</param>
		/// <param name="strLen">maximum length of the string in bytes</param>
		public CfgItm_Str(string cfgName, eTypeId typeId, CfgItmAttr cfgAttr,
		                  bool usesNullTerm, ushort strLen, string validTextBoxChars)
			: this(cfgName, typeId, cfgAttr, usesNullTerm, strLen)
		{
			validCharsRegExp = validTextBoxChars;
		}
		#endregion

		#region System Overrides
		/// <summary>
		/// Clone is used to create another copy of the current CfgItm_Str.
		/// </summary>
		/// <returns>This function returns a reference to an object that is the clone.</returns>
		public override object Clone()
		{
			CfgItm_Str _clone = new CfgItm_Str();
			Clone(_clone);
			_clone.useNullTerminator = useNullTerminator;
			_clone.fixedLength = fixedLength;
			_clone.validCharsRegExp = validCharsRegExp;
			return(_clone);
		}
		#endregion

		#region Public Member Functions
		/// <summary>
		/// Call this function when processing a TextBox text change event to determine if the
		/// entered text matches the valid chars regular expression that was passed in the constructor.
		/// </summary>
		public bool isInputValid(string str)
		{
			bool isValid = true;
			// A null pattern accepts any input, so an item with no ValidChars attribute never
			// rejects text.
			if(validCharsRegExp != null)
			{
				// IsMatch succeeds on a match anywhere in the string unless the pattern is
				// anchored with ^ and $.
				isValid = System.Text.RegularExpressions.Regex.IsMatch(str, validCharsRegExp);
			}

			return(isValid);
		}
		#endregion
	}


	/// <summary>
	/// A derived exception that is thrown when an attempt to import a set is detected to
	/// have a different M package ID or module name, and the DTS software doesn't allow
	/// incompatible import.
	/// </summary>
	public class IncompatibleConfigSetException : Exception
	{
		public IncompatibleConfigSetException(string message) : base(message)
		{ }
	}


	/// <summary>
	/// A struct, so copies share the BlockList reference but not the Hash string field.
	/// </summary>
	public struct ModuleData
	{
		public List<string> BlockList;  // a list of the blocks contained in the module
		public string Hash;             // content hash for the module, to determine module equality

		public ModuleData(List<string> blockList, string hash)
		{
			BlockList = blockList;
			Hash = hash;
		}
	}


	/// <summary>
	/// CfgItm_DefMod is a SortedDictionary of modules that are defined in the sink defs file and whose
	/// key is the module name. ie module name -&gt; list of block names and a content hash.
	/// </summary>
	public class CfgItm_DefMod : SortedDictionary<string, ModuleData>
	{
		/// <summary>
		/// This is a default constructor for CfgItm_DefMod.
		/// It just calls the base class.
		/// </summary>
		public CfgItm_DefMod() 
		{}
	}


	/// <summary>
	/// ModuleStructure is a class that describes a package's HW and SW variants and
	/// all the blockIds and modules supported in the Sink definitions CSV file.
	/// </summary>
	public class ModuleStructure
	{
		public string HwVariant;            // hw variant (device) name
		public string SwVariant;            // sw variant (build) name

		public CfgItm_LUT BlockName2Id;     // CfgItm_LUT of block names to block ids
		public CfgItm_DefMod ModuleDefs;    // CfgItm_DefMod of the modules and their blocks

		public string DifferingModule;

		public enum ModDiff
		{
			DiffNone,
			DiffHardwareVariant,
			DiffSoftwareVariant,
			DiffNoCommonModules,       // no modules in common
			DiffModuleHashes,          // module hashes differ
		}

		/// <summary>
		/// ModuleStructure constructor.
		/// All referenced objects are set to null.
		/// </summary>
		public ModuleStructure()
		{
			HwVariant = null;
			SwVariant = null;
			BlockName2Id = null;
			ModuleDefs = null;
			DifferingModule = null;
		}

		/// <summary>
		/// Is this ModuleStructure compatible with the passed in ModuleStructure.
		/// </summary>
		/// <param name="modStruct">The ModuleStructure to check against.</param>
		/// <returns>True if compatible</returns>
		public bool isCompatibleTo(ModuleStructure modStruct)
		{
			return (CompatibilityTo(modStruct) == ModDiff.DiffNone);
		}

		/// <summary>
		/// Determine the differences between source and destination ModuleStructures.
		/// </summary>
		/// <param name="modStruct">The ModuleStructure to check against.</param>
		/// <returns>enum, ModDiff.DiffNone if there are no compatibility differences.</returns>
		public ModDiff CompatibilityTo(ModuleStructure modStruct)
		{
			// The checks run in a fixed order: hardware variant, then software variant, then
			// modules. Only the first difference found is reported.
			ModDiff _compResult = ModDiff.DiffNone;
			if(HwVariant != modStruct.HwVariant)
			{
				_compResult = ModDiff.DiffHardwareVariant;
			}
			else if(SwVariant != modStruct.SwVariant)
			{
				_compResult = ModDiff.DiffSoftwareVariant;
			}
			else
			{
				// Both ModuleDefs are SortedDictionary instances keyed by module name, so a single
				// merge-style walk finds the common keys in linear time. An empty side leaves more
				// false and gives DiffNoCommonModules.
				bool _commonModule = false;
				var _srcModEnumr = ModuleDefs.GetEnumerator();
				var _dstModEnumr = modStruct.ModuleDefs.GetEnumerator();
				bool more = _srcModEnumr.MoveNext() && _dstModEnumr.MoveNext();
				while(more)
				{
					// The string.Compare here must order keys the same way as the
					// SortedDictionary's default comparer, or the merge walk will skip modules the
					// two sides share.
					int keyDiff = string.Compare(_srcModEnumr.Current.Key, _dstModEnumr.Current.Key);
					if(keyDiff != 0)
					{
						// don't have same module keys
						if(keyDiff < 0)
						{
							// The lower key can have no match further on in the other sequence, so
							// only that enumerator moves forward.
							more = _srcModEnumr.MoveNext();
						}
						else
						{
							more = _dstModEnumr.MoveNext();
						}
					}
					else
					{
						_commonModule = true;
						
						if (_srcModEnumr.Current.Value.Hash != _dstModEnumr.Current.Value.Hash)
						{
							// The name of the first module whose hash differs is recorded for the
							// caller. The field is not cleared on a later call that finds no
							// difference.
							DifferingModule = string.Copy(_srcModEnumr.Current.Key);
							_compResult = ModDiff.DiffModuleHashes;
							break;
						}

						// The walk stops as soon as either side runs out; modules left over on the
						// other side are not compared.
						more = _srcModEnumr.MoveNext() && _dstModEnumr.MoveNext();
					}
				}

				// Matching variants with no shared module counts as incompatible even when no hash
				// differs.
				if(!_commonModule)
				{
					_compResult = ModDiff.DiffNoCommonModules;
				}
			}
			return(_compResult);
		}

		/// <summary>
		/// Compares the block names between two compatible module structures for the common modules and
		/// creates a SortedDictionary that maps the source module structure block id to the destination
		/// module structure block id.
		/// This Id list is used when determining a CfgItem value and it's default value.
		/// </summary>
		/// <param name="modStruct">The ModuleStructure to check against.</param>
		/// <returns>This function returns a SortedDictionary</returns>
		public SortedDictionary<ushort, ushort> GetBlockIdMap(ModuleStructure modStruct)
		{
			SortedDictionary<ushort, ushort> BlockIdMap = new SortedDictionary<ushort,ushort>();
			var _srcModEnumr = ModuleDefs.GetEnumerator();
			var _dstModEnumr = modStruct.ModuleDefs.GetEnumerator();
			// The same sorted merge as CompatibilityTo, so only modules present on both sides
			// contribute block mappings.
			bool more = _srcModEnumr.MoveNext() && _dstModEnumr.MoveNext();
			while(more)
			{
				int keyDiff = string.Compare(_srcModEnumr.Current.Key, _dstModEnumr.Current.Key);
				if(keyDiff != 0)
				{
					// don't have same module keys
					if(keyDiff < 0)
					{
						more = _srcModEnumr.MoveNext();
					}
					else
					{
						more = _dstModEnumr.MoveNext();
					}
				}
				else
				{
					// for each module's blocks, map the src block Id to the dst block Id
					foreach (string _srcBlockName in _srcModEnumr.Current.Value.BlockList)
					{
						// A block name missing from either BlockName2Id throws here, so call this
						// only on structures that CompatibilityTo has passed. A block listed in
						// two common modules is simply written again with the same value.
						BlockIdMap[BlockName2Id[_srcBlockName]] = modStruct.BlockName2Id[_srcBlockName];
					}
					more = _srcModEnumr.MoveNext() && _dstModEnumr.MoveNext();
				}
			}

			return BlockIdMap;
		}
	};
}
