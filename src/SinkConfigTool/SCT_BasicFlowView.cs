using System;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.CompilerServices;

namespace SinkConfigTool
{
	/// <summary>
	/// Class derived from Flow Layout Panel for Basic Cofiguration view.
	/// </summary>
	public class SCT_BasicFlowView : FlowLayoutPanel
	{
		private IGuiConfigSetModified         csbGui;               // mainform implementing the interface
		private SCT_UserOptions               UserOptions;          // reference to pre-populated user options readily available
		private String                        activeConfigSetFilter;// filter to be used to highlight filtered parts
		private ConfigItem.CfgItemTable items;                     // the selected configuration items that we need to display

		/// <summary>
		/// Default constructor
		/// </summary>
		public SCT_BasicFlowView() : base()
		{

		}

		/// <summary>
		/// Constructor. Initialises the view ready for configuration diaplay.
		/// </summary>
		/// <param name="ptrCsbGui">The Gui Interface being used by this class</param>
		/// <param name="ptrUserOpts">The User Options</param>
		/// <param name="ItemTable">The collection of configuration items to be displayed</param>
		/// <param name="selectedConfigGroupEnableInfo">Text on which config has been selected. Nullable</param>
		/// <param name="selectedConfigGroupAddress">Address of the selected config for the label.</param>
		public SCT_BasicFlowView(IGuiConfigSetModified ptrCsbGui, SCT_UserOptions ptrUserOpts, ConfigItem.CfgItemTable    ItemTable, string csbFilterText,String selectedConfigGroupEnableInfo, String selectedConfigGroupAddress)
		{
			csbGui                = ptrCsbGui;
			UserOptions           = ptrUserOpts;
			this.activeConfigSetFilter = csbFilterText;

			// initial setup
			this.items               = ItemTable;
			FlowDirection         = FlowDirection.TopDown;
			Dock                  = DockStyle.Fill;
			Name                  = "BasicFlowView";

			// Controls are added in display order for the top-down flow: group label, optional
			// enable text, then one panel per item or the placeholder.
			Label lbl             = new ConfigGroupLabel(selectedConfigGroupAddress);
			this.Controls.Add(lbl);

			// if there is config info, print
			if (selectedConfigGroupEnableInfo != null)
			{
				lbl             = new Label();
				lbl.Text        = selectedConfigGroupEnableInfo;
				lbl.TextAlign   = ContentAlignment.BottomLeft;
				lbl.AutoSize    = true;
				lbl.Margin      = new Padding(5,10,0,5);
				lbl.Font        =  new Font(lbl.Font, System.Drawing.FontStyle.Bold);
				this.Controls.Add(lbl);
			}

			// A null table leaves items null, and every handler checks for that before looking
			// anything up.
			if (ItemTable != null)
			{
				Populate(ItemTable);
			}
			else
			{
				lbl           = new Label();
				lbl.Text      = "No Configuration Items at this level, please refer to sub-nodes.";
				lbl.TextAlign = ContentAlignment.BottomLeft;
				lbl.AutoSize  = true;
				lbl.ForeColor = Color.DarkSlateGray;
				lbl.Margin    = new Padding(30,10,0,5);
				this.Controls.Add(lbl);
			}
		}

		/// <summary>
		/// Routine assigned to the Save button, applying the selected value
		/// </summary>
		public void FinaliseEdits()
		{
			// Only a focused NumericUpDown is pushed here. Its Validated handler has not run while
			// it keeps focus, so calling the change handler commits the shown value before saving.
			// The other control types write through on every change.
			Control focusedControl = FindFocusedCtrlHelper(this.Controls);
			EventArgs ea = new EventArgs();

			NumericUpDown num = focusedControl as NumericUpDown;
			if ((num != null) && (items != null))
			{
				// Other controls are found in items.Columns by control Name, which Populate sets
				// to the item's Name.
				switch ((items.Columns[num.Name] as ConfigItem.CfgItm_Base).GetTypeId())
				{
					case ConfigItem.eTypeId.UInt16:
						Basic_UIntValueChanged   (num, ea);
						break;

					case ConfigItem.eTypeId.Int16:
						Basic_IntValueChanged    (num, ea);
						break;

					case ConfigItem.eTypeId.UInt32:
						Basic_ULongValueChanged  (num, ea);
						break;

					case ConfigItem.eTypeId.Int32:
						Basic_LongValueChanged   (num, ea);
						break;

					default:
						// A focused NumericUpDown whose item is not one of these four types stops
						// the save with this exception.
						throw new Exception("Something went wrong on save/write to device, finalise BFV()");
				}
			}
		}

		/// <summary>
		/// Handler for copying from the selected control to the clipboard
		/// </summary>
		public void CopyFromFocusedControlToClipboard()
		{
			Control focusedControl = FindFocusedCtrlHelper(this.Controls);

			if ((focusedControl is NumericUpDown) ||
			    (focusedControl is ComboBox) ||
			    (focusedControl is CheckedListBox) ||
			    (focusedControl is TextBox))
			{
				// Passing true keeps the text on the clipboard after the application exits.
				Clipboard.SetDataObject(focusedControl.Text, true);
			}
			else
			{
				CheckBox cb = focusedControl as CheckBox;
				if (cb != null)
				{
					// Check boxes copy as lowercase "true" or "false", the only text the paste
					// routine maps back to a state.
					Clipboard.SetDataObject(cb.Checked ? "true" : "false", true);
				}
			}
		}

