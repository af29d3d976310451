/*
 * Scans for fax hardware of one type on a background thread while a small dialog shows progress,
 * and closes the dialog when the scan ends. Loading the form starts ScannerThread. ScannerThread
 * picks a scanner from ScanType and passes it a callback that sends status text to the two labels
 * on the UI thread. It fills ScanDetails and HardwareFound for the caller to read after the form
 * closes. Errors stay on screen for five seconds before the dialog closes.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using System.Xml;

namespace TalriVia
	{
	/// <summary>
	/// Summary description for DetectFaxHardware.
	/// </summary>
	public class DetectFaxHardware : System.Windows.Forms.Form
		{
		public delegate void UpdateNotification( string Title, string Action );
		private delegate void ScanNotification();

		/// <summary>
		/// Only Serial and Brooktrout are handled; any other value reports "No hardware specified
		/// to scan".
		/// </summary>
		public	DetectHardware.HardwareTypes			ScanType;
		/// <summary>
		/// Holds one entry per detected channel; it stays unassigned if the scan throws before it
		/// is built.
		/// </summary>
		public	DetectHardware[]						HardwareFound;
		public	XmlDocument								ScanDetails;

		private	Thread									BackgroundThread;

		public System.Windows.Forms.Label ACTION;
		public System.Windows.Forms.Label ACTION_TITLE;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// ScanType must be set before the form loads, since the scanner thread reads it.
		/// </summary>
		public DetectFaxHardware()
			{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			}

		public DetectFaxHardware( DetectHardware.HardwareTypes DesiredScanType )
			{
			//
			// Required for Windows Form Designer support
			//
			ScanType = DesiredScanType;
			InitializeComponent();
			}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
			{
			if( disposing )
				{
				if (components != null) 
					{
					components.Dispose();
					}
				}
			base.Dispose( disposing );
			}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
			{
					this.ACTION_TITLE = new System.Windows.Forms.Label();
					this.ACTION = new System.Windows.Forms.Label();
					this.SuspendLayout();
					// 
					// ACTION_TITLE
					// 
					this.ACTION_TITLE.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
					this.ACTION_TITLE.Location = new System.Drawing.Point(8, 7);
					this.ACTION_TITLE.Name = "ACTION_TITLE";
					this.ACTION_TITLE.Size = new System.Drawing.Size(363, 23);
					this.ACTION_TITLE.TabIndex = 0;
					this.ACTION_TITLE.Text = "Scanning...";
					this.ACTION_TITLE.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
					// 
					// ACTION
					// 
					this.ACTION.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
					this.ACTION.Location = new System.Drawing.Point(8, 31);
					this.ACTION.Name = "ACTION";
					this.ACTION.Size = new System.Drawing.Size(371, 36);
					this.ACTION.TabIndex = 1;
					this.ACTION.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
					// 
					// DetectFaxHardware
					// 
					this.AutoScaleBaseSize = new System.Drawing.Size(6, 15);
					this.BackColor = System.Drawing.SystemColors.Control;
					this.ClientSize = new System.Drawing.Size(379, 68);
					this.ControlBox = false;
					this.Controls.Add(this.ACTION);
					this.Controls.Add(this.ACTION_TITLE);
					this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
					this.MaximizeBox = false;
					this.MinimizeBox = false;
					this.Name = "DetectFaxHardware";
					this.ShowInTaskbar = false;
					this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
					this.Load += new System.EventHandler(this.DetectFaxHardware_Load);
					this.ResumeLayout(false);

			}
		#endregion

		private void DetectFaxHardware_Load(object sender, System.EventArgs e)
			{
			// Start Background thread
			BackgroundThread = new Thread( new ThreadStart(ScannerThread) );
			// Load runs after the window handle exists, so the thread's Invoke calls have a target
			// to marshal to.
			BackgroundThread.Start();
			}

		private void ScannerThread()
			{
			UpdateNotification CallBack = new UpdateNotification( ShowAction );
			try
				{
				switch (ScanType)
					{
					case DetectHardware.HardwareTypes.Serial :
						ShowAction( "Scanning for Serial Fax Devices", null);
						ConfigureSerialFax SerialScan = new ConfigureSerialFax(CallBack);
						ScanDetails = SerialScan.Detect();
						HardwareFound = new DetectHardware[SerialScan.ChannelCount];
						for (int i=0; i<SerialScan.ChannelCount; i++)
							HardwareFound[i] = SerialScan.GetChannelInfo(i);
						break;

					case DetectHardware.HardwareTypes.Brooktrout :
						ShowAction( "Scanning for Brooktrout Fax Cards", null);
						ConfigureBosManFax BosManScan = new ConfigureBosManFax(CallBack);
						ScanDetails = BosManScan.Detect();
						// With zero channels the error shows for five seconds, and an empty
						// HardwareFound array is still built.
						if (BosManScan.ChannelCount == 0)
							{
							ShowAction( "ERROR", "No Brooktrout channels were detected.");
							Thread.Sleep( 5000 );
							}
						HardwareFound = new DetectHardware[BosManScan.ChannelCount];
						for (int i=0; i<BosManScan.ChannelCount; i++)
							HardwareFound[i] = BosManScan.GetChannelInfo(i);
						break;

					default :
						throw new ApplicationException("No hardware specified to scan");
					}
				}
			catch (Exception e)
				{
				// Any failure, including an unhandled ScanType, stays visible for five seconds
				// before the dialog closes.
				ShowAction("ERROR", e.Message);
				Thread.Sleep( 5000 );
				}

			// Close the dialog
			this.Invoke( new ScanNotification(ScanComplete) );
			}

		public void ShowAction( string Title, string Action )
			{
			UpdateNotification CallBack = new UpdateNotification( DisplayAction );
			// Invoke blocks the scanner thread until DisplayAction has run on the UI thread,
			// because the labels may only be changed there.
			this.Invoke( CallBack, new object[] {Title, Action} );
			}

		public void DisplayAction(string Title, string Action)
			{
			// A null argument leaves its label unchanged, so ShowAction("Scanning for Serial Fax
			// Devices", null) updates only the title.
			if (Title != null)
				ACTION_TITLE.Text = Title;
			if (Action != null)
				ACTION.Text = Action;
			}

		private void ScanComplete()
			{
			Close();
			}
		}
	}
