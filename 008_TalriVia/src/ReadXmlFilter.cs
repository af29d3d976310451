using System;
using System.Xml;
using System.IO;
using System.Text;

namespace TalriVia {
	public abstract class ElementFilter
	{
		/// <summary>
		/// Takes the Current Node from the input XML document
		/// optionally process the data and can write the results
		/// into an optional output Xml document.
		/// 
		/// The Filter is passed the xml document when the reader is 
		/// potioned at the first element. The CURRENT request node is
		/// always an element type node when this routine is called.
		/// The current node never changes to attribute type. The 
		/// filter must parse attributes as they appear.
		/// </summary>
		/// <param name="Request"></param>
		/// <param name="Response"></param>
		/// <returns>
		/// true - continue processing
		/// false - stop processing
		/// </returns>
		public abstract bool Filter(XmlTextReader Request, XmlTextWriter Response) ;
	}



	public class WriteDocumentsFilter : ElementFilter
	{
		#region Overrides
		public override bool Filter(
			XmlTextReader Request,
			XmlTextWriter Response)
		{
			// this test relies on the fact that the first element will be <Document>
			// I.E. A element derived from <Document> will not be filtered
			// because Document.Name!= LocalDocument.Name
			if ((Request.NodeType == XmlNodeType.Element) && Request.Name == "Document")
			{
				//Find out the document name for this document
				string Filename = GetDocumentName();
				string Attribs = "";
					
				if (Response != null)
					Response.WriteStartElement("LocalDocument");

				//Get all the attributes and write them to the output document
				for (int i = 0; i < Request.AttributeCount; i++)
				{
					Request.MoveToAttribute(i);
					// Attribute values are escaped before being copied into the file.
					Attribs=Attribs + " " + Request.Name + "=";
					Attribs=Attribs +"\"" + Request.Value.Replace("&", "&amp;").Replace("\"", "&quot;").Replace("<", "&lt;") + "\"";
				
					if (Response != null)
					{
						Response.WriteStartAttribute("",Request.Name,"");
						Response.WriteString(Request.Value);
						Response.WriteEndAttribute();
					}
				}
				// Returns to the element so ReadChars reads its content, not the attribute.
				Request.MoveToElement();
			
				//Extract LiteralText and write it into the Filename
				StreamWriter page = new StreamWriter(Filename, false, Encoding.UTF8);
			
				int chars;
				char[] buffer = new char[1024];
				page.Write("<Document" + Attribs + ">");
				do
				{
					// Continues until a read returns less than a full buffer, which marks the end
					// of the element content.
					chars = Request.ReadChars(buffer, 0, buffer.Length);
					if (chars > 0)
						page.Write(buffer, 0, chars);
				}
				while(chars == buffer.Length);

				page.Write("</Document>");
				page.Close();

				if (Response != null)
				{
					Response.WriteString(Filename);
					Response.WriteEndElement();
				}
				// Returning false tells the caller this element was fully consumed and written to
				// a file.
				return false;
			}
			return true;
		}
		#endregion
		#region Virtual Method

		/// <summary>
		/// Virtual Method of this class, it is virtual as this object 
		/// will be extended.
		/// </summary>
		/// <returns></returns>
		public virtual string GetDocumentName() 
		{
			throw new Exception("No Document Name Handler Defined");
		}
		#endregion
	}

	/// <summary>
	/// Response writes nothing, this will only be used
	/// by the CGI application.
	/// </summary>
	public class ReadXmlFilter : WriteDocumentsFilter
	{
		StringWriter XmlString;
		XmlTextWriter XmlText;

		XmlDocument _XmlDoc;
		public XmlDocument XmlDoc
		{
			get
			{
				if (_XmlDoc == null)
				{
					_XmlDoc = new XmlDocument();
					// Built once on first access; later writes through Filter do not appear in the
					// cached document.
					_XmlDoc.LoadXml(XmlString.ToString());
					XmlString = null; // Garbage collect this if possible
				}
				return _XmlDoc;
			}
		}

		public ReadXmlFilter()
		{
			XmlString = new StringWriter();
			XmlText = new XmlTextWriter(XmlString);
		}

		public override bool Filter(XmlTextReader Request, XmlTextWriter Response)
		{
			//Attributes don't get caught, so copy them over
			//by writing the XML into another document and then
			//reloading it into an XmlDoc object

			if (base.Filter(Request, XmlText))
			{
				switch(Request.NodeType)
				{
					case XmlNodeType.Element:
						XmlText.WriteStartElement(Request.Name);
						if (Request.AttributeCount > 0)
						{
							for (int i=0; i<Request.AttributeCount; i++)
							{
								Request.MoveToAttribute(i);
								XmlText.WriteStartAttribute("", Request.Name,"");
								XmlText.WriteString(Request.Value);
								XmlText.WriteEndAttribute();
							}
							Request.MoveToElement();
						}

						// Only empty elements close here; the others close when their end tag
						// arrives.
						if (Request.IsEmptyElement)
							XmlText.WriteEndElement();
						break;
					case XmlNodeType.EndElement:
						XmlText.WriteEndElement();
						break;
					case XmlNodeType.CDATA:
						XmlText.WriteCData(Request.Value);
						break;
					case XmlNodeType.Text:
						XmlText.WriteString(Request.Value);
						break;
					case XmlNodeType.Attribute:
						break;
				}
				return true;
			}
			return false;
		}

		public override string GetDocumentName() 
		{
			throw new Exception("No Document Name Handler Defined");
		}
	}
}
