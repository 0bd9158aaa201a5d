/*
 * Shows a dialog where the user either picks an audio prompt string used before or starts a new
 * one from a file, and sets its compression, sample rate and stereo flag. Picking a previous
 * prompt splits its text back into those controls. Changing the compression enables or forces the
 * rate and stereo controls. GetResultPromptString joins the control values into one
 * "file=...,compression=...,rate=...,channels=..." string. It appends that string to the caller's
 * list when it came from a new file, and stores the settings in static fields so the next dialog
 * opens with them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Forms;

namespace SinkConfigTool
{
    /* This is a basic dialog to allow the user to Set Codec Framework Audio Prompts, either by picking a
     * previously used prompt or by specifying the file path, the Compression type, Sample rate and Stereo flag.
     */
    class SCT_SetPromptDialog : Form
    {
        // static so retains last setting used
        private static string lastCompression = "ADPCM";
        private static UInt16 lastRate = 8000;
        private static Boolean lastStereo = false;
        /// <summary>
        /// The first item of promptToUseBox is the "from a New File" entry, so selecting index 0
        /// means a new file is wanted rather than a stored prompt.
        /// </summary>
        private const UInt16 INDEX_OF_FROM_A_NEW_FILE = 0;  // index of ComboBox when 'from a file' option is selected

        private ComboBox promptToUseBox;
        private ComboBox compBox;
        private NumericUpDown rateNud;
        private CheckBox stereoCheck;
        private String filePath;
        private String configuredPrompt;
        /// <summary>
        /// This is the caller's own list, not a copy, so prompts appended by GetResultPromptString
        /// are visible to the caller afterwards.
        /// </summary>
        private List<String> previouslyUsedPrompts;
        /// <summary>
        /// Only the new-file branch of the prompt handler sets this to true, and picking a stored
        /// prompt clears it again, so only new prompts get appended.
        /// </summary>
        private Boolean newPromptAdded;

        public SCT_SetPromptDialog()
        {
        }

        public SCT_SetPromptDialog(List<String> prevUsedPrompts)
        {
            this.Text = "Select Audio Prompt";
            this.previouslyUsedPrompts = prevUsedPrompts;
            this.newPromptAdded = false;
            
            FlowLayoutPanel mainPanel = new FlowLayoutPanel();
            mainPanel.FlowDirection = FlowDirection.TopDown;
            mainPanel.AutoSize = true;
            mainPanel.Margin = new Padding(5, 10, 0, 5);

            FlowLayoutPanel subPanel = new FlowLayoutPanel();
            subPanel.FlowDirection = FlowDirection.TopDown;
            subPanel.AutoSize = true;
            subPanel.Margin = new Padding(5, 10, 0, 5);

            Label prompts = new Label();
            prompts.Text = "Audio Prompt To Use";
            prompts.TextAlign = ContentAlignment.BottomLeft;
            prompts.AutoSize = true;

            promptToUseBox = new ComboBox();
            // This entry must be added before the stored prompts so that it keeps index 0; the
            // stored prompts follow from index 1 in list order.
            promptToUseBox.Items.Add("from a New File");

            foreach (String p in prevUsedPrompts)
            {
                promptToUseBox.Items.Add(p);
            }

            //Measure the items in the combobox to see how wide it needs to be.
            Graphics newPromptGraphics = promptToUseBox.CreateGraphics();

            foreach (String t in promptToUseBox.Items)
            {
                int itemWidth = (int)newPromptGraphics.MeasureString(t, promptToUseBox.Font).Width;

                // The width only ever grows. An item measuring 300 pixels sets it to 310, and a
                // later 250-pixel item no longer exceeds that, so the box ends up just wider than
                // its widest item.
                if (itemWidth > promptToUseBox.Width)
                {
                    promptToUseBox.Width = itemWidth + 10;
                }
            }
            newPromptGraphics.Dispose();


            promptToUseBox.SelectedText = "Please Select ...";
            promptToUseBox.SelectedValueChanged += SetPrompt_PromptToUseComboBoxUpdated;

            subPanel.Controls.Add(prompts);
            subPanel.Controls.Add(promptToUseBox);
            
            mainPanel.Controls.Add(subPanel);

            subPanel = new FlowLayoutPanel();
            subPanel.FlowDirection = FlowDirection.TopDown;
            subPanel.AutoSize = true;
            subPanel.Margin = new Padding(5, 10, 0, 5);

            prompts = new Label();
            prompts.Text = "File Extensions required for each Audio Prompt Codec type.";
            prompts.TextAlign = ContentAlignment.BottomLeft;
            prompts.AutoSize = true;

            subPanel.Controls.Add(prompts);

            Label typeAndExt = new Label();
            typeAndExt.Text = "RAW (*.wav)\nADPCM (*.wav)\nSBC (*.sbc)\nAAC (*.adts)\nPCM (*.wav)";
            typeAndExt.TextAlign = ContentAlignment.BottomLeft;
            typeAndExt.AutoSize = true;
            typeAndExt.ForeColor = Color.DarkSlateGray;
            typeAndExt.Margin = new Padding(30, 10, 0, 5);

            subPanel.Controls.Add(typeAndExt);

            mainPanel.Controls.Add(subPanel);

            subPanel = new FlowLayoutPanel();
            subPanel.FlowDirection = FlowDirection.TopDown;
            subPanel.AutoSize = true;
            subPanel.Margin = new Padding(5, 10, 0, 5);

            prompts = new Label();
            prompts.Text = "Compression Format";
            prompts.TextAlign = ContentAlignment.BottomLeft;
            prompts.AutoSize = true;

            compBox = new ComboBox();
            compBox.Items.Add("RAW");
            compBox.Items.Add("ADPCM");
            compBox.Items.Add("SBC");
            compBox.Items.Add("AAC");
            compBox.Items.Add("PCM");
            compBox.SelectedText = lastCompression;
            compBox.SelectedValueChanged += SetPrompt_CompressionComboBoxUpdated;

            subPanel.Controls.Add(prompts);
            subPanel.Controls.Add(compBox);
            
            mainPanel.Controls.Add(subPanel);


            //Sample rate.
            subPanel = new FlowLayoutPanel();
            subPanel.FlowDirection = FlowDirection.TopDown;
            subPanel.AutoSize = true;
            subPanel.Margin = new Padding(5, 10, 0, 5);
            prompts = new Label();
            prompts.Text = "Sample Rate (must match content for SBC and AAC types)";
            prompts.TextAlign = ContentAlignment.BottomLeft;
            prompts.AutoSize = true;

            rateNud = new NumericUpDown();
            rateNud.Increment = 100;
            // Maximum is set before Value because the NumericUpDown default maximum of 100 would
            // reject a rate such as 8000 with an ArgumentOutOfRangeException.
            rateNud.Maximum = 48000;
            rateNud.Value = lastRate;

            subPanel.Controls.Add(prompts);
            subPanel.Controls.Add(rateNud);

            mainPanel.Controls.Add(subPanel);

            //Mono/stereo - this does not apply for SBC or AAC
            subPanel = new FlowLayoutPanel();
            subPanel.FlowDirection = FlowDirection.TopDown;
            subPanel.AutoSize = true;
            subPanel.Margin = new Padding(5, 10, 0, 5);
            stereoCheck = new CheckBox();
            stereoCheck.Text = "Stereo (ignored for SBC and AAC types)";
            stereoCheck.AutoSize = true;
            stereoCheck.Checked = lastStereo;

            subPanel.Controls.Add(stereoCheck);

            mainPanel.Controls.Add(subPanel);


            TableLayoutPanel TLP = new TableLayoutPanel();

            Button okb = new Button();
            Button canb = new Button();

            okb.Text = "OK";
            // On a modal form, clicking a button whose DialogResult is set closes the form and
            // returns that result. AcceptButton and CancelButton below map Enter and Escape to
            // these two buttons.
            okb.DialogResult = DialogResult.OK;

            canb.Text = "Cancel";
            canb.DialogResult = DialogResult.Cancel;

            TLP.Margin = new Padding(5, 10, 0, 5);
            TLP.Controls.Add(okb, 1, 1);
            TLP.Controls.Add(canb, 2, 1);

            mainPanel.Controls.Add(TLP);

            Controls.Add(mainPanel);

            //Set the dialog properties.
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            AcceptButton = okb;
            CancelButton = canb;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            StartPosition = FormStartPosition.CenterScreen;

            /* Update controls now - ensuring state is consistent */
            UpdateForSelectedCompression();
        }

        public String GetResultPromptString()
        {
            // For example, file a.wav, PCM, 16000 and unchecked stereo give
            // file="a.wav",compression=PCM,rate=16000,channels=Mono. If no file was ever chosen,
            // filePath is null and the quotes come out empty.
            configuredPrompt = "file=\"" + filePath + "\"" +",compression=" + compBox.Text + ",rate=" + rateNud.Value +
            ",channels=" + (stereoCheck.Checked ? "Stereo" : "Mono");

            if (newPromptAdded)
            {
                previouslyUsedPrompts.Add(configuredPrompt);
            }

            /* Remember last selected compression rate/stereo */
            lastCompression = compBox.Text;
            // The control's maximum of 48000 is below 65535, so the decimal value always fits in a
            // UInt16 here.
            lastRate = Convert.ToUInt16(rateNud.Value);
            lastStereo = stereoCheck.Checked;

            return configuredPrompt;
        }

        /* For the different compression types:
         * PCM - User chosen;
         * RAW and ADPCM -  Mono (no stereo option) 8kHz
         * SBC and AAC - sampling rate/stereo part of bitstream
         */
        private void UpdateForSelectedCompression()
        {
            // Only RAW and ADPCM lock the controls. Switching back to PCM, SBC or AAC re-enables
            // them but keeps the forced 8000 and mono values until the user changes them.
            if(compBox.Text.Equals("PCM"))
            {
                rateNud.Enabled = true;
                stereoCheck.Enabled = true;
            }
            else if(compBox.Text.Equals("RAW") || compBox.Text.Equals("ADPCM"))
            {
                rateNud.Value = 8000;
                rateNud.Enabled = false;
                stereoCheck.Checked = false;
                stereoCheck.Enabled = false;
            }
            else
            {
                rateNud.Enabled = true;
                stereoCheck.Enabled = true;
            }
        }

        private void SetPrompt_PromptToUseComboBoxUpdated(object sender, EventArgs e)
        {
            // If getVPsDirPath returns null, nothing changes and the combo box stays on the
            // new-file entry with no path recorded.
            if (promptToUseBox.SelectedIndex == INDEX_OF_FROM_A_NEW_FILE)
            {
                String promptsDirPath = SCT_FileManager.getVPsDirPath();

                if (promptsDirPath != null)
                {
                    filePath = promptsDirPath;
                    // Setting SelectedIndex fires this handler again. The new index is not 0, and
                    // a path not starting with "file=" matches neither branch, so the second call
                    // does nothing.
                    promptToUseBox.SelectedIndex = promptToUseBox.Items.Add(filePath);
                    newPromptAdded = true;
                }
                
            }
            else if(promptToUseBox.Text.StartsWith("file="))
            {
                // A previously used prompt is already in the list.
                newPromptAdded = false;
                // The stored text is split on commas into four fields. For example,
                // file="a.wav",compression=SBC,rate=16000,channels=Stereo gives the path a.wav
                // without quotes, compression SBC, rate 16000 and stereo checked.
                configuredPrompt = promptToUseBox.Text;
                String[] prompt = configuredPrompt.Split(',');
                filePath = prompt[0].Replace("file=","");
                filePath = filePath.Replace("\"", "");
                compBox.Text = prompt[1].Replace("compression=","");
                rateNud.Value = Convert.ToUInt16(prompt[2].Replace("rate=", ""));
                // Any channels value other than exactly "Stereo" leaves the box unchecked, so the
                // prompt is treated as mono.
                stereoCheck.Checked = (prompt[3].Replace("channels=", "").Equals("Stereo")) ? true : false; 
            }
        }

        private void SetPrompt_CompressionComboBoxUpdated(object sender, EventArgs e)
        {
            // Runs the same enable and force rules that the constructor applies to the starting
            // compression.
            UpdateForSelectedCompression();
        }

    }
}
