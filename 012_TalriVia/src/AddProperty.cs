/*
 * A modal dialog that offers the user one property from a config XML document's Property entries
 * to add under a registry-key node. The constructor filters those entries by module, fax-device
 * permission and whether the key already holds them, then fills a sorted combo box whose index 0
 * is a placeholder. Picking an entry shows its description, as RTF or plain text, and stores its
 * config node in the combo box's Tag, reachable through the public PROPERTY_LIST. If nothing
 * qualifies, the constructor warns the user and sets nothing_to_do.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

namespace TalriVia
{
    public class AddProperty : Form
    {
        /// <summary>
        /// Set to true only when no property passed the filters, including when module_name is
        /// empty.
        /// </summary>
        public bool nothing_to_do;
        /// <summary>
        /// Pairs a Property config node with its name; ToString supplies the combo box's display
        /// text, which is also what the sorted list orders by.
        /// </summary>
        private class PROPERTY_LIST_OBJ
        {
            public XmlNode config_xml_node;
            public string property_name;
            public PROPERTY_LIST_OBJ(XmlNode config_xml_node, string property_name)
            {
                this.config_xml_node = config_xml_node;
                this.property_name = property_name;
            }
            public override string ToString()
            {
                return property_name;
            }
        }

        public AddProperty()
        {
            InitializeComponent();
        }

        public AddProperty(XmlDocument config_xml_doc, XmlNode reg_key_node, string module_name, bool adding_properties_to_a_fax_device)
        {
            InitializeComponent();
            try
            {
                if (module_name != string.Empty)
                {
                    // Selecting the placeholder fires PROPERTY_SelectedIndexChanged, which keeps
                    // OK disabled and clears the description.
                    PROPERTY_LIST.SelectedIndex = 0;
                    foreach (XmlNode config_xml_node in config_xml_doc.SelectNodes("*/Properties/Property"))
                    {
                        XmlAttribute module_attr = config_xml_node.Attributes["module"];
                        // Substring match, case-sensitive: a module attribute of "faxA,faxB"
                        // matches module_name "faxB".
                        if (module_attr != null && module_attr.Value.Contains(module_name))
                        {
                            string property_name = config_xml_node.SelectSingleNode("Name").InnerText;
                            if (property_name != "")
                            {
                                if (adding_properties_to_a_fax_device)
                                {
                                    XmlAttribute device_ok_attr = config_xml_node.Attributes["device-ok"];
                                    // For fax devices an entry is kept only if device-ok is
                                    // present and equals TRUE, ignoring case.
                                    if (device_ok_attr == null || string.Compare(device_ok_attr.Value, "TRUE", true) != 0)
                                            continue;
                                }
                                XmlAttribute multiple_attr = config_xml_node.Attributes["multiple"];
                                // The already-present check runs only when a multiple attribute
                                // exists and is not TRUE; with no attribute, the entry is always
                                // listed.
                                if (multiple_attr != null && string.Compare(multiple_attr.Value, "TRUE", true) != 0)
                                {
                                    bool already_added = false;
                                    foreach (XmlNode xml_node in reg_key_node.SelectNodes("VALUE"))
                                    {
                                        XmlAttribute name_attr = xml_node.Attributes["name"];
                                        if (name_attr != null && string.Compare(name_attr.Value, property_name, true) == 0)
                                        {
                                            already_added = true;
                                            break;
                                        }
                                    }
                                    if (already_added)
                                        continue;
                                }
                                PROPERTY_LIST.Items.Add(new PROPERTY_LIST_OBJ(config_xml_node, property_name));
                            }
                        }
                    }
                }
                // One item means only the placeholder is left.
                if (PROPERTY_LIST.Items.Count == 1)
                {
                    MessageBox.Show("There are no additional properties available for this item.", CASFaxSetup.window_title,
                        MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    nothing_to_do = true;
                }
            }
            catch (Exception e)
            {
                // Any failure while filling the list is shown with its full exception text, and
                // the dialog still opens with whatever was added.
                MessageBox.Show(e.ToString());
            }
        }

        private void BUTTON_CANCEL_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void BUTTON_OK_Click(object sender, EventArgs e)
        {
            // Cancel needs no code for its result, because its DialogResult is set to Cancel in
            // InitializeComponent.
            DialogResult = DialogResult.OK;
            Close();
        }

        private void PROPERTY_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Index 0 is treated as the placeholder, so OK is enabled only for a real property.
            BUTTON_OK.Enabled = PROPERTY_LIST.SelectedIndex != 0;
            if (PROPERTY_LIST.SelectedIndex != 0)
            {
                PROPERTY_LIST_OBJ prop_list_obj = (PROPERTY_LIST_OBJ)PROPERTY_LIST.SelectedItem;
                string descr = GetDescription(prop_list_obj.config_xml_node);
                // Text starting with an RTF header is loaded as RTF. Otherwise Rtf is reset first,
                // so formatting from a previous RTF description does not carry over to the plain
                // text.
                if (descr.StartsWith("{\\rtf"))
                    DESCRIPTION.Rtf = descr;
                else
                {
                    DESCRIPTION.Rtf = "";
                    DESCRIPTION.Text = descr;
                }
                // The chosen config node is kept in Tag. Going back to the placeholder leaves Tag
                // unchanged, but OK is then disabled.
                PROPERTY_LIST.Tag = prop_list_obj.config_xml_node;
            }
            else
                DESCRIPTION.Text = "";
        }

        /// <summary>
        /// Prefers the node's own Description child. Failing that, it scans the document root's
        /// Descriptions/Description for a name attribute equal, case-sensitively, to the node's
        /// Name text. It returns an empty string when neither is found or the node is null.
        /// </summary>
        private string GetDescription(XmlNode ConfigNode)
        {
            string description = "";
            if (ConfigNode != null)
            {
                XmlNode description_node = ConfigNode.SelectSingleNode("Description");
                if (description_node != null)
                    description = description_node.InnerText;
                else
                {
                    XmlNode xmlName = ConfigNode.SelectSingleNode("Name");
                    if (xmlName != null)
                    {
                        foreach (XmlNode candidate in ConfigNode.OwnerDocument.DocumentElement.SelectNodes("Descriptions/Description"))
                        {
                            XmlAttribute name_attr = candidate.Attributes["name"];
                            if (name_attr != null && name_attr.Value == xmlName.InnerText)
                            {
                                description_node = candidate;
                                break;
                            }
                        }
                        if (description_node != null)
                            description = description_node.InnerText;
                    }
                }
            }
            return description;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. OK starts disabled, and the Accept and Cancel buttons bind Enter and
        /// Esc to OK and Cancel.
        /// </summary>
        private void InitializeComponent()
        {
            this.BUTTON_OK = new System.Windows.Forms.Button();
            this.BUTTON_CANCEL = new System.Windows.Forms.Button();
            this.DESCRIPTION = new System.Windows.Forms.RichTextBox();
            this.LABEL_DESCRIPTION = new System.Windows.Forms.Label();
            this.LABEL_PROPERTY = new System.Windows.Forms.Label();
            this.PROPERTY_LIST = new System.Windows.Forms.ComboBox();
            this.SuspendLayout();
            // 
            // BUTTON_OK
            // 
            this.BUTTON_OK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.BUTTON_OK.Enabled = false;
            this.BUTTON_OK.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.BUTTON_OK.Location = new System.Drawing.Point(427, 327);
            this.BUTTON_OK.Margin = new System.Windows.Forms.Padding(4);
            this.BUTTON_OK.Name = "BUTTON_OK";
            this.BUTTON_OK.Size = new System.Drawing.Size(100, 30);
            this.BUTTON_OK.TabIndex = 5;
            this.BUTTON_OK.Text = "OK";
            this.BUTTON_OK.UseVisualStyleBackColor = true;
            this.BUTTON_OK.Click += new System.EventHandler(this.BUTTON_OK_Click);
            // 
            // BUTTON_CANCEL
            // 
            this.BUTTON_CANCEL.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.BUTTON_CANCEL.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.BUTTON_CANCEL.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.BUTTON_CANCEL.Location = new System.Drawing.Point(535, 327);
            this.BUTTON_CANCEL.Margin = new System.Windows.Forms.Padding(4);
            this.BUTTON_CANCEL.Name = "BUTTON_CANCEL";
            this.BUTTON_CANCEL.Size = new System.Drawing.Size(100, 30);
            this.BUTTON_CANCEL.TabIndex = 4;
            this.BUTTON_CANCEL.Text = "Cancel";
            this.BUTTON_CANCEL.UseVisualStyleBackColor = true;
            this.BUTTON_CANCEL.Click += new System.EventHandler(this.BUTTON_CANCEL_Click);
            // 
            // DESCRIPTION
            // 
            this.DESCRIPTION.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
                        | System.Windows.Forms.AnchorStyles.Left) 
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.DESCRIPTION.BackColor = System.Drawing.SystemColors.Window;
            this.DESCRIPTION.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.DESCRIPTION.Location = new System.Drawing.Point(25, 90);
            this.DESCRIPTION.Margin = new System.Windows.Forms.Padding(4);
            this.DESCRIPTION.Name = "DESCRIPTION";
            this.DESCRIPTION.ReadOnly = true;
            this.DESCRIPTION.Size = new System.Drawing.Size(611, 228);
            this.DESCRIPTION.TabIndex = 3;
            this.DESCRIPTION.TabStop = false;
            this.DESCRIPTION.Text = "";
            // 
            // LABEL_DESCRIPTION
            // 
            this.LABEL_DESCRIPTION.AutoSize = true;
            this.LABEL_DESCRIPTION.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.LABEL_DESCRIPTION.Location = new System.Drawing.Point(21, 66);
            this.LABEL_DESCRIPTION.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.LABEL_DESCRIPTION.Name = "LABEL_DESCRIPTION";
            this.LABEL_DESCRIPTION.Size = new System.Drawing.Size(86, 17);
            this.LABEL_DESCRIPTION.TabIndex = 2;
            this.LABEL_DESCRIPTION.Text = "Description:";
            // 
            // LABEL_PROPERTY
            // 
            this.LABEL_PROPERTY.AutoSize = true;
            this.LABEL_PROPERTY.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.LABEL_PROPERTY.Location = new System.Drawing.Point(55, 23);
            this.LABEL_PROPERTY.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.LABEL_PROPERTY.Name = "LABEL_PROPERTY";
            this.LABEL_PROPERTY.Size = new System.Drawing.Size(51, 17);
            this.LABEL_PROPERTY.TabIndex = 0;
            this.LABEL_PROPERTY.Text = "Name:";
            // 
            // PROPERTY_LIST
            // 
            this.PROPERTY_LIST.DropDownHeight = 250;
            this.PROPERTY_LIST.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.PROPERTY_LIST.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.PROPERTY_LIST.FormattingEnabled = true;
            this.PROPERTY_LIST.IntegralHeight = false;
            this.PROPERTY_LIST.Items.AddRange(new object[] {
            "<Select Property>"});
            this.PROPERTY_LIST.Location = new System.Drawing.Point(147, 23);
            this.PROPERTY_LIST.Margin = new System.Windows.Forms.Padding(4);
            this.PROPERTY_LIST.Name = "PROPERTY_LIST";
            this.PROPERTY_LIST.Size = new System.Drawing.Size(488, 25);
            this.PROPERTY_LIST.Sorted = true;
            this.PROPERTY_LIST.TabIndex = 1;
            this.PROPERTY_LIST.SelectedIndexChanged += new System.EventHandler(this.PROPERTY_SelectedIndexChanged);
            // 
            // AddProperty
            // 
            this.AcceptButton = this.BUTTON_OK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 17F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.BUTTON_CANCEL;
            this.ClientSize = new System.Drawing.Size(664, 371);
            this.Controls.Add(this.PROPERTY_LIST);
            this.Controls.Add(this.DESCRIPTION);
            this.Controls.Add(this.LABEL_DESCRIPTION);
            this.Controls.Add(this.LABEL_PROPERTY);
            this.Controls.Add(this.BUTTON_CANCEL);
            this.Controls.Add(this.BUTTON_OK);
            this.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Margin = new System.Windows.Forms.Padding(4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AddProperty";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Add Property";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private IContainer components;

        private Button BUTTON_OK;
        private Button BUTTON_CANCEL;
        private RichTextBox DESCRIPTION;
        private Label LABEL_DESCRIPTION;
        private Label LABEL_PROPERTY;
        /// <summary>
        /// Public, unlike the other controls, so code outside the form can read the selected node
        /// from its Tag.
        /// </summary>
        public ComboBox PROPERTY_LIST;
    }
}
