/*
 * Detects serial modems and probes the service classes and features each one reports, by
 * exchanging XML requests with the native ser_xml.dll. A background thread started by
 * DEVICE_SETUP.detect runs SER_DEVICE_SETUP.specific_detect, which asks the library for the modem
 * list, opens every modem, and then blocks until each one has closed. Each SER_MODEM opens its
 * comm port directly or, if that fails, through TAPI. It then walks a state machine that sends the
 * init string, ATI3, +FCLASS, +F34 and #CLS queries, and the library reports each completion
 * through a callback that reads the status and advances the machine. Modem work, callbacks and
 * detection all lock on the shared SER_DEVICE_SETUP, and a busy count with an event tells the
 * detect thread when every modem is done.
 */
namespace TalriVia {
    using System;
    using System.Collections;
    using System.Diagnostics;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.ServiceProcess;
    using System.Text;
    using System.Threading;
    using System.Xml;

    /// <summary>
    /// One modem found by GET_MODEMS. The first six strings are filled from the library's list, the
    /// flags below are filled by the probe, and fb_error holds the outcome, which close sets to
    /// null when the probe ended with no error and was not cancelled.
    /// </summary>
    public class SER_MODEM {
        public string tapi_modem_name = string.Empty;
        public string ser_device_name = string.Empty;
        public string registry_key = string.Empty;
        public string init_string = string.Empty;
        public string close_string = string.Empty;
        public string flow_control = string.Empty;

        /// <summary>
        /// Set only when the direct open failed and the modem was then opened through TAPI.
        /// </summary>
        public bool must_use_tapi;
        public string ati3_response = string.Empty;
        /// <summary>
        /// Capability flags, each set when the matching token appears in a query reply; they start
        /// false and nothing in this class clears them.
        /// </summary>
        public bool class1;
        public bool class1_pt_0;
        public bool class2;
        public bool class2_pt_0;
        public bool class8;
        public bool cls8;
        public bool v34;

        /// <summary>
        /// Shared result of every step: native status elements update it, and the state machine
        /// checks error_number after each reply. close replaces it with null on success or with a
        /// Cancelled error.
        /// </summary>
        public FB_ERROR fb_error = new FB_ERROR();

        internal SER_DEVICE_SETUP ser_device_setup;
        /// <summary>
        /// Created once in the constructor and passed to the library on open; holding it in a field
        /// keeps the delegate reachable as long as this modem is, which native code calling it
        /// later relies on.
        /// </summary>
        private SER_XML_CALLBACK ser_xml_callback_delegate;
        /// <summary>
        /// Handle returned by OPEN_MODEM and sent in every later request; empty means no modem is
        /// open, and close_modem then skips the close call.
        /// </summary>
        internal string ser_xml_handle = string.Empty;
        internal SER_MODEM_STATE state;

        /// <summary>
        /// True between a completed TAPI ACQUIRE_COMM_PORT and close, telling close to release the
        /// port first.
        /// </summary>
        internal bool acquired;
        /// <summary>
        /// Guards close against running twice; only the release completion clears it, so that the
        /// second close pass can finish.
        /// </summary>
        internal bool closing;
        internal bool doing_ser_device_direct;
        /// <summary>
        /// Text of the last DATA element seen by the callback; each callback resets it to empty, so
        /// a reply with no data reads as empty.
        /// </summary>
        private string receive_data = string.Empty;

        public SER_MODEM(SER_DEVICE_SETUP ser_device_setup) {
            this.ser_device_setup = ser_device_setup;
            this.ser_xml_callback_delegate = new SER_XML_CALLBACK(ser_xml_callback);
        }

        /// <summary>
        /// Prints the error fields while fb_error is set and the probed capabilities once it is
        /// null, so capability lines appear only for modems whose probe succeeded.
        /// </summary>
        public override string ToString() {
            StringBuilder message = new StringBuilder();

            message.AppendFormat("{0} - {1}", this.tapi_modem_name, this.ser_device_name);
            message.AppendFormat("\r\n\tregistry_key = {0}", this.registry_key);
            message.AppendFormat("\r\n\tinit_string = {0}", this.init_string);
            message.AppendFormat("\r\n\tclose_string = {0}", this.close_string);
            message.AppendFormat("\r\n\tflow_control = {0}", this.flow_control);
            if (this.fb_error != null) {
                message.AppendFormat("\r\n\terror_number = {0}", this.fb_error.error_number);
                message.AppendFormat("\r\n\terror_message = {0}", this.fb_error.error_message);
                message.AppendFormat("\r\n\tdetailed_error_message = {0}", this.fb_error.detailed_error_message);
            }
            else {
                message.AppendFormat("\r\n\tmust_use_tapi = {0}", this.must_use_tapi);
                message.AppendFormat("\r\n\tati3 = {0}", this.ati3_response);
                message.AppendFormat("\r\n\tclass1 = {0}", this.class1);
                message.AppendFormat("\r\n\tclass1_pt_0 = {0}", this.class1_pt_0);
                message.AppendFormat("\r\n\tclass2 = {0}", this.class2);
                message.AppendFormat("\r\n\tclass2_pt_0 = {0}", this.class2_pt_0);
                message.AppendFormat("\r\n\tclass8 = {0}", this.class8);
                message.AppendFormat("\r\n\tcls8 = {0}", this.cls8);
                message.AppendFormat("\r\n\tv34 = {0}", this.v34);
            }

            return message.ToString();
        }

