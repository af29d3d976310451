using System.Xml;

namespace TalriVia
{

	/// <summary>
	/// Class IPFS_LOG_PROVIDER
	/// This class is the go-between. When instantiated it creates a log for
	/// the process that writes to the shared activity log opened from the
	/// configuration node.
	/// </summary>
	public class IPFS_LOG_PROVIDER
	{
		public IPFS_ACTIVITY_LOG log;
		//log system instance
		internal static ACTIVITY_LOG_FROM_LIB static_log=null;
		internal static EVENT_LOG_SERVICE_API log_svc_api;

		public IPFS_LOG_PROVIDER(string process_name)
		{
			// Before open has run there is no shared log, so the provider keeps a null log and
			// writes nothing.
			if (static_log!=null)
			{
				this.log=new ACTIVITY_LOG_FROM_LIB(static_log,process_name);
				this.log.write("Started");
			}
		}
		public void log_shutdown()
		{
			if (static_log!=null && this.log!=null)
			{
				this.log.write("Stopped");
				this.log=null;
			}
		}

		public static FB_ERROR open(XmlNode ipfs_cfg_node)
		{

			//log http messages
			HTTP_TEXT_TAGLIST.log_http_stats=IPFS_CORE.xml_node_bool(ipfs_cfg_node,"LogHttp",false);

			//activity log
			static_log=new ACTIVITY_LOG_FROM_LIB
				( log_svc_api,
				IPFS_CORE.xml_node_str(ipfs_cfg_node,"LogName","IPFS"),
				IPFS_CORE.xml_node_str(ipfs_cfg_node,"LogLevel",Utils.LogLevels.LogLow.ToString()));

			static_log.Open();
		
			//done
			static_log.write("Loaded (LogLevel="+ static_log.log_level_str + ")");

			return null;
		}


		/// <summary>
		/// Closes the IPFS_LOG_PROVIDER
		/// </summary>
		public static void close()
		{
			if (static_log!=null)
			{
				static_log.write("Unloaded");
				static_log.Close();
				// Providers created after this get no log until open is called again.
				static_log=null;
			}
		}
	}
}
