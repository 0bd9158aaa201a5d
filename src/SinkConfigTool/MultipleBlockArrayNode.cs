/*
 * Spreads one pattern array over several config blocks, each holding patternsPerBlock rows, with
 * the block ids kept in order in cfgBlockIds. During binary export, a running index starts at the
 * 0-based word offset and grows by one per row. The index divided by patternsPerBlock picks the
 * block, and the remainder picks the slot. Every unused slot is then filled with zeros so each
 * block is written in full.
 */
namespace SinkConfigTool
{
    using System;
    using ConfigItem;
    using ConfigXml;
    using System.Data;

    public class MultipleBlockArrayNode : VariableLenArrayNode
    {
        public UInt16[] cfgBlockIds;
        public UInt16 numCfgBlocks = 0;
        public UInt16 patternsPerBlock = 0;

        public MultipleBlockArrayNode(SCT_Attrib_LocationPattern locationAttr, UInt16 maxNumRowsPerKey, UInt16 firstBlockId, string[] extraBlocks)
            : base(locationAttr)
        {
            // Example: first block 11, extra blocks "12" and "13" and 4 rows per key give 3
            // blocks, MaxRows 12 and ids {11, 12, 13}. An extra entry that is not a UInt16 number
            // makes Convert.ToUInt16 throw.
            numCfgBlocks = (UInt16) (1 + extraBlocks.Length);
            patternsPerBlock = maxNumRowsPerKey;
            MaxRows = (UInt16)(patternsPerBlock * numCfgBlocks);
            cfgBlockIds = new UInt16[numCfgBlocks];
            int i = 0;
            cfgBlockIds[i++] = firstBlockId;
            foreach (string strCfgBlock in extraBlocks)
            {
                cfgBlockIds[i++] = Convert.ToUInt16(strCfgBlock);
            }
        }
        public MultipleBlockArrayNode() : base()
        {
        }

        // IMPORT / EXPORT
        public new void Import(SCT_PackedBin packedBin)
        {
            initItemArray();

            for (int iblck = 0; iblck < numCfgBlocks; ++iblck)
            {
                UInt16 thisCfgBlkId = cfgBlockIds[iblck];
                // The row count comes from calcPatternArrayLen, which measures the location's own
                // block. The rows are then read from thisCfgBlkId and appended after the rows of
                // earlier blocks.
                ushort lenPatternArray = (UInt16)(calcPatternArrayLen(packedBin) * getPatternSize());

                importPatternArrayHelper(packedBin, lenPatternArray, thisCfgBlkId);
            }
        }
        public new void Export(SCT_PackedBin packedBin)
        {
            ushort rootOffset = (ushort)(getWordOffset() - 1); // adjusting from 1-indexing to 0-indexing
            
            foreach (DataRow row in this.ItemArray.Rows)
            {
                // Example: with 4 patterns per block and a 3-word pattern, index 5 lands in
                // cfgBlockIds[1] at word offset 3.
                ushort offset = (ushort)((rootOffset % patternsPerBlock) * getPatternSize());

                foreach (CfgItm_Base cfgItem in this.ItemArray.Columns)
                {
                    // Catch DBNULL values
                    CheckForDataErrors(row, cfgItem);
                    CfgItmAttr cfgAttr = cfgItem.GetAttributes();
                    cfgAttr.blockId = cfgBlockIds[rootOffset / patternsPerBlock];
                    
                    UInt16 toWrite = Convert.ToUInt16(row[cfgItem.Name]);
                    // Integer division by the multiplier, so 305 with multiplier 10 is written as
                    // 30.
                    toWrite = (UInt16)(toWrite / cfgAttr.multiplier);
                    packedBin.InsertBits(toWrite, cfgAttr, offset);
                }
                rootOffset++;
            }

            // Fill rest of blocks with 0's
            for (; rootOffset < numCfgBlocks * patternsPerBlock; ++rootOffset)
            {
                ushort offset = (ushort)((rootOffset % patternsPerBlock) * getPatternSize());
                
                foreach (CfgItm_Base cfgItem in ItemArray.Columns)
                {
                    CfgItmAttr cfgAttr = cfgItem.GetAttributes();
                    cfgAttr.blockId = cfgBlockIds[rootOffset / patternsPerBlock];
                    
                    packedBin.InsertBits((UInt16)0, cfgAttr, offset);
                }
            }
        } 

		// Sending data to our Xml
        public new void Export(SCT_XmlWriter xw)
		{
			xw.openConfigPatternArray(locAttrib, PatternName, Id);
            // The fixed length written is the per-block count, while the row padding below goes up
            // to MaxRows across all blocks.
            xw.writeConfigPatternFixLen(string.Format("{0}", patternsPerBlock));
            xw.writeConfigPatternMultiBlock(cfgBlockIds);

            exportFixedNumRowsHelper(xw);

            xw.closeConfigPatternArray();
		}		
	}
}
