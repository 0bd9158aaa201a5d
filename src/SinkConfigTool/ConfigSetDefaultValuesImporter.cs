using System;
using System.Collections.Generic;
using System.Linq;

namespace SinkConfigTool
{
    /// <summary> 
    /// This class is the mediator responsible for importing a configuration set by reading the
    /// default content from an const_config_data array.
    /// </summary>
    public class ConfigSetDefaultValuesImporter : IDefaultValues
    {
        public const UInt16 CONFIG_STORE_TYPE_BASE = 1;
        public const UInt16 PS_DYNAMIC_CONFIG_STORE_TYPE_BASE = 8;

        public const UInt16 CONFIG_DATA_CONFIG_SET_TYPE = 1;
        public const UInt16 CONFIG_DATA_CONFIG_BLOCK_TYPE = 2;
        public const UInt16 CONFIG_DATA_CONFIG_BLOCK_DATA_TYPE = 3;
        public const UInt16 CONFIG_DATA_CONFIG_SET_METADATA_TYPE = 4;
        public const UInt16 CONFIG_DATA_PS_CONFIG_BLOCK_DATA_TYPE = 8;
        public const UInt16 CONFIG_DATA_PS_CONFIG_SET_DATA_TYPE = 9;

        // References to the values being imported.
        String configSetHash;
        SCT_PackedBin defaultValues;

        // Block table offset is cumulative.
        UInt16 blockOffset;

        /// <summary>
        /// Parses a word array: combined length, DSP length and data, PS length and data, then
        /// config blocks up to the combined length.
        /// </summary>
        public ConfigSetDefaultValuesImporter(UInt16[] defaultTLVs)
        {
            // The hash is stored as ASCII, two characters per 16-bit word.
            var hashWords = defaultTLVs.Skip(2).Take(16);
            String hashString = "";
            foreach (UInt16 sixteenBitWord in hashWords)
            {
                hashString += ((char)((sixteenBitWord >> 8) & 0xFF)).ToString();
                hashString += ((char)(sixteenBitWord & 0xFF)).ToString();
            }
            this.configSetHash = hashString;

            UInt16 wordPointer = 0;
            UInt16 combinedLength = this.extractConfigStoreLength(defaultTLVs[wordPointer++]);
            UInt16 dspConfigLength = this.extractConfigStoreLength(defaultTLVs[wordPointer++]);
            // Skips the DSP store contents; the next word is the PS length.
            wordPointer += (dspConfigLength);

            // Ignore PS entries.
            UInt16 psConfigLength = this.extractConfigStoreLength(defaultTLVs[wordPointer++]);
            wordPointer += (psConfigLength);

            // Block offsets start at the word position after the stores, so each block's key is
            // its position in the array.
            this.blockOffset = wordPointer;

            // Construct configuration table based on default values.
            this.defaultValues = new SCT_PackedBin();
            // Stops at the combined length; a block that returns length 0 would loop forever.
            while (wordPointer < combinedLength)
            {
                UInt16 blockLength = this.addBlock(defaultTLVs.Skip(wordPointer).ToArray());
                this.blockOffset += (blockLength);
                wordPointer += (blockLength);
            }
        }

        public String getHash() {
            return this.configSetHash;
        }
        public SCT_PackedBin getDefaultValues() {
            return this.defaultValues;
        }

        /// <summary> Returns the sub-block length, or dynamic config store length, from the
        /// length word. Removes the data/control bit flag from the MSB. </summary>
        /// <param name="word"> The 16-bit word containing the data/control bit and config store length. </param>
        /// <returns> The length of the configuration store, in 16-bit words. </returns>
        private UInt16 extractConfigStoreLength(UInt16 word)
        {
            // Keeps only the low 12 bits, so lengths range 0 to 4095 and flag bits above are
            // dropped.
            return (UInt16)(word & 0xFFF);
        }

        /// <summary> Given a reference to some default values, parse a configuration table block and add
        /// it to the list. </summary>
        /// <param name="tlv"> Reference to the default values, positioned at the start of the configuration table block. </param>
        /// <returns> Number of words read from the values. </returns>
        private UInt16 addBlock(UInt16[] tlv)
        {
            UInt16 wordPointer = 0;

            // Skip config block sub-block length word. This is calculated by the add() method of the block table class.
            this.extractConfigStoreLength(tlv[wordPointer++]);

            // Extract config block length.
            UInt16 blockDataLength = this.extractConfigStoreLength(tlv[wordPointer++]);

            // Read in the data.
            List<UInt16> data = tlv.Skip(wordPointer).Take(blockDataLength).ToList();
            wordPointer += (blockDataLength);

            // Check config block flags length word.
            Boolean isBlockData = (this.extractConfigStoreLength(tlv[wordPointer++]) == 1);
            if (isBlockData)
            {
                // Skip the block flags.
                wordPointer++;

                // Add the read default values to the list.
                defaultValues.Add(this.blockOffset, data);
            }
            else
            {
                // Thrown without a message, so the caller sees only the exception type.
                throw new Exception();
            }

            // Return number of words read from array.
            return wordPointer;
        }
    }
}
