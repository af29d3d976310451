/*
 * Exposes one HTTP request and its connection through getter and action methods, each reading from
 * or forwarding to the http_request and http_connection fields. FB_WEB_APP.process sets both
 * fields under its lock just before calling the host's process, so every call here works on
 * whichever request was assigned last. Both fields must be set before any method is used, because
 * apart from the ssp and query-string checks nothing here tests for null. Reads come straight from
 * those objects, while header writes, sends, flushes and closing are passed on to the connection
 * or the request.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace TalriVia
{
    public class FB_ASP_NET_HOST_REQUEST_CALLBACK : FB_MARSHAL_BY_REF_OBJECT
    {
        public FB_HTTP_REQUEST http_request;
        public FB_HTTP_CONNECTION http_connection;

        /// <summary>
        /// Returns the connection's unmanaged token only when an ssp object exists and reports that
        /// token open; in every other case the result is IntPtr.Zero, so a connection with no ssp
        /// yields zero.
        /// </summary>
        public IntPtr GetUserToken()
        {
            if (http_connection.ssp != null)
            {
                if (http_connection.ssp.token_unmanaged_open)
                {
                    return http_connection.ssp.token_unmanaged;
                }
            }
            return IntPtr.Zero;
        }

        public string GetUriPath()
        {
            return http_request.uri_path;
        }

        public string GetQueryString()
        {
            return http_request.query_string;
        }

        /// <summary>
        /// A null query string yields an empty array rather than null; otherwise the string is
        /// encoded as UTF-8, so "a=é" gives 4 bytes because é takes two.
        /// </summary>
        public byte[] GetQueryStringRawBytes()
        {
            if (http_request.query_string == null)
            {
                return new byte[0];
            }
            return UTF8Encoding.UTF8.GetBytes(http_request.query_string);
        }
        
        public string GetRawUrl()
        {
            return http_request.raw_url;
        }

        public string GetHttpVerbName()
        {
            return http_request.http_verb_name;
        }

        public string GetHttpVersion()
        {
            return http_request.http_version;
        }

        public string GetRemoteAddress()
        {
            return http_connection.remote_address;
        }

        public int GetRemotePort()
        {
            return http_connection.remote_port;
        }

        public string GetLocalAddress()
        {
            return http_connection.local_address;
        }

        public int GetLocalPort()
        {
            return http_connection.local_port;
        }

        public string GetFilePath()
        {
            return http_request.file_path;
        }

        public string GetFilePathTranslated()
        {
            return http_request.file_path_translated;
        }

        public string GetPathInfo()
        {
            return http_request.path_info;
        }

        public string GetAppPath()
        {
            return http_request.app_path;
        }

        public String GetAppPathTranslated()
        {
            return http_request.app_path_translated;
        }

        /// <summary>
        /// How many bytes come back is decided by the input stream's read, not here.
        /// </summary>
        public byte[] input_stream_read(int size)
        {
            return http_connection.input_stream.read(size);
        }

        public string GetKnownRequestHeader(int index)
        {
            string value = http_request.get_known_header_value(index);
            return value;
        }

        public string GetUnknownRequestHeader(string name)
        {
            string value = http_request.get_unknown_header_value(name);
            if (value != null)
            {
                return value;
            }
            return null;
        }

        /// <summary>
        /// header_indexes and header_pairs run in step: header n matches the strings at
        /// header_pairs[2n] and [2n+1]. Only headers with a negative index are returned; e.g.
        /// indexes {3, -1} with pairs {A, a, X-Foo, bar} give the single pair {X-Foo, bar}.
        /// </summary>
        public string[][] GetUnknownRequestHeaders()
        {
            List<string[]> pairs = new List<string[]>();
            int pair_index = 0;
            foreach (int header_index in http_request.header_indexes)
            {
                if (header_index < 0)
                {
                    pairs.Add(new String[] { http_request.header_pairs[pair_index], http_request.header_pairs[pair_index + 1] });
                }
                // Advances for every header, matched or not, so the offset stays aligned with the
                // header's position.
                pair_index += 2;
            }
            return pairs.ToArray();
        }

        public string GetServerVariable(string name)
        {
            // Names other than the three below, and LOGON_USER with an empty user name, give
            // String.Empty.
            string value = String.Empty;
            switch (name)
            {
                case "SERVER_PROTOCOL":
                    value = http_request.http_version;
                    break;
                case "SERVER_SOFTWARE":
                    value = "TalriVia HttpService/1.0";
                    break;
                case "LOGON_USER":
                    // Joins user and domain with a slash, e.g. user "svc" in domain "LAB" gives
                    // "svc/LAB".
                    if (http_connection.user_name != String.Empty)
                    {
                        value = String.Format("{0}/{1}", 
                            http_connection.user_name, 
                            http_connection.domain_name);
                    }
                    break;
            }
            return value;
        }

        public String MapPath(String path)
        {
            String value = http_request.map_path(path);
            return value;
        }

        public bool IsClientConnected()
        {
            return http_connection.check_connected();
        }

        public void CloseConnection()
        {
            http_connection.close();
        }

        /// <summary>
        /// These last methods send response output back through the connection or request: headers
        /// with a status, raw bytes, and flushes of the output stream and of the request's
        /// response.
        /// </summary>
        public void http_connection_write_headers(int response_status,
            string response_headers)
        {
            http_connection.write_headers(response_status, response_headers);
        }

        public void http_connection_send(byte[] bytes)
        {
            http_connection.send(bytes);
        }

        public void http_connection_output_stream_flush()
        {
            http_connection.output_stream.Flush();
        }

        public void http_request_flush_response()
        {
            http_request.flush_response();
        }
    }
}
