using System;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using System.IO;
using System.Xml;
using System.Web;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Diagnostics;
using System.ServiceProcess;
using System.Collections.Specialized;

namespace TalriVia
{
	internal partial class DRIVERS_CONFIG : XmlDocument
	{
		public string READ_CONFIG_SETTINGS_cmd_xml;
		public string WRITE_CONFIG_SETTINGS_cmd_xml;
		/// <summary>
		/// Set only in PortServer setup mode, and left null if its construction throws; pc_xml is
		/// likewise set only for NetworkSDK modes and stays null on failure.
		/// </summary>
		public	PORT_SERVER_XML	 ps_xml;
		public	PORT_CLIENT_XML	 pc_xml;
		internal DRIVERS_CONFIG(RELOAD_CONFIGS rc)
		{
			// Text appended after the command names in both get_TAGLIST calls below; only the
			// PortServer branch makes it non-empty, so only then do both commands carry the
			// SvcChk="0" text.
			string svc_chk_ps_str = string.Empty;
			// PortServer is matched by equality, so a mode value that combines it with other flags
			// takes the else branch; NetworkSDK below is tested as a single bit.
			if(Program.setup_mode == SETUP_MODE.PortServer)
			{
				svc_chk_ps_str = " SvcChk=\"0\"";

				try
				{
					ps_xml = new PORT_SERVER_XML(this, rc);
				}
				catch(Exception e)
				{
					// The failure is shown to the user and not rethrown, so construction goes on
					// with ps_xml null.
					FaxExceptionDialog.ShowDialog(e);
				}
			}
			else
			{
				svc_chk_ps_str = string.Empty;

				if((Program.setup_mode & SETUP_MODE.NetworkSDK) != 0)
				{
					try
					{
						// A null second argument makes PORT_CLIENT_XML find and load its file
						// through the global configuration.
						pc_xml = new PORT_CLIENT_XML(rc, null);
					}
					catch(Exception e)
					{
						FaxExceptionDialog.ShowDialog(e);
					}
				}
			}

			READ_CONFIG_SETTINGS_cmd_xml  = SetupFaxHardware.get_TAGLIST("READ_CONFIG_SETTINGS"  + svc_chk_ps_str);
			WRITE_CONFIG_SETTINGS_cmd_xml = SetupFaxHardware.get_TAGLIST("WRITE_CONFIG_SETTINGS" + svc_chk_ps_str);
		}

		/// <summary>
		/// Database types that set_db_cfg writes into a Connection Server file; nodes of any other
		/// type are removed from that file. The two queue databases are the only types left out.
		/// </summary>
		internal static readonly PORT_SERVER_DB_TYPE[] allowed_CS_db_types = new PORT_SERVER_DB_TYPE[]
		{
			PORT_SERVER_DB_TYPE.AccountsDb,
			PORT_SERVER_DB_TYPE.RcvRoutingDb,
			PORT_SERVER_DB_TYPE.SndRoutingDb,
			PORT_SERVER_DB_TYPE.ServersDb,
			PORT_SERVER_DB_TYPE.ServerAlertsDb,
			PORT_SERVER_DB_TYPE.ClientLogsDb,
			PORT_SERVER_DB_TYPE.BillingDb,
			PORT_SERVER_DB_TYPE.CalledNumbersDb
		};

		/// <summary>
		/// Port Server subset: servers, alerts, billing and called numbers only.
		/// </summary>
		internal static readonly PORT_SERVER_DB_TYPE[] allowed_PS_db_types = new PORT_SERVER_DB_TYPE[]
		{
			PORT_SERVER_DB_TYPE.ServersDb,
			PORT_SERVER_DB_TYPE.ServerAlertsDb,
			PORT_SERVER_DB_TYPE.BillingDb,
			PORT_SERVER_DB_TYPE.CalledNumbersDb
		};

		/// <summary>
		/// Queue Server subset; QS and DS are the only lists that include the two queue databases.
		/// </summary>
		internal static readonly PORT_SERVER_DB_TYPE[] allowed_QS_db_types = new PORT_SERVER_DB_TYPE[]
		{
			PORT_SERVER_DB_TYPE.ServersDb,
			PORT_SERVER_DB_TYPE.ServerAlertsDb,
			PORT_SERVER_DB_TYPE.BillingDb,
			PORT_SERVER_DB_TYPE.QueueSndDb,
			PORT_SERVER_DB_TYPE.QueueRcvDb
		};

		/// <summary>
		/// Lists every PORT_SERVER_DB_TYPE member, so set_db_cfg never strips a type from a
		/// Database Server file.
		/// </summary>
		internal static readonly PORT_SERVER_DB_TYPE[] allowed_DS_db_types = new PORT_SERVER_DB_TYPE[]
		{
			PORT_SERVER_DB_TYPE.ServersDb,
			PORT_SERVER_DB_TYPE.ServerAlertsDb,
			PORT_SERVER_DB_TYPE.AccountsDb,
			PORT_SERVER_DB_TYPE.RcvRoutingDb,
			PORT_SERVER_DB_TYPE.SndRoutingDb,
			PORT_SERVER_DB_TYPE.ClientLogsDb,
			PORT_SERVER_DB_TYPE.BillingDb,
			PORT_SERVER_DB_TYPE.CalledNumbersDb,
			PORT_SERVER_DB_TYPE.QueueSndDb,
			PORT_SERVER_DB_TYPE.QueueRcvDb
		};

		/// <summary>
		/// Holds one wrapper per server config file found in the global configuration, plus the
		/// HTTP proxy wrapper. A field stays null when no file of that kind is found.
		/// </summary>
		internal class PORT_SERVER_XML
		{
			public GLOBAL_XML	global_xml;
			public CON_SERV		cs;
			public PORT_SERV	ps;
			public QUEUE_SERV	qs;
			public DATABASE_SERV ds;
			public NEW_HTTP_PROXY new_http_proxy;

			/// <summary>
			/// Builds with no DRIVERS_CONFIG and no restored configs, which also skips the old
			/// proxy migration at the end of the main constructor.
			/// </summary>
			public PORT_SERVER_XML()
				: this(null, null)
			{
			}
			/// <summary>
			/// rc, when given, carries restored documents that each wrapper uses in place of the
			/// file just read from disk.
			/// </summary>
			public PORT_SERVER_XML(DRIVERS_CONFIG drivers_cfg, RELOAD_CONFIGS rc)
			{
				global_xml = new GLOBAL_XML(LDR_UTIL.get_Global_xml_filename());
				// Each File entry's text is the full path of one server config file; every listed
				// file is loaded, including ones marked disabled.
				foreach(XmlNode File_node_in_global_xml in global_xml.DocumentElement.SelectNodes("ConfigurationFiles/File"))
				{
					XmlDocument xdoc = new XmlDocument();
					xdoc.Load(File_node_in_global_xml.InnerText);

					// A file without IPFS/Server is not a server config; the only other kind
					// recognised has an HttpProxyServer child, and anything else is skipped.
					XmlNode server_node = xdoc.DocumentElement.SelectSingleNode("IPFS/Server");
					if(server_node == null)
					{
						if(xdoc.DocumentElement.SelectSingleNode("HttpProxyServer") != null)
						{
							new_http_proxy = new NEW_HTTP_PROXY(rc, xdoc, File_node_in_global_xml);
						}
						continue;
					}

					// The Load flags are tested before the section checks, so a file with
					// LoadConnectionServer set is treated only as a Connection Server even if
					// other sections exist. A flag set without its matching section leaves the
					// file unused.
					if(XmlDoc.GetElementInt(server_node, "LoadConnectionServer", 0) != 0)
					{
						if(xdoc.DocumentElement.SelectSingleNode("IPFS/ConnectionServer") != null)
						{
							cs = new CON_SERV(rc, xdoc, File_node_in_global_xml);
							// Reading ServerGuid may generate and store a new GUID; recording it
							// in the static rsync lets a later load in this process see that the
							// GUID changed.
							CON_SERV.rsync.set_server_guid_before_restore(cs.ServerGuid);
						}
					}
					else if(XmlDoc.GetElementInt(server_node, "LoadQueueServer", 0) != 0)
					{
						if(xdoc.DocumentElement.SelectSingleNode("IPFS/QueueServer") != null)
						{
							qs = new QUEUE_SERV(rc, xdoc, File_node_in_global_xml);
							QUEUE_SERV.rsync.set_server_guid_before_restore(qs.ServerGuid);
						}
					}
					else if(xdoc.DocumentElement.SelectSingleNode("IPFS/PortServer") != null)
					{
						ps = new PORT_SERV(rc, xdoc, File_node_in_global_xml);
						PORT_SERV.rsync.set_server_guid_before_restore(ps.ServerGuid);
					}
					else if(xdoc.DocumentElement.SelectSingleNode("IPFS/DatabaseServer") != null)
					{
						ds = new DATABASE_SERV(rc, xdoc, File_node_in_global_xml);
						DATABASE_SERV.rsync.set_server_guid_before_restore(ds.ServerGuid);
					}
				}

				// Move old http proxy setup to the new proxy setup if needed.
				if(drivers_cfg != null)
				{
					// The restored copy in rc takes precedence; otherwise the legacy proxy file is
					// read only when it exists on disk.
					XmlDocument old_http_proxy_xml_doc = null;
					if((rc != null) && rc.port_server_old_http_proxy_xml_doc != null)
						old_http_proxy_xml_doc = rc.port_server_old_http_proxy_xml_doc;
					else
					{
						string old_http_proxy_xml_doc_path = OLD_HTTP_PROXY.proxy_xml_filename;
						if(File.Exists(old_http_proxy_xml_doc_path))
						{
							old_http_proxy_xml_doc = new XmlDocument();
							old_http_proxy_xml_doc.Load(old_http_proxy_xml_doc_path);
						}
					}

					if(old_http_proxy_xml_doc != null)
						new OLD_HTTP_PROXY(old_http_proxy_xml_doc, drivers_cfg);
				}
			}

