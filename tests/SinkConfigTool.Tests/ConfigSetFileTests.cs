/*
 * Checks saving a configuration set to a dump file and loading it back, both offline and while a
 * device is connected. The helpers save the sample device's set through one TestWindow and capture
 * every item's display value and the packed blocks, so a later window can compare what it loads
 * against them. editedSampleDump also changes one text in the saved XML. Loading online either
 * merges the file into the device's set or, when the file does not fit the device, asks the user;
 * on agreement it takes the file and goes offline. Failures when loading or saving are expected as
 * reports.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SinkConfigTool;
using Xunit;
using States = SinkConfigTool.ToolFiniteStateMachine.States;

namespace SinkConfigTool.Tests
{
    /// <summary>
    /// Shares the collection of the other window tests, so none of them run in parallel with this
    /// one.
    /// </summary>
    [Collection("window")]
    public class ConfigSetFileTests
    {
        /// <summary>
        /// Reads the sample device and saves its set to a new dump file.
        /// </summary>
        private static string saveSampleDump(out Dictionary<string, string> values, out SCT_PackedBin packed)
        {
            // Only the construction matters here; the instance itself is not kept.
            new SampleDevice();
            string dump = Path.Combine(Path.GetTempPath(), "sct-tests", System.Guid.NewGuid() + ".xml");
            using (var window = new TestWindow())
            {
                // Configurable mode ends in Online_Configurable_Config, where the set holds the
                // device's values to save.
                window.ConnectSample(configurable: true);
                Assert.True(window.saveConfigSetDump(dump));
                Assert.Empty(window.Reports);
                // Captured before the window is disposed, so the caller can compare against them
                // without it.
                values = displayValues(window.ConfigSet.getNodeData());
                packed = pack(window.ConfigSet);
            }
            return dump;
        }

        /// <summary>
        /// Saves the sample device's set, replaces a text in the dump, and leaves a fresh sample
        /// device attached.
        /// </summary>
        private static string editedSampleDump(string text, string replacement)
        {
            Dictionary<string, string> values;
            SCT_PackedBin packed;
            string dump = saveSampleDump(out values, out packed);
            // A plain text replace: the caller must pass text that appears verbatim in the dump,
            // or the file is written back unchanged.
            File.WriteAllText(dump, File.ReadAllText(dump).Replace(text, replacement));
            new SampleDevice();
            return dump;
        }

        /// <summary>
        /// Flattens the items of every node, nested nodes included, into a map from item name to
        /// display value. When a name appears twice, the value met last wins. Nodes whose Items or
        /// Nodes are null are skipped on that side.
        /// </summary>
        private static Dictionary<string, string> displayValues(SCT_NodeDict nodes)
        {
            var values = new Dictionary<string, string>();
            foreach (BaseNode node in nodes.Values)
            {
                if (node.Items != null)
                    foreach (ConfigItem.CfgItm_Base item in node.Items.Columns)
                        values[item.Name] = item.getDisplayValue();
                if (node.Nodes != null)
                    foreach (var pair in displayValues(node.Nodes))
                        values[pair.Key] = pair.Value;
            }
            return values;
        }

        /// <summary>
        /// Exports the set's nodes into a fresh packed binary. These tests expect Export to return
        /// false for their sets, so a true result fails the test at once.
        /// </summary>
        private static SCT_PackedBin pack(IConfigSet configSet)
        {
            var packed = new SCT_PackedBin();
            Assert.False(configSet.getNodeData().Export(packed));
            return packed;
        }

        [Fact]
        public void ASavedSetLoadsBackWithEveryValue()
        {
            Dictionary<string, string> values;
            SCT_PackedBin packed;
            string dump = saveSampleDump(out values, out packed);

            using (var window = new TestWindow())
            {
                window.loadConfigSetDump(dump);
                window.WaitForState(States.Offline_Config);

                Assert.Empty(window.Reports);
                // Every display value must survive the round trip, and the packed blocks must
                // match both by key and by content.
                Assert.Equal(values, displayValues(window.ConfigSet.getNodeData()));
                Assert.Equal(packed.Keys, pack(window.ConfigSet).Keys);
                foreach (var block in pack(window.ConfigSet))
                    Assert.Equal(packed[block.Key], block.Value);
                // Spot checks cover an enum's display text, help text with a non-ASCII character,
                // and a typed ushort value, all read back from the file.
                Assert.Equal("UART", window.Item("Debug Output").getDisplayValue());
                Assert.Equal("Duration of the tone in µs.", window.Item("Tone Duration").Help);
                Assert.Equal((ushort)8, ((ConfigItem.CfgItm_Gen<ushort>)window.Item("Default Volume")).getValue());
                Assert.True(window.Button("Save Config Set").Enabled);
            }
        }

        [Fact]
        public void LoadingOnlineMergesTheFileIntoTheDevicesSet()
        {
            // Only the device name changes, so the file stays compatible with the connected
            // device.
            string dump = editedSampleDump("value=\"Sink01\"", "value=\"Merged\"");
            using (var window = new TestWindow())
            {
                window.ConnectSample();
                // Loading in normal mode merges the file: the state gains a config and the device
                // name comes from the file.
                window.loadConfigSetDump(dump);
                window.WaitForState(States.Online_Normal_Config);

                Assert.Equal("Merged", window.Item("Device Name").getDisplayValue());
                Assert.Empty(window.Reports);
            }
        }

        [Fact]
        public void AnIncompatibleFileLoadedOnlineIsTakenOnlyIfTheUserAgrees()
        {
            // A different software variant makes the file incompatible with the connected device.
            string dump = editedSampleDump("SwVariant=\"headset\"", "SwVariant=\"speaker\"");
            using (var window = new TestWindow())
            {
                window.ConnectSample();
                window.Answer = false;
                // Declining must leave the device's set and the state as they were, after exactly
                // one question.
                window.loadConfigSetDump(dump);
                Assert.Contains("software variants are incompatible", window.Questions.Single());
                Assert.Equal(States.Online_Normal_No_Config, window.StateMachine.State);
                Assert.Equal("headset", window.ConfigSet.getModStruct().SwVariant);

                window.Answer = true;
                // Agreeing takes the file's set and disconnects: the state is offline and the
                // status shows no device.
                window.loadConfigSetDump(dump);
                window.WaitUntil(() => window.ConfigSet.getModStruct().SwVariant == "speaker");
                Assert.Equal(States.Offline_Config, window.StateMachine.State);
                Assert.Equal("No device", window.DeviceStatus);
            }
        }

        [Fact]
        public void ConnectingWithALoadedFileComparesTheDevicesDefinitions()
        {
            Dictionary<string, string> values;
            SCT_PackedBin packed;
            string dump = saveSampleDump(out values, out packed);
            var device = new SampleDevice();
            // The alike device's definitions differ only in the Hash attribute, so one listed
            // device matches the dump's definitions and the other does not.
            device.AddAlike("other", device.Xml.Replace("Hash=\"5A1C0D7E\"", "Hash=\"5A1C0D7F\""));
            using (var window = new TestWindow())
            {
                window.loadConfigSetDump(dump);
                window.WaitForState(States.Offline_Config);
                IConfigSet loaded = window.ConfigSet;
                // Sorted so the same device is picked on every run; names[0] is expected to match
                // the dump.
                string[] names = window.refreshDeviceList().OrderBy(name => name).ToArray();

                window.connect(names[0]);
                window.WaitUntil(() => window.Status.StartsWith("Connected a device compatible"));
                Assert.Equal(States.Online_Normal_Config, window.StateMachine.State);
                Assert.True(window.Button("Disconnect").Enabled);
                window.disconnect();

                // Declining for the mismatched device leaves it disconnected, with the loaded set
                // and all its values kept.
                window.Answer = false;
                window.connect(names[1]);
                window.WaitUntil(() => window.Status == "The device is disconnected.");
                Assert.Single(window.Questions);
                Assert.Equal(States.Offline_Config, window.StateMachine.State);
                Assert.Same(loaded, window.ConfigSet);
                Assert.Equal(values, displayValues(window.ConfigSet.getNodeData()));

                // Agreeing connects and replaces the loaded set with the device's, with no config
                // loaded yet.
                window.Answer = true;
                window.connect(names[1]);
                window.WaitUntil(() => window.ConfigSet != loaded && window.StateMachine.State == States.Online_Normal_No_Config);
                Assert.Empty(window.Reports);
            }
        }

        [Fact]
        public void AFileThatFailsToLoadOrSaveIsReported()
        {
            new SampleDevice();
            string broken = Path.Combine(Path.GetTempPath(), "sct-tests", System.Guid.NewGuid() + ".xml");
            // A root element with one attribute and nothing else is expected to fail loading.
            File.WriteAllText(broken, "<ConfigSet HwVariant=\"QCC3024\"/>");
            using (var window = new TestWindow())
            {
                window.loadConfigSetDump(broken);
                window.WaitUntil(() => window.Reports.Count == 1);
                Assert.StartsWith("Configuration Set Definitions/Dump File Error: " + broken, window.Reports[0]);
                Assert.Equal(States.Offline_No_Config, window.StateMachine.State);

                window.ConnectSample(configurable: true);
                // The target lies under a path that is a file, so its folder can't be created and
                // the save must fail with a host file error.
                Assert.False(window.saveConfigSetDump(Path.Combine(broken, "no-folder", "dump.xml")));
                window.WaitUntil(() => window.Reports.Count == 2);
                Assert.StartsWith("File Error on Host PC: ", window.Reports[1]);
            }
        }
    }
}
