/*
 * Manages a fax driver configuration held as an XML document that mirrors registry keys: KEY
 * elements carry a name attribute, VALUE elements carry name and type attributes, and each port is
 * a KEY under its driver's KEY. OpenConfig must run first, because it opens the native session
 * (CF, CInst) and loads ProgramConfig and DriversConfig, which every other member relies on. The
 * editing methods add or remove driver nodes, port nodes, loader entries under WLoader/LOAD1 and
 * the IcanFax port order list, all in memory. CloseConfig with saving shows an ActionDialog that
 * calls GetNextActionMessage step by step to stop the service, send the edited document back
 * through ProcessXML and optionally restart. License values come from parsing the stored product
 * key.
 */
using System;
using System.Xml;
using System.IO;
using System.ServiceProcess;
using Microsoft.Win32;

using System.Windows.Forms;
using System.Text;
using TalriVia;



namespace TalriVia {
//	This class represents the see-through handle to the XML drivers config
	internal class SetupFaxHardware : ActionDialog_Interface, IDisposable
	{
		/// <summary>
		/// Installed program configuration loaded from Program.main_xml_cfg_name; it supplies the
		/// DefaultRegistry template nodes, PortServerInstallRegistry and PortServerMSIUpdateList,
		/// and CloseConfig saves it back.
		/// </summary>
		public PROGRAM_CONFIG	ProgramConfig;
		/// <summary>
		/// The editable driver document; its root holds one KEY per driver plus the "product key"
		/// VALUE. It is set in OpenConfig and set to null by CloseConfig and Dispose.
		/// </summary>
		public DRIVERS_CONFIG	DriversConfig;

		/// <summary>
		/// True only if the program was in wizard mode when this object was built; StartFaxService
		/// clears it after the first start, so later starts on the same object do not send
		/// SERVICE_AUTO_STARTUP again.
		/// </summary>
		private bool			wizard_mode_and_first_run;
		public SetNextEnabled	set_next_enabled;

//	Interface to low-level configuration (MFC call wrapper object)
		DIRECT_CASFAX	CF;
		/// <summary>
		/// Instance handle returned by CF.Open; zero means the open failed, and every ProcessXML
		/// and Close call passes it.
		/// </summary>
		uint			CInst;

		/// <summary>
		/// Step index read and then advanced by GetNextActionMessage; CloseConfig sets it to 0 or 1
		/// before the dialog is shown.
		/// </summary>
		private int				NextAction;
		/// <summary>
		/// Progress dialog of the current save; it is hidden while the restart question is on
		/// screen.
		/// </summary>
		private ActionDialog	saving_AD;

		// Hardware types to configure - IP-Fax, Class-1 and Brooktrout
		public static FaxHardwareTypes[]	ConfigurablePortHardwareList = { FaxHardwareTypes.IP_FAX, FaxHardwareTypes.Brooktrout, FaxHardwareTypes.Serial };

        /// <summary>
        /// Adds the KEY children of each listed driver node that exists; absent drivers add
        /// nothing. Example: IP_FAX with 2 port keys, no BOS_MAN node and Class1 with 1 key gives
        /// 3.
        /// </summary>
        public int GetConfigurablePortCount()
        {
            int numberOfPorts = 0;
            foreach (FaxHardwareTypes deviceType in ConfigurablePortHardwareList)
            {
                string driverName = GetDriverName(deviceType);
                System.Xml.XmlNode driverNode = GetDriverNode(deviceType);
                if (driverNode != null)
                {
                    numberOfPorts += GetPortCount(driverNode);
                }
            }
            return numberOfPorts;
        }

        /// <summary>
        /// Captures the wizard flag now so StartFaxService can tell the first start of a wizard run
        /// from later ones.
        /// </summary>
        public SetupFaxHardware()
        {
            wizard_mode_and_first_run = Program.wizard_mode;
		}

		/// <summary>
		/// Closes the native instance only when CF exists and Open returned a nonzero handle; if CF
		/// is null nothing is cleared.
		/// </summary>
		public void Dispose()
		{
			if( CF != null )
			{
				if(CInst != 0)
				{
					CF.Close(CInst);
				}
				CF = null;
				DriversConfig	= null;
				ProgramConfig	= null;
			}
		}

		/// <summary>
		/// Returns true only when the native instance opened and both documents loaded. An open
		/// failure shows the engine's error text and returns false, and any exception is shown and
		/// also yields false.
		/// </summary>
		public bool OpenConfig(RELOAD_CONFIGS rc)
		{
			bool ret = false;
			try
			{
				CF = new DIRECT_CASFAX();
				string drvr_name;
				XmlNode drvr_node;

				// Open returns zero on failure, and CF.last_error_str then holds the reason.
				if((CInst = CF.Open(0, String.Empty, 0)) == 0)
				{
					FaxExceptionDialog.ShowDialog(CF.last_error_str, Program.get_product_name());
				}
				else
				{
//					read in installed program config
					ProgramConfig	= new PROGRAM_CONFIG();
					// ProgramConfig has to be loaded before the NetworkSDK block below, which
					// copies its DefaultRegistry/DotFaxPlugin template.
					ProgramConfig.Load(Program.main_xml_cfg_name);

//					read in the available configuration from the driver
					DriversConfig = new DRIVERS_CONFIG( rc );
					// based on the reload flag, we will reload the config file on
					// disk, or an internally cached copy
					if (rc != null && rc.registry_xml_doc != null)
					{
						// use the cached copy (don't read the real config file)
						DriversConfig.LoadXml(rc.registry_xml_doc.OuterXml);
					}
					else
					{
						// re-read the config file from disk
						DriversConfig.LoadXml(CF.ProcessXML(CInst, DriversConfig.READ_CONFIG_SETTINGS_cmd_xml ) );
					}
				
					//
					// Add *this* Win32 NetworkSDK fax driver to the config - to
					// support it's own configuration
					//
					if ((Program.setup_mode & SETUP_MODE.NetworkSDK) != 0)
					{
						// GetDriverName returns "DOTFAX_PLUGIN" here, and GetDriverNode also maps
						// the older "PLUGIN_FAX_W32" name to it.
						drvr_name = GetDriverName( FaxHardwareTypes.DotFaxPlugin );
						if ((drvr_node = GetDriverNode(drvr_name)) == null)
						{
							//
							// There is no existing Win32 NetworkSDK driver configuration
							// present - we will (therefore) grab the default "stub"
							// node from the installed config metadata and add that
							//
							if ((drvr_node = XmlDoc.GetElement(ProgramConfig.DocumentElement, "DefaultRegistry/DotFaxPlugin")) != null)
							{
								// need the *import* node to change "document" context
								DriversConfig.DocumentElement.AppendChild( DriversConfig.ImportNode(drvr_node.FirstChild, true) );
							}
						}
						// Runs whether or not a template was found; it writes a "fax plugin
						// driver" value pointing at DOTFAX_PLUGIN.DLL under WLoader/LOAD1, and
						// SetRegValue does nothing if that loader node is absent.
						AddDriverToLoad(drvr_name);
					}

					ret = true;
					System.Diagnostics.Debugger.Log(0, "", "SetupFaxHardward.OpenConfig\n");
				}
			}
			catch(Exception e)
			{
				FaxExceptionDialog.ShowDialog(e);
			}

			return ret;
		}

