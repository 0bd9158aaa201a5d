using SinkConfigTool;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

namespace ConfigItem
{
    // This class holds range information in terms of max/min values
    public class Range
    {
        private long Max;
        private long Min;

        // initial constructor
        public Range()
        {
            Min = long.MinValue;
            Max = long.MaxValue;
        }

        // constructor with min/max range parameters
        public Range(long valMin, long valMax)
        {
            Min = valMin;
            Max = valMax;
        }
        public void Set(long newMin, long newMax)
        {
            Min = newMin;
            Max = newMax;
        }
        public long GetMax()
        {
            return Max;
        }
        public long GetMin()
        {
            return Min;
        }
        public bool IsDefault()
        {
            // Default means neither bound was narrowed from the full long range.
            return ((Min == long.MinValue) && (Max == long.MaxValue));
        }

        public string Value()
        {
            return "Min=" + this.GetMin() + ",Max=" + this.GetMax();
        }
    }

    // Configuration item attributes
    public class CfgItmAttr : ICloneable
    {
        public UInt16 blockId;
        public UInt16 wordPos;
        public UInt16 bitPos;
        public UInt16 sizeInBits;
        public Int16 multiplier;
        public bool presentHex;             // Hint to display tools to show value in hex.
        public bool enableTrackBar;         // Hint to display tools for integer controls. 
                                            // true = show a track bar above the editable entry box
        public Range range;                 // Hint to display tools for integer controls to set minimum and
                                            // maximum range of acceptable values.

        public bool sortEnums;              // Hint to display tools for enum list as to whether the LUT list is to be sorted or unsorted

        public CfgItmAttr()
        {
            blockId = 0;
            wordPos = 0;
            bitPos = 0;
            sizeInBits = 0;
            multiplier = 1;
            presentHex = false;
            enableTrackBar = false;
            range = new Range();
            sortEnums = false;
        }

        public CfgItmAttr(UInt16 BlockId, UInt16 WordPos, UInt16 BitPos, UInt16 SizeInBits)
        {
            blockId = BlockId;
            wordPos = WordPos;
            bitPos = BitPos;
            sizeInBits = SizeInBits;
            multiplier = 1;
            presentHex = false;
            enableTrackBar = false;
            range = new Range();
            sortEnums = false;
        }

        #region Standard methods

        public virtual object Clone()
        {
            CfgItmAttr retVal = new CfgItmAttr();
            retVal.blockId = this.blockId;
            retVal.wordPos = this.wordPos;
            retVal.bitPos = this.bitPos;
            retVal.sizeInBits = this.sizeInBits;
            retVal.multiplier = this.multiplier;
            retVal.presentHex = this.presentHex;
            retVal.enableTrackBar = this.enableTrackBar;
            // The values are copied into the clone's own Range, so the two attribute objects never
            // share one Range.
            retVal.range.Set(this.range.GetMin(), this.range.GetMax());
            retVal.sortEnums = this.sortEnums;

            return retVal;
        }

        public override string ToString()
        {
            StringWriter ret = new StringWriter();

            ret.WriteLine("\tConfig Block Id:\t" + this.blockId);
            ret.WriteLine("\tBit offset:\t\t" + this.bitPos);
            ret.WriteLine("\tSize in bits:\t" + this.sizeInBits);
            ret.WriteLine("\tWord offset:\t" + this.wordPos);

            return ret.ToString();
        }
        #endregion

        public virtual string LocationAttribute(ref string value)
        {
            value = ConfigXml.SCT_Attrib_LocationItem.AttributeValue(this);
            return "LocationItem";
        }

        public static string TypeName(eTypeId type)
        {
            switch (type)
            {
                case eTypeId.Bool: return "bool";
                case eTypeId.Int16: return "int";
                case eTypeId.UInt16: return "uint";
                case eTypeId.Int32: return "long";
                case eTypeId.UInt32: return "ulong";
                case eTypeId.AsciiString: return "AsciiString";
                case eTypeId.Enum: return "enum";
                case eTypeId.EnumDisabler: return "enum_disabler";
                case eTypeId.Bitfield: return "bitfield";
                default:
                    return "XXX Unknown Type XXX";
            }
        }
    }

    // Base class for config items.
    public abstract class CfgItm_Base : DataColumn
    {
        public string Name;
        public string Help;
        public bool userWriteable;

        protected bool Modified;
        protected eTypeId TypeId;
        protected CfgItmAttr Attributes;

        public abstract string getDisplayValue(object rawValue);

        public abstract string getDisplayValue();

        public CfgItm_Base()
        {
            Name = "";
            Help = "";
            Modified = false;
            TypeId = eTypeId.Undefined;
            userWriteable = true;
        }

        public CfgItm_Base(string cfgName, eTypeId typeId) : this()
        {
            Name = cfgName;
            this.ColumnName = this.Name;
            TypeId = typeId;
        }

        public CfgItm_Base(string cfgName, eTypeId typeId, CfgItmAttr cfgAttr) : this(cfgName, typeId)
        {
            Attributes = cfgAttr;
        }

        public bool IsModified()
        {
            return Modified;
        }

        public eTypeId GetTypeId()
        {
            return TypeId;
        }

        public bool isInteger()
        {
            switch (TypeId)
            {
                case eTypeId.Int16:
                case eTypeId.Int32:
                case eTypeId.UInt16:
                case eTypeId.UInt32:
                    return true;
                default:
                    return false;
            }   
        }

        public virtual CfgItmAttr GetAttributes()
        {
            return Attributes;
        }

        public virtual void SetAttributes(CfgItmAttr newAttrib)
        {
            Attributes = newAttrib;
        }

        /// <summary>
        /// Determines whether a CfgItem is a real config item, i.e. it holds configurationparameter attributes such
        /// as word position, bit position and length.
        /// </summary>
        /// <returns>true if CfgItem is real</returns>
        public virtual bool isRealConfigItem(out CfgItmAttr attributes)
        {
            attributes = GetAttributes();
            if (attributes == null)
                return false;
            return true;
        }

