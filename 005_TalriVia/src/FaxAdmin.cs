/*
 * Main window of the fax administration tool. Load creates the FaxAPI connection. After that, the
 * 2-second REFRESH_TIMER and every button handler call RefreshStatus, which reads the service
 * state and, while the service runs, each queue's message and change counts. The send, broadcast
 * and API buttons open modal dialogs and refresh when those close. The log button writes the queue
 * picked in LOG_QUEUE to a CSV or xml file through LogQueue.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;

namespace TalriVia
{
	/// <summary>
	/// FaxAdmin's main window: the fax service's state and queue counts, and the screens that send faxes,
	/// broadcast, run API commands and log a queue.
	/// </summary>
	public class FaxAdmin : System.Windows.Forms.Form
	{
		/// <summary>
		/// SERVICE_STATE_NUM: 1-Stopped, 2-Starting, 3-Waiting (for Port Manager init to complete), 4-Running, 5-Shutting down
		/// </summary>
		private static string[] ServiceStates = { "", "Stopped", "Starting", "Waiting", "Running", "Shutting down" };
		/// <summary>
		/// Stays null if FaxAPI's constructor throws in Load, which is why FormClosed checks it
		/// before disposing.
		/// </summary>
		private FaxAPI FAXAPI;

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.GroupBox GROUPBOX_SERVICE;
		private System.Windows.Forms.Label LABEL_SERVICE_STATE;
		private System.Windows.Forms.Button BUTTON_START;
		private System.Windows.Forms.Button BUTTON_STOP;
		private System.Windows.Forms.ListView QUEUE_COUNTS;
		private System.Windows.Forms.ColumnHeader COL_QUEUE;
		private System.Windows.Forms.ColumnHeader COL_COUNT;
		private System.Windows.Forms.ColumnHeader COL_CHANGES;
		private System.Windows.Forms.Button BUTTON_SEND_FAX;
		private System.Windows.Forms.Button BUTTON_BROADCAST;
		private System.Windows.Forms.Button BUTTON_FAX_API;
		private System.Windows.Forms.GroupBox GROUPBOX_LOG;
		private System.Windows.Forms.ComboBox LOG_QUEUE;
		private System.Windows.Forms.CheckBox LOG_DELETE;
		private System.Windows.Forms.Button BUTTON_LOG;
		private System.Windows.Forms.SaveFileDialog SAVE_FILE_DIALOG;
		private System.Windows.Forms.Timer REFRESH_TIMER;

		[STAThread]
		static void Main()
		{
			Application.EnableVisualStyles();
			Application.Run(new FaxAdmin());
		}

		public FaxAdmin()
		{
			InitializeComponent();
			// One list row is added per Q_ID member, in enum order. The Tag keeps the enum value
			// so RefreshStatus can ask for that queue's counts without parsing the row text. The
			// combo gets the same names, and its text is what ProcessMessages receives.
			foreach (Q_ID q in Enum.GetValues(typeof(Q_ID)))
			{
				ListViewItem item = new ListViewItem(new string[] { q.ToString(), "", "" });
				item.Tag = q;
				QUEUE_COUNTS.Items.Add(item);
				LOG_QUEUE.Items.Add(q.ToString());
			}
			LOG_QUEUE.Text = Q_ID.Q_ID_SENT.ToString();
		}

		#region Formatters of queue entry fields
		/// <summary>
		/// START_TIME (seconds since 1970, UTC) as local time in the given DateTime format.
		/// </summary>
		public static string GetMessageTime(string value, string fmt)
		{
			long seconds;
			// Anything that is not a whole number, such as an empty field, comes back unchanged.
			// For example, "86400" is one day after the epoch, 2 January 1970 00:00 UTC, which is
			// then shown in the machine's time zone.
			if (!long.TryParse(value, out seconds))
				return value;
			return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(seconds).ToLocalTime().ToString(fmt);
		}

		/// <summary>
		/// IMAGE_TRANSFER_METHOD, one of the FAX_TRANSFER_TYPES masks (009 fb_defs.cs).
		/// </summary>
		public static string GetImageTransferType(string code)
		{
			// Only single masks have names. A combination such as "3", or any unknown code, is
			// returned as given.
			switch (code)
			{
				case "1": return "Fax";
				case "2": return "Fax ECM";
				case "4": return "Intel File";
				case "8": return "CCITT File";
				case "16": return "GammaFax File";
				case "32": return "V.34";
			}
			return code;
		}

		/// <summary>
		/// The T.30 DIS frame's facsimile information field (hex octets, bit 1 the low bit of the first)
		/// as the capabilities it names.
		/// </summary>
		public static string GetDis(string dis)
		{
			List<byte> fif = new List<byte>();
			string hex = "";
			// Hex digits are gathered in pairs, and any other character ends a pending single
			// digit. So both "002C" and "0 2C" give the bytes 00 and 2C, and a lone trailing digit
			// is kept by the check after the loop.
			foreach (char c in dis)
			{
				if (Uri.IsHexDigit(c))
					hex += c;
				if (hex.Length == 2 || (hex.Length == 1 && !Uri.IsHexDigit(c)))
				{
					fif.Add(Convert.ToByte(hex, 16));
					hex = "";
				}
			}
			if (hex.Length > 0)
				fif.Add(Convert.ToByte(hex, 16));

			List<string> caps = new List<string>();
			// The checks are skipped when the field is too short to hold those bits. For example,
			// a second byte of 0x2C gives (0x2C >> 2) & 0x0F = 0x0B, which adds V.17 14400, and
			// bits 15 and 16 are clear. A value not in the switch adds no speed.
			if (fif.Count >= 2)
			{
				switch ((fif[1] >> 2) & 0x0F) // bits 11-14
				{
					case 0x0: caps.Add("V.27ter 2400"); break;
					case 0x2: caps.Add("V.27ter 4800"); break;
					case 0x1: caps.Add("V.29 9600"); break;
					case 0x3: caps.Add("V.29 9600"); break;
					case 0xB: caps.Add("V.17 14400"); break;
				}
				if ((fif[1] & 0x40) != 0) // bit 15
					caps.Add("Fine");
				if ((fif[1] & 0x80) != 0) // bit 16
					caps.Add("2-D");
			}
			if (fif.Count >= 4)
			{
				if ((fif[3] & 0x04) != 0) // bit 27
					caps.Add("ECM");
				if ((fif[3] & 0x40) != 0) // bit 31
					caps.Add("T.6");
			}
			return String.Join(", ", caps.ToArray());
		}
		#endregion

		/// <summary>
		/// If FaxAPI cannot be created, the error is shown and the timer is never started, so no
		/// status is ever displayed.
		/// </summary>
		private void FaxAdmin_Load(object sender, System.EventArgs e)
		{
			try
			{
				FAXAPI = new FaxAPI();
			}
			catch (Exception x)
			{
				MessageBox.Show(x.ToString());
				return;
			}
			RefreshStatus();
			REFRESH_TIMER.Start();
		}

		/// <summary>
		/// Shows the service state, and the queue counts while it runs.
		/// </summary>
		private void RefreshStatus()
		{
			try
			{
				int state = Convert.ToInt32(FAXAPI.GetServiceState().DocumentElement.SelectSingleNode("SERVICE_STATE_NUM").InnerText);
				// A state outside 1 to 5 is shown as its number, including 0, whose table entry is
				// empty.
				LABEL_SERVICE_STATE.Text = state > 0 && state < ServiceStates.Length ? ServiceStates[state] : state.ToString();
				BUTTON_START.Enabled = FAXAPI.ServiceStopped();
				BUTTON_STOP.Enabled = FAXAPI.ServiceRunning();
				// Counts are read only when the Stop button is enabled, which was set from
				// ServiceRunning just above; otherwise both count columns are blanked. An
				// exception from any of these calls becomes the state label's text, and the
				// buttons keep whatever they were last set to.
				if (BUTTON_STOP.Enabled)
					FAXAPI.GetQueueCounts();
				foreach (ListViewItem item in QUEUE_COUNTS.Items)
				{
					item.SubItems[1].Text = BUTTON_STOP.Enabled ? FAXAPI.GetQueueCounts((Q_ID)item.Tag).ToString() : "";
					item.SubItems[2].Text = BUTTON_STOP.Enabled ? FAXAPI.GetQueueChangeCounts((Q_ID)item.Tag).ToString() : "";
				}
			}
			catch (Exception x)
			{
				LABEL_SERVICE_STATE.Text = x.Message;
			}
		}

		private void REFRESH_TIMER_Tick(object sender, System.EventArgs e)
		{
			RefreshStatus();
		}

		private void BUTTON_START_Click(object sender, System.EventArgs e)
		{
			// StartService reports failure by returning false, while StopService below reports it
			// by throwing.
			if (!FAXAPI.StartService())
				MessageBox.Show(this, "The fax service could not be started.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
			RefreshStatus();
		}

		private void BUTTON_STOP_Click(object sender, System.EventArgs e)
		{
			try
			{
				FAXAPI.StopService();
			}
			catch (Exception x)
			{
				MessageBox.Show(this, x.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			RefreshStatus();
		}

		private void BUTTON_SEND_FAX_Click(object sender, System.EventArgs e)
		{
			new FaxNew().ShowDialog(this);
			RefreshStatus();
		}

		private void BUTTON_BROADCAST_Click(object sender, System.EventArgs e)
		{
			new SendBroadCast().ShowDialog(this);
			RefreshStatus();
		}

		private void BUTTON_FAX_API_Click(object sender, System.EventArgs e)
		{
			new FaxAPITest().ShowDialog(this);
			RefreshStatus();
		}

		private void BUTTON_LOG_Click(object sender, System.EventArgs e)
		{
			// Clearing the name keeps the dialog from proposing the previous file. RefreshStatus
			// follows because logging with delete checked can change the counts.
			SAVE_FILE_DIALOG.FileName = "";
			if (SAVE_FILE_DIALOG.ShowDialog(this) == DialogResult.OK)
			{
				WriteQueueLog(SAVE_FILE_DIALOG.FileName);
				RefreshStatus();
			}
		}

		/// <summary>
		/// Logs the chosen queue to an .xml file, else to a CSV file, deleting the logged messages when asked.
		/// </summary>
		private void WriteQueueLog(string FileName)
		{
			LogQueue log;
			// The extension is compared in lower case, so .XML also picks xml. Any other name,
			// with or without an extension, gets CSV with a header line. The Log element is opened
			// before LogQueue takes the writer.
			if (Path.GetExtension(FileName).ToLower() == ".xml")
			{
				XmlTextWriter writer = new XmlTextWriter(FileName, Encoding.UTF8);
				writer.WriteStartElement("Log");
				log = new LogQueue(writer);
			}
			else
			{
				log = new LogQueue(new StreamWriter(FileName, false, Encoding.UTF8));
				log.WriteCSVHeaderLine();
			}
			try
			{
				log.ProcessMessages(LOG_QUEUE.Text, LOG_DELETE.Checked);
			}
			catch (Exception x)
			{
				MessageBox.Show(this, x.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			finally
			{
				// Close runs in finally, so it also runs after a failed ProcessMessages whose
				// error was shown.
				log.Close();
			}
		}

		private void FaxAdmin_FormClosed(object sender, FormClosedEventArgs e)
		{
			// The timer stops first so that no tick calls into FAXAPI after it is disposed.
			REFRESH_TIMER.Stop();
			if (FAXAPI != null)
				FAXAPI.Dispose();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.GROUPBOX_SERVICE = new System.Windows.Forms.GroupBox();
			this.LABEL_SERVICE_STATE = new System.Windows.Forms.Label();
			this.BUTTON_START = new System.Windows.Forms.Button();
			this.BUTTON_STOP = new System.Windows.Forms.Button();
			this.QUEUE_COUNTS = new System.Windows.Forms.ListView();
			this.COL_QUEUE = new System.Windows.Forms.ColumnHeader();
			this.COL_COUNT = new System.Windows.Forms.ColumnHeader();
			this.COL_CHANGES = new System.Windows.Forms.ColumnHeader();
			this.BUTTON_SEND_FAX = new System.Windows.Forms.Button();
			this.BUTTON_BROADCAST = new System.Windows.Forms.Button();
			this.BUTTON_FAX_API = new System.Windows.Forms.Button();
			this.GROUPBOX_LOG = new System.Windows.Forms.GroupBox();
			this.LOG_QUEUE = new System.Windows.Forms.ComboBox();
			this.LOG_DELETE = new System.Windows.Forms.CheckBox();
			this.BUTTON_LOG = new System.Windows.Forms.Button();
			this.SAVE_FILE_DIALOG = new System.Windows.Forms.SaveFileDialog();
			this.REFRESH_TIMER = new System.Windows.Forms.Timer(this.components);
			this.GROUPBOX_SERVICE.SuspendLayout();
			this.GROUPBOX_LOG.SuspendLayout();
			this.SuspendLayout();
			// 
			// GROUPBOX_SERVICE
			// 
			this.GROUPBOX_SERVICE.Controls.Add(this.LABEL_SERVICE_STATE);
			this.GROUPBOX_SERVICE.Controls.Add(this.BUTTON_START);
			this.GROUPBOX_SERVICE.Controls.Add(this.BUTTON_STOP);
			this.GROUPBOX_SERVICE.Controls.Add(this.QUEUE_COUNTS);
			this.GROUPBOX_SERVICE.Location = new System.Drawing.Point(12, 12);
			this.GROUPBOX_SERVICE.Name = "GROUPBOX_SERVICE";
			this.GROUPBOX_SERVICE.Size = new System.Drawing.Size(360, 190);
			this.GROUPBOX_SERVICE.TabIndex = 0;
			this.GROUPBOX_SERVICE.TabStop = false;
			this.GROUPBOX_SERVICE.Text = "Fax Service";
			// 
			// LABEL_SERVICE_STATE
			// 
			this.LABEL_SERVICE_STATE.Location = new System.Drawing.Point(10, 24);
			this.LABEL_SERVICE_STATE.Name = "LABEL_SERVICE_STATE";
			this.LABEL_SERVICE_STATE.Size = new System.Drawing.Size(178, 13);
			this.LABEL_SERVICE_STATE.TabIndex = 0;
			// 
			// BUTTON_START
			// 
			this.BUTTON_START.Location = new System.Drawing.Point(194, 19);
			this.BUTTON_START.Name = "BUTTON_START";
			this.BUTTON_START.Size = new System.Drawing.Size(75, 23);
			this.BUTTON_START.TabIndex = 1;
			this.BUTTON_START.Text = "St&art";
			this.BUTTON_START.UseVisualStyleBackColor = true;
			this.BUTTON_START.Click += new System.EventHandler(this.BUTTON_START_Click);
			// 
			// BUTTON_STOP
			// 
			this.BUTTON_STOP.Location = new System.Drawing.Point(275, 19);
			this.BUTTON_STOP.Name = "BUTTON_STOP";
			this.BUTTON_STOP.Size = new System.Drawing.Size(75, 23);
			this.BUTTON_STOP.TabIndex = 2;
			this.BUTTON_STOP.Text = "St&op";
			this.BUTTON_STOP.UseVisualStyleBackColor = true;
			this.BUTTON_STOP.Click += new System.EventHandler(this.BUTTON_STOP_Click);
			// 
			// QUEUE_COUNTS
			// 
			this.QUEUE_COUNTS.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
									this.COL_QUEUE,
									this.COL_COUNT,
									this.COL_CHANGES});
			this.QUEUE_COUNTS.Location = new System.Drawing.Point(10, 50);
			this.QUEUE_COUNTS.Name = "QUEUE_COUNTS";
			this.QUEUE_COUNTS.Size = new System.Drawing.Size(340, 130);
			this.QUEUE_COUNTS.TabIndex = 3;
			this.QUEUE_COUNTS.UseCompatibleStateImageBehavior = false;
			this.QUEUE_COUNTS.View = System.Windows.Forms.View.Details;
			// 
			// COL_QUEUE
			// 
			this.COL_QUEUE.Text = "Queue";
			this.COL_QUEUE.Width = 160;
			// 
			// COL_COUNT
			// 
			this.COL_COUNT.Text = "Messages";
			this.COL_COUNT.Width = 80;
			// 
			// COL_CHANGES
			// 
			this.COL_CHANGES.Text = "Changes";
			this.COL_CHANGES.Width = 80;
			// 
			// BUTTON_SEND_FAX
			// 
			this.BUTTON_SEND_FAX.Location = new System.Drawing.Point(384, 20);
			this.BUTTON_SEND_FAX.Name = "BUTTON_SEND_FAX";
			this.BUTTON_SEND_FAX.Size = new System.Drawing.Size(110, 23);
			this.BUTTON_SEND_FAX.TabIndex = 1;
			this.BUTTON_SEND_FAX.Text = "&Send Fax...";
			this.BUTTON_SEND_FAX.UseVisualStyleBackColor = true;
			this.BUTTON_SEND_FAX.Click += new System.EventHandler(this.BUTTON_SEND_FAX_Click);
			// 
			// BUTTON_BROADCAST
			// 
			this.BUTTON_BROADCAST.Location = new System.Drawing.Point(384, 49);
			this.BUTTON_BROADCAST.Name = "BUTTON_BROADCAST";
			this.BUTTON_BROADCAST.Size = new System.Drawing.Size(110, 23);
			this.BUTTON_BROADCAST.TabIndex = 2;
			this.BUTTON_BROADCAST.Text = "&Broadcast...";
			this.BUTTON_BROADCAST.UseVisualStyleBackColor = true;
			this.BUTTON_BROADCAST.Click += new System.EventHandler(this.BUTTON_BROADCAST_Click);
			// 
			// BUTTON_FAX_API
			// 
			this.BUTTON_FAX_API.Location = new System.Drawing.Point(384, 78);
			this.BUTTON_FAX_API.Name = "BUTTON_FAX_API";
			this.BUTTON_FAX_API.Size = new System.Drawing.Size(110, 23);
			this.BUTTON_FAX_API.TabIndex = 3;
			this.BUTTON_FAX_API.Text = "Fax &API...";
			this.BUTTON_FAX_API.UseVisualStyleBackColor = true;
			this.BUTTON_FAX_API.Click += new System.EventHandler(this.BUTTON_FAX_API_Click);
			// 
			// GROUPBOX_LOG
			// 
			this.GROUPBOX_LOG.Controls.Add(this.LOG_QUEUE);
			this.GROUPBOX_LOG.Controls.Add(this.LOG_DELETE);
			this.GROUPBOX_LOG.Controls.Add(this.BUTTON_LOG);
			this.GROUPBOX_LOG.Location = new System.Drawing.Point(12, 208);
			this.GROUPBOX_LOG.Name = "GROUPBOX_LOG";
			this.GROUPBOX_LOG.Size = new System.Drawing.Size(482, 52);
			this.GROUPBOX_LOG.TabIndex = 4;
			this.GROUPBOX_LOG.TabStop = false;
			this.GROUPBOX_LOG.Text = "Queue Log";
			// 
			// LOG_QUEUE
			// 
			this.LOG_QUEUE.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.LOG_QUEUE.Location = new System.Drawing.Point(10, 20);
			this.LOG_QUEUE.Name = "LOG_QUEUE";
			this.LOG_QUEUE.Size = new System.Drawing.Size(160, 21);
			this.LOG_QUEUE.TabIndex = 0;
			// 
			// LOG_DELETE
			// 
			this.LOG_DELETE.AutoSize = true;
			this.LOG_DELETE.Location = new System.Drawing.Point(180, 22);
			this.LOG_DELETE.Name = "LOG_DELETE";
			this.LOG_DELETE.Size = new System.Drawing.Size(160, 17);
			this.LOG_DELETE.TabIndex = 1;
			this.LOG_DELETE.Text = "&Delete logged messages";
			this.LOG_DELETE.UseVisualStyleBackColor = true;
			// 
			// BUTTON_LOG
			// 
			this.BUTTON_LOG.Location = new System.Drawing.Point(372, 18);
			this.BUTTON_LOG.Name = "BUTTON_LOG";
			this.BUTTON_LOG.Size = new System.Drawing.Size(100, 23);
			this.BUTTON_LOG.TabIndex = 2;
			this.BUTTON_LOG.Text = "&Log Queue...";
			this.BUTTON_LOG.UseVisualStyleBackColor = true;
			this.BUTTON_LOG.Click += new System.EventHandler(this.BUTTON_LOG_Click);
			// 
			// SAVE_FILE_DIALOG
			// 
			this.SAVE_FILE_DIALOG.Filter = "CSV|*.csv|XML|*.xml";
			this.SAVE_FILE_DIALOG.Title = "Save Queue Log";
			// 
			// REFRESH_TIMER
			// 
			this.REFRESH_TIMER.Interval = 2000;
			this.REFRESH_TIMER.Tick += new System.EventHandler(this.REFRESH_TIMER_Tick);
			// 
			// FaxAdmin
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(506, 272);
			this.Controls.Add(this.GROUPBOX_LOG);
			this.Controls.Add(this.BUTTON_FAX_API);
			this.Controls.Add(this.BUTTON_BROADCAST);
			this.Controls.Add(this.BUTTON_SEND_FAX);
			this.Controls.Add(this.GROUPBOX_SERVICE);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.Name = "FaxAdmin";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "FaxAdmin";
			this.Load += new System.EventHandler(this.FaxAdmin_Load);
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.FaxAdmin_FormClosed);
			this.GROUPBOX_SERVICE.ResumeLayout(false);
			this.GROUPBOX_LOG.ResumeLayout(false);
			this.GROUPBOX_LOG.PerformLayout();
			this.ResumeLayout(false);
		}
		#endregion
	}
}
