/*
 * Implements DATABASE_UTIL for MySQL and MariaDB. connect_to_server builds one MySqlConnection
 * from the remembered server, user, password, database and timeout. open_connection and
 * close_connection nest around that connection using a counter. Every statement is built by
 * command, which records the statement text and the running command so abort can cancel it.
 * execute, scalar and read catch all exceptions and store them through set_last_error as text plus
 * a Failover, Retry or Fatal type, then return false or null. Callers therefore test the return
 * value and then read last_error_type. Update-style calls also turn zero affected rows into a
 * fatal "Record not found".
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Text;
using System.Threading;
using System.Xml;
using MySqlConnector;

namespace TalriVia
{
    /// <summary>
    /// The MySQL / MariaDB back end of DATABASE_UTIL, on the MySqlConnector client. Where the
    /// callers hand in SQL text (where clauses, values, column definitions) it is used as given,
    /// as in SQL_UTIL; the statements written here take their values as parameters.
    /// </summary>
    public class MySQL_UTIL : DATABASE_UTIL
    {
        /// <summary>
        /// The m_ fields remember the connection settings, so open_connection can rebuild the
        /// connection string when only the database changes.
        /// </summary>
        private string m_server_name;
        private string m_user_name;
        private string m_user_password;
        private string m_database_name;
        private bool m_use_pooled_connections;
        private int m_connect_timeout_seconds;

        /// <summary>
        /// Set by connect_to_server and used by every command, so connect_to_server has to be
        /// called before any other member.
        /// </summary>
        public MySqlConnection sql_con;
        /// <summary>
        /// The command currently running, or null between statements. abort reads it to cancel a
        /// running statement.
        /// </summary>
        public MySqlCommand current_cmd;

        public MySQL_UTIL(bool use_pooled_connections)
        {
            db_type = DATABASE_TYPE.MYSQL;
            m_use_pooled_connections = use_pooled_connections;
            // Counts open_connection calls that have not yet been matched by a close_connection
            // call.
            open_connection_count = 0;
        }

        /// <summary>
        /// True when the MySQL client assembly can be loaded beside the program.
        /// </summary>
        public static bool is_MySQL_connector_installed()
        {
            try
            {
                // Loading by simple name throws when the assembly can't be found, and the catch
                // turns that into false.
                return System.Reflection.Assembly.Load("MySqlConnector") != null;
            }
            catch
            {
                return false;
            }
        }

        public static string get_connection_string(string server_name, string user_name, string user_password, string database_name, bool pooling, int connect_seconds)
        {
            // Only the parts that were given go into the connection string. An empty user or
            // database is left out, so the client defaults apply. A null password is left out, but
            // an empty password is set. A connect_seconds of 0 keeps the client's default timeout.
            MySqlConnectionStringBuilder sb = new MySqlConnectionStringBuilder();
            sb.Server = server_name;
            if (!string.IsNullOrEmpty(user_name)) sb.UserID = user_name;
            if (user_password != null) sb.Password = user_password;
            if (!string.IsNullOrEmpty(database_name)) sb.Database = database_name;
            sb.Pooling = pooling;
            if (connect_seconds != 0) sb.ConnectionTimeout = (uint)connect_seconds;
            return sb.ConnectionString;
        }

        public override string init_server(string server_name)
        {
            return init_server(server_name, null, null, 0);
        }

        public override string init_server(string server_name, string user_name, string user_password)
        {
            return init_server(server_name, user_name, user_password, 0);
        }

        /// <summary>
        /// Returns the server's version string, or null (last_error_str set) when it can't log in.
        /// </summary>
        public override string init_server(string server_name, string user_name, string user_password, int connect_timeout_seconds)
        {
            string retval = null;
            last_error_type = ERROR_TYPE.Success;
            // Connects without a database, so a login can be tested before the database exists;
            // open_connection(null) keeps it that way.
            if (connect_to_server(server_name, user_name, user_password, null, connect_timeout_seconds) && open_connection(null))
            {
                // scalar returns null on failure with the error already set, leaving retval null.
                // The connection is closed in either case.
                object version = scalar("SELECT VERSION()");
                if (version != null) retval = version.ToString();
                close_connection();
            }
            return retval;
        }

        public override bool connect_to_server(string server_name, string database_name)
        {
            return connect_to_server(server_name, null, null, database_name, 0);
        }

        public override bool connect_to_server(string server_name, string user_name, string user_password, string database_name)
        {
            return connect_to_server(server_name, user_name, user_password, database_name, 0);
        }

        public override bool connect_to_server(string server_name, string user_name, string user_password, string database_name, int connect_timeout_seconds)
        {
            try
            {
                // The assignments inside the call remember each setting as it is passed. Any
                // exception here comes from building the connection or its string; the server is
                // not contacted until open_connection.
                sql_con = new MySqlConnection(get_connection_string(m_server_name = server_name, m_user_name = user_name, m_user_password = user_password, m_database_name = database_name, m_use_pooled_connections, m_connect_timeout_seconds = connect_timeout_seconds));
                // A new connection resets the nesting count, so opens still pending on an earlier
                // connection are forgotten.
                open_connection_count = 0;
                return true;
            }
            catch (Exception ex)
            {
                set_last_error(ex);
            }
            return false;
        }

        /// <summary>
        /// Opens on the first call and counts the others; a null database keeps the one the
        /// connection was made for.
        /// </summary>
        public override bool open_connection(string database_name)
        {
            last_error_type = ERROR_TYPE.Success;
            try
            {
                // Only the outermost open does real work. Nested calls just raise the count and
                // ignore their database_name. For example, open("a") followed by open("b") leaves
                // the connection on "a".
                if (open_connection_count == 0)
                {
                    // Choosing a different database rebuilds the connection string with that
                    // database and remembers it.
                    if (database_name != null && database_name != m_database_name)
                    {
                        sql_con.ConnectionString = get_connection_string(m_server_name, m_user_name, m_user_password, m_database_name = database_name, m_use_pooled_connections, m_connect_timeout_seconds);
                    }
                    // A connection not in the Closed state, for example a broken one, is closed
                    // first so Open always starts from a closed connection.
                    if (sql_con.State != ConnectionState.Closed) sql_con.Close();
                    sql_con.Open();
                }
                // The count rises only when opening succeeds. On failure the count is unchanged
                // and the error is stored.
                open_connection_count++;
                return true;
            }
            catch (Exception ex)
            {
                set_last_error(ex);
            }
            return false;
        }

        public override bool open_connection_with_retries(string database_name, int retry_count)
        {
            // retry_count is the total number of attempts. With 3, open is tried three times with
            // a one-second sleep after each of the first two failures, then false is returned.
            // With 0 or 1, it is tried once.
            int loop_count = 0;
            while (!open_connection(database_name))
            {
                if (++loop_count >= retry_count) return false;
                Thread.Sleep(1000);
            }
            return true;
        }

        public override bool close_connection()
        {
            try
            {
                // Only the close that balances the first open really closes the connection. For
                // example: open, open, close leaves the count at 1 and the connection open; a
                // second close brings it to 0 and closes it. Extra closes past zero reset the
                // count to 0, so the next open opens the connection again.
                if (--open_connection_count <= 0)
                {
                    sql_con.Close();
                    open_connection_count = 0;
                }
                return true;
            }
            catch (Exception ex)
            {
                set_last_error(ex);
            }
            return false;
        }

        public override SMALL_PROPS[] get_databases()
        {
            return names("SHOW DATABASES", null);
        }

        public override SMALL_PROPS[] get_tables()
        {
            // DATABASE() limits the list to the current database, and the TABLE_TYPE filter leaves
            // out views.
            return names("SELECT TABLE_NAME FROM information_schema.TABLES WHERE TABLE_SCHEMA=DATABASE() AND TABLE_TYPE='BASE TABLE'", null);
        }

        public override bool find_database(string database_name)
        {
            // The name is bound as a parameter. An empty result means the database was not found.
            // A failed query also gives false, with the error set.
            SMALL_PROPS[] found = names("SELECT SCHEMA_NAME FROM information_schema.SCHEMATA WHERE SCHEMA_NAME=@database_name", new object[] { "@database_name", database_name });
            return found != null && found.Length > 0;
        }

        /// <summary>
        /// MySQL keeps its own files, so the file name and size are not used.
        /// </summary>
        public override bool create_database(string database_name, string database_file_name, int initial_size_mb)
        {
            // quote_name backtick-quotes the name, so any character is allowed in it.
            return execute("CREATE DATABASE " + quote_name(database_name));
        }

        public override bool delete_database(string database_name)
        {
            return execute("DROP DATABASE " + quote_name(database_name));
        }

        public override bool change_database(string database_name)
        {
            try
            {
                // Needs an open connection. The new name is remembered for get_db_info.
                sql_con.ChangeDatabase(m_database_name = database_name);
                return true;
            }
            catch (Exception ex)
            {
                set_last_error(ex);
            }
            return false;
        }

        public override bool create_table(string table_name, string[] columns)
        {
            return create_table(table_name, columns, null);
        }

        public override bool create_table(string table_name, string[] columns, string suffix)
        {
            // Each column entry is a full column definition, and the suffix follows the closing
            // parenthesis. For example, ("t", ["id INT", "name VARCHAR(20)"], null) gives "CREATE
            // TABLE t (id INT,name VARCHAR(20))".
            string sql_cmd_str = "CREATE TABLE " + table_name + " (" + string.Join(",", columns) + ")";
            if (!string.IsNullOrEmpty(suffix)) sql_cmd_str += " " + suffix;
            return execute(sql_cmd_str);
        }

        public override bool delete_table(string table_name)
        {
            return execute("DROP TABLE " + table_name);
        }

        public override SMALL_PROPS[] get_columns(string table_name)
        {
            // COALESCE gives the character length for text columns, the precision for numeric
            // columns, and 0 otherwise.
            object[] rows = read("SELECT COLUMN_NAME, DATA_TYPE, COALESCE(CHARACTER_MAXIMUM_LENGTH, NUMERIC_PRECISION, 0), COLUMN_DEFAULT FROM information_schema.COLUMNS WHERE TABLE_SCHEMA=DATABASE() AND TABLE_NAME=@table_name ORDER BY ORDINAL_POSITION",
                                 new object[] { "@table_name", table_name });
            if (rows == null) return null;
            List<SMALL_PROPS> columns = new List<SMALL_PROPS>();
            foreach (object[] row in rows)
            {
                SMALL_PROPS props = new SMALL_PROPS();
                props.Add(prop_Name, row[0]);
                props.Add(prop_Type, row[1]);
                // The longest text types report lengths larger than an int can hold, so the size
                // is capped at int.MaxValue.
                props.Add(prop_Size, (int)Math.Min(Convert.ToInt64(row[2]), int.MaxValue));
                props.Add(prop_Default, row[3]);
                columns.Add(props);
            }
            return columns.ToArray();
        }

        public override bool add_column(string table_name, string column)
        {
            return execute("ALTER TABLE " + table_name + " ADD " + column);
        }

        public override bool modify_column(string table_name, string column)
        {
            return execute("ALTER TABLE " + table_name + " MODIFY COLUMN " + column);
        }

        public override bool delete_column(string table_name, string column)
        {
            return execute("ALTER TABLE " + table_name + " DROP COLUMN " + column);
        }

        public override bool add_unique_to_column(string table_name, string column)
        {
            return execute("ALTER TABLE " + table_name + " ADD UNIQUE (" + column + ")");
        }

        public override bool add_record(string table_name, string[] columns, string[] values, out object identity)
        {
            // The insert and LAST_INSERT_ID() run as one command text. The insert returns no rows,
            // so the scalar is the new id. The result is null on failure.
            identity = scalar(insert_str(table_name, columns, values) + ";SELECT LAST_INSERT_ID()");
            return identity != null;
        }

        public override int add_record(string table_name, string[] columns, string[] values)
        {
            object identity;
            // Returns -1 when the insert fails.
            return add_record(table_name, columns, values, out identity) ? Convert.ToInt32(identity) : -1;
        }

        public override bool add_record_no_identity_column(string table_name, string[] columns, string[] values)
        {
            return execute(insert_str(table_name, columns, values));
        }

        public override object[] add_record_many(DATABASE_ADD_MANY add_many)
        {
            // The batch text from add_many is read as rows, so any values its statements select
            // come back as records.
            return read(add_many.get_str(), null);
        }

        public override bool add_record_many_no_identity_column(DATABASE_ADD_MANY add_many)
        {
            return execute(add_many.get_str());
        }

        public override bool modify_record(string table_name, string where_str, string[] columns, string[] values)
        {
            // Values are SQL literal text placed after each column name. For example, columns [a,
            // b] with values ["1", "'x'"] give "UPDATE t SET a=1,b='x'". A null where_str updates
            // every row.
            StringBuilder sb = new StringBuilder("UPDATE " + table_name + " SET ");
            for (int i = 0; i < columns.Length; i++)
            {
                if (i > 0) sb.Append(',');
                sb.Append(columns[i]).Append('=').Append(values[i]);
            }
            if (where_str != null) sb.Append(" WHERE ").Append(where_str);
            return execute_found(sb.ToString());
        }

        public override bool modify_record_many(DATABASE_MODIFY_MANY modify_many)
        {
            return execute_found(modify_many.get_str());
        }

        public override object[] query(string table_name, int count, string[] columns, string where, string[] order_by)
        {
            return query(table_name, count, columns, null, where, order_by);
        }

        /// <summary>
        /// MySQL has no table hints, so "with" is not used.
        /// </summary>
        public override object[] query(string table_name, int count, string[] columns, string with, string where, string[] order_by)
        {
            // A count above 0 becomes a LIMIT; 0 returns every matching row.
            return read(make_query_str(table_name, false, count, columns, where, order_by), null);
        }

        public override object[] query(string query_str)
        {
            return read(query_str, null);
        }

        public override object[] query_distinct(string table_name, int count, string[] columns, string where, string[] order_by)
        {
            return query_distinct(table_name, count, columns, null, where, order_by);
        }

        public override object[] query_distinct(string table_name, int count, string[] columns, string with, string where, string[] order_by)
        {
            return read(make_query_str(table_name, true, count, columns, where, order_by), null);
        }

        public override int get_record_count(string table_name)
        {
            return get_record_count(table_name, null);
        }

        public override int get_record_count(string table_name, string where_str)
        {
            // Returns -1 when the count can't be read.
            object count = scalar("SELECT COUNT(*) FROM " + table_name + (where_str != null ? " WHERE " + where_str : ""));
            return count != null ? Convert.ToInt32(count) : -1;
        }

        public override bool delete_record(string table_name, string where_str)
        {
            return delete_record(table_name, 0, where_str);
        }

        public override bool delete_record(string table_name, int count, string where_str)
        {
            // A count of 0 deletes every matching row; a larger count adds a LIMIT.
            return execute("DELETE FROM " + table_name + (where_str != null ? " WHERE " + where_str : "") + (count > 0 ? " LIMIT " + count : ""));
        }

        public override bool delete_ordered_records(string table_name, string column, int count, string where_str)
        {
            // Deletes the first count rows in column order. The LIMIT is always added, so a count
            // of 0 deletes nothing.
            return execute("DELETE FROM " + table_name + (where_str != null ? " WHERE " + where_str : "") + " ORDER BY " + column + " LIMIT " + count);
        }

        public override bool delete_record_many(DATABASE_DELETE_MANY delete_many)
        {
            return execute(delete_many.get_str());
        }

        public override bool save_file_to_column(string table_name, string where_str, string column_name, string file_name)
        {
            try
            {
                // The file is read inside the try, so a missing or unreadable file is reported
                // through last_error as well.
                return save_bytes(table_name, where_str, column_name, File.ReadAllBytes(file_name));
            }
            catch (Exception ex)
            {
                set_last_error(ex);
            }
            return false;
        }

        public override bool save_base64_string_to_column(string table_name, string where_str, string column_name, StringReader sr)
        {
            try
            {
                // Text that is not valid base64 throws a FormatException, which the catch turns
                // into false.
                return save_bytes(table_name, where_str, column_name, Convert.FromBase64String(sr.ReadToEnd()));
            }
            catch (Exception ex)
            {
                set_last_error(ex);
            }
            return false;
        }

        public override bool save_base64_string_to_column(string table_name, string where_str, string column_name, XmlTextReader tr)
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                char[] buffer = new char[4096];
                int n;
                while ((n = tr.ReadChars(buffer, 0, buffer.Length)) > 0) sb.Append(buffer, 0, n);
                return save_bytes(table_name, where_str, column_name, Convert.FromBase64String(sb.ToString()));
            }
            catch (Exception ex)
            {
                set_last_error(ex);
            }
            return false;
        }

        public override bool read_file_from_column(string table_name, string where_str, string column_name, string file_name)
        {
            // read_bytes has already set the error when it returns null.
            byte[] data = read_bytes(table_name, where_str, column_name);
            if (data == null) return false;
            try
            {
                File.WriteAllBytes(file_name, data);
                return true;
            }
            catch (Exception ex)
            {
                set_last_error(ex);
            }
            return false;
        }

        public override bool read_base64_string_from_column(string table_name, string where_str, string column_name, StringWriter sw)
        {
            byte[] data = read_bytes(table_name, where_str, column_name);
            if (data == null) return false;
            sw.Write(Convert.ToBase64String(data));
            return true;
        }

        public override bool read_base64_string_from_column(string table_name, string where_str, string column_name, XmlTextWriter tw)
        {
            return read_base64_string_from_column(table_name, where_str, column_name, tw, null);
        }

        /// <summary>
        /// Writes nothing when the stored data is exactly ignore_first_bytes.
        /// </summary>
        public override bool read_base64_string_from_column(string table_name, string where_str, string column_name, XmlTextWriter tw, byte[] ignore_first_bytes)
        {
            byte[] data = read_bytes(table_name, where_str, column_name);
            if (data == null) return false;
            // Structural equality compares the two arrays byte by byte. Output is suppressed only
            // when the whole stored value equals ignore_first_bytes. Stored {1,2} with ignore
            // {1,2} writes nothing and still returns true, while stored {1,2,3} is written in
            // full.
            if (ignore_first_bytes == null || !((System.Collections.IStructuralEquatable)data).Equals(ignore_first_bytes, System.Collections.StructuralComparisons.StructuralEqualityComparer))
            {
                // WriteRaw writes without escaping, which base64 text never needs in XML.
                tw.WriteRaw(Convert.ToBase64String(data));
            }
            return true;
        }

        public override bool begin_transaction()
        {
            // Both transaction statements run on sql_con, so the connection has to stay open
            // between begin_transaction and end_transaction for the statements in between to be
            // part of the transaction.
            return execute("START TRANSACTION");
        }

        public override bool end_transaction(bool commit)
        {
            return execute(commit ? "COMMIT" : "ROLLBACK");
        }

        public override string get_dbg()
        {
            StringBuilder sb = new StringBuilder("DEBUG -------------------------\r\n");
            // SHOW WARNINGS lists the warnings of the last statement on this connection. If the
            // query itself fails, the stored error text is shown instead.
            object[] rows = read("SHOW WARNINGS", null);
            if (rows != null)
            {
                // Each warning row becomes one line of comma-separated fields, with null fields
                // shown as "<no data>".
                foreach (object[] row in rows) sb.Append(string.Join(",  ", Array.ConvertAll(row, o => o == null ? "<no data>" : o.ToString()))).Append("\r\n");
            }
            else
            {
                sb.Append("EXCEPTION -----------------------\r\n" + last_error_str + "\r\n");
            }
            return sb.ToString();
        }

        public override void abort()
        {
            try
            {
                // The field is copied once so it can't become null between the check and Cancel.
                // Errors from Cancel are ignored.
                MySqlCommand cmd = current_cmd;
                if (cmd != null) cmd.Cancel();
            }
            catch (Exception)
            {
            }
        }

        public override string get_db_info()
        {
            // For example "faxdb on srv1", or just the server name when no database was given.
            return m_database_name != null ? m_database_name + " on " + m_server_name : m_server_name;
        }

        public override DbCommand create_command()
        {
            return sql_con.CreateCommand();
        }

        public override string augment_exception_ToString(Exception e)
        {
            MySqlException mex = e as MySqlException;
            // MySQL errors get the server error number and the classified error type appended on
            // separate lines.
            return mex == null ? e.ToString() : e.ToString() + string.Format("{0}Number={1}{0}ErrorType={2}", Environment.NewLine, mex.Number, get_error_type(e));
        }

        /// <summary>
        /// Lost or refused connections are for failover, a deadlock or lock wait for a retry,
        /// everything else is fatal.
        /// </summary>
        public override ERROR_TYPE get_error_type(Exception e)
        {
            if (e == null) return ERROR_TYPE.Success;
            MySqlException mex = e as MySqlException;
            if (mex == null) return ERROR_TYPE.Fatal;
            // Connection loss, refusal, shutdown and interrupted queries map to Failover, deadlock
            // and lock wait timeout map to Retry, and anything else is Fatal.
            switch (mex.ErrorCode)
            {
                case MySqlErrorCode.UnableToConnectToHost:
                case MySqlErrorCode.ConnectionCountError:
                case MySqlErrorCode.ServerShutdown:
                case MySqlErrorCode.QueryInterrupted:
                    return ERROR_TYPE.Failover;
                case MySqlErrorCode.LockDeadlock:
                case MySqlErrorCode.LockWaitTimeout:
                    return ERROR_TYPE.Retry;
                default:
                    return ERROR_TYPE.Fatal;
            }
        }

        void set_last_error(Exception e)
        {
            last_error_str = augment_exception_ToString(e);
            last_error_type = get_error_type(e);
        }

        static string quote_name(string name)
        {
            // Backticks inside the name are doubled; for example a`b becomes `a``b`.
            return "`" + name.Replace("`", "``") + "`";
        }

        static string insert_str(string table_name, string[] columns, string[] values)
        {
            return "INSERT INTO " + table_name + " (" + string.Join(",", columns) + ") VALUES (" + string.Join(",", values) + ")";
        }

        /// <summary>
        /// For example ("t", false, 10, [a, b], "x=1", [a]) gives "SELECT a,b FROM t WHERE x=1
        /// ORDER BY a LIMIT 10". An empty where is left out.
        /// </summary>
        static string make_query_str(string table_name, bool distinct, int count, string[] columns, string where, string[] order_by)
        {
            StringBuilder sb = new StringBuilder(distinct ? "SELECT DISTINCT " : "SELECT ");
            sb.Append(string.Join(",", columns)).Append(" FROM ").Append(table_name);
            if (!string.IsNullOrEmpty(where)) sb.Append(" WHERE ").Append(where);
            if (order_by != null) sb.Append(" ORDER BY ").Append(string.Join(",", order_by));
            if (count > 0) sb.Append(" LIMIT ").Append(count);
            return sb.ToString();
        }

        /// <summary>
        /// A command on the open connection; parameters come as name/value pairs.
        /// </summary>
        MySqlCommand command(string text, object[] parameters)
        {
            // The command is kept in current_cmd so abort can cancel it, and every caller clears
            // it afterwards. The text is also kept in last_cmd_text.
            current_cmd = sql_con.CreateCommand();
            current_cmd.CommandText = last_cmd_text = text;
            // A command_timeout_seconds of -1 keeps the client's default timeout.
            if (command_timeout_seconds != -1) current_cmd.CommandTimeout = command_timeout_seconds;
            for (int i = 0; parameters != null && i < parameters.Length; i += 2)
            {
                // Parameters come as name/value pairs, such as {"@a", 1, "@b", null}. A null value
                // is sent as DBNull, which becomes SQL NULL.
                current_cmd.Parameters.AddWithValue((string)parameters[i], parameters[i + 1] ?? DBNull.Value);
            }
            return current_cmd;
        }

        bool execute(string text)
        {
            bool retval = false;
            try
            {
                // rows_affected is kept for execute_found.
                rows_affected = command(text, null).ExecuteNonQuery();
                retval = true;
            }
            catch (Exception ex)
            {
                set_last_error(ex);
            }
            // Cleared after both success and failure, so abort never cancels a finished command.
            current_cmd = null;
            return retval;
        }

        bool execute_found(string text)
        {
            if (!execute(text)) return false;
            // An UPDATE that matches no rows succeeds with rows_affected 0 and is turned into a
            // Fatal "Record not found".
            if (rows_affected > 0) return true;
            last_error_str = "Record not found";
            last_error_type = ERROR_TYPE.Fatal;
            return false;
        }

        object scalar(string text)
        {
            object retval = null;
            try
            {
                retval = command(text, null).ExecuteScalar();
            }
            catch (Exception ex)
            {
                set_last_error(ex);
            }
            current_cmd = null;
            return retval;
        }

        /// <summary>
        /// Every row of every result as object[]; NULL becomes null, and dates become strings as
        /// include_milliseconds / datetime_is_local / datetime_is_native say, as in SQL_UTIL.
        /// </summary>
        object[] read(string text, object[] parameters)
        {
            object[] retval = null;
            try
            {
                List<object[]> records = new List<object[]>();
                using (MySqlDataReader dr = command(text, parameters).ExecuteReader())
                {
                    // The do/while reads every result set of a multi-statement text and collects
                    // the rows of all of them into one list.
                    do
                    {
                        while (dr.Read())
                        {
                            object[] fields = new object[dr.FieldCount];
                            for (int i = 0; i < dr.FieldCount; i++)
                            {
                                object value = dr.IsDBNull(i) ? null : dr.GetValue(i);
                                if (value is DateTime && !datetime_is_native)
                                {
                                    DateTime dt = (DateTime)value;
                                    // The "u" format gives "yyyy-MM-dd HH:mm:ssZ". The Z is
                                    // trimmed so milliseconds can be appended, then added back
                                    // unless datetime_is_local is set.
                                    string s = dt.ToString("u").TrimEnd('Z');
                                    if (include_milliseconds) s += "." + dt.Millisecond.ToString("D3");
                                    value = datetime_is_local ? s : s + "Z";
                                }
                                fields[i] = value;
                            }
                            records.Add(fields);
                        }
                    } while (dr.NextResult());
                }
                // A query with no rows gives an empty array; null means an error.
                retval = records.ToArray();
            }
            catch (Exception ex)
            {
                set_last_error(ex);
            }
            current_cmd = null;
            return retval;
        }

        /// <summary>
        /// Keeps only the first column of each row, stored as prop_Name. Returns null when read
        /// fails.
        /// </summary>
        SMALL_PROPS[] names(string text, object[] parameters)
        {
            object[] rows = read(text, parameters);
            if (rows == null) return null;
            List<SMALL_PROPS> list = new List<SMALL_PROPS>();
            foreach (object[] row in rows)
            {
                SMALL_PROPS props = new SMALL_PROPS();
                props.Add(prop_Name, row[0]);
                list.Add(props);
            }
            return list.ToArray();
        }

        bool save_bytes(string table_name, string where_str, string column_name, byte[] data)
        {
            bool retval = false;
            try
            {
                // The bytes are bound as a parameter. The WHERE is always added, so where_str is
                // required. Success means at least one row was updated.
                retval = command("UPDATE " + table_name + " SET " + column_name + "=@data WHERE " + where_str, new object[] { "@data", data }).ExecuteNonQuery() > 0;
                if (!retval)
                {
                    last_error_str = "Record not found";
                    last_error_type = ERROR_TYPE.Fatal;
                }
            }
            catch (Exception ex)
            {
                set_last_error(ex);
            }
            current_cmd = null;
            return retval;
        }

        byte[] read_bytes(string table_name, string where_str, string column_name)
        {
            // The error is reset first so a null from scalar can be told apart. A failed query
            // keeps its own error. A missing row, or a value that is not binary such as NULL,
            // becomes "Record not found".
            last_error_type = ERROR_TYPE.Success;
            object data = scalar("SELECT " + column_name + " FROM " + table_name + " WHERE " + where_str);
            if (data is byte[]) return (byte[])data;
            if (last_error_type == ERROR_TYPE.Success)
            {
                last_error_str = "Record not found";
                last_error_type = ERROR_TYPE.Fatal;
            }
            return null;
        }
    }
}
