using System;
using System.IO;
using System.Xml;
using System.Reflection;

namespace TalriVia
{
	/// <summary>
	/// Local file logger
	/// Users should instantiate IPFS_LOG_PROVIDER and use that as a
	/// go-between.
	/// </summary>
	class ACTIVITY_LOG_LOCAL_FILE : IPFS_ACTIVITY_LOG
	{
		private ACTIVITY_LOG_FILE lf;
		public ACTIVITY_LOG_LOCAL_FILE(String log_file_name, String log_path, String log_level) :
			base(log_file_name, log_level)
		{
			if (log_path==String.Empty)
			{
				// An empty path means a "Logs" folder beside the calling assembly; only
				// String.Empty triggers this, so a null path is passed through as is.
				log_path=Path.Combine(Path.GetDirectoryName(Assembly.GetCallingAssembly().Location),"Logs");
			}
			if (!Directory.Exists(log_path))
			{
				Directory.CreateDirectory(log_path);
			}
			// Rotating file of at most 4*1024*1024 = 4194304 bytes per file, with 4 as the count
			// argument.
			lf = new ACTIVITY_LOG_FILE(log_path, log_file_name, 4*1024*1024, 4);
		}

		public override void Open()
		{
		}

		public override void Close()
		{
			try
			{
				if(this.lf!=null)
				{
					this.lf.close();
					// Clearing the field makes later Close, Flush and write calls no-ops instead
					// of touching a closed file.
					this.lf=null;
				}
			}
			catch{}
		}

		public override void Flush()
		{
			if(this.lf!=null)
			{
				this.lf.flush();
			}
		}

		/// <summary>
		/// Writes an event to a log file.
		/// </summary>
		/// <param name="Process">Location or process name (this will be saved as well as the input callers process name)</param>
		/// <param name="Message">Short one sentence type message</param>
		/// <param name="Debug">Place to log debug information</param>
		/// <param name="DebugIsXML">Debug information is in XML format if true</param>
		public override void write(String Process, String Message, String Debug, Boolean DebugIsXML)
		{
			try
			{
				if(this.lf!=null)
				{
					// Plain-text debug is wrapped as XML so the file writer always receives XML
					// debug text; null debug stays null.
					if (!DebugIsXML && Debug!=null)
					{
						Debug=make_debug_xml(Debug);
					}
					this.lf.write_event(DateTime.Now, Process, Message, (XmlTextReader)null, (Stream)null, Debug);
				}
			}
			catch{}
		}
	}
}
