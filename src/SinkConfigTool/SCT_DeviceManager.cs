using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;

namespace SinkConfigTool
{
    /// <summary>
    /// Exception class for when we try to read the config set xml from the device, 
    /// but have an inconsistent config set hash between the device and the
    /// decompressed xml contents.
    /// </summary>
    public class InconsistentConfigSetHashException : SCT_Exception
    {
        public InconsistentConfigSetHashException(string Text)
            : base(Text)
        {
        }
    }

    /// <summary>
    /// Exception class for when we try to talk to the device, but it's dead.
    /// </summary>
    public class UnresponsiveDeviceException : SCT_Exception
    {
        public UnresponsiveDeviceException(string Text)
            : base(Text)
        {
        }
    }

    /// <summary>
    /// Class wrapping device management API (AHI) for connecting to and handling communication
    /// with AHI-compliant devices.
    /// </summary>
    public class SCT_DeviceManager : IDeviceController
    {
        private const string BAD_HANDLE_FROM_AHI_CALLBACK = "Device Manager recieved a callback from AHI for a device handle that isn't the connected device.";
        private const string DEVICE_FAILED_TO_CLOSE = "Failed to close the open device. Disconnecting the device. \n";
        private const string DEVICE_FAILED_TO_OPEN = "Failed to open the device. Disconnecting... \n";
        private const string DEVICE_FAILED_RESET = "Error: failed to reset device into the requested mode. Disconnecting the device. \n";
        private const string DEVICE_FAILED_TO_START_UPLOAD = "Failed to start the Configuration Set Definitions upload from the device. \n";
        private const string DEVICE_FAILED_TO_FINISH_UPLOAD = "The Config Tool failed to complete the Configuration Set Definitions upload from the device. " +
            "The AHI indicated the Configuration Set Definitions upload was completed, but the tool was unable to decompress and parse the XML successfully. \n";
        private const string DEVICE_CONFIG_SET_HASH_ERROR = "The Config Tool computed the MD5 hash code for the Config Set XML and found it to be different from the version reported by the device. " +
            "If you are using the Crescendo platform, please check your customer_ro_filesystem is consistent with the sink application";



        private ConfigurableDevice device;
        private class ConfigurableDevice
        {
            /// <summary>
            /// Class encapsulating a device that complies with the contract of configurability,
            /// that is providing a recognized device id, a way to enter the configurable mode,
            /// and a way to upload a configuration set definition xml in the configurable mode.
            /// </summary>
            private AhiWrapper ahi;
            private bool isOpen;
            private bool isConfigurable;
            private AhiWrapper.DeviceInfo deviceInfo;
            private ushort openHandle;
            private string md5Hash;
            private DeviceInfo devInfo;

            public ConfigurableDevice(AhiWrapper ahiWrapper)
            {
                ahi = ahiWrapper;
                deviceInfo = new AhiWrapper.DeviceInfo();
                openHandle = AhiWrapper.AHI_INVALID_HANDLE;
            }

            public void open(AhiWrapper.DeviceInfo deviceInfo)
            {
                // The device is always opened in application mode first; configurable mode is
                // reached only through reopen.
                ahi.open(deviceInfo, Ahi.Ahi_Mode.MODE_VM_APP, ref openHandle);
                isOpen = true;
                isConfigurable = false;
                this.deviceInfo.CopyFrom(deviceInfo);
                // The settings hash is read as soon as the device is open, because the cache
                // lookup and the hash check need it before any upload.
                md5Hash = ahi.getConfigXmlSignature(openHandle);

                try
                {
                    //Note that productID and appBuildID can overflow their size
                    //If at some point they no longer require 32 and 16 bits respectively
                    //Then they should be consolidated into a single unsigned variable
                    uint productID = ahi.getProductID(openHandle);
                    ushort appBuildID = ahi.getAppBuildID(openHandle);
                    devInfo = new DeviceInfo(productID, appBuildID);
                }
                catch (NullDeviceInfoException)
                {
                    // A device without product information is still usable; getDevice then returns
                    // null.
                    devInfo = null;
                }
            }

