/*
 * Lists the REG_SZ values of the IcanFax driver node, except the one named "order", as rows of a
 * name/value grid. Only the value column can be edited, and rows can't be added or deleted, so the
 * grid holds exactly the settings that were loaded. OK writes every row back through
 * SFH.SetRegistryStrValue, whether its value changed or not, then closes the dialog with OK.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

namespace TalriVia
{
	/// <summary>
	/// The fax settings of the IcanFax section (its values, not its ports) as a name/value list;
	/// OK writes the changed values back to the configuration.
	/// </summary>
	internal class MoreFaxSettingsDialog : Form
	{
		SetupFaxHardware SFH;
		DataGridView grid;

		public MoreFaxSettingsDialog(SetupFaxHardware SFH)
		{
			this.SFH = SFH;
			DIALOG_LAYOUT.init(this, "More Fax Settings", 10);
			grid = new DataGridView();
			grid.SetBounds(DIALOG_LAYOUT.margin, DIALOG_LAYOUT.margin, ClientSize.Width - 2 * DIALOG_LAYOUT.margin, 10 * DIALOG_LAYOUT.row_height - 6);
			grid.AllowUserToAddRows = grid.AllowUserToDeleteRows = false;
			grid.RowHeadersVisible = false;
			grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
			grid.Columns.Add("Name", "Setting");
			grid.Columns.Add("Value", "Value");
			grid.Columns[0].ReadOnly = true;
			Controls.Add(grid);
			DIALOG_LAYOUT.add_ok_cancel(this).Click += new EventHandler(OKButton_Click);

			XmlNode icanfax = SFH.GetDriverNode("IcanFax");
			if (icanfax != null)
				foreach (XmlNode value in icanfax.SelectNodes("VALUE[@type='REG_SZ']"))
					if (value.Attributes["name"].Value != "order")
						grid.Rows.Add(value.Attributes["name"].Value, value.InnerText);
		}

		private void OKButton_Click(object sender, EventArgs e)
		{
			XmlNode icanfax = SFH.GetDriverNode("IcanFax");
			foreach (DataGridViewRow row in grid.Rows)
				SFH.SetRegistryStrValue(icanfax, (string)row.Cells[0].Value, (string)row.Cells[1].Value ?? string.Empty);
			DialogResult = DialogResult.OK;
		}
	}
}
