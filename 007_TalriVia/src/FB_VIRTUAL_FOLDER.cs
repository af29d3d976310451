using System;
using System.IO;
using System.Net;
using System.Text;
using System.Collections.Generic;

namespace TalriVia
{
    /// <summary>
    /// A folder of the site: a virtual path served from a physical path, with its documents,
    /// extensions, address filter, cross-origin headers and sign-in packages. The public fields are
    /// read from the config by FB_XML_DESERIALIZER, element name = field name.
    /// </summary>
    public class FB_VIRTUAL_FOLDER
    {
        public string virtual_path = "/";
        public string physical_path = string.Empty;
        public string default_documents = string.Empty;
        public string asp_net_extensions = string.Empty;
        public string allow_extensions = string.Empty;
        public string deny_extensions = string.Empty;
        public string security_packages = string.Empty;
        public bool allow_browsing = false;
        public FB_IP_FILTER ip_filter;
        public CORS[] cors;

        public class CORS
        {
            public string origin;
            /// <summary>
            /// Header lines sent with a response to this origin, each ending in CRLF.
            /// </summary>
            public string response_headers_str;
        }

        public interface EXTERNAL_PROCESSOR
        {
            void process(FB_HTTP_REQUEST http_request);
        }

        // set by init, not by the config
        public string normalized_virtual_path;
        public string security_packages_www_authenticate;
        public EXTERNAL_PROCESSOR external_processor;
        public FB_WEB_APP parent_web_app;
        public FB_WEB_SERVER_INTERFACE web_server;

        List<string> default_document_list;
        List<string> asp_net_extension_list;
        List<string> allow_extension_list;
        List<string> deny_extension_list;

        public FB_VIRTUAL_FOLDER()
        {
        }

        public void init(FB_WEB_SERVER_INTERFACE web_server, FB_WEB_APP parent_web_app)
        {
            this.web_server = web_server;
            this.parent_web_app = parent_web_app;

            if (string.IsNullOrEmpty(virtual_path))
                virtual_path = "/";
            normalized_virtual_path = virtual_path.ToLower();
            if (!normalized_virtual_path.EndsWith("/"))
                normalized_virtual_path += "/";

            // a relative path is taken from the working folder, as ApplicationHost needs a full one
            physical_path = Path.GetFullPath(string.IsNullOrEmpty(physical_path) ? "." : physical_path);
            if (!physical_path.EndsWith(Path.DirectorySeparatorChar.ToString()))
                physical_path += Path.DirectorySeparatorChar;

            default_document_list = FB_WEB_UTILS.build_array_list_from_comma_delimited_string(default_documents);
            asp_net_extension_list = lower_list(asp_net_extensions);
            allow_extension_list = lower_list(allow_extensions);
            deny_extension_list = lower_list(deny_extensions);

            // e.g. "Negotiate,NTLM" gives "WWW-Authenticate: Negotiate\r\nWWW-Authenticate: NTLM\r\n"
            security_packages_www_authenticate = null;
            List<string> packages = FB_WEB_UTILS.build_array_list_from_comma_delimited_string(security_packages);
            if (packages != null)
            {
                StringBuilder sb = new StringBuilder();
                foreach (string package in packages)
                    sb.AppendFormat("WWW-Authenticate: {0}\r\n", package);
                security_packages_www_authenticate = sb.ToString();
            }

            if (cors != null)
            {
                foreach (CORS c in cors)
                {
                    // config text loses its CRs; each header line goes out ending in CRLF
                    if (c.response_headers_str != null)
                    {
                        StringBuilder sb = new StringBuilder();
                        foreach (string line in c.response_headers_str.Split('\n'))
                        {
                            if (line.Trim().Length > 0)
                                sb.Append(line.Trim()).Append("\r\n");
                        }
                        c.response_headers_str = sb.ToString();
                    }
                }
            }

            FB_IP_FILTER.init(ip_filter);
        }

        static List<string> lower_list(string list_string)
        {
            return FB_WEB_UTILS.build_array_list_from_comma_delimited_string(list_string == null ? null : list_string.ToLower());
        }

        /// <summary>
        /// The first default document that exists in the folder, or null.
        /// </summary>
        public string get_default_document(string physical_dir)
        {
            if (default_document_list != null)
            {
                foreach (string document in default_document_list)
                {
                    if (File.Exists(physical_dir + document))
                        return document;
                }
            }
            return null;
        }

        public bool is_deny_extension(string extension)
        {
            return deny_extension_list != null && deny_extension_list.Contains(extension);
        }

        /// <summary>
        /// An empty allow list allows every extension.
        /// </summary>
        public bool is_allow_extension(string extension)
        {
            return allow_extension_list == null || allow_extension_list.Contains(extension);
        }

        public bool is_asp_net_extension(string extension)
        {
            return asp_net_extension_list != null && asp_net_extension_list.Contains(extension);
        }

        public bool is_ip_address_allowed(string remote_address)
        {
            IPAddress address;
            if (!IPAddress.TryParse(remote_address, out address))
                return false;
            // an IPv4 client on a dual-mode socket is seen as ::ffff:a.b.c.d
            if (address.IsIPv4MappedToIPv6)
                address = address.MapToIPv4();
            return FB_IP_FILTER.is_ip_address_allowed(ip_filter, address.GetAddressBytes());
        }
    }
}
