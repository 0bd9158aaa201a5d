/*
 * Extracts the numbers of a C array initializer named const_config_data from a file's text and
 * keeps them as 16-bit words for getTLV.
 */
using System;
using System.Collections.Generic;

namespace SinkConfigTool
{
    // This Reads the defaults array from the dump file.
    public class ConstConfigDataGetter
    {
        private UInt16[] tlvArray;

        public ConstConfigDataGetter(string fileContent)
        {
            // Throws a plain Exception when the name is absent; the body taken is the text between
            // the first '{' after the name and the next '}'.
            if (!fileContent.Contains("const_config_data"))
                throw new System.Exception();
            string ConstConfigData = fileContent.Substring(fileContent.IndexOf("const_config_data"));
            //Get the body of the desired const
            ConstConfigData = ConstConfigData.Substring(ConstConfigData.IndexOf('{') + 1);
            ConstConfigData = ConstConfigData.Substring(0, ConstConfigData.IndexOf('}'));
            //Remove white space characters
            ConstConfigData = ConstConfigData.Trim();
            List<UInt16> _TLVArray = new List<UInt16>();
            foreach (string split in ConstConfigData.Split(new string[]{","}, StringSplitOptions.RemoveEmptyEntries))
            {
                // A token containing '|' keeps only the decimal text after its first '|', so
                // "0x8000 | 12" gives 12. Other tokens containing "0x" parse as hex and the rest
                // as decimal. Convert throws on any other text or a value above 65535.
                if (split.Contains("|"))
                {
                    string converter = split.Substring(split.IndexOf('|') + 1);
                    _TLVArray.Add(Convert.ToUInt16(converter.Trim()));
                    continue;
                }
                if (split.Contains("0x"))
                {
                    _TLVArray.Add(Convert.ToUInt16(split.Trim(), 16));
                    continue;
                }
                _TLVArray.Add(Convert.ToUInt16(split.Trim()));
            }
            tlvArray = _TLVArray.ToArray();
        }

        public UInt16[] getTLV()
        {
            return tlvArray;
        }
    }
}
