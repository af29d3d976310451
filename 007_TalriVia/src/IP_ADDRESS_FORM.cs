/*
 * A modal dialog that asks for an address, prefilled with the given one. OK closes it with
 * DialogResult.OK only when IPAddress.Parse accepts the text; otherwise it shows the parse error
 * and stays open. Cancel, or the Escape key through CancelButton, closes it with
 * DialogResult.Cancel, and the caller reads address_text_box.Text afterwards.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Net;
using TalriVia;

namespace TalriVia
{
public class IP_ADDRESS_FORM : Form
{
    System.ComponentModel.Container components;
    System.Windows.Forms.Button cancel_button;
    System.Windows.Forms.Button ok_button;
    System.Windows.Forms.Label label1;
    public System.Windows.Forms.TextBox address_text_box;

    /// <summary>
    /// InitializeComponent must run first because it creates the text box, and it also sets a
    /// default caption that the title then replaces.
    /// </summary>
    public IP_ADDRESS_FORM (string title, string input_ip_address) {
        InitializeComponent ();
        this.Text = title;
        address_text_box.Text = input_ip_address;
    }
    protected override void Dispose (bool disposing) {
        if (disposing && components != null) {
            components.Dispose ();
        }

        base.Dispose (disposing);
    }

    #region Windows Form Designer generated code

    private void InitializeComponent() {
        this.cancel_button = new System.Windows.Forms.Button();
        this.ok_button = new System.Windows.Forms.Button();
        this.address_text_box = new System.Windows.Forms.TextBox();
        this.label1 = new System.Windows.Forms.Label();
        this.SuspendLayout();

        // cancel_button
        this.cancel_button.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
        this.cancel_button.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        this.cancel_button.Location = new System.Drawing.Point(195, 44);
        this.cancel_button.Name = "cancel_button";
        this.cancel_button.TabIndex = 2;
        this.cancel_button.Text = "Cancel";
        this.cancel_button.Click += new System.EventHandler(this.cancel_button_Click);

        // ok_button
        this.ok_button.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
        this.ok_button.Location = new System.Drawing.Point(107, 44);
        this.ok_button.Name = "ok_button";
        this.ok_button.TabIndex = 1;
        this.ok_button.Text = "OK";
        this.ok_button.Click += new System.EventHandler(this.ok_button_Click);

        // address_text_box
        this.address_text_box.Location = new System.Drawing.Point(92, 8);
        this.address_text_box.Name = "address_text_box";
        this.address_text_box.Size = new System.Drawing.Size(272, 20);
        this.address_text_box.TabIndex = 0;
        this.address_text_box.Text = "";

        // label1
        this.label1.Location = new System.Drawing.Point(-12, 8);
        this.label1.Name = "label1";
        this.label1.TabIndex = 6;
        this.label1.Text = "Address:";
        this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;

        // IP_ADDRESS_FORM
        this.AcceptButton = this.ok_button;
        this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
        this.CancelButton = this.cancel_button;
        this.ClientSize = new System.Drawing.Size(376, 77);
        this.Controls.Add(this.address_text_box);
        this.Controls.Add(this.label1);
        this.Controls.Add(this.cancel_button);
        this.Controls.Add(this.ok_button);
        this.Name = "IP_ADDRESS_FORM";
        this.Text = "IP_ADDRESS_FORM";
        this.ResumeLayout(false);
    }
    #endregion

    /// <summary>
    /// The parsed value is discarded, so Parse serves only as a validity check; leaving
    /// DialogResult unset on failure keeps the dialog open.
    /// </summary>
    void ok_button_Click (object sender, System.EventArgs args) {
        try {
            IPAddress.Parse(address_text_box.Text);
            
            // good ip address
            DialogResult = DialogResult.OK;
        } catch (Exception e) {
            // bad ip address
            MessageBox.Show (e.Message);
        }
    }

    void cancel_button_Click (object sender, System.EventArgs e) {
        DialogResult = DialogResult.Cancel;
    }
}
}
