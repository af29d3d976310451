using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace TalriVia
{
	/// <summary>
	/// Licensing page: the current licence key and what it allows, and the way to enter a new key.
	/// Entering the page reports whether the key is valid, which decides the other pages shown.
	/// </summary>
	public class SetupLicenseControl : SETUP_USER_CONTROL
	{
		SetupFaxHardware SFH;
		Label LABEL_LICENSE_KEY, LICENSE_STATUS;
		MaskedTextBox LICENSE_KEY;
		Button BUTTON_UPDATE_LICENSE;

		public SetupLicenseControl()
		{
			LABEL_LICENSE_KEY = new Label();
			LABEL_LICENSE_KEY.Text = "License key";
			LABEL_LICENSE_KEY.AutoSize = true;
			LABEL_LICENSE_KEY.Location = new Point(34, 28);

			LICENSE_KEY = new MaskedTextBox();
			LICENSE_KEY.Font = new Font("Courier New", 9F);
			LICENSE_KEY.Mask = ">AAAAAA-AAAAAA->&&&&&&-&&&&&&";
			LICENSE_KEY.ReadOnly = true;
			LICENSE_KEY.Location = new Point(37, 49);
			set_license_key_tb_width(LICENSE_KEY);

			LICENSE_STATUS = new Label();
			LICENSE_STATUS.AutoSize = false;
			LICENSE_STATUS.SetBounds(37, 84, 600, 60);

			BUTTON_UPDATE_LICENSE = new Button();
			BUTTON_UPDATE_LICENSE.Text = "Update License...";
			BUTTON_UPDATE_LICENSE.SetBounds(37, 150, 150, 28);
			BUTTON_UPDATE_LICENSE.Click += new EventHandler(BUTTON_UPDATE_LICENSE_Click);

			Controls.Add(LABEL_LICENSE_KEY);
			Controls.Add(LICENSE_KEY);
			Controls.Add(LICENSE_STATUS);
			Controls.Add(BUTTON_UPDATE_LICENSE);
		}

		/// <summary>
		/// Sizes a licence key box to its mask, so the whole key shows in the box's font.
		/// </summary>
		public static void set_license_key_tb_width(MaskedTextBox tb)
		{
			tb.Width = TextRenderer.MeasureText(new string('W', tb.Mask.Replace(">", string.Empty).Replace("<", string.Empty).Length), tb.Font).Width + 16;
		}

		public override void control_enter(object sender, EventArgs e)
		{
			SFH = (SetupFaxHardware)Tag;
			show_license();
		}

		void show_license()
		{
			LICENSE_KEY.Text = SFH.LicenseKey;
			bool valid = SFH.IsLicenseValid;
			if (!valid)
			{
				LICENSE_STATUS.Text = (SFH.LicenseKey.Length == 0) ? "No license key is installed." : "The license key is not valid.";
			}
			else
			{
				StringBuilder sb = new StringBuilder("Licensed for:");
				sb.AppendFormat("\r\n{0} IP fax port(s)", SFH.LicensedIPFaxPortCount);
				sb.AppendFormat("\r\n{0} fax hardware port(s)", SFH.LicensedHardwarePortCount);
				LICENSE_STATUS.Text = sb.ToString();
			}
			SFH.set_next_enabled(valid);
		}

		private void BUTTON_UPDATE_LICENSE_Click(object sender, EventArgs e)
		{
			using (UpdateLicense ul = new UpdateLicense(SFH))
			{
				if (ul.ShowDialog(this) == DialogResult.OK)
					show_license();
			}
		}
	}
}
