/*
 * Provides shared support code: parsing a log level from text, an abstract base for log writers, a
 * fixed character scrambler for password strings, and an abstract database helper.
 * Logs.GetLogLevel turns configuration text into a level, which a LoggingClient subclass can store
 * in CurrentLogLevel. DATABASE_UTIL declares the operations every database back end must supply
 * and implements a few engine-neutral helpers on top of them. Failures in those helpers are
 * reported through last_error_str and last_error_type instead of exceptions, so callers check a
 * false result and then read those fields.
 */
using System;
using System.Drawing;
using System.Data;
using System.Xml;
using System.IO;
using System.Text;

namespace TalriVia
{
	public class Logs
	{
		public enum LogLevels
		{
			NONE    = 0,
			BRIEF   = 1,
			VERBOSE = 2,
			DEBUG   = 3
		}

		/// <summary>
		/// Matching ignores case, so "debug" and "Debug" both give DEBUG. Any unrecognised text,
		/// including an empty string, falls to NONE. A null argument throws when ToUpper is called.
		/// </summary>
		public static LogLevels GetLogLevel(string LogLevelString)
		{
			switch(LogLevelString.ToUpper())
			{
				case "DEBUG":
					return LogLevels.DEBUG;
				case "VERBOSE":
					return LogLevels.VERBOSE;
				case "BRIEF":
					return LogLevels.BRIEF;
				default:
					return LogLevels.NONE;
			}
		}
	}

	/// <summary>
	/// Subclasses override the WriteEvent overloads, whose base bodies do nothing. The constructor
	/// chosen sets DoingRemoteLogging: the one-argument form clears it and the two-argument form
	/// sets it and keeps the server URL.
	/// </summary>
	public abstract class LoggingClient
	{
		/// <summary>
		/// New clients start at BRIEF until a caller assigns a level, for example one from
		/// Logs.GetLogLevel.
		/// </summary>
		public Logs.LogLevels CurrentLogLevel = Logs.LogLevels.BRIEF;
		protected bool DoingRemoteLogging;
		string RemoteServerUrl;
		protected string LogName;

		public LoggingClient(string LogName)
		{
			DoingRemoteLogging = false;
			this.LogName = LogName;
		}

		public LoggingClient(string ServerUrl, string LogName)
		{
			DoingRemoteLogging = true;
			RemoteServerUrl = ServerUrl;
			this.LogName = LogName;
		}

		public virtual void WriteEvent(Logs.LogLevels EventLevel, string Process, string Message, string Debug)
		{
		}

		public virtual void WriteEvent(string Process, string Message, string Debug)
		{
		}

		public virtual void WriteEvent(string Process, string Message, Stream Debug)
		{
		}
	}


public class NetSatisFAXtion
{
	/// <summary>
	/// Maps a password to a 31-character string. An empty input is returned unchanged.
	/// </summary>
	public static string PasswordScramble (string str)
	{
		if (str != "")
		{
			string out_str = "";
			byte out_b;
			byte b = 0x77;

			// Truncating to 30 and padding to 31 means at least one NUL pad character is always
			// present. A 4-character input gets 27 NULs.
			if (str.Length > 30) { str = str.Substring (0, 30); }
			for (int j=str.Length; j<31; ++j) { str += "\x0000"; }

			// Only the first 31 bytes are read below, so a non-ASCII character that encodes to
			// several UTF-8 bytes uses up more than one of the 31 positions.
			byte[] arr = System.Text.Encoding.UTF8.GetBytes (str);

			for (int j=0; j<31; ++j)
			{
				// The key byte starts at 0x77 and drops by 17 per position, wrapping as a byte:
				// 0x77, 0x66, 0x55, and so on. A NUL pad in the second position becomes 0x66,
				// which is 'f'.
				out_b = (byte)(arr[j] ^ b);
				if (((out_b) > 0x7E) || ((out_b) < ' '))
				{
					// Values outside printable ASCII are folded into 32..125. For example, 0x90
					// (144) gives 144 % 94 = 50, plus 32 gives 82, which is 'R'.
					out_b = (byte)((out_b % 94) + ' ');
				}

				// Quote, slash, backslash, brace and bar characters are moved down by 3 so none of
				// them appear in the output. For example, '/' (47) becomes ',' (44).
				if ((out_b == '/') ||
					(out_b == '\"') ||
					(out_b == '\'') ||
					(out_b == '\\') ||
					(out_b == '{') ||
					(out_b == '}') ||
					(out_b == '|'))
				{
					out_b -= 3;
				}
				if ((out_b <= 0x1F) && (out_b != 0x0D) && (out_b != 0x0A) && (out_b != 0x09))
				{
					out_b = (byte)(out_b + 0x2400);
				}
				out_str += Convert.ToChar (out_b);
				b -= 17;
			}
			return out_str;
		}
		return (str);
	}
}

public abstract class DATABASE_UTIL
{
	public enum DATABASE_TYPE { MSSQL = 0, OLEDB = 1, SQLCE = 2, ODBC = 3, MYSQL = 4, SQLCE4 = 5 }

