/*
 * Helpers for building, reading and transforming System.Xml documents. They wrap node creation and
 * SelectSingleNode, run XSLT and reparse the output into new documents, convert hashtables to XML
 * and back, and copy reader streams while moving embedded base64 content out to temporary files.
 * SetElementText and SetAttribute change a match in place or fall back to the Add functions when
 * nothing matches. The getters return null or a caller's default when a path is absent.
 * XML_API_BASE rebuilds a reader's current element into its xml_doc field, which get_cmd_nodes
 * then queries, so the build must run first.
 */
using System;
using System.Collections;
using System.Xml;
using System.Xml.Xsl;
using System.Text;
using System.IO;

namespace TalriVia
{   
	/// <summary>
	/// Extended XML functions. Can run as a static object
	/// </summary>
	public class XmlDoc
	{
		#region Set Functions
		//Append an element to an XML Node
		//Return newly added Node
		public static XmlNode AddElement(XmlNode tNode, string Name, string Data)
		{
			// The element is created by the node's owner document, so tNode must belong to a
			// document; a null Data gives an empty element such as <Name/>.
			XmlNode newNode = tNode.OwnerDocument.CreateElement(Name);
			if (Data != null)
				newNode.AppendChild(tNode.OwnerDocument.CreateTextNode(Data));
			tNode.AppendChild(newNode);

			return newNode;
		}

		public static XmlNode AddElement(XmlNode tNode, string Name, int Data)
		{
			XmlNode newNode = tNode.OwnerDocument.CreateElement(Name);
			newNode.AppendChild(tNode.OwnerDocument.CreateTextNode(Data.ToString()));
			tNode.AppendChild(newNode);

			return newNode;
		}

		/// <summary>
		/// Creates an empty element, used where children are added later, as CreatePath does.
		/// </summary>
		public static XmlNode AddElement(XmlNode tNode, string Name)
		{
			XmlNode newNode = tNode.OwnerDocument.CreateElement(Name);
			tNode.AppendChild(newNode);
			return newNode;
		}

		//Append an element to an XML Document
		//Return newly added Node
		public static XmlNode AddElement(XmlDocument tNode, string Name, string Data)
		{
			XmlNode newNode = tNode.CreateElement(Name);
			if (Data != null)
				newNode.AppendChild(tNode.CreateTextNode(Data));
			// On a document the new element becomes the root, so this only succeeds while the
			// document has no document element yet.
			tNode.AppendChild(newNode);
			return newNode;
		}

		public static XmlNode AddElement(XmlDocument tNode, string Name)
		{
			XmlNode newNode = tNode.CreateElement(Name);
			tNode.AppendChild(newNode);
			return newNode;
		}
        		
		//Delete a Node from a document
		public static void DeleteElement(XmlNode tNode)
		{
			if (tNode != null)
			{
				tNode.ParentNode.RemoveChild(tNode);
			}
		}

		public static XmlNode SetElementText(XmlNode tNode,
			string XPath,
			string Value)
		{
			XmlNode currNode = tNode.SelectSingleNode(XPath);
			// On a miss the XPath text itself becomes the new element's name, so "Title" creates
			// <Title>Value</Title>; on a hit the existing element's text is replaced, which also
			// drops any child elements it had.
			if (currNode == null)
				return AddElement(tNode, XPath, Value);
			else
				currNode.InnerText = Value;
			return currNode;
		}

		public static XmlNode SetElementText(XmlDocument tNode,
			string XPath,
			string Value)
		{
			XmlNode currNode = tNode.SelectSingleNode(XPath);
			if (currNode == null)
				return AddElement(tNode, XPath, Value);
			else
				currNode.InnerText = Value;
			return currNode;
		}

		//Adds an attribute to a XML Node
		//Returns the Attribute node
		public static XmlAttribute AddAttribute(XmlNode tNode, 
												string Name, 
												string Value)
		{
			// The cast needs tNode to be an element; SetAttributeNode replaces any attribute of
			// the same name.
			XmlAttribute attr = tNode.OwnerDocument.CreateAttribute(Name);
			attr.Value = Value;
			((XmlElement) tNode).SetAttributeNode(attr);
			return attr;
		}

