using System.IO;
using System;
using System.Windows.Forms;

   /************************************************************************************
   * Class that stores the XML which contains modules' Configuration Item structure.
   * An XML is compressed before storing.
   * Each XML is stored in a file, named with the MD5 of the (uncompressed) XML.
   * XML is retrieved by passing the MD5, full or part.
   *************************************************************************************/
namespace SinkConfigTool
{
    /// <summary>
    /// Cache of compressed structure XML in the per-user application data folder, one file per MD5
    /// hash.
    /// </summary>
    public static class ConfigSetCache
    {
        #region constants
        const string XML_EXT = ".cxml"; // "compressed XML"
        #endregion

        #region Provide list of MD5s of all XML in the cache

        /*******************************************
        * Initialises the provided Md5Store with the
        * hash tokens corresponding to all the XML
        * stored in the cache.
        ********************************************/
        public static void findAllStoredXML(Md5Store store)
        {
            // Lists all files in the folder; only names ending in the cache extension are taken.
            var xmlFiles = Directory.GetFiles(Application.UserAppDataPath + "\\");

            foreach (var filename in xmlFiles)
            {
                if (filename.EndsWith(XML_EXT))
                {
                    // The hash is assumed to be the 32 characters before the extension; a shorter
                    // file name would make Substring throw.
                    int token_start = filename.Length - 32 - XML_EXT.Length;
                    store.Add(filename.Substring(token_start, 32));
                }
            }
        }      
        #endregion

        #region Store and Retrieve XML in cache

        /*******************************************
        * Writes the provided compressed XML to a
        * file in the cache. Which file is derived
        * from the provided MD5 hash token.
        ********************************************/
        public static bool store(string md5, byte[] compressedXML)
        {
            // Store module structure XML
            var filename = xmlFileName(md5);
            try
            {
                // FileMode.Create overwrites an existing entry for the same hash.
                using (BinaryWriter writer = new BinaryWriter(File.Open(filename, FileMode.Create)))
                {
                    writer.Write(compressedXML);
                }
            }
            catch (SystemException e)
            {
                // IO failures are reported and turned into a false return rather than thrown.
                ErrorCollector.Report(ErrorCollector.Severity.ERROR, ErrorCollector.Channel.FILE,
                                      e.Message + "\nGeneral error while writing Compressed XML to cache.");
                return false;
            }

            return true;
        }

        /*********************************************
        * If corresponding XML is in the cache, 
        * places it in the array of bytes and
        * returns true.
        * Otherwise, does not alter the array and
        * returns false.
        *********************************************/
        public static bool retrieve(string md5, ref byte[] compressedXML)
        {
            var filename = xmlFileName(md5);

            // Get module structure XML
            try
            {
                // A missing entry surfaces as FileNotFoundException and is reported like any other
                // read error.
                compressedXML = File.ReadAllBytes(filename);
            }
            catch (SystemException e)
            {
                ErrorCollector.Report(ErrorCollector.Severity.ERROR, ErrorCollector.Channel.FILE,
                                      e.Message + "\nGeneral error while reading Compressed Configuration Set Definitions XML to cache.");
                return false;
            }

            return true;
        }
        #endregion

        #region private helper
        private static string xmlFileName(string md5Hash)
        {
            // A partial hash only finds a file whose name is exactly that text plus the extension.
            return Application.UserAppDataPath + "\\" + md5Hash + XML_EXT;
        }
        #endregion
    }
}