	public string last_error_str;
	public ERROR_TYPE last_error_type = ERROR_TYPE.Fatal;
	public string last_cmd_text;
	public int command_timeout_seconds = DEFAULT_COMMAND_TIMEOUT_SECONDS;
	public const int DEFAULT_COMMAND_TIMEOUT_SECONDS = -1; 
	public const int DEFAULT_MAX_QUERY_RESULT_ROWS = 1000;

	public DATABASE_TYPE db_type;
	public bool include_milliseconds;
	public bool datetime_is_local = false;
	public bool datetime_is_native = false;

	public const string prop_Name = "Name";
	public const string prop_Type = "Type";
	public const string prop_Remarks = "Remarks";
	public const string prop_Size = "Size";
	public const string prop_Default = "Default";

	public enum ERROR_TYPE
	{
		Success,
		Fatal,
		Failover,
		Retry
	}
	public delegate ERROR_TYPE GET_ERROR_TYPE_CALLBACK (int error_number);

	public int open_connection_count;
	public int rows_affected;

	public abstract string init_server (string server_name);
	public abstract string init_server (string server_name, string user_name, string user_password);
	public abstract string init_server (string server_name, string user_name, string user_password, int connect_timeout_seconds);
	public abstract bool connect_to_server (string server_name, string database_name);
	public abstract bool connect_to_server (string server_name, string user_name, string user_password, string database_name);
	public abstract bool connect_to_server (string server_name, string user_name, string user_password, string database_name, int connect_timeout_seconds);
	public abstract bool open_connection (string database_name);
	public abstract bool open_connection_with_retries (string database_name, int retry_count);
	public abstract bool close_connection ();

	public abstract SMALL_PROPS[] get_databases ();
	public abstract SMALL_PROPS[] get_tables ();

	public abstract bool find_database (string database_name);
	public abstract bool create_database (string database_name, string database_file_name, int initial_size_mb);
	public abstract bool delete_database (string database_name);
	public abstract bool change_database (string database_name);
	public abstract bool create_table (string table_name, string[] columns);
	public abstract bool create_table (string table_name, string[] columns, string suffix);
	public abstract bool delete_table (string table_name);

	/// <summary>
	/// Returns true only when the table has the same number of columns as cols_in_init_form and
	/// each column's first word matches by position. Only names are compared, so "id int" and "id
	/// bigint" count as equal.
	/// </summary>
	public bool compare_columns_on_open_connection (string table_name, string[] cols_in_init_form)
	{
		try
		{
			SMALL_PROPS[] cols_on_disk = get_columns (table_name);
			// If get_columns returns null, the method returns false without changing
			// last_error_str.
			if (cols_on_disk != null)
			{
				if (cols_on_disk.Length == cols_in_init_form.Length)
				{
					int j = cols_on_disk.Length;
					char[] delim = {' '};
					// Walks from the last column down. A mismatch breaks with j still at or above
					// 0, and a full match leaves j at -1.
					while (--j >= 0)
					{
						SMALL_PROPS sp = cols_on_disk[j];

						if (sp.get_str (prop_Name).Split (delim)[0] != cols_in_init_form[j].Split (delim)[0])
						{
							break;
						}
					}

					if (j < 0)
					{
						return (true);
					}
				}
				// This point is reached on a count mismatch or on any name mismatch.
				this.last_error_str = "Columns for table '" + table_name + "' have changed";
				last_error_type = ERROR_TYPE.Fatal;
			}
		}
		catch (Exception x)
		{
			this.last_error_str = x.Message;
			last_error_type = ERROR_TYPE.Fatal;
		}
		return (false);
	}

