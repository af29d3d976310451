/*
 * Exports fax-server queue entries to a log, either as raw XML fragments or as comma-separated
 * rows, and can delete each entry once it has been written. The caller picks the output by
 * constructor: the StreamWriter one also tries to locate the queue folder in the registry, while
 * the XmlTextWriter one only creates the fax API. WriteCSVHeaderLine and WriteCSV share one fixed
 * column list with WriteCSVField, so headers and rows stay in step. A typical sequence is
 * construct, optionally write the header, call ProcessMessages for a queue, then Close.
 */
using System;
using System.Xml;
using System.IO;
using System.Collections;
using System.Windows.Forms;

using Microsoft.Win32;

namespace TalriVia
{
	public class LogQueue
	{
        /// <summary>
        /// Created by either constructor; if FaxAPI's constructor throws, the error is only shown
        /// and this stays null, so a later ProcessMessages call fails.
        /// </summary>
        private FaxAPI FAXAPI;
		private ArrayList ImportDataSet;
		private Hashtable ImportMapping;
        /// <summary>
        /// Each constructor sets only one of these two writers; the other stays null, and
        /// ProcessMessages and Close check both so output goes only to the writer that was
        /// supplied.
        /// </summary>
        private XmlTextWriter reportWriter;
        private StreamWriter streamWriter;

        private Int32 SentCount;
        private Int32 SuccessCount;
        private Int32 FailedCount;
        private String CSV_filename;
        private CSVReader CSV;
        /// <summary>
        /// Set only by the StreamWriter constructor, and only when a registry key was found;
        /// otherwise it stays null.
        /// </summary>
        DirectoryInfo QueueDir;

        /// <summary>
        /// Passing null puts WriteCSVField in header mode, so this writes the same columns as the
        /// data rows, but as names; call it before ProcessMessages to head the file.
        /// </summary>
        public void WriteCSVHeaderLine()
        {
            WriteCSV(null);
        }

        public LogQueue(StreamWriter stream_writer)
        {
            streamWriter = stream_writer;

            try
            {
                FAXAPI = new FaxAPI();

                #region QueuePathDetection

                // Get Queues folder location
                RegistryKey LM = Registry.LocalMachine;
                // Two subkeys are tried in turn; a throwing OpenSubKey is swallowed so the second
                // one is still attempted.
                RegistryKey software = LM.OpenSubKey("Software");
                RegistryKey talrivia = null;

                try
                {
                    talrivia = software.OpenSubKey("TalriViaSDK");
                }
                catch { }		
	
                if (talrivia == null)
                {
                    try
                    {
                        talrivia = software.OpenSubKey("TalriViaPortServerClient");
                    }
                    catch { }
                }


                if (talrivia != null)
                {
                    // Path.Combine joins the two values, e.g. C:\Base and Queues give
                    // C:\Base\Queues; if the queues value is itself rooted, that value alone is
                    // used.
                    String baseDir = talrivia.GetValue("CASFaxServerInstallDst").ToString();
                    String queuesDir = talrivia.OpenSubKey("ICanFax").GetValue("queues_path").ToString();
                    QueueDir = new DirectoryInfo(Path.Combine(baseDir,queuesDir));
                    // Returning here skips the warning below, which is shown only when neither
                    // subkey could be opened.
                    return;
                }

                MessageBox.Show("Could not find base registry. Saving WAVs will be disabled.");

                #endregion
            }
            catch (Exception e)
            {
                // This also catches a missing registry value, whose null GetValue result makes
                // ToString throw; the object is still constructed.
                MessageBox.Show(e.ToString());
            }

        }

		public LogQueue(XmlTextWriter xml_reportWriter)
		{
            reportWriter = xml_reportWriter;

			try
			{
                FAXAPI = new FaxAPI();
			}
			catch (Exception e)
			{
				MessageBox.Show(e.ToString());
			}

		}

        private void WriteCSVField(XmlNode qEntry, string fieldName, bool addSep)
        {
            // A null entry means header mode: the field name itself is written as the column
            // title.
            if (qEntry == null)
            {
                streamWriter.Write(fieldName);
            }
            else
            {
                XmlNode m_node = qEntry.SelectSingleNode(fieldName);

                // A missing tag writes nothing, but the separator below is still written, so later
                // columns keep their positions.
                if (m_node != null)
                {
                    string tagval = m_node.InnerText;
                    switch (m_node.Name)
                    {
                        case "START_TIME":
                            streamWriter.Write("\"" + FaxAdmin.GetMessageTime(tagval,"F") + "\"");
                            break;
                        case "IMAGE_TRANSFER_METHOD":
                            streamWriter.Write(FaxAdmin.GetImageTransferType(tagval));
                            break;
                        case "DIS":
                            streamWriter.Write(tagval+": "+FaxAdmin.GetDis(tagval));
                            break;
                        default:
                            // Quotes become apostrophes before comma wrapping, e.g. a"b,c becomes
                            // a'b,c and is then written as "a'b,c".
                            if (tagval.Contains("\""))
                            {
                                tagval = tagval.Replace('\"', '\'');
                            }
                            if (tagval.Contains(","))
                            {
                                tagval = "\"" + tagval + "\"";
                            }
                            streamWriter.Write(tagval);
                            break;
                    }
                }
            }
            if(addSep)
                streamWriter.Write(",");
        }