            /// <summary>
            /// Closes and reopens in the other mode, then flips the flag. If open throws, the flag
            /// stays as it was while the handle is already invalid.
            /// </summary>
            public void reopen()
            {
                closeHelper();
                var targetVmAppMode = getTargetVmAppMode(!isConfigurable);
                ahi.open(deviceInfo, targetVmAppMode, ref openHandle);
                isOpen = true;
                isConfigurable = !isConfigurable;
            }

            private void deleteDeviceInfo()
            {
                isConfigurable = false;
                deviceInfo.name = "";
                deviceInfo.type = 0;
                md5Hash = "";
                devInfo = null;
            }

            public void close()
            {
                closeHelper();
                deleteDeviceInfo();
            }

            public List<ushort> readConfigBlock(ushort cfgBlockId)
            {
                List<ushort> block = new List<ushort>();
                ahi.readBlock(openHandle, cfgBlockId, block);
                return block;
            }

            public void writeConfigBlock(ushort cfgBlockId, List<ushort> dataToWrite)
            {
                ahi.writeBlock(openHandle, cfgBlockId, dataToWrite);
            }

            public void uploadConfigSetDefinitions(SCT_DeviceManager dm)
            {
                AhiWrapper.dmXmlUploadProgressCb progressCallback = new AhiWrapper.dmXmlUploadProgressCb(dm.handleUploadProgressReport);
                AhiWrapper.dmoperationCompleted_XmlUploadedCb completionCallback = new AhiWrapper.dmoperationCompleted_XmlUploadedCb(dm.handleUploadCompleted);
                ahi.startXmlUpload(openHandle, progressCallback, completionCallback);
            }

            /// <summary>
            /// Cleanup after a failure: close errors are swallowed so the device always ends up
            /// closed with its details cleared.
            /// </summary>
            public void onError()
            {
                if (openHandle != AhiWrapper.AHI_INVALID_HANDLE)
                {
                    try
                    {
                        ahi.close(openHandle);
                    }
                    catch (AhiException)
                    {
                        //suppress any errors here since we are likely already in an error state
                    }
                }

                isOpen = false;
                openHandle = AhiWrapper.AHI_INVALID_HANDLE;
                deleteDeviceInfo();
            }
        #region GentleGetters
            public bool getIsOpen()
            {
                return isOpen;
            }

            public bool getIsConfigurable()
            {
                return isConfigurable;
            }

            public string getId()
            {
                return deviceInfo.name;
            }

            public AhiWrapper.DeviceInfo getDeviceInfo()
            {
                return deviceInfo;
            }

            public ushort getHandle()
            {
                return openHandle;
            }

            public string getHash()
            {
                return md5Hash;
            }

            public IDeviceInfo getDevice()
            {
                return devInfo;
            }
        #endregion
            private void closeHelper()
            {
                ahi.close(openHandle);
                isOpen = false;
                openHandle = AhiWrapper.AHI_INVALID_HANDLE;
            }

            /// <summary>
            /// Asking for configurable gives MODE_CONF, anything else gives MODE_VM_APP.
            /// </summary>
            private Ahi.Ahi_Mode getTargetVmAppMode(bool isConfigurable)
            {
                Ahi.Ahi_Mode targetVmAppMode = Ahi.Ahi_Mode.MODE_VM_APP;
                if (isConfigurable)
                {
                    targetVmAppMode = Ahi.Ahi_Mode.MODE_CONF;
                }
                return targetVmAppMode;
            }
        }




        /// <summary>
        /// Class constructor instantiating a wrapper for the device management functionality exposed by AHI.
        /// </summary>
        /// <param name="ahiWrapper">an AHI API wrapper for encapsulation of AHI</param>
        public SCT_DeviceManager(AhiWrapper ahiWrapper)
        {
            
            ahi = ahiWrapper;
            deviceOpening = new ManualResetEvent(true);
            device = new ConfigurableDevice(ahi);
            cachedMD5s = new Md5Store();

        }

        /// <summary>
        /// The finalizer runs on the finalizer thread and can still close the device here.
        /// </summary>
        ~SCT_DeviceManager()
        {
            // Manager is gone and we're closing down, close the device if it's open. (Otherwise, device will be closed automatically.)
            if (device.getIsOpen())
                device.close();
        }

