/*
 * Finds gammafax fax channels by exchanging XML text with the native gf_xml.dll process_xml entry
 * point. specific_detect sends an INIT request and then a CHECK_PCI request. Only if CHECK_PCI
 * succeeds does it probe every channel of each reported PCI card and then every ISA port address
 * from 0x100 to 0x3FC. Each probe goes through check_device and call_gf_xml. Errors are caught and
 * stored in the inherited fb_error field rather than thrown. UNINIT is always attempted
 * afterwards, and whatever channels were found go into detect_results as a
 * GAMMAFAX_DEVICE_DETECT_RESULTS.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;

namespace TalriVia
{
    /// <summary>
    /// Contains information about a gammafax channel.
    /// </summary>
    public class GAMMAFAX_CHANNEL_INFO
    {
        /// <summary>
        /// A nonzero port_address marks an ISA channel. It stays 0 for PCI channels, and ToString
        /// uses that to choose which location to print.
        /// </summary>
        public uint port_address;

        // PCI cards
        public uint pci_bus_number;
        /// <summary>
        /// Set only for PCI channels; check_device leaves these at 0 for ISA ones.
        /// </summary>
        public uint pci_slot_number;
        public uint pci_channel_number;

        public string board_type_str;
        public uint cpu_speed;
        public string rom_id_dump_str;

        // Station cards
        public string fpga_id_str;
        /// <summary>
        /// Zero means no station-card port was reported, because check_device parses it from a
        /// default of "0". ToString skips the station-card lines in that case.
        /// </summary>
        public uint sc_port_address;

        // BRI cards
        public uint bri_port_address;

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(board_type_str);
            // port_address 0 selects the PCI layout. An ISA channel at 0x300 prints "port address
            // = 0x300" instead.
            if (port_address == 0)
            {
                sb.AppendFormat("\r\n\tpci bus = {0}\r\n\tpci slot = {1}\r\n\tpci channel number = {2}", pci_bus_number, pci_slot_number, pci_channel_number);
            }
            else
            {
                sb.AppendFormat("\r\n\tport address = 0x{0:X}", port_address);
            }
            sb.AppendFormat("\r\n\tcpu speed = {0}\r\n\trom id dump = {1}", cpu_speed, rom_id_dump_str);

            if (sc_port_address != 0)
            {
                // The station-card port is printed in decimal, while the port and BRI addresses
                // use hex with a 0x prefix.
                sb.AppendFormat("\r\n\tsc port address = {0}\r\n\tfpga id = {1}", sc_port_address, fpga_id_str);
            }

            if (bri_port_address != 0)
            {
                sb.AppendFormat("\r\n\tbri port address = 0x{0:X}", bri_port_address);
            }

            return sb.ToString();
        }
    }

    /// <summary>
    /// Contains detect result info for a gammafax device.
    /// </summary>
    public class GAMMAFAX_DEVICE_DETECT_RESULTS : DEVICE_DETECT_RESULTS
    {
        public GAMMAFAX_CHANNEL_INFO[] detected_channel_array;

        internal GAMMAFAX_DEVICE_DETECT_RESULTS(ArrayList detected_channel_list)
        {
            // ArrayList.ToArray(Type) copies into a typed array and throws InvalidCastException if
            // any element is not a GAMMAFAX_CHANNEL_INFO. Only GAMMAFAX_CHANNEL_INFO objects are
            // added by specific_detect.
            this.detected_channel_array = (GAMMAFAX_CHANNEL_INFO[]) detected_channel_list.ToArray(typeof(GAMMAFAX_CHANNEL_INFO));
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendFormat("Detected channel count = {0}", detected_channel_array.Length);
            foreach (GAMMAFAX_CHANNEL_INFO gammafax_channel_info in detected_channel_array)
            {
                sb.AppendFormat("\r\n{0}", gammafax_channel_info.ToString());
            }

            return sb.ToString();
        }
    }

    /// <summary>
    /// Use this class to detect gammafax boards.
    /// </summary>
    public class GAMMAFAX_DEVICE_SETUP : DEVICE_SETUP
    {
        /// <summary>
        /// GF_XML - Gammafax xml calling interface
        /// </summary>
        /// <param name="input_xml_str">input xml</param>
        /// <param name="optional_variable">optional variable, sent back in callback verbose routine</param>
        /// <param name="reserved2">reserved</param>
        /// <param name="reserved3">reserved</param>
        /// <returns>output xml</returns>
        /// <remarks>The caller is expected to use Marshal.FreeBSTR on the BSTR returned to avoid a memory leak</remarks>
        [DllImport("gf_xml.dll", CharSet=CharSet.Auto)]
        public static extern IntPtr process_xml(
                                                Object input_xml_str,
                                                Object optional_variable,
                                                UInt32 reserved2,
                                                UInt32 reserved3);

        /// <summary>
        /// Sends one XML request and returns the status number from the reply, where 0 means
        /// success. The parsed reply comes back through xml_doc. A non-null output_fb_error is
        /// updated in place so the caller sees the status. With null, a throwaway FB_ERROR is used
        /// and only the return value reports the status.
        /// </summary>
        private uint call_gf_xml(string input_xml_str, string tree_view_root_element_name, out XmlDocument xml_doc, FB_ERROR output_fb_error)
        {
            xml_output(tree_view_root_element_name + " input", input_xml_str);

            IntPtr output_xml_bstr = process_xml(input_xml_str, null, 0, 0);
            // A zero pointer means no reply string, so nothing can be parsed. The error is raised
            // as an exception, which the callers' catch turns into fb_error.
            if (output_xml_bstr == IntPtr.Zero)
            {
                throw new Exception("PROCESS XML RETURNED NULL");
            }

            // The BSTR must be copied into a managed string before FreeBSTR. Freeing it is what
            // keeps each call from leaking the native reply.
            String output_xml_str = Marshal.PtrToStringBSTR(output_xml_bstr);
            Marshal.FreeBSTR(output_xml_bstr);
            xml_output(tree_view_root_element_name + " output", output_xml_str);

            xml_doc = new XmlDocument();
            // LoadXml throws XmlException if the reply is not well-formed XML.
            xml_doc.LoadXml(output_xml_str);

            if (output_fb_error == null)
            {
                output_fb_error = new FB_ERROR();
            }
            // Missing STATUS nodes fall back to defaults inside XML_ITEM, so a reply without them
            // counts as success (error_number 0).
            XML_ITEM.get_status_and_update_fb_error(xml_doc.DocumentElement, output_fb_error);

            return output_fb_error.error_number;
        }

        /// <summary>
        /// Probes one location and returns its channel info, or null when the reported status is
        /// anything other than "KNOWN". Values below 256 are a PCI channel number on the given bus
        /// and slot. Values of 256 or more are an ISA port address, and the ISA scan starts at
        /// 0x100 = 256, so the two ranges cannot overlap.
        /// </summary>
        private GAMMAFAX_CHANNEL_INFO check_device(uint bus_number, uint slot_number, uint channel_or_port_address)
        {
            StringBuilder gf_xml_sb = new StringBuilder();
            gf_xml_sb.Append("<TAGLIST><GF_SETUP_CHECK_PORT_FUNC>");

            XmlDocument gf_xml;
            XML_ITEM channel_status_xml_item;
            XML_ITEM board_type_xml_item;
            XML_ITEM cpu_speed_xml_item;
            XML_ITEM rom_id_dump_xml_item;
            XML_ITEM fpga_id_xml_item;
            XML_ITEM sc_port_address_xml_item;
            XML_ITEM bri_port_address_xml_item;
            XML_ITEM [] xml_items;
            GAMMAFAX_CHANNEL_INFO ret_channel_info;

            // For example, (bus 2, slot 5, channel 1) sends bus, slot and port address 1, while
            // (0, 0, 0x300) sends only port address 768.
            if (channel_or_port_address < 256)
            {
                verbose_output("Checking channel #{0} (bus_number = {1} slot_number = {2}", channel_or_port_address, bus_number, slot_number);
                gf_xml_sb.AppendFormat("<GF_SETUP_PCI_BUS_NUMBER>{0}</GF_SETUP_PCI_BUS_NUMBER>", bus_number);
                gf_xml_sb.AppendFormat("<GF_SETUP_PCI_SLOT_NUMBER>{0}</GF_SETUP_PCI_SLOT_NUMBER>", slot_number);
            }
            else
            {
                verbose_output("Checking port address 0x{0:X}", channel_or_port_address);
            }

            // The port-address tag is sent in both cases, in decimal, carrying the PCI channel
            // number when probing a PCI card.
            gf_xml_sb.AppendFormat("<GF_SETUP_PORT_ADDRESS>{0}</GF_SETUP_PORT_ADDRESS>", channel_or_port_address);
            gf_xml_sb.Append("</GF_SETUP_CHECK_PORT_FUNC></TAGLIST>");

            if (call_gf_xml(gf_xml_sb.ToString(), "GAMMAFAX CHECK_PORT", out gf_xml, fb_error) != 0)
            {
                // A nonzero status is passed to FB_EXCEPTION.throw_fb_exception together with the
                // fb_error that call_gf_xml just updated.
                FB_EXCEPTION.throw_fb_exception(fb_error);
            }

            // The channel status is required, so a reply without it throws from
            // find_and_convert_xml_item and the remaining steps are skipped.
            channel_status_xml_item = new XML_ITEM("GF_SETUP_CHANNEL_STATUS", null, true);

            channel_status_xml_item.find_and_convert_xml_item(gf_xml.DocumentElement);
            verbose_output("Channel status = {0}", channel_status_xml_item.value_str);
            if (channel_status_xml_item.value_str == "KNOWN")
            {
                board_type_xml_item = new XML_ITEM("GF_SETUP_BOARD_TYPE", null, true);
                // Optional items default to "0" or an empty string so that the UInt32.Parse calls
                // below have a value. A non-numeric or out-of-range reply value still makes Parse
                // throw FormatException or OverflowException.
                cpu_speed_xml_item = new XML_ITEM("GF_SETUP_CPU_SPEED", "0");
                rom_id_dump_xml_item = new XML_ITEM("GF_SETUP_ROM_ID_DUMP", string.Empty);
                fpga_id_xml_item = new XML_ITEM("GF_SETUP_FPGA_ID", string.Empty);
                sc_port_address_xml_item = new XML_ITEM("GF_SC_PORT_ADDRESS", "0");
                bri_port_address_xml_item = new XML_ITEM("GF_BRI_PORT_ADDRESS", "0");
                xml_items = new XML_ITEM [] {board_type_xml_item,
                                             cpu_speed_xml_item,
                                             rom_id_dump_xml_item,
                                             fpga_id_xml_item,
                                             sc_port_address_xml_item,
                                             bri_port_address_xml_item};
                XML_ITEM.find_and_convert_multi_xml_items(gf_xml.DocumentElement, xml_items);

                ret_channel_info = new GAMMAFAX_CHANNEL_INFO();
                if (channel_or_port_address < 256)
                {
                    //PCI board
                    ret_channel_info.pci_bus_number = bus_number;
                    ret_channel_info.pci_slot_number = slot_number;
                    ret_channel_info.pci_channel_number = channel_or_port_address;
                }
                else
                {
                    //ISA board
                    ret_channel_info.port_address = channel_or_port_address;
                }
                ret_channel_info.board_type_str = board_type_xml_item.value_str;
                ret_channel_info.cpu_speed = UInt32.Parse(cpu_speed_xml_item.value_str);
                ret_channel_info.rom_id_dump_str = rom_id_dump_xml_item.value_str;
                ret_channel_info.fpga_id_str = fpga_id_xml_item.value_str;
                ret_channel_info.sc_port_address = UInt32.Parse(sc_port_address_xml_item.value_str);
                ret_channel_info.bri_port_address = UInt32.Parse(bri_port_address_xml_item.value_str);
                return ret_channel_info;
            }

            return null;
        }

        /// <summary>
        /// Runs the whole detection; specific_detect never throws. Failures end the scan at that
        /// point and leave their error in fb_error, but the channels found before the failure still
        /// become detect_results.
        /// </summary>
        internal override void specific_detect()
        {
            ArrayList detected_channel_list = new ArrayList();
            String gf_xml_str;
            XmlDocument gf_xml;

            try
            {
                //----- GF_SETUP_INIT_FUNC

                verbose_output("Initializing GF_XML...");
                gf_xml_str = "<TAGLIST><GF_SETUP_INIT_FUNC>" +
                             "<GF_SETUP_PROGRAM_PATH>" + FB_PATH.fb_utils_dir_name + "</GF_SETUP_PROGRAM_PATH>" +
                             "</GF_SETUP_INIT_FUNC></TAGLIST>";

                // A failed INIT throws here, so no scanning happens. The finally block still sends
                // UNINIT.
                if (call_gf_xml(gf_xml_str, "INIT", out gf_xml, fb_error) != 0)
                {
                    FB_EXCEPTION.throw_fb_exception(fb_error);
                }

                //----- GF_SETUP_CHECK_PCI_FUNC

                verbose_output("Checking for pci cards...");
                gf_xml_str = "<TAGLIST><GF_SETUP_CHECK_PCI_FUNC/></TAGLIST>";
                // Any nonzero CHECK_PCI status skips both the PCI and the ISA scans without
                // raising an error, so detect_results ends up empty.
                if (call_gf_xml(gf_xml_str, "GAMMAFAX CHECK_PCI", out gf_xml, fb_error) == 0)
                {
                    XML_ITEM pci_bus_number_xml_item;
                    XML_ITEM pci_slot_number_xml_item;
                    XML_ITEM pci_channel_count_xml_item;
                    XML_ITEM[] xml_items;
                    XmlNodeList all_gf_pci_card_xml_nodes;
                    uint current_pci_bus_number;
                    uint current_pci_slot_number;
                    uint current_pci_channel_count;
                    GAMMAFAX_CHANNEL_INFO gammafax_channel_info;
                    uint current_pci_channel_number;
                    uint current_port_address;
                    GAMMAFAX_CHANNEL_INFO gammafax_channel_info2;

                    pci_bus_number_xml_item = new XML_ITEM("GF_SETUP_PCI_BUS_NUMBER", null, true);
                    pci_slot_number_xml_item = new XML_ITEM("GF_SETUP_PCI_SLOT_NUMBER", null, true);
                    pci_channel_count_xml_item = new XML_ITEM("GF_SETUP_PCI_CHANNEL_COUNT", null, true);
                    // The same three items are reused for every card. Each lookup resets them to
                    // their null defaults, and because they are required, a card node missing any
                    // of them throws.
                    xml_items = new XML_ITEM [] {pci_bus_number_xml_item,
                                                 pci_slot_number_xml_item,
                                                 pci_channel_count_xml_item};

                    // "./GF_PCI_CARD" matches only direct children of the reply's root element.
                    all_gf_pci_card_xml_nodes = gf_xml.DocumentElement.SelectNodes("./GF_PCI_CARD");
                    if (all_gf_pci_card_xml_nodes != null)
                    {
                        foreach (XmlNode gf_pci_card_xml_node in all_gf_pci_card_xml_nodes)
                        {
                            XML_ITEM.find_and_convert_multi_xml_items(gf_pci_card_xml_node, xml_items);
                            current_pci_bus_number = UInt32.Parse(pci_bus_number_xml_item.value_str);
                            current_pci_slot_number = UInt32.Parse(pci_slot_number_xml_item.value_str);
                            current_pci_channel_count = UInt32.Parse(pci_channel_count_xml_item.value_str);

                            // Cancellation is checked before each probe, so a cancel stops the
                            // scan between channels and the channels already found are kept.
                            for (current_pci_channel_number = 0; !is_cancelled() && (current_pci_channel_number < current_pci_channel_count); current_pci_channel_number++)
                            {
                                gammafax_channel_info = check_device(current_pci_bus_number, current_pci_slot_number, current_pci_channel_number);
                                if (gammafax_channel_info != null)
                                {
                                    detected_channel_list.Add(gammafax_channel_info);
                                }
                            } // end for
                        } // end foreach
                    } // end if (all_gf_pci_card_xml_nodes != null)

                    //----- GF_SETUP_CHECK_PORT_FUNC

                    verbose_output("Checking for isa cards...");
                    // Probes every fourth address from 0x100 up to 0x3FC, which is 192 addresses,
                    // and checks for cancellation before each one.
                    for (current_port_address = 0x100; !is_cancelled() && (current_port_address < 0x400); current_port_address += 4)
                    {
                        gammafax_channel_info2 = check_device(0, 0, current_port_address);
                        if (gammafax_channel_info2 != null)
                        {
                            detected_channel_list.Add(gammafax_channel_info2);
                        }
                    } // end for
                } // end if GF_SETUP_CHECK_PCI_FUNC returns ok
            }
            catch (Exception e)
            {
                // An exception with an empty message clears fb_error. Any other exception is
                // converted into an FB_ERROR and stored there.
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
                //----- GF_SETUP_UNINIT_FUNC

                try
                {
                    verbose_output("Uninitializing GF_XML...");
                    gf_xml_str = "<TAGLIST><GF_SETUP_UNINIT_FUNC/></TAGLIST>";
                    // UNINIT passes null so that its status cannot overwrite the error from the
                    // detection steps, and any failure it raises is swallowed.
                    call_gf_xml(gf_xml_str, "UNINIT", out gf_xml, null);
                }
                catch
                {
                    // No error handling
                }
            }

            //----- Setup detect_results

            verbose_output("Found {0:G} channels", detected_channel_list.Count);
            // Built whether or not an error occurred, so callers get the partial list together
            // with fb_error.
            detect_results = new GAMMAFAX_DEVICE_DETECT_RESULTS(detected_channel_list);
        }

        /// <summary>
        /// Nothing needs to happen here; the scan loops poll is_cancelled() between probes.
        /// </summary>
        internal override void specific_cancel()
        {
        }

    } // end class
} // end namespace
