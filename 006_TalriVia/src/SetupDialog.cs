/*
 * Hosts the setup tabs, each a setup control that shares one SetupFaxHardware instance (SFH),
 * which LoadConfiguration creates and stores in every control's Tag. Which tabs are shown is kept
 * in the tabs dictionary, filled in by UpdateValidState when SFH reports a validity change, and
 * applied to the TabControl by UpdateTabs. Moving between tabs runs Deselecting, which validates
 * and leaves the old control, then Selecting, which enters the new one. OK saves through
 * SFH.CloseConfig(true) and Cancel discards. The Diagnostics tab lists the fax services, can start
 * or stop them, and can export or import a configuration that is then reloaded.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ServiceProcess;
using System.IO;
using System.Xml;

namespace TalriVia {
    internal partial class SetupDialog : System.Windows.Forms.Form {

        /// <summary>
        /// Maps each configurable page to whether it should be shown. TAB_DIAGNOSTICS is not a key
        /// and is never passed to AddOrRemoveTab, so it stays in the TabControl as the designer
        /// placed it.
        /// </summary>
        private Dictionary<TabPage, bool> tabs;

        /// <summary>
        /// The page last selected, set by CONFIG_Selecting and LoadConfiguration; BUTTON_OK_Click
        /// uses it to find the control that must be validated and left before saving.
        /// </summary>
        private TabPage current_tab = null;

        /// <summary>
        /// Replaced on every LoadConfiguration, which disposes the previous instance first.
        /// </summary>
        public SetupFaxHardware SFH;

        /// <summary>
        /// Per-row state stored in each ListViewItem.Tag of ServicesListView; read by the selection
        /// handler, by start/stop and by the error link.
        /// </summary>
        private class LIST_SVC_STAT {
            public ACTIVE_SERVICE act_svc;
            public bool running;
            public bool error;
            public string service_check_error_str;
        }

        /// <summary>
        /// The designer sets Text to ".", so the product name is assigned after InitializeComponent
        /// to replace it.
        /// </summary>
        public SetupDialog() {
            InitializeComponent();

            Text = Program.get_product_name();
        }

        // So the dialog can be resized with the designer
        private void SetupDialog_Load(object sender, EventArgs e) {
            // A null argument opens the configuration as it stands; if that fails,
            // LoadConfiguration closes the dialog.
            if (!DesignMode) {
                LoadConfiguration(null);
            }
        }

        /// <summary>
        /// Returns true once SFH has opened the configuration (current when rc is null, imported
        /// otherwise) and the tabs have been reset. If OpenConfig returns false or anything throws
        /// (after the exception dialog), the dialog is closed and false is returned.
        /// </summary>
        private bool LoadConfiguration(RELOAD_CONFIGS rc) {

            try {
                if (SFH != null) {
                    SFH.Dispose();
                }

                SFH = new SetupFaxHardware();

                if (SFH.OpenConfig(rc)) {
                    // -- update tabs list

                    setupLicenseControl.Tag = 
                        setupHardwareControl.Tag = 
                        setupDefaultsControl.Tag = 
                        setupGatewayControl.Tag =
                        setupPortsControl.Tag = 
                        setupUpdatesControl.Tag = 
                        setupPortClientControl.Tag = 
                        setupPortServerControl.Tag =
                        setupDotFaxNetServerControl.Tag =
                        SFH;

                    // Rebuilt from scratch so an imported configuration starts like a fresh one:
                    // only Licensing is visible until UpdateValidState receives a valid report.
                    tabs = new Dictionary<TabPage, bool>();
                    tabs.Add(TAB_LICENSE, true);
                    tabs.Add(TAB_DOTNETFAX, false);
                    tabs.Add(TAB_HARDWARE, false);
                    tabs.Add(TAB_GATEWAY, false);
                    tabs.Add(TAB_DEFAULTS, false);
                    tabs.Add(TAB_CLIENT, false);
                    tabs.Add(TAB_SERVER, false);
                    tabs.Add(TAB_PORTS, false);
                    tabs.Add(TAB_UPDATES, false);

                    // SFH calls this delegate when the validity of the startup fields changes,
                    // which is how the other tabs become visible.
                    SFH.set_next_enabled = new SetNextEnabled(UpdateValidState);

                    UpdateTabs();

                    // The license page is the first selected page, so its control is entered
                    // directly and current_tab is set to match.
                    setupLicenseControl.control_enter(null, null);
                    current_tab = CONFIG.TabPages[0];

                    return true;
                }
            }
            catch (Exception ex) {
                FaxExceptionDialog.ShowDialog(ex);
            }

            Close();
            return false;
        }

        /// <summary>
        /// Acts only while Hardware, Licensing or Diagnostics is selected; reports from other pages
        /// are ignored. When invalid, the dependent tabs are hidden. When valid, the tabs shown
        /// depend on Program.setup_mode and the licensed port counts, then UpdateTabs applies the
        /// flags.
        /// </summary>
        private void UpdateValidState(bool isValid) {
            // -- if startup fields are invalid - don't show other tabs until startup fields are valid
            if ((CONFIG.SelectedTab == TAB_HARDWARE) || (CONFIG.SelectedTab == TAB_LICENSE) || (CONFIG.SelectedTab == TAB_DIAGNOSTICS)) {
                if (!isValid) {
                    tabs[TAB_DEFAULTS] = 
                    tabs[TAB_GATEWAY] = 
                    tabs[TAB_HARDWARE] = 
                    tabs[TAB_PORTS] = 
                    tabs[TAB_UPDATES] = 
                    tabs[TAB_CLIENT] = 
                    tabs[TAB_SERVER] =
                        false;
                }
                else {
                    // Modes not listed leave every flag as it was.
                    switch (Program.setup_mode) {
                        default:
                            break;

                        case SETUP_MODE.LocalAndNetworkSDK:
                            tabs[TAB_GATEWAY] = (SFH.LicensedIPFaxPortCount > 0);
                            tabs[TAB_CLIENT] =
                            tabs[TAB_PORTS] =
                            tabs[TAB_UPDATES] =
                            tabs[TAB_DEFAULTS] =
                                true;
                            break;

                        case SETUP_MODE.LocalSDK:
                        case SETUP_MODE.PortServer:
                            // Gateway needs both licensed IP fax ports and an IP_FAX driver node.
                            // For example, LicensedIPFaxPortCount 2 with no such node still hides
                            // it.
                            tabs[TAB_GATEWAY] = ((SFH.LicensedIPFaxPortCount > 0) && (SFH.GetDriverNode("IP_FAX") != null));
                            tabs[TAB_DOTNETFAX] = ((SFH.LicensedIPFaxPortCount > 0) && (SFH.GetDriverNode(SFH.GetDriverName(FaxHardwareTypes.DotFaxNetServer)) != null));
                            tabs[TAB_HARDWARE] = (SFH.LicensedHardwarePortCount > 0);
                            tabs[TAB_PORTS] = (SFH.GetConfigurablePortCount() > 0);
                            tabs[TAB_UPDATES] = true;
                        // LocalSDK gets the Defaults tab and PortServer gets the Port Server tab;
                        // every other flag in this case is shared by both modes.
                        if (Program.setup_mode == SETUP_MODE.LocalSDK) {
                            tabs[TAB_DEFAULTS] = true;
                        } else {
                            tabs[TAB_SERVER] = true;
                        }
                            break;

                        case SETUP_MODE.NetworkSDK:
                            tabs[TAB_CLIENT] =
                            tabs[TAB_UPDATES] =
                            tabs[TAB_DEFAULTS] =
                                true;
                            break;
                    }
                }

                UpdateTabs();
            }
        }

        /// <summary>
        /// The call order here sets the display order, which differs from the dictionary's
        /// insertion order. The counter holds the position of the next shown tab: with Licensing
        /// shown, Hardware hidden and VoIP Fax shown, VoIP Fax goes to index 1.
        /// </summary>
        private void UpdateTabs() {
            int counter = 0;

            AddOrRemoveTab(TAB_LICENSE, ref counter);
            AddOrRemoveTab(TAB_HARDWARE, ref counter);
            AddOrRemoveTab(TAB_DOTNETFAX, ref counter);
            AddOrRemoveTab(TAB_GATEWAY, ref counter);
            AddOrRemoveTab(TAB_CLIENT, ref counter);
            AddOrRemoveTab(TAB_DEFAULTS, ref counter);
            AddOrRemoveTab(TAB_PORTS, ref counter);
            AddOrRemoveTab(TAB_SERVER, ref counter);
            AddOrRemoveTab(TAB_UPDATES, ref counter);
        }

        /// <summary>
        /// Pages are looked up by Name through the TabPages string indexer, so a page shown already
        /// is not inserted again. tabIndex advances for every shown page, whether it was present or
        /// just inserted, but not when the insert throws. Hidden pages are removed if present.
        /// </summary>
        private void AddOrRemoveTab(TabPage thisTab, ref int tabIndex) {
            if (tabs[thisTab]) {
                try {
                    if (CONFIG.TabPages[thisTab.Name] == null) {
                        CONFIG.TabPages.Insert(tabIndex, thisTab);
                    }
                    tabIndex++;
                }
                catch (Exception ex) {
                    FaxExceptionDialog.ShowDialog(ex);
                }
            }
            else {
                if (CONFIG.TabPages[thisTab.Name] != null) {
                    CONFIG.TabPages.Remove(CONFIG.TabPages[thisTab.Name]);
                }
            }
        }

        /// <summary>
        /// The assignment inside the condition records the newly selected page before anything
        /// else. Diagnostics has no setup control, so it only refreshes the service list.
        /// </summary>
        private void CONFIG_Selecting(object sender, TabControlCancelEventArgs e) {
            if ((current_tab = e.TabPage) == TAB_DIAGNOSTICS) {
                load_service_list();
                return;
            }

            var suc = get_config_uc(e.TabPage);
            if (suc != null) {
                suc.control_enter(null, null);
            }
        }

        /// <summary>
        /// Rebuilds the list from Program.get_ACTIVE_SERVICE_list(). The links are reset first
        /// because clearing the items also clears the selection that enables them.
        /// </summary>
        private void load_service_list() {
            ServicesListView.Items.Clear();

            StartServiceLinkLabel.Enabled = StopServiceLinkLabel.Enabled = ShowErrorLinkLabel.Visible = false;

            foreach (var svc in Program.get_ACTIVE_SERVICE_list()) {
                LIST_SVC_STAT lss = new LIST_SVC_STAT();
                lss.act_svc = svc;
                string description = String.Empty, status = String.Empty, display_name = String.Empty;

                try {
                    using (ServiceController sc = new ServiceController(svc.service_name)) {
                        display_name = sc.DisplayName;
                        status = sc.Status.ToString();

                        try {
                            using (Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"System\CurrentControlSet\Services\" + svc.service_name)) {
                                if (rk != null) {
                                    // GetValue returns null when the value is missing, so ToString
                                    // throws; the empty catch below then leaves the description
                                    // empty without failing the row.
                                    description = rk.GetValue("Description").ToString();
                                    rk.Close();
                                }
                            }
                        }
                        catch {
                        }

                        // A recorded loader error marks the row, and a service that is not stopped
                        // is shown as a partial load rather than with its raw status.
                        if (LDR_UTIL.has_load_error(svc.loader_cfg_filename)) {
                            lss.error = true;
                            if (sc.Status != ServiceControllerStatus.Stopped) {
                                status = "Failed (partial) load";
                            }
                        }

                        // Only Running counts, so a service in a pending state is treated as
                        // stopped and enables Start.
                        lss.running = sc.Status == ServiceControllerStatus.Running;
                    }
                }
                catch (Exception ex) {
                    // Any failure to query the service still produces a row, showing "Error",
                    // keeping the message for the error link and falling back to the service name.
                    lss.service_check_error_str = ex.Message;
                    lss.error = true;
                    if (display_name == String.Empty) {
                        display_name = svc.service_name;
                    }
                    status = "Error";
                }

                var lvi = new ListViewItem(new string[] { display_name, description, status });
                lvi.Tag = lss;
                ServicesListView.Items.Add(lvi);
            }
        }

        /// <summary>
        /// Cancelling here keeps the user on a page whose control rejects leaving. Pages with no
        /// setup control (Diagnostics) can be left freely.
        /// </summary>
        private void CONFIG_Deselecting(object sender, TabControlCancelEventArgs e) {

            var suc = get_config_uc(e.TabPage);
            if (suc != null) {
                if (!suc.is_page_ok_to_leave()) {
                    e.Cancel = true;
                    return;
                }

                suc.control_leave(null, null);
            }
        }

        /// <summary>
        /// Returns null for Diagnostics and for a null page, and callers skip validation in that
        /// case.
        /// </summary>
        private SETUP_USER_CONTROL get_config_uc(TabPage tp) {
            if (tp == TAB_LICENSE) return setupLicenseControl;
            if (tp == TAB_HARDWARE) return setupHardwareControl;
            if (tp == TAB_CLIENT) return setupPortClientControl;
            if (tp == TAB_GATEWAY) return setupGatewayControl;
            if (tp == TAB_DEFAULTS) return setupDefaultsControl;
            if (tp == TAB_PORTS) return setupPortsControl;
            if (tp == TAB_SERVER) return setupPortServerControl;
            if (tp == TAB_UPDATES) return setupUpdatesControl;
            if (tp == TAB_DOTNETFAX) return setupDotFaxNetServerControl;
            return null;
        }

        /// <summary>
        /// The current page must pass the same leave check as a tab switch before the save. A
        /// failed CloseConfig sets DialogResult to None so the dialog stays open; SavedErrorLoading
        /// also shows the loader log, because the changes were written but the service did not
        /// load.
        /// </summary>
        private void BUTTON_OK_Click(object sender, EventArgs e) {

            var suc = get_config_uc(current_tab);
            if (suc != null) {
                if (!suc.is_page_ok_to_leave()) {
                    return;
                }

                suc.control_leave(null, null);
            }

            var cs = SFH.CloseConfig(true);

            if (cs != SetupFaxHardware.CloseStat.Success) {
                if (cs == SetupFaxHardware.CloseStat.SavedErrorLoading) {
                    Program.show_loader_log_error(null, 
                        "Configuration changes have been saved, but the fax service failed to load with the following error:", 
                        null);
                }
                DialogResult = DialogResult.None;
            }
            else {
                DialogResult = DialogResult.OK;
                Close();
            }
        }

        /// <summary>
        /// Discards changes; the designer also gives this button DialogResult.Cancel.
        /// </summary>
        private void BUTTON_CANCEL_Click(object sender, EventArgs e) {
            SFH.CloseConfig(false);
            Close();
        }

        /// <summary>
        /// Runs the leave logic of the selected page first so its edits reach SFH before export.
        /// PortServer exports a zip through its own dialog; other modes save XML to the chosen
        /// file.
        /// </summary>
        private void MENUITEM_SAVE_Click(object sender, EventArgs e) {
            CONFIG_Deselecting(null, new TabControlCancelEventArgs(CONFIG.SelectedTab, CONFIG.SelectedIndex, false, TabControlAction.Deselecting));

            if (Program.setup_mode == SETUP_MODE.PortServer) {
                string fname = Path.Combine(Program.get_backup_dir(), target_time_file("PortServerConfig", ".zip"));

                using (var psed = new PortServerExportDialog(fname, SFH)) {
                    psed.ShowDialog(this);
                }
            }
            else {
                SAVE_FILE_DIALOG.InitialDirectory = Program.get_backup_dir();
                SAVE_FILE_DIALOG.FileName = target_time_file("SDKConfig", ".xml");

                if (SAVE_FILE_DIALOG.ShowDialog() == DialogResult.OK) {
                    SFH.SaveConfig(SAVE_FILE_DIALOG.FileName);
                }
            }
        }

        /// <summary>
        /// Builds a timestamped default file name from the culture-dependent DateTime text; slashes
        /// and colons are not valid in Windows file names, so a time such as 10:15:30 becomes
        /// 10-15-30.
        /// </summary>
        private string target_time_file(string prefix, string extension) {
            return string.Format("{0} {1}{2}", prefix, DateTime.Now.ToString().Replace('/', '-').Replace(':', '-'), extension);
        }

        /// <summary>
        /// Produces a RELOAD_CONFIGS either directly from the port server import dialog or by
        /// parsing an XML file, then reloads the whole dialog from it. Nothing is reloaded when the
        /// user cancels.
        /// </summary>
        private void MENUITEM_LOAD_Click(object sender, EventArgs e) {
            RELOAD_CONFIGS rc = null;
            string xml_doc_fname = null;

            if (Program.setup_mode == SETUP_MODE.PortServer) {
                using (var psi = new PortServerImportDialog(SFH)) {
                    if (psi.ShowDialog(this) == DialogResult.OK) {
                        if (!String.IsNullOrEmpty(psi.xml_registry_to_import)) {
                            xml_doc_fname = psi.xml_registry_to_import;
                        }
                        else {
                            rc = psi.rc;
                        }
                    }
                    // Runs whether or not the import dialog was confirmed.
                    load_service_list();
                }
            }
            else {
                OPEN_FILE_DIALOG.InitialDirectory = Program.get_backup_dir();

                if (OPEN_FILE_DIALOG.ShowDialog() == DialogResult.OK) {
                    xml_doc_fname = OPEN_FILE_DIALOG.FileName;
                }
            }

            if (xml_doc_fname != null) {
                XmlDocument xd = new XmlDocument();
                xd.Load(xml_doc_fname);

                // -- default version is 1
                int version = 1;
                XmlAttribute backup_version_attr = xd.DocumentElement.Attributes["BackupVersion"];
                if (backup_version_attr != null) {
                    // TryParse sets version to 0 on failure, so it is put back to 1.
                    if (!int.TryParse(backup_version_attr.Value, out version)) {
                        // -- incorrect attribute format, revert to 1 
                        version = 1;
                    }
                }
                rc = new RELOAD_CONFIGS(version);
                rc.registry_xml_doc = xd;

                // The embedded network client configuration is moved into a document of its own
                // and taken out of the registry document, so each document holds only its own
                // part.
                XmlNode psc_node = rc.registry_xml_doc.DocumentElement.SelectSingleNode("NetworkSDKXml");
                if (psc_node != null) {
                    rc.port_server_client_xml_doc = new XmlDocument();
                    rc.port_server_client_xml_doc.LoadXml(psc_node.InnerXml);

                    rc.registry_xml_doc.DocumentElement.RemoveChild(psc_node);
                }

                // The running license key is written into the imported document, so importing does
                // not change licensing.
                SetupFaxHardware.SetLicenseKey(rc.registry_xml_doc, SFH.LicenseKey);
            }

            // When LoadConfiguration fails it has already closed the dialog, so no message is
            // shown.
            if ((rc != null) && LoadConfiguration(rc)) {
                MessageBox.Show(this, "The selected configuration has been imported, but not saved.\r\n\r\nThis application will restart using the updated configuration.",
                   Program.get_product_name(), MessageBoxButtons.OK, MessageBoxIcon.Information);

                // Hides the form while the tab selection goes back to the first page and pending
                // messages are processed, then shows it again.
                Visible = false;
                Application.DoEvents();
                CONFIG.SelectedIndex = 0;
                Application.DoEvents();
                System.Threading.Thread.Sleep(250);
                Visible = true;
            }
        }

        private void InspectorButton_Click(object sender, EventArgs e) {
            using (InspectorForm inspectorForm = new InspectorForm(SFH)) {
                inspectorForm.ShowDialog(this);
            }
        }

        /// <summary>
        /// Enables the links from the whole selection: selecting one running and one stopped
        /// service enables both Start and Stop, and any row with an error shows the error link.
        /// </summary>
        private void ServicesListView_SelectedIndexChanged(object sender, EventArgs e) {
            bool show_error = false, show_running = false, show_stopped = false;

            foreach (ListViewItem lvi in ServicesListView.SelectedItems) {
                var lss = (LIST_SVC_STAT)lvi.Tag;
                if (lss.error) {
                    show_error = true;
                }

                if (lss.running) {
                    show_running = true;
                } else {
                    show_stopped = true;
                }
            }

            StartServiceLinkLabel.Enabled = show_stopped;
            StopServiceLinkLabel.Enabled = show_running;
            ShowErrorLinkLabel.Visible = show_error;
        }

        private void StartServiceLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
            start_stop_list_services(true);
        }

        private void StopServiceLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
            start_stop_list_services(false);
        }

        /// <summary>
        /// The form is disabled and DoEvents is called so the wait cursor appears before the
        /// blocking start/stop. The finally block restores the cursor and the form even if the call
        /// throws.
        /// </summary>
        private void start_stop_list_services(bool start) {
            this.Cursor = Cursors.WaitCursor;
            Enabled = false;
            Application.DoEvents();

            try {
                var services = new List<ACTIVE_SERVICE>();

                foreach (ListViewItem lvi in ServicesListView.SelectedItems) {
                    services.Add(((LIST_SVC_STAT)lvi.Tag).act_svc);
                }

                SVC_LDR_GUI.do_start_stop(services.ToArray(), start);

                load_service_list();
            }
            finally {
                this.Cursor = Cursors.Default;
                Enabled = true;
            }
        }

        /// <summary>
        /// Reads the first selected row only.
        /// </summary>
        private void ShowErrorLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
            var lss = (LIST_SVC_STAT)ServicesListView.SelectedItems[0].Tag;
            Program.show_loader_log_error(lss.act_svc.loader_cfg_filename, String.Empty, lss.service_check_error_str);
        }

        /// <summary>
        /// Opens the error only when the current selection has made the error link visible.
        /// </summary>
        private void ServicesListView_DoubleClick(object sender, EventArgs e) {
            if (ShowErrorLinkLabel.Visible) ShowErrorLinkLabel_LinkClicked(null, null);
        }

        /// <summary>
        /// When a patch was requested, PortServer mode first updates the port server MSIs with the
        /// form disabled and a wait cursor. Every mode then reports that the update is complete.
        /// </summary>
        private void SetupDialog_Shown(object sender, EventArgs e) {
            if (Program.patch_requested) {
                if (Program.setup_mode == SETUP_MODE.PortServer) {
                    Enabled = false;
                    Application.UseWaitCursor = true;
                    Application.DoEvents();
                    SFH.update_port_server_MSIs();
                    Enabled = true;
                    Application.UseWaitCursor = false;
                }
                MessageBox.Show(this, "Update is complete", Program.get_product_name(), MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }
    }
}
