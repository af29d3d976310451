/*
 * Provides a Windows Forms control for editing a registry-style XML document, in which nested KEY
 * elements carry a name attribute and VALUE elements carry name and type attributes. On load it
 * reads a second XML file, Config, which sits beside the executable and takes the assembly's file
 * name with an .xml extension; Config holds property definitions and descriptions. Assigning
 * RegistryConfig builds the key tree. Selecting a tree node lists its VALUE elements, and
 * selecting a list item makes SetDetailsDisplay pick an editor from the matching definition's
 * Type. Every editor writes back through SetNewValue, which changes the list text and the VALUE
 * element at once, so the document is edited live. Config must be loaded before any list item is
 * selected, because the definition lookups read its DocumentElement.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using System.IO;
using System.Reflection;

namespace TalriVia
{
	public class CASFaxSetup : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Static, so every instance shares it; the load handler sets it from the parent form's
		/// caption.
		/// </summary>
		internal static string window_title = "";

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.TabControl TABCONTROL;
		private System.Windows.Forms.TabPage DRIVER_CONFIGURATION;
		private System.Windows.Forms.Panel PANEL_CONFIG;
		private System.Windows.Forms.ListView LISTVIEW_CONFIG;
		private System.Windows.Forms.ColumnHeader COL_CONFIG_NAME;
		private System.Windows.Forms.ColumnHeader COL_CONFIG_VALUE;
		private System.Windows.Forms.Splitter SPLITTER_DETAILS;
		private System.Windows.Forms.Panel PANEL_DETAILS;
		private System.Windows.Forms.NumericUpDown INTVALUE;
		private System.Windows.Forms.TextBox VALUE;
		private System.Windows.Forms.ComboBox DROPDOWN_LIST;
		private System.Windows.Forms.TextBox FILE;
		private System.Windows.Forms.Button BROWSE;
		private System.Windows.Forms.CheckedListBox CHECKED_LIST;
		private System.Windows.Forms.RichTextBox DESCRIPTION;
		private System.Windows.Forms.TextBox NAME;
		private System.Windows.Forms.Label LABEL_DESCRIPTION;
		private System.Windows.Forms.Label LABEL_VALUE;
		private System.Windows.Forms.Label LABEL_NAME;
		private System.Windows.Forms.Splitter SPLITTER_CONFIG;
		private System.Windows.Forms.TreeView TREEVIEW_CONFIG;
		/// <summary>
		/// Config holds the property definitions loaded from disk, and Registry is the document
		/// being edited, supplied through RegistryConfig.
		/// </summary>
		private System.Xml.XmlDocument Config, Registry;
		private System.Windows.Forms.OpenFileDialog FILE_DIALOG;
		private System.Windows.Forms.FolderBrowserDialog FOLDER_DIALOG;
		private System.Windows.Forms.ContextMenuStrip CONTEXT_MENU;
		private System.Windows.Forms.ToolStripMenuItem MENUITEM_ADD;
		private System.Windows.Forms.ToolStripMenuItem MENUITEM_RESET;
		private System.Windows.Forms.ToolStripMenuItem MENUITEM_DELETE;
		private System.Windows.Forms.ColumnHeader COL_CONFIG_SPACER;
		private System.Windows.Forms.ContextMenuStrip TREEVIEW_CONTEXT_MENU;
		private System.Windows.Forms.ToolStripMenuItem addPropertyToolStripMenuItem;
		/// <summary>
		/// Tick count taken when the checked list last closed; DROPDOWN_LIST_MouseDown uses it to
		/// ignore a click that arrives within half a second.
		/// </summary>
		private long LostCaptureAt;
		/// <summary>
		/// True only while a MULTILIST property is shown, so the drop-down acts as a button that
		/// opens CHECKED_LIST instead of its own list.
		/// </summary>
		private bool DropDownCustomHandlerEnabled;
		/// <summary>
		/// Set by ShowPath (true) and ShowFile (false) so BROWSE_Click knows which dialog to open.
		/// </summary>
		private bool BrowseForFolder;
		/// <summary>
		/// Taken from the definition's read-only attribute; only DROPDOWN_LIST_SelectedValueChanged
		/// consults it before writing.
		/// </summary>
		private bool PropertyIsReadOnly;
		private System.Drawing.Color DropDownDefaultBackColor;
		/// <summary>
		/// Read only when LoadRegistry runs, so change it before assigning RegistryConfig.
		/// </summary>
		public string root_reg_key_name = "CONFIGURATION";

		/// <summary>
		/// A null assignment is ignored and keeps the previous document. Each non-null assignment
		/// calls LoadRegistry, which adds a new root node without removing existing ones.
		/// </summary>
		public System.Xml.XmlDocument RegistryConfig
		{
			get { return Registry; }
			set
			{
				if (value != null)
				{
					Registry = value;
					LoadRegistry();
				}
			}
		}
	
		public CASFaxSetup()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// Captured after InitializeComponent so it holds the designer colour that
			// SetDetailsDisplay restores after greying a read-only property.
			DropDownDefaultBackColor = DROPDOWN_LIST.BackColor;
		}

		/// <summary>
		/// Closes the form without saving or undoing, because every edit has already been written
		/// into the Registry document.
		/// </summary>
		private void BUTTON_ACCEPT_Click(object sender, System.EventArgs e)
		{
			ParentForm.Close();
		}

		private void BUTTON_CANCEL_Click(object sender, System.EventArgs e)
		{
			ParentForm.Close();
		}

		/// <summary>
		/// Skipped in the designer. For an assembly file named Setup.dll, the file read is
		/// Setup.xml in the executable's folder.
		/// </summary>
		private void CASFaxSetup_Load(object sender, System.EventArgs e)
		{
			try
			{
				if (!DesignMode)
				{
					window_title = ParentForm.Text;
				
					string CODEBASE = Path.GetFileName(Assembly.GetExecutingAssembly().CodeBase);
					string EXEDIR = Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath);
					string fullpath = Path.Combine(EXEDIR, CODEBASE);
					string xml_path = Path.ChangeExtension(fullpath, ".xml");

					Config = new XmlDocument();
					// With no resolver, external DTDs and entities referenced by the file are not
					// fetched.
					Config.XmlResolver = null;
					Config.Load(xml_path); 

					// Sizes the value column once the control has its real size.
					OnResize(); // hack work around for autosize bug
				}
			}
			catch (Exception ExceptionDetail)
			{
				// Config has already been replaced by an empty document at this point, so its
				// DocumentElement is null; the control is disabled to keep definition lookups from
				// running against it.
				Enabled = false;
				MessageBox.Show(ExceptionDetail.Message, "CASFaxSetup_Load");
			}
		}

		/// <summary>
		/// The root node's Tag is the document element itself, so the Add menu can append VALUE
		/// elements directly under the root. Any exception, such as a KEY with no name attribute,
		/// aborts the load before the root is added.
		/// </summary>
		public void LoadRegistry()
		{
			try
			{
				TreeNode RootNode = new TreeNode(root_reg_key_name);
				RootNode.Tag = Registry.DocumentElement;
				LoadTree(RootNode, Registry.DocumentElement);
				RootNode.Expand();
								
				TREEVIEW_CONFIG.Nodes.Add(RootNode);
			}
			catch (Exception ExceptionDetail)
			{
				MessageBox.Show(ExceptionDetail.ToString(), "CASFaxSetup.LoadRegistry");
			}
		}
		
		/// <summary>
		/// Recurses depth-first over direct KEY children only, labelling each node with its
		/// upper-cased name attribute and tagging it with its KEY element. Children are filled
		/// before the node is attached to its parent.
		/// </summary>
		private void LoadTree(TreeNode ThisTreeNode, XmlNode ThisRegistryNode)
		{
			XmlNodeList AllXmlNodes = ThisRegistryNode.SelectNodes("KEY");
			foreach (XmlNode XmlNodes in AllXmlNodes)
			{
				TreeNode NewTreeNode = new TreeNode
					(XmlNodes.SelectSingleNode("@name").InnerText.ToUpper());

				NewTreeNode.Tag = XmlNodes;
				LoadTree(NewTreeNode, XmlNodes);
				ThisTreeNode.Nodes.Add(NewTreeNode);
			}
		}

		/// <summary>
		/// Shows the VALUE children of the selected key. Entries with a missing or empty name are
		/// skipped, and REG_BINARY values show a placeholder instead of their text.
		/// </summary>
		private void TREEVIEW_CONFIG_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			LISTVIEW_CONFIG.Items.Clear();
			LISTVIEW_CONFIG.Tag = e.Node.Tag;
			XmlNodeList ConfigList = ((XmlNode) e.Node.Tag).SelectNodes("VALUE");
			
			bool NonEmptyList = false;
			foreach (XmlNode ConfigEntry in ConfigList)
			{
				string[] Values = new string[2];
			
				XmlNode AttributeNode = ConfigEntry.SelectSingleNode("@name");
				if (AttributeNode != null)
				{
					Values[0] = AttributeNode.InnerText;
					if (ConfigEntry.SelectSingleNode("@type").InnerText == "REG_BINARY")
					{
						Values[1] = "** binary **";
					}
					else 
					{
						Values[1] = ConfigEntry.InnerText;
					}
					if (Values[0] != "")
					{
						ListViewItem NewItem = new ListViewItem(Values);
						NewItem.Tag = ConfigEntry;
						LISTVIEW_CONFIG.Items.Add(NewItem);
						NonEmptyList = true;
					}
				}
			}
			
			// The list view sorts ascending, so item 0 is the alphabetically first name, not the
			// first element in the document.
			if (NonEmptyList == true)
			{
				LISTVIEW_CONFIG.Items[0].Selected = true;
				SetDetailsDisplay((XmlNode) LISTVIEW_CONFIG.Items[0].Tag);
			}
			else 
			{
				ClearDetails();
			}
		}

		/// <summary>
		/// Hiding CHECKED_LIST here does not commit its checks; only CHECKED_LIST_Leave does.
		/// </summary>
		private void ClearDetails()
		{
			VALUE.Visible = false;
			INTVALUE.Visible = false;
			DROPDOWN_LIST.Visible = false;
			CHECKED_LIST.Visible = false;
			FILE.Visible = false;
			BROWSE.Visible = false;
			
			NAME.Text = "";
			DESCRIPTION.Text = "";

		}

		private void LISTVIEW_CONFIG_SizeChanged(object sender, System.EventArgs e)
		{
			// The value column takes whatever width the name column leaves, with no minimum;
			// OnResize also subtracts the spacer column.
			COL_CONFIG_VALUE.Width 
				= LISTVIEW_CONFIG.ClientRectangle.Width - COL_CONFIG_NAME.Width;
		}

		private void LISTVIEW_CONFIG_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (LISTVIEW_CONFIG.SelectedItems.Count > 0)
			{
				SetDetailsDisplay((XmlNode) LISTVIEW_CONFIG.SelectedItems[0].Tag);
			}
			else 
			{
				ClearDetails();
			}
		}

		/// <summary>
		/// ThisItem starts as the VALUE element and is then replaced by its definition in Config,
		/// looked up by lower-cased name. Everything from the read-only check onward reads that
		/// definition, not the registry entry.
		/// </summary>
		private void SetDetailsDisplay(XmlNode ThisItem)
		{
			ClearDetails();
			string PropertyName = GetProperty(ThisItem, "@name");
			string PropertyType = GetProperty(ThisItem, "@type").ToUpper();
			string Value = ThisItem.InnerText;
			if (PropertyType == "REG_BINARY")
			{
				Value = "** binary **";
			}
			
			ThisItem = get_property_config_xml_node(PropertyName);
			
			// Check for and handle read-only (this is a 7.5 addition).

			try 
			{
				// bool.Parse accepts only "true" or "false", in any case. An empty attribute,
				// another word, or a missing definition (GetProperty then dereferences null) all
				// throw and fall back to not read-only.
				PropertyIsReadOnly = bool.Parse(GetProperty(ThisItem, "@read-only"));
			}
			catch 
			{
				PropertyIsReadOnly = false; // Default is to assume not read-only.
			}

			DROPDOWN_LIST.BackColor = 
				PropertyIsReadOnly ? System.Windows.Forms.Control.DefaultBackColor : 
				DropDownDefaultBackColor;
			
			NAME.Text = PropertyName;
			
			if (ThisItem != null)
			{
				// Display the description.

				string Desc = GetProperty(ThisItem, "Description");
				// Text that begins with an RTF header is loaded as formatted text. Any other text
				// first clears the RTF so earlier formatting does not carry over.
				if (Desc.StartsWith("{\\rtf"))
				{
					DESCRIPTION.Rtf = Desc;
				}
				else 
				{
					DESCRIPTION.Rtf = "";
					DESCRIPTION.Text = Desc;
				}
				
				// Display the drop-down, text field or checked list.

				XmlNode TypeNode = ThisItem.SelectSingleNode("Type");
				
				// A definition without a Type element leaves every editor hidden. The type name is
				// matched without regard to case.
				if (TypeNode != null)
				{
					switch (TypeNode.InnerText.ToUpper())
					{
						case "BOOL" :
							ShowBool(ThisItem, Value);
							break;
						case "LIST" :
							ShowList(ThisItem, Value);
							break;
						case "MULTILIST" :
							ShowMultiList(ThisItem, Value);
							break;
						case "PATH" :
							ShowPath(ThisItem, Value);
							break;
						case "FILE" :
							ShowFile(ThisItem, Value);
							break;
						case "INT" :
							ShowInt(ThisItem, Value);
							break;						
						case "DWORD" :
							ShowDword(ThisItem, Value);
							break;						
						case "BINARY" :
							ShowBinary(ThisItem, Value);
							break;	
						default : // don't show drop-down an create a text box if field is 
							//type unknown
							ShowString(ThisItem, Value);
							break;
					}
				}
			}
			else 
			{ // if there is no description, create a text box to stay consistent 
				//with prior versions
				ShowString(null, Value); 
			}
		}

		/// <summary>
		/// The range is reset to 0–65535 before parsing. Empty, non-numeric or out-of-range text
		/// throws, and the catch keeps the control's previous value and skips Min and Max.
		/// Assigning Value raises ValueChanged, which writes the number back, so "007" is stored as
		/// "7". If Min is later set above the value, the control pulls Value up to Min and that
		/// change is written too.
		/// </summary>
		private void ShowInt(XmlNode PropertyNode, string Value)
		{
			INTVALUE.Visible = true;
			INTVALUE.Minimum = 0;
			INTVALUE.Maximum = 65535;
			try 
			{
				INTVALUE.Value = Convert.ToUInt16(Value);

				XmlNode MinXmlNode = PropertyNode.SelectSingleNode("Min");
				XmlNode MaxXmlNode = PropertyNode.SelectSingleNode("Max");
				
				if ( MinXmlNode != null )
				{
					INTVALUE.Minimum = Convert.ToUInt16(MinXmlNode.InnerText);
				}
			
				if ( MaxXmlNode != null )
				{
					INTVALUE.Maximum = Convert.ToUInt16(MaxXmlNode.InnerText);
				}
			}
			catch {}
		}
		
		
		/// <summary>
		/// Same steps as ShowInt, with the full unsigned 32-bit range 0–4294967295.
		/// </summary>
		private void ShowDword(XmlNode PropertyNode, string Value)
		{
			INTVALUE.Visible = true;
			INTVALUE.Minimum = 0;
			INTVALUE.Maximum = 4294967295;
			try 
			{
				INTVALUE.Value = Convert.ToUInt32(Value);

				XmlNode MinXmlNode = PropertyNode.SelectSingleNode("Min");
				XmlNode MaxXmlNode = PropertyNode.SelectSingleNode("Max");
				
				if ( MinXmlNode != null )
				{
					INTVALUE.Minimum = Convert.ToUInt32(MinXmlNode.InnerText);
				}
			
				if ( MaxXmlNode != null )
				{
					INTVALUE.Maximum = Convert.ToUInt32(MaxXmlNode.InnerText);
				}
			}
			catch {}
		}

		private void ShowString(XmlNode PropertyNode, string Value)
		{
			VALUE.Visible = true;
			// Read-only is set before the text, so that VALUE_TextChanged leaves a binary value alone.
			if (Value == "** binary **")
			{
				VALUE.ReadOnly = true;
			}
			else 
			{
				VALUE.ReadOnly = false;
			}
			VALUE.Text = Value;
			// The maximum string length falls back to 32768 when the definition is missing
			// (PropertyNode is then null and the catch runs) or when MaxStrLen is not a number.
			VALUE.Tag = null; // checked list box reverses this trick

			int MaxCount = 32768;
			
			try 
			{
				XmlNode MaxCountNode = PropertyNode.SelectSingleNode("MaxStrLen");

				if (MaxCountNode != null)
				{
					MaxCount = Convert.ToInt32(MaxCountNode.InnerText);
				}
			}
			catch {}

			VALUE.MaxLength = MaxCount;
		}

		/// <summary>
		/// Any value other than TRUE, 1 or YES, in any case, selects False. Setting SelectedIndex
		/// raises SelectedValueChanged, so a stored "1" is written back as "True" just by viewing
		/// it, unless the property is read-only.
		/// </summary>
		private void ShowBool(XmlNode ConfigItem, string Value)
		{
			int SelectedIndex = 0;
			DropDownCustomHandlerEnabled = false;
			DROPDOWN_LIST.Visible = true;
		
			DROPDOWN_LIST.Items.Clear();
			DROPDOWN_LIST.Items.Add("False");
			DROPDOWN_LIST.Items.Add("True");
	
			switch (Value.ToUpper()) 
			{
				case "TRUE": case "1": case "YES": 
					SelectedIndex = 1;
					break;
			}
		
			DROPDOWN_LIST.SelectedIndex = SelectedIndex;
		}

		/// <summary>
		/// The drop-down holds one item, the current comma-joined value, and acts only as a
		/// display. Items are checked by substring test rather than by splitting on commas, so with
		/// the value "ab,c" the items "ab", "a" and "c" all start checked.
		/// </summary>
		private void ShowMultiList(XmlNode ConfigItem, string Value)
		{
			DropDownCustomHandlerEnabled = true;
			DROPDOWN_LIST.Visible = true;

			DROPDOWN_LIST.Items.Clear();
			DROPDOWN_LIST.Items.Add(Value);
			DROPDOWN_LIST.SelectedIndex = 0;

			CHECKED_LIST.Items.Clear();

			XmlNodeList OptionListItems = ConfigItem.SelectNodes("List/Item");

			foreach (XmlNode ListItem in OptionListItems)
			{
				bool IsChecked = false;
				if (Value.Contains(ListItem.InnerText))
				{
					IsChecked = true;
				}
				
				if (ListItem.InnerText.Trim() != "") 
				{ // we do not allow blank items
					CHECKED_LIST.Items.Add(ListItem.InnerText, IsChecked);
				}
			}
		}

		/// <summary>
		/// FILE is read-only in the designer, so only BROWSE can change it. Assigning its text
		/// raises FILE_TextChanged, which writes the same value back. With no Filter element the
		/// dialog's filter is cleared.
		/// </summary>
		private void ShowFile(XmlNode ConfigItem, string Value)
		{
			FILE.Visible = true;
			BROWSE.Visible = true;
			BrowseForFolder = false;

			FILE_DIALOG.FileName = Value;
			FILE.Text = Value;
			
			XmlNode FilterNode = ConfigItem.SelectSingleNode("Filter");
	
			if (FilterNode != null)
			{
				FILE_DIALOG.Filter = FilterNode.InnerText;
			}
			else 
			{
				FILE_DIALOG.Filter = "";
			}
		}

		/// <summary>
		/// Same as ShowFile but opens a folder browser, and applies MaxStrLen (default 32768) to
		/// FILE.
		/// </summary>
		private void ShowPath(XmlNode PropertyNode, string Value)
		{
			FILE.Visible = true;
			BROWSE.Visible = true;
			BrowseForFolder = true;

			FOLDER_DIALOG.SelectedPath = Value;
			FILE.Text = Value;
			
			int MaxCount = 32768;
			
			try 
			{
				XmlNode MaxCountNode = PropertyNode.SelectSingleNode("MaxStrLen");

				if (MaxCountNode != null)
				{
					MaxCount = Convert.ToInt32(MaxCountNode.InnerText);
				}
			}
			catch {}

			FILE.MaxLength = MaxCount;
		}

		/// <summary>
		/// The item equal to the stored value is selected even if that item is blank; other blank
		/// items are dropped. If no item matches, index 0 is selected, and the resulting
		/// SelectedValueChanged stores that first item: the value "x" with items "a","b" becomes
		/// "a".
		/// </summary>
		private void ShowList(XmlNode ConfigItem, string Value)
		{
			int SelectedIndex = 0;
			DropDownCustomHandlerEnabled = false;
			DROPDOWN_LIST.Visible = true;

			DROPDOWN_LIST.Items.Clear();

			XmlNodeList OptionListItems = ConfigItem.SelectNodes("List/Item");

			foreach (XmlNode ListItem in OptionListItems)
			{
				if (Value == ListItem.InnerText)
				{
					SelectedIndex = DROPDOWN_LIST.Items.Add(ListItem.InnerText);
				}
				else if (ListItem.InnerText.Trim() != "")
				{
					DROPDOWN_LIST.Items.Add(ListItem.InnerText);
				}
			}
			DROPDOWN_LIST.SelectedIndex = SelectedIndex;
		}
		
		/// <summary>
		/// Unlike ShowString, this leaves Tag and MaxLength as they were.
		/// </summary>
		private void ShowBinary(XmlNode ConfigItem, string Value)
		{
			VALUE.ReadOnly = true;
			VALUE.Text = Value;
			VALUE.Visible = true;
		}

		/// <summary>
		/// Evaluates Name as an XPath relative to ConfigNode and returns its text, or "" when
		/// nothing matches. For "Description" only, it falls back to Config's
		/// Descriptions/Description entry whose name attribute equals the node's Name child.
		/// </summary>
		private string GetProperty(XmlNode ConfigNode, string Name)
		{
			string PropertyValue = "";
			XmlNode Property = ConfigNode.SelectSingleNode(Name);
			
			if (Property != null) 
			{
				PropertyValue = Property.InnerText;
			}
			else if (Name == "Description")
			{
			  	XmlNode PropertyNameNode = ConfigNode.SelectSingleNode("Name");
			  	
				if (PropertyNameNode != null)
				{
					PropertyValue = GetProperty(Config.DocumentElement, 
						"Descriptions/Description[@name='"+PropertyNameNode.InnerText+"']");
				}
			}
			
			return PropertyValue;
		}

		#region *** Hooks handlers ***

		/// <summary>
		/// These hooks commit and close the checked list when focus moves away by means other than
		/// leaving the control; CHECKED_LIST_Leave does nothing when the list is already hidden.
		/// </summary>
		private void FaxConfig_Deactivate(object sender, System.EventArgs e)
		{
			CHECKED_LIST_Leave(null, null);
		}

		private void FaxConfig_Click(object sender, System.EventArgs e)
		{
			CHECKED_LIST_Leave(null, null);
		}

		private void PANEL_DETAILS_Click(object sender, System.EventArgs e)
		{
			CHECKED_LIST_Leave(null, null);
		}
			
		#endregion

		/// <summary>
		/// A new path reaches the document through FILE_TextChanged. Cancelling the dialog leaves
		/// the value unchanged.
		/// </summary>
		private void BROWSE_Click(object sender, System.EventArgs e)
		{
			try 
			{
				if (BrowseForFolder) 
				{
					if (FOLDER_DIALOG.ShowDialog() == DialogResult.OK)
					{
						FILE.Text = FOLDER_DIALOG.SelectedPath;
					}
				}
				else if (FILE_DIALOG.ShowDialog() == DialogResult.OK)
				{
					FILE.Text = FILE_DIALOG.FileName;
				}
			}
			catch (Exception ExceptionDetail)
			{
				MessageBox.Show(ExceptionDetail.ToString(), 
					"BROWSE_Click");
			}
		}

		/// <summary>
		/// Selects the first item when focus arrives with nothing selected, and calls the selection
		/// handler directly so the details panel is filled.
		/// </summary>
		private void LISTVIEW_CONFIG_Enter(object sender, System.EventArgs e)
		{
			if (LISTVIEW_CONFIG.Items.Count > 0 
				& LISTVIEW_CONFIG.SelectedItems.Count == 0)
			{
				LISTVIEW_CONFIG.Items[0].Selected = true;
				LISTVIEW_CONFIG.Items[0].Focused = true;
				LISTVIEW_CONFIG_SelectedIndexChanged(null, null);
			}
		}

		/// <summary>
		/// These keys open the checked list through the mouse handler, which acts only for
		/// MULTILIST properties and does not read its arguments.
		/// </summary>
		private void DROPDOWN_LIST_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			switch (e.KeyValue)
			{
				case 13: //ENTER
				case 32: //SPACE
				case 37: //LEFT ARROW
				case 38: //UP ARROW
				case 39: //RIGHT ARROW
				case 40: //DOWN ARROW
					DROPDOWN_LIST_MouseDown(null, null);
					break;
				case 33: //PAGE UP
				case 34: //PAGE DOWN
				case 35: //END
				case 36: //HOME
					// pass thru to normal handling;
					break;
			}
		}

		/// <summary>
		/// Acts only while the list is visible, so repeated calls from the hooks do nothing. The
		/// close time is recorded before writing, so the click on the drop-down that caused the
		/// leave does not reopen the list.
		/// </summary>
		private void CHECKED_LIST_Leave(object sender, System.EventArgs e)
		{
			if (CHECKED_LIST.Visible)
			{
				CHECKED_LIST.Visible = false;
				DROPDOWN_LIST.Items.Clear();
				DROPDOWN_LIST.Items.Add(GetCheckedListResult());
				DROPDOWN_LIST.SelectedIndex = 0;
				LostCaptureAt = DateTime.Now.Ticks;
				SetNewValue((XmlNode) LISTVIEW_CONFIG.SelectedItems[0].Tag, GetCheckedListResult());
			}
		}
		
		/// <summary>
		/// ESC commits the checks just as ENTER does; nothing is cancelled.
		/// </summary>
		private void CHECKED_LIST_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			switch (e.KeyValue)
			{
				case 13: // ENTER
				case 27: // ESC:
					CHECKED_LIST_Leave(null, null);
					DROPDOWN_LIST.Focus();
					e.Handled = true;
					break;
			}
		}
		
		/// <summary>
		/// Joins the checked items in list order: checking "a" and "c" gives "a,c", and checking
		/// nothing gives "".
		/// </summary>
		private string GetCheckedListResult()
		{
			string Result = "";
			foreach (string Item in CHECKED_LIST.CheckedItems)
			{
				Result += Item + ",";
			}
			return Result.TrimEnd(',');
		}

		private void FILE_TextChanged(object sender, System.EventArgs e)
		{
			if (LISTVIEW_CONFIG.SelectedItems.Count > 0)
			{
				SetNewValue((XmlNode) LISTVIEW_CONFIG.SelectedItems[0].Tag, FILE.Text);
			}
		}

		private void DROPDOWN_LIST_SelectedValueChanged(object sender, System.EventArgs e)
		{
			if (!PropertyIsReadOnly)
			{
				if (LISTVIEW_CONFIG.SelectedItems.Count > 0)
				{
					SetNewValue((XmlNode) LISTVIEW_CONFIG.SelectedItems[0].Tag, DROPDOWN_LIST.SelectedItem.ToString());
				}
			}
		}

		/// <summary>
		/// The ReadOnly test keeps the "** binary **" placeholder from overwriting a binary value.
		/// </summary>
		private void VALUE_TextChanged(object sender, System.EventArgs e)
		{
			if (LISTVIEW_CONFIG.SelectedItems.Count > 0 && !VALUE.ReadOnly)
			{
				SetNewValue((XmlNode) LISTVIEW_CONFIG.SelectedItems[0].Tag, VALUE.Text);
			}
		}

		/// <summary>
		/// Always writes to the currently selected list row. Only VALUE elements are accepted; any
		/// other node throws after the row text has already changed. Setting InnerText replaces all
		/// of the element's children with one text node.
		/// </summary>
		private void SetNewValue(XmlNode ThisItem, string NewValue)
		{
			LISTVIEW_CONFIG.SelectedItems[0].SubItems[1].Text = NewValue;
			if (ThisItem.LocalName != "VALUE")
			{
				throw new Exception("WRONG NODE TO SET VALUE");
			}
			ThisItem.InnerText = NewValue;
		}

		private void DROPDOWN_LIST_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (DropDownCustomHandlerEnabled)
			{
				// If the list closed less than half a second ago, the click only refocuses the
				// drop-down; otherwise it opens the checked list. DroppedDown is forced false in
				// both cases so the native list never shows.
				if (DateTime.Now.Ticks > LostCaptureAt + 5000000)
				// 5,000,000 ticks is half a second
				{
					DROPDOWN_LIST.SelectedIndex = 0;
					DROPDOWN_LIST.DroppedDown = false;

					CHECKED_LIST.SelectedIndex = 0;
					// The height is one row more than the item count: for example, 4 items at 16
					// pixels give 80.
					CHECKED_LIST.Size = new Size(CHECKED_LIST.Size.Width, CHECKED_LIST.GetItemHeight(0) * (CHECKED_LIST.Items.Count+1));
					CHECKED_LIST.Visible = true;
					CHECKED_LIST.Focus();
				}
				else
				{
					DROPDOWN_LIST.SelectedIndex = 0;
					DROPDOWN_LIST.DroppedDown = false;
					DROPDOWN_LIST.Focus();
				}
			}
		}

		/// <summary>
		/// Climbs to the level-1 ancestor (a direct child of the root) to get the top-level key
		/// name. IsSubKey is true only when the selected node was deeper than that. The root itself
		/// usually has no name attribute, so its key name is "".
		/// </summary>
		private void MENUITEM_ADD_Click(object sender, System.EventArgs e)
		{
			//AddPropertyDialog

			// Tree View

			TreeNode ThisTreeNode = TREEVIEW_CONFIG.SelectedNode;

			bool IsSubKey = false;
			while (ThisTreeNode.Level > 1)
			{
				ThisTreeNode = ThisTreeNode.Parent;
				IsSubKey = true;
			}

			XmlNode AttributeNode = 
				((XmlNode) ThisTreeNode.Tag).SelectSingleNode("@name");

			string SelectedKeyName = "";
			if (AttributeNode != null) 
			{
				SelectedKeyName = AttributeNode.InnerText.ToLower();
			}

			bool AllKeyTypes = false;
			// All key types are offered only below these four top-level keys.
			if (IsSubKey)
			{
				switch (SelectedKeyName)
				{
					case "icanfax" :
					case "class1" :
					case "class2" :
					case "ip_fax" :
						AllKeyTypes = true;
						break;
				}
			}

			XmlNode TreeNode = (XmlNode) TREEVIEW_CONFIG.SelectedNode.Tag;
			AddProperty ThisDialog 
				= new AddProperty(Config, TreeNode, SelectedKeyName, AllKeyTypes);

			// When the dialog reports nothing to do, it is never shown.
			if (!ThisDialog.nothing_to_do && ThisDialog.ShowDialog() == DialogResult.OK)
			{
				// New Property has been selected
				XmlNode NewProperty = (XmlNode) ThisDialog.PROPERTY_LIST.Tag;

				if (NewProperty != null)
				{
					string NewName = GetProperty(NewProperty, "Name");
					string NewValue = GetProperty(NewProperty, "Default");

					// Add it to the datamodel
					XmlNode NewConfigEntry = Registry.CreateElement("VALUE");
					NewConfigEntry.AppendChild(Registry.CreateTextNode(NewValue));
					
					XmlAttribute NameAttribute = Registry.CreateAttribute("name");
					NameAttribute.Value = NewName;
					((XmlElement) NewConfigEntry).SetAttributeNode(NameAttribute);

					XmlAttribute TypeAttribute = Registry.CreateAttribute("type");
					TypeAttribute.Value = "REG_SZ";
					((XmlElement) NewConfigEntry).SetAttributeNode(TypeAttribute);

					TreeNode.AppendChild(NewConfigEntry);
						
					// Add it to the listview

					string[] Values = {NewName, NewValue};
					ListViewItem NewItem = new ListViewItem(Values);
					NewItem.Tag = NewConfigEntry;
					NewItem.Selected = true;
					LISTVIEW_CONFIG.Items.Add(NewItem).EnsureVisible();
				}
			}
		}

		/// <summary>
		/// Names are lower-cased before lookup, so definitions must store their Name in lower case;
		/// "Retries" looks for Name='retries'.
		/// </summary>
		private XmlNode get_property_config_xml_node(string property_name)
		{
			// The return could be null if the name wasn't found.

			return Config.DocumentElement.SelectSingleNode("Properties/" + 
				"Property[Name='" + property_name.ToLower() + "']");
		}

		/// <summary>
		/// A trailing backslash is stripped before substitution. For an executable in the folder
		/// C:\, "{ProgramPath}\logs" becomes "C:\logs", not "C:\\logs". The editor is then rebuilt
		/// to show the reset value.
		/// </summary>
		private void MENUITEM_RESET_Click(object sender, System.EventArgs e)
		{
			XmlNode NewNode = 
				get_property_config_xml_node(LISTVIEW_CONFIG.SelectedItems[0].Text);
			
			string NewValue = GetProperty(NewNode, "Default");
			if (NewValue.StartsWith("{ProgramPath}"))
			{
				string ProgramPath = 
					Path.GetDirectoryName(Application.ExecutablePath);
				if (ProgramPath[ProgramPath.Length-1] == '\\')
				{
					ProgramPath = ProgramPath.Substring(0, ProgramPath.Length-1);
				}
				NewValue = NewValue.Replace("{ProgramPath}", ProgramPath);
			}

			XmlNode ExistingNode = (XmlNode) LISTVIEW_CONFIG.SelectedItems[0].Tag;
			SetNewValue(ExistingNode, NewValue);
			SetDetailsDisplay(ExistingNode);
		}

		/// <summary>
		/// Reset needs a definition with a non-empty Default. Delete is enabled only when the
		/// definition's required attribute parses as false; a missing definition or attribute
		/// throws, and the catch disables Delete.
		/// </summary>
		private void CONTEXT_MENU_Opened(object sender, System.EventArgs e)
		{
			MENUITEM_ADD.Enabled = !(TREEVIEW_CONFIG.SelectedNode == null);
	
			if (LISTVIEW_CONFIG.SelectedItems.Count == 0)
			{
				MENUITEM_RESET.Enabled = MENUITEM_DELETE.Enabled = false;
			}
			else 
			{
				XmlNode ConfigNode = 
					get_property_config_xml_node(LISTVIEW_CONFIG.SelectedItems[0].Text);

				MENUITEM_RESET.Enabled = 
					(ConfigNode != null && GetProperty(ConfigNode, "Default") != "");
			
				// "required" attribute

				try
				{
					MENUITEM_DELETE.Enabled = 
						!bool.Parse(ConfigNode.SelectSingleNode("@required").Value);
				}
				catch
				{
					MENUITEM_DELETE.Enabled = false;
				}
			}
		}

		/// <summary>
		/// This handler blocks only when required is "true", in any case. A missing definition
		/// throws inside the try, which shows the exception text and removes nothing. On success
		/// the XML element is detached first, then the list row.
		/// </summary>
		private void MENUITEM_DELETE_Click(object sender, System.EventArgs e)
		{
			// To delete a property, must delete item from the datamodel and from the 
			// listview

			string SelectedPropertyName 
				= LISTVIEW_CONFIG.SelectedItems[0].Text.ToLower();
			
			XmlNode ConfigNode = get_property_config_xml_node(SelectedPropertyName);

			try 
			{
				XmlNode RequiredNode = ConfigNode.SelectSingleNode("@required");
				
				if (RequiredNode != null && RequiredNode.InnerText.ToUpper() == "TRUE")
				{
					MessageBox.Show("The \""+ SelectedPropertyName 
							+ "\" is a required property", 
						"Not allowed");
				}
				else 
				{
					// Remove Node from Datamodel
					XmlNode ConfigNode2 = (XmlNode) LISTVIEW_CONFIG.SelectedItems[0].Tag;
					ConfigNode2.ParentNode.RemoveChild(ConfigNode2);
					
					// Remove item from the listview
					LISTVIEW_CONFIG.SelectedItems[0].Remove();				
					if (LISTVIEW_CONFIG.FocusedItem != null)
					{
						LISTVIEW_CONFIG.FocusedItem.Selected = true;
					}
				}
			}
			catch (Exception ExceptionDetail)
			{
				MessageBox.Show(ExceptionDetail.ToString(), 
					"MENUITEM_DELETE_Click");
			}
		}

		/// <summary>
		/// These keys call the menu handlers directly, without the enable checks made in
		/// CONTEXT_MENU_Opened.
		/// </summary>
		private void LISTVIEW_CONFIG_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			switch (e.KeyCode)
			{
				case Keys.Delete:
					MENUITEM_DELETE_Click(null, null);
					break;
				case Keys.Insert:
					MENUITEM_ADD_Click(null, null);
					break;
			}
		}

		private void INTVALUE_ValueChanged(object sender, System.EventArgs e)
		{
			if (LISTVIEW_CONFIG.SelectedItems.Count > 0)
			{
				SetNewValue((XmlNode) LISTVIEW_CONFIG.SelectedItems[0].Tag, 
					INTVALUE.Value.ToString());
			}
		}

		/// <summary>
		/// Writes the control's current Value again after each key press.
		/// </summary>
		private void INTVALUE_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if (LISTVIEW_CONFIG.SelectedItems.Count > 0)
			{
				SetNewValue((XmlNode) LISTVIEW_CONFIG.SelectedItems[0].Tag, 
					INTVALUE.Value.ToString());
			}
		}

		private void CASFaxSetup_SizeChanged(object sender, System.EventArgs e)
		{
			OnResize();
		}

		private void OnResize()
		{
			// For example, a client width of 595 gives 595 − 225 − 22 = 348; anything below 50 is
			// raised to 50.
			int ValueWidth = 
				LISTVIEW_CONFIG.ClientRectangle.Width - COL_CONFIG_NAME.Width - COL_CONFIG_SPACER.Width;
			if (ValueWidth < 50)
			{
				ValueWidth = 50;
			}
			COL_CONFIG_VALUE.Width = ValueWidth;
		}

		/// <summary>
		/// A right-click first selects the node under the cursor, so the menu acts on that node,
		/// and then arms the menu.
		/// </summary>
		private void TREEVIEW_CONFIG_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Right)
			{
				TreeNode ThisNode = TREEVIEW_CONFIG.GetNodeAt(e.X, e.Y);
				if (ThisNode != null)
				{
					TREEVIEW_CONFIG.SelectedNode = ThisNode;
					open_tree_view_menu = true;
				}
			}
		}

		/// <summary>
		/// A one-shot flag, set by a right-click on a node and cleared each time the tree menu
		/// tries to open.
		/// </summary>
		private bool open_tree_view_menu;
		
		private void TREEVIEW_CONTEXT_MENU_Opening(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// The menu opens only after a right-click on a node, so the menu key or a click on
			// empty space is cancelled.
			e.Cancel = !open_tree_view_menu;
			open_tree_view_menu = false;
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				// components holds the two context menus created with it in InitializeComponent.
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.TABCONTROL = new System.Windows.Forms.TabControl();
			this.DRIVER_CONFIGURATION = new System.Windows.Forms.TabPage();
			this.PANEL_CONFIG = new System.Windows.Forms.Panel();
			this.LISTVIEW_CONFIG = new System.Windows.Forms.ListView();
			this.COL_CONFIG_NAME = new System.Windows.Forms.ColumnHeader();
			this.COL_CONFIG_VALUE = new System.Windows.Forms.ColumnHeader();
			this.COL_CONFIG_SPACER = new System.Windows.Forms.ColumnHeader();
			this.CONTEXT_MENU = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.MENUITEM_ADD = new System.Windows.Forms.ToolStripMenuItem();
			this.MENUITEM_RESET = new System.Windows.Forms.ToolStripMenuItem();
			this.MENUITEM_DELETE = new System.Windows.Forms.ToolStripMenuItem();
			this.SPLITTER_DETAILS = new System.Windows.Forms.Splitter();
			this.PANEL_DETAILS = new System.Windows.Forms.Panel();
			this.INTVALUE = new System.Windows.Forms.NumericUpDown();
			this.VALUE = new System.Windows.Forms.TextBox();
			this.DROPDOWN_LIST = new System.Windows.Forms.ComboBox();
			this.FILE = new System.Windows.Forms.TextBox();
			this.BROWSE = new System.Windows.Forms.Button();
			this.CHECKED_LIST = new System.Windows.Forms.CheckedListBox();
			this.DESCRIPTION = new System.Windows.Forms.RichTextBox();
			this.NAME = new System.Windows.Forms.TextBox();
			this.LABEL_DESCRIPTION = new System.Windows.Forms.Label();
			this.LABEL_VALUE = new System.Windows.Forms.Label();
			this.LABEL_NAME = new System.Windows.Forms.Label();
			this.SPLITTER_CONFIG = new System.Windows.Forms.Splitter();
			this.TREEVIEW_CONFIG = new System.Windows.Forms.TreeView();
			this.TREEVIEW_CONTEXT_MENU = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.addPropertyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.FILE_DIALOG = new System.Windows.Forms.OpenFileDialog();
			this.FOLDER_DIALOG = new System.Windows.Forms.FolderBrowserDialog();
			this.TABCONTROL.SuspendLayout();
			this.DRIVER_CONFIGURATION.SuspendLayout();
			this.PANEL_CONFIG.SuspendLayout();
			this.CONTEXT_MENU.SuspendLayout();
			this.PANEL_DETAILS.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.INTVALUE)).BeginInit();
			this.TREEVIEW_CONTEXT_MENU.SuspendLayout();
			this.SuspendLayout();
			// 
			// TABCONTROL
			// 
			this.TABCONTROL.Controls.Add(this.DRIVER_CONFIGURATION);
			this.TABCONTROL.Dock = System.Windows.Forms.DockStyle.Fill;
			this.TABCONTROL.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.TABCONTROL.Location = new System.Drawing.Point(0, 0);
			this.TABCONTROL.Name = "TABCONTROL";
			this.TABCONTROL.Margin = new System.Windows.Forms.Padding(4);
			this.TABCONTROL.SelectedIndex = 0;
			this.TABCONTROL.Size = new System.Drawing.Size(827, 428);
			this.TABCONTROL.TabIndex = 3;
			// 
			// DRIVER_CONFIGURATION
			// 
			this.DRIVER_CONFIGURATION.Controls.Add(this.PANEL_CONFIG);
			this.DRIVER_CONFIGURATION.Location = new System.Drawing.Point(4, 26);
			this.DRIVER_CONFIGURATION.Name = "DRIVER_CONFIGURATION";
			this.DRIVER_CONFIGURATION.Padding = new System.Windows.Forms.Padding(4, 4, 4, 4);
			this.DRIVER_CONFIGURATION.Size = new System.Drawing.Size(819, 398);
			this.DRIVER_CONFIGURATION.TabIndex = 0;
			this.DRIVER_CONFIGURATION.Text = "Fax Drivers";
			this.DRIVER_CONFIGURATION.Margin = new System.Windows.Forms.Padding(4);
			this.DRIVER_CONFIGURATION.UseVisualStyleBackColor = true;
			// 
			// PANEL_CONFIG
			// 
			this.PANEL_CONFIG.Controls.Add(this.LISTVIEW_CONFIG);
			this.PANEL_CONFIG.Controls.Add(this.SPLITTER_DETAILS);
			this.PANEL_CONFIG.Controls.Add(this.PANEL_DETAILS);
			this.PANEL_CONFIG.Controls.Add(this.SPLITTER_CONFIG);
			this.PANEL_CONFIG.Controls.Add(this.TREEVIEW_CONFIG);
			this.PANEL_CONFIG.Dock = System.Windows.Forms.DockStyle.Fill;
			this.PANEL_CONFIG.Location = new System.Drawing.Point(4, 4);
			this.PANEL_CONFIG.Margin = new System.Windows.Forms.Padding(4);
			this.PANEL_CONFIG.Name = "PANEL_CONFIG";
			this.PANEL_CONFIG.Size = new System.Drawing.Size(811, 390);
			this.PANEL_CONFIG.TabIndex = 2;
			// 
			// LISTVIEW_CONFIG
			// 
			this.LISTVIEW_CONFIG.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.COL_CONFIG_NAME,
            this.COL_CONFIG_VALUE,
            this.COL_CONFIG_SPACER});
			this.LISTVIEW_CONFIG.ContextMenuStrip = this.CONTEXT_MENU;
			this.LISTVIEW_CONFIG.Dock = System.Windows.Forms.DockStyle.Fill;
			this.LISTVIEW_CONFIG.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.LISTVIEW_CONFIG.FullRowSelect = true;
			this.LISTVIEW_CONFIG.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.LISTVIEW_CONFIG.HideSelection = false;
			this.LISTVIEW_CONFIG.Location = new System.Drawing.Point(216, 0);
			this.LISTVIEW_CONFIG.Name = "LISTVIEW_CONFIG";
			this.LISTVIEW_CONFIG.Margin = new System.Windows.Forms.Padding(0);
			this.LISTVIEW_CONFIG.MultiSelect = false;
			this.LISTVIEW_CONFIG.Size = new System.Drawing.Size(595, 117);
			this.LISTVIEW_CONFIG.Sorting = System.Windows.Forms.SortOrder.Ascending;
			this.LISTVIEW_CONFIG.TabIndex = 1;
			this.LISTVIEW_CONFIG.UseCompatibleStateImageBehavior = false;
			this.LISTVIEW_CONFIG.View = System.Windows.Forms.View.Details;
			this.LISTVIEW_CONFIG.SelectedIndexChanged += new System.EventHandler(this.LISTVIEW_CONFIG_SelectedIndexChanged);
			// 
			// COL_CONFIG_NAME
			// 
			this.COL_CONFIG_NAME.Text = "Name";
			this.COL_CONFIG_NAME.Width = 225;
			// 
			// COL_CONFIG_VALUE
			// 
			this.COL_CONFIG_VALUE.Text = "Value";
			this.COL_CONFIG_VALUE.Width = 207;
			// 
			// COL_CONFIG_SPACER
			// 
			this.COL_CONFIG_SPACER.Text = "";
			this.COL_CONFIG_SPACER.Width = 22;
			// 
			// CONTEXT_MENU
			// 
			this.CONTEXT_MENU.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.CONTEXT_MENU.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.MENUITEM_ADD,
            this.MENUITEM_RESET,
            this.MENUITEM_DELETE});
			this.CONTEXT_MENU.Name = "CONTEXT_MENU";
			this.CONTEXT_MENU.ShowItemToolTips = false;
			this.CONTEXT_MENU.Size = new System.Drawing.Size(193, 70);
			this.CONTEXT_MENU.Opened += new System.EventHandler(this.CONTEXT_MENU_Opened);
			// 
			// MENUITEM_ADD
			// 
			this.MENUITEM_ADD.Name = "MENUITEM_ADD";
			this.MENUITEM_ADD.Size = new System.Drawing.Size(192, 22);
			this.MENUITEM_ADD.Text = "&Add Property...";
			this.MENUITEM_ADD.Click += new System.EventHandler(this.MENUITEM_ADD_Click);
			// 
			// MENUITEM_RESET
			// 
			this.MENUITEM_RESET.Name = "MENUITEM_RESET";
			this.MENUITEM_RESET.Size = new System.Drawing.Size(192, 22);
			this.MENUITEM_RESET.Text = "&Reset to Default";
			this.MENUITEM_RESET.Click += new System.EventHandler(this.MENUITEM_RESET_Click);
			// 
			// MENUITEM_DELETE
			// 
			this.MENUITEM_DELETE.Name = "MENUITEM_DELETE";
			this.MENUITEM_DELETE.Size = new System.Drawing.Size(192, 22);
			this.MENUITEM_DELETE.Text = "&Delete Property";
			this.MENUITEM_DELETE.Click += new System.EventHandler(this.MENUITEM_DELETE_Click);
			// 
			// SPLITTER_DETAILS
			// 
			this.SPLITTER_DETAILS.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.SPLITTER_DETAILS.Location = new System.Drawing.Point(216, 117);
			this.SPLITTER_DETAILS.Margin = new System.Windows.Forms.Padding(4);
			this.SPLITTER_DETAILS.MinExtra = 66;
			this.SPLITTER_DETAILS.MinSize = 200;
			this.SPLITTER_DETAILS.Name = "SPLITTER_DETAILS";
			this.SPLITTER_DETAILS.Size = new System.Drawing.Size(595, 5);
			this.SPLITTER_DETAILS.TabIndex = 2;
			this.SPLITTER_DETAILS.TabStop = false;
			// 
			// PANEL_DETAILS
			// 
			this.PANEL_DETAILS.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.PANEL_DETAILS.Controls.Add(this.INTVALUE);
			this.PANEL_DETAILS.Controls.Add(this.VALUE);
			this.PANEL_DETAILS.Controls.Add(this.DROPDOWN_LIST);
			this.PANEL_DETAILS.Controls.Add(this.FILE);
			this.PANEL_DETAILS.Controls.Add(this.BROWSE);
			this.PANEL_DETAILS.Controls.Add(this.CHECKED_LIST);
			this.PANEL_DETAILS.Controls.Add(this.DESCRIPTION);
			this.PANEL_DETAILS.Controls.Add(this.NAME);
			this.PANEL_DETAILS.Controls.Add(this.LABEL_DESCRIPTION);
			this.PANEL_DETAILS.Controls.Add(this.LABEL_VALUE);
			this.PANEL_DETAILS.Controls.Add(this.LABEL_NAME);
			this.PANEL_DETAILS.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.PANEL_DETAILS.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.PANEL_DETAILS.Location = new System.Drawing.Point(216, 122);
			this.PANEL_DETAILS.Name = "PANEL_DETAILS";
			this.PANEL_DETAILS.Margin = new System.Windows.Forms.Padding(4);
			this.PANEL_DETAILS.Size = new System.Drawing.Size(595, 268);
			this.PANEL_DETAILS.TabIndex = 3;
			// 
			// INTVALUE
			// 
			this.INTVALUE.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.INTVALUE.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.INTVALUE.Location = new System.Drawing.Point(117, 50);
			this.INTVALUE.Margin = new System.Windows.Forms.Padding(4);
			this.INTVALUE.Name = "INTVALUE";
			this.INTVALUE.Size = new System.Drawing.Size(456, 25);
			this.INTVALUE.TabIndex = 10;
			this.INTVALUE.Value = new decimal(new int[] {
            10,
            0,
            0,
            0});
			this.INTVALUE.Visible = false;
			this.INTVALUE.ValueChanged += new System.EventHandler(this.INTVALUE_ValueChanged);
			this.INTVALUE.KeyUp += new System.Windows.Forms.KeyEventHandler(this.INTVALUE_KeyUp);
			// 
			// VALUE
			// 
			this.VALUE.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.VALUE.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.VALUE.Location = new System.Drawing.Point(117, 52);
			this.VALUE.Name = "VALUE";
			this.VALUE.Margin = new System.Windows.Forms.Padding(4);
			this.VALUE.Size = new System.Drawing.Size(456, 25);
			this.VALUE.TabIndex = 3;
			this.VALUE.Visible = false;
			this.VALUE.TextChanged += new System.EventHandler(this.VALUE_TextChanged);
			// 
			// DROPDOWN_LIST
			// 
			this.DROPDOWN_LIST.Anchor = (((System.Windows.Forms.AnchorStyles.Top 
				| System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.DROPDOWN_LIST.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.DROPDOWN_LIST.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F);
			this.DROPDOWN_LIST.FormattingEnabled = true;
			this.DROPDOWN_LIST.Location = new System.Drawing.Point(117, 52);
			this.DROPDOWN_LIST.Margin = new System.Windows.Forms.Padding(4);
			this.DROPDOWN_LIST.Name = "DROPDOWN_LIST";
			this.DROPDOWN_LIST.Size = new System.Drawing.Size(456, 24);
			this.DROPDOWN_LIST.TabIndex = 6;
			this.DROPDOWN_LIST.Visible = false;
			this.DROPDOWN_LIST.MouseDown += new System.Windows.Forms.MouseEventHandler(this.DROPDOWN_LIST_MouseDown);
			this.DROPDOWN_LIST.KeyUp += new System.Windows.Forms.KeyEventHandler(this.DROPDOWN_LIST_KeyUp);
			this.DROPDOWN_LIST.SelectedValueChanged += new System.EventHandler(this.DROPDOWN_LIST_SelectedValueChanged);
			// 
			// FILE
			// 
			this.FILE.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.FILE.BackColor = System.Drawing.SystemColors.ControlLightLight;
			this.FILE.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.FILE.Location = new System.Drawing.Point(117, 52);
			this.FILE.Name = "FILE";
			this.FILE.ReadOnly = true;
			this.FILE.Margin = new System.Windows.Forms.Padding(4);
			this.FILE.Size = new System.Drawing.Size(356, 22);
			this.FILE.TabIndex = 9;
			this.FILE.Visible = false;
			this.FILE.TextChanged += new System.EventHandler(this.FILE_TextChanged);
			// 
			// BROWSE
			// 
			this.BROWSE.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.BROWSE.BackColor = System.Drawing.SystemColors.Control;
			this.BROWSE.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.BROWSE.Location = new System.Drawing.Point(475, 50);
			this.BROWSE.Name = "BROWSE";
			this.BROWSE.Margin = new System.Windows.Forms.Padding(4);
			this.BROWSE.Size = new System.Drawing.Size(100, 24);
			this.BROWSE.TabIndex = 8;
			this.BROWSE.Text = "&Browse...";
			this.BROWSE.UseVisualStyleBackColor = false;
			this.BROWSE.Visible = false;
			this.BROWSE.Click += new System.EventHandler(this.BROWSE_Click);
			// 
			// CHECKED_LIST
			// 
			this.CHECKED_LIST.Anchor = (((System.Windows.Forms.AnchorStyles.Top 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.CHECKED_LIST.CheckOnClick = true;
			this.CHECKED_LIST.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.CHECKED_LIST.FormattingEnabled = true;
			this.CHECKED_LIST.Items.AddRange(new object[] {
   			"Sample Item"});
			this.CHECKED_LIST.Location = new System.Drawing.Point(117, 80);
			this.CHECKED_LIST.Name = "CHECKED_LIST";
			this.CHECKED_LIST.Margin = new System.Windows.Forms.Padding(4);
			this.CHECKED_LIST.Size = new System.Drawing.Size(456, 4);
			this.CHECKED_LIST.TabIndex = 7;
			this.CHECKED_LIST.Visible = false;
			this.CHECKED_LIST.Leave += new System.EventHandler(this.CHECKED_LIST_Leave);
			this.CHECKED_LIST.KeyUp += new System.Windows.Forms.KeyEventHandler(this.CHECKED_LIST_KeyUp);
			// 
			// DESCRIPTION
			// 
			this.DESCRIPTION.Anchor = ((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.DESCRIPTION.BackColor = System.Drawing.SystemColors.Window;
			this.DESCRIPTION.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.DESCRIPTION.Location = new System.Drawing.Point(16, 112);
			this.DESCRIPTION.Name = "DESCRIPTION";
			this.DESCRIPTION.Margin = new System.Windows.Forms.Padding(4);
			this.DESCRIPTION.ReadOnly = true;
			this.DESCRIPTION.Size = new System.Drawing.Size(557, 137);
			this.DESCRIPTION.TabIndex = 5;
			this.DESCRIPTION.TabStop = false;
			this.DESCRIPTION.Text = "";
			// 
			// NAME
			// 
			this.NAME.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.NAME.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.NAME.Location = new System.Drawing.Point(117, 18);
			this.NAME.Name = "NAME";
			this.NAME.Margin = new System.Windows.Forms.Padding(4);
			this.NAME.ReadOnly = true;
			this.NAME.Size = new System.Drawing.Size(281, 18);
			this.NAME.TabIndex = 1;
			this.NAME.TabStop = false;
			// 
			// LABEL_DESCRIPTION
			// 
			this.LABEL_DESCRIPTION.AutoSize = true;
			this.LABEL_DESCRIPTION.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.LABEL_DESCRIPTION.Location = new System.Drawing.Point(13, 91);
			this.LABEL_DESCRIPTION.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
			this.LABEL_DESCRIPTION.Name = "LABEL_DESCRIPTION";
			this.LABEL_DESCRIPTION.Size = new System.Drawing.Size(86, 17);
			this.LABEL_DESCRIPTION.TabIndex = 4;
			this.LABEL_DESCRIPTION.Text = "Description:";
			// 
			// LABEL_VALUE
			// 
			this.LABEL_VALUE.AutoSize = true;
			this.LABEL_VALUE.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.LABEL_VALUE.Location = new System.Drawing.Point(13, 55);
			this.LABEL_VALUE.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
			this.LABEL_VALUE.Name = "LABEL_VALUE";
			this.LABEL_VALUE.Size = new System.Drawing.Size(48, 17);
			this.LABEL_VALUE.TabIndex = 2;
			this.LABEL_VALUE.Text = "Value:";
			// 
			// LABEL_NAME
			// 
			this.LABEL_NAME.AutoSize = true;
			this.LABEL_NAME.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.LABEL_NAME.Location = new System.Drawing.Point(13, 18);
			this.LABEL_NAME.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
			this.LABEL_NAME.Name = "LABEL_NAME";
			this.LABEL_NAME.Size = new System.Drawing.Size(51, 17);
			this.LABEL_NAME.TabIndex = 0;
			this.LABEL_NAME.Text = "Name:";
			// 
			// SPLITTER_CONFIG
			// 
			this.SPLITTER_CONFIG.Location = new System.Drawing.Point(212, 0);
			this.SPLITTER_CONFIG.Name = "SPLITTER_CONFIG";
			this.SPLITTER_CONFIG.Margin = new System.Windows.Forms.Padding(4);
			this.SPLITTER_CONFIG.MinExtra = 300;
			this.SPLITTER_CONFIG.MinSize = 150;
			this.SPLITTER_CONFIG.Size = new System.Drawing.Size(4, 390);
			this.SPLITTER_CONFIG.TabIndex = 1;
			this.SPLITTER_CONFIG.TabStop = false;
			// 
			// TREEVIEW_CONFIG
			// 
			
			this.TREEVIEW_CONFIG.ContextMenuStrip = this.TREEVIEW_CONTEXT_MENU;
			this.TREEVIEW_CONFIG.Dock = System.Windows.Forms.DockStyle.Left;
			this.TREEVIEW_CONFIG.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.TREEVIEW_CONFIG.HideSelection = false;
			this.TREEVIEW_CONFIG.Location = new System.Drawing.Point(0, 0);
			this.TREEVIEW_CONFIG.Name = "TREEVIEW_CONFIG";
			this.TREEVIEW_CONFIG.Margin = new System.Windows.Forms.Padding(0);
			this.TREEVIEW_CONFIG.Size = new System.Drawing.Size(212, 390);
			this.TREEVIEW_CONFIG.TabIndex = 0;
			this.TREEVIEW_CONFIG.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.TREEVIEW_CONFIG_AfterSelect);
			this.TREEVIEW_CONFIG.MouseDown += new System.Windows.Forms.MouseEventHandler(this.TREEVIEW_CONFIG_MouseDown);
			// 
			// TREEVIEW_CONTEXT_MENU
			// 
			this.TREEVIEW_CONTEXT_MENU.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.TREEVIEW_CONTEXT_MENU.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
																									this.addPropertyToolStripMenuItem});
			this.TREEVIEW_CONTEXT_MENU.Name = "TREEVIEW_CONTEXT_MENU";
			this.TREEVIEW_CONTEXT_MENU.Size = new System.Drawing.Size(184, 26);
			this.TREEVIEW_CONTEXT_MENU.Opening += new System.ComponentModel.CancelEventHandler(this.TREEVIEW_CONTEXT_MENU_Opening);
			// 
			// addPropertyToolStripMenuItem
			// 
			this.addPropertyToolStripMenuItem.Name = "addPropertyToolStripMenuItem";
			this.addPropertyToolStripMenuItem.Size = new System.Drawing.Size(183, 22);
			this.addPropertyToolStripMenuItem.Text = "&Add Property...";
			this.addPropertyToolStripMenuItem.Click += new System.EventHandler(this.MENUITEM_ADD_Click);
			// 
			// CASFaxSetup
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.TABCONTROL);
			this.Name = "CASFaxSetup";
			this.Margin = new System.Windows.Forms.Padding(4);
			this.Size = new System.Drawing.Size(827, 428);
			this.Load += new System.EventHandler(this.CASFaxSetup_Load);
			this.SizeChanged += new System.EventHandler(this.CASFaxSetup_SizeChanged);
			this.TABCONTROL.ResumeLayout(false);
			this.DRIVER_CONFIGURATION.ResumeLayout(false);
			this.PANEL_CONFIG.ResumeLayout(false);
			this.CONTEXT_MENU.ResumeLayout(false);
			this.PANEL_DETAILS.ResumeLayout(false);
			this.PANEL_DETAILS.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.INTVALUE)).EndInit();
			this.TREEVIEW_CONTEXT_MENU.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
	}
}