			/// <summary>
			/// Server records are pushed first; if update_server_list fails, nothing is written.
			/// Then manager configs, global Enabled attributes and service start types are updated,
			/// and each server file is written last. Any exception is shown and false is returned,
			/// possibly after some files were already saved.
			/// </summary>
			public bool save(SetupFaxHardware SFH)
			{
				try
				{
					if(!update_server_list())
						return false;

					List<string>	mgr_cfg_path_list = new List<string>();

					// Manager configs are looked for in the install directory and, when its folder
					// exists, in the current user's local application data; each file found is
					// updated on its own.
					mgr_cfg_path_list.Add(Path.Combine(Program.get_install_dir(), "IPFSManager.xml"));

					string local_user_mgr_app_dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TalriVia\\Port Server Manager");
					if(Directory.Exists(local_user_mgr_app_dir))
						mgr_cfg_path_list.Add(Path.Combine(local_user_mgr_app_dir, "IPFSManager.xml"));

					foreach(string mgr_cfg_path in mgr_cfg_path_list)
					{
						if(File.Exists(mgr_cfg_path))
						{
							try
							{
								MANAGER mgr = new MANAGER(mgr_cfg_path);
								bool mgr_change = false;
								// An empty source URL is filled from the first installed server in
								// the order CS, PS, QS, DS. When one is already set, only the
								// first installed server in that order is compared, and the
								// manager changes only if it still points at that server's URL as
								// loaded.
								if(mgr.server_list_source_url.Length == 0)
								{
									if(cs.installed)
										mgr.server_list_source_url = cs.ConnectionServerUrl;
									else if(ps.installed)
										mgr.server_list_source_url = ps.PortServerUrl;
									else if(qs.installed)
										mgr.server_list_source_url = qs.QueueServerUrl;
									else if(ds.installed)
										mgr.server_list_source_url = ds.DatabaseServerUrl;
									mgr_change = true;
								}
								else if(cs.installed)
								{
									mgr_change = mgr.cmp_source_url_change(cs.original_ConnectionServerUrl, cs.ConnectionServerUrl);
								}
								else if(ps.installed)
								{
									mgr_change = mgr.cmp_source_url_change(ps.original_PortServerUrl, ps.PortServerUrl);
								}
								else if(qs.installed)
								{
									mgr_change = mgr.cmp_source_url_change(qs.original_QueueServerUrl, qs.QueueServerUrl);
								}
								else if(ds.installed)
								{
									mgr_change = mgr.cmp_source_url_change(ds.original_DatabaseServerUrl, ds.DatabaseServerUrl);
								}

								// update_http_proxy_watch is the left operand, so its edits happen
								// even when mgr_change is already true; the file is written once
								// if either reported a change.
								if(mgr.update_http_proxy_watch(new_http_proxy) || mgr_change)
									mgr.save();
							}
							catch(Exception ex)
							{
								// A failing manager file is reported and skipped without stopping
								// the other manager files or the rest of the save.
								MessageBox.Show(null, ex.Message + "\r\n\r\n" + ex.ToString(), Program.get_product_name(), MessageBoxButtons.OK, MessageBoxIcon.Error);
							}
						}
					}

					// Global Enabled attributes and service start types are settled before the
					// server files themselves are written.
					update_global_xml_and_service(cs);
					update_global_xml_and_service(ps);
					update_global_xml_and_service(qs);
					update_global_xml_and_service(ds);
					update_global_xml_and_service(new_http_proxy);
				
					cs.save();
					ps.save();
					qs.save();
					ds.save();
					new_http_proxy.save();

					return true;
				}
				catch(Exception e)
				{
					MessageBox.Show(null, e.Message + "\r\n\r\n" + e.ToString(), Program.get_product_name(), MessageBoxButtons.OK, MessageBoxIcon.Error);
				}

				return false;
			}

			/// <summary>
			/// Connection details of another server to notify, filled from the Changed results in
			/// update_server_list.
			/// </summary>
			private class SERVER_RECORD
			{
				public string Url;
				public string AdminPassword2;
				public PORT_SERVER_TYPE ServerType;
			}
			/// <summary>
			/// Remote servers to notify, keyed by lower-case GUID text so that a server reported in
			/// several results is added once. ActionDialog steps through it by calling
			/// GetNextActionMessage.
			/// </summary>
			private class UPDATE_REMOTE_SERVERS : Dictionary<string, PORT_SERVER_XML.SERVER_RECORD>, ActionDialog_Interface
			{
				/// <summary>
				/// Step counter; the switch reads its value before the increment, so the first call
				/// runs step 0.
				/// </summary>
				int NextAction = 0;
				#region "Implementation of the ActionDialog_Interface"
				/// <summary>
				/// The first call only returns the status text to show; the second sends to every
				/// server and returns null, as do all later calls. An exception is shown and yields
				/// "Error".
				/// </summary>
				string ActionDialog_Interface.GetNextActionMessage(ref bool abort)
				{
					string status_msg = null;
					try
					{
						switch(NextAction++)
						{
							case 0:
								status_msg = "Notifying other servers about this change...";
								break;
							case 1:
							{
								DateTime start_time = DateTime.Now;
								foreach(SERVER_RECORD sr in this.Values)
								{
									// Note: We will ignore all errors so that if we fail to notify another server everything 
									// still works properly.  Because everyone is refreshed as remote-requests and heartbeats
									// are sent out this is just a way to let everyone know ASAP.
									try
									{
										HTTP_TAGLIST cmd = new HTTP_TAGLIST();
										string cmd_name = null;
										// Each server kind has its own top-level section name;
										// inside it the request carries a UseConfig section with
										// the stored PW2 and Scope set to Server.
										switch(sr.ServerType)
										{
											case PORT_SERVER_TYPE.CS:
												cmd_name = "IPFSConSrv";
												break;
											case PORT_SERVER_TYPE.PS:
												cmd_name = "IPFSPortSrv";
												break;
											case PORT_SERVER_TYPE.QS:
												cmd_name = "IPFSQueueSrv";
												break;
											case PORT_SERVER_TYPE.DS:
												cmd_name = "IPFSDbSrv";
												break;
										}
										cmd.BeginSection(cmd_name);
										cmd.BeginSection("UseConfig");
										cmd.AddTag("PW2", sr.AdminPassword2);
										cmd.AddTag("Scope", "Server");
										cmd.EndSection();
										cmd.EndSection();
                                        cmd.http_send(new Uri(sr.Url), 5);
									}
									catch(Exception)
									{
									}
								}

								// Process any other windows messages and then sleep if needed to hide the window
								// long enough to be noticed and understood that something is going on...
								TimeSpan ts = DateTime.Now - start_time;
								// Example: sends that finish in 500 ms leave 1500 ms of sleep, so
								// this step lasts at least about two seconds.
								int elapsed_ms = Convert.ToInt32(ts.TotalMilliseconds);
								if(elapsed_ms < 2000)
								{
									Application.DoEvents();
									System.Threading.Thread.Sleep(2000 - elapsed_ms);
								}
								break;
							}
						}
					}
					catch(Exception e)
					{
						FaxExceptionDialog.ShowDialog(e);
						status_msg = "Error";
					}
					return status_msg;
				}
				#endregion
			}

			/// <summary>
			/// Remembers the path it was loaded from, so save writes back to the same file;
			/// update_global_xml_and_service saves it after each Enabled change.
			/// </summary>
			public class GLOBAL_XML : XmlDocument
			{
				string xml_filename;

				public GLOBAL_XML(string xml_filename)
				{
					Load(this.xml_filename = xml_filename);
				}
				public void save()
				{
					Save(xml_filename);
				}

			}

			/// <summary>
			/// Edits one manager config file: its server list source URL and its HttpProxy watch
			/// entries. Nothing reaches disk until save is called.
			/// </summary>
			public class MANAGER
			{
				string		xml_filename;
				XmlDocument xml_doc;
				XmlNode		doc_node;

				public MANAGER(string xml_filename)
				{
					xml_doc = new XmlDocument();
					xml_doc.Load(this.xml_filename = xml_filename);
					doc_node = xml_doc.DocumentElement;
				}

				public void save()
				{
					xml_doc.Save(xml_filename);
				}

				public string server_list_source_url
				{
					get
					{
						string source_url = XmlDoc.GetElementText(doc_node, "SourceList/Server/Url");
						// A missing Url element reads as an empty string, which
						// PORT_SERVER_XML.save treats as not yet configured.
						return source_url == null ? string.Empty : source_url;
					}
					set
					{
						XmlDoc.SetElementText(doc_node.SelectSingleNode("SourceList/Server"), "Url", value);
					}
				}
				public bool cmp_source_url_change(string original_server_url, string latest_server_url)
				{
					if(string.Compare(server_list_source_url, original_server_url, true) == 0)
					{
						if(string.Compare(original_server_url, latest_server_url, true) != 0)
						{
							server_list_source_url = latest_server_url;
							return true;
						}
					}
					return false;
				}
				/// <summary>
				/// Returns true when the watch list was edited, and does nothing without a
				/// WatchList element. The existing entry is found by the proxy URL as first loaded,
				/// so an edited URL still finds its old entry.
				/// </summary>
				public bool update_http_proxy_watch(NEW_HTTP_PROXY hp)
				{
					XmlNode watch_list = doc_node.SelectSingleNode("WatchList");
					if(watch_list != null)
					{
						// An entry belongs in the list only when the proxy is used and has a URL.
						bool should_be_in_list = hp.psi.proxy_is_used && !string.IsNullOrEmpty(hp.psi.proxy_url);

						foreach(XmlNode component in watch_list.SelectNodes("Component"))
						{
							string attr_value_str = XmlDoc.GetElementText(component, "Type");
							string url_str = XmlDoc.GetElementText(component, "Url");
							if((attr_value_str != null) && attr_value_str.Equals("HttpProxy", StringComparison.OrdinalIgnoreCase) &&
								(url_str != null) && url_str.Equals(hp.original_proxy_url, StringComparison.OrdinalIgnoreCase))
							{
								if(should_be_in_list)
								{
									if(url_str.Equals(hp.psi.proxy_url, StringComparison.OrdinalIgnoreCase))
										return false; // nothing changed
									else
									{
										XmlDoc.SetElementText(component, "Url", hp.psi.proxy_url);
									}
								}
								else
								{
									// The method returns right after the removal, so the loop does
									// not go on over the changed list.
									watch_list.RemoveChild(component);
								}

								return true;
							}
						}

						// If we get here then we need to add a new element to the list...
						if(should_be_in_list)
						{
							// Build description from url...
							string machine_name;
							try
							{
								machine_name = new Uri(hp.psi.proxy_url).Host.ToUpper();
								if(machine_name.StartsWith(Environment.MachineName + ".", StringComparison.OrdinalIgnoreCase))
									machine_name = Environment.MachineName.ToUpper();
							}
							catch { machine_name = "IIS"; }

							// Create needed elements via temporary doc...
							XML_TEXT_TAGLIST temp_doc = new XML_TEXT_TAGLIST(Encoding.Default);
							temp_doc.BeginSection("Component");
							{
								// Each new component gets a fresh GUID in hyphenated D format.
								temp_doc.AddTag("Guid", Guid.NewGuid().ToString("D"));
								temp_doc.AddTag("Type", "HttpProxy");
								temp_doc.AddTag("UpdateSeconds", "5");
								temp_doc.AddTag("ShowActivity", "1");
								temp_doc.AddTag("Description", "Http Proxy on " + machine_name);
								temp_doc.AddTag("Url", hp.psi.proxy_url);
								temp_doc.AddTag("AdminPassword", Program.pw2(hp.AdminPW2,false));
							}
							temp_doc.EndSection();

							// Append elements into the existing xml_doc...
							watch_list.AppendChild(xml_doc.ImportNode(temp_doc.GetXmlDocument().DocumentElement, true));

							// The manager config has been updated...
							return true;
						}
					}

					return false;
				}
			}

			/// <summary>
			/// Tracks the GUID of one server kind across PORT_SERVER_XML instances through the
			/// static rsync fields, and collects the GUIDs that a later load replaced.
			/// </summary>
			public class RESTORE_SYNC
			{
				Guid server_guid_before_restore = Guid.Empty;
				/// <summary>
				/// update_server_list turns each GUID here into a RemoveServer action and keeps it
				/// out of the remote notification list.
				/// </summary>
				public List<Guid> delete_guid_on_save = new List<Guid>();
			
				/// <summary>
				/// Example: loading GUID A and later GUID B adds A to delete_guid_on_save and
				/// remembers B; loading A twice adds nothing. The text must parse as a GUID, which
				/// every ServerGuid getter ensures by regenerating invalid values.
				/// </summary>
				public void set_server_guid_before_restore(string guid_str)
				{
					Guid new_server_guid = new Guid(guid_str);
					if(server_guid_before_restore != Guid.Empty && server_guid_before_restore != new_server_guid && !delete_guid_on_save.Contains(server_guid_before_restore))
						delete_guid_on_save.Add(server_guid_before_restore);
					server_guid_before_restore = new_server_guid;
				}
			}

