/*
 * Finds nullfax boards by sending XML requests to the native nf_xml.dll process_xml entry point.
 * The steps are INIT, then a CHECK_BOARD probe for each fourth port address from 0x100 upward,
 * then UNINIT. The scan stops once desired_number_of_channels boards are found, a probe returns a
 * nonzero status, or cancellation is requested. Exceptions are caught into the inherited fb_error
 * field. The boards found so far become detect_results as a NULLFAX_DEVICE_DETECT_RESULTS.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;

namespace TalriVia
{
    /// <summary>
    /// Contains information about a nullfax channel.
    /// </summary>
    public class NULLFAX_CHANNEL_INFO
    {
        public uint port_address;
        public string board_type_str;

        public NULLFAX_CHANNEL_INFO(uint port_address, string board_type_str)
        {
            this.port_address = port_address;
            this.board_type_str = board_type_str;
        }

        public override string ToString()
        {
            // Hex without a 0x prefix, so port 0x300 with type "X" prints "300 - X".
            return String.Format("{0:X} - {1}", port_address, board_type_str);
        }
    }

    /// <summary>
    /// Contains detect result info for a nullfax device.
    /// </summary>
    public class NULLFAX_DEVICE_DETECT_RESULTS : DEVICE_DETECT_RESULTS
    {
        public NULLFAX_CHANNEL_INFO[] detected_channel_array;

        internal NULLFAX_DEVICE_DETECT_RESULTS(ArrayList detected_channel_list)
        {
            // ToArray(Type) throws InvalidCastException if any element is not a
            // NULLFAX_CHANNEL_INFO; specific_detect adds only those.
            this.detected_channel_array = (NULLFAX_CHANNEL_INFO[]) detected_channel_list.ToArray(typeof(NULLFAX_CHANNEL_INFO));
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendFormat("Detected channel count = {0}", detected_channel_array.Length);
            foreach (NULLFAX_CHANNEL_INFO nullfax_channel_info in detected_channel_array)
            {
                sb.AppendFormat("\r\n{0}", nullfax_channel_info.ToString());
            }

            return sb.ToString();
        }
    }

    /// <summary>
    /// Use this class to detect nullfax boards.
    /// </summary>
    public class NULLFAX_DEVICE_SETUP : DEVICE_SETUP
    {
        /// <summary>
        /// The upper limit on boards to collect. A value of 0 means the scan loop never runs,
        /// though INIT and UNINIT are still sent.
        /// </summary>
        private uint desired_number_of_channels;

        /// <summary>
        /// NF_XML - Nullfax xml calling interface
        /// </summary>
        /// <param name="input_xml_str">input xml</param>
        /// <param name="optional_variable">optional variable, sent back in callback verbose routine</param>
        /// <param name="reserved2">reserved</param>
        /// <param name="reserved3">reserved</param>
        /// <returns>output xml</returns>
        /// <remarks>The caller is expected to use Marshal.FreeBSTR on the BSTR returned to avoid a memory leak</remarks>
        [DllImport("nf_xml.dll", CharSet=CharSet.Auto)]
        private static extern IntPtr process_xml(
                                                 Object input_xml_str,
                                                 Object optional_variable,
                                                 UInt32 reserved2,
                                                 UInt32 reserved3);

        public NULLFAX_DEVICE_SETUP(uint desired_number_of_channels)
        {
            this.desired_number_of_channels = desired_number_of_channels;
        }

        /// <summary>
        /// Sends one XML request and returns the reply's status number, where 0 means success. The
        /// parsed reply comes back through xml_doc. A non-null output_fb_error is updated in place;
        /// with null, a throwaway FB_ERROR is used and only the return value carries the status.
        /// </summary>
        private uint call_nf_xml(string input_xml_str, string tree_view_root_element_name, out XmlDocument xml_doc, FB_ERROR output_fb_error)
        {
            xml_output(tree_view_root_element_name + " input", input_xml_str);

            IntPtr output_xml_bstr = process_xml(input_xml_str, null, 0, 0);
            if (output_xml_bstr == IntPtr.Zero)
            {
                throw new Exception("PROCESS XML RETURNED NULL");
            }

            String output_xml_str = Marshal.PtrToStringBSTR(output_xml_bstr);
            // The reply is copied into a managed string first. FreeBSTR then releases the native
            // BSTR, which is the caller's job on every call.
            Marshal.FreeBSTR(output_xml_bstr);
            xml_output(tree_view_root_element_name + " output", output_xml_str);

            xml_doc = new XmlDocument();
            xml_doc.LoadXml(output_xml_str);

            if (output_fb_error == null)
            {
                output_fb_error = new FB_ERROR();
            }
            XML_ITEM.get_status_and_update_fb_error(xml_doc.DocumentElement, output_fb_error);

            return output_fb_error.error_number;
        }

        internal override void specific_detect()
        {
            String nf_xml_str;
            XmlDocument nf_xml;
            uint current_port_address;
            ArrayList detected_channel_list = new ArrayList();
            // Both items are required and reused for every port. Each lookup resets them, so a
            // reply lacking the node throws, and the catch below turns that into fb_error.
            XML_ITEM board_status_xml_item = new XML_ITEM("NF_SETUP_BOARD_STATUS", null, true);
            XML_ITEM board_type_xml_item = new XML_ITEM("NF_SETUP_BOARD_TYPE", null, true);
            NULLFAX_CHANNEL_INFO current_channel_info;

            try
            {
                //----- NF_SETUP_INIT_FUNC

                verbose_output("Initializing NF_XML...");

                nf_xml_str = "<TAGLIST><NF_SETUP_INIT_FUNC>" +
                             "<NF_SETUP_PROGRAM_PATH>" + FB_PATH.fb_utils_dir_name + "</NF_SETUP_PROGRAM_PATH>" +
                             "</NF_SETUP_INIT_FUNC></TAGLIST>";

                if (call_nf_xml(nf_xml_str, "INIT", out nf_xml, fb_error) != 0)
                {
                    FB_EXCEPTION.throw_fb_exception(fb_error);
                }

                //----- NF_SETUP_CHECK_BOARD_FUNC

                verbose_output("Checking ports...");

                // Covers 0x100 to 0xFFC in steps of 4, which is at most 960 probes. For example,
                // with desired_number_of_channels = 2 and boards at 0x100 and 0x300, the loop ends
                // right after probing 0x300.
                for (current_port_address = 0x100; (current_port_address < 0x1000) && (detected_channel_list.Count < desired_number_of_channels); current_port_address += 4)
                {
                    // A new object per address keeps each entry added to the list distinct.
                    current_channel_info = new NULLFAX_CHANNEL_INFO(current_port_address, string.Empty);

                    verbose_output("Checking 0x{0:X} - ", current_port_address);

                    nf_xml_str = "<TAGLIST><NF_SETUP_CHECK_BOARD_FUNC>" +
                                 "<NF_SETUP_PORT_ADDRESS>" + current_port_address.ToString() + "</NF_SETUP_PORT_ADDRESS>" +
                                 "</NF_SETUP_CHECK_BOARD_FUNC></TAGLIST>";

                    // A nonzero status ends the scan without an exception, and the boards found so
                    // far are kept.
                    if (call_nf_xml(nf_xml_str, "NULLFAX CHECK_BOARD " + current_port_address.ToString("X"), out nf_xml, fb_error) != 0)
                    {
                        break;
                    }

                    board_status_xml_item.find_and_convert_xml_item(nf_xml.DocumentElement);
                    switch (board_status_xml_item.value_str)
                    {
                        case "KNOWN":
                            // The board type is read only for "KNOWN". Only those ports are added
                            // to the list, and they count toward desired_number_of_channels.
                            board_type_xml_item.find_and_convert_xml_item(nf_xml.DocumentElement);
                            current_channel_info.board_type_str = board_type_xml_item.value_str;
                            verbose_output(current_channel_info.board_type_str);
                            detected_channel_list.Add(current_channel_info);
                            break;
                        case "UNKNOWN":
                            verbose_output("Unknown");
                            break;
                        case "IO_CONFLICT":
                            verbose_output("IO port in use");
                            break;
                        default:
                            verbose_output(board_status_xml_item.value_str);
                            break;
                    }

                    // Cancellation is checked after each probe, so at least one port is probed
                    // even if cancellation was requested before the scan began.
                    if (is_cancelled())
                    {
                        break;
                    }
                } // end for
            }
            catch (Exception e)
            {
                // An exception with an empty message clears fb_error; any other is converted into
                // an FB_ERROR and stored there.
                if (e.Message == String.Empty)
                {
                    fb_error = null;
                }
                else
                {
                    fb_error = DEVICE_SETUP.get_fb_error_from_exception(e);
                }
            }
            finally
            {
                //----- NF_SETUP_UNINIT_FUNC

                try
                {
                    verbose_output("Uninitializing NF_XML...");
                    nf_xml_str = "<TAGLIST><NF_SETUP_UNINIT_FUNC/></TAGLIST>";
                    // Passing null keeps the UNINIT status from replacing an earlier error in
                    // fb_error, and any exception from this step is ignored.
                    call_nf_xml(nf_xml_str, "UNINIT", out nf_xml, null);
                }
                catch
                {
                    // No error handling
                }
            }

            //----- Setup detect_results

            verbose_output("Found {0:G} channels", detected_channel_list.Count);
            // Built even after an error, so a partial scan still reports the boards it found.
            detect_results = new NULLFAX_DEVICE_DETECT_RESULTS(detected_channel_list);
        }

        internal override void specific_cancel()
        {
        }

    } // end class
} // end namespace
