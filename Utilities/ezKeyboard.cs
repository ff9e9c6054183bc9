/*
 * Shows a fixed on-screen keyboard whose clicks type into EditingBox. The constructor lays out one
 * rectangle per key in KeyRectMap and records shifted characters in KeyShiftMap. Load then turns
 * each rectangle into a Button and fills KeyButtonMap and ButtonNameKeyMap, so the click and view
 * code only works after Load has run. ShiftOn and CapsLockOn decide the labels that
 * UpdateKeyboardView writes, and a click inserts the key's character at the caret; Shift turns off
 * after one key. A timer clears the clipboard on every tick and focuses EditingBox once, and two
 * delegates report clicks and closing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Collections;
using System.Linq;
using System.IO;
using System.Reflection;

namespace Utilities
{
	public partial class ezKeyboard : Form
	{
		/// <summary>
		/// Invoked from the FormClosed handler when set, so the owner learns the keyboard has gone.
		/// </summary>
		public delegate void ezKeyboardClosingEvent();
		public ezKeyboardClosingEvent ezKeyboardClosingCallback = null;

		/// <summary>
		/// Invoked after each key that edits EditingBox; LOCK and SHIFT clicks, and clicks while
		/// EditingBox is null, do not raise it.
		/// </summary>
		public delegate void ezKeyboardOnClickEvent();
		public ezKeyboardOnClickEvent OnClickCallback = null;

		private System.ComponentModel.IContainer components;
		private Timer AntiCaptureTimer;

		///////////////////////////////////////////////////////////////////////////////
		protected SortedList KeyRectMap = new SortedList();
		/// <summary>
		/// Maps a key to its shifted character. BKSP, LOCK, SHIFT and SPACE have no entry, so every
		/// lookup here must skip them.
		/// </summary>
		protected SortedList KeyShiftMap = new SortedList();
		/// <summary>
		/// Key to Button, filled in Load; it stays empty until the form has loaded.
		/// </summary>
		protected SortedList KeyButtonMap = new SortedList();
		/// <summary>
		/// Button Name ("Button0", "Button1", ...) to key, so the shared click handler can tell
		/// which key was pressed.
		/// </summary>
		protected SortedList ButtonNameKeyMap = new SortedList();
		protected bool ShiftOn = false;
		protected bool CapsLockOn = false;
		/// <summary>
		/// Target text box; while it is null, clicks only toggle Shift and Caps Lock.
		/// </summary>
		public TextBox EditingBox = null;
		///////////////////////////////////////////////////////////////////////////////
		public ezKeyboard()
		{
			InitializeComponent();

			// *******************************************************************
			//Initialize the keyboard map
			Size size;
			// Ordinary keys are 25x22 on a 27-pixel pitch, which leaves a 2-pixel gap, and rows
			// are 24 pixels apart. For example, "1" sits at x=32 and "=" at 5+12*27=329, so BKSP
			// starts at 356 and, at width 54, ends at 410, inside the 414-pixel client width.
			int starting_x = 5;
			int starting_y = 17;

			size = new Size(25, 22);
			Point position = new Point(starting_x, starting_y);
			Rectangle rect = new Rectangle(position, size);
			KeyRectMap["`"] = rect;
			KeyShiftMap["`"] = "~";
			starting_x += 27;
			position = new Point(starting_x, starting_y);
			rect = new Rectangle(position, size);
			KeyRectMap["1"] = rect;
			KeyShiftMap["1"] = "!";
			starting_x += 27;
			position = new Point(starting_x, starting_y);
			rect = new Rectangle(position, size);
			KeyRectMap["2"] = rect;
			KeyShiftMap["2"] = "@";
			starting_x += 27;
			position = new Point(starting_x, starting_y);
			rect = new Rectangle(position, size);
			KeyRectMap["3"] = rect;
			KeyShiftMap["3"] = "#";
			starting_x += 27;
			position = new Point(starting_x, starting_y);
			rect = new Rectangle(position, size);
			KeyRectMap["4"] = rect;
			KeyShiftMap["4"] = "$";
			starting_x += 27;
			position = new Point(starting_x, starting_y);
			rect = new Rectangle(position, size);
			KeyRectMap["5"] = rect;
			KeyShiftMap["5"] = "%";
			starting_x += 27;
			position = new Point(starting_x, starting_y);
			rect = new Rectangle(position, size);
			KeyRectMap["6"] = rect;
			KeyShiftMap["6"] = "^";
			starting_x += 27;
			position = new Point(starting_x, starting_y);
			rect = new Rectangle(position, size);
			KeyRectMap["7"] = rect;
			KeyShiftMap["7"] = "&";
			starting_x += 27;
			position = new Point(starting_x, starting_y);
			rect = new Rectangle(position, size);
			KeyRectMap["8"] = rect;
			KeyShiftMap["8"] = "*";
			starting_x += 27;
			position = new Point(starting_x, starting_y);
			rect = new Rectangle(position, size);
			KeyRectMap["9"] = rect;
			KeyShiftMap["9"] = "(";
			starting_x += 27;
			position = new Point(starting_x, starting_y);
			rect = new Rectangle(position, size);
			KeyRectMap["0"] = rect;
			KeyShiftMap["0"] = ")";
			starting_x += 27;
			position = new Point(starting_x, starting_y);
			rect = new Rectangle(position, size);
			KeyRectMap["-"] = rect;
			KeyShiftMap["-"] = "_";
			starting_x += 27;
			position = new Point(starting_x, starting_y);
			rect = new Rectangle(position, size);
			KeyRectMap["="] = rect;
			KeyShiftMap["="] = "+";
			starting_x += 27;
			position = new Point(starting_x, starting_y);
			size = new Size(54, 22);
			rect = new Rectangle(position, size);
			KeyRectMap["BKSP"] = rect;

			size = new Size(25, 22);
			starting_y += 24;
			// The second row is indented to x=40, so "]" lands at 40+11*27=337 and the wider "\"
			// at 364 also ends at 410.
			starting_x = 40;
			position = new Point(starting_x, starting_y);
			rect = new Rectangle(position, size);
			KeyRectMap["q"] = rect;
			KeyShiftMap["q"] = "Q";
			starting_x += 27;
			position = new Point(starting_x, starting_y);
			rect = new Rectangle(position, size);
			KeyRectMap["w"] = rect;
			KeyShiftMap["w"] = "W";
			starting_x += 27;
			position = new Point(starting_x, starting_y);
			rect = new Rectangle(position, size);
			KeyRectMap["e"] = rect;
			KeyShiftMap["e"] = "E";
			starting_x += 27;
			position = new Point(starting_x, starting_y);
			rect = new Rectangle(position, size);
			KeyRectMap["r"] = rect;
			KeyShiftMap["r"] = "R";
			starting_x += 27;
			position = new Point(starting_x, starting_y);
			rect = new Rectangle(position, size);
			KeyRectMap["t"] = rect;
			KeyShiftMap["t"] = "T";
			starting_x += 27;
			position = new Point(starting_x, starting_y);
			rect = new Rectangle(position, size);
			KeyRectMap["y"] = rect;
			KeyShiftMap["y"] = "Y";
			starting_x += 27;
			position = new Point(starting_x, starting_y);
			rect = new Rectangle(position, size);
			KeyRectMap["u"] = rect;
			KeyShiftMap["u"] = "U";
			starting_x += 27;
			position = new Point(starting_x, starting_y);
			rect = new Rectangle(position, size);
			KeyRectMap["i"] = rect;
			KeyShiftMap["i"] = "I";
			starting_x += 27;
			position = new Point(starting_x, starting_y);
			rect = new Rectangle(position, size);
			KeyRectMap["o"] = rect;
			KeyShiftMap["o"] = "O";
			starting_x += 27;
			position = new Point(starting_x, starting_y);
			rect = new Rectangle(position, size);
			KeyRectMap["p"] = rect;
			KeyShiftMap["p"] = "P";
			starting_x += 27;
			position = new Point(starting_x, starting_y);
			rect = new Rectangle(position, size);
			KeyRectMap["["] = rect;
			KeyShiftMap["["] = "{";
			starting_x += 27;
			position = new Point(starting_x, starting_y);
			rect = new Rectangle(position, size);
			KeyRectMap["]"] = rect;
			KeyShiftMap["]"] = "}";
			starting_x += 27;
			position = new Point(starting_x, starting_y);
			size = new Size(46, 22);
			rect = new Rectangle(position, size);
			KeyRectMap["\\"] = rect;
			KeyShiftMap["\\"] = "|";

			size = new Size(49, 22);
			starting_y += 24;
			starting_x = 5;
			position = new Point(starting_x, starting_y);
			rect = new Rectangle(position, size);
			KeyRectMap["LOCK"] = rect;
			size = new Size(25, 22);
			// Caps Lock spans x=5 to 53, so the letters of this row start one pixel after it at
			// 55.
			starting_x = 55;
			position = new Point(starting_x, starting_y);
			rect = new Rectangle(position, size);
			KeyRectMap["a"] = rect;
			KeyShiftMap["a"] = "A";
			starting_x += 27;
			position = new Point(starting_x, starting_y);
			rect = new Rectangle(position, size);
			KeyRectMap["s"] = rect;
			KeyShiftMap["s"] = "S";
			starting_x += 27;
			position = new Point(starting_x, starting_y);
			rect = new Rectangle(position, size);
			KeyRectMap["d"] = rect;
			KeyShiftMap["d"] = "D";
			starting_x += 27;
			position = new Point(starting_x, starting_y);
			rect = new Rectangle(position, size);
			KeyRectMap["f"] = rect;
			KeyShiftMap["f"] = "F";
			starting_x += 27;
			position = new Point(starting_x, starting_y);
			rect = new Rectangle(position, size);
			KeyRectMap["g"] = rect;
			KeyShiftMap["g"] = "G";
			starting_x += 27;
			position = new Point(starting_x, starting_y);
			rect = new Rectangle(position, size);
			KeyRectMap["h"] = rect;
			KeyShiftMap["h"] = "H";
			starting_x += 27;
			position = new Point(starting_x, starting_y);
			rect = new Rectangle(position, size);
			KeyRectMap["j"] = rect;
			KeyShiftMap["j"] = "J";
			starting_x += 27;
			position = new Point(starting_x, starting_y);
			rect = new Rectangle(position, size);
			KeyRectMap["k"] = rect;
			KeyShiftMap["k"] = "K";
			starting_x += 27;
			position = new Point(starting_x, starting_y);
			rect = new Rectangle(position, size);
			KeyRectMap["l"] = rect;
			KeyShiftMap["l"] = "L";
			starting_x += 27;
			position = new Point(starting_x, starting_y);
			rect = new Rectangle(position, size);
			KeyRectMap[";"] = rect;
			KeyShiftMap[";"] = ":";
			starting_x += 27;
			position = new Point(starting_x, starting_y);
			rect = new Rectangle(position, size);
			KeyRectMap["'"] = rect;
			KeyShiftMap["'"] = "\"";

			size = new Size(59, 22);
			starting_y += 24;
			starting_x = 5;
			position = new Point(starting_x, starting_y);
			rect = new Rectangle(position, size);
			KeyRectMap["SHIFT"] = rect;
			size = new Size(25, 22);
			// Shift spans x=5 to 63, and "z" follows at 65.
			starting_x = 65;
			position = new Point(starting_x, starting_y);
			rect = new Rectangle(position, size);
			KeyRectMap["z"] = rect;
			KeyShiftMap["z"] = "Z";
			starting_x += 27;
			position = new Point(starting_x, starting_y);
			rect = new Rectangle(position, size);
			KeyRectMap["x"] = rect;
			KeyShiftMap["x"] = "X";
			starting_x += 27;
			position = new Point(starting_x, starting_y);
			rect = new Rectangle(position, size);
			KeyRectMap["c"] = rect;
			KeyShiftMap["c"] = "C";
			starting_x += 27;
			position = new Point(starting_x, starting_y);
			rect = new Rectangle(position, size);
			KeyRectMap["v"] = rect;
			KeyShiftMap["v"] = "V";
			starting_x += 27;
			position = new Point(starting_x, starting_y);
			rect = new Rectangle(position, size);
			KeyRectMap["b"] = rect;
			KeyShiftMap["b"] = "B";
			starting_x += 27;
			position = new Point(starting_x, starting_y);
			rect = new Rectangle(position, size);
			KeyRectMap["n"] = rect;
			KeyShiftMap["n"] = "N";
			starting_x += 27;
			position = new Point(starting_x, starting_y);
			rect = new Rectangle(position, size);
			KeyRectMap["m"] = rect;
			KeyShiftMap["m"] = "M";
			starting_x += 27;
			position = new Point(starting_x, starting_y);
			rect = new Rectangle(position, size);
			KeyRectMap[","] = rect;
			KeyShiftMap[","] = "<";
			starting_x += 27;
			position = new Point(starting_x, starting_y);
			rect = new Rectangle(position, size);
			KeyRectMap["."] = rect;
			KeyShiftMap["."] = ">";
			starting_x += 27;
			position = new Point(starting_x, starting_y);
			rect = new Rectangle(position, size);
			KeyRectMap["/"] = rect;
			KeyShiftMap["/"] = "?";

			starting_y += 24;
			// The fifth row is at y=17+4*24=113, so the 160-wide space bar fills x=118 to 277 and
			// ends at y=135, within the 139-pixel client height.
			starting_x = 118;

			size = new Size(160, 22);
			position = new Point(starting_x, starting_y);
			rect = new Rectangle(position, size);
			KeyRectMap["SPACE"] = rect;

		}

		///////////////////////////////////////////////////////////////////////////////
		private void ezKeyboard_Load(object sender, EventArgs e)
		{
			// *******************************************************************
			//Draw the map on the screen
			int i;
			// SortedList enumerates keys in sorted order, not layout order, so the index in each
			// button name follows that sorted order; the Location alone places the button.
			for (i = 0; i < KeyRectMap.Count; ++i)
			{
				Rectangle map = (Rectangle)KeyRectMap.GetByIndex(i);
				Button button = new Button();
				button.Name = "Button" + i;
				button.UseMnemonic = false;
				button.Cursor = Cursors.Hand;
				button.Click += new System.EventHandler(this.KeyboardButton_Click); ;
				button.MouseEnter += new System.EventHandler(this.KeyboardButton_MouseEnter);
				button.MouseLeave += new System.EventHandler(this.KeyboardButton_MouseLeave);

				button.AutoSize = false;
				button.FlatStyle = FlatStyle.Flat;
				button.BackColor = Color.PapayaWhip;
				// The initial label is the raw key text; UpdateKeyboardView below overwrites it
				// for every character key.
				button.Text = (string)KeyRectMap.GetKey(i);
				button.Location = new Point(map.Left, map.Top);
				button.Width = map.Width;
				button.Height = map.Height;
				// Both lookups are registered under the same key string that positions the button,
				// tying name, key and Button together.
				KeyButtonMap[(string)KeyRectMap.GetKey(i)] = button;
				ButtonNameKeyMap[button.Name] = (string)KeyRectMap.GetKey(i);

				this.Controls.Add(button);
			}

			UpdateKeyboardView();

			// The first tick after the 200 ms start delay focuses EditingBox, then drops the
			// interval to 20 ms for the clipboard clearing.
			bInit = true;
			AntiCaptureTimer.Interval = 200;
			AntiCaptureTimer.Start();

		}
		///////////////////////////////////////////////////////////////////////////////
		protected bool bInit = false;
		///////////////////////////////////////////////////////////////////////////////
		private void AntiCaptureTimer_Tick(object sender, EventArgs e)
		{
			// Any exception from this block is swallowed, so a failed Clear or Focus does not stop
			// the timer.
			try
			{
				Clipboard.Clear();

				// Focus is attempted only on the first tick. If EditingBox is still null then,
				// bInit is cleared anyway, no later tick retries, and the interval stays at 200
				// ms.
				if (bInit)
				{
					bInit = false;

					if (EditingBox != null)
					{
						EditingBox.Focus();
						AntiCaptureTimer.Interval = 20;
					}
				}
			}
			catch (Exception)
			{
			}

		}

		///////////////////////////////////////////////////////////////////////////////
		private void KeyboardButton_MouseLeave(Object sender, EventArgs e)
		{
			// Restores the hovered button to its idle colour. LOCK and SHIFT are then recoloured
			// red if active, which also undoes the reset when the button being left is one of
			// them.
			Button button = (Button)sender;
			button.BackColor = Color.PapayaWhip;
			if (CapsLockOn == true)
			{
				button = (Button)(KeyButtonMap["LOCK"]);
				button.BackColor = Color.Red;
			}
			if (ShiftOn == true)
			{
				button = (Button)(KeyButtonMap["SHIFT"]);
				button.BackColor = Color.Red;
			}

		}

		///////////////////////////////////////////////////////////////////////////////
		private void KeyboardButton_MouseEnter(Object sender, EventArgs e)
		{
			Button button = (Button)sender;
			button.BackColor = Color.SpringGreen;
		}

		///////////////////////////////////////////////////////////////////////////////
		private void UpdateKeyboardView()
		{
			Button button = null;
			string key = "";

			// Keys whose shifted form is punctuation; Caps Lock leaves these unchanged and only
			// affects letters.
			string[] SpecialKeys = { "`", "1", "2", "3", "4", "5", "6", "7", "8", "9", "0", "-", "=", "[", "]", "\\", ";", "'", ",", ".", "/" };

			// Four label states are handled in order. Caps plus Shift gives lowercase letters and
			// shifted symbols ("a" shows "a", "1" shows "!"). Caps alone gives uppercase letters
			// and base symbols. Shift alone shifts every key. Neither shows the base keys.
			if (CapsLockOn == true && ShiftOn == true)
			{
				for (int i = 0; i < KeyButtonMap.Count; ++i)
				{
					key = (string)KeyButtonMap.GetKey(i);
					// These four keys keep the fixed labels set in Load and have no KeyShiftMap
					// entry.
					if (key == "SHIFT" || key == "LOCK" || key == "SPACE" || key == "BKSP")
						continue;
					button = (Button)KeyButtonMap[key];

					if (SpecialKeys.Contains(key))
					{
						// The "-" key shows its character only as a bitmap found by resource-name
						// suffix, with its text cleared; if the resource is absent, the button
						// stays blank.
						if (key == "-")
						{
							button.Text = "";
							Stream default_stream = GetResourceStream("underscore.bmp");
							if (default_stream != null)
							{
								// The stream is never closed here. A Bitmap built from a stream
								// needs that stream for its whole lifetime.
								// The image it replaces is disposed, so refreshes do not pile up bitmaps.
								if (button.BackgroundImage != null)
									button.BackgroundImage.Dispose();
								button.BackgroundImage = new Bitmap(default_stream);
								button.BackgroundImageLayout = ImageLayout.None;
							}
						}
						else
						{
							button.Text = (String)KeyShiftMap[key];
						}
					}
					else
						button.Text = key;
				}
				return;
			}

			// With Caps only, letters come from KeyShiftMap and symbols keep their base text.
			if (CapsLockOn == true)
			{
				for (int i = 0; i < KeyButtonMap.Count; ++i)
				{
					key = (string)KeyButtonMap.GetKey(i);
					if (key == "SHIFT" || key == "LOCK" || key == "SPACE" || key == "BKSP")
						continue;
					button = (Button)KeyButtonMap[key];

					if (SpecialKeys.Contains(key))
					{
						if (key == "-")
						{
							button.Text = "";
							Stream default_stream = GetResourceStream("minus.bmp");
							if (default_stream != null)
							{
								if (button.BackgroundImage != null)
									button.BackgroundImage.Dispose();
								button.BackgroundImage = new Bitmap(default_stream);
								button.BackgroundImageLayout = ImageLayout.None;
							}
						}
						else
						{
							button.Text = key;
						}
					}
					else
						button.Text = (String)KeyShiftMap[key];
				}
				return;
			}

			// With Shift only, no SpecialKeys test is needed because every remaining key has a
			// KeyShiftMap entry.
			if (ShiftOn == true)
			{
				for (int i = 0; i < KeyButtonMap.Count; ++i)
				{
					key = (string)KeyButtonMap.GetKey(i);
					if (key == "SHIFT" || key == "LOCK" || key == "SPACE" || key == "BKSP")
						continue;
					button = (Button)KeyButtonMap[key];
					if (key == "-")
					{
						button.Text = "";
						Stream default_stream = GetResourceStream("underscore.bmp");
						if (default_stream != null)
						{
							if (button.BackgroundImage != null)
								button.BackgroundImage.Dispose();
							button.BackgroundImage = new Bitmap(default_stream);
							button.BackgroundImageLayout = ImageLayout.None;
						}
					}
					else
					{
						button.Text = (String)KeyShiftMap[key];
					}
				}
				return;
			}

			// Neither modifier is on, so every character key shows its own key text, and "-" shows
			// the minus bitmap.
			for (int i = 0; i < KeyButtonMap.Count; ++i)
			{
				key = (string)KeyButtonMap.GetKey(i);
				if (key == "SHIFT" || key == "LOCK" || key == "SPACE" || key == "BKSP")
					continue;
				button = (Button)KeyButtonMap[key];
				if (key == "-")
				{
					button.Text = "";
					Stream default_stream = GetResourceStream("minus.bmp");
					if (default_stream != null)
					{
						if (button.BackgroundImage != null)
							button.BackgroundImage.Dispose();
						button.BackgroundImage = new Bitmap(default_stream);
						button.BackgroundImageLayout = ImageLayout.None;
					}
				}
				else
				{
					button.Text = key;
				}
			}

		}
		///////////////////////////////////////////////////////////////////////////////
		private Stream GetResourceStream(string resource)
		{
			// Returns the first manifest resource whose full name ends with the given text, so the
			// bare file name matches whatever prefix the name carries. Returns null when no name
			// matches.
			Assembly a = Assembly.GetExecutingAssembly();

			foreach (string name in a.GetManifestResourceNames())
			{
				if (name.EndsWith(resource))
				{
					return a.GetManifestResourceStream(name);
				}
			}

			return null;
		}

		///////////////////////////////////////////////////////////////////////////////
		private void KeyboardButton_Click(object sender, EventArgs e)
		{
			// The focus is put back on the target box before the edit, so the caret there stays in
			// use after the button click.
			if (EditingBox != null)
				EditingBox.Focus();

			Button button = (Button)sender;
			string key = (string)ButtonNameKeyMap[button.Name];
			// The LOCK and SHIFT toggles return early, before any text change and before the
			// one-shot Shift reset below, so pressing SHIFT leaves it on.
			if (key == "LOCK")
			{
				CapsLockOn = !CapsLockOn;

				if (CapsLockOn == true)
				{
					button.BackColor = Color.Red;
				}
				else
				{
					button.BackColor = Color.PapayaWhip;
				}
				UpdateKeyboardView();
				return;
			}
			if (key == "SHIFT")
			{
				ShiftOn = !ShiftOn;

				if (ShiftOn == true)
				{
					button.BackColor = Color.Red;
				}
				else
				{
					button.BackColor = Color.PapayaWhip;
				}
				UpdateKeyboardView();
				return;
			}

			if (EditingBox != null)
			{
				// Edits happen at the caret only; any selected text is neither replaced nor
				// deleted.
				int pos = EditingBox.SelectionStart;
				if (key == "BKSP")
				{
					// For example, with "abc" and the caret at 2, the character at index 1 is
					// removed, giving "ac" with the caret at 1. At position 0 nothing happens.
					if (pos > 0)
					{
						pos--;
						EditingBox.Text = EditingBox.Text.Remove(pos, 1);
						// Assigning Text moves the caret, so the saved position is written back
						// after each edit.
						EditingBox.SelectionStart = pos;
					}
				}
				else
				{
					if (key == "-")
					{
						// The "-" button has empty text, so its character comes from ShiftOn,
						// matching the bitmap it shows.
						key = ShiftOn ? "_" : "-";
					}
					else
					{
						// Other keys insert their current label, so the typed character always
						// matches what UpdateKeyboardView displayed; SPACE is the only label
						// replaced.
						key = key == "SPACE" ? " " : button.Text;
					}
					EditingBox.Text = EditingBox.Text.Insert(pos, key);
					pos++;
					// The caret advances one place because every inserted key is a single
					// character.
					EditingBox.SelectionStart = pos;
				}

				if (OnClickCallback != null)
				{
					OnClickCallback();
				}

			}

			// Shift is one-shot: any key except SHIFT and LOCK turns it off, even when EditingBox
			// is null, and the labels are refreshed.
			if (ShiftOn == true)
			{
				ShiftOn = false;
				button = (Button)KeyButtonMap["SHIFT"];
				button.BackColor = Color.PapayaWhip;
				UpdateKeyboardView();
			}
		}

		/// <summary>
		/// The closing callback runs after the form has closed, so the owner can drop its reference
		/// to this keyboard.
		/// </summary>
		private void ezKeyboard_FormClosed(object sender, FormClosedEventArgs e)
		{
			if (ezKeyboardClosingCallback != null)
			{
				ezKeyboardClosingCallback();
			}
		}
	}
}
