namespace TalriVia
{
    using System;
    using System.Diagnostics;

    /// <summary>
    /// HTTP_SVC_EVENT_LOG - provides usefull methods to streamline
    /// event logging.
    /// </summary>
    internal class HTTP_SVC_EVENT_LOG
    {
        private string LogFileName;
        
        /// <summary>
        /// Access to the log API.
        /// </summary>
        public EVENT_LOG_SERVICE_API LogSvcApi;

        /// <summary>
        /// Current log level.
        /// </summary>
        public Utils.LogLevels LogLevel  = Utils.LogLevels.BRIEF;
        /// <summary>
        /// Whether we're logging brief messages.
        /// </summary>
        public bool LogBrief {
             // This depends on Utils.LogLevels values increasing with detail, so each higher level
             // includes the ones below it.
             get   { return LogLevel >= Utils.LogLevels.BRIEF; }
        }
        /// <summary>
        /// Whether we're logging verbose messages.
        /// </summary>
        public bool LogVerbose {
            get   { return LogLevel >= Utils.LogLevels.VERBOSE; }
        }
        /// <summary>
        /// Whether we're logging debug messages.
        /// </summary>
        public bool LogDebug {
            // HTTP_DISPATCH.close also keeps temp files when this is true.
            get   { return LogLevel >= Utils.LogLevels.DEBUG; }
        }

        /// <summary>
        /// HTTP_SVC_EVENT_LOG - constructor.
        /// </summary>
        /// <param name="log_svc_api">EVENT_LOG_SERVICE_API pointer.</param>
        /// <param name="log_file_name">Name of the file to log messages.</param>
        public HTTP_SVC_EVENT_LOG(
                            EVENT_LOG_SERVICE_API log_svc_api,
                            string log_file_name)
        {
            this.LogSvcApi = log_svc_api;
            this.LogFileName = log_file_name;
        }

        /// <summary>
        /// Open - call this method to open the log file.
        /// </summary>
        public void Open()
        {
            this.LogSvcApi.open(LogFileName);
        }

        /// <summary>
        /// Close - call this method to close the log file.
        /// </summary>
        public void Close()
        {
            this.LogSvcApi.close(LogFileName);
        }

        /// <summary>
        /// WriteEvent - log a message.
        /// </summary>
        /// <param name="Message">Message to log.</param>
        /// <param name="Debug">Debug details, or null.</param>
        public void WriteEvent(string Message, string Debug)
        {
            // The log file name is used as the process name as well as the target file.
            WriteEvent(this.LogFileName, Message, Debug);
        }
        /// <summary>
        /// WriteEvent - log a message.
        /// </summary>
        /// <param name="Message">Message to log.</param>
        public void WriteEvent(string Message)
        {
            WriteEvent(this.LogFileName, Message, null);
        }
        /// <summary>
        /// WriteEvent - log a message.
        /// </summary>
        /// <param name="Process">Process name for the message.</param>
        /// <param name="Message">Message to log.</param>
        /// <param name="Debug">Debug details, or null.</param>
        public void WriteEvent(
                        string Process,
                        string Message,
                        string Debug)
        {
            // The lock serialises writes from request threads onto the shared log service.
            lock (this)
                this.LogSvcApi.write_event(this.LogFileName, Process, Message, Debug);
        }
        /// <summary>
        /// Read or write the log level as a string.
        /// </summary>
        public string log_level_str
        {
            get { return LogLevel.ToString(); }
            set
            {
                try
                {
                    // The match ignores case, so "verbose" and "VERBOSE" give the same level.
                    LogLevel = (Utils.LogLevels)Enum.Parse(typeof(Utils.LogLevels), value, true);
                }
                catch (Exception)
                {
                    // Any unknown or null name falls back to BRIEF instead of throwing, so a bad
                    // setting cannot stop logging.
                    LogLevel = Utils.LogLevels.BRIEF;
                }
            }
        }
    }
}
