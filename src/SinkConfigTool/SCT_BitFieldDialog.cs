/*
 * Shows a modal dialog for editing one bit-field configuration item as a checklist. The item's own
 * SetupGuiControl fills the list, and each check or uncheck is written straight back into the item
 * by name. The Check All and Uncheck All buttons change every bit in the item and then redraw the
 * list from it. OK and Cancel only close the dialog with their result.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace SinkConfigTool
{
    class SCT_BitFieldDialog : Form
    {
        /// <summary>
        /// Object encapsulating the functionality associated with creating a GUI control.
        /// </summary>
        private ConfigItem.CfgItm_BitField BitField;
        /// <summary>
        /// Kept as a field so the Check All and Uncheck All handlers can redraw the same list after
        /// changing the bits.
        /// </summary>
        private CheckedListBox ctrlHandle;

        public SCT_BitFieldDialog(ConfigItem.CfgItm_BitField BitF_Item)
        {
            BitField = BitF_Item;
            Text = BitField.Name;

            FlowLayoutPanel mainLayout = new FlowLayoutPanel();
            mainLayout.FlowDirection = FlowDirection.TopDown;
            mainLayout.AutoSize = true;
            mainLayout.Margin = new Padding(5, 10, 0, 5);

            Label title = new Label();
            title.Text = BitField.Name;
            title.TextAlign = ContentAlignment.BottomLeft;
            title.AutoSize = true;

            ctrlHandle = new CheckedListBox();
            ctrlHandle.Name = BitField.Name;
            ctrlHandle.CheckOnClick = true;
            ctrlHandle.AutoSize = true;

            BitField.SetupGuiControl(ctrlHandle);
            // Subscribed only after SetupGuiControl has filled the list, so check states set while
            // filling it are not written back into the item.
            ctrlHandle.ItemCheck += BitFieldChanged;

            TableLayoutPanel buttons = new TableLayoutPanel();

            Button okBtn = new Button();
            Button cancelBtn = new Button();
            okBtn.Text = "OK";
            okBtn.DialogResult = DialogResult.OK;
            cancelBtn.Text = "Cancel";
            cancelBtn.DialogResult = DialogResult.Cancel;


            Button checkAllBtn = new Button();
            checkAllBtn.Text = "Check All";
            checkAllBtn.Click += SelectAll;

            Button uncheckAllBtn = new Button();
            uncheckAllBtn.Text = "Uncheck All";
            uncheckAllBtn.Click += DeselectAll;

            // TableLayoutPanel.Controls.Add takes column, then row, so this puts the check buttons
            // on one row and OK/Cancel on the next.
            buttons.Controls.Add(checkAllBtn, 1, 1);
            buttons.Controls.Add(uncheckAllBtn, 2, 1);
            buttons.Controls.Add(okBtn, 1, 2);
            buttons.Controls.Add(cancelBtn, 2, 2);
            mainLayout.Controls.Add(title);
            mainLayout.Controls.Add(ctrlHandle);
            mainLayout.Controls.Add(buttons);
            Controls.Add(mainLayout);


            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            // Enter triggers OK and Escape triggers Cancel.
            this.AcceptButton = okBtn;
            this.CancelButton = cancelBtn;
            this.AutoSize = true;
            this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.StartPosition = FormStartPosition.CenterScreen;
        }

        private void BitFieldChanged(object sender, ItemCheckEventArgs e)
        {
            if (BitField != null)
            {
                // ItemCheck fires before the box changes, so the new state has to come from
                // e.NewValue and not from the control.
                var useBit = (e.NewValue == CheckState.Unchecked) ? false : true;
                // Looks up the bit by its "Display" text in the same LUT row as the clicked index.
                // This relies on the list items being in LUT row order.
                var item = Convert.ToString(BitField.GetLUT().Rows[e.Index]["Display"]);
                BitField.setValue(item, useBit);
            }
        }

        private void SelectAll(Object sender, EventArgs e)
        {
            if (ctrlHandle != null && BitField != null)
            {
                BitField.SetAllBits();
                // The model is changed first and then copied into the control, so the list shows
                // what the item actually holds.
                BitField.UpdateGuiControl(ctrlHandle);
            }
        }

        private void DeselectAll(Object sender, EventArgs e)
        {
            if (ctrlHandle != null && BitField != null)
            {
                BitField.ClrAllBits();
                BitField.UpdateGuiControl(ctrlHandle);
            }
        }
    }
}
