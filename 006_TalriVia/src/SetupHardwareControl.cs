/*
 * A setup-wizard page where the user picks which fax device types to configure, with each choice
 * written into the SetupFaxHardware object passed in through Tag. On entry with a new object, the
 * page sets which boxes show from the setup mode and licensed port counts, ticks the boxes for
 * drivers already installed, and disables types that already have ports. Ticking or clearing a box
 * adds or deletes that driver's config. Mainpine and Brooktrout first run a detection dialog and
 * add one fax port per device found. The two IP fax options clear each other, and
 * IsWizardNextValid needs at least one box ticked.
 */
#region Using Directives

using System;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using static TalriVia.DRIVERS_CONFIG;

using TalriVia;

#endregion

namespace TalriVia
{
  public partial class SetupHardwareControl : SETUP_USER_CONTROL
  {
    /// <summary>
    /// Assigned from Tag in control_enter; every checkbox handler reads it.
    /// </summary>
    private SetupFaxHardware SFH;
    /// <summary>
    /// True only while CheckHardware sets the boxes from the installed drivers, so the handlers can
    /// tell that sync apart from a user click.
    /// </summary>
    private bool ignoreCheckChanges;

    #region SetupHardwareControl()

    public SetupHardwareControl()
    {
      InitializeComponent();
    }

    #endregion

    #region control_enter()

    public override void control_enter(object sender, EventArgs e)
    {
      System.Diagnostics.Debugger.Log(0, "", Name + ": Enter\n");

      try
      {
        // This compares references, so the page reloads only when a different object is attached.
        // Re-entering with the same object keeps the user's current ticks.
        if ((SetupFaxHardware) Tag != SFH)
        {
          SFH = (SetupFaxHardware) Tag;

          // EnableHardware runs last, so the Enabled value it sets for DETECT_T38 replaces the one
          // set in DisplayHardware.
          DisplayHardware();
          CheckHardware();
          EnableHardware();
          
        }
      }
      catch (Exception ex)
      {
        FaxExceptionDialog.ShowDialog(ex);
      }
    }
    #endregion

    #region DisplayHardware()

    private void DisplayHardware()
    {
      // Bit test: the DotFax option is hidden whenever the LocalSDK flag is set in setup_mode.
      DETECT_DOTFAX_NET_SERVER.Visible = (Program.setup_mode & SETUP_MODE.LocalSDK) == 0;
      DETECT_T38.Enabled = SFH.LicensedIPFaxPortCount > 0;
      // Chained assignment: all five controls share one result, so a licensed hardware port count
      // of 0 hides every one of them.
      DETECT_MAINPINE.Visible = DETECT_EICON.Visible = DETECT_BROOKTROUT.Visible =
        LABEL_UNCERTIFIED.Visible = DETECT_SERIAL.Visible = SFH.LicensedHardwarePortCount > 0;
    }

    #endregion	

    #region CheckHardware()

    private void CheckHardware()
    {
      // Setting Checked raises CheckedChanged only when the value actually changes. The finally
      // block clears the flag even if IsDriverInstalled throws.
      ignoreCheckChanges = true;
      try
      {
        DETECT_T38.Checked = SFH.IsDriverInstalled(FaxHardwareTypes.IP_FAX);
        DETECT_MAINPINE.Checked = SFH.IsDriverInstalled(FaxHardwareTypes.Mainpine);
        DETECT_EICON.Checked = SFH.IsDriverInstalled(FaxHardwareTypes.Eicon);
        DETECT_BROOKTROUT.Checked = SFH.IsDriverInstalled(FaxHardwareTypes.Brooktrout);
        DETECT_SERIAL.Checked = SFH.IsDriverInstalled(FaxHardwareTypes.Serial);
      }
      finally
      {
        ignoreCheckChanges = false;
      }
    }

    #endregion		

    #region EnableHardware()

    private void EnableHardware()
    {
      // IP FAX
      DETECT_T38.Enabled = GetEnableHardware(FaxHardwareTypes.IP_FAX);
      // Mainpine
      DETECT_MAINPINE.Enabled = GetEnableHardware(FaxHardwareTypes.Mainpine);
      // Eicon
      DETECT_EICON.Enabled = GetEnableHardware(FaxHardwareTypes.Eicon);
      // Brooktrout
      DETECT_BROOKTROUT.Enabled = GetEnableHardware(FaxHardwareTypes.Brooktrout);
      // Serial
      DETECT_SERIAL.Enabled = GetEnableHardware(FaxHardwareTypes.Serial);
    }
    #endregion	
	