        private void verbose_output(string str) {
            // Prefixes the message with the device name, or with the TAPI name when the device
            // name is empty, and sends it as verbose output through the shared setup object.
            this.ser_device_setup.output(DEVICE_SETUP_OUTPUT_MODE.VERBOSE, string.Empty, string.Format("{0} - {1}", (this.ser_device_name != string.Empty) ? this.ser_device_name : this.tapi_modem_name, str));
        }

        private void verbose_output(string format, params object[] args) {
            this.verbose_output(string.Format(format, args));
        }

        /// <summary>
        /// Asks the library only to collect one more response, used after a data line to wait for
        /// the result code that follows it; the answer arrives later through ser_xml_callback.
        /// </summary>
        private void receive_response(uint receive_timeout_msecs) {
            StringBuilder input_xml_str = new StringBuilder();
            XmlTextWriter input_xml = new XmlTextWriter(new StringWriter(input_xml_str));

            input_xml.WriteStartElement("TAGLIST");
            input_xml.WriteElementString("SER_XML_HANDLE", this.ser_xml_handle);
            input_xml.WriteStartElement("RECEIVE_DATA");
            input_xml.WriteElementString("MODE", "CHAR, RESPONSE");
            input_xml.WriteElementString("TIMEOUT_MSECS", receive_timeout_msecs.ToString());
            input_xml.WriteEndElement();
            input_xml.WriteEndElement();

            this.ser_device_setup.call_ser_xml(input_xml_str.ToString(), "SER RECEIVE_DATA");
        }

        /// <summary>
        /// Sends one command and collects its response in a single request. The reply is not read
        /// here: completion comes back through ser_xml_callback, which runs state_machine for the
        /// next step.
        /// </summary>
        private void send_command_and_receive_response(string command, uint send_timeout_msecs, uint receive_timeout_msecs) {
            StringBuilder input_xml_str = new StringBuilder();
            XmlTextWriter input_xml = new XmlTextWriter(new StringWriter(input_xml_str));

            input_xml.WriteStartElement("TAGLIST");
            input_xml.WriteElementString("SER_XML_HANDLE", this.ser_xml_handle);
            input_xml.WriteStartElement("RECEIVE_DATA");
            input_xml.WriteElementString("MODE", "CHAR, RESPONSE");
            input_xml.WriteElementString("TIMEOUT_MSECS", receive_timeout_msecs.ToString());
            input_xml.WriteEndElement();
            input_xml.WriteStartElement("SEND_DATA");
            input_xml.WriteElementString("DATA", command);
            input_xml.WriteElementString("MODE", "CHAR, COMMAND");
            input_xml.WriteElementString("TIMEOUT_MSECS", send_timeout_msecs.ToString());
            input_xml.WriteEndElement();
            input_xml.WriteEndElement();

            this.ser_device_setup.call_ser_xml(input_xml_str.ToString(), "SER SEND_RECEIVE_DATA");
        }

