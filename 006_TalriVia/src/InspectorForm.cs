/*
 * Builds a plain-text diagnostic report: product, machine, runtime, licence counts, and each fax
 * service with its status and last log error. The report is shown read-only in the dialog. Save
 * writes the report, the configuration, Global.xml and each loader configuration that exists into
 * a new zip through FHS_ZIP. get_report runs once in the constructor and again in save, so the
 * saved copy carries the time of saving rather than the time the dialog opened.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;

namespace TalriVia
{
	/// <summary>
	/// Collects the current configuration and system information for the support department and
	/// packages it into a zip file.
	/// </summary>
	internal class InspectorForm : Form
	{
		SetupFaxHardware SFH;
		TextBox ReportTextBox;

		public InspectorForm(SetupFaxHardware SFH)
		{
			this.SFH = SFH;
			DIALOG_LAYOUT.init(this, "Inspector", 14);
			ReportTextBox = new TextBox();
			ReportTextBox.Multiline = true;
			ReportTextBox.ReadOnly = true;
			ReportTextBox.ScrollBars = ScrollBars.Both;
			ReportTextBox.WordWrap = false;
			ReportTextBox.Font = new Font("Courier New", 9F);
			ReportTextBox.SetBounds(DIALOG_LAYOUT.margin, DIALOG_LAYOUT.margin, ClientSize.Width - 2 * DIALOG_LAYOUT.margin, 14 * DIALOG_LAYOUT.row_height - 6);
			Controls.Add(ReportTextBox);
			// The shared layout's OK button is turned into Save. A DialogResult of None keeps the
			// form open after the click, so the user can save more than once.
			Button save = DIALOG_LAYOUT.add_ok_cancel(this);
			save.Text = "Save...";
			save.DialogResult = DialogResult.None;
			save.Click += new EventHandler(SaveButton_Click);
			((Button)CancelButton).Text = "Close";

			ReportTextBox.Text = get_report();
		}

		public string get_report()
		{
			StringBuilder sb = new StringBuilder();
			sb.AppendLine(Program.get_product_name());
			sb.AppendLine("Date: " + DateTime.Now.ToString());
			sb.AppendLine("Machine: " + Program.get_dns_compatible_machine_name());
			sb.AppendLine("OS: " + Environment.OSVersion.ToString());
			sb.AppendLine("Runtime: " + (FB_PORTABLE.Mono_Runtime ?? ".NET " + Environment.Version.ToString()));
			sb.AppendLine("Setup mode: " + Program.setup_mode.ToString());
			sb.AppendLine("Install dir: " + Program.get_install_dir());
			sb.AppendLine("License valid: " + SFH.IsLicenseValid);
			sb.AppendLine("Licensed IP fax ports: " + SFH.LicensedIPFaxPortCount);
			sb.AppendLine("Licensed hardware ports: " + SFH.LicensedHardwarePortCount);
			sb.AppendLine();
			sb.AppendLine("Fax services:");
			try
			{
				foreach (ACTIVE_SERVICE svc in Program.get_ACTIVE_SERVICE_list())
				{
					string status;
					// Each service is queried inside its own try. A service that can't be opened
					// shows its error message in its own line, and the loop goes on to the next
					// service.
					try
					{
						using (ServiceController sc = new ServiceController(svc.service_name))
							status = sc.Status.ToString();
					}
					catch (Exception e)
					{
						status = "Error: " + e.Message;
					}
					sb.AppendLine("  " + svc.service_name + " (" + svc.loader_cfg_filename + "): " + status);
					string err = LDR_UTIL.get_log_error(svc.loader_cfg_filename);
					// Continuation lines of a multi-line log error get a four-space indent, so
					// they line up under the first line of the error.
					if (err.Length > 0)
						sb.AppendLine("    " + err.Replace("\n", "\n    "));
				}
			}
			catch (Exception e)
			{
				// If the service list itself can't be read, its message ends this section and the
				// rest of the report is still returned.
				sb.AppendLine("  " + e.Message);
			}
			return sb.ToString();
		}

		/// <summary>
		/// The report, the configuration without its licence key, Global.xml and the loader
		/// configurations, in one zip.
		/// </summary>
		public void save(string zip_filename)
		{
			// FileMode.Create makes FHS_ZIP open the archive for writing. Leaving the using block
			// disposes it, which writes out the zip.
			using (FHS_ZIP zip = new FHS_ZIP(zip_filename, FileMode.Create, FileAccess.ReadWrite))
			{
				XmlDocument report = new XmlDocument();
				XmlDoc.AddElement(report.AppendChild(report.CreateElement("Inspector")), "Report", get_report());
				zip.copy_to_zip("Report.xml", report, true);

				XmlDocument cfg = new XmlDocument();
				// The configuration is copied by reparsing its XML, so the licence key can be
				// blanked in the copy without changing SFH.DriversConfig.
				cfg.LoadXml(SFH.DriversConfig.OuterXml);
				SetupFaxHardware.SetLicenseKey(cfg, String.Empty);
				zip.copy_to_zip("Configuration.xml", cfg, true);

				XmlDocument global = new XmlDocument();
				global.Load(LDR_UTIL.get_Global_xml_filename());
				zip.copy_to_zip("Global.xml", global, true);
				foreach (ACTIVE_SERVICE svc in Program.get_ACTIVE_SERVICE_list())
				{
					// Loader configurations that don't exist on disk are skipped. Any other load
					// failure here, such as a missing Global.xml, propagates to SaveButton_Click,
					// which shows it.
					if (!File.Exists(svc.loader_cfg_filename))
						continue;
					XmlDocument ldr = new XmlDocument();
					ldr.Load(svc.loader_cfg_filename);
					zip.copy_to_zip(Path.GetFileName(svc.loader_cfg_filename), ldr, true);
				}
			}
		}

		private void SaveButton_Click(object sender, EventArgs e)
		{
			using (SaveFileDialog sfd = new SaveFileDialog())
			{
				sfd.InitialDirectory = Program.get_backup_dir();
				// The default file name uses hyphens in the time part because colons can't appear
				// in Windows file names.
				sfd.FileName = "Inspector " + DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss") + ".zip";
				sfd.Filter = "Zip files (*.zip)|*.zip";
				if (sfd.ShowDialog(this) != DialogResult.OK)
					return;
				try
				{
					save(sfd.FileName);
				}
				catch (Exception ex)
				{
					FaxExceptionDialog.ShowDialog(ex);
				}
			}
		}
	}
}