			/// <summary>
			/// Base of each server config wrapper: holds the document, its path and the global File
			/// node whose Enabled attribute decides installed. Derived constructors pick and
			/// upgrade the document and then call init.
			/// </summary>
			public class COMMON_SERV
			{
				public XmlDocument xml_doc;
				public string xml_filename;
				public XmlNode doc_node;
				/// <summary>
				/// Read from the global Enabled attribute in init; update_global_xml_and_service
				/// writes it back and sets the service start type from it.
				/// </summary>
				public bool installed;
				public XmlNode File_node_in_global_xml;

				/// <summary>
				/// Must run before any property is used, since doc_node and xml_filename are first
				/// set here.
				/// </summary>
				public void init(RELOAD_CONFIGS rc, XmlDocument xml_doc, XmlNode File_node_in_global_xml)
				{
					this.xml_doc = xml_doc;
					doc_node = xml_doc.DocumentElement;
					this.File_node_in_global_xml = File_node_in_global_xml;
					// The File node's text is the full path used by save and, without its
					// extension, as the service name.
					xml_filename = File_node_in_global_xml.InnerText;

					if(rc != null)
					{
						// load changes to existing Enabled/Disabled status from 'original_config_backup_filename' if relevant...
						if(rc.global_xml_doc != null)
						{
							// Files are matched by file name only, ignoring case, so a backup
							// taken from another install directory still lines up.
							string fn_to_cmp_ci = Path.GetFileName(xml_filename);

							foreach(XmlNode file_needed in rc.global_xml_doc.SelectNodes("*/ConfigurationFiles/File"))
							{
								if(Path.GetFileName(file_needed.InnerText).Equals(fn_to_cmp_ci, StringComparison.OrdinalIgnoreCase))
								{
									// The backup's Enabled state is copied; when the backup has no
									// attribute, the current one is removed as well, so the
									// restored file keeps the default of enabled.
									XmlAttribute orignal = file_needed.Attributes["Enabled"];
									if(orignal == null)
									{
										XmlAttribute current = File_node_in_global_xml.Attributes["Enabled"];
										if(current != null)
											File_node_in_global_xml.Attributes.Remove(current);
									}
									else
										XmlDoc.AddAttribute(File_node_in_global_xml, "Enabled", orignal.Value);
									break;
								}
							}
						}

						// Version steps are tested separately, so an old backup receives every
						// later step; each step adds a database entry only where it is missing.
						if(rc.original_config_backup_version < 4)
						{
							XmlNode server_node = xml_doc.DocumentElement.SelectSingleNode("IPFS/Server");
							if(server_node != null)
							{
								upgrade_Server_Db(server_node, "ServerAlertsDb", "NSPortServerMain.sdf", "SERVER_ALERTS_TABLE");
								upgrade_Server_Db(server_node, "ClientLogsDb", "NSPortServerMain.sdf", "CLIENT_LOGS_TABLE");
							}
						}

						if(rc.original_config_backup_version < 5)
						{
							XmlNode server_node = xml_doc.DocumentElement.SelectSingleNode("IPFS/Server");
							if(server_node != null)
							{
								upgrade_Server_Db(server_node, "ProvisionProvidersDb", "NSPortServerProvisioning.sdf", "PROVISION_PROVIDERS_TABLE");
								upgrade_Server_Db(server_node, "ProvisionATAsDb", "NSPortServerProvisioning.sdf", "PROVISION_ATAS_TABLE");
								upgrade_Server_Db(server_node, "ProvisionATALogDb", "NSPortServerProvisioning.sdf", "PROVISION_ATA_LOG_TABLE");
							}
						}
					}

					// Determine if installed/enabled...
					XmlAttribute unused;
					// Computed after the Enabled attribute is restored, so installed reflects the
					// backup.
					installed = loader_File_enabled(out unused);
				}
				/// <summary>
				/// An existing entry is left as it is; a new one points at the named file in the
				/// Databases folder of the port server install.
				/// </summary>
				private void upgrade_Server_Db(XmlNode Server_node, string db_node_name, string db_file_no_path, string db_table)
				{
					XmlNode db_node = Server_node.SelectSingleNode(db_node_name);
					if(db_node == null)
					{
						db_node = xml_doc.CreateElement(db_node_name);
						XmlDoc.AddElement(db_node, "Database", Path.Combine(Program.get_port_server_install_dir(), "Databases\\" + db_file_no_path));
						XmlDoc.AddElement(db_node, "Table", db_table);
						Server_node.AppendChild(db_node);
					}
				}
				/// <summary>
				/// Adds each filtering setting with its typed default, True and 20, only where it
				/// is missing.
				/// </summary>
				protected void upgrade_add_filtering_to_LoggingLoaderService(XmlNode log_svc_node)
				{
					if(log_svc_node.SelectSingleNode("HostFilteredViewsEnabled") == null)
						XmlDoc.SetAttribute(XmlDoc.SetElementText(log_svc_node, "HostFilteredViewsEnabled", bool.TrueString), "type", "Boolean");
					if(log_svc_node.SelectSingleNode("HostFilteredViewsCloseInterval") == null)
						XmlDoc.SetAttribute(XmlDoc.SetElementText(log_svc_node, "HostFilteredViewsCloseInterval", "20"), "type", "Int32");
				}
				/// <summary>
				/// Called from derived constructors before init, while the xml_doc field is still
				/// unset, so the document comes as a parameter. Without a Loader element nothing at
				/// all is added, not even the service section.
				/// </summary>
				protected void upgrade_add_LoggingLoaderService(XmlDocument xml_doc, string default_log_name, string log_path_piece)
				{
					XmlNode loader_node = xml_doc.DocumentElement.SelectSingleNode("Loader");
					if(loader_node == null)
						return;

					// Ensure the the LoggingLoader submodule exists...
					XmlNode http_module_node = null;
					XmlNode log_module_node = null;
					foreach(XmlNode module_node in loader_node.SelectNodes("Module"))
					{
						string FileName_str = XmlDoc.GetElementText(module_node, "FileName", String.Empty);
						// Modules are recognised by the upper-cased file name in FileName, so the
						// folder and letter case do not matter.
						switch(Path.GetFileName(FileName_str).ToUpper())
						{
							case "HTTPSERVICE.DLL":
								http_module_node = module_node;
								break;
							case "LOGGINGLOADER.DLL":
								log_module_node = module_node;
								break;
						}
					}

					// The logging module is inserted right after the HTTP service module, and only
					// when that module exists and no logging module does.
					if(http_module_node != null && log_module_node == null)
					{
						XmlDocument temp = new XmlDocument();
						temp.LoadXml("<Module><FileName>LoggingLoader.dll</FileName><Certificate>5F90396B</Certificate><DoNotSynchronize>1</DoNotSynchronize></Module>");
						loader_node.InsertAfter(xml_doc.ImportNode(temp.DocumentElement, true), http_module_node);
					}

					// Ensure the 'LoggingLoaderService' section is present...
					XmlNode log_svc_node = xml_doc.DocumentElement.SelectSingleNode("LoggingLoaderService");
					// An existing section is kept unchanged; a new one gets the defaults below and
					// then its log name and path.
					if(log_svc_node == null)
					{
						XmlDocument temp = new XmlDocument();
						temp.LoadXml(
							"<LoggingLoaderService>" +
							"<HostPort type=\"Int32\">0</HostPort>" +
							"<LogToFile type=\"Boolean\">True</LogToFile>" +
							"<DefaultLogName></DefaultLogName>" +
							"<MaxLogSize type=\"Int32\">8</MaxLogSize>" +
							"<LogPath></LogPath>" +
							"<MaxLogCount type=\"Int32\">20</MaxLogCount>" +
							"<CompressLog type=\"Boolean\">False</CompressLog>" +
							"<CloseUnusedLogsInterval type=\"Int32\">0</CloseUnusedLogsInterval>" +
							"<TCPCapture type=\"Boolean\">False</TCPCapture>" +
							"<UseLoaderWebService type=\"Boolean\">True</UseLoaderWebService>" +
							"<TCPLogLevel type=\"Int32\">4</TCPLogLevel>" +
							"<TCPLogName>&lt;Default&gt;</TCPLogName>" +
							"<TCPLogPort type=\"Int32\">10002</TCPLogPort>" +
							"<TraceCapture type=\"Boolean\">False</TraceCapture>" +
							"<TraceLogName>&lt;Default&gt;</TraceLogName>" +
							"<SysLogCapture type=\"Boolean\">False</SysLogCapture>" +
							"<SysLogLevel type=\"Int32\">4</SysLogLevel>" +
							"<SysLogName>&lt;Default&gt;</SysLogName>" +
							"<SysLogPort type=\"Int32\">514</SysLogPort>" +
							"<EventLog_Capture type=\"Boolean\">False</EventLog_Capture>" +
							"<EventLog_Level type=\"Int32\">4</EventLog_Level>" +
							"<EventLog_LogTo>&lt;Default&gt;</EventLog_LogTo>" +
							"<EventLog_LogFrom/>" +
							"<HostFilteredViewsEnabled type=\"Boolean\">True</HostFilteredViewsEnabled>" +
							"<HostFilteredViewsCloseInterval type=\"Int32\">20</HostFilteredViewsCloseInterval>" +
							"</LoggingLoaderService>"
						);
						log_svc_node = xml_doc.DocumentElement.AppendChild(xml_doc.ImportNode(temp.DocumentElement, true));
						XmlDoc.SetElementText(log_svc_node, "DefaultLogName", default_log_name);
						// Example: log_path_piece NSPSPortServer gives <install dir>\Logs -
						// NSPSPortServer\LogService.
						XmlDoc.SetElementText(log_svc_node, "LogPath", Path.Combine(Program.get_install_dir(), string.Format("Logs - {0}\\LogService", log_path_piece)));
					}
				}
			
				public void save()
				{
					xml_doc.Save(xml_filename);
				}
				/// <summary>
				/// A missing attribute counts as enabled; otherwise only the exact text 1 does, so
				/// true and 0 both count as disabled.
				/// </summary>
				public bool loader_File_enabled(out XmlAttribute Enabled_node)
				{
					Enabled_node = File_node_in_global_xml.Attributes["Enabled"];
					return Enabled_node == null || Enabled_node.Value == "1";
				}