        /// <summary>
        /// Runs steps until one issues an asynchronous request, then returns. open enters it for
        /// the first step and ser_xml_callback enters it for each completion; an exception in any
        /// step ends the probe through close.
        /// </summary>
        private void state_machine() {
            try
            {
                // A case that ends with continue runs another step at once, either the incremented
                // state or one it assigns. A case that ends with break leaves the switch, and the
                // break after the switch ends the loop.
                while (true)
                {
                    // The switch reads the current state and leaves state one enum value higher,
                    // and the case order relies on that. Example: SETUP_COMM_PORT_STATE sends the
                    // init string and breaks, so the next callback lands in
                    // INIT_STRING_RESPONSE_STATE.
                    switch ((SER_MODEM_STATE)this.state++)
                    {
                        case SER_MODEM_STATE.ACQUIRE_COMM_PORT_DONE_STATE:
                            {
                                // Runs on completion of the ACQUIRE_COMM_PORT request that open
                                // issued after setting this state. An error means the port was
                                // never acquired, so close does no release.
                                if (this.fb_error.error_number != 0u)
                                {
                                    this.close();
                                    break;
                                }

                                this.acquired = true;
                                // Jumps to port setup explicitly rather than relying on the
                                // increment.
                                this.state = SER_MODEM_STATE.SETUP_COMM_PORT_STATE;
                                continue;
                            }

                        // Runs when the release started by close completes. Clearing closing lets
                        // this second close call get past its guard, close the modem and count it
                        // done.
                        case SER_MODEM_STATE.RELEASE_COMM_PORT_DONE_STATE:
                            {
                                this.closing = false;
                                this.close();
                                break;
                            }

                        // Sets 38400 baud, no parity, 8 data bits and 1 stop bit with an empty
                        // NOTIFICATIONS element, then sends the init string. This step runs
                        // straight from open for a direct port, or after the acquire completion
                        // for TAPI.
                        case SER_MODEM_STATE.SETUP_COMM_PORT_STATE:
                            {
                                this.verbose_output("Setting comm port");
                                StringBuilder input_xml_str = new StringBuilder();
                                XmlTextWriter input_xml = new XmlTextWriter(new StringWriter(input_xml_str));

                                input_xml.WriteStartElement("TAGLIST");
                                input_xml.WriteElementString("SER_XML_HANDLE", this.ser_xml_handle);
                                input_xml.WriteStartElement("SET_COMM_SETTINGS");
                                input_xml.WriteStartElement("DCB");
                                input_xml.WriteElementString("BaudRate", "38400");
                                input_xml.WriteElementString("Parity", "none");
                                input_xml.WriteElementString("ByteSize", "8");
                                input_xml.WriteElementString("StopBits", "1");
                                input_xml.WriteEndElement();
                                input_xml.WriteStartElement("NOTIFICATIONS");
                                input_xml.WriteEndElement();
                                input_xml.WriteEndElement();
                                input_xml.WriteEndElement();

                                this.ser_device_setup.call_ser_xml(input_xml_str.ToString(), "SER SET_COMM_SETTINGS");
                                this.verbose_output("Sending init string");
                                // E0V1 is appended to the modem's own init string; these are the
                                // Hayes options for no echo and word result codes. The init reply
                                // gets 5000 ms, against 2000 ms for the later queries.
                                this.send_command_and_receive_response(this.init_string+"E0V1", 1000u, 5000u);
                                break;
                            }

                        case SER_MODEM_STATE.INIT_STRING_RESPONSE_STATE:
                            {
                                // An init failure ends the probe, with a prefix added to the
                                // message from the status.
                                if (this.fb_error.error_number != 0u) {
                                    this.fb_error.error_message = "Error sending init string: "+this.fb_error.error_message;
                                    this.close();
                                    break;
                                }

                                this.verbose_output("Sending ati3");
                                // Commands are passed without an AT prefix, as here with I3.
                                this.send_command_and_receive_response("I3", 1000u, 2000u);
                                break;
                            }

                        case SER_MODEM_STATE.ATI3_QUERY_RESPONSE_STATE:
                            {
                                // An ATI3 failure is not fatal: continue moves to the next state,
                                // which sends the +FCLASS query without waiting for a result code.
                                if (this.fb_error.error_number != 0u)
                                {
                                    continue;
                                }

                                // The first reply line is kept as the ATI3 text, and one more
                                // response, normally the trailing result code, is awaited before
                                // the class query.
                                this.ati3_response = this.receive_data;
                                this.receive_response(1000u);
                                break;
                            }

                        case SER_MODEM_STATE.ATI3_QUERY_OK_RESPONSE_STATE:
                            {
                                this.verbose_output("Sending +fclass query");
                                this.send_command_and_receive_response("+FCLASS=?", 1000u, 2000u);
                                break;
                            }

                        case SER_MODEM_STATE.CLASS_QUERY_RESPONSE_STATE:
                            {
                                // A failed +FCLASS query ends the probe with the message prefixed.
                                if (this.fb_error.error_number != 0u) {
                                    this.fb_error.error_message = "Error sending +fclass query: "+this.fb_error.error_message;
                                    this.close();
                                    break;
                                }

                                // The reply is split on commas and each trimmed token is compared
                                // exactly. Example: "0,1,2.0,8" sets class1, class2_pt_0 and
                                // class8; the token 0 matches nothing, and 1.0 would set only
                                // class1_pt_0, not class1.
                                string[] strings = this.receive_data.Split(new char[] { ',' });
                                foreach (string str_mixed in strings)
                                {
                                    string str = str_mixed.Trim();
                                    if (str == "1") {
                                        this.class1 = true;
                                    }
                                    if (str == "1.0") {
                                        this.class1_pt_0 = true;
                                    }
                                    if (str == "2") {
                                        this.class2 = true;
                                    }
                                    if (str == "2.0") {
                                        this.class2_pt_0 = true;
                                    }
                                    if (str == "8") {
                                        this.class8 = true;
                                    }
                                }

                                // Waits for the result code that follows the class list.
                                this.receive_response(1000u);
                                break;
                            }

                        case SER_MODEM_STATE.CLASS_QUERY_OK_RESPONSE_STATE:
                            {
                                // Nothing is needed for the result code itself; continue goes
                                // straight on to the V.34 step.
                                continue;
                            }

                        case SER_MODEM_STATE.V34_QUERY_STATE:
                            {
                                // +F34 is asked only when Class 1 or 1.0 was reported; otherwise
                                // the probe skips to the #CLS query.
                                if (!this.class1 && !this.class1_pt_0)
                                {
                                    this.state = SER_MODEM_STATE.CLS8_QUERY_STATE;
                                    continue;
                                }

                                this.verbose_output("Sending +f34 query");
                                this.send_command_and_receive_response("+F34=?", 1000u, 2000u);
                                break;
                            }

                        case SER_MODEM_STATE.V34_QUERY_RESPONSE_STATE:
                            {
                                // An ERROR reply leaves v34 false and continue moves on to the
                                // #CLS query.
                                if (this.receive_data == "ERROR")
                                {
                                    continue;
                                }

                                this.v34 = true;
                                // Any other reply marks V.34 support. A bare OK means no data line
                                // came first, so nothing more is awaited; otherwise the trailing
                                // result code is collected before the #CLS query.
                                if (this.receive_data == "OK")
                                {
                                    continue;
                                }

                                this.receive_response(1000u);
                                break;
                            }

                        case SER_MODEM_STATE.CLS8_QUERY_STATE:
                            {
                                this.verbose_output("Sending #CLS query");
                                this.send_command_and_receive_response("#CLS=?", 1000u, 2000u);
                                break;
                            }

                        case SER_MODEM_STATE.CLS8_QUERY_RESPONSE_STATE:
                            {
                                // ERROR means #CLS is not answered; cls8 stays false and the probe
                                // heads to its final step.
                                if (this.receive_data == "ERROR")
                                {
                                    this.state = SER_MODEM_STATE.CLS8_QUERY_OK_RESPONSE_STATE;
                                    continue;
                                }

                                // The same exact-token match as for +FCLASS, looking only for 8.
                                // Example: "0,1,8" sets cls8, while "0,1" leaves it false.
                                string[] strings = this.receive_data.Split(new char[] { ',' });
                                foreach (string str_mixed in strings)
                                {
                                    string str = str_mixed.Trim();
                                    if (str == "8") {
                                        this.cls8 = true;
                                    }
                                }

                                this.receive_response(1000u);
                                break;
                            }

                        case SER_MODEM_STATE.CLS8_QUERY_OK_RESPONSE_STATE:
                            {
                                // continue goes on to the final step.
                                continue;
                            }

                        case SER_MODEM_STATE.MODEM_BE_DONE_STATE:
                            {
                                // Clears any error left by a non-fatal step, such as a failed
                                // ATI3, so close records this modem as successful by setting
                                // fb_error to null.
                                this.fb_error.error_number = 0u;
                                this.close();
                                break;
                            }
                    }
                    break;
                }
            }
            catch (Exception exception)
            {
                // Any exception inside a step ends the probe; the error is kept, and close
                // releases the modem and counts it done.
                fb_error = DEVICE_SETUP.get_fb_error_from_exception(exception);
                this.close();
            }
        }

