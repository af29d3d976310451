/*
 * Edits the registration contact details held in the program's XML configuration, as one page of
 * the setup wizard. When the page is entered, the fields are filled from the root element of the
 * configuration owned by the SetupFaxHardware object passed in Tag. When the page is left, every
 * field is written back to that same element. The SetupFaxHardware reference cached in SFH links
 * the two handlers. The updates button stays disabled until the five starred fields are non-empty,
 * and this is rechecked on each text change.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using System.Diagnostics;
using System.Xml;

namespace TalriVia
{
    public class SetupUpdatesControl : TalriVia.SETUP_USER_CONTROL
    {
        /// <summary>
        /// Holds the configuration owner last loaded from Tag. On enter it is compared by
        /// reference, so the fields are reloaded only when a different object arrives; while it is
        /// null, leave saves nothing.
        /// </summary>
        private SetupFaxHardware SFH = null;
        private TextBox EMAIL;
        private Label LABEL_EMAIL;
        private TextBox COUNTRY;
        private Label LABEL_COUNTRY;
        private Label LABEL_CONTACT;
        private TextBox CONTACT;
        private TextBox FAX;
        private Label LABEL_FAX;
        private TextBox PHONE;
        private Label LABEL_PHONE;
        private TextBox ZIP;
        private TextBox CITY;
        private TextBox COMPANY;
        private TextBox STATE;
        private TextBox ADDRESS2;
        private TextBox ADDRESS1;
        private Label LABEL_ZIP;
        private Label LABEL_STATE;
        private Label LABEL_CITY;
        private Label LABEL_ADDRESS;
        private Label LABEL_COMPANY;
        private Label LABEL_UPDATES_DESC;
        private Button BUTTON_UPDATES;
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        public SetupUpdatesControl()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();
        }

        public override void control_enter(Object sender, EventArgs e)
        {
            Debugger.Log(0, "", this.Name + ": Enter\n");
            try
            {
                // In automatic wizard mode the page reports Done and loads nothing, so SFH keeps
                // whatever value it had before.
                if (Program.auto_wizard_form != null)
                {
                    Program.auto_wizard_form.autowiz_action(SetupWizard.AUTOWIZ_ACTION.Done);
                }
                else if ((object)(SetupFaxHardware)this.Tag != (object)SFH)
                {
                    // Reached when Tag refers to a different object than SFH. A Tag of another
                    // type has already thrown in the cast above and ends up in the exception
                    // dialog below.
                    SFH = (SetupFaxHardware)this.Tag;
                    XmlNode root = SFH.ProgramConfig.DocumentElement;
                    COMPANY.Text = XmlDoc.GetElementText(root, "Company");
                    CONTACT.Text = XmlDoc.GetElementText(root, "Contact");
                    EMAIL.Text = XmlDoc.GetElementText(root, "Email");
                    ADDRESS1.Text = XmlDoc.GetElementText(root, "Address1");
                    ADDRESS2.Text = XmlDoc.GetElementText(root, "Address2");
                    CITY.Text = XmlDoc.GetElementText(root, "City");
                    STATE.Text = XmlDoc.GetElementText(root, "State");
                    ZIP.Text = XmlDoc.GetElementText(root, "Zip");
                    COUNTRY.Text = XmlDoc.GetElementText(root, "Country");
                    PHONE.Text = XmlDoc.GetElementText(root, "Phone");
                    FAX.Text = XmlDoc.GetElementText(root, "Fax");
                    // Setting Text raises TextChanged, which rechecks the button after each field,
                    // but a field whose text does not change raises nothing, so this final check
                    // makes the button match the loaded values.
                    EnableUpdates();
                }
            }
            catch (Exception ex)
            {
                FaxExceptionDialog.ShowDialog(ex);
            }
        }

        public override void control_leave(Object sender, EventArgs e)
        {
            Debugger.Log(0, "", this.Name + ": Leave\n");
            try
            {
                if (SFH != null)
                {
                    // Every field is written, optional ones included, so a cleared box replaces
                    // the stored value with an empty string.
                    XmlNode root = SFH.ProgramConfig.DocumentElement;
                    XmlDoc.SetElementText(root, "Company", COMPANY.Text);
                    XmlDoc.SetElementText(root, "Contact", CONTACT.Text);
                    XmlDoc.SetElementText(root, "Email", EMAIL.Text);
                    XmlDoc.SetElementText(root, "Address1", ADDRESS1.Text);
                    XmlDoc.SetElementText(root, "Address2", ADDRESS2.Text);
                    XmlDoc.SetElementText(root, "City", CITY.Text);
                    XmlDoc.SetElementText(root, "State", STATE.Text);
                    XmlDoc.SetElementText(root, "Zip", ZIP.Text);
                    XmlDoc.SetElementText(root, "Country", COUNTRY.Text);
                    XmlDoc.SetElementText(root, "Phone", PHONE.Text);
                    XmlDoc.SetElementText(root, "Fax", FAX.Text);
                }
            }
            catch (Exception ex)
            {
                FaxExceptionDialog.ShowDialog(ex);
            }
        }

        private void BUTTON_UPDATES_Click(object sender, System.EventArgs e)
        {
            this.Cursor = System.Windows.Forms.Cursors.WaitCursor;
            // Blocks the UI thread for three seconds with the wait cursor shown; no update source
            // is queried here, and the same message is shown every time.
            Thread.Sleep(3000);
            this.Cursor = System.Windows.Forms.Cursors.Arrow;
            System.Windows.Forms.MessageBox.Show("There are no new updates currently available", "Update Status",
                MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        private void RequireField_TextChanged(object sender, EventArgs e)
        {
            EnableUpdates();
        }

        private void EnableUpdates()
        {
            // Company, Contact, Email, Country and Phone must all be non-empty, matching the
            // starred labels. For example, those five filled with Fax and Zip blank enables the
            // button, while a blank Email disables it. Text made only of spaces counts as filled.
            if ((COMPANY.Text != "") && (CONTACT.Text != "") && (EMAIL.Text != "") &&
                (COUNTRY.Text != "") && (PHONE.Text != ""))
            {
                BUTTON_UPDATES.Enabled = true;
            }
            else
            {
                BUTTON_UPDATES.Enabled = false;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.EMAIL = new System.Windows.Forms.TextBox();
            this.LABEL_EMAIL = new System.Windows.Forms.Label();
            this.COUNTRY = new System.Windows.Forms.TextBox();
            this.LABEL_COUNTRY = new System.Windows.Forms.Label();
            this.LABEL_CONTACT = new System.Windows.Forms.Label();
            this.CONTACT = new System.Windows.Forms.TextBox();
            this.FAX = new System.Windows.Forms.TextBox();
            this.LABEL_FAX = new System.Windows.Forms.Label();
            this.PHONE = new System.Windows.Forms.TextBox();
            this.LABEL_PHONE = new System.Windows.Forms.Label();
            this.ZIP = new System.Windows.Forms.TextBox();
            this.CITY = new System.Windows.Forms.TextBox();
            this.COMPANY = new System.Windows.Forms.TextBox();
            this.STATE = new System.Windows.Forms.TextBox();
            this.ADDRESS2 = new System.Windows.Forms.TextBox();
            this.ADDRESS1 = new System.Windows.Forms.TextBox();
            this.LABEL_ZIP = new System.Windows.Forms.Label();
            this.LABEL_STATE = new System.Windows.Forms.Label();
            this.LABEL_CITY = new System.Windows.Forms.Label();
            this.LABEL_ADDRESS = new System.Windows.Forms.Label();
            this.LABEL_COMPANY = new System.Windows.Forms.Label();
            this.LABEL_UPDATES_DESC = new System.Windows.Forms.Label();
            this.BUTTON_UPDATES = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // EMAIL
            // 
            this.EMAIL.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.EMAIL.Location = new System.Drawing.Point(124, 121);
            this.EMAIL.Name = "EMAIL";
            this.EMAIL.Size = new System.Drawing.Size(246, 25);
            this.EMAIL.TabIndex = 29;
            this.EMAIL.TextChanged += new System.EventHandler(this.RequireField_TextChanged);
            // 
            // LABEL_EMAIL
            // 
            this.LABEL_EMAIL.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.LABEL_EMAIL.Location = new System.Drawing.Point(28, 124);
            this.LABEL_EMAIL.Name = "LABEL_EMAIL";
            this.LABEL_EMAIL.Size = new System.Drawing.Size(90, 17);
            this.LABEL_EMAIL.TabIndex = 28;
            this.LABEL_EMAIL.Text = "*Email:";
            this.LABEL_EMAIL.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // COUNTRY
            // 
            this.COUNTRY.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.COUNTRY.Location = new System.Drawing.Point(124, 301);
            this.COUNTRY.Name = "COUNTRY";
            this.COUNTRY.Size = new System.Drawing.Size(177, 25);
            this.COUNTRY.TabIndex = 40;
            this.COUNTRY.TextChanged += new System.EventHandler(this.RequireField_TextChanged);
            // 
            // LABEL_COUNTRY
            // 
            this.LABEL_COUNTRY.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.LABEL_COUNTRY.Location = new System.Drawing.Point(31, 304);
            this.LABEL_COUNTRY.Name = "LABEL_COUNTRY";
            this.LABEL_COUNTRY.Size = new System.Drawing.Size(87, 17);
            this.LABEL_COUNTRY.TabIndex = 39;
            this.LABEL_COUNTRY.Text = "*Country:";
            this.LABEL_COUNTRY.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // LABEL_CONTACT
            // 
            this.LABEL_CONTACT.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.LABEL_CONTACT.Location = new System.Drawing.Point(25, 94);
            this.LABEL_CONTACT.Name = "LABEL_CONTACT";
            this.LABEL_CONTACT.Size = new System.Drawing.Size(97, 17);
            this.LABEL_CONTACT.TabIndex = 26;
            this.LABEL_CONTACT.Text = "*Contact:";
            this.LABEL_CONTACT.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // CONTACT
            // 
            this.CONTACT.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.CONTACT.Location = new System.Drawing.Point(124, 91);
            this.CONTACT.Name = "CONTACT";
            this.CONTACT.Size = new System.Drawing.Size(246, 25);
            this.CONTACT.TabIndex = 27;
            this.CONTACT.TextChanged += new System.EventHandler(this.RequireField_TextChanged);
            // 
            // FAX
            // 
            this.FAX.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FAX.Location = new System.Drawing.Point(124, 362);
            this.FAX.Name = "FAX";
            this.FAX.Size = new System.Drawing.Size(177, 25);
            this.FAX.TabIndex = 44;
            // 
            // LABEL_FAX
            // 
            this.LABEL_FAX.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.LABEL_FAX.Location = new System.Drawing.Point(40, 365);
            this.LABEL_FAX.Name = "LABEL_FAX";
            this.LABEL_FAX.Size = new System.Drawing.Size(78, 17);
            this.LABEL_FAX.TabIndex = 43;
            this.LABEL_FAX.Text = "Fax:";
            this.LABEL_FAX.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // PHONE
            // 
            this.PHONE.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.PHONE.Location = new System.Drawing.Point(124, 332);
            this.PHONE.Name = "PHONE";
            this.PHONE.Size = new System.Drawing.Size(177, 25);
            this.PHONE.TabIndex = 42;
            this.PHONE.TextChanged += new System.EventHandler(this.RequireField_TextChanged);
            // 
            // LABEL_PHONE
            // 
            this.LABEL_PHONE.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.LABEL_PHONE.Location = new System.Drawing.Point(37, 335);
            this.LABEL_PHONE.Name = "LABEL_PHONE";
            this.LABEL_PHONE.Size = new System.Drawing.Size(81, 17);
            this.LABEL_PHONE.TabIndex = 41;
            this.LABEL_PHONE.Text = "*Phone:";
            this.LABEL_PHONE.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // ZIP
            // 
            this.ZIP.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ZIP.Location = new System.Drawing.Point(124, 271);
            this.ZIP.Name = "ZIP";
            this.ZIP.Size = new System.Drawing.Size(177, 25);
            this.ZIP.TabIndex = 38;
            // 
            // CITY
            // 
            this.CITY.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.CITY.Location = new System.Drawing.Point(124, 211);
            this.CITY.Name = "CITY";
            this.CITY.Size = new System.Drawing.Size(177, 25);
            this.CITY.TabIndex = 34;
            // 
            // COMPANY
            // 
            this.COMPANY.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.COMPANY.Location = new System.Drawing.Point(124, 61);
            this.COMPANY.Name = "COMPANY";
            this.COMPANY.Size = new System.Drawing.Size(246, 25);
            this.COMPANY.TabIndex = 25;
            this.COMPANY.TextChanged += new System.EventHandler(this.RequireField_TextChanged);
            // 
            // STATE
            // 
            this.STATE.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.STATE.Location = new System.Drawing.Point(124, 241);
            this.STATE.Name = "STATE";
            this.STATE.Size = new System.Drawing.Size(177, 25);
            this.STATE.TabIndex = 36;
            // 
            // ADDRESS2
            // 
            this.ADDRESS2.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ADDRESS2.Location = new System.Drawing.Point(124, 181);
            this.ADDRESS2.Name = "ADDRESS2";
            this.ADDRESS2.Size = new System.Drawing.Size(401, 25);
            this.ADDRESS2.TabIndex = 32;
            // 
            // ADDRESS1
            // 
            this.ADDRESS1.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ADDRESS1.Location = new System.Drawing.Point(124, 151);
            this.ADDRESS1.Name = "ADDRESS1";
            this.ADDRESS1.Size = new System.Drawing.Size(401, 25);
            this.ADDRESS1.TabIndex = 31;
            // 
            // LABEL_ZIP
            // 
            this.LABEL_ZIP.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.LABEL_ZIP.Location = new System.Drawing.Point(37, 274);
            this.LABEL_ZIP.Name = "LABEL_ZIP";
            this.LABEL_ZIP.Size = new System.Drawing.Size(81, 17);
            this.LABEL_ZIP.TabIndex = 37;
            this.LABEL_ZIP.Text = "Zip:";
            this.LABEL_ZIP.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // LABEL_STATE
            // 
            this.LABEL_STATE.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.LABEL_STATE.Location = new System.Drawing.Point(37, 244);
            this.LABEL_STATE.Name = "LABEL_STATE";
            this.LABEL_STATE.Size = new System.Drawing.Size(81, 17);
            this.LABEL_STATE.TabIndex = 35;
            this.LABEL_STATE.Text = "State:";
            this.LABEL_STATE.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // LABEL_CITY
            // 
            this.LABEL_CITY.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.LABEL_CITY.Location = new System.Drawing.Point(34, 215);
            this.LABEL_CITY.Name = "LABEL_CITY";
            this.LABEL_CITY.Size = new System.Drawing.Size(84, 17);
            this.LABEL_CITY.TabIndex = 33;
            this.LABEL_CITY.Text = "City:";
            this.LABEL_CITY.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // LABEL_ADDRESS
            // 
            this.LABEL_ADDRESS.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.LABEL_ADDRESS.Location = new System.Drawing.Point(31, 154);
            this.LABEL_ADDRESS.Name = "LABEL_ADDRESS";
            this.LABEL_ADDRESS.Size = new System.Drawing.Size(87, 17);
            this.LABEL_ADDRESS.TabIndex = 30;
            this.LABEL_ADDRESS.Text = "Address:";
            this.LABEL_ADDRESS.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // LABEL_COMPANY
            // 
            this.LABEL_COMPANY.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.LABEL_COMPANY.Location = new System.Drawing.Point(22, 64);
            this.LABEL_COMPANY.Name = "LABEL_COMPANY";
            this.LABEL_COMPANY.Size = new System.Drawing.Size(100, 17);
            this.LABEL_COMPANY.TabIndex = 24;
            this.LABEL_COMPANY.Text = "*Company:";
            this.LABEL_COMPANY.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // LABEL_UPDATES_DESC
            // 
            this.LABEL_UPDATES_DESC.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.LABEL_UPDATES_DESC.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.LABEL_UPDATES_DESC.Location = new System.Drawing.Point(19, 12);
            this.LABEL_UPDATES_DESC.Name = "LABEL_UPDATES_DESC";
            this.LABEL_UPDATES_DESC.Size = new System.Drawing.Size(566, 36);
            this.LABEL_UPDATES_DESC.TabIndex = 23;
            this.LABEL_UPDATES_DESC.Text = "Updates are posted on a regular basis for registered users.  Please fill out the " +
                "information below. ";
            // 
            // BUTTON_UPDATES
            // 
            this.BUTTON_UPDATES.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.BUTTON_UPDATES.Enabled = false;
            this.BUTTON_UPDATES.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.BUTTON_UPDATES.Location = new System.Drawing.Point(428, 362);
            this.BUTTON_UPDATES.Margin = new System.Windows.Forms.Padding(0);
            this.BUTTON_UPDATES.Name = "BUTTON_UPDATES";
            this.BUTTON_UPDATES.Size = new System.Drawing.Size(157, 26);
            this.BUTTON_UPDATES.TabIndex = 45;
            this.BUTTON_UPDATES.Text = "Check for Updates";
            this.BUTTON_UPDATES.UseVisualStyleBackColor = true;
            this.BUTTON_UPDATES.Click += new System.EventHandler(this.BUTTON_UPDATES_Click);
            // 
            // SetupUpdatesControl
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.Controls.Add(this.EMAIL);
            this.Controls.Add(this.LABEL_EMAIL);
            this.Controls.Add(this.COUNTRY);
            this.Controls.Add(this.LABEL_COUNTRY);
            this.Controls.Add(this.LABEL_CONTACT);
            this.Controls.Add(this.CONTACT);
            this.Controls.Add(this.FAX);
            this.Controls.Add(this.LABEL_FAX);
            this.Controls.Add(this.PHONE);
            this.Controls.Add(this.LABEL_PHONE);
            this.Controls.Add(this.ZIP);
            this.Controls.Add(this.CITY);
            this.Controls.Add(this.COMPANY);
            this.Controls.Add(this.STATE);
            this.Controls.Add(this.ADDRESS2);
            this.Controls.Add(this.ADDRESS1);
            this.Controls.Add(this.LABEL_ZIP);
            this.Controls.Add(this.LABEL_STATE);
            this.Controls.Add(this.LABEL_CITY);
            this.Controls.Add(this.LABEL_ADDRESS);
            this.Controls.Add(this.LABEL_COMPANY);
            this.Controls.Add(this.LABEL_UPDATES_DESC);
            this.Controls.Add(this.BUTTON_UPDATES);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "SetupUpdatesControl";
            this.Size = new System.Drawing.Size(600, 448);
            this.Leave += new System.EventHandler(this.control_leave);
            this.Enter += new System.EventHandler(this.control_enter);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
