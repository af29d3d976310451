using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Web;
using System.Xml;

namespace TalriVia
{
    /// <summary>
    /// The HTTP service's web server: reads the HttpService config, listens on its ports and hands
    /// accepted sockets to the 007 engine. Requests for the API path (or a path a module registered)
    /// come back through process_http_request; everything else is served by the engine as files or
    /// ASP.NET pages.
    /// </summary>
    internal class WEB_SERVER : FB_WEB_SERVER_INTERFACE
    {
        /// <summary>
        /// Selects what process_http_request hands the request to: the XML service dispatch, or a
        /// module's own call.
        /// </summary>
        public enum API_TARGET_TYPE { HTTPSERVICE, MODULE }

        public static string _version_string = typeof(WEB_SERVER).Assembly.GetName().Version.ToString();
        public static Encoding utf8_without_bom = new UTF8Encoding(false);

        public HTTP_SERVER_CONFIG config = new HTTP_SERVER_CONFIG();
        public string ServerUrl;
        public string ServerSslUrl;
        public string ServerHostName;
        public string ServerIp4Address;

        internal TEMP_FILE_QUEUE tfq;
        internal HTTP_SVC_EVENT_LOG Log;

        USER_LIST_PROVIDER user_list_provider;
        GUEST_SERVICE guest_service;
        SQL_SERVICE_DLL_API sql;

        Socket listener;
        Socket ssl_listener;
        X509Certificate ssl_certificate;
        Thread accept_thread;
        Thread ssl_accept_thread;
        bool async_socket_started;
        /// <summary>
        /// Set by Stop before the listeners close, so an accept thread whose Accept fails can tell
        /// a shutdown from a real error.
        /// </summary>
        volatile bool stopping;

        const string HTTP_LOG = "HttpService";

        #region FB_WEB_SERVER_INTERFACE
        public string server_name { get { return config.server_name; } }
        public string version_string { get { return _version_string; } }
        public string server_hdr_value { get { return config.server_hdr_value; } }
        public FB_WEB_SITE web_site { get { return config.web_site; } }
        public FB_WEB_LOG_LEVEL log_level { get { return config.log_level; } }

        public void write_log(string process, string message, string debug)
        {
            if (Log != null)
                Log.WriteEvent(process, message, debug);
        }
        #endregion

        /// <summary>
        /// Returns null when the server is listening.
        /// </summary>
        public FB_ERROR Start(XmlDocument cfg_xml_doc)
        {
            try
            {
                XmlNode http_svc_cfg_node = cfg_xml_doc.DocumentElement.SelectSingleNode("HttpService");
                if (http_svc_cfg_node == null)
                    return new FB_ERROR(HTTP_SERVICE_MSG_CLASS.CANT_READ_CFG_FILE_ELEMENT, "HttpService");
                config = HTTP_SERVER_CONFIG.read_http_server_config(http_svc_cfg_node);

                Log = new HTTP_SVC_EVENT_LOG(HTTP_INIT_OVERLAY.log_svc, HTTP_LOG);
                Log.log_level_str = config.log_level.ToString();
                Log.Open();

                if (!config.temp_in_memory && !string.IsNullOrEmpty(config.temp_path))
                    Directory.CreateDirectory(config.temp_path);
                tfq = new TEMP_FILE_QUEUE(config.temp_path, config.temp_in_memory);

                if (config.no_user_lookup)
                    user_list_provider = new LOGON_WITH_NO_ACCOUNT_LOOKUP();
                else if (config.ns6_user_lookup)
                    user_list_provider = new LOGON_WITH_USERDB_DLL();
                else
                    user_list_provider = new LOGON_WITH_USER_SERVICE();
                guest_service = new GUEST_SERVICE(Log, user_list_provider);

                if (config.sql_service)
                {
                    sql = new SQL_SERVICE_DLL_API();
                    FB_ERROR sql_error = sql.open(Log, null);
                    if (sql_error != null)
                    {
                        // The SQL service is opened before the engine and listeners, so only the
                        // log, the temp queue and the user provider exist to be released here.
                        Stop();
                        return sql_error;
                    }
                }

                config.web_site.init(this);
                FB_ASYNC_SOCKET.init(this, config.thread_stack_size, config.max_thread_count, config.initial_thread_count, config.receive_timeout_msecs);
                // Set at once, so a later failure in listen or certificate loading still shuts the
                // engine and web site down in Stop.
                async_socket_started = true;

                ServerHostName = Dns.GetHostName();
                ServerIp4Address = get_ip4_address(ServerHostName);

                // Cleared before the accept threads start, so a Start after a Stop accepts again.
                stopping = false;
                listener = listen(config.server_port);
                ServerUrl = "http://" + ServerHostName + ":" + config.server_port + "/" + HTTP_INIT_OVERLAY.http_svc.get_server_api_path();
                accept_thread = start_accept_thread(listener, null);

                // A port of zero or less leaves HTTPS off, and ServerSslUrl stays unset.
                if (config.server_ssl_port > 0)
                {
                    ssl_certificate = load_ssl_certificate();
                    ssl_listener = listen(config.server_ssl_port);
                    ServerSslUrl = "https://" + ServerHostName + ":" + config.server_ssl_port + "/" + HTTP_INIT_OVERLAY.http_svc.get_server_api_path();
                    ssl_accept_thread = start_accept_thread(ssl_listener, ssl_certificate);
                }

                FB_WEB_UTILS.write_brief_log(this, HTTP_LOG, "Listening on port {0}", config.server_port);
                return null;
            }
            catch (Exception e)
            {
                // Log may still be null here when the config read failed; write_log tolerates
                // that.
                Stop();
                FB_ERROR error = new FB_ERROR(HTTP_SERVICE_MSG_CLASS.EXCEPTION, e.Message);
                error.detailed_error_message = e.ToString();
                return error;
            }
        }

