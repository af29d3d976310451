/*
 * Provides a TextBox and a ComboBox that show DefaultText as a placeholder when empty, report Text
 * as empty while it shows, and raise DefaultStateChanged when the placeholder is switched on or
 * off. Their own base.Text writes raise TextChanged, so a busy counter makes OnTextChanged skip
 * those nested calls. The TextBox can strip non-digits; the ComboBox can strip commas, colons and
 * asterisks.
 */
namespace TalriVia
{
	using System;
	using System.Windows.Forms;

	class EmptyDefaultTextBox : TextBox
	{
		private string _DefaultText;
		/// <summary>
		/// Nonzero while the control is changing its own text, so OnTextChanged ignores the nested
		/// notification.
		/// </summary>
		private int busy;
		private bool showing_default;
		private bool _NumbersOnly = true;
		/// <summary>
		/// Set by enable and disable; the next OnTextChanged that runs with busy at zero raises
		/// DefaultStateChanged and clears it.
		/// </summary>
		private bool do_event;
		/// <summary>
		/// Makes the Text setter raise DefaultStateChanged on its first call even if the
		/// placeholder state did not change.
		/// </summary>
		private bool first_event;

		public event EventHandler DefaultStateChanged;

		public string DefaultText
		{
			get { return _DefaultText; }
			set { _DefaultText = value; }
		}

		public bool NumbersOnly
		{
			get { return _NumbersOnly; }
			set { _NumbersOnly = value; }
		}

		public new void Dispose()
		{
			base.Dispose();
		}

		public override string Text
		{
			get
			{
				if (showing_default)
					return String.Empty;
				return base.Text;
			}

			set
			{
				// A blank value such as "  " shows the placeholder instead; a null value throws
				// from Trim.
				if (value.Trim() == String.Empty)
					enable_default_text();
				else
				{
					if (showing_default)
						disable_default_text();

					base.Text = value;
				}

				if (!first_event)
				{
					first_event = true;
					if (DefaultStateChanged != null)
						DefaultStateChanged(this, new EventArgs());
				}
			}
		}

		protected override void OnTextChanged(EventArgs e)
		{
			if (this.busy == 0)
			{
				this.busy++;

				// Example: "12a-3" becomes "123"; Char.IsDigit also accepts non-ASCII decimal
				// digits. The reassignment re-raises TextChanged, but busy is 1, so it is ignored.
				if (_NumbersOnly)
				{	// Filter out only numbers.
					System.Collections.Generic.List<char> list = new System.Collections.Generic.List<char>();
					foreach (char ch in base.Text.ToCharArray())
						if (Char.IsDigit(ch))
							list.Add(ch);
					string rs = new string(list.ToArray());
					if (base.Text != rs)
						base.Text = rs;
				}

				// If filtering emptied the box, e.g. "abc", the placeholder returns.
				if (!showing_default && base.Text.Trim() == String.Empty)
					enable_default_text();

				base.OnTextChanged(e);
				// Decremented before the event here, so a handler that sets Text gets full
				// processing.
				this.busy--;

				if (do_event)
				{
					do_event = false;
					if (DefaultStateChanged != null)
						DefaultStateChanged(this, new EventArgs());
				}
			}
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			// While the placeholder shows, control keys, function keys and navigation keys are
			// swallowed; any other key clears the placeholder first, so the typed character lands
			// in an empty box.
			if (showing_default)
			{
				if (e.KeyValue < 32 || (e.KeyCode >= Keys.F1 && e.KeyCode <= Keys.F24))
				{	// Block non-displayable chars.
					e.SuppressKeyPress = true;
				}
				else
				{
					switch (e.KeyCode)
					{
						// Don't enable default text just to block these keys.
						case Keys.Back:
						case Keys.Tab:
						case Keys.ShiftKey:
						case Keys.ControlKey:
						case Keys.PageUp:
						case Keys.PageDown:
						case Keys.End:
						case Keys.Home:
						case Keys.Left:
						case Keys.Up:
						case Keys.Right:
						case Keys.Down:
						case Keys.Delete:
							e.SuppressKeyPress = true;
							break;

						default:
							disable_default_text();
							break;
					}
				}
			}

			base.OnKeyDown(e);
		}

		// Clear text box for editing.
		// "Default text state changed" event triggers here.
		private void disable_default_text()
		{
			// Called from OnKeyDown, the empty write is skipped by OnTextChanged, so the event
			// fires on the typed character's change.
			this.busy++;
			showing_default = false;
			do_event = true;
			base.Text = String.Empty;
			this.busy--;
		}

		// Output default text.
		// "Default text state changed" event triggers here.
		private void enable_default_text()
		{
			this.busy++;
			// Not restored by disable_default_text.
			this.CharacterCasing = CharacterCasing.Normal;
			showing_default = true;
			do_event = true;
			base.Text = _DefaultText;
			this.busy--;
		}

		protected override void WndProc(ref Message m)
		{
			// When that message arrives while the placeholder shows, the placeholder is cleared
			// first so the incoming text replaces it.
			if (showing_default)
			{	// microsoft.com/technet/community/en-us/win32_api/archive/api0206.mspx?mfr=true
				// (text box forced paste?)
				if (m.Msg == 0x0302)
					disable_default_text();
			}

			base.WndProc(ref m);
		}

