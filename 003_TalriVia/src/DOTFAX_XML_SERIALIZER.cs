using System;
using System.IO;
using System.Xml;

namespace TalriVia
{
	/// <summary>
	/// Writes a DotFax message object (port, status, page end, ...) as the XML the net session
	/// carries: one element named after the object's type, as 008's FB_XML_SERIALIZER writes it.
	/// </summary>
	public static class DOTFAX_XML_SERIALIZER
	{
		public static string write_object_to_xml_str(object write_object)
		{
			StringWriter sw = new StringWriter();
			XmlTextWriter xw = new XmlTextWriter(sw);
			FB_XML_SERIALIZER.serialize_to_xml(write_object, xw);
			xw.Flush();
			return sw.ToString();
		}
	}
}
