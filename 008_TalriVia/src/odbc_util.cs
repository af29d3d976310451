/*
 * Implements the DATABASE_UTIL operations over ODBC. connect_to_server records the DSN and
 * credentials and creates an OdbcConnection, while open_connection and close_connection
 * reference-count the real open and close. The table, column, record and query methods build SQL
 * text by concatenation and run it through the shared current_cmd field, which abort can cancel
 * while a command executes. Failures are caught and reported as a false, null or -1 result with
 * the message in last_error_str, and many operations only set a fatal "Not supported" error. Table
 * listing bypasses the managed connection and calls odbc32.dll directly through the nested ODBCDLL
 * class.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data;
using System.Data.Common;
using System.Data.Odbc;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.IO;
using System.Xml;

namespace TalriVia
{
    public class ODBC_UTIL : DATABASE_UTIL
    {
        /// <summary>
        /// Created by connect_to_server and opened lazily by open_connection; every command method
        /// dereferences it, so calling them before connect_to_server throws a
        /// NullReferenceException, which each method catches and reports as a failure.
        /// </summary>
        public OdbcConnection odbc_con = null;
        /// <summary>
        /// Holds the command currently being built or executed so abort can call Cancel on it;
        /// methods reset it to null once execution finishes or fails, so abort does nothing between
        /// commands.
        /// </summary>
        private OdbcCommand current_cmd = null;
        /// <summary>
        /// Characters that make_query_str searches for in a WHERE clause; each hit starts a scan of
        /// the right-hand operand for a date-time literal.
        /// </summary>
        private static char [] compare_tokens = new char [] { '=', '>', '<' };
        /// <summary>
        /// Removed from the end of DateTime "u" strings, which always end in a literal 'Z', to get
        /// local-time or millisecond forms.
        /// </summary>
        private static char[] Z_array = new char[] { 'Z' };

        /// <summary>
        /// Thin P/Invoke layer over the ODBC driver manager, used only by get_tables_and_views to
        /// call SQLTables, which the managed OdbcConnection path here does not use.
        /// </summary>
        private class ODBCDLL
        {
          // { Handle type constants for SQLAllocHandle() }
          public static readonly IntPtr SQL_NULL_HANDLE = IntPtr.Zero; // 0L; Null handle

          public const uint SQL_HANDLE_ENV      =1; // 1; Environment
          public const uint SQL_HANDLE_DBC      =2; // 2; Connection
          public const uint SQL_HANDLE_STMT     =3; // 3; Statement
          public const uint SQL_HANDLE_DESC     =4; // 4; Descriptor


          // { Environment attributes }
          public const uint SQL_ATTR_ODBC_VERSION  = 200;

          // { Values for SQL_ATTR_ODBC_VERSION attribute }
          public const uint SQL_OV_ODBC3           = 3;

          /// <summary>
          /// Passed to SQLDriverConnect so the driver never shows a dialog to complete missing
          /// connection details; the window handle passed is also zero.
          /// </summary>
          public const uint SQL_DRIVER_NOPROMPT    = 0;
          /// <summary>
          /// Length value telling ODBC that the matching string argument is null-terminated rather
          /// than counted.
          /// </summary>
          public const int SQL_NTS                = -3;

          /// <summary>
          /// Asks the driver to convert a bound column to a null-terminated ANSI character string,
          /// which BIND_COL.get_str then reads.
          /// </summary>
          public const int SQL_C_CHAR             =   1; /* CHAR, VARCHAR, DECIMAL, NUMERIC         */

          // { Return values for SQLAllocHandle() and SQL_ATTR_ODBC_VERSION}
          public const ushort SQL_SUCCESS = 0;
          public const ushort SQL_SUCCESS_WITH_INFO = 1;

          [DllImport("odbc32.dll", EntryPoint = "SQLAllocHandle")]
          public static extern ushort SQLAllocHandle
          (
            UInt32   HandleType,
            IntPtr   InputHandle,
            out IntPtr  OutputHandle
          );

          [DllImport("odbc32.dll", EntryPoint = "SQLFreeHandle")]
          public static extern ushort SQLFreeHandle
          (
            UInt32 HandleType,
            IntPtr Handle
          );

          [DllImport("odbc32.dll", EntryPoint = "SQLSetEnvAttr")]
          public static extern ushort SQLSetEnvAttr
          (
            IntPtr EnvironmentHandle,
            UInt32 Attribute,
            IntPtr Value,
            UInt32 StringLength
          );

          [DllImport("odbc32.dll", EntryPoint = "SQLDriverConnect")]
          public static extern ushort SQLDriverConnect(
            IntPtr hdbc, 
            IntPtr hwnd, 
            string szConnStrIn, 
            int cbConnStrIn, 
            [MarshalAs(UnmanagedType.LPStr)] StringBuilder szConnStrOut, 
            int cbConnStrOutMax, 
            out int pcbConnStrOut, 
            uint fDriverCompletion
            );

          [DllImport("odbc32.dll", EntryPoint = "SQLDisconnect")]
          public static extern ushort SQLDisconnect(
            IntPtr ConnectionHandle
            );

          [DllImport("odbc32.dll", EntryPoint = "SQLTables")]
          public static extern ushort SQLTables
            (
              IntPtr StatementHandle,
              string  CatalogName,
              int     NameLength1,
              string  SchemaName,
              int     NameLength2,
              string  TableName,
              int     NameLength3,
              string  TableType,
              int     NameLength4
            );

          [DllImport("odbc32.dll", EntryPoint = "SQLBindCol")]
          public static extern ushort SQLBindCol(
            IntPtr StatementHandle,
            uint ColumnNumber,
            int TargetType,
            IntPtr TargetValue,
            IntPtr BufferLength,
            IntPtr StrLen_or_Ind
          );

          [DllImport("odbc32.dll", EntryPoint = "SQLFetch")]
          public static extern ushort SQLFetch(
            IntPtr StatementHandle
          );

          /// <summary>
          /// ODBC reports success with diagnostics as SQL_SUCCESS_WITH_INFO, so both codes count as
          /// success; any other code, including the no-more-rows code that SQLFetch returns at the
          /// end of a result set, is treated as failure.
          /// </summary>
          public static bool sql_ok(ushort rc)
          {
            return rc == SQL_SUCCESS || rc == SQL_SUCCESS_WITH_INFO;
          }

          /// <summary>
          /// Owns two unmanaged buffers bound to one result column: ptr receives the character data
          /// and len receives the length or null indicator. The caller must call free after the
          /// statement is done, because nothing releases them automatically.
          /// </summary>
          public class BIND_COL
          {
            public IntPtr ptr;
            public IntPtr len;

            public BIND_COL(IntPtr statement_handle, uint column_index, int size)
            {
              // The data buffer is allocated with size bytes and that same size is given to the
              // driver as the buffer length, so a value longer than size-1 characters is truncated
              // by the driver. The indicator buffer is pointer-sized.
              ODBC_UTIL.ODBCDLL.SQLBindCol(statement_handle, column_index, ODBCDLL.SQL_C_CHAR, ptr = Marshal.AllocHGlobal(size), (IntPtr)size, len = Marshal.AllocHGlobal(IntPtr.Size));
            }
            public void free()
            {
              Marshal.FreeHGlobal(ptr);
              Marshal.FreeHGlobal(len);
            }

            /// <summary>
            /// Writing a terminator into the first byte makes get_str return an empty string if the
            /// driver leaves the buffer untouched, such as for a NULL column.
            /// </summary>
            public void clear()
            {
              Marshal.WriteByte(ptr, 0);
            }

            /// <summary>
            /// Reads up to the first zero byte as ANSI text, so it depends on the driver or clear
            /// having left a terminator in the buffer.
            /// </summary>
            public string get_str()
            {
              return Marshal.PtrToStringAnsi(ptr);
            }
          }
        }

        public ODBC_UTIL(): this(true)
        { 
        }

        public ODBC_UTIL(bool use_pooled_connections)
        {
          // Only the database type is set here; the connection itself is created later by
          // connect_to_server.
          db_type = DATABASE_TYPE.ODBC;
        }

        /// <summary>
        /// These init_server overloads do no work and always return an empty string.
        /// </summary>
        public override string init_server(string server_name)
        {
          return String.Empty;
        }

        public override string init_server(string server_name, string user_name, string user_password)
        {
          return String.Empty;
        }

        public override string init_server(string server_name, string user_name, string user_password, int connect_timeout_seconds)
        {
          return String.Empty;
        }

        /// <summary>
        /// Passes null credentials, which get_connection_string turns into empty UID= and PWD=
        /// entries.
        /// </summary>
        public override bool connect_to_server(string server_name, string database_name)
        {
          return connect_to_server(server_name, null, null, database_name, 0);
        }

        public override bool connect_to_server(string server_name, string user_name, string user_password, string database_name)
        {
          return connect_to_server(server_name, user_name, user_password, database_name, 0);
        }

        /// <summary>
        /// The DSN, user and password are stored so set_connection_string can rebuild the
        /// connection string on each first open. m_database_name is filled by open_connection and
        /// used only by get_db_info.
        /// </summary>
        string m_odbc_dsn;
        string m_user_name;
        string m_user_password;
        string m_database_name;

        /// <summary>
        /// The connection is constructed but not opened; database_name and connect_timeout_seconds
        /// are not used here. Construction errors, such as a malformed connection string or a null
        /// server_name reaching ToUpper, land in the catch and return false.
        /// </summary>
        public override bool connect_to_server(string server_name, string user_name, string user_password, string database_name, int connect_timeout_seconds)
        {
          try
          {
            if ((odbc_con = new OdbcConnection(get_connection_string(m_odbc_dsn = server_name, m_user_name = user_name, m_user_password = user_password))) != null)
              return true;
            else
              last_error_str = "OdbcConnection error";
          }
          catch (Exception e)
          {
            last_error_str = e.ToString();
          }
          return false;
        }

        /// <summary>
        /// Reference-counted open: only the call that finds the count at zero rebuilds the
        /// connection string and opens the connection. Nested calls just increment the count, so
        /// each successful call must be paired with one close_connection.
        /// </summary>
        public override bool open_connection(string database_name)
        {
          try
          {
            if (open_connection_count == 0)
            {
              // The connection string has to be assigned before Open, because OdbcConnection
              // accepts a new ConnectionString only while closed.
              set_connection_string(database_name);

              odbc_con.Open();
            }
            // The count is incremented only after Open succeeds, so a failed open leaves it
            // unchanged and the next call tries to open again.
            open_connection_count++;
            return true;
          }
          catch (Exception e) { last_error_str = e.ToString(); }
          return false;
        }

        /// <summary>
        /// Makes at most retry_count attempts with one-second pauses between them. With retry_count
        /// 3, two failures sleep twice and a third failure returns false. A retry_count of 0 or 1
        /// still makes exactly one attempt, because the count is checked only after a failure.
        /// </summary>
        public override bool open_connection_with_retries(string database_name, int retry_count)
        {
          int i = 0;

          try
          {
            while (!open_connection(database_name))
            {
              if (++i >= retry_count)
                return false;

              Thread.Sleep(1000);
            }
            return true;
          }
          catch (Exception e) { last_error_str = e.ToString(); }
          return false;
        }

        /// <summary>
        /// Closes the physical connection only when the count drops to zero. Clamping to zero means
        /// an extra close on an already closed connection does not leave a negative count that
        /// would skip the next real open.
        /// </summary>
        public override bool close_connection()
        {
          try
          {
            if (--open_connection_count <= 0)
            {
              odbc_con.Close();
              open_connection_count = 0;
            }
            return true;
          }
          catch (Exception e) { last_error_str = e.ToString(); }
          return false;
        }

        /// <summary>
        /// Hands out a command on the shared connection; the caller owns it, and it is not tracked
        /// in current_cmd, so abort cannot cancel it.
        /// </summary>
        public override DbCommand create_command()
        {
          return odbc_con.CreateCommand();
        }

        public override string augment_exception_ToString(Exception e)
        {
          return e.ToString();
        }

        /// <summary>
        /// Static helper independent of any instance connection: the adapter opens its own
        /// connection from connect_str. If building the command builder fails, the adapter is
        /// disposed and the exception rethrown, so the caller never receives a half-built pair.
        /// </summary>
        public static void get_DataAdapter_and_CommandBuilder(string command_str, string connect_str, out DbDataAdapter dataAdapter, out DbCommandBuilder commandBuilder)
        {
          dataAdapter = null;
          commandBuilder = null;
          try
          {
            dataAdapter = new OdbcDataAdapter(command_str, connect_str);
            commandBuilder = new OdbcCommandBuilder((OdbcDataAdapter)dataAdapter);
          }
          catch (Exception e)
          {
            if (dataAdapter != null)
            {
              dataAdapter.Dispose();
              dataAdapter = null;
            }
            throw (e);
          }
        }

        public override bool find_database(string database_name)
        {
          set_Not_Supported_error();
          return false;
        }

        public override SMALL_PROPS[] get_databases()
        {
          set_Not_Supported_error();
          return null;
        }

        /// <summary>
        /// Lists base tables only and copies just the name and remarks into new property sets,
        /// dropping the type that get_tables_and_views also records. A null from the inner call,
        /// meaning no tables or any ODBC failure, is passed through as null.
        /// </summary>
        public override SMALL_PROPS[] get_tables()
        {
          SMALL_PROPS[] sp = get_tables_and_views(false);

          if (sp != null)
          {
            SMALL_PROPS[] sp2 = new SMALL_PROPS[sp.Length];
            int i = 0;
            SMALL_PROPS new_sp;

            foreach (SMALL_PROPS sp1 in sp)
            {
              new_sp = new SMALL_PROPS();

              new_sp.Add(prop_Name, sp1.get_str(prop_Name));
              new_sp.Add(prop_Remarks, sp1.get_str(prop_Remarks));

              sp2[i++] = new_sp;
            }
            return sp2;
          }
          return null;
        }

        /// <summary>
        /// Opens a separate native ODBC environment and connection from the managed connection's
        /// string, calls SQLTables and fetches rows through bound buffers. Each handle is allocated
        /// only if the previous step succeeded and is freed in reverse order on the way out. Any
        /// failure simply yields fewer or no rows, and an empty result returns null rather than an
        /// empty array.
        /// </summary>
        public SMALL_PROPS[] get_tables_and_views(bool get_views)
        {
          List<SMALL_PROPS> tables_and_views = new List<SMALL_PROPS>();
          IntPtr henv;
          if (ODBCDLL.sql_ok(ODBCDLL.SQLAllocHandle(ODBCDLL.SQL_HANDLE_ENV, ODBCDLL.SQL_NULL_HANDLE, out henv)))
          {
            // ODBC requires the version attribute on a new environment before a connection handle
            // can be allocated from it; the version value travels in the pointer argument itself.
            if (ODBCDLL.sql_ok(ODBCDLL.SQLSetEnvAttr(henv, ODBCDLL.SQL_ATTR_ODBC_VERSION, (IntPtr)ODBCDLL.SQL_OV_ODBC3, 0)))
            {
              IntPtr hdbc;
              if (ODBCDLL.sql_ok(ODBCDLL.SQLAllocHandle(ODBCDLL.SQL_HANDLE_DBC, henv, out hdbc)))
              {
                StringBuilder connect_chars = new StringBuilder(1024);
                int chars_written;

                // The length passed includes one extra for the terminator. The output buffer
                // receives the completed connection string, which is not used afterwards.
                if (ODBCDLL.sql_ok(ODBCDLL.SQLDriverConnect(hdbc, IntPtr.Zero, this.odbc_con.ConnectionString, this.odbc_con.ConnectionString.Length + 1, connect_chars, connect_chars.Capacity, out chars_written, ODBCDLL.SQL_DRIVER_NOPROMPT)))
                {
                  IntPtr hstmt;
                  if (ODBCDLL.sql_ok(ODBCDLL.SQLAllocHandle(ODBCDLL.SQL_HANDLE_STMT, hdbc, out hstmt)))
                  {
                    // Null catalog, schema and table-name patterns match everything; only the
                    // table-type list filters, giving either TABLE or TABLE,VIEW.
                    if (ODBCDLL.sql_ok(ODBCDLL.SQLTables(hstmt, null, 0, null, 0, null, ODBCDLL.SQL_NTS, get_views ? "TABLE,VIEW" : "TABLE", ODBCDLL.SQL_NTS)))
                    {
                      // In the standard SQLTables result set, columns 3, 4 and 5 are TABLE_NAME,
                      // TABLE_TYPE and REMARKS. Names and types get 128-byte buffers and remarks
                      // 1024, so longer values come back truncated.
                      ODBCDLL.BIND_COL table_name = new ODBCDLL.BIND_COL(hstmt, 3, 128);
                      ODBCDLL.BIND_COL table_type = new ODBCDLL.BIND_COL(hstmt, 4, 128);
                      ODBCDLL.BIND_COL remarks = new ODBCDLL.BIND_COL(hstmt, 5, 1024);

                      while (true)
                      {
                        // this is necessary because SQLFetch does not clear the memory if there is no data to read
                        table_name.clear();
                        table_type.clear();
                        remarks.clear();

                        if (!ODBCDLL.sql_ok(ODBCDLL.SQLFetch(hstmt)))
                          break;

                        SMALL_PROPS sp = new SMALL_PROPS();

                        sp.Add(prop_Name, table_name.get_str());
                        sp.Add(prop_Type, table_type.get_str());
                        sp.Add(prop_Remarks, remarks.get_str());

                        tables_and_views.Add(sp);
                      }
                      // The unmanaged buffers are released only on this path, after the fetch
                      // loop, while the statement handle is still allocated.
                      table_name.free();
                      table_type.free();
                      remarks.free();
                    }
                    ODBCDLL.SQLFreeHandle(ODBCDLL.SQL_HANDLE_STMT, hstmt);
                  }
                  ODBCDLL.SQLDisconnect(hdbc);
                }
                ODBCDLL.SQLFreeHandle(ODBCDLL.SQL_HANDLE_DBC, hdbc);
              }
            }
            ODBCDLL.SQLFreeHandle(ODBCDLL.SQL_HANDLE_ENV, henv);
          }
          return tables_and_views.Count>0?tables_and_views.ToArray():null;
        }

        public override bool create_database(string database_name, string database_file_name, int initial_size_mb)
        {
          set_Not_Supported_error();
          return false;
        }

        public override bool delete_database(string database_name)
        {
          set_Not_Supported_error();
          return false;
        }

        public override bool change_database(string database_name)
        {
          set_Not_Supported_error();
          return false;            
        }

        public override bool create_table(string table_name, string[] columns)
        {
          return create_table(table_name, columns, null);
        }

        /// <summary>
        /// Retries up to five times in total with one-second pauses, keeping only the last
        /// exception text. The columns are joined verbatim, so each entry must already be a
        /// complete column definition such as a name followed by its type.
        /// </summary>
        public override bool create_table(string table_name, string[] columns, string suffix)
        {
          bool retval = false;
          int retry_count = 0;

          while (true)
          {
            try
            {
              current_cmd = odbc_con.CreateCommand();
              current_cmd.CommandText = "CREATE TABLE " + table_name + " (" + String.Join(",", columns) + ")";
              current_cmd.ExecuteNonQuery();
              current_cmd = null;
              retval = true;
            }
            catch (Exception e) { current_cmd = null; last_error_str = e.ToString(); }

            if (retval || ++retry_count >= 5)
              break;

            Thread.Sleep(1000);
          }

          return retval;
        }

        public override bool delete_table(string table_name)
        {
          bool retval = false;
          try
          {
            current_cmd = odbc_con.CreateCommand();
            current_cmd.CommandText = "DROP TABLE " + table_name;
            current_cmd.ExecuteNonQuery();
            current_cmd = null;
            retval = true;
          }
          catch (Exception e) { current_cmd = null; last_error_str = e.ToString(); }
          return retval;
        }

        /// <summary>
        /// Runs SELECT * with SchemaOnly so no rows are read, then finds the positions of the
        /// ColumnOrdinal, ColumnName, ColumnSize and DataType columns in the schema table by
        /// case-insensitive name. Each result is stored at its zero-based ordinal. If the provider
        /// lacks one of those schema columns, its index stays -1, indexing throws, and the method
        /// returns null.
        /// </summary>
        public override SMALL_PROPS[] get_columns(string table_name)
        {
          SMALL_PROPS[] columns = null;
          try
          {
            current_cmd = odbc_con.CreateCommand();
            current_cmd.CommandText = "SELECT * FROM " + table_name;
            DataTable schema_table;

            using (OdbcDataReader reader = current_cmd.ExecuteReader(CommandBehavior.SchemaOnly))
            {
              // The command is cleared as soon as the reader exists, so abort can no longer reach
              // it.
              current_cmd = null;
              schema_table = reader.GetSchemaTable();
              reader.Close();
            }

            int ColumnOrdinal_index = -1;
            int ColumnName_index = -1;
            int ColumnSize_index = -1;
            int DataType_index = -1;

            int i = 0;
            foreach (DataColumn col in schema_table.Columns)
            {
              switch (col.ColumnName.ToUpper())
              {
                case "COLUMNORDINAL":
                  ColumnOrdinal_index = i;
                  break;
                case "COLUMNNAME":
                  ColumnName_index = i;
                  break;
                case "COLUMNSIZE":
                  ColumnSize_index = i;
                  break;
                case "DATATYPE":
                  DataType_index = i;
                  break;
                default:
                  // do nothing
                  break;
              }
              ++i;
            }

            columns = new SMALL_PROPS[schema_table.Rows.Count];

            SMALL_PROPS sp;
            foreach (DataRow row in schema_table.Rows)
            {
              sp = new SMALL_PROPS();
              sp.Add(prop_Name, row.ItemArray[ColumnName_index].ToString());
              sp.Add(prop_Type, row.ItemArray[DataType_index].ToString());
              sp.Add(prop_Size, row.ItemArray[ColumnSize_index]);

              // Placement uses the reported ordinal, not the row order, so the array is ordered by
              // column position; an ordinal at or beyond the row count throws and nulls the whole
              // result.
              columns[Convert.ToInt32(row.ItemArray[ColumnOrdinal_index].ToString())] = sp;
            }
          }
          catch (Exception e)
          {
            current_cmd = null;
            last_error_str = e.ToString();
            columns = null;
          }

          return columns;
        }

        public override bool add_column(string table_name, string column)
        {
          return common_column_util(table_name, "ADD", column);
        }

        public override bool modify_column(string table_name, string column)
        {
          return common_column_util(table_name, "ALTER COLUMN", column);
        }

        public override bool delete_column(string table_name, string column)
        {
          return common_column_util(table_name, "DROP COLUMN", column);
        }

        /// <summary>
        /// Wraps the column in parentheses, giving for example "ALTER TABLE t ADD UNIQUE (c)".
        /// </summary>
        public override bool add_unique_to_column(string table_name, string column)
        {
          return common_column_util(table_name, "ADD UNIQUE", "(" + column + ")");
        }

        /// <summary>
        /// Builds "ALTER TABLE &lt;table&gt; &lt;function&gt; &lt;column&gt;", for example "ALTER
        /// TABLE t DROP COLUMN c" from delete_column("t", "c"), and executes it as a non-query.
        /// </summary>
        private bool common_column_util(string table_name, string function, string column)
        {
          bool retval = false;
          try
          {
            current_cmd = odbc_con.CreateCommand();
            current_cmd.CommandText = "ALTER TABLE " + table_name + " " + function + " " + column;
            current_cmd.ExecuteNonQuery();
            retval = true;
          }
          catch (Exception e) { current_cmd = null; last_error_str = e.ToString(); }
          return retval;
        }

        public override bool add_record(string table_name, string[] columns, string[] values, out object identity)
        {
          bool retval;
          try
          {
            StringBuilder sb = new StringBuilder(2048);

            sb.Append("INSERT INTO ");
            sb.Append(table_name);
            sb.Append(" (");
            sb.Append(String.Join(",", columns));
            sb.Append(") VALUES (");
            sb.Append(String.Join(",", values));
            sb.Append(')');

            current_cmd = odbc_con.CreateCommand();
            current_cmd.CommandText = sb.ToString();
            rows_affected = current_cmd.ExecuteNonQuery();

            current_cmd = odbc_con.CreateCommand();
            current_cmd.CommandText = "SELECT @@Identity";
            identity = current_cmd.ExecuteScalar();
            retval = true;
          }
          catch (Exception e) { last_error_str = e.ToString(); identity = null; retval = false; }
          current_cmd = null;
          return retval;
        }

        /// <summary>
        /// Converts the identity to int and returns -1 on failure, so -1 also cannot be told apart
        /// from a real identity of -1.
        /// </summary>
        public override int add_record(string table_name, string[] columns, string[] values)
        {
          object identity;

          if (add_record(table_name, columns, values, out identity))
            return Convert.ToInt32(identity);

          return -1;
        }

        public override bool add_record_no_identity_column(string table_name, string[] columns, string[] values)
        {
          bool retval = false;
          try
          {
            StringBuilder sb = new StringBuilder(2048);

            sb.Append("INSERT INTO ");
            sb.Append(table_name);
            sb.Append(" (");
            sb.Append(String.Join(",", columns));
            sb.Append(") VALUES (");
            sb.Append(String.Join(",", values));
            sb.Append(')');

            current_cmd = odbc_con.CreateCommand();
            current_cmd.CommandText = sb.ToString();

            rows_affected = current_cmd.ExecuteNonQuery();
            retval = true;
          }
          catch (Exception e) { last_error_str = e.ToString(); }
          current_cmd = null;
          return retval;
        }


        public override object[] add_record_many(DATABASE_ADD_MANY add_many)
        {
          set_Not_Supported_error();
          return null;
        }

        public override bool add_record_many_no_identity_column(DATABASE_ADD_MANY add_many)
        {
          set_Not_Supported_error();
          return false;
        }

        /// <summary>
        /// Pairs columns[i] with values[i] into "col=value" items, so values needs at least as many
        /// entries as columns. A null where_str omits the WHERE clause, which makes the UPDATE
        /// apply to every row of the table.
        /// </summary>
        public override bool modify_record(string table_name, string where_str, string[] columns, string[] values)
        {
          bool retval = false;
          try
          {
            StringBuilder sb = new StringBuilder(2048);

            sb.Append("UPDATE ");
            sb.Append(table_name);
            sb.Append(" SET ");
            for (int i = 0; i < columns.Length; i++)
            {
              if (i > 0)
                sb.Append(',');

              sb.Append(columns[i]);
              sb.Append('=');
              sb.Append(values[i]);
            }
            if (where_str != null)
            {
              sb.Append(" WHERE ");
              sb.Append(where_str);
            }
            current_cmd = odbc_con.CreateCommand();
            current_cmd.CommandText = sb.ToString();

            rows_affected = current_cmd.ExecuteNonQuery();
            retval = true;
          }
          catch (Exception e) { last_error_str = e.ToString();  }
          current_cmd = null;
          return retval;
        }

        public override bool modify_record_many(DATABASE_MODIFY_MANY modify_many)
        {
          set_Not_Supported_error();
          return false;
        }

        public override object[] query(string table_name, int count, string[] columns, string where, string[] order_by)
        {
          return query(table_name, count, columns, null, where, order_by);
        }

        /// <summary>
        /// Builds the SELECT with make_query_str and collects every row as an object array. Errors
        /// from building or executing both return null, with the reason in last_error_str.
        /// </summary>
        public override object[] query(string table_name, int count, string[] columns, string with, string where, string[] order_by)
        {
          try
          {
            current_cmd = odbc_con.CreateCommand();
            current_cmd.CommandText = make_query_str(table_name, false, count, columns, with, where, order_by);

            return execute_reader_and_return_data(null);
          }
          catch (Exception e) { current_cmd = null; last_error_str = e.ToString();  }
          return null;
        }

        public override object[] query(string query_str)
        {
          try
          {
            current_cmd = odbc_con.CreateCommand();
            current_cmd.CommandText = query_str;

            return execute_reader_and_return_data(null);
          }
          catch (Exception e) { current_cmd = null; last_error_str = e.ToString(); }
          return null;
        }

        public override object[] query_distinct(string table_name, int count, string[] columns, string where, string[] order_by)
        {
          set_Not_Supported_error();
          return null;
        }

        public override object[] query_distinct(string table_name, int count, string[] columns, string with, string where, string[] order_by)
        {
          set_Not_Supported_error();
          return null;
        }

        /// <summary>
        /// Builds "SELECT [DISTINCT] [TOP n] cols FROM table [WITH hint] [WHERE ...] [ORDER BY
        /// ...]". For example count 10, columns {"a","b"} and table "t" with nothing else give
        /// "SELECT TOP 10 a,b FROM t". A count of zero or less adds no TOP.
        /// </summary>
        private string make_query_str(string table_name, bool distinct, int count, string[] columns, string with, string where, string[] order_by)
        {
          StringBuilder sb = new StringBuilder("SELECT", 1024);
          
          if (distinct)
            sb.Append(" DISTINCT");
          
          if (count > 0)
          {
            sb.Append(" TOP ");
            sb.Append(count);
          }

          sb.Append(' ');
          sb.Append(String.Join(",", columns));
          sb.Append(" FROM ");
          sb.Append(table_name);

          if (with != null)
          {
            sb.Append(" WITH ");
            sb.Append(with);
          }

          if (where != null)
          {
            sb.Append(" WHERE ");

            // we need to move any odbc datetime fields to the correct format "{ts 'yyyy-mm-dd hh:mm:ss' }"
            int find_index=0;
            // Each pass finds the next '=', '<' or '>' from find_index and scans the operand after
            // it. Further comparison characters and leading spaces are skipped, a quote opens a
            // literal whose characters are collected, and the scan stops at ')', at a space after
            // something has been collected, or at the end of the string.
            int n;

            while ((n=where.IndexOfAny(compare_tokens, find_index))!=-1)
            {
              StringBuilder potential_date_time = new StringBuilder();
              bool in_string = false;
              int ptr = n;

              int string_start_index = -1;
              int string_end_index = -1;
              while (++ptr < where.Length)
              {
                char c = where[ptr];

                if (in_string)
                {
                  if (c == '\'')
                  {
                    string_end_index = ptr;
                    in_string = false;
                  }
                  else
                    potential_date_time.Append(c);
                }
                else
                {
                  if (c == ' ')
                  {
                    if (potential_date_time.Length > 0)
                      break;
                    else
                      continue;
                  }
                  else if (c == ')')
                    break;
                  else if (c=='\'')
                  {
                    string_start_index = ptr;
                    in_string = true;
                  }
                  else if (c != '=' && c != '<' && c != '>')
                    potential_date_time.Append(c);
                }
              }
              // Resuming from where the scan stopped keeps the same operand from being examined
              // twice.
              find_index = ptr;

              // Only a quoted literal of at least 19 characters, the length of "yyyy-mm-dd
              // hh:mm:ss", with exactly one space, two dashes and two colons is rewritten.
              // Anything collected outside the quotes also counts toward these tallies.
              if (string_end_index != -1 && potential_date_time.Length > 18)
              {
                // check if string looks like "2009-11-05 08:30:52"
                int spaces = 0, dashes = 0, colons = 0;

                foreach (char c in potential_date_time.ToString().ToCharArray())
                {
                  switch (c)
                  {
                    case '-':
                      dashes++;
                      break;
                    case ':':
                      colons++;
                      break;
                    case ' ':
                      spaces++;
                      break;
                  }
                }
                // The quoted literal 'X' is replaced by {ts 'X' }, which adds "{ts " and " }", six
                // characters in total, so find_index moves by six to stay on the same place in the
                // rewritten string.
                if (spaces == 1 && dashes == 2 && colons == 2)
                {
                  where = where.Substring(0, string_start_index) + "{ts '" + potential_date_time.ToString() + "' }" + where.Substring(string_end_index + 1);
                  find_index += 6;
                }
              }
            }
          

            sb.Append(where);
          }

          if (order_by != null)
          {
            sb.Append(" ORDER BY ");
            sb.Append(String.Join(",", order_by));
          }

          return sb.ToString();
        }

        public override int get_record_count(string table_name)
        {
          return get_record_count(table_name, null);
        }

        /// <summary>
        /// Returns -1 on failure. The scalar is unboxed directly as int, so a driver that returns
        /// COUNT(*) as another numeric type ends up in the catch. Only the exception message, not
        /// the full text, is kept, along with the failed command text.
        /// </summary>
        public override int get_record_count(string table_name, string where)
        {
          int q = -1;
          try
          {
            StringBuilder sb = new StringBuilder("SELECT COUNT(*) FROM ");
            sb.Append(table_name);
            if (where!=null)
            {
              sb.Append(" WHERE ");
              sb.Append(where);
            }
            current_cmd = odbc_con.CreateCommand();
            current_cmd.CommandText = sb.ToString();
            q = (int)current_cmd.ExecuteScalar();
          }
          catch (Exception e)
          {
            last_cmd_text = current_cmd.CommandText;
            last_error_str = e.Message;
          }
          current_cmd = null;
          return q;
        }

        /// <summary>
        /// The statement text comes from build_tsql_delete; the count argument is passed through
        /// unchanged, and the two-argument overload passes zero.
        /// </summary>
        public override bool delete_record(string table_name, int count, string where_str)
        {
          bool retval = false;
          try
          {
            current_cmd = odbc_con.CreateCommand();
            current_cmd.CommandText = build_tsql_delete(table_name, count, where_str);
            rows_affected = current_cmd.ExecuteNonQuery();
            retval = true;
          }
          catch (Exception e) { last_cmd_text = current_cmd.CommandText; last_error_str = e.ToString(); }
          current_cmd = null;
          return retval;
        }

        public override bool delete_record(string table_name, string where_str)
        {
          return delete_record(table_name, 0, where_str);
        }

        public override bool delete_ordered_records(string table_name, string column, int count, string where_str)
        {
          set_Not_Supported_error();
          return false;
        }

        public override bool delete_record_many(TalriVia.DATABASE_DELETE_MANY delete_many)
        {
          set_Not_Supported_error();
          return false;
        }

        public override bool save_file_to_column(string table_name, string where_str, string column_name, string file_name)
        {
          set_Not_Supported_error();
          return false;
        }

        public override bool save_base64_string_to_column(string table_name, string where_str, string column_name, StringReader sr)
        {
          set_Not_Supported_error();
          return false;
        }

        public override bool save_base64_string_to_column(string table_name, string where_str, string column_name, XmlTextReader tr)
        {
          set_Not_Supported_error();
          return false;
        }

        public override bool read_file_from_column(string table_name, string where_str, string column_name, string file_name)
        {
          set_Not_Supported_error();
          return false;
        }

        public override bool read_base64_string_from_column(string table_name, string where_str, string column_name, StringWriter sw)
        {
          set_Not_Supported_error();
          return false;
        }

        public override bool read_base64_string_from_column(string table_name, string where_str, string column_name, XmlTextWriter tw)
        {
          set_Not_Supported_error();
          return false;
        }

        public override bool read_base64_string_from_column(string table_name, string where_str, string column_name, XmlTextWriter tw, byte[] ignore_first_bytes)
        {
          set_Not_Supported_error();
          return false;
        }



        public override bool begin_transaction()
        {
          set_Not_Supported_error();
          return false;     
        }

        public override bool end_transaction(bool commit)
        {
          set_Not_Supported_error();
          return false;   
        }

        public override string get_dbg()
        {
          return String.Empty;
        }

        /// <summary>
        /// Cancels whatever command current_cmd holds at that moment and ignores any exception from
        /// Cancel. Reader-based queries clear current_cmd once their reader is created, so row
        /// reading that has already started is not cancelled.
        /// </summary>
        public override void abort()
        {
          if (current_cmd != null)  // <======== WARNING current_cmd is a class variable
          {
            try
            {
              current_cmd.Cancel();
            }
            catch (Exception) { }
          }
        }
        
        public override string get_db_info()
        {
          // Shows "database on dsn" once open_connection has recorded a database name, and the
          // bare DSN before that.
          return m_database_name == null ? m_odbc_dsn : (m_database_name + " on " + m_odbc_dsn);
        }

        /// <summary>
        /// Prefixes "DSN=" unless the text already starts with DSN= or DRIVER=, ignoring case.
        /// Credentials are appended only when no "UID=" is present, and that check is
        /// case-sensitive. For example "mydsn" with user "u" and password "p" gives
        /// "DSN=mydsn;UID=u;PWD=p;", and with no user it gives "DSN=mydsn;UID=;PWD=;".
        /// </summary>
        public static string get_connection_string(string odbc_dsn, string user_name, string user_password)
        {
          if (!odbc_dsn.ToUpper().StartsWith("DSN=") && !odbc_dsn.ToUpper().StartsWith("DRIVER="))
            odbc_dsn = "DSN=" + odbc_dsn;

          if (odbc_dsn.IndexOf("UID=") == -1)
            if (!String.IsNullOrEmpty(user_name))
            {
              odbc_dsn += ";UID=" + user_name + ";PWD=";
              if (user_password != null)
                odbc_dsn += user_password;
              odbc_dsn += ";";
            }
            else
              odbc_dsn += ";UID=;PWD=;";

          return odbc_dsn;
        }

        private void set_connection_string(string database_name)
        {
          odbc_con.ConnectionString = get_connection_string(m_odbc_dsn, m_user_name, m_user_password);
          m_database_name = database_name;
        }

        /// <summary>
        /// Reads every result set of current_cmd into one list of rows, moving to the next set with
        /// NextResult when the current one runs out, so rows from several sets are concatenated.
        /// Each value is converted by its driver type name. An unknown type throws, which makes the
        /// whole call return null.
        /// </summary>
        private object[] execute_reader_and_return_data(object[] first_record)
        {
          object[] objects = null;
          try
          {
            List<object[]> records = new List<object[]>();
            bool first_record_added = false;

            if (first_record != null)
            {
              records.Add(first_record);
            }

            using (OdbcDataReader reader = current_cmd.ExecuteReader())
            {
              // Cleared once execution has produced a reader; from here on the data is read from
              // the reader and abort has nothing to cancel.
              current_cmd = null;

              List<object> list = new List<object>();
                                
              while (true)
              {
                if (!reader.Read())
                {
                  if (reader.NextResult())
                    continue;
                  break;
                }

                for(int i=0;i<reader.FieldCount;i++)
                {
                  if (reader.IsDBNull(i))
                    list.Add(null);
                  else
                  {
                    string type_name = reader.GetDataTypeName(i);

                    switch (type_name.ToLower())
                    {
                      case "nvarchar":
                      case "varchar":
                      case "ntext":
                      case "text":
                      case "char":
                      case "nchar":
                        list.Add(reader.GetString(i));
                        break;
                      case "int":
                      case "integer":
                      case "counter" :
                        list.Add(reader.GetInt32(i));
                        break;
                      case "datetime":
                        DateTime date_time = reader.GetDateTime(i);

                        // With native dates off, the "u" format gives "yyyy-MM-dd HH:mm:ssZ".
                        // Local mode trims the Z, and millisecond mode inserts three digits before
                        // it, as in "...:ss.045Z", or leaves the Z off entirely in local mode.
                        if (datetime_is_native)
                        {
                          list.Add(date_time);
                        }
                        else if (!include_milliseconds)
                        {
                          if (!datetime_is_local) 
                            list.Add(date_time.ToString("u"));
                          else
                            list.Add(date_time.ToString("u").TrimEnd(Z_array));
                        }
                        else
                        {
                          if (!datetime_is_local) 
                            list.Add(date_time.ToString("u").TrimEnd(Z_array)+"."+date_time.Millisecond.ToString("D3")+"Z");
                          else
                            list.Add(date_time.ToString("u").TrimEnd(Z_array) + "." + date_time.Millisecond.ToString("D3"));
                        }
                        break;
                      case "bigint":
                        list.Add(reader.GetInt64(i));
                        break;
                      case "smallint":
                        list.Add(reader.GetInt16(i));
                        break;
                      case "tinyint":
                        list.Add(reader.GetByte(i));
                        break;
                      case "decimal":
                        list.Add(reader.GetDecimal(i));
                        break;
                      // Binary image data is not read; the column is represented by the fixed
                      // string "Image".
                      case "image":
                        list.Add("Image");
                        break;
                      case "bit":
                      case "float":
                      case "real":
                      case "money":
                        list.Add(reader.GetValue(i));
                        break;
                      default:
                        throw new Exception("Unhandled type: "+type_name);
                    }
                  }
                }

                // Rows are appended while the flag is false. The flag is set only if no row has
                // been collected yet and the current row produced no values, after which later
                // rows are no longer collected.
                if (!first_record_added)
                {
                  if (records.Count == 0 && list.Count == 0)
                  {
                    first_record_added = true;
                  }
                  else 
                    records.Add(list.ToArray());
                }

                list.Clear();
              }

              reader.Close();
            }

            objects = records.ToArray();
          }
          catch (Exception e)
          {
            current_cmd = null;
            last_error_str = e.ToString();
          }
          return objects;
        }

        /// <summary>
        /// Shared by every unsupported operation: each records "Not supported" with a fatal error
        /// type and then returns its own failure value.
        /// </summary>
        private void set_Not_Supported_error()
        {
          last_error_str = "Not supported";
          last_error_type = ERROR_TYPE.Fatal;
        }

        /// <summary>
        /// Any non-null exception is classed as fatal here, and only a null one counts as success.
        /// </summary>
        public override DATABASE_UTIL.ERROR_TYPE get_error_type(Exception e)
        {
          return e!=null?DATABASE_UTIL.ERROR_TYPE.Fatal:DATABASE_UTIL.ERROR_TYPE.Success;
        }
    }
}