		public static XmlAttribute SetAttribute(XmlNode tNode, 
												string Name,  
												string Value)
		{
			XmlAttribute attr = tNode.Attributes[Name];
			// A missing attribute is created; an existing one keeps its node and only its value
			// changes.
			if (attr == null)
				return AddAttribute(tNode, Name, Value);
			attr.Value = Value;
			return attr;
		}
		#endregion
    

		#region Get Functions
		/// <summary>
		/// Gets a specific Node from a fully constructed XML Node
		/// </summary>
		/// <param name="Node">XML Node</param>
		/// <param name="Select">XPath to specfic Node</param>
		/// <returns>return XmlNode</returns>
		public static XmlNode GetElement(XmlNode Node, string Select)
		{
			return Node.SelectSingleNode(Select);
		}

		public static XmlNode GetElement(XmlDocument Doc, string Select)
		{
			// Paths are evaluated from the root element, not the document node, so "Item" finds a
			// child of the root; an empty document yields null.
			XmlNode docElem = Doc.DocumentElement;

			if (docElem != null)
				return docElem.SelectSingleNode(Select);
			else
				return null;
		}

		public static string GetElementText(XmlNode Node, string Select)
		{
			string Data = null;
			XmlNode TempNode = Node.SelectSingleNode(Select);
            if (TempNode != null)
                Data = TempNode.InnerText;
			return Data;
		}

		public static string GetElementText(XmlDocument Doc, string Select)
		{
			XmlNode docElem = Doc.DocumentElement;
			string Data = null;

			// Like GetElement(XmlDocument), the path is relative to the root element.
			XmlNode TempNode = docElem.SelectSingleNode(Select);
            if (TempNode != null)
                Data = TempNode.InnerText;

			return Data;
		}

		//Safer version, returns default when node not found
		public static string GetElementText(XmlNode node, string select, string defaultValue)
		{
			string str;
			str = GetElementText(node, select);

			// The default applies only when the node is missing; an existing empty element returns
			// "", not the default.
			if (str != null)
				return str;
			else
				return defaultValue;
		}

		public static string GetElementText(XmlDocument doc, string select, string defaultValue)
		{
			string str;
			str = GetElementText(doc, select);

			if (str != null)
				return str;
			else
				return defaultValue;
		}

		//Returns the default when the node is missing, empty or not a number
		public static int GetElementInt(XmlNode Node, string Select, int DefaultValue)
		{
			XmlNode element = Node.SelectSingleNode(Select);
			if (element != null)
			{
				// Empty, non-numeric or out-of-range text all fall through to DefaultValue,
				// because TryParse reports failure instead of throwing.
				if (element.InnerText.Length != 0)
				{
                    int retval;
                    if (int.TryParse(element.InnerText, out retval))
                        return retval;
                }

			}

			return DefaultValue;
		}


		public static uint GetElementUInt(XmlNode Node, string Select, uint DefaultValue)
		{
			XmlNode element = Node.SelectSingleNode(Select);
			// Unlike GetElementInt, non-numeric or out-of-range text makes Convert throw rather
			// than return the default.
			if (element != null && element.InnerText.Length != 0)
				return Convert.ToUInt32(element.InnerText);
			else
				return DefaultValue;
		}

		public static ulong GetHexElementULong(XmlNode Node, string Select, ulong DefaultValue)
		{
			XmlNode element = Node.SelectSingleNode(Select);
			// The text is read as base 16, so "ff" gives 255; text that is not hex throws.
			if (element != null && element.InnerText.Length != 0)
				return Convert.ToUInt64(element.InnerText, 16);
			else
				return DefaultValue;
		}

