/*
 * Declares the abstract contracts for user lookup and password checking, in an old and a V2 form,
 * and for the HTTP service. It also holds a USER_ID type that converts to and from SMALL_PROPS
 * property lists, and the configuration types for the HTTP server. USER_ID and
 * get_fb_error_from_pl read and write property lists through fixed keys such as "Id", "UserName"
 * and "LastErrorNum", so whatever builds or reads those lists must use the same names.
 * read_http_server_config is the configuration entry point. It recognises the new layout by a
 * web_site child element and deserializes it straight into HTTP_SERVER_CONFIG. Otherwise it reads
 * the legacy layout into HTTP_SERVICE_OLD_CONFIG and copies the fields across, including the
 * IPFilter lists, and in both cases it fills in a missing Server header value at the end.
 */
using System;
using System.Security.Principal;
using System.Timers;
using System.Xml;
using System.Net.Sockets;
using TALRIVIAXLib;

namespace TalriVia
{
    // wrapper over user service APIs
    public abstract class USER_SERVICE_API
    {
        // test credentials w/ old API
        public enum PASSWORD_FORMAT
        {
            PlainText,
            NetSat,
            PW2,    // SHA-256
            PW3,    // SHA-384
        }

        // user change callback
        public enum USER_CHANGE { CREATED, DELETED, MODIFIED }
        public delegate void USER_CHANGE_CALLBACK(USER_CHANGE uc,string user_name,string user_id,string old_name,XmlNode cmd_node);

        public abstract void                    dispatch(DISPATCH_INFO di, XmlTextReader xml_input, XmlTextWriter xml_output);
        public abstract bool                    test_password(string configured_pw1,string passed_in_pw2,PASSWORD_FORMAT format);
        public abstract bool                    test_privileges(int pr1,USER_PRIVILEGES pr2);
        public abstract SMALL_PROPS             lookup_from_name(string name, USER_TYPE type_wanted);
        public abstract SMALL_PROPS             lookup_from_id(string id, USER_TYPE type_wanted);
        public abstract void                    set_user_change_callback(USER_CHANGE_CALLBACK uccb);
        public abstract void                    clear_user_change_callback(USER_CHANGE_CALLBACK uccb);
        public abstract int                     cvt_id_str_to_cas_id(string Id_str);                        // 0 is invalid, -1 no user lookup
        public abstract string                  cvt_cas_id_to_id_str(int cas_handle);

        /// <summary>
        /// Turns a property list that reports a failure into an FB_ERROR by reading its
        /// LastErrorStr and LastErrorNum entries. The number is cast from int to uint, so a stored
        /// -1 comes back as 4294967295.
        /// </summary>
        public static FB_ERROR  get_fb_error_from_pl(SMALL_PROPS pl)
        {
            FB_ERROR fbe = new FB_ERROR();
            fbe.error_message = pl.get_str("LastErrorStr");
            fbe.error_number = (uint)pl.get_int("LastErrorNum");
            return fbe;
        }
    }

    public class USER_ID
    {
        /// <summary>
        /// Privilege constants in the same int form as the privileges field. Two reuse values from
        /// the USER_PRIVILEGES enumeration, while P_MODIFY is the literal bit 0x2.
        /// </summary>
        public const int P_READ = (int)USER_PRIVILEGES.USER;
        public const int P_MODIFY = 0x2;
        public const int USER_MANAGER_PRIVS = (int)USER_PRIVILEGES.SUPERVISOR;

        public string id_str = string.Empty;        // CAS_FB32
        public string password = string.Empty;
        public string name = string.Empty;
        public int type = 0;
        public int privileges = 0;

        /// <summary>
        /// Builds an id with no privileges; name, password and type keep their empty and zero
        /// defaults.
        /// </summary>
        public USER_ID(string id_str)
            : this(id_str, USER_PRIVILEGES.NONE)
        {
        }

        public USER_ID(string id_str, USER_PRIVILEGES privileges)
        {
            this.id_str = id_str;
            this.privileges = (int)privileges;
        }

        /// <summary>
        /// Reads a user from a property list using the same five keys that get_SMALL_PROPS writes,
        /// so the two round-trip.
        /// </summary>
        public USER_ID(SMALL_PROPS pl)
        {
            id_str = string.Empty;
            password = string.Empty;
            name = string.Empty;

            // A null list gives an object whose id_str is null rather than empty, so callers can
            // tell "no user" apart from a blank id.
            if (pl == null)
            {
                id_str = null;
                return;
            }

            // When get_str returns null for Id, id_str becomes null and name, password, type and
            // privileges keep their defaults. The other keys are read only when an Id is present.
            if ((id_str = pl.get_str("Id")) != null)
            {
                name = pl.get_str("UserName");
                password = pl.get_str("Password");
                type = pl.get_int("UserType");
                privileges = pl.get_int("Privileges");
            }
        }

