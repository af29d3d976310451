/******************************************************************
 @doc
 @module TextXmlTaglist.cs | Implementation of the <c XML_TEXT_TAGLIST> <c DISPATCH_RESPONSE> classes.


**********************************************************************/

using System.IO;
using System.Xml;
using System.Text;

namespace TalriVia
{
	/// <summary>
	/// Holds Basic Text Taglist.
	/// </summary>
	public class XML_TEXT_TAGLIST
	{
		/// <summary>
		/// Element names that AddStatus writes, as sibling elements in the order Status, StatusNum,
		/// then StatusExt only when an exception string is given.
		/// </summary>
		public const string Status_str = "Status";
		public const string StatusNum_str = "StatusNum";
		public const string StatusExt_str = "StatusExt";

		public XmlTextWriter xml_text_writer;
		/// <summary>
		/// Number of elements opened by BeginSection minus those closed by EndSection;
		/// DISPATCH_RESPONSE.rollback reads it to close sections back down to a saved depth, so
		/// elements opened directly on xml_text_writer are not counted.
		/// </summary>
		public int section_depth;

		/// <summary>
		/// Buffer the writer fills; it is null after the XmlTextWriter constructor, and GetText,
		/// GetBytes, GetStream, GetXmlTextReader, GetXmlDocument and WriteTo all read it.
		/// </summary>
		public MemoryStream ms;
		/// <summary>
		/// Encoding that GetText() decodes with; a null argument becomes UTF8.
		/// </summary>
		private Encoding writer_encoding;

		/// <summary>
		/// The cast makes null pick the Encoding overload, since a bare null would also match the
		/// MemoryStream and XmlTextWriter constructors.
		/// </summary>
		public XML_TEXT_TAGLIST ()
			: this ((Encoding)null)
		{
		}
		public XML_TEXT_TAGLIST (Encoding encoding)
		{
			// 256 is only the starting capacity; the MemoryStream grows as output is written.
			xml_text_writer = new XmlTextWriter (ms = new MemoryStream (256), encoding);
			writer_encoding = (encoding == null ? Encoding.UTF8 : encoding);
			section_depth = 0;
		}
		public XML_TEXT_TAGLIST (int memory_stream_capacity, Encoding encoding)
		{
			xml_text_writer = new XmlTextWriter (ms = new MemoryStream (memory_stream_capacity), encoding);
			writer_encoding = (encoding == null ? Encoding.UTF8 : encoding);
			section_depth = 0;
		}
		public XML_TEXT_TAGLIST (MemoryStream memory_stream, Encoding encoding)
		{
			xml_text_writer = new XmlTextWriter (ms = memory_stream, encoding);
			writer_encoding = (encoding == null ? Encoding.UTF8 : encoding);
			section_depth = 0;
		}
		/// <summary>
		/// Wraps a writer built elsewhere, so ms stays null and the buffer-reading methods have
		/// nothing to read.
		/// </summary>
		public XML_TEXT_TAGLIST (XmlTextWriter _xml_text_writer)
		{
			xml_text_writer = _xml_text_writer;
			ms = null;
			section_depth = 0;
		}

		//---------------------------------------
		// various methods used to add text
		//---------------------------------------
		public void AddUTF8Header (string alternate_header_str)
		{
			// Written raw and unescaped; a declaration is only valid as the first output, so this
			// must come before any tag.
			xml_text_writer.WriteRaw (alternate_header_str == null ? "<?xml version=\"1.0\" encoding=\"utf-8\"?>" : alternate_header_str);
		}
		public void AddTag (string node_name, string node_data)
		{
			xml_text_writer.WriteElementString (node_name, node_data);
		}
		public void AddTag (XmlTextReader reader_node)
		{
			// Copies the reader's current node and its subtree; false leaves out attributes that
			// only come from schema or DTD defaults.
			xml_text_writer.WriteNode (reader_node, false);
		}
		public void AddTag (XmlNode node)
		{
			node.WriteTo (xml_text_writer);
		}
		public void AddTag (string tag_name, int tag_data)
		{
			xml_text_writer.WriteElementString (tag_name, tag_data.ToString ());
		}
		public void AddTag (string tag_name, uint tag_data)
		{
			xml_text_writer.WriteElementString (tag_name, tag_data.ToString());
		}
		//---------------------------------------
		// Adding Raw XML is dangerous and should be avoided as much as possible
		// Could be used to insert xtml or css
		//---------------------------------------
		public void AddRaw (string raw_xml)
		{
			xml_text_writer.WriteRaw (raw_xml);
		}
		//---------------------------------------
		// begin a section and increase the section depth level by one
		//---------------------------------------
		public void BeginSection (string section_name)
		{
			xml_text_writer.WriteStartElement (section_name);
			++section_depth;
		}
		//---------------------------------------
		// begin a section with text data and increase the section depth level by one
		//---------------------------------------
		public void BeginSection (string section_name, string section_element_data)
		{
			BeginSection (section_name);
			// The text becomes the first content of the still-open element, so AddAttr can no
			// longer be used for this section.
			xml_text_writer.WriteString (section_element_data);
		}
		//---------------------------------------
		// begin a section with text data and increase the section depth level by one
		//---------------------------------------
		public void BeginSection (string section_name, int section_element_data)
		{
			BeginSection (section_name);
			xml_text_writer.WriteString (section_element_data.ToString());
		}
		//---------------------------------------
		// end a section and decrease the section depth level by one
		//---------------------------------------
		public void EndSection ()
		{
			xml_text_writer.WriteEndElement ();
			--section_depth;
		}
		public void AddStatus (string status_str)
		{
			AddStatus (status_str, 0, null);
		}
		public void AddStatus (string status_str, int status_num)
		{
			AddStatus (status_str, status_num, null);
		}
		public void AddStatus (string status_str, uint status_num)
		{
			// The cast wraps values above int.MaxValue, for example 4294967295 becomes -1 in
			// StatusNum.
			AddStatus (status_str, (int)status_num, null);
		}
		public void AddStatus (string status_str, int status_num, string exception_str)
		{
			AddTag (Status_str, status_str);
			AddTag (StatusNum_str, status_num.ToString());
			if (exception_str != null)
				AddTag (StatusExt_str, exception_str);
		}
		public void AddAttr (string attribute_name, string attribute_value)
		{
			// Attributes attach to the element most recently started and must be written before
			// any text or child element of it.
			xml_text_writer.WriteAttributeString (attribute_name, attribute_value);
		}
		public void AddAttr (string attribute_name, int attribute_value)
		{
			xml_text_writer.WriteAttributeString (attribute_name, attribute_value.ToString());
		}
		//---------------------------------------
		// Always flush after adding text
		//---------------------------------------
		public string GetText (Encoding encoding)
		{
			// The writer buffers output, so without Flush the last written text may not yet be in
			// ms.
			xml_text_writer.Flush ();
			if (encoding == null)
				encoding = Encoding.Default;
			// Decodes the whole buffer from byte 0, whatever the stream's current Position is.
			return encoding.GetString (ms.ToArray());
		}