		public static uint GetHexElementUInt(XmlNode Node, string Select, uint DefaultValue)
		{
			XmlNode element = Node.SelectSingleNode(Select);
			if (element != null && element.InnerText.Length != 0)
				return Convert.ToUInt32(element.InnerText, 16);
			else
				return DefaultValue;
		}
		#endregion
		#region XSLT methods
		/// <param name="ModeArg">Optional (pass null), if present is passed the xsl as mode argument</param>
		public static XmlDocument XslTransform(XmlNode Xml, XslTransform Xslt, string ModeArg, bool XmlHeader)
		{
			// Params reach the stylesheet only through args; ModeArg is passed as the parameter
			// "mode" with no namespace.
			XmlDocument retVal = new XmlDocument();
			XsltArgumentList args = new XsltArgumentList();

			if (ModeArg != null)
				args.AddParam("mode", "", ModeArg);

			XmlDocument xmlDoc = new XmlDocument();
			// The node is reparsed from its OuterXml into a new document, so the stylesheet sees
			// this node as the document root and not the rest of its original document.
			xmlDoc.LoadXml(Xml.OuterXml);

			StringWriter outStr   = new StringWriter();
			XmlWriter writeStream = new XmlTextWriter(outStr);

			Xslt.Transform(xmlDoc, // as an XPathNavigator https://lab.msdn.microsoft.com/productfeedback/viewfeedback.aspx?feedbackid=73b57b4f-835d-47f7-9e41-15a766b78193
				args,
				writeStream,
				new XmlUrlResolver()); 

			// The output is serialized to a string and parsed again, so it must be well-formed XML
			// with a single root.
			retVal.LoadXml(outStr.ToString());
			
			if (XmlHeader)
			{
				XmlDeclaration dec =
					retVal.CreateXmlDeclaration("1.0", "UTF-8", null);
				// The declaration has to go before the root element, because XML allows it only at
				// the start of the document.
				retVal.InsertBefore(dec, retVal.DocumentElement);
			}

			return retVal;
		}
		[Obsolete("Use less memory function XslTransform(XslCompiledTransform,XmlDocument) instead")]
		public static XmlNode XslTransform(XslTransform translator, XmlDocument InputXml)
		{
			XmlDocument OutputXml = new XmlDocument();
			// The transform result is read through an XmlReader and loaded whole into a new
			// document, and only its root element is returned.
			XmlReader ElementReader = translator.Transform(InputXml, null, new XmlUrlResolver());
			OutputXml.Load(ElementReader);
			return OutputXml.DocumentElement;
		}
		public static XmlDocument XslTransform(XslCompiledTransform translator, XmlDocument InputXml)
		{
			XmlDocument OutputXml = new XmlDocument();

            // The cloned settings can be changed, while the transform's own OutputSettings are
            // left as they are.
            XmlWriterSettings settings = translator.OutputSettings.Clone();
            //Control characters are fine in an EdgeMailItem for example its normal to have chars 1-20 in an XMP packet. These should not cause an error here
            settings.CheckCharacters = false;

            using (MemoryStream ms = new MemoryStream())
            using (XmlWriter writer = XmlWriter.Create(ms, settings))
            {
                translator.Transform(InputXml, null, writer);
                // The writer has filled the stream and the position sits at its end, so it is
                // rewound before Load parses from the start.
                ms.Position = 0;

                OutputXml.Load(ms);
                return OutputXml;
            }
		}
		/// <summary>
		/// Transform an XML document to a file on disk
		/// </summary>
		public static void XslTransform(XslCompiledTransform translator, XmlDocument InputXml, string outputFile)
		{		
			// The exception is held so the writer is closed in finally before it is raised again,
			// which releases the output file on failure too.
			XmlWriter output=null;
			Exception e=null;

			try
			{
				output = XmlWriter.Create(outputFile, translator.OutputSettings);
				translator.Transform(InputXml, null, output);
			}
			catch (Exception ex)
			{
				e = ex;
			}
			finally
			{
				if (output!= null)
					output.Close();
			}

			if (e != null) 
				throw e;
		}
		#endregion
        
        
        /// <summary>
        /// Convert a hashtable into an Xml Node, the hashtable can contain
        /// any arbitrary structure and is encoded so it can be reconstructed
        /// from the Xml.
        /// </summary>
        /// <param name="table">A hashtable that may contain string string or hashtable combinations</param>
        /// <returns>An Xml Document node representing the hashtable</returns>
        public static XmlNode ConvertToXml(Hashtable table, string elementName)
        {
            // The hashtable is written under one wrapper element into a memory stream, then read
            // back through the same writer's reader, so doc.Load must happen before sw.Close.
            XmlTextWriterEx sw = new XmlTextWriterEx(
                new System.IO.MemoryStream(), 
                Encoding.UTF8); 
            sw.WriteStartElement(elementName);
            sw.WriteHashtable(table);
            sw.WriteEndElement();

            XmlDocument doc = new XmlDocument();
            doc.Load(sw.GetXmlTextReaderEx());

            sw.Close();

            return doc.DocumentElement;
        }
        
