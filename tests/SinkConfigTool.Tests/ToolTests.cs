/*
 * Tests that drive the main window against a fresh copy of the sample device. Each test builds a
 * SampleDevice first, which points the stub library and the stub tools on PATH at its own temp
 * folder and empties the definitions cache, and only then opens a TestWindow. Reports that would
 * pop up as message boxes are collected in the window's Reports list, and the tests check that
 * list and the window's Status text. The tests cover generating audio prompts, reporting prompts
 * the tool rejects, exporting to the configuration modules, and the prompt-sets spinner.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using SinkConfigTool;
using Xunit;
using States = SinkConfigTool.ToolFiniteStateMachine.States;

namespace SinkConfigTool.Tests
{
    /// <summary>
    /// xUnit runs the tests of one collection one after another. That matters here because
    /// SampleDevice changes process-wide environment variables and deletes cached files, so
    /// parallel tests would undo each other's setup.
    /// </summary>
    [Collection("window")]
    public class ToolTests
    {
        /// <summary>
        /// Every call makes a new folder under the same sct-tests temp root that SampleDevice uses,
        /// named by a GUID, so runs never share files.
        /// </summary>
        private static string newFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "sct-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        [Fact]
        public void GeneratingAudioPromptsWritesThemIntoTheImageFolder()
        {
            // The instance is thrown away; only its side effects are needed: the environment
            // variables, the PATH entry and the emptied cache.
            new SampleDevice();
            string folder = newFolder();
            File.WriteAllText(Path.Combine(folder, "hello.wav"), "RIFF hello");
            File.WriteAllText(Path.Combine(folder, "bye.sbc"), "SBC bye");
            string image = Path.Combine(folder, "image");
            // Each key lists the prompt's attributes with the file path in quotes. Its value is
            // the prompt's index, which names the output files: index 1 gives prompts/1.prm and
            // index 0 gives headers/0.idx.
            var prompts = new Dictionary<string, ushort>
            {
                { "file=\"" + Path.Combine(folder, "hello.wav") + "\",compression=ADPCM,rate=8000,channels=Mono", 0 },
                { "file=\"" + Path.Combine(folder, "bye.sbc") + "\",compression=SBC,rate=16000,channels=Stereo", 1 }
            };
            // With the window open, any report the tool raises is recorded in Reports instead of
            // shown, and the test expects none.
            using (var window = new TestWindow())
            {
                Assert.True(new VoicePromptTool(image, Path.Combine(folder, "VP_Config.txt"), prompts).RunVoicePromptTool());
                Assert.Equal("SBC bye", File.ReadAllText(Path.Combine(image, "prompts", "1.prm")));
                Assert.Equal("compression=ADPCM\nrate=8000\nchannels=Mono\n", File.ReadAllText(Path.Combine(image, "headers", "0.idx")));
                Assert.Empty(window.Reports);
            }
        }

        [Fact]
        public void AudioPromptsThatTheToolRejectsAreReported()
        {
            new SampleDevice();
            string folder = newFolder();
            File.WriteAllText(Path.Combine(folder, "hello.wav"), "RIFF hello");
            using (var window = new TestWindow())
            {
                // This prompt names a file that does not exist.
                var missing = new Dictionary<string, ushort> { { "file=\"" + Path.Combine(folder, "none.wav") + "\",compression=RAW,rate=8000,channels=Mono", 0 } };
                Assert.False(new VoicePromptTool(folder, Path.Combine(folder, "c1.txt"), missing).RunVoicePromptTool());
                // This file exists, but its .wav extension does not match the AAC compression it
                // is given.
                var wrongType = new Dictionary<string, ushort> { { "file=\"" + Path.Combine(folder, "hello.wav") + "\",compression=AAC,rate=48000,channels=Stereo", 0 } };
                Assert.False(new VoicePromptTool(folder, Path.Combine(folder, "c2.txt"), wrongType).RunVoicePromptTool());

                // The reports arrive through window messages, so the test pumps them for up to 20
                // seconds. The assertions expect the reports in the same order as the runs.
                window.WaitUntil(() => window.Reports.Count == 2);
                Assert.StartsWith("Problem while processing Audio Prompt files: Error whilst invoking Audio Prompt command line tool: Specified input file does not exist.", window.Reports[0]);
                Assert.Contains("extension does not match", window.Reports[1]);
                Assert.False(Directory.Exists(Path.Combine(folder, "prompts")));
            }
        }

        [Fact]
        public void ExportingWritesTheModuleDefinitionsOrReportsTheFailure()
        {
            new SampleDevice();
            string folder = newFolder();
            string modules = Path.Combine(folder, "modules");
            Directory.CreateDirectory(modules);
            File.WriteAllText(Path.Combine(modules, "sink_core.xml"), "<Module/>");
            File.WriteAllText(Path.Combine(folder, "global.xml"), "<Global/>");
            var settings = new UserExportSettings
            {
                globalFilePath = Path.Combine(folder, "global.xml"),
                sourceModulesDirPath = modules,
                targetModulesDirPath = Path.Combine(folder, "out"),
                logFilePath = Path.Combine(folder, "export.log"),
                logVerbosity = 1,
                useCurrentConfigSetVariants = true
            };
            using (var window = new TestWindow())
            {
                // The export reads the current config set, so the device is connected, switched to
                // configurable mode and read first.
                window.ConnectSample(configurable: true);
                window.exportToConfigModules(settings);
                window.WaitUntil(() => window.Status.StartsWith("Exported"));
                Assert.True(File.Exists(Path.Combine(folder, "out", "sink_core.xml")));
                Assert.Equal(new[] { "hw_variant=QCC3024", "sw_variant=headset", "verbosity=2" }, File.ReadAllLines(settings.logFilePath).Take(3));
                Assert.Empty(window.Reports);

                // This second export runs in the same window. Since the first export reported
                // nothing, exactly one report is expected.
                settings.globalFilePath = Path.Combine(folder, "missing.xml");
                window.exportToConfigModules(settings);
                window.WaitUntil(() => window.Reports.Count == 1);
                Assert.StartsWith("Problem exporting to Configuration Modules: An exception occurred during the Config_Import.exe processing.", window.Reports[0]);
                Assert.StartsWith("The export to the Configuration Module definitions did not complete.", window.Status);
            }
        }

        [Fact]
        public void ThePromptSetsSpinnerAddsAndRemovesPromptSetColumns()
        {
            new SampleDevice();
            using (var window = new TestWindow())
            {
                window.ConnectSample(configurable: true);
                window.Select("Audio Prompts");
                VoicePromptsPanel panel = TestWindow.All<VoicePromptsPanel>(window).Single();
                NumericUpDown spinner = TestWindow.All<NumericUpDown>(panel).Single(control => control.Name == "Number of Audio Prompt Sets");
                // Only headers that start with "Audio Prompt Set" are kept, so the map's other
                // columns do not affect the comparisons.
                Func<string[]> promptColumns = () => panel.event_Map.Columns.Cast<DataGridViewColumn>()
                    .Select(c => c.HeaderText).Where(h => h.StartsWith("Audio Prompt Set")).ToArray();
                Assert.Equal(new[] { "Audio Prompt Set 1" }, promptColumns());

                // No wait is needed here: setting Value raises the change handler at once, which
                // adds or removes columns at the end of the map.
                spinner.Value = 3;
                Assert.Equal(new[] { "Audio Prompt Set 1", "Audio Prompt Set 2", "Audio Prompt Set 3" }, promptColumns());
                spinner.Value = 2;
                Assert.Equal(new[] { "Audio Prompt Set 1", "Audio Prompt Set 2" }, promptColumns());
                // The config item takes the spinner's last value, 2, not the peak of 3.
                var item = (ConfigItem.CfgItm_Base)window.ConfigSet.getNodeData()["Audio Prompts"].Items.Columns["Number of Audio Prompt Sets"];
                Assert.Equal("2", item.getDisplayValue());
                Assert.Empty(window.Reports);
            }
        }
    }
}
