/*
 * Holds a pattern array: a table whose columns are config items and whose rows are repeated
 * fixed-size groups of words in one config block, starting at a 1-based word offset. Import reads
 * MaxRows patterns from a packed binary into new rows. Binary export walks the rows one pattern
 * stride apart. XML export writes the header, each row, then empty rows up to MaxRows. The
 * location attribute supplies block id, word offset and pattern size, so it must be set before any
 * of these run.
 */
namespace SinkConfigTool
{
    using System;
    using ConfigItem;
    using ConfigXml;
    using System.Data;
    

    public class ArrayNode : BaseNode
	{
		public static string nodeType = "Array";
		
		/// <summary>
		/// Set by the location constructor; every location getter below reads through it.
		/// </summary>
		protected SCT_Attrib_LocationPattern locAttrib = null;        
    	public CfgItemTable ItemArray = null;
    	
    	public String PatternName;
    	public String Id;
    	public ushort ItemArrayInitialLength = 0;
    	public ushort MaxRows = 0;
	    
    	public bool readOnlyHeader = false;

        public override string Type {
			get { return nodeType; }
		}
		public ArrayNode() : base()
        {
        }
        public ArrayNode(CfgItemTable items) : this()
		{
			ItemArray = items;
		}
		public ArrayNode(SCT_Attrib_LocationPattern locationAttr) : this()
		{
			locAttrib = locationAttr;
		}

        // IMPORT / EXPORT
        public void Import(SCT_PackedBin packedBin)
        {
            initItemArray();
            // Example: MaxRows 3 with a 4-word pattern gives 12 words, so three rows are read.
            ushort lenPatternArray = (ushort)(MaxRows * getPatternSize());
            importPatternArrayHelper(packedBin, lenPatternArray);
        }
        public void Export(SCT_PackedBin packedBin)
        {
            ushort wordOffset = getWordOffset();
            wordOffset--; // adjusting from 1-indexing to 0-indexing
            foreach (DataRow row in this.ItemArray.Rows)
            {
                foreach (CfgItm_Base cfgItem in this.ItemArray.Columns)
                {
                    // Catch DBNULL values
                    CheckForDataErrors(row, cfgItem);

                    cfgItem.getDataColumn(packedBin, wordOffset, row);
                }

                wordOffset += getPatternSize();
            }
        } 
		
		// Sending data to our Xml
        public void Export(SCT_XmlWriter xw)
		{
			xw.openConfigPatternArray(locAttrib, PatternName, Id);				
            xw.writeConfigPatternFixLen(string.Format("{0}", MaxRows));

            exportFixedNumRowsHelper(xw);

            xw.closeConfigPatternArray();
		}

        protected void exportFixedNumRowsHelper(SCT_XmlWriter xw)
        {
            ushort exportedRowCount = 0;
            foreach (DataRow row in this.ItemArray.Rows)
            {
                xw.writeItemRow(ItemArray, row, ++exportedRowCount);
            }
            // Rows are numbered from 1. With 2 data rows and MaxRows 5, rows 3 to 5 are written as
            // null rows; if there are more rows than MaxRows, all are written and none are added.
            while (exportedRowCount < MaxRows)
            {
                xw.writeItemRow(ItemArray, null, ++exportedRowCount);
            }
        }
        
        /// <summary>
        /// Looks up a column by name in the pattern table and returns null when there is no table
        /// or no such column.
        /// </summary>
        public override CfgItm_Base TryGetConfigItem(string Id)
        {
            CfgItm_Base TheConfigItem = null;
            if (ItemArray != null)
            {
                if (ItemArray.Columns.Contains(Id))
                {
                    TheConfigItem = ItemArray.Columns[Id] as CfgItm_Base;
                }
            }
            return TheConfigItem;
        }
        
        // Helper functions to be inherited by derived classes
        protected void CheckForDataErrors(DataRow currRow, CfgItm_Base cfgItem)
        {
            // An empty cell, and a value that validation turns into DBNull, stop the export.
            if(Convert.IsDBNull(currRow[cfgItem.Name]) || Convert.IsDBNull(cfgItem.validateValue(currRow[cfgItem.Name])))
            {
                throw new SCT_Exception("DBNull value encountered during export of '" + cfgItem.Name + "'.");
            }
        }
        public UInt16 getCfgBlockId()
        {
            return locAttrib.cfgBlockId;
        }

        protected void importPatternArrayHelper(SCT_PackedBin packedBin, ushort lenPatternArray)
        {
            importPatternArrayHelper(packedBin, lenPatternArray, getCfgBlockId());
        }

        protected void importPatternArrayHelper(SCT_PackedBin packedBin, ushort lenPatternArray, ushort blockId)
        {
            ushort wordOffset = (ushort)(getWordOffset() - 1); // adjusting from 1-indexing to 0-indexing
            // Each pass starts one pattern later. An offset of 5 (index 4), 12 words and a 4-word
            // pattern give rows at indexes 4, 8 and 12, stopping before 16.
            for (ushort x = (ushort)(wordOffset + lenPatternArray), currPatternStart = wordOffset; currPatternStart < x; currPatternStart += getPatternSize())
            {
                DataRow row = ItemArray.NewRow();
                // The row is added before its cells are filled, so a read that throws leaves a
                // partly filled row in the table.
                ItemArray.Rows.Add(row);
                foreach (CfgItm_Base cfgItem in ItemArray.Columns)
                {
                    CfgItmAttr foundLocAttrs;
                    // Only columns that report a location are read, and their location's block id
                    // is set to blockId first, so the same columns can be read from several
                    // blocks.
                    if (cfgItem.isRealConfigItem(out foundLocAttrs))
                    {
                        foundLocAttrs.blockId = blockId;
                        cfgItem.setDataColumn(packedBin, currPatternStart, ref row);
                    }
                }
            }
        }
        protected void initItemArray()
        {
            ItemArray.Rows.Clear();
        }
        protected CfgItmAttr getHeaderAttr()
        {
            // Takes the attributes of the first column, so the table must have at least one
            // column.
            CfgItm_Base cfgItem = (ItemArray.Columns[0] as CfgItm_Base);
            return cfgItem.GetAttributes();
        }
        protected UInt16 getPatternSize()
        {
            return locAttrib.patternSizeInWords;
        }
        protected UInt16 getWordOffset()
        {
            return locAttrib.wordOffset;
        }
        protected UInt16 getWordOffsetIndexingFromZero()
        {
            int wordOffset = getWordOffset() - 1;

            // A word offset of 0 would give -1, which is rejected here instead of being cast to
            // UInt16.
            if (wordOffset < 0)
            {
                throw new ArgumentOutOfRangeException("Word Offset to start of Pattern Array was <0.");
            }
            return (UInt16)wordOffset; // = currWordLocation 
        }
	}
}
