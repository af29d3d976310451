/*
 * Dialog that reads a CSV file with TextFieldParser, treating the first line as column names and
 * every later line as a record. It shows one row per column, each with a combo of the caller's
 * choices. A column whose trimmed name equals a choice, ignoring case, starts out matched to it.
 * OK turns the combos into DataMapping, which the caller reads after the dialog closes.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using Microsoft.VisualBasic.FileIO;

namespace TalriVia
{
	/// <summary>
	/// Matches the columns of a CSV list to the caller's fields. The list's first line names the columns
	/// (CSVReader skips it when sending); the other lines are the records.
	/// </summary>
	public class FieldMatchImport : System.Windows.Forms.Form
	{
		/// <summary>
		/// The records, one string[] per line after the header.
		/// </summary>
		public ArrayList DataSet = new ArrayList();
		/// <summary>
		/// Field name to column number; -1 for a field no column matches.
		/// </summary>
		public Hashtable DataMapping = new Hashtable();
		/// <summary>
		/// Number of records, not counting the header line.
		/// </summary>
		public int RecordCount;

		private string[] Choices;
		private ComboBox[] ColumnFields;

		private System.Windows.Forms.Panel PANEL_COLUMNS;
		private System.Windows.Forms.Label LABEL_COLUMNS;
		private System.Windows.Forms.Button BUTTON_OK;
		private System.Windows.Forms.Button BUTTON_CANCEL;

		/// <param name="choices">choices[0] is the entry for a column that matches no field.</param>
		public FieldMatchImport(string csvPath, string[] choices)
		{
			InitializeComponent();
			Choices = choices;

			// An empty file leaves the header empty, so no rows are shown and OK maps every field
			// to -1.
			string[] header = new string[0];
			using (TextFieldParser parser = new TextFieldParser(csvPath))
			{
				parser.TextFieldType = FieldType.Delimited;
				parser.SetDelimiters(",");
				parser.HasFieldsEnclosedInQuotes = true;
				if (!parser.EndOfData)
					header = parser.ReadFields();
				while (!parser.EndOfData)
					DataSet.Add(parser.ReadFields());
			}
			RecordCount = DataSet.Count;

			// One row per column: its name, its first value, and the field it goes to.
			ColumnFields = new ComboBox[header.Length];
			for (int i = 0; i < header.Length; i++)
			{
				Label name = new Label();
				name.Location = new System.Drawing.Point(3, 6 + i * 27);
				name.AutoSize = true;
				// The first record's value is shown beside the name only when that record has this
				// column.
				name.Text = header[i] + (DataSet.Count > 0 && ((string[])DataSet[0]).Length > i ? "  (" + ((string[])DataSet[0])[i] + ")" : "");
				ComboBox field = new ComboBox();
				field.DropDownStyle = ComboBoxStyle.DropDownList;
				field.Location = new System.Drawing.Point(259, 3 + i * 27);
				field.Size = new System.Drawing.Size(121, 21);
				field.Items.AddRange(choices);
				// A column named like a field is matched to it.
				field.SelectedIndex = 0;
				// If several choices match the name, the last one wins.
				for (int c = 1; c < choices.Length; c++)
				{
					if (String.Compare(header[i].Trim(), choices[c], true) == 0)
						field.SelectedIndex = c;
				}
				ColumnFields[i] = field;
				PANEL_COLUMNS.Controls.Add(name);
				PANEL_COLUMNS.Controls.Add(field);
			}
		}

		private void BUTTON_OK_Click(object sender, System.EventArgs e)
		{
			// Every field starts at -1, then each matched column writes its index, and when two
			// columns pick the same field the later column wins. For example, columns Name and Fax
			// matched to the Name and Fax fields give Name = 0 and Fax = 1.
			DataMapping.Clear();
			for (int c = 1; c < Choices.Length; c++)
				DataMapping[Choices[c]] = -1;
			for (int i = 0; i < ColumnFields.Length; i++)
			{
				if (ColumnFields[i].SelectedIndex > 0)
					DataMapping[Choices[ColumnFields[i].SelectedIndex]] = i;
			}
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.LABEL_COLUMNS = new System.Windows.Forms.Label();
			this.PANEL_COLUMNS = new System.Windows.Forms.Panel();
			this.BUTTON_OK = new System.Windows.Forms.Button();
			this.BUTTON_CANCEL = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// LABEL_COLUMNS
			// 
			this.LABEL_COLUMNS.AutoSize = true;
			this.LABEL_COLUMNS.Location = new System.Drawing.Point(12, 9);
			this.LABEL_COLUMNS.Name = "LABEL_COLUMNS";
			this.LABEL_COLUMNS.Size = new System.Drawing.Size(200, 13);
			this.LABEL_COLUMNS.TabIndex = 0;
			this.LABEL_COLUMNS.Text = "Match each column of the list to a field:";
			// 
			// PANEL_COLUMNS
			// 
			this.PANEL_COLUMNS.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
			| System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right);
			this.PANEL_COLUMNS.AutoScroll = true;
			this.PANEL_COLUMNS.Location = new System.Drawing.Point(12, 30);
			this.PANEL_COLUMNS.Name = "PANEL_COLUMNS";
			this.PANEL_COLUMNS.Size = new System.Drawing.Size(400, 200);
			this.PANEL_COLUMNS.TabIndex = 1;
			// 
			// BUTTON_OK
			// 
			this.BUTTON_OK.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.BUTTON_OK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.BUTTON_OK.Location = new System.Drawing.Point(256, 240);
			this.BUTTON_OK.Name = "BUTTON_OK";
			this.BUTTON_OK.Size = new System.Drawing.Size(75, 23);
			this.BUTTON_OK.TabIndex = 2;
			this.BUTTON_OK.Text = "OK";
			this.BUTTON_OK.UseVisualStyleBackColor = true;
			this.BUTTON_OK.Click += new System.EventHandler(this.BUTTON_OK_Click);
			// 
			// BUTTON_CANCEL
			// 
			this.BUTTON_CANCEL.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.BUTTON_CANCEL.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.BUTTON_CANCEL.Location = new System.Drawing.Point(337, 240);
			this.BUTTON_CANCEL.Name = "BUTTON_CANCEL";
			this.BUTTON_CANCEL.Size = new System.Drawing.Size(75, 23);
			this.BUTTON_CANCEL.TabIndex = 3;
			this.BUTTON_CANCEL.Text = "Cancel";
			this.BUTTON_CANCEL.UseVisualStyleBackColor = true;
			// 
			// FieldMatchImport
			// 
			this.AcceptButton = this.BUTTON_OK;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.BUTTON_CANCEL;
			this.ClientSize = new System.Drawing.Size(424, 275);
			this.Controls.Add(this.BUTTON_CANCEL);
			this.Controls.Add(this.BUTTON_OK);
			this.Controls.Add(this.PANEL_COLUMNS);
			this.Controls.Add(this.LABEL_COLUMNS);
			this.MinimizeBox = false;
			this.Name = "FieldMatchImport";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Import Broadcast List";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
	}
}
