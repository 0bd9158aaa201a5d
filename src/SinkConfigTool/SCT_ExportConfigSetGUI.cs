/*
 * Holds the settings for exporting a config set and edits them through a Windows Forms dialog.
 * UserExportSettings round-trips to XML with XmlSerializer. The dialog starts from whatever
 * SCT_FileManager.getLastUserExportSettings returns, or from a fresh object that copies the
 * checkbox defaults. Each control event then writes its value into that one object, and
 * getUserSettings hands it to the caller. Md5Store keeps strings in a list sorted by
 * string.Compare and uses a binary search both to test membership and to find the insert position
 * that keeps the list sorted.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;
using System.IO;
using System.Security.Principal;
using System.Xml.Serialization;

namespace SinkConfigTool
{
    /// <summary>
    /// Class that describes the format that user data required for exporting a 
    /// config set back to config module definition files.
    /// </summary>
    public class UserExportSettings
    {
        /// <summary>
        /// Path fields stay null until a text box or browse button writes to them; the example text
        /// the designer puts in the boxes is never copied here by the constructor.
        /// </summary>
        public string globalFilePath = null;
        public string sourceModulesDirPath = null;
        public string logFilePath = null;
        /// <summary>
        /// When true, the dialog greys out the target directory controls, since the source modules
        /// are written in place.
        /// </summary>
        public Boolean overwriteSourceModules = false;
        public string targetModulesDirPath = null;
        /// <summary>
        /// Index into the four logging-level combo entries, from 0 "Critical Errors" to 3 "Verbose
        /// (Debug)"; -1 means nothing selected.
        /// </summary>
        public int logVerbosity = 0;

        public string newHwVariant = null;
        public string newSwVariant = null;
        /// <summary>
        /// When true, the dialog greys out the new hardware and software variant boxes.
        /// </summary>
        public Boolean useCurrentConfigSetVariants = false;

        /// <summary>
        /// Converts an XML string to a UserExportSettings object
        /// </summary>
        public static UserExportSettings Deserialise(string serialisedXmlString)
        {
            // Public fields become XML elements; malformed or mismatched XML makes Deserialize
            // throw InvalidOperationException instead of returning null.
            XmlSerializer deserializer = new XmlSerializer(typeof(UserExportSettings));

            return (UserExportSettings)deserializer.Deserialize(new System.IO.StringReader(serialisedXmlString));
        }

        /// <summary>
        /// Converts a UserExportSettings to an XML string.
        /// </summary>
        public string Serialise()
        {
            // Uses the runtime type, so an instance of a derived class serialises with its extra
            // fields.
            System.Xml.Serialization.XmlSerializer x = new System.Xml.Serialization.XmlSerializer(this.GetType());
            using (StringWriter textWriter = new StringWriter())
            {
                x.Serialize(textWriter, this);
                return textWriter.ToString();
            }
        }

    }

    public class ExportConfigSetDialog : System.Windows.Forms.Form
    {

        /// <summary>
        /// The single settings object shared by the constructor, every change handler and
        /// getUserSettings; handlers edit it in place as the user works.
        /// </summary>
        private UserExportSettings data;

        public ExportConfigSetDialog()
        {
            InitializeComponent();

            // InitializeComponent must run first: it sets initial control values before attaching
            // the change handlers, so no handler runs while data is still null.
            data = SCT_FileManager.getLastUserExportSettings();
            if (data == null)
            {
                data = new UserExportSettings();
                // The designer checks both boxes, and CheckedChanged never fires for that initial
                // state, so the defaults are copied by hand to keep data in step with the screen.
                data.useCurrentConfigSetVariants = ctrl_UpdateCurrConfigSetVariants.Checked;
                data.overwriteSourceModules = ctrl_overwriteSourceModules.Checked;
            }
            else
            {
                // Loaded settings drive the controls, and the resulting change events write the
                // same values back into data.
                updateGUIFromLastUsedSetting();
            }

        }

        private void updateGUIFromLastUsedSetting()
        {
            ctrl_globalFilePath.Text = data.globalFilePath;
            ctrl_sourceModulesDirPath.Text = data.sourceModulesDirPath;
            ctrl_targetModulesDirPath.Text = data.targetModulesDirPath;
            ctrl_logFilePath.Text = data.logFilePath;

            // Must be -1 to 3 for the four combo items; any other stored value makes the
            // SelectedIndex setter throw ArgumentOutOfRangeException.
            ctrl_logVerbosity.SelectedIndex = data.logVerbosity;
            ctrl_overwriteSourceModules.Checked = data.overwriteSourceModules;

            // CheckedChanged fires only on a real change: a stored false unchecks the box and
            // enables the variant boxes, while a stored true leaves the designer's disabled state
            // as it is.
            ctrl_UpdateCurrConfigSetVariants.Checked = data.useCurrentConfigSetVariants;
            ctrl_newHwVariant.Text = data.newHwVariant;
            ctrl_newSwVariant.Text = data.newSwVariant;
        }

        /// <summary>
        /// Returns the live object rather than a copy, so later edits in the dialog remain visible
        /// to the caller.
        /// </summary>
        public UserExportSettings getUserSettings()
        {
            return data;
        }

        /// <summary>
        /// The text-changed handlers keep data in step with what is typed; each one copies the box
        /// text into its matching field.
        /// </summary>
        private void ctrl_globalFilePath_TextChanged(object sender, EventArgs e)
        {
            data.globalFilePath = ctrl_globalFilePath.Text;
        }

        private void ctrl_sourceModulesDirPath_TextChanged(object sender, EventArgs e)
        {
            data.sourceModulesDirPath = ctrl_sourceModulesDirPath.Text;
        }

        private void ctrl_targetModulesDirPath_TextChanged(object sender, EventArgs e)
        {
            data.targetModulesDirPath = ctrl_targetModulesDirPath.Text;
        }

        private void ctrl_newHwVariant_TextChanged(object sender, EventArgs e)
        {
            data.newHwVariant = ctrl_newHwVariant.Text;
        }

        private void ctrl_newSwVariant_TextChanged(object sender, EventArgs e)
        {
            data.newSwVariant = ctrl_newSwVariant.Text;
        }

        private void ctrl_logFilePath_TextChanged(object sender, EventArgs e)
        {
            data.logFilePath = ctrl_logFilePath.Text;
        }

        private void ctrlButton_FileBrowse_Click(object sender, EventArgs e)
        {
            // Both file browse buttons share this handler and are told apart by control Name; the
            // text assignment in each branch also fires TextChanged, which writes the same value
            // again.
            Control b = sender as Control;
            if (b != null)
            {
                string location = ".";

                if (b.Name == ctrlButton_BrowseGlobal.Name)
                {
                    location = SCT_FileManager.getExportGlobalConfigFilePath();
                    data.globalFilePath = location;
                    ctrl_globalFilePath.Text = location;
                }
                else if (b.Name == ctrlButton_BrowseLog.Name)
                {
                    location = SCT_FileManager.getExportLogFilePath();
                    data.logFilePath = location;
                    ctrl_logFilePath.Text = location;
                }
            }
        }

        private void ctrlButton_DirBrowse_Click(object sender, EventArgs e)
        {
            Control b = sender as Control;
            if (b != null)
            {
                string location = ".";

                if (b.Name == ctrlButton_BrowseSourceModules.Name)
                {
                    // Directory browsing follows the same pattern as file browsing, with the
                    // prompt shown to the user passed to SCT_FileManager.
                    location = SCT_FileManager.getSourceModulesDirPath("Please select the folder that contains the source Configuration Module Definition files.");
                    data.sourceModulesDirPath = location;
                    ctrl_sourceModulesDirPath.Text = location;
                }
                else if (b.Name == ctrlButton_BrowseTargetModules.Name)
                {
                    location = SCT_FileManager.getTargetModulesDirPath("Please select the folder that will contain the output of the export process, the target Configuration Module Definition files.");
                    data.targetModulesDirPath = location;
                    ctrl_targetModulesDirPath.Text = location;
                }
            }

        }

        private void ctrl_overwriteSourceModules_CheckedChanged(object sender, EventArgs e)
        {
            CheckBox box = sender as CheckBox;
            if (box != null)
            {

                // Enable state is the inverse of the box: overwriting sources makes a separate
                // target directory irrelevant.
                updateTargetConfigModulesEnableState(!box.Checked);
                data.overwriteSourceModules = box.Checked;
            }
        }

        private void updateTargetConfigModulesEnableState(Boolean enabled)
        {
            ctrl_targetModulesDirPath.Enabled = enabled;
            label_targetConfigModulesDir.Enabled = enabled;
            ctrlButton_BrowseTargetModules.Enabled = enabled;
        }

        private void ctrl_UpdateCurrConfigSetVariants_CheckedChanged(object sender, EventArgs e)
        {
            CheckBox box = sender as CheckBox;
            if (box != null)
            {

                // Checking "update current variants" disables the new-variant inputs, and
                // unchecking enables them.
                updateNewVariantsGroupEnableState(!box.Checked);
                data.useCurrentConfigSetVariants = box.Checked;
            }
        }
        
        private void updateNewVariantsGroupEnableState(Boolean enabled)
        {
            ctrl_newSwVariant.Enabled = enabled;
            label_newSwVariant.Enabled = enabled;
            ctrl_newHwVariant.Enabled = enabled;
            label_newHwVariant.Enabled = enabled;
        }

        private void ctrl_logVerbosity_SelectedIndexChanged(object sender, EventArgs e)
        {
            ComboBox box = sender as ComboBox;
            if (box != null)
            {
                // SelectedIndex is -1 when the box is cleared, and that value is stored as is.
                data.logVerbosity = box.SelectedIndex;
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.ctrlButton_BrowseTargetModules = new System.Windows.Forms.Button();
            this.label_targetConfigModulesDir = new System.Windows.Forms.Label();
            this.ctrl_targetModulesDirPath = new System.Windows.Forms.TextBox();
            this.ctrl_overwriteSourceModules = new System.Windows.Forms.CheckBox();
            this.ctrlButton_BrowseSourceModules = new System.Windows.Forms.Button();
            this.ctrlButton_BrowseGlobal = new System.Windows.Forms.Button();
            this.label4 = new System.Windows.Forms.Label();
            this.ctrl_sourceModulesDirPath = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.ctrl_globalFilePath = new System.Windows.Forms.TextBox();
            this.CtrlButton_Export = new System.Windows.Forms.Button();
            this.CtrlButton_Cancel = new System.Windows.Forms.Button();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.ctrlButton_BrowseLog = new System.Windows.Forms.Button();
            this.ctrl_logFilePath = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.ctrl_logVerbosity = new System.Windows.Forms.ComboBox();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.ctrl_UpdateCurrConfigSetVariants = new System.Windows.Forms.CheckBox();
            this.ctrl_newSwVariant = new System.Windows.Forms.TextBox();
            this.label_newSwVariant = new System.Windows.Forms.Label();
            this.ctrl_newHwVariant = new System.Windows.Forms.TextBox();
            this.label_newHwVariant = new System.Windows.Forms.Label();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.ctrlButton_BrowseTargetModules);
            this.groupBox1.Controls.Add(this.label_targetConfigModulesDir);
            this.groupBox1.Controls.Add(this.ctrl_targetModulesDirPath);
            this.groupBox1.Controls.Add(this.ctrl_overwriteSourceModules);
            this.groupBox1.Controls.Add(this.ctrlButton_BrowseSourceModules);
            this.groupBox1.Controls.Add(this.ctrlButton_BrowseGlobal);
            this.groupBox1.Controls.Add(this.label4);
            this.groupBox1.Controls.Add(this.ctrl_sourceModulesDirPath);
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Controls.Add(this.ctrl_globalFilePath);
            this.groupBox1.Location = new System.Drawing.Point(13, 13);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(600, 150);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Specify source and target Configuration Module definition files";
            // 
            // ctrlButton_BrowseTargetModules
            // 
            this.ctrlButton_BrowseTargetModules.Enabled = false;
            this.ctrlButton_BrowseTargetModules.Location = new System.Drawing.Point(541, 104);
            this.ctrlButton_BrowseTargetModules.Name = "ctrlButton_BrowseTargetModules";
            this.ctrlButton_BrowseTargetModules.Size = new System.Drawing.Size(53, 23);
            this.ctrlButton_BrowseTargetModules.TabIndex = 6;
            this.ctrlButton_BrowseTargetModules.Text = "Browse";
            this.ctrlButton_BrowseTargetModules.UseVisualStyleBackColor = true;
            this.ctrlButton_BrowseTargetModules.Click += new System.EventHandler(this.ctrlButton_DirBrowse_Click);
            // 
            // label_targetConfigModulesDir
            // 
            this.label_targetConfigModulesDir.AutoSize = true;
            this.label_targetConfigModulesDir.Enabled = false;
            this.label_targetConfigModulesDir.Location = new System.Drawing.Point(7, 109);
            this.label_targetConfigModulesDir.Name = "label_targetConfigModulesDir";
            this.label_targetConfigModulesDir.Size = new System.Drawing.Size(157, 13);
            this.label_targetConfigModulesDir.TabIndex = 9;
            this.label_targetConfigModulesDir.Text = "Target Config Modules directory";
            // 
            // ctrl_targetModulesDirPath
            // 
            this.ctrl_targetModulesDirPath.Enabled = false;
            this.ctrl_targetModulesDirPath.Location = new System.Drawing.Point(171, 106);
            this.ctrl_targetModulesDirPath.Name = "ctrl_targetModulesDirPath";
            this.ctrl_targetModulesDirPath.Size = new System.Drawing.Size(364, 20);
            this.ctrl_targetModulesDirPath.TabIndex = 5;
            this.ctrl_targetModulesDirPath.TextChanged += new System.EventHandler(this.ctrl_targetModulesDirPath_TextChanged);
            // 
            // ctrl_overwriteSourceModules
            // 
            this.ctrl_overwriteSourceModules.AutoSize = true;
            this.ctrl_overwriteSourceModules.Checked = true;
            this.ctrl_overwriteSourceModules.CheckState = System.Windows.Forms.CheckState.Checked;
            this.ctrl_overwriteSourceModules.Location = new System.Drawing.Point(171, 75);
            this.ctrl_overwriteSourceModules.Name = "ctrl_overwriteSourceModules";
            this.ctrl_overwriteSourceModules.Size = new System.Drawing.Size(227, 17);
            this.ctrl_overwriteSourceModules.TabIndex = 4;
            this.ctrl_overwriteSourceModules.Text = "Overwrite source Config Module definitions";
            this.ctrl_overwriteSourceModules.UseVisualStyleBackColor = true;
            this.ctrl_overwriteSourceModules.CheckedChanged += new System.EventHandler(this.ctrl_overwriteSourceModules_CheckedChanged);
            // 
            // ctrlButton_BrowseSourceModules
            // 
            this.ctrlButton_BrowseSourceModules.Location = new System.Drawing.Point(541, 47);
            this.ctrlButton_BrowseSourceModules.Name = "ctrlButton_BrowseSourceModules";
            this.ctrlButton_BrowseSourceModules.Size = new System.Drawing.Size(53, 23);
            this.ctrlButton_BrowseSourceModules.TabIndex = 3;
            this.ctrlButton_BrowseSourceModules.Text = "Browse";
            this.ctrlButton_BrowseSourceModules.UseVisualStyleBackColor = true;
            this.ctrlButton_BrowseSourceModules.Click += new System.EventHandler(this.ctrlButton_DirBrowse_Click);
            // 
            // ctrlButton_BrowseGlobal
            // 
            this.ctrlButton_BrowseGlobal.Location = new System.Drawing.Point(541, 21);
            this.ctrlButton_BrowseGlobal.Name = "ctrlButton_BrowseGlobal";
            this.ctrlButton_BrowseGlobal.Size = new System.Drawing.Size(53, 23);
            this.ctrlButton_BrowseGlobal.TabIndex = 1;
            this.ctrlButton_BrowseGlobal.Text = "Browse";
            this.ctrlButton_BrowseGlobal.UseVisualStyleBackColor = true;
            this.ctrlButton_BrowseGlobal.Click += new System.EventHandler(this.ctrlButton_FileBrowse_Click);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(10, 52);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(160, 13);
            this.label4.TabIndex = 3;
            this.label4.Text = "Source Config Modules directory";
            // 
            // ctrl_sourceModulesDirPath
            // 
            this.ctrl_sourceModulesDirPath.Location = new System.Drawing.Point(171, 49);
            this.ctrl_sourceModulesDirPath.Name = "ctrl_sourceModulesDirPath";
            this.ctrl_sourceModulesDirPath.Size = new System.Drawing.Size(364, 20);
            this.ctrl_sourceModulesDirPath.TabIndex = 2;
            this.ctrl_sourceModulesDirPath.Text = "e.g. apps\\sink\\module_configurations";
            this.ctrl_sourceModulesDirPath.TextChanged += new System.EventHandler(this.ctrl_sourceModulesDirPath_TextChanged);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(10, 26);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(143, 13);
            this.label3.TabIndex = 1;
            this.label3.Text = "Global definitions file location";
            // 
            // ctrl_globalFilePath
            // 
            this.ctrl_globalFilePath.Location = new System.Drawing.Point(171, 23);
            this.ctrl_globalFilePath.Name = "ctrl_globalFilePath";
            this.ctrl_globalFilePath.Size = new System.Drawing.Size(364, 20);
            this.ctrl_globalFilePath.TabIndex = 0;
            this.ctrl_globalFilePath.Text = "e.g. global_config.xml";
            this.ctrl_globalFilePath.TextChanged += new System.EventHandler(this.ctrl_globalFilePath_TextChanged);
            // 
            // CtrlButton_Export
            // 
            this.CtrlButton_Export.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.CtrlButton_Export.Location = new System.Drawing.Point(424, 421);
            this.CtrlButton_Export.Name = "CtrlButton_Export";
            this.CtrlButton_Export.Size = new System.Drawing.Size(124, 23);
            this.CtrlButton_Export.TabIndex = 13;
            this.CtrlButton_Export.Text = "Export Config Set";
            this.CtrlButton_Export.UseVisualStyleBackColor = true;
            // 
            // CtrlButton_Cancel
            // 
            this.CtrlButton_Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.CtrlButton_Cancel.Location = new System.Drawing.Point(554, 421);
            this.CtrlButton_Cancel.Name = "CtrlButton_Cancel";
            this.CtrlButton_Cancel.Size = new System.Drawing.Size(53, 23);
            this.CtrlButton_Cancel.TabIndex = 14;
            this.CtrlButton_Cancel.Text = "Cancel";
            this.CtrlButton_Cancel.UseVisualStyleBackColor = true;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.ctrlButton_BrowseLog);
            this.groupBox2.Controls.Add(this.ctrl_logFilePath);
            this.groupBox2.Controls.Add(this.label2);
            this.groupBox2.Controls.Add(this.label1);
            this.groupBox2.Controls.Add(this.ctrl_logVerbosity);
            this.groupBox2.Location = new System.Drawing.Point(13, 297);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(600, 92);
            this.groupBox2.TabIndex = 2;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Logging";
            // 
            // ctrlButton_BrowseLog
            // 
            this.ctrlButton_BrowseLog.Location = new System.Drawing.Point(541, 21);
            this.ctrlButton_BrowseLog.Name = "ctrlButton_BrowseLog";
            this.ctrlButton_BrowseLog.Size = new System.Drawing.Size(53, 23);
            this.ctrlButton_BrowseLog.TabIndex = 11;
            this.ctrlButton_BrowseLog.Text = "Browse";
            this.ctrlButton_BrowseLog.UseVisualStyleBackColor = true;
            this.ctrlButton_BrowseLog.Click += new System.EventHandler(this.ctrlButton_FileBrowse_Click);
            // 
            // ctrl_logFilePath
            // 
            this.ctrl_logFilePath.Location = new System.Drawing.Point(171, 23);
            this.ctrl_logFilePath.Name = "ctrl_logFilePath";
            this.ctrl_logFilePath.Size = new System.Drawing.Size(364, 20);
            this.ctrl_logFilePath.TabIndex = 10;
            this.ctrl_logFilePath.TextChanged += new System.EventHandler(this.ctrl_logFilePath_TextChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(7, 52);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(70, 13);
            this.label2.TabIndex = 2;
            this.label2.Text = "Logging level";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(7, 26);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(81, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Log file location";
            // 
            // ctrl_logVerbosity
            // 
            this.ctrl_logVerbosity.FormattingEnabled = true;
            this.ctrl_logVerbosity.Items.AddRange(new object[] {
            "Critical Errors",
            "All Errors and Warnings",
            "Information",
            "Verbose (Debug)"});
            this.ctrl_logVerbosity.Location = new System.Drawing.Point(171, 49);
            this.ctrl_logVerbosity.Name = "ctrl_logVerbosity";
            this.ctrl_logVerbosity.Size = new System.Drawing.Size(227, 21);
            this.ctrl_logVerbosity.TabIndex = 12;
            this.ctrl_logVerbosity.SelectedIndexChanged += new System.EventHandler(this.ctrl_logVerbosity_SelectedIndexChanged);
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.ctrl_UpdateCurrConfigSetVariants);
            this.groupBox3.Controls.Add(this.ctrl_newSwVariant);
            this.groupBox3.Controls.Add(this.label_newSwVariant);
            this.groupBox3.Controls.Add(this.ctrl_newHwVariant);
            this.groupBox3.Controls.Add(this.label_newHwVariant);
            this.groupBox3.Location = new System.Drawing.Point(13, 170);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(600, 121);
            this.groupBox3.TabIndex = 1;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Specify target Config Set Variants";
            // 
            // ctrl_UpdateCurrConfigSetVariants
            // 
            this.ctrl_UpdateCurrConfigSetVariants.AutoSize = true;
            this.ctrl_UpdateCurrConfigSetVariants.Checked = true;
            this.ctrl_UpdateCurrConfigSetVariants.CheckState = System.Windows.Forms.CheckState.Checked;
            this.ctrl_UpdateCurrConfigSetVariants.Location = new System.Drawing.Point(168, 19);
            this.ctrl_UpdateCurrConfigSetVariants.Name = "ctrl_UpdateCurrConfigSetVariants";
            this.ctrl_UpdateCurrConfigSetVariants.Size = new System.Drawing.Size(208, 17);
            this.ctrl_UpdateCurrConfigSetVariants.TabIndex = 7;
            this.ctrl_UpdateCurrConfigSetVariants.Text = "Update the current Config Set Variants";
            this.ctrl_UpdateCurrConfigSetVariants.UseVisualStyleBackColor = true;
            this.ctrl_UpdateCurrConfigSetVariants.CheckedChanged += new System.EventHandler(this.ctrl_UpdateCurrConfigSetVariants_CheckedChanged);
            // 
            // ctrl_newSwVariant
            // 
            this.ctrl_newSwVariant.Enabled = false;
            this.ctrl_newSwVariant.Location = new System.Drawing.Point(168, 80);
            this.ctrl_newSwVariant.Name = "ctrl_newSwVariant";
            this.ctrl_newSwVariant.Size = new System.Drawing.Size(232, 20);
            this.ctrl_newSwVariant.TabIndex = 9;
            this.ctrl_newSwVariant.TextChanged += new System.EventHandler(this.ctrl_newSwVariant_TextChanged);
            // 
            // label_newSwVariant
            // 
            this.label_newSwVariant.AutoSize = true;
            this.label_newSwVariant.Enabled = false;
            this.label_newSwVariant.Location = new System.Drawing.Point(10, 83);
            this.label_newSwVariant.Name = "label_newSwVariant";
            this.label_newSwVariant.Size = new System.Drawing.Size(142, 13);
            this.label_newSwVariant.TabIndex = 2;
            this.label_newSwVariant.Text = "Create new Software Variant";
            // 
            // ctrl_newHwVariant
            // 
            this.ctrl_newHwVariant.Enabled = false;
            this.ctrl_newHwVariant.Location = new System.Drawing.Point(168, 54);
            this.ctrl_newHwVariant.Name = "ctrl_newHwVariant";
            this.ctrl_newHwVariant.Size = new System.Drawing.Size(232, 20);
            this.ctrl_newHwVariant.TabIndex = 8;
            this.ctrl_newHwVariant.TextChanged += new System.EventHandler(this.ctrl_newHwVariant_TextChanged);
            // 
            // label_newHwVariant
            // 
            this.label_newHwVariant.AutoSize = true;
            this.label_newHwVariant.Enabled = false;
            this.label_newHwVariant.Location = new System.Drawing.Point(10, 57);
            this.label_newHwVariant.Name = "label_newHwVariant";
            this.label_newHwVariant.Size = new System.Drawing.Size(146, 13);
            this.label_newHwVariant.TabIndex = 0;
            this.label_newHwVariant.Text = "Create new Hardware Variant";
            // 
            // ExportConfigSetDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(625, 453);
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.CtrlButton_Cancel);
            this.Controls.Add(this.CtrlButton_Export);
            this.Controls.Add(this.groupBox1);
            this.Name = "ExportConfigSetDialog";
            this.Text = "Export current Config Set back to Config Module definition files";
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// The designer creates these controls in InitializeComponent, and the handlers above read
        /// and write them.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Button CtrlButton_Export;
        private System.Windows.Forms.Button CtrlButton_Cancel;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.ComboBox ctrl_logVerbosity;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button ctrlButton_BrowseLog;
        private System.Windows.Forms.TextBox ctrl_logFilePath;
        private System.Windows.Forms.Button ctrlButton_BrowseTargetModules;
        private System.Windows.Forms.Label label_targetConfigModulesDir;
        private System.Windows.Forms.TextBox ctrl_targetModulesDirPath;
        private System.Windows.Forms.CheckBox ctrl_overwriteSourceModules;
        private System.Windows.Forms.Button ctrlButton_BrowseSourceModules;
        private System.Windows.Forms.Button ctrlButton_BrowseGlobal;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox ctrl_sourceModulesDirPath;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox ctrl_globalFilePath;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.TextBox ctrl_newSwVariant;
        private System.Windows.Forms.Label label_newSwVariant;
        private System.Windows.Forms.TextBox ctrl_newHwVariant;
        private System.Windows.Forms.Label label_newHwVariant;
        private System.Windows.Forms.CheckBox ctrl_UpdateCurrConfigSetVariants;
    }

    /// <summary>
    /// A sorted, duplicate-free string set; the sort order depends on keeping every string in
    /// ascending string.Compare order.
    /// </summary>
    public class Md5Store
    {
        private List<string> cachedMD5s;

        public Md5Store()
        {
            cachedMD5s = new List<string>();
        }

        /// <summary>
        /// Find supplies the insert index even when it returns false, so inserting there keeps the
        /// list sorted; a string already present is not added again.
        /// </summary>
        public void Add(string md5)
        {
            int location;
            if (!Find(md5, out location))
            {
                cachedMD5s.Insert(location, md5);
            }
        }

        public bool IsStored(string md5)
        {
            int location;
            return Find(md5, out location);
        }

        /// <summary>
        /// Returns whether md5 is present and, through location, the index to insert at when it is
        /// not; location is 0 for an empty list.
        /// </summary>
        private bool Find(string md5, out int location)
        {
            int leftPtr = 0;
            int rightPtr = cachedMD5s.Count;

            location = 0;

            if (rightPtr == 0)
            {
                return false;
            }

            // A value at or below the first entry either matches index 0 or belongs in front of
            // it; this check also sets up the loop, whose left end must already be smaller than
            // md5.
            if (string.Compare(md5, cachedMD5s[0]) <= 0)
            {
                return (string.Compare(md5, cachedMD5s[0]) == 0);
            }

            // Invariant: the entry at leftPtr is below md5 and rightPtr is either the count or an
            // entry above it; the loop stops once the two are adjacent.
            while (leftPtr + 1 < rightPtr)
            {
                location = (leftPtr + rightPtr) / 2;
                int comparison = string.Compare(md5, cachedMD5s[location]);

                if (comparison == 0)
                {
                    return true;
                }
                else if (comparison > 0)
                {
                    leftPtr = location;
                }
                else
                {
                    rightPtr = location;
                }
            }

            // For ["a","c","e"], finding "d" moves leftPtr to 1 ("c" is below "d") and then
            // rightPtr to 2 ("e" is above it), so location is 2 and Add gives ["a","c","d","e"];
            // "f" ends with rightPtr 3, which appends.
            location = rightPtr;

            return false;
        }
    }
}