		/// <summary>
		/// Handler for pasting from the clipboard to the focused control on screen.
		/// </summary>
		public void PasteFromClipboardToFocusedControl()
		{
			Control focusedControl = FindFocusedCtrlHelper(this.Controls);
			IDataObject dataInClipboard = Clipboard.GetDataObject();

			if (dataInClipboard.GetDataPresent(DataFormats.Text))
			{
				if ((focusedControl is NumericUpDown) ||
				    (focusedControl is ComboBox) ||
				    (focusedControl is CheckedListBox) ||
				    (focusedControl is TextBox))
				{
					focusedControl.Text = (String) dataInClipboard.GetData(DataFormats.Text);
				}
				else
				{
					CheckBox chk = focusedControl as CheckBox;
					if (chk != null)
					{
						string CheckBoxText = (string)dataInClipboard.GetData(DataFormats.Text);
						// Only the exact text "true" checks the box. Any other text, including
						// "True", unchecks it.
						chk.Checked = (CheckBoxText == "true");
					}
				}
			}
		}

		/// <summary>
		/// Handler for the changed state of check boxes
		/// </summary>
		/// <param name="sender">Object being updated</param>
		/// <param name="e">Args provided, not used</param>
		void Basic_CheckBoxUpdated(Object sender, EventArgs e)
		{
			CheckBox chk = sender as CheckBox;
			if (((chk != null) && (items != null)))
			{
				// Check boxes are looked up by Text, not Name. Populate sets Text to the item name
				// and leaves Name unset.
				ConfigItem.CfgItm_Gen<bool> cfgItm = items.Columns[chk.Text] as ConfigItem.CfgItm_Gen<bool>;
				if (cfgItm != null)
				{
					cfgItm.setValue(chk.Checked);
					highlightCtrlIfModified(chk, cfgItm);
				}
			}
		}

		/// <summary>
		/// Handler for the update validated events on numeric fields
		/// </summary>
		/// <param name="sender">Object being updated</param>
		/// <param name="e">Args provided, not used</param>
		void Basic_IntValidated(Object sender, EventArgs e)
		{
			if (sender is NumericUpDown)
			{
				Basic_IntValueChanged(sender, e);
			}
		}

		/// <summary>
		/// Handler for the changed state of signed integer fields
		/// </summary>
		/// <param name="sender">Object being updated</param>
		/// <param name="e">Args provided, not used</param>
		void Basic_IntValueChanged(Object sender, EventArgs e)
		{
			// for the trackbars
			TrackBar tb = sender as TrackBar;
			if (tb != null)
			{
				// manually sync the numupdown first, leaving out once to avoid a hang
				FlowLayoutPanel parentFlowList = tb.Parent as FlowLayoutPanel;
				// The numeric box and the track bar share the item's Name and the same flpRight
				// parent, which is how each finds the other.
				foreach (Control ctrl in parentFlowList.Controls)
				{
					NumericUpDown numupdwn = ctrl as NumericUpDown;
					if (numupdwn != null && (numupdwn.Name == tb.Name))
					{
						// The numeric box's handler is detached while its Value is copied from the
						// track bar. Otherwise it would run, write the item and set this track
						// bar's Value again from inside the track bar's own event.
						numupdwn.ValueChanged -= Basic_IntValueChanged;
						numupdwn.Value         = tb.Value;
						numupdwn.ValueChanged += Basic_IntValueChanged;
					}
				}

				if (items != null)
				{
					ConfigItem.CfgItm_Gen<short> cfgItm = items.Columns[tb.Name] as ConfigItem.CfgItm_Gen<short>;
					if (cfgItm != null)
					{
						// No clamping is needed on this path, because the track bar's Minimum and
						// Maximum are copied from the numeric box in Populate.
						cfgItm.setValue((short)tb.Value);
					}
					else
					{
						throw new Exception("Unable to find the corresponding Int16 configuration item for " + tb.Name);
					}
				}
				else
				{
					throw new Exception("Unable to find the node which would contain Int16 configuration item for " + tb.Name);
				}
			}

			// for the numupdowns
			NumericUpDown num = sender as NumericUpDown;
			// A box the user has cleared is skipped, so the item keeps its previous value until a
			// number is entered.
			if ((num != null) && (!String.IsNullOrEmpty(num.Text)) && (items != null))
			{
				ConfigItem.CfgItm_Gen<short> cfgItm = items.Columns[num.Name] as ConfigItem.CfgItm_Gen<short>;
				if (cfgItm != null)
				{
					// restrict to the data type range
					try
					{
						// Convert.ToInt16 rounds a fractional decimal to the nearest integer and
						// throws OverflowException outside -32768..32767.
						cfgItm.setValue(Convert.ToInt16(num.Value));
					}
					catch (OverflowException)
					{
						cfgItm.setValue(short.MaxValue);
						// Assigning num.Value raises ValueChanged, so this method runs again with
						// the clamped value.
						num.Value = short.MaxValue;
					}
					highlightCtrlIfModified(num, cfgItm);

					// manually sync the trackbar slides first
					FlowLayoutPanel parentFlowList = num.Parent as FlowLayoutPanel;
					foreach (Control ctrl in parentFlowList.Controls)
					{
						TrackBar trkbar = ctrl as TrackBar;
						if (trkbar != null && (trkbar.Name == num.Name))
						{
							// The track bar's handler is likewise detached, so setting its Value
							// does not re-enter this method through the track bar branch.
							trkbar.ValueChanged -= Basic_IntValueChanged;
							trkbar.Value         = Convert.ToInt16(num.Value);
							trkbar.ValueChanged += Basic_IntValueChanged;
						}
					}
				}
			}
		}

