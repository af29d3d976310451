/*
 * Converts a document between JSON and XML, or hands it to a caller-supplied converter, by parsing
 * the input into a tree of OBJ entries and then writing that tree out. The public convert resets
 * the error state and wraps the input stream. The private convert then picks a parser: a character
 * scanner for JSON or an XmlReader walk for XML, both filling the same LinkedList<OBJ>. Output
 * goes through convert_meta_to_json with an indented or lean formatter, through
 * convert_meta_to_xml onto an XmlWriter, or through the external delegate. The JSON scanner counts
 * characters and keeps a ring of recent ones, which set_last_error appends to the first message it
 * stores.
 */
using System;
using System.Collections.Generic;

namespace TalriVia
{
    public class JSON_CONVERT
    {
        /// <summary>
        /// Name of the root element written when the top-level list has several entries not led by
        /// an XML declaration. The JSON writer spots it as the first top-level entry and writes its
        /// children in its place.
        /// </summary>
        public const string ADDED_XML_DOC_NODE = "AddedXmlDocNode";
        private const string UNEXPECTED_END_OF_INPUT_ERROR_MSG = "Unexpected end of input";

        /// <summary>
        /// Input accepts Json or Xml (or an XML node); on output, any type other than Json or Xml
        /// is routed to external_cvt.
        /// </summary>
        public enum TYPE { Json, Xml, External, Unknown }

        /// <summary>
        /// Input comes from input_stream when set, else from input_stream_reader; for any non-Json
        /// input_type a non-null input_xml_node is read before the stream is considered. Output
        /// uses output_xml_writer when it is set and output_type is not Json, otherwise
        /// output_stream.
        /// </summary>
        public struct CONVERT_PARAMS
        {
            public TYPE input_type;
            public System.Xml.XmlNode input_xml_node;
            public System.IO.Stream input_stream;
            public System.Text.Encoding input_stream_encoding;
            public System.IO.StreamReader input_stream_reader;

            public TYPE output_type;
            public System.Xml.XmlWriter output_xml_writer;
            public System.IO.Stream output_stream;
            public System.Text.Encoding output_stream_encoding;

            /// <summary>
            /// Zero selects compact output; any other value is the number of spaces added per
            /// nesting level, for JSON and for XML.
            /// </summary>
            public int indent_spaces;
            /// <summary>
            /// When false, the ?xml entry taken from an XML declaration is left out of the JSON
            /// output.
            /// </summary>
            public bool json_include_xml_declaration;
            /// <summary>
            /// When true, an element or text whose value begins or ends with whitespace is given
            /// xml:space="preserve" on output.
            /// </summary>
            public bool xml_space_preserve_attr_as_needed;

            /// <summary>
            /// Receives the parsed tree and a writer over output_stream; the writer is flushed
            /// after the call and its disposal leaves the stream open.
            /// </summary>
            public delegate void EXTERNAL_CVT(LinkedList<OBJ> obj_list, System.IO.StreamWriter sw);
            public EXTERNAL_CVT external_cvt;
        }

        /// <summary>
        /// Only the first error of a convert call is kept here; exception is set only for the
        /// exception whose message became this text.
        /// </summary>
        public string last_error_str;
        public Exception exception;

        /// <summary>
        /// Reader the JSON scanner pulls characters from, assigned at the start of each private
        /// convert.
        /// </summary>
        private System.IO.StreamReader sr;

        /// <summary>
        /// Ring of the last max_length characters read, used for error context; index is the slot
        /// written most recently (-1 before any read) and length counts filled slots, capped at
        /// max_length.
        /// </summary>
        private struct CIRCULAR_BUFFER
        {
            public char[] buffer;
            public int max_length;
            public int length;
            public int index;

            /// <summary>
            /// The byte parameter limits the ring to 255 characters; convert builds it with 160.
            /// </summary>
            public CIRCULAR_BUFFER(byte max_length)
            {
                this.max_length = max_length;
                buffer = new char[max_length];
                index = -1;
                length = 0;
            }

            /// <summary>
            /// Walks backwards from the newest slot while filling the result from its end, so the
            /// text reads oldest to newest; CR and LF become spaces to keep the error message on
            /// one line. Example with max_length 4 after reading "abcde": buffer is e,b,c,d with
            /// index 0; the walk writes e, wraps to d, then c, b, giving "bcde".
            /// </summary>
            override public string ToString()
            {
                var sb = new char[length];
                for (int i = index, si = length; --si >= 0;) {
                    char c = buffer[i];
                    if (c == '\r' || c == '\n')
                        c = ' ';
                    sb[si] = c;
                    if (--i < 0)
                        i = max_length - 1;
                }
                return new string(sb);
            }
        }

        /// <summary>
        /// Counts characters the JSON scanner consumed. It is reset before output, so errors raised
        /// while writing, and all errors from XML input, carry no offset.
        /// </summary>
        private int char_count;
        private CIRCULAR_BUFFER last_chars;

        /// <summary>
        /// Returns true on success; on false, last_error_str says why, since every exception is
        /// caught and turned into that text. The NoCloseStreamReader leaves input_stream open when
        /// disposed. For XML input the reader only supplies its BaseStream.
        /// </summary>
        public bool convert(ref CONVERT_PARAMS convert_params)
        {
            char_count = 0;
            last_chars = new CIRCULAR_BUFFER(160);
            last_error_str = null;

            try {

                if (convert_params.input_stream != null) {
                    using (var sr = new NoCloseStreamReader(convert_params.input_stream, convert_params.input_stream_encoding))
                        return convert(sr, ref convert_params);

                } else return convert(convert_params.input_stream_reader, ref convert_params);

            }
            catch (Exception ex) {
                // set_last_error returns false when a message is already stored, so a later
                // exception does not replace the one already recorded.
                if (set_last_error(ex.Message))
                    this.exception = ex;
            }

            return false;
        }