        /// <summary>
        /// Called by the native library through the delegate passed at open. It takes the setup
        /// lock, the same one specific_detect holds while opening modems, so completions on other
        /// threads wait until every modem has been opened.
        /// </summary>
        private void ser_xml_callback(int event_id) {
            Monitor.Enter(this.ser_device_setup);
            try {
                StringBuilder input_xml_str = new StringBuilder();
                XmlTextWriter input_xml = new XmlTextWriter(new StringWriter(input_xml_str));

                input_xml.WriteStartElement("TAGLIST");
                input_xml.WriteElementString("SER_XML_HANDLE", this.ser_xml_handle);
                input_xml.WriteElementString("GET_STATUS", "");
                input_xml.WriteEndElement();

                XmlTextReader output_xml = this.ser_device_setup.call_ser_xml(input_xml_str.ToString(), "SER GET_STATUS");

                string tagname;
                string asynch_complete = string.Empty;
                // Reset before parsing, so the next step never reads a line left over from an
                // earlier reply.
                this.receive_data = string.Empty;
                while (output_xml.Read()) {
                    if (output_xml.NodeType == XmlNodeType.Element) {
                        // ASYNCH_COMPLETE names the request that finished; any non-empty value
                        // lets the state machine run below.
                        if ((tagname = output_xml.Name.ToUpper()) == "ASYNCH_COMPLETE") {
                            if ((asynch_complete = output_xml.ReadString().ToUpper()) == "RECEIVE_DATA") {
                                continue;
                            }
                        }
                        else if (tagname == "DATA") {
                            // An empty DATA element leaves receive_data empty.
                            if (!output_xml.IsEmptyElement)
                            {
                                this.receive_data = output_xml.ReadString();
                                this.verbose_output("Receive data = \"{0}\"", this.receive_data);
                            }
                        }
                        else if (output_xml.Depth == 1) {
                            FB_XML_STATUS.check_status_element_and_update_fb_error(output_xml, this.fb_error);
                        }
                    }
                }

                // A status poll with no completion only records data and errors; the machine
                // advances only when a request has finished.
                if (asynch_complete != string.Empty) {
                    this.state_machine();
                }
            }
            catch (Exception exception) {
                // A failure while polling ends the probe. Monitor is reentrant, so close can take
                // the lock already held here.
                this.fb_error = DEVICE_SETUP.get_fb_error_from_exception(exception);
                this.close();
            }
            finally {
                Monitor.Exit(this.ser_device_setup);
            }
        }

        /// <summary>
        /// Closes the library's modem handle if one is open. Errors are swallowed and the handle is
        /// cleared in every case, so calling it with nothing open is harmless, and open does so
        /// before each attempt.
        /// </summary>
        private void close_modem() {
            try {
                if (this.ser_xml_handle != string.Empty) {
                    this.verbose_output("Closing modem");
                    StringBuilder input_xml_str = new StringBuilder();
                    XmlTextWriter input_xml = new XmlTextWriter(new StringWriter(input_xml_str));

                    input_xml.WriteStartElement("TAGLIST");
                    input_xml.WriteElementString("SER_XML_HANDLE", this.ser_xml_handle);
                    input_xml.WriteElementString("CLOSE_MODEM", "");
                    input_xml.WriteEndElement();

                    this.ser_device_setup.call_ser_xml(input_xml_str.ToString(), "SER CLOSE");

                    this.verbose_output("Closed");
                }
            }
            catch {
            }
            finally {
                this.ser_xml_handle = string.Empty;
            }
        }

