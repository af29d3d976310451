/*
 * Wraps a COM fax control behind methods that each write a TAGLIST XML command, pass it to
 * ProcessXML on the open connection handle CI, and return the parsed reply. SendMessage turns a
 * MESSAGE and its CONTENT_PART array into tags, with one BEGIN_SECTION per file. The XmlDocument
 * commands other than service state, start and stop go through ProcessCmd, which first requires
 * ServiceRunning. ServiceRunning keeps a cached flag whose setter reopens or closes CI.
 * GetQueueCounts() caches its reply in QueueCounts, and the per-queue count methods only read that
 * cache, so it must be called first.
 */
namespace TalriVia
{
	using System;
	using System.IO;
	using System.Text;
	using System.Xml;

	/// <summary>
	/// One file attached to a MESSAGE; SendMessage writes its fields into a single BEGIN_SECTION.
	/// </summary>
	public class CONTENT_PART
	{
		public CONTENT_TYPE ContentType;
		public string ORIGINAL_FILENAME;
		public string CURRENT_FILESPEC;
		public bool NoDefaultHeader;
		public bool NoPageBreakAfter;
		public bool FontSizeCompressed; // If TRUE font size is 80 columns
		/// <summary>
		/// Written unchanged as CUSTOM_PAGE_LENGTH.
		/// </summary>
		public int PageSizeEights;
		public CONTENT_PART()
		{
			// Sent as "-1" unless the caller sets another value.
			PageSizeEights = -1; //Default
		}
	}

	/// <summary>
	/// Send request read by SendMessage; null or empty optional strings leave their tags out of the
	/// command.
	/// </summary>
	public class MESSAGE
	{
		public DateTime Schedule;
		public string APPLICATION_HANDLE;
		public string APPLICATION_DATA;

		public string RECEIVER_NAME;
		public string RECEIVER_ADDRESS;
		public string SENDER_NAME;
		public string PORT_TO_USE; //Best to leave blank
		public bool FAX_COARSE_RESOLUTION;
		public bool ALLOW_DIALING_SAME_NUMBER;
		public string CUSTOM_FAX_HEADER;
		public string SUBADDRESS;
		public string SEND_CSID;      //Station ID
		public string SEND_ANI;      //Necessary to block DOS type attacks
		/// <summary>
		/// Must not be null, because SendMessage reads Length; an empty array produces a message
		/// with no sections.
		/// </summary>
		public CONTENT_PART[] FILE_LIST;
	}


	internal class FaxAPI
	{
		/// <summary>
		/// COM fax control; every command goes through its ProcessXML with the handle CI.
		/// </summary>
		public  CASFaxControl.CCASFaxClass CF;
		/// <summary>
		/// Connection handle returned by CF.Open; 0 means no handle is open, which is what Close
		/// tests.
		/// </summary>
		public int CI;
		private bool _ServiceStateRunning;
		/// <summary>
		/// The setter has side effects: true calls Open, which closes and reopens CI even if
		/// already running; false closes CI.
		/// </summary>
		private bool ServiceStateRunning
		{
			get { return _ServiceStateRunning; }
			set
			{
				_ServiceStateRunning = value;
				if (ServiceStateRunning)
					Open();
				else
					Close();
			}
		}
		public string ServiceName = "CASFax";
		/// <summary>
		/// Reply of the last GetQueueCounts() call; null until then, in which case the per-queue
		/// count methods return 0.
		/// </summary>
		public XmlDocument QueueCounts;

		/// <summary>
		/// Opens a handle at once, but the cached running flag starts false, so the first
		/// service-requiring command queries the service state.
		/// </summary>
		public FaxAPI()
		{
			CF = new CASFaxControl.CCASFaxClass();
			Open();
		}