				/// <summary>
				/// A missing node is ignored; otherwise its text is rewritten through
				/// modify_url_str with the same arguments.
				/// </summary>
				protected void modify_url_node(string xpath, string new_hostname, int new_port_number, int default_port_number, string new_path_and_query)
				{
					XmlNode node = doc_node.SelectSingleNode(xpath);
					if(node != null)
						node.InnerText = PORT_SERVER_XML.modify_url_str(node.InnerText, new_hostname, new_port_number, default_port_number, new_path_and_query);
				}
				/// <summary>
				/// The getter falls back to 60 when the element is missing or empty. The setter
				/// stores 80 for an empty string and otherwise needs integer text, since int.Parse
				/// throws on anything else.
				/// </summary>
				public string http_port_number
				{
					get
					{
						string port_str = get_xml_node("HttpService/server_port");
						if(string.IsNullOrEmpty(port_str))
							return	"60";
						else
							return port_str;
					}

					set
					{
						int port_num = 80;

						if(value != string.Empty)
							port_num = int.Parse(value);

						set_xml_node("HttpService", "server_port", port_num.ToString());
					}
				}
				/// <summary>
				/// Any text the Guid constructor rejects, an empty string included, gives false.
				/// </summary>
				protected bool is_guid_valid(string guid_str)
				{
					try
					{
						new Guid(guid_str);
						return true;
					}
					catch
					{
					}
					return false;
				}
				public string www_physical_path
				{
					get
					{
						return get_xml_node("HttpService/web_site/physical_path");
					}

					set
					{
						set_xml_node("HttpService/web_site", "physical_path", value);
					}
				}

				/// <summary>
				/// Parsed ignoring case; a missing or unknown name falls back to Warning.
				/// </summary>
				protected Utils.LogLevels log_level
				{
					get
					{
						try
						{
							return (Utils.LogLevels)Enum.Parse(typeof(Utils.LogLevels), get_xml_node("IPFS/LogLevel"), true);
						}
						catch
						{
						}
						return Utils.LogLevels.Warning;
					}

					set
					{
						set_xml_node("IPFS", "LogLevel", value.ToString());
					}
				}

				protected string log_path
				{
					get
					{
						return get_xml_node("EventLogService/LogPath");
					}

					set
					{
						set_xml_node("EventLogService", "LogPath", value);
					}
				}

				/// <summary>
				/// A host of _ and text that is not a URL both yield this machine's DNS-compatible
				/// name.
				/// </summary>
				protected string get_url_hostname(string url)
				{
					try
					{
						Uri u = new Uri(url);
						if(u.Host != "_")
							return u.Host;
					}
					catch
					{
					}
					return Program.get_dns_compatible_machine_name();
				}
				/// <summary>
				/// Missing elements read as an empty string, never null.
				/// </summary>
				public string get_xml_node(string xpath)
				{
					string value = XmlDoc.GetElementText(doc_node, xpath);
					if(value != null)
						return value;
					return string.Empty;
				}

				public void set_xml_node(string parent_xpath, string child_node_name, string str_val)
				{
					XmlDoc.SetElementText(doc_node.SelectSingleNode(parent_xpath), child_node_name, str_val);
				}

				/// <summary>
				/// Removes only the first matching child; a missing parent or child is ignored.
				/// </summary>
				public void del_xml_node(string parent_xpath, string child_node_name)
				{
					XmlNode parent_node = doc_node.SelectSingleNode(parent_xpath);
					if(parent_node != null)
					{
						XmlNode child_node = parent_node.SelectSingleNode(child_node_name);
						if(child_node != null)
							parent_node.RemoveChild(child_node);
					}
				}

				/// <summary>
				/// Example: &lt;ConnectionServerPassword&gt;abc&lt;/ConnectionServerPassword&gt;
				/// becomes a ConnectionServerPasswordList element whose Password child holds abc
				/// with Flags=1; empty text gives an empty list element. Only the first matching
				/// node is converted.
				/// </summary>
				protected static void upgrade_from_1(XmlDocument xml_doc, string full_source_xpath, string dest_node_name)
				{
					XmlNode source_node = xml_doc.DocumentElement.SelectSingleNode(full_source_xpath);
					if(source_node != null)
					{
						XmlNode new_node = xml_doc.CreateElement(dest_node_name);
						if(source_node.InnerText.Length > 0)
							XmlDoc.SetAttribute(XmlDoc.AddElement(new_node, "Password", source_node.InnerText), "Flags", "1");

						source_node.ParentNode.ReplaceChild(new_node, source_node);
					}
				}
			}

			public class CON_SERV : COMMON_SERV
			{
				/// <summary>
				/// Static, so the GUID seen before a restore survives into the PORT_SERVER_XML
				/// built after it.
				/// </summary>
				public static RESTORE_SYNC rsync = new RESTORE_SYNC();
				public string original_ConnectionServerProxyUrl;
				public string original_ConnectionServerUrl;
				/// <summary>
				/// Upgrades run only on a restored document, in version order and before init;
				/// loads without a restored document use the file as read.
				/// </summary>
				public CON_SERV(RELOAD_CONFIGS rc, XmlDocument xml_doc, XmlNode File_node_in_global_xml)
				{
					if(rc != null && rc.port_server_cs_xml_doc != null)
					{
						xml_doc = rc.port_server_cs_xml_doc;

						if(rc.original_config_backup_version == 1)
							upgrade_from_1(xml_doc, "IPFS/ConnectionServer/ConnectionServerPassword", "ConnectionServerPasswordList");

						// Backups of version 2 or older gain LoginCapacity 4000 and an empty
						// ClientUpdater where they lack them.
						if(rc.original_config_backup_version <= 2)
						{
							XmlNode cs_node = xml_doc.DocumentElement.SelectSingleNode("IPFS/ConnectionServer");
							if(cs_node != null)
							{
								// Post 8.5.16 addn...
								if(cs_node.SelectSingleNode("LoginCapacity") == null)
									XmlDoc.SetElementText(cs_node, "LoginCapacity", "4000");

								if(cs_node.SelectSingleNode("ClientUpdater") == null)
									cs_node.AppendChild(xml_doc.CreateElement("ClientUpdater"));
							}
						}

						if(rc.original_config_backup_version < 5)
						{
							upgrade_add_LoggingLoaderService(xml_doc, "CONNECTION-SERVER.LOG", "NSPSConnectionServer");
						}

						// Below version 6 the default log name is reset and the filtering settings
						// are added when missing; a section created by the step above already has
						// both.
						if(rc.original_config_backup_version < 6)
						{
							XmlNode log_svc_node = xml_doc.DocumentElement.SelectSingleNode("LoggingLoaderService");
							if(log_svc_node != null)
							{
								XmlDoc.SetElementText(log_svc_node, "DefaultLogName", "CONNECTION-SERVER.LOG");
								upgrade_add_filtering_to_LoggingLoaderService(log_svc_node);
							}
						}
					}

					init(rc, xml_doc, File_node_in_global_xml);

					// Captured after the upgrades and init, so save compares against the URLs as
					// loaded.
					original_ConnectionServerProxyUrl = ConnectionServerProxyUrl;
					original_ConnectionServerUrl = ConnectionServerUrl;
				}
				public string http_hostname
				{
					get
					{
						return get_url_hostname(ConnectionServerUrl);
					}
				}
				public string ConnectionServerProxyUrl
				{
					get
					{
						return get_xml_node("IPFS/ConnectionServer/ConnectionServerProxyUrl");
					}

					set
					{
						set_xml_node("IPFS/ConnectionServer", "ConnectionServerProxyUrl", value);
					}
				}
				public string ConnectionServerUrl
				{
					get
					{
						return get_xml_node("IPFS/ConnectionServer/ConnectionServerUrl");
					}

					set
					{
						set_xml_node("IPFS/ConnectionServer", "ConnectionServerUrl", value);
						foreach(XmlNode node in doc_node.SelectNodes("IPFS/ConnectionServer/ClientUpdater/Client"))
						{
							XmlNode url_node = node.SelectSingleNode("Url");
							if(url_node != null && url_node.InnerText.Contains("//_/"))
							{
								try
								{
									Uri uri = new Uri(value);
									// A value whose host is _ leaves the entries unchanged, and a
									// value that fails to parse is swallowed by the catch below.
									if(uri.Host != "_")
									{
										StringBuilder uri_sb = new StringBuilder();
										uri_sb.Append("//");
										uri_sb.Append(uri.Host);
										if(uri.Port != 80)
										{
											uri_sb.Append(":");
											uri_sb.Append(uri.Port);
										}
										uri_sb.Append("/");

										url_node.InnerText = url_node.InnerText.Replace("//_/", uri_sb.ToString());

										XmlNode md5_node = node.SelectSingleNode("Md5");
										if(md5_node != null)
										{
											string downloads_dir = Path.Combine(Program.get_port_server_install_dir(), "WwwRoot\\Downloads");
											try
											{
												// The hash comes from the file of the same name in
												// the install's WwwRoot\Downloads; a hashing error
												// is traced and leaves the old Md5.
												md5_node.InnerText = GetMD5HashFromFile(Path.Combine(downloads_dir, Path.GetFileName(url_node.InnerText)));
											}
											catch(Exception e)
											{
												Trace.WriteLine(e.ToString());
											}
										}
									}
								}
								catch
								{
								}
							}
						}

					}
				}

				/// <summary>
				/// Returns 32 lower-case hex characters, two per byte of the 16-byte MD5 digest, or
				/// an empty string when the file is missing.
				/// </summary>
				private string GetMD5HashFromFile(string fileName)
				{
					if(!File.Exists(fileName))
						return string.Empty;

					StringBuilder sb = new StringBuilder();
					using(FileStream file = new FileStream(fileName, FileMode.Open))
					{
						using(MD5 md5 = new MD5CryptoServiceProvider())
						{
							byte[] retVal = md5.ComputeHash(file);
							foreach(byte octet in retVal)
								sb.Append(octet.ToString("x2"));
						}
						file.Close();
					}
					return sb.ToString();
				}

				public string ConnectionServerName
				{
					get
					{
						return get_xml_node("IPFS/ConnectionServer/ConnectionServerName");
					}

					set
					{
						set_xml_node("IPFS/ConnectionServer", "ConnectionServerName", value);
					}
				}
				/// <summary>
				/// Writes the server's own Enabled element, which is separate from the global
				/// Enabled attribute behind installed.
				/// </summary>
				public bool Enabled
				{
					set
					{
						set_xml_node("IPFS/ConnectionServer", "Enabled", value ? "1" : "0");
					}
				}
				/// <summary>
				/// A missing or invalid GUID is replaced by a new one and stored, so the first read
				/// may change the document and later reads return the same value.
				/// </summary>
				public string ServerGuid
				{
					get
					{
						string server_guid = get_xml_node("IPFS/ConnectionServer/ServerGuid");
						if(!is_guid_valid(server_guid))
							ServerGuid = server_guid = Guid.NewGuid().ToString("D");
						return server_guid;
					}
					set
					{
						set_xml_node("IPFS/ConnectionServer", "ServerGuid", value);
					}
				}
				public string ProxyTarget
				{
					get
					{
						return get_xml_node("IPFS/ConnectionServer/ProxyTarget");
					}
					set
					{
						set_xml_node("IPFS/ConnectionServer", "ProxyTarget", value);
					}
				}
				/// <summary>
				/// Null removes the element instead of writing empty text.
				/// </summary>
				public string ProxyPassword2
				{
					set
					{
						if(value == null)
						{
							del_xml_node("IPFS/ConnectionServer", "ProxyPassword2");
						}
						else
							set_xml_node("IPFS/ConnectionServer", "ProxyPassword2", value);
					}
				}
				/// <summary>
				/// Creates the list under IPFS/ConnectionServer on first use, so the getter and
				/// both editors always find it.
				/// </summary>
				private XmlNode get_SendRoutingPlugInList_node()
				{
					XmlNode node = doc_node.SelectSingleNode("IPFS/ConnectionServer/SendRoutingPlugInList");
					if(node == null)
					{
						node = xml_doc.CreateElement("SendRoutingPlugInList");
						doc_node.SelectSingleNode("IPFS/ConnectionServer").AppendChild(node);
					}
					return node;
				}