        /// <summary>
        /// Ends the probe for this modem in one or two passes. The first pass purges the port; if a
        /// TAPI port is held, it starts RELEASE_COMM_PORT and returns, and the release completion
        /// calls close again. The pass that reaches the end closes the modem, settles fb_error and
        /// decrements the busy count.
        /// </summary>
        internal void close() {
            Monitor.Enter(this.ser_device_setup);
            try {
                // Only the release completion clears closing, so after a full close any further
                // call does nothing and each modem decrements the busy count once.
                if (!this.closing) {
                    this.closing = true;

                    StringBuilder input_xml_str = new StringBuilder();
                    XmlTextWriter input_xml = new XmlTextWriter(new StringWriter(input_xml_str));

                    input_xml.WriteStartElement("TAGLIST");
                    input_xml.WriteElementString("SER_XML_HANDLE", this.ser_xml_handle);
                    input_xml.WriteStartElement("PURGE_COMM");
                    // Aborts and clears pending transmit and receive work before the port is
                    // released or closed.
                    input_xml.WriteElementString("FLAGS", "TXABORT,RXABORT,TXCLEAR,RXCLEAR");
                    input_xml.WriteEndElement();
                    input_xml.WriteEndElement();

                    this.ser_device_setup.call_ser_xml(input_xml_str.ToString(), "SER PURGE_COMM");

                    //  Release the COMM port for the modem.
                    if (this.acquired) {
                        try {
                            this.acquired = false;
                            this.verbose_output("Releasing comm port for modem");
                            // Set before the release request so its completion callback lands in
                            // RELEASE_COMM_PORT_DONE_STATE.
                            this.state = SER_MODEM_STATE.RELEASE_COMM_PORT_DONE_STATE;
                            input_xml_str = new StringBuilder();
                            input_xml = new XmlTextWriter(new StringWriter(input_xml_str));
                            input_xml.WriteStartElement("TAGLIST");
                            input_xml.WriteElementString("SER_XML_HANDLE", this.ser_xml_handle);
                            input_xml.WriteElementString("RELEASE_COMM_PORT", "");
                            input_xml.WriteEndElement();
                            XmlTextReader output_xml = this.ser_device_setup.call_ser_xml(input_xml_str.ToString(), "SER RELEASE_COMM_PORT");
                            // A local FB_ERROR keeps a release failure out of the modem's own
                            // result.
                            FB_ERROR fb_error = new FB_ERROR();
                            FB_XML_STATUS.get_status_and_update_fb_error(output_xml, fb_error, 1);
                            // A release that started returns here and finishes on the callback; a
                            // failure or exception falls through and closes the modem now.
                            if (fb_error.error_number == 0u) {
                                return;
                            }
                        }
                        catch {
                        }
                    }

                    this.close_modem();
                    this.verbose_output("modem done");
                    // Cancellation overrides any result. Otherwise a zero error number becomes
                    // null, the success marker read by ToString.
                    if (this.ser_device_setup.do_cancel) {
                        this.fb_error = new FB_ERROR("Cancelled");
                    }
                    else if (this.fb_error.error_number == 0u) {
                        this.fb_error = null;
                    }
                    // Each finished modem decrements the count and signals the event so the detect
                    // thread checks the count again.
                    this.ser_device_setup.modems_busy_count--;
                    this.ser_device_setup.wait_modems_event.Set();
                }
            }
            finally {
                Monitor.Exit(this.ser_device_setup);
            }
        }

        /// <summary>
        /// Opens the modem directly by device name when do_ser_device_direct is true, or through
        /// TAPI by name otherwise, registering ser_xml_callback for completions. A failed direct
        /// open is retried once through TAPI, and a failed TAPI open closes the modem. A direct
        /// success starts the probe at once, while a TAPI success first acquires the comm port and
        /// waits for that completion.
        /// </summary>
        internal void open(bool do_ser_device_direct) {
            try {
                // Drops any handle left by an earlier attempt, so the TAPI retry does not leave
                // the direct handle open.
                this.close_modem();
                this.doing_ser_device_direct = do_ser_device_direct;

                StringBuilder input_xml_str = new StringBuilder();
                XmlTextWriter input_xml = new XmlTextWriter(new StringWriter(input_xml_str));

                input_xml.WriteStartElement("TAGLIST");
                input_xml.WriteStartElement("OPEN_MODEM");
                if (do_ser_device_direct) {
                    this.verbose_output("Opening comm port directly");
                    input_xml.WriteElementString("SER_DEVICE_NAME", this.ser_device_name);
                }
                else {
                    this.verbose_output("Opening TAPI modem");
                    input_xml.WriteElementString("TAPI_MODEM_NAME", this.tapi_modem_name);
                }
                input_xml.WriteEndElement();
                input_xml.WriteEndElement();

                XmlTextReader output_xml = this.ser_device_setup.call_ser_xml(input_xml_str.ToString(), "SER OPEN", this.ser_xml_callback_delegate);
                while (output_xml.Read())
                {
                    if (output_xml.NodeType == XmlNodeType.Element)
                    {
                        if (output_xml.Name.ToUpper() == "SER_XML_HANDLE")
                        {
                            // The handle is kept for every later request on this modem.
                            this.ser_xml_handle = output_xml.ReadString();
                        }
                        else if (output_xml.Depth == 1)
                        {
                            FB_XML_STATUS.check_status_element_and_update_fb_error(output_xml, this.fb_error);
                        }
                    }
                }

                if (this.fb_error.error_number != 0u)
                {
                    if (do_ser_device_direct)
                    {
                        // Fallback: this call reopens the modem by its TAPI name, and it cannot
                        // recurse again because its argument is false.
                        this.open(false);
                    }
                    else
                    {
                        this.close();
                    }
                    return;
                }

                if (do_ser_device_direct)
                {
                    // A direct port needs no acquire step, so port setup runs here on the calling
                    // thread.
                    this.state = SER_MODEM_STATE.SETUP_COMM_PORT_STATE;
                    this.state_machine();
                    return;
                }

                // Records that only the TAPI path worked for this modem.
                this.must_use_tapi = true;
                this.verbose_output("Acquiring comm port for modem");
                // Set before the request so the ACQUIRE_COMM_PORT completion enters
                // ACQUIRE_COMM_PORT_DONE_STATE, which sets acquired.
                this.state = SER_MODEM_STATE.ACQUIRE_COMM_PORT_DONE_STATE;
                input_xml_str = new StringBuilder();
                input_xml = new XmlTextWriter(new StringWriter(input_xml_str));
                input_xml.WriteStartElement("TAGLIST");
                input_xml.WriteElementString("SER_XML_HANDLE", this.ser_xml_handle);
                input_xml.WriteElementString("ACQUIRE_COMM_PORT", "");
                input_xml.WriteEndElement();
                output_xml = this.ser_device_setup.call_ser_xml(input_xml_str.ToString(), "SER ACQUIRE_COMM_PORT");
                // The immediate status is read at depth 1, and an error closes the modem without
                // waiting for a callback.
                FB_XML_STATUS.get_status_and_update_fb_error(output_xml, this.fb_error, 1);
                if (this.fb_error.error_number != 0u) {
                    this.close();
                }
            }
            catch (Exception exception) {
                // Any exception during open ends the probe for this modem and still counts it done
                // through close.
                this.fb_error = DEVICE_SETUP.get_fb_error_from_exception(exception);
                this.close();
            }
        }
    }

