/*
 * Lets the user pick a saved configuration and turns it into something the caller can restore.
 * Browsing shows the comment stored in a zip. OK either hands back an .xml path, unread, in
 * xml_registry_to_import, or reads each file type out of a zip into rc through read_backup. In the
 * zip case it also puts this computer's licence key into the restored registry, since export
 * stores that key blank.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml;

namespace TalriVia
{
	/// <summary>
	/// Picks a saved configuration to restore: a Port Server zip is read into rc (every file it
	/// holds, with its backup version), an xml file is handed back in xml_registry_to_import.
	/// </summary>
	internal class PortServerImportDialog : Form
	{
		SetupFaxHardware SFH;
		TextBox FileTextBox;
		Label CommentLabel;
		public string xml_registry_to_import;
		public RELOAD_CONFIGS rc;

		public PortServerImportDialog(SetupFaxHardware SFH)
		{
			this.SFH = SFH;
			DIALOG_LAYOUT.init(this, "Restore Saved Configuration", 2);
			FileTextBox = DIALOG_LAYOUT.add_row(this, 0, "Restore from:", new TextBox());
			// Shrinks the box by 36 pixels to make room for the 30-pixel browse button and the
			// 6-pixel gap placed to its right.
			FileTextBox.Width -= 36;
			Button browse = new Button();
			browse.Text = "...";
			browse.SetBounds(FileTextBox.Right + 6, FileTextBox.Top, 30, 23);
			browse.Click += new EventHandler(BrowseButton_Click);
			Controls.Add(browse);
			CommentLabel = DIALOG_LAYOUT.add_row(this, 1, null, new Label());
			DIALOG_LAYOUT.add_ok_cancel(this).Click += new EventHandler(OKButton_Click);
		}

		private void BrowseButton_Click(object sender, EventArgs e)
		{
			using (OpenFileDialog ofd = new OpenFileDialog())
			{
				ofd.InitialDirectory = Program.get_backup_dir();
				ofd.Filter = "Saved configurations (*.zip;*.xml)|*.zip;*.xml";
				if (ofd.ShowDialog(this) == DialogResult.OK)
				{
					FileTextBox.Text = ofd.FileName;
					if (Path.GetExtension(ofd.FileName).ToLowerInvariant() == ".zip")
					{
						using (PORT_SERVER_BACKUP backup = new PORT_SERVER_BACKUP(ofd.FileName, false))
							if (backup.get_contents())
								CommentLabel.Text = backup.Comment;
					}
				}
			}
		}

		/// <summary>
		/// Reads a Port Server zip into a RELOAD_CONFIGS; null if it is not a saved configuration.
		/// </summary>
		public static RELOAD_CONFIGS read_backup(string zipfile)
		{
			using (PORT_SERVER_BACKUP backup = new PORT_SERVER_BACKUP(zipfile, false))
			{
				// A false result from get_contents makes the whole read return null, so callers
				// test for null before using the result.
				if (!backup.get_contents())
					return null;
				RELOAD_CONFIGS rc = new RELOAD_CONFIGS(backup.BackupVersion);
				rc.registry_xml_doc = get(backup, PORT_SERVER_BACKUP.FILE_TYPE.RootRegistry);
				rc.global_xml_doc = get(backup, PORT_SERVER_BACKUP.FILE_TYPE.GlobalXml);
				rc.port_server_cs_xml_doc = get(backup, PORT_SERVER_BACKUP.FILE_TYPE.ConSrvXml);
				rc.port_server_ps_xml_doc = get(backup, PORT_SERVER_BACKUP.FILE_TYPE.PortSrvXml);
				rc.port_server_qs_xml_doc = get(backup, PORT_SERVER_BACKUP.FILE_TYPE.QueSrvXml);
				rc.port_server_ds_xml_doc = get(backup, PORT_SERVER_BACKUP.FILE_TYPE.DbSrvXml);
				rc.port_server_old_http_proxy_xml_doc = get(backup, PORT_SERVER_BACKUP.FILE_TYPE.HttpProxXml);
				rc.port_server_new_http_proxy_xml_doc = get(backup, PORT_SERVER_BACKUP.FILE_TYPE.NewHttpProxXml);
				return rc;
			}
		}

		static XmlDocument get(PORT_SERVER_BACKUP backup, PORT_SERVER_BACKUP.FILE_TYPE type)
		{
			// A type with no entry in the table of contents yields null, so each rc field is null
			// for a server that was not in the saved configuration.
			string name = backup.get_file_name(type);
			return (name == null) ? null : backup.get_file_content(name);
		}

		private void OKButton_Click(object sender, EventArgs e)
		{
			string file = FileTextBox.Text;
			if (!File.Exists(file))
			{
				MessageBox.Show(this, "Choose a saved configuration file.", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				DialogResult = DialogResult.None;
				return;
			}
			// An .xml pick is not read here; the caller loads the registry from the returned path.
			if (Path.GetExtension(file).ToLowerInvariant() == ".xml")
			{
				xml_registry_to_import = file;
				DialogResult = DialogResult.OK;
				return;
			}
			try
			{
				// rc is assigned before the null test, so after a failed read it holds null.
				if ((rc = read_backup(file)) == null)
					return;
				if (rc.registry_xml_doc != null)
					SetupFaxHardware.SetLicenseKey(rc.registry_xml_doc, SFH.LicenseKey);
				DialogResult = DialogResult.OK;
			}
			catch (Exception ex)
			{
				FaxExceptionDialog.ShowDialog(ex);
				DialogResult = DialogResult.None;
			}
		}
	}
}
