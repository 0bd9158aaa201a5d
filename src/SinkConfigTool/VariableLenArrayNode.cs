/*
 * Pattern array whose row count comes from the stored data. Import reads as many whole patterns as
 * fit between the word offset and the end of the block. Binary export cuts the block at the array
 * start before writing every row, so the block ends up holding exactly the current rows. XML
 * export writes MaxRows as the variable-length limit, then only the rows present, with no padding.
 */
namespace SinkConfigTool
{
    using System.Collections.Generic;
    using ConfigItem;
    using ConfigXml;
    using System;
    using System.Data;

    public class VariableLenArrayNode : ArrayNode
    {
        public VariableLenArrayNode(SCT_Attrib_LocationPattern locationAttr) : base(locationAttr)
        {
        }
        public VariableLenArrayNode() : base()
        {
        }

        // IMPORT / EXPORT
        public new void Import(SCT_PackedBin packedBin)
        {
            initItemArray();
            ushort lenPatternArray = (ushort)(calcPatternArrayLen(packedBin) * getPatternSize());
            importPatternArrayHelper(packedBin, lenPatternArray);
        }

        // Pulls data from XML to PackedBin
        public new void Export(SCT_PackedBin packedBin)
        {
            ushort wordOffset = getWordOffset();
            wordOffset--; // adjusting from 1-indexing to 0-indexing

            // Trimming first means that exporting fewer rows than the block held leaves no stale
            // patterns after them.
            initBlockForPatternArray(packedBin);

            foreach (DataRow row in this.ItemArray.Rows)
            {
                foreach (CfgItm_Base cfgItem in this.ItemArray.Columns)
                {
                    CfgItmAttr LocAttr;
                    // Columns without a location are skipped, and an empty cell throws before
                    // anything is written for it.
                    if (cfgItem.isRealConfigItem(out LocAttr))
                    {
                        // Catch DBNULL values
                        CheckForDataErrors(row, cfgItem);

                        if (row[cfgItem.Name] != Convert.DBNull)
                        {
                            UInt16 value_toWrite = Convert.ToUInt16(row[cfgItem.Name]);
                            // Integer division by the multiplier, so 250 with multiplier 100 is
                            // stored as 2.
                            value_toWrite = (UInt16)(value_toWrite / LocAttr.multiplier);

                            packedBin.InsertBits(value_toWrite, LocAttr, wordOffset);
                        }
                    }
                }
                wordOffset += getPatternSize();
            }
        } 

		// Sending data to our Xml
        public new void Export(SCT_XmlWriter writer)
        {
            writer.openConfigPatternArray(locAttrib, PatternName, Id);
            writer.writeConfigPatternVarLen(string.Format("{0}", MaxRows));

            ushort exportedRowCount = 0;
            foreach (DataRow this_row in this.ItemArray.Rows)
            {
                writer.writeItemRow(ItemArray, this_row, ++exportedRowCount);
            }

            writer.closeConfigPatternArray();
        }
        
        // helper methods
        protected UInt16 calcPatternArrayLen(SCT_PackedBin packedBin)
        {
            // The indexer throws KeyNotFoundException when the location's block is not in the
            // binary.
            UInt16 blockSize = (UInt16)packedBin[getCfgBlockId()].Count;

            UInt16 wordOffset = getWordOffset();
            wordOffset--; // adjusting from 1-indexing to 0-indexing

            // For example, a 20-word block with an offset of 5 (index 4) and a 4-word pattern
            // gives (20 - 4) / 4 = 4 rows. Any leftover words are dropped, and a block that ends
            // before the offset gives none.
            return (UInt16)(Math.Max(0, blockSize - wordOffset) / getPatternSize());
        }

        protected void initBlockForPatternArray(SCT_PackedBin packedBin)
		{
            List<UInt16> cfgBlock;
            if (packedBin.TryGetValue(getCfgBlockId(), out cfgBlock))
            {
                // Throws ArgumentOutOfRangeException when the word offset is 0.
                stripAnyExistingPatternArray(getWordOffsetIndexingFromZero(), ref cfgBlock);
            }
            else
            {
                packedBin.createConfigBlock(getCfgBlockId());
            }
		}
        
        protected void stripAnyExistingPatternArray(ushort offsetIndexingFromZero, ref List<UInt16> cfgBlock)
        {
            // Example: a 30-word block with the array starting at index 4 loses words 4 to 29 and
            // keeps 4 words. A block no longer than the offset is left unchanged.
            int numElemToRemove = cfgBlock.Count - offsetIndexingFromZero;

            if (numElemToRemove > 0)
            {
                cfgBlock.RemoveRange(offsetIndexingFromZero, numElemToRemove);
            }
        }
    }
}