		#region Fax Service Command Open/Close
		//General access to the Fax service is based on the concept of a sequence of transactions
		//designated by TRAN_IDs. Methods need to call the following functions before and after
		//each atomic transaction. This “Fax Service Command Open/Close” use case is not really
		//important in those situations where Fax API functions are used directly, but ALL VBS/JS
		//scripts MUST always open and close with a call to the following before and after each
		//interaction with the Fax Service:
		private void Open()
		{
			// Closing first keeps a reopen from leaving the previous handle open.
			Close();
			// The returned handle becomes CI for all later ProcessXML calls.
			CI = CF.Open(6, "", 10000);
		}
		private void Close()
		{
			if (CI != 0)
			{
				CF.Close(CI);
				CI = 0;
			}
		}
		/// <summary>
		/// Releases only the connection handle.
		/// </summary>
		public void Dispose()
		{
			Close();
		}
		#endregion

		/// <summary>
		/// Emits the SEND_MESSAGE marker tag, then the address tags, then optional tags, then one
		/// section per content part, and returns the service reply or throws on a non-zero status.
		/// </summary>
		public XmlDocument SendMessage(MESSAGE Msg)
		{
			StringBuilder XML = new StringBuilder();
			// The writer fills the XML builder; it must be closed before ProcessCmd reads the
			// builder.
			XmlTextWriter XMLDoc = new XmlTextWriter(new StringWriter(XML));
			XMLDoc.WriteStartElement("TAGLIST");
			//-------------------------------------------------
			XMLDoc.WriteElementString("SEND_MESSAGE", "");
			//-------------------------------------------------
			XMLDoc.WriteElementString("RECEIVER_ADDRESS", Msg.RECEIVER_ADDRESS);
			XMLDoc.WriteElementString("SENDER_NAME", Msg.SENDER_NAME);
			XMLDoc.WriteElementString("RECEIVER_NAME", Msg.RECEIVER_NAME);
			// The placeholder texts "<Default>" and "<First Available>" below are treated like an
			// empty value, so no tag is sent for them.
			XMLDoc.WriteElementString("APPLICATION_INFO", "This message was submitted by FaxAdmin.exe");
			//-------------------------------------------------
			if (Msg.CUSTOM_FAX_HEADER != null && Msg.CUSTOM_FAX_HEADER != "" && Msg.CUSTOM_FAX_HEADER != "<Default>")
				XMLDoc.WriteElementString("FAX_HEADER", Msg.CUSTOM_FAX_HEADER);
			if (Msg.PORT_TO_USE != null && Msg.PORT_TO_USE != "" && Msg.PORT_TO_USE != "<First Available>")
				XMLDoc.WriteElementString("PORT_TO_USE", Msg.PORT_TO_USE);
			if (Msg.FAX_COARSE_RESOLUTION)
				XMLDoc.WriteElementString("FAX_COARSE_RESOLUTION", "1");
			// Always sent, as "1" or "0", unlike the optional tags around it.
			XMLDoc.WriteElementString("ALLOW_DIALING_SAME_NUMBER", Msg.ALLOW_DIALING_SAME_NUMBER ? "1" : "0");
			if (Msg.SEND_CSID != null && Msg.SEND_CSID != "")
				XMLDoc.WriteElementString("SENDER_CSID", Msg.SEND_CSID);
			if (Msg.SEND_ANI != null && Msg.SEND_ANI != "")
				XMLDoc.WriteElementString("SENDER_ANI", Msg.SEND_ANI);
			if (Msg.SUBADDRESS != null && Msg.SUBADDRESS != "")
				XMLDoc.WriteElementString("SENDER_SUBADDRESS", Msg.SUBADDRESS);
			//-------------------------------------------------
			if ((Msg.FILE_LIST.Length) > 0) //add content parts (usually only one)
			{
				// Each part becomes its own BEGIN_SECTION in array order.
				foreach (CONTENT_PART cp in Msg.FILE_LIST)
				{
					XMLDoc.WriteStartElement("BEGIN_SECTION");
					XMLDoc.WriteElementString("CONTENT_PART", "");
					// The type comes from the extension of ORIGINAL_FILENAME, not from the part's
					// ContentType field; flag bits are then ORed in, so both options set adds
					// 16384 | 32768 = 49152 when those bits are clear.
					int t = (int)GetContentType(cp.ORIGINAL_FILENAME);
					if (cp.NoPageBreakAfter)
						t |= 16384;

					if (cp.NoDefaultHeader)
						t |= 32768;

					XMLDoc.WriteElementString("CONTENT_TYPE", t.ToString());
					XMLDoc.WriteElementString("CURRENT_FILESPEC", cp.CURRENT_FILESPEC);
					// Only the extension is sent, with a "*" prefix, e.g. "report.txt" becomes
					// "*.txt"; a name with no extension gives "*".
					XMLDoc.WriteElementString("ORIGINAL_FILENAME", "*" + System.IO.Path.GetExtension(cp.ORIGINAL_FILENAME));
					XMLDoc.WriteElementString("CUSTOM_PAGE_LENGTH", cp.PageSizeEights.ToString());
					// Compressed text is sent as "1", normal as "0".
					XMLDoc.WriteElementString("TEXT_SIZE", cp.FontSizeCompressed ? "1" : "0");//0=Normal font 1=Compressed font
					// Closes the BEGIN_SECTION so the next part starts a sibling section.
					XMLDoc.WriteEndElement();
				}
			}
			//-------------------------------------------------
			XMLDoc.WriteEndElement();
			// Ends TAGLIST and flushes the writer into XML before it is sent.
			XMLDoc.Close();
			//-------------------------------------------------
			return ProcessCmd(XML);
		}