        /// <summary>
        /// Determines whether the displayed name or help of the present configuration item matches given text.
        /// The string comparison is case insensitive.
        /// </summary>
        /// <param name="filterText">String value for lookup</param>
        /// <returns>true for successful match</returns>
        public virtual bool matchesFilter(string filterText)
        {
            bool found = false;

            // An empty or null filter never matches, so clearing the filter highlights nothing.
            if (String.IsNullOrEmpty(filterText))
                return (found);

            var compareInfo = CultureInfo.InvariantCulture.CompareInfo;

            if ((compareInfo.IndexOf(Name, filterText, CompareOptions.IgnoreCase) >= 0) ||
                (compareInfo.IndexOf(Help, filterText, CompareOptions.IgnoreCase) >= 0))
               found = true;
            
            return (found);
        }

        protected void Clone(CfgItm_Base target)
        {
            target.Name = Name;
            target.Modified = Modified;
            target.TypeId = TypeId;
            target.Help = Help;
            target.userWriteable = userWriteable;

            // The attributes are cloned so that editing a copy's bit location leaves the original
            // unchanged.
            if (Attributes == null)
                target.Attributes = null;
            else
                target.Attributes = (CfgItmAttr)Attributes.Clone();
        }

        public void setDataColumn(IPackedBinExtract packedBin, UInt16 pattOffset, ref DataRow row)
        {
            // ReadOnly is lifted for the duration of the write because DataRow rejects assignments
            // to a read-only column. It is restored at the end, so an exception in the switch
            // leaves the column writable.
            if (!this.userWriteable)
                ReadOnly = false;

            CfgItmAttr attribute = GetAttributes();
            var itemType = this.GetTypeId();
            switch (itemType)
            {
                case eTypeId.UInt32:
                    {
                        CfgItmAttrMW attrMW = (CfgItmAttrMW)attribute;
                        var val = packedBin.ExtractBits(attrMW, pattOffset);
                        // The stored raw value is scaled by the multiplier for display.
                        // getDataColumn divides by the same multiplier on the way back, so any
                        // remainder from the division is lost.
                        row[this.ColumnName] = val * attrMW.multiplier;
                    }
                    break;
                case eTypeId.Int16:
                    {
                        // This cast reinterprets the extracted bits as signed, so a stored 0xFFFF
                        // reads as -1 before scaling.
                        Int16 val = (Int16)packedBin.ExtractBits(attribute, pattOffset);
                        row[ColumnName] = val * attribute.multiplier;
                    }
                    break;
                case eTypeId.AsciiString:
                    {
                        CfgItm_Str strItem = (CfgItm_Str)this;
                        row[this.ColumnName] = packedBin.ExtractPackedString(strItem.fixedLength, attribute, pattOffset);
                    }
                    break;
                case eTypeId.Bool:
                case eTypeId.Enum:
                case eTypeId.EnumDisabler:
                case eTypeId.Bitfield:
                    row[this.ColumnName] = packedBin.ExtractBits(attribute, pattOffset);
                    break;
                default:
                    {
                        var val = packedBin.ExtractBits(attribute, pattOffset);
                        row[ColumnName] = val * attribute.multiplier;
                        break;
                    }
            }

            if (!this.userWriteable)
                ReadOnly = true;
        }

        public void setDataColumn(string valueStr, ref DataRow row)
        {
            if (!this.userWriteable)
                ReadOnly = false;

            CfgItmAttr attribute = GetAttributes();
            var itemType = this.GetTypeId();
            switch (itemType)
            {
                case eTypeId.UInt32:
                    {
                        // The incoming text is parsed as hexadecimal for every type except Int16
                        // and AsciiString. Int16 is parsed as decimal instead.
                        UInt32 val = Convert.ToUInt32(valueStr, 16);
                        row[this.ColumnName] = val * ((CfgItmAttrMW)attribute).multiplier;
                    }
                    break;
                case eTypeId.Int16:
                    {
                        Int16 val = Convert.ToInt16(valueStr);
                        row[this.ColumnName] = val * attribute.multiplier;
                    }
                    break;
                case eTypeId.AsciiString:
                    row[this.ColumnName] = valueStr;
                    break;
                case eTypeId.Bool:
                case eTypeId.Enum:
                case eTypeId.EnumDisabler:
                case eTypeId.Bitfield:
                    row[this.ColumnName] = Convert.ToUInt16(valueStr, 16);
                    break;
                default:
                    {
                        UInt16 val = Convert.ToUInt16(valueStr, 16);
                        row[this.ColumnName] = val * attribute.multiplier;
                        break;
                    }
            }

            if (!this.userWriteable)
                ReadOnly = true;
        }

        public void getDataColumn(IPackedBinInsert packedBin, UInt16 pattOffset, DataRow currRow)
        {
            CfgItmAttr attribute = GetAttributes();
            var itemType = this.GetTypeId();

            switch (itemType)
            {
                case eTypeId.UInt32:
                {
                    CfgItmAttrMW attrMW = (CfgItmAttrMW)attribute;
                    UInt32 val = Convert.ToUInt32(currRow[this.Name]);
                    // This is integer division, so a table value of 25 with a multiplier of 10 is
                    // stored as 2.
                    val = Convert.ToUInt32(val / attrMW.multiplier);
                    packedBin.InsertBits(val, attrMW, pattOffset);
                }
                    break;
                case eTypeId.Int16:
                {
                    Int16 val = Convert.ToInt16(currRow[this.Name]);
                    val = (Int16)(val / attribute.multiplier);
                    // Casting to UInt16 keeps the two's-complement bits, so -1 is written as
                    // 0xFFFF and reads back as -1 through the signed cast on import.
                    packedBin.InsertBits((UInt16)val, attribute, pattOffset);
                }
                    break;
                case eTypeId.AsciiString:
                {
                    string str = Convert.ToString(currRow[this.Name]);
                    // Padded to the length that import reads, so a shorter string leaves nothing
                    // of an older one.
                    packedBin.InsertPackedString(((CfgItm_Str)this).fixedLength, str, attribute, pattOffset);
                }
                    break;
                case eTypeId.Bool:
                case eTypeId.Enum:
                case eTypeId.EnumDisabler:
                case eTypeId.Bitfield:
                    packedBin.InsertBits(Convert.ToUInt16(currRow[this.Name]), attribute, pattOffset);
                    break;
                default:
                {
                    var val = Convert.ToUInt16(currRow[Name]);
                    val = Convert.ToUInt16(val / attribute.multiplier);
                    packedBin.InsertBits(val, attribute, pattOffset);
                    break;
                }
            }
        }

