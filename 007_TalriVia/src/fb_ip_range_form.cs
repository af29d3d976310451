/*
 * Modal dialog that collects a start and a stop address, filled in from an optional FB_IP_RANGE.
 * It closes with OK only when both texts parse as IP addresses. Callers then read the two public
 * text boxes.
 */
namespace TalriVia

{
using System;
using System.Net;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

public class FB_IP_RANGE_FORM : System.Windows.Forms.Form
{
	private System.ComponentModel.Container components;

	public System.Windows.Forms.TextBox start_address_text_box;
	public System.Windows.Forms.TextBox stop_address_text_box;

	private System.Windows.Forms.Label label1;
	private System.Windows.Forms.Label label2;
	private System.Windows.Forms.Button ok_button;
	private System.Windows.Forms.Button cancel_button;

	/// <summary>
	/// input_ip_range may be null, which leaves both boxes empty as InitializeComponent set them.
	/// </summary>
	public FB_IP_RANGE_FORM(string title, FB_IP_RANGE input_ip_range)
	{
		InitializeComponent();
		this.Text = title;
		if (input_ip_range != null)
		{
			start_address_text_box.Text = input_ip_range.start_address;
			stop_address_text_box.Text = input_ip_range.stop_address;
		}
	}	
	
	protected override void Dispose(bool disposing)
	{
		if (disposing)
			if (components != null)
				components.Dispose();
		
		base.Dispose(disposing);
	}


	#region Windows Form Designer generated code
	private void InitializeComponent()
	{
		this.label1 = new System.Windows.Forms.Label();
		this.label2 = new System.Windows.Forms.Label();
		this.ok_button = new System.Windows.Forms.Button();
		this.cancel_button = new System.Windows.Forms.Button();
		this.start_address_text_box = new System.Windows.Forms.TextBox();
		this.stop_address_text_box = new System.Windows.Forms.TextBox();
		this.SuspendLayout();
		// 
		// label1
		// 
		this.label1.Location = new System.Drawing.Point(8, 8);
		this.label1.Name = "label1";
		this.label1.TabIndex = 0;
		this.label1.Text = "Start Address:";
		this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
		// 
		// label2
		// 
		this.label2.Location = new System.Drawing.Point(8, 40);
		this.label2.Name = "label2";
		this.label2.TabIndex = 1;
		this.label2.Text = "Stop Address:";
		this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
		// 
		// ok_button
		// 
		this.ok_button.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
		this.ok_button.Location = new System.Drawing.Point(122, 76);
		this.ok_button.Name = "ok_button";
		this.ok_button.TabIndex = 2;
		this.ok_button.Text = "OK";
		this.ok_button.Click += new System.EventHandler(this.ok_button_Click);
		// 
		// cancel_button
		// 
		this.cancel_button.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
		this.cancel_button.DialogResult = System.Windows.Forms.DialogResult.Cancel;
		this.cancel_button.Location = new System.Drawing.Point(210, 76);
		this.cancel_button.Name = "cancel_button";
		this.cancel_button.TabIndex = 3;
		this.cancel_button.Text = "Cancel";
		this.cancel_button.Click += new System.EventHandler(this.cancel_button_Click);
		// 
		// start_address_text_box
		// 
		this.start_address_text_box.Location = new System.Drawing.Point(112, 9);
		this.start_address_text_box.Name = "start_address_text_box";
		this.start_address_text_box.Size = new System.Drawing.Size(272, 20);
		this.start_address_text_box.TabIndex = 0;
		this.start_address_text_box.Text = "";
		// 
		// stop_address_text_box
		// 
		this.stop_address_text_box.Location = new System.Drawing.Point(112, 41);
		this.stop_address_text_box.Name = "stop_address_text_box";
		this.stop_address_text_box.Size = new System.Drawing.Size(272, 20);
		this.stop_address_text_box.TabIndex = 1;
		this.stop_address_text_box.Text = "";
		// 
		// FB_IP_RANGE_FORM
		// 
		this.AcceptButton = this.ok_button;
		this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
		this.CancelButton = this.cancel_button;
		this.ClientSize = new System.Drawing.Size(392, 109);
		this.Controls.Add(this.stop_address_text_box);
		this.Controls.Add(this.start_address_text_box);
		this.Controls.Add(this.cancel_button);
		this.Controls.Add(this.ok_button);
		this.Controls.Add(this.label2);
		this.Controls.Add(this.label1);
		this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
		this.Name = "FB_IP_RANGE_FORM";
		this.Text = "FB_IP_RANGE_FORM";
		this.ResumeLayout(false);
	}
	#endregion

	/// <summary>
	/// Each address is checked in turn with IPAddress.Parse. The first failure shows its message
	/// and returns without setting DialogResult, so the dialog stays open for correction.
	/// </summary>
	private void ok_button_Click(object sender, System.EventArgs args)
	{
		try{
			IPAddress.Parse(start_address_text_box.Text);
		}catch(Exception e){
			MessageBox.Show("Start Addreess:"+e.Message);
			return;
		}

		try{
			IPAddress.Parse(stop_address_text_box.Text);
		}catch(Exception e){
			MessageBox.Show("Stop Addreess:"+e.Message);
			return;
		}

		this.DialogResult = DialogResult.OK;
	}

	private void cancel_button_Click(object sender, System.EventArgs e)
	{
		this.DialogResult = DialogResult.Cancel;
	}
}

}
