/*
 * Checks connecting to the sample device: which buttons each state enables, how the device's
 * definitions are uploaded, parsed and cached in the user's application data folder, toggling
 * between normal and configurable mode, and disconnecting. Each test edits a fresh SampleDevice
 * before it opens its TestWindow. The failure tests damage one input each: the cache file, the
 * product id in device.txt, a location in the XML, or a block in blocks.txt. Each failure must
 * produce a device report and end in Offline_No_Config.
 */
using System.IO;
using System.Windows.Forms;
using SinkConfigTool;
using Xunit;
using States = SinkConfigTool.ToolFiniteStateMachine.States;

namespace SinkConfigTool.Tests
{
    /// <summary>
    /// Runs in the shared window collection, so these tests never overlap the other window tests.
    /// </summary>
    [Collection("window")]
    public class DeviceConnectionTests
    {
        [Fact]
        public void StartsOfflineWithOnlyConnectAndLoadingEnabled()
        {
            new SampleDevice();
            using (var window = new TestWindow())
            {
                Assert.Equal(States.Offline_No_Config, window.StateMachine.State);
                Assert.True(window.Button("Connect").Enabled);
                Assert.True(window.Button("Load Config Set").Enabled);
                Assert.True(window.Button("Load Build Folder").Enabled);
                // Every other button must be disabled; the message names the button that fails.
                foreach (string disabled in new[] { "Disconnect", "Toggle Mode", "Read from Device", "Write to Device", "Save Config Set", "Export to Config Modules" })
                    Assert.False(window.Button(disabled).Enabled, disabled);
            }
        }

        [Fact]
        public void ConnectingUploadsParsesAndCachesTheDefinitions()
        {
            var device = new SampleDevice();
            // An extra group with no child elements is inserted before Debug; the expected keys
            // show the set keeps the XML's group order.
            device.Xml = device.Xml.Replace("  <ConfigGroup Id=\"Debug\"", "  <ConfigGroup Id=\"Spare\" Node=\"Basic\"/>\n  <ConfigGroup Id=\"Debug\"");
            using (var window = new TestWindow())
            {
                Assert.Equal(new[] { SampleDevice.SHORT_NAME }, window.refreshDeviceList());
                window.ConnectSample();

                Assert.Equal(new[] { "General", "Spare", "Debug", "Tones", "Events", "Audio Prompts", "AoV Data" },
                             System.Linq.Enumerable.ToArray(window.ConfigSet.getNodeData().Keys));
                Assert.Equal("Product \"QCC3024\", app build \"1234\"", window.DeviceStatus);
                // Connecting must leave exactly one cache file, named after the set's hash.
                Assert.Single(Directory.GetFiles(Application.UserAppDataPath, window.ConfigSet.getHash() + ".cxml"));
                Assert.True(window.Button("Toggle Mode").Enabled);
                // Normal mode allows toggling but not reading.
                Assert.False(window.Button("Read from Device").Enabled);
                Assert.Empty(window.Reports);
            }
        }

        [Fact]
        public void ConnectingAgainUsesTheCachedDefinitions()
        {
            new SampleDevice();
            string cached;
            using (var first = new TestWindow())
            {
                first.ConnectSample();
                first.disconnect();
                cached = Path.Combine(Application.UserAppDataPath, first.ConfigSet.getHash() + ".cxml");
            }
            // The cache file gets a fixed write time; if the second connect rewrote the file, that
            // time would change.
            var stamp = new System.DateTime(2020, 1, 1);
            File.SetLastWriteTime(cached, stamp);

            using (var second = new TestWindow())
            {
                second.ConnectSample();
                // The unchanged time shows the cached definitions were reused, not written again.
                Assert.Equal(stamp, File.GetLastWriteTime(cached));
                Assert.Empty(second.Reports);
                second.disconnect();
            }

            // A damaged cache entry is reported, and the device is not connected.
            File.WriteAllText(cached, "not gzip");
            using (var third = new TestWindow())
            {
                // Contents that are not gzip make the cached definitions unreadable, and the
                // connect must fail with a device error.
                third.connect(third.refreshDeviceList()[0]);
                third.WaitUntil(() => third.Reports.Count == 1);
                Assert.StartsWith("Device Error: ", third.Reports[0]);
                third.WaitForState(States.Offline_No_Config);
            }
        }

