/*
 * An abstract activity log and a subclass that sends events to LogServices.LoggingServer through a
 * numeric log handle. The base class keeps the level in a LOG_LEVEL object and turns short write
 * calls into a few abstract ones. Exception writes build an FB_ERROR, write the event, call Flush
 * and then logged_exception. The server subclass opens a log when it is built, picking the first
 * open log if no name is given. A log built from another log shares that log's handle and level
 * object, and only the log that opened the handle closes it in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace TalriVia
{
	public abstract class IPFS_ACTIVITY_LOG
	{
        public enum LogEventType
        {
            Error,
            Warning,
            Brief,
            Verbose,
            Debug
        };

        public enum LogEventDataType
        {
            None,
            Text,
            Xml,
            Binary,
            Json
        };

        /// <summary>
        /// Holds the level in its own object so a log built from another log can share it by
        /// reference.
        /// </summary>
        class LOG_LEVEL
        {
            public Utils.LogLevels level = Utils.LogLevels.Brief;

            /// <summary>
            /// Parses the name ignoring case, so "debug" and "Debug" give the same level. It
            /// returns true only when the stored level actually changes.
            /// </summary>
            public bool set_new_level(string new_LogLevel_str)
            {
                Utils.LogLevels new_level;
                try
                {
                    new_level = (Utils.LogLevels)Enum.Parse(typeof(Utils.LogLevels), new_LogLevel_str, true);
                }
                catch
                {
                    // Any parse failure, including a null or unknown name, sets Verbose instead of
                    // keeping the current level.
                    new_level = Utils.LogLevels.Verbose;
                }

                bool is_changed = level != new_level;
                this.level = new_level;
                return is_changed;
            }
        }

        /// <summary>
        /// Called by write(Process, e, ...) after the event has been written and Flush has run.
        /// </summary>
        internal abstract void logged_exception(Exception e);

        internal readonly string log_file_name;
        private readonly LOG_LEVEL log_level;
        internal readonly string default_source;
        /// <summary>
        /// When a write gets a null source, this delegate is called if set, and default_source is
        /// used only when it is null.
        /// </summary>
        internal readonly GET_DEFAULT_SOURCE get_default_source;

        internal delegate string GET_DEFAULT_SOURCE();

        internal IPFS_ACTIVITY_LOG(string log_file_name, string log_level_str, 
            string default_source,
            GET_DEFAULT_SOURCE get_default_source)
        {
            this.log_file_name = log_file_name;
            this.log_level = new LOG_LEVEL();
            // Goes through the log_level_str setter, so the parse rules apply, and a null string
            // leaves the level at Verbose rather than Brief.
            this.log_level_str = log_level_str;
            this.default_source = default_source;
            this.get_default_source = get_default_source;
        }

        internal IPFS_ACTIVITY_LOG(IPFS_ACTIVITY_LOG to_this_log,
            string default_source,
            GET_DEFAULT_SOURCE get_default_source)
        {
            log_file_name = to_this_log.log_file_name;
            // Takes the same LOG_LEVEL instance, so a level change through either log is seen by
            // both.
            log_level = to_this_log.log_level;
            this.default_source = default_source;
            this.get_default_source = get_default_source;
        }

        internal abstract void Flush();

        internal void set_log_level(XmlNode ipfs_cfg_node, XmlNode api_cfg_node, string source, string class_str)
        {
            // This call runs before LogLevel is read from ipfs_cfg_node, so the read sees whatever
            // the call leaves there.
            IPFS_CORE.cfg_set_by_api(api_cfg_node, ipfs_cfg_node, "LogLevel");
            XmlNode node = ipfs_cfg_node.SelectSingleNode("LogLevel");
            // The Warning is written only when set_new_level reports a real change, so loading the
            // same level again logs nothing.
            if (node != null && log_level.set_new_level(node.InnerText))
            {
                write(LogEventType.Warning, source, class_str, string.Empty,
                      "Log level changed to '" + log_level.level.ToString() + "'",
                      null, LogEventDataType.None);
            }
            // LogHttp is read only from the API node. The result goes to a member reached through
            // the type name, so it applies to every log, not just this one.
            if (api_cfg_node != null)
            {
                node = api_cfg_node.SelectSingleNode("LogHttp");
                if (node != null)
                    HTTP_TEXT_TAGLIST.log_http_stats = IPFS_CORE.parse_bool_str(node.InnerText, false);
            }
        }

		/// <summary>
		/// These compare against the numeric order of Utils.LogLevels. The server write methods
		/// below do not check them, so callers test them before writing.
		/// </summary>
		public bool is_brief { get { return (int)log_level.level >= (int)Utils.LogLevels.Brief; } }
        public bool is_verbose { get { return (int)log_level.level >= (int)Utils.LogLevels.Verbose; } }
        public bool is_debug { get { return (int)log_level.level >= (int)Utils.LogLevels.Debug; } }
        public string log_level_str 
        { 
            get { return log_level.level.ToString(); } 
            // Unlike set_log_level, the setter drops the change flag and writes no Warning.
            set { log_level.set_new_level(value);}
        }

        public abstract void write(string Process, string Message, string Debug, bool DebugIsXML);

        public abstract void write(LogEventType log_event_type,
                                   string source,
                                   string class_str,
                                   string category,
                                   string message);
        public abstract void write(LogEventType log_event_type,
                                   string source,
                                   string class_str,
                                   string category,
                                   string message,
                                   string debug,
                                   LogEventDataType debug_data_type);
        public abstract void write(LogEventType log_event_type,
                                   string Process,
                                   string Message,
                                   string Debug,
                                   LogEventDataType debug_data_type);
        internal abstract void write(LogEventType log_event_type,
                                        string source,
                                        string class_str,
                                        string category,
                                        string message,
                                        XmlNode xml_cfg,
                                        bool remove_xml_comments);

		/// <summary>
		/// A null Process here and in the overloads below resolves later to the default source.
		/// </summary>
		public void write(string Message)
		{
			write(null, Message, null, false);
		}

		public void write(string Message, string Debug)
		{
			write(null, Message, Debug, false);
		}

		public void write(string Message, string Debug, bool DebugIsXML)
		{
			write(null, Message, Debug, DebugIsXML);
		}

		public void write(string Process, string Message, string Debug)
		{
			write(Process, Message, Debug, false);
		}


		/// <summary>
		/// The exception overloads all end in the four-argument form and return the FB_ERROR it
		/// builds.
		/// </summary>
		public FB_ERROR write(Exception e)
		{
			return write(null, e, null, null);
		}

		public FB_ERROR write(string Process, Exception e)
		{
			return write(Process, e, null, null);
		}

		public FB_ERROR write(Exception e, string extra_str_dbg)
		{
			return write(null, e, extra_str_dbg, null);
		}


       /// <summary>
       /// Reparses the node's OuterXml into a new XmlDocument, so the caller's node is left
       /// unchanged. The returned document's OuterXml is the XML without its comment nodes.
       /// </summary>
       protected XmlNode remove_comments(XmlNode xml_cfg)
        {
            XmlDocument xml_doc = new XmlDocument();
            // Insignificant whitespace is dropped when the copy is loaded.
            xml_doc.PreserveWhitespace = false;
            xml_doc.LoadXml(xml_cfg.OuterXml);
            XmlNodeList node_list = xml_doc.SelectNodes("//comment()");
            foreach (XmlNode node in node_list)
            {
                node.ParentNode.RemoveChild(node);
            }
            return xml_doc;
        }

		public FB_ERROR write(string Process, Exception e, string extra_str_dbg, XmlNode extra_xml_dbg)
		{
			LogEventType event_type = LogEventType.Error;
			// e.ToString() gives the exception type, its message and the stack trace.
			string Debug = e.ToString();
			if (extra_str_dbg != null)
				Debug += "," + IPFS_CORE.NewLine + extra_str_dbg;


			LogEventDataType Debug_data_type;
			if (extra_xml_dbg == null)
				Debug_data_type = LogEventDataType.Text;
			else
			{
				// With extra XML, the debug text becomes a LogXml section that holds an Exception
				// tag and a Debug section. The extra XML goes in raw, and the sections close in
				// reverse order of opening. The event is then marked as Xml instead of Text.
				XML_TEXT_TAGLIST tags = new XML_TEXT_TAGLIST(System.Text.Encoding.Default);
				tags.BeginSection("LogXml");
				tags.AddTag("Exception", Debug);
				tags.BeginSection("Debug");
				tags.AddRaw(extra_xml_dbg.OuterXml);
				tags.EndSection();
				tags.EndSection();
				Debug = tags.GetText();
				Debug_data_type = LogEventDataType.Xml;
			}

			// The message written comes from this FB_ERROR rather than from e.Message.
			FB_ERROR talrivia_error = IPFS_CORE.make_ipfs_exception_fb_err(e);
			FB_EXCEPTION fb_e = e as FB_EXCEPTION;
			// Only an FB_EXCEPTION with this error number is logged as a Warning; every other
			// exception stays an Error.
			if (fb_e != null && fb_e.fb_error.error_number == 30099)
			{
				event_type = LogEventType.Warning;
			}

			write(event_type, Process, talrivia_error.error_message, Debug, Debug_data_type);
			// Flush runs before logged_exception, so the event has been handed on before the hook
			// sees the exception.
			Flush();
			logged_exception(e);
			return talrivia_error;
		}
	}



	internal abstract class IPFS_ACTIVITY_LOG_SERVER : IPFS_ACTIVITY_LOG, IDisposable
	{
		/// <summary>
		/// True when the handle came from another log, which keeps Dispose from closing it.
		/// </summary>
		bool using_another_log = false;
		/// <summary>
		/// A value of -1 means there is no open log, and every write below then does nothing.
		/// </summary>
		protected int log_id = -1;

		public IPFS_ACTIVITY_LOG_SERVER(string override_log_name, string log_level,
            string default_source,
            GET_DEFAULT_SOURCE get_default_source)
            : base(override_log_name, log_level, default_source, get_default_source)
		{
			// If no log is open, the name stays null or empty and is passed to OpenLog as is.
			if (System.String.IsNullOrEmpty(override_log_name))
			{
				// use the first open log...
				foreach (TalriVia.LogServices.LogInfo log_info in get_logs())
				{
					if (log_info.OpenCount > 0)
					{
						override_log_name = log_info.Name;
						break;
					}
				}
			}
			log_id = TalriVia.LogServices.LoggingServer.OpenLog(override_log_name);
		}

        public IPFS_ACTIVITY_LOG_SERVER(IPFS_ACTIVITY_LOG_SERVER to_this_log,
            string default_source,
            GET_DEFAULT_SOURCE get_default_source)
            : base(to_this_log, default_source, get_default_source)
		{
			// Shares the other log's handle. If that log is disposed first, this copy still holds
			// the old handle value.
			this.log_id = to_this_log.log_id;
			this.using_another_log = true;
		}

        public List<TalriVia.LogServices.LogInfo> get_logs()
        {
            SharedUtility.TAGLIST tagLogInfoList = TalriVia.LogServices.LoggingServer.GetLogList();
            // Expects Data to be a dictionary whose "LogInfo" entry is a List of LogInfo; any
            // other shape throws at the cast or the key lookup.
            return (List<TalriVia.LogServices.LogInfo>)((Dictionary<string, object>)tagLogInfoList.Data)["LogInfo"];
        }

		/// <summary>
		/// Nothing is buffered here, because each event goes straight to the server in
		/// write_to_log.
		/// </summary>
		internal override void Flush()
		{
		}

		/// <summary>
		/// Setting log_id to -1 makes a second Dispose do nothing and turns off every later write.
		/// </summary>
		public void Dispose()
		{
			if (log_id != -1)
			{
				if (!using_another_log)
				{
					TalriVia.LogServices.LoggingServer.CloseLog(log_id);
				}
				log_id = -1;
			}
		}

        public override void write(LogEventType type,
                                    string source,
                                    string class_str,
                                    string category,
                                    string message)
		{
			if (log_id != -1)
			{
                LogEventType log_level_event = type;
                // The source is chosen in this order: the explicit source, then the delegate's
                // result, then default_source.
                string s = source == null ? (get_default_source == null ? default_source : get_default_source()) : source;
                LogServices.LogEvent log_event = new LogServices.LogEvent(log_level_event, s, class_str, message, category);
                write_to_log(log_event);
			}
		}

        internal override void write(LogEventType type,
                                        string source,
                                        string class_str,
                                        string category,
                                        string message,
                                        XmlNode xml_cfg,
                                        bool remove_xml_comments)
        {
            if (log_id != -1)
            {
                // xml_cfg must not be null, because its OuterXml is read whether or not comments
                // are removed.
                if (remove_xml_comments)
                {
                    xml_cfg = remove_comments(xml_cfg);
                }
                LogEventType log_level_event = type;
                string s = source == null ? (get_default_source == null ? default_source : get_default_source()) : source;
                // The configuration is always sent as Xml data, whichever path produced it.
                LogServices.LogEvent log_event = new LogServices.LogEvent(log_level_event, s, class_str, message, category, LogServices.LogEventDataType.Xml, xml_cfg.OuterXml);
                write_to_log(log_event);
            }
        }

        public override void write(LogEventType log_event_type,
                                    string source,
                                    string class_str,
                                    string category,
                                    string message,
                                    string debug,
                                    LogEventDataType debug_data_type)
		{
			if (log_id != -1)
			{
                LogEventType log_level_event = log_event_type;
                string s = source == null ? (get_default_source == null ? default_source : get_default_source()) : source;
                LogServices.LogEvent log_event = new LogServices.LogEvent(log_level_event,
                                                                            s,
                                                                            class_str, 
                                                                            message,
                                                                            category,
                                                                            debug_data_type, debug);
                write_to_log(log_event);
			}
		}


        public override void write(LogEventType log_event_type,
                                    string Process,
                                    string Message,
                                    string Debug,
                                    LogEventDataType debug_data_type)
        {
            if (log_id != -1)
            {
                LogEventType log_level_event = log_event_type;
                string p = Process == null ? (get_default_source == null ? default_source : get_default_source()) : Process;
                // This form has no class or category, so both go to the server as null.
                var log_event = new LogServices.LogEvent(log_level_event, p, null, Message, null,
                                                                             debug_data_type, Debug);
                write_to_log(log_event);
            }
        }

        public override void write(string Process, string message, string debug_text, bool debug_is_xml)
        {
            if (log_id != -1)
            {
                if (Process == null)
                    Process = get_default_source != null ? get_default_source() : default_source;
                LogServices.LogEvent log_event;
                // A null or empty debug text gives a Brief event with no data. Otherwise it is a
                // Debug event whose data type follows debug_is_xml.
                if (string.IsNullOrEmpty(debug_text))
                    log_event = new LogServices.LogEvent(LogServices.LogEventType.Brief, Process, null, message);
                else
                    log_event = new LogServices.LogEvent(LogServices.LogEventType.Debug, Process, null, message, null,
                                                         debug_is_xml ? LogServices.LogEventDataType.Xml : LogServices.LogEventDataType.Text,
                                                         debug_text);
                write_to_log(log_event);
			}
		}


		/// <summary>
		/// Every write above ends here. Since it is virtual, a subclass can redirect all events by
		/// overriding this one method.
		/// </summary>
		public virtual void write_to_log(LogServices.LogEvent log_event)
		{
			LogServices.LoggingServer.WriteToLog(log_id, log_event);
		}
	}
}