        public void setValue(IPackedBinExtract packedBin)
        {
            bool bVal;
            short siVal;
            UInt16 uiVal;
            
            CfgItmAttr attribute = GetAttributes();
            if (attribute == null)
                throw new Exception("Configuration item attributes was null.");

            eTypeId typeId = GetTypeId();
            switch (typeId)
            {
                case eTypeId.Bool:
                {
                    var itm = (CfgItm_Gen<bool>)this;
                    // Any non-zero bit pattern counts as true. getValue writes true back as 1.
                    bVal = (packedBin.ExtractBits(attribute) == 0) ? false : true;
                    itm.setValue(bVal);
                    break;
                }
                case eTypeId.Int16:
                {
                    var itm = (CfgItm_Gen<Int16>)this;
                    siVal = (Int16)packedBin.ExtractBits(attribute);
                    itm.setValue(siVal);
                    break;
                }
                case eTypeId.UInt16:
                {
                    var itm = (CfgItm_Gen<UInt16>)this;
                    uiVal = packedBin.ExtractBits(attribute);
                    itm.setValue(uiVal);
                    break;
                }
                case eTypeId.Int32:
                {
                    var itm = (CfgItm_Gen<Int32>)this;
                    var attMW = (CfgItmAttrMW)attribute;
                    var val = packedBin.ExtractBits(attMW);

                    itm.setValue((Int32)val);
                    break;
                }
                case eTypeId.UInt32:
                {
                    var itm = (CfgItm_UInt32)this;
                    var attMW = (CfgItmAttrMW)attribute;
                    var val = packedBin.ExtractBits(attMW);

                    itm.setValue(val);
                    break;
                }
                case eTypeId.Enum:
                {
                    var itm = (CfgItm_Enum)this;
                    uiVal = packedBin.ExtractBits(attribute);
                    itm.setValue(uiVal);
                    break;
                }
                case eTypeId.EnumDisabler:
                {
                    var itm = (CfgItm_EnumDisabler)this;
                    uiVal = packedBin.ExtractBits(attribute);
                    itm.setValue(uiVal);
                    break;
                }
                case eTypeId.Bitfield:
                {
                    var itm = (CfgItm_BitField)this;
                    uiVal = packedBin.ExtractBits(attribute);
                    itm.setValue(uiVal);
                    break;
                }
                case eTypeId.AsciiString:
                {
                    var itm = (CfgItm_Str)this;
                    string val = "";
                    // A null-terminated string is read to its terminator. Otherwise exactly
                    // fixedLength characters are read.
                    if (itm.useNullTerminator)
                        val = packedBin.ExtractPackedString(attribute);
                    else
                        val = packedBin.ExtractPackedString(itm.fixedLength, attribute);

                    itm.setValue(val);
                    break;
                }
                default:
                    throw new Exception("Unhandled configuration item type during import.");
            }
        }

        public void getValue(ref IPackedBinInsert packedBin)
        {
            CfgItmAttr attribute = GetAttributes();
            if (attribute == null)
                throw new Exception("Configuration item attributes was null.");

            UInt16 uiVal = 0;
            eTypeId typeId = GetTypeId();
            switch (typeId)
            {
                case eTypeId.Bool:
                {
                    var itm = (CfgItm_Gen<bool>)this;
                    uiVal = Convert.ToUInt16(itm.getValue());
                    break;
                }
                case eTypeId.Int16:
                {
                    var itm = (CfgItm_Gen<Int16>)this;
                    uiVal = (UInt16)itm.getValue();
                    break;
                }
                case eTypeId.UInt16:
                {
                    var itm = (CfgItm_Gen<UInt16>)this;
                    uiVal = itm.getValue();
                    break;
                }
                case eTypeId.UInt32:
                {
                    UInt32 ulVal = 0;
                    var itm = (CfgItm_UInt32)this;
                    var attMW = (CfgItmAttrMW)attribute;
                    ulVal = itm.getValue();

                    // The UInt32 goes through the two-word overload and returns early, skipping
                    // the single 16-bit InsertBits at the end.
                    packedBin.InsertBits(ulVal, attMW);
                    return;
                }
                case eTypeId.Enum:
                {
                    var itm = (CfgItm_Enum)this;
                    uiVal = itm.getValue();
                    break;
                }
                case eTypeId.EnumDisabler:
                {
                    var itm = (CfgItm_EnumDisabler)this;
                    uiVal = itm.getValue();
                    break;
                }
                case eTypeId.Bitfield:
                {
                    var itm = (CfgItm_BitField)this;
                    uiVal = itm.getValue();
                    break;
                }
                case eTypeId.Int32:
                {
                    var itm = (CfgItm_Gen<Int32>)this;
                    // Written through the multi-word attribute, as import reads it.
                    packedBin.InsertBits((UInt32)itm.getValue(), (CfgItmAttrMW)attribute);
                    return;
                }
                case eTypeId.AsciiString:
                {
                    var strItem = (CfgItm_Str)this;
                    if (strItem.useNullTerminator)
                        packedBin.InsertPackedString(strItem.getValue(), attribute);
                    else
                        packedBin.InsertPackedString(strItem.fixedLength, strItem.getValue(), attribute);
                    // Strings are written by their own insert call and return early, skipping the
                    // shared InsertBits below.
                    return;
                }
                default:
                    throw new Exception("Unhandled configuration item type during export.");
            }

            packedBin.InsertBits(uiVal, attribute);
        }
        
