/*
 * Runs a fax broadcast from a CSV recipient list: the user picks a list and maps its columns, adds
 * shared attachments, and on Send each mapped row becomes one message handed to FaxAPI.
 * SendBroadcast drives the run on the UI thread, reading one record at a time, holding back while
 * the send queue is full or the run is paused, and calling Application.DoEvents so the Pause and
 * Cancel buttons can flip the shared flags it polls. While it runs, ProcessSentMessages drains the
 * sent queue, writes each finished message to an optional XML or CSV report, updates the success
 * and failure counters, and deletes the message unless the user chose to keep sent messages.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;


namespace TalriVia
{
    public partial class SendBroadCast : Form
    {
        /// <summary>
        /// Created in the Load handler; if that construction throws, the error is shown and this
        /// stays null.
        /// </summary>
        private FaxAPI FAXAPI;
        /// <summary>
        /// Rows returned by the field-matching dialog, indexed by record number; only GetField
        /// reads it.
        /// </summary>
        private ArrayList ImportDataSet;
        /// <summary>
        /// Maps a target field name such as "Fax" to a CSV column index, where -1 means the user
        /// chose no match.
        /// </summary>
        private Hashtable ImportMapping;

        /// <summary>
        /// Only one of these two writers is opened for a run, picked by the report file's
        /// extension; both are null outside a run.
        /// </summary>
        private XmlTextWriter reportWriter;
        private StreamWriter streamWriter;
        /// <summary>
        /// Counts of finished messages found in the sent queue, shown on the progress panel by
        /// UpdateCountsDisplay.
        /// </summary>
        private int SentCount;
        private int SuccessCount;
        private int FailedCount;
        /// <summary>
        /// Handles of kept sent messages that have already been written to the report, so a message
        /// left in the queue is reported only once.
        /// </summary>
        private HashSet<string> ReportedMessages = new HashSet<string>();

        /// <summary>
        /// SubmitInProgress is true only while SendBroadcast runs; the other two are set by the
        /// Cancel and Pause handlers during DoEvents and polled by the send loops.
        /// </summary>
        private bool SubmitInProgress;
        private bool AbortRequested;
        private bool PauseBroadcast;

        /// <summary>
        /// Path of the chosen broadcast list, also used as the base folder for relative attachment
        /// paths in SendFax.
        /// </summary>
        private string CSV_filename;
        private CSVReader CSV;

        public SendBroadCast()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Looks up the column mapped to fName and returns that cell from the imported row at
        /// index, or "" when the field is unmapped or mapped to -1.
        /// </summary>
        private string GetField(int index, string fName)
        {
            if (ImportMapping.ContainsKey(fName))
            {
                int n = (int)ImportMapping[fName];
                if (n != -1)
                {
                    return ((string[])ImportDataSet[index])[n];
                }
            }
            return "";
        }

        /// <summary>
        /// Same lookup as GetField but on a row just read from the CSV file; for example with Fax
        /// mapped to column 2 it returns record[2], and with Fax mapped to -1 it returns "".
        /// </summary>
        private string GetCSVField(string[] record, string fName)
        {
            if (ImportMapping.ContainsKey(fName))
            {
                int n = (int)ImportMapping[fName];
                if (n != -1)
                {
                    return record[n];
                }
            }
            return "";
        }

        /// <summary>
        /// Builds one MESSAGE for a recipient, with the row's own attachments first and then every
        /// file in FILE_LIST, and submits it through FAXAPI.
        /// </summary>
        private void SendFax(string To, string From, string Fax, string Attachment, string ANI)
        {
            // need to count how many attachments
            int NumberOfAttachments = 0;
            String[] AttachmentList = null;

            // The Attachment cell can hold several paths separated by ';', for example
            // "a.tif;b.txt" gives two parts.
            if (Attachment != String.Empty)
            {
                AttachmentList = Attachment.Split(';');
                NumberOfAttachments = AttachmentList.Length;
            }

            // The array is sized for the best case; slots for attachments that throw below are
            // trimmed off afterwards.
            NumberOfAttachments = NumberOfAttachments + FILE_LIST.Items.Count;

            // build the attachment list;
            CONTENT_PART[] Content = new CONTENT_PART[NumberOfAttachments];
            int contentIndex = 0;

            // add the ad hoc attachments here
            if (AttachmentList != null)
            {
                // contentIndex only advances after a part is fully built, so an attachment that
                // throws leaves no gap in the array.
                foreach (String attachment in AttachmentList)
                {
                    String thisAttachment = attachment;

                    try
                    {
                        // check and see if need to apply path to files
                        if (!Path.IsPathRooted(thisAttachment))
                        {
                            // Relative paths are resolved against the CSV file's folder, so
                            // "cover.tif" in a list stored in C:\lists becomes C:\lists\cover.tif.
                            thisAttachment = Path.Combine(Path.GetDirectoryName(CSV_filename), thisAttachment);
                        }

                        CONTENT_PART Attachment_Part = new CONTENT_PART();
                        // Quotes around the path are stripped, since the CSV cell may wrap a path
                        // in double or single quotes.
                        Attachment_Part.CURRENT_FILESPEC = thisAttachment.Trim(new char[]{'"','\''});
                        Attachment_Part.ORIGINAL_FILENAME = "*" + Path.GetExtension(thisAttachment.Trim(new char[] { '"', '\'' })).ToUpper();

                        // Text files default to Letter size, the same default AddFileToMessage
                        // uses for files added by hand.
                        if (Attachment_Part.ORIGINAL_FILENAME == "*.TXT")
                        {
                            Attachment_Part.PageSizeEights = 88;
                        }
                        Content[contentIndex++] = Attachment_Part;
                    }
                    catch (System.Exception Ex)
                    {
                        MessageBox.Show(Ex.Message + "\n" + Ex.StackTrace + "\n" + thisAttachment);
                    };

                }
            }
            {
                //get the content from the list if needed.

                foreach (ListViewItem AttachmentItem in FILE_LIST.Items)
                {
                    // The shared attachments are the CONTENT_PART objects stored in each row's Tag
                    // by LoadAttachment.
                    Content[contentIndex++] = (CONTENT_PART) AttachmentItem.Tag; // lazy but works
                }

            }

            // drop the slots of attachments that failed
            Array.Resize(ref Content, contentIndex);

            // now for the message itself
            MESSAGE Message = new MESSAGE();

            Message.Schedule = new DateTime(2006, 12, 31);

            // Fax number and name come from the CSV row; the sender, header, CSID and option
            // checkboxes come from the form and are the same for every recipient.
            Message.RECEIVER_NAME = To;
            Message.RECEIVER_ADDRESS = Fax;
            // An empty or blank ANI cell leaves SEND_ANI unset on the message.
            if (ANI != null && ANI.Trim() != "")
            {
                Message.SEND_ANI = ANI;
            }

            Message.SENDER_NAME = SENDER_NAME.Text;
            Message.FAX_COARSE_RESOLUTION = FAX_COARSE_RESOLUTION.Checked;
            Message.ALLOW_DIALING_SAME_NUMBER = ALLOW_DIALING_SAME_NUMBER.Checked;
            Message.CUSTOM_FAX_HEADER = FAX_HEADER.Text;
            Message.SEND_CSID = SEND_CSID.Text;
            Message.FILE_LIST = Content;

            // now hand it off

            FAXAPI.SendMessage(Message);
        }

        /// <summary>
        /// Passing null makes every WriteCSVField call write the field name itself, giving the
        /// column header row.
        /// </summary>
        private void WriteCSVHeaderLine()
        {
            WriteCSV(null);
        }

        /// <summary>
        /// Writes one report cell for fieldName taken from the queue entry, or the bare name when
        /// qEntry is null; a missing node writes nothing but still gets its separator, so columns
        /// stay aligned.
        /// </summary>
        private void WriteCSVField(XmlNode qEntry, string fieldName, bool addSep)
        {
            if (qEntry == null)
            {
                streamWriter.Write(fieldName);
            }
            else
            {
                XmlNode n = qEntry.SelectSingleNode(fieldName);
                if (n != null)
                {
                    string fieldData = n.InnerText;
                    // A few raw fields are turned into readable text through FaxAdmin before
                    // writing; DIS keeps its raw value followed by ": " and the decoded text.
                    switch (n.Name)
                    {
                        case "START_TIME":
                            fieldData = FaxAdmin.GetMessageTime(fieldData, "F");
                            break;
                        case "IMAGE_TRANSFER_METHOD":
                            fieldData = FaxAdmin.GetImageTransferType(fieldData);
                            break;
                        case "DIS":
                            fieldData = fieldData + ": " + FaxAdmin.GetDis(fieldData);
                            break;
                    }

                    // Double quotes become single quotes, and any value holding a comma is wrapped
                    // in quotes, so "Smith, J" is written as "\"Smith, J\"" and stays one column.
                    if (fieldData.Contains("\""))
                    {
                        fieldData = fieldData.Replace('"','\'');
                    }
                    if (fieldData.Contains(","))
                    {
                        fieldData = "\"" + fieldData + "\"";
                    }
                    streamWriter.Write(fieldData);
                }
            }
            if (addSep)
            {
                streamWriter.Write(",");
            }
        }

        /// <summary>
        /// A message counts as sent only if it has a completion code; code "0" counts as success
        /// and any other code as failure.
        /// </summary>
        private void UpdateCounts(XmlNode qEntry)
        {
            XmlNode m = qEntry.SelectSingleNode("MESSAGE_COMPLETION_CODE");
            if (m != null)
            {
                SentCount++;
                if (m.InnerText == "0")
                {
                    SuccessCount++;
                }
                else
                {
                    FailedCount++;
                }
            }
        }

        /// <summary>
        /// Writes one report line with a fixed column order, and the last field gets no trailing
        /// comma; the header row uses the same order so data lines up under it.
        /// </summary>
        private void WriteCSV(XmlNode qEntry)
        {
            // this is a violation in the way we do things, but this code is 
            // purely temporary until we write a proper CSV reporting object.

            WriteCSVField(qEntry, "START_TIME", true);
            WriteCSVField(qEntry, "MESSAGE_HANDLE", true);
            WriteCSVField(qEntry, "MESSAGE_TYPE", true);
            WriteCSVField(qEntry, "MESSAGE_STATUS", true);
            WriteCSVField(qEntry, "MESSAGE_COMPLETION_CODE", true);
            WriteCSVField(qEntry, "MESSAGE_COMPLETION_CODE_STRING", true);
            WriteCSVField(qEntry, "EXTENDED_ERROR", true);
            WriteCSVField(qEntry, "RECEIVER_ADDRESS", true);
            WriteCSVField(qEntry, "RECEIVER_NAME", true);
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
            WriteCSVField(qEntry, "RTN_COUNT", false);
            streamWriter.WriteLine();
        }

        /// <summary>
        /// Reads the whole sent queue, reports and counts each entry, then deletes it unless
        /// DONT_DELETE_SENT is checked; called about once a second from SendBroadcast.
        /// </summary>
        private void ProcessSentMessages()
        {
            // Kept messages stay in the sent queue and are counted again on every pass, so the
            // counters start from zero each time to show the queue's current totals rather than a
            // running sum.
            if (DONT_DELETE_SENT.Checked)
            {
                // if the don't delete sent checkbox is checked, we are not getting the 
                // sent qs except to pump the message, giving the user data is not
                // useful, as the user will only want the xml report, unless he wants
                // to delete the messages, at which point, why wouldn't he let them delete?
                ResetCounts();
            }

            XmlNodeList messages = FAXAPI.GetQueue(Q_ID.Q_ID_SENT).SelectNodes("/TAGLIST/BEGIN_SECTION");

            foreach (XmlNode m in messages)
            {
                // A kept message stays in the queue; only the first pass that finds it reports it.
                bool reported = DONT_DELETE_SENT.Checked && !ReportedMessages.Add(m.SelectSingleNode("MESSAGE_HANDLE").InnerText);
                // When messages are deleted, each appears in the queue only once, so reported is
                // always false and every entry is written.
                if (reportWriter != null && !reported)
                {
                    reportWriter.WriteRaw(m.OuterXml);
                }
                if (streamWriter != null && !reported)
                {
                    WriteCSV(m);
                }

                UpdateCounts(m);
                string hdl = m.SelectSingleNode("MESSAGE_HANDLE").InnerText;
                // The handle is read before deletion because DeleteMessage works by handle, and
                // deletion is what stops the message being seen on the next pass.
                if (!DONT_DELETE_SENT.Checked)
                {
                    FAXAPI.DeleteMessage(hdl);
                }
            }
        }

        /// <summary>
        /// Opens the list with a fresh CSVReader; SendBroadcast pairs this with CloseBroadcast in a
        /// finally block.
        /// </summary>
        private void OpenBroadcast(string broadcastFile)
        {
            // opens the Broadcast list for read
            CSV = new CSVReader();
            CSV.Open(broadcastFile);
        }

        /// <summary>
        /// Returns null at the end of the list, which ends the send loop.
        /// </summary>
        private string[] GetNextBroadcastRecipient()
        {
            // returns a string array of CSV values for this record
            // the string array is determined by the mapping the user made.
            return CSV.ReadEntry();
        }

        private void CloseBroadcast()
        {
            // close the Broadcast List
            CSV.Close();
        }

        /// <summary>
        /// Runs a whole broadcast on the UI thread: opens the report, submits one message per CSV
        /// row while throttling on queue size, then waits until the send and sending queues are
        /// empty before closing everything.
        /// </summary>
        private void SendBroadcast()
        {

            // the broadcast count, total number of recipients
            int BroadcastCount = Convert.ToInt32(MESSAGE_COUNT.Text); // total recipients in list.

            // The report set is cleared so messages kept from an earlier run can be reported again
            // by this one.
            ResetCounts();
            ReportedMessages.Clear();

            int CurrentRecord = 0;
            try
            {
                // Only a .xml or .csv extension opens a report; any other non-empty name runs the
                // broadcast without one.
                if (REPORT_FILE.Text != "")
                {
                    // reports are not standard fax log records, but break out a few new fields.
                    if (Path.GetExtension(REPORT_FILE.Text).ToLower() == ".xml")
                    {
                        // The XML report is a Report element wrapping the raw sent-queue entries;
                        // its end element is written in the outer finally.
                        reportWriter = new XmlTextWriter(REPORT_FILE.Text, Encoding.UTF8);
                        reportWriter.WriteStartElement("Report");
                    }
                    if (Path.GetExtension(REPORT_FILE.Text).ToLower() == ".csv")
                    {
                        streamWriter = new StreamWriter(REPORT_FILE.Text, false, Encoding.UTF8);
                        // AutoFlush writes each CSV line as soon as it is produced, so the file
                        // reflects progress even if the run stops partway.
                        streamWriter.AutoFlush = true;
                        WriteCSVHeaderLine();
                    }
                }

                // A tick is 100 ns, so adding 10000000 ticks sets the next queue check one second
                // ahead.
                DateTime CheckQTime = new DateTime(DateTime.Now.Ticks + 10000000);
                SubmitInProgress = true;
                OpenBroadcast(CSV_filename);
                // The send queue limit is twice the configured port count, for example 4 ports
                // allow 8 queued messages; if the config cannot be read or parsed, the default of
                // 100 stays.
                int maxQPerPort = 100;
                try
                {
                    maxQPerPort = (int)(Int32.Parse(FAXAPI.GetPortConfig().SelectSingleNode("/TAGLIST/NUMBER_OF_PORTS").InnerText) * 2);
                }
                catch { };
                
                try
                {
                    // AbortRequested is set by the Cancel button during one of the DoEvents calls,
                    // which stops further rows from being read.
                    while (!AbortRequested)
                    {
                        // this is the message queue size loop).
                        while ((FAXAPI.GetQueueCounts(Q_ID.Q_ID_SEND) >= maxQPerPort) || PauseBroadcast)
                        {
                            // While the queue is full or paused, this loop keeps the form
                            // responsive and drains finished messages once a second, which is what
                            // frees room in the send queue.
                            UpdateCountsDisplay();
                            Application.DoEvents();
                            ProcessSentMessages();
                            FAXAPI.GetQueueCounts();

                            Thread.Sleep(1000);
                        }


                        // GET RECORD (one at a time, a size of 5555 would be 5555 get records) 
                        // LOAD IMAGE and SEND (one at a time, the send inside the loop)
                        string[] record = GetNextBroadcastRecipient();
                        // A null record means the list is finished; the stray semicolon after the
                        // block is an empty statement.
                        if (record == null)
                        {
                            break;
                        };

                        string fax_number = GetCSVField(record, "Fax");
                        // Rows with an empty or unmapped Fax field are skipped without sending but
                        // still count toward CurrentRecord.
                        if (fax_number != "")
                        {
                            
                            
                            SendFax(GetCSVField(record, "To"), GetCSVField(record, "From"), fax_number, GetCSVField(record, "Attachment"), GetCSVField(record, "ANI"));
                        } 


                        // PUMP THE MESSAGES (once every second, don't lock up windows for large lists)

                        if (DateTime.Now.Ticks > CheckQTime.Ticks)
                        {
                           
                            // Shows how many rows are left, for example 500 records with 120 read
                            // shows 380; it is only refreshed once a second, not on every row.
                            MESSAGE_COUNT.Text = (BroadcastCount - CurrentRecord).ToString();
                            UpdateCountsDisplay();
                            Application.DoEvents();
                            CheckQTime = new DateTime(DateTime.Now.Ticks + 10000000);
                            ProcessSentMessages();
                            FAXAPI.GetQueueCounts();
                        }


                        CurrentRecord++;
                        
                    }
                    // After the submit loop ends, by end of list or abort, everything already
                    // queued is still waited for.
                    CheckQTime = new DateTime(DateTime.Now.Ticks + 10000000);

                    // WAIT FOR SEND TO EMPTY (for a pending count of 0 outside breaking the loop, 
                    // regardless of abort button pushed or not)

                    FAXAPI.GetQueueCounts();
                    // The loop polls every half second and drains the sent queue about once a
                    // second until both the send and sending queues are empty.
                    do
                    {
                        if (DateTime.Now.Ticks > CheckQTime.Ticks)
                        {

                            ProcessSentMessages();
                            CheckQTime = new DateTime(DateTime.Now.Ticks + 10000000);
                            FAXAPI.GetQueueCounts();
                        }
                        UpdateCountsDisplay();
                        Thread.Sleep(500);
                        Application.DoEvents();
                    } while ((FAXAPI.GetQueueCounts(Q_ID.Q_ID_SEND) > 0) || (FAXAPI.GetQueueCounts(Q_ID.Q_ID_SENDING) > 0));
                    // report the messages that finished since the last pump
                    ProcessSentMessages();
                    UpdateCountsDisplay();
                }
                finally
                {
                    // The list is closed even if a send or queue call throws, before the outer
                    // catch shows the error.
                    CloseBroadcast();
                }
            }
            catch (System.Exception e)
            {
                // Any failure during the run is shown to the user and ends the broadcast instead
                // of propagating out of the click handler.
                MessageBox.Show(e.ToString());
            }
            finally
            {

                // ensure this var is false on exit.
               
                SubmitInProgress = false;
                // The flags are cleared here so a later Send starts unpaused and not aborted.
                AbortRequested = false;
                LABEL_PAUSED.Visible = false;
                PauseBroadcast = false;
                if (reportWriter != null)
                {
                    // The XML report is only well formed after WriteEndElement closes the Report
                    // element.
                    reportWriter.WriteEndElement();
                    reportWriter.Close();
                    reportWriter = null;
                }
                if (streamWriter != null)
                {
                    streamWriter.Close();
                    streamWriter = null;
                }
            }

            // by now, the message count will either be zero or some number if abort was pressed.
            // reset the form to the number of total records in the list.
            MESSAGE_COUNT.Text = BroadcastCount.ToString();
        }


        /// <summary>
        /// Zeroes all three counters; also called from ProcessSentMessages when sent messages are
        /// kept.
        /// </summary>
        private void ResetCounts()
        {
            // any time a broadcast is started, the counters need to be reset, to ensure they 
            // consistently reflect the number of messages in the current broadcast even if
            // the completed broadcast was aborted.  The next broadcast would restart counting at
            // whatever value it was cancelled at unless we do this.
            SuccessCount = FailedCount = SentCount = 0;
        }

        private void UpdateCountsDisplay()
        {
            TOTAL_SENT.Text = SentCount.ToString();
            TOTAL_SUCCESS.Text = SuccessCount.ToString();
            TOTAL_FAILED.Text = FailedCount.ToString();
        }

        /// <summary>
        /// Lets the user pick a CSV list and map its columns through FieldMatchImport; only an
        /// accepted mapping sets CSV_filename and the record count used by Send.
        /// </summary>
        private void SELECT_BROADCAST_LIST_Click(object sender, EventArgs e)
        {
            OPEN_FILE_DIALOG.Title = "Select Broadcast List";
            OPEN_FILE_DIALOG.FileName = "";
            OPEN_FILE_DIALOG.Filter = "CSV|*.csv;*.csv";
            OPEN_FILE_DIALOG.Multiselect = false;
            if (OPEN_FILE_DIALOG.ShowDialog(this) == DialogResult.OK)
            {
                BROADCAST_LIST.Text = OPEN_FILE_DIALOG.FileName;
                
                string file = OPEN_FILE_DIALOG.FileName;
                // The first choice, "<No Match>", lets a column stay unused; the rest are the
                // field names that GetCSVField looks up.
                FieldMatchImport fm = new FieldMatchImport(file, new string [] {"<No Match>", "To", "From", "Fax", "Attachment","ANI"});
                if (fm.ShowDialog() == DialogResult.OK)
                {
                    CSV_filename = OPEN_FILE_DIALOG.FileName;
                    ImportDataSet = fm.DataSet;
                    ImportMapping = fm.DataMapping;
                    int RecordCount = fm.RecordCount;
                    MESSAGE_COUNT.Text = RecordCount.ToString();
                }
                else
                {
                    // here is where we deal with an import error - aborting the import
                    MESSAGE_COUNT.Text = "0";
                    // A cancelled mapping clears the path box and zeroes the count, but
                    // CSV_filename and the mapping keep their last accepted values.
                    BROADCAST_LIST.Text = "";
                }
            }
         }

        private void BUTTON_ADD_FILE_Click(object sender, EventArgs e)
        {
            OPEN_FILE_DIALOG.Title = "Add Fax File";
            OPEN_FILE_DIALOG.FileName = "";
            OPEN_FILE_DIALOG.Filter = "TIF,TXT,PCX or DCX Files|*.tif;*.pcx;*.dcx;*.txt";
            OPEN_FILE_DIALOG.Multiselect = true;
            if (OPEN_FILE_DIALOG.ShowDialog(this) == DialogResult.OK)
            {
                foreach (String filename in OPEN_FILE_DIALOG.FileNames)
                {
                    AddFileToMessage(filename);
                }
            }
        }

        /// <summary>
        /// Wraps a file as a CONTENT_PART, using "*" plus the upper-case extension as its type, and
        /// adds it as a row in FILE_LIST.
        /// </summary>
        private void AddFileToMessage (String AddFile)
        {
            CONTENT_PART Attachment = new CONTENT_PART();
            Attachment.CURRENT_FILESPEC = AddFile;
            Attachment.ORIGINAL_FILENAME  = "*" + Path.GetExtension(AddFile).ToUpper();
            if (Attachment.ORIGINAL_FILENAME == "*.TXT")
            {
                // default text files to letter size.
                Attachment.PageSizeEights = 88;
            }
            FILE_LIST.Items.Add(LoadAttachment(null, Attachment));
        }

        private void BUTTON_ADD_TEXT_Click(object sender, EventArgs e)
        {
            AddText dialog = new AddText();
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                // save the text into a text part, and add it to the attachment list
                string tempFileName = Path.ChangeExtension(Path.GetTempFileName(), ".txt");
                using (StreamWriter sw = new StreamWriter(tempFileName))
                {
                    sw.Write(dialog.TEXT.Text);
                }
                AddFileToMessage(tempFileName);
            }
        }

        /// <summary>
        /// Fills or refreshes a FILE_LIST row from an attachment, creating a three-column row when
        /// LVI is null.
        /// </summary>
        private ListViewItem LoadAttachment(ListViewItem LVI, CONTENT_PART ThisAttachment)
        {
            // add the data from an attachment to a message file list.
            if (LVI == null)
            {
                LVI = new ListViewItem(new string[] { "", "", "" });
            }

            LVI.SubItems[0].Text = ThisAttachment.CURRENT_FILESPEC;

            // 88 shows as Letter, 112 as Legal and -1 as Document; any other value leaves the Size
            // column as it was.
            switch (ThisAttachment.PageSizeEights)
            {
                case -1:
                    LVI.SubItems[1].Text = "Document";
                    break;
                case 88:
                    LVI.SubItems[1].Text = "Letter";
                    break;
                case 112:
                    LVI.SubItems[1].Text = "Legal";
                    break;
            };

            // Flags are appended in a fixed order, so a part with no header and compressed font
            // shows "[No Header][Compressed]".
            LVI.SubItems[2].Text = ThisAttachment.NoDefaultHeader ? "[No Header]" : "";
            LVI.SubItems[2].Text += ThisAttachment.NoPageBreakAfter ? "[No Break]" : "";
            LVI.SubItems[2].Text += ThisAttachment.FontSizeCompressed ? "[Compressed]" : "";

            // Storing the attachment back in Tag keeps a changed attachment in the row whether
            // CONTENT_PART is a class or a struct.
            LVI.Tag = ThisAttachment;
            return LVI;
        }

        private void BUTTON_CANCEL_Click(object sender, EventArgs e)
        {
            // During a run, Cancel only asks the send loop to stop; messages already queued still
            // go out and the dialog stays open.
            if (SubmitInProgress)
            {
                AbortRequested = true;
                LABEL_PAUSED.Text = "Broadcast Aborted. Messages already in send queue will continue.";
                LABEL_PAUSED.Visible = true;
                BUTTON_PAUSE.Enabled = false;
                // Clearing the pause is needed because the throttle loop also waits on
                // PauseBroadcast and would otherwise never reach the abort check.
                if (PauseBroadcast)
                {
                    PauseBroadcast = false;
                }
            }
            else
            {
                this.Close();
            }
        }

        private void BUTTON_SEND_Click(object sender, EventArgs e)
        {

            //if sent count greater than 1000 don't allow keeping sent messages.
            if (Convert.ToInt32(MESSAGE_COUNT.Text) > 1000 && DONT_DELETE_SENT.Checked)
            {
                MessageBox.Show("Sent counts greater than 1000 are not allowed when not deleting sent messages!");
                return;
            }


            ResetCounts();
            PauseBroadcast = false;
            BUTTON_PAUSE.Enabled = true;
            UpdateCountsDisplay();
            // The progress panel sits over the settings controls while the broadcast runs and is
            // sent back once it ends.
            PROGRESS_PANEL.BringToFront();
            Application.DoEvents();
            SendBroadcast();
            // The 3-second pause keeps the final counts on screen before the panel is hidden and
            // the form possibly closes.
            Thread.Sleep(3000);
            PROGRESS_PANEL.SendToBack();
            if (!KEEP_OPEN.Checked)
            {
                this.Close();
            };
        }

        private void SendBroadCast_Load(object sender, EventArgs e)
        {
            try
            {
                FAXAPI = new FaxAPI();
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }

        private void SELECT_REPORT_Click(object sender, EventArgs e)
        {
            SAVE_FILE_DIALOG.Title = "Save Report File";
            SAVE_FILE_DIALOG.CheckFileExists = false;
            SAVE_FILE_DIALOG.FileName = "";
            SAVE_FILE_DIALOG.Filter = "CSV|*.csv|XML|*.xml";
            if (SAVE_FILE_DIALOG.ShowDialog(this) == DialogResult.OK)
            {
                REPORT_FILE.Text = SAVE_FILE_DIALOG.FileName;
            }
        }

        #region CONTEXT_MENU STUFF
        /// <summary>
        /// Removes every selected row, and with it that attachment from later messages.
        /// </summary>
        private void MENUITEM_DELETE_FILE_Click(object sender, EventArgs e)
        {
            foreach (ListViewItem attachment in FILE_LIST.SelectedItems)
            {
                attachment.Remove();
            }
        }

        /// <summary>
        /// The toggle handlers below act only on the focused row: they change the attachment in its
        /// Tag and redraw the row through LoadAttachment.
        /// </summary>
        private void MENUITEM_NO_FAX_HEADER_Click(object sender, EventArgs e)
        {
            if (FILE_LIST.FocusedItem != null)
            {
                CONTENT_PART Attachment = (CONTENT_PART)FILE_LIST.FocusedItem.Tag;
                Attachment.NoDefaultHeader = !Attachment.NoDefaultHeader;
                LoadAttachment(FILE_LIST.FocusedItem, Attachment);
            }
        }

        private void MENUITEM_NO_PAGE_BREAK_Click(object sender, EventArgs e)
        {
            if (FILE_LIST.FocusedItem != null)
            {
                CONTENT_PART Attachment = (CONTENT_PART)FILE_LIST.FocusedItem.Tag;
                Attachment.NoPageBreakAfter = !Attachment.NoPageBreakAfter;
                LoadAttachment(FILE_LIST.FocusedItem, Attachment);
            }
        }

        private void MENUITEM_TEXT_COMPRESSED_Click(object sender, EventArgs e)
        {
            if (FILE_LIST.FocusedItem != null)
            {
                CONTENT_PART Attachment = (CONTENT_PART)FILE_LIST.FocusedItem.Tag;
                Attachment.FontSizeCompressed = !Attachment.FontSizeCompressed;
                LoadAttachment(FILE_LIST.FocusedItem, Attachment);
            }
        }

        private void MENUITEM_PAGE_SIZE_LETTER_Click(object sender, EventArgs e)
        {
            if (FILE_LIST.FocusedItem != null)
            {
                CONTENT_PART Attachment = (CONTENT_PART)FILE_LIST.FocusedItem.Tag;
                Attachment.PageSizeEights = 88;
                LoadAttachment(FILE_LIST.FocusedItem, Attachment);
            }
        }

        private void MENUITEM_PAGE_SIZE_LEGAL_Click(object sender, EventArgs e)
        {
            if (FILE_LIST.FocusedItem != null)
            {
                CONTENT_PART Attachment = (CONTENT_PART)FILE_LIST.FocusedItem.Tag;
                Attachment.PageSizeEights = 112;
                LoadAttachment(FILE_LIST.FocusedItem, Attachment);
            }
        }

        private void MENUITEM_PAGE_SIZE_DOCUMENT_Click(object sender, EventArgs e)
        {
            if (FILE_LIST.FocusedItem != null)
            {
                CONTENT_PART Attachment = (CONTENT_PART)FILE_LIST.FocusedItem.Tag;
                Attachment.PageSizeEights = -1;
                LoadAttachment(FILE_LIST.FocusedItem, Attachment);
            }
        }

        /// <summary>
        /// Before the menu shows, its check marks are set from the focused row's attachment so they
        /// match that row.
        /// </summary>
        private void CONTEXTMENU_FILE_LIST_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (FILE_LIST.FocusedItem != null)
            {
                CONTENT_PART Attachment = (CONTENT_PART)FILE_LIST.FocusedItem.Tag;

                // render options first:
                if (Attachment.ORIGINAL_FILENAME == "*.TXT")
                {
                    MENUITEM_TEXT_COMPRESSED.Enabled = true;
                    if (Attachment.FontSizeCompressed)
                    {
                        this.MENUITEM_TEXT_COMPRESSED.Checked = true;
                    }
                    else
                    {
                        this.MENUITEM_TEXT_COMPRESSED.Checked = false;
                    }
                }
                else
                {
                    MENUITEM_TEXT_COMPRESSED.Enabled = false;
                }

                // page options
                MENUITEM_NO_FAX_HEADER.Checked = Attachment.NoDefaultHeader;
                MENUITEM_NO_PAGE_BREAK.Checked = Attachment.NoPageBreakAfter;

                // page sizes
                MENUITEM_PAGE_SIZE_LEGAL.Checked = false;
                MENUITEM_PAGE_SIZE_LETTER.Checked = false;
                MENUITEM_PAGE_SIZE_DOCUMENT.Checked = false;
                switch (Attachment.PageSizeEights)
                {
                    case 88:
                        MENUITEM_PAGE_SIZE_LETTER.Checked = true;
                        break;
                    case 112:
                        MENUITEM_PAGE_SIZE_LEGAL.Checked = true;
                        break;
                    case -1:
                        MENUITEM_PAGE_SIZE_DOCUMENT.Checked = true;
                        break;
                }

            }
            else
            {
                MENUITEM_TEXT_COMPRESSED.Enabled = false;
            }
        }
        #endregion

        /// <summary>
        /// Toggles the pause that the send loop's throttle waits on; it refuses once an abort is in
        /// progress and does nothing when no broadcast is running.
        /// </summary>
        private void BUTTON_PAUSE_Click(object sender, EventArgs e)
        {
            if (AbortRequested)
            {
                LABEL_PAUSED.Text = "Can not pause, abort in progress. Messages in queue are proccessing.";
                LABEL_PAUSED.Visible = true;
                return;
            }
            if (SubmitInProgress && !PauseBroadcast)
            {
                PauseBroadcast = true;
                LABEL_PAUSED.Text = "Broacast Paused.  Messages already in send queue will continue.";
                LABEL_PAUSED.Visible = true;
            }
            else if (SubmitInProgress && PauseBroadcast)
            {
                PauseBroadcast = false;
                LABEL_PAUSED.Visible = false;
            }
        }
    }
}
