/*
 * A setup page that loads driver-wide fax defaults (CSID, dial prefix, same-number dialing, pause,
 * retry count and retry mode) from the "IcanFax" driver node of the SetupFaxHardware object placed
 * in Tag, and writes them back when focus leaves the page. control_enter fills the fields only
 * when Tag holds a different object than the one cached in SFH, and control_leave saves only after
 * SFH has been set. is_page_ok_to_leave refuses to leave while the CSID is empty, and in wizard
 * mode entering the page moves on or stops depending on the same test.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using TalriVia;

using System.Xml;

namespace TalriVia
{
public class SetupDefaultsControl : SETUP_USER_CONTROL
{
    /// <summary>
    /// The setup object last read from Tag; null until the first enter, and control_leave saves
    /// nothing while it is null.
    /// </summary>
    private SetupFaxHardware    SFH;
    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.GroupBox GROUPBOX_IDENTIFICATION;
    private System.Windows.Forms.Label LABEL_DEFAULT_CSID;
    private System.Windows.Forms.Label CSID_NOTE;
    private System.Windows.Forms.GroupBox GROUPBOX_DIALING_OPTIONS;
    private System.Windows.Forms.Label LABEL_DIAL_PREFIX1;
    private System.Windows.Forms.CheckBox ALLOW_DIALING_SAME;
    private System.Windows.Forms.NumericUpDown PAUSE;
    private System.Windows.Forms.Label LABEL_PAUSE1;
    private System.Windows.Forms.Label LABEL_DIAL_PREFIX2;
    private System.Windows.Forms.Label LABEL_PAUSE2;
    private System.Windows.Forms.TextBox DIAL_PREFIX;
    private System.Windows.Forms.GroupBox GROUPBOX_RETRY_OPTIONS;
    private System.Windows.Forms.Label LABEL_RETRY1;
    private System.Windows.Forms.Label LABEL_RETRY2;
    private System.Windows.Forms.CheckBox INTELLIGENT_RETRY;
    private System.Windows.Forms.NumericUpDown RETRIES;
    private System.Windows.Forms.Label LABEL_DEFAULTS_DESC;
    private System.Windows.Forms.TextBox DEFAULT_CSID;
    private System.Windows.Forms.Button MoreSettingsButton;
    #region Constructors
    public SetupDefaultsControl()
    {
        // This call is required by the Windows.Forms Designer.
        InitializeComponent();
    }
    #endregion

/////////////////////////////////////////////////////////////////////
    public override void control_enter( object sender, System.EventArgs e )
    {
        System.Diagnostics.Debugger.Log(0,
                            "", Name + ": Enter\n");
        try
        {
            // The fields are refilled only when Tag holds a new object, so leaving and re-entering
            // with the same Tag keeps what the user typed. If Tag is not a SetupFaxHardware, the
            // cast throws and the exception dialog shows it.
            if ((SetupFaxHardware)Tag != SFH)
            {
                SFH = (SetupFaxHardware)Tag;
                XmlNode IcanFax = SFH.GetDriverNode("IcanFax");

                // Set the values to the current setup.
                DEFAULT_CSID.Text = SFH.GetRegistryStrValue(IcanFax, "csid");               
                DIAL_PREFIX.Text = SFH.GetRegistryStrValue(IcanFax, "dial_prefix");
                ALLOW_DIALING_SAME.Checked = SFH.GetRegistryBoolValue(IcanFax, "allow_dialing_same_number");
                // PAUSE and RETRIES keep the NumericUpDown default range of 0 to 100, so a stored
                // value outside it throws here and stops the loading of the fields that follow.
                // The 3 passed for retries matches the designer's initial RETRIES value.
                PAUSE.Value = SFH.GetRegistryIntValue(IcanFax, "pause_before_send", 0);
                RETRIES.Value = SFH.GetRegistryIntValue(IcanFax, "failed_send_retry_attempts", 3);
                INTELLIGENT_RETRY.Checked = !SFH.GetRegistryBoolValue(IcanFax, "send_all_pages_on_retry");

                // Only show the "More Settings" button if IPFS is installed.
                MoreSettingsButton.Visible = (SFH.GetDriverNode(FaxHardwareTypes.IP_FAX) != null);
            }

            // Wizard mode support
            if (Program.auto_wizard_form != null)
            {
                // If there is no CSID, stop in wizard mode, else continue.
                if (DEFAULT_CSID.Text != String.Empty)
                    Program.auto_wizard_form.autowiz_action(SetupWizard.AUTOWIZ_ACTION.Next);
                else
                    Program.auto_wizard_form.autowiz_action(SetupWizard.AUTOWIZ_ACTION.Stop);
            }
        }
        catch ( Exception err )
        {
            FaxExceptionDialog.ShowDialog( err );
        }
    }
/////////////////////////////////////////////////////////////////////
    public override void control_leave( object sender, System.EventArgs e )
    {
        System.Diagnostics.Debugger.Log(0,
                        "", Name + ": Leave\n");

        try
        {
            if (SFH != null)
            {
                XmlNode IcanFax = SFH.GetDriverNode("IcanFax");

                SFH.SetRegistryStrValue(IcanFax, "csid", DEFAULT_CSID.Text);             
                SFH.SetRegistryStrValue(IcanFax, "dial_prefix", DIAL_PREFIX.Text);
                // Booleans and decimals are stored as text through ToString, for example "True" or
                // "3".
                SFH.SetRegistryStrValue(IcanFax, "allow_dialing_same_number",ALLOW_DIALING_SAME.Checked.ToString());
                SFH.SetRegistryStrValue(IcanFax, "pause_before_send", PAUSE.Value.ToString());
                SFH.SetRegistryStrValue(IcanFax, "failed_send_retry_attempts", RETRIES.Value.ToString());
                SFH.SetRegistryStrValue(IcanFax, "send_all_pages_on_retry", (!INTELLIGENT_RETRY.Checked).ToString());

                // Set these for all ports.
                XmlNodeList port_list = SFH.GetDriverList();
                // Only the CSID and dial prefix are copied to each port; the other settings stay
                // on the IcanFax node alone.
                foreach (XmlNode port in port_list)
                {
                    SFH.SetRegistryStrValue(port, "csid", DEFAULT_CSID.Text);
                    SFH.SetRegistryStrValue(port, "dial_prefix", DIAL_PREFIX.Text);
                }
            }
        }
        catch ( Exception err )
        {
            FaxExceptionDialog.ShowDialog( err );
        }
    }
/////////////////////////////////////////////////////////////////////
    public override bool is_page_ok_to_leave()
    {
        // Only an exactly empty CSID fails; a CSID of spaces passes. On failure the user is warned
        // and focus returns to the CSID box so it can be filled in.
        bool is_ok = false;
        if (DEFAULT_CSID.Text != string.Empty)
            is_ok = true;
        else
        {
            MessageBox.Show( "CSID can not be blank", "Setup", MessageBoxButtons.OK, MessageBoxIcon.Hand );
            DEFAULT_CSID.Focus();
        }
        return is_ok;
    }
/////////////////////////////////////////////////////////////////////
    public bool IsWizardNextValid()
    {
        // Runs the same check, so a failed Next also shows the message box and moves focus.
        return is_page_ok_to_leave();
    }
/////////////////////////////////////////////////////////////////////
    private void MoreSettingsButton_Click(object sender, System.EventArgs e)
    {
        // The dialog receives the current SFH, which is still null if the page has never been
        // entered; the using block disposes the dialog after the modal call returns.
        using (MoreFaxSettingsDialog MoreSettings = new MoreFaxSettingsDialog(SFH))
        {
            MoreSettings.ShowDialog(this);
        }
    }
#region Windows Form Designer generated code

/////////////////////////////////////////////////////////////////////
    protected override void Dispose( bool disposing )
    {
        // components holds designer-created parts and is disposed only on an explicit Dispose, not
        // from a finalizer.
        if( disposing && (components != null) )
            components.Dispose();

        base.Dispose( disposing );
    }
/////////////////////////////////////////////////////////////////////
    private void InitializeComponent()
    {
        this.GROUPBOX_IDENTIFICATION = new System.Windows.Forms.GroupBox();
        this.DEFAULT_CSID = new System.Windows.Forms.TextBox();
        this.LABEL_DEFAULT_CSID = new System.Windows.Forms.Label();
        this.CSID_NOTE = new System.Windows.Forms.Label();
        this.GROUPBOX_DIALING_OPTIONS = new System.Windows.Forms.GroupBox();
        this.LABEL_DIAL_PREFIX1 = new System.Windows.Forms.Label();
        this.ALLOW_DIALING_SAME = new System.Windows.Forms.CheckBox();
        this.PAUSE = new System.Windows.Forms.NumericUpDown();
        this.LABEL_PAUSE1 = new System.Windows.Forms.Label();
        this.LABEL_DIAL_PREFIX2 = new System.Windows.Forms.Label();
        this.LABEL_PAUSE2 = new System.Windows.Forms.Label();
        this.DIAL_PREFIX = new System.Windows.Forms.TextBox();
        this.GROUPBOX_RETRY_OPTIONS = new System.Windows.Forms.GroupBox();
        this.LABEL_RETRY1 = new System.Windows.Forms.Label();
        this.LABEL_RETRY2 = new System.Windows.Forms.Label();
        this.INTELLIGENT_RETRY = new System.Windows.Forms.CheckBox();
        this.RETRIES = new System.Windows.Forms.NumericUpDown();
        this.LABEL_DEFAULTS_DESC = new System.Windows.Forms.Label();
        this.MoreSettingsButton = new System.Windows.Forms.Button();
        this.GROUPBOX_IDENTIFICATION.SuspendLayout();
        this.GROUPBOX_DIALING_OPTIONS.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)(this.PAUSE)).BeginInit();
        this.GROUPBOX_RETRY_OPTIONS.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)(this.RETRIES)).BeginInit();
        this.SuspendLayout();
        // 
        // GROUPBOX_IDENTIFICATION
        // 
        this.GROUPBOX_IDENTIFICATION.Controls.Add(this.DEFAULT_CSID);
        this.GROUPBOX_IDENTIFICATION.Controls.Add(this.LABEL_DEFAULT_CSID);
        this.GROUPBOX_IDENTIFICATION.Controls.Add(this.CSID_NOTE);
        this.GROUPBOX_IDENTIFICATION.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.GROUPBOX_IDENTIFICATION.Location = new System.Drawing.Point(60, 44);
        this.GROUPBOX_IDENTIFICATION.Name = "GROUPBOX_IDENTIFICATION";
        this.GROUPBOX_IDENTIFICATION.Size = new System.Drawing.Size(477, 104);
        this.GROUPBOX_IDENTIFICATION.TabIndex = 1;
        this.GROUPBOX_IDENTIFICATION.TabStop = false;
        this.GROUPBOX_IDENTIFICATION.Text = "Identification";
        // 
        // DEFAULT_CSID
        // 
        this.DEFAULT_CSID.Location = new System.Drawing.Point(98, 28);
        this.DEFAULT_CSID.MaxLength = 21;
        this.DEFAULT_CSID.Name = "DEFAULT_CSID";
        this.DEFAULT_CSID.Size = new System.Drawing.Size(258, 25);
        this.DEFAULT_CSID.TabIndex = 1;
        // 
        // LABEL_DEFAULT_CSID
        // 
        this.LABEL_DEFAULT_CSID.AutoSize = true;
        this.LABEL_DEFAULT_CSID.Location = new System.Drawing.Point(28, 31);
        this.LABEL_DEFAULT_CSID.Name = "LABEL_DEFAULT_CSID";
        this.LABEL_DEFAULT_CSID.Size = new System.Drawing.Size(47, 17);
        this.LABEL_DEFAULT_CSID.TabIndex = 0;
        this.LABEL_DEFAULT_CSID.Text = "CSID:";
        // 
        // CSID_NOTE
        // 
        this.CSID_NOTE.Location = new System.Drawing.Point(98, 56);
        this.CSID_NOTE.Name = "CSID_NOTE";
        this.CSID_NOTE.Size = new System.Drawing.Size(376, 40);
        this.CSID_NOTE.TabIndex = 2;
        this.CSID_NOTE.Text = "Note: You are required by international law to have the CSID number set to your fax machines phone number.";
        // 
        // GROUPBOX_DIALING_OPTIONS
        // 
        this.GROUPBOX_DIALING_OPTIONS.Controls.Add(this.LABEL_DIAL_PREFIX1);
        this.GROUPBOX_DIALING_OPTIONS.Controls.Add(this.ALLOW_DIALING_SAME);
        this.GROUPBOX_DIALING_OPTIONS.Controls.Add(this.PAUSE);
        this.GROUPBOX_DIALING_OPTIONS.Controls.Add(this.LABEL_PAUSE1);
        this.GROUPBOX_DIALING_OPTIONS.Controls.Add(this.LABEL_DIAL_PREFIX2);
        this.GROUPBOX_DIALING_OPTIONS.Controls.Add(this.LABEL_PAUSE2);
        this.GROUPBOX_DIALING_OPTIONS.Controls.Add(this.DIAL_PREFIX);
        this.GROUPBOX_DIALING_OPTIONS.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.GROUPBOX_DIALING_OPTIONS.Location = new System.Drawing.Point(60, 157);
        this.GROUPBOX_DIALING_OPTIONS.Name = "GROUPBOX_DIALING_OPTIONS";
        this.GROUPBOX_DIALING_OPTIONS.Size = new System.Drawing.Size(477, 130);
        this.GROUPBOX_DIALING_OPTIONS.TabIndex = 2;
        this.GROUPBOX_DIALING_OPTIONS.TabStop = false;
        this.GROUPBOX_DIALING_OPTIONS.Text = "Dialing Options";
        // 
        // LABEL_DIAL_PREFIX1
        // 
        this.LABEL_DIAL_PREFIX1.Location = new System.Drawing.Point(28, 32);
        this.LABEL_DIAL_PREFIX1.Name = "LABEL_DIAL_PREFIX1";
        this.LABEL_DIAL_PREFIX1.Size = new System.Drawing.Size(49, 17);
        this.LABEL_DIAL_PREFIX1.TabIndex = 0;
        this.LABEL_DIAL_PREFIX1.Text = "Dial:";
        // 
        // ALLOW_DIALING_SAME
        // 
        this.ALLOW_DIALING_SAME.AutoSize = true;
        this.ALLOW_DIALING_SAME.Location = new System.Drawing.Point(31, 61);
        this.ALLOW_DIALING_SAME.Name = "ALLOW_DIALING_SAME";
        this.ALLOW_DIALING_SAME.Size = new System.Drawing.Size(362, 21);
        this.ALLOW_DIALING_SAME.TabIndex = 3;
        this.ALLOW_DIALING_SAME.Text = "Allow same fax number to be dialed simultaneously.";
        this.ALLOW_DIALING_SAME.UseVisualStyleBackColor = true;
        // 
        // PAUSE
        // 
        this.PAUSE.Location = new System.Drawing.Point(89, 89);
        this.PAUSE.Name = "PAUSE";
        this.PAUSE.Size = new System.Drawing.Size(40, 25);
        this.PAUSE.TabIndex = 5;
        // 
        // LABEL_PAUSE1
        // 
        this.LABEL_PAUSE1.Location = new System.Drawing.Point(28, 93);
        this.LABEL_PAUSE1.Name = "LABEL_PAUSE1";
        this.LABEL_PAUSE1.Size = new System.Drawing.Size(59, 17);
        this.LABEL_PAUSE1.TabIndex = 4;
        this.LABEL_PAUSE1.Text = "Pause";
        // 
        // LABEL_DIAL_PREFIX2
        // 
        this.LABEL_DIAL_PREFIX2.Location = new System.Drawing.Point(135, 32);
        this.LABEL_DIAL_PREFIX2.Name = "LABEL_DIAL_PREFIX2";
        this.LABEL_DIAL_PREFIX2.Size = new System.Drawing.Size(223, 17);
        this.LABEL_DIAL_PREFIX2.TabIndex = 2;
        this.LABEL_DIAL_PREFIX2.Text = "to get an outside line.";
        // 
        // LABEL_PAUSE2
        // 
        this.LABEL_PAUSE2.Location = new System.Drawing.Point(135, 93);
        this.LABEL_PAUSE2.Name = "LABEL_PAUSE2";
        this.LABEL_PAUSE2.Size = new System.Drawing.Size(276, 17);
        this.LABEL_PAUSE2.TabIndex = 6;
        this.LABEL_PAUSE2.Text = "seconds before dialing fax number";
        // 
        // DIAL_PREFIX
        // 
        this.DIAL_PREFIX.Location = new System.Drawing.Point(77, 29);
        this.DIAL_PREFIX.Name = "DIAL_PREFIX";
        this.DIAL_PREFIX.Size = new System.Drawing.Size(48, 25);
        this.DIAL_PREFIX.TabIndex = 1;
        // 
        // GROUPBOX_RETRY_OPTIONS
        // 
        this.GROUPBOX_RETRY_OPTIONS.Controls.Add(this.LABEL_RETRY1);
        this.GROUPBOX_RETRY_OPTIONS.Controls.Add(this.LABEL_RETRY2);
        this.GROUPBOX_RETRY_OPTIONS.Controls.Add(this.INTELLIGENT_RETRY);
        this.GROUPBOX_RETRY_OPTIONS.Controls.Add(this.RETRIES);
        this.GROUPBOX_RETRY_OPTIONS.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.GROUPBOX_RETRY_OPTIONS.Location = new System.Drawing.Point(60, 296);
        this.GROUPBOX_RETRY_OPTIONS.Name = "GROUPBOX_RETRY_OPTIONS";
        this.GROUPBOX_RETRY_OPTIONS.Size = new System.Drawing.Size(477, 100);
        this.GROUPBOX_RETRY_OPTIONS.TabIndex = 4;
        this.GROUPBOX_RETRY_OPTIONS.TabStop = false;
        this.GROUPBOX_RETRY_OPTIONS.Text = "Retry Options";
        // 
        // LABEL_RETRY1
        // 
        this.LABEL_RETRY1.Location = new System.Drawing.Point(31, 32);
        this.LABEL_RETRY1.Name = "LABEL_RETRY1";
        this.LABEL_RETRY1.Size = new System.Drawing.Size(217, 17);
        this.LABEL_RETRY1.TabIndex = 0;
        this.LABEL_RETRY1.Text = "Automatically retry failed faxes";
        // 
        // LABEL_RETRY2
        // 
        this.LABEL_RETRY2.Location = new System.Drawing.Point(303, 32);
        this.LABEL_RETRY2.Name = "LABEL_RETRY2";
        this.LABEL_RETRY2.Size = new System.Drawing.Size(82, 17);
        this.LABEL_RETRY2.TabIndex = 2;
        this.LABEL_RETRY2.Text = "times.";
        // 
        // INTELLIGENT_RETRY
        // 
        this.INTELLIGENT_RETRY.AutoSize = true;
        this.INTELLIGENT_RETRY.Location = new System.Drawing.Point(33, 64);
        this.INTELLIGENT_RETRY.Name = "INTELLIGENT_RETRY";
        this.INTELLIGENT_RETRY.Size = new System.Drawing.Size(169, 21);
        this.INTELLIGENT_RETRY.TabIndex = 3;
        this.INTELLIGENT_RETRY.Text = "Enable Intelligent retry";
        this.INTELLIGENT_RETRY.UseVisualStyleBackColor = true;
        // 
        // RETRIES
        // 
        this.RETRIES.Location = new System.Drawing.Point(250, 29);
        this.RETRIES.Name = "RETRIES";
        this.RETRIES.Size = new System.Drawing.Size(40, 25);
        this.RETRIES.TabIndex = 1;
        this.RETRIES.Value = new decimal(new int[] {
            3,
            0,
            0,
            0});
        // 
        // LABEL_DEFAULTS_DESC
        // 
        this.LABEL_DEFAULTS_DESC.AutoSize = true;
        this.LABEL_DEFAULTS_DESC.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.LABEL_DEFAULTS_DESC.Location = new System.Drawing.Point(19, 12);
        this.LABEL_DEFAULTS_DESC.Name = "LABEL_DEFAULTS_DESC";
        this.LABEL_DEFAULTS_DESC.Size = new System.Drawing.Size(189, 17);
        this.LABEL_DEFAULTS_DESC.TabIndex = 0;
        this.LABEL_DEFAULTS_DESC.Text = "Driver Defaults For All Ports";
        // 
        // MoreSettingsButton
        // 
        this.MoreSettingsButton.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.MoreSettingsButton.Location = new System.Drawing.Point(62, 410);
        this.MoreSettingsButton.Name = "MoreSettingsButton";
        this.MoreSettingsButton.Size = new System.Drawing.Size(127, 23);
        this.MoreSettingsButton.TabIndex = 5;
        this.MoreSettingsButton.Text = "More Settings...";
        this.MoreSettingsButton.UseCompatibleTextRendering = true;
        this.MoreSettingsButton.UseVisualStyleBackColor = true;
        this.MoreSettingsButton.Click += new System.EventHandler(this.MoreSettingsButton_Click);
        // 
        // SetupDefaultsControl
        // 
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
        this.Controls.Add(this.MoreSettingsButton);
        this.Controls.Add(this.GROUPBOX_IDENTIFICATION);
        this.Controls.Add(this.GROUPBOX_DIALING_OPTIONS);
        this.Controls.Add(this.GROUPBOX_RETRY_OPTIONS);
        this.Controls.Add(this.LABEL_DEFAULTS_DESC);
        this.Margin = new System.Windows.Forms.Padding(0);
        this.Name = "SetupDefaultsControl";
        this.Size = new System.Drawing.Size(600, 445);
        this.Leave += new System.EventHandler(this.control_leave);
        this.Enter += new System.EventHandler(this.control_enter);
        this.GROUPBOX_IDENTIFICATION.ResumeLayout(false);
        this.GROUPBOX_IDENTIFICATION.PerformLayout();
        this.GROUPBOX_DIALING_OPTIONS.ResumeLayout(false);
        this.GROUPBOX_DIALING_OPTIONS.PerformLayout();
        ((System.ComponentModel.ISupportInitialize)(this.PAUSE)).EndInit();
        this.GROUPBOX_RETRY_OPTIONS.ResumeLayout(false);
        this.GROUPBOX_RETRY_OPTIONS.PerformLayout();
        ((System.ComponentModel.ISupportInitialize)(this.RETRIES)).EndInit();
        this.ResumeLayout(false);
        this.PerformLayout();
    }
#endregion
}
}
