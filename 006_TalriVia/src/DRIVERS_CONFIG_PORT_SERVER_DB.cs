/*
 * Holds one database setting of the servers and converts it to and from its XML element. The node
 * constructor reads connection fields, group, password and RADIUS options and turns missing
 * strings into empty ones, and get_db_cfg attaches failovers afterwards. save_to_xml writes only
 * the fields that fit the interface type into an element first cleared by remove_db_nodes, and the
 * copy members make deep copies of RADIUS servers and failover chains.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace TalriVia
{
	internal partial class DRIVERS_CONFIG : System.Xml.XmlDocument
	{
		/// <summary>
		/// Member names double as element names under IPFS/Server through ToString, and get_db_cfg
		/// walks them in value order, so renaming or renumbering a member changes the stored
		/// layout.
		/// </summary>
		internal enum PORT_SERVER_DB_TYPE
		{
			AccountsDb = 0,
			RcvRoutingDb = 1,
			SndRoutingDb = 2,
			ServersDb = 3,
			ServerAlertsDb = 4,
			ClientLogsDb = 5,
			BillingDb = 6,
			QueueSndDb = 7,
			QueueRcvDb = 8,
			CalledNumbersDb = 9
		}
		internal class PORT_SERVER_DB
		{
			public enum INTERFACE_TYPE
			{
				UNKNOWN = 0,
				MSSQL,
				OLEDB,
				SQLCE,
				MySQL,
				RADIUS,
				ExternalProvider,	// 'DbProvider' element contains a dll name that provides database functionality...
				Multi
			}
			public const string INTERFACE_MySQL_str = "MySQL";
			public const string INTERFACE_SQL_str = "SQL Server";
			public const string INTERFACE_SQLCE_str = "SQL Server Compact";
			/// <summary>
			/// Also used as the name of the element holding RADIUS settings.
			/// </summary>
			public const string INTERFACE_RADIUS_str = "RADIUS";
			public const string INTERFACE_ExternalDbProvider_str = "External Provider";
			public const string DB_PROVIDER_DLL_INTERNAL = "IPFSServerDatabase.dll";
			public const string DB_PROVIDER_DLL_RADIUS = "IPFSServerRADIUS.dll";

			public class RADIUS_CONFIG
			{
				public const int DEFAULT_SEND_TIMEOUT_MS = 500;
				public const int DEFAULT_MAX_SEND_ATTEMPTS = 3;
				[Flags]
				public enum CALLED_NUMBERS_SUPPORT
				{
					None					= 0,
					HighLevelStartSession	= 1,
					HighLevelEndSession		= 2,
					InStreamStartSession	= 4,
					InStreamEndSession		= 8,
				}
				/// <summary>
				/// Equals 12, that is 4 | 8; save_to_xml writes CalledNumbersSupport only when the
				/// value differs from this combination.
				/// </summary>
				public const CALLED_NUMBERS_SUPPORT DEFAULT_CALLED_NUMBERS_SUPPORT = CALLED_NUMBERS_SUPPORT.InStreamStartSession | CALLED_NUMBERS_SUPPORT.InStreamEndSession;

				public int send_timeout_ms = DEFAULT_SEND_TIMEOUT_MS;
				public int max_send_attempts = DEFAULT_MAX_SEND_ATTEMPTS;
				public List<SERVER> server_list = new List<SERVER>();
				public bool log_packets = false;
				public bool send_empty_strings = false;
				public CALLED_NUMBERS_SUPPORT called_numbers_support = DEFAULT_CALLED_NUMBERS_SUPPORT;

				// v9.0.0 UUID settings...
				public bool uuid_mode = false;
				public int uuid_format = 0;	// See (0 == toRFC2396)

				public class SERVER
				{
					public string host;
					public string shared_secret;

					public string get_host_only()
					{
						if(!host.StartsWith("http", StringComparison.OrdinalIgnoreCase))
						{
							int c = host.LastIndexOf(':');
							if(c >= 0)
								return host.Substring(0, c);
						}
						return host;
					}
					public string get_port_only()
					{
						if(!host.StartsWith("http", StringComparison.OrdinalIgnoreCase))
						{
							int c = host.LastIndexOf(':');
							if(c >= 0)
								return host.Substring(c+1);
						}
						return string.Empty;
					}

					public SERVER copy()
					{
						SERVER s = new SERVER();
						s.host = this.host;
						s.shared_secret = this.shared_secret;
						return s;
					}
				}
				/// <summary>
				/// Deep copy: servers are copied one by one, so edits to the copy leave the source
				/// untouched.
				/// </summary>
				public RADIUS_CONFIG copy()
				{
					RADIUS_CONFIG r = new RADIUS_CONFIG();
					foreach(SERVER s in this.server_list)
						r.server_list.Add(s.copy());
					r.send_timeout_ms = this.send_timeout_ms;
					r.max_send_attempts = this.max_send_attempts;
					r.log_packets = this.log_packets;
					r.send_empty_strings = this.send_empty_strings;
					r.called_numbers_support = this.called_numbers_support;
					r.uuid_mode = this.uuid_mode;
					r.uuid_format = this.uuid_format;
					return r;
				}
			}

			public PORT_SERVER_DB_TYPE type;

			public string sql_server;
			public string sql_user_name;
			public string sql_user_password;
			public string database;
			public string table;
			public INTERFACE_TYPE db_interface_type;
			public string db_provider;
			public string db_group;
			public int db_group_order;
			public bool read_only;
			public int connect_seconds;
		
			/// <summary>
			/// Null when there is no Failover element; otherwise each entry is a full setting of
			/// the same type.
			/// </summary>
			public List<PORT_SERVER_DB> failover_list;

			// RADIUS Config...
			public RADIUS_CONFIG radius;

			/// <summary>
			/// A null node gives an empty setting with UNKNOWN interface type and default RADIUS
			/// options.
			/// </summary>
			public PORT_SERVER_DB(PORT_SERVER_DB_TYPE type, XmlNode node)
			{
				this.type = type;
				radius = new RADIUS_CONFIG();

				if(node != null)
				{
					sql_server = XmlDoc.GetElementText(node, "SqlServer");
					sql_user_name = XmlDoc.GetElementText(node, "UserName");
					database = XmlDoc.GetElementText(node, "Database");
					table = XmlDoc.GetElementText(node, "Table");
					db_provider = XmlDoc.GetElementText(node, "DbProvider");
					// Runs after sql_server and db_provider are read, because get_interface_type
					// decides from those fields.
					db_interface_type = get_interface_type(node);
					db_group = parse_DbGroup(node, out db_group_order);
					read_only = Program.parse_bool_str(XmlDoc.GetElementText(node, "ReadOnly"), false);
					connect_seconds = XmlDoc.GetElementInt(node, "ConnectSeconds", 0);

					// A plain Password element takes precedence; otherwise PW2 is passed through
					// Program.pw2 with false, the opposite flag to the one save_to_xml uses when
					// writing PW2.
					sql_user_password = XmlDoc.GetElementText(node, "Password");
					if(string.IsNullOrEmpty(sql_user_password))
					{
						sql_user_password = XmlDoc.GetElementText(node, "PW2");
						if(!string.IsNullOrEmpty(sql_user_password))
							sql_user_password = Program.pw2(sql_user_password, false);
					}

					// Load RADIUS Config...
					XmlNode RADIUS_node = node.SelectSingleNode(INTERFACE_RADIUS_str);
					if(RADIUS_node != null)
					{
						// Load Server List...
						foreach(XmlNode server_svr_node in RADIUS_node.SelectNodes("ServerList/Server"))
						{
							RADIUS_CONFIG.SERVER s = new RADIUS_CONFIG.SERVER();
							s.host = XmlDoc.GetElementText(server_svr_node, "Host");
							s.shared_secret = XmlDoc.GetElementText(server_svr_node, "SharedSecret");
							if(s.host == null) s.host = string.Empty;
							if(s.shared_secret == null) s.shared_secret = string.Empty;
							radius.server_list.Add(s);
						}
						// Load RADIUS specific config settings...
						radius.max_send_attempts = XmlDoc.GetElementInt(RADIUS_node, "MaxSendAttempts", radius.max_send_attempts);
						radius.send_timeout_ms = XmlDoc.GetElementInt(RADIUS_node, "SendTimeoutMs", radius.send_timeout_ms);
						// A RADIUS section without SendEmptyStrings reads as 1, while a setting
						// with no RADIUS section keeps the field default of false.
						radius.send_empty_strings = XmlDoc.GetElementInt(RADIUS_node, "SendEmptyStrings", 1) != 0;
						radius.log_packets = XmlDoc.GetElementInt(RADIUS_node, "LogPackets", 0) != 0;
						radius.called_numbers_support = (RADIUS_CONFIG.CALLED_NUMBERS_SUPPORT)XmlDoc.GetElementInt(RADIUS_node, "CalledNumbersSupport", (int)(RADIUS_CONFIG.CALLED_NUMBERS_SUPPORT.InStreamStartSession | RADIUS_CONFIG.CALLED_NUMBERS_SUPPORT.InStreamEndSession));
						radius.uuid_mode = XmlDoc.GetElementInt(RADIUS_node, "UUIDMode", 0) != 0;
						radius.uuid_format = XmlDoc.GetElementInt(RADIUS_node, "UUIDFormat", radius.uuid_format);
					}
				}

				// Missing strings become empty so callers can use them without null checks;
				// db_group stays null when absent.
				if(sql_server == null)
					sql_server = string.Empty;
				if(sql_user_name == null)
					sql_user_name = string.Empty;
				if(sql_user_password == null)
					sql_user_password = string.Empty;
				if(database == null)
					database = string.Empty;
				if(table == null)
					table = string.Empty;
				if(db_provider == null)
					db_provider = string.Empty;
			}	// PORT_SERVER_DB(PORT_SERVER_DB_TYPE type, XmlNode node)

			/// <summary>
			/// Deep copy: the RADIUS settings and the whole failover chain are copied recursively.
			/// </summary>
			public PORT_SERVER_DB(PORT_SERVER_DB copy_from)
			{
				type = copy_from.type;
				sql_server = copy_from.sql_server;
				sql_user_name = copy_from.sql_user_name;
				sql_user_password = copy_from.sql_user_password;
				database = copy_from.database;
				table = copy_from.table;
				db_interface_type = copy_from.db_interface_type;
				db_provider = copy_from.db_provider;
				db_group = copy_from.db_group;
				db_group_order = copy_from.db_group_order;
				read_only = copy_from.read_only;
				connect_seconds = copy_from.connect_seconds;
				radius = copy_from.radius.copy();

				if(copy_from.failover_list != null)
				{
					failover_list = new List<PORT_SERVER_DB>();
					foreach(PORT_SERVER_DB f in copy_from.failover_list)
						failover_list.Add(new PORT_SERVER_DB(f));
				}
			}	// PORT_SERVER_DB(PORT_SERVER_DB copy_from)

			public static List<PORT_SERVER_DB> copy_list(List<PORT_SERVER_DB> copy_from)
			{
				List<PORT_SERVER_DB> list = new List<PORT_SERVER_DB>();
				foreach(PORT_SERVER_DB db in copy_from)
					list.Add(new PORT_SERVER_DB(db));
				return list;
			}

			/// <summary>
			/// Trims and upper-cases the group, so " east " becomes EAST; empty text gives null
			/// with order 0. An unparsable Order leaves 0, because TryParse sets it on failure.
			/// </summary>
			private static string parse_DbGroup(XmlNode node, out int db_group_order)
			{
				string db_group = null;
				db_group_order = 0;
				XmlNode db_group_node = node.SelectSingleNode("DbGroup");
				if(db_group_node != null)
				{
					db_group = db_group_node.InnerText.Trim().ToUpperInvariant();
					if(db_group.Length == 0)
						db_group = null;
					else
					{
						XmlAttribute order_attr = db_group_node.Attributes["Order"];
						if(order_attr != null)
							int.TryParse(order_attr.Value, out db_group_order);
					}
				}
				return db_group;
			}

			/// <summary>
			/// Clears every element save_to_xml may write, all Failover children included, so the
			/// node can be reused; the RADIUS element itself stays and only its known children go.
			/// Unlisted elements survive.
			/// </summary>
			public static void remove_db_nodes(XmlNode db_node)
			{
				string[] del_nodes = new string[]
				{
					"SqlServer", "UserName", "Password", "PW2", "Database", "Table", "DbType", "DbProvider", "DbGroup", "ReadOnly", "ConnectSeconds", "Failover"
				};
				remove_db_nodes(db_node, del_nodes);
				
				XmlNode RADIUS_node = db_node.SelectSingleNode(INTERFACE_RADIUS_str);
				if(RADIUS_node != null)
				{
					string[] del_RADIUS_nodes = new string[]
					{
						"ServerList", "SendTimeoutMs", "MaxSendAttempts", "LogPackets", "SendEmptyStrings", "CalledNumbersSupport", "UUIDMode", "UUIDFormat"
					};
					remove_db_nodes(RADIUS_node, del_RADIUS_nodes);
				}
			}
			public static void remove_db_nodes(XmlNode db_node, string[] remove_these_nodes)
			{
				foreach(string node_name in remove_these_nodes)
				{
					// Loops until none remain, so repeated elements of one name are all removed.
					while(true)
					{
						XmlNode ToRemove = db_node.SelectSingleNode(node_name);
						if(ToRemove == null)
							break;
						db_node.RemoveChild(ToRemove);
					}
				}
			}

			/// <summary>
			/// Expects db_node cleared by remove_db_nodes or newly created, since DbGroup and
			/// Failover elements are always appended.
			/// </summary>
			public void save_to_xml(XmlNode db_node)
			{
				if(db_group != null)
				{
					XmlNode gn = db_node.OwnerDocument.CreateElement("DbGroup");
					db_node.AppendChild(gn).InnerText = db_group;
					// Order is written whenever a group is set, 0 included.
					gn.Attributes.Append(gn.OwnerDocument.CreateAttribute("Order")).Value = db_group_order.ToString();
				}

				if(read_only)
					Program.xml_set_node_text(db_node, "ReadOnly", "1");

				switch(db_interface_type)
				{
					case INTERFACE_TYPE.MSSQL:
					case INTERFACE_TYPE.SQLCE:
					case INTERFACE_TYPE.MySQL:
						// The compact type writes only Database and Table; server types also write
						// server, user, PW2 and a positive ConnectSeconds. DbType is written for
						// one type only, and reading without it falls back to MSSQL.
						if(db_interface_type != INTERFACE_TYPE.SQLCE)
						{
							if(db_interface_type == INTERFACE_TYPE.MySQL)
								Program.xml_set_node_text(db_node, "DbType", db_interface_type.ToString());
							Program.xml_set_node_text(db_node, "SqlServer", sql_server);
							if(connect_seconds > 0)
								Program.xml_set_node_text(db_node, "ConnectSeconds", connect_seconds.ToString());
							Program.xml_set_node_text(db_node, "UserName", sql_user_name);
							// Passwords are always saved as PW2; a plain Password element is only
							// ever read.
							Program.xml_set_node_text(db_node, "PW2", Program.pw2(sql_user_password, true));
						}
						Program.xml_set_node_text(db_node, "Database", database);
						Program.xml_set_node_text(db_node, "Table", table);
						break;
					// Every non-SQL type, UNKNOWN included, stores its provider name.
					default:
						Program.xml_set_node_text(db_node, "DbProvider", db_provider);
						// provider specific nodes...
						if(db_interface_type == INTERFACE_TYPE.RADIUS)
						{
							// Overly verbose fussing here so that settings for missing radius node can be preserved...
							XmlNode RADIUS_node = db_node.SelectSingleNode(INTERFACE_RADIUS_str);
							if(RADIUS_node == null)
								RADIUS_node = XmlDoc.AddElement(db_node, INTERFACE_RADIUS_str);

							// Add the Server List...
							XmlNode servers_node = XmlDoc.AddElement(RADIUS_node, "ServerList");
							foreach(RADIUS_CONFIG.SERVER s in radius.server_list)
							{
								XmlNode server_node = XmlDoc.AddElement(servers_node, "Server");
								Program.xml_set_node_text(server_node, "Host", s.host);
								Program.xml_set_node_text(server_node, "SharedSecret", s.shared_secret);
							}

							// Save defaults...
							Program.xml_set_node_text(RADIUS_node, "SendTimeoutMs", radius.send_timeout_ms.ToString());
							Program.xml_set_node_text(RADIUS_node, "MaxSendAttempts", radius.max_send_attempts.ToString());
							Program.xml_set_node_text(RADIUS_node, "SendEmptyStrings", radius.send_empty_strings ? "1" : "0");
							if(radius.log_packets != false)
								Program.xml_set_node_text(RADIUS_node, "LogPackets", "1");
							if(radius.uuid_mode)
							{
								Program.xml_set_node_text(RADIUS_node, "UUIDMode", "1");
								Program.xml_set_node_text(RADIUS_node, "UUIDFormat", radius.uuid_format.ToString());
							}
							// LogPackets and the UUID settings are written only when set, and
							// CalledNumbersSupport only when it differs from the default.
							if(radius.called_numbers_support != (RADIUS_CONFIG.CALLED_NUMBERS_SUPPORT.InStreamStartSession | RADIUS_CONFIG.CALLED_NUMBERS_SUPPORT.InStreamEndSession))
								Program.xml_set_node_text(RADIUS_node, "CalledNumbersSupport", ((int)radius.called_numbers_support).ToString());
						}
						break;
				}

				if(failover_list != null)
				{
					foreach(PORT_SERVER_DB f in failover_list)
					{
						// Each failover gets its own nested element, saved recursively with its
						// own failovers.
						XmlNode failover = db_node.OwnerDocument.CreateElement("Failover");
						db_node.AppendChild(failover);
						f.save_to_xml(failover);
					}
				}
			}
			private INTERFACE_TYPE get_interface_type(XmlNode node)
			{
				// An empty SqlServer means SQLCE, and an unparseable DbType means MSSQL. The
				// provider DLLs other than RADIUS and the internal one map to ExternalProvider.
				if(!string.IsNullOrEmpty(db_provider))
				{
					// A provider path that merely contains the RADIUS provider name matches, such
					// as a full path ending in IPFSServerRADIUS.dll; the internal provider name
					// must match exactly, ignoring case, and then falls through to the SQL checks.
					if(db_provider.IndexOf(DB_PROVIDER_DLL_RADIUS, StringComparison.OrdinalIgnoreCase) >= 0)
						return INTERFACE_TYPE.RADIUS;
					if(string.Compare(db_provider, DB_PROVIDER_DLL_INTERNAL, true) != 0)
						return INTERFACE_TYPE.ExternalProvider;
				}

				if(string.IsNullOrEmpty(sql_server))
					return INTERFACE_TYPE.SQLCE;

				INTERFACE_TYPE db_interface = INTERFACE_TYPE.MSSQL;
				try
				{
					db_interface = (INTERFACE_TYPE)Enum.Parse(typeof(INTERFACE_TYPE), XmlDoc.GetElementText(node, "DbType", INTERFACE_TYPE.MSSQL.ToString()), true);
				}
				catch
				{
				}

				return db_interface;
			}

			/// <summary>
			/// UNKNOWN, ExternalProvider and Multi all give the external provider label.
			/// </summary>
			public string get_interface_str()
			{
				switch(db_interface_type)
				{
					case INTERFACE_TYPE.MySQL:
						return INTERFACE_MySQL_str;

					case INTERFACE_TYPE.MSSQL:
						return INTERFACE_SQL_str;

					case INTERFACE_TYPE.SQLCE:
						return INTERFACE_SQLCE_str;

					case INTERFACE_TYPE.RADIUS:
						return INTERFACE_RADIUS_str;

					default:
						return INTERFACE_ExternalDbProvider_str;
				}
			}

			/// <summary>
			/// Hashes server, database and interface type joined by | and lower-cased, so
			/// SRV|Main|MSSQL and srv|main|mssql hash alike; table and credentials do not count.
			/// </summary>
			public int get_db_hashcode()
			{
				return string.Format("{0}|{1}|{2}", sql_server, database, db_interface_type).ToLower().GetHashCode();
			}
		}	// --- class DRIVERS_CONFIG::PORT_SERVER_DB
	}	// --- class DRIVERS_CONFIG : XmlDocument
}	// --- namespace TalriVia