        /// <summary>
		/// Convert an xml node into an fully interactable hashtable. Keys are
		/// can be arbitrary levels deep and accesible as single keys.
		/// </summary>
		/// <param name="tNode">An xml node</param>
		/// <returns>A converted hashtable</returns>
        public static Hashtable ConvertToHash(XmlNode tNode)
        {
            // The node is serialized to UTF-8 bytes and parsed again by the extended reader, which
            // builds the table.
            XmlTextReaderEx sr = new XmlTextReaderEx(
                new System.IO.MemoryStream(
                    Encoding.UTF8.GetBytes(tNode.OuterXml))); 
            Hashtable rt = sr.ReadHashtable(true);
            sr.Close();
            return rt;
        }
        #region For NetSatisFAXtion
		public static XmlNode AddNetSatHeader(XmlDocument XmlDoc)
		{
			// The root element with its version attribute is added first, because the declaration
			// is inserted in front of it; a document that already has a root makes this append
			// fail.
			XmlNode retVal = 
				AddElement(XmlDoc, "NetSatisFAXtion");

			AddAttribute(retVal,
				"version",
				"1.0");

			//Add the XML header in front of the document element
			XmlDeclaration dec = 
				XmlDoc.CreateXmlDeclaration("1.0", 
				"UTF-8", 
				null);		
			XmlDoc.InsertBefore(dec, XmlDoc.DocumentElement);		
			return retVal;
		}

		public static void AddStatus(XmlNode rNode, 
			string Status, 
			int StatusNum,
			string StatusExt)
		{
			AddElement(rNode, "Status", Status);
			// StatusNum is stored as decimal text; a null StatusExt still yields an empty
			// StatusExt element.
			AddElement(rNode, "StatusNum", 
				StatusNum.ToString());
			AddElement(rNode, "StatusExt", 
				StatusExt);
		}

		public static void AddStatus(XmlNode rNode,
			string Status, 
			int StatusNum)
		{
			AddElement(rNode, "Status", Status);
			AddElement(rNode, "StatusNum", 
				StatusNum.ToString());
		}

