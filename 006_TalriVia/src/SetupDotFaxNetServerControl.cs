/*
 * Edits IP fax (SIP T.38) server settings held in DotFaxServerConfig, taken from the
 * SetupFaxHardware passed in the control's Tag. control_enter loads that object and fills the
 * controls through set_gui_from_DOTFAX_NET_SERVER_CONFIG. The port spinners, registration and T38
 * checkboxes write into it as they change, and the port handlers keep the three port counts' sum
 * within the licensed IP fax port count. UpdateDotFaxNetServerSettings copies the grid, registrar
 * fields, codecs and counts back when the page is left, before Advanced opens, and on Apply. Apply
 * then stops the service, saves and optionally restarts it through GetNextActionMessage, stepped
 * by NextAction.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.ServiceProcess;
using System.Diagnostics;
using porta_fax_dotnet;

namespace TalriVia
{
    public partial class SetupDotFaxNetServerControl : SETUP_USER_CONTROL, ActionDialog_Interface
    {

        /// <summary>
        /// Taken from Tag in control_enter; comparing it with Tag tells whether the page was
        /// already loaded for this hardware. It stays null until the first entry, which is why
        /// is_page_ok_to_leave checks it.
        /// </summary>
        SetupFaxHardware SFH;
        /// <summary>
        /// Set only outside wizard mode, when a listed active service's loader config filename
        /// matches the settings XML filename. ApplyButton is made visible only in that case, so
        /// ApplyButton_Click and GetNextActionMessage can rely on it.
        /// </summary>
        ACTIVE_SERVICE ps_act_svc_in_setup_mode;
        /// <summary>
        /// The object read from SFH.DriversConfig.ps_xml.ps.DotFaxServerConfig on entry. Several
        /// handlers change its mode bits and port counts as soon as a control changes, so it is not
        /// only a snapshot built at save time.
        /// </summary>
        DOTFAX_COMMUNICATOR_SETTINGS DotFaxServerConfig;
        /// <summary>
        /// Compared with SFH.LicensedIPFaxPortCount when the page is re-entered with the same
        /// hardware, to decide whether the port counts must be reset.
        /// </summary>
        int LicensedPortCount;
        /// <summary>
        /// Kept so GetNextActionMessage can hide and reshow the dialog around its start-service
        /// question.
        /// </summary>
        ActionDialog saving_AD;
        /// <summary>
        /// Step counter for GetNextActionMessage: 0 returns the stopping message, 1 stops the
        /// service, 2 saves and asks, 3 starts the service.
        /// </summary>
        int NextAction;
        /// <summary>
        /// Row under the last right-click in the grid, or -1 when that click missed every row; the
        /// context menu items act on this index.
        /// </summary>
        int RowHit = -1;



        public SetupDotFaxNetServerControl()
        {
            InitializeComponent();
        }


        /// <summary>
        /// Caps all three spinners at the license and, if the spinners together exceed it, moves
        /// every port into send-and-receive. Example: license 4 with 2 receive, 1 send-and-receive
        /// and 2 send (total 5) becomes 0, 4, 0. In each chained assignment the config field is set
        /// before the spinner, so the ValueChanged handler finds them equal and does nothing.
        /// </summary>
        void ResetPortCounts()
        {
            ReceivePortCountNumericUpDown.Maximum = SendPortCountNumericUpDown.Maximum = SendAndReceivePortCountNnumericUpDown.Maximum = SFH.LicensedIPFaxPortCount;

            if (TotalPortCount > SFH.LicensedIPFaxPortCount)
            {
                ReceivePortCountNumericUpDown.Value = DotFaxServerConfig.porta_fax_config.config_unmanaged.receive_device_count = 0;
                SendAndReceivePortCountNnumericUpDown.Value = DotFaxServerConfig.porta_fax_config.config_unmanaged.send_and_receive_device_count = (uint)SFH.LicensedIPFaxPortCount;
                SendPortCountNumericUpDown.Value = DotFaxServerConfig.porta_fax_config.config_unmanaged.send_device_count = 0;
            }
            else
            {
                // Within the license only the send-and-receive spinner is refreshed from config.
                SendAndReceivePortCountNnumericUpDown.Value = DotFaxServerConfig.porta_fax_config.config_unmanaged.send_and_receive_device_count;
            }
        }



        /// <summary>
        /// Sums the spinners, not the config fields; the two can differ while a ValueChanged
        /// handler is borrowing or reverting.
        /// </summary>
        public int TotalPortCount
        {
            get
            {
                return (int)(ReceivePortCountNumericUpDown.Value + SendAndReceivePortCountNnumericUpDown.Value + SendPortCountNumericUpDown.Value);
            }
        }



        /// <summary>
        /// Copies control state into DotFaxServerConfig and stores it back on SFH. It runs through
        /// is_page_ok_to_leave (page leave, wizard Next, Apply) and directly before the Advanced
        /// form opens.
        /// </summary>
        public void UpdateDotFaxNetServerSettings()
        {
            // With no rows, sip_remotes_array becomes an empty array.
            if (SIPRemoteGridView.RowCount > 0)
            {
                // Sized by RowCount and filled by walking the binding source in order, so the grid
                // order set with Move Up and Move Down becomes the array order.
                PORTA_FAX_SIP_REMOTE[] remotes = new PORTA_FAX_SIP_REMOTE[SIPRemoteGridView.RowCount];
                int i = 0;
                foreach (SIPRemote R in (BindingSource)SIPRemoteGridView.DataSource)
                {
                    remotes[i++] = R.Remote;
                }
                DotFaxServerConfig.porta_fax_config.sip_remotes_array = remotes;
            }
            else
            {
                DotFaxServerConfig.porta_fax_config.sip_remotes_array = new PORTA_FAX_SIP_REMOTE[0];
            }
            // The registrar strings are written only while registration is on; when it is off the
            // mode bit is cleared but the old strings stay in config.
            if (EnableSIPRegistrationCheckBox.Checked)
            {
                DotFaxServerConfig.porta_fax_config.config_unmanaged.mode |= PORTA_FAX_CONFIG_MODES.PORTA_FAX_CONFIG_MODE_SIP_REGISTRATION;
                DotFaxServerConfig.porta_fax_config.config_unmanaged.sip_registrar_str = RegistrarServerNameTextBox.Text;
                DotFaxServerConfig.porta_fax_config.config_unmanaged.sip_registrar_user_name_str = RegistrarServerUserNameTextBox.Text;
                DotFaxServerConfig.porta_fax_config.config_unmanaged.sip_registrar_password_str = RegistrarServerPssswordTextBox.Text;
            }
            else
            {
                DotFaxServerConfig.porta_fax_config.config_unmanaged.mode &= (~PORTA_FAX_CONFIG_MODES.PORTA_FAX_CONFIG_MODE_SIP_REGISTRATION);
            }
            // Each codec checkbox sets or clears only its own bit, leaving every other
            // allowed_audio_types bit as it was.
            if (G711ALawCheckBox.Checked)
                DotFaxServerConfig.porta_fax_config.config_unmanaged.allowed_audio_types |= AUDIO_TYPES.AUDIO_TYPE_G711_ALAW;
            else
                DotFaxServerConfig.porta_fax_config.config_unmanaged.allowed_audio_types &= ~AUDIO_TYPES.AUDIO_TYPE_G711_ALAW;
            if (G711ULawCheckBox.Checked)
                DotFaxServerConfig.porta_fax_config.config_unmanaged.allowed_audio_types |= AUDIO_TYPES.AUDIO_TYPE_G711_MUNLAW;
            else
                DotFaxServerConfig.porta_fax_config.config_unmanaged.allowed_audio_types &= ~AUDIO_TYPES.AUDIO_TYPE_G711_MUNLAW;
            if (G729CheckBox.Checked)
                DotFaxServerConfig.porta_fax_config.config_unmanaged.allowed_audio_types |= AUDIO_TYPES.AUDIO_TYPE_G729;
            else
                DotFaxServerConfig.porta_fax_config.config_unmanaged.allowed_audio_types &= ~AUDIO_TYPES.AUDIO_TYPE_G729;

            // The spinners keep the default minimum of zero, so these uint casts cannot go
            // negative.
            DotFaxServerConfig.porta_fax_config.config_unmanaged.receive_device_count = (uint)ReceivePortCountNumericUpDown.Value;
            DotFaxServerConfig.porta_fax_config.config_unmanaged.send_and_receive_device_count = (uint)SendAndReceivePortCountNnumericUpDown.Value;
            DotFaxServerConfig.porta_fax_config.config_unmanaged.send_device_count = (uint)SendPortCountNumericUpDown.Value;
            SFH.DriversConfig.ps_xml.ps.DotFaxServerConfig= DotFaxServerConfig;
        }



        /// <summary>
        /// Same clamp as ResetPortCounts but on the config fields alone. It runs before the
        /// spinners are loaded, so each count fits under the spinner Maximum. Example: license 2
        /// with counts 1, 1, 1 becomes 0 receive, 2 send-and-receive, 0 send.
        /// </summary>
        void ValidatePortCounts()
        {
            int LicensedTotalPortCount = SFH.LicensedIPFaxPortCount;
            uint CurrentTotalPortCount = DotFaxServerConfig.porta_fax_config.config_unmanaged.receive_device_count + DotFaxServerConfig.porta_fax_config.config_unmanaged.send_and_receive_device_count + DotFaxServerConfig.porta_fax_config.config_unmanaged.send_device_count;

            if (CurrentTotalPortCount > LicensedTotalPortCount)
            {
                DotFaxServerConfig.porta_fax_config.config_unmanaged.receive_device_count = 0;
                DotFaxServerConfig.porta_fax_config.config_unmanaged.send_device_count = 0;
                DotFaxServerConfig.porta_fax_config.config_unmanaged.send_and_receive_device_count = (uint)LicensedTotalPortCount;
            }
        }



        /// <summary>
        /// Loads every control from DotFaxServerConfig. Validating first matters: setting a
        /// NumericUpDown Value above its Maximum throws ArgumentOutOfRangeException.
        /// </summary>
        void set_gui_from_DOTFAX_NET_SERVER_CONFIG()
        {
            ValidatePortCounts();
            PopulateSIPRemotes((BindingSource)SIPRemoteGridView.DataSource);
            // Splits the grid width into quarters and shifts a third of a quarter from Capacity to
            // Address. Example: width 520 gives 130 and 43, so Address 173, Capacity 87, User Name
            // and Password 130 each, summing to 520.
            int SmallestWidth = SIPRemoteGridView.ClientRectangle.Width / 4;
            int LargestWidth = SmallestWidth / 3;
            SIPRemoteGridView.Columns[0].Width = SmallestWidth + LargestWidth;
            SIPRemoteGridView.Columns[1].Width = SmallestWidth - LargestWidth;
            SIPRemoteGridView.Columns[2].Width = SIPRemoteGridView.Columns[3].Width = SmallestWidth;
            // Setting Checked raises CheckedChanged, which enables or disables the registrar boxes
            // and writes the same mode bit back.
            EnableSIPRegistrationCheckBox.Checked = !((DotFaxServerConfig.porta_fax_config.config_unmanaged.mode & PORTA_FAX_CONFIG_MODES.PORTA_FAX_CONFIG_MODE_SIP_REGISTRATION) == 0);
            RegistrarServerNameTextBox.Text = DotFaxServerConfig.porta_fax_config.config_unmanaged.sip_registrar_str;
            RegistrarServerUserNameTextBox.Text = DotFaxServerConfig.porta_fax_config.config_unmanaged.sip_registrar_user_name_str;
            RegistrarServerPssswordTextBox.Text = DotFaxServerConfig.porta_fax_config.config_unmanaged.sip_registrar_password_str;
            G711ALawCheckBox.Checked = ((DotFaxServerConfig.porta_fax_config.config_unmanaged.allowed_audio_types & AUDIO_TYPES.AUDIO_TYPE_G711_ALAW) == AUDIO_TYPES.AUDIO_TYPE_G711_ALAW);
            G711ULawCheckBox.Checked = ((DotFaxServerConfig.porta_fax_config.config_unmanaged.allowed_audio_types & AUDIO_TYPES.AUDIO_TYPE_G711_MUNLAW) == AUDIO_TYPES.AUDIO_TYPE_G711_MUNLAW);
            G729CheckBox.Checked = ((DotFaxServerConfig.porta_fax_config.config_unmanaged.allowed_audio_types & AUDIO_TYPES.AUDIO_TYPE_G729) == AUDIO_TYPES.AUDIO_TYPE_G729);
            EnableT38ModeCheckbox.Checked = ((DotFaxServerConfig.porta_fax_config.config_unmanaged.mode & PORTA_FAX_CONFIG_MODES.PORTA_FAX_CONFIG_MODE_T38_INVITE_RECEIVE) == PORTA_FAX_CONFIG_MODES.PORTA_FAX_CONFIG_MODE_T38_INVITE_RECEIVE);
            // Maximum is set before Value so any count up to the license is accepted; each Value
            // equals its config field, so the ValueChanged handlers change nothing.
            ReceivePortCountNumericUpDown.Maximum = SendAndReceivePortCountNnumericUpDown.Maximum = SendPortCountNumericUpDown.Maximum = SFH.LicensedIPFaxPortCount;
            ReceivePortCountNumericUpDown.Value = (decimal)DotFaxServerConfig.porta_fax_config.config_unmanaged.receive_device_count;
            SendAndReceivePortCountNnumericUpDown.Value = (decimal)DotFaxServerConfig.porta_fax_config.config_unmanaged.send_and_receive_device_count;
            SendPortCountNumericUpDown.Value = (decimal)DotFaxServerConfig.porta_fax_config.config_unmanaged.send_device_count;
        }


        /// <summary>
        /// Runs each time the page is entered; a full reload happens only when Tag holds a
        /// different SetupFaxHardware than last time. Exceptions are shown in a dialog and not
        /// rethrown.
        /// </summary>
        public override void control_enter(object sender, EventArgs e)
        {
            Debugger.Log(0, "", Name + ": Enter" + "\n");
            try
            {
                // Reference comparison, so the same hardware object keeps the current edits
                // instead of reloading them.
                if (Tag != SFH)
                {
                    SFH = (SetupFaxHardware)Tag;
                    DotFaxServerConfig = SFH.DriversConfig.ps_xml.ps.DotFaxServerConfig;
                    set_gui_from_DOTFAX_NET_SERVER_CONFIG();

                    if (Program.wizard_mode == false)
                    {
                        // Case-insensitive filename match; the first matching service wins and
                        // enables Apply.
                        foreach (ACTIVE_SERVICE svc in Program.get_ACTIVE_SERVICE_list())
                            if (String.Compare(SFH.DriversConfig.ps_xml.ps.xml_filename, svc.loader_cfg_filename, true) == 0)
                            {
                                ps_act_svc_in_setup_mode = svc;
                                ApplyButton.Visible = true;
                                break;
                            }
                    }
                }
                else
                {
                    // Same hardware on re-entry: only the port counts are adjusted, and only when
                    // the license count differs from LicensedPortCount.
                    if (SFH.LicensedIPFaxPortCount != LicensedPortCount)
                    {
                        ResetPortCounts();
                        ValidatePortCounts();
                    }
                }

                // A wait cursor is turned on whenever the automatic wizard form exists.
                if (Program.auto_wizard_form != null)
                    Application.UseWaitCursor = true;
            }
            catch (Exception ex)
            {
                FaxExceptionDialog.ShowDialog(ex);
            }
        }


        public override void control_leave(object sender, EventArgs e)
        {
            Debugger.Log(0, "", Name + ": Leave" + "\n");
        }


        /// <summary>
        /// Returns false after showing the error when saving the controls throws. If the page was
        /// never entered (SFH null) there is nothing to copy, and it returns true.
        /// </summary>
        public override bool is_page_ok_to_leave()
        {
            bool result = true;
            try
            {
                if (SFH != null)
                    UpdateDotFaxNetServerSettings();
            }
            catch (Exception ex)
            {
                FaxExceptionDialog.ShowDialog(ex);
                result = false;
            }
            return result;
        }

        private void EditSipRemoteButton_Click(object sender, EventArgs e)
        {
            // CurrentRow is null when the grid is empty, so the button then does nothing.
            if(SIPRemoteGridView.CurrentRow != null)
                EditSIPRemote(SIPRemoteGridView.CurrentRow.Index);
        }

        /// <summary>
        /// Yields -1 when the point is not over a data row, for example over the column header or
        /// the blank area below the last row.
        /// </summary>
        public int GetRowHit(MouseEventArgs e)
        {
            DataGridView.HitTestInfo HitTestInfo = SIPRemoteGridView.HitTest(e.X, e.Y);
            return HitTestInfo.RowIndex;
        }


        /// <summary>
        /// Replaces the Remote property of the existing SIPRemote item, so it keeps its grid
        /// position; Cancel leaves it unchanged. Callers pass CurrentRow's index, a hit index above
        /// -1, or a RowHit other than -1.
        /// </summary>
        void EditSIPRemote(int Index)
        {
            {

                BindingSource PortaFaxSipRemotes = (BindingSource)SIPRemoteGridView.DataSource;

                SIPRemote SelectedSipRemote = (SIPRemote)PortaFaxSipRemotes[Index];
                using (SIPRemoteForm SF = new SIPRemoteForm(SFH, SelectedSipRemote.Remote))
                {
                    DialogResult dr = SF.ShowDialog(this);
                    if (dr == DialogResult.OK)
                        SelectedSipRemote.Remote = SF.Remote;
                }
            }
        }

        private void SIPRemoteGridView_MouseDown(object sender, MouseEventArgs e)
        {
            // Only right clicks update RowHit, so left clicks leave the value from the last
            // right-click.
            if (e.Button == MouseButtons.Right)
            {
                RowHit = GetRowHit(e);
            }
        }

        private void SIPRemoteGridView_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                int Index;
                // A double-click on the header or blank area gives -1 and opens nothing.
                if ((Index = GetRowHit(e)) > -1)
                    EditSIPRemote(Index);
            }
        }


        /// <summary>
        /// Clearing first keeps repeated loads, such as after Advanced, from duplicating rows; a
        /// null array leaves the grid empty.
        /// </summary>
        void PopulateSIPRemotes(BindingSource PortaFaxSipRemotes)
        {
            PortaFaxSipRemotes.Clear();
            if (DotFaxServerConfig.porta_fax_config.sip_remotes_array != null)
                foreach (PORTA_FAX_SIP_REMOTE remote in DotFaxServerConfig.porta_fax_config.sip_remotes_array)
                {
                    PortaFaxSipRemotes.Add(new SIPRemote(remote));
                }
        }

        /// <summary>
        /// Sets menu item states from RowHit. Example with 3 rows: RowHit 0 allows only Move Down,
        /// RowHit 2 allows only Move Up, RowHit 1 allows both, and -1 disables everything but Add.
        /// </summary>
        private void SIPRemoteContextMenuStrip_Opening(object sender, CancelEventArgs e)
        {
            // Re-enabled on every opening because an earlier miss may have disabled them.
            RemoveToolStripMenuItem.Enabled = EditToolStripMenuItem.Enabled = true;
            if (RowHit == -1)
            {
                moveDownToolStripMenuItem.Enabled = moveUpToolStripMenuItem.Enabled = RemoveToolStripMenuItem.Enabled = EditToolStripMenuItem.Enabled = false;
                return;
            }

            if (RowHit == 0)
            {
                moveDownToolStripMenuItem.Enabled = SIPRemoteGridView.Rows.Count > 1;
                moveUpToolStripMenuItem.Enabled = false;
                return;
            }

            // The last row cannot move down; with one row the RowHit == 0 case has already
            // returned.
            if (RowHit >= SIPRemoteGridView.Rows.Count - 1)
            {
                moveDownToolStripMenuItem.Enabled = false;
                moveUpToolStripMenuItem.Enabled = true;
                return;
            }

            moveDownToolStripMenuItem.Enabled = moveUpToolStripMenuItem.Enabled = true;
        }

        /// <summary>
        /// Enabled only when RowHit is above 0. RowHit itself is not updated, so afterwards it
        /// indexes the neighbour that moved down until the next right-click.
        /// </summary>
        private void moveUpToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // move row up
            BindingSource PortaFaxSipRemotes = (BindingSource)SIPRemoteGridView.DataSource;
            object item = PortaFaxSipRemotes[RowHit];
            PortaFaxSipRemotes.RemoveAt(RowHit);
            // Removing then inserting one position earlier swaps the item with the row above; with
            // 3 rows and RowHit 2 the item ends at index 1.
            PortaFaxSipRemotes.Insert(RowHit - 1, item);
            set_grid_selected_row(RowHit - 1);
        }

        /// <summary>
        /// Enabled only when RowHit is neither the last row nor -1; removing then inserting one
        /// position later swaps the item with the row below.
        /// </summary>
        private void moveDownToolStripMenuItem_Click(object sender, EventArgs e)
        {
            BindingSource PortaFaxSipRemotes = (BindingSource)SIPRemoteGridView.DataSource;
            object Item = PortaFaxSipRemotes[RowHit];
            PortaFaxSipRemotes.RemoveAt(RowHit);
            PortaFaxSipRemotes.Insert(RowHit + 1, Item);
            set_grid_selected_row(RowHit + 1);
        }

        /// <summary>
        /// MultiSelect is off, so selecting this row deselects the others and SelectedRows[0] is
        /// this row; moving CurrentCell makes CurrentRow, used by the Edit and Remove buttons,
        /// follow it.
        /// </summary>
        void set_grid_selected_row(int index)
        {
            SIPRemoteGridView.Rows[index].Selected = true;
            SIPRemoteGridView.CurrentCell = SIPRemoteGridView.SelectedRows[0].Cells[0];
        }


        /// <summary>
        /// The bounds check turns a RowHit of -1 or an out-of-range index into a no-op.
        /// </summary>
        void RemoveItem(int ItemIndex)
        {
            if (ItemIndex >= 0 && ItemIndex < SIPRemoteGridView.RowCount)
            {
                BindingSource PortaFaxSipRemotes = (BindingSource)SIPRemoteGridView.DataSource;
                PortaFaxSipRemotes.RemoveAt(ItemIndex);
            }
        }

        private void RemoveSipRemoteButton_Click(object sender, EventArgs e)
        {
            if (SIPRemoteGridView.CurrentRow != null)
                RemoveItem(SIPRemoteGridView.CurrentRow.Index);
        }

        private void RemoveToolStripMenuItem_Click(object sender, EventArgs e)
        {
            RemoveItem(RowHit);
        }

        private void SIPRemoteGridView_RowsRemoved(object sender, DataGridViewRowsRemovedEventArgs e)
        {
            RemoveSipRemoteButton.Enabled = EditSipRemoteButton.Enabled = SIPRemoteGridView.RowCount > 0;
        }

        private void SIPRemoteGridView_RowsAdded(object sender, DataGridViewRowsAddedEventArgs e)
        {
            RemoveSipRemoteButton.Enabled = EditSipRemoteButton.Enabled = true;
        }

        private void EditToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (RowHit != -1)
                EditSIPRemote(RowHit);
        }

        /// <summary>
        /// Enables the registrar boxes and updates the mode bit right away;
        /// UpdateDotFaxNetServerSettings applies the same bit again later.
        /// </summary>
        private void EnableSIPRegistrationCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            RegistrarServerNameTextBox.Enabled = RegistrarServerUserNameTextBox.Enabled = RegistrarServerPssswordTextBox.Enabled = EnableSIPRegistrationCheckBox.Checked;
            if (EnableSIPRegistrationCheckBox.Checked)
                DotFaxServerConfig.porta_fax_config.config_unmanaged.mode |= PORTA_FAX_CONFIG_MODES.PORTA_FAX_CONFIG_MODE_SIP_REGISTRATION;
            else
                DotFaxServerConfig.porta_fax_config.config_unmanaged.mode &= (~PORTA_FAX_CONFIG_MODES.PORTA_FAX_CONFIG_MODE_SIP_REGISTRATION);
        }


        void PortCountNumericUpDown_ValueChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Accepts a new receive count only while the total stays within the license; otherwise it
        /// takes a port from send-and-receive or reverts. Example: license 4 with 0 receive, 4
        /// send-and-receive, 0 send; raising receive to 1 gives 5, so send-and-receive drops to 3
        /// and receive becomes 1.
        /// </summary>
        private void ReceivePortCountNumericUpDown_ValueChanged(object sender, EventArgs e)
        {
            if (ReceivePortCountNumericUpDown.Value != (decimal)DotFaxServerConfig.porta_fax_config.config_unmanaged.receive_device_count)
            {
                if (ReceivePortCountNumericUpDown.Value + DotFaxServerConfig.porta_fax_config.config_unmanaged.send_device_count + DotFaxServerConfig.porta_fax_config.config_unmanaged.send_and_receive_device_count <= SFH.LicensedIPFaxPortCount)
                {
                    DotFaxServerConfig.porta_fax_config.config_unmanaged.receive_device_count = (uint)ReceivePortCountNumericUpDown.Value;
                }
                else if (SendAndReceivePortCountNnumericUpDown.Value > 0)
                {
                    // The decrement raises the send-and-receive handler, which checks the lower
                    // value against the still-old receive count, accepts it and writes it to
                    // config before receive_device_count is updated here.
                    SendAndReceivePortCountNnumericUpDown.Value--;
                    DotFaxServerConfig.porta_fax_config.config_unmanaged.receive_device_count = (uint)ReceivePortCountNumericUpDown.Value;
                }
                else
                {
                    // Reverting raises this handler again, which now finds the value equal to
                    // config and stops.
                    ReceivePortCountNumericUpDown.Value = (decimal)DotFaxServerConfig.porta_fax_config.config_unmanaged.receive_device_count;
                }
            }
        }

        /// <summary>
        /// Same rule as the receive handler: accept within the license, otherwise take one port
        /// from send-and-receive, otherwise revert.
        /// </summary>
        private void SendPortCountNumericUpDown_ValueChanged(object sender, EventArgs e)
        {
            if ((uint)SendPortCountNumericUpDown.Value != DotFaxServerConfig.porta_fax_config.config_unmanaged.send_device_count)
            {
                if (SendPortCountNumericUpDown.Value + DotFaxServerConfig.porta_fax_config.config_unmanaged.receive_device_count + DotFaxServerConfig.porta_fax_config.config_unmanaged.send_and_receive_device_count <= SFH.LicensedIPFaxPortCount)
                {
                    DotFaxServerConfig.porta_fax_config.config_unmanaged.send_device_count = (uint)SendPortCountNumericUpDown.Value;
                }
                else if (SendAndReceivePortCountNnumericUpDown.Value > 0)
                {
                    SendAndReceivePortCountNnumericUpDown.Value--;
                    DotFaxServerConfig.porta_fax_config.config_unmanaged.send_device_count = (uint)SendPortCountNumericUpDown.Value;
                }
                else
                {
                    SendPortCountNumericUpDown.Value = (decimal)DotFaxServerConfig.porta_fax_config.config_unmanaged.send_device_count;
                }
            }
        }

        /// <summary>
        /// Unlike the other two, this one borrows from nothing; a value that would exceed the
        /// license is reverted to the config count.
        /// </summary>
        private void SendAndReceivePortCountNnumericUpDown_ValueChanged(object sender, EventArgs e)
        {
            if ((uint)SendAndReceivePortCountNnumericUpDown.Value != DotFaxServerConfig.porta_fax_config.config_unmanaged.send_and_receive_device_count)
            {
                {
                    if ((uint)SendAndReceivePortCountNnumericUpDown.Value + DotFaxServerConfig.porta_fax_config.config_unmanaged.receive_device_count + DotFaxServerConfig.porta_fax_config.config_unmanaged.send_device_count <= SFH.LicensedIPFaxPortCount)
                        DotFaxServerConfig.porta_fax_config.config_unmanaged.send_and_receive_device_count = (uint)SendAndReceivePortCountNnumericUpDown.Value;
                    else
                        SendAndReceivePortCountNnumericUpDown.Value = (decimal)DotFaxServerConfig.porta_fax_config.config_unmanaged.send_and_receive_device_count;
                }
            }
        }


        uint PortsInUse()
        {
            uint PortsInUse = DotFaxServerConfig.porta_fax_config.config_unmanaged.receive_device_count + DotFaxServerConfig.porta_fax_config.config_unmanaged.send_device_count + DotFaxServerConfig.porta_fax_config.config_unmanaged.send_and_receive_device_count;
            return PortsInUse;
        }

        /// <summary>
        /// Appends a new row at the end only when the dialog returns OK.
        /// </summary>
        void AddRemote()
        {

            using (SIPRemoteForm SF = new SIPRemoteForm(SFH))
            {
                DialogResult dr = SF.ShowDialog(this);
                if (dr == DialogResult.OK)
                    ((BindingSource)SIPRemoteGridView.DataSource).Add(new SIPRemote(SF.Remote));
            }
        }

        private void AddSipRemoteButton_Click(object sender, EventArgs e)
        {
            AddRemote();
        }

        private void AddToolStripMenuItem_Click(object sender, EventArgs e)
        {
            AddRemote();
        }

        /// <summary>
        /// Next is allowed only when the controls copy into config without an exception.
        /// </summary>
        public bool IsWizardNextValid()
        {
            return is_page_ok_to_leave();
        }

        /// <summary>
        /// Sets or clears only the T38 invite-receive bit in mode.
        /// </summary>
        private void EnableT38ModeCheckbox_CheckedChanged(object sender, EventArgs e)
        {
            if (EnableT38ModeCheckbox.Checked)
                DotFaxServerConfig.porta_fax_config.config_unmanaged.mode |= PORTA_FAX_CONFIG_MODES.PORTA_FAX_CONFIG_MODE_T38_INVITE_RECEIVE;
            else
                DotFaxServerConfig.porta_fax_config.config_unmanaged.mode &= (~PORTA_FAX_CONFIG_MODES.PORTA_FAX_CONFIG_MODE_T38_INVITE_RECEIVE);
        }

        /// <summary>
        /// Copies the controls into config first so the advanced form works on current values; on
        /// OK every control is reloaded from config to show any changes.
        /// </summary>
        private void AdvancedButton_Click(object sender, EventArgs e)
        {
            UpdateDotFaxNetServerSettings();
            using (DOTFAX_SERVER_SETUP_FORM AdvancedForm = new DOTFAX_SERVER_SETUP_FORM(DotFaxServerConfig))
            {
                // Keeps the form's own title inside the parentheses.
                AdvancedForm.Text = string.Format("Advanced Fax Settings ({0})", AdvancedForm.Text);
                AdvancedForm.StartPosition = FormStartPosition.CenterParent;
                DialogResult dr;
                if ((dr = AdvancedForm.ShowDialog(this)) == DialogResult.OK)
                {
                    set_gui_from_DOTFAX_NET_SERVER_CONFIG();
                }
            }
        }

        /// <summary>
        /// Copies the controls into config, updates the settings node, then runs
        /// GetNextActionMessage's steps inside an ActionDialog. Errors are shown as raw exception
        /// text.
        /// </summary>
        private void ApplyButton_Click(object sender, EventArgs e)
        {
            try
            {
                if (is_page_ok_to_leave() == false)
                    return;

                SFH.DriversConfig.ps_xml.ps.UpdateDotFaxNetServerNode();
                bool StopSvc = false;
                // Any status other than Stopped, including pending states, counts as running and
                // needs the stop prompt.
                using (ServiceController SvcCon = new ServiceController(ps_act_svc_in_setup_mode.service_name))
                    if (SvcCon.Status != ServiceControllerStatus.Stopped)
                        StopSvc = true;
                if (StopSvc)
                {
                    if (MessageBox.Show(Program.app_form, String.Format("Before fax settings can be saved, the {0} service must be stopped.\r\n\r\nStop now?",
                      ps_act_svc_in_setup_mode.service_name),
                      Program.get_product_name(), MessageBoxButtons.OKCancel, MessageBoxIcon.Question) != DialogResult.OK)
                        return;
                    // Starting at 0 first returns the stopping message; starting at 1 goes
                    // straight to step 1, which still calls stop_service.
                    NextAction = 0;
                }
                else
                    NextAction = 1;
                // The dialog gets this control as its ActionDialog_Interface; saving_AD stays set
                // so step 2 can hide it.
                using (saving_AD = new ActionDialog(this))
                {
                    saving_AD.ShowDialog(Program.app_form);
                    if (saving_AD.abort)
                        return;
                }
                // After the steps, a non-empty loader log error means the save finished but the
                // service load reported a problem.
                if (LDR_UTIL.get_log_error(null) != String.Empty)
                    Program.show_loader_log_error(null, "Fax settings have been saved, but the fax service failed to load with the following error:", null);
                return;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "Apply");
            }
        }

        /// <summary>
        /// Each call runs one step and advances NextAction. The message returned for a step
        /// describes the work done on the next call: the stop message comes before stop_service and
        /// the start message before start_service.
        /// </summary>
        string ActionDialog_Interface.GetNextActionMessage(ref bool abort)
        {
            string ReturnMsg = null;
            try
            {
                // Post-increment: the case runs for the current step while NextAction already
                // points at the next one.
                switch (NextAction++)
                {
                    case 0:
                        ReturnMsg = String.Format("Stopping {0} service...", ps_act_svc_in_setup_mode.service_name);
                        break;
                    case 1:
                        // Runs whether or not the service was stopped before Apply.
                        SetupFaxHardware.stop_service(ps_act_svc_in_setup_mode);
                        ReturnMsg = "Writing fax settings...";
                        break;
                    case 2:
                        SFH.DriversConfig.ps_xml.ps.save();
                        // Hidden so the start question is not covered by the progress dialog.
                        saving_AD.Visible = false;
                        // Answering No returns null with the dialog still hidden and no service
                        // started.
                        if (MessageBox.Show(Program.app_form, String.Format("Fax settings has been saved.\r\n\r\nStart the {0} service now?",
                          ps_act_svc_in_setup_mode.service_name), Program.get_product_name(), MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                            return null;
                        saving_AD.Visible = true;
                        ReturnMsg = String.Format("Starting {0} service...", ps_act_svc_in_setup_mode.service_name);
                        break;
                    case 3:
                        // ReturnMsg stays null here, and any later call matches no case and also
                        // returns null.
                        SetupFaxHardware.start_service(ps_act_svc_in_setup_mode);
                        break;
                }
            }
            catch (Exception ex)
            {
                FaxExceptionDialog.ShowDialog(ex);
                // Any failing step returns "Error" after the exception dialog, and NextAction has
                // already moved on.
                return "Error";
            }
            return ReturnMsg;
        }
    }
}
