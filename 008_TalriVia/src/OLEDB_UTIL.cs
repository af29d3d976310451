/*
 * Implements the shared database-utility interface on top of one OleDbConnection by building SQL
 * text from table names, column lists and value strings and running it. connect_to_server stores
 * the connection string and credentials and creates the connection object. open_connection and
 * close_connection keep a nesting count, so the physical connection opens on the first open and
 * closes on the last close. Most operations create a command, hold it in current_cmd so abort can
 * cancel it, run it and then clear it. Exceptions are caught and reported through last_error_str
 * with a false, null or -1 result, and operations this provider path does not handle record a
 * fatal "Not supported" error.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.OleDb;
using System.Data.Common;
using System.Data.SqlTypes;
using System.Threading;
using System.IO;
using System.Xml;

namespace TalriVia
{
    public class OLEDB_UTIL : DATABASE_UTIL
    {
        /// <summary>
        /// Created by connect_to_server and shared by every command and schema call;
        /// open_connection must have opened it before any of them run.
        /// </summary>
        public OleDbConnection oledb_con;
        /// <summary>
        /// Holds the command being executed, or null between operations; abort cancels whatever
        /// this holds. Each operation sets it before executing and clears it afterwards or in its
        /// catch block.
        /// </summary>
        private OleDbCommand current_cmd = null;

        /// <summary>
        /// The caller's connection string exactly as given, without merged credentials, so
        /// set_connection_string can rebuild the full string on each first open.
        /// </summary>
        string m_oledb_connection_str;
        string m_user_name;
        string m_user_password;

        /// <summary>
        /// Set only by set_connection_string; get_db_info uses it to describe the connection.
        /// </summary>
        string m_database_name;

        /// <summary>
        /// The parameterless form selects pooled connections.
        /// </summary>
        public OLEDB_UTIL()
            : this(true)
        {
        }

        /// <summary>
        /// Tags the instance with the OLEDB database type for the base class.
        /// </summary>
        public OLEDB_UTIL(bool use_pooled_connections)
        {
            db_type = DATABASE_TYPE.OLEDB;
        }

        /// <summary>
        /// None of the init_server overloads do any setup here; each returns an empty string.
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
        /// Passes null credentials and a zero timeout to the full overload.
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
        /// server_name is treated as a complete OLE DB connection string. It and the credentials
        /// are saved in the fields and merged by get_connection_string into the string for a new
        /// OleDbConnection, which is only constructed here; open_connection opens it.
        /// </summary>
        public override bool connect_to_server(string server_name, string user_name, string user_password, string database_name, int connect_timeout_seconds)
        {
            try
            {
                // The assignments inside the call save the raw values before merging, so later
                // opens can rebuild the string from them.
                if ((oledb_con = new OleDbConnection(get_connection_string(m_oledb_connection_str = server_name,
                    m_user_name = user_name, m_user_password = user_password))) != null)
                    return true;
                last_error_str = "OleDbConnection error";
            }
            catch (Exception e)
            {
                // Errors from the OleDbConnection constructor, for example a malformed connection
                // string, arrive here as their full exception text.
                last_error_str = e.ToString();
            }

            return false;
        }

        /// <summary>
        /// Reference-counted open. Only the caller that finds the count at 0 rebuilds the
        /// connection string and opens; later callers just raise the count, so every successful
        /// call must be matched by one close_connection. If Open throws, the count is left
        /// unchanged and false is returned.
        /// </summary>
        public override bool open_connection(string database_name)
        {
            try
            {
                if (open_connection_count == 0)
                {
                    // Reapplies the stored connection string and remembers database_name for
                    // get_db_info; the database name itself is not added to the connection string.
                    set_connection_string(database_name);
                    oledb_con.Open();
                }
                open_connection_count++;
                return true;
            }
            catch (Exception e)
            {
                last_error_str = e.ToString();
            }

            return false;
        }

        /// <summary>
        /// Calls open_connection until it succeeds or retry_count attempts are used, sleeping one
        /// second between attempts. Example: retry_count 3 gives at most three attempts and two
        /// sleeps. A retry_count of 0 or 1 still makes one attempt. The last failure's text stays
        /// in last_error_str.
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
            catch (Exception e)
            {
                last_error_str = e.ToString();
            }

            return false;
        }

        /// <summary>
        /// Lowers the nesting count and closes the connection only when the count reaches zero or
        /// below. Resetting it to 0 means an extra close still closes and leaves the count ready
        /// for the next first open, not negative.
        /// </summary>
        public override bool close_connection()
        {
            try
            {
                if (--open_connection_count <= 0)
                {
                    oledb_con.Close();
                    open_connection_count = 0;
                }

                return true;
            }
            catch (Exception e)
            {
                last_error_str = e.ToString();
            } 

            return false;
        }

        /// <summary>
        /// The returned command is bound to the shared connection but is not stored in current_cmd,
        /// so abort cannot cancel it.
        /// </summary>
        public override System.Data.Common.DbCommand create_command()
        {
            return oledb_con.CreateCommand();
        }

        public override string augment_exception_ToString(Exception e)
        {
            return e.ToString();
        }

        /// <summary>
        /// Static helper: builds an adapter that makes its own connection from connect_str, plus a
        /// command builder that derives insert, update and delete commands from the adapter's
        /// select text. If building either throws, any adapter created is disposed, both outputs
        /// are left null and the exception propagates.
        /// </summary>
        public static void get_DataAdapter_and_CommandBuilder(string command_str, string connect_str, out DbDataAdapter dataAdapter, out DbCommandBuilder commandBuilder)
        {
            dataAdapter = null;
            commandBuilder = null;
            try
            {
                dataAdapter = new OleDbDataAdapter(command_str, connect_str);
                commandBuilder = new OleDbCommandBuilder((OleDbDataAdapter)dataAdapter);
            }
            catch (Exception e)
            {
                if (dataAdapter != null)
                {
                    dataAdapter.Dispose();
                    dataAdapter = null;
                }
                throw e;
            }
        }

        /// <summary>
        /// Database-level operations are not available through this class; like the other
        /// unsupported members below, they set a fatal "Not supported" error and return false or
        /// null.
        /// </summary>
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
        /// Reads the provider's Tables schema rowset. The fourth restriction (TABLE_TYPE) is set to
        /// "TABLE", so views and system tables are left out. One SMALL_PROPS per table is returned,
        /// holding the table name under prop_Name.
        /// </summary>
        public override SMALL_PROPS[] get_tables()
        {
            SMALL_PROPS[] tables = null;

            try
            {
                DataTable dataTable = oledb_con.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new Object[] { null, null, null, "TABLE" });

                // Finds the TABLE_NAME column by a case-insensitive name match. If no column has
                // that name, the index stays 0 and the first column is read instead.
                int i = 0, column_index = 0;
                foreach (DataColumn column in dataTable.Columns)
                {
                    switch (column.ColumnName.ToUpper())
                    {
                        case "TABLE_NAME":
                            column_index = i;
                            break;
                    }
                    i++;
                }

                // The array is sized from the schema rows before it is filled, so an exception
                // while filling returns it with the remaining slots null.
                tables = new SMALL_PROPS[dataTable.Rows.Count];
                i = 0;
                SMALL_PROPS small_prop;
                foreach (DataRow row in dataTable.Rows)
                {
                    small_prop = new SMALL_PROPS();
                    small_prop.Add(prop_Name, row.ItemArray[column_index].ToString());
                    tables[i++] = small_prop;
                }
            }
            catch (Exception e)
            {
                // Only the exception message, not the full text, is kept here.
                last_error_str = e.Message;
            }

            return tables;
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
        /// Joins the column definitions into a single CREATE TABLE statement, with NEWID()
        /// rewritten as GenGUID() in each definition. Example: table T with {"id INT", "name
        /// TEXT(50)"} gives "CREATE TABLE T (id INT,name TEXT(50))". A failed attempt is retried:
        /// five attempts with one-second sleeps between them, four sleeps in all, before false is
        /// returned with the last error.
        /// </summary>
        public override bool create_table(string table_name, string[] columns, string suffix)
        {
            bool success = false;
            int delay_counter = 0;
            while (true) // Occasionally there will be a timing window that will cause a create to fail, so just retry.
            {
                try
                {
                    current_cmd = oledb_con.CreateCommand();
                    List<string> edited_columns = new List<string>(columns.Length);
                    foreach (string column_str in columns)
                        edited_columns.Add(column_str.Replace("NEWID()", "GenGUID()"));
                    current_cmd.CommandText = "CREATE TABLE " + table_name + " (" + String.Join(",", edited_columns.ToArray()) + ")";
                    current_cmd.ExecuteNonQuery();
                    current_cmd = null;
                    success = true;
                    break;
                }
                catch (Exception e)
                {
                    current_cmd = null;
                    last_error_str = e.ToString(); 
                }

                if (++delay_counter >= 5)
                    break;

                Thread.Sleep(1000);
            }

            return success;
        }

        /// <summary>
        /// Issues a single DROP TABLE for the given name; current_cmd is cleared on both the
        /// success and failure paths.
        /// </summary>
        public override bool delete_table(string table_name)
        {
            bool success = false;

            try
            {
                current_cmd = oledb_con.CreateCommand();
                current_cmd.CommandText = "DROP TABLE " + table_name;
                current_cmd.ExecuteNonQuery();
                success = true;
            }
            catch (Exception e)
            {
                last_error_str = e.ToString();
            }
            current_cmd = null;

            return success;
        }

        /// <summary>
        /// Runs SELECT * with SchemaOnly and KeyInfo, so no data rows are fetched, only the
        /// reader's schema table, which has one row per result column. Each schema row becomes a
        /// SMALL_PROPS with name, type, size and default, and is placed in the array at its
        /// ColumnOrdinal rather than in row order. On any failure null is returned.
        /// </summary>
        public override SMALL_PROPS[] get_columns(string table_name)
        {
            SMALL_PROPS[] columns = null;

            try
            {
                current_cmd = oledb_con.CreateCommand();
                current_cmd.CommandText = "SELECT * FROM " + table_name;

                DataTable dataTable;
                using (OleDbDataReader reader = current_cmd.ExecuteReader(CommandBehavior.SchemaOnly | CommandBehavior.KeyInfo))
                {
                    // Cleared once ExecuteReader has returned, so abort no longer targets this
                    // command.
                    current_cmd = null;
                    dataTable = reader.GetSchemaTable();     
                    reader.Close();
                }

                // Positions start at -1. DefaultValue is optional and checked before use. A
                // missing name, size, type or ordinal column leaves -1, and indexing with it
                // throws, so the method fails through the catch block.
                int i, colOrdinal = -1, colName = -1, colSize = -1, colType = -1, colDefault = -1;
                i = 0;
                foreach (DataColumn column in dataTable.Columns)
                {
                    switch (column.ColumnName.ToUpper())
                    {
                        case "COLUMNORDINAL":
                            colOrdinal = i;
                            break;
                        case "COLUMNNAME":
                            colName = i;
                            break;
                        case "COLUMNSIZE":
                            colSize = i;
                            break;
                        case "DATATYPE":
                            colType = i;
                            break;
                        case "DEFAULTVALUE":
                            colDefault = i;
                            break;
                    }
                    i++;
                }

                columns = new SMALL_PROPS[dataTable.Rows.Count];
                foreach (DataRow row in dataTable.Rows)
                {
                    object[] items = row.ItemArray;
                    SMALL_PROPS small_prop = new SMALL_PROPS();
                    small_prop.Add(prop_Name, items[colName].ToString());
                    // The schema's DataType column holds a .NET Type, so this stores its full
                    // name, for example "System.String", not a provider type name.
                    small_prop.Add(prop_Type, items[colType].ToString());
                    small_prop.Add(prop_Size, items[colSize]);
                    small_prop.Add(prop_Default, colDefault >= 0 ? items[colDefault] : null);
                                      
                    // Placement by ordinal expects ordinals 0 to count-1. Example: a schema row
                    // with ColumnOrdinal 2 fills columns[2], wherever that row sits in the table.
                    columns[Convert.ToInt32(items[colOrdinal].ToString())] = small_prop;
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
        /// Produces e.g. "ALTER TABLE T ADD UNIQUE (code)" for column "code".
        /// </summary>
        public override bool add_unique_to_column(string table_name, string column)
        {
            return common_column_util(table_name, "ADD UNIQUE", "(" + column + ")");
        }

        /// <summary>
        /// Shared by the four column operations: runs "ALTER TABLE &lt;table&gt; &lt;function&gt;
        /// &lt;column&gt;". Example: add_column("T", "x INT") gives "ALTER TABLE T ADD x INT". The
        /// column text is inserted as given, so it must already be valid definition syntax.
        /// </summary>
        private bool common_column_util(string table_name, string function, string column)
        {
            bool success = false;

            try
            {
                current_cmd = oledb_con.CreateCommand();
                current_cmd.CommandText = "ALTER TABLE " + table_name + " " + function + " " + column;
                current_cmd.ExecuteNonQuery();
                success = true;
            }
            catch (Exception e)
            {
                last_error_str = e.ToString();
            }
            current_cmd = null;

            return success;
        }

        public override bool add_record(string table_name, string[] columns, string[] values, out object identity)
        {
            bool success;

            try
            {
                StringBuilder sb = new StringBuilder(2048);
                sb.Append("INSERT INTO ");
                sb.Append(table_name);
                sb.Append(" (");
                sb.Append(String.Join(",", columns));
                sb.Append(") VALUES (");
                sb.Append(String.Join(",", values));
                sb.Append(")");
                current_cmd = oledb_con.CreateCommand();
                current_cmd.CommandText = sb.ToString();
                rows_affected = current_cmd.ExecuteNonQuery();
                
                // A separate command is needed because the identity is read by a second statement
                // after the insert has completed on this connection.
                current_cmd = oledb_con.CreateCommand();
                current_cmd.CommandText = "SELECT @@Identity";
                identity = current_cmd.ExecuteScalar();
                success = true;
            }
            catch (Exception e)
            {
                last_error_str = e.ToString();
                identity = null;
                success = false;
            }

            current_cmd = null;
            return success;
        }

        /// <summary>
        /// Returns the identity converted to int, or -1 when the insert fails. Convert.ToInt32
        /// throws if the identity is DBNull or outside int range, and that exception is not caught
        /// here.
        /// </summary>
        public override int add_record(string table_name, string[] columns, string[] values)
        {
            object identity;
            if (add_record(table_name, columns, values, out identity))
                return Convert.ToInt32(identity);
            else
                return(-1);
        }

        /// <summary>
        /// Uses the same INSERT text as add_record but skips the identity read; rows_affected takes
        /// the insert's count.
        /// </summary>
        public override bool add_record_no_identity_column(string table_name, string[] columns, string[] values)
        {
            bool success = false;

            try
            {
                StringBuilder sb = new StringBuilder(2048);
                sb.Append("INSERT INTO ");
                sb.Append(table_name);
                sb.Append(" (");
                sb.Append(String.Join(",", columns));
                sb.Append(") VALUES (");
                sb.Append(String.Join(",", values));
                sb.Append(")");
                current_cmd = oledb_con.CreateCommand();
                current_cmd.CommandText = sb.ToString();
                rows_affected = current_cmd.ExecuteNonQuery();
                success = true;
            }
            catch (Exception e)
            {
                last_error_str = e.ToString();
            }

            current_cmd = null;

            return success;
        }

        /// <summary>
        /// Batches that need identities are rejected here, and OLEDB_ADD_MANY also refuses to be
        /// built in that mode.
        /// </summary>
        public override object[] add_record_many(DATABASE_ADD_MANY add_many)
        {
            set_Not_Supported_error();
            return null;
        }

        /// <summary>
        /// Sends the batch's accumulated text, semicolon-separated INSERT statements, as a single
        /// command text. rows_affected holds whatever count the provider reports for that text.
        /// </summary>
        public override bool add_record_many_no_identity_column(DATABASE_ADD_MANY add_many)
        {
            bool success = false;

            try
            {
                current_cmd = oledb_con.CreateCommand();
                current_cmd.CommandText = add_many.get_str();
                rows_affected = current_cmd.ExecuteNonQuery();
                success = true;
            }
            catch (Exception e)
            {
                last_error_str = e.ToString();
            }

            current_cmd = null;
            return success;
        }

        /// <summary>
        /// Builds "UPDATE T SET c1=v1,c2=v2" plus " WHERE ..." when where_str is not null; a null
        /// where_str therefore updates every row. Columns and values are paired by index and
        /// inserted verbatim, so values needs at least as many entries as columns. Success requires
        /// at least one changed row; zero rows sets "Record not found" and returns false.
        /// </summary>
        public override bool modify_record(string table_name, string where_str,
            string[] columns, string[] values)
        {
            bool success = false;

            try
            {
                StringBuilder sb = new StringBuilder(2048);
                sb.Append("UPDATE ");
                sb.Append(table_name);
                sb.Append(" SET ");
                for (int i = 0; i < columns.Length; ++i)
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
                current_cmd = oledb_con.CreateCommand();
                current_cmd.CommandText = sb.ToString();
                if (!(success = (rows_affected = current_cmd.ExecuteNonQuery()) > 0))
                    last_error_str = "Record not found";
            }
            catch (Exception e)
            {
                last_error_str = e.ToString();
            }

            current_cmd = null;
            return success;
        }

        /// <summary>
        /// Runs the batch's accumulated UPDATE text as one command. It counts as success only if
        /// the provider reports more than zero affected rows; zero sets "Record not found".
        /// </summary>
        public override bool modify_record_many(DATABASE_MODIFY_MANY modify_many)
        {
            bool success = false;

            try
            {
                current_cmd = oledb_con.CreateCommand();
                current_cmd.CommandText = modify_many.get_str();
                if (!(success = (rows_affected = current_cmd.ExecuteNonQuery()) > 0))
                    last_error_str = "Record not found";
            }
            catch (Exception e)
            {
                last_error_str = e.ToString();
            }

            current_cmd = null;
            return success;
        }

        public override object[] query(string table_name, int count, string[] columns,
            string where, string[] order_by)
        {
            return query(table_name, count, columns, null, where, order_by);
        }

        /// <summary>
        /// Builds the SELECT with make_query_str and reads every row through
        /// execute_reader_and_return_data. A null result means failure, with the reason in
        /// last_error_str.
        /// </summary>
        public override object[] query(string table_name, int count, string[] columns,
            string with, string where, string[] order_by)
        {
            try
            {
                current_cmd = oledb_con.CreateCommand();
                current_cmd.CommandText = make_query_str(table_name, false, count, columns,
                    with, where, order_by);
                return execute_reader_and_return_data(null);
            }
            catch (Exception e)
            {
                current_cmd = null;
                last_error_str = e.ToString();
            }

            return null;
        }

        /// <summary>
        /// Runs caller-supplied SQL text unchanged through the same reader path, so it also gets
        /// multi-result flattening and type conversion.
        /// </summary>
        public override object[] query(string query_str)
        {
            try
            {
                current_cmd = oledb_con.CreateCommand();
                current_cmd.CommandText = query_str;
                return execute_reader_and_return_data(null);
            }
            catch (Exception e)
            {
                current_cmd = null;
                last_error_str = e.ToString();
            }

            return null;
        }

        /// <summary>
        /// DISTINCT queries are not offered by this class, although make_query_str can emit
        /// DISTINCT.
        /// </summary>
        public override object[] query_distinct(string table_name, int count, string[] columns,
            string where, string[] order_by)
        {
            set_Not_Supported_error();
            return null;
        }

        public override object[] query_distinct(string table_name, int count, string[] columns,
            string with, string where, string[] order_by)
        {
            set_Not_Supported_error();
            return null;
        }
  
        /// <summary>
        /// Characters that begin a comparison in a WHERE clause; make_query_str examines the
        /// operand that follows each one.
        /// </summary>
        private static char[] compare_tokens = new char[] { '=', '>', '<' };
        /// <summary>
        /// Used to strip the trailing 'Z' that the "u" date format appends.
        /// </summary>
        private static char[] Z_array = new char[] { 'Z' };

        /// <summary>
        /// Assembles "SELECT [DISTINCT] [TOP n] cols FROM table [WITH ...] [WHERE ...] [ORDER BY
        /// ...]". Inside the WHERE text, each quoted operand after a comparison operator is checked
        /// for a date-time shape and, if it matches, rewritten as an ODBC {ts '...' } timestamp
        /// escape before being appended.
        /// </summary>
        private string make_query_str(string table_name, bool distinct, int count, string[] columns,
            string with, string where, string[] order_by)
        {
            StringBuilder sb = new StringBuilder("SELECT", 1024);
            if (distinct)
                sb.Append(" DISTINCT");
            // A count of 0 or less leaves out TOP, so all rows are returned.
            if (count > 0)
            {
                sb.Append(" TOP ");
                sb.Append(count);
            }
            sb.Append(" ");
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

                int token_pos;
                int cmp_pos = 0;
                // Starting after each =, < or >, scans forward to collect the operand. Outside
                // quotes, a space ends it once something has been collected, a ')' always ends it,
                // and further operator characters are skipped. Inside quotes every character is
                // kept. date_start and date_end record the positions of the opening and closing
                // quotes.
                while ((token_pos = where.IndexOfAny(compare_tokens, cmp_pos)) != -1)
                {
                    StringBuilder date_str = new StringBuilder();
                    bool in_string = false;

                    int d;
                    int date_start = -1;
                    int date_end = -1;
                    for (d = token_pos; ++d < where.Length; )
                    {
                        char c = where[d];

                        if (!in_string)
                        {
                            if (c == ' ')
                            {
                                if (date_str.Length > 0)
                                    break;
                            }
                            else if (c == ')')
                                break;
                            else if (c == '\'')
                            {
                                date_start = d;
                                in_string = true;
                            }
                            else if (c != '=' && c != '<' && c != '>')
                                date_str.Append(c);
                        }
                        else
                        {
                            if (c == '\'')
                            {
                                date_end = d;
                                in_string = false;
                            }
                            else
                                date_str.Append(c);
                        }
                    }
                    // The next operator search resumes where the operand scan stopped, so
                    // characters inside the operand are not taken as operators.
                    cmp_pos = d;

                    // Only an operand with a closing quote and more than 18 collected characters
                    // is examined. It counts as a date-time if it has exactly one space, two
                    // hyphens and two colons, i.e. the "yyyy-MM-dd HH:mm:ss" shape.
                    if (date_end != -1 && date_str.Length > 18)
                    {
                        int count_space = 0;
                        int count_minus = 0;
                        int count_colon = 0;

                        foreach (char ch in date_str.ToString().ToCharArray())
                        {
                            switch (ch)
                            {
                                case ' ' :
                                    count_space++;
                                    break;
                                case '-' :
                                    count_minus++;
                                    break;
                                case ':' :
                                    count_colon++;
                                    break;
                            }
                        }

                        // The quoted literal, quotes included, is replaced: x = 'yyyy-MM-dd
                        // HH:mm:ss' becomes x = {ts 'yyyy-MM-dd HH:mm:ss' }. The replacement is 6
                        // characters longer (5 + 3 added around the text versus 2 quotes removed),
                        // so cmp_pos is moved forward by 6 to stay past it.
                        if (count_space == 1 && count_minus == 2 && count_colon == 2)
                        {
                            where = where.Substring(0, date_start) + "{ts '" + date_str.ToString() + "' }" + where.Substring(date_end + 1);
                            cmp_pos += 6;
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
        /// Returns COUNT(*) cast to int, with an optional WHERE filter, or -1 on failure. On
        /// failure the failing command text is kept in last_cmd_text and only the exception message
        /// in last_error_str.
        /// </summary>
        public override int get_record_count(string table_name, string where)
        {
            int record_count = -1;

            try
            {
                StringBuilder sb = new StringBuilder("SELECT COUNT(*) FROM ");
                sb.Append(table_name);
                if (where != null)
                {
                    sb.Append(" WHERE ");
                    sb.Append(where);
                }
                current_cmd = oledb_con.CreateCommand();
                current_cmd.CommandText = sb.ToString();
                record_count = (int)current_cmd.ExecuteScalar();
            }
            catch (Exception e)
            {
                last_cmd_text = current_cmd.CommandText;
                last_error_str = e.Message;
            }

            current_cmd = null;
            return record_count;
        }

        /// <summary>
        /// The text comes from build_tsql_delete with the given count and filter. Unlike
        /// modify_record, success does not depend on any row being deleted; rows_affected holds the
        /// number removed.
        /// </summary>
        public override bool delete_record(string table_name, int count, string where_str)
        {
            bool success = false;

            try
            {
                current_cmd = oledb_con.CreateCommand();
                current_cmd.CommandText = build_tsql_delete(table_name, count, where_str);
                rows_affected = current_cmd.ExecuteNonQuery();
                success = true;
            }
            catch (Exception e)
            {
                last_cmd_text = current_cmd.CommandText;
                last_error_str = e.Message;
            }

            current_cmd = null;
            return success;
        }

        /// <summary>
        /// Passes 0 as the count to the three-argument overload.
        /// </summary>
        public override bool delete_record(string table_name, string where_str)
        {
            return delete_record(table_name, 0, where_str);
        }

        public override bool delete_ordered_records(string table_name, string column, int count, string where_str)
        {
            set_Not_Supported_error();
            return false;
        }

        /// <summary>
        /// Runs the batch's accumulated text, semicolon-separated DELETE statements, as one
        /// command. Success means only that no exception occurred.
        /// </summary>
        public override bool delete_record_many(DATABASE_DELETE_MANY delete_many)
        {
            bool success = false;

            try
            {
                current_cmd = oledb_con.CreateCommand();
                current_cmd.CommandText = delete_many.get_str();
                rows_affected = current_cmd.ExecuteNonQuery();
                success = true;
            }
            catch (Exception e)
            {
                last_error_str = e.ToString();
            }

            current_cmd = null;
            return success;
        }

        /// <summary>
        /// Moving file and base64 content between columns and streams is not supported here; every
        /// such overload sets the fatal "Not supported" error and returns false.
        /// </summary>
        public override bool save_file_to_column(string table_name, string where_str,
            string column_name, string file_name)
        {
            set_Not_Supported_error();
            return false;
        }

        public override bool save_base64_string_to_column(string table_name, string where_str,
            string column_name, StringReader sr)
        {
            set_Not_Supported_error();
            return false;
        }

        public override bool save_base64_string_to_column(string table_name, string where_str,
            string column_name, XmlTextReader tr)
        {
            set_Not_Supported_error();
            return false;
        }

        public override bool read_file_from_column(string table_name, string where_str,
            string column_name, string file_name)
        {
            set_Not_Supported_error();
            return false;
        }

        public override bool read_base64_string_from_column(string table_name,
            string where_str, string column_name, StringWriter sw)
        {
            set_Not_Supported_error();
            return false;
        }

        public override bool read_base64_string_from_column(string table_name,
            string where_str, string column_name, XmlTextWriter tw)
        {
            set_Not_Supported_error();
            return false;
        }

        public override bool read_base64_string_from_column(string table_name,
            string where_str, string column_name, XmlTextWriter tw,
            byte[] ignore_first_bytes)
        {
            set_Not_Supported_error();
            return false;
        }

        /// <summary>
        /// Starts a transaction by sending BEGIN TRANSACTION as SQL text rather than through an
        /// OleDbTransaction, so the provider's SQL dialect must accept that statement.
        /// end_transaction closes it the same way, sending COMMIT or ROLLBACK.
        /// </summary>
        public override bool begin_transaction()
        {
            bool success = false;

            try
            {
                current_cmd = oledb_con.CreateCommand();
                current_cmd.CommandText = "BEGIN TRANSACTION";
                current_cmd.ExecuteNonQuery();
                success = true;
            }
            catch (Exception e)
            {
                last_error_str = e.ToString();
            }

            current_cmd = null;
            return success;
        }

        public override bool end_transaction(bool commit)
        {
            bool success = false;

            try
            {
                current_cmd = oledb_con.CreateCommand();
                current_cmd.CommandText = commit ? "COMMIT TRANSACTION" : "ROLLBACK TRANSACTION";
                current_cmd.ExecuteNonQuery();
                success = true;
            }
            catch (Exception e)
            {
                last_error_str = e.ToString();
            }

            current_cmd = null;
            return success;
        }

        public override string get_dbg()
        {
            return "";
        }

        /// <summary>
        /// Cancels the command held in current_cmd, if any, and swallows any exception from Cancel.
        /// Commands already cleared, or obtained from create_command, are not affected.
        /// </summary>
        public override void abort()
        {
            if (current_cmd != null)
            {
                try
                {
                    current_cmd.Cancel();
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Produces "&lt;database&gt; on &lt;connection string&gt;", or just the stored connection
        /// string before any open has set the database name.
        /// </summary>
        public override string get_db_info()
        {
            if (m_database_name == null)
                return m_oledb_connection_str;

            return m_database_name + " on " + m_oledb_connection_str;
        }

        /// <summary>
        /// Credentials are appended only when the string contains neither "User ID=" nor
        /// "Integrated Security=". A null or empty user name appends blank "User ID=;Password=;";
        /// "*" appends nothing; any other name appends User ID and Password, with the password
        /// empty when null. Example: "Data Source=db" with user "u" and a null password becomes
        /// "Data Source=db;User ID=u;Password=;".
        /// </summary>
        public static string get_connection_string(string init_str,
            string user_name, string user_password)
        {
            if (!init_str.Contains("User ID=") &&
                    !init_str.Contains("Integrated Security="))
            {
                if (!String.IsNullOrEmpty(user_name))
                {
                    if (user_name != "*")
                    {
                        init_str += ";User ID=" + user_name + ";Password=";
                        if (user_password != null)
                            init_str += user_password;
                        init_str += ";";
                    }
                }
                else
                    init_str += ";User ID=;Password=;";
            }

            return init_str;
         }
  
        /// <summary>
        /// Rebuilds the connection string from the stored fields on every first open, so the
        /// connection always uses the values saved by connect_to_server.
        /// </summary>
        private void set_connection_string(string database_name)
        {
            oledb_con.ConnectionString = get_connection_string(
                    m_oledb_connection_str, m_user_name, m_user_password);

            m_database_name = database_name;
        }

        /// <summary>
        /// Executes current_cmd and flattens the rows of every result set into one array of
        /// object[] rows with no marker between sets. Each field is converted according to its OLE
        /// DB type name, and DBNull becomes null. Optional first_record is placed ahead of the rows
        /// read. Any exception, including an unhandled type, gives a null result with its text in
        /// last_error_str.
        /// </summary>
        private object[] execute_reader_and_return_data(object[] first_record)
        {
            object[] records_ret = null;

            try
            {
                List<object[]> records = new List<object[]>();
                bool records_empty = false;
                if (first_record != null)
                    records.Add(first_record);
                using (OleDbDataReader reader = current_cmd.ExecuteReader())
                {
                    // Cleared once the reader is open, so abort no longer reaches this command.
                    current_cmd = null;
                    // A single list is reused for every row; ToArray copies it into records before
                    // row.Clear empties it.
                    List<object> row = new List<object>();
                    do
                    {
                        while (reader.Read())
                        {
                            for (int i = 0; i < reader.FieldCount; i++)
                            {
                                if (reader.IsDBNull(i))
                                    row.Add(null);
                                else
                                {
                                    string field_type = reader.GetDataTypeName(i);

                                    // OleDbDataReader reports names such as "DBTYPE_WVARCHAR";
                                    // skipping the 7-character "DBTYPE_" prefix leaves "WVARCHAR"
                                    // for the switch.
                                    switch (field_type.Substring(7))
                                    {
                                        case "WCHAR":
                                        case "WVARCHAR":
                                        case "WLONGVARCHAR":
                                        case "CHAR":
                                        case "VARCHAR":
                                        case "LONGVARCHAR":
                                            {
                                                row.Add(reader.GetString(i));
                                                break;
                                            }

                                        case "I4":
                                        case "UI4":
                                            {
                                                row.Add(reader.GetInt32(i));
                                                break;
                                            }

                                        // When datetime_is_native is set, the DateTime is kept as
                                        // is. Otherwise it becomes "u"-format text ("yyyy-MM-dd
                                        // HH:mm:ssZ"): with datetime_is_local the Z is dropped,
                                        // and with include_milliseconds three millisecond digits
                                        // are added, before a restored Z when not local. Example:
                                        // 12:30:05.042, not local, with milliseconds gives "...
                                        // 12:30:05.042Z".
                                        case "DATE":
                                            {
                                                DateTime dt = reader.GetDateTime(i);
                                                if (datetime_is_native)
                                                    row.Add(dt);
                                                else
                                                {
                                                    if (!include_milliseconds)
                                                    {
                                                        if (!datetime_is_local)
                                                            row.Add(dt.ToString("u"));
                                                        else
                                                            row.Add(dt.ToString("u").TrimEnd(Z_array));
                                                    }
                                                    else if (!datetime_is_local)
                                                        row.Add(dt.ToString("u").TrimEnd(Z_array) +
                                                                "." + dt.Millisecond.ToString("D3") + "Z");
                                                    else
                                                        row.Add(dt.ToString("u").TrimEnd(Z_array) +
                                                                "." + dt.Millisecond.ToString("D3"));
                                                }
                                                break;
                                            }

                                        case "I8":
                                        case "UI8":
                                            {
                                                row.Add(reader.GetInt64(i));
                                                break;
                                            }

                                        case "I2":
                                        case "UI2":
                                            {
                                                row.Add(reader.GetInt16(i));
                                                break;
                                            }

                                        case "I1":
                                        case "UI1":
                                            {
                                                row.Add(reader.GetByte(i));
                                                break;
                                            }

                                        case "DECIMAL":
                                            {
                                                row.Add(reader.GetDecimal(i));
                                                break;
                                            }

                                        case "GUID":
                                            {
                                                row.Add(reader.GetGuid(i));
                                                break;
                                            }

                                        // These types come back as the reader's own boxed value,
                                        // for example bool, double, decimal for currency and
                                        // byte[] for the binary types.
                                        case "BOOL":
                                        case "R8":
                                        case "CY":
                                        case "BINARY":
                                        case "VARBINARY":
                                        case "LONGVARBINARY":
                                            {
                                                row.Add(reader.GetValue(i));
                                                break;
                                            }

                                        // Any other type name aborts the whole read; the catch
                                        // block below turns the exception into a null result.
                                        default:
                                            throw new Exception("Unhandled type: " + field_type);
                                    }
                                }
                            }
                            // A row with no fields, read while nothing has been collected yet,
                            // marks the result as empty, and no later rows are added after that.
                            if (!records_empty)
                            {
                                if (records.Count == 0 && row.Count == 0)
                                    records_empty = true;
                                else
                                    records.Add(row.ToArray());
                            }
                            row.Clear();
                        }
                    } while (reader.NextResult());
                    reader.Close();
                }
                records_ret = records.ToArray();
            }
            catch (Exception e)
            {
                current_cmd = null;
                last_error_str = e.ToString();
            }

            return records_ret;
        }

        /// <summary>
        /// Shared by every unsupported member: sets the message and marks the error as Fatal.
        /// </summary>
        private void set_Not_Supported_error()
        {
            last_error_str = "Not supported";
            last_error_type = ERROR_TYPE.Fatal;
        }

        /// <summary>
        /// Null means success; every non-null exception is classified Fatal, with no other category
        /// used for OLE DB.
        /// </summary>
        public override TalriVia.DATABASE_UTIL.ERROR_TYPE get_error_type(Exception e)
        {
            if (null == e)
                return ERROR_TYPE.Success;

            return ERROR_TYPE.Fatal;
        }
    }
}