		/// <summary>
		/// Handler for the update validated events on numeric fields
		/// </summary>
		/// <param name="sender">Object being updated</param>
		/// <param name="e">Args provided, not used</param>
		void Basic_UIntValidated(Object sender, EventArgs e)
		{
			if (sender is NumericUpDown)
			{
				Basic_UIntValueChanged(sender, e);
			}
		}

		/// <summary>
		/// Handler for the changed state of unsigned integer fields
		/// </summary>
		/// <param name="sender">Object being updated</param>
		/// <param name="e">Args provided, not used</param>
		void Basic_UIntValueChanged(Object sender, EventArgs e)
		{
			// for the trackbars
			TrackBar tb = sender as TrackBar;
			if (tb != null)
			{
				// manually sync the numupdown first, leaving out once to avoid a hang
				FlowLayoutPanel parentFlowList = tb.Parent as FlowLayoutPanel;
				foreach (Control ctrl in parentFlowList.Controls)
				{
					NumericUpDown numupdwn = ctrl as NumericUpDown;
					if (numupdwn != null && (numupdwn.Name == tb.Name))
					{
						numupdwn.ValueChanged -= Basic_UIntValueChanged;
						numupdwn.Value         = tb.Value;
						numupdwn.ValueChanged += Basic_UIntValueChanged;
					}
				}

				if (items != null)
				{
					ConfigItem.CfgItm_Gen<ushort> cfgItm = items.Columns[tb.Name] as ConfigItem.CfgItm_Gen<ushort>;
					if (cfgItm != null)
					{
						cfgItm.setValue(Convert.ToUInt16(tb.Value));
					}
					else
					{
						throw new Exception("Unable to find the corresponding UInt16 configuration item for " + tb.Name);
					}
				}
				else
				{
					throw new Exception("Unable to find the node which would contain UInt16 configuration item for  " + tb.Name);
				}
			}

			// for the numupdowns
			NumericUpDown num = sender as NumericUpDown;
			if ((num != null) && (!String.IsNullOrEmpty(num.Text)) && (items != null))
			{
				ConfigItem.CfgItm_Gen<ushort> cfgItm = items.Columns[num.Name] as ConfigItem.CfgItm_Gen<ushort>;
				if (cfgItm != null)
				{
					ConfigItem.CfgItmAttr attributes = cfgItm.GetAttributes();
					// This is the largest value the field width can hold: sizeInBits 12 gives 2^12
					// - 1 = 4095 and 16 gives 65535. A width above 16 makes Convert.ToUInt16 throw
					// here, outside the try.
					UInt16 absoluteMax = Convert.ToUInt16(Math.Pow(2, attributes.sizeInBits) - 1);

					// restrict to the data type range
					try
					{
						// A value that fits UInt16 but not the field width goes to the
						// ArgumentOutOfRangeException handler, so the item and the box are both
						// clamped to absoluteMax. For example, 5000 in a 12-bit field becomes
						// 4095.
						if (Convert.ToUInt16(num.Value) > absoluteMax)
						{
							throw new ArgumentOutOfRangeException("Value out of range");
						}
						cfgItm.setValue(Convert.ToUInt16(num.Value));
					}
					catch (ArgumentOutOfRangeException)
					{
						cfgItm.setValue(absoluteMax);
						num.Value = absoluteMax;
					}

					catch (OverflowException)
					{
						cfgItm.setValue(UInt16.MaxValue);
						num.Value = absoluteMax;
					}
					highlightCtrlIfModified(num, cfgItm);

					// manually sync the trackbar slides first
					FlowLayoutPanel parentFlowList = num.Parent as FlowLayoutPanel;
					foreach (Control ctrl in parentFlowList.Controls)
					{
						TrackBar trkbar = ctrl as TrackBar;
						if (trkbar != null && (trkbar.Name == num.Name))
						{
							trkbar.ValueChanged -= Basic_UIntValueChanged;
							trkbar.Value         = Convert.ToUInt16(num.Value);
							trkbar.ValueChanged += Basic_UIntValueChanged;
						}
					}
				}
			}
		}