        /// <summary>
        /// Works in two phases: build the OBJ tree from the input, then write it to the chosen
        /// output. Any exception in either phase ends in the error text and a false return.
        /// </summary>
        private bool convert(System.IO.StreamReader input_stream_reader, ref CONVERT_PARAMS convert_params)
        {
            try {

                var obj_list = new LinkedList<OBJ>();

                sr = input_stream_reader;

                // Every character before the first '{' is discarded, and input with no '{' fails.
                // The braces of the outermost object produce no entry; its members become the
                // top-level entries.
                if (convert_params.input_type == TYPE.Json) {
                    int n;
                    do {
                        n = read_json_input_char();
                        if (n < 0) {
                            this.set_last_error("Unrecognized format");
                            return false;
                        }
                    } while (n != '{');
                    if (!convert_json(null, obj_list))
                        return false;

                } else if (convert_params.input_xml_node != null) {

                    // The first Read positions the reader on a node, because convert_xml starts by
                    // inspecting the current node.
                    using (var nr = new System.Xml.XmlNodeReader(convert_params.input_xml_node)) {
                        nr.Read();
                        if (!convert_xml(obj_list, nr))
                            return false;
                    }

                } else if (convert_params.input_type == TYPE.Xml) {

                    // CheckCharacters off lets characters that XML forbids pass through instead of
                    // stopping the read.
                    System.Xml.XmlReaderSettings settings = new System.Xml.XmlReaderSettings();
                    settings.CheckCharacters = false;
                    // The XmlReader reads the raw bytes of the underlying stream, so
                    // input_stream_encoding is not applied to XML input.
                    using (System.Xml.XmlReader input_stream_nr = System.Xml.XmlReader.Create(input_stream_reader.BaseStream, settings)) {
                        input_stream_nr.Read();
                        if (!convert_xml(obj_list, input_stream_nr))
                            return false;
                    }

                } else {
                    this.set_last_error("Input of " + convert_params.input_type + " not supported");
                    return false;
                }

                // Cleared so errors raised while writing output are reported without an input
                // offset or context.
                char_count = 0;

                if (convert_params.output_type == TYPE.Json) {
                    using (var sw = new NoCloseStreamWriter(convert_params.output_stream, convert_params.output_stream_encoding)) {
                        FMT fmt;
                        if (convert_params.indent_spaces != 0)
                            fmt = new FMT_INDENTED(sw, convert_params.indent_spaces);
                        else
                            fmt = new FMT_LEAN(sw);

                        // show_name true wraps the whole list in braces, and inner false allows
                        // the AddedXmlDocNode root to be unwrapped.
                        convert_meta_to_json(obj_list, sw, fmt, true, convert_params.indent_spaces, convert_params.json_include_xml_declaration, false);
                        sw.Flush();
                    }
                }

                else {

                    // A caller-supplied writer is flushed but not disposed; the caller owns it.
                    if (convert_params.output_xml_writer != null) {
                        convert_meta_to_xml(obj_list, convert_params.output_xml_writer, false, ref convert_params);
                        convert_params.output_xml_writer.Flush();
                    }

                    else if (convert_params.output_type == TYPE.Xml) {

                        var xws = new System.Xml.XmlWriterSettings();
                        xws.Encoding = convert_params.output_stream_encoding;
                        xws.CheckCharacters = false;
                        // The declaration is omitted here because convert_meta_to_xml writes any
                        // ?xml entry itself as raw text; CloseOutput false keeps output_stream
                        // open after the writer is disposed.
                        xws.OmitXmlDeclaration = true;
                        xws.CloseOutput = false;
                        xws.Indent = false;

                        // Indented XML is produced in two passes: compact XML goes to memory, is
                        // loaded into an XmlDocument, and FormatXmlNode then lays it out.
                        if (convert_params.indent_spaces == 0) {
                            using (var xw = System.Xml.XmlWriter.Create(convert_params.output_stream, xws)) {
                                convert_meta_to_xml(obj_list, xw, false, ref convert_params);
                                xw.Flush();
                            }
                        } else {
                            long len;
                            System.Xml.XmlDocument xd;
                            using (var ms = new System.IO.MemoryStream()) {
                                using (var xw = System.Xml.XmlWriter.Create(ms, xws)) {
                                    convert_meta_to_xml(obj_list, xw, false, ref convert_params);
                                    xw.Flush();
                                }
                                // Dropping the tree and settings lets them be collected before the
                                // DOM is built; a full collection is forced only when the compact
                                // XML exceeds 10 MiB.
                                obj_list = null;
                                xws = null;
                                len = ms.Position;
                                ms.Position = 0;
                                if (len > 10 * 1024 * 1024)
                                    GC.Collect();

                                xd = new System.Xml.XmlDocument();
                                // With no resolver, loading does not fetch external resources such
                                // as DTDs.
                                xd.XmlResolver = null;
                                xd.Load(ms);
                            }
                            if (len > 10 * 1024 * 1024)
                                GC.Collect();

                            using (var sw = new NoCloseStreamWriter(convert_params.output_stream, convert_params.output_stream_encoding)) {
                                FormatXmlNode(xd, sw, 0, convert_params.indent_spaces);
                                sw.Flush();
                            }
                        }
                    }

                    else {
                        // Output that is neither JSON nor XML is handed to the delegate as the
                        // parsed tree and fails when no delegate is given.
                        if (convert_params.external_cvt == null) {
                            this.set_last_error("Missing external converter callout");
                            return false;
                        }
                        using (var sw = new NoCloseStreamWriter(convert_params.output_stream, convert_params.output_stream_encoding)) {
                            convert_params.external_cvt(obj_list, sw);
                            sw.Flush();
                        }
                    }
                }

                return true;

            }
            catch (Exception ex) {
                if (set_last_error(ex.Message))
                    this.exception = ex;
            }

            return false;
        }