		/// <summary>
		/// Outside PortServer mode the start goes to the engine through RunCMD, which returns the
		/// reply without checking STATUS_NUM. In PortServer mode every active service is started
		/// through the Windows service controller.
		/// </summary>
		private void StartFaxService()
		{
			if (Program.setup_mode != SETUP_MODE.PortServer)
			{
				//
				// if in wizard mode - we starting service after configuration has been *SAVED* 
				//
				if (wizard_mode_and_first_run)
				{
					//
					// If running in wizard mode - we want to start the service
					// *and* enable auto-startup on first-run
					//
					RunCMD( "<TAGLIST><START_SERVICE/><SERVICE_AUTO_STARTUP/></TAGLIST>" );
					// Later starts on this object then use a plain START_SERVICE.
					wizard_mode_and_first_run = false;
				}
				else
				{
					//
					// .. normal Start_Service is sufficient for running
					// free-standing in normal (subsequent) operation
					//
					RunCMD( get_TAGLIST("START_SERVICE") );
				}
			}
			else
			{
				// start_service reports its own errors and returns false; that result is not
				// checked, so the loop goes on to the next service.
				foreach (ACTIVE_SERVICE asvc in Program.get_ACTIVE_SERVICE_list())
				{
					start_service(asvc);
				}
			}
		}

		/// <summary>
		/// Returns at once when no service is running. Otherwise ProcessCMD throws
		/// ApplicationException on a nonzero STATUS_NUM, and GetNextActionMessage catches it.
		/// </summary>
		public void StopFaxService()
		{
			if (!this.IsFaxServiceLoaded())
				return;
            
			if (Program.setup_mode != SETUP_MODE.PortServer)
            {
                this.ProcessCMD(get_TAGLIST("STOP_SERVICE"));
            }
			else
			{
				foreach (ACTIVE_SERVICE asvc in Program.get_ACTIVE_SERVICE_list())
				{
					stop_service(asvc);
				}
			}
		}

		/// <summary>
		/// Any status other than Stopped counts as loaded, including StartPending and Paused. An
		/// exception, such as reading the status of a service that is not installed, ends the whole
		/// scan and yields false even if later services are running.
		/// </summary>
		public bool IsFaxServiceLoaded()
		{
			// returns true if ANY fax service is loaded
			try
			{
				foreach (ACTIVE_SERVICE asvc in Program.get_ACTIVE_SERVICE_list())
				{
					ServiceController sc = new ServiceController(asvc.service_name);
					using (sc)
					{
						if (sc.Status != ServiceControllerStatus.Stopped)
						{
							return true;
						}
					}
				}
			}
			catch
			{
			}
			return false;
		}

		/// <summary>
		/// Does nothing if the service is already Running. A start that takes more than 30 seconds
		/// makes WaitForStatus throw TimeoutException, which is shown, and the method returns
		/// false.
		/// </summary>
		internal static bool start_service(ACTIVE_SERVICE act_svc)
		{
			bool ret = true;
			try
			{
				ServiceController	sc;
                using (sc = new ServiceController(act_svc.service_name))
                {
                    if (sc.Status != ServiceControllerStatus.Running)
                    {
                        sc.Start();
                        sc.WaitForStatus(ServiceControllerStatus.Running, new TimeSpan(0, 0, 30));
                        // this returns as soon as the status shows *kinda* running, which is NOT what we want...
                        // need to wait until its actually done loading
                        LDR_UTIL.wait_for_load(act_svc.loader_cfg_filename, 30);
                    }
                }
            }
			catch(Exception e)
			{
                FaxExceptionDialog.ShowDialog(e);
				ret = false;
			}
			return ret;
		}

		/// <summary>
		/// Mirrors start_service: an already stopped service is left alone, and a failure or a
		/// 30-second timeout is shown and returns false.
		/// </summary>
		internal static bool stop_service(ACTIVE_SERVICE act_svc)
		{
			bool ret = true;
			try
			{
                using( ServiceController sc = new ServiceController(act_svc.service_name)) 
                {
				    if (sc.Status != ServiceControllerStatus.Stopped)
                    {
					    sc.Stop();
					    sc.WaitForStatus(ServiceControllerStatus.Stopped, new TimeSpan(0,0,30));
				    }
			    }
			}
			catch(Exception e)
			{
                FaxExceptionDialog.ShowDialog(e);
				ret = false;
			}
			return ret;
		}

		/// <summary>
		/// Example: "STOP_SERVICE" becomes "&lt;TAGLIST&gt;&lt;STOP_SERVICE/&gt;&lt;/TAGLIST&gt;".
		/// The name is inserted unescaped, so it must be a valid element name.
		/// </summary>
		public static string get_TAGLIST( string function)
		{
			return "<TAGLIST><" + function + "/></TAGLIST>";
		}

		/// <summary>
		/// The reply root must have STATUS_NUM and STATUS children. Any STATUS_NUM text other than
		/// exactly "0" throws with the STATUS text as message, and a reply without STATUS_NUM fails
		/// with a NullReferenceException.
		/// </summary>
		public void ProcessCMD(string XML)
		{
			XmlDocument xml_doc = RunCMD(XML);
			string status_num = xml_doc.SelectSingleNode("*/STATUS_NUM").InnerText;
			if (status_num != "0")
				throw new ApplicationException(xml_doc.SelectSingleNode("*/STATUS").InnerText);
		}

        /// <summary>
        /// Needs a successful OpenConfig for CF and CInst; a reply that is not well-formed XML
        /// makes LoadXml throw XmlException.
        /// </summary>
        public XmlDocument RunCMD(string XML)
        {
			XmlDocument xml_doc = new XmlDocument();
            xml_doc.LoadXml(CF.ProcessXML(CInst, XML));
            return xml_doc;
        }