		#region GetEnableHardware()
		
		/// <summary>
		/// The result is the inverse of having ports. A type with, say, 2 ports configured returns
		/// false and its box is disabled; with 0 ports it stays enabled.
		/// </summary>
		private bool GetEnableHardware(FaxHardwareTypes driverType)
	  {
	    int PortCount = SFH.GetPortCount(driverType);
      if (PortCount > 0)
      {
        return false;
      }
      return true;
		}
    #endregion		
    #region control_leave()

    public override void control_leave(object sender, EventArgs e)
    {
      System.Diagnostics.Debugger.Log(0, "", Name + ": Leave\n");
      // Do nothing at this time
    }

    #endregion

    #region HardwareCheckChanged() - targeted for use w/o detection

    /// <summary>
    /// Ticking a box always adds the config, even during the CheckHardware sync. Only the delete is
    /// skipped while ignoreCheckChanges is set. Errors are shown in a dialog and not rethrown.
    /// </summary>
    private void HardwareCheckChanged(FaxHardwareTypes driverType, bool isChecked)
    {
      try
      {
        if (isChecked)
        {
          SFH.AddDriverConfig(driverType);          
        }
        else if (!ignoreCheckChanges)
        {
          SFH.DeleteDriverConfig(driverType);        
        }
      }
      catch (Exception ex)
      {
        FaxExceptionDialog.ShowDialog(ex);
      }
    }

    #endregion

    #region DETECT_T38_CheckedChanged()

    private void DETECT_T38_CheckedChanged(object sender, EventArgs e)
    {
      HardwareCheckChanged(FaxHardwareTypes.IP_FAX, DETECT_T38.Checked);

      // The PS load list follows the box in both directions. Clearing the DotFax box below raises
      // that box's handler.
      if (DETECT_T38.Checked)
      {
        SFH.AddToPSLoad(FaxHardwareTypes.IP_FAX);
      }
      else
      {
        SFH.RemoveFromPSLoad(FaxHardwareTypes.IP_FAX);
      }
      if (DETECT_T38.Checked && DETECT_DOTFAX_NET_SERVER.Checked)
      {
        DETECT_DOTFAX_NET_SERVER.Checked = false;
      }
      if (ignoreCheckChanges == false)
      {
        SFH.set_next_enabled(true);
      }
    }

    #endregion

    #region DETECT_MAINPINE_CheckedChanged()

    private void DETECT_MAINPINE_CheckedChanged(object sender, EventArgs e)
    {
      DetectHardware[] HardwareFound = null;
      try
      {
        // Returning here keeps the CheckHardware sync from opening a scan dialog.
        if (ignoreCheckChanges) return;
        
        if (DETECT_MAINPINE.Checked)
        {
          HardwareFound = ScanForHardware(FaxHardwareTypes.Mainpine);
          // Each device found becomes a "Class1" port under the Mainpine driver node, linked to
          // the IcanFax node. If nothing is found, the box is unticked, which re-enters this
          // handler with Checked false and deletes the Mainpine config.
          if (HardwareFound.Length > 0)
          {
            SFH.AddDriverConfig(FaxHardwareTypes.Mainpine);
            XmlNode DriverNode = SFH.GetDriverNode(FaxHardwareTypes.Mainpine);
            XmlNode FaxDriverNode = SFH.GetDriverNode("IcanFax");
            foreach (DetectHardware Hardware in HardwareFound)
            {
              SFH.AddFaxPort(DriverNode, FaxDriverNode, "Class1", Hardware.DeviceName, Hardware.DeviceInfo);
            }
          }
          else
          {
            // Uncheck the option
            DETECT_MAINPINE.Checked = false;
          }
        }
        else
        {
          SFH.DeleteDriverConfig(FaxHardwareTypes.Mainpine);
        }
      }
      catch (Exception ex)
      {
        FaxExceptionDialog.ShowDialog(ex);
      }
    }

    #endregion

    #region DETECT_EICON_CheckedChanged()

    private void DETECT_EICON_CheckedChanged(object sender, EventArgs e)
    {
      HardwareCheckChanged(FaxHardwareTypes.Eicon, DETECT_EICON.Checked);
    }

    #endregion

    #region DETECT_BROOKTROUT_CheckedChanged()