				public XmlNodeList SendRoutingPlugInList
				{ 
					get
					{
						return get_SendRoutingPlugInList_node().SelectNodes("PlugIn");
					}
				}
				public void add_snd_routing_plugin(string file)
				{
					XmlNode PlugInList = get_SendRoutingPlugInList_node();
					XmlNode PlugIn = xml_doc.CreateElement("PlugIn");
					XmlDoc.SetElementText(PlugIn, "File", file);
					PlugInList.AppendChild(PlugIn);
				}
				public void remove_snd_routing_plugin(string file)
				{
					XmlNode PlugInList = get_SendRoutingPlugInList_node();
					// Removes only the first PlugIn whose File child equals the given text
					// exactly.
					XmlNode PlugIn = PlugInList.SelectSingleNode("PlugIn[File='" + file + "']");
					if(PlugIn != null)
						PlugInList.RemoveChild(PlugIn);
				}
			}

			public class PORT_SERV : COMMON_SERV
			{
				public static RESTORE_SYNC rsync = new RESTORE_SYNC();
				public string original_PortServerUrl;
				/// <summary>
				/// Filled from the DOTFAX_NET_SERVER element at construction; it keeps its defaults
				/// when that element is absent.
				/// </summary>
				public DOTFAX_COMMUNICATOR_SETTINGS DotFaxServerConfig = new DOTFAX_COMMUNICATOR_SETTINGS();
				/// <summary>
				/// Restored documents get the version 1 password upgrade and, below version 6, the
				/// logging section; then init, the DotFax settings and the URL snapshot follow in
				/// that order.
				/// </summary>
				public PORT_SERV(RELOAD_CONFIGS rc, XmlDocument xml_doc, XmlNode File_node_in_global_xml)
				{
					if(rc != null && rc.port_server_ps_xml_doc != null)
					{
						xml_doc = rc.port_server_ps_xml_doc;

						if(rc.original_config_backup_version == 1)
							upgrade_from_1(xml_doc, "IPFS/PortServer/PortServerPassword", "PortServerPasswordList");

						if(rc.original_config_backup_version < 6)
							upgrade_add_LoggingLoaderService(xml_doc, "PORT-SERVER.LOG", "NSPSPortServer");
					}

					init(rc, xml_doc, File_node_in_global_xml);

					// Runs after init because it reads the xml_doc field that init sets.
					LoadDotFaxNetServerConfig();

					original_PortServerUrl = PortServerUrl;
				}

				private DOTFAX_COMMUNICATOR_SETTINGS LoadDotFaxNetServerConfig()
				{
					XmlNode xn;
					if((xn = xml_doc.DocumentElement.SelectSingleNode("DOTFAX_NET_SERVER")) != null)
						FB_XML_DESERIALIZER.deserialize_from_xml(DotFaxServerConfig, new XmlNodeReader(xn));

					return DotFaxServerConfig;
				}

				/// <summary>
				/// Edits to DotFaxServerConfig reach the file only when this is called before save,
				/// since save writes xml_doc alone.
				/// </summary>
				public void UpdateDotFaxNetServerNode()
				{
					XmlDocument doc = Program.serialize_DOTFAX_NET_SERVER_CONFIG(DotFaxServerConfig);
					XmlNode new_dot_fax_node = xml_doc.ImportNode(doc.DocumentElement,true);
					XmlNode existing_dot_fax_node = xml_doc.DocumentElement.SelectSingleNode("DOTFAX_NET_SERVER");
					if(existing_dot_fax_node == null)
					{
						// Add new file node...
						xml_doc.DocumentElement.AppendChild(new_dot_fax_node);
					}
					else
					{
						xml_doc.DocumentElement.ReplaceChild(new_dot_fax_node, existing_dot_fax_node);
					}
				}

				public string http_hostname
				{
					get
					{
						return get_url_hostname(PortServerUrl);
					}
				}
				public string PortServerUrl
				{
					get
					{
						return get_xml_node("IPFS/PortServer/PortServerUrl");
					}

					set
					{
						set_xml_node("IPFS/PortServer", "PortServerUrl", value);
					}
				}
				public string ProxyTarget
				{
					get
					{
						return get_xml_node("IPFS/PortServer/ProxyTarget");
					}
					set
					{
						set_xml_node("IPFS/PortServer", "ProxyTarget", value);
					}
				}
				public string ProxyPassword2
				{
					set
					{
						if(value == null)
						{
							del_xml_node("IPFS/PortServer", "ProxyPassword2");
						}
						else
							set_xml_node("IPFS/PortServer", "ProxyPassword2", value);
					}
				}

				public string PortServerProxyUrl
				{
					get
					{
						return get_xml_node("IPFS/PortServer/PortServerProxyUrl");
					}

					set
					{
						set_xml_node("IPFS/PortServer", "PortServerProxyUrl", value);
					}
				}
				public string PortServerName
				{
					get
					{
						return get_xml_node("IPFS/PortServer/PortServerName");
					}

					set
					{
						set_xml_node("IPFS/PortServer", "PortServerName", value);
					}
				}
				public bool Enabled
				{
					set
					{
						set_xml_node("IPFS/PortServer", "Enabled", value ? "1" : "0");
					}
				}
				public string ServerGuid
				{
					get
					{
						string server_guid = get_xml_node("IPFS/PortServer/ServerGuid");
						if(!is_guid_valid(server_guid))
							ServerGuid = server_guid = Guid.NewGuid().ToString("D");
						return server_guid;
					}
					set
					{
						set_xml_node("IPFS/PortServer", "ServerGuid", value);
					}
				}
				public bool LogCompletedEvents
				{
					get
					{
						string s_value = get_xml_node("IPFS/PortServer/LogCompletedEvents");
						// Reads 1, or True in any case, as set; writes 1 or 0.
						return (s_value == "1") || (string.Compare(s_value, bool.TrueString, true) == 0);
					}
					set
					{
						set_xml_node("IPFS/PortServer", "LogCompletedEvents", value ? "1" : "0");
					}
				}
			}

			public class QUEUE_SERV : COMMON_SERV
			{
				public static RESTORE_SYNC rsync = new RESTORE_SYNC();
				public string original_QueueServerUrl;
				/// <summary>
				/// Restored documents below version 6 get the logging section before init.
				/// </summary>
				public QUEUE_SERV(RELOAD_CONFIGS rc, XmlDocument xml_doc, XmlNode File_node_in_global_xml)
				{
					if(rc != null && rc.port_server_qs_xml_doc != null)
					{
						xml_doc = rc.port_server_qs_xml_doc;

						if(rc.original_config_backup_version < 6)
							upgrade_add_LoggingLoaderService(xml_doc, "QUEUE-SERVER.LOG", "NSPSQueueServer");
					}

					init(rc, xml_doc, File_node_in_global_xml);

					original_QueueServerUrl = QueueServerUrl;
				}
				public string http_hostname
				{
					get
					{
						return get_url_hostname(QueueServerUrl);
					}
				}
				public string QueueServerUrl
				{
					get
					{
						return get_xml_node("IPFS/QueueServer/QueueServerUrl");
					}

					set
					{
						set_xml_node("IPFS/QueueServer", "QueueServerUrl", value);
					}
				}
				public string ProxyTarget
				{
					get
					{
						return get_xml_node("IPFS/QueueServer/ProxyTarget");
					}
					set
					{
						set_xml_node("IPFS/QueueServer", "ProxyTarget", value);
					}
				}
				public string ProxyPassword2
				{
					set
					{
						if(value == null)
						{
							del_xml_node("IPFS/QueueServer", "ProxyPassword2");
						}
						else
							set_xml_node("IPFS/QueueServer", "ProxyPassword2", value);
					}
				}

				public string QueueServerProxyUrl
				{
					get
					{
						return get_xml_node("IPFS/QueueServer/QueueServerProxyUrl");
					}

					set
					{
						set_xml_node("IPFS/QueueServer", "QueueServerProxyUrl", value);
					}
				}
				public string QueueServerName
				{
					get
					{
						return get_xml_node("IPFS/QueueServer/QueueServerName");
					}

					set
					{
						set_xml_node("IPFS/QueueServer", "QueueServerName", value);
					}
				}
				public bool Enabled
				{
					set
					{
						set_xml_node("IPFS/QueueServer", "Enabled", value ? "1" : "0");
					}
				}
				public string ServerGuid
				{
					get
					{
						string server_guid = get_xml_node("IPFS/QueueServer/ServerGuid");
						if(!is_guid_valid(server_guid))
							ServerGuid = server_guid = Guid.NewGuid().ToString("D");
						return server_guid;
					}
					set
					{
						set_xml_node("IPFS/QueueServer", "ServerGuid", value);
					}
				}
			}

			public class DATABASE_SERV : COMMON_SERV
			{
				public static RESTORE_SYNC rsync = new RESTORE_SYNC();
				public string original_DatabaseServerUrl;
				public DATABASE_SERV(RELOAD_CONFIGS rc, XmlDocument xml_doc, XmlNode File_node_in_global_xml)
				{
					// A restored document is used only if it has an IPFS/DatabaseServer section;
					// otherwise the file read from disk stays.
					if(rc != null && rc.port_server_ds_xml_doc != null && rc.port_server_ds_xml_doc.DocumentElement.SelectSingleNode("IPFS/DatabaseServer") != null)
					{
						xml_doc = rc.port_server_ds_xml_doc;
						
						// Only adds the filtering settings to an existing logging section; none is
						// created for this server kind.
						if(rc.original_config_backup_version < 6)
						{
							XmlNode log_svc_node = xml_doc.DocumentElement.SelectSingleNode("LoggingLoaderService");
							if(log_svc_node != null)
								upgrade_add_filtering_to_LoggingLoaderService(log_svc_node);
						}
					}

					init(rc, xml_doc, File_node_in_global_xml);

					original_DatabaseServerUrl = DatabaseServerUrl;
				}
				public string http_hostname
				{
					get
					{
						return get_url_hostname(DatabaseServerUrl);
					}
				}
				public string DatabaseServerUrl
				{
					get
					{
						return get_xml_node("IPFS/DatabaseServer/DatabaseServerUrl");
					}

					set
					{
						set_xml_node("IPFS/DatabaseServer", "DatabaseServerUrl", value);
					}
				}
				public string ProxyTarget
				{
					get
					{
						return get_xml_node("IPFS/DatabaseServer/ProxyTarget");
					}
					set
					{
						set_xml_node("IPFS/DatabaseServer", "ProxyTarget", value);
					}
				}

				public string ProxyPassword2
				{
					set
					{
						if(value == null)
						{
							del_xml_node("IPFS/DatabaseServer", "ProxyPassword2");
						}
						else
							set_xml_node("IPFS/DatabaseServer", "ProxyPassword2", value);
					}
				}

