/*
 * Sends the XML typed in the request pane to FaxAPI.ProcessCmd and shows the reply, re-indented,
 * in the response pane. On load it reads an XML config beside the executable, following one
 * ConfigFile redirect, and turns each MenuCmds/Cmd into a Samples menu item whose Tag holds that
 * Cmd node; clicking one fills the request pane from its Data. FormatXML parses a string and
 * FormatXmlNode walks the tree recursively, writing tab-indented lines with escaped text and
 * attribute values. Clicking the Request XML label re-formats the request text in place.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using System.IO;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Text;
using System.Security;

namespace TalriVia
{
	/// <summary>
	/// Summary description for FaxAPITest.
	/// </summary>
	public class FaxAPITest : System.Windows.Forms.Form
	{
		/// <summary>
		/// Indent source: depth N uses the first N tabs, so nesting deeper than 15 levels makes
		/// Substring throw.
		/// </summary>
		private string Pad = "\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t";
		/// <summary>
		/// Filled in FaxAPITest_Load; each sample menu item keeps a reference to a node of this
		/// document.
		/// </summary>
		private XmlDocument Config;

		private System.ComponentModel.IContainer components;
		
		private System.Windows.Forms.MenuStrip MAINMENU;
		private System.Windows.Forms.ToolStripMenuItem MENUITEM_FILE;
		private System.Windows.Forms.ToolStripMenuItem MENUITEM_EXIT;
		private System.Windows.Forms.SplitContainer SPLIT_CONTAINER;
		private System.Windows.Forms.TextBox REQUEST_XML;
		private System.Windows.Forms.Label LABEL_INPUT_XML;
		private System.Windows.Forms.TextBox RESPONSE_XML;
		private System.Windows.Forms.Label LABEL_OUTPUT_XML;
		private System.Windows.Forms.Button BUTTON_PROCESS_CMD;
		private System.Windows.Forms.ToolStripMenuItem MENUITEM_CONFIGURE;
		private System.Windows.Forms.ToolStripSeparator MENUITEM_SEP1;
		private System.Windows.Forms.ToolStripMenuItem MENUITEM_SAMPLES;

		public FaxAPITest()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		private void MENUITEM_EXIT_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		private void BUTTON_PROCESS_CMD_Click(object sender, System.EventArgs e)
		{
			string ReturnVal = "";
			try
			{
				RESPONSE_XML.Text = "Processing command...";
				// Lets the placeholder text paint before the blocking call below.
				Application.DoEvents();

				FaxAPI f = new FaxAPI();
				try
				{
					ReturnVal = f.ProcessCmd(REQUEST_XML.Text);
					RESPONSE_XML.Text = FormatXML(ReturnVal);
				}
				finally
				{
					// Runs even when ProcessCmd or formatting throws, before the outer catch
					// reports the error.
					f.Dispose();
				}
			}
			catch(Exception x)
			{
				// If ProcessCmd returned but its reply is not well-formed XML, the raw reply is
				// shown under the error; if ProcessCmd itself threw, ReturnVal is still empty.
				RESPONSE_XML.Text = x.Message + "\n\n" + ReturnVal;
			}
		}

		public string FormatXML(string XML)
		{	// Format string.
			StringBuilder s = new StringBuilder(2048);
			XmlDocument d = new XmlDocument();
			// With no resolver, LoadXml does not fetch external DTDs or entities.
			d.XmlResolver = null;

			// Malformed input throws XmlException here; every caller catches it.
			d.LoadXml(XML);
			FormatXmlNode(d, s, 0);
			return s.ToString();
		}

		private string GetNameAndAttributes(XmlNode n)
		{	// Dump name and attributes of node n.
			string r = n.Name;
			if (n.Attributes.Count > 0)
			{
				foreach (XmlAttribute xa in n.Attributes)
				{
					// Escaping keeps quotes, ampersands and angle brackets from breaking the
					// quoted attribute.
					r = r + " " + xa.Name + "=\"" + SecurityElement.Escape(xa.Value) + "\"";
				} // foreach
			} // if
			return r;
		} // GetNameAndAttributes

		private void FormatXmlNode(XmlNode iNode, StringBuilder s, int Depth)
		{
			foreach (XmlNode n in iNode)
			{
				switch(n.NodeType)
				{
					case XmlNodeType.Comment:
						s.Append( Pad.Substring( 0, Depth) + "<!--" + n.Value + "-->\r\n");
						break;

					case XmlNodeType.Element:	// Handle Element nodes.
						if (n.HasChildNodes)
						{	// This element has child nodes.
							// An element whose only child is text goes on one line: "<a>hi</a>" at
							// depth 1 gives "\t<a>hi</a>\r\n".
							if ((n.ChildNodes.Count == 1) &&
								(n.FirstChild.NodeType == XmlNodeType.Text))
							{	// If there is only one child and it is a text node,
								//  output on same line as tag.
								s.Append( Pad.Substring( 0, Depth) + "<" + GetNameAndAttributes(n) + ">");
								// Text longer than 80 characters, measured before trimming, is
								// placed on its own line between the tags.
								if (n.FirstChild.Value.Length > 80)
								{
									s.Append( "\r\n");
								}
								s.Append( SecurityElement.Escape(n.FirstChild.Value.Trim()));
								if (n.FirstChild.Value.Length > 80)
								{
									s.Append( "\r\n" + Pad.Substring( 0, Depth));
								}
								s.Append( "</" + n.Name + ">\r\n");
							}
							else
							{	// This element has one or many children,
								//  or the child is not a text node.
								s.Append( Pad.Substring( 0, Depth) + "<" + GetNameAndAttributes(n) + ">\r\n");
								// Direct children are written one level deeper; a child with
								// several children recurses at Depth + 1, so its contents sit two
								// levels below this element.
								Depth++;	// Indent.
								// Go through each of the sub-nodes.
								foreach (XmlNode x in n)
								{
									if (x.HasChildNodes)
									{	// This sub=node is another element with child nodes.
										if ((x.ChildNodes.Count == 1) &&
											(x.FirstChild.NodeType == XmlNodeType.Text))
										{	// This element only has one child and it is a
											//  text node, so that should be on the same line
											//  as the tag.
											s.Append( Pad.Substring( 0, Depth) + "<" + GetNameAndAttributes(x) + ">");
											// Unlike the inline case above, this value is not
											// trimmed and has no 80-character break.
											s.Append( SecurityElement.Escape(x.FirstChild.Value));
											s.Append( "</" + x.Name + ">\r\n");
										}
										else
										{	// This sub-node has more than one child.
											s.Append( Pad.Substring( 0, Depth) + "<" + GetNameAndAttributes(x) + ">\r\n");
											FormatXmlNode(x, s, Depth + 1);
											s.Append( Pad.Substring( 0, Depth) + "</" + x.Name + ">\r\n");
										}
									}
									else if (x.NodeType == XmlNodeType.Text)
									{	// This is a child node, but it is a text element with
										//   no children of its own,
										//  so put its name and text on the same line.
										string t = SecurityElement.Escape(x.Value.Trim());	// No blank lines.
										// Trimmed text is written on its own indented line.
										s.Append( Pad.Substring( 0, Depth) + t);
										if (t[t.Length -1] != '\n')
										{
											s.Append( "\r\n");
										}
									}
									else if (x.NodeType == XmlNodeType.Comment)
									{
										s.Append( Pad.Substring( 0, Depth) + "<!--" + x.Value + "-->\r\n");
									}
									else if (x.NodeType == XmlNodeType.Element)
									{	// This is a child node, but it is an empty element
										//   with no children of its own,
										//  so put its name and attributes.
										s.Append( Pad.Substring( 0, Depth) + "<" + GetNameAndAttributes(x) + "/>\r\n");
									}
								} // foreach
								// End of children go back one level.
								Depth--;
								// Depth is back to this element's level, so the closing tag lines
								// up with the opening one.
								s.Append( Pad.Substring( 0, Depth) + "</" + n.Name + ">\r\n");
							} // if
						}
						else
						{	// There are no child nodes.
							s.Append( Pad.Substring( 0, Depth) + "<" + GetNameAndAttributes(n) + "/>\r\n");
						} // if
						break;
					case XmlNodeType.XmlDeclaration:
						// Rebuilt from name and value, e.g. <?xml version="1.0"?>.
						s.Append( "<?" + n.Name + " " + n.Value + "?>\r\n");
						break;
					case XmlNodeType.Text: // Handle Text nodes.
						string w = SecurityElement.Escape(n.Value.Trim());	// No blank lines.
						s.Append( Pad.Substring( 0, Depth) + w);
						if (w[w.Length -1] != '\n')
						{
							s.Append( "\r\n");
						}
						break;
					// Node types without a case here, such as CDATA, produce no output.
					case XmlNodeType.Attribute:
						break;
				} // switch
			} // foreach
		}

		private void MENUITEM_CONFIGURE_Click(object sender, System.EventArgs e)
		{
			// The dialog edits the config file; the Samples menu is built only on Load, so changes
			// show on the next start.
			FaxAPITestConfigure c = new FaxAPITestConfigure();
			c.ShowDialog();
		}

		private void FaxAPITest_Load(object sender, System.EventArgs e)
		{
			try
			{
				Config = new XmlDocument();
				Config.XmlResolver = null;
				// Any error here or below shows a message box and leaves the Samples menu empty or
				// partly built.
				Config.Load(Path.ChangeExtension(Application.ExecutablePath, ".xml"));
				// See if this is a configuration file that points to another configuration file.
				XmlNode ConfigFile = Config.DocumentElement.SelectSingleNode("ConfigFile");

				if (ConfigFile != null)
				{
					// The named file replaces the whole document; a ConfigFile inside that file is
					// not followed.
					Config.Load(ConfigFile.InnerText);
				}

				XmlNodeList Nodes = Config.DocumentElement.SelectNodes("MenuCmds/Cmd");
				foreach (XmlNode N in Nodes)
				{
					// A Cmd without a Title throws, which stops adding the remaining items.
					ToolStripItem ThisItem = MENUITEM_SAMPLES.DropDownItems.Add(N.SelectSingleNode( "Title").InnerText);
					// An item with an empty title is still added but gets no click handler.
					if (ThisItem.Text != "")
					{
						// The Cmd node rides on the item so ThisItem_Click can read its Data
						// child.
						ThisItem.Tag = N;
						ThisItem.Click += new System.EventHandler(this.ThisItem_Click);
					}
				}
			}
			catch(Exception x)
			{
				MessageBox.Show( x.ToString());
			}
		}

		private void ThisItem_Click(object sender, System.EventArgs e)
		{
			try
			{
				// InnerXml of Data is the sample request; it must have a single root element for
				// FormatXML to parse it.
				REQUEST_XML.Text =
					FormatXML(((XmlNode)((ToolStripMenuItem)sender).Tag).SelectSingleNode( "Data").InnerXml);
			}
			catch(Exception x)
			{
				MessageBox.Show( x.ToString());
			}
		}

		private void LABEL_INPUT_XML_Click(object sender, System.EventArgs e)
		{
			try
			{
				// Reformat the Request text according to indentation.
				REQUEST_XML.Text = FormatXML(REQUEST_XML.Text);
			}
			catch( Exception x)
			{
				// On a parse error the request text is left as typed.
				RESPONSE_XML.Text = x.Message;
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Contained components are released only on an explicit Dispose, not from a finalizer.
			if( disposing )
			{
				if( components != null )
					components.Dispose();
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FaxAPITest));
			this.MAINMENU = new System.Windows.Forms.MenuStrip();
			this.MENUITEM_FILE = new System.Windows.Forms.ToolStripMenuItem();
			this.MENUITEM_CONFIGURE = new System.Windows.Forms.ToolStripMenuItem();
			this.MENUITEM_SEP1 = new System.Windows.Forms.ToolStripSeparator();
			this.MENUITEM_EXIT = new System.Windows.Forms.ToolStripMenuItem();
			this.MENUITEM_SAMPLES = new System.Windows.Forms.ToolStripMenuItem();
			this.SPLIT_CONTAINER = new System.Windows.Forms.SplitContainer();
			this.BUTTON_PROCESS_CMD = new System.Windows.Forms.Button();
			this.REQUEST_XML = new System.Windows.Forms.TextBox();
			this.LABEL_INPUT_XML = new System.Windows.Forms.Label();
			this.RESPONSE_XML = new System.Windows.Forms.TextBox();
			this.LABEL_OUTPUT_XML = new System.Windows.Forms.Label();
			this.MAINMENU.SuspendLayout();
			this.SPLIT_CONTAINER.Panel1.SuspendLayout();
			this.SPLIT_CONTAINER.Panel2.SuspendLayout();
			this.SPLIT_CONTAINER.SuspendLayout();
			this.SuspendLayout();
			// 
			// MAINMENU
			// 
			this.MAINMENU.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
									this.MENUITEM_FILE,
									this.MENUITEM_SAMPLES});
			this.MAINMENU.Location = new System.Drawing.Point(0, 0);
			this.MAINMENU.Name = "MAINMENU";
			this.MAINMENU.Size = new System.Drawing.Size(724, 27);
			this.MAINMENU.TabIndex = 0;
			this.MAINMENU.Text = "menuStrip1";
			// 
			// MENUITEM_FILE
			// 
			this.MENUITEM_FILE.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
									this.MENUITEM_CONFIGURE,
									this.MENUITEM_SEP1,
									this.MENUITEM_EXIT});
			this.MENUITEM_FILE.Name = "MENUITEM_FILE";
			this.MENUITEM_FILE.Size = new System.Drawing.Size(45, 23);
			this.MENUITEM_FILE.Text = "&File";
			// 
			// MENUITEM_CONFIGURE
			// 
			this.MENUITEM_CONFIGURE.Name = "MENUITEM_CONFIGURE";
			this.MENUITEM_CONFIGURE.Size = new System.Drawing.Size(147, 24);
			this.MENUITEM_CONFIGURE.Text = "&Configure";
			this.MENUITEM_CONFIGURE.Click += new System.EventHandler(this.MENUITEM_CONFIGURE_Click);
			// 
			// MENUITEM_SEP1
			// 
			this.MENUITEM_SEP1.Name = "MENUITEM_SEP1";
			this.MENUITEM_SEP1.Size = new System.Drawing.Size(144, 6);
			// 
			// MENUITEM_EXIT
			// 
			this.MENUITEM_EXIT.Name = "MENUITEM_EXIT";
			this.MENUITEM_EXIT.Size = new System.Drawing.Size(147, 24);
			this.MENUITEM_EXIT.Text = "&Exit";
			this.MENUITEM_EXIT.Click += new System.EventHandler(this.MENUITEM_EXIT_Click);
			// 
			// MENUITEM_SAMPLES
			// 
			this.MENUITEM_SAMPLES.Name = "MENUITEM_SAMPLES";
			this.MENUITEM_SAMPLES.Size = new System.Drawing.Size(80, 23);
			this.MENUITEM_SAMPLES.Text = "&Samples";
			// 
			// SPLIT_CONTAINER
			// 
			this.SPLIT_CONTAINER.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
			| System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right;
			this.SPLIT_CONTAINER.Location = new System.Drawing.Point(0, 28);
			this.SPLIT_CONTAINER.Name = "SPLIT_CONTAINER";
			this.SPLIT_CONTAINER.Panel1.Controls.Add(
									this.BUTTON_PROCESS_CMD);
			this.SPLIT_CONTAINER.Panel1.Controls.Add(
									this.REQUEST_XML);
			this.SPLIT_CONTAINER.Panel1.Controls.Add(
									this.LABEL_INPUT_XML);
			this.SPLIT_CONTAINER.Panel2.Controls.Add(
									this.RESPONSE_XML);
			this.SPLIT_CONTAINER.Panel2.Controls.Add(
									this.LABEL_OUTPUT_XML);
			this.SPLIT_CONTAINER.Size = new System.Drawing.Size(724, 436);
			this.SPLIT_CONTAINER.SplitterDistance = 318;
			this.SPLIT_CONTAINER.SplitterWidth = 6;
			this.SPLIT_CONTAINER.TabIndex = 1;
			// 
			// BUTTON_PROCESS_CMD
			// 
			this.BUTTON_PROCESS_CMD.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.BUTTON_PROCESS_CMD.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
			this.BUTTON_PROCESS_CMD.Location = new System.Drawing.Point(204, 9);
			this.BUTTON_PROCESS_CMD.Name = "BUTTON_PROCESS_CMD";
			this.BUTTON_PROCESS_CMD.Size = new System.Drawing.Size(111, 23);
			this.BUTTON_PROCESS_CMD.TabIndex = 2;
			this.BUTTON_PROCESS_CMD.Text = "&Process CMD";
			this.BUTTON_PROCESS_CMD.UseVisualStyleBackColor = true;
			this.BUTTON_PROCESS_CMD.Click += new System.EventHandler(this.BUTTON_PROCESS_CMD_Click);
			// 
			// REQUEST_XML
			// 
			this.REQUEST_XML.AcceptsReturn = true;
			this.REQUEST_XML.AcceptsTab = true;
			this.REQUEST_XML.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
			| System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right);
			this.REQUEST_XML.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
			this.REQUEST_XML.Location = new System.Drawing.Point(15, 39);
			this.REQUEST_XML.Multiline = true;
			this.REQUEST_XML.Name = "REQUEST_XML";
			this.REQUEST_XML.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.REQUEST_XML.Size = new System.Drawing.Size(303, 394);
			this.REQUEST_XML.TabIndex = 1;
			this.REQUEST_XML.WordWrap = false;
			// 
			// LABEL_INPUT_XML
			// 
			this.LABEL_INPUT_XML.AutoSize = true;
			this.LABEL_INPUT_XML.Cursor = System.Windows.Forms.Cursors.Hand;
			this.LABEL_INPUT_XML.Location = new System.Drawing.Point(12, 14);
			this.LABEL_INPUT_XML.Name = "LABEL_INPUT_XML";
			this.LABEL_INPUT_XML.Size = new System.Drawing.Size(72, 13);
			this.LABEL_INPUT_XML.TabIndex = 0;
			this.LABEL_INPUT_XML.Text = "&Request XML";
			this.LABEL_INPUT_XML.Click += new System.EventHandler(this.LABEL_INPUT_XML_Click);
			// 
			// RESPONSE_XML
			// 
			this.RESPONSE_XML.AcceptsReturn = true;
			this.RESPONSE_XML.AcceptsTab = true;
			this.RESPONSE_XML.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
			| System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right);
			this.RESPONSE_XML.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
			this.RESPONSE_XML.Location = new System.Drawing.Point(0, 39);
			this.RESPONSE_XML.Multiline = true;
			this.RESPONSE_XML.Name = "RESPONSE_XML";
			this.RESPONSE_XML.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.RESPONSE_XML.Size = new System.Drawing.Size(385, 394);
			this.RESPONSE_XML.TabIndex = 1;
			this.RESPONSE_XML.WordWrap = false;
			// 
			// LABEL_OUTPUT_XML
			// 
			this.LABEL_OUTPUT_XML.AutoSize = true;
			this.LABEL_OUTPUT_XML.Location = new System.Drawing.Point(12, 14);
			this.LABEL_OUTPUT_XML.Name = "LABEL_OUTPUT_XML";
			this.LABEL_OUTPUT_XML.Size = new System.Drawing.Size(80, 13);
			this.LABEL_OUTPUT_XML.TabIndex = 0;
			this.LABEL_OUTPUT_XML.Text = "Response &XML";
			// 
			// FaxAPITest
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(724, 472);
			this.Controls.Add(this.SPLIT_CONTAINER);
			this.Controls.Add(this.MAINMENU);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MainMenuStrip = this.MAINMENU;
			this.Name = "FaxAPITest";
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Fax API";
			this.Load += new System.EventHandler(this.FaxAPITest_Load);
			this.MAINMENU.ResumeLayout(false);
			this.MAINMENU.PerformLayout();
			this.SPLIT_CONTAINER.Panel1.ResumeLayout(false);
			this.SPLIT_CONTAINER.Panel1.PerformLayout();
			this.SPLIT_CONTAINER.Panel2.ResumeLayout(false);
			this.SPLIT_CONTAINER.Panel2.PerformLayout();
			this.SPLIT_CONTAINER.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