        /// <summary>
        /// Register method allowing an observer to observe the device management layer.
        /// </summary>
        /// <param name="newObserver">an observer of device management</param>
        public void setObserver(IDeviceObserver newObserver)
        {
            observer = newObserver;
        }

        /// <summary>
        /// Method to open a device and bring it into the Infrastructure's "Configurable Mode".
        /// </summary>
        /// <param name="selectedDeviceId">the AHI device id for a connected device</param>
        public void openDevice(string selectedDeviceId)
        {
            // Asking for the device that is already open does nothing, and the opening event is
            // left as it is.
            if (selectedDeviceId.Equals(device.getId()))
                return;

            // The open thread sets the event again when it ends, whether or not it succeeded.
            deviceOpening.Reset();
            
            // Device needs to be opened in a thread: 
            // The AHI open function used in this thread causes callbacks to happen, causing issues, but using a thread and WaitOne prevents the problem
            Thread deviceOpenThread = new Thread(new ParameterizedThreadStart(deviceConnectionThread));
            deviceOpenThread.Start(selectedDeviceId);
        }

        /// <summary>
        /// Opens the device on the calling thread only to read its settings hash. An empty string
        /// means it was already open or the open failed.
        /// </summary>
        public string getDeviceHash(string selectedDeviceId)
        {
            string hash = "";
            if (selectedDeviceId.Equals(device.getId()))
                return hash;

            try
            {
                if (device.getIsOpen())
                    device.close();
            }
            catch (Exception e)
            {
                handleError(DEVICE_FAILED_TO_CLOSE + e.Message);
                return hash;
            }

            // Uses the map from the last getAvailableDevices call; an unknown id throws here,
            // outside any try.
            AhiWrapper.DeviceInfo newDevice = deviceList[selectedDeviceId];

            try
            {
                device.open(newDevice);
                hash = device.getHash();
            }
            catch (Exception e)
            {
                handleError(DEVICE_FAILED_TO_OPEN + e.Message);
                return hash;
            }
            return hash;
        }

        public IDeviceInfo getConnectedDeviceInfo()
        {
            return device.getDevice();
        }

        /// <summary>
        /// Method to reconnect the device in the opposite mode. If the device is in Infrastructure
        /// mode, it will be connected in its product-specific mode, and vice-versa.
        /// </summary>
        public void toggleDeviceMode()
        {
            if (device.getIsOpen())
            {
                Thread deviceReconnectThread = new Thread(new ThreadStart(resetAndReconnectDeviceThread));
                deviceReconnectThread.Start();                
            }
        }

        /// <summary>
        /// Method to read the currently connected device's configuration settings from the device.
        /// </summary>
        public bool readDevice(SCT_PackedBin binCfgBlockData, ConfigItem.CfgItm_LUT cfgBlockList)
        {
            bool error = false;
            try
            {
                // Blocks are read in list order. The first failure stops the loop, but blocks read
                // before it stay in binCfgBlockData.
                foreach (KeyValuePair<string, ushort> entry in cfgBlockList)
                {
                    binCfgBlockData.Add(entry.Value, device.readConfigBlock(entry.Value));
                }
            }
            catch (Exception e)
            {
                handleError(e.Message);
                error = true;
            }
            return !error;
        }

        /// <summary>
        /// Method to write the currently connected device's configuration settings to the device.
        /// </summary>
        /// <param name="binCfgBlockData">container for device id and a list of optional parameters that could be uploaded.</param>
        public bool writeDevice(SCT_PackedBin binCfgBlockData)
        {
            bool error = false;
            try
            {
                foreach (var binFile in binCfgBlockData)
                {
                    device.writeConfigBlock(binFile.Key, binFile.Value);
                }
            }
            catch (Exception e)
            {
                handleError(e.Message);
                error = true;
            }
            return !error;
        }

        /// <summary>
        /// Method to close the currently connected device.
        /// </summary>
        public void closeDevice()
        {
            device.close();
        }