		/// <summary>
		/// Sends DELETE_MESSAGE for the given handle; a failure status surfaces as an
		/// ApplicationException.
		/// </summary>
		public XmlDocument DeleteMessage(string MESSAGE_HANDLE)
		{
			StringBuilder XML = new StringBuilder();
			XmlTextWriter XMLDoc = new XmlTextWriter(new StringWriter(XML));
			XMLDoc.WriteStartElement("TAGLIST");
			//-------------------------------------------------
			XMLDoc.WriteElementString("DELETE_MESSAGE", "");
			XMLDoc.WriteElementString("MESSAGE_HANDLE", MESSAGE_HANDLE);
			//-------------------------------------------------              
			XMLDoc.WriteEndElement();
			XMLDoc.Close();
			//-------------------------------------------------
			return ProcessCmd(XML);
		}

		/// <summary>
		/// Sends ABORT_MESSAGE_FUNCTION for the given handle; failures throw the same way.
		/// </summary>
		public XmlDocument AbortMessage(string MESSAGE_HANDLE)
		{
			StringBuilder XML = new StringBuilder();
			XmlTextWriter XMLDoc = new XmlTextWriter(new StringWriter(XML));
			//-------------------------------------------------
			XMLDoc.WriteStartElement("TAGLIST");
			XMLDoc.WriteElementString("ABORT_MESSAGE_FUNCTION", "");
			XMLDoc.WriteElementString("MESSAGE_HANDLE", MESSAGE_HANDLE);
			//-------------------------------------------------
			XMLDoc.WriteEndElement();
			XMLDoc.Close();
			//-------------------------------------------------
			return ProcessCmd(XML);
		}

		public XmlDocument GetPortConfig()
		{
			StringBuilder XML = new StringBuilder();
			XmlTextWriter XMLDoc = new XmlTextWriter(new StringWriter(XML));
			XMLDoc.WriteStartElement("TAGLIST");
			//-------------------------------------------------
			XMLDoc.WriteElementString("GET_PORTS_INFO", "");
			//-------------------------------------------------
			XMLDoc.WriteEndElement();
			XMLDoc.Close();
			//-------------------------------------------------
			return ProcessCmd(XML);
		}

		/// <summary>
		/// Besides returning the reply, caches it in QueueCounts for GetQueueCounts(Q_ID) and
		/// GetQueueChangeCounts.
		/// </summary>
		public XmlDocument GetQueueCounts()
		{
			StringBuilder XML = new StringBuilder();
			XmlTextWriter XMLDoc = new XmlTextWriter(new StringWriter(XML));
			XMLDoc.WriteStartElement("TAGLIST");
			//-------------------------------------------------
			XMLDoc.WriteElementString("GET_COUNTS_INFO", "");
			//-------------------------------------------------
			XMLDoc.WriteEndElement();
			XMLDoc.Close();
			//-------------------------------------------------
			QueueCounts = ProcessCmd(XML);
			return QueueCounts;
		}

