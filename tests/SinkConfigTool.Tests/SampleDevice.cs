using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using SinkConfigTool;
using Xunit;

namespace SinkConfigTool.Tests
{
    /// <summary>
    /// A fresh copy of the sample device under stubs/devices, made the only device the stand-in
    /// library sees, with the definitions cache emptied and the stand-in tools on PATH.
    /// </summary>
    public class SampleDevice
    {
        public const string SHORT_NAME = "HID VID_0a12&PID_4007 Headset";
        public readonly string Folder;

        public SampleDevice()
        {
            string root = Path.Combine(Path.GetTempPath(), "sct-tests", Guid.NewGuid().ToString("N"));
            Folder = Path.Combine(root, "headset");
            Directory.CreateDirectory(Folder);
            foreach (string file in Directory.GetFiles(Path.Combine(RepoPath("stubs", "devices"), "headset")))
                File.Copy(file, Path.Combine(Folder, Path.GetFileName(file)));
            Environment.SetEnvironmentVariable("AHI_STUB_DEVICES", root);
            string tools = RepoPath("stubs", "bin");
            if (!Environment.GetEnvironmentVariable("PATH").StartsWith(tools))
                Environment.SetEnvironmentVariable("PATH", tools + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
            foreach (string cached in Directory.GetFiles(Application.UserAppDataPath, "*.cxml"))
                File.Delete(cached);
        }

        /// <summary>
        /// The definitions the device holds; set before the device is first opened.
        /// </summary>
        public string Xml
        {
            get { return File.ReadAllText(Path.Combine(Folder, "config_set.xml")); }
            set { File.WriteAllText(Path.Combine(Folder, "config_set.xml"), value); }
        }

        /// <summary>
        /// Attaches a second device beside this one, alike but for its serial number 0002 and the
        /// definitions it holds.
        /// </summary>
        public void AddAlike(string name, string xml)
        {
            string alike = Path.Combine(Path.GetDirectoryName(Folder), name);
            Directory.CreateDirectory(alike);
            File.WriteAllText(Path.Combine(alike, "device.txt"), File.ReadAllText(Path.Combine(Folder, "device.txt")).Replace("\"0001\"", "\"0002\""));
            File.WriteAllText(Path.Combine(alike, "config_set.xml"), xml);
            File.Copy(Path.Combine(Folder, "blocks.txt"), Path.Combine(alike, "blocks.txt"));
        }

        public static string RepoPath(params string[] parts)
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(dir, "stubs")))
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            return Path.Combine(dir, Path.Combine(parts));
        }
    }

    /// <summary>
    /// The main window as the program starts it, shown, with its questions answered as told and
    /// its reports recorded instead of shown in message boxes.
    /// </summary>
    public class TestWindow : SCT_Main
    {
        public readonly List<string> Reports = new List<string>();
        public readonly List<string> Questions = new List<string>();
        public bool Answer = true;

        public TestWindow() : base(new AhiWrapper())
        {
            Show();
        }

        protected override bool askUser(string question)
        {
            Questions.Add(question);
            return Answer;
        }

        protected override void showReport(ErrorCollector.Severity severity, string channel, string report)
        {
            Reports.Add(channel + ": " + report);
        }

        /// <summary>
        /// Runs the window's messages until the condition holds.
        /// </summary>
        public void WaitUntil(Func<bool> condition)
        {
            DateTime end = DateTime.Now.AddSeconds(20);
            while (!condition())
            {
                if (DateTime.Now > end)
                    throw new TimeoutException("State " + StateMachine.State + ", status '" + Status + "', reports: " + string.Join(" | ", Reports));
                Application.DoEvents();
                Thread.Sleep(5);
            }
            Application.DoEvents();
        }

        public void WaitForState(ToolFiniteStateMachine.States state)
        {
            WaitUntil(() => StateMachine.State == state);
        }

        /// <summary>
        /// Connects the sample device and waits for its set; with <paramref name="configurable"/>
        /// the device is then put in configurable mode and read.
        /// </summary>
        public void ConnectSample(bool configurable = false)
        {
            connect(refreshDeviceList()[0]);
            WaitUntil(() => ConfigSet != null && StateMachine.State == ToolFiniteStateMachine.States.Online_Normal_No_Config);
            if (configurable)
            {
                toggleMode();
                WaitForState(ToolFiniteStateMachine.States.Online_Configurable_No_Config);
                Assert.True(readDevice());
            }
        }

        /// <summary>
        /// Selects a config group in the browser's tree, as a click does.
        /// </summary>
        public void Select(string group)
        {
            TreeView tree = Browser.Controls.OfType<TreeView>().Single();
            tree.SelectedNode = tree.Nodes.Find(group, true).Single();
            Application.DoEvents();
        }

        public T Find<T>(string name) where T : Control
        {
            return All<T>(this).Single(control => control.Name == name);
        }

        public static IEnumerable<T> All<T>(Control parent) where T : Control
        {
            foreach (Control child in parent.Controls)
            {
                if (child is T)
                    yield return (T)child;
                foreach (T grandchild in All<T>(child))
                    yield return grandchild;
            }
        }

        public ToolStripItem Button(string text)
        {
            return Controls.OfType<ToolStrip>().SelectMany(strip => strip.Items.Cast<ToolStripItem>()).Single(item => item.Text == text);
        }

        public ConfigItem.CfgItm_Base Item(string id)
        {
            return ConfigSet.getNodeData().TryGetConfigItem(id);
        }
    }
}