				public string DatabaseServerProxyUrl
				{
					get
					{
						return get_xml_node("IPFS/DatabaseServer/DatabaseServerProxyUrl");
					}

					set
					{
						set_xml_node("IPFS/DatabaseServer", "DatabaseServerProxyUrl", value);
					}
				}
				public string DatabaseServerName
				{
					get
					{
						return get_xml_node("IPFS/DatabaseServer/DatabaseServerName");
					}

					set
					{
						set_xml_node("IPFS/DatabaseServer", "DatabaseServerName", value);
					}
				}
				public bool Enabled
				{
					set
					{
						set_xml_node("IPFS/DatabaseServer", "Enabled", value ? "1" : "0");
					}
				}
				public string ServerGuid
				{
					get
					{
						string server_guid = get_xml_node("IPFS/DatabaseServer/ServerGuid");
						if(!is_guid_valid(server_guid))
							ServerGuid = server_guid = Guid.NewGuid().ToString("D");
						return server_guid;
					}
					set
					{
						set_xml_node("IPFS/DatabaseServer", "ServerGuid", value);
					}
				}
			}

			/// <summary>
			/// Wraps the HttpProxyServer section; unlike the server wrappers it has no ServerGuid
			/// and no RESTORE_SYNC.
			/// </summary>
			public class NEW_HTTP_PROXY : COMMON_SERV
			{
				/// <summary>
				/// Proxy URL as loaded; update_http_proxy_watch finds the manager's existing watch
				/// entry by it.
				/// </summary>
				public string original_proxy_url;

				public PROXY_SETUP_INFO psi;

				public NEW_HTTP_PROXY(RELOAD_CONFIGS rc, XmlDocument xml_doc, XmlNode File_node_in_global_xml)
				{
					if(rc != null && rc.port_server_new_http_proxy_xml_doc != null)
						xml_doc = rc.port_server_new_http_proxy_xml_doc;

					init(rc, xml_doc, File_node_in_global_xml);

					// psi reads the Setup child of HttpProxyServer, which is created here when
					// missing.
					psi = new PROXY_SETUP_INFO(get_HttpProxyServer_node());
					original_proxy_url = psi.proxy_url;
				}
				public string AdminPW2
				{
					get
					{
						return get_xml_node("HttpProxyServer/AdminPW2");
					}
					set
					{
						set_xml_node("HttpProxyServer", "AdminPW2", value);
					}
				}
				public bool Enabled
				{
					set
					{
						set_xml_node("HttpProxyServer", "Enabled", value ? "1" : "0");
					}
				}
				public XmlNode get_RoutingTable()
				{
					XmlNode routing_table = get_HttpProxyServer_node();
					XmlNode resp_node = routing_table.SelectSingleNode("RoutingTable");
					if(resp_node == null)
						routing_table.AppendChild(resp_node = xml_doc.CreateElement("RoutingTable"));
					return resp_node;
				}
				/// <summary>
				/// The replacement must belong to xml_doc, as ReplaceChild requires; it takes the
				/// place of the current RoutingTable, which is created first when missing.
				/// </summary>
				public void set_RoutingTable(XmlNode new_RoutingTable)
				{
					XmlNode parent_node = get_HttpProxyServer_node();
					parent_node.ReplaceChild(new_RoutingTable, get_RoutingTable());
				}
				private XmlNode get_HttpProxyServer_node()
				{
					XmlNode node = doc_node.SelectSingleNode("HttpProxyServer");
					if(node == null)
						doc_node.AppendChild(node = xml_doc.CreateElement("HttpProxyServer"));

					return node;
				}
				public string[] get_proxy_urls_from_target_url(string route_to_url)
				{
					List<string>	url_list = new List<string>();
					if(doc_node != null)
					{
						XmlNode RoutingTable = get_RoutingTable();
						string xpath = RoutingTable.SelectSingleNode("Group") != null ? "Group/Route" : "Route";

						foreach(XmlNode route in RoutingTable.SelectNodes(xpath))
						{
							string to_url_str = route.InnerText;
							if(!psi.proxy_on_local_iis)
							{
								Uri u = new Uri(to_url_str);
								if(String.Compare(u.Host, "localhost", true) == 0 || u.Host == "127.0.0.1")
									continue;
							}

							// A route whose text differs still matches when its host is a local
							// name and swapping in any local host name, with the port kept only
							// when it is not the default, reproduces route_to_url.
							if(String.Compare(to_url_str, route_to_url, true) != 0)
							{
								// it is okay to match from local host name list if proxy is on local_iis
								if(!Program.is_host_in_local_list(to_url_str))
									continue;
					
								bool found = false;
								foreach(string host_in_list in Program.get_local_host_list())
								{
									Uri dyn_u = new Uri(to_url_str);
									string str_port = string.Empty;
									if(dyn_u.Port != Program.default_port_from_url(to_url_str))
										str_port = ":" + dyn_u.Port;
							
									string dyn_route = dyn_u.Scheme + "://" + host_in_list + str_port + dyn_u.PathAndQuery;
									if(String.Compare(dyn_route, route_to_url, true) == 0)
									{
										found = true;
										break;
									}
								}
								if(!found)
									continue;
							}

							string group_name = null;
							// For flat routes the parent is RoutingTable itself, so its Default
							// and Name children decide the group name the same way.
							if(!Program.get_xml_bool(route.ParentNode, "Default", false))
								group_name = XmlDoc.GetElementText(route.ParentNode, "Name");
							string proxy_url = psi.proxy_url;
							if(!string.IsNullOrEmpty(group_name))
								append_query_field(ref proxy_url, "_g", group_name);
							string target_step_str = Program.get_attr_value(route, "Target");
							if(!string.IsNullOrEmpty(target_step_str))
								append_query_field(ref proxy_url, string.IsNullOrEmpty(group_name) ? "target" : "_t", target_step_str);

							url_list.Add(proxy_url);
						}
					}
					return url_list.ToArray();
				}
				/// <summary>
				/// Adds ? before the first field and &amp; before later ones; name and value are
				/// inserted as given.
				/// </summary>
				private void append_query_field(ref string url, string name, string value)
				{
					// if contains 'proxy.aspx' then must already be proxy-like url
					url = url + (!url.Contains("?") ? "?" : "&");
					url = url + string.Format("{0}={1}", name, value);
				}
				/// <summary>
				/// Compares only the query fields of the URL with grouped routes. A missing _g
				/// matches only groups marked Default, _t is preferred over target, and an empty
				/// target matches only routes without a Target attribute. Returns true on the first
				/// route passing both tests.
				/// </summary>
				public bool is_proxy_url(string full_proxy_url)
				{
					if(doc_node != null && Program.is_valid_url(full_proxy_url))
					{
						// base match is targeted at 'proxy.aspx' urls...
						NameValueCollection query = HttpUtility.ParseQueryString(new Uri(full_proxy_url).Query);
						string group_name = query["_g"];
						string target_step_str = query["_t"];
						if(target_step_str == null)
							target_step_str = query["target"];
				
						XmlNode RoutingTable = get_RoutingTable();
						foreach(XmlNode route in RoutingTable.SelectNodes("Group/Route"))
						{
							if(string.IsNullOrEmpty(group_name))
							{
								if(!Program.get_xml_bool(route.ParentNode, "Default", false))
									continue;
							}
							else if(String.Compare(group_name, XmlDoc.GetElementText(route.ParentNode, "Name"), true) != 0)
								continue;
							
							string target_step_2 = Program.get_attr_value(route, "Target");
							if(string.IsNullOrEmpty(target_step_str))
							{
								if(!string.IsNullOrEmpty(target_step_2))
									continue;
							}
							else if(String.Compare(target_step_str, target_step_2, true) != 0)
								continue;

							return true;
						}
					}
					return false;
				}
				/// <summary>
				/// _t is preferred over target; an invalid URL, or neither field, gives an empty
				/// string.
				/// </summary>
				public string get_target(string proxy_url)
				{
					if(!Program.is_valid_url(proxy_url))
						return string.Empty;

					NameValueCollection query = HttpUtility.ParseQueryString(new Uri(proxy_url).Query);
					string target_step_str = query["_t"];
					if(target_step_str == null)
						target_step_str = query["target"];
					return target_step_str == null ? string.Empty : target_step_str;
				}

				/// <summary>
				/// A missing or empty element reads as an empty string; HttpProxyServer is created
				/// on first use when missing.
				/// </summary>
				public string GETResponse
				{
					get
					{
						string value = XmlDoc.GetElementText(get_HttpProxyServer_node(), "GETResponse");
						return string.IsNullOrEmpty(value) ? string.Empty : value;
					}
					set
					{
						XmlDoc.SetElementText(get_HttpProxyServer_node(), "GETResponse", value);
					}
				}
				public string GETProxyUrl
				{
					get
					{
						string value = XmlDoc.GetElementText(get_HttpProxyServer_node(), "GETProxyUrl");
						return string.IsNullOrEmpty(value) ? string.Empty : value;
					}
					set
					{
						XmlDoc.SetElementText(get_HttpProxyServer_node(), "GETProxyUrl", value);
					}
				}
				public string GETRedirect
				{
					get
					{
						string value = XmlDoc.GetElementText(get_HttpProxyServer_node(), "GETRedirect");
						return string.IsNullOrEmpty(value) ? string.Empty : value;
					}
					set
					{
						XmlDoc.SetElementText(get_HttpProxyServer_node(), "GETRedirect", value);
					}
				}
			}

			/// <summary>
			/// Wraps the legacy proxy file at a fixed path under the install directory. A null
			/// document is accepted and gives an empty original URL.
			/// </summary>
			public class OLD_HTTP_PROXY
			{
				public DRIVERS_CONFIG drivers_cfg;

				public XmlDocument xml_doc;
				public XmlNode doc_node;

				public PROXY_SETUP_INFO psi;

				public string original_proxy_url;

				public OLD_HTTP_PROXY(XmlDocument xml_doc, DRIVERS_CONFIG drivers_cfg)
				{
					this.xml_doc = xml_doc;
					doc_node = xml_doc != null ? xml_doc.DocumentElement : null;

					psi = new PROXY_SETUP_INFO(doc_node);

					this.drivers_cfg = drivers_cfg;

					original_proxy_url = doc_node != null ? psi.proxy_url : string.Empty;
				}
				/// <summary>
				/// On any load error both the document and its root become null, so save then
				/// writes nothing.
				/// </summary>
				public void load_proxy_xml()
				{
					try
					{
						xml_doc = new XmlDocument();
						xml_doc.Load(proxy_xml_filename);
						doc_node = xml_doc.DocumentElement;
					}
					catch
					{
						xml_doc = null;
						doc_node = null;
					}
				}

				public void save()
				{
					if(xml_doc != null)
						xml_doc.Save(proxy_xml_filename);
				}

				public string proxy_password2
				{
					get
					{
						string pw2 = XmlDoc.GetElementText(doc_node, "PW2");
						return pw2 == null ? string.Empty : pw2;
					}
					set
					{
						XmlDoc.SetElementText(doc_node, "PW2", value);
					}
				}
				/// <summary>
				/// bool.TryParse accepts only true or false text in any case, so 1 reads as false,
				/// as does missing text.
				/// </summary>
				public bool RequireSecure
				{
					get
					{
						bool secure = false;
						string secure_str = XmlDoc.GetElementText(doc_node, "RequireSecure");
						if(!string.IsNullOrEmpty(secure_str))
							bool.TryParse(secure_str, out secure);
						return secure;
					}

					set
					{
						XmlDoc.SetElementText(doc_node, "RequireSecure", value.ToString());
					}
				}

				public static string proxy_xml_filename
				{
					get
					{
						return Path.Combine(Program.get_install_dir(), "Http Proxy\\Bin\\ipfsproxy.xml");
					}
				}