        /// <summary>
        /// Method to retrieve the AHI device ids for all the supported, connected devices.
        /// </summary>
        /// <returns>list of AHI device ids</returns>
        public string[] getAvailableDevices()
        {
            List<AhiWrapper.DeviceInfo> deviceList = ahi.enumerateDevices();

            // If the device is configurable, then it is automatically in the device list retrieved from the ahi layer, 
            // and AHI doesn't allow opening the same device twice. So this clause adds the device to the
            // device list manually if the device is busy
            if (device.getIsOpen())
            {
                AhiWrapper.DeviceInfo dev = new AhiWrapper.DeviceInfo();
                dev.CopyFrom(device.getDeviceInfo());
                deviceList.Add(dev);
            }

            this.deviceList = new DeviceInfoMap(deviceList, false);
            return this.deviceList.getShortDeviceIds();
        }

        public string currentDevice()
        {
            return device.getId();
        }

        public Md5Store getXMLHashStore()
        {
            return cachedMD5s;
        }

        public void waitForDeviceToBeOpened()
        {
            deviceOpening.WaitOne();
        }

        private IDeviceObserver observer;
        private AhiWrapper ahi;
        private ManualResetEvent deviceOpening;
        private DeviceInfoMap deviceList;
        private Md5Store cachedMD5s;

        StreamReader getUncompressedStream(byte[] compressedXML)
        {
            MemoryStream compressedMemStream = new MemoryStream(compressedXML);
            StreamReader reader = new StreamReader(new GZipStream(compressedMemStream, CompressionMode.Decompress), Encoding.UTF8);

            // The GZip stream only supports forward-only seeking so reset the base memory stream to position 0 and create a new plainXml
            // reader with the intermediate, decompressed memory buffer.
            byte[] buffer = Encoding.UTF8.GetBytes(reader.ReadToEnd());
            compressedMemStream.Close();
            compressedMemStream = new MemoryStream(buffer);
            return new StreamReader(compressedMemStream, Encoding.UTF8);
        }

        private void processCompressedXML(byte[] compressedXML)
        {
            StreamReader plainXml = getUncompressedStream(compressedXML);

            // compute the md5 for the plainXml
            MD5 md5Hash = MD5.Create();
            // The hash is taken over the text re-encoded as UTF-8, so the device must hash the
            // same bytes for the two to match.
            md5Hash.ComputeHash(Encoding.UTF8.GetBytes(plainXml.ReadToEnd()));
            string computedHashStr = BitConverter.ToString(md5Hash.Hash).Replace("-", "");

            string deviceHashStr = device.getHash();

            // Upper-case hex without dashes, compared with case ignored. A device that reports no
            // hash always fails this check.
            if (StringComparer.OrdinalIgnoreCase.Compare(computedHashStr, deviceHashStr) != 0)
            {
                throw new InconsistentConfigSetHashException(DEVICE_CONFIG_SET_HASH_ERROR);
            }
            // Rewind and drop the reader's buffer so the observer gets the whole text after it was
            // read for hashing.
            plainXml.BaseStream.Seek(0, SeekOrigin.Begin);
            plainXml.DiscardBufferedData();
            observer.indicateConfigSetUploaded(plainXml, deviceHashStr, device.getDevice());
        }

        private void addConfigSetDefinitionsToCache(byte[] compressedXML)
        {
            string hashStr = device.getHash();
            // Only a non-empty hash is cached, and only after the store succeeds, so cachedMD5s
            // never lists a hash whose data was not stored.
            if ( hashStr != null && hashStr.Length > 0 && ConfigSetCache.store(hashStr, compressedXML))
            {
                cachedMD5s.Add(hashStr);
            }
        }

        /// <summary>
        /// Callbacks from a handle other than the open one are rejected; this throws on the AHI
        /// callback thread.
        /// </summary>
        private void checkCallbackHandle(ushort handle)
        {
            if (handle != device.getHandle())
                throw new Exception(BAD_HANDLE_FROM_AHI_CALLBACK);
        }

        private void handleError(string message)
        {
            observer.indicateError(message);
            device.onError();
        }

   # region Callbacks