	public abstract SMALL_PROPS[] get_columns (string table_name);
	public abstract bool add_column (string table_name, string column);
	public abstract bool modify_column (string table_name, string column);
	public abstract bool delete_column (string table_name, string column);
	public abstract bool add_unique_to_column (string table_name, string column);

	public abstract bool add_record (string table_name, string[] columns, string[] values, out object identity);
	public abstract int add_record (string table_name, string[] columns, string[] values);
	public abstract bool add_record_no_identity_column (string table_name, string[] columns, string[] values);
	public abstract object[] add_record_many (DATABASE_ADD_MANY add_many);
	public abstract bool add_record_many_no_identity_column (DATABASE_ADD_MANY add_many);
	public abstract bool modify_record (string table_name, string where_str, string[] columns, string[] values);
	public abstract bool modify_record_many (DATABASE_MODIFY_MANY modify_many);
	public abstract object[] query (string table_name, int count, string[] columns, string where, string[] order_by);
	public abstract object[] query (string table_name, int count, string[] columns, string with, string where, string[] order_by);
	public abstract object[] query (string query_str);
	public abstract object[] query_distinct (string table_name, int count, string[] columns, string where, string[] order_by);
	public abstract object[] query_distinct (string table_name, int count, string[] columns, string with, string where, string[] order_by);
	public abstract int get_record_count (string table_name);
	public abstract int get_record_count (string table_name, string where_str);
	public abstract bool delete_record (string table_name, string where_str);
	public abstract bool delete_record (string table_name, int count, string where_str);
	public abstract bool delete_ordered_records (string table_name, string column, int count, string where_str);
	/// <summary>
	/// Builds T-SQL text. For example, count 5, table "t" and where "a=1" give "DELETE TOP(5) FROM
	/// t WHERE a=1". A count of 0 or less leaves out TOP, and a null where_str leaves out WHERE, so
	/// every row would be deleted. The table name and where text are inserted as given.
	/// </summary>
	protected string build_tsql_delete (string table_name, int count, string where_str)
	{
		StringBuilder delete_str = new StringBuilder ("DELETE");
		if (count > 0)
		{
			delete_str.Append (" TOP(");
			delete_str.Append (count);
			delete_str.Append (")");
		}
		delete_str.Append (" FROM ");
		delete_str.Append (table_name);
		if (where_str != null)
		{
			delete_str.Append (" WHERE ");
			delete_str.Append (where_str);
		}
		return delete_str.ToString ();
	}
	public abstract bool delete_record_many (DATABASE_DELETE_MANY delete_many);
	public abstract bool save_file_to_column (string table_name, string where_str, string column_name, string file_name);
	public abstract bool save_base64_string_to_column (string table_name, string where_str, string column_name, StringReader sr);
	public abstract bool save_base64_string_to_column (string table_name, string where_str, string column_name, XmlTextReader tr);
	public abstract bool read_file_from_column (string table_name, string where_str, string column_name, string file_name);
	public abstract bool read_base64_string_from_column (string table_name, string where_str, string column_name, StringWriter sw);
	public abstract bool read_base64_string_from_column (string table_name, string where_str, string column_name, XmlTextWriter tw);
	public abstract bool read_base64_string_from_column (string table_name, string where_str, string column_name, XmlTextWriter tw, byte[] ignore_first_bytes);

	public abstract bool begin_transaction ();
	public abstract bool end_transaction (bool commit);
	public abstract string get_dbg ();
	public abstract void abort ();
	public abstract string get_db_info ();
	public abstract System.Data.Common.DbCommand create_command ();
	public abstract string augment_exception_ToString (Exception e);
	public abstract ERROR_TYPE get_error_type (Exception e);

	char[] space_delimiter = {' '};

	protected DATABASE_UTIL()
	{
	}

	/// <summary>
	/// Wraps data as an SQL string literal and doubles each embedded quote, so O'Neil becomes
	/// 'O''Neil'. A null argument throws. This method gives the same result as static_format_data.
	/// </summary>
	public string format_data (string data)
	{
		return "'" + data.Replace ("'", "''") + "'";
	}
	public static string static_format_data (string data)
	{
		return "'" + data.Replace ("'", "''") + "'";
	}
}
}