        public object validateValue(object value)
        {
            // Any type without a case, including Undefined, yields DBNull. Conversion failures
            // throw from Convert instead of returning DBNull.
            object ret = System.Convert.DBNull;

            var cfgType = GetTypeId();
            switch (cfgType)
            {
                case eTypeId.Bool:
                case eTypeId.UInt16:
                case eTypeId.Enum:
                case eTypeId.EnumDisabler:
                case eTypeId.Bitfield:
                    ret = Convert.ToUInt16(value); break;
                case eTypeId.Int16:
                    ret = Convert.ToInt16(value); break;
                case eTypeId.UInt32:
                    ret = Convert.ToUInt32(value); break;
                case eTypeId.Int32:
                    ret = Convert.ToInt32(value); break;
                case eTypeId.AsciiString:
                    ret = Convert.ToString(value); break;
                case eTypeId.Undefined:
                default:
                    ret = System.Convert.DBNull; break;
            }

            return ret;
        }
    }

    /// <summary>
    /// Concrete class that holds a configuration item
    /// </summary>
    /// <typeparam name="data_t">Templated configuration item data type</typeparam>
    public class CfgItm_Gen<data_t> : CfgItm_Base, ICloneable
    {
        protected data_t CurrVal;       // Current value of the cfg item
        protected data_t InitVal;       // Initial or default value

        // default constructor
        public CfgItm_Gen() : base()
        {}

        // constructor
        public CfgItm_Gen(string cfgName, eTypeId typeId)
            : base(cfgName, typeId)
        {
            return;
        }

        // constructor
        public CfgItm_Gen(string cfgName, eTypeId typeId,
            CfgItmAttr cfgAttr, data_t arg): base(cfgName, typeId, cfgAttr)
        {
            Initialise(arg);
        }
        
        // perform initialisations
        public void Initialise(data_t arg)
        {
            this.InitVal = arg;
            this.CurrVal = arg;
            this.Modified = false;
        }
        
        // set the control value, check if there is a change
        // in value and update the Modified flag. Ability
        // to flag when any controls have had values modified
        // aids in cfging QSD/LSD persistance.
        public void setValue(data_t arg)
        {
            // Equals on an unchanged value leaves both ConfigSet.isChanged and Modified untouched.
            // This also means arg must not be null when data_t is a reference type, or the call
            // throws.
            if (arg.Equals(CurrVal) == false)
            {
                // flag there are some changes to save the set
                ConfigSet.isChanged = true;

                this.CurrVal = arg;
                this.UpdateModified();
            }
        }

        // retrieve the current value of the control
        public data_t getValue()
        {
            return this.CurrVal;
        }

        // Sets current value & returns value for display
        public override string getDisplayValue(object ValueToWrite)
        {
            // The cast throws InvalidCastException unless ValueToWrite already boxes exactly
            // data_t. A boxed int will not unbox as UInt16.
            this.setValue((data_t)ValueToWrite);
            return string.Format("{0}", this.CurrVal);
        }

        // Returns value for display
        public override string getDisplayValue()
        {
            return string.Format("{0}", this.CurrVal);
        }

        public virtual object Clone()
        {
            CfgItm_Gen<data_t> retVal = new CfgItm_Gen<data_t>();
            this.Clone(retVal);
            return retVal;
        }

        protected void Clone(CfgItm_Gen<data_t> target)
        {
            base.Clone(target);
            target.CurrVal = this.CurrVal;
            target.InitVal = this.InitVal;
        }

        // check if the current value matches the initial (default) value
        // and sets Modified accordingly
        protected void UpdateModified()
        {
            // Modified reflects a difference from the initial value, not a history of edits.
            // Setting a value back to InitVal clears it again.
            if (this.CurrVal.Equals(this.InitVal) == false)
                Modified = true;
            else
                Modified = false;
        }
    }

    public class CfgItemTable : DataTable
    {
        public CfgItemTable() : base()
        { }

        public CfgItemTable(CfgItm_Base[] items) : base()
        {
            this.Columns.AddRange(items);
        }

        public void ShowModifiedParents(TreeNode treeNode)
        {
            foreach (CfgItm_Base itm in this.Columns)
            {
                if (itm.IsModified())
                {
                    TreeNode item = treeNode;
                    // Every ancestor up to the root is coloured, so a modified leaf marks its
                    // whole path. The loop repeats for each modified column, which has no further
                    // effect.
                    while (item != null)
                    {
                        item.BackColor = Color.MediumSpringGreen;
                        item = item.Parent;
                    }
                }
            }
        }

        // Check whether configuration item matches user's filter criterion; where found configset nodes in the
        // tree are highlighted and expanded.
        public void highlightConfigGroup(string filterText, TreeNode treeNode)
        {
            foreach (CfgItm_Base itm in this.Columns)
            {
                if (itm.matchesFilter(filterText))
                {
                    var node = treeNode;
                    if (node != null)
                    {
                        node.BackColor = ConfigSetBrowserPanel.FILTER_COLOUR;
                        // The matched node is coloured, and it and all its ancestors are expanded
                        // so that it becomes visible.
                        while (node != null)
                        {
                            node.Expand();
                            node = node.Parent;
                        }
                    }
                }
            }
        }
    }

