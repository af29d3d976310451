using System.Xml;

namespace TalriVia
{
    /// <summary>
    /// Base of the loader's Synchronizer plug-in, which may rewrite the Loader section before the
    /// modules are read.
    /// </summary>
    public abstract class LOADER_SYNCHRONIZE
    {
        public string last_error_str;

        public abstract bool synchronize(XmlDocument config_xml_doc, XmlNode loader_node, string config_file_name, string product_id_str, out bool save_changed_xml);
    }
}
