/*
 * Checks that reading in configurable mode fills the editors with the device's values, and that
 * written values come back when read. Editors are found by item name after their group is selected
 * in the browser.
 */
using System.Windows.Forms;
using SinkConfigTool;
using Xunit;
using States = SinkConfigTool.ToolFiniteStateMachine.States;

namespace SinkConfigTool.Tests
{
    [Collection("window")]
    public class DeviceValuesTests
    {
        [Fact]
        public void ReadingShowsTheDevicesValuesInEnabledEditors()
        {
            new SampleDevice();
            using (var window = new TestWindow())
            {
                window.ConnectSample(configurable: true);
                Assert.Equal(States.Online_Configurable_Config, window.StateMachine.State);

                window.Select("Tone Settings");
                NumericUpDown trim = window.Find<NumericUpDown>("Volume Trim");
                Assert.Equal(-6, trim.Value);
                Assert.True(trim.Enabled);
                window.Select("General");
                Assert.Equal("Sink01", window.Find<TextBox>("Device Name").Text);
                Assert.Equal("Line In", window.Find<ComboBox>("Input Mode").Text);
                // A 32-bit item is checked through its typed value rather than a control.
                Assert.Equal(0x00020001u, ((ConfigItem.CfgItm_UInt32)window.Item("Idle Timeout")).getValue());
                Assert.True(window.Button("Write to Device").Enabled);
                Assert.Empty(window.Reports);
            }
        }

        [Fact]
        public void WrittenValuesAreReadBackFromTheDevice()
        {
            new SampleDevice();
            using (var window = new TestWindow())
            {
                window.ConnectSample(configurable: true);
                window.Select("Tone Settings");
                window.Find<NumericUpDown>("Volume Trim").Value = -10;
                window.Select("General");
                window.Find<TextBox>("Device Name").Text = "Abc1";

                Assert.True(window.writeDevice());
                // This edit is never written, so the read that follows must replace it with the
                // device's Abc1.
                window.Find<TextBox>("Device Name").Text = "Zzz";
                Assert.True(window.readDevice());

                window.Select("Tone Settings");
                // Volume Trim's -10 must also come back, proving the write covered both groups.
                Assert.Equal(-10, window.Find<NumericUpDown>("Volume Trim").Value);
                Assert.Equal("Abc1", window.Item("Device Name").getDisplayValue());
                Assert.Empty(window.Reports);
            }
        }
    }
}