    //UIntX bit field that can have bits individually set/cleared.
    public class CfgItm_BitField : CfgItm_Enum, ICloneable
    {
        protected List<string> Selected;

        public CfgItm_BitField()
        {
            commonConstructorHelper();
        }

        public CfgItm_BitField(string inName, eTypeId typeId, CfgItm_LUT inLookup, CfgItmAttr cfgAttr)
        : base(inName, typeId, inLookup, cfgAttr)
        {
            commonConstructorHelper();
        }

        /// <summary>
        /// Sets or clears the individual bit specified and enables the configset control's isChanged flag,
        /// thereby causing a user prompt to save changes made. The algorithm stores a bit list showing
        /// which bits in this BitField Enum are set.
        /// </summary>
        /// <param name="selectedItem">String for the bit to set </param>
        public void setValue(string selectedItem, bool setBit)
        {
            UInt16 iValue;

            if (TextToValue.TryGetValue(selectedItem, out iValue))
            {
                if (setBit)
                {
                    if (Selected.Contains(selectedItem) == false)
                    {
                        Selected.Add(selectedItem);
                        // Adding and subtracting only matches bitwise OR and AND-NOT when each
                        // symbol's value is a distinct single bit. For example, symbols worth 1
                        // and 4 give 5 when both are selected. The Selected list guards against
                        // adding the same symbol twice.
                        CurrVal += iValue;
                        ConfigSet.isChanged = true;
                    }
                }
                else if (Selected.Contains(selectedItem))
                {
                    Selected.Remove(selectedItem);
                    CurrVal -= iValue;
                    ConfigSet.isChanged = true;
                }
                // UpdateModified runs even when the bit was already in the requested state. It
                // only recomputes Modified from CurrVal and InitVal, so repeating it does no harm.
                this.UpdateModified();
            }
        }

        new public void setValue(UInt16 newVal)
        {
            if (newVal != CurrVal)
            {
                // flag there are some changes to save the set
                ConfigSet.isChanged = true;

                this.CurrVal = newVal;
                this.UpdateModified();

                Selected.Clear();
                // Selected is rebuilt from every symbol whose bits overlap newVal, in dictionary
                // order. Bits of newVal that no symbol covers still stay in CurrVal but never
                // appear in the display text.
                foreach (KeyValuePair<string, UInt16> pair in TextToValue)
                {
                    if ((pair.Value & newVal) != 0)
                        Selected.Add(pair.Key);
                }
            }
        }

        // Set the specified configset item's value & return display text
        public override string getDisplayValue(object ValueToWrite)
        {
            setValue(Convert.ToUInt16(ValueToWrite));
            return getDisplayValueHelper();
        }

        //Returns display text
        public override string getDisplayValue()
        {
            return getDisplayValueHelper();
        }

        /// <summary>
        /// Simple helper function that sets all bits defined in the lookup table.
        /// </summary>
        public void SetAllBits()
        {
            Selected.Clear();
            CurrVal = 0;
            foreach (KeyValuePair<string, UInt16> pair in TextToValue)
            {
                Selected.Add(pair.Key);
                // This sums every symbol's value. With single-bit symbols 1, 2 and 8 the result is
                // 11. Unlike setValue, it does not raise ConfigSet.isChanged.
                CurrVal += pair.Value;
            }

            this.UpdateModified();
        }
        
        /// <summary>
        /// Simple helper function that clears all bits.
        /// </summary>
        public void ClrAllBits()
        {
            Selected.Clear();
            // This does not raise ConfigSet.isChanged, so the caller decides whether the cleared
            // state counts as an unsaved change.
            CurrVal = 0;

            this.UpdateModified();
        }

        public virtual string GetBitsSetAsConCatString(UInt16 ValueToTest)
        {
            string concatd = String.Empty;
            foreach (KeyValuePair<string, UInt16> pair in TextToValue)
            {
                UInt16 enumVal = pair.Value;
                bool found = (ValueToTest & enumVal) == 0 ? false : true;
                if (found)
                    concatd = concatd + pair.Key + ",";
            }

            // strip off trailing comma
            return concatd.TrimEnd(new char[] { ',' });
        }

        #region GUI support functions

        /// <summary>
        /// Creates a CheckListBox with all the string symbols found as items in the configuration item lookup table. There is one
        /// checkbox per symbol/bit.
        /// </summary>
        /// <param name="clb">GUI object to which to add the string symbols</param>
        public virtual void SetupGuiControl(CheckedListBox clb)
        {
            // Items are added without clearing, so calling this twice on the same control lists
            // every symbol twice.
            clb.SelectedItems.Clear();

            // add in items to CheckListBox control
            foreach (KeyValuePair<string, ushort> pair in TextToValue)
            {
                clb.Items.Add(pair.Key);

                UInt16 bitMask = pair.Value;
                if ((CurrVal & bitMask) != 0)
                    clb.SetItemChecked(clb.Items.IndexOf(pair.Key), true);
            }
        }
        
        /// <summary>
        /// Updates a bit field (UIntX) CheckListBox for all the string symbols found as items in the
        /// configuration item lookup table. There is one checkbox per symbol/bit.
        /// </summary>
        /// <param name="clb">GUI object whose check states are updated</param>
        public void UpdateGuiControl(CheckedListBox clb)
        {
            // load the list
            clb.SelectedItems.Clear();

            // update items in CheckListBox control
            foreach (KeyValuePair<string, UInt16> pair in TextToValue)
            {
                UInt16 bitMask = pair.Value;
                bool isChecked = ((CurrVal & bitMask) == 0) ? false : true;

                // This assumes SetupGuiControl already added every symbol. IndexOf returns -1 for
                // a missing key, and SetItemChecked throws on that index.
                clb.SetItemChecked(clb.Items.IndexOf(pair.Key), isChecked);
            }
        }
        #endregion

