using System.Xml;

namespace TalriVia
{
	/// <summary>
	/// One Route of the proxy routing table: its text is the URL routed to, its Target attribute
	/// the step it is routed for.
	/// </summary>
	internal class PARSE_HTTP_PROXY_ROUTE
	{
		public string target;
		public string url;

		public PARSE_HTTP_PROXY_ROUTE(XmlNode Route_node)
		{
			target = Program.get_attr_value(Route_node, "Target");
			url = Route_node.InnerText;
		}
	}
}
