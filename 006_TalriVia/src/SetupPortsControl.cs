/*
 * Shows the fax ports held in an XML registry snapshot as a virtual-mode grid, and writes per-port
 * settings back into that snapshot. On entry the control takes its SetupFaxHardware from Tag and
 * builds two structures: Ports maps a port name to its XML nodes, and OrderedPortList gives the
 * display and priority order. The grid asks for each cell through CellValueNeeded, which flattens
 * the port's registry values into a row. The "#" column holds the port's 1-based position in
 * OrderedPortList. Every handler maps a row back to its port through that number, not through the
 * row index, because the grid can be sorted.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.Diagnostics;
using System.ServiceProcess;
using System.Drawing;

namespace TalriVia
{
	/// <summary>
	/// A setup wizard page with two layouts. In PortServer mode it lists the IP fax driver's own
	/// ports. Otherwise it lists IcanFax ports, each pointing to a fax driver through its
	/// fax_driver_name value.
	/// </summary>
	public class SetupPortsControl : SETUP_USER_CONTROL
	{
		/// <summary>
		/// Taken from Tag on entry. Every read or write of a port's registry values goes through
		/// it.
		/// </summary>
		SetupFaxHardware SFH;

		/// <summary>
		/// Port names in priority order; position i is shown as "#" i+1. Handlers index Ports with
		/// these names, so each entry is expected to be a key there.
		/// </summary>
		string[] OrderedPortList;

		/// <summary>
		/// Set after a load and cleared on leave and after the Advanced dialog, so control_enter
		/// loads the list once per visit.
		/// </summary>
		bool IsLoaded = false;

		/// <summary>
		/// Keeps GetPortInfo's error box to one showing, since GetPortInfo can run for every
		/// repainted row.
		/// </summary>
		bool have_shown_GetPortInfo_exception = false;

		/// <summary>
		/// Keyed by port name. LoadPortList compares its count with the driver's port count to
		/// decide whether to rebuild.
		/// </summary>
		Dictionary<string, PORTINFO> Ports = new Dictionary<string, PORTINFO>();

		public SetupPortsControl()
		{
			InitializeComponent();
		}

		public override void control_enter(Object sender, EventArgs e)
		{
			Debugger.Log(0, "", Name + ": Enter\n");

			try
			{
				// reloading the DOTFAX device list has many problems,
				// so make this form instantiate only once with
				// sequencial calls
				if (!IsLoaded)
				{
					// A different Tag object means a different hardware snapshot, so the cached
					// ports are dropped. With the same object the cache stays, and LoadPortList
					// may return early.
					if (Tag != SFH)
					{
						SFH = (SetupFaxHardware)Tag;
						Ports.Clear();
					}

					// Up, Down and Remove are taken out of the menu once; the Contains check stops
					// a later visit from removing them again. Their click handlers also test
					// minimal_per_port_options, so the shortcut keys do nothing either.
					if (minimal_per_port_options())
					{
						ToolStripItemCollection items = PORT_LIST_CONTEXT_MENU.Items;
						if (items.Contains(MENUITEM_UP))
						{
							items.Remove(MENUITEM_UP);
							items.Remove(MENUITEM_DOWN);
							items.Remove(MENUITEM_REMOVE);
						}
					}

					LoadPortList();

					IsLoaded = true;

					// The More Settings split button appears only in PortServer mode with an IP
					// fax driver present; otherwise the plain Advanced button is shown.
					if (Program.setup_mode == SETUP_MODE.PortServer &&
						SFH.GetDriverNode(FaxHardwareTypes.IP_FAX) != null)
					{
						BUTTON_MORE_SETTINGS.Visible = true;
						BUTTON_ADVANCED.Visible = false;
					}
					else
					{
						BUTTON_MORE_SETTINGS.Visible = false;
						BUTTON_ADVANCED.Visible = true;
					}

					// During an automatic wizard run, the page advances as soon as it has loaded.
					if (Program.auto_wizard_form != null)
					{
						Program.auto_wizard_form.autowiz_action(SetupWizard.AUTOWIZ_ACTION.Next);
					}
				}
			}
			catch (Exception ex)
			{
				FaxExceptionDialog.ShowDialog(ex);
			}
		}

		/// <summary>
		/// True in PortServer mode, or when the hardware reports no licensed ports.
		/// </summary>
		private bool minimal_per_port_options()
		{
			// hide unusable UI for disabled ports
			return Program.setup_mode == SETUP_MODE.PortServer ||
					SFH.LicensedHardwarePortCount == 0;
		}

		public override void control_leave(Object sender, EventArgs e)
		{
			// allows LoadPortList to get called
			IsLoaded = false;

			Debugger.Log(0, "", Name + ": Leave\n");
		}

		/// <summary>
		/// Fills Ports and OrderedPortList from SFH, then sizes the virtual grid and selects the
		/// first row. Any exception is shown in a message box and the grid is left as it stands.
		/// </summary>
		void LoadPortList()
		{
			try
			{
				PORTINFO	pi;

				if (Program.setup_mode != SETUP_MODE.PortServer)
				{
					XmlNode DriverNode = SFH.GetDriverNode("IcanFax");

					// An equal count is taken to mean an unchanged list. For example, with 4
					// cached ports and 4 driver ports, it returns without touching the grid or the
					// order.
					if (Ports.Count == SFH.GetPortCount(DriverNode))
						return;

					Ports.Clear();

					if (DriverNode == null)
						return;

					// A stored order is used when one exists. Otherwise port names are read from
					// the driver's port list, sorted, and saved back through
					// UpdateOrderedPortList, so the next load finds a stored order.
					OrderedPortList = SFH.GetOrderedPorts();

					if (OrderedPortList.Length == 0)
					{
						try
						{
							XmlNodeList PortList = SFH.GetPortList(DriverNode);
							if (PortList != null && PortList.Count > 0)
							{
								List<string> porties = new List<string>(PortList.Count);
								foreach (XmlNode connector_info in PortList)
								{
									string port = SFH.GetPortName(connector_info);
									porties.Add(port);
								}
								// sort ports on name
								Array.Sort(OrderedPortList = porties.ToArray());
								SFH.UpdateOrderedPortList(GetOrderPortListAsString());
							}
						}
						catch (Exception ex)
						{
							MessageBox.Show(ex.ToString(), "CreateOrderedPortList");
						}
					}

					// Caches driver lookups by fax_driver_name, so several ports on the same
					// driver cost one GetDriverNode call.
					Dictionary<string, XmlNode> drivers = new Dictionary<string, XmlNode>();

					foreach (XmlNode ican_port in SFH.GetPortList(DriverNode))
					{
						// this may be null if the port was half added, but the
						// driver for it was removed - it's not usable anyway
						string fax_driver_name = SFH.GetRegistryValue(ican_port, "fax_driver_name");
						if (fax_driver_name != null)
						{
							XmlNode driver;
							if (!drivers.TryGetValue(fax_driver_name, out driver))
							{
								drivers.Add(fax_driver_name, driver = SFH.GetDriverNode(fax_driver_name));
							}
							string port_name = SFH.GetPortName(ican_port);
							pi = new PORTINFO();
							pi.IcanFaxPortNode = ican_port;
							pi.DriverNode = driver;
							// The port with the same name under the referenced driver. It may be
							// null, and GetPortInfo then throws for that port.
							pi.DriverPortNode = SFH.GetPortNode(driver, port_name);
							Ports.Add(port_name, pi);
						}
					}
				}
				else
				{
					// PortServer Version
					SFH.GetDriverName(FaxHardwareTypes.IP_FAX);
					// In PortServer mode there is no IcanFax node. The driver's port node carries
					// every setting, and the order is simply the driver's list order, neither
					// sorted nor saved.
					XmlNode DriverNode = SFH.GetDriverNode(FaxHardwareTypes.IP_FAX);

					if (Ports.Count == SFH.GetPortCount(DriverNode))
						return;
					Ports.Clear();

					List<string> porties = new List<string>();

					foreach (XmlNode connector in SFH.GetPortList(DriverNode))
					{
						pi = new PORTINFO();
						pi.IcanFaxPortNode = null;
						pi.DriverNode = DriverNode;
						pi.DriverPortNode = connector;
						string port_name = SFH.GetPortName(connector);
						Ports.Add(port_name, pi);
						porties.Add(port_name);
					}
					OrderedPortList = porties.ToArray();
				}

				// -1 matches no row, so the next CellValueNeeded parses fresh data instead of
				// reusing a row cached before the reload.
				LastPortIndex = -1;

				PORT_GRID.Rows.Clear();
				// In virtual mode, setting RowCount creates empty rows whose cells are filled on
				// demand by PORT_GRID_CellValueNeeded.
				PORT_GRID.RowCount = Ports.Count;

				PORT_GRID.Focus();

				if (PORT_GRID.RowCount > 0)
				{
					// Selecting row 0 raises SelectionChanged, which loads the detail controls for
					// that port.
					PORT_GRID.Rows[0].Selected = true;
					SetPortDetailsEnabled(true);
				}
				else
				{
					SetPortDetailsEnabled(false);
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.ToString(), "LoadPortList");
			}
		}

		/// <summary>
		/// Enables or disables the detail controls together; the grid itself is unaffected.
		/// </summary>
		void SetPortDetailsEnabled(bool state)
		{
			LABEL_MODE.Enabled = state;
			ALLOW_SEND.Enabled = state;
			ALLOW_RECEIVE.Enabled = state;
			LABEL_CSID.Enabled = state;
			CSID.Enabled = state;
			LABEL_PREFIX.Enabled = state;
			PREFIX.Enabled = state;
		}

		/// <summary>
		/// Spaces are stripped before an exact match, so "fax_in, fax_out" becomes "Send,Receive".
		/// Null, empty and any other spelling, including "fax_out,fax_in", fall through to
		/// "Disabled".
		/// </summary>
		string GetFriendlyMode(string mode)
		{
			string ret = "Disabled";
			if (mode != null)
				mode = mode.Replace(" ", "");
			switch (mode)
			{
				case "fax_in":
					ret = "Receive";
					break;

				case "fax_out":
					ret = "Send";
					break;

				case "fax_in,fax_out":
					ret = "Send,Receive";
					break;
			}
			return ret;
		}

		/// <summary>
		/// Builds a flat PortInfo record for the port at 0-based position index in OrderedPortList.
		/// An out-of-range index or an unknown name returns the empty element. First come port_name
		/// and the 1-based index, then the driver port's REG_SZ values, then a driver-level
		/// dial_prefix fallback. The IcanFax port's REG_SZ values are written after that, then a
		/// driver-level csid fallback, and last the state key.
		/// </summary>
		XmlNode GetPortInfo(int index)
		{
			XmlNode ret = XmlDoc.AddElement(new XmlDocument(), "PortInfo");
			try
			{
				string port_name = null;
				if (index < 0 || index > OrderedPortList.Length - 1)
				{
					return ret;
				}
				port_name = OrderedPortList[index];
				PORTINFO pi;
				if (!Ports.TryGetValue(port_name, out pi))
				{
					return ret;
				}
				XmlNode DriverPortNode = pi.DriverPortNode;
				if (DriverPortNode == null)
				{
					throw new Exception("Fax driver registry not found," + pi.IcanFaxPortNode.OuterXml);
				}
				XmlDoc.AddElement(ret, "port_name", port_name);
				// Stored 1-based for display. Every caller subtracts 1 when reading "#" back.
				XmlDoc.AddElement(ret, "index", (index + 1).ToString());

				foreach (XmlNode element in DriverPortNode.SelectNodes("VALUE"))
				{
					if (XmlDoc.GetElementText(element, "@type") == "REG_SZ")
					{
						string name = XmlDoc.GetElementText(element, "@name");
						string val = element.InnerText;
						XmlDoc.SetElementText(ret, name.Replace(" &<>", ""), val);
					}
				}

				string dial_prefix = XmlDoc.GetElementText(ret, "dial_prefix");
				if (dial_prefix == null || dial_prefix == "")
				{
					// A port without its own prefix inherits the one on its driver, the parent of
					// the driver port node.
					dial_prefix = SFH.GetRegistryValue(DriverPortNode.ParentNode, "dial_prefix");
					XmlDoc.SetElementText(ret, "dial_prefix", dial_prefix);
				}
				if (pi.IcanFaxPortNode != null)
				{
					foreach (XmlNode element in pi.IcanFaxPortNode.SelectNodes("VALUE"))
					{
						if (XmlDoc.GetElementText(element, "@type") == "REG_SZ")
						{
							string name = XmlDoc.GetElementText(element, "@name");
							string val = element.InnerText;
							XmlDoc.SetElementText(ret, name.Replace(" &<>", ""), val);
						}
					}
				}
				// The driver's csid is used only when neither port node supplied one. An empty
				// driver value is not copied.
				if (XmlDoc.GetElementText(ret, "csid") == null)
				{
					string val = SFH.GetRegistryValue(DriverPortNode.ParentNode, "csid");
					if (val != null && val != "")
						XmlDoc.SetElementText(ret, "csid", val);
				}
				string mode = XmlDoc.GetElementText(ret, "mode");
				string debug_mode = XmlDoc.GetElementText(ret, "debug_show_output");
				// The state names an image key. Empty or missing mode gives "disabled", and this
				// wins over debug. A debug_show_output value gives "debug". Otherwise the state is
				// "faxcard".
				string state = "faxcard";
				if (mode == null || mode == "")
					state = "disabled";
				else if (debug_mode != null)
					state = "debug";
				XmlDoc.AddElement(ret, "state", state);
			}
			catch (Exception ex)
			{
				// The record built so far is still returned, so the row shows partial data.
				if (!have_shown_GetPortInfo_exception)
				{
					have_shown_GetPortInfo_exception = true;
					MessageBox.Show(ex.ToString(), "GetPortInfo");
				}
			}
			return ret;
		}

		/// <summary>
		/// Converts a PortInfo record into the grid's column order: state icon, "#", name, friendly
		/// mode, CSID, prefix. The seventh slot is never filled.
		/// </summary>
		object[] GetPortInfo(XmlNode portRecord)
		{
			object[] ret = new object[7];
			//The image key is <state>, don't substitute integers as the icons can move around
			ret[0] = PORT_LIST_ICONS.Images[XmlDoc.GetElementText(portRecord, "state")];
			ret[1] = XmlDoc.GetElementText(portRecord, "index");
			ret[2] = XmlDoc.GetElementText(portRecord, "port_name");
			ret[3] = GetFriendlyMode(XmlDoc.GetElementText(portRecord, "mode"));
			ret[4] = XmlDoc.GetElementText(portRecord, "csid");
			ret[5] = XmlDoc.GetElementText(portRecord, "dial_prefix");
			return ret;
		}

		/// <summary>
		/// A one-row cache. CellValueNeeded runs once per cell, so the six cells of a row share one
		/// parse. Setting LastPortIndex to -1 or int.MaxValue forces a re-read.
		/// </summary>
		int LastPortIndex = 0;
		object[] LastPortInfo;
		/// <summary>
		/// Any failure here is swallowed and leaves the cell empty.
		/// </summary>
		private void PORT_GRID_CellValueNeeded(Object sender, DataGridViewCellValueEventArgs e)
		{
			try
			{
				if (LastPortIndex != e.RowIndex)
				{
					// only re-parse details when it really changes
					LastPortInfo = GetPortInfo(GetPortInfo(e.RowIndex));
				}
				LastPortIndex = e.RowIndex;
				e.Value = LastPortInfo[e.ColumnIndex];
			}
			catch
			{
			}
		}

		/// <summary>
		/// True while SelectionChanged is filling the checkboxes, so their CheckedChanged handlers
		/// do not write the loaded values back to every selected port.
		/// </summary>
		bool IgnoreDetailChanges = false;

		/// <summary>
		/// The current row, or else the first selected row, supplies the detail values. Every other
		/// selected port is then compared with them: a checkbox that differs becomes Indeterminate,
		/// and a text value that differs turns its box to the Info color. The finally block always
		/// clears IgnoreDetailChanges.
		/// </summary>
		private void PORT_GRID_SelectionChanged(object sender, EventArgs e)
		{
			try
			{
				IgnoreDetailChanges = true;
				if (PORT_GRID.SelectedRows.Count > 0)
				{
					// Because the port grid is sortable, we use the port index from the row, not the row index
					XmlNode portRecord;
					if (PORT_GRID.CurrentRow == null)
					{
						if (PORT_GRID.SelectedRows.Count > 0)
						{
							// The "#" cell minus 1 gives the port's position in OrderedPortList.
							portRecord = GetPortInfo(Convert.ToInt32(PORT_GRID.SelectedRows[0].Cells[1].Value) - 1);
						}
						else
						{
							return;
						}
					}
					else
					{
						portRecord = GetPortInfo(Convert.ToInt32(PORT_GRID.CurrentRow.Cells[1].Value) - 1);
					}
					if (portRecord == null)
					{
						return;
					}
					bool allowReceive;
					bool allowSend;
					string csid;
					string prefix;
					GetDetailsData(portRecord, out allowReceive, out allowSend, out csid, out prefix);
					CSID.Text = csid;
					CSID.Modified = false;
					PREFIX.Text = prefix;
					PREFIX.Modified = false;
					ALLOW_RECEIVE.CheckState = allowReceive ? CheckState.Checked : CheckState.Unchecked;
					ALLOW_SEND.CheckState = allowSend ? CheckState.Checked : CheckState.Unchecked;
					PREFIX.BackColor = SystemColors.Window;
					CSID.BackColor = SystemColors.Window;

					// Starts at the second selected row. A mixed state is set once and is not
					// reset by later rows.
					for (int i = 1; i < PORT_GRID.SelectedRows.Count; i++)
					{
						portRecord = GetPortInfo(Convert.ToInt32(PORT_GRID.SelectedRows[i].Cells[1].Value) - 1);
						if (portRecord != null)
						{
							bool thisAllowReceive;
							bool thisAllowSend;
							string thisCSID;
							string thisPrefix;
							GetDetailsData(portRecord, out thisAllowReceive, out thisAllowSend, out thisCSID, out thisPrefix);
							if (ALLOW_RECEIVE.CheckState != CheckState.Indeterminate && thisAllowReceive != allowReceive)
							{
								ALLOW_RECEIVE.CheckState = CheckState.Indeterminate;
							}
							if (ALLOW_SEND.CheckState != CheckState.Indeterminate && thisAllowSend != allowSend)
							{
								ALLOW_SEND.CheckState = CheckState.Indeterminate;
							}
							if (CSID.BackColor == SystemColors.Window && thisCSID != csid)
							{
								CSID.BackColor = SystemColors.Info;
							}
							if (PREFIX.BackColor == SystemColors.Window && thisPrefix != prefix)
							{
								PREFIX.BackColor = SystemColors.Info;
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.ToString(), "PORT_GRID_SelectionChanged");
			}
			finally
			{
				IgnoreDetailChanges = false;
			}
		}

		/// <summary>
		/// Uses substring tests, so "fax_in,fax_out" sets both flags. A null mode clears both; csid
		/// and prefix may be null.
		/// </summary>
		void GetDetailsData(XmlNode thisRow, out bool allowReceive, out bool allowSend, out string csid, out string prefix)
		{
			csid = XmlDoc.GetElementText(thisRow, "csid");
			prefix = XmlDoc.GetElementText(thisRow, "dial_prefix");
			string mode = XmlDoc.GetElementText(thisRow, "mode");
			if (mode != null && mode.Contains("fax_in"))
			{
				allowReceive = true;
			}
			else
			{
				allowReceive = false;
			}
			if (mode != null && mode.Contains("fax_out"))
			{
				allowSend = true;
			}
			else
			{
				allowSend = false;
			}
		}

		private void ALLOW_SEND_CheckedChanged(object sender, EventArgs e)
		{
			if (!IgnoreDetailChanges)
			{
				UpdateSelectedRows("ALLOW_SEND");
			}
		}

		private void ALLOW_RECEIVE_CheckedChanged(object sender, EventArgs e)
		{
			if (!IgnoreDetailChanges)
			{
				UpdateSelectedRows("ALLOW_RECEIVE");
			}
		}

		/// <summary>
		/// Applies one detail field to every selected port. Positions are read from the "#" column
		/// first. CSID and PREFIX write the same text to each driver port node and reset the box
		/// background. The send and receive cases change one flag and keep the other. For example,
		/// "fax_in" with Send checked becomes "fax_in,fax_out"; unchecking Send on that gives
		/// "fax_in". Clearing both gives "", which GetPortInfo shows as disabled.
		/// </summary>
		void UpdateSelectedRows(string name)
		{
			// Find out the positions of all the selected ports
			int[] positions = new int[PORT_GRID.SelectedRows.Count];
			for (int i = 0; i < PORT_GRID.SelectedRows.Count; i++)
			{
				DataGridViewRow thisRow = PORT_GRID.SelectedRows[i];
				positions[i] = Convert.ToInt32(thisRow.Cells["GC_PORT_INDEX"].Value) - 1;
			}
			// Now update each port
			string mode;
			foreach (int index in positions)
			{
				PORTINFO t = Ports[OrderedPortList[index]];
				switch (name)
				{
					case "CSID":
						SFH.SetRegistryValue(t.DriverPortNode, "csid", "REG_SZ", CSID.Text);
						CSID.BackColor = SystemColors.Window;
						break;
					case "PREFIX":
						SFH.SetRegistryValue(t.DriverPortNode, "dial_prefix", "REG_SZ", PREFIX.Text);
						PREFIX.BackColor = SystemColors.Window;
						break;
					case "ALLOW_SEND":
						// PortServer ports have no IcanFax node, so the mode lives on the driver
						// port node.
						XmlNode IcanFaxPortNode = Program.setup_mode == SETUP_MODE.PortServer ? t.DriverPortNode : t.IcanFaxPortNode;
						mode = SFH.GetRegistryValue(IcanFaxPortNode, "mode");
						if (mode != null)
							mode = mode.Replace(" ", "");
						if (ALLOW_SEND.Checked)
						{
							if (mode != null && mode.Contains("fax_in"))
							{
								mode = "fax_in,fax_out";
							}
							else
							{
								mode = "fax_out";
							}
						}
						else
						{
							if (mode != null && mode.Contains("fax_in"))
							{
								mode = "fax_in";
							}
							else
							{
								mode = "";
							}
						}
						SFH.SetRegistryValue(IcanFaxPortNode, "mode", "REG_SZ", mode);
						break;
					case "ALLOW_RECEIVE":
						IcanFaxPortNode = Program.setup_mode == SETUP_MODE.PortServer ? t.DriverPortNode : t.IcanFaxPortNode;
						mode = SFH.GetRegistryValue(IcanFaxPortNode, "mode");
						if (mode != null)
							mode = mode.Replace(" ", "");
						if (ALLOW_RECEIVE.Checked)
						{
							if (mode != null && mode.Contains("fax_out"))
							{
								mode = "fax_in,fax_out";
							}
							else
							{
								mode = "fax_in";
							}
						}
						else
						{
							if (mode != null && mode.Contains("fax_out"))
							{
								mode = "fax_out";
							}
							else
							{
								mode = "";
							}
						}
						SFH.SetRegistryValue(IcanFaxPortNode, "mode", "REG_SZ", mode);
						break;
				}
			}
			PORT_GRID.Refresh();
			//Update the first row, in case it changed
			PORT_GRID.InvalidateRow(0);
		}

		/// <summary>
		/// Enter commits the box's value to every selected port. Handled stops the carriage return
		/// from reaching the text box, which has AcceptsReturn set.
		/// </summary>
		void DetailsEnterPressed(string name, KeyPressEventArgs e)
		{
			if (e.KeyChar == '\r')
			{
				e.Handled = true;
				UpdateSelectedRows(name);
			}
		}

		private void PREFIX_KeyPress(object sender, KeyPressEventArgs e)
		{
			DetailsEnterPressed("PREFIX", e);
		}

		private void CSID_KeyPress(object sender, KeyPressEventArgs e)
		{
			DetailsEnterPressed("CSID", e);
		}

		private void CSID_Leave(object sender, EventArgs e)
		{
			// The differing values of several ports (Info background) stay unless the box was edited.
			if (CSID.BackColor != SystemColors.Info || CSID.Modified)
				UpdateSelectedRows("CSID");
		}

		/// <summary>
		/// Same rule as CSID_Leave: a mixed-value prefix is kept unless the user edited the box.
		/// </summary>
		private void PREFIX_Leave(object sender, EventArgs e)
		{
			if (PREFIX.BackColor != SystemColors.Info || PREFIX.Modified)
				UpdateSelectedRows("PREFIX");
		}

		/// <summary>
		/// Swaps each selected port with the one above it in OrderedPortList, taking positions in
		/// ascending order so an adjacent block moves as a whole. With [A,B,C,D] and B,C selected,
		/// the result is [B,C,A,D]. Nothing moves if the first selected port is already at the top.
		/// Grid rows are not moved; the grid re-queries its values and the new order is saved.
		/// </summary>
		private void MENUITEM_UP_Click(object sender, EventArgs e)
		{
			if (minimal_per_port_options())
				return;

			DataGridViewSelectedRowCollection selRows;
			ArrayList selIndexs;
			if (PORT_GRID.SelectedRows.Count > 0 && PrepPriorityShift(out selRows, out selIndexs))
			{
				if ((int)selIndexs[0] > 0)
				{
					int[] newIndexs = new int[selIndexs.Count];
					for (int si = 0; si < selIndexs.Count; si++)
					{
						int index = (int)selIndexs[si];
						// Move this row up one
						string port = OrderedPortList[index - 1];
						OrderedPortList[index - 1] = OrderedPortList[index];
						OrderedPortList[index] = port;
						newIndexs[si] = index - 1;
					}
					// Move Selection to correct rows (Keeps blue highlights synced)
					PORT_GRID.ClearSelection();
					PORT_GRID.CurrentCell = PORT_GRID.Rows[newIndexs[0]].Cells[0];

					for (int si = 0; si < newIndexs.Length; si++)
					{
						PORT_GRID.Rows[newIndexs[si]].Selected = true;
					}

					// Force grid redraw
					PORT_GRID.Refresh();
					SFH.UpdateOrderedPortList(GetOrderPortListAsString());
				}
			}
		}

		/// <summary>
		/// The stored form of the order: names joined by commas.
		/// </summary>
		string GetOrderPortListAsString()
		{
			return String.Join(",", OrderedPortList);
		}

		/// <summary>
		/// Moves the selected ports down, taking positions from last to first so a block moves
		/// together. With [A,B,C,D] and B,C selected, the result is [A,D,B,C]. Grid rows are
		/// removed and reinserted to match. Nothing moves if the last selected port is at the
		/// bottom.
		/// </summary>
		private void MENUITEM_DOWN_Click(object sender, EventArgs e)
		{
			if (minimal_per_port_options())
				return;

			DataGridViewSelectedRowCollection selRows;
			ArrayList selIndexs;
			if (PORT_GRID.SelectedRows.Count > 0 && PrepPriorityShift(out selRows, out selIndexs))
			{
				if ((int)selIndexs[selIndexs.Count - 1] < PORT_GRID.Rows.Count - 1)
				{
					int[] newIndexs = new int[selIndexs.Count];
					for (int si = selIndexs.Count - 1; si >= 0; si--)
					{
						int index = (int)selIndexs[si];
						// Move this row down one
						DataGridViewRow thisRow = PORT_GRID.Rows[index];
						PORT_GRID.Rows.Remove(thisRow);
						PORT_GRID.Rows.Insert(index + 1, thisRow);
						// Swap in the Array
						string port = OrderedPortList[index + 1];
						OrderedPortList[index + 1] = OrderedPortList[index];
						OrderedPortList[index] = port;
						newIndexs[si] = index + 1;
					}
					// Move Selection to correct rows (Keeps blue highlights synced)
					PORT_GRID.ClearSelection();
					PORT_GRID.CurrentCell = PORT_GRID.Rows[newIndexs[0]].Cells[0];

					for (int si = 0; si < newIndexs.Length; si++)
					{
						PORT_GRID.Rows[newIndexs[si]].Selected = true;
					}

					// Force grid redraw
					PORT_GRID.Refresh();
					SFH.UpdateOrderedPortList(GetOrderPortListAsString());
				}
			}
		}

		/// <summary>
		/// Only an unsorted grid, or one sorted ascending by "#", is accepted, because only then
		/// does a row index equal a position in OrderedPortList. Returns the selected row indexes
		/// in ascending order.
		/// </summary>
		private bool PrepPriorityShift(out DataGridViewSelectedRowCollection selRows, out ArrayList selIndexs)
		{
			selRows = PORT_GRID.SelectedRows;
			selIndexs = new ArrayList();
			if ((PORT_GRID.SortedColumn != null && PORT_GRID.SortedColumn.Name != "GC_PORT_INDEX") ||
				PORT_GRID.SortOrder == SortOrder.Descending)
			{
				MessageBox.Show("Priority shifting is only avalible when sorted by ascending Port #", "Not Supported", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				return false;
			}
			for (int i = 0; i < PORT_GRID.SelectedRows.Count; i++)
			{
				selIndexs.Add(PORT_GRID.SelectedRows[i].Index);
			}
			// Sort the Selected rows IDs, we need to iterate the rows and SelectedRows in their natural order
			selIndexs.Sort();
			return true;
		}

		/// <summary>
		/// Toggles three debug values on each selected port's driver port node. When
		/// debug_show_output is absent, file output, trace modes and the debug directory are set;
		/// otherwise all three are removed. GetPortInfo then reports the "debug" or the normal
		/// state for the icon.
		/// </summary>
		private void MENUITEM_DEBUG_Click(object sender, EventArgs e)
		{
			try
			{
				DataGridViewSelectedRowCollection selRows = PORT_GRID.SelectedRows;
				for (int si = 0; si < selRows.Count; si++)
				{
					DataGridViewRow thisRow = selRows[si];
					string port = OrderedPortList[Convert.ToInt32(thisRow.Cells[1].Value) - 1];
					XmlNode IcanFaxPortNode = Ports[port].DriverPortNode;

					// Invalidates the row cache, so the repainted row re-reads the new debug
					// state.
					LastPortIndex = -1;
					if (SFH.GetRegistryValue(IcanFaxPortNode, "debug_show_output") == null)
					{
						SFH.SetRegistryStrValue(IcanFaxPortNode, "debug_show_output", "FILE");
						SFH.SetRegistryStrValue(IcanFaxPortNode, "debug_show_mode", "T30,SIP,API,T38,T38_DATA,T38_IMAGE");
						SFH.SetRegistryStrValue(IcanFaxPortNode, "debug_show_file_path", Program.get_debug_dir());
					}
					else
					{
						SFH.RemoveRegistryValue(IcanFaxPortNode, "debug_show_output");
						SFH.RemoveRegistryValue(IcanFaxPortNode, "debug_show_mode");
						SFH.RemoveRegistryValue(IcanFaxPortNode, "debug_show_file_path");
					}
					PORT_GRID.InvalidateRow(thisRow.Index);
				}
			}
			catch (Exception ex)
			{
				FaxExceptionDialog.ShowDialog(ex);
			}
		}

		/// <summary>
		/// After confirmation, the selected ports are deleted through SFH.DelFaxPort. Each call
		/// gets the driver node, the parent of the IcanFax port node, the driver's name attribute
		/// and the port name. Each port is also removed from Ports and from the grid. The order is
		/// then read back from SFH and the "#" cells are renumbered from 1.
		/// </summary>
		private void MENUITEM_REMOVE_Click(object sender, EventArgs e)
		{
			if (minimal_per_port_options())
				return;

			if (MessageBox.Show("Are you sure you want to remove " + PORT_GRID.SelectedRows.Count + " port(s) ?",
					 "Remove Ports", MessageBoxButtons.YesNo, MessageBoxIcon.Hand)
				== DialogResult.Yes)
			{
				Cursor = Cursors.WaitCursor;
				// Lets the wait cursor paint before the deletions start.
				Application.DoEvents();
				try
				{
					string[] ports_to_remove = new string[PORT_GRID.SelectedRows.Count];
					DataGridViewSelectedRowCollection selRows = PORT_GRID.SelectedRows;
					//do the all the removals in one pass to avoid getting messed up with indexes changing
					for (int i = 0; i < ports_to_remove.Length; i++)
					{
						ports_to_remove[i] = OrderedPortList[Convert.ToInt32(PORT_GRID.SelectedRows[i].Cells[1].Value) - 1];
					}
					for (int i = 0; i < ports_to_remove.Length; i++)
					{
						string port = ports_to_remove[i];
						DataGridViewRow thisRow = selRows[i];
						PORTINFO pi = Ports[port];
						SFH.DelFaxPort(pi.DriverNode, pi.IcanFaxPortNode.ParentNode, XmlDoc.GetElementText(pi.DriverNode, "@name"), port);
						Ports.Remove(port);
						PORT_GRID.Rows.Remove(thisRow);
					}
					// The order is taken from SFH again after the deletions rather than edited
					// locally.
					OrderedPortList = SFH.GetOrderedPorts();

					for (int i = 0; i < OrderedPortList.Length; i++)
					{
						PORT_GRID.Rows[i].Cells[1].Value = (i + 1).ToString();
					}

					LastPortIndex = -1;
					PORT_GRID.RowCount = Ports.Count;
				}
				finally
				{
					Cursor = Cursors.Default;
				}
			}
		}

		/// <summary>
		/// Sets mode to "" on each selected port, which shows it as disabled with both checkboxes
		/// cleared. int.MaxValue invalidates the row cache. SelectionChanged is then called
		/// directly to refresh the detail controls; it does not use its arguments.
		/// </summary>
		private void MENUITEM_DISABLE_Click(object sender, EventArgs e)
		{
			foreach (DataGridViewRow thisRow in PORT_GRID.SelectedRows)
			{
				PORTINFO pi = Ports[OrderedPortList[Convert.ToInt32(thisRow.Cells[1].Value) - 1]];
				XmlNode IcanFaxPortNode = Program.setup_mode != SETUP_MODE.PortServer ? pi.IcanFaxPortNode : pi.DriverPortNode;

				SFH.SetRegistryValue(IcanFaxPortNode, "mode", "REG_SZ", "");
				PORT_GRID.InvalidateRow(thisRow.Index);
			}
			LastPortIndex = int.MaxValue;
			this.PORT_GRID_SelectionChanged(null, null);
		}

		/// <summary>
		/// The dialog edits a copy of DriversConfig loaded from its XML text. Only on OK does the
		/// edited config replace SFH.DriversConfig. Ports is then cleared and IsLoaded reset, so
		/// control_enter reloads the whole list; Cancel leaves the config untouched.
		/// </summary>
		private void BUTTON_ADVANCED_Click(object sender, EventArgs e)
		{
			FaxHardwareAdvanced fha = new FaxHardwareAdvanced(this.ParentForm.Icon);
			fha.Location = this.Location;
			fha.registry_root_name = Path.GetFileName(Program.get_HKLM_reg_root());
			fha.registry_config_copy = new XmlDocument();
			fha.registry_config_copy.LoadXml(SFH.DriversConfig.OuterXml);
			if (fha.ShowDialog() == DialogResult.OK)
			{
				SFH.DriversConfig.LoadXml(fha.casFaxSetup.RegistryConfig.OuterXml);
				Ports.Clear();
				IsLoaded = false;
				control_enter(null, null);
			}
		}

		private void BUTTON_MORE_SETTINGS_Click(object sender, EventArgs e)
		{
			using (MoreFaxSettingsDialog mfsd = new MoreFaxSettingsDialog(SFH))
			{
				mfsd.ShowDialog(this);
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// The grid runs in virtual, read-only, full-row-select mode. The image list key names
		/// "faxcard", "disabled" and "debug" must match the state strings built in GetPortInfo.
		/// Both the Advanced button and the split button's menu item run BUTTON_ADVANCED_Click.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new Container();
			ComponentResourceManager resources = new ComponentResourceManager(typeof(SetupPortsControl));
			this.PORT_GRID = new DataGridView();
			this.GC_STATE = new DataGridViewImageColumn();
			this.GC_PORT_INDEX = new DataGridViewTextBoxColumn();
			this.GC_PORT_NAME = new DataGridViewTextBoxColumn();
			this.GC_MODE = new DataGridViewTextBoxColumn();
			this.GC_CSID = new DataGridViewTextBoxColumn();
			this.GC_PREFIX = new DataGridViewTextBoxColumn();
			this.PORT_LIST_CONTEXT_MENU = new ContextMenuStrip(this.components);
			this.MENUITEM_DEBUG = new ToolStripMenuItem();
			this.MENUITEM_DISABLE = new ToolStripMenuItem();
			this.MENUITEM_REMOVE = new ToolStripMenuItem();
			this.MENUITEM_UP = new ToolStripMenuItem();
			this.MENUITEM_DOWN = new ToolStripMenuItem();
			this.PREFIX = new TextBox();
			this.LABEL_PREFIX = new Label();
			this.CSID = new TextBox();
			this.LABEL_CSID = new Label();
			this.LABEL_MODE = new Label();
			this.ALLOW_RECEIVE = new CheckBox();
			this.ALLOW_SEND = new CheckBox();
			this.BUTTON_MORE_SETTINGS = new SplitButton();
			this.MoreSettingsMenuStrip = new ContextMenuStrip(this.components);
			this.advancedToolStripMenuItem = new ToolStripMenuItem();
			this.PORT_LIST_ICONS = new ImageList(this.components);
			this.BUTTON_ADVANCED = new Button();
			((ISupportInitialize)(this.PORT_GRID)).BeginInit();
			this.PORT_LIST_CONTEXT_MENU.SuspendLayout();
			this.MoreSettingsMenuStrip.SuspendLayout();
			this.SuspendLayout();
			// 
			// PORT_GRID
			// 
			this.PORT_GRID.AllowUserToAddRows = false;
			this.PORT_GRID.AllowUserToDeleteRows = false;
			this.PORT_GRID.AllowUserToOrderColumns = true;
			this.PORT_GRID.AllowUserToResizeRows = false;
			this.PORT_GRID.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.PORT_GRID.BackgroundColor = SystemColors.Window;
			this.PORT_GRID.CellBorderStyle = DataGridViewCellBorderStyle.None;
			this.PORT_GRID.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.PORT_GRID.Columns.AddRange(new DataGridViewColumn[] {
				this.GC_STATE,
				this.GC_PORT_INDEX,
				this.GC_PORT_NAME,
				this.GC_MODE,
				this.GC_CSID,
				this.GC_PREFIX});
			this.PORT_GRID.ContextMenuStrip = this.PORT_LIST_CONTEXT_MENU;
			this.PORT_GRID.Location = new Point(8, 8);
			this.PORT_GRID.Name = "PORT_GRID";
			this.PORT_GRID.ReadOnly = true;
			this.PORT_GRID.RowHeadersVisible = false;
			this.PORT_GRID.RowTemplate.Height = 24;
			this.PORT_GRID.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
			this.PORT_GRID.Size = new Size(640, 362);
			this.PORT_GRID.StandardTab = true;
			this.PORT_GRID.TabIndex = 9;
			this.PORT_GRID.VirtualMode = true;
			this.PORT_GRID.CellValueNeeded += new DataGridViewCellValueEventHandler(this.PORT_GRID_CellValueNeeded);
			this.PORT_GRID.SelectionChanged += new EventHandler(this.PORT_GRID_SelectionChanged);
			// 
			// GC_STATE
			// 
			this.GC_STATE.HeaderText = "";
			this.GC_STATE.Name = "GC_STATE";
			this.GC_STATE.ReadOnly = true;
			this.GC_STATE.Resizable = DataGridViewTriState.False;
			this.GC_STATE.Width = 20;
			// 
			// GC_PORT_INDEX
			// 
			this.GC_PORT_INDEX.HeaderText = "#";
			this.GC_PORT_INDEX.Name = "GC_PORT_INDEX";
			this.GC_PORT_INDEX.ReadOnly = true;
			this.GC_PORT_INDEX.Width = 40;
			// 
			// GC_PORT_NAME
			// 
			this.GC_PORT_NAME.HeaderText = "Port Name";
			this.GC_PORT_NAME.Name = "GC_PORT_NAME";
			this.GC_PORT_NAME.ReadOnly = true;
			this.GC_PORT_NAME.Width = 150;
			// 
			// GC_MODE
			// 
			this.GC_MODE.HeaderText = "Mode";
			this.GC_MODE.Name = "GC_MODE";
			this.GC_MODE.ReadOnly = true;
			this.GC_MODE.Width = 130;
			// 
			// GC_CSID
			// 
			this.GC_CSID.HeaderText = "CSID";
			this.GC_CSID.Name = "GC_CSID";
			this.GC_CSID.ReadOnly = true;
			this.GC_CSID.Width = 130;
			// 
			// GC_PREFIX
			// 
			this.GC_PREFIX.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
			this.GC_PREFIX.HeaderText = "Prefix";
			this.GC_PREFIX.MinimumWidth = 50;
			this.GC_PREFIX.Name = "GC_PREFIX";
			this.GC_PREFIX.ReadOnly = true;
			// 
			// PORT_LIST_CONTEXT_MENU
			// 
			this.PORT_LIST_CONTEXT_MENU.Font = new Font("Arial", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.PORT_LIST_CONTEXT_MENU.Items.AddRange(new ToolStripItem[] {
				this.MENUITEM_DEBUG,
				this.MENUITEM_DISABLE,
				this.MENUITEM_REMOVE,
				this.MENUITEM_UP,
				this.MENUITEM_DOWN});
			this.PORT_LIST_CONTEXT_MENU.Name = "PORT_LIST_CONTEXT_MENU";
			this.PORT_LIST_CONTEXT_MENU.Size = new Size(319, 114);
			// 
			// MENUITEM_DEBUG
			// 
			this.MENUITEM_DEBUG.Image = ((Image)(resources.GetObject("MENUITEM_DEBUG.Image")));
			this.MENUITEM_DEBUG.Name = "MENUITEM_DEBUG";
			this.MENUITEM_DEBUG.ShortcutKeys = Keys.Control | Keys.D;
			this.MENUITEM_DEBUG.Size = new Size(318, 22);
			this.MENUITEM_DEBUG.Text = "&Debug Port";
			this.MENUITEM_DEBUG.Click += new EventHandler(this.MENUITEM_DEBUG_Click);
			// 
			// MENUITEM_DISABLE
			// 
			this.MENUITEM_DISABLE.Image = ((Image)(resources.GetObject("MENUITEM_DISABLE.Image")));
			this.MENUITEM_DISABLE.Name = "MENUITEM_DISABLE";
			this.MENUITEM_DISABLE.ShortcutKeys = Keys.Control | Keys.S;
			this.MENUITEM_DISABLE.Size = new Size(318, 22);
			this.MENUITEM_DISABLE.Text = "Di&sable Port(s)";
			this.MENUITEM_DISABLE.Click += new EventHandler(this.MENUITEM_DISABLE_Click);
			// 
			// MENUITEM_REMOVE
			// 
			this.MENUITEM_REMOVE.Image = ((Image)(resources.GetObject("MENUITEM_REMOVE.Image")));
			this.MENUITEM_REMOVE.Name = "MENUITEM_REMOVE";
			this.MENUITEM_REMOVE.ShortcutKeys = Keys.Delete;
			this.MENUITEM_REMOVE.Size = new Size(318, 22);
			this.MENUITEM_REMOVE.Text = "&Remove Port(s)";
			this.MENUITEM_REMOVE.Click += new EventHandler(this.MENUITEM_REMOVE_Click);
			// 
			// MENUITEM_UP
			// 
			this.MENUITEM_UP.Image = ((Image)(resources.GetObject("MENUITEM_UP.Image")));
			this.MENUITEM_UP.Name = "MENUITEM_UP";
			this.MENUITEM_UP.ShortcutKeys = Keys.Control | Keys.Up;
			this.MENUITEM_UP.Size = new Size(318, 22);
			this.MENUITEM_UP.Text = "Move Port Priority &Up";
			this.MENUITEM_UP.Click += new EventHandler(this.MENUITEM_UP_Click);
			// 
			// MENUITEM_DOWN
			// 
			this.MENUITEM_DOWN.Image = ((Image)(resources.GetObject("MENUITEM_DOWN.Image")));
			this.MENUITEM_DOWN.Name = "MENUITEM_DOWN";
			this.MENUITEM_DOWN.ShortcutKeys = Keys.Control | Keys.Down;
			this.MENUITEM_DOWN.Size = new Size(318, 22);
			this.MENUITEM_DOWN.Text = "Move Port Prority D&own";
			this.MENUITEM_DOWN.Click += new EventHandler(this.MENUITEM_DOWN_Click);
			// 
			// PREFIX
			// 
			this.PREFIX.AcceptsReturn = true;
			this.PREFIX.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			this.PREFIX.Enabled = false;
			this.PREFIX.Font = new Font("Arial", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.PREFIX.Location = new Point(239, 422);
			this.PREFIX.Name = "PREFIX";
			this.PREFIX.Size = new Size(181, 25);
			this.PREFIX.TabIndex = 16;
			this.PREFIX.Leave += new EventHandler(this.PREFIX_Leave);
			this.PREFIX.KeyPress += new KeyPressEventHandler(this.PREFIX_KeyPress);
			// 
			// LABEL_PREFIX
			// 
			this.LABEL_PREFIX.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			this.LABEL_PREFIX.Enabled = false;
			this.LABEL_PREFIX.Font = new Font("Arial", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.LABEL_PREFIX.Location = new Point(165, 426);
			this.LABEL_PREFIX.Name = "LABEL_PREFIX";
			this.LABEL_PREFIX.Size = new Size(73, 17);
			this.LABEL_PREFIX.TabIndex = 15;
			this.LABEL_PREFIX.Text = "Prefix:";
			this.LABEL_PREFIX.TextAlign = ContentAlignment.MiddleRight;
			// 
			// CSID
			// 
			this.CSID.AcceptsReturn = true;
			this.CSID.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			this.CSID.BackColor = SystemColors.Window;
			this.CSID.Enabled = false;
			this.CSID.Font = new Font("Arial", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.CSID.Location = new Point(239, 395);
			this.CSID.Name = "CSID";
			this.CSID.Size = new Size(181, 25);
			this.CSID.TabIndex = 14;
			this.CSID.Leave += new EventHandler(this.CSID_Leave);
			this.CSID.KeyPress += new KeyPressEventHandler(this.CSID_KeyPress);
			// 
			// LABEL_CSID
			// 
			this.LABEL_CSID.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			this.LABEL_CSID.Enabled = false;
			this.LABEL_CSID.Font = new Font("Arial", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.LABEL_CSID.Location = new Point(170, 397);
			this.LABEL_CSID.Name = "LABEL_CSID";
			this.LABEL_CSID.Size = new Size(63, 17);
			this.LABEL_CSID.TabIndex = 13;
			this.LABEL_CSID.Text = "CSID:";
			this.LABEL_CSID.TextAlign = ContentAlignment.MiddleRight;
			// 
			// LABEL_MODE
			// 
			this.LABEL_MODE.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			this.LABEL_MODE.AutoSize = true;
			this.LABEL_MODE.Enabled = false;
			this.LABEL_MODE.Font = new Font("Arial", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.LABEL_MODE.Location = new Point(11, 378);
			this.LABEL_MODE.Name = "LABEL_MODE";
			this.LABEL_MODE.Size = new Size(91, 17);
			this.LABEL_MODE.TabIndex = 10;
			this.LABEL_MODE.Text = "Allow port to:";
			// 
			// ALLOW_RECEIVE
			// 
			this.ALLOW_RECEIVE.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			this.ALLOW_RECEIVE.AutoSize = true;
			this.ALLOW_RECEIVE.Enabled = false;
			this.ALLOW_RECEIVE.Font = new Font("Arial", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.ALLOW_RECEIVE.Location = new Point(36, 422);
			this.ALLOW_RECEIVE.Name = "ALLOW_RECEIVE";
			this.ALLOW_RECEIVE.Size = new Size(124, 21);
			this.ALLOW_RECEIVE.TabIndex = 12;
			this.ALLOW_RECEIVE.Text = "Receive Faxes";
			this.ALLOW_RECEIVE.UseVisualStyleBackColor = true;
			this.ALLOW_RECEIVE.CheckedChanged += new EventHandler(this.ALLOW_RECEIVE_CheckedChanged);
			// 
			// ALLOW_SEND
			// 
			this.ALLOW_SEND.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			this.ALLOW_SEND.AutoSize = true;
			this.ALLOW_SEND.Enabled = false;
			this.ALLOW_SEND.Font = new Font("Arial", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.ALLOW_SEND.Location = new Point(36, 395);
			this.ALLOW_SEND.Name = "ALLOW_SEND";
			this.ALLOW_SEND.Size = new Size(105, 21);
			this.ALLOW_SEND.TabIndex = 11;
			this.ALLOW_SEND.Text = "Send Faxes";
			this.ALLOW_SEND.UseVisualStyleBackColor = true;
			this.ALLOW_SEND.CheckedChanged += new EventHandler(this.ALLOW_SEND_CheckedChanged);
			// 
			// BUTTON_MORE_SETTINGS
			// 
			this.BUTTON_MORE_SETTINGS.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.BUTTON_MORE_SETTINGS.AutoSize = true;
			this.BUTTON_MORE_SETTINGS.ContextMenuStrip = this.MoreSettingsMenuStrip;
			this.BUTTON_MORE_SETTINGS.Font = new Font("Arial", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.BUTTON_MORE_SETTINGS.Location = new Point(503, 409);
			this.BUTTON_MORE_SETTINGS.Margin = new Padding(0);
			this.BUTTON_MORE_SETTINGS.Name = "BUTTON_MORE_SETTINGS";
			this.BUTTON_MORE_SETTINGS.Size = new Size(145, 28);
			this.BUTTON_MORE_SETTINGS.TabIndex = 17;
			this.BUTTON_MORE_SETTINGS.Text = "More Settings...";
			this.BUTTON_MORE_SETTINGS.UseVisualStyleBackColor = true;
			this.BUTTON_MORE_SETTINGS.Click += new EventHandler(this.BUTTON_MORE_SETTINGS_Click);
			// 
			// MoreSettingsMenuStrip
			// 
			this.MoreSettingsMenuStrip.Font = new Font("Arial", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.MoreSettingsMenuStrip.Items.AddRange(new ToolStripItem[] {
				this.advancedToolStripMenuItem});
			this.MoreSettingsMenuStrip.Name = "MoreSettingsMenuStrip";
			this.MoreSettingsMenuStrip.Size = new Size(164, 26);
			// 
			// advancedToolStripMenuItem
			// 
			this.advancedToolStripMenuItem.Name = "advancedToolStripMenuItem";
			this.advancedToolStripMenuItem.Size = new Size(163, 22);
			this.advancedToolStripMenuItem.Text = "Advanced...";
			this.advancedToolStripMenuItem.Click += new EventHandler(this.BUTTON_ADVANCED_Click);
			// 
			// PORT_LIST_ICONS
			// 
			this.PORT_LIST_ICONS.ImageStream = ((ImageListStreamer)(resources.GetObject("PORT_LIST_ICONS.ImageStream")));
			this.PORT_LIST_ICONS.TransparentColor = Color.Transparent;
			this.PORT_LIST_ICONS.Images.SetKeyName(0, "faxcard");
			this.PORT_LIST_ICONS.Images.SetKeyName(1, "disabled");
			this.PORT_LIST_ICONS.Images.SetKeyName(2, "debug");
			this.PORT_LIST_ICONS.Images.SetKeyName(3, "blank");
			// 
			// BUTTON_ADVANCED
			// 
			this.BUTTON_ADVANCED.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.BUTTON_ADVANCED.Location = new Point(525, 410);
			this.BUTTON_ADVANCED.Name = "BUTTON_ADVANCED";
			this.BUTTON_ADVANCED.Size = new Size(123, 25);
			this.BUTTON_ADVANCED.TabIndex = 18;
			this.BUTTON_ADVANCED.Text = "Advanced...";
			this.BUTTON_ADVANCED.UseCompatibleTextRendering = true;
			this.BUTTON_ADVANCED.UseVisualStyleBackColor = true;
			this.BUTTON_ADVANCED.Visible = false;
			this.BUTTON_ADVANCED.Click += new EventHandler(this.BUTTON_ADVANCED_Click);
			// 
			// SetupPortsControl
			// 
			this.AutoScaleMode = AutoScaleMode.Inherit;
			this.Controls.Add(this.PORT_GRID);
			this.Controls.Add(this.CSID);
			this.Controls.Add(this.ALLOW_SEND);
			this.Controls.Add(this.PREFIX);
			this.Controls.Add(this.LABEL_PREFIX);
			this.Controls.Add(this.LABEL_CSID);
			this.Controls.Add(this.LABEL_MODE);
			this.Controls.Add(this.ALLOW_RECEIVE);
			this.Controls.Add(this.BUTTON_MORE_SETTINGS);
			this.Controls.Add(this.BUTTON_ADVANCED);
			this.Font = new Font("Arial", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.Margin = new Padding(0);
			this.Name = "SetupPortsControl";
			this.Padding = new Padding(8);
			this.Size = new Size(656, 457);
			this.Leave += new EventHandler(this.control_leave);
			this.Enter += new EventHandler(this.control_enter);
			((ISupportInitialize)(this.PORT_GRID)).EndInit();
			this.PORT_LIST_CONTEXT_MENU.ResumeLayout(false);
			this.MoreSettingsMenuStrip.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		private IContainer components;
		private DataGridView PORT_GRID;
		private TextBox PREFIX;
		private Label LABEL_PREFIX;
		private TextBox CSID;
		private Label LABEL_CSID;
		private Label LABEL_MODE;
		private CheckBox ALLOW_RECEIVE;
		private CheckBox ALLOW_SEND;
		private SplitButton BUTTON_MORE_SETTINGS;
		private ImageList PORT_LIST_ICONS;
		private ContextMenuStrip PORT_LIST_CONTEXT_MENU;
		private ToolStripMenuItem MENUITEM_DISABLE;
		private ToolStripMenuItem MENUITEM_REMOVE;
		private ToolStripMenuItem MENUITEM_DEBUG;
		private ToolStripMenuItem MENUITEM_UP;
		private ToolStripMenuItem MENUITEM_DOWN;
		private DataGridViewImageColumn GC_STATE;
		private DataGridViewTextBoxColumn GC_PORT_INDEX;
		private DataGridViewTextBoxColumn GC_PORT_NAME;
		private DataGridViewTextBoxColumn GC_MODE;
		private DataGridViewTextBoxColumn GC_CSID;
		private DataGridViewTextBoxColumn GC_PREFIX;
		private ContextMenuStrip MoreSettingsMenuStrip;
		private ToolStripMenuItem advancedToolStripMenuItem;
		private Button BUTTON_ADVANCED;

		/// <summary>
		/// The XML nodes for one port. IcanFaxPortNode is null in PortServer mode, and
		/// DriverPortNode is null when the driver has no port with the same name.
		/// </summary>
		class PORTINFO
		{
			public XmlNode IcanFaxPortNode;
			public XmlNode DriverPortNode;
			public XmlNode DriverNode;
		}
	}
}
