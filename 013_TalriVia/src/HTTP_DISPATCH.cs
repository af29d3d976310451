namespace TalriVia
{
    using System;
    using System.Xml;

    /// <summary>
    /// HTTP_DISPATCH - provides API that HttpServlets use to dispatcher requests,
    /// create, and send responses, in the HttpServlets Service method, and clean up
    /// after the end of the Service method and a response has been sent.
    /// 
    ///     The API exercised by the HttpServlets Service method:
    ///         XmlTextWriter start_response(String document_element);
    ///         XmlTextWriter start_response();
    ///         void send_response(String status_str, String status_num_str);
    ///         void send_response();
    ///         void send_get_response(int http_status,
    ///         String more_headers_or_null, bool keep_alive, Byte [] content);     
    /// 
    ///     The API exercised by the HttpServlets itself after Service method returns:
    ///         void close();
    /// </summary>
    internal class HTTP_DISPATCH : HTTP_DISPATCH_API
    {
        /// <summary>
        /// TMP_FILE_INFO - temp files created by call to start_response.
        /// </summary>
        TMP_FILE_INFO tfi;
        /// <summary>
        /// XmlTextWriter on response - created by call to start_response.
        /// </summary>
        System.Xml.XmlTextWriter response_tr;
        /// <summary>
        /// Back pointer on the WEB_SERVER - to access the configuration.
        /// </summary>
        public WEB_SERVER web_server;

        /// <summary>
        /// HTTP_DISPATCH - constructor.
        /// </summary>
        /// <param name="web_server">WEB_SERVER object.</param>
        /// <param name="http_con">FB_HTTP_CONNECTION object.</param>
        public HTTP_DISPATCH(
                            WEB_SERVER web_server,
                            FB_HTTP_CONNECTION http_con) : base(http_con)
        {
            this.web_server = web_server;
        }

        /// <summary>
        /// start_response - creates an XMLTextWriter for the response.
        /// If it is called a second time the call is ignored.
        /// </summary>
        /// <returns>The response XmlTextWriter, or null if temps can't be created.</returns>
        public override System.Xml.XmlTextWriter start_response()
        {
            return this.start_response(null, 0);
        }

        /// <summary>
        /// start_response - creates an XMLTextWriter for the response.
        /// If it is called a second time the call is ignored.
        /// </summary>
        /// <param name="document_element">Top level response XML element.</param>
        /// <returns>The response XmlTextWriter, or null if temps can't be created.</returns>
        public override System.Xml.XmlTextWriter start_response(
                                                    String document_element)
        {
            return this.start_response(document_element, 0);
        }
        /// <summary>
        /// start_response - creates an XMLTextWriter for the response.
        /// If it is called a second time the call is ignored.
        /// </summary>
        /// <param name="document_element">Top level response XML element.</param>
        /// <param name="assumed_content_length">Typical response size in bytes (for memory allocation and efficiency).</param>
        /// <returns>The response XmlTextWriter, or null if temps can't be created.</returns>
        public override System.Xml.XmlTextWriter start_response(
                                                    String document_element,
                                                    int assumed_content_length)
        {
            // When create_tmp_files fails, response_tr is not assigned here, so a first call
            // returns null; callers then throw get_create_temp_failure_exception. A second call is
            // not ignored: it allocates new temps and replaces tfi.
            if(web_server.tfq.create_tmp_files(assumed_content_length, false, out tfi))
            {
                // The writer writes straight into the response temp stream, so the reply is fully
                // buffered before anything goes to the connection.
                response_tr = new System.Xml.XmlTextWriter(
                                        tfi.response.stream, WEB_SERVER.utf8_without_bom);
                // The document element opened below stays open until send_response adds Status and
                // StatusNum and closes it.
                response_tr.WriteStartDocument();
                // With no element name the reply root is HttpService with version 1.0, for example
                // <HttpService version="1.0">.
                if (document_element == null)
                {
                    response_tr.WriteStartElement("HttpService");
                    response_tr.WriteAttributeString("version", "1.0");
                }
                else
                    response_tr.WriteStartElement(document_element);
            }
            return response_tr;
        }

        /// <summary>
        /// send_response - sends the XML response.
        /// </summary>
        public override void send_response()
        {
            this.send_response("Command Complete", "0");
        }
        /// <summary>
        /// send_response - sends the XML response.
        /// </summary>
        /// <param name="status_str">String status in XML response.</param>
        /// <param name="status_num_str">String status number in XML response.</param>
        public override void send_response(
                                        String status_str,
                                        String status_num_str)
        {
            // Needs a prior successful start_response; otherwise response_tr is null and this
            // throws. Status and StatusNum are always the last children of the root element.
            this.response_tr.WriteElementString("Status", status_str);
            this.response_tr.WriteElementString("StatusNum", status_num_str);
            // Closes the root element opened by start_response, then the document, so the XML is
            // complete before it is sent.
            this.response_tr.WriteEndElement();
            this.response_tr.WriteEndDocument();
            // Flush pushes buffered writer output into the temp stream; without it WriteResponse
            // could send a truncated body.
            this.response_tr.Flush();
            // tfi.response is passed by ref, so WriteResponse may change the stream it refers to;
            // close later uses tfi as it stands then.
            web_server.WriteResponse(
                    this.http_con,
                    WEB_SERVER.API_TARGET_TYPE.HTTPSERVICE,
                    null, ref tfi.response, this, xmlbin_send);
            // Flushes the connection so the reply goes out now rather than waiting on the next
            // write or on close.
            this.http_con.output_stream.Flush();
        }
        /// <summary>
        /// send_get_response - sends an HTTP response with a Content.
        /// </summary>
        /// <param name="http_status">HTTP status number.</param>
        /// <param name="more_headers_or_null">String of extra HTTP headers (can be Null).</param>
        /// <param name="keep_alive">True if HTTP keep-alive is requested.</param>
        /// <param name="content">Array of bytes of content to send as body of the HTTP response.</param>
        public override void send_get_response(
                                        int http_status,
                                        string more_headers_or_null,
                                        bool keep_alive,
                                        Byte [] content)
        {
            // Set before building the headers so make_response_headers can reflect the keep-alive
            // choice.
            this.http_con.keep_alive = keep_alive;
            // Content-Length comes from content.Length, so content must not be null; send an empty
            // array for no body.
            this.http_con.send(this.http_con.make_response_headers(
                                        http_status, null, more_headers_or_null,
                                        content.Length));
            this.http_con.send(content);
        }
        /// <summary>
        /// close - called to do cleanup and reset after a request response is completed.
        /// The keep_alive_allowed parameter is assumed true.
        /// </summary>
        public override void close()
        {
            this.close(true);
        }
        /// <summary>
        /// True once close has run, so the cleanup is done only once.
        /// </summary>
        bool closed;
        /// <summary>
        /// close - called to do cleanup and reset after a request response is completed.
        /// </summary>
        /// <param name="keep_alive_allowed">Keep the HTTP connection alive.</param>
        public override void close(bool keep_alive_allowed)
        {
            // The closed flag makes repeated close calls no-ops, so the connection and temps are
            // released only once.
            if(!this.closed)
            {
                this.closed = true;
                // This can only turn keep-alive off; passing true leaves the value the request
                // already set.
                if(!keep_alive_allowed)
                    this.http_con.keep_alive = false;

                // The connection is handed back before the temps are closed, so a temp cleanup
                // failure cannot hold the connection.
                this.http_con.close_after_taking_over_http_connection();
                // opened is false when start_response was never called or create_tmp_files failed,
                // so there is nothing to close.
                if(this.tfi.opened)
                    this.web_server.tfq.close_temp_files(
                                            ref this.tfi,
                                            this.web_server.config.keep_temp_files ||
                                            this.web_server.Log.LogDebug);
            }
        }
    }
}