        #region Standard methods (C# IClonable interface)
        public override object Clone()
        {
            CfgItm_BitField retVal = new CfgItm_BitField();

            // clone the base object
            base.Clone((CfgItm_Enum)retVal);

            // handle the specific class member(s)
            foreach (string txt in this.Selected)
                retVal.Selected.Add(txt);

            return retVal;
        }
        #endregion

        protected void commonConstructorHelper()
        {
            Selected = new List<string>();
            base.Initialise(0);
        }

        protected string getDisplayValueHelper()
        {
            bool firstStr = true;
            string catStr = String.Empty;
            foreach (string pair in Selected)
            {
                if (firstStr)
                {
                    catStr = pair;
                    firstStr = false;
                }
                else
                    catStr = catStr + " | " + pair;
            }
            // With nothing selected the result is the empty string. Otherwise names are joined
            // with " | ", for example "A | B".
            if (firstStr)
                catStr = "";

            return catStr;
        }
    }

    // UIntX bit field that can have bits individually set/cleared and uses Ref CfgItem as lookup symbol table.
    public class CfgItm_BitField_Ref : CfgItm_BitField, ICloneable
    {
        static public CfgItemTable refItemArray;
        static public String refItemName = "Input Tag";

        public CfgItm_BitField_Ref() : base()
        { }

        public CfgItm_BitField_Ref(string inName, eTypeId typeId, CfgItm_LUT inLookup, CfgItmAttr cfgAttr)
            : base(inName, typeId, inLookup, cfgAttr)
        {}

        #region referenced symbol lookup table manipulations
        public override string GetBitsSetAsConCatString(UInt16 ValueToTest)
        {
            syncLutWithRefCfgItem();

            return base.GetBitsSetAsConCatString(ValueToTest);
        }

        public override void SetupGuiControl(CheckedListBox clb)
        {
            syncLutWithRefCfgItem();

            base.SetupGuiControl(clb);
        }

        // Synchronise the symbol lookup table (LUT) with the CfgItm referred to.
        private void syncLutWithRefCfgItem()
        {
            CfgItm_LUT bflut = new CfgItm_LUT();
            UInt16 idx = 0;

            // The table is rebuilt from the static refItemArray on every call, so it must be
            // assigned before these overrides run. Rows added later appear on the next call.
            foreach (DataRow row in refItemArray.Rows)
            {
                // Each referenced row gets the next bit, so row 0 gets 1 and row 3 gets 8. The
                // shift is done in int and then truncated to UInt16, so from the 17th row on the
                // mask becomes 0 and that row can never be set.
                UInt16 bitmask = (UInt16)(1 << idx);
                bflut.Add(Convert.ToString(row[refItemName]), bitmask);
                idx++;
            }

            this.TextToValue = bflut;
        }
        #endregion

        #region Method polymorphism and Standard methods
        /// <summary>
        /// Returns a clone of this configuration item object.
        /// </summary>
        public override object Clone()
        {
            CfgItm_BitField_Ref retVal = new CfgItm_BitField_Ref();

            // clone the base object
            base.Clone((CfgItm_Enum)retVal);

            // handle the specific class member(s)
            foreach (string txt in this.Selected)
                retVal.Selected.Add(txt);

            return retVal;
        }
        #endregion
    }

    // Storage of a Lookup Table for dictionary/key value storage and retrieval.
    // You query the value by passing the key - a textual string key that matches
    // that in the LUT.
    public class CfgItm_LUT : Dictionary<string, UInt16>
    {
        public Dictionary<string, UInt16> listReferences;

        public CfgItm_LUT() :base()
        {
            listReferences = new Dictionary<string, UInt16>();
        }

        /// <summary>
        /// Retrieves the first symbol in the look-up table.
        /// </summary>
        public string getFirstSymbol()
        {
            Dictionary<string, UInt16>.KeyCollection keyColn = Keys;
            var keyEnumerator = keyColn.GetEnumerator();

            // Dictionary key order is the enumeration order here, and that order decides which
            // symbol counts as "first".
            if (!keyEnumerator.MoveNext())
                throw new UndefinedSymbolicNameException("Config Item Look-up table has no content.");

            return keyEnumerator.Current;
        }

        /// <summary>
        /// Searches for any symbolic name in the table at least partially matching the given string.
        /// The string comparison is case insensitive.
        /// </summary>
        /// <param name="filterText"></param>
        /// <returns></returns>
        public bool anySymbolMatchesFilter(string filterText)
        {
            bool found = false;

            if (String.IsNullOrEmpty(filterText))
                return (found);

            var compareInfo = CultureInfo.InvariantCulture.CompareInfo;

            foreach (var sym in this)
            {
                // The search stops at the first symbol containing the text, ignoring case under
                // the invariant culture.
                if (compareInfo.IndexOf(sym.Key, filterText, CompareOptions.IgnoreCase) >= 0)
                {
                    found = true;
                    break;
                }
            }

            return (found);
        }
    }

    // Enum config item
    public class CfgItm_Enum : CfgItm_Gen<UInt16>, ICloneable
    {
        protected CfgItm_LUT TextToValue;       // lookup table containing textual representation of possible values
        protected string        sel;

        private const string    ERROR_ENUM_NO_SYMBOL_FOR_VALUE = "An attempt was made to set an enum value for which there is no symbolic name.";
        private const string    ERROR_ENUM_NO_VALUE_FOR_SYMBOL = "An attempt was made to set an enum value by symbolic name, but the symbolic name is not defined.";
        
        // default constructor
        public CfgItm_Enum() : base()
        { }

        // constructor
        public CfgItm_Enum(string inName, eTypeId typeId, 
            CfgItm_LUT inLookup, CfgItmAttr cfgAttr)
            : base(inName, typeId, cfgAttr, unchecked((UInt16)(0xFFFF)))
               