        /// <summary>
        /// Process update for device upload of Config Set Definition in the forme of Percentage uploaded
        /// </summary>
        /// <param name="handle">device opened handle</param>
        /// <param name="percent">percentage of bytes uploaded</param>
        private void handleUploadProgressReport(ushort handle, ushort percent)
        {
            checkCallbackHandle(handle);
            observer.indicateConfigSetUploadProgress(percent);

        }

        /// <summary>
        /// Process the completion of the device Config Set Definition upload
        /// </summary>
        /// <param name="handle">device opened handle</param>
        /// <param name="compressedXML">Byte array containing compressed Config Set Definition from the device</param>
        private void handleUploadCompleted(ushort handle, byte[] compressedXML)
        {
            checkCallbackHandle(handle);

            // Parsing moves off the AHI callback thread onto a new thread.
            Thread uploadThread = new Thread(new ParameterizedThreadStart(xmlProcessingThread));
            uploadThread.Start(compressedXML);
        }

  #endregion
   #region OtherThreads
        /// <summary>
        /// Thread run on DM open device to open a different device and bring it into "Configurable Mode". 
        /// This method also improves device connection time by first trying a stored config set from 
        /// the xml cache.
        /// </summary> 
        /// <param name="param">device Id of the device to be openned</param>
        private void deviceConnectionThread(object param)
        {            
                string selectedDeviceId = (string)param;
        
                try
                {
                    if (device.getIsOpen())
                        device.close();
                }
                catch (Exception e)
                {
                    handleError(DEVICE_FAILED_TO_CLOSE + e.Message);
                    deviceOpening.Set();
                    return;
                }

                AhiWrapper.DeviceInfo newDevice = deviceList[selectedDeviceId];

                try
                {
                    device.open(newDevice);
                }
                catch (Exception e)
                {
                    handleError(DEVICE_FAILED_TO_OPEN + e.Message);
                    deviceOpening.Set();
                    return;
                }

                bool downloadRequired = false;
                string hashStr = device.getHash();
                // Settings are taken from the cache first. downloadRequired is set to true when
                // cached data is found, and then it skips the upload.
                if (hashStr != null && cachedMD5s.IsStored(hashStr))
                {
                    byte[] xmlData = new byte[1];
                    if (ConfigSetCache.retrieve(hashStr, ref xmlData))
                    {
                        downloadRequired = true;
                        try
                        {
                            processCompressedXML(xmlData);
                        }
                        catch (Exception e)
                        {
                            handleError(e.Message);

                        }
                    }                    
                }

                if (!downloadRequired)
                {
                    try
                    {
                        
                        device.uploadConfigSetDefinitions(this);
                        
                    }
                    catch (Exception e)
                    {
                        handleError(DEVICE_FAILED_TO_START_UPLOAD + e.Message);
                        deviceOpening.Set();
                        return;
                    }
                }
                deviceOpening.Set();
        }
         

        /// <summary>
        /// Thread that processes the Config Set Definition uploaded from the device and packages it into 
        /// a stream for config set parsing.
        /// </summary>
        /// <param name="param">Byte array containing compressed Config Set Definition from the device</param>
        private void xmlProcessingThread(object param)
        {
            
            try
            {
                byte[] xmlData = (byte[])param;
                processCompressedXML(xmlData);
                // Only data that passed the hash check gets cached, because processCompressedXML
                // throws first on a mismatch.
                addConfigSetDefinitionsToCache(xmlData);
            }
            catch (Exception e)
            {
                handleError(DEVICE_FAILED_TO_FINISH_UPLOAD + e.Message);
            }
              
        }


        /// <summary>
        /// Thread run on toggling device mode to bring the device into the other mode with respect to
        /// configurability. If the device is configurable, then it is taken out of "Configurable Mode",
        /// and vice versa.
        /// </summary>
        private void resetAndReconnectDeviceThread()
        {
            try
            {
                device.reopen();
                observer.indicateModeChanged(device.getIsConfigurable());
            }
            catch (Exception e)
            {
                handleError(DEVICE_FAILED_RESET + e.Message);
            }
        }
   #endregion
    }
}
