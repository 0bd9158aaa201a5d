/*
 * Declares the contracts that join the configuration-set model, the GUI panes, device
 * communication and the tool's state machine, plus the export result codes and export callback
 * delegates. Data leaves the device through IDeviceController as packed binary (SCT_PackedBin) and
 * comes back to observers as an XML StreamReader with its hash and IDeviceInfo.
 * IToolFiniteStateMachineObserver receives state changes such as mode toggles, upload progress,
 * disconnects and export outcomes. IUserEventHandler receives user actions. IPackedBinExtract and
 * IPackedBinInsert read and write bit fields and strings at the locations described by CfgItmAttr
 * and CfgItmAttrMW.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Collections.Generic;
using ConfigItem;


// Place interfaces and delegates here.
namespace SinkConfigTool
{
    /// <summary>
    /// Undetermined is zero, so a field of this type that has not been assigned reads as
    /// Undetermined.
    /// </summary>
    public enum ExportResult
    {
        Undetermined = 0,
        Cancelled_By_User,
        Failed_Error_Occurred,
        Completed_Successfully,
    };


    /// <summary>
    /// A configuration set exposes its node tree, module structure, hash and XML stream; mergeIn
    /// takes the contents of another set that implements the same interface.
    /// </summary>
    public interface IConfigSet
    {
        bool        isCompatibleTo(IConfigSet compareTo);
        SCT_NodeDict    getNodeData();
        ModuleStructure getModStruct();
        string      getHash();
        Stream      getXmlStream();
        void        mergeIn(IConfigSet configSetToMergeIn);
    }

    /// <summary>
    /// update hands the browser a whole SCT_NodeDict tree; isDirtyPatternArrayPresent lets callers
    /// ask whether any pattern array in it is marked dirty.
    /// </summary>
    public interface IConfigSetBrowser
    {
        void update(SCT_NodeDict ConfigSet);
        void redrawLeafPane();
        void toggleHelpDisplay();
        bool isDirtyPatternArrayPresent();
    }

    public interface IDefaultValues
    {
        string getHash();
        SCT_PackedBin getDefaultValues();
    }

    public interface IDeviceConnectionInfo
    {
        bool isDeviceConfigurable();
    }

    /// <summary>
    /// openDevice takes a name returned by getAvailableDevices, and closeDevice releases what
    /// openDevice acquired, so the two are called as a pair around reads and writes.
    /// </summary>
    public interface IDeviceController
    {
        /// <summary>
        /// Return device name(s) of all available devices.
        /// </summary>
        /// <returns>Array of strings with each element containing the device name.</returns>
        string[]        getAvailableDevices();

        /// <summary>
        /// Open communications resources to device.
        /// </summary>
        /// <param name="deviceId">Device name as a result of getAvailableDevices.</param>
        void            openDevice(string deviceId);

        /// <summary>
        /// Call to close communications resources and cleanup.
        /// </summary>
        void            closeDevice();

        /// <summary>
        /// Return the hash associated with the device.
        /// </summary>
        /// <param name="deviceId">Device name from getAvailableDevice.</param>
        string          getDeviceHash(string deviceId);

        /// <summary>
        /// Return IDeviceInfo interface to allow device specific information to be tranferred.
        /// to the GUI.
        /// </summary>
        IDeviceInfo     getConnectedDeviceInfo();

        /// <summary>
        /// Toggle the device between user and configurable mode.
        /// </summary>
        void            toggleDeviceMode();

        /// <summary>
        /// A read takes a CfgItm_LUT of configuration blocks as well as the packed binary; a write
        /// takes only the packed binary.
        /// </summary>
        bool            readDevice(SCT_PackedBin binCfgBlockData,CfgItm_LUT cfgBlockList);

        bool            writeDevice(SCT_PackedBin binCfgBlockData);
    }

    public interface IDeviceInfo
    {
        string getProductId();
        string getAppBuildId();
    }

    /// <summary>
    /// Callbacks from the device side: upload progress as a ushort percentage, then the finished
    /// upload as XML text with its configuration-set hash and device info.
    /// </summary>
    public interface IDeviceObserver
    {
        void indicateConfigSetUploadProgress(ushort percentage);

        void indicateConfigSetUploaded(StreamReader xmlSr, string configSetHash, IDeviceInfo devInfo);

        void indicateModeChanged(bool isConfigurable);

        void indicateError(String message);
    }

    public interface IDeviceWriteInitiator
    {
        void triggerDeviceWrite();
    }

    public interface IDirtyControl
    {
        bool isDirty();
    }

    public interface IErrorListener
    {
        /// <summary>
        /// The method name is spelled recieveReport, and implementers must use that same spelling
        /// for the signature to match.
        /// </summary>
        void recieveReport(ErrorCollector.Severity severity,
                            string channel, string report);
    }

    public interface IGuiConfigSetModified
    {
        void markParentConfigGroupModified();
    }


    public interface ILeafPaneControl
    {
        bool    hasPanel();
        void    putPanel(Panel control);
        Panel   getPanel();
        void    clear();
    }

    /// <summary>
    /// Merge takes a second packed binary and a SortedDictionary whose UInt16 keys and values map
    /// configuration block ids.
    /// </summary>
    public interface IPackedBin
    {
        void createConfigBlock(UInt16 configBlockId);
        void createConfigBlock(UInt16 configBlockId, List<UInt16> configBlock);
        void Merge(SCT_PackedBin BinConfigSet, SortedDictionary<UInt16,UInt16> BlockIdMap);
    }

    /// <summary>
    /// Each read comes in two widths: CfgItmAttr locations return UInt16 and CfgItmAttrMW
    /// (multi-word) locations return UInt32; the offset overloads read at a shifted position, and
    /// strings can take an explicit length.
    /// </summary>
    public interface IPackedBinExtract
    {
        UInt16 ExtractBits(CfgItmAttr Loc);
        UInt32 ExtractBits(CfgItmAttrMW LocMw);
        UInt16 ExtractBits(CfgItmAttr Loc, UInt16 offset);
        UInt32 ExtractBits(CfgItmAttrMW LocMw, UInt16 offset);

        string ExtractPackedString(CfgItmAttr Loc);
        string ExtractPackedString(UInt16 Len, CfgItmAttr Loc);

        string ExtractPackedString(CfgItmAttr Loc, UInt16 offset);
        string ExtractPackedString(UInt16 Len, CfgItmAttr Loc, UInt16 offset);
    }

    /// <summary>
    /// Mirror of IPackedBinExtract: the same location and width pairings, with optional write index
    /// or offset and an optional explicit string length.
    /// </summary>
    public interface IPackedBinInsert
    {
        void InsertBits(UInt16 ToWrite, CfgItmAttr Loc);
        void InsertBits(UInt32 ToWrite, CfgItmAttrMW LocMw);
        void InsertBits(UInt32 ToWrite, CfgItmAttrMW LocMw, UInt16 WriteIndex);
        void InsertBits(UInt16 ToWrite, CfgItmAttr Loc, UInt16 WriteIndex);
        void InsertPackedString(string ToWrite, CfgItmAttr Loc);
        void InsertPackedString(string ToWrite, CfgItmAttr Loc, UInt16 offset);
        void InsertPackedString(UInt16 Len, string ToWrite, CfgItmAttr Loc);
        void InsertPackedString(UInt16 Len, string ToWrite, CfgItmAttr Loc, UInt16 offset);
    }

    /// <summary>
    /// Notifications sent from the tool's state machine to its observers: mode changes, upload
    /// start, progress and completion, connect and disconnect, dump loading, device reads and
    /// export start and completion.
    /// </summary>
    public interface IToolFiniteStateMachineObserver
    {
        void indicateDeviceModeChanged(bool isConfigurable);
        
        void indicateConfigSetUploadStarting();
        void indicateConfigSetUploadProgress(UInt16 percentage);
        void indicateConfigSetUploaded(IConfigSet configSet, IDeviceInfo deviceInfo);
        /// <summary>
        /// isError separates a disconnect caused by an error from one requested by the user.
        /// </summary>
        void indicateDeviceDisconnected(bool isError);
        void indicateCompatibleDeviceConnected(IDeviceInfo deviceInfo);

        void indicateConfigSetDumpLoaded_Offline(IConfigSet configSet);
        void indicateConfigSetDumpLoaded_Online();

        void indicateDeviceRead(IConfigSet configSet);

        void indicateConfigSetExportStarting();
        void indicateConfigSetExported(bool succeeded);
    }

    /// <summary>
    /// Entry points for user actions; each method corresponds to one GUI event that is passed on to
    /// the state machine.
    /// </summary>
    public interface IUserEventHandler
    {
        // User Events
        String[]    UserGetAvaillableDeviceListEvent();
        void        UserConnectDeviceEvent(string deviceToConnect);
        void        UserDisconnectDeviceEvent();
        void        UserLoadConfigBuildFolderEvent(IConfigSet loadedConfigSet);
        void        UserExportConfigSetToConfigModuleDefs(UserExportSettings exportSettings);

        void        UserLoadConfigSetDumpEvent(IConfigSet loadedConfigSet);
        /// <summary>
        /// Unlike the other events, saving a dump returns an Exception object to the caller.
        /// </summary>
        Exception   UserSaveConfigSetDumpEvent(string filename);

        bool        UserWriteDeviceEvent();
        bool        UserReadDeviceEvent();
        void        UserDeviceModeToggleEvent();

    }

    /// <summary>
    /// Yes/no confirmations asked of the user before loading a file or connecting a device.
    /// </summary>
    public interface IUserQuery
    {
        Boolean queryUserConfirmFileLoad(string message);
        Boolean queryUserConfirmDeviceConnect();
    }


    // Delegates
    public delegate void indicateExportOutcomeCb(ExportStatus status);

    /// <summary>
    /// Takes no arguments; it signals only that an export has begun, and the outcome follows
    /// through indicateExportOutcomeCb.
    /// </summary>
    public delegate void indicateExportStartingCb();
}