        {
            this.TextToValue = inLookup;
            // getFirstSymbol throws UndefinedSymbolicNameException on an empty table, so an enum
            // always needs at least one symbol.
            sel = this.TextToValue.getFirstSymbol();
            // The base constructor first initialises with 0xFFFF; this call replaces it with the
            // first symbol's value, so InitVal and CurrVal both start at that value and Modified
            // is false. An empty table throws from getFirstSymbol before this point.
            Initialise(TextToValue[sel]);
        }

        /// <summary>
        /// Constructor with overloads for a specific initial value
        /// </summary>
        /// <param name="inName">Textual name of the item</param>
        /// <param name="typeId">Type id for the item</param>
        /// <param name="inLookup">text/value pair lookup table</param>
        /// <param name="cfgAttr">table config attribute values</param>
        /// <param name="initVal">forced initial value</param>
        public CfgItm_Enum(string inName, eTypeId typeId,
            CfgItm_LUT inLookup, CfgItmAttr cfgAttr, UInt16 initVal) 
            : base(inName, typeId, cfgAttr, unchecked((UInt16)(0xFFFF)))
        {
            this.TextToValue = inLookup;
            Initialise(initVal);
            // initVal must match some symbol's value, otherwise setSelected throws after the
            // initial value has already been stored.
            this.setSelected();
        }

        // sets up sel with the enum symbol for the current value
        protected void setSelected()
        {
            bool found = false;
            foreach (KeyValuePair<string, UInt16> pair in TextToValue)
            {
                if (pair.Value == CurrVal)
                {
                    sel = pair.Key;
                    found = true;
                    break;
                }
            }

            if (!found)
                throw new UndefinedSymbolicNameException(ERROR_ENUM_NO_SYMBOL_FOR_VALUE);
        }

        public void setValue(string selectedSymbol)
        {
            // An unknown symbol throws and leaves CurrVal as it was. A known symbol updates
            // CurrVal even when sel is unchanged.
            UInt16 symbolVal;
            if ((TextToValue.TryGetValue(selectedSymbol, out symbolVal)) == false)
                throw new UndefinedSymbolicNameException(ERROR_ENUM_NO_VALUE_FOR_SYMBOL);
            CurrVal = symbolVal;

            if (sel.Equals(selectedSymbol) == false)
            {
                sel = selectedSymbol;
                // flag there are some changes to save the set
                ConfigSet.isChanged = true;
                this.UpdateModified();
            }
        }

        new public void setValue(UInt16 newVal)
        {
            if (newVal != CurrVal)
            {
                CurrVal = newVal;
                // setSelected throws for a value with no symbol. By then CurrVal has already
                // changed, but isChanged and Modified have not been updated.
                setSelected();

                // flag there are some changes to save the set
                ConfigSet.isChanged = true;

                this.UpdateModified();
            }
        }

        public UInt16 getInitialiserValue()
        {
            return this.TextToValue[TextToValue.getFirstSymbol()];
        }

        // retrieve the currently selected text as a string
        public string getSelected()
        {
            return sel;
        }

        virtual public System.Data.DataTable GetLUT()
        {
            DataTable lut = new DataTable("LUT");

            DataColumn column = new DataColumn();
            column.DataType = System.Type.GetType("System.String");
            column.ColumnName = "Display";
            lut.Columns.Add(column);
            column = new DataColumn();
            column.DataType = System.Type.GetType("System.Int32");
            column.ColumnName = "Value";
            lut.Columns.Add(column);

            foreach (KeyValuePair<string, UInt16> pair in TextToValue)
            {
                DataRow row = lut.NewRow();
                row[0] = pair.Key;
                row[1] = pair.Value;
                lut.Rows.Add(row);
            }

            return lut;
        }

        public CfgItm_LUT GetText2Val()
        {
            return this.TextToValue;
        }
      
        #region GUI support functions
        
        // Fills the combo box with the lookup table symbols, selects the current one
        // and resizes the combo box to accommodate the longest text string.
        public void SetupGuiControl(ComboBox cb)
        {
            int i = 0;
            Graphics g = cb.CreateGraphics();

            foreach (KeyValuePair<string, UInt16> pair in TextToValue)
            {
                cb.Items.Add(pair.Key);
                if (pair.Value == CurrVal)
                {
                    // This assigns the int index as the selected item object, not as an index.
                    // cb.Text below is what shows the matching symbol.
                    cb.SelectedItem = i;
                    cb.Text = pair.Key;
                }

                int strWidth = (int)(g.MeasureString(pair.Key, cb.Font)).Width;
                // The combo only ever widens, to the widest symbol plus a 10-pixel margin, and
                // never shrinks.
                if (strWidth > cb.Width)
                    cb.Width = strWidth + 10;
                i++;
            }
            g.Dispose();
        }
        #endregion

        /// <summary>
        /// Determines whether the displayed name or help of the present configuration item matches
        /// given text or whether any defined enum in the table matches. The string comparison is case
        /// insensitive.
        /// </summary>
        /// <param name="filterText"></param>
        /// <returns></returns>
        public override bool matchesFilter(string filterText)
        {
            bool found = false;

            if (String.IsNullOrEmpty(filterText))
                return (found);

            var compareInfo = CultureInfo.InvariantCulture.CompareInfo;

            if ((TextToValue.anySymbolMatchesFilter(filterText)) ||
                (compareInfo.IndexOf(this.Name, filterText, CompareOptions.IgnoreCase) >= 0) ||
                (compareInfo.IndexOf(this.Help, filterText, CompareOptions.IgnoreCase) >= 0))
                found = true;

            return (found);
        }

        /// <summary>
        /// Sets the specified enum configuration item to the given value and returns the
        /// textual value currently set.
        /// </summary>
        public override string getDisplayValue(object ValueToWrite)
        {
            this.setValue(Convert.ToUInt16(ValueToWrite));
            return sel;
        }

