/*
 * Holds a set of XML configuration documents tagged with a backup version, plus static helpers
 * that query loader state. Callers pass a loader config file name to check it for a load error, to
 * poll until it reports Loaded, or to build a bracketed text error report. With no file name, the
 * report comes from the global load state in the install directory, which also holds Global.xml.
 */
using System;
using System.IO;
using System.Threading;
using System.Net.NetworkInformation;
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using System.Xml;

namespace TalriVia
{
	public class RELOAD_CONFIGS
	{
		public int original_config_backup_version;
		public XmlDocument registry_xml_doc;
		public XmlDocument global_xml_doc;
		public XmlDocument port_server_cs_xml_doc;
		public XmlDocument port_server_ps_xml_doc;
		public XmlDocument port_server_qs_xml_doc;
		public XmlDocument port_server_ds_xml_doc;
		public XmlDocument port_server_qp_xml_doc;
		public XmlDocument port_server_old_http_proxy_xml_doc;
		public XmlDocument port_server_new_http_proxy_xml_doc;
		public XmlDocument port_server_client_xml_doc;

		public RELOAD_CONFIGS(int original_config_backup_version)
		{
			this.original_config_backup_version = original_config_backup_version;
		}
	}

	public class LDR_UTIL
	{
		static string get_global_xml_dir()
		{
			return Program.get_install_dir();
		}

		/// <summary>
		/// Returns true only for a non-empty name whose load state carries an error node; null or
		/// empty names give false.
		/// </summary>
		public static bool has_load_error(string specific_loader_config_filename)
		{
			if(!String.IsNullOrEmpty(specific_loader_config_filename))
			{
				if(get_specific_loader_error(specific_loader_config_filename) != null)
				{
					return true;
				}
			}
			return false;
		}

		static XmlNode get_specific_loader_error(string loader_config_filename)
		{
			XmlNode load_err = null;

			// An exception during the state query leaves the result null, so callers see it as no
			// error.
			try
			{
				bool is_loaded;
				LOADER_CLIENT.get_load_state(loader_config_filename, out is_loaded, out load_err);
			}
			catch
			{
			}

			return load_err;
		}

		public static void wait_for_load(string specific_loader_config_filename, int max_seconds)
		{
			if(!String.IsNullOrEmpty(specific_loader_config_filename))
			{
				try
				{
					// Checks twice per second, counting down to zero inclusive: max_seconds 5
					// gives up to 11 checks and about 5.5 seconds of sleeping.
					int loops = max_seconds * 2;
					while(loops >= 0)
					{
						bool is_loaded;
						XmlNode load_err;

						if(LOADER_CLIENT.get_load_state(specific_loader_config_filename, out is_loaded, out load_err) == LOADER_SERVER_STATE.Loaded)
						{
							break;
						}

						Thread.Sleep(500);
						// Pumps the Windows Forms message queue so a UI thread stays responsive
						// while waiting.
						Application.DoEvents();

						loops--;
					}
				}
				catch
				{
				}
			}
		}

		public static string get_log_error(string specific_loader_config_filename)
		{
			StringWriter sw = new StringWriter();
			try
			{
				FB_ERROR ferr = null;
				XmlNode load_err = null;

				if(!String.IsNullOrEmpty(specific_loader_config_filename))
				{
					load_err = get_specific_loader_error(specific_loader_config_filename);
				}
				else
				{
					// Without a file name, the global load state supplies either an error node or
					// an FB_ERROR.
					GLOBAL_LOAD_STATE gls = new GLOBAL_LOAD_STATE(get_global_xml_dir());
					ferr = gls.set_state(out load_err);
				}

				// An error node takes priority; the FB_ERROR message is written only when no node
				// was found.
				if(load_err != null)
				{
					append_node_text(load_err, "FileName", sw);
					append_node_text(load_err, "Description", sw);
					append_node_text(load_err, "Version", sw);
					append_node_text(load_err, "State", sw);
					append_node_text(load_err, "Output", sw);
				}
				else if((object)ferr != null)
				{
					sw.WriteLine(ferr.error_message);
				}
			}
			catch(Exception e)
			{
				// The exception text becomes the report instead of propagating to the caller.
				sw.WriteLine(e.ToString());
			}

			return sw.ToString();
		}

		/// <summary>
		/// Writes "[xpath]", then the node's text or "Unknown" when the node is missing, then a
		/// blank line.
		/// </summary>
		static void append_node_text(XmlNode node, string xpath, StringWriter sw)
		{
			node = node.SelectSingleNode(xpath);
			string node_text = node != null ? node.InnerText : "Unknown";

			sw.Write('[');
			sw.Write(xpath);
			sw.WriteLine(']');
			sw.WriteLine(node_text);
			sw.WriteLine();
		}

		public static string get_Global_xml_filename()
		{
			return (Path.Combine(get_global_xml_dir(), "Global.xml"));
		}
	}
}
