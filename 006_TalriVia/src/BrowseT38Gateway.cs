/*
 * Dialog that polls Program.browse_voipfax every 500 ms and adds each newly detected gateway to
 * the list. On OK or a double-click it stores the selected gateway's address in
 * selected_ip_address.
 */
using System;
using System.Windows.Forms;

namespace TalriVia
{
	/// <summary>
	/// Lists the VoIP fax gateways found so far by Program.browse_voipfax, adding new ones as they
	/// answer; OK gives the chosen one's address.
	/// </summary>
	internal class BrowseT38Gateway : Form
	{
		public string selected_ip_address;
		ListBox GatewayListBox;
		Timer RefreshTimer;

		public BrowseT38Gateway()
		{
			DIALOG_LAYOUT.init(this, "Browse for T.38 Gateways", 6);
			GatewayListBox = new ListBox();
			GatewayListBox.SetBounds(DIALOG_LAYOUT.margin, DIALOG_LAYOUT.margin, ClientSize.Width - 2 * DIALOG_LAYOUT.margin, 6 * DIALOG_LAYOUT.row_height - 6);
			Controls.Add(GatewayListBox);
			DIALOG_LAYOUT.add_ok_cancel(this).Click += new EventHandler(OKButton_Click);
			GatewayListBox.DoubleClick += new EventHandler(OKButton_Click);

			RefreshTimer = new Timer();
			RefreshTimer.Interval = 500;
			RefreshTimer.Tick += new EventHandler(RefreshTimer_Tick);
			RefreshTimer.Start();
			// The first tick runs at once, so gateways already found appear without waiting half a
			// second.
			RefreshTimer_Tick(null, null);
		}

		private void RefreshTimer_Tick(object sender, EventArgs e)
		{
			if (Program.browse_voipfax == null)
				return;
			foreach (VOIPFAX_DEVICE vd in Program.browse_voipfax.get_detected_devices())
			{
				bool listed = false;
				// Devices are matched by IP address only, and entries are never removed from the
				// list.
				foreach (VOIPFAX_DEVICE in_list in GatewayListBox.Items)
					listed |= (in_list.IPAddress == vd.IPAddress);
				if (!listed)
					GatewayListBox.Items.Add(vd);
			}
		}

		private void OKButton_Click(object sender, EventArgs e)
		{
			VOIPFAX_DEVICE vd = GatewayListBox.SelectedItem as VOIPFAX_DEVICE;
			if (vd == null)
			{
				// With nothing selected, DialogResult.None keeps the dialog open.
				DialogResult = DialogResult.None;
				return;
			}
			selected_ip_address = vd.IPAddress;
			DialogResult = DialogResult.OK;
		}

		protected override void Dispose(bool disposing)
		{
			// The timer is disposed with the form, which ends its ticks.
			if (disposing)
				RefreshTimer.Dispose();
			base.Dispose(disposing);
		}
	}
}
