using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace SinkConfigTool
{
    /// <summary>
    /// This class implements a finite state machine that describes all options the user has with the application.
    /// It also execute the state transitions, i.e. implements what is actually triggered when the user
    /// invokes actions from its GUI.
    /// The FSM isn't just useful for documentation of what happens under what circumstances, but is also
    /// used for controlling which menu functions are available at any given time.
    /// </summary>
    public class ToolFiniteStateMachine : IUserEventHandler, IDeviceObserver, IDeviceConnectionInfo
    {
        /// <summary>
        /// The nine app states; the _Config or _No_Config suffix records whether a usable config
        /// set is held, and every state needs a row in the transition table or ProcessEvent throws
        /// KeyNotFoundException.
        /// </summary>
        public enum States
        {
            Offline_No_Config,
            Offline_Config,
            Going_Online_No_Config,
            Going_Online_Config,
            Online_Normal_No_Config,
            Online_Configurable_No_Config,
            Online_Normal_Config,
            Online_Configurable_Config,
            Online_Mode_Changing
        };

        /// <summary>
        /// Every event must appear in each state's row, even as null, because ProcessEvent indexes
        /// the inner dictionary directly and a missing key throws instead of being ignored.
        /// </summary>
        public enum Events
        {
            ConnectDevice,
            DeviceConnected,
            DisconnectDevice,
            LoadBuildFolder,
            ExportConfigSet,
            LoadConfigSetDump,
            SaveConfigSetDump,
            DeviceModeToggle,
            ReadDevice,
            WriteDevice,
            DeviceError,
            DeviceModeChanged
        };

        /// <summary>
        /// Holds the state before the last assignment to State, which is what mode-change
        /// completion and device errors use to learn where Online_Mode_Changing came from.
        /// </summary>
        private States prevState;
        private States state;

        /// <summary>
        /// It probably would be natural to implement the state machine according to GoF state pattern.
        /// However, to give an overview of what transitions are valid in a certain event and what
        /// actions are invoked as a result of the state transition, an integer-based approach
        /// in a transition table has been chosen.
        /// The field is of the form
        ///                                         /--> Function callback that implements the state transition.
        ///                                        |
        ///      x[ StateA][EventA] --> Function  OR  null if this state transition event isn't possible.
        ///          | statesB
        ///          | ...
        ///          v
        /// Optimally these fields would be constant, however, it unfortunately isn't possible to
        /// statically initialize a constant with delegates (since a constructor must be called for each delegate).
        /// </summary>
        private Dictionary<States, Dictionary<Events, Func<object, object>>> fsmTransTable;

        private IDeviceController dm;
        private IUserQuery mainForm;
        private IToolFiniteStateMachineObserver observer;
        /// <summary>
        /// Set to null when the user drops the loaded set for the device's own set, so transitions
        /// reached from a _No_Config state must not assume it is non-null.
        /// </summary>
        private IConfigSet configSet; /// We trust the state machine to hold the current (authoritative) configSet instance.
        /// <summary>
        /// Kept in a field because the export finishes asynchronously and exportCompletedCallback
        /// deletes this same file afterwards.
        /// </summary>
        private string configSetDumpTempFile;

        /// <summary>
        /// Retrieve the current state of the app.
        /// </summary>
        public States State
        {
            get { return state; }
            set
            {
                // Every write through State shifts the old value into prevState, so assigning the
                // same state twice loses the real predecessor.
                prevState = state;
                state = value;
            }
        }
        /// <summary>
        /// This class implements a finite state machine that describes all options the user has with the application.
        /// It also execute the state transitions, i.e. implements what is actually triggered when the user
        /// invokes actions from its GUI.
        ///
        /// The ctor takes over the device and config set instances to operate on.
        /// </summary>
        /// <param name="refDM"></param>
        /// <param name="mainFormController"></param>
        /// <param name="refObserver"></param>
        /// <param name="refConfigSet"></param>
        public ToolFiniteStateMachine(IDeviceController refDM, IUserQuery mainFormController, IToolFiniteStateMachineObserver refObserver, IConfigSet refConfigSet) :
            this(refDM, mainFormController, refObserver)
        {
            // Runs after the chained constructor, so the machine still starts in Offline_No_Config
            // even though a config set is held.
            configSet = refConfigSet;
        }

        public ToolFiniteStateMachine(IDeviceController refDM, IUserQuery mainFormController, IToolFiniteStateMachineObserver refObserver)
        {
            mainForm = mainFormController;
            dm = refDM;
            observer = refObserver;
            // Set through the property, so prevState also becomes Offline_No_Config, the enum's
            // default.
            State = States.Offline_No_Config;
            fsmTransTable = new Dictionary<States, Dictionary<Events, Func<object, object>>>
            {
                {
                    States.Offline_No_Config, new Dictionary<Events, Func<object, object>>
                    {
                        {Events.ConnectDevice,              transConnectDevice_NoConfig},
                        {Events.DisconnectDevice,           null},
                        {Events.DeviceConnected,            null},
                        {Events.LoadBuildFolder,            transLoadConfigSetDump_Offline},
                        {Events.LoadConfigSetDump,          transLoadConfigSetDump_Offline},
                        {Events.SaveConfigSetDump,          null},
                        {Events.DeviceModeToggle,           null},
                        {Events.ReadDevice,                 null},
                        {Events.WriteDevice,                null},
                        {Events.DeviceError,                null},
                        {Events.DeviceModeChanged,          null},
                        {Events.ExportConfigSet,            null}
                    }
                },
                {
                    States.Offline_Config, new Dictionary<Events, Func<object, object>>
                    {
                        {Events.ConnectDevice,              transConnectDevice_Config},
                        {Events.DisconnectDevice,           null},
                        {Events.DeviceConnected,            null},
                        {Events.LoadBuildFolder,            transLoadConfigSetDump_Offline},
                        {Events.LoadConfigSetDump,          transLoadConfigSetDump_Offline},
                        {Events.SaveConfigSetDump,          transSaveConfigSetDump},
                        {Events.DeviceModeToggle,           null},
                        {Events.ReadDevice,                 null},
                        {Events.WriteDevice,                null},
                        {Events.DeviceError,                transDeviceError},
                        {Events.DeviceModeChanged,          null},
                        {Events.ExportConfigSet,            transExportToConfigModuleDefs}
                    }
                },
                {
                    States.Going_Online_No_Config, new Dictionary<Events, Func<object, object>>
                    {
                        {Events.ConnectDevice,              null},
                        {Events.DisconnectDevice,           null},
                        {Events.DeviceConnected,            transDeviceConnected_NoConfig},
                        {Events.LoadBuildFolder,            null},
                        {Events.LoadConfigSetDump,          null},
                        {Events.SaveConfigSetDump,          null},
                        {Events.DeviceModeToggle,           null},
                        {Events.ReadDevice,                 null},
                        {Events.WriteDevice,                null},
                        {Events.DeviceError,                transDeviceError},
                        {Events.DeviceModeChanged,          null},
                        {Events.ExportConfigSet,            null}
                    }
                },
                {
                    States.Going_Online_Config, new Dictionary<Events, Func<object, object>>
                    {
                        {Events.ConnectDevice,              null},
                        {Events.DisconnectDevice,           null},
                        {Events.DeviceConnected,            transDeviceConnected_Config},
                        {Events.LoadBuildFolder,            null},
                        {Events.LoadConfigSetDump,          null},
                        {Events.SaveConfigSetDump,          null},
                        {Events.DeviceModeToggle,           null},
                        {Events.ReadDevice,                 null},
                        {Events.WriteDevice,                null},
                        {Events.DeviceError,                transDeviceError},
                        {Events.DeviceModeChanged,          null},
                        {Events.ExportConfigSet,            null}
                    }
                },
                {
                    States.Online_Normal_No_Config, new Dictionary<Events, Func<object, object>>
                    {
                        {Events.ConnectDevice,              transConnectDevice_NoConfig},
                        {Events.DisconnectDevice,           transDisconnectDevice_NoConfig},
                        {Events.DeviceConnected,            null},
                        {Events.LoadBuildFolder,            null},
                        {Events.LoadConfigSetDump,          transLoadConfigSetDump_Online},
                        {Events.SaveConfigSetDump,          null},
                        {Events.DeviceModeToggle,           transDeviceModeChangeStarting},
                        {Events.ReadDevice,                 null},
                        {Events.WriteDevice,                null},
                        {Events.DeviceError,                transDeviceError},
                        {Events.DeviceModeChanged,          null},
                        {Events.ExportConfigSet,            null}
                    }
                },
                {
                    States.Online_Configurable_No_Config, new Dictionary<Events, Func<object, object>>
                    {
                        {Events.ConnectDevice,              transConnectDevice_NoConfig},
                        {Events.DisconnectDevice,           transDisconnectDevice_NoConfig},
                        {Events.DeviceConnected,            null},
                        {Events.LoadBuildFolder,            null},
                        {Events.LoadConfigSetDump,          transLoadConfigSetDump_Online},
                        {Events.SaveConfigSetDump,          null},
                        {Events.DeviceModeToggle,           transDeviceModeChangeStarting},
                        {Events.ReadDevice,                 transReadDevice},
                        {Events.WriteDevice,                null},
                        {Events.DeviceError,                transDeviceError},
                        {Events.DeviceModeChanged,          null},
                        {Events.ExportConfigSet,            null}
                    }
                },
                {
                    States.Online_Normal_Config, new Dictionary<Events, Func<object, object>>
                    {
                        {Events.ConnectDevice,              transConnectDevice_Config},
                        {Events.DisconnectDevice,           transDisconnectDevice_Config},
                        {Events.DeviceConnected,            null},
                        {Events.LoadBuildFolder,            null},
                        {Events.LoadConfigSetDump,          transLoadConfigSetDump_Online},
                        {Events.SaveConfigSetDump,          transSaveConfigSetDump},
                        {Events.DeviceModeToggle,           transDeviceModeChangeStarting},
                        {Events.ReadDevice,                 null},
                        {Events.WriteDevice,                null},
                        {Events.DeviceError,                transDeviceError},
                        {Events.DeviceModeChanged,          null},
                        {Events.ExportConfigSet,            transExportToConfigModuleDefs}
                    }
                },
                {
                    States.Online_Configurable_Config, new Dictionary<Events, Func<object, object>>
                    {
                        {Events.ConnectDevice,              transConnectDevice_Config},
                        {Events.DisconnectDevice,           transDisconnectDevice_Config},
                        {Events.DeviceConnected,            null},
                        {Events.LoadBuildFolder,            null},
                        {Events.LoadConfigSetDump,          transLoadConfigSetDump_Online},
                        {Events.SaveConfigSetDump,          transSaveConfigSetDump},
                        {Events.DeviceModeToggle,           transDeviceModeChangeStarting},
                        {Events.ReadDevice,                 transReadDevice},
                        {Events.WriteDevice,                transWriteDevice},
                        {Events.DeviceError,                transDeviceError},
                        {Events.DeviceModeChanged,          null},
                        {Events.ExportConfigSet,            transExportToConfigModuleDefs}
                    }
                },
                {
                    States.Online_Mode_Changing, new Dictionary<Events, Func<object, object>>
                    {
                        {Events.ConnectDevice,              null},
                        {Events.DisconnectDevice,           null},
                        {Events.DeviceConnected,            null},
                        {Events.LoadBuildFolder,            null},
                        {Events.LoadConfigSetDump,          null},
                        {Events.SaveConfigSetDump,          null},
                        {Events.DeviceModeToggle,           null},
                        {Events.ReadDevice,                 null},
                        {Events.WriteDevice,                null},
                        {Events.DeviceError,                transDeviceError},
                        {Events.DeviceModeChanged,          transDeviceModeChangeCompleted},
                        {Events.ExportConfigSet,            null}
                    }
                }
            };
        }

        /// <summary>
        /// Callback for the currentlty running export job. Errors are reported, temporary
        /// export definition dump file is deleted and result is reported to the user.
        /// </summary>
        /// <param name="status"> Job result that is reported to the caller. </param>
        private void exportCompletedCallback(ExportStatus status)
        {
            // Only Completed_Successfully counts as exported; any other result, including ones
            // that are not errors, is shown as not exported.
            observer.indicateConfigSetExported(status.result == ExportResult.Completed_Successfully);
            if (status.result == ExportResult.Failed_Error_Occurred)
            {
                ErrorCollector.Report(ErrorCollector.Severity.ERROR, ErrorCollector.Channel.CONFIG_MODULES_EXPORT, status.message + "The Configuration Module definitions were not updated.");
            }
            // Runs whatever the result, so the temp dump never outlives its export job.
            if (File.Exists(configSetDumpTempFile))
            {
                try { File.Delete(configSetDumpTempFile); }
                catch (Exception) { } // In case of failure, at least we tried to delete the file.
            }
        }

        /// <summary>
        /// Retrieve a boolean indicating whether the current configuration makes the application a configurable device,
        /// i.e. a device with dynmic conentative configuration ability.
        /// </summary>
        /// <returns>
        /// A value of true indicates that the application is currently configurable.
        /// A value of false indicates that the application is therefore a simple read/write control FW without control
        /// over dynamic configuration items.
        /// </returns>
        public bool isDeviceConfigurable()
        {
            // Only the configurable state that also holds a config set counts;
            // Online_Configurable_No_Config returns false.
            if (State == States.Online_Configurable_Config) { return true; }
            return false;
        }

        /// <summary>
        /// Whether the current state has a transition for the event; the GUI enables its menu
        /// functions from this.
        /// </summary>
        public bool isEventAllowed(Events theEvent)
        {
            return fsmTransTable[state][theEvent] != null;
        }

        public void UserConnectDeviceEvent(string deviceToConnect)
        {
            ProcessEvent(Events.ConnectDevice, deviceToConnect);
        }

        public void UserDisconnectDeviceEvent()
        {
            ProcessEvent(Events.DisconnectDevice);
        }

        public void UserLoadConfigSetDumpEvent(IConfigSet loadedConfigSet)
        {
            ProcessEvent(Events.LoadConfigSetDump, loadedConfigSet);
        }

        public void UserLoadConfigBuildFolderEvent(IConfigSet loadedConfigSet)
        {
            ProcessEvent(Events.LoadBuildFolder, loadedConfigSet);
        }

        public void UserExportConfigSetToConfigModuleDefs(UserExportSettings exportSettings)
        {
            ProcessEvent(Events.ExportConfigSet, exportSettings);
        }

        public Exception UserSaveConfigSetDumpEvent(string filename)
        {
            // The save transition returns the caught exception or null, so null means the dump was
            // written; null also comes back when saving isn't allowed in the current state.
            return (Exception)ProcessEvent(Events.SaveConfigSetDump, filename);
        }

        public bool UserWriteDeviceEvent()
        {
            // A null result from a disallowed state converts to false, the same as a failed write.
            return Convert.ToBoolean(ProcessEvent(Events.WriteDevice));
        }

        public bool UserReadDeviceEvent()
        {
            return Convert.ToBoolean(ProcessEvent(Events.ReadDevice));
        }

        public void UserDeviceModeToggleEvent()
        {
            ProcessEvent(Events.DeviceModeToggle);
        }

        public string[] UserGetAvaillableDeviceListEvent()
        {
            return (dm.getAvailableDevices());
        }

        public void indicateModeChanged(bool isConfigurable)
        {
            ProcessEvent(Events.DeviceModeChanged, isConfigurable);
        }

        public void indicateConfigSetUploadProgress(ushort percentage)
        {
            observer.indicateConfigSetUploadProgress(percentage);
        }

        public void indicateError(string message)
        {
            ProcessEvent(Events.DeviceError, message);
        }

        public void indicateConfigSetUploaded(StreamReader xmlSr, string configSetHash, IDeviceInfo devInfo)
        {
            // Wraps the uploaded stream, hash and device info into one object because transitions
            // take a single parameter.
            ProcessEvent(Events.DeviceConnected, new RawDeviceConfigSet(xmlSr, configSetHash, devInfo));
        }

        private object transConnectDevice_NoConfig(object deviceToConnect)
        {
            // Set before opening the device so that a DeviceConnected or DeviceError raised during
            // openDevice finds the Going_Online row.
            State = States.Going_Online_No_Config;

            String devStr = deviceToConnect as String;
            observer.indicateConfigSetUploadStarting();
            dm.openDevice(devStr);
            return null;
        }

        private object transConnectDevice_Config(object deviceToConnect)
        {
            String devStr = deviceToConnect as String;
            // An empty hash means there is nothing to compare against the device, so the device's
            // set is fetched and compared instead.
            if (!string.IsNullOrEmpty(configSet.getHash()))
            {
                /// Check for the configset hash.
                String devHash = "";
                try {
                    devHash = dm.getDeviceHash(devStr);
                } catch (UnresponsiveDeviceException)
                {
                    // Routed through the table so the normal error transition closes the device
                    // and moves to an offline state.
                    ProcessEvent(Events.DeviceError);
                    return null;
                }

                bool hashCompatible = isConfigSetSignatureCompatible(devHash);
                if (hashCompatible)
                {
                    /// The 16 bit devcie hash says the device is compatible, but can we really be sure ...
                    observer.indicateCompatibleDeviceConnected(dm.getConnectedDeviceInfo());
                    // The device is never reopened on this path; a matching hash is taken as
                    // compatible and the loaded set is kept.
                    State = States.Online_Normal_Config;
                } else if (mainForm.queryUserConfirmDeviceConnect())
                {
                    /// The currently loaded configSet does not match the hash of the connected device.
                    /// Issue a warning and ask the user how to proceed: Load device's built-in configset, or keep the configset the user has loaded.
                    dm.closeDevice();
                    configSet = null; /// Forget about the current configSet & dump instance.
                    // Set before reopening, so that the upload's DeviceConnected finds the
                    // Going_Online row.
                    State = States.Going_Online_No_Config;
                    // Reopened after closing so the device uploads its built-in set, which
                    // transDeviceConnected_NoConfig then imports.
                    dm.openDevice(devStr);
                }
                else
                {
                    // Declined: the state stays unchanged, and the device opened for its hash is
                    // closed again.
                    dm.closeDevice();
                }
            } else
            {
                /// No hashes to compare, let's request the configSet from the device ...
                State = States.Going_Online_Config;
                dm.openDevice(devStr);
            }

            return null;
        }

        private object transDeviceConnected_NoConfig(object param)
        {
            // Set first so anything the observer calls back into sees the online state.
            State = States.Online_Normal_No_Config;
            RawDeviceConfigSet rawConfigSet = param as RawDeviceConfigSet;
            SCT_XmlLoader xmlLoader = new SCT_XmlLoader(rawConfigSet);
            configSet = xmlLoader.ImportConfigSet();
            // Closed right after import; the reader is not needed once the set is parsed.
            rawConfigSet.xmlSr.BaseStream.Close();

            /// A successful config upload should reset the device.
            ConfigSet.isChanged = false;
            // isValid false means the set's structure is known but no values have been read from
            // the device yet.
            ConfigSet.isValid = false; // We don't know the cfg data yet.
            observer.indicateConfigSetUploaded(configSet, dm.getConnectedDeviceInfo());
            return null;
        }

        private object transDeviceConnected_Config(object param)
        {
            RawDeviceConfigSet rawConfigSet = param as RawDeviceConfigSet;

            /// Keep local reference to the device's configSet, and immediately close the
            /// content stream reader strem before moving on ...
            SCT_XmlLoader xmlLoader = new SCT_XmlLoader(rawConfigSet.xmlSr);
            SCT_XmlConfigSet deviceConfigSet = xmlLoader.ImportConfigSet();
            rawConfigSet.xmlSr.BaseStream.Close();

            // A compatible device keeps the user's set and its values; otherwise the user may
            // switch to the device's set.
            if (configSet.isCompatibleTo(deviceConfigSet))
            {
                State = States.Online_Normal_Config;
                observer.indicateCompatibleDeviceConnected(dm.getConnectedDeviceInfo());
            }
            else if (mainForm.queryUserConfirmDeviceConnect())
            {
                /// The currently loaded configSet does not match the hash of the connected device.
                /// Issue a warning and ask the user how to proceed: Load device's built-in configset, or keep the configset the user has loaded.
                configSet = deviceConfigSet;

                /// A successful config upload should reset the state of the device configSet.
                ConfigSet.isChanged = false;
                ConfigSet.isValid = false; // We don't know the cfg data yet.

                // With the device's set adopted but not yet read, the machine counts as having no
                // config values.
                State = States.Online_Normal_No_Config;
                observer.indicateConfigSetUploaded(configSet, dm.getConnectedDeviceInfo());
            }
            else
            {
                // Declined: the loaded set stays, offline.
                transDisconnectDevice_Config(null);
            }

            return null;
        }

        private object transDisconnectDevice_NoConfig(object noParam)
        {
            State = States.Offline_No_Config;
            dm.closeDevice();
            observer.indicateDeviceDisconnected(false);
            return null;
        }

        private object transDisconnectDevice_Config(object noParam)
        {
            State = States.Offline_Config;
            dm.closeDevice();
            observer.indicateDeviceDisconnected(false);
            return null;
        }

        private object transLoadConfigSetDump_Offline(object param)
        {
            // Loading while offline always replaces the current set outright, whatever was held
            // before.
            State = States.Offline_Config;
            IConfigSet loadedConfigSet = param as IConfigSet;
            configSet = loadedConfigSet;

            /// Whatever the user loaded shall be presented to the UI the same way as if read from the device.
            ConfigSet.isChanged = false;
            // Marked valid because a loaded dump carries values, unlike a set uploaded from the
            // device.
            ConfigSet.isValid = true;
            observer.indicateConfigSetDumpLoaded_Offline(loadedConfigSet);

            return null;
        }

        private object transLoadConfigSetDump_Online(object param)
        {
            IConfigSet loadedConfigSet = param as IConfigSet;

            try
            {
                /// Whatever the user loaded shall be presented to the UI the same way as if read from the device.
                configSet.mergeIn(loadedConfigSet);
                ConfigSet.isChanged = false;
                ConfigSet.isValid = true;
                observer.indicateConfigSetDumpLoaded_Online();
                /// We're done with the config upload, switch to going online
                if (State == States.Online_Normal_No_Config) { State = States.Online_Normal_Config; }
                else if (State == States.Online_Configurable_No_Config) { State = States.Online_Configurable_Config; }
            }
            catch (ConfigItem.IncompatibleConfigSetException e)
            {
                // If the user declines the incompatible file, the current set and state are left
                // as they were.
                if (mainForm.queryUserConfirmFileLoad(e.Message))
                {
                    configSet = loadedConfigSet;
                    ConfigSet.isChanged = false;
                    ConfigSet.isValid = true;
                    // The file's set cannot coexist with the connected device, so the device is
                    // closed and the app goes offline with the file's set.
                    dm.closeDevice();
                    State = States.Offline_Config;
                    observer.indicateDeviceDisconnected(false);
                    observer.indicateConfigSetDumpLoaded_Offline(configSet);
                }
            }

            return null; /// We don't have any return information to propagate.
        }

        private object transSaveConfigSetDump(object param)
        {
            String filename = param as String;
            return createConfigSetDumpFile(filename);
        }

        private object transDeviceModeChangeStarting(object noParam)
        {
            // The state is set before the toggle call, so that the mode change that the toggle
            // thread reports finds the Online_Mode_Changing row.
            State = States.Online_Mode_Changing;
            dm.toggleDeviceMode();
            return null;
        }

        private object transDeviceModeChangeCompleted(object param)
        {
            // prevState is the state before Online_Mode_Changing and is flipped between Normal and
            // Configurable while keeping the config suffix; any other value leaves the state as
            // Online_Mode_Changing.
            switch (prevState)
            {
                case States.Online_Configurable_Config: State = States.Online_Normal_Config; break;
                case States.Online_Normal_Config: State = States.Online_Configurable_Config; break;
                case States.Online_Configurable_No_Config: State = States.Online_Normal_No_Config; break;
                case States.Online_Normal_No_Config: State = States.Online_Configurable_No_Config; break;
            }
            // The device's reported mode is passed to the observer as is and does not affect which
            // state is chosen.
            bool flag = Convert.ToBoolean(param);
            observer.indicateDeviceModeChanged(flag);
            return null;
        }

        /// <summary>
        /// Read the configuration from the device.
        /// If the user has configuration changes (in memory) then these will be lost and the user will be informed.
        /// </summary>
        /// <param name="noParam">Unused parameter. Null should be used.</param>
        /// <returns>True if the device was read correctly and the configuration imported. False if there was a problem reading the device.</returns>
        private object transReadDevice(object noParam)
        {
            SCT_PackedBin rawData = new SCT_PackedBin();
            
            // A failed read returns before any import, so the in-memory values and state stay
            // untouched.
            if (!dm.readDevice(rawData, configSet.getModStruct().BlockName2Id))
            {
                return false;
            }

            configSet.getNodeData().Import(rawData);
            
            ConfigSet.isChanged = false; // Let the dump/save buttons know that current config & the loaded instance are in sync.
            ConfigSet.isValid = true;
            
            // A successful read always lands in the configurable-with-config state, since reads
            // are only allowed from the configurable states.
            State = States.Online_Configurable_Config;
            
            observer.indicateDeviceRead(configSet);

            return true;
        }
        
        /// <summary>
        /// Write the device with the values from the configSet object.
        /// </summary>
        /// <param name="noParam">Unused</param>
        /// <returns>True if the device was written. False if there was a problem writing the device.</returns>
        private object transWriteDevice(object noParam)
        {
            SCT_PackedBin rawData = new SCT_PackedBin();
            /// Send our bin file to the device
            if (configSet.getNodeData().Export(rawData) == false)
            {
                /// Mark the configSet as clean. i.e. no unwritten changes exist. This is used to enable/disable
                /// the Save to File button.
                ConfigSet.isChanged = false;
                // The changed flag is cleared before the write, so a write that then fails still
                // shows no unsaved changes.
                return dm.writeDevice(rawData);                
            }
            return false;
        }

        private object transDeviceError(object param)
        {
            String newMsg = param as String;
            if (String.IsNullOrEmpty(newMsg))
            {
                newMsg = "Unspecified error occurred during device operation.";
            }

            ErrorCollector.Report(ErrorCollector.Severity.ERROR, ErrorCollector.Channel.DEVICE, newMsg);
            dm.closeDevice();
            // Goes to Offline_No_Config when no config set was held, including a mode change
            // started from a _No_Config state; otherwise keeps the set offline.
            if ((
                    State == States.Going_Online_No_Config ||
                    State == States.Online_Configurable_No_Config ||
                    State == States.Online_Normal_No_Config || 
                    State == States.Offline_No_Config ||
                    (State == States.Online_Mode_Changing && (prevState == States.Online_Normal_No_Config || prevState == States.Online_Configurable_No_Config))
                ))
            {
                State = States.Offline_No_Config;
            }
            else
            {
                State = States.Offline_Config;
            }
            // true tells the observer this disconnect came from an error, unlike user disconnects
            // which pass false.
            observer.indicateDeviceDisconnected(true);
            return null;
        }

        private object transExportToConfigModuleDefs(object param)
        {
            UserExportSettings exportSettings = param as UserExportSettings;
            try
            {
                // If creating the temp file fails, the export is dropped silently with no error or
                // observer notice.
                configSetDumpTempFile = Path.GetTempFileName();
                FileInfo devHostDumpGenPath = new FileInfo(configSetDumpTempFile);
                devHostDumpGenPath.Attributes = FileAttributes.Temporary;
            }
            catch (Exception)
            {
                return null;
            }

            /// The Export module doesn't like to work with implicit information unavailable to it.
            /// (Such as the hw and sw-builds of our current SCT representation.)
            /// So we supply it with an explicit dump file instead.
            Exception dumpError = createConfigSetDumpFile(configSetDumpTempFile) as Exception;
            if (dumpError != null)
            {
                exportCompletedCallback(new ExportStatus(ExportResult.Failed_Error_Occurred, dumpError.Message));
                return null;
            }

            indicateExportStartingCb startCb = new indicateExportStartingCb(observer.indicateConfigSetExportStarting);
            indicateExportOutcomeCb outcomeCb = new indicateExportOutcomeCb(exportCompletedCallback);

            // The constructor doesn't give us a constructed object, so no need to capture a result ...
            new ConfigSetDefaultValuesExporter(configSetDumpTempFile, startCb, outcomeCb, exportSettings);
            return null;
        }

        private bool isConfigSetSignatureCompatible(String md5ToCompare)
        {
            bool flag = false;
            // Plain ordinal string equality; a null hash never matches a non-null one.
            if (String.Equals(configSet.getHash(), md5ToCompare)) { flag = true; }

            return flag;
        }

        private object createConfigSetDumpFile(String filename)
        {
            XmlWriterSettings xmlWriterSettings = new XmlWriterSettings();
            xmlWriterSettings.Indent = true;
            xmlWriterSettings.IndentChars = "    ";
            // Indented layout with attributes on separate lines keeps dump files diffable; the
            // content does not depend on it.
            xmlWriterSettings.NewLineOnAttributes = true;

            SCT_XmlWriter xmlWriter = null;

            try
            {
                xmlWriter = new SCT_XmlWriter(System.Xml.XmlWriter.Create(filename, xmlWriterSettings));
                xmlWriter.openConfigSet(configSet.getModStruct().HwVariant, configSet.getModStruct().SwVariant);
                xmlWriter.writeDefineGroup(configSet.getXmlStream());
                configSet.getNodeData().Export(xmlWriter);
                xmlWriter.closeConfigSet();
                // Only reached after the whole set is written, so a failed save keeps unsaved
                // changes flagged.
                ConfigSet.isChanged = false;
                
            } catch (SystemException e) 
            {
                if (null != xmlWriter) { xmlWriter.handleError(); }
                return e;
            }
            return null; // No error.
        }

        /// <summary>
        /// Transitions the state machine based on the input event. 
        /// </summary>
        /// <param name="theEvent">The event that has taken place.</param>
        /// <param name="param">Any newly passed information that is needed for the state transition.</param>
        /// <returns>Information propagated to the caller. Interpretation must done by the caller.</returns>
        private object ProcessEvent(Events theEvent, object param)
        {
            object evtObj = null;
            // Throws KeyNotFoundException for a state or event missing from the table; a null
            // entry means the event is ignored and null is returned.
            Func < object, object > evtFn = fsmTransTable[state][theEvent];
            if (null != evtFn)
            {
                evtObj = evtFn(param);
            }

            return evtObj;
        }

        private object ProcessEvent(Events theEvent)
        { 
            return ProcessEvent(theEvent, null);
        }
    }
}
