/*
 * Hosts the engine's setup control in a resizable dialog with OK and Cancel at the bottom right.
 * The caller sets registry_root_name and registry_config_copy after constructing the form and
 * before showing it. The Load handler then passes both to the control, so they have to be assigned
 * before the form loads.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

namespace TalriVia
{
	/// <summary>
	/// The engine's registry editor (CASFaxSetup) over a copy of the configuration; the caller
	/// takes casFaxSetup.RegistryConfig back on OK.
	/// </summary>
	internal class FaxHardwareAdvanced : Form
	{
		public CASFaxSetup casFaxSetup;
		public string registry_root_name;
		public XmlDocument registry_config_copy;

		public FaxHardwareAdvanced(Icon icon)
		{
			Icon = icon;
			Text = "Advanced Fax Settings";
			Font = new Font("Arial", 9F);
			ClientSize = new Size(760, 520);
			StartPosition = FormStartPosition.Manual;
			ShowInTaskbar = false;

			casFaxSetup = new CASFaxSetup();
			// The control fills all but the bottom 44 pixels, which hold the buttons. Anchoring on
			// all four sides lets it grow with the form.
			casFaxSetup.SetBounds(0, 0, ClientSize.Width, ClientSize.Height - 44);
			casFaxSetup.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			Controls.Add(casFaxSetup);

			Button ok = new Button(), cancel = new Button();
			ok.Text = "OK";
			cancel.Text = "Cancel";
			ok.DialogResult = DialogResult.OK;
			cancel.DialogResult = DialogResult.Cancel;
			cancel.SetBounds(ClientSize.Width - 102, ClientSize.Height - 36, 90, 26);
			// The buttons are 90 pixels wide. Cancel's left edge is 102 pixels from the right
			// edge, and OK starts 98 pixels left of Cancel, leaving an 8-pixel gap between them.
			ok.SetBounds(cancel.Left - 98, cancel.Top, 90, 26);
			ok.Anchor = cancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			Controls.Add(ok);
			Controls.Add(cancel);
			CancelButton = cancel;

			Load += new EventHandler(FaxHardwareAdvanced_Load);
		}

		private void FaxHardwareAdvanced_Load(object sender, EventArgs e)
		{
			casFaxSetup.root_reg_key_name = registry_root_name;
			casFaxSetup.RegistryConfig = registry_config_copy;
		}
	}
}