        /// <summary>
        /// Returns the enum's assigned textual string.
        /// </summary>
        public override string getDisplayValue()
        {
            // Passing CurrVal back in changes nothing, because setValue(UInt16) returns early when
            // the value is equal. sel is therefore returned as last set and is not recomputed
            // here.
            this.setValue(CurrVal);
            return sel;
        }
        
        #region Standard methods (C# IClonable interface)

        /// <summary>
        /// Returns a clone of this configuration item object.
        /// </summary>
        public override object Clone()
        {
            CfgItm_Enum retVal = new CfgItm_Enum();
            Clone(retVal);
            return retVal;
        }

        /// <summary>
        /// Copies this configuration item's contents into the object passed as a parameter.
        /// </summary>
        /// <param name="target"></param>
        protected virtual void Clone(CfgItm_Enum target)
        {
            base.Clone((CfgItm_Gen<UInt16>)target);
            target.sel = sel;
            // The lookup table is shared by reference, so changing it through one item affects its
            // clones.
            target.TextToValue = this.TextToValue;
        }
        #endregion
    }

    //Enum table built specifically for disabling DataRows in a sister DataTable when the enum 
    //has particular values.
    class CfgItm_Disables : Dictionary<string, string>
    {
        public CfgItm_Disables() : base()
        {
        }
    }

    //For a given enum lookup symbol, outputs a list of other config items to disable.
    class CfgItm_EnumDisabler : CfgItm_Enum, ICloneable
    {
        protected CfgItm_Disables ColumnsToDisable;

        public CfgItm_EnumDisabler() : base()
        {
        }

        public CfgItm_EnumDisabler(string inName, eTypeId typeId, 
            CfgItm_LUT inLookup, CfgItm_Disables inDisables, CfgItmAttr cfgAttr)
            : base (inName, typeId, inLookup, cfgAttr)
        {
            ColumnsToDisable = inDisables;
            // This runs after the base constructor has set sel from the first symbol, so CurrVal
            // and InitVal become 0xFFFF while sel still names the first symbol. The first
            // setValue(UInt16) with any other value then looks up a new symbol.
            Initialise(unchecked((UInt16)(0xFFFF)));
        }

        override public System.Data.DataTable GetLUT()
        {
            DataTable lut = new DataTable("LUT");

            DataColumn column = new DataColumn();
            column.DataType = System.Type.GetType("System.String");
            column.ColumnName = "Display";
            lut.Columns.Add(column);
            column = new DataColumn();
            column.DataType = System.Type.GetType("System.Int32");
            column.ColumnName = "Value";
            lut.Columns.Add(column);
            column = new DataColumn();
            column.DataType = System.Type.GetType("System.String");
            column.ColumnName = "Columns To Disable";
            lut.Columns.Add(column);

            foreach (KeyValuePair<string, UInt16> pair in TextToValue)
            {
                DataRow row = lut.NewRow();
                row[0] = pair.Key;
                row[1] = pair.Value;
                // The indexer throws KeyNotFoundException if a symbol has no entry in the disable
                // table.
                row[2] = ColumnsToDisable[pair.Key];
                lut.Rows.Add(row);
            }

            return lut;
        }

        public CfgItm_Disables GetDisableTable()
        {
            return this.ColumnsToDisable;
        }

        #region Standard methods (C# IClonable interface)
        public override object Clone()
        {
            CfgItm_EnumDisabler retVal = new CfgItm_EnumDisabler();

            // clone the base object
            this.Clone((CfgItm_Enum)retVal);

            // handle the specific class member(s)
            retVal.ColumnsToDisable = this.ColumnsToDisable;

            return retVal;
        }
        #endregion
    }

    // This class holds config parameter attributes for items spanning two words -
    // most and least significant word positions, bit positions and sizes.
    public class CfgItmAttrMW: CfgItmAttr, ICloneable
    {
        public UInt16 MsWordPos;
        public UInt16 LsWordPos;
        public UInt16 MsBitPos;
        public UInt16 LsBitPos;
        public UInt16 MsSizeInBits;
        public UInt16 LsSizeInBits;

        public CfgItmAttrMW() : base()
        {
            MsWordPos = 0;
            LsWordPos = 0;
            MsBitPos = 0;
            LsBitPos = 0;
            MsSizeInBits = 0;
            LsSizeInBits = 0;
        }

        // constructor
        public CfgItmAttrMW(UInt16 BlockId, UInt16 msWordPos, UInt16 lsWordPos,
            UInt16 msBitPos, UInt16 lsBitPos, UInt16 msSizeInBits, UInt16 lsSizeInBits)
        {
            blockId = BlockId;
            MsWordPos = msWordPos;
            LsWordPos = lsWordPos;
            MsBitPos = msBitPos;
            LsBitPos = lsBitPos;
            MsSizeInBits = msSizeInBits;
            LsSizeInBits = lsSizeInBits;
        }

        public override string LocationAttribute(ref string value)
        {
            value = ConfigXml.SCT_Attrib_LocationULong.AttributeValue(this);
            return "LocationUlong";
        }

        #region Standard methods (C# IClonable interface)
        public override object Clone()
        {
            CfgItmAttrMW retVal = new CfgItmAttrMW();
            retVal.blockId = this.blockId;
            retVal.MsWordPos = this.MsWordPos;
            retVal.LsWordPos = this.LsWordPos;
            retVal.MsBitPos = this.MsBitPos;
            retVal.LsBitPos = this.LsBitPos;
            retVal.MsSizeInBits = this.MsSizeInBits;
            retVal.LsSizeInBits = this.LsSizeInBits;
            retVal.multiplier = this.multiplier;
            retVal.presentHex = this.presentHex;
            retVal.enableTrackBar = this.enableTrackBar;
            retVal.range.Set(this.range.GetMin(), this.range.GetMax());
            retVal.sortEnums = this.sortEnums;

            return retVal;
        }
        #endregion
    }  
}
