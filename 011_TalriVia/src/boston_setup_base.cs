/*
 * Detects telephony modules and their channels by driving a native XML command library through a
 * fixed sequence. The sequence is optional MSI install, config tool, library init, driver load,
 * host service start, a module scan, and a per-module firmware and channel pass. Each command is
 * an XML string passed to process_xml and parsed by call_bos_xml, which maps the reply status into
 * an FB_ERROR and returns its error number, with 0 meaning success. Module and channel results
 * build up in shared lists during specific_detect, which copies them into the detect results only
 * when both lists are non-empty. Two small types at the end hold per-channel data and a channel
 * list with a text summary.
 */
using System;
using System.IO;
using System.Threading;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Collections;
using System.Text;
using System.Xml;

namespace TalriVia
{
	/// <summary>
	/// Setup for the Boston device family; specific_detect is the single entry point, and every
	/// other member is a helper called from it in a fixed order.
	/// </summary>
	public class BOS_MAN_DEVICE_SETUP : DEVICE_SETUP
	{
        #region BOS_XML
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr LoadLibrary(string lpFileName);
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        private static extern bool FreeLibrary(IntPtr hLibModule);
        /// <summary>
        /// Takes a request XML string and returns a BSTR pointer to the reply XML; the caller must
        /// free it with FreeBSTR, as call_bos_xml does right after copying it.
        /// </summary>
        [DllImport("bos_xml.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr process_xml(object input_xml_str, object optional_variable, uint reserved2, uint reserved3);

        /// <summary>
        /// Module handle from LoadLibrary; it is non-zero only while specific_detect runs and is
        /// freed and reset in its finally block.
        /// </summary>
        private IntPtr bostdlld_hinst = IntPtr.Zero;

        /// <summary>
        /// Turns on nearly every MSI logging category so that BOSTON_MSI.LOG holds a verbose record
        /// of the install.
        /// </summary>
        private MsiInstallLogMode log_mode = MsiInstallLogMode.FatalExit | MsiInstallLogMode.Error | MsiInstallLogMode.Warning | MsiInstallLogMode.User | MsiInstallLogMode.Info | MsiInstallLogMode.ResolveSource | MsiInstallLogMode.OutOfDiskSpace | MsiInstallLogMode.ActionStart | MsiInstallLogMode.ActionData | MsiInstallLogMode.CommonData | MsiInstallLogMode.PropertyDump | MsiInstallLogMode.Verbose | MsiInstallLogMode.ExtraDebug | MsiInstallLogMode.ShowDialog;

        /// <summary>
        /// When true, call_bos_xml echoes each request and reply through xml_output;
        /// specific_detect sets it to true before issuing any command.
        /// </summary>
        private bool display_xml = false;
        /// <summary>
        /// Holds BOS_MAN_MODULE_INFO objects found by the scan; it is recreated at the start of
        /// every detection run.
        /// </summary>
        private ArrayList detected_module_list;
        /// <summary>
        /// Holds one BOS_MAN_CHANNEL_INFO per ordinal of every module that completed the second
        /// detection pass.
        /// </summary>
        private ArrayList detected_channel_list;
        /// <summary>
        /// Results filled in as detection proceeds and published to detect_results only on full
        /// success.
        /// </summary>
        private BOS_MAN_DEVICE_DETECT_RESULTS bmd_detect_results;

        /// <summary>
        /// Defaults apply when the parameterless constructor is used: the MSI is installed, and the
        /// empty boston_path is later replaced by the default folder under fb_utils_dir_name.
        /// </summary>
        public bool install_msi = true;
        public string boston_msi_path = string.Empty;
        public string boston_path = string.Empty;

        ///////////////////////// CONSTRUCTOR(S) ///////////////////////////
        public BOS_MAN_DEVICE_SETUP()
            : base()
        {
        }

        /// <summary>
        /// Sets whether to run the MSI, where the MSI is, and the install folder; a trailing
        /// backslash on boston_path is removed later by specific_detect.
        /// </summary>
        public BOS_MAN_DEVICE_SETUP(bool install_msi, string boston_msi_path, string boston_path)
            : this()
        {
            this.install_msi = install_msi;
            this.boston_msi_path = boston_msi_path;
            this.boston_path = boston_path;
        }
        /////////////////////////////////////////

        ///////////// CALL_BOS_XML ////////////////////
        private uint call_bos_xml(string input_xml_str, string tree_view_root_element_name, out XmlDocument xml_doc, FB_ERROR output_fb_error)
        {
            // Sends one XML command, parses the reply, copies its status into output_fb_error and
            // returns the error number, so 0 means success to every caller. A null pointer from
            // the native call throws instead of returning.
            string output_xml_str = null;

            if (this.display_xml)
                this.xml_output(tree_view_root_element_name + " input", input_xml_str);

            IntPtr bos_xml_result = process_xml(input_xml_str, null, 0, 0);
            
            // The native call is treated as having failed when it returns no string.
            if (bos_xml_result == IntPtr.Zero)
                throw new Exception("PROCESS XML RETURNED NULL");

            // The BSTR is copied to a managed string before FreeBSTR releases the native memory,
            // so the pointer is not used after this pair of lines.
            output_xml_str = Marshal.PtrToStringBSTR(bos_xml_result);
            Marshal.FreeBSTR(bos_xml_result);

            if (this.display_xml)
                this.xml_output(tree_view_root_element_name + " output", output_xml_str);

            xml_doc = new XmlDocument();
            // LoadXml throws on a malformed reply, and that exception propagates to the caller
            // like any other failure.
            xml_doc.LoadXml(output_xml_str);

            // With a null argument a throwaway FB_ERROR receives the status, so the caller's error
            // object, such as this.fb_error, is left untouched while the return value still
            // reports the outcome.
            if (output_fb_error == null)
                output_fb_error = new FB_ERROR();

            XML_ITEM.get_status_and_update_fb_error(xml_doc.DocumentElement, output_fb_error);

            // Verbose text carried in the reply's VERBOSE_OUTPUT element is forwarded only when a
            // callback is set and the VERBOSE mode is allowed; an empty element is ignored.
            if (this.output_callback != null && (this.allowed_output_modes & DEVICE_SETUP_OUTPUT_MODE.VERBOSE) != 0)
            {
                string verbose_output_str;

                if ((verbose_output_str = XML_ITEM.find_and_convert_xml(xml_doc.DocumentElement, "VERBOSE_OUTPUT")) != null && verbose_output_str != string.Empty)
                    this.verbose_output(verbose_output_str);
            }

            return output_fb_error.error_number;
        }

        private void get_and_display_driver_version(XmlDocument xml_doc)
        {
            // Splits the packed DRIVER_VERSION_NUMBER into four parts; a reply without it leaves
            // the version fields unchanged.
            string value_str;

            if ((value_str = XML_ITEM.find_and_convert_xml(xml_doc.DocumentElement, "DRIVER_VERSION_NUMBER")) != null)
            {
                double dblValue = double.Parse(value_str);

                // Worked example: 12345678 gives major floor(1.2345678)=1, middle floor(12.345678
                // % 10)=2, minor floor(1234.5678 % 100)=34 and build 12345678 % 10000=5678,
                // printed as 1.2.34 build (5678).
                this.bmd_detect_results.driver_ver_major = (uint)Math.Floor(dblValue / 10000000);
                this.bmd_detect_results.driver_ver_middle = (uint)Math.Floor(dblValue / 1000000 % 10);
                this.bmd_detect_results.driver_ver_minor = (uint)Math.Floor(dblValue / 10000 % 100);
                this.bmd_detect_results.driver_ver_build = (uint)dblValue % 10000;

                this.verbose_output("Driver version = {0}.{1}.{2} build ({3})", this.bmd_detect_results.driver_ver_major, this.bmd_detect_results.driver_ver_middle, this.bmd_detect_results.driver_ver_minor, this.bmd_detect_results.driver_ver_build);
            }
        }

        private bool check_driver_loaded()
        {
            // Succeeds only when the library reports the driver already loaded; null is passed for
            // the error so a not-loaded answer does not overwrite this.fb_error.
            string input_xml_str = "<TAGLIST><BOS_SETUP_CHECK_DRIVER_LOADED_FUNC/></TAGLIST>";
            XmlDocument output_xml_doc;

            if (this.call_bos_xml(input_xml_str, "CHECK_DRIVER_LOADED", out output_xml_doc, null) == 0)
            {
                this.get_and_display_driver_version(output_xml_doc);
                return true;
            }

            return false;
        }

        private bool load_driver()
        {
            this.verbose_output("Loading driver...");

            // Load is attempted only when the check fails; on failure this.fb_error carries the
            // library's message, which is also printed, and the caller stops detection without
            // throwing.
            if (!this.check_driver_loaded())
            {
                XmlDocument output_xml_doc;

                string input_xml_str = "<TAGLIST><BOS_SETUP_LOAD_DRIVER_FUNC/></TAGLIST>";

                if (this.call_bos_xml(input_xml_str, "LOAD_DRIVER", out output_xml_doc, this.fb_error) == 0)
                {
                    this.get_and_display_driver_version(output_xml_doc);
                    this.verbose_output("Driver loaded successfully");
                    return true;
                }
                else
                {
                    this.verbose_output("{0}\r\nDriver load failed", this.fb_error.error_message);
                    return false;
                }
            }

            this.verbose_output("BOSTON driver already loaded");
            return true;
        }

        private void load_boston_host_service()
        {
            // Ensures the host service is running before modules are queried, and throws if it
            // cannot be brought to Running.
            ServiceController service_controller = null;

            try
            {
                service_controller = new ServiceController("BostService");

                if (service_controller.Status == ServiceControllerStatus.Running)
                {
                    this.verbose_output("Boston Host Service already running");
                    return;
                }
                else
                {
                    this.verbose_output("Boston Host Service status status = " + service_controller.Status);
                    this.verbose_output("Starting Boston Host Service (BostService)");
                    service_controller.Start();
                    service_controller.Refresh();
                    this.verbose_output("Boston Host Service status = " + service_controller.Status);
                    this.verbose_output("Waiting for Boston Host Service to start");
                    // WaitForStatus throws a timeout exception if Running is not reached within 60
                    // seconds; the explicit status check below covers the case where it returns
                    // without that state.
                    service_controller.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(60));
                    this.verbose_output("Boston Host Service status = " + service_controller.Status);
                    if (service_controller.Status != ServiceControllerStatus.Running)
                        throw new Exception("Cant start Boston Host Service - Status = " + service_controller.Status);
                    // A one-second pause after a fresh start comes before any module command is
                    // sent; it is skipped when the service was already running.
                    Thread.Sleep(1000);
                }
            }
            finally
            {
                // Dispose errors are swallowed so they cannot replace an exception already leaving
                // the try block.
                if (service_controller != null)
                {
                    try
                    {
                        service_controller.Dispose();
                    }
                    catch
                    {
                    }
                }
            }
        }

        private void get_and_display_module_info(XmlElement root_element, BOS_MAN_MODULE_INFO module)
        {
            // Copies one module's identity, bus, boot version and config specs from a
            // GET_MODULE_INFO reply. Each numeric field must parse as an unsigned integer or
            // uint.Parse throws, ending detection through the catch in specific_detect.
            XmlNodeList config_spec_list;

            ArrayList config_spec_arraylist = new ArrayList();
            XML_ITEM num_channels_xml_item = new XML_ITEM("NUM_CHANNELS");
            XML_ITEM bus_type_xml_item = new XML_ITEM("BUS_TYPE");
            XML_ITEM hw_type_xml_item = new XML_ITEM("HW_TYPE");
            XML_ITEM hw_id_xml_item = new XML_ITEM("HW_ID");
            XML_ITEM ordinal_start_xml_item = new XML_ITEM("ORDINAL_START");
            XML_ITEM num_ordinals_xml_item = new XML_ITEM("NUM_ORDINALS");
            XML_ITEM pci_vend_id_xml_item = new XML_ITEM("PCI_VEND_ID");
            XML_ITEM pci_dev_id_xml_item = new XML_ITEM("PCI_DEV_ID");
            XML_ITEM pci_sub_vend_id_xml_item = new XML_ITEM("PCI_SUB_VEND_ID");
            XML_ITEM pci_sub_id_xml_item = new XML_ITEM("PCI_SUB_ID");
            XML_ITEM pci_interf_type_xml_item = new XML_ITEM("PCI_INTERF_TYPE");
            XML_ITEM boot_ver_major_xml_item = new XML_ITEM("BOOT_VER_MAJOR");
            XML_ITEM boot_ver_middle_xml_item = new XML_ITEM("BOOT_VER_MIDDLE");
            XML_ITEM boot_ver_minor_xml_item = new XML_ITEM("BOOT_VER_MINOR");
            XML_ITEM boot_ver_build_xml_item = new XML_ITEM("BOOT_VER_BUILD");
            XML_ITEM boot_ver_date_xml_item = new XML_ITEM("BOOT_VER_DATE");
            XML_ITEM boot_ver_comment_xml_item = new XML_ITEM("BOOT_VER_COMMENT");

            // All seventeen child values are looked up in one call, which fills value_str on each
            // XML_ITEM passed in.
            XML_ITEM.find_and_convert_multi_xml_items(root_element, new XML_ITEM[] { num_channels_xml_item, bus_type_xml_item, hw_type_xml_item,
                                                                                     hw_id_xml_item, ordinal_start_xml_item, num_ordinals_xml_item,
                                                                                     pci_vend_id_xml_item, pci_dev_id_xml_item, pci_sub_vend_id_xml_item,
                                                                                     pci_sub_id_xml_item, pci_interf_type_xml_item, boot_ver_major_xml_item,
                                                                                     boot_ver_middle_xml_item, boot_ver_minor_xml_item, boot_ver_build_xml_item,
                                                                                     boot_ver_date_xml_item, boot_ver_comment_xml_item });

            module.num_channels = uint.Parse(num_channels_xml_item.value_str);
            module.bus_type = bus_type_xml_item.value_str;
            module.hw_type = uint.Parse(hw_type_xml_item.value_str);
            module.hw_id = hw_id_xml_item.value_str;
            module.ordinal_start = uint.Parse(ordinal_start_xml_item.value_str);
            module.num_ordinals = uint.Parse(num_ordinals_xml_item.value_str);

            // The PCI identifiers are parsed only when the bus type equals PCI, ignoring case; for
            // other buses those fields keep their prior values.
            if (string.Compare(module.bus_type, "PCI", true) == 0)
            {
                module.pci_vend_id = uint.Parse(pci_vend_id_xml_item.value_str);
                module.pci_dev_id = uint.Parse(pci_dev_id_xml_item.value_str);
                module.pci_sub_vend_id = uint.Parse(pci_sub_vend_id_xml_item.value_str);
                module.pci_sub_id = uint.Parse(pci_sub_id_xml_item.value_str);
                module.pci_interf_type = uint.Parse(pci_interf_type_xml_item.value_str);
            }

            module.boot_ver_major = uint.Parse(boot_ver_major_xml_item.value_str);
            module.boot_ver_middle = uint.Parse(boot_ver_middle_xml_item.value_str);
            module.boot_ver_minor = uint.Parse(boot_ver_minor_xml_item.value_str);
            module.boot_ver_build = uint.Parse(boot_ver_build_xml_item.value_str);
            module.boot_ver_date = boot_ver_date_xml_item.value_str;
            module.boot_ver_comment = boot_ver_comment_xml_item.value_str;
            
            // Each CONFIG_SPEC child becomes one entry only when it has both a value and a
            // description; entries missing either are skipped without error.
            if ((config_spec_list = root_element.SelectNodes("./CONFIG_SPEC")) != null)
            {
                string value_str;

                foreach (XmlNode config_spec in config_spec_list)
                {
                    if ((value_str = XML_ITEM.find_and_convert_xml(config_spec, "CONFIG_SPEC_VALUE")) != null)
                    {
                        string description_str;

                        if ((description_str = XML_ITEM.find_and_convert_xml(config_spec, "CONFIG_SPEC_DESCRIPTION")) != null)
                            config_spec_arraylist.Add(new BOS_MAN_CONFIG_SPEC(uint.Parse(value_str), description_str));                          
                    }
                }
            }

            // The config spec array is replaced, not appended, so calling this twice for the same
            // module leaves only the second reply's specs.
            module.config_spec_array = (BOS_MAN_CONFIG_SPEC[])config_spec_arraylist.ToArray(typeof(BOS_MAN_CONFIG_SPEC));            
        }

        private void get_and_display_firmware_version_info(XmlElement root_element, BOS_MAN_MODULE_INFO module)
        {
            // Fills the control processor version and one BOS_MAN_DSP_INFO per DSP element from a
            // GET_FIRMWARE_VERSION reply; any unparsable number throws.
            XmlNodeList dsp_list;

            ArrayList dsp_arraylist = new ArrayList();
            XML_ITEM control_proc_ver_major_xml_item = new XML_ITEM("CTRL_PROC_MAJOR");
            XML_ITEM control_proc_ver_middle_xml_item = new XML_ITEM("CTRL_PROC_MIDDLE");
            XML_ITEM control_proc_ver_minor_xml_item = new XML_ITEM("CTRL_PROC_MINOR");
            XML_ITEM control_proc_ver_build_xml_item = new XML_ITEM("CTRL_PROC_BUILD");
            XML_ITEM control_proc_ver_date_xml_item = new XML_ITEM("CTRL_PROC_DATE");
            XML_ITEM control_proc_ver_comment_xml_item = new XML_ITEM("CTRL_PROC_COMMENT");

            XML_ITEM.find_and_convert_multi_xml_items(root_element, new XML_ITEM[] { control_proc_ver_major_xml_item, control_proc_ver_middle_xml_item, control_proc_ver_minor_xml_item, 
                                                                                     control_proc_ver_build_xml_item, control_proc_ver_date_xml_item, control_proc_ver_comment_xml_item });
            
            module.control_proc_ver_major = uint.Parse(control_proc_ver_major_xml_item.value_str);
            module.control_proc_ver_middle = uint.Parse(control_proc_ver_middle_xml_item.value_str);
            module.control_proc_ver_minor = uint.Parse(control_proc_ver_minor_xml_item.value_str);
            module.control_proc_ver_build = uint.Parse(control_proc_ver_build_xml_item.value_str);
            module.control_proc_ver_date = control_proc_ver_date_xml_item.value_str;
            module.control_proc_ver_comment = control_proc_ver_comment_xml_item.value_str;

            if ((dsp_list = root_element.SelectNodes("./DSP")) != null)
            {
                foreach (XmlNode dsp in dsp_list)
                {
                    // Items are created per DSP so that values from one element cannot carry over
                    // into the next.
                    XML_ITEM dsp_num_xml_item = new XML_ITEM("DSP_NUMBER");
                    XML_ITEM dsp_ver_major_xml_item = new XML_ITEM("DSP_MAJOR");
                    XML_ITEM dsp_ver_middle_xml_item = new XML_ITEM("DSP_MIDDLE");
                    XML_ITEM dsp_ver_minor_xml_item = new XML_ITEM("DSP_MINOR");
                    XML_ITEM dsp_ver_build_xml_item = new XML_ITEM("DSP_BUILD");
                    XML_ITEM dsp_ver_date_xml_item = new XML_ITEM("DSP_DATE");
                    XML_ITEM dsp_ver_comment_xml_item = new XML_ITEM("DSP_COMMENT");

                    XML_ITEM.find_and_convert_multi_xml_items(dsp, new XML_ITEM[] { dsp_num_xml_item, dsp_ver_major_xml_item, dsp_ver_middle_xml_item, dsp_ver_minor_xml_item,
                                                                                     dsp_ver_build_xml_item, dsp_ver_date_xml_item, dsp_ver_comment_xml_item });

                    BOS_MAN_DSP_INFO dsp_info = new BOS_MAN_DSP_INFO();

                    dsp_info.number = uint.Parse(dsp_num_xml_item.value_str);
                    dsp_info.ver_major = uint.Parse(dsp_ver_major_xml_item.value_str);
                    dsp_info.ver_middle = uint.Parse(dsp_ver_middle_xml_item.value_str);
                    dsp_info.ver_minor = uint.Parse(dsp_ver_minor_xml_item.value_str);
                    dsp_info.ver_build = uint.Parse(dsp_ver_build_xml_item.value_str);
                    dsp_info.ver_date = dsp_ver_date_xml_item.value_str;
                    dsp_info.ver_comment = dsp_ver_comment_xml_item.value_str;

                    dsp_arraylist.Add(dsp_info);
                }
            }

            // A reply with no DSP elements yields an empty array rather than null.
            module.dsp_array = (BOS_MAN_DSP_INFO[])dsp_arraylist.ToArray(typeof(BOS_MAN_DSP_INFO));           
        }

        #region SETUP_BTCALL_CFG
        /// <summary>
        /// Runs configtool.exe from the bin folder with arguments /a /c and blocks until it exits;
        /// a start failure or a non-zero exit code is reported through FB_EXCEPTION.
        /// </summary>
        private void run_configtool()
        {
            try
            {
                Process configtool_process = new Process();

                configtool_process.StartInfo.FileName = "configtool.exe";
                configtool_process.StartInfo.Arguments = "/a /c";
                configtool_process.StartInfo.WorkingDirectory = Path.Combine(this.boston_path, "bin");
                configtool_process.Start();
                configtool_process.WaitForExit();

                if (configtool_process.ExitCode != 0)
                    FB_EXCEPTION.throw_fb_exception(string.Format("configtool.exe returned a non-zero exit code = {0}", configtool_process.ExitCode));                
            }
            catch (Exception exception)
            {
                FB_EXCEPTION.throw_fb_exception(string.Format("Error running Configtool.exe\r\n{0}", exception.Message));                
            }
        }

        private void setup_btcall_cfg()
        {
            // Rewrites btcall.cfg line by line into btcall.new, then swaps it into place. Open,
            // create and unexpected errors are only printed, so the install continues with the
            // file as it was.
            StreamReader sr = null;
            StreamWriter sw = null;

            string btcall_cfg_file_path_str = Path.Combine(this.boston_path, "config\\btcall.cfg");
            string new_btcall_cfg_file_path_str = Path.Combine(this.boston_path, "config\\btcall.new");

            try
            {
                try
                {
                    try
                    {
                        sr = File.OpenText(btcall_cfg_file_path_str);
                    }
                    catch (Exception exception)
                    {
                        this.verbose_output("{0}\r\nError opening {1}", exception.Message, btcall_cfg_file_path_str);
                    }

                    if (sr != null)
                    {
                        try 
                        { 
                            sw = File.CreateText(new_btcall_cfg_file_path_str); 
                        }
                        catch (Exception exception) 
                        {
                            this.verbose_output("{0}\r\nError creating {1}", exception.Message, new_btcall_cfg_file_path_str);
                        }

                        if (sw != null)
                        {
                            string line;

                            // Each line keeps its leading spaces and tabs; the rest is lowercased
                            // only for matching, and a line that is blank or whitespace-only
                            // matches no key and is copied as is.
                            while ((line = sr.ReadLine()) != null)
                            {
                                StringBuilder whitespace = new StringBuilder();
                                string parameter = line;

                                for (int i = 0; i < line.Length; i++)
                                {
                                    if (line[i] == ' ' || line[i] == '\t')
                                        whitespace.Append(line[i]);
                                    else
                                    {
                                        parameter = line.Substring(i).ToLower();
                                        break;
                                    }
                                }

                                // Matching is by prefix, so any key starting with one of these
                                // names is replaced. Example: "  BT_CPARM x" becomes two spaces,
                                // then bt_cparm, a tab and the quoted config\bt_cparm.cfg path
                                // under boston_path.
                                if (parameter.StartsWith("bt_cparm"))
                                    line = whitespace.ToString() + "bt_cparm\t\"" + Path.Combine(this.boston_path, "config\\bt_cparm.cfg") + "\"";
                                else if (parameter.StartsWith("call_control"))
                                    line = whitespace.ToString() + "call_control\t\"" + Path.Combine(this.boston_path, "config\\callctrl.cfg") + "\"";
                                else if (parameter.StartsWith("eff_pt_caps"))
                                    line = whitespace.ToString() + "eff_pt_caps\t100";
                                else if (parameter.StartsWith("restrict_res"))
                                    line = whitespace.ToString() + "restrict_res\t1";
                                else if (parameter.StartsWith("max_timeout"))
                                    line = whitespace.ToString() + "max_timeout\t0";
                                sw.WriteLine(line);
                            }

                            // Both streams are closed and nulled before the swap, so the files are
                            // no longer open and the finally block does not close them again.
                            sw.Close();
                            sw = null;
                            sr.Close();
                            sr = null;

                            // Delete and move failures are ignored; if the move fails after the
                            // delete, btcall.cfg is absent and btcall.new remains.
                            try
                            {
                                File.Delete(btcall_cfg_file_path_str);
                            }
                            catch
                            {
                            }

                            try
                            {
                                File.Move(new_btcall_cfg_file_path_str, btcall_cfg_file_path_str);
                            }
                            catch
                            {
                            }
                        }
                    }
                }
                catch (Exception exception)
                {
                    this.verbose_output("Unexpected setup_btcall_cfg exception: {0}", exception.Message);
                }
            }
            finally
            {
                if (sr != null)
                    sr.Close();

                if (sw != null)
                    sw.Close();
            }
        }
        #endregion SETUP_BTCALL_CFG

        /// <summary>
        /// Installs the MSI into boston_path, then writes bin\settings.cfg and adjusts btcall.cfg;
        /// an MSI error other than SUCCESS throws before either file is touched.
        /// </summary>
        private void install_boston_msi()
        {
            IntPtr mainhWnd = IntPtr.Zero;

            this.verbose_output("Installing boston msi");

            // The existing install folder and all its contents are removed first; a failure, such
            // as a missing folder, is ignored.
            try { Directory.Delete(this.boston_path, true); }
            catch { }

            // The installer shows only a progress UI and logs with log_mode to BOSTON_MSI.LOG in
            // the utilities folder.
            MSI.MsiSetInternalUI(MsiInstallUILevel.ProgressOnly, ref mainhWnd);
            MSI.MsiEnableLog(log_mode, Path.Combine(FB_PATH.fb_utils_dir_name, "BOSTON_MSI.LOG"), 0);
	
            // INSTALLDIR is set to boston_path so the paths written into settings.cfg below match
            // where the product landed.
            MsiError result = MSI.MsiInstallProduct(this.boston_msi_path, string.Format("INSTALLDIR=\"{0}\" SHOWLAUNCHPROGRAM=0 SHOWLAUNCHREADME=0", this.boston_path));

            if (result != MsiError.SUCCESS)
                FB_EXCEPTION.throw_fb_exception(string.Format("MsiInstallProduct error {0} - {1}", (int)result, result));

            //Boston\bin\settings.cfg file
            StreamWriter sw = null;

            try
            {
                // Every path in settings.cfg is built from boston_path except the driver inf,
                // which is taken from the utilities folder.
                sw = File.CreateText(Path.Combine(this.boston_path, "bin\\settings.cfg"));

                sw.WriteLine("ip_stack_config=sip");
                sw.WriteLine("home_dir=" + this.boston_path);
                sw.WriteLine("boston_source_path=" + Path.Combine(this.boston_path, "kernel\\compile\\i386\\boston.sys"));
                sw.WriteLine("inf_source_path=" + Path.Combine(FB_PATH.fb_utils_dir_name, "boston_pnp\\trxstream.inf"));
                sw.WriteLine("bostsrv_source_path=" + Path.Combine(this.boston_path, "bin\\bostsrv.exe"));
                sw.WriteLine("firmware_dir=" + Path.Combine(this.boston_path, "bin"));
                sw.WriteLine("protocol_dir=" + Path.Combine(this.boston_path, "config"));
                sw.WriteLine("btcall_cfg_path=" + Path.Combine(this.boston_path, "config\\btcall.cfg"));
                sw.WriteLine("cc_cfg_path=" + Path.Combine(this.boston_path, "config\\callctrl.cfg"));
                sw.WriteLine("log_cfg_path=" + Path.Combine(this.boston_path, "config\\configuration.log"));
                sw.WriteLine("lic_mgr_path=" + Path.Combine(this.boston_path, "bin\\brktlicmgr.exe"));
                sw.WriteLine("modules_are_connected=false");
                sw.WriteLine("vb_fname=" + Path.Combine(this.boston_path, "bin\\bostvb.dll"));
                sw.Close();
                sw = null;

                // btcall.cfg is rewritten only after settings.cfg has been closed and the install
                // has succeeded.
                setup_btcall_cfg();
            }
            finally
            {
                if (sw != null)
                    sw.Close();
            }
        }

        /// <summary>
        /// Removes a file of the given name from the utilities folder; a missing or locked file is
        /// ignored.
        /// </summary>
        private void delete_program_path_file(string file_name)
        {
            try
            {
                File.Delete(Path.Combine(FB_PATH.fb_utils_dir_name, file_name));
            }
            catch
            {
            }
        }

        /// <summary>
        /// Runs the whole detection and leaves the outcome in fb_error and, on success,
        /// detect_results. Cancellation throws an exception with an empty message, which the catch
        /// turns into a null fb_error rather than an error.
        /// </summary>
        internal override void specific_detect()
        {
            XmlDocument output_xml_doc;
            string input_xml_str;
            bool boston_api_initialized = false;

            this.display_xml = true;

            // An empty or blank path falls back to the Boston folder under fb_utils_dir_name;
            // otherwise one trailing backslash is dropped so the Path.Combine and XML paths below
            // stay consistent.
            if (this.boston_path == null || this.boston_path.Trim() == string.Empty)
                this.boston_path = FB_PATH.fb_utils_dir_name + "\\Boston";
            else if (this.boston_path.EndsWith("\\"))
                this.boston_path = this.boston_path.Substring(0, this.boston_path.Length - 1);

            //clean up any bostdlld.dll, brktsip.dll, eccdlld.dll, rvcommon.dll, rvcore.dll, rvsdp.dll, rvsip.dll written to program path
            delete_program_path_file("bostdlld.dll");
            // Copies of these libraries in the utilities folder are removed so that the ones under
            // boston_path\bin are the ones present for this run.
            delete_program_path_file("brktsip.dll");
            delete_program_path_file("eccdlld.dll");
            delete_program_path_file("rvcommon.dll");
            delete_program_path_file("rvcore.dll");
            delete_program_path_file("rvsdp.dll");
            delete_program_path_file("rvsip.dll");

            // State is reset so a repeated detection does not mix in modules or channels from an
            // earlier run.
            this.detected_module_list = new ArrayList();
            this.detected_channel_list = new ArrayList();
            this.bmd_detect_results = new BOS_MAN_DEVICE_DETECT_RESULTS();

            try
            {
                if (this.install_msi)
                    install_boston_msi();

                run_configtool();

                this.verbose_output("Initializing BOS_XML...");

                // The returned handle is not checked here; it is kept in bostdlld_hinst and
                // released in the finally block.
                this.bostdlld_hinst = LoadLibrary(Path.Combine(this.boston_path, "bin\\bostdlld.dll"));

                input_xml_str = "<TAGLIST><BOS_SETUP_INIT_FUNC><BOSTON_PATH>" + this.boston_path + "</BOSTON_PATH></BOS_SETUP_INIT_FUNC></TAGLIST>";

                // INIT must succeed before any other command; boston_api_initialized is set only
                // afterwards, so UNINIT is sent only when INIT succeeded.
                if (this.call_bos_xml(input_xml_str, "INIT", out output_xml_doc, this.fb_error) != 0)
                    FB_EXCEPTION.throw_fb_exception(this.fb_error);

                boston_api_initialized = true;

                //get and display API version
                string value_str;

                if ((value_str = XML_ITEM.find_and_convert_xml(output_xml_doc.DocumentElement, "API_VERSION_NUMBER")) != null)
                {
                    double dblValue = double.Parse(value_str);

                    // Worked example: API_VERSION_NUMBER 1234 gives major floor(1.234)=1, middle
                    // floor(12.34 % 10)=2 and minor 1234 % 100=34; the build comes from
                    // API_BUILD_NUMBER when present.
                    this.bmd_detect_results.api_ver_major = (uint)Math.Floor(dblValue / 1000);
                    this.bmd_detect_results.api_ver_middle = (uint)Math.Floor((dblValue / 100 % 10));
                    this.bmd_detect_results.api_ver_minor = (uint)dblValue % 100;

                    if ((value_str = XML_ITEM.find_and_convert_xml(output_xml_doc.DocumentElement, "API_BUILD_NUMBER")) != null)
                        this.bmd_detect_results.api_ver_build = uint.Parse(value_str);
                }

                this.verbose_output("API version = {0}.{1}.{2} build ({3})", this.bmd_detect_results.api_ver_major, this.bmd_detect_results.api_ver_middle, this.bmd_detect_results.api_ver_minor, this.bmd_detect_results.api_ver_build);

                if (this.is_cancelled())
                    throw new Exception(string.Empty);

                // A failed driver load returns with this.fb_error already set by load_driver, and
                // the finally block still uninitializes and frees the library.
                if (!load_driver())
                    return;

                load_boston_host_service();
                this.verbose_output("Checking for existing modules...");
                
                // Module numbers 2 through 126 are probed in turn, with cancellation checked
                // before each; a non-zero status skips that number.
                for (uint module_number = 2; module_number < 127; module_number++)
                {
                    if (this.is_cancelled())
                        throw new Exception(string.Empty);

                    this.verbose_output("Checking module #{0}", module_number);

                    input_xml_str = "<TAGLIST><BOS_SETUP_GET_MODULE_INFO_FUNC><MODULE_NUMBER>" + module_number + "</MODULE_NUMBER></BOS_SETUP_GET_MODULE_INFO_FUNC></TAGLIST>";

                    if (this.call_bos_xml(input_xml_str, "GET_MODULE_INFO", out output_xml_doc, this.fb_error) == 0)
                    {
                        string exists_str;

                        // A number counts as a module only when EXISTS is "1" and HARDWARE is
                        // present and not "0"; its info is parsed right after it is added to the
                        // list.
                        if ((exists_str = XML_ITEM.find_and_convert_xml(output_xml_doc.DocumentElement, "EXISTS")) != null && exists_str == "1")
                        {
                            string hw_type_str;

                            if ((hw_type_str = XML_ITEM.find_and_convert_xml(output_xml_doc.DocumentElement, "HARDWARE")) != null && hw_type_str != "0")
                            {
                                this.verbose_output("Found module #{0}", module_number);

                                BOS_MAN_MODULE_INFO module_info = new BOS_MAN_MODULE_INFO(module_number);

                                this.detected_module_list.Add(module_info);
                                
                                get_and_display_module_info(output_xml_doc.DocumentElement, module_info);
                            }
                        }
                    }
                }

                // Second pass: firmware versions and fresh module info are read for each found
                // module, and channels are created only when both calls return 0. Null error
                // objects keep these failures out of this.fb_error.
                foreach (BOS_MAN_MODULE_INFO module_info in this.detected_module_list)
                {
                    input_xml_str = "<TAGLIST><BOS_SETUP_GET_FIRMWARE_VERSION_FUNC><MODULE_NUMBER>" + module_info.module_number + "</MODULE_NUMBER></BOS_SETUP_GET_FIRMWARE_VERSION_FUNC></TAGLIST>";

                    if (this.call_bos_xml(input_xml_str, "GET_FIRMWARE_VERSION", out output_xml_doc, null) == 0)
                    {
                        get_and_display_firmware_version_info(output_xml_doc.DocumentElement, module_info);

                        input_xml_str = "<TAGLIST><BOS_SETUP_GET_MODULE_INFO_FUNC><MODULE_NUMBER>" + module_info.module_number + "</MODULE_NUMBER></BOS_SETUP_GET_MODULE_INFO_FUNC></TAGLIST>";

                        if (this.call_bos_xml(input_xml_str, "GET_MODULE_INFO", out output_xml_doc, null) == 0)
                        {
                            get_and_display_module_info(output_xml_doc.DocumentElement, module_info);
                            module_info.channel_array = new BOS_MAN_CHANNEL_INFO[module_info.num_ordinals];

                            // Ordinals run from 2 to 1 + num_ordinals and are stored at index
                            // ordinal - 2; for example num_ordinals 3 gives ordinals 2, 3, 4 in
                            // slots 0, 1, 2.
                            for (uint ordinal = 2; ordinal < 2 + module_info.num_ordinals; ordinal++)
                            {
                                BOS_MAN_CHANNEL_INFO channel_info = new BOS_MAN_CHANNEL_INFO(module_info.module_number, ordinal);

                                this.detected_channel_list.Add(channel_info);
                                module_info.channel_array[ordinal - 2] = channel_info;
                            }
                        }
                    }
                }

                // A run with modules but no channels, for instance when every second-pass call
                // failed, is reported as an error, and detect_results is then left unset.
                if (this.detected_module_list.Count == 0) 
                    this.fb_error = new FB_ERROR("Could not find any modules");
                else if (this.detected_channel_list.Count == 0)
                    this.fb_error = new FB_ERROR("Could not find any channels");
                else
                {
                    this.bmd_detect_results.detected_module_array = (BOS_MAN_MODULE_INFO[])this.detected_module_list.ToArray(typeof(BOS_MAN_MODULE_INFO));
                    this.bmd_detect_results.detected_channel_array = (BOS_MAN_CHANNEL_INFO[])this.detected_channel_list.ToArray(typeof(BOS_MAN_CHANNEL_INFO));
                    this.detect_results = this.bmd_detect_results;
                    this.fb_error = null;
                }
            }
            catch (Exception exception)
            {
                // An empty message marks a cancel thrown by this method, so fb_error is cleared;
                // any other exception is converted through get_fb_error_from_exception.
                if (exception.Message == string.Empty)
                    this.fb_error = null;
                else
                    this.fb_error = DEVICE_SETUP.get_fb_error_from_exception(exception);
            }
            finally
            {
                if (boston_api_initialized)
                {
                    //try hard to uninitialize everything
                    try
                    {
                        this.verbose_output("Uninitializing BOS_XML...");

                        input_xml_str = "<TAGLIST><BOS_SETUP_UNINIT_FUNC/></TAGLIST>";

                        // Errors from UNINIT are swallowed so cleanup cannot mask the result
                        // already stored in fb_error, and the library is still freed below.
                        this.call_bos_xml(input_xml_str, "UNINIT", out output_xml_doc, null);
                    }
                    catch
                    {
                    }                        
                }

                if (this.bostdlld_hinst != IntPtr.Zero)
                {
                    FreeLibrary(this.bostdlld_hinst);
                    this.bostdlld_hinst = IntPtr.Zero;
                }
            }
    #endregion BOS_XML
        }

        /// <summary>
        /// Nothing is done here; cancellation is seen through is_cancelled checks inside
        /// specific_detect.
        /// </summary>
        internal override void specific_cancel()
        {
        }
	}