        public void Stop()
        {
            stopping = true;
            close_listener(ref listener, ref accept_thread);
            close_listener(ref ssl_listener, ref ssl_accept_thread);

            if (async_socket_started)
            {
                async_socket_started = false;
                FB_ASYNC_SOCKET.shutdown();
                config.web_site.stop();
            }
            if (sql != null)
            {
                sql.close();
                sql = null;
            }
            if (user_list_provider != null)
            {
                user_list_provider.Dispose();
                user_list_provider = null;
            }
        }

        /// <summary>
        /// Returns the first non-loopback IPv4 address of the host; when there is none, or the
        /// lookup throws, it returns the loopback address.
        /// </summary>
        static string get_ip4_address(string host_name)
        {
            try
            {
                foreach (IPAddress address in Dns.GetHostAddresses(host_name))
                {
                    if (address.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(address))
                        return address.ToString();
                }
            }
            catch { }
            return IPAddress.Loopback.ToString();
        }

        static Socket listen(int port)
        {
            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                // Lets a restarted service bind the port again while connections from the last run
                // are still in TIME_WAIT.
                socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                socket.Bind(new IPEndPoint(IPAddress.Any, port));
                socket.Listen(100);
            }
            catch
            {
                // Closing here releases the port when Bind or Listen fails; the exception still
                // reaches Start.
                socket.Close();
                throw;
            }
            return socket;
        }

