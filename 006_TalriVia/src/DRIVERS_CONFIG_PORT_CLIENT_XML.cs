/*
 * Reads and edits the IPFS/Client section of a port client config, taken from a caller's document,
 * a restored copy or the first file the global configuration lists. The constructor makes sure a
 * PW2 value exists, and save writes back only when the document came from that file.
 */
using System;
using System.Text;
using System.Xml;
using System.Web;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.ServiceProcess;

namespace TalriVia
{
	internal partial class DRIVERS_CONFIG : System.Xml.XmlDocument
	{
		internal class PORT_CLIENT_XML
		{
			public XmlDocument	xml_doc;
			public XmlNode		client_node;
			public string		xml_filename;

			/// <summary>
			/// With a caller document xml_filename stays null, so save does nothing; a restored
			/// document in rc is used in preference to either source.
			/// </summary>
			public PORT_CLIENT_XML(RELOAD_CONFIGS rc, XmlDocument xml_doc_if_q_processor_fax_client)
			{
				// Q Processor FAX Client directly creates PORT_CLIENT_XML()...
				if(xml_doc_if_q_processor_fax_client != null)
					xml_filename = null;
				else
				{
					GLOBAL_XML_CFG	doc = new GLOBAL_XML_CFG();
					FB_ERROR error;
					if((error = doc.read_global_cfg(LDR_UTIL.get_Global_xml_filename())) != null)
						FB_EXCEPTION.throw_fb_exception(error);
					xml_filename = doc.all_cfg_file_names[0];
				}

				if(rc == null || rc.port_server_client_xml_doc == null)
				{
					if(xml_doc_if_q_processor_fax_client != null)
						xml_doc = xml_doc_if_q_processor_fax_client;
					else
					{
						xml_doc = new XmlDocument();
						xml_doc.Load(xml_filename);
					}
				}
				else
					xml_doc = rc.port_server_client_xml_doc;

				client_node = xml_doc.DocumentElement.SelectSingleNode("IPFS/Client");
				string pw2_str = password2;
				if(string.IsNullOrEmpty(pw2_str))
				{
					pw2_str = string.Empty;
					using(RNGCryptoServiceProvider Ran = new RNGCryptoServiceProvider())
					{
						byte[] rnd_bytes = new byte[4];
						for(int i = 0; i < 8; i++)
						{
							Ran.GetBytes(rnd_bytes);
							// Eight characters, each from r in 0 to 34: 0 to 25 give a to z, and
							// 26 to 34 add 23 to give code points 49 to 57, the digits 1 to 9.
							int r = (int)(BitConverter.ToUInt32(rnd_bytes, 0) % 35);
							pw2_str += char.ConvertFromUtf32(r + (r < 26 ? (int)'a' : 23));
						}
					}
					// Stored through Program.pw2 with true, the same conversion the getter applies
					// to a legacy Password value.
					password2 = Program.pw2(pw2_str, true);
				}
			}

			public void save()
			{
				if(xml_filename != null)
					xml_doc.Save(xml_filename);
			}

			public string login_url
			{
				get
				{
					return XmlDoc.GetElementText(client_node, "LoginUrl");
				}
				set
				{
					XmlDoc.SetElementText(client_node, "LoginUrl", value);
				}
			}
			public string account
			{
				get
				{
					return XmlDoc.GetElementText(client_node, "Account");
				}
				set
				{
					XmlDoc.SetElementText(client_node, "Account", value);
				}
			}
			public string license_key
			{
				get
				{
					// ProductKey wins over the older LicenseKey; the setter removes LicenseKey so
					// only ProductKey remains.
					string prod_key = XmlDoc.GetElementText(client_node, "ProductKey");
					if(prod_key == null)
						prod_key = XmlDoc.GetElementText(client_node, "LicenseKey");
					return prod_key;
				}
				set
				{
					// Remove any old "LicenseKey" node name...
					XmlNode old_node = client_node.SelectSingleNode("LicenseKey");
					if(old_node != null)
						client_node.RemoveChild(old_node);

					XmlDoc.SetElementText(client_node, "ProductKey", value);
				}
			}
			public bool intranet_login
			{
				get
				{
					return Program.parse_bool_str(XmlDoc.GetElementText(client_node, "IntranetLogin"), false);
				}
				set
				{
					// Written as True or False through bool.ToString.
					XmlDoc.SetElementText(client_node, "IntranetLogin", value.ToString());
				}
			}
			public string password2
			{
				get
				{
					string pw = XmlDoc.GetElementText(client_node, "PW2");
					if(pw == null)
					{
						pw = XmlDoc.GetElementText(client_node, "Password");
						if(pw != null)
							pw = Program.pw2(pw, true);
						else
							pw = string.Empty;
					}
					return pw;
				}
				set
				{
					// [migrate] to new PW2 from old clear-text Password...
					XmlNode node;
					// A legacy Password element is replaced in place by PW2, so the two never sit
					// side by side.
					if((node = client_node.SelectSingleNode("Password")) != null)
					{
						XmlNode new_node = client_node.OwnerDocument.CreateElement("PW2");
						new_node.InnerText = value;
						client_node.ReplaceChild(new_node, node);
					}
					else
						XmlDoc.SetElementText(client_node, "PW2", value);
				}
			}
		}	// --- class DRIVERS_CONFIG::PORT_CLIENT_XML
	}	// --- class DRIVERS_CONFIG : XmlDocument
}	// --- namespace TalriVia
