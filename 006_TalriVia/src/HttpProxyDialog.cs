/*
 * Edits the settings for an http-proxy on another computer: the constructor fills the URL and a
 * password placeholder from the passed object, GetTableButton_Click sends an XML request to that
 * URL and shows the returned routing table grouped in the list view, and MyOKButton_Click
 * validates the URL and writes URL, password, flags and any downloaded table back into the object.
 * The downloaded table is shared state: the fetch stores it in downloaded_RoutingTable and OK
 * imports it, so OK without a successful fetch leaves the routing table as it was. The "Change
 * Location" link opens a second dialog and, if the user picks this computer, sets change_location
 * and closes with Cancel so the caller can react.
 */
using System;
using System.Windows.Forms;
using System.Xml;

namespace TalriVia
{
    partial class HttpProxyDialog : Form
    {
        /// <summary>
        /// Placeholder shown in the password box when a password is already stored; if the box
        /// still holds it on OK or fetch, the stored AdminPW2 is reused instead of the text.
        /// </summary>
        const string PW_NO_CHANGE = "@&~5zl_|4E'";
        DRIVERS_CONFIG.PORT_SERVER_XML.NEW_HTTP_PROXY http_proxy;
        HTTP_PROXY_ROUTE_DEFAULTS hr_defaults;
        public bool change_location;
        public XmlNode downloaded_RoutingTable;

        public HttpProxyDialog(DRIVERS_CONFIG.PORT_SERVER_XML.NEW_HTTP_PROXY http_proxy, HTTP_PROXY_ROUTE_DEFAULTS hr_defaults)
        {
            this.http_proxy = http_proxy;
            this.hr_defaults = hr_defaults;
            InitializeComponent();
            //---------------------
            ProxyUrlTextBox.Text = http_proxy.psi.proxy_url;
            // An empty AdminPW2 gives an empty box; otherwise the placeholder is shown, never the
            // stored value.
            AdminPasswordTextBox.Text = http_proxy.AdminPW2.Length > 0 ? PW_NO_CHANGE : string.Empty;
        }

        private void HttpProxyDialog_Shown(object sender, EventArgs e)
        {
            // Keeps the link right-aligned inside the group box with a 12-pixel margin, e.g. Right
            // 748 and Width 120 give Left 616.
            ChangeIISLinkLabel.Left = MainGroupBox.Right - ChangeIISLinkLabel.Width - 12;
        }

        private void HttpProxyDialog_Resize(object sender, EventArgs e)
        {
            // Resize reuses the positioning code; the handler ignores its arguments, so nulls are
            // passed.
            HttpProxyDialog_Shown(null, null);
        }

        ListViewItem add_HTTP_ROUTER_to_list(XmlNode Route_node, ListViewGroup lvg)
        {
            PARSE_HTTP_PROXY_ROUTE lookup = new PARSE_HTTP_PROXY_ROUTE(Route_node);
            // Two columns: the route target, or "<Empty>" when it is null or empty, then its URL;
            // the Tag keeps the XML node.
            ListViewItem item = new ListViewItem(new string[] { (!string.IsNullOrEmpty(lookup.target) ? lookup.target : "<Empty>"), lookup.url });
            item.Tag = Route_node;
            item.Group = lvg;
            RoutingTableListView.Items.Add(item);
            return item;
        }

