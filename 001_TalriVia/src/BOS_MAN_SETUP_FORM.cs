/*
 * Windows Forms setup tool: it collects install options, runs a BOS_MAN_DEVICE_SETUP detection
 * pass, and on success rewrites the TalriVia registry tree from the detected modules and channels.
 * The constructor seeds the controls from HKLM registry values, then Load and Closing round-trip
 * window geometry, check boxes and paths through an XML file beside the executable.
 * do_it_all_button_Click moves run_state from IDLE to RUNNING and starts detect, passing
 * output_callback to stream progress text and done_callback to finish the run. done_callback is
 * marshalled onto the UI thread, resets run_state and the buttons, and on success writes the
 * BOS_MAN, ICANFAX and WLOADER keys. The closing flag makes both callbacks return at once after
 * the form starts closing.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Xml;
using System.Text;
using System.IO;

namespace TalriVia
{
	/// <summary>
	/// Main window and program entry point; its fields hold the per-run state shared by the button
	/// handler and the setup callbacks.
	/// </summary>
	public class BOS_MAN_SETUP_FORM : Form
	{
		/// <summary>
		/// do_it_all_button_Click starts a run only from IDLE, and done_callback does its work only
		/// when the state is not IDLE.
		/// </summary>
		private enum RUN_STATE
		{
			IDLE,
			RUNNING,
			CANCELLING,
		}

		/// <summary>
		/// Snapshot that init_settings fills and that is serialized to and from the XML settings
		/// file.
		/// </summary>
		private BOS_MAN_SETUP_SETTINGS settings = new BOS_MAN_SETUP_SETTINGS();
		/// <summary>
		/// Created fresh for each run, read by done_callback, then set back to null when the run
		/// ends.
		/// </summary>
		private BOS_MAN_DEVICE_SETUP bos_man_device_setup = null;
		/// <summary>
		/// Button caption saved before it is changed to "Running", restored in done_callback.
		/// </summary>
		private string saved_do_it_all_button_text;
		/// <summary>
		/// Set in the Closing handler so that late setup callbacks do not touch a closing form.
		/// </summary>
		private bool closing;
		private RUN_STATE run_state = RUN_STATE.IDLE;
		private Label label1;
		private TextBox boston_msi_path_text_box;
		private Button browse_boston_msi_path_button;
		private Button browse_boston_path_button;
		private TextBox boston_path_text_box;
		private Label label2;
		private Button do_it_all_button;
		private Panel panel1;
		private Button done_button;
		private Panel panel2;
		private OUTPUT_TEXT_BOX output_text_box;
		private System.ComponentModel.Container components = null;
		private CheckBox xml_output_check_box;
		private CheckBox verbose_output_check_box;
		private TextBox retry_count_text_box;
        private CheckBox allow_dialing_same_number_check_box;
        private TextBox csid_text_box;
        private Label label12;
        private Label label11;
        private TextBox debug_dir_text_box;
        private Button choose_debug_dir_button;
        private Label label10;
        private ComboBox debug_output_combo_box;
        private Label label9;
        private CheckBox install_boston_msi_check_box;
        
        /// <summary>
        /// Order matters: the registry string is matched against these entries by index, and index
        /// 0 ("NONE") is the fallback.
        /// </summary>
        private static string[] debug_output_strs = { "NONE", "CONSOLE", "FILE" };

		public BOS_MAN_SETUP_FORM()
		{
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            // Defaults under FB_PATH.fb_utils_dir_name; the registry below and then the XML
            // settings in Load may replace them.
            boston_msi_path_text_box.Text = Path.Combine(FB_PATH.fb_utils_dir_name, "Boston.msi");
            boston_path_text_box.Text = Path.Combine(FB_PATH.fb_utils_dir_name, "Boston");
            RegistryKey local_machine_reg_key = Registry.LocalMachine;
			RegistryKey reg_key;
			RegistryKey talrivia_reg_key;

			//
			// Let boston install sub dir default to existing install home, if there
			//
			if ((reg_key = local_machine_reg_key.OpenSubKey(@"SOFTWARE\Brooktrout Technology\Brooktrout System Software")) != null)
			{
				// GetValue keeps the current text as the default, so a missing InstallHome leaves
				// the path from the line above.
				boston_path_text_box.Text = (string)reg_key.GetValue("InstallHome", boston_path_text_box.Text);
				reg_key.Close();
			}

            //
            // load debug_output_combo_box with possible debug output strings
            //
            foreach (string str in debug_output_strs)
            {
                // Filled before the registry is read so FindStringExact below has entries to match
                // against.
                debug_output_combo_box.Items.Add(str);
            }

			//
			// load our attributes based on what there and defaults
			//
			{
                // Used when the BOS_MAN key or its debug_show_output value is missing.
                string debug_show_output_str = "NONE";

                // Keys are opened read-only; OpenSubKey returns null when a key is absent, so each
                // nested read runs only if its key exists.
                if ((talrivia_reg_key = local_machine_reg_key.OpenSubKey("Software\\TalriVia")) != null)
				{
					if ((reg_key = talrivia_reg_key.OpenSubKey("BOS_MAN")) != null)
					{
						csid_text_box.Text = (string)reg_key.GetValue("csid", csid_text_box.Text);
                        debug_show_output_str = (string)reg_key.GetValue("debug_show_output", debug_show_output_str);
                        debug_dir_text_box.Text = (string)reg_key.GetValue("debug_show_file_path", debug_dir_text_box.Text);
						reg_key.Close();
					}
					if ((reg_key = talrivia_reg_key.OpenSubKey("ICANFAX")) != null)
					{
						allow_dialing_same_number_check_box.Checked = get_registry_boolean(reg_key, "allow_dialing_same_number", allow_dialing_same_number_check_box.Checked);
						// ToString lets the retry count be stored as either a string or a number.
						retry_count_text_box.Text = reg_key.GetValue("failed_send_retry_attempts", retry_count_text_box.Text).ToString();
						reg_key.Close();
					}
					talrivia_reg_key.Close();
				}

                {
                    int index;
                    // Trimmed and upper-cased so " console " matches "CONSOLE"; an unknown string
                    // such as "LOG" finds -1 and falls back to index 0.
                    if ((index = debug_output_combo_box.FindStringExact(debug_show_output_str.Trim().ToUpper())) != -1)
                    {
                        debug_output_combo_box.SelectedIndex = index;
                    }
                    else
                    {
                        debug_output_combo_box.SelectedIndex = 0;
                    }
                }
            }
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

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.label1 = new System.Windows.Forms.Label();
            this.boston_msi_path_text_box = new System.Windows.Forms.TextBox();
            this.browse_boston_msi_path_button = new System.Windows.Forms.Button();
            this.browse_boston_path_button = new System.Windows.Forms.Button();
            this.boston_path_text_box = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.do_it_all_button = new System.Windows.Forms.Button();
            this.panel1 = new System.Windows.Forms.Panel();
            this.debug_dir_text_box = new System.Windows.Forms.TextBox();
            this.choose_debug_dir_button = new System.Windows.Forms.Button();
            this.label10 = new System.Windows.Forms.Label();
            this.debug_output_combo_box = new System.Windows.Forms.ComboBox();
            this.label9 = new System.Windows.Forms.Label();
            this.retry_count_text_box = new System.Windows.Forms.TextBox();
            this.allow_dialing_same_number_check_box = new System.Windows.Forms.CheckBox();
            this.csid_text_box = new System.Windows.Forms.TextBox();
            this.label12 = new System.Windows.Forms.Label();
            this.label11 = new System.Windows.Forms.Label();
            this.xml_output_check_box = new System.Windows.Forms.CheckBox();
            this.verbose_output_check_box = new System.Windows.Forms.CheckBox();
            this.install_boston_msi_check_box = new System.Windows.Forms.CheckBox();
            this.done_button = new System.Windows.Forms.Button();
            this.panel2 = new System.Windows.Forms.Panel();
            this.output_text_box = new TalriVia.OUTPUT_TEXT_BOX();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(0, 8);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(136, 23);
            this.label1.TabIndex = 0;
            this.label1.Text = "Boston.msi:";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // boston_msi_path_text_box
            // 
            this.boston_msi_path_text_box.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
            this.boston_msi_path_text_box.Location = new System.Drawing.Point(136, 8);
            this.boston_msi_path_text_box.Name = "boston_msi_path_text_box";
            this.boston_msi_path_text_box.Size = new System.Drawing.Size(400, 20);
            this.boston_msi_path_text_box.TabIndex = 0;
            this.boston_msi_path_text_box.Text = "";
            // 
            // browse_boston_msi_path_button
            // 
            this.browse_boston_msi_path_button.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right));
            this.browse_boston_msi_path_button.Location = new System.Drawing.Point(544, 8);
            this.browse_boston_msi_path_button.Name = "browse_boston_msi_path_button";
            this.browse_boston_msi_path_button.TabIndex = 1;
            this.browse_boston_msi_path_button.Text = "Browse";
            this.browse_boston_msi_path_button.Click += new System.EventHandler(this.browse_boston_msi_path_button_Click);
            // 
            // browse_boston_path_button
            // 
            this.browse_boston_path_button.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right));
            this.browse_boston_path_button.Location = new System.Drawing.Point(544, 32);
            this.browse_boston_path_button.Name = "browse_boston_path_button";
            this.browse_boston_path_button.TabIndex = 3;
            this.browse_boston_path_button.Text = "Browse";
            this.browse_boston_path_button.Click += new System.EventHandler(this.browse_boston_path_button_Click);
            // 
            // boston_path_text_box
            // 
            this.boston_path_text_box.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
            this.boston_path_text_box.Location = new System.Drawing.Point(136, 32);
            this.boston_path_text_box.Name = "boston_path_text_box";
            this.boston_path_text_box.Size = new System.Drawing.Size(400, 20);
            this.boston_path_text_box.TabIndex = 2;
            this.boston_path_text_box.Text = "";
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(0, 32);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(136, 23);
            this.label2.TabIndex = 3;
            this.label2.Text = "Install Boston Sub Dir:";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // do_it_all_button
            // 
            this.do_it_all_button.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.do_it_all_button.Location = new System.Drawing.Point(280, 144);
            this.do_it_all_button.Name = "do_it_all_button";
            this.do_it_all_button.Size = new System.Drawing.Size(72, 23);
            this.do_it_all_button.TabIndex = 7;
            this.do_it_all_button.Text = "Install";
            this.do_it_all_button.Click += new System.EventHandler(this.do_it_all_button_Click);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.debug_dir_text_box);
            this.panel1.Controls.Add(this.choose_debug_dir_button);
            this.panel1.Controls.Add(this.label10);
            this.panel1.Controls.Add(this.debug_output_combo_box);
            this.panel1.Controls.Add(this.label9);
            this.panel1.Controls.Add(this.retry_count_text_box);
            this.panel1.Controls.Add(this.allow_dialing_same_number_check_box);
            this.panel1.Controls.Add(this.csid_text_box);
            this.panel1.Controls.Add(this.label12);
            this.panel1.Controls.Add(this.label11);
            this.panel1.Controls.Add(this.xml_output_check_box);
            this.panel1.Controls.Add(this.verbose_output_check_box);
            this.panel1.Controls.Add(this.install_boston_msi_check_box);
            this.panel1.Controls.Add(this.do_it_all_button);
            this.panel1.Controls.Add(this.label2);
            this.panel1.Controls.Add(this.boston_path_text_box);
            this.panel1.Controls.Add(this.browse_boston_path_button);
            this.panel1.Controls.Add(this.browse_boston_msi_path_button);
            this.panel1.Controls.Add(this.boston_msi_path_text_box);
            this.panel1.Controls.Add(this.label1);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(632, 176);
            this.panel1.TabIndex = 3;
            // 
            // debug_dir_text_box
            // 
            this.debug_dir_text_box.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.debug_dir_text_box.Location = new System.Drawing.Point(328, 112);
            this.debug_dir_text_box.Name = "debug_dir_text_box";
            this.debug_dir_text_box.Size = new System.Drawing.Size(224, 20);
            this.debug_dir_text_box.TabIndex = 33;
            this.debug_dir_text_box.Text = "";
            // 
            // choose_debug_dir_button
            // 
            this.choose_debug_dir_button.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.choose_debug_dir_button.Location = new System.Drawing.Point(560, 112);
            this.choose_debug_dir_button.Name = "choose_debug_dir_button";
            this.choose_debug_dir_button.Size = new System.Drawing.Size(56, 23);
            this.choose_debug_dir_button.TabIndex = 34;
            this.choose_debug_dir_button.Text = "Choose";
            this.choose_debug_dir_button.Click += new System.EventHandler(this.choose_debug_dir_button_Click);
            // 
            // label10
            // 
            this.label10.Location = new System.Drawing.Point(256, 112);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(72, 23);
            this.label10.TabIndex = 36;
            this.label10.Text = "Debug Dir:";
            this.label10.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // debug_output_combo_box
            // 
            this.debug_output_combo_box.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.debug_output_combo_box.Location = new System.Drawing.Point(128, 112);
            this.debug_output_combo_box.Name = "debug_output_combo_box";
            this.debug_output_combo_box.Size = new System.Drawing.Size(104, 21);
            this.debug_output_combo_box.TabIndex = 32;
            // 
            // label9
            // 
            this.label9.Location = new System.Drawing.Point(32, 112);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(88, 23);
            this.label9.TabIndex = 35;
            this.label9.Text = "Debug Output:";
            this.label9.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // retry_count_text_box
            // 
            this.retry_count_text_box.Location = new System.Drawing.Point(580, 80);
            this.retry_count_text_box.Name = "retry_count_text_box";
            this.retry_count_text_box.Size = new System.Drawing.Size(32, 20);
            this.retry_count_text_box.TabIndex = 30;
            this.retry_count_text_box.Text = "3";
            // 
            // allow_dialing_same_number_check_box
            // 
            this.allow_dialing_same_number_check_box.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.allow_dialing_same_number_check_box.Checked = true;
            this.allow_dialing_same_number_check_box.CheckState = System.Windows.Forms.CheckState.Checked;
            this.allow_dialing_same_number_check_box.Location = new System.Drawing.Point(284, 80);
            this.allow_dialing_same_number_check_box.Name = "allow_dialing_same_number_check_box";
            this.allow_dialing_same_number_check_box.Size = new System.Drawing.Size(160, 24);
            this.allow_dialing_same_number_check_box.TabIndex = 29;
            this.allow_dialing_same_number_check_box.Text = "Allow dial same number:";
            this.allow_dialing_same_number_check_box.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // csid_text_box
            // 
            this.csid_text_box.Location = new System.Drawing.Point(140, 80);
            this.csid_text_box.Name = "csid_text_box";
            this.csid_text_box.Size = new System.Drawing.Size(144, 20);
            this.csid_text_box.TabIndex = 27;
            this.csid_text_box.Text = "";
            // 
            // label12
            // 
            this.label12.Location = new System.Drawing.Point(508, 80);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(72, 23);
            this.label12.TabIndex = 31;
            this.label12.Text = "Retry count:";
            this.label12.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label11
            // 
            this.label11.Location = new System.Drawing.Point(20, 80);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(112, 23);
            this.label11.TabIndex = 28;
            this.label11.Text = "CSID for all devices:";
            this.label11.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // xml_output_check_box
            // 
            this.xml_output_check_box.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.xml_output_check_box.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.xml_output_check_box.Location = new System.Drawing.Point(408, 56);
            this.xml_output_check_box.Name = "xml_output_check_box";
            this.xml_output_check_box.Size = new System.Drawing.Size(144, 24);
            this.xml_output_check_box.TabIndex = 10;
            this.xml_output_check_box.Text = "Display Xml:";
            this.xml_output_check_box.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // verbose_output_check_box
            // 
            this.verbose_output_check_box.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.verbose_output_check_box.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.verbose_output_check_box.Location = new System.Drawing.Point(224, 56);
            this.verbose_output_check_box.Name = "verbose_output_check_box";
            this.verbose_output_check_box.Size = new System.Drawing.Size(144, 24);
            this.verbose_output_check_box.TabIndex = 9;
            this.verbose_output_check_box.Text = "Display Verbose:";
            this.verbose_output_check_box.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // install_boston_msi_check_box
            // 
            this.install_boston_msi_check_box.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.install_boston_msi_check_box.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.install_boston_msi_check_box.Checked = true;
            this.install_boston_msi_check_box.CheckState = System.Windows.Forms.CheckState.Checked;
            this.install_boston_msi_check_box.Location = new System.Drawing.Point(8, 56);
            this.install_boston_msi_check_box.Name = "install_boston_msi_check_box";
            this.install_boston_msi_check_box.Size = new System.Drawing.Size(144, 24);
            this.install_boston_msi_check_box.TabIndex = 8;
            this.install_boston_msi_check_box.Text = "Install Boston MSI:";
            this.install_boston_msi_check_box.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // done_button
            // 
            this.done_button.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.done_button.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.done_button.Location = new System.Drawing.Point(256, 8);
            this.done_button.Name = "done_button";
            this.done_button.TabIndex = 0;
            this.done_button.Text = "Done";
            this.done_button.Click += new System.EventHandler(this.done_button_Click);
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.done_button);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel2.Location = new System.Drawing.Point(0, 406);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(632, 40);
            this.panel2.TabIndex = 1;
            // 
            // output_text_box
            // 
            this.output_text_box.BackColor = System.Drawing.SystemColors.Info;
            this.output_text_box.Dock = System.Windows.Forms.DockStyle.Fill;
            this.output_text_box.Font = new System.Drawing.Font("Courier New", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.output_text_box.ForeColor = System.Drawing.SystemColors.InfoText;
            this.output_text_box.HideSelection = false;
            this.output_text_box.Location = new System.Drawing.Point(0, 176);
            this.output_text_box.Name = "output_text_box";
            this.output_text_box.ReadOnly = true;
            this.output_text_box.Size = new System.Drawing.Size(632, 230);
            this.output_text_box.TabIndex = 15;
            this.output_text_box.Text = "";
            // 
            // BOS_MAN_SETUP_FORM
            // 
            this.AcceptButton = this.done_button;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.done_button;
            this.ClientSize = new System.Drawing.Size(632, 446);
            this.Controls.Add(this.output_text_box);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel1);
            this.Name = "BOS_MAN_SETUP_FORM";
            this.Text = "Bos_Man Setup";
            this.Closing += new System.ComponentModel.CancelEventHandler(this.BOS_MAN_SETUP_FORM_Closing);
            this.Load += new System.EventHandler(this.BOS_MAN_SETUP_FORM_Load);
            this.panel1.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.ResumeLayout(false);

        }

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			// The form is built first so the ThreadException handler can be bound to this
			// instance.
			BOS_MAN_SETUP_FORM form = new BOS_MAN_SETUP_FORM();

			// Unhandled UI-thread exceptions are shown in a message box and then the form is
			// closed.
			Application.ThreadException += new ThreadExceptionEventHandler(form.Application_ThreadException);
			Application.Run(form);
		}

		private void init_settings()
		{
			// WindowState is captured before being forced to Normal so that Size and Location
			// record the normal bounds rather than the maximized ones.
			settings.form_window_state = WindowState;
			WindowState = FormWindowState.Normal;
			settings.form_size = Size;
			settings.form_location = Location;
            settings.install_boston_msi = install_boston_msi_check_box.Checked;
			settings.verbose_output = verbose_output_check_box.Checked;
			settings.xml_output = xml_output_check_box.Checked;
            settings.boston_msi_path = boston_msi_path_text_box.Text;
			settings.boston_path = boston_path_text_box.Text;
		}
		
		private void load_settings()
		{
			// settings starts from the current control values before the XML file is applied on
			// top.
			init_settings();
			
			// Any failure, such as no settings file on the first run, is ignored; the controls
			// keep their constructor values and the window stays Normal as init_settings left it.
			try
			{
				// The settings file is the executable path with its extension changed, e.g.
				// C:\tools\setup.exe becomes C:\tools\setup.xml.
				XmlTextReader xml_reader = new XmlTextReader(Path.ChangeExtension(Application.ExecutablePath, ".xml"));
				// A null resolver stops the reader from fetching external DTDs or entities.
				xml_reader.XmlResolver = null;

				xml_reader.MoveToContent();
				FB_XML_DESERIALIZER.deserialize_from_xml(settings, xml_reader);
				// Geometry is applied before WindowState so that a maximized form restores to the
				// saved normal bounds.
				Size = settings.form_size;
				Location = settings.form_location;
				WindowState = settings.form_window_state;
                install_boston_msi_check_box.Checked = settings.install_boston_msi;
				verbose_output_check_box.Checked = settings.verbose_output;
				xml_output_check_box.Checked = settings.xml_output;
				boston_msi_path_text_box.Text = settings.boston_msi_path;
				boston_path_text_box.Text = settings.boston_path;
				xml_reader.Close();
			}
			catch
			{
			}
		}
		
		private void save_settings()
		{
			// Captures the current control values; any write failure is reported in a message box
			// rather than stopping the close.
			init_settings();
			try
			{
				// Overwrites any existing settings file with UTF-8 indented XML.
				XmlTextWriter xml_writer = new XmlTextWriter(Path.ChangeExtension(Application.ExecutablePath, ".xml"), Encoding.UTF8);
				xml_writer.Formatting = Formatting.Indented;
				xml_writer.WriteStartDocument();
				FB_XML_SERIALIZER.serialize_to_xml(settings, xml_writer);
				xml_writer.WriteEndDocument();
				xml_writer.Close();
			}
			catch (Exception e)
			{
				MessageBox.Show(e.ToString());
			}
		}
		
		private void BOS_MAN_SETUP_FORM_Load(object sender, EventArgs e)
		{
			load_settings();
		}

		private void BOS_MAN_SETUP_FORM_Closing(object sender, CancelEventArgs e)
		{
			// Set before saving so that callbacks arriving while the form shuts down return at
			// once.
			closing = true;
			save_settings();
		}

		private void message_box(string image_name, string title, string text)
		{
			// The title is written to the output and the message queue is pumped so the text is
			// painted before the modal box blocks.
			output_text_box.writeln(title);
			Application.DoEvents();
			MessageBox.Show(text, title);
		}
		
		private void error_message_box(string title, string text)
		{
			message_box(@"dead fish.bmp", title, text);
		}

		private void exception_message_box(string title, Exception e)
		{
			error_message_box(title, e.ToString());
		}

		private void Application_ThreadException(object sender, ThreadExceptionEventArgs args)
		{
			// Shows the full exception text, then closes the form, which also saves settings
			// through the Closing handler.
			exception_message_box("Unhandled exception", args.Exception);
			Close();
		}

		private void success_message_box(string title, string text)
		{
			message_box(@"superfish.jpg", title, text);
		}

		private void browse_boston_path_button_Click(object sender, System.EventArgs args)
		{
			FolderBrowserDialog dialog = new FolderBrowserDialog();

			dialog.Description = "Pick path for boston folder";
			dialog.SelectedPath = boston_path_text_box.Text;
			// The text box changes only when the user confirms; Cancel keeps the old path.
			if (dialog.ShowDialog() == DialogResult.OK)
			{
				boston_path_text_box.Text = dialog.SelectedPath;
			}
		}

		private void browse_boston_msi_path_button_Click(object sender, System.EventArgs args)
		{
			OpenFileDialog dialog = new OpenFileDialog();

            // Starts the dialog on the current path so re-browsing begins where the user was.
            dialog.FileName = boston_msi_path_text_box.Text;
            dialog.Title = "Select boston MSI file";
            dialog.DefaultExt = "MSI";
            dialog.Filter = "MSI Files|*.msi|All Files|*.*";
			if (dialog.ShowDialog() == DialogResult.OK)
			{
                boston_msi_path_text_box.Text = dialog.FileName;
			}
		}
	
        private void choose_debug_dir_button_Click(object sender, System.EventArgs args)
        {
            FolderBrowserDialog dialog = new FolderBrowserDialog();

            dialog.Description = "Pick path for bos_man debug";
            dialog.SelectedPath = debug_dir_text_box.Text;
            // As with the other browse buttons, only OK replaces the text.
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                debug_dir_text_box.Text = dialog.SelectedPath;
            }
        }

		/// <summary>
		/// Reads a registry value as text: "true", "yes" or "on" (any case) or exactly "1" give
		/// true, and anything else, e.g. "0" or "2", gives false.
		/// </summary>
		private bool get_registry_boolean(RegistryKey reg_key, string value_name, bool default_value)
		{
			// A missing value returns default_value, whose ToString gives "True" or "False", so
			// the default passes through unchanged.
			string value = reg_key.GetValue(value_name, default_value).ToString().Trim();

			if (string.Compare(value, "TRUE", true) == 0 || string.Compare(value, "YES", true) == 0 || string.Compare(value, "ON", true) == 0 || value == "1")
			{
				return true;
			}
			else
			{
				return false;
			}
		}
		
		/// <summary>
		/// Returns a writable key, creating it when absent, so callers can SetValue and delete
		/// subkeys on the result.
		/// </summary>
		private RegistryKey open_or_create_reg_key(RegistryKey parent_reg_key, string key_name)
		{
			RegistryKey reg_key;
			
			if ((reg_key = parent_reg_key.OpenSubKey(key_name, true)) != null)
			{
				return reg_key;
			}
			else
			{
				return parent_reg_key.CreateSubKey(key_name);
			}
		}

		//
		// fired when device setup is done
		//
		private void done_callback()
		{
			// The form is closing, so its controls must not be touched.
			if (closing)
			{
				return;
			}

			string message;
			BOS_MAN_DEVICE_DETECT_RESULTS bos_man_device_detect_results;
			RegistryKey talrivia_reg_key = null;
			RegistryKey bos_man_reg_key = null;
			RegistryKey icanfax_reg_key = null;
			RegistryKey subkey = null;
			RegistryKey wloader_reg_key = null;
			string[] dll_names;
			string device_driver_name;
			
			//
			// protect the rest of this function from being called more than needed
			//
			lock (this)
			{
				// An IDLE state means this run was already finished, so a repeated done
				// notification is ignored.
				if (run_state == RUN_STATE.IDLE)
				{
					return;
				}
				//
				// some callbacks call us while in other thread than the thread that opened the form
				//
				else if (InvokeRequired)
				{
					// Called from a worker thread: the call is queued to the UI thread and
					// returns; the queued call sees RUNNING and finishes the work.
					BeginInvoke(new DEVICE_SETUP_DONE_CALLBACK(done_callback));
					return;
				}
			}
			
			// Runs only on the UI thread, so updating the state and buttons here needs no lock.
			run_state = RUN_STATE.IDLE;
			do_it_all_button.Text = saved_do_it_all_button_text;
			do_it_all_button.Enabled = true;
			done_button.Enabled = true;
			
			// Detection results may be null, for instance when setup failed early.
			if (bos_man_device_setup.detect_results != null)
			{
				output_text_box.writeln("Detection results:\r\n{0}", bos_man_device_setup.detect_results.ToString());
			}
			
			//
			// if error, ...
			//
			if (bos_man_device_setup.fb_error != null && bos_man_device_setup.fb_error.error_number != 0)
			{
				// if error, tell error message and don't add anything to the registry tree
				message = string.Format("error_number = {0}\r\nerror_message = {1}\r\ndetailed_error_message = {2}", bos_man_device_setup.fb_error.error_number, bos_man_device_setup.fb_error.error_message, bos_man_device_setup.fb_error.detailed_error_message);
				
				// Registry changes happen only on the success branch, so an error leaves the
				// existing registry tree as it was.
				output_text_box.writeln("Error...");
				error_message_box("Error", message);
				output_text_box.writeln(message);
			}
			

			//
			// else, ...
			//
			else
			{
				output_text_box.writeln("Success");
				
				bos_man_device_detect_results = (BOS_MAN_DEVICE_DETECT_RESULTS)bos_man_device_setup.detect_results;

				//
				// update the registry with our findings
				//

				try
				{
					talrivia_reg_key = open_or_create_reg_key(Registry.LocalMachine, @"Software\TalriVia");
					bos_man_reg_key = open_or_create_reg_key(talrivia_reg_key, "BOS_MAN");
					icanfax_reg_key = open_or_create_reg_key(talrivia_reg_key, "ICANFAX");
					
					//
					// just trim csid and assume they know the format
					//
					csid_text_box.Text = csid_text_box.Text.Trim();
					// The trimmed CSID is also written back to the text box so the form shows what
					// was stored.
					bos_man_reg_key.SetValue("csid", csid_text_box.Text);
                    // With no combo selection, "NONE" is stored.
                    bos_man_reg_key.SetValue("debug_show_output", debug_output_combo_box.SelectedItem == null ? "NONE" : debug_output_combo_box.SelectedItem.ToString());
                    bos_man_reg_key.SetValue("debug_show_file_path", debug_dir_text_box.Text);
					bos_man_reg_key.SetValue("boston_path", boston_path_text_box.Text);
										
					//
					// delete all the bos_man_reg_key subkeys
					//
					foreach (string subkey_name in bos_man_reg_key.GetSubKeyNames())
					{
						// All device subkeys are removed first so channels that were not detected
						// this time do not linger.
						bos_man_reg_key.DeleteSubKeyTree(subkey_name);
					}
					
					//
					// get or set the fax_driver_name in the icanfax key to BOS_MAN
					//
					device_driver_name = icanfax_reg_key.GetValue("fax_driver_name", "").ToString().Trim().ToUpper();
					if (device_driver_name == string.Empty)
					{
						device_driver_name = "BOS_MAN";
						icanfax_reg_key.SetValue("fax_driver_name", device_driver_name);
					}
					
					//
					// delete our fax_drivers that are about to get recreated, but preserve fax drivers not using our driver
					//
					foreach (string subkey_name in icanfax_reg_key.GetSubKeyNames())
					{
						bool delete_key = false;
						
						if ((subkey = icanfax_reg_key.OpenSubKey(subkey_name)) != null)
						{
							// A subkey with no fax_driver_name of its own inherits the global
							// name, so when the global driver is BOS_MAN such keys are deleted
							// too; a subkey naming another driver is kept.
							if (string.Compare(subkey.GetValue("fax_driver_name", device_driver_name).ToString().Trim(), "BOS_MAN", true) == 0)
							{
								delete_key = true;
							}
							subkey.Close();
							subkey = null;
						}
						
						if (delete_key)
						{
							icanfax_reg_key.DeleteSubKeyTree(subkey_name);
						}
					}

					//
					// update our icanfax registry keys
					// 
					icanfax_reg_key.SetValue("Queues_Path", "queues");
					// The global values are overwritten on every successful run.
					icanfax_reg_key.SetValue("global_comm_state", "");
					icanfax_reg_key.SetValue("receive_fax_format", "T6");
					icanfax_reg_key.SetValue("post_receive_convert", "false");
					// bool.ToString writes "True" or "False", which get_registry_boolean reads
					// back as true or false.
					icanfax_reg_key.SetValue("allow_dialing_same_number", allow_dialing_same_number_check_box.Checked.ToString());
					// Stored as the entered text; the constructor reads it back with ToString.
					icanfax_reg_key.SetValue("failed_send_retry_attempts", retry_count_text_box.Text);

					//
					// set our bos_man registry keys
					// 
					foreach (BOS_MAN_MODULE_INFO module_info in bos_man_device_detect_results.detected_module_array)
					{
						foreach (BOS_MAN_CHANNEL_INFO channel_info in module_info.channel_array)
						{
							// Two- and three-digit zero padding, e.g. module 1, channel 5 gives
							// "BOS_01_005".
							string device_id = string.Format("BOS_{0:D2}_{1:D3}", channel_info.module_number, channel_info.channel_number);

							// create the module/channel bos_man key and it's appropriate sub keys
							subkey = bos_man_reg_key.CreateSubKey(device_id);
							subkey.SetValue("module_number", channel_info.module_number.ToString());
							subkey.SetValue("channel_number", channel_info.channel_number.ToString());
							subkey.Close();

							//
							// create an module/channel in icanfax key and put a reference to the bos_man key
							//
							subkey = icanfax_reg_key.CreateSubKey(device_id);
							subkey.SetValue("Mode", "FAX_IN, FAX_OUT");
							// When the global driver is something else, each detected channel
							// names BOS_MAN explicitly so it still uses this driver.
							if (device_driver_name != "BOS_MAN")
							{
								subkey.SetValue("fax_driver_name", "BOS_MAN");
							}
							subkey.Close();
							subkey = null;
						}
					}
					
					//
					// set our wloader key
					//
					wloader_reg_key = open_or_create_reg_key(talrivia_reg_key, "WLOADER");
					// Each element is the head of a LOAD_ENTRY chain holding every value of one
					// LOADn key; an element's position becomes its new LOAD number.
					ArrayList load_list = new ArrayList();
					int convert_load_index = -1;
					int bos_man_load_index = -1;
					int icf_main_load_index = -1;
					// LOAD keys are numbered from 1 and scanning stops at the first missing
					// number, e.g. with LOAD1, LOAD2 and LOAD4 present, LOAD4 is never read.
					uint load_number = 1;
					
					//
					// find all our loads, delete them and set our loads into an ordered load_list arraylist
					//
					while ((subkey = wloader_reg_key.OpenSubKey("LOAD" + load_number)) != null)
					{
						// Each value in a LOADn key is one DLL: the value name is a label and the
						// data is the DLL file name.
						dll_names = subkey.GetValueNames();
						if (dll_names != null && dll_names.Length > 0)
						{
							LOAD_ENTRY load_entry = null;
							
							foreach (string dll_name in dll_names)
							{
								string dll_path = (string)subkey.GetValue(dll_name);

								// Marks a DLL as already present, case-insensitively, so the
								// insertion steps below do not add it again.
								if (string.Compare(dll_path, "BOS_MAN.DLL", true) == 0)
								{
									bos_man_load_index = load_list.Count;
								}
								else if (string.Compare(dll_path, "CONVERT.DLL", true) == 0)
								{
									convert_load_index = load_list.Count;
								}
								else if (string.Compare(dll_path, "ICF_MAIN.DLL", true) == 0)
								{
									icf_main_load_index = load_list.Count;
								}

								// The first value of the key becomes the list element, and later
								// values are chained behind it.
								if (load_entry == null)
								{
									load_entry = new LOAD_ENTRY(dll_name, dll_path);
									load_list.Add(load_entry);
								}
								else
								{
									load_entry.next_load_entry = new LOAD_ENTRY(dll_name, dll_path);
									load_entry = load_entry.next_load_entry;
								}
							}
						}
						subkey.Close();
						subkey = null;

						// Every LOAD key read is deleted, because the whole ordered set is
						// rewritten below.
						wloader_reg_key.DeleteSubKeyTree("LOAD" + load_number);
						load_number += 1;
					}
					
					//
					// add bos_man dll to the first load in load list if not found
					//
					if (bos_man_load_index == -1)
					{
						// A missing BOS_MAN.DLL joins the first load group at its head, or becomes
						// the only group when none existed.
						LOAD_ENTRY load_entry = new LOAD_ENTRY("Brooktrout Boston Driver", "BOS_MAN.DLL");
						if (load_list.Count > 0)
						{
							load_entry.next_load_entry = (LOAD_ENTRY)load_list[0];
							load_list[0] = load_entry;
						}
						else
						{
							load_list.Add(load_entry);
						}
					}
					
					//
					// add convert dll first in load list if not found
					//
					if (convert_load_index == -1)
					{
						// load_list is never empty here, since either a load was read or BOS_MAN
						// was just added, so index 0 is safe; CONVERT.DLL becomes the head of the
						// first group.
						LOAD_ENTRY load_entry = new LOAD_ENTRY("Convert", "CONVERT.DLL");
						
						load_entry.next_load_entry = (LOAD_ENTRY)load_list[0];
						load_list[0] = load_entry;
						// Recorded so ICF_MAIN.DLL can be placed in the group after the one
						// holding CONVERT.DLL.
						convert_load_index = 0;
					}
					
					//
					// add icf_main dll second in load list if not found
					//
					if (icf_main_load_index == -1)
					{
						// ICF_MAIN.DLL goes at the head of the group after CONVERT.DLL's group; if
						// that group does not exist a new one is appended, e.g. with two groups
						// and convert at index 1 it becomes LOAD3.
						LOAD_ENTRY load_entry = new LOAD_ENTRY("Icanfax", "ICF_MAIN.DLL");
						
						if (load_list.Count > convert_load_index + 1)
						{
							load_entry.next_load_entry = (LOAD_ENTRY)load_list[convert_load_index + 1];
							load_list[convert_load_index + 1] = load_entry;
						}
						else
						{
							load_list.Add(load_entry);
						}
					}

					//
					// create our now sorted loads
					//
					for (int i = 0; i < load_list.Count; i++)
					{
						LOAD_ENTRY load_entry = (LOAD_ENTRY)load_list[i];
						
						subkey = wloader_reg_key.CreateSubKey("LOAD" + (i+1));
						do
						{
							subkey.SetValue(load_entry.load_name, load_entry.load_value);
						} while ((load_entry = load_entry.next_load_entry) != null);
						subkey.Close();
						subkey = null;
					}
					
					// Cleared after success so a later run does not install the MSI again unless
					// the user re-checks it.
					install_boston_msi_check_box.Checked = false;
					success_message_box("Good Bos_man Install", "You are ready to load Net Satisfaxtion for use with Bos_man");
				}
				finally
				{
					//
					// close all registry keys
					//
					if (subkey != null) subkey.Close();
					// The finally block closes every opened key even if a registry call throws;
					// the exception still propagates after cleanup.
					if (wloader_reg_key != null) wloader_reg_key.Close();
					if (bos_man_reg_key != null) bos_man_reg_key.Close();
					if (icanfax_reg_key != null) icanfax_reg_key.Close();
					if (talrivia_reg_key != null) talrivia_reg_key.Close();
				}
			}
			
			output_text_box.writeln("Done");
			// Dropped so the next Install click builds a new BOS_MAN_DEVICE_SETUP.
			bos_man_device_setup = null;
		}
		
		/// <summary>
		/// Recursively re-indents XML two spaces per level and returns true when this level held a
		/// child element, which decides whether the parent's close tag goes on its own line; e.g.
		/// "&lt;a&gt;&lt;b/&gt;&lt;/a&gt;" becomes "&lt;a&gt;", "\r\n  &lt;b/&gt;",
		/// "\r\n&lt;/a&gt;", while "&lt;a&gt;hi&lt;/a&gt;" stays on one line.
		/// </summary>
		private static bool xml_reader_to_sb(XmlTextReader xml_reader, StringBuilder sb, string indent)
		{
			bool goodElement = false;

			while (xml_reader.Read())
			{
				switch (xml_reader.NodeType)
				{
					case XmlNodeType.Element: // The node is an element.
						string element_name = xml_reader.Name;
						goodElement = true;
						
						// The top level gets no leading line break, so the output does not start
						// with an empty line.
						if (indent != string.Empty)
						{
							sb.AppendFormat("\r\n{0}", indent);
						}

						sb.Append("<");
						sb.Append(element_name);
						
						// Read before walking the attributes, since moving onto an attribute
						// changes which node the reader reports on.
						bool is_empty_element = xml_reader.IsEmptyElement;
						while (xml_reader.MoveToNextAttribute())
						{
							sb.AppendFormat(" {0}=\"{1}\"", xml_reader.Name, xml_reader.Value);
						} 
						
						if (is_empty_element)
						{
							sb.Append(@"/>");
						}
						else
						{
							sb.Append(">");
							// The recursion consumes the element's content up to its matching end
							// tag, then the closing tag is written here.
							if (xml_reader_to_sb(xml_reader, sb, indent + "  "))
							{
								sb.AppendFormat("\r\n{0}</{1}>", indent, element_name);
							}
							else
							{
								sb.AppendFormat("</{0}>", element_name);
							}
						}
						break;
					case XmlNodeType.Text: //Display the text in each element.
						sb.Append(xml_reader.Value);
						break;
					case XmlNodeType.EndElement: //Display the end of the element.
						// Returns to the caller that opened this element, which writes the closing
						// tag.
						return goodElement;
					case XmlNodeType.Attribute:
						break;
				} 
			} 
			return goodElement;
		}
		//
		// fired when device setup outputs text
		//
		private void output_callback(DEVICE_SETUP_OUTPUT_MODE output_mode, string prompt, string str)
		{
			if (closing)
			{
				return;
			}
			
			if (output_mode == DEVICE_SETUP_OUTPUT_MODE.NORMAL)
			{
				// Trailing whitespace and line breaks are stripped before the text is written as a
				// line.
				str = str.TrimEnd('\r', '\n', ' ', '\t');
				output_text_box.writeln(str);
			}
			else if (output_mode == DEVICE_SETUP_OUTPUT_MODE.VERBOSE)
			{
				str = str.TrimEnd('\r', '\n', ' ', '\t');
				output_text_box.writeln_color(Color.Purple, str);
			}
			else if (output_mode == DEVICE_SETUP_OUTPUT_MODE.XML)
			{
				int index;
				// Only XML whose first tag is followed directly by more text, i.e. all on one
				// line, is reformatted; e.g. "<a><b/></a>" is re-indented, while "<a>\r\n..." is
				// shown as it is.
				if ((index = str.IndexOf('>')) != -1)
				{
					index += 1;
					
					// The length check covers a string ending right after its first '>', such as
					// "<a>".
					if (index < str.Length && str[index] != '\r' && str[index] != '\n')
					{
						StringBuilder sb = new StringBuilder();
						XmlTextReader xml_reader = new XmlTextReader(new StringReader(str));
						xml_reader.XmlResolver = null;
						
						xml_reader_to_sb(xml_reader, sb, string.Empty);
						str = sb.ToString();
					}
				}

				output_text_box.writeln_color(Color.Red, str);
			}
		}
		
		//
		// fired when user presses do it all button
		//
		private void do_it_all_button_Click(object sender, System.EventArgs args)
		{
			DEVICE_SETUP_OUTPUT_MODE output_mode;

			lock (this)
			{
				// A run starts only from IDLE; a click during a run just writes "Busy".
				if (run_state == RUN_STATE.IDLE)
				{
					output_text_box.writeln("Installing...");
					if (boston_path_text_box.Text.EndsWith(@"\"))
					{
						// One trailing backslash is removed, e.g. C:\Boston\ becomes C:\Boston.
						boston_path_text_box.Text = boston_path_text_box.Text.Substring(0, boston_path_text_box.Text.Length - 1);
					}
					saved_do_it_all_button_text = do_it_all_button.Text;
					do_it_all_button.Enabled = false;
					done_button.Enabled = false;
					do_it_all_button.Text = "Running";
					// The modes are combined as bit flags, so verbose and XML output add to the
					// normal output.
					output_mode = DEVICE_SETUP_OUTPUT_MODE.NORMAL;
					if (verbose_output_check_box.Checked)
					{
						output_mode |= DEVICE_SETUP_OUTPUT_MODE.VERBOSE;
					}
					if (xml_output_check_box.Checked)
					{
						output_mode |= DEVICE_SETUP_OUTPUT_MODE.XML;
					}
					
					bos_man_device_setup = new BOS_MAN_DEVICE_SETUP(install_boston_msi_check_box.Checked, boston_msi_path_text_box.Text, boston_path_text_box.Text);
					
					// RUNNING is set before detect so a done_callback that arrives immediately is
					// not dropped by its IDLE check.
					run_state = RUN_STATE.RUNNING;
					bos_man_device_setup.detect(new DEVICE_SETUP_DONE_CALLBACK(this.done_callback), new DEVICE_SETUP_OUTPUT_CALLBACK(this.output_callback), output_mode);
				}
				else
				{
					output_text_box.writeln("Busy");
				}
			}
		}
		
		//
		// fired when user presses done button
		//
		private void done_button_Click(object sender, System.EventArgs args)
		{
			// Closing raises the Closing event, which saves settings; the button is disabled while
			// a run is in progress.
			Close();
		}

        //
        // helper class that represents a wloader load
        //
        private class LOAD_ENTRY
        {
            /// <summary>
            /// One registry value of a LOADn key: load_name is the value name and load_value its
            /// data.
            /// </summary>
            public string load_name;
            public string load_value;
            /// <summary>
            /// Next value in the same LOADn key, or null at the end of the chain.
            /// </summary>
            public LOAD_ENTRY next_load_entry;

            public LOAD_ENTRY(string load_name, string load_value)
            {
                this.load_name = load_name;
                this.load_value = load_value;
            }
        }
	}
}