		/// <summary>
		/// Handler for the update validated events on numeric fields
		/// </summary>
		/// <param name="sender">Object being updated</param>
		/// <param name="e">Args provided, not used</param>
		void Basic_LongValidated(Object sender, EventArgs e)
		{
			if (sender is NumericUpDown)
			{
				Basic_LongValueChanged(sender, e);
			}
		}

		/// <summary>
		/// Handler for the changed state of signed integer fields
		/// </summary>
		/// <param name="sender">Object being updated</param>
		/// <param name="e">Args provided, not used</param>
		void Basic_LongValueChanged(Object sender, EventArgs e)
		{
			NumericUpDown num = sender as NumericUpDown;
			if ((num != null) && (!String.IsNullOrEmpty(num.Text)) && (items != null))
			{
				ConfigItem.CfgItm_Gen<int> cfgItm = items.Columns[num.Name] as ConfigItem.CfgItm_Gen<int>;
				if (cfgItm != null)
				{
					// restrict to the data type range
					try
					{
						cfgItm.setValue(Convert.ToInt32(num.Value));
					}
					catch(OverflowException)
					{
						cfgItm.setValue(Int32.MaxValue);
						num.Value = Int32.MaxValue;
					}
					highlightCtrlIfModified(num, cfgItm);
				}
			}
		}

		/// <summary>
		/// Handler for the update validated events on numeric fields
		/// </summary>
		/// <param name="sender">Object being updated</param>
		/// <param name="e">Args provided, not used</param>
		void Basic_ULongValidated(Object sender, EventArgs e)
		{
			if (sender is NumericUpDown)
			{
				Basic_ULongValueChanged(sender, e);
			}
		}

		/// <summary>
		/// Handler for the changed state of unsigned long fields
		/// </summary>
		/// <param name="sender">Object being updated</param>
		/// <param name="e">Args provided, not used</param>
		void Basic_ULongValueChanged(Object sender, EventArgs e)
		{
			NumericUpDown num = sender as NumericUpDown;
			if ((num != null) && (!String.IsNullOrEmpty(num.Text)) && (items != null))
			{
				ConfigItem.CfgItm_UInt32 cfgItm = items.Columns[num.Name] as ConfigItem.CfgItm_UInt32;
				if (cfgItm != null)
				{
					// restrict to the data type range
					try
					{
						cfgItm.setValue(Convert.ToUInt32(num.Value));
					}
					catch(OverflowException)
					{
						cfgItm.setValue(UInt32.MaxValue);
						num.Value = UInt32.MaxValue;
					}
					highlightCtrlIfModified(num, cfgItm);
				}
			}
		}

		/// <summary>
		/// Handler for the key press events to filter input strings at the GUI level defined by the configuration item.
		/// </summary>
		/// <param name="sender">Object being updated</param>
		/// <param name="e">Args provided, with char and navigation properties</param>
		void Basic_KeyPressFilter(Object sender, KeyPressEventArgs e)
		{
			if (!Char.IsControl(e.KeyChar))
			{
				Control control = sender as Control;
				if (control != null)
				{
					ConfigItem.CfgItm_Str config = control.Tag as ConfigItem.CfgItm_Str;
					if (config != null)
					{
						// Each typed character is checked on its own, and setting Handled drops
						// it. Control characters such as Backspace always pass. Text assigned
						// through Text, including by the paste routine, is not checked here.
						e.Handled = !config.isInputValid(e.KeyChar.ToString());
					}
				}
			}
		}

		/// <summary>
		/// Handler for the update validated events on text boxes
		/// </summary>
		/// <param name="sender">Object being updated</param>
		/// <param name="e">Args provided, not used</param>
		void Basic_StringTextFieldValidated(Object sender, EventArgs e)
		{
			if (sender is TextBox)
			{
				Basic_StringTextFieldChanged(sender, e);
			}
		}

		/// <summary>
		/// Handler for the changed state strings
		/// </summary>
		/// <param name="sender">Object being updated</param>
		/// <param name="e">Args provided, not used</param>
		void Basic_StringTextFieldChanged(Object sender, EventArgs e)
		{
			TextBox tb = sender as TextBox;
			if ((tb != null) && (items != null))
			{
				ConfigItem.CfgItm_Gen<String> cfgItm = items.Columns[tb.Name] as ConfigItem.CfgItm_Gen<String>;
				if (cfgItm != null)
				{
					cfgItm.setValue(tb.Text);
					highlightCtrlIfModified(tb, cfgItm);
				}
			}
		}