		/// <summary>
		/// Returns false only when the PortServer configuration fails to save, and in that case
		/// nothing is sent to the engine. Engine errors come out as exceptions from ProcessCMD.
		/// </summary>
		private bool WriteRegistry()
		{
            // Now goes through the loader to the fax service when running as a service...
			// configure into running load - for *current* load (if any)
			if (Program.setup_mode == SETUP_MODE.PortServer)
			{
				DriversConfig.ps_xml.ps.UpdateDotFaxNetServerNode();
				if (!DriversConfig.ps_xml.save(this))
				{
					return false;
				}
			}

			// Works on a copy, so the write command element never ends up in the in-memory
			// DriversConfig.
			XmlDocument drvr_cfg = new XmlDocument();
			drvr_cfg.LoadXml(DriversConfig.OuterXml);
			//
			// Write out "WRITE_CONFIG_SETTINGS" tag into outer-most
			// Configuration node..
			//
			XmlDocument write_settings_cfg = new XmlDocument();
			write_settings_cfg.LoadXml(DriversConfig.WRITE_CONFIG_SETTINGS_cmd_xml);
			// The first child of the write command's root goes in front of every driver KEY, so
			// the engine reads the command before the settings; if the copied root has no
			// children, InsertBefore with a null reference appends it.
			drvr_cfg.DocumentElement.InsertBefore( drvr_cfg.ImportNode(
				write_settings_cfg.DocumentElement.FirstChild, true),
				drvr_cfg.DocumentElement.FirstChild );
			// A nonzero status throws here; GetNextActionMessage catches it with NextAction
			// already at 3 and aborts the save.
			ProcessCMD(drvr_cfg.OuterXml);

			if ((Program.setup_mode & SETUP_MODE.NetworkSDK) != 0)
			{
				// The NetworkSDK file is saved only after the engine has accepted the driver
				// settings.
				DriversConfig.pc_xml.save();
			}
			return true;
		}

        /// <summary>
        /// Each call performs the current step and returns the text for the next one: step 0 only
        /// announces the stop, 1 stops, 2 writes and may ask to restart, and 3 starts. It returns
        /// null after step 3, after a declined restart or after a failed write.
        /// </summary>
        string ActionDialog_Interface.GetNextActionMessage(ref bool abort)
        {
			string next_function = null;
            try
            {
                // The switch uses the old value while NextAction has already moved on, so inside
                // the catch NextAction is one more than the step that failed.
                switch (this.NextAction++)
				{
					case 0:
                        next_function = "Stopping " + Program.get_action_product_name() + "...";
						break;
					case 1:
						this.StopFaxService();
						next_function = "Writing configuration...";
						break;
					case 2:
						// A failed PortServer save sets abort and returns null; the start step is
						// never reached.
						if (false == this.WriteRegistry())
						{
							abort = true;
							break;
						}
                        
						//
						// Explicit start (where we're still in config mode) is always required *after* save
						//
						if (!Program.wizard_mode)
						{
							//
							// If we're saving when we're running, we'll ask if we should restart
							// -- otherwise - we'll just return and launch directly - close with launch
							// will cause an automatic action
							//
							this.saving_AD.Visible = false;
							// If the user declines, the dialog stays hidden and null is returned,
							// so StartFaxService is not called although the configuration is
							// already written.
							if (MessageBox.Show(Program.app_form, "The configuration has been saved.\r\n\r\nStart the "
								+ Program.get_action_product_name()
								+ " now?", Program.get_product_name(), MessageBoxButtons.YesNo,
								MessageBoxIcon.Question) != DialogResult.Yes)
							{
								break;
							}
							this.saving_AD.Visible = true;
						}
						next_function = "Starting " + Program.get_action_product_name() + "...";
						break;
					case 3:
						// Leaves next_function null, which ends the message sequence.
						StartFaxService();
						break;
				}
            }
            catch (System.Exception e)
            {
                // Example: if the stop in step 1 throws, NextAction is 2, so "Error" is returned
                // and the next call still writes the configuration.
                FaxExceptionDialog.ShowDialog(e);
				// Only a failed write (step 2, after which NextAction is 3) ends the sequence.
				if (this.NextAction == 3)
					abort = true;
				next_function = "Error";
            }

			return next_function;
        }

        /// <summary>
        /// Writes a backup of the driver configuration to configFile. The product key is blanked
        /// only in the copy, and errors are shown rather than thrown.
        /// </summary>
        public void SaveConfig(string configFile)
		{
			try
			{
				XmlDocument xml_doc = new XmlDocument();
				xml_doc.LoadXml(DriversConfig.OuterXml);
				SetLicenseKey(xml_doc, String.Empty);	// don't save license key

				string mode_str;
				// This compares setup_mode for equality, while other methods test it as a flag, so
				// a mode with more bits set than NetworkSDK alone is labelled "LocalSDK".
				if (Program.setup_mode != SETUP_MODE.NetworkSDK)
				{
					mode_str = "LocalSDK";
				}
				else
				{
					//
					// add back in DLL_STACK configuration for later recall
					//
					XmlNode xmlrt = xml_doc.DocumentElement.PrependChild(xml_doc.CreateElement("NetworkSDKXml"));
					xmlrt.AppendChild(xml_doc.ImportNode(DriversConfig.pc_xml.xml_doc.DocumentElement, true));

					mode_str = "NetworkSDK";
				}
				XmlDoc.SetAttribute(xml_doc.DocumentElement, "Type", mode_str);
				XmlDoc.SetAttribute(xml_doc.DocumentElement, "BackupVersion", 6.ToString());
				xml_doc.Save(configFile);
			}
			catch (Exception e)
			{
				FaxExceptionDialog.ShowDialog(e);
			}
		}

		public enum CloseStat
		{
			Success				   = 0,
			NotSaved			   = 1,
			SavedErrorLoading	   = 2
		}

		/// <summary>
		/// Closes configuration object
		/// </summary>
		/// <param name="saveChanges"></param>
		/// <returns>Status of the close/save operation</returns>
		public CloseStat CloseConfig(bool saveChanges)
		{
			try
			{
				if (saveChanges)
				{
					if (IsFaxServiceLoaded())
					{
						if (MessageBox.Show(Program.app_form, "Before the configuration can be saved, the "
							+ Program.get_action_product_name()
							+ " must be stopped.\r\n\r\nStop now?", Program.get_product_name(), MessageBoxButtons.OKCancel,
							MessageBoxIcon.Question) != DialogResult.OK)
							return CloseStat.NotSaved;
						// Starting at 0 adds the "Stopping" message before the stop step; starting
						// at 1 goes straight to the stop call, which returns early because nothing
						// is running.
						this.NextAction = 0;
					}
					else
					{
						this.NextAction = 1;
					}
					// The using block disposes the dialog, but saving_AD still refers to it
					// afterwards.
					using (saving_AD = new ActionDialog(this))
					{
					
						saving_AD.ShowDialog(Program.app_form);
						if (saving_AD.abort == true)
						{
							return CloseStat.NotSaved;
						}
					}
					// Program configuration is saved only after the driver settings were written
					// without an abort.
					ProgramConfig.Save(Program.main_xml_cfg_name);
					// update (MSI-done modules) if active...
					// need to be *after* WriteRegistry() above, in case of a Save-NOT-Run() action
					// server *has** to be shutdown by then
					if (Program.setup_mode == SETUP_MODE.PortServer)
					{
						//
						// Update images if (automatically) selected by the user on-exit
						//
						if (Program.update_port_server_MSIs_on_save)
						{
							update_port_server_MSIs();
						}

						//
						// THIS IS DUPLICATED IN set_port_server_installer_registry()
						// IN setup_wizard.cs.  IF UPDATING IN THIS MODULE, be SURE
						// TO UPDATE IN THAT FILE AS WELL!!
						//
						if (Program.wizard_mode)
						{
							//
							// Need set custom URL for "on-exit" display to user...
							//
							DRIVERS_CONFIG.PORT_SERVER_XML.CON_SERV cs = DriversConfig.ps_xml.cs;

							// note that cs.installed ALSO say if fax operations are being performed
							set_PortServer_install_registry();

							if(cs.installed && WebHostDialog.is_launchpad_hosted(cs))
							{
								//
								// http://hostname:8080/index.html
								//
								Program.url_to_open_on_exit = "http://" + cs.http_hostname + ":" + cs.http_port_number + "/index.html";
							}
						}
					}

					// A non-empty loader error log means the settings were saved but loading
					// reported a problem.
					if (LDR_UTIL.get_log_error(null) != String.Empty)
					{
						return CloseStat.SavedErrorLoading;
					}
				}

				CF.Close(CInst);

				DriversConfig	= null;
				ProgramConfig	= null;
			}
			catch (Exception e)
			{
				// Any exception is shown in a raw message box with its full text instead of
				// FaxExceptionDialog.
				MessageBox.Show(e.ToString(), "SetupFaxHardware.CloseConfig");
			}
			return CloseStat.Success;
		}