        /// <summary>
        /// Builds start-tag text by hand. Attribute values have &amp;, &lt; and " escaped, close
        /// selects "/&gt;" over "&gt;", and eol appends CRLF. Example: element a with attribute x
        /// of 1&amp;2 gives &lt;a x="1&amp;amp;2"&gt;.
        /// </summary>
        private string GetNameAndAttributes(System.Xml.XmlNode n, bool close, bool eol)
        {
            string s = "<" + n.Name;
            if (n.Attributes.Count > 0) {
                foreach (System.Xml.XmlAttribute a in n.Attributes)
                    s += " " + a.Name + "=\"" + a.Value.Replace("&", "&amp;").Replace("<", "&lt;").Replace("\"", "&quot;") + "\"";
            }
            if (close)
                s += "/>";
            else
                s += ">";
            if (eol)
                s += "\r\n";
            return s;
        }

        /// <summary>
        /// Writes the children of iNode, each line prefixed by Depth spaces and ended with CRLF.
        /// One nesting level of children is written inline here, and deeper levels recurse, so
        /// grandchildren sit at Depth plus two indent steps. Processing instructions, CDATA and
        /// other node kinds fall to default and are not written.
        /// </summary>
        private void FormatXmlNode(System.Xml.XmlNode iNode, System.IO.StreamWriter s, int Depth, int indent_amount)
        {
            string si = new string(' ', Depth), sn;

            foreach (System.Xml.XmlNode n in iNode) {
                switch (n.NodeType) {
                    case System.Xml.XmlNodeType.Comment: 
                        s.Write(si + "<!--" + n.Value + "-->\r\n"); 
                        break;

                    case System.Xml.XmlNodeType.Element:
                        if (n.HasChildNodes) {
                            // An element whose only child is text stays on one line. When the raw
                            // text is over 80 characters, the text starts on a new line at the
                            // left margin and the closing tag follows on its own indented line.
                            if (n.ChildNodes.Count == 1 && n.FirstChild.NodeType == System.Xml.XmlNodeType.Text) {
                                s.Write(si + GetNameAndAttributes(n, false, false));
                                if (n.FirstChild.Value.Length > 80)
                                    s.Write("\r\n");
                                // The text is trimmed and escaped; sn keeps the result so its
                                // length decides the line break before the closing tag.
                                s.Write(sn = fmt_get_xml_string(n.FirstChild.Value.Trim()));
                                if (sn.Length > 80)
                                    s.Write("\r\n" + si);
                                s.Write("</" + n.Name + ">\r\n");

                            } else {
                                // The start tag of an element with mixed or element content ends
                                // its line, and its children follow one indent step deeper.
                                s.Write(si + GetNameAndAttributes(n, false, true));

                                Depth += indent_amount;
                                string sm = new string(' ', Depth);

                                // Children are laid out inline here; only children that have their
                                // own element content cause a recursive call.
                                foreach (System.Xml.XmlNode m in n) {

                                    if (m.HasChildNodes) {
                                        if (m.ChildNodes.Count == 1 && m.FirstChild.NodeType == System.Xml.XmlNodeType.Text) {
                                            s.Write(sm + GetNameAndAttributes(m, false, false));
                                            // At this level, single-text children are written
                                            // untrimmed and on one line whatever their length.
                                            s.Write(fmt_get_xml_string(m.FirstChild.Value) + "</" + m.Name + ">\r\n");
                                        } else {
                                            s.Write(sm + GetNameAndAttributes(m, false, true));
                                            FormatXmlNode(m, s, Depth + indent_amount, indent_amount);
                                            s.Write(sm + "</" + m.Name + ">\r\n");
                                        }
                                    }

                                    else if (m.NodeType == System.Xml.XmlNodeType.Text) {
                                        s.Write(sm + (sn = fmt_get_xml_string(m.Value.Trim())));
                                        if (sn[sn.Length - 1] != '\n')
                                            s.Write("\r\n");
                                    }
                                    else if (m.NodeType == System.Xml.XmlNodeType.Comment)
                                        s.Write(sm + "<!--" + m.Value + "-->\r\n");

                                    else if (m.NodeType == System.Xml.XmlNodeType.Element)
                                        s.Write(sm + GetNameAndAttributes(m, true, true));
                                }

                                // Depth is reused for later siblings in the outer loop, so it must
                                // return to this level before the next element is indented.
                                Depth -= indent_amount;
                                s.Write(si + "</" + n.Name + ">\r\n");
                            }
                        } else
                            s.Write(si + GetNameAndAttributes(n, true, true));
                        break;

                    case System.Xml.XmlNodeType.Text:
                        // Loose text nodes are trimmed, escaped and written on their own line at
                        // the current depth.
                        s.Write(si + (sn = fmt_get_xml_string(n.Value.Trim())));
                        if (sn[sn.Length - 1] != '\n')
                            s.Write("\r\n");
                        break;

                    // The declaration is rebuilt from the node name and its value, e.g. xml plus
                    // version="1.0".
                    case System.Xml.XmlNodeType.XmlDeclaration:
                        s.Write("<?" + n.Name + " " + n.Value + "?>\r\n"); 
                        break;

                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Escapes text for element content: &amp; and &lt; become entities, other characters from
        /// 32 up pass through, and control characters below 32 become hex references. Example:
        /// a&lt;b&amp;c gives a&amp;lt;b&amp;amp;c.
        /// </summary>
        private string fmt_get_xml_string(string str) 
        {
            try {
                int length = str.Length;
                // Strings under 8 << 20 (8,388,608) characters are built in memory. Longer ones
                // are written to a UTF-8 temp file, and the source reference is dropped with a
                // forced collection before the file is read back whole.
                if (length < 8 << 20) {
                    var sb = new System.Text.StringBuilder();
                    for (int i = 0; i < length; ++i) {
                        char c = str[i];
                        // Control characters below 32 become hex character references, e.g. a tab
                        // (9) becomes "&#x9;".
                        if (c == '&')
                            sb.Append("&amp;");
                        else if (c == '<')
                            sb.Append("&lt;");
                        else if (c >= 32)
                            sb.Append(c);
                        else {
                            sb.Append("&#x");
                            sb.Append(((int)c).ToString("X"));
                            sb.Append(';');
                        }
                    }
                    return sb.ToString();

                } else {
                    // A GUID in the name keeps concurrent calls from sharing a temp file; the
                    // finally block deletes it and ignores a failed delete.
                    string path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "XML-" + Guid.NewGuid().ToString() + ".TMP");
                    try {
                        using (var sw = new System.IO.StreamWriter(path, false, System.Text.Encoding.UTF8, 8192)) {
                            for (int i = 0; i < length; ++i) {
                                char c = str[i];
                                if (c == '&')
                                    sw.Write("&amp;");
                                else if (c == '<')
                                    sw.Write("&lt;");
                                else if (c >= 32)
                                    sw.Write(c);
                                else {
                                    sw.Write("&#x");
                                    sw.Write(((int)c).ToString("X"));
                                    sw.Write(';');
                                }
                            }
                        }
                        str = null;
                        GC.Collect();

                        using (var sr = new System.IO.StreamReader(path, System.Text.Encoding.UTF8)) {
                            str = sr.ReadToEnd();
                        }
                    } finally {
                        try {
                            System.IO.File.Delete(path);
                        } catch { }
                    }
                    return str;
                }
            } catch (Exception ex) {
                // Any exception becomes the returned text, so the formatted output carries that
                // text in place of the element content.
                return ex.ToString();
            }
        }

        private bool convert_xml(LinkedList<OBJ> obj_list, System.Xml.XmlReader nr)
        {
            OBJ o = null;
            // depth is the level of the elements this call collects; first_obj_list_index limits
            // the repeated-name search to entries this call added.
            int depth = nr.Depth;
            int first_obj_list_index = obj_list.Count;

            // A declaration becomes a "?xml" entry whose "@" children are parsed from the
            // declaration text.
            if (nr.NodeType == System.Xml.XmlNodeType.XmlDeclaration) {
                var o_decl = new OBJ();
                obj_list.AddLast(o_decl.node);
                o_decl.name = "?xml";
                parse_XmlDeclaration(o_decl.child_list, nr.Value);
            }

            while (true) {

                if (nr.NodeType == System.Xml.XmlNodeType.Element) {
                    // A deeper element belongs to the current o. When o is null, an unnamed holder
                    // is made, and both writers skip entries with a null name.
                    if (nr.Depth > depth) {
                        if (o == null) {
                            o = new OBJ();
                            obj_list.AddLast(o.node);
                        }
                        // Text read before a child element is moved into a "#text" child so it
                        // survives once o gains children. Example: <a>hi<b/></a> gives a with
                        // children #text "hi" and b.
                        if (!string.IsNullOrEmpty(o.value)) {
                            var diversion_o = new OBJ();
                            diversion_o.name = "#text";
                            diversion_o.value = o.value;
                            o.child_list.AddLast(diversion_o.node);
                            o.value = null;
                        }
                        // The recursive call returns while positioned on o's own end tag; the
                        // EndElement check below then clears o at this depth.
                        convert_xml(o.child_list, nr);

                    } else {
                        // An element at this call's level first looks back for an earlier sibling
                        // of the same name, adjacent or not.
                        if (o == null) {
                            o = new OBJ();
                            // The countdown reaches -1 only when no match is found; a break leaves
                            // it at 0 or above, which decides whether o is appended as a new
                            // entry.
                            int obj_list_count = obj_list.Count - first_obj_list_index;
                            var last_obj_node = obj_list.Last;
                            while (--obj_list_count >= 0) {
                                if (last_obj_node.Value.name == nr.Name) {
                                    var last_obj = last_obj_node.Value as OBJ;
                                    // On the first repeat, the earlier OBJ becomes an array
                                    // holder. A copy carrying its value and children goes first in
                                    // value_list, and the holder gets an empty child_list.
                                    // Example: <i>1</i><i>2</i> gives i with value_list [i:1,
                                    // i:2].
                                    if (last_obj.value_list == null) {
                                        var last_obj_duplicate = last_obj.duplicate();
                                        last_obj.value_list = new LinkedList<OBJ>();
                                        last_obj.value_list.AddLast(last_obj_duplicate.node);
                                        last_obj.child_list = new LinkedList<OBJ>();
                                    }
                                    // Later repeats only append to value_list, so the parent list
                                    // keeps one entry per distinct name.
                                    last_obj.value_list.AddLast(o.node);
                                    break;
                                }
                                last_obj_node = last_obj_node.Previous;
                            }
                            if (obj_list_count < 0)
                                obj_list.AddLast(o.node);
                        }
                        // The name is set after placement, which matters because duplicate already
                        // copied the earlier entry's fields.
                        o.name = nr.Name;

                        // Each attribute becomes a child named "@" plus its name.
                        // ReadAttributeValue steps into the value text, and blank values are
                        // stored as null by set_value.
                        if (nr.HasAttributes) {
                            nr.MoveToFirstAttribute();
                            OBJ a;
                            do {
                                a = new OBJ();
                                o.child_list.AddLast(a.node);
                                a.name = "@" + nr.Name;
                                if (nr.ReadAttributeValue())
                                    a.set_value(nr.Value, false);
                            } while (nr.MoveToNextAttribute());
                            // Returns the reader from the attributes to the element so
                            // IsEmptyElement and ReadString see the element itself.
                            nr.MoveToElement();

                            // An empty element has no EndElement node, so o is cleared here
                            // instead of at its end tag.
                            if (nr.IsEmptyElement) {
                                o = null;
                            } else {
                                // With attributes present, the element text goes into a "#text"
                                // child, which is added only when set_value left it non-null, i.e.
                                // not blank.
                                OBJ t = new OBJ();
                                t.name = "#text";
                                t.set_value(nr.ReadString(), false);
                                if (t.value != null)
                                    o.child_list.AddLast(t.node);
                                // When ReadString stops on a child element, continue skips the
                                // Read so that child is handled on the next pass.
                                if (nr.NodeType == System.Xml.XmlNodeType.Element)
                                    continue;
                            }
                        } else {
                            if (nr.IsEmptyElement) {
                                o = null;
                            } else {
                                // Without attributes the text becomes the element's own value;
                                // blank text leaves it null.
                                o.set_value(nr.ReadString(), false);
                                if (nr.NodeType == System.Xml.XmlNodeType.Element)
                                    continue;
                            }
                        }
                    }
                }

                // An end tag shallower than this call's depth belongs to the parent and ends the
                // call; one at this depth closes the current element.
                if (nr.NodeType == System.Xml.XmlNodeType.EndElement) {
                    if (nr.Depth < depth)
                        return true;
                    o = null;
                }

                if (!nr.Read())
                    break;
            }
            return true;
        }

        private void parse_XmlDeclaration(LinkedList<OBJ> obj_list, string content)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            bool in_quote = false;
            OBJ o = null;

            // Outside quotes, name characters gather in sb until '=' creates the entry; inside
            // quotes, every character is kept until the closing quote sets the value.
            foreach (char c in content.ToCharArray()) {
                if (!in_quote) {
                    if (c == '=') {
                        o = new OBJ();
                        obj_list.AddLast(o.node);
                        o.name = "@" + sb.ToString();
                        sb.Length = 0;
                    } else if (c == '"')
                        in_quote = true;
                    else if (char.IsWhiteSpace(c))
                        continue;
                    else
                        sb.Append(c);
                } else if (c == '"') {
                    in_quote = false;
                    o.set_value(sb.ToString(), false);
                    sb.Length = 0;
                } else
                    sb.Append(c);
            }
        }

        /// <summary>
        /// Holds the attributes and text gathered for the element just opened, since XmlWriter
        /// needs attributes before content. exit writes xml:space first, then the attribute pairs,
        /// then the text, and clears each so nothing is written twice.
        /// </summary>
        private struct META_TO_XML
        {
            public List<string> attrs;
            public string inner_text;
            public bool add_space_preserve_attr;

            public void add_attr(string name, string value)
            {
                if (attrs == null)
                    attrs = new List<string>();
                attrs.Add(name);
                attrs.Add(value);
            }

            public void exit(System.Xml.XmlWriter tw)
            {
                if (add_space_preserve_attr) {
                    add_space_preserve_attr = false;
                    write_xml_space_preserve_attr(tw);
                }
                if (attrs != null) {
                    // Attributes are stored flat as name, value pairs and consumed two at a time;
                    // e.g. id,7,lang,en writes id="7" lang="en".
                    int n = 0, m = attrs.Count;
                    while (n < m) tw.WriteAttributeString(attrs[n++], attrs[n++]);
                    attrs = null;
                }
                if (inner_text != null) {
                    tw.WriteString(inner_text);
                    inner_text = null;
                }
            }
        }

        /// <summary>
        /// Maps the tree onto XML. "@" entries become attributes and "#text" the text of the
        /// enclosing element, and "?xml" becomes a raw declaration. value_list entries repeat the
        /// element under its name, and other entries become elements with their value and children.
        /// </summary>
        private void convert_meta_to_xml(LinkedList<OBJ> obj_list, System.Xml.XmlWriter tw, bool inner, ref CONVERT_PARAMS convert_params)
        {
            // XML needs one root, so a list of several entries gets a wrapper root. Example: JSON
            // {"a":"1","b":"2"} gives <AddedXmlDocNode><a>1</a><b>2</b></AddedXmlDocNode>.
            if (!inner && obj_list.Count > 1 && obj_list.First.Value.name != "?xml") {
                tw.WriteStartElement(ADDED_XML_DOC_NODE);
                convert_meta_to_xml(obj_list, tw, true, ref convert_params);
                tw.WriteEndElement();
                return;
            }

            META_TO_XML m2x = new META_TO_XML();

            for (var o_node = obj_list.First; o_node != null; o_node = o_node.Next) {

                var o = o_node.Value;

                switch (o.name) {

                    case null:
                        break;

                    default:

                        // Arrays recurse into value_list, whose entries carry the array's name, so
                        // each item becomes a same-named element. An empty JSON array falls
                        // through and becomes one empty element.
                        if (o.value_list != null && !o.empty_array) {
                            m2x.exit(tw);
                            convert_meta_to_xml(o.value_list, tw, true, ref convert_params);
                        }

                        else if (o.name[0] == '@') {
                            // An "@xml:space" entry is not copied; it only sets the flag, so the
                            // attribute is always written as preserve whatever the entry held.
                            if (o.name == "@xml:space")
                                m2x.add_space_preserve_attr = true;
                            else
                                m2x.add_attr(o.name.Substring(1), o.value);
                        }

                        else if (o.name == "#text") {
                            // Text is held until exit, so attributes that come later in the list
                            // are still written before it.
                            m2x.inner_text = o.value;
                            if (convert_params.xml_space_preserve_attr_as_needed)
                                m2x.add_space_preserve_attr = is_space_preserve_needed(o.value);
                        }

                        else if (o.name == "?xml") {
                            // The declaration is written raw from the "@" children with the "@"
                            // stripped; a line break follows only when the writer indents.
                            tw.WriteRaw("<?xml");
                            foreach (OBJ a in o.child_list) {
                                tw.WriteRaw(" ");
                                tw.WriteRaw(a.name.Substring(1));
                                tw.WriteRaw("=\"");
                                tw.WriteRaw(a.value);
                                tw.WriteRaw("\"");
                            }
                            tw.WriteRaw("?>");
                            if (tw.Settings.Indent)
                                tw.WriteRaw(tw.Settings.NewLineChars);
                        }

                        else {
                            // Pending attributes and text are written first so they land on the
                            // enclosing element and not on the one being started.
                            m2x.exit(tw);

                            tw.WriteStartElement(o.name);

                            if (convert_params.xml_space_preserve_attr_as_needed && is_space_preserve_needed(o.value))
                                write_xml_space_preserve_attr(tw);

                            if (o.value != null)
                                tw.WriteString(o.value);

                            if (o.child_list.Count > 0)
                                convert_meta_to_xml(o.child_list, tw, true, ref convert_params);

                            tw.WriteEndElement();
                        }
                        break;
                }
            }

            // Writes whatever attributes and text are still pending once the list has no more
            // child elements.
            m2x.exit(tw);
        }

        /// <summary>
        /// True only for non-empty text starting or ending with whitespace; " a" gives true, while
        /// "a" and an empty string give false.
        /// </summary>
        private static bool is_space_preserve_needed(string str)
        {
            return !string.IsNullOrEmpty(str) && (char.IsWhiteSpace(str[0]) || char.IsWhiteSpace(str[str.Length - 1]));
        }

        private static void write_xml_space_preserve_attr(System.Xml.XmlWriter tw)
        {
            // Writes xml:space="preserve" on the element currently open in tw.
            tw.WriteStartAttribute("xml", "space", null);
            tw.WriteString("preserve");
            tw.WriteEndAttribute();
        }

        /// <summary>
        /// Puts JSON punctuation and whitespace behind one interface. The writer passes the current
        /// indent to every call, and add_indent yields the indent for one level deeper.
        /// </summary>
        private abstract class FMT
        {
            protected System.IO.StreamWriter sw;

            public abstract void begin_object(int indent_size);
            public abstract void end_object(int indent_size);

            public abstract void begin_array(int indent_size);
            public abstract void end_array(int indent_size);

            public abstract void next(int indent_size);
            public abstract void colon(int indent_size);

            public abstract void indent(int indent_size);
            public abstract int add_indent(int indent_size);

            public FMT(System.IO.StreamWriter sw)
            {
                this.sw = sw;
            }
        }

        /// <summary>
        /// Puts each entry on its own line. The top level starts at indent_amount, and each nested
        /// object adds indent_amount. Example with 2: {"a":{"b":"x"}} puts "a" at 2 spaces, "b" at
        /// 4, the inner } at 2 and the outer } at 0.
        /// </summary>
        private class FMT_INDENTED : FMT
        {
            public int indent_amount;
            public FMT_INDENTED(System.IO.StreamWriter sw, int indent_amount)
                : base(sw)
            {
                this.indent_amount = indent_amount;
            }

            override public void begin_object(int indent_size) { sw.Write('{'); }
            /// <summary>
            /// Objects receive the indent of their own entries, so the closing brace steps back one
            /// level to line up with the owner.
            /// </summary>
            override public void end_object(int indent_size) { indent(indent_size - indent_amount); sw.Write('}'); }

            override public void begin_array(int indent_size) { sw.Write('['); }
            /// <summary>
            /// Arrays receive the owner's indent, so the closing bracket uses it as is.
            /// </summary>
            override public void end_array(int indent_size) { indent(indent_size); sw.Write(']'); }

            override public void next(int indent_size) { sw.Write(','); }
            override public void colon(int indent_size) { sw.Write(": "); }

            /// <summary>
            /// Every entry starts with a line break followed by indent_size spaces.
            /// </summary>
            override public void indent(int indent_size) { sw.WriteLine(); sw.Write(new string(' ', indent_size)); }
            override public int add_indent(int indent_size) { return indent_size + indent_amount; }
        }

        /// <summary>
        /// Writes compact JSON with no whitespace; indents stay 0 because they are never used.
        /// </summary>
        private class FMT_LEAN : FMT
        {
            public FMT_LEAN(System.IO.StreamWriter sw)
                : base(sw)
            { }

            override public void begin_object(int indent_size) { sw.Write('{'); }
            override public void end_object(int indent_size) { sw.Write('}'); }

            override public void begin_array(int indent_size) { sw.Write('['); }
            override public void end_array(int indent_size) { sw.Write(']'); }

            override public void next(int indent_size) { sw.Write(','); }
            override public void colon(int indent_size) { sw.Write(':'); }

            override public void indent(int indent_size) { }
            override public int add_indent(int indent_size) { return 0; }
        }

        /// <summary>
        /// With show_name true, writes "name": value pairs inside braces; with false, writes bare
        /// values, as used for array items. Every non-empty value is written as a quoted string, so
        /// {"n":5} comes back as {"n":"5"}. An empty or null value is written as "" for "@" names
        /// and as null otherwise.
        /// </summary>
        private void convert_meta_to_json(LinkedList<OBJ> obj_list, System.IO.StreamWriter sw, FMT fmt, bool show_name, int indent_size, bool include_xml_declaration, bool inner)
        {
            // Writes only the children of a leading AddedXmlDocNode entry as the top level; any
            // entries after it in the list are not written.
            if (!inner && obj_list.Count > 0 && obj_list.First.Value.name == ADDED_XML_DOC_NODE) {
                convert_meta_to_json(obj_list.First.Value.child_list, sw, fmt, show_name, indent_size, include_xml_declaration, true);
                return;
            }

            var sb = new System.Text.StringBuilder(64);
            int n = 0;

            if (show_name)
                fmt.begin_object(indent_size);

            for (var o_node = obj_list.First; o_node != null; o_node = o_node.Next) {

                var o = o_node.Value;

                switch (o.name) {
                    case null:
                        break;

                    default:
                        // Skipping the declaration before counting keeps it from adding a stray
                        // comma.
                        if (o.name == "?xml" && !include_xml_declaration)
                            break;

                        // n counts the entries written so far; a comma goes before each one after
                        // the first.
                        if (++n > 1)
                            fmt.next(indent_size);
                        fmt.indent(indent_size);

                        if (show_name) {
                            sw.Write('\"');
                            sw.Write(o.name);
                            sw.Write('\"');
                            fmt.colon(indent_size);
                        }

                        // value_list wins over child_list and value, so a merged repeated element
                        // is always written as an array even though its holder kept its old value.
                        if (o.value_list != null) {
                            fmt.begin_array(indent_size);
                            convert_meta_to_json(o.value_list, sw, fmt, false, fmt.add_indent(indent_size), include_xml_declaration, true);
                            fmt.end_array(indent_size);
                        }

                        else if (o.child_list.Count > 0)
                            convert_meta_to_json(o.child_list, sw, fmt, true, fmt.add_indent(indent_size), include_xml_declaration, true);

                        else if (string.IsNullOrEmpty(o.value))
                            sw.Write(o.name.StartsWith("@") ? "\"\"" : "null");

                        else {
                            sw.Write('"');
                            for (int m = o.value.Length, i = 0; i < m; ++i) {
                                char c = o.value[i];
                                switch (c) {
                                    case '\r': sb.Append("\\r"); continue;
                                    case '\n': sb.Append("\\n"); continue;
                                    case '\t': sb.Append("\\t"); continue;
                                    case '"': sb.Append("\\\""); continue;
                                    case '\b': sb.Append("\\b"); continue;
                                    case '\f': sb.Append("\\f"); continue;
                                    case '\\': sb.Append("\\\\"); continue;
                                    case '/': sb.Append("\\/"); continue;
                                }
                                if (c >= 32)
                                    sb.Append(c);
                                else {
                                    sb.Append("\\u");
                                    sb.Append(((int)c).ToString("X4"));
                                }
                            }
                            sw.Write(sb.ToString());
                            sb = new System.Text.StringBuilder(64);
                            sw.Write('"');
                        }
                        break;
                }
            }
            if (show_name)
                fmt.end_object(indent_size);
        }

        /// <summary>
        /// One parsed entry. child_list holds members and attributes, a non-null value_list marks
        /// an array or repeated element, and empty_array marks an array that parsed to nothing.
        /// node is the entry's own list node, linked with AddLast(o.node), so an OBJ sits in at
        /// most one list at a time.
        /// </summary>
        public class OBJ
        {
            public string name, value;
            public LinkedList<OBJ> value_list;
            public LinkedList<OBJ> child_list;
            public bool empty_array;
            public LinkedListNode<OBJ> node;

            internal OBJ()
            {
                node = new LinkedListNode<OBJ>(this);
                child_list = new LinkedList<OBJ>();
            }

            /// <summary>
            /// Stores null for empty or whitespace-only text (space, tab, CR, LF) and keeps any
            /// other text untrimmed. With test_for_json_literal, bare null or undefined also
            /// becomes null. Example: " x " is kept, and "\n " gives null.
            /// </summary>
            internal void set_value(string new_value, bool test_for_json_literal)
            {
                if (test_for_json_literal) {
                    if (new_value == "null" || new_value == "undefined") {
                        value = null;
                        return;
                    }
                }

                for (int n = new_value.Length, i = 0; i < n; ++i) {
                    switch (new_value[i]) {
                        case '\r':
                        case '\n':
                        case '\t':
                        case ' ':
                            continue;
                    }
                    value = new_value;
                    return;
                }

                value = null;
            }

            /// <summary>
            /// Shallow copy that shares value_list and child_list with the original but has a fresh
            /// node, so it can be linked into a different list; empty_array is not copied.
            /// </summary>
            internal OBJ duplicate()
            {
                OBJ o = new OBJ();
                o.name = this.name;
                o.value = this.value;
                o.value_list = this.value_list;
                o.child_list = this.child_list;
                return o;
            }
        }

        /// <summary>
        /// Parses the members of one JSON object, or the items of one array when array_parent_obj
        /// is set, starting just after the opening bracket and returning at a closing one. Text
        /// gathers in sb: ':' turns it into a member name, and ',' or a closing bracket stores it
        /// as a value. Unquoted whitespace is dropped, and is_value records that quotes were seen
        /// so only unquoted null or undefined become null.
        /// </summary>
        private bool convert_json(OBJ array_parent_obj, LinkedList<OBJ> obj_list)
        {
            var sb = new System.Text.StringBuilder();
            bool in_quote = false, is_value = false;
            OBJ o = null;

            while (true) {

				int n = read_json_input_char();
				if (n < 0) {
                    this.set_last_error(UNEXPECTED_END_OF_INPUT_ERROR_MSG);
					return false;
				}

                if (!in_quote) {
                    switch (n) {

                        // Opening a quote also marks the pending text as a quoted value, which
                        // exempts it from the null and undefined check.
                        case '"': 
                            in_quote = is_value = true;
                            continue;

                        // In an array, each non-empty item becomes an OBJ named after the array.
                        // Example: {"a":[1,"x"]} gives a with value_list [a:1, a:x]. An empty item
                        // adds nothing, so [""] parses like [].
                        case ',':
                        case ']':
                        case '}': 
                            if (o != null) {
                                o.set_value(sb.ToString(), !is_value);
                            } else if (array_parent_obj != null) {
                                var s = sb.ToString();
                                if (s.Length > 0) {
                                    o = new OBJ();
                                    o.name = array_parent_obj.name;
                                    o.set_value(s, !is_value);
                                    obj_list.AddLast(o.node);
                                }
                            }
                            // A closing bracket returns to the caller; a comma resets the pending
                            // text and entry for the next member.
                            if (n != ',')
                                return true;
                            sb.Length = 0;
                            is_value = false;
                            o = null;
                            continue;

                        // A second ':' before the next comma means the member already has a name,
                        // so parsing fails.
                        case ':': 
                            if (o != null) {
                                this.set_last_error("Invalid format");
                                return false;
                            }
                            if (o == null)
                                o = new OBJ();
                            obj_list.AddLast(o.node);
                            o.name = sb.ToString();
                            sb.Length = 0;
                            is_value = false;
                            continue;

                        case '\n':
                        case '\r':
                        case '\t':
                        case ' ':
                            continue;

                        // A nested object becomes the current entry, or reuses the named one, and
                        // its members fill child_list. The next ',' or '}' then stores empty text,
                        // which set_value turns into a null value.
                        case '{': 
                            if (o == null) {
                                o = new OBJ();
                                if (array_parent_obj != null)
                                    o.name = array_parent_obj.name;
                                obj_list.AddLast(o.node);
                            }
                            if (!convert_json(null, o.child_list))
                                return false;
                            continue;

                        // Array items are parsed into value_list with o as the parent, so each
                        // item takes o's name.
                        case '[': 
                            o.value_list = new LinkedList<OBJ>();
                            if (!convert_json(o, o.value_list))
                                return false;
                            // Marks an array that produced no items and no members, such as [], so
                            // the XML writer emits one empty element for it.
                            o.empty_array = o.value_list.Count == 0 && o.child_list.Count == 0;
                            continue;
                    }

                    sb.Append((char)n);

                } else {
                    // Inside quotes every character is kept verbatim until the closing quote,
                    // apart from backslash escapes.
                    if (n == '"') {
                        in_quote = false;

                    } else {
                        // Known escapes are decoded. An unknown escape letter is kept as the
                        // letter itself, so \q gives q.
                        if (n == '\\') {
                            if ((n = read_json_input_char()) < 0) {
                                this.set_last_error(UNEXPECTED_END_OF_INPUT_ERROR_MSG);
                                return false;
                            }
                            switch (n) {
                                case '"': n = '"'; break; 
                                case '\\': n = '\\'; break; 
                                case 'r': n = '\r'; break; 
                                case 'n': n = '\n'; break; 
                                case '/': n = '/'; break; 
                                case 'b': n = '\b'; break; 
                                case 'f': n = '\f'; break; 
                                case 't': n = '\t'; break; 
                                case 'u':
                                    var hc = new char[4];
                                    for (int i = 0; i < 4; ++i) {
                                        if ((n = read_json_input_char()) < 0) {
                                            this.set_last_error(UNEXPECTED_END_OF_INPUT_ERROR_MSG);
                                            return false;
                                        }
                                        hc[i] = (char)n;
                                    }
                                    n = Convert.ToChar(int.Parse(new string(hc), System.Globalization.NumberStyles.HexNumber, System.Globalization.NumberFormatInfo.InvariantInfo));
                                    break;
                            }
                        }
                        sb.Append((char)n);
                    }
                }
            }

        }

        /// <summary>
        /// Returns the next character, or a negative value at end of input. Each character read is
        /// counted and stored in the ring for error messages.
        /// </summary>
        private int read_json_input_char()
        {
            int n = sr.Read();
            if (n >= 0) {
                ++char_count;
                // Pre-incrementing keeps index on the newest character and wraps it to 0 at
                // max_length.
                if (++last_chars.index >= last_chars.max_length)
                    last_chars.index = 0;
                if (last_chars.length < last_chars.max_length)
                    ++last_chars.length;
                last_chars.buffer[last_chars.index] = (char)n;
            }
            return n;
        }

        /// <summary>
        /// Keeps only the first message of a conversion and returns whether it was stored. When
        /// JSON characters were read, the offset and up to 160 recent characters are appended.
        /// </summary>
        private bool set_last_error(string error_msg)
        {
            if (this.last_error_str == null) {
                this.last_error_str = error_msg;
                if (char_count > 0)
                    this.last_error_str += string.Format(", at offset {0} around '{1}'", char_count, last_chars.ToString());
                return true;
            } else
                return false;
        }

        /// <summary>
        /// Passes false to the base Dispose so disposing this reader leaves the wrapped stream open
        /// for the caller.
        /// </summary>
        public class NoCloseStreamReader : System.IO.StreamReader
        {
            public NoCloseStreamReader(System.IO.Stream stream, System.Text.Encoding encoding)
                : base(stream, encoding)
            { }

            protected override void Dispose(bool disposeManaged)
            {
                base.Dispose(false);
            }
        }

        /// <summary>
        /// Disposal passes false to the base, leaving the stream open; every caller in this class
        /// flushes explicitly before the using block ends.
        /// </summary>
        public class NoCloseStreamWriter : System.IO.StreamWriter
        {
            public NoCloseStreamWriter(System.IO.Stream stream, System.Text.Encoding encoding)
                : base(stream, encoding)
            { }

            protected override void Dispose(bool disposeManaged)
            {
                base.Dispose(false);
            }
        }
    }
}