		public static void WriteFileBase64(XmlTextWriter xOut, string FileName)
		{
			// The file is copied in 4096-byte chunks, each written as base64 right away, so the
			// whole file is never held in memory.
			FileStream fs = File.Open(FileName, FileMode.Open, FileAccess.Read); //Use a buffer to get around file size limitations
			byte[] FileBuffer = new byte[4096];
			try
			{
				int BytesRead;
				int tot=0;
				while (tot < fs.Length)
				{
					BytesRead = fs.Read(FileBuffer, 0, FileBuffer.Length);
					xOut.WriteBase64(FileBuffer, 0, BytesRead);
					tot+= BytesRead;
				}
			}
			finally
			{
				fs.Close();
			}
		}
        public static XmlDocument ReadAndExtractOuterXml(XmlTextReader XmlIn)
        {
            int elementCount;
            int bytesRead;
            //Setup the XML stream
            XmlTextWriter xOut = new XmlTextWriter(
                new XmlSmartStream(), 
                Encoding.UTF8);

            // Copying starts at the reader's current content element, whose name and depth mark
            // the end tag that stops the loop.
            XmlIn.MoveToContent();
            int startDepth;
            string startName;
            startDepth = XmlIn.Depth;
            startName = XmlIn.Name;
            // Only the start element's name is written here; the loop then calls Read first, so
            // this element is not handled twice.
            xOut.WriteStartElement(startName);
            bool endOut = false;
            bool readNext = true;
            // The loop reads a new node only when readNext is true, so it can handle the node a
            // base64 read has already advanced onto.
            while (!endOut && (!readNext || XmlIn.Read()))
            {
                readNext = true;
                switch (XmlIn.NodeType)
                {
                    //Successfully found a start element mark its location
                    case XmlNodeType.Element:
                        xOut.WriteStartElement(XmlIn.Name);
                        if (XmlIn.AttributeCount > 0)
                        {
                            for (elementCount = 0; elementCount < XmlIn.AttributeCount; elementCount++)
                            {
                                // Each attribute is copied without a prefix or namespace, and
                                // MoveToContent then returns the reader to the owning element so
                                // IsEmptyElement applies to it.
                                XmlIn.MoveToAttribute(elementCount);
                                xOut.WriteStartAttribute("", XmlIn.Name, "");
                                xOut.WriteString(XmlIn.Value);
                                xOut.WriteEndAttribute();
                            }
                            XmlIn.MoveToContent();
                        }
                        if (XmlIn.IsEmptyElement)
                            xOut.WriteEndElement();
                        else
                        {
                            // Non-empty ContentData is not copied. Its base64 content is decoded
                            // into a new temp file, and the output gets a TempFileName child
                            // holding that path. The caller owns the file.
                            if(XmlIn.Name == "ContentData")
                            {
                                byte[] buffer = new byte[4096];
                                string TempFileName = Path.GetTempFileName();
                                FileStream fs = new FileStream(TempFileName, FileMode.Create);
                                while ((bytesRead = XmlIn.ReadBase64(buffer, 0, buffer.Length)) > 0) 
                                    fs.Write(buffer, 0, bytesRead);
                                fs.Close();

                                xOut.WriteElementString("TempFileName", TempFileName);
                                xOut.WriteEndElement();
                                //The reader is already positioned on the next node
                                readNext = false;
                            }
                        }
                        break;
                    case XmlNodeType.EndElement:
                        xOut.WriteEndElement();
                        // Name and depth both have to match the start element, so a nested element
                        // with the same name does not end the copy early.
                        if (XmlIn.Name == startName &&
                            XmlIn.Depth == startDepth) //This is a duplicate test
                            endOut = true;
                        break;
                    case XmlNodeType.CDATA:
                        xOut.WriteCData(XmlIn.Value);
                        break;
                    case XmlNodeType.Text:
                        xOut.WriteString(XmlIn.Value);
                        break;
                    case XmlNodeType.Whitespace:
                        xOut.WriteWhitespace(XmlIn.Value);
                        break;
                    case XmlNodeType.Attribute: //Do nothing
                        break;
                }
            }
		
            xOut.Flush();

            XmlDocument retval = new XmlDocument();
            // The output stream was written through xOut and is flushed first, so the new document
            // is parsed from the same stream.
            retval.Load(new XmlTextReader(xOut.BaseStream));
            return retval;
        }
		/// <summary>
		/// Walks a slash-separated path below node, creating each missing step. For "A/B" on a node
		/// with only &lt;A&gt;, "A" is found, then "A/B" is missing, so &lt;B&gt; is added under
		/// that &lt;A&gt;. Each step is selected from node using the accumulated path.
		/// </summary>
		public static XmlNode CreatePath(XmlNode node, string path)
		{
			string[] Paths = path.Split('/');
			string tmp = "";
			XmlNode res = node;
			foreach (string apath in Paths)
			{
				tmp += apath;
				XmlNode ares = node.SelectSingleNode(tmp);
				if (ares == null)
					res = XmlDoc.AddElement(res, apath);
				else
					res = ares;
				tmp += "/";
			}
			return res;
		}
		#endregion
	}

	/// <summary>
	/// Base for XML APIs that read a request from an XmlTextReader into an XmlDocument
	/// </summary>
	public abstract class XML_API_BASE
	{
		/// <summary>
		/// Holds the message of the last exception caught while building xml_doc; it is reset to ""
		/// at the start of each build.
		/// </summary>
		public string last_error_str;
		public XmlDocument xml_doc;
		protected XmlNode new_element;

		//Reads the content of the named element and returns it as text
		protected abstract string extract_element(XmlTextReader xml_input, string element_name);