				/// <summary>
				/// Returns flat RoutingTable/Route entries only.
				/// </summary>
				public XmlNodeList get_router_list()
				{
					return doc_node.SelectNodes("RoutingTable/Route");
				}
			}

			/// <summary>
			/// Reads and writes attributes of the Setup child of the given node; every access,
			/// getters included, adds Setup when it is missing. Copies of the struct share the same
			/// node.
			/// </summary>
			public struct PROXY_SETUP_INFO
			{
				XmlNode cfg_node;
				public PROXY_SETUP_INFO(XmlNode cfg_node)
				{
					this.cfg_node = cfg_node;
				}
				public string proxy_url
				{
					get
					{
						string url = Program.get_attr_value(get_Setup_node(), "Url");
						Uri parsed_url;
						if(!Uri.TryCreate(url, UriKind.Absolute, out parsed_url))
							url = "https://" + Program.get_dns_compatible_machine_name() + "/nsps/nsps.aspx";
						return url;
					}
					set
					{
						Program.set_attr_value(get_Setup_node(), "Url", value);
					}
				}
				public bool proxy_on_local_iis
				{
					get
					{
						// A missing Local attribute means local; otherwise 1, or True in any case.
						string local = Program.get_attr_value(get_Setup_node(), "Local");
						if(string.IsNullOrEmpty(local))
							return true;
						return local == "1" || string.Compare(local, bool.TrueString, true) == 0;
					}
					set
					{
						Program.set_attr_value(get_Setup_node(), "Local", value ? "1" : "0");
					}
				}
				public bool proxy_is_used
				{
					get
					{
						// Unlike Local, a missing Enabled attribute means not used.
						string enabled = Program.get_attr_value(get_Setup_node(), "Enabled");
						if(string.IsNullOrEmpty(enabled))
							return false;
						return enabled == "1" || string.Compare(enabled, bool.TrueString, true) == 0;
					}
					set
					{
						Program.set_attr_value(get_Setup_node(), "Enabled", value ? "1" : "0");
					}
				}
				private XmlNode get_Setup_node()
				{
					XmlNode node = cfg_node.SelectSingleNode("Setup");
					return node == null ? XmlDoc.AddElement(cfg_node, "Setup") : node;
				}
			}

			/// <summary>
			/// One server's data for a server-record command; as a struct it is copied on
			/// assignment, which add_rsync_db_actions relies on.
			/// </summary>
			private struct SVR_INFO
			{
				public PORT_SERVER_DB	db;
				public IPFS_CONFIG_COMMANDS		cmd;
				public string server_guid;
				public bool installed;
				public string server_id;
				public string url;
				public string proxy_url;
				public PORT_SERVER_TYPE server_type;
			}

			/// <summary>
			/// Installed servers get UpdateServer with GUID, type, id, URL and proxy URL; the rest
			/// get RemoveServer with GUID and type only. The list alternates names and values, and
			/// the action text is appended to si.cmd.
			/// </summary>
			private void add_server_db_action(ref SVR_INFO si)
			{
				string act;
				List<string> list = new List<string>();
				if(si.installed)
				{
					list.Add("ServerGuid");
					list.Add(si.server_guid);
					list.Add("ServerType");
					list.Add(si.server_type.ToString());
					list.Add("ServerId");
					list.Add(si.server_id);
					list.Add("Url");
					list.Add(si.url);
					list.Add("ProxyUrl");
					list.Add(si.proxy_url);
					act = "UpdateServer";
				}
				else
				{
					list.Add("ServerGuid");
					list.Add(si.server_guid);
					list.Add("ServerType");
					list.Add(si.server_type.ToString());
					act = "RemoveServer";
				}
				IPFS_DB_ACTION dbact = new IPFS_DB_ACTION(act, (string)null, list.ToArray(), false, si.db);
				si.cmd.AddRaw(dbact.GetText());
			}

			/// <summary>
			/// Each GUID replaced by a restore becomes a RemoveServer action; new_si is a copy, so
			/// si keeps the local server's values.
			/// </summary>
			private void add_rsync_db_actions(ref SVR_INFO si, RESTORE_SYNC rsync)
			{
				foreach(Guid delete_guid in rsync.delete_guid_on_save)
				{
					SVR_INFO new_si = si;
					new_si.server_guid = delete_guid.ToString("D");
					new_si.installed = false;

					add_server_db_action(ref new_si);
				}
			}

			public void set_port_count(DRIVERS_CONFIG drivers_cfg, int port_count)
			{
				SetupFaxHardware.SetRegStrValue(drivers_cfg.DocumentElement, "port_count", port_count.ToString());
			}

