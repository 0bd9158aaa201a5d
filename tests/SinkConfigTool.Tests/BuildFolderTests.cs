/*
 * Checks how the window loads a build folder, and how a later connection compares that folder's
 * definitions with the device's own. Each test writes a temporary folder holding the sample
 * device's definition XML, a trivial main.c and a config_data.c. The config_data.c array carries
 * the XML's MD5 and the device's blocks as defaults. The test then drives a TestWindow through
 * loading and connecting, and waits on its states, questions and reports. Appending even a comment
 * to the XML changes its hash, and that is what makes the device's definitions count as different.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using SinkConfigTool;
using Xunit;
using States = SinkConfigTool.ToolFiniteStateMachine.States;

namespace SinkConfigTool.Tests
{
    /// <summary>
    /// Tests in one xUnit collection never run in parallel with each other, so no two of these
    /// tests drive a window at once.
    /// </summary>
    [Collection("window")]
    public class BuildFolderTests
    {
        /// <summary>
        /// A build folder with the given definitions and, in const_config_data, their MD5 and the
        /// sample device's blocks as defaults.
        /// </summary>
        private static string writeBuildFolder(SampleDevice device, string xml)
        {
            // A new GUID folder on each call keeps runs and tests from seeing each other's files.
            string folder = Path.Combine(Path.GetTempPath(), "sct-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "config_set.xml"), xml);
            File.WriteAllText(Path.Combine(folder, "main.c"), "int main(void) { return 0; }\n");

            string md5;
            using (MD5 hasher = MD5.Create())
                md5 = BitConverter.ToString(hasher.ComputeHash(Encoding.UTF8.GetBytes(xml))).Replace("-", "");
            // The array starts with a placeholder for its total length, filled in once all words
            // are in, followed by 16, as many as the hash words added next.
            var words = new List<int> { 0, 16 };
            // Each pair of hex characters of the hash is packed into one word, the first character
            // in the high byte: "C3" becomes 0x43 << 8 | 0x33 = 0x4333.
            for (int i = 0; i < 32; i += 2)
                words.Add(md5[i] << 8 | md5[i + 1]);
            // A zero word closes the hash, so the first block starts at index 2 + 16 + 1 = 19.
            words.Add(0);
            foreach (string line in File.ReadAllLines(Path.Combine(device.Folder, "blocks.txt")).Where(l => !l.StartsWith("#")))
            {
                string[] numbers = line.Split(' ');
                // The first number on each blocks.txt line is the index its block must start at,
                // so the test fails if the file and the layout built here disagree.
                Assert.Equal(int.Parse(numbers[0]), words.Count);
                // Each block is a count of the words after it, the number of values, the values
                // read as hex, then 1 and 0. A line "19 000A 0001" adds 5, 2, 0x000A, 0x0001, 1,
                // 0, so the next block must start at 25.
                words.Add(numbers.Length + 2);
                words.Add(numbers.Length - 1);
                words.AddRange(numbers.Skip(1).Select(n => Convert.ToInt32(n, 16)));
                words.AddRange(new[] { 1, 0 });
            }
            // The first word finally holds the whole array's length, itself included.
            words[0] = words.Count;
            File.WriteAllText(Path.Combine(folder, "config_data.c"),
                "const unsigned short const_config_data[] = {\n    " + string.Join(", ", words.Select(w => "0x" + w.ToString("X4"))) + "\n};\n");
            return folder;
        }

        [Fact]
        public void ABuildFolderLoadsItsDefinitionsWithTheirDefaults()
        {
            var device = new SampleDevice();
            using (var window = new TestWindow())
            {
                // A folder not written by writeBuildFolder is expected to fail with a host file
                // error and nothing loaded.
                window.loadBuildFolder(Path.GetDirectoryName(device.Folder));
                window.WaitUntil(() => window.Reports.Count == 1);
                Assert.StartsWith("File Error on Host PC: ", window.Reports[0]);

                // A proper folder reaches Offline_Config with the defaults taken from the blocks,
                // a 32-character hash, and export enabled.
                window.loadBuildFolder(writeBuildFolder(device, device.Xml));
                window.WaitForState(States.Offline_Config);
                Assert.Equal("Sink01", window.Item("Device Name").getDisplayValue());
                Assert.Equal("-6", window.Item("Volume Trim").getDisplayValue());
                Assert.Equal(32, window.ConfigSet.getHash().Length);
                Assert.True(window.Button("Export to Config Modules").Enabled);
            }
        }

        [Fact]
        public void ConnectingWithTheSameDefinitionsKeepsTheLoadedSet()
        {
            var device = new SampleDevice();
            using (var window = new TestWindow())
            {
                window.loadBuildFolder(writeBuildFolder(device, device.Xml));
                window.WaitForState(States.Offline_Config);
                // Kept so the test can check by reference that connecting does not replace the
                // set.
                IConfigSet loaded = window.ConfigSet;

                window.connect(window.refreshDeviceList()[0]);
                window.WaitForState(States.Online_Normal_Config);
                Assert.Same(loaded, window.ConfigSet);
                Assert.Empty(window.Questions);
                Assert.Empty(window.Reports);
            }
        }

        [Fact]
        public void ConnectingWithOtherDefinitionsAsksToTakeTheDevicesSet()
        {
            var device = new SampleDevice();
            using (var window = new TestWindow())
            {
                // The appended comment changes the XML's MD5, so the device's definitions no
                // longer match the folder's.
                window.loadBuildFolder(writeBuildFolder(device, device.Xml + "<!-- another build -->\n"));
                window.WaitForState(States.Offline_Config);
                IConfigSet loaded = window.ConfigSet;
                string name = window.refreshDeviceList()[0];

                // Unplugged after it was listed: asking it for its hash fails, and that is reported.
                string unplugged = Path.GetDirectoryName(device.Folder) + "-unplugged";
                Directory.Move(device.Folder, unplugged);
                // With Answer false, no question would be accepted; the failed open must leave the
                // offline state and the loaded set untouched.
                window.Answer = false;
                window.connect(name);
                window.WaitUntil(() => window.Reports.Count == 1);
                Assert.StartsWith("Device Error: Failed to open the device.", window.Reports[0]);
                Assert.Equal(States.Offline_Config, window.StateMachine.State);
                Assert.Same(loaded, window.ConfigSet);
                // Restored so the device can be listed and opened for the second connect.
                Directory.Move(unplugged, device.Folder);

                // Agreeing takes the device's set in place of the loaded one; the wait covers the
                // replacement and the state change, which come asynchronously.
                window.Answer = true;
                window.connect(window.refreshDeviceList().Single());
                window.WaitUntil(() => window.ConfigSet != loaded && window.StateMachine.State == States.Online_Normal_No_Config);
                Assert.Contains("differ from the loaded Configuration Set", window.Questions.Last());
                Assert.NotEqual(loaded.getHash(), window.ConfigSet.getHash());
                // The single report is still the earlier open failure; taking the device's set
                // adds none.
                Assert.Single(window.Reports);
            }
        }
    }
}
