/*
 * Dialog that shows the VoIP fax server settings as indented xml in an editable box. On OK it
 * reads the edited text back into the caller's settings object.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;

namespace TalriVia
{
	/// <summary>
	/// Every setting of the VoIP fax server as its xml; OK reads the edited xml back into the
	/// configuration.
	/// </summary>
	internal class DOTFAX_SERVER_SETUP_FORM : Form
	{
		DOTFAX_COMMUNICATOR_SETTINGS config;
		TextBox XmlTextBox;

		public DOTFAX_SERVER_SETUP_FORM(DOTFAX_COMMUNICATOR_SETTINGS config)
		{
			this.config = config;
			DIALOG_LAYOUT.init(this, "VoIP Fax Server", 12);
			XmlTextBox = new TextBox();
			XmlTextBox.Multiline = true;
			XmlTextBox.ScrollBars = ScrollBars.Both;
			XmlTextBox.WordWrap = false;
			XmlTextBox.Font = new Font("Courier New", 9F);
			XmlTextBox.SetBounds(DIALOG_LAYOUT.margin, DIALOG_LAYOUT.margin, ClientSize.Width - 2 * DIALOG_LAYOUT.margin, 12 * DIALOG_LAYOUT.row_height - 6);
			Controls.Add(XmlTextBox);
			DIALOG_LAYOUT.add_ok_cancel(this).Click += new EventHandler(OKButton_Click);

			// Program.serialize_DOTFAX_NET_SERVER_CONFIG builds the xml, and the writer is closed
			// before the text is taken from the StringWriter.
			StringWriter sw = new StringWriter();
			using (XmlTextWriter xw = new XmlTextWriter(sw))
			{
				xw.Formatting = Formatting.Indented;
				Program.serialize_DOTFAX_NET_SERVER_CONFIG(config).WriteTo(xw);
			}
			XmlTextBox.Text = sw.ToString();
		}

		private void OKButton_Click(object sender, EventArgs e)
		{
			try
			{
				XmlDocument doc = new XmlDocument();
				doc.LoadXml(XmlTextBox.Text);
				// Reading into a fresh object first means a parse or read error leaves config
				// untouched. Only then is every public field copied across, so the caller's own
				// object holds the edits.
				DOTFAX_COMMUNICATOR_SETTINGS edited = new DOTFAX_COMMUNICATOR_SETTINGS();
				FB_XML_DESERIALIZER.deserialize_from_xml(edited, new XmlNodeReader(doc.DocumentElement));
				foreach (FieldInfo field in typeof(DOTFAX_COMMUNICATOR_SETTINGS).GetFields())
					field.SetValue(config, field.GetValue(edited));
				DialogResult = DialogResult.OK;
			}
			catch (Exception ex)
			{
				MessageBox.Show(this, ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				// DialogResult.None keeps the dialog open after the warning so the xml can be
				// corrected.
				DialogResult = DialogResult.None;
			}
		}
	}
}
