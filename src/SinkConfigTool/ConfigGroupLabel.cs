/*
 * Shows a configuration group address as an auto-sized, underlined, bottom-left label. Its
 * right-click menu has one "Copy Text" item, which puts the label's current text on the clipboard.
 */
using System;
using System.Windows.Forms;
namespace SinkConfigTool
{
    public class ConfigGroupLabel : System.Windows.Forms.Label
    {
        public ConfigGroupLabel(string address)
        {
            Text = address;
            TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            this.AutoSize = true;
            this.Margin = new System.Windows.Forms.Padding(5, 10, 0, 5);
            this.Font = new System.Drawing.Font(this.Font, System.Drawing.FontStyle.Underline);

            MenuItem copyMenuItem = new MenuItem("Copy Text");
            copyMenuItem.Click += new System.EventHandler(copyAddressToClipboard);
            ContextMenu copyMenu = new ContextMenu();
            copyMenu.MenuItems.Add(copyMenuItem);
            this.ContextMenu = copyMenu;
        }
        private void copyAddressToClipboard(System.Object sender, System.EventArgs e)
        {
            // Passing true keeps the text on the clipboard after the application exits.
            Clipboard.SetDataObject(this.Text, true);
        }
    }
}