    /// <summary>
    /// Base for detection results; each kind of device setup supplies its own text form.
    /// </summary>
    public abstract class DEVICE_DETECT_RESULTS {
        protected DEVICE_DETECT_RESULTS() {
        }

        public abstract override string ToString();
    }

    /// <summary>
    /// Results of serial detection: every modem from GET_MODEMS, probed or failed, copied out of
    /// the setup's list.
    /// </summary>
    public class SER_DEVICE_DETECT_RESULTS : DEVICE_DETECT_RESULTS {
        public SER_MODEM[] detected_modem_array;

        internal SER_DEVICE_DETECT_RESULTS(ArrayList detected_modem_list) {
            // ToArray with an element type gives a typed SER_MODEM array, and it throws if the
            // list holds any other type.
            this.detected_modem_array = (SER_MODEM[])detected_modem_list.ToArray(typeof(SER_MODEM));
        }

        /// <summary>
        /// Prints the count, then each modem's own text on a new line.
        /// </summary>
        public override string ToString() {
            StringBuilder s = new StringBuilder();

            s.AppendFormat("Detected modem count = {0}", this.detected_modem_array.Length);

            foreach (SER_MODEM modem in this.detected_modem_array) {
                s.AppendFormat("\r\n{0}", modem.ToString());
            }

            return s.ToString();
        }
    }

    /// <summary>
    /// Runs one detection at a time on a background thread and reports progress through an output
    /// callback filtered by mode. detect starts the thread, which calls the subclass's
    /// specific_detect and then done_callback. cancel sets do_cancel, asks the subclass to stop and
    /// joins the thread.
    /// </summary>
    public abstract class DEVICE_SETUP {
        /// <summary>
        /// Set by the detect thread when specific_detect returns or throws, and also by cancel.
        /// </summary>
        public bool done;
        public FB_ERROR fb_error;
        /// <summary>
        /// Bit mask of the output kinds passed on to output_callback; XML output is off until
        /// detect is given a mask that includes it.
        /// </summary>
        public DEVICE_SETUP_OUTPUT_MODE allowed_output_modes = DEVICE_SETUP_OUTPUT_MODE.VERBOSE | DEVICE_SETUP_OUTPUT_MODE.NORMAL;
        public DEVICE_DETECT_RESULTS detect_results;

        /// <summary>
        /// Read by SER_MODEM.close, which turns a modem's result into Cancelled while it is set.
        /// </summary>
        internal bool do_cancel;
        internal DEVICE_SETUP_DONE_CALLBACK done_callback;
        internal DEVICE_SETUP_OUTPUT_CALLBACK output_callback;

        private Thread detect_thread;

        protected DEVICE_SETUP() {
        }

        internal abstract void specific_detect();
        internal abstract void specific_cancel();

        /// <summary>
        /// Yields the thread with Sleep(0), then reads do_cancel under the lock on this object, the
        /// same lock SER_DEVICE_SETUP takes during detection.
        /// </summary>
        internal bool is_cancelled() {
            Thread.Sleep(0);
            bool result;
            Monitor.Enter(this);
            try {
                result = this.do_cancel;
            }
            finally {
                Monitor.Exit(this);
            }
            return result;
        }

        /// <summary>
        /// Runs a program with no window, writes its standard output and standard error to verbose
        /// output, and returns its exit code, or -1 if starting or reading throws.
        /// </summary>
        internal int run_console_program(string program_to_run, string command_line, string app_dir) {
            int exit_code = -1;
            try {
                StringBuilder stringbuilder_output = new StringBuilder();
                this.verbose_output("{0} {1}", program_to_run, command_line);

                Process process = new Process();
                process.StartInfo.FileName = program_to_run;
                process.StartInfo.Arguments = command_line;
                process.StartInfo.WorkingDirectory = app_dir;
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.RedirectStandardError = true;
                process.Start();

                string error_output = string.Empty;
                // Standard error is drained on a second thread while standard output is read here;
                // reading both on one thread could block once the child fills the pipe that is not
                // being read.
                Thread error_thread = new Thread(delegate() { error_output = process.StandardError.ReadToEnd(); });
                error_thread.Start();
                stringbuilder_output.Append(process.StandardOutput.ReadToEnd());
                error_thread.Join();
                process.WaitForExit();
                // Error text is appended after all standard output, not interleaved with it.
                stringbuilder_output.Append(error_output);
                string output = stringbuilder_output.ToString();
                if (output != string.Empty) {
                    this.verbose_output(output);
                }

                exit_code = process.ExitCode;
                this.verbose_output("Exit Code = {0}", exit_code);
            }
            catch (Exception exception) {
                this.verbose_output(exception.Message);
            }

            return exit_code;
        }

        /// <summary>
        /// Unwraps an FB_EXCEPTION to its FB_ERROR. The type test is exact, so a subclass of
        /// FB_EXCEPTION is wrapped as unexpected, with its full text.
        /// </summary>
        internal static FB_ERROR get_fb_error_from_exception(Exception e) {
            if (e.GetType() == typeof(FB_EXCEPTION)) {
                return ((FB_EXCEPTION)e).fb_error;
            }

            return new FB_ERROR(string.Format("Unexpected detect thread exception:\r\n{0}", e.ToString()));
        }