		/// <summary>
		/// Copies each REG entry of PortServerInstallRegistry into the Windows registry. The path
		/// is split at its first backslash, so "HKLM\Software\X" gives root "HKLM" and subkey
		/// "Software\X", and every path must contain a backslash. Roots that GetRootKey does not
		/// recognize are skipped.
		/// </summary>
		void set_PortServer_install_registry()
		{
			string name;
			int type_index;
			RegistryKey root_key, key;
			string value_name;
			foreach (XmlNode reg_node in ProgramConfig.DocumentElement.SelectNodes("PortServerInstallRegistry/REG"))
			{
				name = reg_node.Attributes["path"].Value;
				// format is <ROOT KEY>\\<path from root key (HKLM for asp/asp.net)
				type_index = name.IndexOf('\\');
				root_key = TalriVia.XmlRegistry.GetRootKey(name.Substring(0, type_index));
				if (root_key != null)
				{
					key = null;
					// check for reg path that doesn't exist and create it
					try
					{
						// CreateSubKey opens the key if it already exists and creates it
						// otherwise.
						if ((key = root_key.CreateSubKey(name.Substring(type_index + 1))) != null)
						{
							foreach (XmlNode value_node in reg_node.SelectNodes("VALUE"))
							{
								value_name = value_node.Attributes["name"].Value;

								if (value_node.Attributes["type"].Value == "REG_DWORD")
								{
									// An int argument makes SetValue store a DWORD, so "10" is
									// stored as DWORD 10. Text that does not parse throws into the
									// empty catch, the remaining values of this REG are skipped
									// and those already written stay.
									key.SetValue(value_name, Int32.Parse(value_node.InnerText));
								}
								else
								{
									key.SetValue(value_name, value_node.InnerText);
								}
							}
						}
					}
					catch { }
					// The key is closed even when writing a value failed.
					if (key != null)
					{
						key.Close();
					}
				}

			}
		}

		//
		// New routine to turn on or off 
		// customized back-door MSI use (for specific customers and settings)
		//
		// need all the patch{07,08} semantics to work:
		// 
		// by MSI version:
		// If PidKey != existing PidKey OR PidKey is blank...
		// patch 07 files & copy over existing ProxyUrl.xml LAST
		// patch 08 files
		//
		internal void update_port_server_MSIs()
		{
			// Does nothing unless PortServerMSIUpdateList exists. Otherwise it writes one property
			// file and runs MSI_UTIL.EXE once for each File child, waiting for each run to finish.
			XmlNode msi_res = ProgramConfig.DocumentElement.SelectSingleNode("PortServerMSIUpdateList");
			if (msi_res != null)
			{
				DRIVERS_CONFIG.PORT_SERVER_XML.CON_SERV cs = DriversConfig.ps_xml.cs;
				string prop_val;

				//
				// Create (overriding) property defintion file
				//
				string prop_fn = Path.Combine(Program.get_install_dir(), "MSI-Property-Update.xml");

				//
				// Path to msi binaries on server is retrieved from Program.get_port_server_install_dir()
				//
				string catalog_full_name_standart = Path.Combine(Program.get_port_server_install_dir(), "WwwRoot\\Downloads");

				//
				// Path to MSI-UTILS.EXE is (always) install_dir!
				//
				string msi_utils_fn = Path.Combine(Program.get_install_dir(), "MSI_UTIL.EXE");

				// The property file is created fresh on each call and laid out as
				// Properties/Property with Name and Value tags.
				XmlTextWriter xw = new XmlTextWriter(prop_fn, Encoding.UTF8);
				using ( xw )
				{
					XML_TEXT_TAGLIST tl = new XML_TEXT_TAGLIST(xw);
					tl.BeginSection("Properties");

					emit_Property( tl, "SERVER_URL", cs.ConnectionServerProxyUrl );
					// An empty PIDKEY attribute falls back to the current product key from
					// DriversConfig.
					if ((prop_val = Program.get_attr_value(msi_res, "PIDKEY")) == String.Empty)
					{
						prop_val = LicenseKey;
					}

					emit_Property( tl, "PIDKEY", prop_val );

					if ((prop_val = Program.get_attr_value(msi_res, "CLIENTKEY")) == String.Empty)
					{
						// default client key...
						prop_val = "<CLIENT_KEY>";
					}
					emit_Property( tl, "CLIENTKEY", prop_val );
					tl.EndSection();
					xw.Close();
				}

				string full_msi_fn;
				// iterate (File) nodes in msi_results - apply upgrade to each to set proper proxy URL
				foreach (XmlNode msi_node in msi_res.SelectNodes("File"))
				{
					// File names are relative to WwwRoot\Downloads under the port server install
					// directory.
					full_msi_fn = Path.Combine(catalog_full_name_standart, msi_node.InnerText);
					try
					{
						// Both paths are quoted so spaces survive. A failure for one file is shown
						// and the loop goes on to the next file.
						LaunchFile(msi_utils_fn, "\"" + full_msi_fn + "\" \"" + prop_fn + "\"", true);
					}
					catch (Exception ex)
					{
						MessageBox.Show(ex.Message + "\r\n\r\n" + ex.ToString(),
										"Error updating " + full_msi_fn);

					}
				}
			}

		}

		/// <summary>
		/// Writes one Property section with a Name tag and a Value tag, in the layout the property
		/// file uses.
		/// </summary>
		private void emit_Property( XML_TEXT_TAGLIST tl, string name, string value )
		{
			tl.BeginSection("Property");
			tl.AddTag("Name", name);
			tl.AddTag("Value", value);
			tl.EndSection();
		}

