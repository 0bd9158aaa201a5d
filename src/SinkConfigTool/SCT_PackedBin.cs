/*
 * Keeps a packed configuration image as lists of 16-bit words keyed by config block id in sorted
 * order, and reads or writes bit fields inside them. A field location gives a block id, a 1-based
 * word position, a bit position and a width. An extra word offset is added to the position, so one
 * location can address each row of a pattern array. Writes grow a block with zero words as needed,
 * while reads throw ConfigItemNotPresentException when the block or word is absent. Strings are
 * packed two 8-bit characters per word, high byte first, and values wider than one word are split
 * into a most and a least significant part.
 */
namespace SinkConfigTool
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using ConfigItem;
    
    public class SCT_PackedBin : SortedDictionary<UInt16, List<UInt16>>, IPackedBin, IPackedBinInsert, IPackedBinExtract
    {
        public SCT_PackedBin() : base()
        {
        }

        // PackedBin specific methods
        public void createConfigBlock(UInt16 configBlockId)
        {
            createConfigBlock(configBlockId, new List<UInt16>());
        }

        public void createConfigBlock(UInt16 configBlockId, List<UInt16> configBlock)
        {
            // An existing block is kept as it is; the given list is used only for a new id.
            if (!ContainsKey(configBlockId))
            {
                Add(configBlockId, configBlock);
            }
        }
        
 		// IPackedBinExtract methods
        public UInt16 ExtractBits(CfgItmAttr Loc)
        {
            UInt16 currWordLocation = 0;
            return TryToExtractBits(Loc, currWordLocation);
        }
        public UInt32 ExtractBits(CfgItmAttrMW LocMw)
		{
			UInt16 currWordLocation = 0;
			return ExtractBits(LocMw, currWordLocation);
		}
        public UInt16 ExtractBits(CfgItmAttr Loc, UInt16 offset)
        {
            return TryToExtractBits(Loc, offset);
        }
        public UInt32 ExtractBits(CfgItmAttrMW LocMw, UInt16 offset)
        {
			CfgItmAttr LocMsw = new CfgItmAttr(LocMw.blockId, LocMw.MsWordPos, LocMw.MsBitPos, LocMw.MsSizeInBits);
			CfgItmAttr LocLsw = new CfgItmAttr(LocMw.blockId, LocMw.LsWordPos, LocMw.LsBitPos, LocMw.LsSizeInBits);

			UInt16 MsWord = TryToExtractBits(LocMsw, offset);
			UInt16 LsWord = TryToExtractBits(LocLsw, offset);

			// The least significant part fills the low LsSizeInBits bits. With a 16-bit low part,
			// 0x0001 and 0x2345 give 0x12345.
			return LsWord | ((UInt32)MsWord << (LocLsw.sizeInBits));
		}

        // IPackedBinInsert methods
        public void InsertBits(UInt16 ToWrite, CfgItmAttr Loc)
        {
            UInt16 WriteIndex = 0;
            InsertBits(ToWrite, Loc, WriteIndex);
        }
        public void InsertBits(UInt32 ToWrite, CfgItmAttrMW LocMw)
        {
			UInt16 currWordLocation = 0;
			InsertBits(ToWrite, LocMw, currWordLocation);
        }
        public void InsertBits(UInt32 ToWrite, CfgItmAttrMW LocMw, UInt16 WriteIndex)
        {
			CfgItmAttr LocMsw = new CfgItmAttr(LocMw.blockId, LocMw.MsWordPos, LocMw.MsBitPos, LocMw.MsSizeInBits);
			CfgItmAttr LocLsw = new CfgItmAttr(LocMw.blockId, LocMw.LsWordPos, LocMw.LsBitPos, LocMw.LsSizeInBits);
			// The part above the low width must fit in 16 bits, or Convert.ToUInt16 throws
			// OverflowException.
			UInt16 MsWord = Convert.ToUInt16(ToWrite >> (LocLsw.sizeInBits));
			UInt16 LsWord = Convert.ToUInt16((ToWrite & ((1 << LocLsw.sizeInBits) - 1)));
			InsertBits(MsWord, LocMsw, WriteIndex);
			InsertBits(LsWord, LocLsw, WriteIndex);
        }
        public void InsertBits(UInt16 ToWrite, CfgItmAttr Loc, UInt16 WriteIndex)
        {
            List<UInt16> cfgBlock;

            if (this.TryGetValue(Loc.blockId, out cfgBlock))
            {
                Insert(ToWrite, Loc, WriteIndex, cfgBlock);
            }
            else
            {
                cfgBlock = new List<UInt16>();
                Insert(ToWrite, Loc, WriteIndex, cfgBlock);
                // A block seen for the first time is filled before it is added, so writing a field
                // at word 5 creates a block of five words.
                this.Add(Loc.blockId, cfgBlock);
            }
        }

        // IPackedBinExtract methods for Strings
        public string ExtractPackedString(CfgItmAttr Loc)
		{
			UInt16 maxLen = CfgItm_Str.MAX_CHAR_LIMIT;	// set a default cap
			
			return ExtractPackedString(maxLen, Loc, 0);
		}

		// pull a valid ASCII string out of a range of addresses; it 
		// will return the string from the first address until
		// it reaches either a NULL-character or some maximum length  
        public string ExtractPackedString(UInt16 Len, CfgItmAttr Loc)
		{
			return ExtractPackedString(Len, Loc, 0);
        } 
        public string ExtractPackedString(CfgItmAttr Loc, UInt16 offset)
        {
			UInt16 maxLen = CfgItm_Str.MAX_CHAR_LIMIT;	// set a default cap
			
			return ExtractPackedString(maxLen, Loc, offset);
        }
        public string ExtractPackedString(UInt16 Len, CfgItmAttr Loc, UInt16 offset)
        {
			bool   foundNullChar  = false;
			// A length of 0 returns an empty string without reading any word.
			bool   maxLenReached  = (Len == 0);

			StringBuilder strBuilder = new StringBuilder("", CfgItm_Str.MAX_CHAR_LIMIT);
            UInt16 currWordLocation = 0;

			UInt16 str_len_to_extract = Math.Min(Len, CfgItm_Str.MAX_CHAR_LIMIT);

			while (!foundNullChar && !maxLenReached)
            {
                UInt16 currRead = (UInt16)(offset + currWordLocation++);
				// Each word is read through Loc's own bit field. Running past the stored words
				// before a NUL or the length cap throws ConfigItemNotPresentException.
				UInt16 raw_word = TryToExtractBits(Loc, currRead);

				byte upper_byte = (byte) ( raw_word >>   8  & 0xFF);  // a.k.a. char1
				byte lower_byte = (byte) ( raw_word        & 0xFF);  // a.k.a. char2
				
				char char1 = Convert.ToChar(upper_byte);
				char char2 = Convert.ToChar(lower_byte);
				// The high byte is the first character: words 0x4869 and 0x2100 give "Hi!", and a
				// NUL in either byte ends the string.
				if (char1 != '\0')
				{
				    strBuilder.Append(char1);
				    if (strBuilder.Length == str_len_to_extract)
				    {
					    maxLenReached = true;
				    }
				    else if (char2 != '\0')
                    {
                        strBuilder.Append(char2);
                        if (strBuilder.Length == str_len_to_extract)
                        {
						    maxLenReached = true;
                        }
                    }
                    else
					{
						foundNullChar = true;
					}
                }
				else
				{
					foundNullChar = true;
				}
            }
            return strBuilder.ToString();
        }

		// IPackedBinInsert methods for Strings
		public void InsertPackedString(string ToWrite, CfgItmAttr Loc)
		{
			InsertPackedString(ToWrite, Loc, 0);
		}
		public void InsertPackedString(string ToWrite, CfgItmAttr Loc, UInt16 offset)
		{
			// 127 bytes allow (127 + 1) / 2 = 64 words. A string of 128 or more characters fills
			// all 64 words and gets no terminator word.
			UInt16 max_length_bytes = 127;

			UInt16 wordsWritten = InsertPackedStringHelper(ToWrite, Loc, max_length_bytes, offset);
			// An even-length string fills its last word, so a null word after it ends the string.
			if (ToWrite.Length % 2 == 0 && wordsWritten < (max_length_bytes + 1) / 2)
			{
				InsertBits(0, Loc, (ushort) (offset + wordsWritten));
			}
		}
        public void InsertPackedString(UInt16 Len, string ToWrite, CfgItmAttr Loc)
        {
			InsertPackedString(Len, ToWrite, Loc, 0);
        }

        public void InsertPackedString(UInt16 Len, string ToWrite, CfgItmAttr Loc, UInt16 offset)
        {
			// Example, with MAX_CHAR_LIMIT at least 10: Len 10 and "abc" write 2 words, then pad
			// words 2 to 4 with zeros, giving 5 words.
			UInt16 max_length_bytes = Math.Min(Len, CfgItm_Str.MAX_CHAR_LIMIT);
			
			ushort remainingSize = InsertPackedStringHelper(ToWrite, Loc, max_length_bytes, offset);
			
            // pad the rest of the string area with 0's
			for (ushort count = remainingSize; count < (max_length_bytes/2); count++) 
			{
				InsertBits(0, Loc, (ushort) (count+offset));
			}
		}

        // General methods
        public void Merge(SCT_PackedBin BinConfigSet, SortedDictionary<UInt16, UInt16> BlockIdMap)
        {
            foreach (KeyValuePair<UInt16, List<UInt16>> blockSet in BinConfigSet)
            {
                if (BlockIdMap.ContainsKey(blockSet.Key))
                {
                    // Blocks whose id is not in BlockIdMap are skipped. A mapped block replaces
                    // any block already at its new id and shares the same list instance with
                    // BinConfigSet.
                    this[BlockIdMap[blockSet.Key]] = blockSet.Value;
                }
            }
        }
	
		// These methods will be shared by this class and its derived members
		private UInt16 TryToExtractBits(CfgItmAttr Loc, UInt16 offset)
		{
            if (!this.ContainsKey(Loc.blockId))
			{
                throw new ConfigItemNotPresentException("Can't find any data at the requested PS Key Address:\n" + Loc.ToString());
			}

            UInt16 bit_value = 0;
            
            var cfgBlock = this[Loc.blockId];

            try
            {
                // Example: word 0xABCD with bitPos 4 and an 8-bit width gives (0xABCD >> 4) & 0xFF
                // = 0xBC. An index past the end of the list makes the List indexer throw
                // ArgumentOutOfRangeException, which is reported as ConfigItemNotPresentException.
                UInt16 temp = cfgBlock[Loc.wordPos - 1 + offset];
                UInt16 mask = (UInt16)((1 << Loc.sizeInBits) - 1);
                bit_value = (UInt16)((temp >> Loc.bitPos) & mask);
            }
            catch (IndexOutOfRangeException)
			{
                throw new ConfigItemNotPresentException("IndexOutOfRangeException\n" + Loc.ToString());
			}
            catch (ArgumentOutOfRangeException)
			{
                throw new ConfigItemNotPresentException("ArgumentOutOfRangeException\n" + Loc.ToString());
			}
			
    	    return bit_value;
		}
        private void Insert(UInt16 ToWrite, CfgItmAttr Loc, UInt16 WriteIndex, List<UInt16> raw_bin_data)
        {
            UInt16 index = (UInt16)(Loc.wordPos - 1 + WriteIndex);

            while (raw_bin_data.Count <= index)
            {
                raw_bin_data.Add(0);
            }

            UInt16 mask = (UInt16)((1 << Loc.sizeInBits) - 1);
            // Bits above the field width are dropped, so 0x1F written to a 4-bit field stores 0xF,
            // and bits outside the field keep their old values.
            ToWrite = (UInt16)(ToWrite & mask);
            raw_bin_data[index] = (UInt16)(raw_bin_data[index] & ~(mask << Loc.bitPos));// clear mask
            raw_bin_data[index] = (UInt16)(raw_bin_data[index] | (ToWrite << Loc.bitPos));		//set 
        }
        private UInt16 InsertPackedStringHelper(string ToWrite, CfgItmAttr Loc, ushort maxLengthBytes, UInt16 offset)
        {
            int strLength = ToWrite.Length;
            UInt16 cfgWordCnt = 0;
            UInt16 bytesFromStr = 0;
            // Stops when the string is used up or (maxLengthBytes + 1) / 2 words are written; the
            // returned count tells callers where padding starts.
            while (!String.IsNullOrEmpty(ToWrite) && cfgWordCnt < ((maxLengthBytes+1)/2))
            {
                char firstChar = ToWrite[0];
                if (ToWrite.Length == 1)
                {
                    ToWrite = ToWrite.Remove(0,1);
                    // A last odd character goes in the high byte with a zero low byte, which also
                    // ends the string for ExtractPackedString. Only the low 8 bits of each char
                    // are kept.
                    bytesFromStr = (UInt16)((firstChar & 0xFF) << 8);
                }
                else	// String.Length is >= 2
                {
                    char secndChar = ToWrite[1];
                    ToWrite = ToWrite.Remove(0,2);
                    bytesFromStr =  (UInt16) (((firstChar & 0xFF) << 8) | (secndChar & 0xFF) );
                }
                InsertBits(bytesFromStr, Loc, (UInt16) (offset+cfgWordCnt));
                cfgWordCnt++;
            }
            return cfgWordCnt;
        }
    }
}