        /// <summary>
        /// Thread body. Any exception from detection becomes fb_error; done is set afterwards, and
        /// done_callback runs on this thread only when the detection was not cancelled.
        /// </summary>
        private void detect_thread_func() {
            try {
                this.specific_detect();
            }
            catch (Exception exception) {
                this.fb_error = get_fb_error_from_exception(exception);
            }

            this.done = true;
            if (!this.do_cancel && (this.done_callback != null)) {
                this.done_callback();
            }
        }

        /// <summary>
        /// Acts only while a detection thread exists and has not finished. It blocks until the
        /// thread ends, then records Cancelled, overwriting whatever the thread stored.
        /// </summary>
        public void cancel() {
            if ((this.detect_thread != null) && !this.done) {
                this.do_cancel = true;
                this.specific_cancel();
                this.detect_thread.Join();

                this.detect_thread = null;
                this.done = true;
                this.fb_error = new FB_ERROR("Cancelled");
            }
        }

        public void detect(DEVICE_SETUP_DONE_CALLBACK done_callback, DEVICE_SETUP_OUTPUT_CALLBACK output_callback, DEVICE_SETUP_OUTPUT_MODE allowed_output_modes) {
            // Allows one detection per object at a time; a finished thread may be replaced.
            if ((this.detect_thread != null) && this.detect_thread.IsAlive) {
                throw new Exception("Detection is already running");
            }

            this.allowed_output_modes = allowed_output_modes;
            // A fresh error object is set before the thread starts, because specific_detect
            // updates it from status elements.
            this.fb_error = new FB_ERROR();
            this.detect_results = null;

            this.done_callback = done_callback;
            this.output_callback = output_callback;

            this.do_cancel = false;
            this.done = false;
            this.detect_thread = new Thread(new ThreadStart(this.detect_thread_func));
            this.detect_thread.Start();
        }

        internal void output(DEVICE_SETUP_OUTPUT_MODE output_mode, string prompt, string str) {
            // A message is passed on only when a callback is set and its mode shares a bit with
            // allowed_output_modes.
            if ((this.output_callback != null) && (0 != (output_mode & this.allowed_output_modes))) {
                this.output_callback(output_mode, prompt, str);
            }
        }

        internal void output(DEVICE_SETUP_OUTPUT_MODE output_mode, string prompt, string format, params object[] args) {
            if ((this.output_callback != null) && (0 != (output_mode & this.allowed_output_modes))) {
                this.output_callback(output_mode, prompt, string.Format(format, args));
            }
        }

        /// <summary>
        /// Shorthand overloads: NORMAL and VERBOSE output use an empty prompt.
        /// </summary>
        internal void output(string str) {
            this.output(DEVICE_SETUP_OUTPUT_MODE.NORMAL, string.Empty, str);
        }

        internal void output(string format, params object[] args) {
            this.output(DEVICE_SETUP_OUTPUT_MODE.NORMAL, string.Empty, format, args);
        }

        internal void verbose_output(string str) {
            this.output(DEVICE_SETUP_OUTPUT_MODE.VERBOSE, string.Empty, str);
        }

        internal void verbose_output(string format, params object[] args) {
            this.output(DEVICE_SETUP_OUTPUT_MODE.VERBOSE, string.Empty, format, args);
        }

        /// <summary>
        /// The prompt is the request label with input or output appended, as call_ser_xml passes
        /// it.
        /// </summary>
        internal void xml_output(string prompt, string str) {
            this.output(DEVICE_SETUP_OUTPUT_MODE.XML, prompt, str);
        }
    }

    /// <summary>
    /// Serial-modem detection. The lock on this object serialises access to the modem list, the
    /// state machines and native callbacks, and modems_busy_count with wait_modems_event lets
    /// specific_detect wait for every modem.
    /// </summary>
    public class SER_DEVICE_SETUP : DEVICE_SETUP {
        private ArrayList detected_modem_list = new ArrayList();
        /// <summary>
        /// Number of modems whose probe has not yet reached the end of close; it goes up before
        /// each open and down in close.
        /// </summary>
        internal volatile uint modems_busy_count;
        internal ManualResetEvent wait_modems_event = new ManualResetEvent(false);