		public XmlDocument GetQueue(Q_ID DesiredQueue)
		{
			StringBuilder XML = new StringBuilder();
			XmlTextWriter XMLDoc = new XmlTextWriter(new StringWriter(XML));
			XMLDoc.WriteStartElement("TAGLIST");
			//-------------------------------------------------
			XMLDoc.WriteElementString("GET_Q_ENTRIES_INFO", "");
			// The enum member name is sent, e.g. "Q_ID_SENT", not its numeric value.
			XMLDoc.WriteElementString("Q_ID", DesiredQueue.ToString());
			//-------------------------------------------------
			XMLDoc.WriteEndElement();
			XMLDoc.Close();
			//-------------------------------------------------
			return ProcessCmd(XML);
		}

		/// <summary>
		/// Passes both file specs through unchanged with the message handle.
		/// </summary>
		public XmlDocument GetMessageFile(string MessageHandle, string CurrentFilespec, string DestinationFilespec)
		{
			StringBuilder XML = new StringBuilder();
			XmlTextWriter XMLDoc = new XmlTextWriter(new StringWriter(XML));
			XMLDoc.WriteStartElement("TAGLIST");
			//-------------------------------------------------
			XMLDoc.WriteElementString("GET_FILE_FUNCTION", "");
			XMLDoc.WriteElementString("MESSAGE_HANDLE", MessageHandle);
			XMLDoc.WriteElementString("CURRENT_FILESPEC", CurrentFilespec);
			XMLDoc.WriteElementString("DESTINATION_FILESPEC", DestinationFilespec);
			//-------------------------------------------------
			XMLDoc.WriteEndElement();
			XMLDoc.Close();
			//-------------------------------------------------
			return ProcessCmd(XML);
		}

		/// <summary>
		/// Default path for the XmlDocument commands: the service must be running.
		/// </summary>
		private XmlDocument ProcessCmd(StringBuilder XML)
		{
			return ProcessCmd(XML, true);
		}

		/// <summary>
		/// With ServiceRequired true, ServiceRunning may query the service state and reopen CI
		/// before the command is sent.
		/// </summary>
		private XmlDocument ProcessCmd(StringBuilder XML, bool ServiceRequired)
		{
			XmlDocument respDoc = new XmlDocument();
			if (!ServiceRequired || ServiceRunning())
			{
				//This code uses the .NET XmlDocument LoadXml method to load an XMLDocument from the return of calling the
				//object’s ProcessXML function.  ProcessXML returns XML that looks like this if there is no error...
				//<TAGLIST>
				//    <STATUS_NUM></STATUS_NUM>
				//    <STATUS></STATUS>
				//</TAGLIST>
				//... but has other tags in addition depending on the command you pass to ProcessXML.  STATUS_NUM
				//is an error number.  Any number other than 0 is an error.  STATUS is an error message associated with the error number.
				respDoc.LoadXml(CF.ProcessXML(CI, XML.ToString()));
				// Any STATUS_NUM other than "0" is turned into an exception carrying the STATUS
				// text.
				if (respDoc != null && respDoc.DocumentElement != null && respDoc.DocumentElement.SelectSingleNode("STATUS_NUM").InnerText != "0")
				{
					if (respDoc.DocumentElement.SelectSingleNode("STATUS_NUM").InnerText == "4294967295") //If caller was timed out because fax service had been shutdown
					{
						// Clearing the flag closes CI, so the next service-requiring call asks for
						// the service state again.
						ServiceStateRunning = false;
						throw new ApplicationException("Fax service stopped !!!");
					}

					throw new ApplicationException(respDoc.DocumentElement.SelectSingleNode("STATUS").InnerText);
				}
			}
			else
				throw new ApplicationException("Fax service stopped !!!");

			return respDoc;
		}

