/*
 * Edits the IP fax (SIP T.38) driver settings of the SetupFaxHardware object passed in through
 * Tag: gateway address, proxy and registrar logons, and port count. control_enter loads the fields
 * from the driver's XML node when a new Tag object arrives, and control_leave writes them back,
 * port count last. is_page_ok_to_leave checks the entries and may run SIPTester.exe to probe a
 * gateway; IsWizardNextValid wraps it in a flag that makes control_enter skip reloading. Basic
 * mode shows a dropdown that a timer fills from the devices found by Program.browse_voipfax, while
 * advanced mode shows the full panels. PORT_COUNT changes add or delete port nodes at once.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using System.Diagnostics;
using Microsoft.Win32;
using System.ServiceProcess;
using System.IO;
using System.Net;

namespace TalriVia
{
  public partial class SetupGatewayControl : SETUP_USER_CONTROL
  {
    /// <summary>
    /// Taken from Tag in control_enter and then used by control_leave and PORT_COUNT_ValueChanged;
    /// it stays null until the control is first entered.
    /// </summary>
    SetupFaxHardware SFH;
    /// <summary>
    /// Scratch list for the timer tick: cleared on each tick, it holds only the detected devices
    /// whose address is not yet in the dropdown.
    /// </summary>
    List<VOIPFAX_DEVICE> new_vd_list = new List<VOIPFAX_DEVICE>();

    public SetupGatewayControl()
    {
      InitializeComponent();
      // The gateway list timer runs only while basic mode is shown: show_basic_mode starts it and
      // show_advanced_mode stops it.
      this.UpdateBasicGatewayListTimer.Stop();
    }

    public void show_basic_mode()
    {
      // Basic mode always uses a direct gateway, so resetting the radios sends control_leave and
      // is_page_ok_to_leave down the gateway branch.
      this.GatewayRadioButton.Checked = true;
      this.ProxyRadioButton.Checked = false;

      this.AdvancedPanel.Visible = false;

      this.BasicPanel.Visible = true;
      // Fill docking lets the basic panel cover the whole control; show_advanced_mode resets it to
      // None when the panel is hidden.
      this.BasicPanel.Dock = DockStyle.Fill;

      this.UpdateBasicGatewayListTimer.Start();
    }

    public void show_advanced_mode()
    {
      // Acts only while the advanced panel is hidden, so a call made in advanced mode changes
      // nothing.
      if (!this.AdvancedPanel.Visible)
      {
        // stop the timer that updates the basic mode gateway list
        this.UpdateBasicGatewayListTimer.Stop();

        this.BasicPanel.Visible = false;
        this.BasicPanel.Dock = DockStyle.None;

        this.AdvancedPanel.Visible = true;
      }
    }

    public override void control_enter(object sender, EventArgs e)
    {
      Debugger.Log(0, "", this.Name + ": Enter\n");

      // Focus calls and message boxes during IsWizardNextValid can raise Enter again; returning
      // here keeps the values under validation from being reloaded over the user's edits.
      if (testing_page_ok_on_exit)
        return;

      try
      {
        // Fields are loaded only when Tag holds a different SetupFaxHardware object than last
        // time; entering again with the same object keeps the current edits.
        if (this.Tag != SFH)
        {
          SFH = (SetupFaxHardware)this.Tag;

          // With no licensed hardware ports, an IP fax driver entry is added before the node is
          // looked up below.
          if (SFH.LicensedHardwarePortCount == 0)
          {
            SFH.AddDriverConfig(FaxHardwareTypes.IP_FAX);
          }

          XmlNode ifax_config = SFH.GetDriverNode(FaxHardwareTypes.IP_FAX);
          this.PORT_COUNT.Maximum = (decimal)SFH.LicensedIPFaxPortCount;

          if (ifax_config != null)
          {
            // A non-null sender means a real Enter event, and a zero count then gets a default.
            // Example: 30 licensed ports is capped to 24; in LocalAndNetworkSDK mode with 10
            // dotfax ports, 24 + 10 = 34 > 30, so the default becomes 24 - 10 = 14. With 8
            // licensed and 10 dotfax ports, 8 - 10 = -2 is clamped to 0.
            if (sender != null)
            {
              if (this.PORT_COUNT.Value == 0)
              {
                int default_port_count = SFH.LicensedIPFaxPortCount;
                if (default_port_count > 24)
                  default_port_count = 24;

                if (Program.setup_mode == SETUP_MODE.LocalAndNetworkSDK)
                {
                  int total_dotfax_port_count = SetupPortClientControl.get_total_dotfax_port_count(SFH);
                  if (total_dotfax_port_count > 0)
                  {
                    if (default_port_count + total_dotfax_port_count > SFH.LicensedIPFaxPortCount)
                    {
                      default_port_count = default_port_count - total_dotfax_port_count;
                      if (default_port_count < 0)
                        default_port_count = 0;
                    }
                  }
                }
                // A value other than the current 0 raises PORT_COUNT_ValueChanged, which adds that
                // many port nodes to the config.
                this.PORT_COUNT.Value = default_port_count;
              }
            }
            else
            {
              // Minimum is lowered first so that a saved count of 0 can be assigned; it is raised
              // back to 1 once loading is done.
              this.PORT_COUNT.Minimum = 0;
              PORT_COUNT.Value = (decimal)SFH.GetPortCount(FaxHardwareTypes.IP_FAX);
            }

            // Seeding last_gateway_url with the saved address lets is_page_ok_to_leave accept an
            // unchanged gateway without testing it.
            this.GATEWAY_URL.Text = last_gateway_url = SFH.GetRegistryStrValue(ifax_config, "sip_remote_ip_address");
            this.PROXY_URL.Text = SFH.GetRegistryStrValue(ifax_config, "sip_proxy");
            this.PROXY_USER.Text = SFH.GetRegistryStrValue(ifax_config, "sip_proxy_user_name");
            this.PROXY_PASSWORD.Text = SFH.GetRegistryStrValue(ifax_config, "sip_proxy_password");
            this.REGISTRAR_URL.Text = SFH.GetRegistryStrValue(ifax_config, "sip_registrar");
            this.REGISTRAR_USER.Text = SFH.GetRegistryStrValue(ifax_config, "sip_registrar_user_name");
            this.REGISTRAR_PASSWORD.Text = SFH.GetRegistryStrValue(ifax_config, "sip_registrar_password");
            this.REGISTRAR_AOR.Text = SFH.GetRegistryStrValue(ifax_config, "sip_registrar_aor");

            // Registrar fields that equal the proxy fields, including all of them empty, tick the
            // checkbox; its handler hides the registrar logon, and common_proxy_TextChanged then
            // mirrors proxy edits into it.
            if (this.REGISTRAR_URL.Text == this.PROXY_URL.Text &&
                this.REGISTRAR_USER.Text == this.PROXY_USER.Text &&
                this.REGISTRAR_PASSWORD.Text == this.PROXY_PASSWORD.Text)
            {
              this.SameLogonAsProxyCheckBox.Checked = true;
            }

            // Only advanced mode picks the radio from whether a proxy is saved. The direct call
            // below syncs the panel enabling even when neither radio changed, since only
            // GatewayRadioButton raises the handler.
            if (!this.BasicPanel.Visible)
            {
              if (this.PROXY_URL.Text != string.Empty)
              {
                this.GatewayRadioButton.Checked = false;
                this.ProxyRadioButton.Checked = true;
              }
              else
              {
                this.GatewayRadioButton.Checked = true;
                this.ProxyRadioButton.Checked = false;
              }

              common_RadioButton_CheckedChanged(null, null);
            }
          }

          this.PORT_COUNT.Minimum = 1;
        }

        // The wait cursor set here for the auto wizard is cleared by the first gateway list timer
        // tick.
        if (Program.auto_wizard_form != null)
        {
          Application.UseWaitCursor = true;
        }
      }
      catch (System.Exception ex)
      {
        TalriVia.FaxExceptionDialog.ShowDialog(ex);
      }
    }

    public override void control_leave(object sender, EventArgs e)
    {
      Debugger.Log(0, "", this.Name + ": Leave\n");

      try
      {
        if (SFH != null)
        {
          XmlNode ifax_config = SFH.GetDriverNode(FaxHardwareTypes.IP_FAX);

          if (ifax_config != null)
          {
            // Before saving, basic mode takes the gateway from the selected dropdown device, proxy
            // mode clears the gateway, and direct mode clears the proxy URL, so only the chosen
            // route's address is stored.
            if (this.BasicPanel.Visible)
            {
              VOIPFAX_DEVICE vd = (VOIPFAX_DEVICE)this.BasicGatewayComboBox.SelectedItem;
              this.GATEWAY_URL.Text = (vd != null) ? vd.IPAddress : string.Empty;
            }
            else if (this.ProxyRadioButton.Checked)
            {
              this.GATEWAY_URL.Text = string.Empty;

              // If there is a proxy user name and no phone number yet
              if ((this.PROXY_USER.Text.Length > 0) && (SFH.GetRegistryStrValue(ifax_config, "phone_number").Length == 0))
              {
                // Use the proxy username
                SFH.SetRegistryStrValue(ifax_config, "phone_number", this.PROXY_USER.Text);
              }
            }
            else
              this.PROXY_URL.Text = string.Empty;

            // All eight SIP values are written on every leave, whichever mode is active.
            SFH.SetRegistryStrValue(ifax_config, "sip_remote_ip_address", this.GATEWAY_URL.Text);
            SFH.SetRegistryStrValue(ifax_config, "sip_proxy", this.PROXY_URL.Text);
            SFH.SetRegistryStrValue(ifax_config, "sip_proxy_user_name", this.PROXY_USER.Text);
            SFH.SetRegistryStrValue(ifax_config, "sip_proxy_password", this.PROXY_PASSWORD.Text);
            SFH.SetRegistryStrValue(ifax_config, "sip_registrar", this.REGISTRAR_URL.Text);
            SFH.SetRegistryStrValue(ifax_config, "sip_registrar_user_name", this.REGISTRAR_USER.Text);
            SFH.SetRegistryStrValue(ifax_config, "sip_registrar_password", this.REGISTRAR_PASSWORD.Text);
            SFH.SetRegistryStrValue(ifax_config, "sip_registrar_aor", this.REGISTRAR_AOR.Text);
          }

          // Port count must be last, so all regkeys can be written
          if (SFH.DriversConfig.ps_xml != null)
          {
            SFH.DriversConfig.ps_xml.set_port_count(SFH.DriversConfig, (int)this.PORT_COUNT.Value);
          }
        }
      }
      catch (System.Exception ex)
      {
        TalriVia.FaxExceptionDialog.ShowDialog(ex);
      }
    }

    private void PORT_COUNT_ValueChanged(object sender, EventArgs e)
    {
      try
      {
        XmlNode ifax_config = SFH.GetDriverNode(FaxHardwareTypes.IP_FAX);

        if (ifax_config != null)
        {
          XmlNode settings_node;
          if (Program.setup_mode != SETUP_MODE.PortServer)
            settings_node = SFH.GetDriverNode("IcanFax");
          else
            settings_node = null;

          int old_port_count;

          // The saved count from the XML, not the control's previous value, decides whether ports
          // are added or removed.
          old_port_count = SFH.GetPortCount(ifax_config);

          if (old_port_count < this.PORT_COUNT.Value)
          {
            // AddFaxPort is called for every index up to the new count, not just the new ones;
            // index 0 gives the name IPF_PORT_0001.
            for (int new_port_index = 0; new_port_index < this.PORT_COUNT.Value; new_port_index++)
            {
              SFH.AddFaxPort(ifax_config, settings_node,
                FaxHardwareTypes.IP_FAX.ToString(),
                String.Format("IPF_PORT_{0:0000}", new_port_index + 1));
            }
          }
          else if (old_port_count > this.PORT_COUNT.Value)
          {
            // Shrinking asks first. Example: going from 5 to 3 asks to remove 2 ports. Answering
            // No puts the old value back, which raises this handler again with equal counts, so
            // nothing else happens.
            if (MessageBox.Show("Are you sure you want to remove " +
              ((decimal)old_port_count - this.PORT_COUNT.Value) +
              " port(s) ?", "Remove Ports",
              MessageBoxButtons.YesNo, MessageBoxIcon.Hand) == DialogResult.Yes)
            {
              List<XmlNode> delete_list = new List<XmlNode>();

              foreach (XmlNode port_xml_node in SFH.GetPortList(ifax_config))
              {
                delete_list.Add(port_xml_node);
              }

              // Ports are deleted from the end of the order returned by GetPortList until the list
              // length matches the new count.
              while (delete_list.Count > PORT_COUNT.Value)
              {
                int index = delete_list.Count - 1;

                SFH.DelFaxPort(ifax_config, settings_node, FaxHardwareTypes.IP_FAX.ToString(), SFH.GetPortName(delete_list[index]));
                delete_list.RemoveAt(index);
              }
            }
            else
            {
              PORT_COUNT.Value = old_port_count;
            }
          }
        }
      }
      catch (System.Exception ex)
      {
        TalriVia.FaxExceptionDialog.ShowDialog(ex);
      }
    }

    public override bool is_page_ok_to_leave()
    {
      bool ok_to_leave = false;

      // Checks run in order: a nonzero port count, then a non-blank proxy in proxy mode, and
      // otherwise a usable gateway.
      if (this.PORT_COUNT.Value == 0)
      {
        MessageBox.Show(this,
          "Port Count must be greater than zero",
          "Setup",
          MessageBoxButtons.OK, MessageBoxIcon.Hand);
        this.PORT_COUNT.Focus();
      }
      else if (this.ProxyRadioButton.Checked)
      {
        if (this.PROXY_URL.Text.Trim() != string.Empty)
          ok_to_leave = true;
        else
        {
          MessageBox.Show(this,
            "Invalid proxy host name or IP address",
            "Setup",
            MessageBoxButtons.OK, MessageBoxIcon.Hand);
          this.PROXY_URL.Focus();
        }
      }
      else
      {
        // In basic mode the selected device's address is copied first, so the checks below see it.
        if (this.BasicPanel.Visible)
        {
          VOIPFAX_DEVICE vd = (VOIPFAX_DEVICE)this.BasicGatewayComboBox.SelectedItem;
          this.GATEWAY_URL.Text = (vd != null) ? vd.IPAddress : string.Empty;
        }

        string sip_host_name_or_ip_address = this.GATEWAY_URL.Text.Trim();

        // A local host is accepted without a test and a blank entry is rejected; any other entry
        // is tested unless it matches last_gateway_url exactly.
        switch (sip_host_name_or_ip_address.ToLower())
        {
          case "localhost":
          case "127.0.0.1":
            ok_to_leave = true;
            break;

          case "":
            MessageBox.Show(this,
              "Invalid gateway host name or IP address",
              "Setup",
              MessageBoxButtons.OK, MessageBoxIcon.Hand);
            this.GATEWAY_URL.Focus();
            break;

          default:
            // Check to see if we have tested/modified this host name or ip address
            if (sip_host_name_or_ip_address == last_gateway_url)
              ok_to_leave = true;
            else
            {
              // The panel is disabled and pending messages processed so the screen updates before
              // the test, which can block for up to 30 seconds.
              this.GatewayPanel.Enabled = false;
              Application.DoEvents();
              string resolved_sip_host_ip_address;
              if (test_sip_host(this, FB_PATH.fb_utils_dir_name, sip_host_name_or_ip_address, out resolved_sip_host_ip_address))
              {
                // Update the resolved hostname to avoid another test
                if (resolved_sip_host_ip_address != string.Empty)
                  this.GATEWAY_URL.Text = this.last_gateway_url = resolved_sip_host_ip_address;

                ok_to_leave = true;
              }
              else
              {
                // Recording the failed text means that leaving again with the same text, when it
                // has no surrounding spaces, is accepted without a new test.
                this.last_gateway_url = this.GATEWAY_URL.Text;
                this.GATEWAY_URL.Focus();
              }
              this.GatewayPanel.Enabled = true;
            }
            break;
        }
      }

      return ok_to_leave;
    }

    public bool IsWizardNextValid()
    {
      // The flag holds only while validation runs, so control_enter returns early if Enter fires
      // during it.
      testing_page_ok_on_exit = true;
      bool ok_to_exit = this.is_page_ok_to_leave();
      testing_page_ok_on_exit = false;
      return ok_to_exit;
    }

    private void BUTTON_BROWSE_Click(object sender, EventArgs e)
    {
      // The button stays disabled while browsing, so it cannot be clicked again until the dialog
      // closes or start_voipfax_browse returns false.
      this.BUTTON_BROWSE.Enabled = false;

      if (Program.start_voipfax_browse(this))
      {
        BrowseT38Gateway btg = new BrowseT38Gateway();
        if (btg.ShowDialog(this) == DialogResult.OK)
        {
          this.GATEWAY_URL.Text = btg.selected_ip_address;
        }
      }

      this.BUTTON_BROWSE.Enabled = true;
    }

    string last_gateway_url;
    bool testing_page_ok_on_exit;

    /// <summary>
    /// Returns true when SIPTester.exe is missing, when it does not finish within 30 seconds, when
    /// it reports success, or when the user chooses to go on after an error.
    /// resolved_sip_host_ip_address is empty unless the tool reports an address that is used.
    /// </summary>
    private bool test_sip_host(IWin32Window owner, string program_path, string sip_host_ptr, out string resolved_sip_host_ip_address)
    {
      bool ok_to_use_host = true;
      resolved_sip_host_ip_address = "";

      string SIPTesterName;

      SIPTesterName =
        System.IO.Path.Combine(program_path, "SIPTester.exe");

      if (File.Exists(SIPTesterName))
      {
        string temp_file_path = Path.GetTempFileName();
        // keep the host inside its own quoted argument
        string quoted_sip_host = (sip_host_ptr ?? string.Empty).Replace("\"", string.Empty);
        // The last argument is the temp file where the tool writes its results; every other
        // argument is wrapped in double quotes.
        ProcessStartInfo si = new ProcessStartInfo(SIPTesterName,
          "xml=0 \"SIPHost=" + quoted_sip_host + "\" \"LogPath=" + Program.get_debug_dir() + "\" \"" + temp_file_path + "\"");
        Process process = Process.Start(si);
        // added timeout to wait for Process to end
        if (process.WaitForExit(30 * 1000))
        {
          string results;

          using (StreamReader r = new StreamReader(temp_file_path))
          {
            results = r.ReadToEnd();

            r.Close();
          }

          string error_msg = "";
          string resolved_sip_host = "";

          int end_of_line;
          // Results are read as "key:value" lines, each ending in "[EoL]" plus CRLF. Example:
          // "Status:Busy" gives key Status and value Busy, which becomes the error. An empty line
          // at the front, or text without the end marker, stops parsing.
          while ((end_of_line = results.IndexOf("[EoL]\r\n")) > 0)
          {
            string _line = results.Substring(0, end_of_line);
            results = results.Substring(end_of_line + "[EoL]\r\n".Length);
            int end_of_token = _line.IndexOf(':');
            if (end_of_token > 0)
            {
              string _key = _line.Substring(0, end_of_token);
              string _value = _line.Substring(end_of_token + 1);
              if (string.Compare(_key, "Status", true) == 0)
              {
                if (string.Compare(_value, "OK", true) != 0)
                  error_msg = _value;
              }
              else if (string.Compare(_key, "SIPStatus", true) == 0)
              {
                if (string.Compare(_value, "OK", true) != 0)
                {
                  // A SIPStatus failure is kept only when Status did not already report one, so
                  // the Status message takes precedence.
                  if (error_msg == string.Empty)
                    error_msg = _value;
                }
              }
              else if (string.Compare(_key, "SIPIPAddress", true) == 0)
              {
                resolved_sip_host = _value;
              }
            }
          }

          if (error_msg == string.Empty)
          {
            if (resolved_sip_host != string.Empty)
              resolved_sip_host_ip_address = resolved_sip_host;
          }
          else
          {
            string message = "Setup was unable to connect to the SIP host:\r\n\r\n" +
              error_msg + "\r\n\r\nWould you like to continue anyhow?";

            // Continuing anyway still passes back any resolved address, so it replaces the typed
            // host.
            if (MessageBox.Show(owner, message,
              "SIP Test", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
            {
              if (resolved_sip_host != string.Empty)
                resolved_sip_host_ip_address = resolved_sip_host;
              ok_to_use_host = true;
            }
            else
              ok_to_use_host = false;
          }
        }

        // The temp file is deleted whether or not the tool finished in time.
        File.Delete(temp_file_path);
      }

      return ok_to_use_host;
    }

    private void ShowAdvancedLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
      // The selected basic device is carried into the advanced gateway field before the full
      // wizard is restored.
      VOIPFAX_DEVICE vd = (VOIPFAX_DEVICE)this.BasicGatewayComboBox.SelectedItem;
      if (vd != null)
      {
        this.GATEWAY_URL.Text = vd.IPAddress;
      }

      Program.auto_wizard_form.restore_full_wizard();

      this.show_advanced_mode();
    }

    private void UpdateBasicGatewayListTimer_Tick(object sender, EventArgs e)
    {
      // Clears the wait cursor that control_enter sets for the auto wizard.
      Application.UseWaitCursor = false;

      if (Program.browse_voipfax == null)
        return;

      new_vd_list.Clear();

      foreach (VOIPFAX_DEVICE browsed_vd in Program.browse_voipfax.get_detected_devices())
      {
        bool vd_is_in_box = false;
        // Devices are matched by IPAddress alone, so a device already listed is never added twice.
        foreach (VOIPFAX_DEVICE vd in this.BasicGatewayComboBox.Items)
        {
          if (vd.IPAddress == browsed_vd.IPAddress)
          {
            vd_is_in_box = true;
            break;
          }
        }

        if (!vd_is_in_box)
        {
          new_vd_list.Add(browsed_vd);
        }
      }

      foreach (VOIPFAX_DEVICE vd in new_vd_list)
      {
        int index = this.BasicGatewayComboBox.Items.Add(vd);
        // Only an item that lands at index 0, the first one added to an empty box, gets selected
        // automatically.
        if (index == 0)
          this.BasicGatewayComboBox.SelectedIndex = 0;
      }
    }

    private void common_RadioButton_CheckedChanged(object sender, EventArgs e)
    {
      // The two panels are enabled in turn: exactly one of gateway or proxy entry is editable.
      GatewayPanel.Enabled = !ProxyRadioButton.Checked;
      ProxyPanel.Enabled = ProxyRadioButton.Checked;
    }

    private void SameLogonAsProxyCheckBox_CheckedChanged(object sender, EventArgs e)
    {
      // Hides the registrar URL, user and password when they mirror the proxy; the AoR field stays
      // visible.
      this.RegistrarTopPanel.Visible = !SameLogonAsProxyCheckBox.Checked; ;
    }

    private void common_proxy_TextChanged(object sender, EventArgs e)
    {
      // Update Register values if they are the same
      if (this.SameLogonAsProxyCheckBox.Checked)
      {
        // The AoR is not mirrored and keeps its own value.
        this.REGISTRAR_URL.Text = this.PROXY_URL.Text;
        this.REGISTRAR_USER.Text = this.PROXY_USER.Text;
        this.REGISTRAR_PASSWORD.Text = this.PROXY_PASSWORD.Text;
      }
    }
  }
}
