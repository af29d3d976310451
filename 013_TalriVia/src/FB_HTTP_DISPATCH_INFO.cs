/*
 * Bundles what an API handler needs for one HTTP request: the user's property list, the response
 * helper, the xml/binary receive and send objects, and read-only views of the underlying request.
 * Most request-backed members return an empty string or null when no request is attached, so a
 * DISPATCH_INFO built without one can still be queried. HTTP_DISPATCH_API is the abstract response
 * side. Its start_response overloads return the writer that a handler fills before calling
 * send_response or close.
 */
using System.Text;
using System.Xml;
using System.Net.Sockets;
using TALRIVIAXLib;

namespace TalriVia
{
    // pass around all info needed to dispatch api call (& object from web_site virtual folder)
    public class DISPATCH_INFO
    {
        public SMALL_PROPS              user_pl = null;

        // utilities
        public HTTP_DISPATCH_API        http = null;
        public XMLBIN_RECEIVE           xmlbin_receive = null;
        public XMLBIN_SEND              xmlbin_send = null;

        // internal http request data
        internal FB_HTTP_REQUEST        http_request = null;            // must be valid ref while thread in dispatch api
        /// <summary>
        /// Reads straight from http_request with no null check, so it needs a request attached.
        /// </summary>
        public int content_length
        {
            get
            {
                return http_request.content_length;
            }
        }

        public string remote_address
        {
            get
            {
                if (http_request == null)
                {
                    return string.Empty;
                }

                return http_request.http_connection.remote_address;
            }
        }

        public string raw_url
        {
            get
            {
                if (http_request == null)
                {
                    return string.Empty;
                }

                return http_request.raw_url;
            }
        }

        public string query_str
        {
            get
            {
                if (http_request == null)
                {
                    return string.Empty;
                }

                return http_request.query_string;
            }
        }

        public string verb
        {
            get
            {
                if (http_request == null)
                {
                    return string.Empty;
                }

                return http_request.http_verb_name;
            }
        }

        public string get_known_header_value(int known_index)
        {
            if (http_request != null)
            {
                return http_request.get_known_header_value(known_index);
            }

            return null;
        }

        public string get_unknown_header_value(string name)
        {
            if (http_request != null)
            {
                return http_request.get_unknown_header_value(name);
            }

            return null;
        }

        public string all_headers
        {
            get
            {
                // build from http_request header pair arrays
                StringBuilder sb = new StringBuilder();

                if (http_request != null)
                {
                    int num_pairs = http_request.header_pairs.Count;
                    for (int pair=0;pair < num_pairs;)
                    {
                        sb.Append(http_request.header_pairs[pair++]);
                        sb.Append(": ");
                        sb.AppendLine(http_request.header_pairs[pair++]);
                    }
                }

                return sb.ToString();
            }
        }
    }

    // response for api dispatch
    public abstract class HTTP_DISPATCH_API
    {
        public readonly Socket              socket = null;
        public readonly FB_HTTP_CONNECTION  http_con = null;
        public bool                         take_over_session = false;
        public bool                         empty_response = false;
        public string                       response_headers = null;
        public RESPONSE_INFO                response_info = null;

        // ability for app to send multiple responses back to http client
        public XMLBIN_SEND                  xmlbin_send = null;

        /// <summary>
        /// Internal, so only classes in this assembly can create a response object. The socket is
        /// captured from the connection's fb_as member when the object is constructed.
        /// </summary>
        internal HTTP_DISPATCH_API(FB_HTTP_CONNECTION http_con)
        {
            this.http_con = http_con;
            this.socket = http_con.fb_as.socket;
        }

        public abstract XmlTextWriter       start_response();
        public abstract XmlTextWriter       start_response(string document_element);
        public abstract XmlTextWriter       start_response(string document_element, int assumed_content_length);
        public abstract void                send_response();
        public abstract void                send_response(string status_str, string status_num_str);
        public abstract void                send_get_response(int http_status, string more_headers_or_null, bool keep_alive, byte[] content);
        public abstract void                close();
        public abstract void                close(bool keep_alive_allowed);

        public class RESPONSE_INFO
        {
            public int response_code;
            public string headers;
            public string body;
        }
    }
}
