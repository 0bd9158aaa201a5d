namespace SinkConfigTool
{
    /// <summary>
    /// DeviceInfo class along with IDeviceInfo interface provided, basically to abstract the host-dependant AHI layer from 
    /// host-independant layers.
    /// </summary>
    public class DeviceInfo : IDeviceInfo
    {
        private string productId;
        private string appBuildId;

        /// <summary>
        /// The low word holds two ASCII prefix bytes; the high word holds four BCD digits, most
        /// significant nibble first.
        /// </summary>
        private const int LOWER_WORD_BIT_OFFS = 0;
        private const int UPPER_WORD_BIT_OFFS = 16;

        // digit offsets within the most significant word (in order)
        private const int DIGIT_1_BIT_OFFS = 12;
        private const int DIGIT_2_BIT_OFFS = 8;
        private const int DIGIT_3_BIT_OFFS = 4;
        private const int DIGIT_4_BIT_OFFS = 0;

        // prefix offsets within the least significant word (in order)
        private const int PREFIX_1_BIT_OFFS = 8;
        private const int PREFIX_2_BIT_OFFS = 0;

        public DeviceInfo(uint pid, ushort bid)
        {
            if (pid == 0)
            {
                throw new NullDeviceInfoException("Device Info is null.");
            }

            productId = extract(pid);
            // Expands a "QC3" prefix to "QCC3", e.g. "QC3024" becomes "QCC3024".
            if (productId.StartsWith("QC3"))
            {
                productId = string.Format("{0}{1}", "QCC3", productId.Substring(3));
            }
            // Stored with surrounding double quotes.
            productId = string.Format("\"{0}\"", productId);

            // Zero build ID means none, so the getter returns null.
            if (bid == 0)
            {
                appBuildId = null;
            }
            else
            {
                appBuildId = string.Format("\"{0}\"", bid);
            }
        }

        public string getProductId()
        {
            return productId;
        }

        public string getAppBuildId()
        {
            return appBuildId;
        }

        #region Private Bits
        /// <summary>
        /// Output is prefix then digits, e.g. 0x30245143 gives "QC3024". A zero prefix byte is
        /// skipped, so 0x30240000 gives "3024".
        /// </summary>
        private string extract(uint pid)
        {
            string decodedPid = "";

            // Top Byte of least significant word = Most-significant prefix (if alpha, else NULL)
            setAlphaAsciiPrefix(pid >> (LOWER_WORD_BIT_OFFS + PREFIX_1_BIT_OFFS), ref decodedPid);

            // Bottom Byte of least significant word = Second Most-significant prefix (if alpha, else NULL)
            setAlphaAsciiPrefix(pid >> (LOWER_WORD_BIT_OFFS + PREFIX_2_BIT_OFFS), ref decodedPid);

            // ascii digits of most significant word (in order)
            setAsciiDigit(pid >> (UPPER_WORD_BIT_OFFS + DIGIT_1_BIT_OFFS), ref decodedPid);
            setAsciiDigit(pid >> (UPPER_WORD_BIT_OFFS + DIGIT_2_BIT_OFFS), ref decodedPid);
            setAsciiDigit(pid >> (UPPER_WORD_BIT_OFFS + DIGIT_3_BIT_OFFS), ref decodedPid);
            setAsciiDigit(pid >> (UPPER_WORD_BIT_OFFS + DIGIT_4_BIT_OFFS), ref decodedPid);
            
            return decodedPid;
        }

        private void setAsciiDigit(uint bcd, ref string decodedPid)
        {
            // Mask out the bottom nibble:
            const uint IAP2_PARAM_It0_BCD_MASK = 0xF;

            // Each shift moves its nibble to the bottom; the mask discards the higher bits.
            bcd &= IAP2_PARAM_It0_BCD_MASK;

            // Need to check for values not allowed - badly encoded product ID:
            const uint MAX_BCD = 0x9;
            bool error = bcd > MAX_BCD;

            if (error)
            {
                throw new BadProductIdException("Bad BCD Digit.");
            }

            const uint ASCII_OFFSET = 0x30;
            // Adds 0x30 so 0 to 9 become the characters '0' to '9'.
            decodedPid += System.Convert.ToChar(ASCII_OFFSET + bcd);
        }

        private void setAlphaAsciiPrefix(uint prefix, ref string decodedPid)
        {
            // Setting the prefix is a little more comprehensive than setting the digits.
            // The prefix can be alphabetic or NULL
            prefix &= 0xFF;

            const uint ALPHA_CH = 0x61;
            const uint UPPER_CASE_ALPHA_CH = 0x41;
            const uint ALPHA_CH_END = 0x7A;
            const uint UPPER_CASE_ALPHA_CH_END = 0x5A;

            // Accepts only A to Z and a to z.
            bool alphaNumericPrefix = ((prefix >= UPPER_CASE_ALPHA_CH) && (prefix <= UPPER_CASE_ALPHA_CH_END)) || ((prefix >= ALPHA_CH) && (prefix <= ALPHA_CH_END));

            if (alphaNumericPrefix)
            {
                decodedPid += System.Convert.ToChar(prefix);
            }
            else
            {
                // For the alpha prefix, only the two values of NULL or alphabetic are valid -  all other values are considered to be a bad product ID.
                // prefix == 0 is the NULL case - do not append NULL character
                if (prefix != 0)
                {
                    throw new BadProductIdException("Bad product code prefix - non-alpha ASCII.");
                }
            }
        }
        #endregion
    }
}