        /// <summary>
        /// Entry point of the native XML library. The request is passed as a BSTR and the reply
        /// comes back as a BSTR pointer that the caller frees; the second overload passes a
        /// callback in place of the first reserved value.
        /// </summary>
        [DllImport("ser_xml.dll", CharSet=CharSet.Auto)]
        private static extern IntPtr process_xml_from_dotnet([MarshalAs(UnmanagedType.BStr)] string input_xml_str, uint reserved1, uint reserved2, uint reserved3);
        [DllImport("ser_xml.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr process_xml_from_dotnet([MarshalAs(UnmanagedType.BStr)] string input_xml_str, SER_XML_CALLBACK ser_xml_callback, uint reserved2, uint reserved3);

        /// <summary>
        /// Logs the request as XML output, calls the library with or without a callback, converts
        /// the returned BSTR, logs the reply and returns a reader over it. A null reply pointer
        /// throws.
        /// </summary>
        internal XmlTextReader call_ser_xml(string input_xml_str, string tree_view_root_element_name, SER_XML_CALLBACK callback) {
            this.xml_output(tree_view_root_element_name + " input", input_xml_str);
            IntPtr output_xml_str_ptr;

            if (callback != null) {
                output_xml_str_ptr = SER_DEVICE_SETUP.process_xml_from_dotnet(input_xml_str.ToString(), callback, 0, 0);
            }
            else {
                output_xml_str_ptr = SER_DEVICE_SETUP.process_xml_from_dotnet(input_xml_str.ToString(), 0, 0, 0);
            }

            if (output_xml_str_ptr == IntPtr.Zero) {
                throw new Exception("PROCESS XML RETURNED NULL");
            }

            string output_xml_str = Marshal.PtrToStringBSTR(output_xml_str_ptr);
            // The reply is freed as soon as it has been copied into a managed string, and the
            // pointer is not used again.
            Marshal.FreeBSTR(output_xml_str_ptr);

            this.xml_output(tree_view_root_element_name + " output", output_xml_str);
            return new XmlTextReader(new StringReader(output_xml_str));
        }

        internal XmlTextReader call_ser_xml(string input_xml_str, string tree_view_root_element_name) {
            return call_ser_xml(input_xml_str, tree_view_root_element_name, null);
        }

        /// <summary>
        /// Fetches the modem list, opens every modem while holding the lock, then waits outside the
        /// lock until every modem has closed before building the results. A status error from
        /// GET_MODEMS is thrown as an FB_EXCEPTION, which detect_thread_func stores in fb_error.
        /// </summary>
        internal override void specific_detect() {
            Monitor.Enter(this);
            try {
                this.verbose_output("Checking modems...");
                // Cleared so that a repeated detection does not keep modems from an earlier run.
                this.detected_modem_list.Clear();
                StringBuilder input_xml_str = new StringBuilder();
                XmlTextWriter input_xml = new XmlTextWriter(new StringWriter(input_xml_str));

                input_xml.WriteStartElement("TAGLIST");
                input_xml.WriteElementString("GET_MODEMS", string.Empty);
                input_xml.WriteEndElement();

                XmlTextReader output_xml = this.call_ser_xml(input_xml_str.ToString(), "SER GET_MODEMS");
                while (output_xml.Read()) {
                    if (output_xml.NodeType == XmlNodeType.Element) {
                        string tagname;
                        // Empty MODEM elements are skipped; for the others, only direct children
                        // with content are read.
                        if ((output_xml.Name.ToUpper() == "MODEM") && !output_xml.IsEmptyElement) {
                            int modem_node_depth = output_xml.Depth;

                            SER_MODEM modem = new SER_MODEM(this);
                            while (output_xml.Read()) {
                                if (output_xml.NodeType == XmlNodeType.Element) {
                                    // Deeper or empty elements and unknown tag names are ignored.
                                    if ((output_xml.Depth == (modem_node_depth + 1)) && !output_xml.IsEmptyElement) {
                                        switch ((tagname = output_xml.Name.ToUpper())) {
                                            case "TAPI_MODEM_NAME": {
                                                modem.tapi_modem_name = output_xml.ReadString();
                                                continue;
                                            }

                                            case "SER_DEVICE_NAME": {
                                                modem.ser_device_name = output_xml.ReadString();
                                                continue;
                                            }

                                            case "REGISTRY_KEY": {
                                                modem.registry_key = output_xml.ReadString();
                                                continue;
                                            }

                                            case "INIT_STRING": {
                                                modem.init_string = output_xml.ReadString();
                                                continue;
                                            }

                                            case "CLOSE_STRING": {
                                                modem.close_string = output_xml.ReadString();
                                                continue;
                                            }

                                            case "FLOW_CONTROL": {
                                                modem.flow_control = output_xml.ReadString();
                                                continue;
                                            }
                                        }
                                    }
                                }
                                else if ((output_xml.NodeType == XmlNodeType.EndElement) && (output_xml.Depth <= modem_node_depth)) {
                                    // Stops at the MODEM end tag so the outer loop carries on with
                                    // the next element.
                                    break;
                                }
                            }
                            
                            this.detected_modem_list.Add(modem);
                        }
                        else if (output_xml.Depth == 1) {
                            // Other top-level elements carry the library status.
                            FB_XML_STATUS.check_status_element_and_update_fb_error(output_xml, this.fb_error);
                        }
                    }
                }

                if (this.fb_error.error_number != 0u) {
                    FB_EXCEPTION.throw_fb_exception(this.fb_error);
                }

                foreach (SER_MODEM modem in this.detected_modem_list) {
                    // The count goes up before open because open may close the modem, and so
                    // decrement the count, before it returns.
                    this.modems_busy_count++;
                    // Every modem starts with a direct open. While this lock is held, callbacks
                    // from other threads wait, so no state machine advances elsewhere until all
                    // modems are opened.
                    modem.open(true);
                }
            }
            finally {
                Monitor.Exit(this);
            }

            // Waits outside the lock so callbacks and close can run; each close signals the event
            // and the count is checked again. An empty list skips the wait.
            while (this.modems_busy_count != 0u) {
                this.wait_modems_event.WaitOne();
            }

            this.verbose_output("Found {0:G} modems", this.detected_modem_list.Count);
            // The results include failed modems, whose fb_error is not null.
            this.detect_results = new SER_DEVICE_DETECT_RESULTS(this.detected_modem_list);
        }

        /// <summary>
        /// Closes every listed modem under the lock. The closing flag turns this into a no-op for
        /// modems already closing, and do_cancel, set by cancel beforehand, makes each finishing
        /// result Cancelled.
        /// </summary>
        internal override void specific_cancel() {
            Monitor.Enter(this);
            try {
                foreach (SER_MODEM modem in this.detected_modem_list) {
                    modem.close();
                }
            }
            finally {
                Monitor.Exit(this);
            }
        }
    }
}
