/*
 * Builds a Port Server backup zip from the live configuration. The dialog collects a path and a
 * comment, and its OK runs export, which can also be called without the dialog. export copies the
 * engine registry and blanks the licence key in that copy. It then adds the program config and
 * each present server file, each with a file-type entry in the zip's table of contents, before
 * flushing.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml;

namespace TalriVia
{
	/// <summary>
	/// Saves the Port Server configuration to a zip (PORT_SERVER_BACKUP): the engine registry
	/// without its licence key, each server's file, the HTTP proxy file, this program's config and
	/// Global.xml, with an optional comment.
	/// </summary>
	internal class PortServerExportDialog : Form
	{
		SetupFaxHardware SFH;
		TextBox FileTextBox, CommentTextBox;

		public PortServerExportDialog(string zipfile, SetupFaxHardware SFH)
		{
			this.SFH = SFH;
			DIALOG_LAYOUT.init(this, "Save Port Server Configuration", 2);
			FileTextBox = DIALOG_LAYOUT.add_row(this, 0, "Save to:", new TextBox());
			CommentTextBox = DIALOG_LAYOUT.add_row(this, 1, "Comment:", new TextBox());
			FileTextBox.Text = zipfile;
			DIALOG_LAYOUT.add_ok_cancel(this).Click += new EventHandler(OKButton_Click);
		}

		public static void export(SetupFaxHardware SFH, string zipfile, string comment)
		{
			DRIVERS_CONFIG.PORT_SERVER_XML ps_xml = SFH.DriversConfig.ps_xml;
			using (PORT_SERVER_BACKUP backup = new PORT_SERVER_BACKUP(zipfile, true))
			{
				if (!String.IsNullOrEmpty(comment))
					backup.Comment = comment;

				XmlDocument registry = new XmlDocument();
				// The registry is reparsed from OuterXml so that clearing the key below changes
				// only this copy, not the configuration still in use.
				registry.LoadXml(SFH.DriversConfig.OuterXml);
				SetupFaxHardware.SetLicenseKey(registry, String.Empty);
				backup.add_xml_doc_and_TOC(registry, "Registry.xml", PORT_SERVER_BACKUP.FILE_TYPE.RootRegistry);
				backup.add_xml_doc_and_TOC(SFH.ProgramConfig, Path.GetFileName(Program.main_xml_cfg_name), PORT_SERVER_BACKUP.FILE_TYPE.AppConfigXml);
				if (ps_xml != null)
				{
					add(backup, ps_xml.cs, PORT_SERVER_BACKUP.FILE_TYPE.ConSrvXml);
					// UpdateDotFaxNetServerNode runs before the Port Server document is added, so
					// whatever it changes in that document is included in the zip.
					if (ps_xml.ps != null)
						ps_xml.ps.UpdateDotFaxNetServerNode();
					add(backup, ps_xml.ps, PORT_SERVER_BACKUP.FILE_TYPE.PortSrvXml);
					add(backup, ps_xml.qs, PORT_SERVER_BACKUP.FILE_TYPE.QueSrvXml);
					add(backup, ps_xml.ds, PORT_SERVER_BACKUP.FILE_TYPE.DbSrvXml);
					add(backup, ps_xml.new_http_proxy, PORT_SERVER_BACKUP.FILE_TYPE.NewHttpProxXml);
				}
				backup.flush();
			}
		}

		static void add(PORT_SERVER_BACKUP backup, DRIVERS_CONFIG.PORT_SERVER_XML.COMMON_SERV srv, PORT_SERVER_BACKUP.FILE_TYPE type)
		{
			// Servers missing from this computer's configuration are left out of the zip, so an
			// import later finds no entry of that type.
			if (srv != null)
				backup.add_xml_doc_and_TOC(srv.xml_doc, Path.GetFileName(srv.xml_filename), type);
		}

		private void OKButton_Click(object sender, EventArgs e)
		{
			try
			{
				export(SFH, FileTextBox.Text, CommentTextBox.Text);
				DialogResult = DialogResult.OK;
			}
			catch (Exception ex)
			{
				FaxExceptionDialog.ShowDialog(ex);
				// None keeps the dialog open after the error, so the path or comment can be
				// corrected and the save tried again.
				DialogResult = DialogResult.None;
			}
		}
	}
}