		/// <summary>
		/// Handler for the selection changed state for DropDown Combo Lists
		/// </summary>
		/// <param name="sender">Object being updated</param>
		/// <param name="e">Args provided, not used</param>
		void Basic_ListSelectionChanged(Object sender, ItemCheckEventArgs e)
		{
			CheckedListBox clb = sender as CheckedListBox;
			if ((clb != null) && (items != null))
			{
				ConfigItem.CfgItm_BitField cfgItm = items.Columns[clb.Name] as ConfigItem.CfgItm_BitField;
				if (cfgItm != null)
				{
					// ItemCheck is raised before the item's state changes, so the new state comes
					// from e.NewValue and not from the list. clb.Text is the selected item's text;
					// with CheckOnClick, set in Populate, that is the item being toggled.
					bool currentlyChecked = (e.NewValue == CheckState.Unchecked) ? false : true;
					cfgItm.setValue(clb.Text, currentlyChecked);
					highlightCtrlIfModified(clb, cfgItm);
				}
			}
		}

		/// <summary>
		/// Handler for the selection changed state for combo lists
		/// </summary>
		/// <param name="sender">Object being updated</param>
		/// <param name="e">Args provided, not used</param>
		void Basic_ComboSelectionChanged(Object sender, EventArgs e)
		{
			ComboBox cb = sender as ComboBox;
			if ((cb != null) && (items != null))
			{
				ConfigItem.CfgItm_Enum cfgItm = items.Columns[cb.Name] as ConfigItem.CfgItm_Enum;
				if (cfgItm != null)
				{
					cfgItm.setValue(cb.Text);
					highlightCtrlIfModified(cb, cfgItm);
				}
			}
		}

		/// <summary>
		/// Helper function to highlight the control if the item has been modified
		/// </summary>
		/// <param name="handle">The handle of the control</param>
		/// <param name="item">Configuation item describing the content</param>
		private void highlightCtrlIfModified(Control handle, ConfigItem.CfgItm_Base item)
		{
			// Nothing here resets the colour. The parent config group is notified only while
			// change tracking is enabled.
			if (UserOptions.IsTrackEnabled() && item.IsModified())
			{
				handle.BackColor = ConfigSetBrowserPanel.MODIFIED_COLOUR;

				// let the parent nodes know it has been changed, rather than invoking complex diff processes again
				csbGui.markParentConfigGroupModified();
			}
		}