		protected override void OnLostFocus(EventArgs e)
		{
			// Leaving a blank box shows the placeholder again.
			if (base.Text.Trim() == String.Empty)
				enable_default_text();

			base.OnLostFocus(e);
		}
	}

	/// <summary>
	/// Uses the same placeholder scheme, but filters punctuation instead of non-digits. Up and Down
	/// are not in its key list, so they clear the placeholder.
	/// </summary>
	class EmptyDefaultComboBox : ComboBox
	{
		private string _DefaultText;
		private int busy;
		private bool showing_default;
		private bool _AllowComma = true;
		private bool _AllowColon = true;
		private bool _AllowSplat = true;
		private bool do_event;
		private bool first_event;

		public event EventHandler DefaultStateChanged;

		public string DefaultText
		{
			get { return _DefaultText; }
			set { _DefaultText = value; }
		}

		public bool AllowComma
		{
			get { return _AllowComma; }
			set { _AllowComma = value; }
		}

		public bool AllowColon
		{
			get { return _AllowColon; }
			set { _AllowColon = value; }
		}

		public bool AllowSplat
		{
			get { return _AllowSplat; }
			set { _AllowSplat = value; }
		}

		public override string Text
		{
			get
			{
				if (showing_default)
					return String.Empty;
				return base.Text;
			}

			set
			{
				if (value.Trim() == String.Empty)
					enable_default_text();
				else
				{
					if (showing_default)
						disable_default_text();

					base.Text = value;
				}

				if (!first_event)
				{
					first_event = true;
					if (DefaultStateChanged != null)
						DefaultStateChanged(this, new EventArgs());
				}
			}
		}

		private void remove_char_from_base_Text(string char_str)
		{
			// Replace removes every occurrence, e.g. "1,2,3" becomes "123".
			if (base.Text.Contains(char_str))
				base.Text = base.Text.Replace(char_str, String.Empty);
		}

		protected override void OnTextChanged(EventArgs e)
		{
			if (this.busy == 0)
			{
				this.busy++;

				if (!_AllowComma)
					remove_char_from_base_Text(",");

				if (!_AllowColon)
					remove_char_from_base_Text(":");

				if (!_AllowSplat)
					remove_char_from_base_Text("*");

				if (!showing_default && base.Text.Trim() == String.Empty)
					enable_default_text();

				base.OnTextChanged(e);

				// Raised before busy is decremented, so Text changes made by a handler skip
				// filtering.
				if (do_event)
				{
					do_event = false;
					if (DefaultStateChanged != null)
						DefaultStateChanged(this, new EventArgs());
				}

				this.busy--;
			}
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			// Filters are checked before the placeholder logic, so a blocked key never clears the
			// placeholder; the semicolon key is blocked shifted or not.
			if (!_AllowSplat && ((e.KeyCode == (Keys.D8 | Keys.Shift)) || (e.KeyCode == Keys.Multiply)))
			{
				e.SuppressKeyPress = true;
			}
			else if (!_AllowComma && e.KeyCode == Keys.Oemcomma)
			{
				e.SuppressKeyPress = true;
			}
			else if (!_AllowColon && e.KeyCode == Keys.OemSemicolon)
			{
				e.SuppressKeyPress = true;
			}
			else if (showing_default)
			{
				if (e.KeyValue < 32 || (e.KeyCode >= Keys.F1 && e.KeyCode <= Keys.F24))
				{	// Block non-displayable chars.
					e.SuppressKeyPress = true;
				}
				else
				{
					switch (e.KeyCode)
					{
						// Don't enable default text just to block these keys.
						case Keys.Back:
						case Keys.Tab:
						case Keys.ShiftKey:
						case Keys.ControlKey:
						case Keys.PageUp:
						case Keys.PageDown:
						case Keys.End:
						case Keys.Home:
						case Keys.Left:
						case Keys.Right:
						case Keys.Delete:
							e.SuppressKeyPress = true;
							break;

						default:
							disable_default_text();
							break;
					}
				}
			}

			base.OnKeyDown(e);
		}

		// Clear text box for editing.
		// "Default text state changed" event triggers here
		private void disable_default_text()
		{
			this.busy++;
			showing_default = false;
			do_event = true;
			base.Text = String.Empty;
			this.busy--;
		}

		// Output default text.
		// "Default text state changed" event triggers here
		private void enable_default_text()
		{
			this.busy++;
			showing_default = true;
			do_event = true;
			base.Text = _DefaultText;
			this.busy--;
		}

		protected override void WndProc(ref Message m)
		{
			if (showing_default)
			{	// microsoft.com/technet/community/en-us/win32_api/archive/api0206.mspx?mfr=true
				// (text box forced paste?)
				if (m.Msg == 0x0302)
					disable_default_text();
			}

			base.WndProc(ref m);
		}

		protected override void OnLostFocus(EventArgs e)
		{
			if (base.Text.Trim() == String.Empty)
				enable_default_text();

			base.OnLostFocus(e);
		}
	}
}