		/// <summary>
		/// Start MSI update tool
		/// </summary>
		/// <param name="FileName"></param>
		/// <param name="CommandLine"></param>
		/// <param name="Wait"></param>
		private void LaunchFile(string FileName, string CommandLine, bool Wait)
		{
			// With Wait set, it polls every 200 ms while pumping window messages so the UI keeps
			// responding, then throws if the exit code is nonzero. Without Wait it returns right
			// after the start and ignores the exit code.
			System.Diagnostics.ProcessStartInfo proc_starter = new System.Diagnostics.ProcessStartInfo();
			proc_starter.FileName = FileName;
			proc_starter.Arguments = CommandLine;

			System.Diagnostics.Process proc = new System.Diagnostics.Process();
			proc.StartInfo = proc_starter;
			proc.Start();

			if (Wait == true)
			{
				//wait for the program to close

				while (proc.HasExited == false)
				{
					Application.DoEvents();
					System.Threading.Thread.Sleep(200);
				}

				if (proc.ExitCode != 0)
					throw new Exception("Unable to launch: " + FileName);
			}
		}

		public string LicenseKey
		{
			get
			{
				// Reads the "product key" VALUE on the root; a missing value gives an empty
				// string, and "none" in any letter case is also treated as empty.
				string ret = GetRegistryStrValue(DriversConfig.DocumentElement, "product key");
				if (ret.Equals("none", StringComparison.OrdinalIgnoreCase))
				{
					ret = String.Empty;
				}
				return ret;
			}
			set
			{
				// Writes the key into DriversConfig and, when present, into the NetworkSDK object
				// so that both stay the same.
				SetLicenseKey(DriversConfig, value);
				// ritual/legacy - some callers didn't have a pc_xml object yet
				if (DriversConfig.pc_xml != null)
				{
					// save in network sdk object as well...
					DriversConfig.pc_xml.license_key = value;
				}
			}
		}

		public bool IsLicenseValid
		{
			// Validates the key currently stored in DriversConfig.
			get { return ValidateLicenseKey(LicenseKey); }
		}

		/// <summary>
		/// A null key returns false without calling the engine. Otherwise the result is the
		/// engine's parse result, the parsed output is discarded, and any exception is shown and
		/// yields false.
		/// </summary>
		public bool ValidateLicenseKey(string key)
		{
			bool ret = false;
			try
			{
				//
                // Should be 4096-chars - upped to align with other uses of
                // this buffer
				//
				if (key != null)
				{
                    StringBuilder outBuffer = new StringBuilder(4096);

					if (DIRECT_CASFAX.call_parse_product_key(key, outBuffer))
					{
						ret = true;
					}
				}
			}
			catch (Exception e)
			{
				FaxExceptionDialog.ShowDialog(e);
			}
			return ret;
		}

		public int LicensedIPFaxPortCount
		{
			get
			{
				// Example: a parsed key containing "IPFaxPorts=8" gives 8. A missing parameter
				// gives 0, and text that is not a number makes Int32.Parse throw FormatException.
				string val = get_license_param("IPFaxPorts");
				if (!String.IsNullOrEmpty(val))
				{
					return Int32.Parse(val);
				}
				return 0;
			}
		}

		public int LicensedHardwarePortCount
		{
			get
			{
				// Same as LicensedIPFaxPortCount, but reads the "FaxPorts" parameter.
				string val = get_license_param("FaxPorts");
				if (!String.IsNullOrEmpty(val))
				{
					return Int32.Parse(val);
				}
				return 0;
			}
		}

		// The engine's reading of the product key into its licence parameters; tests hand in
		// theirs here, the program never changes it.
		internal static Func<string, StringBuilder, bool> parse_license_params = DIRECT_CASFAX.call_parse_product_key;

		/// <summary>
		/// Parses the current key into a comma-separated list of name=value pairs and returns the
		/// value of the first pair whose name matches exactly, with case counted. Example:
		/// "FaxPorts=4,IPFaxPorts=8" and "IPFaxPorts" give "8". A matching entry must contain '=',
		/// and anything after a second '=' is dropped. It returns null when there is no match or
		/// the parse fails.
		/// </summary>
		private string get_license_param(string param)
		{
			StringBuilder outBuffer = new StringBuilder(4096);
			string[] parts;
			char[] comma = { ',' };
			char[] equals = { '=' };

			if (parse_license_params(LicenseKey, outBuffer))
			{
				System.String buff = outBuffer.ToString();
				foreach (String valued_option in buff.Split(comma))
				{
					parts = valued_option.Split(equals);
					if (parts[0] == param)
						return parts[1];
				}
			}
			return null;
		}

