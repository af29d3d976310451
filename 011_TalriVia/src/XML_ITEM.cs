/*
 * Describes a named child element of an XML node and keeps its value: it supplies a default, a
 * required flag, and an option to keep a value found earlier. find_and_convert_xml_item looks up
 * the direct child by name, and convert_xml_item reads its text. The static
 * get_status_and_update_fb_error reads STATUS_NUM, STATUS_EXTENDED_NUM and STATUS from a reply
 * into an FB_ERROR. It does this through one shared, locked item array.
 */
using System;
using System.Xml;

namespace TalriVia
{
    /// <summary>
    /// Describes an xml node to look for below a parent node, and holds its value once found.
    /// </summary>
    internal class XML_ITEM
    {
        public string name_str;
        public string value_str;
        public string default_value_str;
        public bool required;
        public bool dont_reset_prior_found;
        public bool found;

        /// <summary>
        /// Shared by every call and guarded by the lock in get_status_and_update_fb_error. The
        /// defaults "0", "0" and "Success" apply whenever a reply omits the matching node.
        /// </summary>
        private static XML_ITEM[] status_xml_items = new XML_ITEM[] {new XML_ITEM("STATUS_NUM", "0"),
                                                                     new XML_ITEM("STATUS_EXTENDED_NUM", "0"),
                                                                     new XML_ITEM("STATUS", "Success")};

        public XML_ITEM(string name_str, string default_value_str, bool required, bool dont_reset_prior_found)
        {
            this.name_str = name_str;
            this.value_str = default_value_str;
            this.default_value_str = default_value_str;
            this.required = required;
            this.dont_reset_prior_found = dont_reset_prior_found;
            this.found = false;
        }

        public XML_ITEM(string name_str, string default_value_str, bool required)
            : this(name_str, default_value_str, required, false)
        {
        }

        public XML_ITEM(string name_str, string default_value_str)
            : this(name_str, default_value_str, false, false)
        {
        }

        public XML_ITEM(string name_str)
            : this(name_str, null, false, false)
        {
        }

        public void convert_xml_item(XmlNode node)
        {
            XmlNode first_child_node = node.FirstChild;
            if (first_child_node != null)
            {
                if (first_child_node.NodeType == XmlNodeType.Text)
                {
                    // A text first child gives the whole InnerText, while element content gives
                    // the raw markup. For example, <A>5</A> yields "5" and <A><B>1</B></A> yields
                    // "<B>1</B>".
                    value_str = node.InnerText;
                }
                else
                {
                    value_str = node.InnerXml;
                }
            }
            else
            {
                // An empty element such as <A/> counts as found with an empty string, not as the
                // default.
                value_str = string.Empty;
            }
            found = true;
        }

        public void find_and_convert_xml_item(XmlNode parent_node)
        {
            // Resetting first means a reused item never carries a value over from an earlier node,
            // unless dont_reset_prior_found is set.
            if (!dont_reset_prior_found)
            {
                found = false;
                value_str = default_value_str;
            }

            // The name is joined into an XPath, so only a direct child is matched and the name
            // must be a valid XPath step.
            XmlNode item_node = parent_node.SelectSingleNode("./" + name_str);
            if (item_node != null)
            {
                convert_xml_item(item_node);
            }

            if (required && !found)
            {
                throw new Exception(String.Format("The following xml node was required and could not be found: {0}", name_str));
            }
        }

        public static string find_and_convert_xml(XmlNode parent_node, string node_name_str)
        {
            XML_ITEM xml_item = new XML_ITEM(node_name_str);
            xml_item.find_and_convert_xml_item(parent_node);
            return xml_item.value_str;
        }

        public static void find_and_convert_multi_xml_items(XmlNode parent_node, XML_ITEM[] xml_items)
        {
            foreach (XML_ITEM xml_item in xml_items)
            {
                xml_item.find_and_convert_xml_item(parent_node);
            }
        }

        public static void get_status_and_update_fb_error(XmlNode node, FB_ERROR output_fb_error)
        {
            // The lock stops concurrent callers from overwriting each other's values in the shared
            // array between lookup and copy.
            lock (status_xml_items)
            {
                try
                {
                    find_and_convert_multi_xml_items(node, status_xml_items);
                }
                catch
                {
                    // Defaults are used
                }

                // Convert.ToUInt32 runs outside the try, so a non-numeric status value throws
                // FormatException to the caller.
                output_fb_error.error_number = Convert.ToUInt32(status_xml_items[0].value_str);
                output_fb_error.extended_error_number = Convert.ToUInt32(status_xml_items[1].value_str);
                output_fb_error.error_message = status_xml_items[2].value_str;
            }
        }
    }
}