        [Fact]
        public void TogglingSwitchesBetweenNormalAndConfigurableMode()
        {
            new SampleDevice();
            using (var window = new TestWindow())
            {
                window.ConnectSample();
                // Two toggles lead back to normal mode, each ending in its own no-config state.
                window.toggleMode();
                window.WaitForState(States.Online_Configurable_No_Config);
                Assert.True(window.Button("Read from Device").Enabled);
                window.toggleMode();
                window.WaitForState(States.Online_Normal_No_Config);
                Assert.Empty(window.Reports);
            }
        }

        [Fact]
        public void DisconnectingGoesOfflineAndListsTheDeviceAgain()
        {
            new SampleDevice();
            using (var window = new TestWindow())
            {
                window.ConnectSample();
                window.disconnect();
                // Waits for the asynchronous disconnect before the state and the device list are
                // checked.
                window.WaitUntil(() => window.DeviceStatus == "No device");
                Assert.Equal(States.Offline_No_Config, window.StateMachine.State);
                Assert.Equal(new[] { SampleDevice.SHORT_NAME }, window.refreshDeviceList());
            }
        }

        [Fact]
        public void AlikeDevicesAreListedWithTheirSerialNumbers()
        {
            var device = new SampleDevice();
            // A second device with the same XML; the two names differ only in serial number.
            device.AddAlike("twin", device.Xml);
            using (var window = new TestWindow())
            {
                // Sorted, since these tests don't fix the order of the listing.
                Assert.Equal(new[] { SampleDevice.SHORT_NAME + " 0001 Maker", SampleDevice.SHORT_NAME + " 0002 Maker" },
                             System.Linq.Enumerable.OrderBy(window.refreshDeviceList(), name => name));
            }
        }

        [Fact]
        public void ADeviceWithABadProductIdIsNotConnected()
        {
            var device = new SampleDevice();
            string info = Path.Combine(device.Folder, "device.txt");
            // One hex digit of the product id in device.txt is changed, which must make opening
            // the device fail.
            File.WriteAllText(info, File.ReadAllText(info).Replace("0x30245143", "0x3A245143"));
            using (var window = new TestWindow())
            {
                window.connect(window.refreshDeviceList()[0]);
                window.WaitUntil(() => window.Reports.Count == 1);
                Assert.StartsWith("Device Error: Failed to open the device.", window.Reports[0]);
                window.WaitForState(States.Offline_No_Config);
            }
        }

        [Fact]
        public void DefinitionsWithAMisspelledLocationAreReported()
        {
            var device = new SampleDevice();
            // MsWord becomes MSWord, which differs only in letter case; that alone must make
            // reading the location fail and be reported.
            device.Xml = device.Xml.Replace("LocationUlong=\"BlockId=19, MsWord", "LocationUlong=\"BlockId=19, MSWord");
            using (var window = new TestWindow())
            {
                window.connect(window.refreshDeviceList()[0]);
                window.WaitUntil(() => window.Reports.Count == 1);
                Assert.Contains("Could not read LocationUlong", window.Reports[0]);
                window.WaitForState(States.Offline_No_Config);
            }
        }

        [Fact]
        public void ADeviceErrorIsReportedAndDisconnects()
        {
            var device = new SampleDevice();
            // Every blocks.txt line starting with 60 is dropped. Connecting and toggling still
            // succeed, and only the read fails on the missing block.
            File.WriteAllLines(Path.Combine(device.Folder, "blocks.txt"),
                               System.Linq.Enumerable.Where(File.ReadAllLines(Path.Combine(device.Folder, "blocks.txt")), line => !line.StartsWith("60")));
            using (var window = new TestWindow())
            {
                window.ConnectSample();
                window.toggleMode();
                window.WaitForState(States.Online_Configurable_No_Config);

                // A failed read returns false, disconnects and reports the unknown block.
                Assert.False(window.readDevice());
                window.WaitUntil(() => window.DeviceStatus == "No device");
                Assert.Equal(States.Offline_No_Config, window.StateMachine.State);
                Assert.Contains("Device Error: Unknown config block: 60", window.Reports);
            }
        }
    }
}
