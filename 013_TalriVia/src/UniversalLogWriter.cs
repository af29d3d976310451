using System;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;

namespace TalriVia.LogServices
{
    public enum LogEventType
    {
        LocalAndLogURI,
        TRACE_INFO,
        TRACE_ERROR,
        Brief,
        Debug
    }

    /// <summary>
    /// Forwards log events to the EventLogService/LogURI as one &lt;Event/&gt; element each: a
    /// file: URI gets the line appended, an http(s): URI gets it POSTed as text/xml.
    /// </summary>
    public class UniversalLogWriter : IDisposable
    {
        readonly Uri log_uri;

        public UniversalLogWriter(string uri, LogEventType mode)
        {
            // the events also go to the local log; this writer only forwards them
            this.log_uri = new Uri(uri);
        }

        public void Write(LogEventType type, string message, string source, string log, string process)
        {
            WriteWithData(type, message, source, log, process, null, false);
        }

        public void WriteWithData(LogEventType type, string message, string source, string log, string process, string data, bool is_xml)
        {
            StringBuilder sb = new StringBuilder(256);
            using (XmlWriter xw = XmlWriter.Create(sb, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                xw.WriteStartElement("Event");
                xw.WriteAttributeString("Time", DateTime.UtcNow.ToString("o"));
                xw.WriteAttributeString("Type", type.ToString());
                xw.WriteAttributeString("Log", log);
                xw.WriteAttributeString("Process", process);
                if (!string.IsNullOrEmpty(source))
                    xw.WriteAttributeString("Source", source);
                xw.WriteElementString("Message", message);
                if (data != null)
                {
                    xw.WriteStartElement("Data");
                    if (is_xml)
                        xw.WriteRaw(data);
                    else
                        xw.WriteString(data);
                    xw.WriteEndElement();
                }
                xw.WriteEndElement();
            }

            lock (this)
            {
                if (log_uri.IsFile)
                {
                    File.AppendAllText(log_uri.LocalPath, sb.ToString() + "\r\n", Encoding.UTF8);
                }
                else
                {
                    using (WebClient wc = new WebClient())
                    {
                        wc.Headers[HttpRequestHeader.ContentType] = "text/xml; charset=utf-8";
                        wc.Encoding = Encoding.UTF8;
                        wc.UploadString(log_uri, "POST", sb.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Events are sent as they are written; nothing is held back.
        /// </summary>
        public void Flush()
        {
        }

        public void Dispose()
        {
        }
    }
}