    private void DETECT_BROOKTROUT_CheckedChanged(object sender, EventArgs e)
    {
      DetectHardware[] HardwareFound = null;
      try
      {
        if (ignoreCheckChanges) return;

        if (DETECT_BROOKTROUT.Checked)
        {
          HardwareFound = ScanForHardware(FaxHardwareTypes.Brooktrout);
          // Same flow as Mainpine, but ports use "BOS_MAN". A null result is treated like an empty
          // scan.
          if (HardwareFound != null && HardwareFound.Length > 0)
          {
            SFH.AddDriverConfig(FaxHardwareTypes.Brooktrout);
            XmlNode DriverNode = SFH.GetDriverNode(FaxHardwareTypes.Brooktrout);
            XmlNode FaxDriverNode = SFH.GetDriverNode("IcanFax");
            foreach (DetectHardware Hardware in HardwareFound)
            {
              SFH.AddFaxPort(DriverNode, FaxDriverNode, "BOS_MAN", Hardware.DeviceName, Hardware.DeviceInfo);
            }
          }
          else
          {
            // Uncheck the option
            DETECT_BROOKTROUT.Checked = false;
          }
        }
        else
        {
          SFH.DeleteDriverConfig(FaxHardwareTypes.Brooktrout);
        }
      }
      catch (Exception ex)
      {
        FaxExceptionDialog.ShowDialog(ex);
      }
    }

    #endregion

    #region DETECT_SERIAL_CheckedChanged()

    private void DETECT_SERIAL_CheckedChanged(object sender, EventArgs e)
    {
      HardwareCheckChanged(FaxHardwareTypes.Serial, DETECT_SERIAL.Checked);
    }

    #endregion

    #region ScanForHardware()

    private DetectHardware[] ScanForHardware(FaxHardwareTypes driverType)
    {
      DetectFaxHardware SCAN = null;
      // Only Brooktrout gets its own scan type. Mainpine, Serial and any other value scan as
      // Serial.
      switch (driverType)
      {
        case FaxHardwareTypes.Brooktrout:
          SCAN = new DetectFaxHardware(DetectHardware.HardwareTypes.Brooktrout);
          break;
        case FaxHardwareTypes.Mainpine:
        case FaxHardwareTypes.Serial:
        default:
          SCAN = new DetectFaxHardware(DetectHardware.HardwareTypes.Serial);
          break;
      }

      // The dialog is modal, so the log is saved and HardwareFound is read only after the scan
      // window closes. The log goes to the startup folder under the enum name, for example
      // "Scan-Brooktrout.log".
      SCAN.ShowDialog();
      SCAN.ScanDetails.Save(Path.Combine(Application.StartupPath, "Scan-" + driverType + ".log"));

      return SCAN.HardwareFound;
    }

    #endregion

    #region IsWizardNextValid()

    public bool IsWizardNextValid()
    {
      bool IsValid = false;

      // Hidden or disabled boxes still count if they are ticked.
      if (DETECT_T38.Checked ||
          DETECT_MAINPINE.Checked ||
          DETECT_EICON.Checked ||
          DETECT_BROOKTROUT.Checked ||
          DETECT_SERIAL.Checked ||
          DETECT_DOTFAX_NET_SERVER.Checked
         )
      {
        IsValid = true;
      }
      else
      {
        MessageBox.Show("At least one hardware platform must be selected", "Setup",
                         MessageBoxButtons.OK, MessageBoxIcon.Hand);
      }

      return IsValid;
    }

    #endregion

    private void DETECT_DOTFAX_NET_SERVER_CheckedChanged(object sender, EventArgs e)
    {
      // If ps_xml is null, the config is left unchanged and only the Next button may be enabled.
      PORT_SERVER_XML _ps = SFH.DriversConfig.ps_xml;
      if (_ps != null)
      {
        HardwareCheckChanged(FaxHardwareTypes.DotFaxNetServer, DETECT_DOTFAX_NET_SERVER.Checked);
        // The use_porta_fax flag mirrors the box. Ticking it clears DETECT_T38, whose handler also
        // removes IP_FAX from the PS load. Each option clears the other only when it is ticked
        // itself, so this chain of events stops after one step.
        _ps.ps.DotFaxServerConfig.use_porta_fax = DETECT_DOTFAX_NET_SERVER.Checked;
        if (DETECT_DOTFAX_NET_SERVER.Checked)
        {
          DETECT_T38.Checked = false;
          SFH.RemoveFromPSLoad(FaxHardwareTypes.IP_FAX);
        }
      }
      if (ignoreCheckChanges == false)
      {
        SFH.set_next_enabled(true);
      }
    }
  }
}
