using System;
using System.IO;
using System.Net.Sockets;
using System.Xml;

namespace TalriVia
{
    // result from FB_HTTP_CONNECTION::get_request_xmlbin() which accepts xml & xmlb formats
    // update for dual format mode: when xmlbin_receive.bin_size == 0, parse in xml_input (not xml_doc),
    //  to access just the xml byte stream
    public class XMLBIN_RECEIVE : XmlDocument
    {
        public int              xml_size = 0;                   // send with response inside header
        public int              bin_size = 0;                   // if format were xml(b),  bin_size always zero
        public bool             set_xml_size_if_xml_only;       // also need to do this with xmlb request w/o bin data

        public byte[]           bin_data = null;                // if we accumulate bin data in memory

        private FB_ACTIVE_READ_TIMEOUT art;                     // data flow timeout mechanism

        /// <summary>
        /// For a plain XML body (bin_size 0), the whole stream is XML and its length is counted as
        /// it is read. For a combined body, exactly xml_size bytes are XML, followed by exactly
        /// bin_size binary bytes. Returns false and fills last_error_str on any failure.
        /// </summary>
        public bool stream_to_doc(Stream stream)
        {
            // if bin data we don't know where xml input ends so xml to internall doc at a time
            try
            {
                if (bin_size == 0)
                {
                    // calc size is more overhead but supports xmlb converted to non-chunked
                    CALC_SIZE_STREAM css = new CALC_SIZE_STREAM(stream);
                    Load(css);
                    xml_size = css.size;
                    return true;
                }

                // The read is limited to xml_size bytes, so the XML parser cannot consume the
                // binary part that follows.
                Load(new FB_HTTP_LIMIT_READ_STREAM(stream, xml_size));

                int num_to_read = bin_size;                     // number we still need
                int read;

                // buffer grows with the data actually received, not with the announced size
                byte[] chunk = new byte[Math.Min(num_to_read, 64 * 1024)];
                using (MemoryStream ms = new MemoryStream())
                {
                    while (true)
                    {
                        read = stream.Read(chunk, 0, Math.Min(chunk.Length, num_to_read));
                        ms.Write(chunk, 0, read);
                        if ((num_to_read -= read) <= 0)
                        {
                            break;
                        }

                        // The inactivity timeout is checked after each partial read; a read that
                        // returns 0 bytes counts toward a timeout rather than ending the loop.
                        if (art.timeout(read))
                        {
                            throw FB_ACTIVE_READ_TIMEOUT.get_read_timeout_exception();
                        }
                    }

                    bin_data = ms.ToArray();
                }

                return true;
            }
            catch (Exception ex)
            {
                last_error_str = ex.ToString();
            }

            return false;
        }

        public string last_error_str = string.Empty;

        /// <summary>
        /// A read-only pass-through stream that counts the bytes the XML loader consumes, and
        /// resets the inactivity timeout whenever data arrives.
        /// </summary>
        internal class CALC_SIZE_STREAM : Stream
        {
            public int size = 0;
            Stream base_stream;
            private FB_ACTIVE_READ_TIMEOUT art;                 // data flow timeout mechanism

            public CALC_SIZE_STREAM(Stream base_stream)
            {
                this.base_stream = base_stream;
            }

            public override bool CanRead   { get { return true; } }
            public override bool CanSeek   { get { return false; } }
            public override bool CanWrite  { get { return false; } }

            public override int Read(byte[] buffer,int offset,int count)
            {
                int read = base_stream.Read(buffer, offset, count);

                if (read > 0)
                {
                    size += read;
                    art.to.timeout_ms = 0;                      // move timeout
                }
                else if (art.timeout(0))
                {
                    throw FB_ACTIVE_READ_TIMEOUT.get_read_timeout_exception();
                }

                return read;
            }

            public override int ReadByte()
            {
                int c = base_stream.ReadByte();
                if (c != -1)
                {
                    size++;
                    art.to.timeout_ms = 0;                      // move timeout on data flow
                }
                else if (art.timeout(0))
                {
                    throw FB_ACTIVE_READ_TIMEOUT.get_read_timeout_exception();
                }

                return c;
            }

            public override long Length
            {
                get { throw new NotSupportedException(); }
            }

            public override long Position
            {
                get { throw new NotSupportedException(); }
                set { throw new NotSupportedException(); }
            }

            public override long Seek(long offset,SeekOrigin origin)
            {
                throw new NotSupportedException();
            }

            /// <summary>
            /// Close does nothing, so disposing this wrapper leaves the underlying request stream
            /// open for later reads.
            /// </summary>
            public override void Close()          { }
            public override void Flush()          { }
            public override void SetLength(long value) { }
            public override void Write(byte[] buffer,int offset,int count) { }
            public override void WriteByte(byte value) { }
        }
    }


    // raw response data, as xml(b) document or as an image
    public class XMLBIN_SEND
    {
        public MemoryStream bin_stream = null;                  // binary output data collected
    }

    public class XMLBIN
    {
        /// <summary>
        /// Parses a header value of the form "v1,&lt;xml_size&gt;,&lt;bin_size&gt;", e.g.
        /// "v1,120,4096" gives xml_size 120 and bin_size 4096. Returns null when the value is
        /// malformed, has fewer than two commas, or contains a negative size.
        /// </summary>
        public static XMLBIN_RECEIVE parse_x_xmlbin(string x_xmlbin)
        {
            try
            {
                int last_comma = x_xmlbin.LastIndexOf(',');                    // v1,sssss,bbbb
                if (last_comma > 0)
                {
                    XMLBIN_RECEIVE xmlbin_receive = new XMLBIN_RECEIVE();

                    xmlbin_receive.bin_size = int.Parse(x_xmlbin.Substring(last_comma + 1));
                    // The search starts just before the last comma, so it finds the comma between
                    // the version and xml_size.
                    int first_comma = x_xmlbin.LastIndexOf(',',last_comma-1);
                    if (first_comma > 0)
                    {
                        xmlbin_receive.xml_size = int.Parse(x_xmlbin.Substring(first_comma+1,last_comma-first_comma-1));
                        if (xmlbin_receive.bin_size < 0 || xmlbin_receive.xml_size < 0)
                        {
                            return null;
                        }
                        return xmlbin_receive;
                    }
                }
            }
            catch {}

            return null;
        }

        public const string x_xmlbin_header = "x-XmlBin";
        public static string make_full_x_xmlbin_header_line(int xml_size,int bin_size)
        {
            return x_xmlbin_header + ": " + make_x_xmlbin_header_value(xml_size,bin_size) + "\r\n";
        }

        public static string make_x_xmlbin_header_value(int xml_size,int bin_size)
        {
            return "v1," + xml_size + "," + bin_size;
        }

        static char[] comma_array = new char[] { ',' };
    }
}