		/// <summary>
		/// Populate the Basic View with the items in the table
		/// </summary>
		/// <param name="selectedItemTable">Collection of the configuration items</param>
		private void Populate(ConfigItem.CfgItemTable selectedItemTable)
		{
			FlowLayoutPanel listItem;
			FlowLayoutPanel flpRight;
			// The switch on GetTypeId decides which control is built. An item of an unhandled type
			// still gets its own panel, holding only the help label when help is shown.
			foreach (ConfigItem.CfgItm_Base it in selectedItemTable.Columns)
			{
				listItem                    = new FlowLayoutPanel();
				listItem.FlowDirection      = FlowDirection.TopDown;
				listItem.AutoSize           = true;
				listItem.Margin             = new Padding(5,10,0,5);
				flpRight                    = new FlowLayoutPanel();
				flpRight.FlowDirection      = FlowDirection.LeftToRight;
				flpRight.AutoSize           = true;

				Label nameLbl               = new Label();
				nameLbl.Text                = it.Name;
				nameLbl.TextAlign           = ContentAlignment.BottomLeft;
				nameLbl.AutoSize            = true;

				Label helpLbl               = new Label();
				helpLbl.Text                = it.Help;
				helpLbl.TextAlign           = ContentAlignment.BottomLeft;
				helpLbl.AutoSize            = true;
				// With AutoSize on, a MaximumSize width of 300 makes long help text wrap onto more
				// lines instead of widening the panel. The height stays unlimited.
				Size helpLblSize            = helpLbl.MaximumSize;
				helpLblSize.Width           = 300;
				helpLbl.MaximumSize         = helpLblSize;
				helpLbl.ForeColor           = Color.DarkSlateGray;
				helpLbl.Margin              = new Padding(30,10,0,5);

				switch (it.GetTypeId())
				{
					case ConfigItem.eTypeId.Bool:
						ConfigItem.CfgItm_Gen<bool> bit = it as ConfigItem.CfgItm_Gen<bool>;

						CheckBox chkBit         = new CheckBox();
						chkBit.Text             = bit.Name;
						chkBit.AutoSize         = true;
						chkBit.TextAlign        = ContentAlignment.MiddleLeft;
						chkBit.Checked          = bit.getValue();
						// Checked is set before the handler is attached, so loading the value does
						// not count as an edit.
						chkBit.CheckedChanged  += Basic_CheckBoxUpdated;

						paintItemHelper(bit, chkBit);
						listItem.Controls.Add(chkBit);
						break;

					case ConfigItem.eTypeId.Int16:
						ConfigItem.CfgItm_Gen<Int16> s16Bit    = it as ConfigItem.CfgItm_Gen<Int16>;
						ConfigItem.CfgItmAttr cfgAttributes16 = s16Bit.GetAttributes();

						NumericUpDown numS16Bit         = new NumericUpDown();

						// bother setting up track bars if required...
						TrackBar  trkbarS16bit          = new TrackBar();
						Label lblminS16                 = new Label();
						Label lblmaxS16                 = new Label();

						numS16Bit.Name                  = s16Bit.Name;
						if (cfgAttributes16.enableTrackBar)
						{
							trkbarS16bit.Name                = numS16Bit.Name;
							lblminS16.Name = "MinimumValue";
							lblmaxS16.Name = "MaximumValue";
						}
						numS16Bit.Margin                = new Padding(0,0,10,0);

						if (cfgAttributes16.enableTrackBar)
						{
							trkbarS16bit.TickStyle      = TickStyle.None;
							trkbarS16bit.AutoSize       = false;
							// AutoSize must be off for Height to take effect, so the track bar
							// matches the numeric box's height.
							trkbarS16bit.Height         = numS16Bit.Height;

							lblminS16.AutoSize          = true;
							lblminS16.AutoSize          = true;
						}

						// Without a range the box keeps the NumericUpDown default bounds of 0 to
						// 100, and a stored value outside them makes the later Value assignment
						// throw.
						if (cfgAttributes16.range != null)
						{
							// long.MaxValue marks an open upper bound. It is replaced by the
							// signed limit of the width times multiplier; sizeInBits 8 with
							// multiplier 1 gives 2^7 - 1 = 127. An explicit bound must fit Int16,
							// or Convert.ToInt16 throws.
							if (cfgAttributes16.range.GetMax() != long.MaxValue)
							{
								numS16Bit.Maximum           = Convert.ToInt16(cfgAttributes16.range.GetMax());
							}
							else
							{
								numS16Bit.Maximum           = Convert.ToDecimal(Convert.ToInt16(Math.Pow(2, cfgAttributes16.sizeInBits - 1) - 1) * cfgAttributes16.multiplier);
							}

							// long.MinValue marks an open lower bound, which becomes
							// -2^(sizeInBits-1) times multiplier, e.g. -128 for 8 bits.
							if (cfgAttributes16.range.GetMin() != long.MinValue)
							{
								numS16Bit.Minimum           = Convert.ToInt16(cfgAttributes16.range.GetMin());
							}
							else
							{
								numS16Bit.Minimum           = Convert.ToDecimal(Convert.ToInt16(-Math.Pow(2, cfgAttributes16.sizeInBits - 1)) * cfgAttributes16.multiplier);
							}
						}

						if (cfgAttributes16.enableTrackBar)
						{
							// Track bar bounds are copied from the numeric box so both controls
							// accept the same values. The change handlers rely on this when
							// copying one value into the other.
							trkbarS16bit.Minimum            = Convert.ToInt16(numS16Bit.Minimum);
							trkbarS16bit.Maximum            = Convert.ToInt16(numS16Bit.Maximum);

							lblminS16.Text                  = Convert.ToString(trkbarS16bit.Minimum);
							lblmaxS16.Text                  = Convert.ToString(trkbarS16bit.Maximum);
						}
						if (cfgAttributes16.sizeInBits == 16)
						{
							numS16Bit.Value                 = Convert.ToInt16(s16Bit.getValue());
						}
						else if (cfgAttributes16.sizeInBits == 8)
						{
							try // sign extend if needed, 8 bit sign data is used for overshoot adjustment pre gain
							{
								// For an 8-bit item the stored 16-bit value is cut to its low byte
								// and read as signed, so a stored 200 shows as -56 and 255 as -1.
								// In the default unchecked context the cast never throws; only a
								// result outside the box's Minimum and Maximum does.
								numS16Bit.Value                 = (sbyte)s16Bit.getValue();
							}
							catch (Exception ex)
							{
								ErrorCollector.Report(ErrorCollector.Severity.DIAGNOSTIC, ErrorCollector.Channel.CONFIG_SET, "Can't convert value to signed byte: " + ex.Message);
							}
						}
						else
						{
							throw new Exception("Unhandled sizeInBits for config item <" + s16Bit.Name + "> of type <" + Convert.ToString(s16Bit.GetTypeId()) + ">");
						}

						if (cfgAttributes16.enableTrackBar)
						{
							trkbarS16bit.Value              = Convert.ToInt16(numS16Bit.Value);
						}

						// Handlers are attached only after the range, initial Value and track bar
						// position are set, so building the view never writes values back to the
						// item or marks it modified.
						numS16Bit.ValueChanged         += Basic_IntValueChanged;
						numS16Bit.Validated            += Basic_IntValidated;
						if (cfgAttributes16.enableTrackBar)
						{
							trkbarS16bit.ValueChanged      += Basic_IntValueChanged;
						}
						paintItemHelper(s16Bit, numS16Bit);

						flpRight.Controls.Add(numS16Bit);
						if (cfgAttributes16.enableTrackBar)
						{
							flpRight.Controls.Add(lblminS16);
							flpRight.Controls.Add(trkbarS16bit);
							flpRight.Controls.Add(lblmaxS16);
						}
						listItem.Controls.Add(nameLbl);
						listItem.Controls.Add(flpRight);
						break;

					case ConfigItem.eTypeId.UInt16:
						ConfigItem.CfgItm_Gen<UInt16> u16Bit   = it as ConfigItem.CfgItm_Gen<UInt16>;
						ConfigItem.CfgItmAttr cfgAttributes   = u16Bit.GetAttributes();

						NumericUpDown numU16Bit             = new NumericUpDown();

						// bother setting up track bars if required...
						TrackBar trkbarU16bit               = new TrackBar();
						Label lblminU16                     = new Label();
						Label lblmaxU16                     = new Label();

						numU16Bit.Name                      = u16Bit.Name;
						if (cfgAttributes.enableTrackBar)
						{
							trkbarU16bit.Name                = numU16Bit.Name;
							lblminU16.Name = "MinimumValue";
							lblmaxU16.Name = "MaximumValue";
						}
						numU16Bit.Margin                    = new Padding(0,0,10,0);

						if (cfgAttributes.enableTrackBar)
						{
							trkbarU16bit.TickStyle      = TickStyle.None;
							trkbarU16bit.AutoSize       = false;
							trkbarU16bit.Height         = numU16Bit.Height;

							lblminU16.AutoSize          = true;
							lblminU16.AutoSize          = true;
						}

						if (cfgAttributes.range != null)
						{
							// An open upper bound becomes 2^sizeInBits - 1 times multiplier, e.g.
							// 255 for 8 bits. The width limit is converted to UInt16 before
							// multiplying, so sizeInBits above 16 throws.
							if (cfgAttributes.range.GetMax() != long.MaxValue)
							{
								numU16Bit.Maximum               = Convert.ToUInt16(cfgAttributes.range.GetMax());
							}
							else
							{
								numU16Bit.Maximum               = Convert.ToDecimal(Convert.ToUInt16(Math.Pow(2, cfgAttributes.sizeInBits) - 1) * cfgAttributes.multiplier);
							}

							if (cfgAttributes.range.GetMin() != long.MinValue)
							{
								// An explicit minimum is converted with ToInt16, so it must lie
								// within -32768..32767.
								numU16Bit.Minimum           = Convert.ToInt16(cfgAttributes.range.GetMin());
							}
							else
							{
								// An open lower bound for an unsigned item is 0.
								numU16Bit.Minimum               = 0;
							}
						}

						if (cfgAttributes.enableTrackBar)
						{
							trkbarU16bit.Minimum            = Convert.ToUInt16(numU16Bit.Minimum);
							trkbarU16bit.Maximum            = Convert.ToUInt16(numU16Bit.Maximum);

							lblminU16.Text                  = Convert.ToString(trkbarU16bit.Minimum);
							lblmaxU16.Text                  = Convert.ToString(trkbarU16bit.Maximum);
						}

						if (cfgAttributes.presentHex)
						{
							numU16Bit.Hexadecimal           = true;
						}
						numU16Bit.Value                     = u16Bit.getValue();

						if (cfgAttributes.enableTrackBar)
						{
							trkbarU16bit.Value              = Convert.ToUInt16(numU16Bit.Value);
						}

						// Same ordering as for Int16: handlers come after the initial values so
						// setup is not treated as an edit.
						numU16Bit.ValueChanged             += Basic_UIntValueChanged;
						numU16Bit.Validated                += Basic_UIntValidated;
						if (cfgAttributes.enableTrackBar)
						{
							trkbarU16bit.ValueChanged          += Basic_UIntValueChanged;
						}
						paintItemHelper(u16Bit, numU16Bit);

						flpRight.Controls.Add(numU16Bit);
						if (cfgAttributes.enableTrackBar)
						{
							flpRight.Controls.Add(lblminU16);
							flpRight.Controls.Add(trkbarU16bit);
							flpRight.Controls.Add(lblmaxU16);
						}
						listItem.Controls.Add(nameLbl);
						listItem.Controls.Add(flpRight);
						break;

					case ConfigItem.eTypeId.UInt32:
						ConfigItem.CfgItm_UInt32 u32Bit        = it as ConfigItem.CfgItm_UInt32;
						NumericUpDown numOnly               = new NumericUpDown();
						numOnly.Name                        = u32Bit.Name;
						numOnly.Margin                      = new Padding(0,0,30,0);

						ConfigItem.CfgItmAttrMW ms_ls_cfgAttributes = u32Bit.GetAttributes() as ConfigItem.CfgItmAttrMW;
						// Maximum spans the combined Ms and Ls widths before the multiplier; 16 +
						// 16 bits gives 2^32 - 1 = 4294967295. A total above 32 bits makes
						// Convert.ToUInt32 throw. UInt32 items must carry CfgItmAttrMW attributes,
						// or the as-cast yields null here.
						numOnly.Maximum                     = Convert.ToDecimal(Convert.ToUInt32(Math.Pow(2, (ms_ls_cfgAttributes.MsSizeInBits + ms_ls_cfgAttributes.LsSizeInBits)) - 1) * ms_ls_cfgAttributes.multiplier);
						numOnly.Minimum                     = 0;

						if (u32Bit.GetAttributes().presentHex)
						{
							numOnly.Hexadecimal             = true;
						}

						// The stored value must lie within 0..Maximum set above, or this
						// assignment throws.
						numOnly.Value                       = u32Bit.getValue();

						numOnly.ValueChanged               += Basic_ULongValueChanged;
						numOnly.Validated                  += Basic_ULongValidated;
						paintItemHelper(u32Bit, numOnly);

						flpRight.Controls.Add(numOnly);
						listItem.Controls.Add(nameLbl);
						listItem.Controls.Add(flpRight);
						break;

					case ConfigItem.eTypeId.AsciiString:
						ConfigItem.CfgItm_Str ascii            = it as ConfigItem.CfgItm_Str;

						TextBox tb                            = new TextBox();
						tb.Name                               = ascii.Name;
						tb.Text                               = Convert.ToString(ascii.getValue());
						tb.KeyPress                          += Basic_KeyPressFilter;
						tb.TextChanged                       += Basic_StringTextFieldChanged;
						tb.Validated                         += Basic_StringTextFieldValidated;
						tb.Width                              = 200;
						tb.Tag                                = ascii;  // attach the configuration to take an easy routine for restricting the size of the string

						// if we have a fixed length, employ the max length control setting.
						if (ascii.useNullTerminator == false && ascii.fixedLength != 0)
						{
							tb.MaxLength                          = Convert.ToInt32(ascii.fixedLength);
						}

						paintItemHelper(ascii, tb);

						flpRight.Controls.Add(tb);
						listItem.Controls.Add(nameLbl);
						listItem.Controls.Add(flpRight);
						break;

					case ConfigItem.eTypeId.Enum:
						ConfigItem.CfgItm_Enum cfgEnum         = it as ConfigItem.CfgItm_Enum;

						ComboBox cb                         = new ComboBox();
						cb.Name                             = cfgEnum.Name;
						cfgEnum.SetupGuiControl(cb);
						// Subscribed after SetupGuiControl, so the initial selection it makes is
						// not written back as an edit.
						cb.SelectedValueChanged            += Basic_ComboSelectionChanged;

						paintItemHelper(cfgEnum, cb);

						flpRight.Controls.Add(cb);
						listItem.Controls.Add(nameLbl);
						listItem.Controls.Add(flpRight);
						break;

					case ConfigItem.eTypeId.Bitfield:
						ConfigItem.CfgItm_BitField cfgBitField = it as ConfigItem.CfgItm_BitField;

						CheckedListBox  clb                 = new CheckedListBox();
						clb.Name                            = cfgBitField.Name;
						clb.CheckOnClick                    = true;
						clb.AutoSize                        = true;
						cfgBitField.SetupGuiControl(clb);
						// Subscribed after SetupGuiControl for the same reason: the initial check
						// states are not reported as edits.
						clb.ItemCheck                      += Basic_ListSelectionChanged;
						paintItemHelper(cfgBitField, clb);

						flpRight.Controls.Add(clb);
						listItem.Controls.Add(nameLbl);
						listItem.Controls.Add(flpRight);
						break;

					default:
						ErrorCollector.Report(ErrorCollector.Severity.DIAGNOSTIC, ErrorCollector.Channel.CONFIG_SET, "Configuration Item \"" + it.Name + "\" has an unhandled type in Basic Flow View");
						break;
				}

				// Add the help string for all items
				if (UserOptions.IsHelpEnabled() && !String.IsNullOrEmpty(helpLbl.Text))
				{
					listItem.Controls.Add(helpLbl);
				}

				// Finished constructing the group of label control and config control for the field, now add it to the table of parameters.
				this.Controls.Add(listItem);
			}
		}