        private void MyCancelButton_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void MyOKButton_Click(object sender, EventArgs e)
        {
            
            string proxy_url = ProxyUrlTextBox.Text.Trim();            
            //---------------------------------
            Uri uri = null;
            // Only absolute URLs pass; a relative text such as "proxy/x" shows an error and the
            // dialog stays open.
            if (!Uri.TryCreate(proxy_url, UriKind.Absolute, out uri))
            {
                MessageBox.Show(this, "Invalid Url", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }

            //---------------------------------
            http_proxy.psi.proxy_url = proxy_url;
            // Either the stored value, when the placeholder is untouched, or the new text run
            // through Program.pw2.
            http_proxy.AdminPW2 = get_password_input_in_pw2();
            http_proxy.psi.proxy_on_local_iis = false;
            http_proxy.psi.proxy_is_used = true;
            //---------------------------------                
            if (downloaded_RoutingTable != null)
            {
                //-----------------------------
                //when the table is organised in <Group> nodes, drop the top-level <Route> nodes
                if (downloaded_RoutingTable.SelectSingleNode("Group") != null)
                {
                    // With Group nodes present, top-level Route nodes are removed before import so
                    // only grouped routes are kept.
                    foreach (XmlNode r_node in downloaded_RoutingTable.SelectNodes("Route"))
                    {
                        downloaded_RoutingTable.RemoveChild(r_node);
                    }
                }
                //-----------------------------
                http_proxy.set_RoutingTable(http_proxy.xml_doc.ImportNode(downloaded_RoutingTable, true));
            }
            //-----------------------------
            DialogResult = DialogResult.OK;
        }

        private string get_password_input_in_pw2()
        {
            string pw = AdminPasswordTextBox.Text;
            
            if (pw == PW_NO_CHANGE)
            {
                return http_proxy.AdminPW2;
            }

            // Any text other than the placeholder, including an empty box, goes through
            // Program.pw2 with true.
            return Program.pw2(pw,true);
        }

        private void GetTableButton_Click(object sender, EventArgs earg)
        {
            RoutingTableListView.Items.Clear();
            GetTableButton.Enabled = false;
            // Disabling the button and pumping messages lets the cleared list and disabled button
            // repaint before the blocking request.
            Application.DoEvents();
            try
            {
                // The Uri constructor throws on a bad URL; the catch below reports it.
                Uri uri = new Uri(ProxyUrlTextBox.Text.Trim());        
                //----
                HTTP_TAGLIST http_taglist = new HTTP_TAGLIST();
                http_taglist.x_ipfs_header_str = "xml";
                http_taglist.BeginSection("IPFSProxy");
                {
                    string pw = get_password_input_in_pw2();

                    if (pw.Length > 0)
                    {
                        // PW2 is sent only when the converted password is non-empty.
                        http_taglist.AddTag("PW2", pw);
                    }

                    http_taglist.BeginSection("GetStats");
                    {
                        http_taglist.AddTag("RoutingTable", "2");
                    }
                    http_taglist.EndSection();
                }
                http_taglist.EndSection();
                //----
                XmlDocument doc_received = http_taglist.http_send(uri, 10);
                // A null reply or a failed GetStatsResponse status falls through to the error
                // message below.
                if (doc_received != null && http_taglist.get_status(doc_received.DocumentElement, "GetStatsResponse"))
                {
                    // Stored for MyOKButton_Click; a failed fetch leaves any earlier table in
                    // place.
                    downloaded_RoutingTable = http_taglist.response_node.SelectSingleNode("RoutingTable");
                    
                    XmlNodeList group_list = downloaded_RoutingTable.SelectNodes("Group");
                    //-------------------
                    int gg_index = 0;
                    // Without Group nodes the loop runs once over top-level routes under "Group:
                    // Default" and the while condition ends it; with groups it takes one group per
                    // pass, e.g. three groups use indexes 0, 1, 2 and break at 3.
                    do
                    {
                        XmlNodeList list;
                        ListViewGroup lvg;
                        if (group_list.Count == 0)
                        {
                            list = downloaded_RoutingTable.SelectNodes("Route");
                            if (list.Count == 0)
                            {
                                // No groups and no routes: nothing is added to the list.
                                break;
                            }
                            lvg = new ListViewGroup("Group: Default");
                            
                        }
                        else
                        {
                            if (gg_index >= group_list.Count)
                            {
                                break;
                            }
                            XmlNode group_node = group_list[gg_index++];
                            list = group_node.SelectNodes("Route");
                            lvg = new ListViewGroup("Group: " + XmlDoc.GetElementText(group_node, "Name"));                            
                        }
                        RoutingTableListView.Groups.Add(lvg);
                        //--------------------
                        foreach (XmlNode node in list)
                        {
                            add_HTTP_ROUTER_to_list(node, lvg);
                        }  

                    }
                    while (group_list.Count != 0);
                }
                else
                {
                    MessageBox.Show(this, http_taglist.last_error_str, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
            }
            catch (Exception e)
            {
                // Shows the message and then the full exception text.
                MessageBox.Show(this, e.Message + "\r\n\r\n" + e.ToString(), this.Text, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            finally
            {
                // Runs on success, failure and exception alike.
                GetTableButton.Enabled = true;
            }
        }

        private void ChangeIISLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            using (HttpProxyIISLocationDialog dialog = new HttpProxyIISLocationDialog())
            {
                dialog.OnOtherComputerRadioButton.Checked = true;

                if (dialog.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }

                // Only choosing this computer closes this dialog; OK with the other-computer
                // choice leaves it open unchanged.
                if (dialog.OnThisComputerRadioButton.Checked)
                {
                    change_location = true;
                    DialogResult = DialogResult.Cancel;
                }
            }
        }
    }
}