			/// <summary>
			/// Acts only when installed differs from the global Enabled attribute, or always in
			/// wizard mode. The service is named after the config file without its extension, so
			/// Foo.xml gives Foo, and is set to automatic start when installed and to demand start
			/// otherwise. A service failure is shown but does not stop the save.
			/// </summary>
			public void update_global_xml_and_service(COMMON_SERV srv)
			{
				XmlAttribute Enabled_node;
				if(srv.installed != srv.loader_File_enabled(out Enabled_node) || Program.wizard_mode)
				{
					string Enabled_str = srv.installed ? "1" : "0";
					if(Enabled_node == null)
						XmlDoc.AddAttribute(srv.File_node_in_global_xml, "Enabled", Enabled_str);
					else
						Enabled_node.Value = Enabled_str;

					// The global file is written on each change, so once per wrapper that needs
					// one.
					global_xml.save();

					// update startup type of the service --
					Win32SCManager scm = new Win32SCManager();
					if(!scm.cfg_service(Path.GetFileNameWithoutExtension(srv.xml_filename), srv.installed ? Win32SCManager.ServiceStartType.AutoStart : Win32SCManager.ServiceStartType.DemandStart))
					{
						MessageBox.Show(null, scm.m_last_error_str, Program.get_product_name(), MessageBoxButtons.OK, MessageBoxIcon.Error);
					}
				}
			}
			/// <summary>
			/// Sends one command batch of server-record updates to the servers database and reads
			/// the results. Returns false when no ServersDb entry is found, the send fails or a
			/// name conflict is reported.
			/// </summary>
			public bool update_server_list()
			{
				// Get the DB settings used by servers...
				PORT_SERVER_DB	server_db = null;
				{
					// get_db_cfg gives each type's settings from the first server that has them,
					// and the first ServersDb entry is used.
					foreach(PORT_SERVER_DB db in get_db_cfg())
					{
						if(db.type == PORT_SERVER_DB_TYPE.ServersDb)
						{
							server_db = db;
							break;
						}
					}
					if(server_db == null)
						return false;
				}

				// Add the command to send to the CS...
				IPFS_CONFIG_COMMANDS cmds = new IPFS_CONFIG_COMMANDS(null);
				UPDATE_REMOTE_SERVERS	remote;
				{
					remote = new UPDATE_REMOTE_SERVERS();

					cmds.BeginSection("Commands");
					{
						// install or remove server records for the local server...
						SVR_INFO cs_si = new SVR_INFO();
						cs_si.db = server_db;
						cs_si.cmd = cmds;
						cs_si.server_type = PORT_SERVER_TYPE.CS;
						cs_si.server_guid = cs.ServerGuid;
						cs_si.installed = cs.installed;
						cs_si.server_id = cs.ConnectionServerName;
						cs_si.url = cs.ConnectionServerUrl;
						cs_si.proxy_url = cs.ConnectionServerProxyUrl;

						SVR_INFO ps_si = new SVR_INFO();
						ps_si.db = server_db;
						ps_si.cmd = cmds;
						ps_si.server_type = PORT_SERVER_TYPE.PS;
						ps_si.server_guid = ps.ServerGuid;
						ps_si.installed = ps.installed;
						ps_si.server_id = ps.PortServerName;
						ps_si.url = ps.PortServerUrl;
						ps_si.proxy_url = ps.PortServerProxyUrl;

						SVR_INFO qs_si = new SVR_INFO();
						qs_si.db = server_db;
						qs_si.cmd = cmds;
						qs_si.server_type = PORT_SERVER_TYPE.QS;
						qs_si.server_guid = qs.ServerGuid;
						qs_si.installed = qs.installed;
						qs_si.server_id = qs.QueueServerName;
						qs_si.url = qs.QueueServerUrl;
						qs_si.proxy_url = qs.QueueServerProxyUrl;

						SVR_INFO ds_si = new SVR_INFO();
						ds_si.db = server_db;
						ds_si.cmd = cmds;
						ds_si.server_type = PORT_SERVER_TYPE.DS;
						ds_si.server_guid = ds.ServerGuid;
						ds_si.installed = ds.installed;
						ds_si.server_id = ds.DatabaseServerName;
						ds_si.url = ds.DatabaseServerUrl;
						ds_si.proxy_url = ds.DatabaseServerProxyUrl;

						// install or remove server records for remote servers being replaced by the local server...
						add_rsync_db_actions(ref cs_si, CON_SERV.rsync);
						// Removals of replaced GUIDs are queued before any record of the local
						// servers.
						add_rsync_db_actions(ref ps_si, PORT_SERV.rsync);
						add_rsync_db_actions(ref qs_si, QUEUE_SERV.rsync);
						add_rsync_db_actions(ref ds_si, DATABASE_SERV.rsync);

						// Add the actions in an order that they can be processed properly...
						if(!cs_si.installed)
						{
							// With the CS not installed its record goes first, followed by PS, QS
							// and DS; when installed it goes last, after DS, QS and PS.
							add_server_db_action(ref cs_si);
							add_server_db_action(ref ps_si);
							add_server_db_action(ref qs_si);
							add_server_db_action(ref ds_si);
						}
						else
						{
							add_server_db_action(ref ds_si);
							add_server_db_action(ref qs_si);
							add_server_db_action(ref ps_si);
							add_server_db_action(ref cs_si);
						}
					}
					cmds.EndSection();

					// A failed send returns false with nothing changed locally; on success each
					// result element is checked in turn.
					if(cmds.send(30000))
					{
						string name_conflict_errs = string.Empty;

						foreach(XmlNode result in cmds.response_node.SelectNodes("*"))
						{
							string server_id = XmlDoc.GetElementText(result, "ServerId");

							if(XmlDoc.GetElementInt(result, "OtherServers", 0) != 0)
							{
								// Don't permit DS installs when enabling others...
								string install_type_str = null;
								// For DS the continue moves to the next result, so its
								// NameConflict and Changed flags are not examined.
								PORT_SERVER_TYPE server_type = (PORT_SERVER_TYPE)Enum.Parse(typeof(PORT_SERVER_TYPE), XmlDoc.GetElementText(result, "ServerType"));
								switch(server_type)
								{
									case PORT_SERVER_TYPE.DS:
										continue;
									case PORT_SERVER_TYPE.CS:
										// This writes the server's own Enabled element, so the
										// file is saved disabled while installed stays true.
										cs.Enabled = false;
										install_type_str = "Connection Servers";
										break;
									case PORT_SERVER_TYPE.PS:
										ps.Enabled = false;
										install_type_str = "Port Servers";
										break;
									case PORT_SERVER_TYPE.QS:
										qs.Enabled = false;
										install_type_str = "Queue Servers";
										break;
								}
								if(name_conflict_errs.Length > 0)
									name_conflict_errs += "\r\n\r\n";
								name_conflict_errs += "Because other " +  install_type_str + " have been installed, the new server '" + server_id + "' has been created in a disabled state.  Use the Port Server Manager to enable the server when it is ready to be used.";
							}

							if(XmlDoc.GetElementInt(result, "NameConflict", 0) != 0)
							{
								// Returning here aborts save before any file is written, though
								// earlier results may already have set Enabled to 0 in memory.
								MessageBox.Show(null, "Another server is using the name '" + server_id + "'.\r\n\r\nA unique name is required", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
								return false;
							}

							if(XmlDoc.GetElementInt(result, "Changed", 0) != 0)
							{
								// Detect modified servers integrity... 
								foreach(XmlNode svr in result.SelectNodes("Server"))
								{
									string server_guid_str = XmlDoc.GetElementText(svr, "ServerGuid").ToLower();
									Guid server_guid = new Guid(server_guid_str);

									// Servers that are local, awaiting removal or already queued
									// are skipped, so only other servers are notified, each once.
									if(				string.Compare(server_guid_str, cs.ServerGuid, true) != 0 
										&&			string.Compare(server_guid_str, ps.ServerGuid, true) != 0
										&&			string.Compare(server_guid_str, qs.ServerGuid, true) != 0
										&&			string.Compare(server_guid_str, ds.ServerGuid, true) != 0

										&& !CON_SERV.rsync.delete_guid_on_save.Contains(server_guid)
										&& !PORT_SERV.rsync.delete_guid_on_save.Contains(server_guid)
										&& !QUEUE_SERV.rsync.delete_guid_on_save.Contains(server_guid)
										&& !DATABASE_SERV.rsync.delete_guid_on_save.Contains(server_guid)

										&& !remote.ContainsKey(server_guid_str)
									)
									{
										SERVER_RECORD sr = new SERVER_RECORD();
										// The stored AdminPassword is passed through Program.pw2
										// with true before it is sent as PW2.
										sr.AdminPassword2 = Program.pw2(XmlDoc.GetElementText(svr, "AdminPassword"), true);
										sr.Url = XmlDoc.GetElementText(svr, "Url");
										sr.ServerType = (PORT_SERVER_TYPE)Enum.Parse(typeof(PORT_SERVER_TYPE), XmlDoc.GetElementText(svr, "ServerType"));

										remote.Add(server_guid_str, sr);
									}
								}
							}
						}

						// [optionally] show a message what servers are installed but disabled...
						if(name_conflict_errs.Length > 0)
							MessageBox.Show(null, name_conflict_errs, "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);

						// [optionally] refresh remote servers if any 'Changed' are detected...
						if(remote.Count > 0)
						{
							// The dialog runs the UPDATE_REMOTE_SERVERS steps and is shown only
							// when at least one remote server changed.
							using (ActionDialog dlgAction = new ActionDialog(remote))
								dlgAction.ShowDialog();
							Application.DoEvents();
						}
			
						return true;
					}
				}
				return false;
			}

			/// <summary>
			/// Writes db_list into the IPFS/Server section of each of the four server files,
			/// keeping only the types allowed for that kind. Types absent from db_list are left as
			/// they are in each file.
			/// </summary>
			public void set_db_cfg(List<PORT_SERVER_DB> db_list)
			{
				// Write out different DATABASE settings to the various server config files...
				foreach(COMMON_SERV svr_info in new COMMON_SERV[] { cs, ps, qs, ds })
				{
					// A server whose file lacks IPFS/Server is skipped entirely.
					XmlNode db_infos = svr_info.doc_node.SelectSingleNode("IPFS/Server");
					if(db_infos != null)
					{
						// -- Remove any disallowed DB types from db_list --
						List<PORT_SERVER_DB> allowed_db_list = new List<PORT_SERVER_DB>();
						foreach(PORT_SERVER_DB db_info in db_list)
						{
							{
								PORT_SERVER_DB_TYPE[] allowed_db_types;
								// The allowed list is chosen by object identity with the four
								// server fields.
								if(svr_info == cs)
									allowed_db_types = DRIVERS_CONFIG.allowed_CS_db_types;
								else
									if(svr_info == ps)
									allowed_db_types = DRIVERS_CONFIG.allowed_PS_db_types;
								else
									if(svr_info == qs)
									allowed_db_types = DRIVERS_CONFIG.allowed_QS_db_types;
								else
									allowed_db_types = DRIVERS_CONFIG.allowed_DS_db_types;

								// Every node of a disallowed type is removed, even where the file
								// had its own settings for it.
								if(Array.IndexOf(allowed_db_types, db_info.type) < 0)
								{
									// Remove the db nodes for this type...
									foreach(XmlNode ToRemove in db_infos.SelectNodes(db_info.type.ToString()))
										db_infos.RemoveChild(ToRemove);
									continue;
								}
							}

							// This one is good...
							allowed_db_list.Add(db_info);
						}

						// -- Now, Rationalize existing setup with all allowed DB types --
						if(allowed_db_list.Count > 0)
						{
							// Groups entries by type so each type's nodes are rewritten together;
							// SortedList keeps the groups in enum value order.
							SortedList<PORT_SERVER_DB_TYPE, List<PORT_SERVER_DB>> groups = new SortedList<PORT_SERVER_DB_TYPE, List<PORT_SERVER_DB>>();
							foreach(PORT_SERVER_DB db_info in allowed_db_list)
							{
								List<PORT_SERVER_DB> list;
								if(!groups.TryGetValue(db_info.type, out list))
									groups.Add(db_info.type, list = new List<PORT_SERVER_DB>());
								list.Add(db_info);
							}

							foreach(KeyValuePair<PORT_SERVER_DB_TYPE, List<PORT_SERVER_DB>> pair in groups)
							{
								List<XmlNode> reusable_nodes = new List<XmlNode>();

								int desired_node_count = pair.Value.Count;
								// Example: two BillingDb entries and three BillingDb nodes clear
								// and reuse the first two nodes and remove the third; one node and
								// two entries reuse it and append a second.
								foreach(XmlNode db_node in db_infos.SelectNodes(pair.Key.ToString()))
								{
									if(reusable_nodes.Count < desired_node_count)
									{
										PORT_SERVER_DB.remove_db_nodes(db_node);
										reusable_nodes.Add(db_node);
									}
									else
										db_infos.RemoveChild(db_node);
								}
						
								while(reusable_nodes.Count < desired_node_count)
									reusable_nodes.Add(XmlDoc.AddElement(db_infos, pair.Key.ToString()));

								// Entries fill nodes in list order, so the first entry lands in
								// the first existing node.
								for(int i = 0; i < reusable_nodes.Count; i++)
									pair.Value[i].save_to_xml(reusable_nodes[i]);
							}
						}
					}
				}
			}
			public List<PORT_SERVER_DB> get_db_cfg()
			{
				return get_db_cfg(null, null);
			}
			/// <summary>
			/// Lists settings for every database type in enum order, limited to only_these_types
			/// when given. Each node gives one entry, with its Failover children as the
			/// failover_list. Without alternate_ipfs_node a type missing from every server still
			/// gives an empty entry; with it, missing types are left out.
			/// </summary>
			public List<PORT_SERVER_DB> get_db_cfg(XmlNode alternate_ipfs_node, List<PORT_SERVER_DB_TYPE> only_these_types)
			{
				List<PORT_SERVER_DB> db_list = new List<PORT_SERVER_DB>();
				foreach(PORT_SERVER_DB_TYPE db_type in Enum.GetValues(typeof(PORT_SERVER_DB_TYPE)))
				{
					if(only_these_types == null || only_these_types.Contains(db_type))
					{
						string db_node_xpath = "IPFS/Server/" + db_type.ToString();

						XmlNodeList db_nodes;
						if(alternate_ipfs_node == null)
						{
							// First non-blank in order of preference...
							db_nodes = locate_db_node(db_node_xpath);
							if(db_nodes == null)
							{
								// The placeholder has empty strings and the UNKNOWN interface
								// type, since no node is parsed.
								db_list.Add(new PORT_SERVER_DB(db_type, null));
								continue;
							}
						}
						else
						{
							db_nodes = alternate_ipfs_node.SelectNodes(db_node_xpath);
							if(db_nodes.Count == 0)
								continue;
						}

						foreach(XmlNode db_node in db_nodes)
						{
							PORT_SERVER_DB new_db_info = new PORT_SERVER_DB(db_type, db_node);

							foreach(XmlNode failover in db_node.SelectNodes("Failover"))
							{
								if(new_db_info.failover_list == null)
									new_db_info.failover_list = new List<PORT_SERVER_DB>();
								new_db_info.failover_list.Add(new PORT_SERVER_DB(db_type, failover));
							}

							db_list.Add(new_db_info);
						}
					}
				}

				return db_list;
			}
			/// <summary>
			/// Takes the first server, in the order CS, PS, QS, DS, that has any node at the path;
			/// servers not loaded are skipped.
			/// </summary>
			private XmlNodeList locate_db_node(string xpath)
			{
				foreach(COMMON_SERV svr_info in new COMMON_SERV[] { cs, ps, qs, ds })
				{
					if(svr_info != null)
					{
						XmlNodeList db = svr_info.doc_node.SelectNodes(xpath);
						if(db.Count > 0)
							return db;
					}
				}
				return null;
			}
			/// <summary>
			/// Rebuilds a URL with any of host, port and path replaced; null keeps the parsed host
			/// or path, and int.MinValue keeps the parsed port. On any exception it falls back to
			/// url_str.
			/// </summary>
			public static string modify_url_str(string url_str, string new_hostname, int new_port_number, int defaut_port_number, string new_path_and_query)
			{
				try
				{
					// Support 'dynamic' endpoint path (eg 'http://_// or http://_/' converted to a real host/path later)
					int slashslash_pos = url_str.IndexOf("/:");
					if(slashslash_pos < 0)
						if((slashslash_pos = url_str.IndexOf("///")) > 0)
							++slashslash_pos;
					if(slashslash_pos > 0)
						url_str = url_str.Substring(0,slashslash_pos+1) + "host" + url_str.Substring(slashslash_pos+1);

					Uri dyn_u = new Uri(url_str);

					if(new_port_number == int.MinValue)
						new_port_number = dyn_u.Port;

					string new_port_str = string.Empty;
					// The port is written only when it differs from defaut_port_number: 8080 with
					// default 80 gives :8080, while 80 gives nothing.
					if(new_port_number != defaut_port_number)
						new_port_str = ":" + new_port_number;

					if(new_hostname == null)
						new_hostname = dyn_u.Host;

					if(new_path_and_query == null)
						new_path_and_query = dyn_u.PathAndQuery;
					else
					{
						new_path_and_query = new_path_and_query.Trim();
						// Trimmed; a non-empty path gains a leading slash, so x/y becomes /x/y.
						if(new_path_and_query != string.Empty && new_path_and_query[0] != '/')
							new_path_and_query = "/" + new_path_and_query;
					}

					if(new_hostname == string.Empty)
						return dyn_u.Scheme + "://" + new_port_str + new_path_and_query;
					else
					{
						dyn_u = new Uri(dyn_u.Scheme + "://" + new_hostname + new_port_str + new_path_and_query);
						// OriginalString returns the text as built rather than Uri's normalized
						// form.
						return dyn_u.OriginalString;
					}
				}
				catch
				{
				}
				return url_str;
			}
		}	// --- class PORT_SERVER_XML
	}	// --- class DRIVERS_CONFIG : XmlDocument
}	// --- namespace TalriVia    