		/// <summary>
		/// Rebuilds the reader's current element subtree into a new xml_doc and returns false if
		/// any exception occurred. Elements named in extract_elements, compared without case, get
		/// their content from extract_element as a single text node.
		/// </summary>
		protected bool xml_text_reader_to_xml_doc(XmlTextReader xml_input, string[] extract_elements)
		{
			bool ok = true;
			try
			{
				// A fixed stack of open elements. The root is pushed, and each non-empty child
				// pushes its parent, so up to 15 levels below the root fit; deeper nesting throws
				// and sets ok to false.
				XmlNode[] parents = new XmlElement[16];
				int parent_count = 0;
				bool done = false;
				// Reading ends at an end tag at or above this depth. For <r><a>x</a></r> read from
				// the start, </a> pops back to r and </r> pops to count 0 at depth 0, which ends
				// the loop.
				int start_depth = xml_input.Depth;
				last_error_str = "";
				xml_doc = new XmlDocument();
				// Whitespace between elements is skipped, so only Text nodes become text children.
				xml_input.WhitespaceHandling = WhitespaceHandling.None;

				//Move to the first element if the reader has not been started yet
				if (xml_input.NodeType == XmlNodeType.None)
				{
					while (xml_input.Read())
					{
						if (xml_input.NodeType == XmlNodeType.Element)
							break;
					}
				}

				XmlNode current;
				parents[parent_count++] = current = xml_doc.AppendChild(xml_doc.CreateElement(xml_input.Name));
				if (xml_input.HasAttributes)
					copy_attributes(current, xml_input);

				bool read_next = true;
				while (!done && (!read_next || xml_input.Read()))
				{
					read_next = true;
					try
					{
						switch (xml_input.NodeType)
						{
							case XmlNodeType.Element:
								// After a failure ok stays false and nothing more is added, but
								// the loop keeps reading until the end tag so the reader finishes
								// past this element.
								if (ok)
								{
									XmlNode parent = current;
									string element_name;
									new_element = xml_doc.CreateElement(element_name = xml_input.Name);
									parent.AppendChild(new_element);
									if (!xml_input.IsEmptyElement)
									{
										parents[parent_count++] = current;
										current = new_element;
									}
									if (xml_input.HasAttributes)
										copy_attributes(new_element, xml_input);
									// Empty elements are never extracted, since they have no
									// content to read.
									if (!xml_input.IsEmptyElement && extract_elements != null)
									{
										foreach (string extract_name in extract_elements)
										{
											if (string.Compare(extract_name, element_name, true) == 0)
											{
												current.AppendChild(xml_doc.CreateTextNode(extract_element(xml_input, element_name)));
												// extract_element consumes through the element's end
												// tag, so the loop never sees that end tag, and this
												// pop stands in for it.
												current = parents[--parent_count];
												//The reader is already positioned on the next node
												read_next = false;
												break;
											}
										}
									}
								}
								break;
							case XmlNodeType.Text:
								if (ok)
									current.AppendChild(xml_doc.CreateTextNode(xml_input.Value));
								break;
							case XmlNodeType.EndElement:
								if (ok)
									current = parents[--parent_count];
								// Checked even after a failure, so a broken build still stops at
								// the element's end.
								if (xml_input.Depth <= start_depth)
									done = true;
								break;
							case XmlNodeType.Attribute:
								break;
						}
					}
					catch (Exception ex)
					{
						last_error_str = ex.Message;
						ok = false;
					}
				}
			}
			catch (Exception ex)
			{
				last_error_str = ex.Message;
				ok = false;
			}
			return ok;
		}

		private void copy_attributes(XmlNode element, XmlTextReader xml_input)
		{
			// Attributes are copied by name and value only; MoveToContent then moves the reader
			// from the last attribute back to the element.
			for (int i = 0; i < xml_input.AttributeCount; i++)
			{
				xml_input.MoveToAttribute(i);
				element.Attributes.Append(xml_doc.CreateAttribute(xml_input.Name)).Value = xml_input.Value;
			}
			xml_input.MoveToContent();
		}

		public XmlNodeList get_cmd_nodes()
		{
			// Returns the root's child elements, so a build must have run first and given xml_doc
			// a root.
			return xml_doc.DocumentElement.SelectNodes("*");
		}
	}
}