		/// <summary>
		/// Helper function to search for the focused control
		/// </summary>
		/// <param name="ctrlcoll">Collecion of Controls to traverse</param>
		/// <returns>Control with Focus Set, or null</returns>
		private Control FindFocusedCtrlHelper(Control.ControlCollection ctrlcoll)
		{
			// Searches depth first: it returns the first control that has focus itself, descending
			// only into the child whose subtree contains focus. Returns null when nothing in this
			// view has focus.
			foreach (Control c in ctrlcoll)
			{
				if (c.Focused == true)
				{
					return c;
				}
				else if (c.ContainsFocus == true)
				{
					return FindFocusedCtrlHelper(c.Controls);
				}
			}

			return null;
		}

		/// <summary>
		/// Helper function to paint the controls depending on the data content of the config item
		/// </summary>
		/// <param name="item">Data item which is being affected by the control</param>
		/// <param name="ctrlHandle">The Control representing the data item</param>
		private void paintItemHelper(ConfigItem.CfgItm_Base item, Control ctrlHandle)
		{
			// The modified colour takes precedence over the filter colour. An item matching
			// neither keeps its default background.
			if (UserOptions.IsTrackEnabled() && item.IsModified())
			{
				ctrlHandle.BackColor = ConfigSetBrowserPanel.MODIFIED_COLOUR;
			}
			else if (item.matchesFilter(activeConfigSetFilter))
			{
				ctrlHandle.BackColor = ConfigSetBrowserPanel.FILTER_COLOUR;
			}
		}
	}
}