        X509Certificate load_ssl_certificate()
        {
            // A certificate file takes precedence over the store lookup by subject.
            if (!string.IsNullOrEmpty(config.ssl_cert_filename))
                return new X509Certificate2(config.ssl_cert_filename, config.ssl_cert_password);

            X509Store store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadOnly);
            try
            {
                // FindBySubjectName matches on part of the subject, and validOnly false also
                // returns expired or untrusted certificates; the first match is used.
                X509Certificate2Collection found = store.Certificates.Find(X509FindType.FindBySubjectName, config.ssl_cert_subject, false);
                if (found.Count == 0)
                    throw new Exception("SSL certificate not found: " + config.ssl_cert_subject);
                return found[0];
            }
            finally
            {
                store.Close();
            }
        }

        Thread start_accept_thread(Socket listen_socket, X509Certificate certificate)
        {
            Thread thread = new Thread(() => accept_proc(listen_socket, certificate));
            // A background thread does not keep the process alive if a Join times out.
            thread.IsBackground = true;
            thread.Name = "HttpService accept " + ((IPEndPoint)listen_socket.LocalEndPoint).Port;
            thread.Start();
            return thread;
        }

        void accept_proc(Socket listen_socket, X509Certificate certificate)
        {
            // a non-negative start_server_on_signal holds the server until the start event is set
            if (config.start_server_on_signal >= 0 && HTTP_INIT_OVERLAY.start_server != null)
                HTTP_INIT_OVERLAY.start_server.WaitOne();

            // Accept errors other than shutdown are logged and the loop goes on, so one bad
            // connection does not stop the listener.
            while (!stopping)
            {
                Socket socket;
                try
                {
                    socket = listen_socket.Accept();
                }
                catch (Exception e)
                {
                    if (stopping)
                        break;
                    FB_WEB_UTILS.write_log_exception(this, HTTP_LOG, "Accept", e);
                    continue;
                }

                try
                {
                    // A session that fails to start is logged, and the accept loop carries on.
                    FB_ASYNC_SOCKET.start_async_rcv_for_new_socket(socket, certificate);
                }
                catch (Exception e)
                {
                    FB_WEB_UTILS.write_log_exception(this, HTTP_LOG, "Start session", e);
                }
            }
        }

        static void close_listener(ref Socket listen_socket, ref Thread thread)
        {
            if (listen_socket != null)
            {
                // Closing the socket makes a blocked Accept throw, which is how the accept thread
                // learns to stop.
                try { listen_socket.Close(); }
                catch { }
                listen_socket = null;
            }
            if (thread != null)
            {
                // Waits at most 5 seconds, so Stop cannot hang on an accept thread.
                thread.Join(5000);
                thread = null;
            }
        }

        /// <summary>
        /// Takes POSTs to the API path and requests for paths a module registered; returns false
        /// for everything else so the engine serves it.
        /// </summary>
        public bool process_http_request(FB_HTTP_REQUEST http_request)
        {
            MODULE_INTERFACE module_interface = null;
            API_TARGET_TYPE target;

            // The API path is compared without case and takes only POST; other verbs on that path
            // fall to the module lookup and then to the engine.
            if (http_request.http_verb_name == "POST" &&
                string.Compare(http_request.uri_path, "/" + HTTP_INIT_OVERLAY.http_svc.get_server_api_path(), StringComparison.OrdinalIgnoreCase) == 0)
            {
                target = API_TARGET_TYPE.HTTPSERVICE;
            }
            else if ((module_interface = LOADER_INTERFACE.get_module_interface_by_path(http_request.uri_path, get_api_flag(http_request.http_verb_name))) != null)
            {
                target = API_TARGET_TYPE.MODULE;
            }
            else
            {
                return false;
            }

            FB_HTTP_CONNECTION http_con = http_request.http_connection;
            HTTP_DISPATCH http = new HTTP_DISPATCH(this, http_con);
            DISPATCH_INFO di = new DISPATCH_INFO();
            di.http_request = http_request;
            di.http = http;

            // from here on the connection is answered and handed back (or closed) by http.close()
            http_request.dispatched_module_took_over_http_connection = true;

            Stream body = null;
            MIMEPostDecode mime = null;
            try
            {
                // The client is waiting for "100 Continue" before it sends the body, so this must
                // come before anything reads the body.
                string expect = http_request.get_known_header_value(HttpWorkerRequest.HeaderExpect);
                if (expect != null && expect.StartsWith("100", StringComparison.Ordinal))
                    http_con.Write100Continue();

                // A malformed Basic header throws here and is answered with a 500.
                di.user_pl = authenticate(http_request);

                if (target == API_TARGET_TYPE.MODULE)
                {
                    module_interface.call(di);
                    // A module that took over the session answers and closes the connection
                    // itself.
                    if (!http.take_over_session)
                    {
                        if (http.response_info != null)
                            http_con.write_entire_response_from_string(http.response_info.response_code, http.response_info.headers, http.response_info.body);
                        if (http_con.output_stream != null)
                            http_con.output_stream.Flush();
                        http.close();
                    }
                    return true;
                }

                // Reads stop at Content-Length, so a service cannot read into the next request on
                // a kept-alive connection.
                body = new FB_HTTP_LIMIT_READ_STREAM(http_request.input_stream.br.BaseStream, http_request.content_length);
                XmlTextReader xml_input;
                string content_type = http_request.get_known_header_value(HttpWorkerRequest.HeaderContentType);
                string x_xmlbin = http_request.get_unknown_header_value(XMLBIN.x_xmlbin_header);

                if (content_type != null && content_type.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase))
                {
                    // the form fields ServiceName and Function become <ServiceName><Function>...
                    mime = new MIMEPostDecode();
                    MemoryStream ms = new MemoryStream();
                    mime.decode(http_request.input_stream, http_request.content_length, tfq, ms);
                    body = Stream.Null;         // the decoder has read the whole body
                    ms.Position = 0;
                    xml_input = new XmlTextReader(ms);
                }
                else if (x_xmlbin != null)
                {
                    // A missing or bad size header is refused before any of the body is read.
                    if ((di.xmlbin_receive = XMLBIN.parse_x_xmlbin(x_xmlbin)) == null)
                        throw new Exception("Bad " + XMLBIN.x_xmlbin_header + " header: " + x_xmlbin);
                    if (!di.xmlbin_receive.stream_to_doc(body))
                        throw new Exception(di.xmlbin_receive.last_error_str);
                    xml_input = new XmlTextReader(new StringReader(di.xmlbin_receive.OuterXml));
                    // A request sent as XmlBin is answered as XmlBin too.
                    http.xmlbin_send = di.xmlbin_send = new XMLBIN_SEND();
                }
                else
                {
                    xml_input = new XmlTextReader(body);
                }

                // A null writer means the temp for the response could not be created.
                XmlTextWriter xml_output = http.start_response();
                if (xml_output == null)
                    throw TEMP_FILE_QUEUE.get_create_temp_failure_exception();

                Dispatch(di, http_request, http, xml_input, xml_output, di.xmlbin_receive);

                // whatever the services left unread must not be taken for the next request
                body.CopyTo(Stream.Null);

                // The response goes out only after the leftover body has been drained, so the
                // connection is left at the start of the next request.
                if (!http.take_over_session)
                {
                    http.send_response();
                    http.close();
                }
            }
            catch (Exception e)
            {
                FB_WEB_UTILS.write_log_exception(this, HTTP_LOG, "API request", e);
                http_con.write_error_and_close(500, e.Message);
                http.close(false);
            }
            finally
            {
                if (mime != null)
                    mime.Dispose();
            }
            return true;
        }

        /// <summary>
        /// A verb maps to the flag named HTTP_ followed by the verb, such as HTTP_GET for "GET"; a
        /// verb with no such flag (the match is case-sensitive) gives 0.
        /// </summary>
        static MODULE_INTERFACE.API_FLAGS get_api_flag(string verb)
        {
            MODULE_INTERFACE.API_FLAGS flag;
            return Enum.TryParse("HTTP_" + verb, out flag) ? flag : 0;
        }

        /// <summary>
        /// The caller named by Basic credentials, or by the Windows sign-in of the connection; null
        /// when the user provider does not accept them.
        /// </summary>
        SMALL_PROPS authenticate(FB_HTTP_REQUEST http_request)
        {
            string user_name = null;
            string password = null;

            string authorization = http_request.header_authorization;
            if (authorization != null && authorization.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
            {
                // Skips the 6 characters of "Basic ". The split is at the first colon, so
                // "name:pa:ss" gives the user "name" and the password "pa:ss"; with no colon the
                // password is empty, not null, and is still tested.
                string credentials = Encoding.UTF8.GetString(Convert.FromBase64String(authorization.Substring(6).Trim()));
                int colon = credentials.IndexOf(':');
                user_name = colon >= 0 ? credentials.Substring(0, colon) : credentials;
                password = colon >= 0 ? credentials.Substring(colon + 1) : string.Empty;
            }
            else if (!string.IsNullOrEmpty(http_request.http_connection.user_name))
            {
                user_name = http_request.http_connection.user_name;
            }

            SMALL_PROPS pl;
            if (user_list_provider.using_user_service_api_v2())
            {
                USER_SERVICE_API_V2.USER_INFO_FROM_API_CALL user_info = new USER_SERVICE_API_V2.USER_INFO_FROM_API_CALL();
                user_info.user_name = user_name;
                user_info.password = password;
                user_info.password_format = USER_SERVICE_API.PASSWORD_FORMAT.PlainText;
                return ((LOGON_WITH_USER_SERVICE)user_list_provider).user_api_v2.validate_user(ref user_info, out pl) == null ? pl : null;
            }

            // With no credentials at all, user_name is null and the provider decides what that
            // lookup returns.
            pl = user_list_provider.get_user_from_name(user_name);
            if (pl == null || pl.error)
                return null;
            if (password != null && !user_list_provider.test_password(pl.get_str("Password"), password, USER_SERVICE_API.PASSWORD_FORMAT.PlainText))
                return null;
            return pl;
        }

        /// <summary>
        /// Routes each service element of the request, &lt;HttpService&gt;&lt;EventLogService&gt;...,
        /// to its service, which writes its section into xml_output.
        /// </summary>
        internal void Dispatch(DISPATCH_INFO di, FB_HTTP_REQUEST http_request, HTTP_DISPATCH_API http, XmlTextReader xml_input, XmlTextWriter xml_output, XMLBIN_RECEIVE xmlbin_receive)
        {
            if (http_request != null)
                di.http_request = http_request;
            if (http != null)
                di.http = http;
            if (xmlbin_receive != null)
                di.xmlbin_receive = xmlbin_receive;

            // Only the document element (depth 0) and its children (depth 1) are service elements;
            // deeper nodes are skipped.
            xml_input.WhitespaceHandling = WhitespaceHandling.None;
            while (xml_input.ReadState == ReadState.Initial || xml_input.ReadState == ReadState.Interactive)
            {
                if (xml_input.NodeType != XmlNodeType.Element || xml_input.Depth > 1)
                {
                    xml_input.Read();
                    continue;
                }

                string service_name = xml_input.LocalName;
                int line_number = xml_input.LineNumber;
                int line_position = xml_input.LinePosition;
                // A service reads its own element; the position is taken first to tell whether it
                // did.
                bool dispatched = dispatch_service(service_name, di, xml_input, xml_output);

                if (!dispatched)
                {
                    // Depth 0 is the document element itself; stepping into it reaches the service
                    // elements.
                    if (xml_input.Depth == 0)
                    {
                        // the document element that holds the service elements
                        xml_input.Read();
                        continue;
                    }
                    // An unknown name, SqlService with no SQL service open, or a UserService
                    // element the provider refused each get a status of -1 in a section under
                    // their own name.
                    DISPATCH_RESPONSE response = new DISPATCH_RESPONSE(xml_output);
                    response.BeginSection(service_name);
                    response.set_status(-1, "Unknown service: " + service_name, null);
                    response.add_final_status();
                    response.EndSection();
                }

                // a service that refused the call has left its element unread
                if (xml_input.NodeType == XmlNodeType.Element && xml_input.LineNumber == line_number && xml_input.LinePosition == line_position)
                    xml_input.Skip();
            }
        }

        bool dispatch_service(string service_name, DISPATCH_INFO di, XmlTextReader xml_input, XmlTextWriter xml_output)
        {
            switch (service_name)
            {
                case "EventLogService":
                    HTTP_INIT_OVERLAY.log_svc.dispatch(di, xml_input, xml_output);
                    return true;
                case "SqlService":
                    // With sql_service off there is no SQL service, and the request is answered as
                    // an unknown service.
                    if (sql == null)
                        return false;
                    sql.dispatch(di, xml_input, xml_output);
                    return true;
                case "LoaderService":
                    LOADER_SERVICE.LoaderServiceDispatch(di, xml_input, xml_output);
                    return true;
                case "GuestService":
                    guest_service.dispatch(xml_input, xml_output);
                    return true;
                case "UserService":
                    return user_list_provider.dispatch(di, xml_input, xml_output);
            }
            return false;
        }

        /// <summary>
        /// Sends the XML response collected in the response temp, then any binary part of an XmlBin
        /// reply.
        /// </summary>
        internal void WriteResponse(FB_HTTP_CONNECTION http_con, API_TARGET_TYPE target, string content_type, ref TMP_STREAM response, HTTP_DISPATCH_API http, XMLBIN_SEND xmlbin_send)
        {
            Stream response_stream = response.stream;
            // Flushed before Length is read, so buffered writes are counted.
            response_stream.Flush();
            int xml_size = (int)response_stream.Length;
            int bin_size = (xmlbin_send != null && xmlbin_send.bin_stream != null) ? (int)xmlbin_send.bin_stream.Length : 0;

            StringBuilder headers = new StringBuilder(128);
            headers.AppendFormat("Content-Type: {0}\r\n", content_type ?? "text/xml; charset=utf-8");
            if (xmlbin_send != null)
                headers.Append(XMLBIN.make_full_x_xmlbin_header_line(xml_size, bin_size));
            if (http.response_headers != null)
                headers.Append(http.response_headers);

            http_con.status_code = 200;
            // Content-Length is the sum of both parts, e.g. 300 bytes of XML and 1200 binary give
            // 1500; an empty response sends 0, while the XmlBin header still states both sizes.
            http_con.send(http_con.make_response_headers(200, headers.ToString(), http.empty_response ? 0 : xml_size + bin_size));
            if (!http.empty_response)
            {
                // Headers buffered in output_stream must reach the wire before the body, which is
                // written straight to network_stream.
                http_con.output_stream.Flush();
                // The response writer left the temp at its end.
                response_stream.Position = 0;
                response_stream.CopyTo(http_con.network_stream);
                if (bin_size > 0)
                    xmlbin_send.bin_stream.WriteTo(http_con.network_stream);
            }
        }
    }
}
