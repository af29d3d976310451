/*
 * Answers LoaderService XML requests. The whole input is parsed into a document, the caller must
 * hold both of the two low privilege bits, and each child element of the root gets its own
 * "<name>Response" section with a status. The API controller gates entry, and the exit call comes
 * after all output is written.
 */
namespace TalriVia
{
    using System;
    using System.Xml;

    internal class LOADER_SERVICE
    {
        internal static API_CONTROLLER api_ctl = new API_CONTROLLER();
        /// <summary>
        /// Used only to read the whole input into an XML document. Its element extraction is not
        /// used and returns null.
        /// </summary>
        private class XML_API : XML_API_BASE
        {        
            public XmlNodeList cmd_nodes
            {
                get { return this.xml_doc.DocumentElement.ChildNodes; }
            }

            public bool stream_to_doc(XmlTextReader xml_input)
            {
                return this.xml_text_reader_to_xml_doc(xml_input, null);
            }

            protected override string extract_element(
                                        XmlTextReader xml_input,
                                        string element_name)
            {
                return null;
            }
        }

        public static object LoaderServiceDispatch(
                                DISPATCH_INFO di,
                                XmlTextReader xml_input,
                                XmlTextWriter xml_output)
        {
            // When the controller refuses entry, this returns null and writes nothing. Otherwise
            // it returns true.
            if(!api_ctl.enter_api_if_ok())
                return null;

            DISPATCH_RESPONSE dr = new DISPATCH_RESPONSE(xml_output);
            dr.BeginSection("LoaderService");

            try
            {
                XML_API input = new XML_API();

                if (!input.stream_to_doc(xml_input))
                    throw new Exception(input.last_error_str);

                USER_ID ui = new USER_ID(di.user_pl);
                // Both the 1 and 2 bits must be set. For example, privileges 5 (binary 101) lacks
                // bit 2 and gets NOT_AUTH.
                if ((ui.privileges & 3) != 3)
                {
                    FB_ERROR error = new FB_ERROR(USER_SERVICE_MSG_CLASS.NOT_AUTH);
                    dr.set_status((int)error.error_number, error.error_message, null);
                }
                else 
                {
                    foreach(XmlNode cmd_node in input.cmd_nodes)
                    {
                        dr.BeginSection(cmd_node.Name + "Response");

                        string element_name = cmd_node.Name;

                        switch (element_name)
                        {
                            case "GetModuleInfo":
                                LOADER_SERVER.ldr_server.get_module_info(dr, 0);
                                dr.AddStatus(dr.Status, 0, null);
                                break;
                            case "QueryInfo":
                                // Reports fixed values and does not query any live state.
                                dr.AddTag("LogLevel", Utils.LogLevels.QUIET.ToString());
                                dr.AddTag("Stoppable", "1");
                                dr.AddTag("ServiceState", Utils.ServiceState.STARTED.ToString());
                                dr.AddStatus(dr.Status, 0, null);
                                break;
                            default:
                                // Any other command name gets the status "Unknown" with number -1
                                // and does not stop the loop.
                                dr.AddStatus("Unknown", -1, null);
                                break;
                        }
                        dr.EndSection();
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Any exception, including a parse failure of the input, becomes status -1 with
                // its message and stack trace.
                dr.set_status(-1, ex.Message, ex.StackTrace);
            }

            dr.add_final_status();
            dr.EndSection();

            api_ctl.exit_api();

            return true;
        }
    }
}
