/*
 * Builds a map from display-friendly short IDs to AhiWrapper.DeviceInfo entries. A device name
 * that starts with "USB HID" after leading spaces is parsed as comma-separated key=value pairs and
 * rebuilt as "HID VID_xxxx&PID_xxxx ProdStr". Any other name is used unchanged. If two devices
 * collide without verbose mode, the constructor rebuilds the whole map in verbose mode, which adds
 * serial and manufacturer text and appends "~" until each key is unique.
 */
using System;
using System.Collections.Generic;

namespace SinkConfigTool {
    public class DeviceInfoMap : Dictionary<string, AhiWrapper.DeviceInfo> {
        public const string HID = "USB HID";
        public const string MANUFACTURER_STR = "ManufStr";
        public const string PRODUCT_STR = "ProdStr";
        public const string SERIAL_NUM = "SerialNum";
        public const string VENDOR_ID = "VendorID";
        public const string PRODUCT_ID = "ProdID";
        public const char DELIMITER = ',';
        public const char QUOTES = '"';
        public const char ASSIGN = '=';
        /// <summary>
        /// In verbose mode, short IDs carry the serial number and manufacturer, and colliding keys
        /// get trailing tildes; the constructor can force this on.
        /// </summary>
        private bool verboseMode;


        public DeviceInfoMap(List<AhiWrapper.DeviceInfo> devList, bool verboseMode) {
            this.verboseMode = verboseMode;
            // A non-verbose build fails with ArgumentException when Add meets a key already
            // present.
            try {
                createShortDeviceIds(devList);
            }
            catch (System.ArgumentException) {
                // The partial map from the failed attempt is dropped so the verbose rebuild starts
                // empty.
                this.Clear();
                this.verboseMode = true;
                createShortDeviceIds(devList);
            }
        }


        /// <summary>
        /// Key order is whatever the Dictionary enumerates.
        /// </summary>
        public String[] getShortDeviceIds() {
            List<String> keys = new List<String>(this.Keys);
            return keys.ToArray();
        }

        private string extractShortDeviceId(string deviceId) {
            string shortDevId = string.Copy(deviceId);
            shortDevId = shortDevId.TrimStart();
            // The trimmed copy is checked, but a name without the prefix is returned untrimmed.
            if (shortDevId.StartsWith(HID)) {
                shortDevId = shortDevId.Remove(0, HID.Length);
                // RemoveEmptyEntries skips empty fields such as ",,".
                string[] tokens = shortDevId.Split(new char[] { DELIMITER }, StringSplitOptions.RemoveEmptyEntries);
                // dictionary to put the info required for creation for this short device id
                Dictionary<string, string> info = new Dictionary<string, string>();
                foreach (var token in tokens) {
                    string usbId = "", value = "";
                    processToken(token, ref usbId, ref value);
                    ensureCorrectUsbIdFormat(ref value);
                    // A repeated key in one name overwrites the earlier value.
                    info[usbId] = value;
                }
                return createShortDeviceId(info);
            }
            return deviceId;
        }

        private void processToken(string token, ref string usbId, ref string value) {
            token = token.Trim();
            // A token with no text after '=' leaves one element, so newTokens[1] throws
            // IndexOutOfRangeException, which the constructor does not catch.
            string[] newTokens = token.Split(new char[] { ASSIGN }, StringSplitOptions.RemoveEmptyEntries);
            usbId = newTokens[0];
            value = newTokens[1];
            // Only quotes at either end are removed; inner quotes stay.
            value = value.Trim(new char[] { QUOTES });
        }

        private void ensureCorrectUsbIdFormat(ref string value) {
            // "0x1A" becomes "001A"; "0x12345" becomes "12345"; values without "0x" are left as
            // they are.
            if (value.StartsWith("0x")) {
                value = value.Remove(0, 2);
                while (value.Length < 4) {
                    value = value.Insert(0, "0");
                }
            }
        }


        private void createShortDeviceIds(List<AhiWrapper.DeviceInfo> devList) {
            foreach (var dev in devList) {
                string shortDevId = extractShortDeviceId(dev.name);
                if (verboseMode) {
                    while (this.ContainsKey(shortDevId)) {
                        shortDevId += "~";
                    }
                }
                // Without verbose mode, a duplicate key throws here and starts the constructor's
                // retry.
                this.Add(shortDevId, dev);
            }
        }


        private string createShortDeviceId(Dictionary<string, string> data) {
            string shortDevId = "HID ";
            // If VendorID, ProdID or ProdStr is missing, KeyNotFoundException escapes the
            // constructor's ArgumentException handler.
            shortDevId += string.Format("VID_{0}&PID_{1} ", data[DeviceInfoMap.VENDOR_ID], data[DeviceInfoMap.PRODUCT_ID]);
            shortDevId += string.Format("{0}", data[DeviceInfoMap.PRODUCT_STR]);

            if (verboseMode) {
                string value = data[DeviceInfoMap.SERIAL_NUM];
                // Empty values are skipped so no stray spaces are added.
                if (value.Length > 0) {
                    shortDevId += string.Format(" {0}", value);
                }
                value = data[DeviceInfoMap.MANUFACTURER_STR];
                if (value.Length > 0) {
                    shortDevId += string.Format(" {0}", value);
                }
            }
            return shortDevId;
        }
    }
}
