using System;
using System.IO;
using System.Text;
using System.Xml;

namespace TalriVia
{
	/// <summary>
	/// Reads the DotFax message objects of one XML block, one after the other; each element named
	/// after one of the asked types is filled by 008's FB_XML_DESERIALIZER.
	/// </summary>
	public class DOTFAX_XML_DESERIALIZER
	{
		string xml_str;
		XmlReader reader;

		public DOTFAX_XML_DESERIALIZER(byte[] xml)
			: this(Encoding.UTF8.GetString(xml))
		{
		}

		public DOTFAX_XML_DESERIALIZER(string xml_str)
		{
			this.xml_str = xml_str == null ? String.Empty : xml_str;
			XmlReaderSettings settings = new XmlReaderSettings();
			settings.ConformanceLevel = ConformanceLevel.Fragment;
			settings.IgnoreWhitespace = true;
			settings.IgnoreComments = true;
			reader = XmlReader.Create(new StringReader(this.xml_str), settings);
		}

		/// <summary>
		/// The next object of the block if its element names one of the types; null at the end of
		/// the block, on an element of another type, or on bad XML.
		/// </summary>
		public object read_object(params Type[] types)
		{
			try
			{
				if (reader.NodeType != XmlNodeType.Element)
					reader.MoveToContent();
				while (reader.NodeType == XmlNodeType.EndElement)
				{
					reader.Read();
					reader.MoveToContent();
				}
				if (reader.NodeType != XmlNodeType.Element)
					return null;
				foreach (Type type in types)
				{
					if (reader.Name == type.Name)
					{
						object read_object = Activator.CreateInstance(type);
						FB_XML_DESERIALIZER.deserialize_from_xml(read_object, reader);
						// past the object's end element (an empty element has none)
						reader.Read();
						return read_object;
					}
				}
			}
			catch
			{
			}
			return null;
		}

		public void show_read_object_error(SHOW show, params Type[] types)
		{
			StringBuilder sb = new StringBuilder("read_object found none of");
			foreach (Type type in types)
				sb.Append(' ').Append(type.Name);
			sb.Append(" in: ").Append(xml_str);
			show.line_write(sb.ToString());
		}
	}
}