        /// <summary>
        /// Builds a new property list holding all five fields under the keys the SMALL_PROPS
        /// constructor reads back.
        /// </summary>
        public SMALL_PROPS get_SMALL_PROPS()
        {
            SMALL_PROPS spl = new SMALL_PROPS();
            
            spl.Add("Id",           id_str);
            spl.Add("UserName",     name);
            spl.Add("Password",     password);
            spl.Add("UserType",     type);
            spl.Add("Privileges",   privileges);

            return spl;
        }
    }

    // new API to support user strings
    public abstract class USER_SERVICE_API_V2
    {
        /// <summary>
        /// Carries the caller-supplied credentials into validate_user, which takes it by ref and
        /// can therefore change its fields in place.
        /// </summary>
        public struct USER_INFO_FROM_API_CALL
        {
            public string user_name;
            public string user_id;
            public string password;
            public string login_id;
            public USER_SERVICE_API.PASSWORD_FORMAT password_format;
        }

        public readonly string service_info;

        public USER_SERVICE_API_V2(string service_info)
        {
            this.service_info = service_info;
        }

        /// <summary>
        /// Reports the outcome as an FB_ERROR and hands the user's property list back through pl.
        /// </summary>
        public abstract FB_ERROR validate_user(ref USER_INFO_FROM_API_CALL user_info, out SMALL_PROPS pl);
    }


    public abstract class HTTP_SERVICE_API
    {
        public abstract void   dispatch(XmlTextReader xml_input,XmlTextWriter xml_output);
        public abstract string get_server_name();
        public abstract string get_server_url();
        public abstract string get_server_ssl_url();
        public abstract string get_server_api_path();
        public abstract string get_server_host_name();
        public abstract string get_server_host_address();
        public abstract int get_server_port_number();
        public abstract int get_server_ssl_port_number();
        public abstract bool register_service_user(string user_name,string password);
        public abstract bool unregister_service_user(string user_name);
    }

    // config file info for HttpService and one class that can read it from either the old or the new location
    public class HTTP_SERVICE_OLD_CONFIG                                // databag
    {
        public string ServerName = null;
        /// <summary>
        /// ListenPort starts at 88, the same starting value as HTTP_SERVER_CONFIG.server_port.
        /// </summary>
        public int    ListenPort = 88;                                      
        public string WwwRoot = null;
        public string DefaultDocument = string.Empty;
        public string TempFilePath = null;
        public bool   KeepTempFiles = false;
        public int    MaxThreadCount = 50;
        public string[] SecurityPackages = null;
        /// <summary>
        /// These are ints; read_http_server_config treats only the value 1 as true and anything
        /// else as false.
        /// </summary>
        public int  NoUserLookup = 0;
        public int  NS6UserLookup = 0;
        public string LogLevel;

        public HTTP_SERVICE_OLD_CONFIG() { }
    }


    public class HTTP_SERVER_CONFIG
    {
        public FB_WEB_SITE          web_site = new FB_WEB_SITE();       // official copy of user security settings
        public string               server_name = string.Empty;
        public string               server_hdr_value = string.Empty;    // on wire "Server:" header name & version
        public int                  server_port = 88;
        public int                  server_ssl_port = 0;                // no default
        public string               ssl_cert_subject = string.Empty;    // what we look for empty if cert not needed
        public string               ssl_cert_filename = string.Empty;
        public string               ssl_cert_password = string.Empty;
        public string               temp_path = string.Empty;
        public bool                 keep_temp_files = false;
        public int                  max_thread_count = 50;              // active threads, not existing threads
        public bool                 sql_service = true;
        public bool                 no_user_lookup = false;
        public bool                 ns6_user_lookup = false;
        public bool                 route_casxml_to_casdrive = false;
        /// <summary>
        /// 12 * 1000 * 10 is 120000 milliseconds, two minutes.
        /// </summary>
        public int                  receive_timeout_msecs = 12 * 1000 * 10;
        public bool                 utf8_conversion = true;             // backwards compatab; plan to remove

        public FB_WEB_LOG_LEVEL     log_level;
        public bool                 save_xmlbin_temp = false;           // for debug
        /// <summary>
        /// 128 * 1024 is 131072 bytes.
        /// </summary>
        public int                  thread_stack_size = (128 * 1024);   // should be large enough for big xml files
        public int                  initial_thread_count = 2;
        public int                  initial_io_buf_count = 4;
        public bool                 temp_in_memory = false;             // http request to memory, not disk file
        public int                  start_server_on_signal;             // (process start event) >= 0, signal waited on

        public HTTP_SERVER_CONFIG() { }

        public class PROXY_CONFIG
        {
            public string name;
            public string url;
        }
        /// <summary>
        /// The legacy branch of read_http_server_config never sets this, so it stays null there.
        /// </summary>
        public PROXY_CONFIG[]       proxy = null;