		/// <summary>
		/// Tests only whether the driver KEY exists; a driver with no ports still counts as
		/// installed.
		/// </summary>
		public bool IsDriverInstalled(FaxHardwareTypes driverType)
		{
			XmlNode driverNode = this.GetDriverNode( GetDriverName(driverType) );
			if (driverNode != null)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// A null driver node counts as zero ports.
		/// </summary>
		public int GetPortCount(XmlNode driverNode)
		{
			int numPorts = 0;
			if (driverNode != null)
                numPorts = GetPortList(driverNode).Count;
			return numPorts;
		}

		/// <summary>
		/// Ports are the direct KEY children of the driver node, and the node must not be null.
		/// </summary>
		public XmlNodeList GetPortList(XmlNode driverNode)
		{
			return driverNode.SelectNodes("KEY");
		}

		public string GetPortName(XmlNode portNode)
		{
			return XmlDoc.GetElementText(portNode, "@name");
		}

		public int GetPortCount(FaxHardwareTypes driverType)
		{
			return this.GetPortCount( this.GetDriverNode(this.GetDriverName(driverType) ) );
		}

		public void AddDriverConfig(FaxHardwareTypes driverType)
		{
			this.AddDriverConfig((XmlDocument)DriversConfig, driverType);
		}

		/// <summary>
		/// Does nothing if the driver node already exists. Otherwise it deep-imports the template
		/// KEY from DefaultRegistry/PortServer or DefaultRegistry/SDK into xml_doc, fills in the
		/// values below and appends it at the end of the root.
		/// </summary>
		public void AddDriverConfig(XmlDocument xml_doc, FaxHardwareTypes driverType)
		{
			XmlNode driverCfg = GetDriverNode( xml_doc, GetDriverName(driverType));
			if (driverCfg == null)
			{
                string setup_mode = (Program.setup_mode == SETUP_MODE.PortServer) ? "PortServer" : "SDK";
				XmlNode driverNode = XmlDoc.GetElement(ProgramConfig.DocumentElement, "DefaultRegistry/" + setup_mode +"/KEY[@name='" + GetDriverName(driverType) + "']");
				driverNode = xml_doc.ImportNode(driverNode, true);

				// If there is no IcanFax node, GetRegistryStrValue returns empty strings, so csid
				// and dial_prefix are written as empty values.
				if (driverType != FaxHardwareTypes.DotFaxNetServer)
				{
					//
					// For Non-Port Server drivers, we copy in
					// a couple of values from the ICANFAX
					// registry section - CSID and PrefixDial
					//
					XmlNode excfg_ICanFax = GetDriverNode( xml_doc, "IcanFax");
					SetRegistryValue(driverNode, "csid", "REG_SZ",		GetRegistryStrValue(excfg_ICanFax, "csid") );
					SetRegistryValue(driverNode, "dial_prefix", "REG_SZ",GetRegistryStrValue(excfg_ICanFax, "dial_prefix") );
				}
				switch (driverType)
				{
					case FaxHardwareTypes.Brooktrout:
						// retrieve Brooktrout boston_path here
						RegistryKey bt_software = Registry.LocalMachine.OpenSubKey("Software").OpenSubKey("Brooktrout Technology");
						RegistryKey brk_sftware = null;
						string boston_path = String.Empty;
						if (bt_software != null)
						{
							brk_sftware = bt_software.OpenSubKey("Brooktrout System Software");
						}

						if (brk_sftware != null)
						{
							boston_path = Convert.ToString(brk_sftware.GetValue("InstallHome"));
						}
						if (!String.IsNullOrEmpty(boston_path))
						{
							SetRegistryValue(driverNode, "boston_path", "REG_SZ", boston_path);
						}
						else
						{
							SetRegistryValue(driverNode, "boston_path", "REG_SZ", Path.Combine(FB_PATH.fb_utils_dir_name, "Boston"));
						}
						break;
				}
				driverCfg = xml_doc.DocumentElement.AppendChild(driverNode);
			}
		}

		/// <summary>
		/// Serial, Mainpine and Eicon all share the "Class1" node, so adding or deleting one of
		/// them affects the others. Types not listed throw ArgumentException.
		/// </summary>
		public string GetDriverName(FaxHardwareTypes driverType)
		{
			switch (driverType)
			{
				case FaxHardwareTypes.IP_FAX:
					return "IP_FAX";

				case FaxHardwareTypes.Mainpine:
				case FaxHardwareTypes.Eicon:
				case FaxHardwareTypes.Serial:
					return "Class1";

				case FaxHardwareTypes.DotFaxPlugin:
					return "DOTFAX_PLUGIN";

				case FaxHardwareTypes.Brooktrout:
					return "BOS_MAN";

				case FaxHardwareTypes.DotFaxNetServer:
					return "DOTFAX_NET_SERVER";

				default:
					throw new ArgumentException("Unknown driverType " + driverType.ToString());
			}
		}

		public void DeleteDriverConfig(FaxHardwareTypes driverType)
		{
			this.DeleteDriverConfig((XmlDocument)DriversConfig, driverType);
		}

		/// <summary>
		/// Removes the whole driver KEY together with its ports; the loader entry and the IcanFax
		/// order list are left unchanged.
		/// </summary>
		public void DeleteDriverConfig(XmlDocument xml_doc, FaxHardwareTypes driverType)
		{
			XmlNode driverNode = GetDriverNode(xml_doc, GetDriverName(driverType));
			if (driverNode != null)
				driverNode.ParentNode.RemoveChild(driverNode);
		}

		public void RemoveDriver(string driverName)
		{
			XmlNode driverNode = GetDriverNode(driverName);
			if (driverNode != null)
				driverNode.ParentNode.RemoveChild(driverNode);
		}

		public void AddFaxPort(XmlNode driverNode, XmlNode icanFaxNode, string driverName, string portName)
		{
			this.AddFaxPort(driverNode, icanFaxNode, driverName, portName, null);
		}

		/// <summary>
		/// Does nothing if the port already exists. The first port of a driver also registers the
		/// driver with the loader. The port KEY is then filled with type-specific values, and a
		/// matching IcanFax entry is added when an IcanFax node is given.
		/// </summary>
		public void AddFaxPort(XmlNode driverNode, XmlNode icanFaxNode, string driverName, string portName, XmlNode deviceInfo)
		{
			if (GetPortNode(driverNode, portName) == null)
			{
				if (GetPortCount(driverNode) == 0)
				{
					AddDriverToLoad(driverName);
				}
				XmlNode portNode = this.CreateRegistryKey(driverNode, portName);

				//Move type specific registry setting
				switch (driverName)
				{
					case "IP_FAX":
						//Move SIP proxy username to phone number. Phone number is saved under class1 even for IP Fax
						string sipUserName = GetRegistryValue(this.GetDriverNode(FaxHardwareTypes.IP_FAX), "sip_proxy_user_name");
						if (!String.IsNullOrEmpty(sipUserName))
						{
							this.SetRegistryValue(driverNode, "phone_number", "REG_SZ", sipUserName);
						}
						if (Program.setup_mode == SETUP_MODE.PortServer)
						{
							this.SetRegistryValue(portNode, "mode", "REG_SZ", "fax_in,fax_out");
						}
						break;

					case "Class1":
						this.SetRegistryStrValue(portNode, "close_string", XmlDoc.GetElementText(deviceInfo, "close_string"));
						this.SetRegistryStrValue(portNode, "flow_control", XmlDoc.GetElementText(deviceInfo, "flow_control"));
						this.SetRegistryStrValue(portNode, "init_string", XmlDoc.GetElementText(deviceInfo, "init_string"));
						this.SetRegistryStrValue(portNode, "ser_device_name", XmlDoc.GetElementText(deviceInfo, "ser_device_name"));
						this.SetRegistryStrValue(portNode, "tapi_modem_name_saved", XmlDoc.GetElementText(deviceInfo, "tapi_modem_name"));
						break;

					case "BOS_MAN":
						this.SetRegistryStrValue(portNode, "channel_number", XmlDoc.GetElementText(deviceInfo, "channel_number"));
						this.SetRegistryStrValue(portNode, "module_number", XmlDoc.GetElementText(deviceInfo, "module_number"));
						break;
				}

				//
				// Setup, order and enable in ICanFax
				//
				if (icanFaxNode != null)
				{
					portNode = this.CreateRegistryKey(icanFaxNode, portName);
					this.SetRegistryValue(portNode, "mode", "REG_SZ", "fax_in,fax_out");
					this.SetRegistryValue(portNode, "fax_driver_name", "REG_SZ", driverName);
					//
					// Add to order list
					//
					string order = GetRegistryValue(icanFaxNode, "order");
					if (String.IsNullOrEmpty(order))
					{
						order = portName;
					}
					else
					{
						if (Array.IndexOf(order.Split(','), portName) < 0)
						{
							order = order + "," + portName;
						}
					}
					this.UpdateOrderedPortList(order);
				}
				
			}
		}

		/// <summary>
		/// A null driver node returns null instead of throwing.
		/// </summary>
		public XmlNode GetPortNode(XmlNode driverNode, string portName)
		{
			if ( driverNode == null )
				return null;
			return driverNode.SelectSingleNode("KEY[@name='" + portName + "']");
		}

		/// <summary>
		/// Spaces are removed first, so "fax_in, fax_out" maps to "Send,Receive". Null,
		/// "fax_out,fax_in" and any other value map to "Disabled".
		/// </summary>
		public string GetFriendlyMode(String mode)
		{
			String ret = "Disabled";

			if (mode != null)
				mode = mode.Replace(" ", "");

			switch (mode)
			{
				case "fax_in":
					ret = "Receive";
					break;
				case "fax_out":
					ret = "Send";
					break;
				case "fax_in,fax_out":
					ret = "Send,Receive";
					break;
			}
			return ret;
		}

		/// <summary>
		/// A missing or empty order value gives an empty array; entries are not trimmed.
		/// </summary>
		public String[] GetOrderedPorts()
		{
			String[] orderedPortList = new String[0];

			string portOrder = GetRegistryValue(GetDriverNode("IcanFax"), "order");

			if (portOrder != null && portOrder != "")
			{
				orderedPortList = portOrder.Split(new char[]{','});
			}

			return orderedPortList;
		}
		
		/// <summary>
		/// Removes every occurrence of the port and joins the rest again, so "A,B,C" without B
		/// gives "A,C". When no ports remain, the order value is deleted instead of being left
		/// empty.
		/// </summary>
		public void RemovePortFromOrder(string PortName)
		{
			String[] orderedPorts = GetOrderedPorts();

			for (int i = 0; i < orderedPorts.Length; i++)
				if (orderedPorts[i] == PortName)
					orderedPorts[i] = null;

			String order = "";
			bool first = true;
			for (int i = 0; i < orderedPorts.Length; i++)
			{
				if (orderedPorts[i] != null)
				{
					if (first)
					{
						order += orderedPorts[i];
						first = false;
					}
					else
					{
						order += ("," + orderedPorts[i]);
					}
				}
			}

			if (order != "")
			{
				SetRegistryValue(GetDriverNode("IcanFax"), "order", "REG_SZ", order);
			}
			else
			{
				RemoveRegistryValue(GetDriverNode("IcanFax"), "order");
			}
		}

		public void UpdateOrderedPortList(string order)
		{
			this.UpdateOrderedPortList(GetDriverNode("IcanFax"), order);
		}

		public void UpdateOrderedPortList(XmlNode icanFaxNode, string order)
		{
			this.SetRegistryValue(icanFaxNode, "order", "REG_SZ", order);
		}

		/// <summary>
		/// The loader value is named after the driver's friendly name and holds its module file,
		/// for example "ip fax driver" = "IP_Fax.dll".
		/// </summary>
		public void AddDriverToLoad(string DriverName)
		{
			XmlNode wLoader = XmlDoc.GetElement(this.DriversConfig.DocumentElement, "KEY[@name='WLoader']/KEY[@name='LOAD1']");
			SetRegistryValue(wLoader, GetDriverFriendlyName(DriverName), "REG_SZ", GetDriverModuleName(DriverName));
		}

		public void RemoveDriverFromLoad(string driverName)
		{
			XmlNode wLoader = XmlDoc.GetElement(this.DriversConfig.DocumentElement, "KEY[@name='WLoader']/KEY[@name='LOAD1']");
			RemoveRegistryValue(wLoader, GetDriverFriendlyName(driverName));
		}


		/// <summary>
		/// Adds a Loader/Module entry for the driver's DLL, with a certificate and
		/// DoNotSynchronize=1, placed just before the DotFax_Server.dll module. If that module is
		/// not present, the new node is never attached and the document is unchanged.
		/// </summary>
		public void AddToPSLoad( FaxHardwareTypes driverType )
		{
			DRIVERS_CONFIG.PORT_SERVER_XML ps_xml = DriversConfig.ps_xml;
			if (ps_xml != null)
			{
				if (ps_xml.ps != null)
				{
					string dll_name_from_drvr = GetDriverModuleName(GetDriverName(driverType));

					XmlNode mod = ps_xml.ps.xml_doc.DocumentElement.SelectSingleNode("Loader/Module[FileName='" + dll_name_from_drvr + "']");
					if (mod == null)
					{
						mod = ps_xml.ps.xml_doc.CreateNode(XmlNodeType.Element, "Module", "");
						XmlDoc.AddElement( mod, "FileName", dll_name_from_drvr );

						XmlDoc.AddElement( mod, "Certificate", CertificateTools.GetCertificate( "<CERTIFICATE_KEY>", Path.Combine( Program.get_install_dir(), dll_name_from_drvr) ) );

						XmlDoc.AddElement( mod, "DoNotSynchronize", "1");
						XmlNode drvr;
						if ((drvr = ps_xml.ps.xml_doc.DocumentElement.SelectSingleNode("Loader/Module[FileName='DotFax_Server.dll']")) != null)
						{
							drvr.ParentNode.InsertBefore(mod, drvr);
						}
					}
				}
			}
		}

		/// <summary>
		/// Uses an absolute /Configuration path, while AddToPSLoad searches from the document
		/// element; both find the same node when the root is Configuration.
		/// </summary>
		public void RemoveFromPSLoad( FaxHardwareTypes driverType )
		{
			DRIVERS_CONFIG.PORT_SERVER_XML ps_xml = DriversConfig.ps_xml;
			if (ps_xml != null)
			{
				if (ps_xml.ps != null)
				{
					string dll_name_from_drvr = GetDriverModuleName(GetDriverName(driverType));
					XmlNode mod;
					if ((mod = ps_xml.ps.xml_doc.SelectSingleNode("/Configuration/Loader/Module[FileName='" + dll_name_from_drvr + "']")) != null)
					{
						XmlDoc.DeleteElement(mod);
					}
				}
			}
		}

		/// <summary>
		/// These strings serve as the value names under WLoader/LOAD1; unknown names share "unknown
		/// driver".
		/// </summary>
		public string GetDriverFriendlyName(string driverName)
		{
			switch (driverName)
			{
				case "IP_FAX":
					return "ip fax driver";

				case "Class1":
					return "class 1 modem driver";

				case "BOS_MAN":
					return "Brooktrout board driver";
				//
				// We're reading from Program Files Dir Disk here, and this could have been (once) 
				// "PLUGIN_FAX_W32" anywhere in the tree - so we need to handle either
				//
				case "PLUGIN_FAX_W32":
				case "DOTFAX_PLUGIN":
					return "fax plugin driver";
			}
			return "unknown driver";
		}

		/// <summary>
		/// Unknown driver names give an empty module name.
		/// </summary>
		public string GetDriverModuleName(string driverName)
		{
			switch (driverName)
			{
				case "IP_FAX":
					return "IP_Fax.dll";

				case "Class1":
					return "CLASS1.DLL";

				case "BOS_MAN":
					return "BOS_MAN.DLL";

				case "PLUGIN_FAX_W32":
				case "DOTFAX_PLUGIN":
					return "DOTFAX_PLUGIN.DLL";
			}
			return String.Empty;
		}

		/// <summary>
		/// Reverses AddFaxPort. Removing the last port unregisters the driver from the loader,
		/// while the driver KEY itself stays.
		/// </summary>
		public void DelFaxPort(XmlNode driverNode, XmlNode icanFaxNode, string driverName, string PortName)
		{
			if (icanFaxNode != null)
			{
				RemoveRegistryKey(icanFaxNode, PortName);
				RemovePortFromOrder(PortName);
			}
			RemoveRegistryKey(driverNode, PortName);
			if (GetPortCount(driverNode) == 0)
			{
				RemoveDriverFromLoad(driverName);
			}
		}

		public XmlNodeList GetDriverList()
		{
			//
			// note we compressed instances of "PLUGIN_FAX_W32" in DriversConfig code to ONLY settle on constant of "DOTFAX_PLUGIN")
			//
			return DriversConfig.DocumentElement.SelectNodes("KEY[@name='IP_FAX' or @name='Class1' or @name='DOTFAX_PLUGIN' or @name='BOS_MAN']");
		}

		public XmlNode GetDriverNode(string DriverName)
		{
			return GetDriverNode((XmlDocument)DriversConfig, DriverName);
		}

		/// <summary>
		/// The older "PLUGIN_FAX_W32" name, in any letter case, is looked up as "DOTFAX_PLUGIN".
		/// </summary>
		public XmlNode GetDriverNode(XmlDocument xml_doc, string DriverName)
		{
			if ( string.Compare( DriverName, "PLUGIN_FAX_W32" ,true) == 0)
			{
				DriverName = "DOTFAX_PLUGIN";
			}
			return XmlDoc.GetElement(xml_doc.DocumentElement, "KEY[@name='" + DriverName + "']");
		}

		public XmlNode GetDriverNode(FaxHardwareTypes driverType)
		{
			return this.GetDriverNode( GetDriverName(driverType) );
		}

		/// <summary>
		/// Only the "REG_SZ" type is handled; any other type string, or a null node, changes
		/// nothing. An existing value keeps its type attribute and only its text changes.
		/// </summary>
		public static void SetRegValue(XmlNode pNode, string Name, string Type, string Data)
		{
			if (pNode != null)
			{
				XmlNode reg;
				switch (Type)
				{
					case "REG_SZ":
						if ((reg = XmlDoc.GetElement(pNode, "VALUE[@name='" + Name + "']")) == null)
						{
							reg = XmlDoc.AddElement(pNode, "VALUE", Data);
							XmlDoc.AddAttribute(reg, "name", Name);
							XmlDoc.AddAttribute(reg, "type", Type);
						}
						else
						{
							reg.InnerText = Data;
						}
						break;
				}
			}
		}

		public void SetRegistryValue(XmlNode pNode, string Name, string Type, string Data)
		{
			SetRegValue(pNode, Name, Type, Data);
		}

		public static void SetRegStrValue(XmlNode pNode, string name, string value)
		{
			SetRegValue(pNode, name, "REG_SZ", value);
		}

		public void SetRegistryStrValue(XmlNode pNode, string name, string value)
		{
			SetRegStrValue(pNode, name, value);
		}

		public static void SetLicenseKey(XmlDocument xml_doc, string value)
		{
			SetRegStrValue(xml_doc.DocumentElement, "product key", value);
		}

		/// <summary>
		/// Returns null for a null node or a missing value, and an empty string for a value that
		/// exists but is empty.
		/// </summary>
		public static string GetRegValue(XmlNode pNode, string Name)
		{
			if (pNode == null)
			{
				return null;
			}
			XmlNode n = XmlDoc.GetElement(pNode, "VALUE[@name='" + Name + "']");
			if (n == null)
			{
				return null;
			}
			return n.InnerText;
		}

		/// <summary>
		/// Example: "12" gives 12; a missing or empty value gives defaultValue, and text that is
		/// not a number makes Convert.ToInt32 throw FormatException.
		/// </summary>
		public static int GetRegInt(XmlNode pNode, string name, int defaultValue)
		{
			string strVal = GetRegValue(pNode, name);
			if (String.IsNullOrEmpty(strVal))
			{
				return defaultValue;
			}

			return Convert.ToInt32(strVal);
		}

		public string GetRegistryValue(XmlNode pNode, string Name)
		{
			return GetRegValue(pNode, Name);
		}

		/// <summary>
		/// Turns a missing value into an empty string so callers can compare without a null check.
		/// </summary>
		public string GetRegistryStrValue(XmlNode pNode, string name)
		{
			string strVal = GetRegValue(pNode, name);
			if (strVal == null)
			{
				return string.Empty;
			}
			return strVal;
		}

		public int GetRegistryIntValue(XmlNode pNode, string name, int defaultValue)
		{
			string strVal = GetRegValue(pNode, name);
			if (strVal == null || strVal == "")
				return defaultValue;

			return Convert.ToInt32(strVal);
		}

		/// <summary>
		/// "1", "yes" and "true" in any letter case give true; anything else, or a missing value,
		/// gives false.
		/// </summary>
		public bool GetRegistryBoolValue(XmlNode pNode, string name)
		{
			bool boolVal = false;
			string strVal = GetRegValue(pNode, name);
			if (strVal != null)
			{
				switch (strVal.ToUpper())
				{
					case "1":
					case "YES":
					case "TRUE":
						boolVal = true;
						break;
				}
			}
			return boolVal;
		}

		/// <summary>
		/// Only a direct VALUE child of pNode is removed; a missing value is ignored.
		/// </summary>
		public void RemoveRegistryValue(XmlNode pNode, string valueName)
		{
			XmlNode valueNode = XmlDoc.GetElement(pNode, "VALUE[@name='" + valueName + "']");
			if (valueNode != null)
				pNode.RemoveChild(valueNode);
		}

		/// <summary>
		/// Returns the existing KEY when one with that name is already present, so calling it twice
		/// never creates a duplicate.
		/// </summary>
		public XmlNode CreateRegistryKey(XmlNode pNode, string Name)
		{
			XmlNode regKey = XmlDoc.GetElement(pNode, "KEY[@name='" + Name + "']");
			if (regKey == null)
			{
				regKey = XmlDoc.AddElement(pNode, "KEY");
				XmlDoc.AddAttribute(regKey, "name", Name);
			}
			return regKey;
		}

		public void RemoveRegistryKey(XmlNode pNode, string keyName)
		{
			XmlNode keyNode = XmlDoc.GetElement(pNode, "KEY[@name='" + keyName + "']");
			if (keyNode != null)
				pNode.RemoveChild(keyNode);
		}
	}
}
