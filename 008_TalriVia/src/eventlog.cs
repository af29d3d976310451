using System;
using System.IO;
using System.Reflection;
using System.Diagnostics;
using System.Collections.Generic;

namespace TalriVia
{
	/// <summary>
	/// Writes to the Windows Application event log, with one cached handle per source name, all
	/// guarded by lock_obj.
	/// </summary>
	public class EVENTLOG
	{
		private class SysLog : EventLog
		{
			private EVENTLOG.EventType
				LogLevel;

			/// <summary>
			/// Any failure while setting the log or source is swallowed, and the handle is still
			/// cached and used.
			/// </summary>
			public SysLog(string Application, string Source, EventType LogLevel)
			{
				try
				{
					this.Log = Application;
					this.Source = Source;
					this.LogLevel = LogLevel;
				}
				catch{}
			}

			public void WriteEntry(string Message, EventType Type)
			{
				try
				{
					// Error is the highest value, so it gets its own branch and is always written.
					// Other types are written as Information only when they are at or below the
					// level fixed at construction.
					if (Type == EventType.Error)
						base.WriteEntry(Message, EventLogEntryType.Error);
					else if(Type <= LogLevel)
						base.WriteEntry(Message, EventLogEntryType.Information);
				}
				catch{}
			}
		}
		
		public enum EventType : int
		{
			Brief = 0,
			Verbose = 1,
			Debug = 2,
			Error = 3
		}

		static object						lock_obj						= new object();

        static Dictionary<string, SysLog> LogHandles;

        static string DefaultName;

		/// <summary>
		/// writes an entry to the event log to of the level specified
		/// </summary>
		/// <param name="Message">log message</param>
		public static void WriteEntry(string Message)
        {
            WriteEntry(Message, EVENTLOG.EventType.Verbose);
		}

		/// <summary>
		/// writes an entry to the event log to of the level specified
		/// </summary>
		/// <param name="Message">log message</param>
		/// <param name="Level">event type</param>
		public static void WriteEntry(string Message, EVENTLOG.EventType Level)
        {
            if (DefaultName == null)
            {
                // Set once, from the first caller, and reused for every later call.
                DefaultName = Path.GetFileNameWithoutExtension(Assembly.GetCallingAssembly().CodeBase);
            }

            WriteEntry(DefaultName, Message, Level);
        }

        /// <summary>
        /// Read only when a source is first seen, so later changes leave existing handles at their
        /// old level.
        /// </summary>
        public static EVENTLOG.EventType OutputEventType = EVENTLOG.EventType.Verbose;

		public static bool TraceOverride = false;

        /// <summary>
		/// writes an entry to the event log to of the level specified
		/// </summary>
		/// <param name="Message">log message</param>
		/// <param name="Level">event type</param>
        public static void WriteEntry(string Source, string Message, EventType Level)
        {
            // Null messages are dropped without writing anything.
            if (Message != null)
            {
                SysLog Log;

                lock (lock_obj)
                {
                    if (EVENTLOG.TraceOverride)
                        Trace.WriteLine("[" + DateTime.Now.Ticks.ToString() + "] " + Source + ": " + Message);

                    if (LogHandles == null)
                    {
                        LogHandles = new Dictionary<string, SysLog>();
                    }

                    if (!LogHandles.TryGetValue(Source, out Log))
                    {
                        Log = new SysLog("Application", Source, OutputEventType);
                        LogHandles[Source] = Log;
                    }

                    // Each entry is prefixed with the current tick count, for example "[638…]
                    // text".
                    Log.WriteEntry("[" + DateTime.Now.Ticks.ToString() + "] " + Message, Level);
                }
            }
        }
    }
}