		public string GetText ()
		{
			return GetText (writer_encoding);
		}

		public XmlTextReader GetXmlTextReader ()
		{
			xml_text_writer.Flush ();
			// Rewound so the reader starts at the first byte.
			ms.Position = 0L;
			XmlTextReader reader = new XmlTextReader (ms);
			// With no resolver, external DTDs and entities are not fetched while parsing.
			reader.XmlResolver = null;
			return reader;
		}
		public XmlDocument GetXmlDocument ()
		{
			xml_text_writer.Flush ();
			ms.Position = 0L;
			XmlDocument xml_doc = new XmlDocument ();
			xml_doc.XmlResolver = null;
			xml_doc.Load (ms);
			return xml_doc;
		}
		public byte[] GetBytes ()
		{
			xml_text_writer.Flush ();
			return ms.ToArray ();
		}
		public Stream GetStream ()
		{
			xml_text_writer.Flush ();
			ms.Position = 0L;
			return ms;
		}
		public void WriteTo (Stream s)
		{
			xml_text_writer.Flush ();
			// MemoryStream.WriteTo copies the entire buffer regardless of Position.
			ms.WriteTo (s);
		}
	}

	/// <summary>
	/// Summary description for wrapper around StreamOut XMLTextWriter.
	/// </summary>
	public class DISPATCH_RESPONSE : XML_TEXT_TAGLIST
	{
		/// <summary>
		/// Pending status that add_final_status writes; set_status fills these three fields.
		/// </summary>
		public int StatusNum;
		public string Status;
		public string StatusExt;

		/// <summary>
		/// Snapshot of the stream offset and section depth taken by set_rollback_position and
		/// restored by rollback.
		/// </summary>
		public long StartingStreamPosition;
		public int StartingSectionDepth;
		/// <summary>
		/// rollback seeks and truncates this stream, so it must support Seek and SetLength.
		/// </summary>
		public Stream BaseStream;

		public DISPATCH_RESPONSE(XmlTextWriter xml_text_writer) : base(xml_text_writer)
		{
			BaseStream = xml_text_writer.BaseStream;
			set_status (0, null, null);
		}
		public void set_status (int status_num, string status)
		{
			set_status (status_num, status, null);
		}
		public void set_status (int status_num, string status, string status_ext)
		{
			StatusNum = status_num;
			// A null status becomes "Command Complete", which is also the default set by the
			// constructor.
			Status = (status == null ? "Command Complete" : status);
			StatusExt = status_ext;
		}
		public void add_final_status ()
		{
			AddStatus (Status, StatusNum, StatusExt);
			// Reset so the next response starts from status 0 with the default text.
			set_status (0, null, null);
		}
		public void set_rollback_position ()
		{
			// flush the buffer so we get the real stream offset
			xml_text_writer.WriteRaw ("");
			xml_text_writer.Flush ();
			// After the flush, Position is the byte count already written, for example 120 if 120
			// bytes precede the snapshot.
			StartingStreamPosition = BaseStream.Position;
			StartingSectionDepth = section_depth;
		}
		public void rollback ()
		{
			try
			{
				// Closes each section opened since the snapshot; any writer exception is swallowed
				// so the truncation below still runs.
				while (section_depth > StartingSectionDepth)
					EndSection ();
			}
			catch
			{
			}
			// flush the buffer so everything is committed
			xml_text_writer.Flush ();
			// Seeking and truncating to the snapshot discards everything written after it,
			// including the end tags just written. For example, with a snapshot at 120 and 300
			// bytes in the stream, the length becomes 120. The writer's own element state still
			// treats those sections as closed.
			BaseStream.Seek (StartingStreamPosition, SeekOrigin.Begin);
			BaseStream.SetLength (StartingStreamPosition);
		}
	}
}