	/// <summary>
	/// Holds one detected channel: its number, port address and a board type label used for
	/// display.
	/// </summary>
	public class BT_MAN_CHANNEL_INFO
	{
		public uint channel_number;
		public uint port_address;
		public string board_type_str;

		public BT_MAN_CHANNEL_INFO(uint channel_number, uint port_address, string board_type_str)
		{
			this.channel_number = channel_number;
			this.port_address = port_address;
			this.board_type_str = board_type_str;
		}

		public override string ToString()
		{
			// The port prints in uppercase hex; for example channel 3 at port 672 yields "Channnel
			// #3 @ 0x2A0 - " followed by the board type.
			return string.Format("Channnel #{0} @ 0x{1:X} - {2}", this.channel_number, this.port_address, this.board_type_str);
		}
	}

	public class BT_MAN_DEVICE_DETECT_RESULTS : DEVICE_DETECT_RESULTS
	{
		public BT_MAN_CHANNEL_INFO[] detected_channel_array;

		/// <summary>
		/// Copies the list into a typed array; ToArray throws InvalidCastException if the list
		/// holds anything other than BT_MAN_CHANNEL_INFO.
		/// </summary>
		internal BT_MAN_DEVICE_DETECT_RESULTS(ArrayList detected_channel_list)
		{
			this.detected_channel_array = (BT_MAN_CHANNEL_INFO[])detected_channel_list.ToArray(typeof(BT_MAN_CHANNEL_INFO));
		}

		public override string ToString()
		{
			// Produces a count line followed by one CRLF-separated line per channel; an empty
			// array gives just "Detected channel count = 0".
			StringBuilder sb = new StringBuilder();

			sb.AppendFormat("Detected channel count = {0}", this.detected_channel_array.Length);

			foreach (BT_MAN_CHANNEL_INFO channel_info in this.detected_channel_array)
				sb.AppendFormat("\r\n{0}", channel_info.ToString());

			return sb.ToString();
		}
	}
}