		/// <summary>
		/// Intended to be used when passing a single tag command that CF.ProcessXML() expects such as WHICH_QUEUE or CONNECTION_INFO
		/// </summary>
		/// <param name="Request">CF.ProcessXML() XML command.</param>
		/// <returns>The CF.ProcessXML() response, or the exception text if the call failed</returns>
		public string ProcessCmd(string Request)
		{
			try
			{
				// No running check and no status parsing: the raw reply, or the exception text,
				// comes back as a string, even if CI is 0 after StopService.
				return CF.ProcessXML(CI, Request);
			}
			catch (Exception ex)
			{
				return ex.ToString();
			}
		}

		/// <summary>
		/// Passes ServiceRequired false so it works while the service is stopped; ServiceRunning
		/// calls this, and requiring the service here would recurse back into ServiceRunning.
		/// </summary>
		public XmlDocument GetServiceState()
		{
			//Returns the Fax Service's current state: 1-Stopped, 2-Starting, 3-Waiting (for Port Manager init to complete), 4-Running, 5-Shutting down
			StringBuilder XML = new StringBuilder();
			XmlTextWriter XMLDoc = new XmlTextWriter(new StringWriter(XML));
			XMLDoc.WriteStartElement("TAGLIST");
			//-------------------------------------------------
			XMLDoc.WriteElementString("GET_SERVICE_STATE", "");
			//-------------------------------------------------
			XMLDoc.WriteEndElement();
			XMLDoc.Close();
			//-------------------------------------------------
			XmlDocument XmlRet = ProcessCmd(XML, false);
			return XmlRet;
		}

		/// <summary>
		/// Returns true only if START_SERVICE gets a zero status and the handle reopens; the cached
		/// running flag is not set here.
		/// </summary>
		public bool StartService()
		{
			StringBuilder XML = new StringBuilder();
			XmlTextWriter XMLDoc = new XmlTextWriter(new StringWriter(XML));
			XMLDoc.WriteStartElement("TAGLIST");
			//-------------------------------------------------
			XMLDoc.WriteElementString("START_SERVICE", "");
			//-------------------------------------------------
			XMLDoc.WriteEndElement();
			XMLDoc.Close();
			//-------------------------------------------------
			try
			{
				ProcessCmd(XML, false);
				// A fresh handle is needed after the service starts.
				Open();
			}
			catch
			{
				// The STOP_SERVICE attempt's own failure is ignored; the method then reports
				// false.
				try //if it failed to start, turn it back off (assume might still be running)
				{
					XML = new StringBuilder();
					XMLDoc = new XmlTextWriter(new StringWriter(XML));
					XMLDoc.WriteStartElement("TAGLIST");
					//-------------------------------------------------
					XMLDoc.WriteElementString("STOP_SERVICE", "");
					//-------------------------------------------------
					XMLDoc.WriteEndElement();
					XMLDoc.Close();
					//-------------------------------------------------
					ProcessCmd(XML, false);
				}
				catch
				{ }
				return false;
			}
			return true;
		}
		/// <summary>
		/// Queries the service only while the cached flag is false; once it is true, the cache is
		/// trusted until ProcessCmd, ServiceStopped or StopService clears it.
		/// </summary>
		public bool ServiceRunning()
		{
			if (!ServiceStateRunning)
			{
				XmlDocument XML = this.GetServiceState();
				//-------------------------------------------------
				if (XML.DocumentElement.SelectSingleNode("SERVICE_STATE_NUM").InnerText == "4") //If service is running
				{
					// Only state 4 counts as running; for other states, such as 2 starting, it
					// returns false and ProcessCmd throws "Fax service stopped !!!".
					ServiceStateRunning = true;
				}
			}
			//-------------------------------------------------
			return ServiceStateRunning;
		}

		/// <summary>
		/// Always queries the service; state 1 returns true and also closes CI through the flag
		/// setter.
		/// </summary>
		public bool ServiceStopped()
		{
			bool ReturnVal = false;
			XmlDocument XML = this.GetServiceState();
			//-------------------------------------------------
			if (XML.DocumentElement.SelectSingleNode("SERVICE_STATE_NUM").InnerText == "1") //If service is shutdown
			{
				ReturnVal = true;
				ServiceStateRunning = false;
			}
			//-------------------------------------------------
			return ReturnVal;
		}

