using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;

namespace TalriVia
{
	/// <summary>
	/// Example host of the HTTP service's configuration editors: reads the HttpService section of a
	/// loader config into HTTP_SERVER_CONFIG, shows HTTP_SERVER_CTRL (server settings) and
	/// FB_WEB_SITE_CTRL (the site's web apps) on it, and Save writes the edited section back.
	/// Usage: HttpServerConfigEditor.exe [loader config]; without one, 017_TalriVia.xml beside it.
	/// </summary>
	public class HTTP_SERVER_CONFIG_EDITOR
	{
		[STAThread]
		public static void Main(string[] args)
		{
			string cfg_filename = args.Length > 0 ? Path.GetFullPath(args[0]) : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "017_TalriVia.xml");
			XmlDocument cfg_xml_doc = new XmlDocument();
			cfg_xml_doc.Load(cfg_filename);
			XmlNode http_svc_cfg_node = cfg_xml_doc.DocumentElement.SelectSingleNode("HttpService");
			HTTP_SERVER_CONFIG config = HTTP_SERVER_CONFIG.read_http_server_config(http_svc_cfg_node);
			// the reader makes up a missing header value from the server name; only the file's own is written back
			XmlNode server_hdr_value_node = http_svc_cfg_node.SelectSingleNode("server_hdr_value");
			string server_hdr_value = server_hdr_value_node == null ? string.Empty : server_hdr_value_node.InnerText;

			HTTP_SERVER_CTRL server_ctrl = new HTTP_SERVER_CTRL();
			FB_WEB_SITE_CTRL web_site_ctrl = new FB_WEB_SITE_CTRL();
			Button save_button = new Button();
			server_ctrl.Dock = DockStyle.Top;
			web_site_ctrl.Dock = DockStyle.Fill;
			save_button.Dock = DockStyle.Bottom;
			save_button.Text = "Save";

			Form form = new Form();
			form.Text = "HttpService - " + cfg_filename;
			form.ClientSize = new Size(server_ctrl.Width, server_ctrl.Height + web_site_ctrl.Height + save_button.Height);
			form.Controls.Add(web_site_ctrl);
			form.Controls.Add(server_ctrl);
			form.Controls.Add(save_button);

			server_ctrl.set_ui(config);
			web_site_ctrl.set_ui(config.web_site);

			save_button.Click += delegate
			{
				try
				{
					// get_ui does not check its numbers; a bad one is reported and nothing is written
					server_ctrl.get_ui(config);
					web_site_ctrl.get_ui(config.web_site);
					config.server_hdr_value = server_hdr_value;

					StringWriter sw = new StringWriter();
					using (XmlTextWriter xw = new XmlTextWriter(sw))
						FB_XML_SERIALIZER.serialize_to_xml(config, xw);
					XmlDocument serialized = new XmlDocument();
					serialized.LoadXml(sw.ToString());
					http_svc_cfg_node.RemoveAll();
					foreach (XmlNode child in serialized.DocumentElement.ChildNodes)
						http_svc_cfg_node.AppendChild(cfg_xml_doc.ImportNode(child, true));
					// an XmlWriter keeps empty elements such as <ProductId></ProductId> empty
					XmlWriterSettings settings = new XmlWriterSettings();
					settings.Indent = true;
					using (XmlWriter cfg_writer = XmlWriter.Create(cfg_filename, settings))
						cfg_xml_doc.Save(cfg_writer);
					form.Text = "HttpService - " + cfg_filename + " (saved)";
				}
				catch (Exception e)
				{
					MessageBox.Show(e.Message, "HttpService");
				}
			};

			Application.Run(form);
		}
	}
}
