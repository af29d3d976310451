using System;

namespace TalriVia
{
	/// <summary>
	/// An event log provided by an EVENT_LOG_SERVICE_API.
	/// Users should instantiate IPFS_LOG_PROVIDER and use that as a
	/// go-between.
	/// </summary>
	class ACTIVITY_LOG_FROM_LIB:IPFS_ACTIVITY_LOG
	{
		public EVENT_LOG_SERVICE_API log_svc_api;
		private EVENT_LOG_SERVICE_API flush_log_svc_api;
		private String flush_log_name;
		public ACTIVITY_LOG_FROM_LIB(EVENT_LOG_SERVICE_API log_svc_api,
			String log_file_name, String log_level) : base(log_file_name, log_level)
		{
			// A top-level log opens, closes and flushes its own named log through the same
			// service.
			this.log_svc_api=this.flush_log_svc_api=log_svc_api;
			this.flush_log_name=log_file_name;
		}

		/// <summary>
		/// A per-process log owns no service handle, so Open and Close on it would dereference
		/// null; it only writes and flushes through the parent log.
		/// </summary>
		public ACTIVITY_LOG_FROM_LIB(ACTIVITY_LOG_FROM_LIB save_to_this_log, String process_name) :
			base((IPFS_ACTIVITY_LOG)save_to_this_log, process_name)
		{
			this.log_svc_api=null;
			this.flush_log_svc_api=save_to_this_log.log_svc_api;
			// Flushing a process log flushes the parent's shared log name, not the process name.
			this.flush_log_name=save_to_this_log.log_file_or_process_name;
		}

		public override void Open()
		{
			this.log_svc_api.open(log_file_or_process_name);
		}

		public override void Close()
		{
			this.log_svc_api.close(log_file_or_process_name);
		}

		public override void Flush()
		{
			this.flush_log_svc_api.flush(this.flush_log_name);
		}

		/// <summary>
		/// Writes an event to a log file.
		/// </summary>
		/// <param name="Process">Location or process name (this will be saved as well as the input callers process name)</param>
		/// <param name="Message">Short one sentence type message</param>
		/// <param name="Debug">Place to log debug information</param>
		/// <param name="DebugIsXML">Debug information is in XML format if true</param>
		public override void write(String Process,String Message, String Debug, Boolean DebugIsXML)
		{
			if (!DebugIsXML && Debug!=null)
			{
				Debug=make_debug_xml(Debug);
			}
			((ACTIVITY_LOG_FROM_LIB)save_to_this_log).log_svc_api.write_event(save_to_this_log.log_file_or_process_name,Process,Message,Debug);
		}

	}
}