		/// <summary>
		/// If STOP_SERVICE fails, ProcessCmd throws before the flag and handle are touched.
		/// </summary>
		public void StopService()
		{
			StringBuilder XML = new StringBuilder();
			XmlTextWriter XMLDoc = new XmlTextWriter(new StringWriter(XML));
			XMLDoc.WriteStartElement("TAGLIST");
			//-------------------------------------------------
			XMLDoc.WriteElementString("STOP_SERVICE", "");
			//-------------------------------------------------
			XMLDoc.WriteEndElement();
			XMLDoc.Close();
			//-------------------------------------------------
			ProcessCmd(XML, false);
			ServiceStateRunning = false;
			// The setter above has already closed CI, so this call finds CI at 0 and does nothing.
			this.Close();
			//-------------------------------------------------
		}


		/// <summary>
		/// Reads only the cached QueueCounts and makes no service call.
		/// </summary>
		public int GetQueueChangeCounts(Q_ID ActiveQueue)
		{
			int QueueChangecount = 0;
			string stCount = "";
			try
			{
				switch (ActiveQueue)
				{
					case Q_ID.Q_ID_RECEIVED:
						stCount = "RCVD_Q_CHANGE_COUNT"; break;
					case Q_ID.Q_ID_RECEIVING:
						stCount = "RCVING_Q_CHANGE_COUNT"; break;
					case Q_ID.Q_ID_SEND:
						stCount = "PENDING_Q_CHANGE_COUNT"; break;
					case Q_ID.Q_ID_SENDING:
						stCount = "SENDING_Q_CHANGE_COUNT"; break;
					case Q_ID.Q_ID_SENT:
						stCount = "SENT_Q_CHANGE_COUNT"; break;
				}
				// Any failure, such as a null cache, a missing tag or a queue without a mapped
				// tag, is swallowed and the method returns 0.
				QueueChangecount = Convert.ToInt32(QueueCounts.DocumentElement.SelectSingleNode(stCount).InnerText);
			}
			catch
			{
			}
			return QueueChangecount;
		}

		/// <summary>
		/// Same lookup as GetQueueChangeCounts, but reads the *_Q_COUNT tags of the cached reply,
		/// with the same fallback of 0.
		/// </summary>
		public int GetQueueCounts(Q_ID ActiveQueue)
		{
			int QueueCount = 0;
			string stCount = "";
			try
			{
				switch (ActiveQueue)
				{
					case Q_ID.Q_ID_RECEIVED:
						stCount = "RCVD_Q_COUNT"; break;
					case Q_ID.Q_ID_RECEIVING:
						stCount = "RCVING_Q_COUNT"; break;
					case Q_ID.Q_ID_SEND:
						stCount = "PENDING_Q_COUNT"; break;
					case Q_ID.Q_ID_SENDING:
						stCount = "SENDING_Q_COUNT"; break;
					case Q_ID.Q_ID_SENT:
						stCount = "SENT_Q_COUNT"; break;
				}
				QueueCount = Convert.ToInt32(QueueCounts.DocumentElement.SelectSingleNode(stCount).InnerText);
			}
			catch
			{
			}
			return QueueCount;
		}

		/// <summary>
		/// Matching ignores case, so ".tif" gives TIF; ".tiff" or ".pdf" give UNKNOWN, and a null
		/// name throws when ToUpper is called on the null extension.
		/// </summary>
		public CONTENT_TYPE GetContentType(string FileName)
		{
			// Called by SendMessage
			switch (System.IO.Path.GetExtension(FileName).ToUpper())
			{
				case ".TXT":
					return CONTENT_TYPE.ASCII;
				case ".PCX":
					return CONTENT_TYPE.PCX;
				case ".DCX":
					return CONTENT_TYPE.DCX;
				case ".TIF":
					return CONTENT_TYPE.TIF;
				default:
					break;
			}
			return CONTENT_TYPE.UNKNOWN;
		}
	}
}
