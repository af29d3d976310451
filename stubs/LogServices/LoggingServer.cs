// Stand-in for the product's logging service library (TalriVia.LogServices.LoggingServer, LoggingLoader.dll): named logs, each written as text lines to Logs/<name>.log beside the assembly.
using System;
using System.Collections.Generic;
using System.IO;

namespace SharedUtility
{
	public class TAGLIST
	{
		public object Data;
	}
}

namespace TalriVia.LogServices
{
	public enum LogEventDataType
	{
		None,
		Text,
		Xml
	}

	public class LogInfo
	{
		public string Name;
		public int OpenCount;
	}

	public class LogEvent
	{
		public readonly DateTime time = DateTime.Now;
		public readonly string type, source, class_str, message, category, data_type, data;

		public LogEvent(Enum type, string source, string class_str, string message)
			: this(type, source, class_str, message, null, null, null)
		{
		}

		public LogEvent(Enum type, string source, string class_str, string message, string category)
			: this(type, source, class_str, message, category, null, null)
		{
		}

		public LogEvent(Enum type, string source, string class_str, string message, string category, Enum data_type, string data)
		{
			this.type = type.ToString();
			this.source = source;
			this.class_str = class_str;
			this.message = message;
			this.category = category;
			this.data_type = data_type == null ? null : data_type.ToString();
			this.data = data;
		}
	}

	public static class LoggingServer
	{
		static readonly List<LogInfo> logs = new List<LogInfo>();

		/// <summary>
		/// Opens (or opens once more) the log of that name; the id is its place in the log list.
		/// </summary>
		public static int OpenLog(string name)
		{
			if (String.IsNullOrEmpty(name))
				name = "Activity";
			lock (logs)
			{
				int id = logs.FindIndex(l => String.Compare(l.Name, name, true) == 0);
				if (id < 0)
				{
					logs.Add(new LogInfo { Name = name });
					id = logs.Count - 1;
				}
				logs[id].OpenCount++;
				return id;
			}
		}

		public static void CloseLog(int id)
		{
			lock (logs)
			{
				if (id >= 0 && id < logs.Count && logs[id].OpenCount > 0)
					logs[id].OpenCount--;
			}
		}

		public static SharedUtility.TAGLIST GetLogList()
		{
			SharedUtility.TAGLIST tl = new SharedUtility.TAGLIST();
			lock (logs)
				tl.Data = new Dictionary<string, object> { { "LogInfo", new List<LogInfo>(logs) } };
			return tl;
		}

		public static void WriteToLog(int id, LogEvent log_event)
		{
			lock (logs)
			{
				if (id < 0 || id >= logs.Count || logs[id].OpenCount == 0)
					return;
				string dir = Path.Combine(FB_PATH.fb_utils_dir_name, "Logs");
				Directory.CreateDirectory(dir);
				File.AppendAllText(Path.Combine(dir, logs[id].Name + ".log"),
					String.Join("\t", log_event.time.ToString("yyyy-MM-dd HH:mm:ss.fff"), log_event.type, log_event.source,
						log_event.class_str, log_event.category, log_event.message, log_event.data_type, log_event.data) + Environment.NewLine);
			}
		}
	}
}