        // translate the old config style to new config style
        public static HTTP_SERVER_CONFIG read_http_server_config(XmlNode http_svc_cfg_node)
        {
            HTTP_SERVER_CONFIG hsc = new HTTP_SERVER_CONFIG();

            // A web_site child element marks the new layout, which maps directly onto this class.
            // Without it the node is treated as the legacy layout.
            if (http_svc_cfg_node.SelectSingleNode("web_site") != null)
            {
                // conversion of (mostly) XML format to C# class instance
                FB_XML_DESERIALIZER.deserialize_from_xml(hsc, new XmlNodeReader(http_svc_cfg_node));
            }
            else
            {
                // do a cursory, ie crappy, conversion
                HTTP_SERVICE_OLD_CONFIG hoc = new HTTP_SERVICE_OLD_CONFIG();
                FB_XML_DESERIALIZER.deserialize_from_xml(hoc, new XmlNodeReader(http_svc_cfg_node));

                // The chained assignment gives both the server and its single web site the legacy
                // ServerName.
                hsc.server_name = hsc.web_site.name = hoc.ServerName;
                hsc.server_port = hoc.ListenPort;
                hsc.temp_path = hoc.TempFilePath;
                hsc.keep_temp_files = hoc.KeepTempFiles;
                hsc.max_thread_count = hoc.MaxThreadCount;
                hsc.no_user_lookup = hoc.NoUserLookup == 1;
                hsc.ns6_user_lookup = hoc.NS6UserLookup == 1;
                try
                {
                    // Parse ignores case. A LogLevel that is missing or names no enum member
                    // throws, the empty catch swallows it, and log_level keeps its default value.
                    hsc.log_level = (FB_WEB_LOG_LEVEL)Enum.Parse(typeof(FB_WEB_LOG_LEVEL), hoc.LogLevel, true);
                }
                catch { }
                // The legacy layout describes one site, mapped at the root virtual path and served
                // from WwwRoot.
                hsc.web_site.virtual_path = "/";
                hsc.web_site.physical_path = hoc.WwwRoot;
                hsc.web_site.default_documents = hoc.DefaultDocument;
                // Joins the package names into one comma-separated string, putting a comma before
                // every name except the first: {"Negotiate","NTLM"} becomes "Negotiate,NTLM". A
                // null or empty array leaves security_packages as FB_WEB_SITE set it.
                if (hoc.SecurityPackages != null && hoc.SecurityPackages.Length > 0)
                {
                    hsc.web_site.security_packages = string.Empty;
                    foreach (string sp in hoc.SecurityPackages)
                    {
                        if (hsc.web_site.security_packages != string.Empty)
                        {
                            hsc.web_site.security_packages += ',';
                        }

                        hsc.web_site.security_packages += sp;
                    }
                }

                // old config style IP filter
                XmlNodeList accept = http_svc_cfg_node.SelectNodes("IPFilter/Accept");
                XmlNodeList deny = http_svc_cfg_node.SelectNodes("IPFilter/Deny");
                XmlNodeList range_start = http_svc_cfg_node.SelectNodes("IPFilter/AcceptRange/Start");
                XmlNodeList range_stop = http_svc_cfg_node.SelectNodes("IPFilter/AcceptRange/Stop");
                
                // && binds tighter than ||, so the filter is created when the accept or deny list
                // is non-null, or when both range lists are non-null with equal counts.
                if (accept != null || deny != null || range_start != null && range_stop != null && range_start.Count == range_stop.Count)
                {
                    hsc.web_site.ip_filter = new FB_IP_FILTER();

                    if (accept != null)
                    {
                        hsc.web_site.ip_filter.accept_addresses = new string[accept.Count];
                        for (int i=0;i < accept.Count;i++)
                        {
                            hsc.web_site.ip_filter.accept_addresses[i] = accept[i].InnerText;
                        }
                    }

                    if (deny != null)
                    {
                        hsc.web_site.ip_filter.deny_addresses = new string[deny.Count];
                        for (int i=0;i < deny.Count;i++)
                        {
                            hsc.web_site.ip_filter.deny_addresses[i] = deny[i].InnerText;
                        }
                    }

                    // Start and Stop elements are paired by position, the i-th Start with the i-th
                    // Stop. For that reason the ranges are built only when the two counts match.
                    if (range_start != null && range_stop != null && range_start.Count == range_stop.Count)
                    {
                        hsc.web_site.ip_filter.accept_ranges = new FB_IP_RANGE[range_start.Count];
                        for (int i=0;i < range_start.Count;i++)
                        {
                            hsc.web_site.ip_filter.accept_ranges[i] = new FB_IP_RANGE();
                            hsc.web_site.ip_filter.accept_ranges[i].start_address = range_start[i].InnerText;
                            hsc.web_site.ip_filter.accept_ranges[i].stop_address = range_stop[i].InnerText;
                        }
                    }
                }
            }

            // Runs for both layouts: a missing header value becomes the server name, a space and
            // the web server's version string.
            if (string.IsNullOrEmpty(hsc.server_hdr_value))
            {
                hsc.server_hdr_value = hsc.server_name + ' ' + WEB_SERVER._version_string;
            }

            return hsc;
        }
    }
}