        private void WriteCSV(XmlNode qEntry)
        {
            WriteCSVField(qEntry, "START_TIME", true);
            WriteCSVField(qEntry, "MESSAGE_HANDLE", true);
            WriteCSVField(qEntry, "MESSAGE_TYPE", true);
            WriteCSVField(qEntry, "MESSAGE_STATUS", true);
            WriteCSVField(qEntry, "MESSAGE_COMPLETION_CODE", true);
            WriteCSVField(qEntry, "MESSAGE_COMPLETION_CODE_STRING", true);
            WriteCSVField(qEntry, "EXTENDED_ERROR", true);
            WriteCSVField(qEntry, "RECEIVER_ADDRESS", true);
            WriteCSVField(qEntry, "RECEIVER_NAME", true);
            WriteCSVField(qEntry, "RECEIVER_INFO", true);
            WriteCSVField(qEntry, "RECEIVER_CSID", true);
            WriteCSVField(qEntry, "RECEIVED_SUBADDRESS", true);
            WriteCSVField(qEntry, "IMAGE_TRANSFER_METHOD", true);
            WriteCSVField(qEntry, "DIAL_PREFIX_USED", true);
            WriteCSVField(qEntry, "CONNECTION_BPS", true);
            WriteCSVField(qEntry, "CONNECTION_SECONDS", true);
            WriteCSVField(qEntry, "PAGES_TRANSFERRED", true);
            WriteCSVField(qEntry, "PAGE_COUNT", true);
            WriteCSVField(qEntry, "NUMBER_OF_ERRORS", true);
            WriteCSVField(qEntry, "FAX_COARSE_RESOLUTION", true);
            WriteCSVField(qEntry, "RETRIES", true);
            WriteCSVField(qEntry, "PORT_USED", true);
            WriteCSVField(qEntry, "SENDER_NAME", true);
            WriteCSVField(qEntry, "SENDER_CSID", true);
            WriteCSVField(qEntry, "SENDER_ANI", true);
            WriteCSVField(qEntry, "ATTACHMENT_COUNT", true);            
            WriteCSVField(qEntry, "DIAL_SECONDS", true);
            WriteCSVField(qEntry, "V21_FRAME_ERROR_COUNT", true);
            WriteCSVField(qEntry, "ECM_FRAME_ERROR_COUNT", true);
            WriteCSVField(qEntry, "RTP_COUNT", true);
            WriteCSVField(qEntry, "RTN_COUNT", true);
            // The last column passes false, so a row has 32 fields and no trailing comma before
            // the line break.
            WriteCSVField(qEntry, "SIP_CALL_ID", false);

            streamWriter.WriteLine();
        }

		public void ProcessMessages(string q_id, bool delete)
		{
            XmlNodeList qEntries = null;

            // Matching is case-insensitive, so q_id_sent also selects the sent queue; any other
            // name throws before anything is written.
            if (q_id.ToUpper()=="Q_ID_SENT")
                qEntries = FAXAPI.GetQueue(Q_ID.Q_ID_SENT).SelectNodes("/TAGLIST/BEGIN_SECTION");
            else if (q_id.ToUpper()=="Q_ID_RECEIVED")
                qEntries = FAXAPI.GetQueue(Q_ID.Q_ID_RECEIVED).SelectNodes("/TAGLIST/BEGIN_SECTION");
            else
                throw new Exception("That queue can not be logged at this time.");


			foreach (XmlNode m_node in qEntries)
			{
                if (reportWriter != null)
                    reportWriter.WriteRaw(m_node.OuterXml);

                if (streamWriter != null)
                {
                    WriteCSV(m_node);
                    // This cast requires the StreamWriter to wrap a FileStream; any other base
                    // stream throws here.
                    CSV_filename = ((FileStream)streamWriter.BaseStream).Name;
                }

                // Every entry must carry a MESSAGE_HANDLE child, since its text is read without a
                // null check.
                string m_handle = m_node.SelectSingleNode("MESSAGE_HANDLE").InnerText;

                // Deletion comes after the entry has been written to the log, so each removed
                // message is logged first.
                if (delete)
                {
                    FAXAPI.DeleteMessage(m_handle);
                }
			}
		}

		public void Close()
		{

            if (reportWriter != null)
            {
                // Ends an element the caller must already have opened on the writer; this class
                // never writes a start element itself.
                reportWriter.WriteEndElement();
                reportWriter.Close();
            }

            if (streamWriter != null)
            {
                streamWriter.Close();
            }


		}

	}
}
