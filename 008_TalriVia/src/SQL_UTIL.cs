/*
 * Wraps one SqlConnection to run SQL Server work behind the DATABASE_UTIL operations: building
 * connection strings, opening and closing with a reference count, running schema and record
 * commands built as T-SQL text, and moving large column values in chunks. sql_con is only created
 * in connect_to_server, which init_server also calls, so that call has to come before any other
 * command method. Most operations keep the command they run in current_cmd so abort can cancel it,
 * and clear it afterwards. On failure most of them copy the command text into last_cmd_text and
 * let set_last_error classify the exception into last_error_str and last_error_type, then return
 * false or null instead of throwing. Query results arrive from execute_reader_and_return_data as
 * an array of per-row object arrays, while the nested WRITE_TO_IMAGE and READ_FROM_IMAGE classes
 * stream one row's column through fixed buffers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Text;
using System.Xml;
using System.IO;
using System.Threading;

namespace TalriVia
{
    /// <summary>
    /// Every method shares the instance state: sql_con, current_cmd and the open counter. Two calls
    /// running at once on one instance would overwrite each other's current_cmd and counter.
    /// </summary>
    public class SQL_UTIL : DATABASE_UTIL
    {
        /// <summary>
        /// When this is set it alone decides the ERROR_TYPE for every SqlException number in
        /// get_error_info. The retry and failover arrays, errors_are_fatal and unhandled_error_type
        /// are then not consulted.
        /// </summary>
        public static GET_ERROR_TYPE_CALLBACK get_error_type_callback;
        /// <summary>
        /// Only consulted when no callback is set, the number is in neither list, and
        /// unhandled_error_type is something other than Success or Fatal. A match then forces
        /// Fatal. Null is allowed and means no overrides.
        /// </summary>
        public static int[] errors_are_fatal;
        /// <summary>
        /// Passed to TrimEnd to strip the trailing 'Z' that the "u" DateTime format appends, when
        /// datetimes are reported as local time.
        /// </summary>
        private static char[] Z_array = new char[] { 'Z' };
        /// <summary>
        /// Numbers classified as Retry. This list is checked before errors_for_failover, so a
        /// number listed in both counts as Retry. The array is public and static, so it can be
        /// replaced for every instance at once.
        /// </summary>
        public static int[] errors_for_retry =
        {
            4060, // login failed
            10928, 10929, // Resource limit.
            40197, // Service unavailable. 
            40501, // Service is currently busy. 
            40613 // Database not currently available. 
        };
        /// <summary>
        /// Numbers classified as Failover, but only when no callback is set and the number is not
        /// already in errors_for_retry.
        /// </summary>
        public static int[] errors_for_failover =
        {
            // See list of common status codes at https://msdn.microsoft.com/en-us/library/cc645603.aspx
            5, // The login is from an untrusted domain and cannot be used with Windows authentication
            53, // Cannot open device "D:" (or "E:" etc)
            54, // Too many open files 
            55, // Cannot open device "D:" due to an I/O error 
            59, // A network-related or instance-specific error occurred while establishing a connection to SQL Server.
            64, // A connection was successfully established with the server, but then an error occurred during the login process.
            65, // An internal failure has occurred. Contact Technical Support 
            66, // An internal failure has occurred. 
            67, // Could not connect because the maximum number of '%d' users are already connected
            88,
            121, // OS Semaphore timeout
            230, // SELECT permission denied on object

            // Basic connection issues.
            // (From Summary Of MDAC 2.7 SQLOLEDB Errors.)
            231, // Could not create connection to database server. Reason: %ls.
            232, // Could not set connection timeout. Reason: %ls.
            233, // Could not set trust credentials. Reason: %ls.

            //TCP
            10035, 10051, 10052, 10053, 10054, 10060, 10061, 10064, 10065, 10091, 10108, 10112,

            //Network
            11001, 11002, 11004,

            18452, // Login failed.
            18456, // Cannot open user default database. Login failed. Could not open a connection.  To create the database, see the "Configuring user accounts" topic in Books Online.

            //A connection could not be established to the database. Try connecting later.
            18470, 40532, 40615, 40620, 40627, 40640, 40641, 40642, 40648, 40671, 45168, 45169,

            //A connection to the database cannot be established. Try connecting later.
            40544,

            //To prevent network issues, please wait a few seconds and retry the connection.
            40549
        };
        /// <summary>
        /// Classification for numbers found in neither list. Success and Fatal both produce Fatal,
        /// so an unrecognised SQL error is never reported as Success. Any other value is returned
        /// as it is, unless errors_are_fatal lists the number.
        /// </summary>
        public static ERROR_TYPE unhandled_error_type = ERROR_TYPE.Fatal;

        /// <summary>
        /// The parameterless constructor enables connection pooling; the other constructor lets the
        /// caller choose.
        /// </summary>
        public SQL_UTIL()
        {
            init(true);
        }

        public SQL_UTIL(bool use_pooled_connections)
        {
            init(use_pooled_connections);
        }

        /// <summary>
        /// Resets the instance to an unconnected state. m_database_name starts null, so a first
        /// open_connection(null) sees no change of database and keeps the connection string that
        /// connect_to_server built.
        /// </summary>
        private void init(bool use_pooled_connections)
        {
            db_type = DATABASE_TYPE.MSSQL;
            m_use_pooled_connections = use_pooled_connections;
            open_connection_count = 0;
            m_database_name = null;
            current_cmd = null;
        }

        /// <summary>
        /// Null credentials make get_connection_string use Integrated Security, and a timeout of 0
        /// adds no Connect Timeout, so the driver default applies.
        /// </summary>
        public override string init_server(string server_name)
        {
            return init_server(server_name, null, null, 0);
        }

        public override string init_server(string server_name, string user_name, string user_password)
        {
            return init_server(server_name, user_name, user_password, 0);
        }

        public override string init_server(string server_name, string user_name, string user_password, int connect_timeout_seconds)
        {
            string retval = null;
            // Snapshot of the counter before the attempt. The catch closes only if this call's
            // open_connection actually raised the counter, so a failure before or during the open
            // cannot unbalance an outer caller's count.
            int retval_int = open_connection_count;

            // Cleared up front so an error left by an earlier call doesn't remain once this call
            // succeeds.
            last_error_type = ERROR_TYPE.Success;
            try
            {
                if (connect_to_server(server_name, user_name, user_password, null, connect_timeout_seconds))
                {
                    current_cmd = sql_con.CreateCommand();
                    current_cmd.CommandText = "SELECT @@VERSION";
                    // Passing null makes open_connection rebuild the connection string without a
                    // database if an earlier call had applied one. This only happens while the
                    // counter is 0.
                    if (open_connection(null))
                    {
                        using (SqlDataReader dr = current_cmd.ExecuteReader())
                        {
                            // Cleared once the reader is open, because the query has already run
                            // and abort has nothing left to cancel.
                            current_cmd = null;
                            // With no row the method returns null even though no error is
                            // recorded.
                            if (dr.Read()) retval = dr.GetString(0);
                            dr.Close();
                        }
                        close_connection();
                    }
                }
            }
            catch (Exception ex)
            {
                current_cmd = null;
                if (open_connection_count > retval_int)
                {
                    close_connection();
                }
                set_last_error(ex);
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

        /// <summary>
        /// Only builds a new SqlConnection object and never opens it. Network and login failures
        /// therefore surface later in open_connection; only a malformed connection string can fail
        /// here. Server, user, password and timeout are saved in fields so later calls can rebuild
        /// the string. m_database_name is not updated, so the database named here stays in use
        /// until open_connection is given a different name.
        /// </summary>
        public override bool connect_to_server(string server_name, string user_name, string user_password, string database_name, int connect_timeout_seconds)
        {
            try
            {
                // The embedded assignments store each argument in its field while passing it on to
                // get_connection_string.
                sql_con = new SqlConnection(get_connection_string(m_server_name = server_name, m_user_name = user_name, m_user_password = user_password, database_name, m_use_pooled_connections, m_connect_timeout_seconds = connect_timeout_seconds));
                return true;
            }
            catch (Exception ex)
            {
                set_last_error(ex);
            }
            return false;
        }

        /// <summary>
        /// Reference-counted open: only the call that finds the counter at 0 touches sql_con, and
        /// nested calls just increment the counter and ignore database_name. Each successful call
        /// must be matched by close_connection. Example: open, open, close leaves the counter at 1
        /// with the connection still open, and the second close actually closes it.
        /// </summary>
        public override bool open_connection(string database_name)
        {
            last_error_type = ERROR_TYPE.Success;
            try
            {
                if (open_connection_count == 0)
                {
                    // Rebuilds the connection string only when the requested database differs from
                    // the one last applied here. Null equals null, so repeated
                    // open_connection(null) keeps the current string.
                    if (database_name != m_database_name)
                    {
                        string connect_str = get_connection_string(m_server_name, m_user_name, m_user_password, database_name, m_use_pooled_connections, m_connect_timeout_seconds);
                        sql_con.ConnectionString = connect_str;
                        m_database_name = database_name;
                    }

                    // State 0 is ConnectionState.Closed. A connection left open or broken while
                    // the counter was 0 is closed first, so Open can run.
                    if (sql_con.State != 0) // if state not closed then close
                        sql_con.Close();

                    sql_con.Open();
                }

                // Incremented only after Open succeeds. If Open throws, the counter is unchanged
                // and the method returns false with the error recorded.
                open_connection_count++;

                return true;
            }
            catch (Exception ex)
            {
                set_last_error(ex);
            }
            return false;

        }


        /// <summary>
        /// Calls open_connection up to retry_count times and sleeps one second between attempts.
        /// With retry_count 3 that is at most three attempts and two sleeps. A retry_count of 0 or
        /// 1 still makes one attempt. The last failure's error remains in last_error_str and
        /// last_error_type because open_connection records it.
        /// </summary>
        public override bool open_connection_with_retries(string database_name, int retry_count)
        {
            int loop_count = 0;

            try
            {
                while (!open_connection(database_name))
                {
                    if (++loop_count >= retry_count)
                        return false;

                    Thread.Sleep(1000);
                }
                return true;
            }
            catch (Exception ex)
            {
                set_last_error(ex);
            }

            return false;
        }

        public override bool close_connection()
        {
            try
            {
                // Closes only when the decrement reaches zero or below. Resetting the counter to 0
                // means an extra close cannot drive it negative, which would make a later open
                // skip the real Open.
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

        /// <summary>
        /// Get a server option.
        /// </summary>
        /// <param name="option_name">Name of option.</param>
        /// <returns>On successful completion, returns a list of name-value tuples of options.</returns>
        public object[] get_server_option(string option_name)
        {
            try
            {
                // Runs sp_configure for one option through execute_reader_and_return_data, which
                // returns rows of field arrays. The name is sent as a parameter, and null becomes
                // an empty string. The connection must already be open.
                current_cmd = sql_con.CreateCommand();
                current_cmd.CommandText = "EXEC sp_configure @option_name";
                current_cmd.Parameters.AddWithValue("@option_name", (object)option_name ?? string.Empty);
                return execute_reader_and_return_data(null);
            }
            catch (Exception ex)
            {
                // execute_reader_and_return_data catches its own failures and returns null, so
                // this catch only sees errors from building the command.
                last_cmd_text = current_cmd.CommandText;
                current_cmd = null;
                set_last_error(ex);
            }
            return null;
        }

        /// <summary>
        /// Sets server options, then reconfigures the server to the new options.
        /// </summary>
        /// <param name="option_names">Option names.</param>
        /// <param name="option_values">Option values.</param>
        /// <returns></returns>
        public bool set_server_option(string[] option_names, string[] option_values)
        {
            // All options go into one batch: one parameterised sp_configure call per option
            // followed by RECONFIGURE WITH OVERRIDE. Example: names {a,b} with values {1,2}
            // produce "EXEC sp_configure @name0, @value0;EXEC sp_configure @name1,
            // @value1;RECONFIGURE WITH OVERRIDE".
            bool retval = false;
            try
            {
                // Checked first because values are consumed in step with names below. Unequal
                // lengths are reported as an error and no statement is sent.
                if (option_names.Length != option_values.Length)
                {
                    throw new Exception("Names and Values arrays must be same length");
                }
                StringBuilder sb = new StringBuilder();
                // A separate enumerator walks the values while the foreach walks the names, so the
                // pairs are matched by position.
                IEnumerator option_value_enumerator = option_values.GetEnumerator();
                current_cmd = sql_con.CreateCommand();
                int index = 0;
                foreach (string name in option_names)
                {
                    option_value_enumerator.MoveNext();
                    sb.Append("EXEC sp_configure @name" + index + ", @value" + index + ";");
                    current_cmd.Parameters.AddWithValue("@name" + index, (object)name ?? string.Empty);
                    // A null value is sent as an empty string, the same as a null name.
                    current_cmd.Parameters.AddWithValue("@value" + index, (object)(string)option_value_enumerator.Current ?? string.Empty);
                    index++;
                }
                sb.Append("RECONFIGURE WITH OVERRIDE");
                current_cmd.CommandText = sb.ToString();
                current_cmd.ExecuteNonQuery();
                retval = true;
            }
            catch (Exception ex)
            {
                if (current_cmd != null) last_cmd_text = current_cmd.CommandText;
                set_last_error(ex);
            }
            // Cleared on both paths, so abort never cancels a command that has finished.
            current_cmd = null;
            return retval;
        }

        /// <summary>
        /// Returns a new command bound to sql_con without storing it in current_cmd, so abort
        /// cannot cancel commands created this way.
        /// </summary>
        public override System.Data.Common.DbCommand create_command()
        {
            return sql_con.CreateCommand();
        }

        /// <summary>
        /// Every catch block in the instance methods routes through here. It stores the augmented
        /// message and the classification in the shared error fields.
        /// </summary>
        void set_last_error(Exception e)
        {
            get_error_info(e, true, out last_error_str, out last_error_type);
        }

        /// <summary>
        /// Classifies an exception. Null means Success with empty text, and an exception that is
        /// not a SqlException is always Fatal with its ToString. A SqlException is classified by
        /// its Number through the callback, then the retry list, then the failover list, then
        /// unhandled_error_type. When augment_error_str is false, the text is null and only the
        /// type is produced.
        /// </summary>
        void get_error_info(Exception e, bool augment_error_str, out string error_str, out ERROR_TYPE error_type)
        {
            if (e == null)
            {
                error_str = string.Empty;
                error_type = ERROR_TYPE.Success;
                return;
            }
            if (e is SqlException)
            {
                // The outer exception is kept for the message text, while e may be switched to an
                // inner SqlException whose number drives classification.
                Exception ex = e;
                // When a SqlException wraps another one, the inner number decides the type.
                if (e.InnerException is SqlException) e = e.InnerException;
                int error_number = ((SqlException)e).Number;

                if (get_error_type_callback != null)
                {
                    error_type = get_error_type_callback(error_number);
                }
                else if (Array.IndexOf<int>(errors_for_retry, error_number) >= 0)
                {
                    error_type = ERROR_TYPE.Retry;
                }
                else if (Array.IndexOf<int>(errors_for_failover, error_number) >= 0)
                {
                    error_type = ERROR_TYPE.Failover;
                }
                else
                {
                    // Example: with unhandled_error_type set to Retry, a number in no list yields
                    // Retry, unless errors_are_fatal contains that number, in which case it yields
                    // Fatal.
                    switch (unhandled_error_type)
                    {
                        case ERROR_TYPE.Success:
                        case ERROR_TYPE.Fatal:
                            error_type = ERROR_TYPE.Fatal;
                            break;
                        default:
                            error_type = ((errors_are_fatal != null) && (Array.IndexOf<int>(errors_are_fatal, error_number) >= 0)) ? ERROR_TYPE.Fatal : unhandled_error_type;
                            break;
                    }
                }

                if (!augment_error_str)
                {
                    error_str = null;
                    return;
                }
                // Appends ErrorCode, Number and the chosen type, each on its own line, with
                // ErrorCode and Number also shown in hex. For number 4060 the added line reads
                // "Number=4060 (0xFDC)".
                error_str = ex.ToString() + string.Format("{0}ErrorCode={1} (0x{1:X}){0}Number={2} (0x{2:X}){0}ErrorType={3}", Environment.NewLine, ((SqlException)e).ErrorCode, error_number, error_type);
                return;
            }
            error_str = e.ToString();
            error_type = ERROR_TYPE.Fatal;
            return;
        }

        /// <summary>
        /// Membership test that accepts a null array; a null array never matches.
        /// </summary>
        bool is_error_in_array(int[] array, int value)
        {
            return (array != null) && (Array.IndexOf<int>(array, value) >= 0);
        }

        /// <summary>
        /// Produces the same text set_last_error would store, without changing the error fields.
        /// </summary>
        public override string augment_exception_ToString(Exception e)
        {
            string error_str;
            ERROR_TYPE error_type;

            get_error_info(e, true, out error_str, out error_type);

            return error_str;
        }

        /// <summary>
        /// Classification only: passing false skips building the message string.
        /// </summary>
        public override ERROR_TYPE get_error_type(Exception e)
        {
            string error_str;
            ERROR_TYPE error_type;

            get_error_info(e, false, out error_str, out error_type);

            return error_type;
        }

        /// <summary>
        /// Creates an adapter and command builder for command_str against connect_str, independent
        /// of this instance's connection. If the command builder throws, the adapter is disposed
        /// and set to null before the exception is rethrown, so the caller never receives a
        /// half-built pair.
        /// </summary>
        public static void get_DataAdapter_and_CommandBuilder(string command_str, string connect_str, out DbDataAdapter dataAdapter, out DbCommandBuilder commandBuilder)
        {
            dataAdapter = null;
            commandBuilder = null;
            try
            {
                dataAdapter = new SqlDataAdapter(command_str, connect_str);
                commandBuilder = new SqlCommandBuilder((SqlDataAdapter)dataAdapter);
            }
            catch
            {
                if (dataAdapter != null)
                {
                    dataAdapter.Dispose();
                    dataAdapter = null;
                }
                // Unlike the instance methods, this static helper lets the exception reach its
                // caller.
                throw;
            }
        }

        /// <summary>
        /// Builds a SqlParameter with the given type and size and returns it as the
        /// provider-neutral DbParameter.
        /// </summary>
        public static DbParameter get_Parameter(string parameterName, SqlDbType dbType, int size)
        {
            return new SqlParameter(parameterName, dbType, size);
        }
        /// <summary>
        /// True only when sys.databases has a row with exactly that name. A failed query also
        /// yields false, with the error recorded, so a false result alone does not tell a missing
        /// database from a failure.
        /// </summary>
        public override bool find_database(string database_name)
        {
            bool retval = false;
            try
            {
                current_cmd = sql_con.CreateCommand();
                current_cmd.CommandText = "SELECT [name] FROM sys.databases WHERE [name]=@database_name";
                current_cmd.Parameters.AddWithValue("@database_name", (object)database_name ?? string.Empty);

                using (SqlDataReader dr = current_cmd.ExecuteReader())
                {
                    retval = dr.Read();
                    dr.Close();
                }
            }
            catch (Exception ex)
            {
                if (current_cmd != null) last_cmd_text = current_cmd.CommandText;
                current_cmd = null;
                set_last_error(ex);
            }
            return retval;
        }

        /// <summary>
        /// Tries sp_databases first, which supplies name and size. If that throws, the loop runs
        /// once more with master.dbo.sysdatabases, which supplies names only. Only a failure of the
        /// second form is recorded. Example: version 1 throws, ++version gives 2 and continue runs
        /// the fallback; if that also throws, version becomes 3, the error is recorded and null is
        /// returned.
        /// </summary>
        public override SMALL_PROPS[] get_databases()
        {
            SMALL_PROPS[] retval = null;
            uint version = 1;

            while (true)
            {
                try
                {
                    List<SMALL_PROPS> database_names = new List<SMALL_PROPS>();
                    current_cmd = sql_con.CreateCommand();

                    if (version == 1)
                    {
                        current_cmd.CommandText = "EXEC sp_databases";
                    }
                    else
                    {
                        current_cmd.CommandText = "SELECT [name] FROM master.dbo.sysdatabases";
                    }

                    using (SqlDataReader dr = current_cmd.ExecuteReader())
                    {

                        // Cleared once the reader is open. An exception while reading still
                        // reaches the catch, which then starts the fallback form.
                        current_cmd = null;
                        while (dr.Read())
                        {
                            SMALL_PROPS props = new SMALL_PROPS();
                            props.Add(prop_Name, dr.GetString(0));
                            if (version == 1)
                            {
                                // The second column of sp_databases holds the size; the fallback
                                // query has no such column, so its rows carry only a name.
                                props.Add(prop_Size, dr.GetInt32(1));
                            }
                            database_names.Add(props);
                        }
                        dr.Close();
                    }
                    retval = database_names.ToArray();
                }
                catch (Exception ex)
                {
                    current_cmd = null;
                    // retval is assigned only after a full read, so a first form that fails
                    // partway leaves no partial result behind the fallback.
                    if (++version <= 2)
                    {
                        continue;
                    }
                    set_last_error(ex);
                }
                break;
            }
            return retval;
        }

        /// <summary>
        /// Retrieves all Tables Only (no views) in the current database.
        /// </summary>
        /// <returns></returns>
        public override SMALL_PROPS[] get_tables()
        {
            // Returns one SMALL_PROPS per table, each holding only the name. Returns null on
            // failure.
            SMALL_PROPS[] retval = null;
            try
            {
                List<SMALL_PROPS> table_names = new List<SMALL_PROPS>();
                current_cmd = sql_con.CreateCommand();
                // The doubled quoting passes the value 'Table', single quotes included, which is
                // the form sp_tables takes for its table-type filter, so views are excluded.
                current_cmd.CommandText = "EXEC sp_tables @table_type = \"'Table'\"";
                using (SqlDataReader dr = current_cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        SMALL_PROPS props = new SMALL_PROPS();
                        // Index 2 of a sp_tables row is the table name; indexes 0 and 1 are the
                        // qualifier and owner.
                        props.Add(prop_Name, dr.GetString(2));
                        table_names.Add(props);
                    }
                    dr.Close();
                }
                retval = table_names.ToArray();
                current_cmd = null;
            }
            catch (Exception ex)
            {
                if (current_cmd != null) last_cmd_text = current_cmd.CommandText;
                current_cmd = null;
                set_last_error(ex);
            }
            return retval;
        }

        /// <summary>
        /// Makes up to three attempts, one second apart. last_cmd_text is set before each attempt,
        /// so it holds the statement even after success. With a file name, an ON clause is added:
        /// for C:\data\sales.mdf and 100 it reads ON
        /// (name='sales',filename='C:\data\sales.mdf',size=100), with the logical name being the
        /// file name without extension.
        /// </summary>
        public override bool create_database(string database_name, string database_file_name, int initial_size_mb)
        {
            bool retval = false;
            int retry = 0;

            while (true)
            {
                try
                {
                    last_cmd_text = "CREATE DATABASE " + database_name;
                    if (!string.IsNullOrEmpty(database_file_name)) last_cmd_text += string.Format(" ON (name='{0}',filename='{1}',size={2})", Path.GetFileNameWithoutExtension(database_file_name), database_file_name, initial_size_mb);

                    current_cmd = sql_con.CreateCommand();
                    current_cmd.CommandText = last_cmd_text;
                    current_cmd.ExecuteNonQuery();
                    current_cmd = null;
                    retval = true;
                }
                catch (Exception ex)
                {
                    set_last_error(ex);
                    current_cmd = null;
                }
                // Stops on success or after the third failure. retry counts 1, 2 and 3, and the
                // sleeps come after the first two failures.
                if (retval || ++retry >= 3) break;
                Thread.Sleep(1000);
            }
            return retval;

        }

        /// <summary>
        /// Joins the dictionary into one SET list in its enumeration order. Example: {RECOVERY:
        /// SIMPLE, AUTO_CLOSE: OFF} on db gives ALTER DATABASE db SET RECOVERY SIMPLE, AUTO_CLOSE
        /// OFF. Makes up to five attempts, one second apart.
        /// </summary>
        public bool alter_database_set(string database_name, Dictionary<string, string> options)
        {
            bool retval = false;
            int retry = 0;

            while (true)
            {
                try
                {
                    StringBuilder sb = new StringBuilder();
                    foreach (string key in options.Keys)
                    {
                        // The first pair has no leading comma; every later pair is prefixed with
                        // ", ".
                        if (sb.Length == 0)
                        {
                            sb.AppendFormat("{0} {1}", key, options[key]);
                        }
                        else
                        {
                            sb.AppendFormat(", {0} {1}", key, options[key]);
                        }
                    }
                    current_cmd = sql_con.CreateCommand();
                    current_cmd.CommandText = "ALTER DATABASE " + database_name + " SET " + sb.ToString();
                    current_cmd.ExecuteNonQuery();
                    current_cmd = null;
                    retval = true;
                }
                catch (Exception ex)
                {
                    last_cmd_text = current_cmd.CommandText;
                    set_last_error(ex);
                    current_cmd = null;
                }
                if (retval || ++retry >= 5) break;
                Thread.Sleep(1000);
            }
            return retval;
        }

        /// <summary>
        /// Clears pooled connections to the database, kills every session sp_who shows in it, then
        /// drops it. Errors in the kill step are swallowed so DROP DATABASE still runs. Only a DROP
        /// failure is reported.
        /// </summary>
        public override bool delete_database(string database_name)
        {
            bool retval = false;
            try
            {
                release_pooled_connections_to_db(database_name);
                try
                {
                    String exec_str = "";
                    current_cmd = sql_con.CreateCommand();
                    current_cmd.CommandText = "EXEC sp_who";
                    // execute_reader_and_return_data consumes current_cmd, clears it, and returns
                    // the sp_who rows as object arrays.
                    object[] dbname_list = execute_reader_and_return_data(null);
                    if (null != dbname_list)
                    {
                        foreach (object[] column in dbname_list)
                        {
                            // In a sp_who row, index 6 is the database name and index 0 the
                            // session id. Names are compared case-insensitively after trimming.
                            // Example: sessions 53 and 57 in the database give "KILL 53;KILL 57;".
                            string dbName = (string)column[6];
                            if ((null != dbName) && (0 == String.Compare(dbName.Trim(), database_name, true)))
                                exec_str += "KILL " + column[0].ToString() + ";";
                        }
                        // With no matching session, exec_str stays empty. Running an empty command
                        // throws, and the empty catch below absorbs that.
                        current_cmd = sql_con.CreateCommand();
                        current_cmd.CommandText = exec_str;
                        current_cmd.ExecuteNonQuery();
                    }
                }
                catch (Exception)
                {
                }
                current_cmd = sql_con.CreateCommand();
                current_cmd.CommandText = "DROP DATABASE " + database_name;
                current_cmd.ExecuteNonQuery();
                retval = true;
            }
            catch (Exception ex)
            {
                last_cmd_text = current_cmd.CommandText;
                current_cmd = null;
                set_last_error(ex);
            }
            current_cmd = null;
            return retval;
        }

        /// <summary>
        /// Switches the open connection's database in place. m_database_name is not updated, so
        /// get_db_info and a later reopen through open_connection still use the earlier name.
        /// </summary>
        public override bool change_database(string database_name)
        {
            try
            {
                sql_con.ChangeDatabase(database_name);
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

        /// <summary>
        /// Joins the column definitions with commas and appends suffix right after the closing
        /// parenthesis, so the suffix needs its own leading space. Example: ("T", {"id int","name
        /// nvarchar(20)"}, null) gives CREATE TABLE T (id int,name nvarchar(20)). Makes up to three
        /// attempts, one second apart.
        /// </summary>
        public override bool create_table(string table_name, string[] columns, string suffix)
        {
            bool retval = false;
            int retry = 0;

            while (true)
            {
                try
                {
                    current_cmd = sql_con.CreateCommand();
                    string sql_cmd_str = "CREATE TABLE " + table_name + " (" + string.Join(",", columns) + ")";
                    if (!string.IsNullOrEmpty(suffix)) sql_cmd_str += suffix;
                    current_cmd.CommandText = sql_cmd_str;
                    current_cmd.ExecuteNonQuery();
                    retval = true;
                }
                catch (Exception ex)
                {
                    last_cmd_text = current_cmd.CommandText;
                    current_cmd = null;
                    set_last_error(ex);
                    // The third failure ends the loop with false. Earlier failures sleep one
                    // second and rebuild the command from scratch.
                    if (++retry >= 3) break;
                    Thread.Sleep(1000);
                    continue;
                }
                break;
            }
            current_cmd = null;
            return retval;

        }

        /// <summary>
        /// A single attempt with no retry, unlike create_table.
        /// </summary>
        public override bool delete_table(string table_name)
        {
            bool retval = false;
            try
            {
                current_cmd = sql_con.CreateCommand();
                current_cmd.CommandText = "DROP TABLE " + table_name;
                current_cmd.ExecuteNonQuery();
                retval = true;
            }
            catch (Exception ex)
            {
                set_last_error(ex);
                last_cmd_text = current_cmd.CommandText;
            }
            current_cmd = null;
            return retval;
        }


        /// <summary>
        /// Reads sp_columns rows, using index 3 for the column name, 5 for the type name, 7 for the
        /// length in bytes and 12 for the default. Returns null on failure.
        /// </summary>
        public override SMALL_PROPS[] get_columns(string table_name)
        {
            SMALL_PROPS[] columns = null;
            try
            {
                List<SMALL_PROPS> columnList = new List<SMALL_PROPS>();
                current_cmd = sql_con.CreateCommand();
                current_cmd.CommandText = "EXEC sp_columns @table_name = @table_name";
                current_cmd.Parameters.AddWithValue("@table_name", (object)table_name ?? string.Empty);
                using (SqlDataReader dr = current_cmd.ExecuteReader())
                {
                    current_cmd = null;
                    while (dr.Read())
                    {
                        SMALL_PROPS props = new SMALL_PROPS();
                        props.Add(prop_Name, dr.GetString(3));
                        string type = dr.GetString(5);
                        props.Add(prop_Type, type);
                        int size = dr.GetInt32(7);
                        // nchar and nvarchar store two bytes per character, so the byte length is
                        // halved to a character count. For example, nvarchar(20) reports 40 and is
                        // stored as 20.
                        if (type == "nchar" || type == "nvarchar")
                        {
                            size /= 2;
                        }
                        props.Add(prop_Size, size);
                        // When a column has no default, GetValue returns DBNull rather than null.
                        props.Add(prop_Default, dr.GetValue(12));
                        columnList.Add(props);
                    }
                    dr.Close();
                }
                columns = columnList.ToArray();
            }
            catch (Exception ex)
            {
                last_cmd_text = current_cmd.CommandText;
                set_last_error(ex);
            }
            current_cmd = null;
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

        /// <summary>
        /// Drops each constraint found by get_column_contraints first, ignoring the result of each
        /// drop, then drops the column. If the constraint lookup returns null, the column drop is
        /// still attempted.
        /// </summary>
        public override bool delete_column(string table_name, string column)
        {
            List<string> constraints = get_column_contraints(table_name, column);
            if (constraints != null)
            {
                foreach (string constraint in constraints)
                {
                    common_column_util(table_name, "DROP CONSTRAINT", constraint);
                }
            }
            return common_column_util(table_name, "DROP COLUMN", column);
        }

        /// <summary>
        /// The column is wrapped in parentheses, so the statement reads ALTER TABLE t ADD UNIQUE
        /// (col).
        /// </summary>
        public override bool add_unique_to_column(string table_name, string column)
        {
            return common_column_util(table_name, "ADD UNIQUE", "(" + column + ")");
        }

        /// <summary>
        /// Builds ALTER TABLE {table} {function} {column}. For example, ("T", "DROP COLUMN", "x")
        /// gives ALTER TABLE T DROP COLUMN x. A command_timeout_seconds of -1 leaves the command's
        /// own default timeout.
        /// </summary>
        bool common_column_util(string table_name, string function, string column)
        {
            bool retval = false;
            try
            {
                current_cmd = sql_con.CreateCommand();
                current_cmd.CommandText = "ALTER TABLE " + table_name + " " + function + " " + column;
                if (command_timeout_seconds != -1) current_cmd.CommandTimeout = command_timeout_seconds;
                current_cmd.ExecuteNonQuery();
                retval = true;
            }
            catch (Exception ex)
            {
                set_last_error(ex);
                last_cmd_text = current_cmd.CommandText;
            }
            current_cmd = null;
            return retval;
        }

        /// <summary>
        /// Collects key constraint names from INFORMATION_SCHEMA.KEY_COLUMN_USAGE, then the
        /// column's default constraint name from syscolumns. Returns null rather than an empty list
        /// when none are found, and also null on failure, so callers must check for null.
        /// </summary>
        private List<string> get_column_contraints(string table_name, string column_name)
        {
            List<string> constraints = null;
            try
            {
                current_cmd = sql_con.CreateCommand();
                current_cmd.CommandText = "SELECT CONSTRAINT_NAME FROM INFORMATION_SCHEMA.KEY_COLUMN_USAGE WHERE TABLE_NAME=@table_name AND COLUMN_NAME=@column_name";
                current_cmd.Parameters.AddWithValue("@table_name", (object)table_name ?? string.Empty);
                current_cmd.Parameters.AddWithValue("@column_name", (object)column_name ?? string.Empty);
                using (SqlDataReader dr = current_cmd.ExecuteReader())
                {
                    current_cmd = null;
                    while (dr.Read())
                    {
                        // The list is only created on the first hit, which is why a column without
                        // constraints yields null.
                        if (constraints == null) constraints = new List<string>();
                        constraints.Add(dr.GetString(0));
                    }
                    dr.Close();
                }
                // The second query needs fresh parameters because it runs on a new command.
                current_cmd = sql_con.CreateCommand();
                current_cmd.CommandText = "SELECT object_name(cdefault) FROM syscolumns WHERE id=object_id(@table_name) AND name=@column_name";
                current_cmd.Parameters.AddWithValue("@table_name", (object)table_name ?? string.Empty);
                current_cmd.Parameters.AddWithValue("@column_name", (object)column_name ?? string.Empty);
                using (SqlDataReader dr = current_cmd.ExecuteReader())
                {
                    current_cmd = null;
                    while (dr.Read())
                    {
                        // object_name(cdefault) is NULL for a column with no default, so that row
                        // adds nothing.
                        if (dr.IsDBNull(0)) continue;
                        if (constraints == null) constraints = new List<string>();
                        constraints.Add(dr.GetString(0));
                    }
                    dr.Close();
                }

            }
            catch (Exception ex)
            {
                current_cmd = null;
                set_last_error(ex);
                constraints = null;
            }
            return constraints;
        }

        /// <summary>
        /// Values are inserted as raw SQL text, so string values must arrive already quoted.
        /// Example: T, {a,b}, {"1","'x'"} gives INSERT INTO T (a,b) VALUES (1,'x');SELECT
        /// SCOPE_IDENTITY(). Because SCOPE_IDENTITY runs in the same batch, it returns the identity
        /// this insert generated. ExecuteScalar hands it back as a boxed decimal, or as DBNull when
        /// the table has no identity column.
        /// </summary>
        public override bool add_record(string table_name, string[] columns, string[] values, out object identity)
        {
            bool retval;
            try
            {
                StringBuilder cmd_str = new StringBuilder(2048);
                cmd_str.Append("INSERT INTO ");
                cmd_str.Append(table_name);
                cmd_str.Append(" (");
                cmd_str.Append(string.Join(",", columns));
                cmd_str.Append(") VALUES (");
                cmd_str.Append(string.Join(",", values));
                cmd_str.Append(");SELECT SCOPE_IDENTITY()");
                current_cmd = sql_con.CreateCommand();
                current_cmd.CommandText = cmd_str.ToString();
                identity = current_cmd.ExecuteScalar();
                retval = true;
            }
            catch (Exception ex)
            {
                set_last_error(ex);
                last_cmd_text = current_cmd.CommandText;
                identity = null;
                retval = false;
            }
            current_cmd = null;
            return retval;
        }

        public override int add_record(string table_name, string[] columns, string[] values)
        {
            object identity;
            // -1 signals failure. Otherwise the decimal identity is converted to int.
            return add_record(table_name, columns, values, out identity) ? Convert.ToInt32(identity) : -1;
        }

        public override bool add_record_no_identity_column(string table_name, string[] columns, string[] values)
        {
            bool retval = false;
            try
            {
                StringBuilder cmd_str = new StringBuilder(2048);
                cmd_str.Append("INSERT INTO ");
                cmd_str.Append(table_name);
                cmd_str.Append(" (");
                cmd_str.Append(string.Join(",", columns));
                cmd_str.Append(") VALUES (");
                cmd_str.Append(string.Join(",", values));
                cmd_str.Append(")");
                current_cmd = sql_con.CreateCommand();
                current_cmd.CommandText = cmd_str.ToString();
                // rows_affected keeps the insert count for the caller; the method itself only
                // reports success or failure.
                rows_affected = current_cmd.ExecuteNonQuery();
                retval = true;
            }
            catch (Exception ex)
            {
                last_cmd_text = current_cmd.CommandText;
                set_last_error(ex);
            }
            current_cmd = null;
            return retval;
        }

        /// <summary>
        /// Runs the batch text from DATABASE_ADD_MANY and returns whatever rows the batch selects,
        /// in execute_reader_and_return_data's row-array form.
        /// </summary>
        public override object[] add_record_many(DATABASE_ADD_MANY add_many)
        {
            try
            {
                current_cmd = sql_con.CreateCommand();
                current_cmd.CommandText = add_many.get_str();
                return execute_reader_and_return_data(null);
            }
            catch (Exception ex)
            {
                last_cmd_text = current_cmd.CommandText;
                current_cmd = null;
                set_last_error(ex);
            }
            return null;
        }

        /// <summary>
        /// Same batch as add_record_many, but executed without reading results; only the
        /// affected-row count is kept.
        /// </summary>
        public override bool add_record_many_no_identity_column(DATABASE_ADD_MANY add_many)
        {
            bool retval = false;
            try
            {
                current_cmd = sql_con.CreateCommand();
                current_cmd.CommandText = add_many.get_str();
                rows_affected = current_cmd.ExecuteNonQuery();
                retval = true;
            }
            catch (Exception ex)
            {
                last_cmd_text = current_cmd.CommandText;
                set_last_error(ex);
            }
            current_cmd = null;
            return retval;
        }

        /// <summary>
        /// Pairs columns[i] with values[i] in a SET list, indexing values by the length of columns.
        /// Example: T, "id=5", {a,b}, {"1","'x'"} gives UPDATE T SET a=1,b='x' WHERE id=5. A null
        /// where_str updates every row.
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
                    if (i > 0) sb.Append(',');
                    sb.Append(columns[i]);
                    sb.Append('=');
                    sb.Append(values[i]);
                }
                if (where_str != null)
                {
                    sb.Append(" WHERE ");
                    sb.Append(where_str);
                }

                current_cmd = sql_con.CreateCommand();
                current_cmd.CommandText = sb.ToString();
                // Recorded before running, so last_cmd_text holds the statement even when it
                // succeeds.
                last_cmd_text = current_cmd.CommandText;
                // Zero affected rows counts as failure. "Record not found" and Fatal are written
                // directly rather than through set_last_error.
                if (!(retval = (rows_affected = current_cmd.ExecuteNonQuery()) > 0))
                {
                    last_error_str = "Record not found";
                    last_error_type = DATABASE_UTIL.ERROR_TYPE.Fatal;
                }
            }
            catch (Exception ex)
            {
                last_cmd_text = current_cmd.CommandText;
                set_last_error(ex);
            }
            current_cmd = null;
            return retval;
        }


        public override bool modify_record_many(DATABASE_MODIFY_MANY modify_many)
        {
            bool retval = false;
            try
            {
                current_cmd = sql_con.CreateCommand();
                current_cmd.CommandText = modify_many.get_str();
                // Same rule as modify_record: a batch that touches no rows returns false with
                // "Record not found" and Fatal.
                if (!(retval = (rows_affected = current_cmd.ExecuteNonQuery()) > 0))
                {
                    last_error_str = "Record not found";
                    last_error_type = DATABASE_UTIL.ERROR_TYPE.Fatal;
                }
            }
            catch (Exception ex)
            {
                last_cmd_text = current_cmd.CommandText;
                set_last_error(ex);
            }
            current_cmd = null;
            return retval;
        }

        public override object[] query(string table_name, int count, string[] columns, string where, string[] order_by)
        {
            return query(table_name, count, columns, null, where, order_by);
        }
        /// <summary>
        /// A count of 0 or less adds no TOP clause, and null or empty with and where strings are
        /// left out.
        /// </summary>
        public override object[] query(string table_name, int count, string[] columns, string with, string where, string[] order_by)
        {
            try
            {
                current_cmd = sql_con.CreateCommand();
                current_cmd.CommandText = make_query_str(table_name, false, count, columns, with, where, order_by);
                return execute_reader_and_return_data(null);
            }
            catch (Exception ex)
            {
                last_cmd_text = current_cmd.CommandText;
                current_cmd = null;
                set_last_error(ex);
            }
            return null;
        }
        /// <summary>
        /// Runs caller-supplied SQL as it is and returns every result set's rows flattened into one
        /// array.
        /// </summary>
        public override object[] query(string query_str)
        {
            try
            {
                current_cmd = sql_con.CreateCommand();
                current_cmd.CommandText = query_str;
                return execute_reader_and_return_data(null);
            }
            catch (Exception ex)
            {
                last_cmd_text = current_cmd.CommandText;
                current_cmd = null;
                set_last_error(ex);
            }
            return null;
        }

        public override object[] query_distinct(string table_name, int count, string[] columns, string where, string[] order_by)
        {
            return query_distinct(table_name, count, columns, null, where, order_by);
        }

        public override object[] query_distinct(string table_name, int count, string[] columns, string with, string where, string[] order_by)
        {
            try
            {
                current_cmd = sql_con.CreateCommand();
                current_cmd.CommandText = make_query_str(table_name, true, count, columns, with, where, order_by);
                return execute_reader_and_return_data(null);
            }
            catch (Exception ex)
            {
                last_cmd_text = current_cmd.CommandText;
                current_cmd = null;
                set_last_error(ex);
            }
            return null;
        }

        /// <summary>
        /// Example: ("T", true, 10, {"a","b"}, "(NOLOCK)", "a&gt;1", {"b"}) builds SELECT DISTINCT
        /// TOP 10 a,b FROM T WITH (NOLOCK) WHERE a&gt;1 ORDER BY b. The with string is appended as
        /// given, so table hints need their own parentheses.
        /// </summary>
        string make_query_str(string table_name, bool distinct, int count, string[] columns, string with, string where, string[] order_by)
        {
            StringBuilder sb = new StringBuilder("SELECT", 1024);

            if (distinct) sb.Append(" DISTINCT");
            if (count > 0)
            {
                sb.Append(" TOP ");
                sb.Append(count);
            }
            sb.Append(" ");
            sb.Append(string.Join(",", columns));
            sb.Append(" FROM ");
            sb.Append(table_name);
            if (with != null && with != "")
            {
                sb.Append(" WITH ");
                sb.Append(with);
            }
            if (where != null && where != "")
            {
                sb.Append(" WHERE ");
                sb.Append(where);
            }
            if (order_by != null)
            {
                sb.Append(" ORDER BY ");
                sb.Append(string.Join(",", order_by));
            }
            return sb.ToString();
        }

        public override int get_record_count(string table_name)
        {
            return get_record_count(table_name, null);
        }

        /// <summary>
        /// Returns -1 on failure. A null where counts every row.
        /// </summary>
        public override int get_record_count(string table_name, string where)
        {
            int retval = -1;
            try
            {
                StringBuilder cmd_str = new StringBuilder("SELECT COUNT(*) FROM ");
                cmd_str.Append(table_name);
                if (where != null)
                {
                    cmd_str.Append(" WHERE ");
                    cmd_str.Append(where);
                }
                current_cmd = sql_con.CreateCommand();
                current_cmd.CommandText = cmd_str.ToString();
                // COUNT(*) returns int, so the scalar unboxes directly.
                retval = (int)current_cmd.ExecuteScalar();
            }
            catch (Exception ex)
            {
                last_cmd_text = current_cmd.CommandText;
                set_last_error(ex);
            }
            current_cmd = null;
            return retval;
        }

        /// <summary>
        /// The statement text comes from build_tsql_delete with the given count and filter. The
        /// two-argument overload passes a count of 0.
        /// </summary>
        public override bool delete_record(string table_name, int count, string where_str)
        {
            bool retval = false;
            try
            {
                current_cmd = sql_con.CreateCommand();
                current_cmd.CommandText = build_tsql_delete(table_name, count, where_str);
                rows_affected = current_cmd.ExecuteNonQuery();
                retval = true;
            }
            catch (Exception ex)
            {
                last_cmd_text = current_cmd.CommandText;
                set_last_error(ex);
            }
            current_cmd = null;
            return retval;
        }

        public override bool delete_record(string table_name, string where_str)
        {
            return delete_record(table_name, 0, where_str);
        }

        /// <summary>
        /// Deletes the first count rows ordered by column by joining the table to a TOP subquery on
        /// that column. Example: ("Log","id",100,"x=1") gives DELETE Log FROM (SELECT TOP 100 *
        /// FROM Log WHERE x=1 ORDER BY id) AS t1 WHERE Log.id = t1.id. The outer match is by column
        /// value only, so every row whose column equals a selected value is removed, which matters
        /// when the column is not unique.
        /// </summary>
        public override bool delete_ordered_records(string table_name, string column, int count, string where_str)
        {
            bool retval = false;
            try
            {
                current_cmd = sql_con.CreateCommand();
                current_cmd.CommandText = "DELETE " + table_name + " FROM (SELECT TOP " + count + " * FROM " + table_name + (where_str != null ? " WHERE " + where_str : "") + " ORDER BY " + column + ") AS t1 WHERE " + table_name + "." + column + " = t1." + column;
                rows_affected = current_cmd.ExecuteNonQuery();
                retval = true;
            }
            catch (Exception ex)
            {
                last_cmd_text = current_cmd.CommandText;
                set_last_error(ex);
            }
            current_cmd = null;
            return retval;
        }

        /// <summary>
        /// Runs the batch text from DATABASE_DELETE_MANY and keeps the affected-row count in
        /// rows_affected.
        /// </summary>
        public override bool delete_record_many(DATABASE_DELETE_MANY delete_many)
        {
            bool retval = false;
            try
            {
                current_cmd = sql_con.CreateCommand();
                current_cmd.CommandText = delete_many.get_str();
                rows_affected = current_cmd.ExecuteNonQuery();
                retval = true;
            }
            catch (Exception ex)
            {
                last_cmd_text = current_cmd.CommandText;
                set_last_error(ex);
            }
            current_cmd = null;
            return retval;
        }


        /// <summary>
        /// Streams a file into one row's column through WRITE_TO_IMAGE. Each pass asks for the free
        /// part of the buffer, fills it from the file and reports the count, which sends a chunk to
        /// the server whenever the buffer is full. The final flush_write_buffer writes the
        /// remainder. The file is closed whether or not the copy succeeds.
        /// </summary>
        public override bool save_file_to_column(string table_name, string where_str, string column_name, string file_name)
        {
            bool retval = false;
            FileStream fs = null;
            try
            {
                fs = new FileStream(file_name, FileMode.Open);
                WRITE_TO_IMAGE write = new WRITE_TO_IMAGE(sql_con, WRITE_TO_IMAGE.BUFFER_TYPE.BYTE, false);
                write.init(table_name, where_str, column_name, ref last_cmd_text);
                while (true)
                {
                    int bytes_read, write_offset, write_size;
                    byte[] byte_buffer = write.get_byte_buffer(out write_offset, out write_size);
                    // Read returns 0 at end of file, which ends the loop. A short read just leaves
                    // the buffer partly filled for the next pass.
                    if ((bytes_read = fs.Read(byte_buffer, write_offset, write_size)) <= 0) break;
                    write.put_write_buffer(bytes_read);
                }
                write.flush_write_buffer();
                retval = true;
            }
            catch (Exception ex)
            {
                set_last_error(ex);
            }
            if (fs != null) fs.Close();
            return retval;
        }

        /// <summary>
        /// Same loop as save_file_to_column, but over a stream the caller owns. The stream is
        /// neither rewound nor closed here, so reading starts at its current position.
        /// </summary>
        public bool save_stream_to_column(string table_name, string where_str, string column_name, System.IO.Stream fs)
        {
            bool retval = false;
            try
            {
                WRITE_TO_IMAGE write = new WRITE_TO_IMAGE(sql_con, WRITE_TO_IMAGE.BUFFER_TYPE.BYTE, false);
                write.init(table_name, where_str, column_name, ref last_cmd_text);
                while (true)
                {
                    int bytes_read, write_offset, write_size;
                    byte[] byte_buffer = write.get_byte_buffer(out write_offset, out write_size);
                    if ((bytes_read = fs.Read(byte_buffer, write_offset, write_size)) <= 0) break;
                    write.put_write_buffer(bytes_read);
                }
                write.flush_write_buffer();
                retval = true;
            }
            catch (Exception ex)
            {
                set_last_error(ex);
            }
            return retval;
        }

        /// <summary>
        /// The reader supplies base64 text into the char buffer. WRITE_TO_IMAGE decodes it, so the
        /// column receives the decoded bytes.
        /// </summary>
        public override bool save_base64_string_to_column(string table_name, string where_str, string column_name, StringReader sr)
        {
            bool retval = false;
            try
            {
                WRITE_TO_IMAGE write = new WRITE_TO_IMAGE(sql_con, WRITE_TO_IMAGE.BUFFER_TYPE.CHAR, true);
                write.init(table_name, where_str, column_name, ref last_cmd_text);
                while (true)
                {
                    int bytes_read, write_offset, write_size;
                    char[] char_buffer = write.get_char_buffer(out write_offset, out write_size);
                    if ((bytes_read = sr.Read(char_buffer, write_offset, write_size)) <= 0) break;
                    write.put_write_buffer(bytes_read);
                }
                write.flush_write_buffer();
                retval = true;
            }
            catch (Exception ex)
            {
                set_last_error(ex);
            }
            return retval;
        }

        /// <summary>
        /// ReadChars pulls the current element's text content in pieces. That text is treated as
        /// base64 and decoded before it is written.
        /// </summary>
        public override bool save_base64_string_to_column(string table_name, string where_str, string column_name, XmlTextReader tr)
        {
            bool retval = false;
            try
            {
                WRITE_TO_IMAGE write = new WRITE_TO_IMAGE(sql_con, WRITE_TO_IMAGE.BUFFER_TYPE.CHAR, true);
                write.init(table_name, where_str, column_name, ref last_cmd_text);
                while (true)
                {
                    int bytes_read, write_offset, write_size;
                    char[] char_buffer = write.get_char_buffer(out write_offset, out write_size);
                    if ((bytes_read = tr.ReadChars(char_buffer, write_offset, write_size)) <= 0) break;
                    write.put_write_buffer(bytes_read);
                }
                write.flush_write_buffer();
                retval = true;
            }
            catch (Exception ex)
            {
                set_last_error(ex);
            }
            return retval;
        }

        /// <summary>
        /// FileMode.Create creates or truncates the file before any data is read, so a failed read
        /// can leave an empty or partial file.
        /// </summary>
        public override bool read_file_from_column(string table_name, string where_str, string column_name, string file_name)
        {
            bool retval = false;
            FileStream fs = null;
            try
            {
                fs = new FileStream(file_name, FileMode.Create);
                READ_FROM_IMAGE read = new READ_FROM_IMAGE(sql_con, READ_FROM_IMAGE.BUFFER_TYPE.BYTE, false, null);
                read.init(table_name, where_str, column_name, ref last_cmd_text);
                byte[] byte_buffer;
                char[] char_buffer;
                int byte_count;
                // read_next_buffer returns the number of valid bytes and returns 0 once the value
                // is exhausted.
                while ((byte_count = read.read_next_buffer(out byte_buffer, out char_buffer)) != 0)
                {
                    fs.Write(byte_buffer, 0, byte_count);
                }
                retval = true;
            }
            catch (Exception ex)
            {
                set_last_error(ex);
            }
            if (fs != null) fs.Close();
            return retval;
        }

        /// <summary>
        /// Writes into a stream the caller owns, flushing it at the end but never closing it.
        /// </summary>
        public bool read_stream_from_column(string table_name, string where_str, string column_name, System.IO.Stream fs)
        {
            bool retval = false;
            try
            {
                READ_FROM_IMAGE read = new READ_FROM_IMAGE(sql_con, READ_FROM_IMAGE.BUFFER_TYPE.BYTE, false, null);
                read.init(table_name, where_str, column_name, ref last_cmd_text);
                byte[] byte_buffer;
                char[] char_buffer;
                int byte_count;
                while ((byte_count = read.read_next_buffer(out byte_buffer, out char_buffer)) != 0)
                {
                    fs.Write(byte_buffer, 0, byte_count);
                }
                fs.Flush();
                retval = true;
            }
            catch (Exception ex)
            {
                set_last_error(ex);
            }
            return retval;
        }

        public override bool read_base64_string_from_column(string table_name, string where_str, string column_name, StringWriter sw)
        {
            bool retval = false;
            try
            {
                // Converts each raw chunk to base64 characters. Because each full chunk is a
                // multiple of three bytes, the pieces join into one continuous base64 string.
                READ_FROM_IMAGE read = new READ_FROM_IMAGE(sql_con, READ_FROM_IMAGE.BUFFER_TYPE.CHAR, true, null);
                read.init(table_name, where_str, column_name, ref last_cmd_text);
                char[] char_buffer;
                byte[] byte_buffer;
                int char_count;
                while ((char_count = read.read_next_buffer(out byte_buffer, out char_buffer)) != 0)
                {
                    sw.Write(char_buffer, 0, char_count);
                }
                retval = true;
            }
            catch (Exception ex)
            {
                set_last_error(ex);
            }
            return retval;
        }

        public override bool read_base64_string_from_column(string table_name, string where_str, string column_name, XmlTextWriter tw)
        {
            return read_base64_string_from_column(table_name, where_str, column_name, tw, null);
        }

        /// <summary>
        /// ignore_first_bytes is forwarded to READ_FROM_IMAGE. If the first chunk read equals it
        /// exactly, nothing is written. WriteRaw writes the base64 characters unescaped.
        /// </summary>
        public override bool read_base64_string_from_column(string table_name, string where_str, string column_name, XmlTextWriter tw, byte[] ignore_first_bytes)
        {
            bool retval = false;
            try
            {
                READ_FROM_IMAGE read = new READ_FROM_IMAGE(sql_con, READ_FROM_IMAGE.BUFFER_TYPE.CHAR, true, ignore_first_bytes);
                read.init(table_name, where_str, column_name, ref last_cmd_text);
                char[] char_buffer;
                byte[] byte_buffer;
                int chars_read;
                while ((chars_read = read.read_next_buffer(out byte_buffer, out char_buffer)) != 0)
                {
                    tw.WriteRaw(char_buffer, 0, chars_read);
                }
                retval = true;
            }
            catch (Exception ex)
            {
                set_last_error(ex);
            }
            return retval;
        }

        /// <summary>
        /// Starts a transaction with a plain BEGIN TRAN on the shared connection rather than a
        /// SqlTransaction object. Every later command on sql_con therefore runs inside it until
        /// end_transaction.
        /// </summary>
        public override bool begin_transaction()
        {
            bool retval = false;
            try
            {
                current_cmd = sql_con.CreateCommand();
                current_cmd.CommandText = "BEGIN TRAN";
                current_cmd.ExecuteNonQuery();
                retval = true;
            }
            catch (Exception ex)
            {
                set_last_error(ex);
            }
            current_cmd = null;
            return retval;
        }

        public override bool end_transaction(bool commit)
        {
            bool retval = false;
            try
            {
                current_cmd = sql_con.CreateCommand();
                // commit selects COMMIT TRAN, otherwise ROLLBACK TRAN.
                current_cmd.CommandText = commit ? "COMMIT TRAN" : "ROLLBACK TRAN";
                current_cmd.ExecuteNonQuery();
                retval = true;
            }
            catch (Exception ex)
            {
                set_last_error(ex);
            }
            current_cmd = null;
            return retval;
        }

        public override string get_dbg()
        {
            StringBuilder sb = new StringBuilder(4096);
            int open_count = open_connection_count;
            try
            {
                if (open_connection(null))
                {
                    current_cmd = sql_con.CreateCommand();
                    current_cmd.CommandText = "SELECT @@SPID";
                    // @@SPID is smallint, so the scalar unboxes as short.
                    short spid = (short)current_cmd.ExecuteScalar();
                    current_cmd = sql_con.CreateCommand();
                    current_cmd.CommandText = "SELECT @@ERROR;DBCC OUTPUTBUFFER (" + spid.ToString() + ")";
                    sb.Append("DEBUG -------------------------\r\n");
                    // SequentialAccess requires columns to be read in order, which the for loop
                    // does. It also lets GetBytes below read binary columns in pieces.
                    using (SqlDataReader dr = current_cmd.ExecuteReader(CommandBehavior.SequentialAccess))
                    {
                        current_cmd = null;
                        do
                        {
                            while (dr.Read())
                            {
                                // process the output here
                                for (int i = 0; i < dr.FieldCount; i++)
                                {
                                    if (i > 0) sb.Append(",  ");

                                    string s = dr.GetDataTypeName(i);
                                    switch (s)
                                    {
                                        case "text":
                                        case "char":
                                        case "nchar":
                                        case "nvarchar":
                                        case "varchar":
                                            if (!dr.IsDBNull(i))
                                                sb.Append(dr.GetString(i));
                                            else
                                                sb.Append("<no data>");
                                            break;
                                        case "int":
                                            if (!dr.IsDBNull(i))
                                                sb.Append(dr.GetInt32(i).ToString());
                                            else
                                                sb.Append("<no data>");
                                            break;
                                        case "bigint":
                                            if (!dr.IsDBNull(i))
                                                sb.Append(dr.GetInt64(i).ToString());
                                            else
                                                sb.Append("<no data>");
                                            break;
                                        case "smallint":
                                            if (!dr.IsDBNull(i))
                                                sb.Append(dr.GetInt16(i).ToString());
                                            else
                                                sb.Append("<no data>");
                                            break;
                                        case "tinyint":
                                            if (!dr.IsDBNull(i))
                                                sb.Append(dr.GetByte(i).ToString());
                                            else
                                                sb.Append("<no data>");
                                            break;
                                        case "image":
                                        case "varbinary":
                                        case "binary":
                                            if (!dr.IsDBNull(i))
                                            {
                                                // Reads up to 8192 bytes per pass, prints the first
                                                // 16 of each pass in hex followed by "...", then
                                                // prints the total. Example: a 20000-byte value
                                                // prints three 16-byte previews for passes of 8192,
                                                // 8192 and 3616 bytes, then "Binary: 20000".
                                                byte[] b = new byte[8192];
                                                long offset = 0;
                                                long bytes;
                                                while ((bytes = dr.GetBytes(i, offset, b, 0, b.Length)) > 0)
                                                {
                                                    for (long j = 0, x = (bytes > 16) ? 16 : bytes; j < x; j++)
                                                    {
                                                        byte c = b[j];
                                                        sb.Append(c.ToString("X2") + " ");
                                                    }
                                                    if (bytes > 16) sb.Append("...");
                                                    offset += bytes;
                                                    // A short pass means the value is exhausted, which
                                                    // saves one more GetBytes call that would return 0.
                                                    if (bytes < b.Length) break;
                                                }
                                                sb.Append("\r\nBinary: " + offset.ToString());
                                            }
                                            else
                                                sb.Append("<no data>");
                                            break;
                                        default:
                                            sb.Append("Unhandled type: " + s);
                                            break;
                                    }
                                }
                                sb.Append("\r\n");
                            }
                        } while (dr.NextResult());
                        dr.Close();
                    }
                    close_connection();
                }
            }
            catch (Exception ex)
            {
                // Same guard as init_server: close only if this call raised the counter.
                if (open_connection_count > open_count)
                {
                    close_connection();
                }
                sb.Append("EXCEPTION -----------------------\r\n" + ex.ToString() + "\r\n");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Cancels whatever command current_cmd holds, if any, and ignores exceptions from Cancel.
        /// Methods clear current_cmd once they finish or once their reader is open.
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
        /// Example: "Sales on SRV1" after open_connection("Sales"), or just "SRV1" while no
        /// database name has been applied.
        /// </summary>
        public override string get_db_info()
        {
            if (m_database_name != null)
            {
                return m_database_name + " on " + m_server_name;
            }
            else
            {
                return m_server_name;
            }
        }

        #region SQLServer Specific Methods

        /// <summary>
        /// Connection details saved by connect_to_server so open_connection and
        /// release_pooled_connections_to_db can rebuild connection strings.
        /// </summary>
        private string m_server_name;
        private string m_user_name;
        private string m_user_password;
        /// <summary>
        /// Database name last applied by open_connection. It stays null until open_connection has
        /// applied a non-null name.
        /// </summary>
        private string m_database_name;
        private bool m_use_pooled_connections;
        private int m_connect_timeout_seconds;

        /// <summary>
        /// Created by connect_to_server and null before that. Every command method depends on it.
        /// </summary>
        public SqlConnection sql_con;
        /// <summary>
        /// The command now running, kept so abort can cancel it.
        /// </summary>
        public SqlCommand current_cmd;
        public XmlNode dbDef;

        /// <summary>
        /// Acts only when pooling is on. It opens a throwaway connection to the given database and
        /// clears the pool for that connection's string, so idle pooled connections to that
        /// database are discarded. The string comes from the four-argument overload: pooling on and
        /// no Connect Timeout. Every error is swallowed.
        /// </summary>
        public void release_pooled_connections_to_db(string database_name)
        {
            try
            {
                if (m_use_pooled_connections)
                {
                    using (SqlConnection sql_conn = new SqlConnection(get_connection_string(m_server_name, m_user_name, m_user_password, database_name)))
                    {
                        sql_conn.Open();
                        SqlConnection.ClearPool(sql_conn);
                        sql_conn.Close();
                    }
                }
            }
            catch
            {
            }
        }

        public static string get_connection_string(string server_name, string user_name, string user_password, string database_name)
        {
            return get_connection_string(server_name, user_name, user_password, database_name, true, 0);
        }

        /// <summary>
        /// Example: ("SRV1","u","p","Sales",false,30) gives Persist Security Info=False;User
        /// ID=u;Pwd=p;Server=SRV1;Database=Sales;Pooling=False;Connect Timeout=30. A null or empty
        /// user switches to Integrated Security=SSPI and ignores the password. A user with a null
        /// password omits Pwd.
        /// </summary>
        public static string get_connection_string(string server_name, string user_name, string user_password, string database_name, bool pooling, int connect_seconds)
        {
            string connect_str = "Persist Security Info=False";
            if (!string.IsNullOrEmpty(user_name))
            {
                connect_str += ";User ID=" + user_name;
                if (user_password != null) connect_str += ";Pwd=" + user_password;
            }
            else
            {
                connect_str += ";Integrated Security=SSPI";
            }
            connect_str += ";Server=" + server_name;
            if (!string.IsNullOrEmpty(database_name)) connect_str += ";Database=" + database_name;
            if (!pooling) connect_str += ";Pooling=False";
            if (connect_seconds != 0) connect_str += ";Connect Timeout=" + connect_seconds;
            return connect_str;
        }

        /// <summary>
        /// Runs current_cmd and flattens every result set into one array of rows, each row an
        /// object array converted by SQL type name. DBNull becomes null, image becomes the text
        /// "Image", and an unlisted type throws; this method catches that, records it and returns
        /// null. first_record, when given, becomes row 0. current_cmd is cleared at the end on both
        /// paths.
        /// </summary>
        private object[] execute_reader_and_return_data(object[] first_record)
        {
            object[] retval = null;
            try
            {
                List<object[]> records = new List<object[]>();
                bool skip_records = false;
                if (first_record != null) records.Add(first_record);
                using (SqlDataReader dr = current_cmd.ExecuteReader())
                {
                    List<object> fields = new List<object>();
                    do
                    {
                        while (dr.Read())
                        {
                            for (int i = 0; i < dr.FieldCount; i++)
                            {
                                if (dr.IsDBNull(i))
                                {
                                    fields.Add(null);
                                    continue;
                                }
                                string type_name = dr.GetDataTypeName(i);
                                switch (type_name)
                                {
                                    case "nvarchar":
                                    case "varchar":
                                    case "ntext":
                                    case "text":
                                    case "char":
                                    case "nchar":
                                        fields.Add(dr.GetString(i));
                                        break;
                                    case "int":
                                        fields.Add(dr.GetInt32(i));
                                        break;
                                    case "datetime":
                                        {
                                            // With datetime_is_native the DateTime is kept.
                                            // Otherwise the "u" format gives yyyy-MM-dd HH:mm:ssZ,
                                            // and the Z is dropped when datetime_is_local is set.
                                            DateTime dt = (DateTime)dr.GetSqlDateTime(i);
                                            if (datetime_is_native)
                                            {
                                                fields.Add(dt);
                                            }
                                            else if (!include_milliseconds)
                                            {
                                                fields.Add(datetime_is_local ? dt.ToString("u").TrimEnd(Z_array) : dt.ToString("u"));
                                            }
                                            else
                                            {
                                                // The milliseconds go between the seconds and the
                                                // optional Z. A value with 7 ms ends in :ss.007Z, or
                                                // in :ss.007 when local.
                                                fields.Add(dt.ToString("u").TrimEnd(Z_array) + "." + dt.Millisecond.ToString("D3") + (datetime_is_local ? "" : "Z"));
                                            }
                                        }
                                        break;
                                    case "guid":
                                    case "uniqueidentifier":
                                        fields.Add(dr.GetGuid(i));
                                        break;
                                    case "bigint":
                                        fields.Add(dr.GetInt64(i));
                                        break;
                                    case "smallint":
                                        fields.Add(dr.GetInt16(i));
                                        break;
                                    case "tinyint":
                                        fields.Add(dr.GetByte(i));
                                        break;
                                    case "decimal":
                                    case "numeric":
                                        fields.Add(dr.GetDecimal(i));
                                        break;
                                    case "image":
                                        fields.Add("Image");
                                        break;
                                    case "bit":
                                    case "float":
                                    case "real":
                                    case "money":
                                    case "smallmoney":
                                    case "binary":
                                    case "varbinary":
                                        fields.Add(dr.GetValue(i));
                                        break;
                                    default:
                                        throw new Exception("Unhandled type: " + type_name);
                                }
                            }
                            // If the first row to be stored has no fields while records is still
                            // empty, skip_records turns on. From then on no further rows from any
                            // result set are kept, and an empty array is returned.
                            if (!skip_records)
                            {
                                if (records.Count == 0 && fields.Count == 0)
                                    skip_records = true;
                                else
                                    records.Add(fields.ToArray());
                            }
                            // fields is reused for every row. ToArray has already copied it, so
                            // clearing it does not affect stored rows.
                            fields.Clear();
                        }
                    } while (dr.NextResult());
                    dr.Close();
                }
                retval = records.ToArray();
            }
            catch (Exception ex)
            {
                last_cmd_text = current_cmd.CommandText;
                set_last_error(ex);
            }
            current_cmd = null;
            return retval;
        }

        /// <summary>
        /// Writes one row's column in chunks from a 65536-element buffer. init checks that the row
        /// exists, chooses between the TEXTPTR/UPDATETEXT path and the .write path from what
        /// sp_columns reports, empties the existing value and prepares a reusable command. Callers
        /// then alternate get_*_buffer and put_write_buffer and finish with flush_write_buffer().
        /// </summary>
        private class WRITE_TO_IMAGE
        {
            public enum BUFFER_TYPE { CHAR, BYTE };

            SqlConnection m_sql_con;
            bool m_cvt_from_base64;
            int m_buffer_offset = 0;
            byte[] m_byte_buffer;
            char[] m_char_buffer;
            BUFFER_TYPE m_bt;
            SqlCommand sql_cmd;
            SqlParameter m_text_ptr;
            /// <summary>
            /// Starts true and stays true if the sp_columns lookup throws, so the TEXTPTR path is
            /// the fallback.
            /// </summary>
            bool is_old_image_column = true;
            /// <summary>
            /// Byte offset for the next .write call. It advances by each chunk written.
            /// </summary>
            long position = 0;

            public WRITE_TO_IMAGE(SqlConnection sql_con, BUFFER_TYPE bt, bool cvt_from_base64)
            {
                m_sql_con = sql_con;
                m_cvt_from_base64 = cvt_from_base64;
                m_bt = bt;
            }

            public void init(string table_name, string where_str, string column_name, ref string last_cmd_text_on_exception)
            {
                try
                {
                    SqlParameter len_param;
                    using (sql_cmd = m_sql_con.CreateCommand())
                    {
                        sql_cmd.CommandText = "SELECT @len = DATALENGTH(" + column_name + ") FROM " + table_name + " WHERE " + where_str;
                        len_param = sql_cmd.Parameters.Add("@len", SqlDbType.Int);
                        len_param.Direction = ParameterDirection.Output;
                        sql_cmd.ExecuteNonQuery();
                    }
                    // DATALENGTH assigns @len only when a row matches. With no row, or with the
                    // column NULL, the output stays DBNull and init fails with "Record not found".
                    if (len_param.Value.GetType() == typeof(DBNull)) throw new Exception("Record not found");
                    // Errors from the type lookup are ignored, which leaves is_old_image_column
                    // true.
                    try
                    {
                        using (sql_cmd = m_sql_con.CreateCommand())
                        {
                            sql_cmd.CommandText = "EXEC sp_columns @table_name = @table_name, @column_name = @column_name";
                            sql_cmd.Parameters.AddWithValue("@table_name", (object)table_name ?? string.Empty);
                            sql_cmd.Parameters.AddWithValue("@column_name", (object)column_name ?? string.Empty);
                            using (SqlDataReader dr = sql_cmd.ExecuteReader())
                            {
                                dr.Read();
                                //DATA_TYPE of 1 = column type is binary type
                                //type_name = image, ownername = dbo, reserved=16, length=2147483647, type=-4 (binary datatype), typename = image
                                //Column is whatever type name it was and the buffer is image
                                //DATA_TYPE of 34 = column type is image (this is column not buffer since it's an image, but would always be that)
                                if (dr.GetByte(18) != 34) is_old_image_column = false;
                            }
                        }
                    }
                    catch
                    {
                    }
                    if (is_old_image_column)
                    {
                        // Fetches the row's 16-byte text pointer, which every UPDATETEXT below
                        // needs.
                        using (sql_cmd = m_sql_con.CreateCommand())
                        {
                            sql_cmd.CommandText = "SELECT @ptr = " + "TEXTPTR(" + column_name + ") FROM " + table_name + " WHERE " + where_str;
                            m_text_ptr = sql_cmd.Parameters.Add("@ptr", SqlDbType.Binary, 16);
                            m_text_ptr.Direction = ParameterDirection.Output;
                            sql_cmd.ExecuteNonQuery();
                        }

                        // clear the value of the column first:
                        using (sql_cmd = m_sql_con.CreateCommand())
                        {
                            // Offset 0 with a NULL delete length removes everything from the
                            // start, so the value is empty before appending begins.
                            sql_cmd.CommandText = "UPDATETEXT " + table_name + '.' + column_name + " @ptr 0 NULL";
                            sql_cmd.Parameters.Add("@ptr", SqlDbType.Binary, 16).Value = (byte[])m_text_ptr.Value;
                            sql_cmd.ExecuteNonQuery();
                        }

                        sql_cmd = m_sql_con.CreateCommand();
                        // An insert offset of NULL appends at the end and a delete length of 0
                        // removes nothing, so each execution of this prepared command appends
                        // @bytes.
                        sql_cmd.CommandText = "UPDATETEXT " + table_name + '.' + column_name + " @ptr NULL 0 @bytes";
                        sql_cmd.Parameters.Add("@ptr", SqlDbType.Binary, 16).Value = (byte[])m_text_ptr.Value;
                        sql_cmd.Parameters.Add("@bytes", SqlDbType.Image);
                    }
                    else
                    {
                        // clear the value of the column first:
                        using (sql_cmd = m_sql_con.CreateCommand())
                        {
                            // Writing NULL at offset 0 truncates the value to empty, so the chunks
                            // below build it up from nothing.
                            sql_cmd.CommandText = string.Format("update [{0}] set [{1}].write(NULL, 0, 0) where {2}", table_name, column_name, where_str);
                            sql_cmd.ExecuteNonQuery();
                        }

                        sql_cmd = m_sql_con.CreateCommand();
                        // Each run replaces @length bytes at @offset with the chunk. Since the
                        // value starts empty and position advances by every chunk, each run
                        // appends.
                        sql_cmd.CommandText = string.Format("update [{0}] set [{1}].write(@buffer, @offset, @length) where {2}", table_name, column_name, where_str);
                        sql_cmd.Parameters.Add("@buffer", SqlDbType.VarBinary).Value = null;
                        sql_cmd.Parameters.Add("@offset", SqlDbType.BigInt);
                        sql_cmd.Parameters.Add("@length", SqlDbType.BigInt);
                    }

                    // The buffer matches the input kind: bytes for streams and files, chars for
                    // base64 text.
                    m_buffer_offset = 0;
                    if (m_bt == BUFFER_TYPE.BYTE)
                    {
                        m_byte_buffer = new byte[65536];
                    }
                    else
                    {
                        m_char_buffer = new char[65536];
                    }
                }
                catch
                {
                    // Hands back the text of the command that failed through the ref parameter,
                    // then rethrows to the caller's catch.
                    if (sql_cmd != null) last_cmd_text_on_exception = sql_cmd.CommandText;
                    throw;
                }
            }

            /// <summary>
            /// Grabs the buffer and sets the offset where the buffer should be filled in at and the suggested size of the write.
            /// </summary>
            /// <param name="write_offset">Start offset into the array that should be filled it.</param>
            /// <param name="write_size">Size estimate of write. Actual write may be shorter.</param>
            /// <returns>The buffer to fill in with the write.</returns>
            public byte[] get_byte_buffer(out int write_offset, out int write_size)
            {
                write_offset = m_buffer_offset;
                // The free space is the tail after m_buffer_offset. After a base64 flush, up to
                // three leftover characters sit at the start, so the offset need not be 0.
                write_size = m_byte_buffer.Length - m_buffer_offset;
                return m_byte_buffer;
            }

            /// <summary>
            /// Grabs the buffer and sets the offset where the buffer should be filled in at and the suggested size of the write.
            /// </summary>
            /// <param name="write_offset">Start offset into the array that should be filled it.</param>
            /// <param name="write_size">Size estimate of write. Actual write may be shorter.</param>
            /// <returns>The buffer to fill in with the write.</returns>
            public char[] get_char_buffer(out int write_offset, out int write_size)
            {
                write_offset = m_buffer_offset;
                write_size = m_char_buffer.Length - m_buffer_offset;
                return m_char_buffer;
            }

            /// <summary>
            /// Advances the fill count by size and sends a non-final chunk once the buffer is full.
            /// A 65536-character base64 buffer is a multiple of 4, so it decodes completely.
            /// </summary>
            public void put_write_buffer(int size)
            {
                int buffer_size = (m_bt == BUFFER_TYPE.BYTE) ? m_byte_buffer.Length : m_char_buffer.Length;
                if ((m_buffer_offset += size) >= buffer_size)
                {
                    flush_write_buffer(false);
                }
            }
            public void flush_write_buffer()
            {
                flush_write_buffer(true);
            }

            /// <summary>
            /// A final flush decodes everything left. A non-final flush decodes only a multiple of
            /// four characters and keeps the rest at the front for the next fill. Nothing is sent
            /// when the buffer is empty.
            /// </summary>
            void flush_write_buffer(bool final_flush)
            {
                if (m_buffer_offset > 0)
                {
                    if (is_old_image_column)
                    {
                        Array data_buffer;
                        if (!m_cvt_from_base64)
                        {
                            if (m_bt == BUFFER_TYPE.BYTE)
                                data_buffer = m_byte_buffer;
                            else
                                data_buffer = m_char_buffer;
                            SqlParameter p;
                            p = sql_cmd.Parameters["@bytes"];
                            p.Value = data_buffer;
                            // Size limits how much of the shared buffer the parameter sends, so
                            // only the filled part is written.
                            p.Size = m_buffer_offset;
                            m_buffer_offset = 0;
                        }
                        else
                        {
                            // Example: 10 characters buffered on a non-final flush give
                            // write_count 10 & ~3 = 8. Those 8 characters decode to 6 bytes, and
                            // the remaining 2 move to the front, leaving m_buffer_offset at 2.
                            int write_count = final_flush ? m_buffer_offset : m_buffer_offset & (~3);
                            if (m_bt == BUFFER_TYPE.BYTE)
                            {
                                // Base64 text held in a byte buffer is turned into chars with
                                // UTF-8 first, because FromBase64CharArray takes chars.
                                char[] chars = new char[m_byte_buffer.Length];
                                Encoding.UTF8.GetChars(m_byte_buffer, 0, write_count, chars, 0);
                                data_buffer = Convert.FromBase64CharArray(chars, 0, write_count);
                            }
                            else
                            {
                                data_buffer = Convert.FromBase64CharArray(m_char_buffer, 0, write_count);
                            }
                            if (write_count == m_buffer_offset)
                            {
                                m_buffer_offset = 0;
                            }
                            else
                            {
                                int rem_count = m_buffer_offset - write_count;
                                if (m_bt == BUFFER_TYPE.BYTE)
                                {
                                    // The copy starts at m_buffer_offset - rem_count, which equals
                                    // write_count, so the undecoded tail lands at index 0.
                                    Array.Copy(m_byte_buffer, m_buffer_offset - rem_count, m_byte_buffer, 0, rem_count);
                                }
                                else
                                {
                                    Array.Copy(m_char_buffer, m_buffer_offset - rem_count, m_char_buffer, 0, rem_count);
                                }
                                m_buffer_offset = rem_count;
                            }
                            {
                                SqlParameter p;
                                p = sql_cmd.Parameters["@bytes"];
                                p.Value = data_buffer;
                                p.Size = data_buffer.Length;
                            }
                        }
                        // Appends the chunk through the UPDATETEXT command prepared in init.
                        sql_cmd.ExecuteNonQuery();
                    }
                    else
                    {
                        Array data_buffer;
                        int write_length;

                        if (!m_cvt_from_base64)
                        {
                            if (m_bt == BUFFER_TYPE.BYTE)
                                data_buffer = m_byte_buffer;
                            else
                                data_buffer = m_char_buffer;
                            // Raw data is sent as buffered, so the length is simply the fill
                            // count.
                            write_length = m_buffer_offset;
                            m_buffer_offset = 0;
                        }
                        else
                        {
                            int write_count = final_flush ? m_buffer_offset : m_buffer_offset & (~3);
                            if (m_bt == BUFFER_TYPE.BYTE)
                            {
                                char[] chars = new char[m_byte_buffer.Length];
                                Encoding.UTF8.GetChars(m_byte_buffer, 0, write_count, chars, 0);
                                data_buffer = Convert.FromBase64CharArray(chars, 0, write_count);
                            }
                            else
                            {
                                data_buffer = Convert.FromBase64CharArray(m_char_buffer, 0, write_count);
                            }
                            // Decoded data is shorter than its text, so the write length is the
                            // decoded byte count, not the character count.
                            write_length = data_buffer.Length;
                            if (write_count == m_buffer_offset)
                            {
                                m_buffer_offset = 0;
                            }
                            else
                            {
                                int rem_count = m_buffer_offset - write_count;
                                if (m_bt == BUFFER_TYPE.BYTE)
                                {
                                    Array.Copy(m_byte_buffer, m_buffer_offset - rem_count, m_byte_buffer, 0, rem_count);
                                }
                                else
                                {
                                    Array.Copy(m_char_buffer, m_buffer_offset - rem_count, m_char_buffer, 0, rem_count);
                                }
                                m_buffer_offset = rem_count;
                            }
                        }

                        SqlParameter p;
                        p = sql_cmd.Parameters["@buffer"];
                        p.Value = data_buffer;
                        p.Size = write_length;
                        // @offset is the current end of the value and @length is the chunk size,
                        // so each chunk lands right after the previous one.
                        sql_cmd.Parameters["@length"].Value = write_length; //equals p.Size;
                        sql_cmd.Parameters["@offset"].Value = position;
                        sql_cmd.ExecuteNonQuery();
                        // Advanced only after ExecuteNonQuery returns; if it throws, position
                        // stays where it was.
                        position += write_length;
                    }
                }
            }

        }

        /// <summary>
        /// Reads one row's column in chunks of up to 63 * 1024 = 64512 bytes. init checks the row
        /// and length, then prepares either a READTEXT command over a text pointer or a substring
        /// select. read_next_buffer returns one chunk per call as raw bytes, UTF-8 chars or base64
        /// chars, and returns 0 at the end.
        /// </summary>
        private class READ_FROM_IMAGE
        {
            public enum BUFFER_TYPE { CHAR, BYTE };

            SqlConnection m_sql_con;
            bool m_cvt_to_base64;
            int m_bytes_remaining;
            int m_offset_into_image;
            int m_buffer_offset = 0;
            byte[] m_byte_buffer;
            char[] m_char_buffer;
            BUFFER_TYPE m_bt;
            byte[] m_ignore_first_bytes;
            /// <summary>
            /// 64512 is a multiple of 3, so the base64 text of each full chunk has no padding and
            /// successive chunks join into one valid string.
            /// </summary>
            const int m_buffer_size = 63 * 1024;
            SqlCommand sql_cmd;
            SqlParameter m_text_ptr;
            bool is_old_image_column = true;
            long position = 0;

            public READ_FROM_IMAGE(SqlConnection sql_con, BUFFER_TYPE bt, bool cvt_to_base64, byte[] ignore_first_bytes)
            {
                m_sql_con = sql_con;
                m_cvt_to_base64 = cvt_to_base64;
                m_bt = bt;
                m_ignore_first_bytes = ignore_first_bytes;
            }

            public void init(string table_name, string where_str, string column_name, ref string last_cmd_text_on_exception)
            {
                try
                {
                    if (m_cvt_to_base64)
                    {
                        // (4 * 64512 / 3 + 3) & ~3 = (86016 + 3) & ~3 = 86016 characters, exactly
                        // the base64 length of one full chunk.
                        m_char_buffer = new char[(4 * m_buffer_size / 3 + 3) & (~3)];
                    }
                    sql_cmd = m_sql_con.CreateCommand();
                    SqlParameter len_param;
                    sql_cmd.CommandText = "SELECT @len = DATALENGTH(" + column_name + ") FROM " + table_name + " WHERE " + where_str;
                    len_param = sql_cmd.Parameters.Add("@len", SqlDbType.Int);
                    len_param.Direction = ParameterDirection.Output;
                    sql_cmd.ExecuteNonQuery();
                    // As in WRITE_TO_IMAGE, a missing row or a NULL value leaves @len as DBNull
                    // and init fails with "Record not found".
                    if (len_param.Value.GetType() == typeof(DBNull)) throw new Exception("Record not found");
                    // m_bytes_remaining drives the TEXTPTR path. The substring path ignores it and
                    // stops on an empty or missing result instead.
                    m_bytes_remaining = (int)len_param.Value;
                    try
                    {
                        sql_cmd = m_sql_con.CreateCommand();
                        sql_cmd.CommandText = "EXEC sp_columns @table_name = @table_name, @column_name = @column_name";
                        sql_cmd.Parameters.AddWithValue("@table_name", (object)table_name ?? string.Empty);
                        sql_cmd.Parameters.AddWithValue("@column_name", (object)column_name ?? string.Empty);
                        using (SqlDataReader dr = sql_cmd.ExecuteReader())
                        {
                            dr.Read();
                            //DATA_TYPE of 1 = column type is binary type
                            //type_name = image, ownername = dbo, reserved=16, length=2147483647, type=-4 (binary datatype), typename = image
                            //Column is whatever type name it was and the buffer is image
                            //DATA_TYPE of 34 = column type is image (this is column not buffer since it's an image, but would always be that)
                            if (dr.GetByte(18) != 34) is_old_image_column = false;
                        }
                    }
                    catch
                    {
                    }
                    if (is_old_image_column)
                    {
                        sql_cmd = m_sql_con.CreateCommand();
                        sql_cmd.CommandText = "SELECT @ptr = " + "TEXTPTR(" + column_name + ") FROM " + table_name + " WHERE " + where_str;
                        m_text_ptr = sql_cmd.Parameters.Add("@ptr", SqlDbType.Binary, 16);
                        m_text_ptr.Direction = ParameterDirection.Output;
                        sql_cmd.ExecuteNonQuery();

                        m_bytes_remaining = (int)len_param.Value;
                        m_buffer_offset = m_offset_into_image = 0;
                        m_byte_buffer = new byte[m_buffer_size];

                        sql_cmd = m_sql_con.CreateCommand();
                        // READTEXT returns @size bytes starting at the zero-based offset @off in
                        // the value @ptr points to.
                        sql_cmd.CommandText = "READTEXT " + table_name + '.' + column_name + " @ptr @off @size";
                        sql_cmd.Parameters.Add("@ptr", SqlDbType.Binary, 16);
                        sql_cmd.Parameters.Add("@off", SqlDbType.Int);
                        sql_cmd.Parameters.Add("@size", SqlDbType.Int);
                    }
                    else
                    {
                        sql_cmd = m_sql_con.CreateCommand();
                        // substring counts from 1, which is why read_next_buffer sends position +
                        // 1 as @offset.
                        sql_cmd.CommandText = string.Format("select substring({0}, @offset, @length) from [{1}] where {2}", column_name, table_name, where_str);
                        sql_cmd.Parameters.Add("@offset", SqlDbType.BigInt);
                        sql_cmd.Parameters.Add("@length", SqlDbType.BigInt);
                    }
                }
                catch
                {
                    if (sql_cmd != null) last_cmd_text_on_exception = sql_cmd.CommandText;
                    throw;
                }
            }

            /// <summary>
            /// Gets a buffer with the data to return in the methods output parameters.
            /// Either the byte_buffer or the char_buffer will be filled in.
            /// </summary>
            /// <param name="byte_buffer">Byte contents of byte array.</param>
            /// <param name="char_buffer">String contents of char array.</param>
            /// <returns>Count of how many bytes or characters are valid depending on buffer type.</returns>
            public int read_next_buffer(out byte[] byte_buffer, out char[] char_buffer)
            {
                int byte_count = 0;
                if (is_old_image_column)
                {
                    // Requests a full 64512-byte chunk while more than that remains, otherwise
                    // just the remainder. When 0 remain, the read is over. Example: 150000 bytes
                    // arrive as 64512, 64512 and 20976.
                    int size = (m_bytes_remaining > m_buffer_size) ? m_byte_buffer.Length : m_bytes_remaining;
                    if (size == 0)
                    {
                        byte_buffer = null;
                        char_buffer = null;
                        return 0;
                    }

                    sql_cmd.Parameters["@ptr"].Value = (byte[])m_text_ptr.Value;
                    sql_cmd.Parameters["@off"].Value = m_offset_into_image;
                    sql_cmd.Parameters["@size"].Value = size;

                    using (SqlDataReader dr = sql_cmd.ExecuteReader(CommandBehavior.SequentialAccess))
                    {
                        if (dr.Read())
                        {
                            string s = dr.GetDataTypeName(0);

                            if (s == "image" || s == "text")
                            {
                                // GetBytes under SequentialAccess fills m_byte_buffer from index 0
                                // with at most size bytes.
                                if ((byte_count = (int)dr.GetBytes(0, 0, m_byte_buffer, 0, size)) > 0)
                                {
                                    // Compared only on the first chunk that returns data, since
                                    // the field is nulled afterwards, and only when that chunk's
                                    // length equals ignore_first_bytes. A full match reports end
                                    // of data with nothing returned.
                                    if (m_ignore_first_bytes != null && m_ignore_first_bytes.Length == byte_count)
                                    {
                                        int i;
                                        for (i = byte_count - 1; i >= 0; i--)
                                        {
                                            if (m_byte_buffer[i] != m_ignore_first_bytes[i])
                                            {
                                                break;
                                            }
                                        }
                                        if (i < 0)
                                        {
                                            dr.Close();
                                            byte_buffer = null;
                                            char_buffer = null;
                                            return 0;
                                        }
                                    }
                                    m_ignore_first_bytes = null; //done searching for ignore bytes.
                                    m_offset_into_image += byte_count;
                                    m_bytes_remaining -= byte_count;
                                }
                            }
                        }
                        dr.Close();
                    }
                }
                else
                {
                    sql_cmd.Parameters["@offset"].Value = position + 1;
                    sql_cmd.Parameters["@length"].Value = m_buffer_size;
                    // ExecuteScalar yields null when no row comes back. Once position passes the
                    // end, substring returns an empty value, giving a count of 0, which also ends
                    // the caller's loop.
                    if ((m_byte_buffer = (byte[])sql_cmd.ExecuteScalar()) == null)
                    {
                        //no more data
                        byte_buffer = null;
                        char_buffer = null;
                        return 0;
                    }
                    byte_count = m_byte_buffer.Length;
                    // position advances by the bytes received, so the next call starts right after
                    // them.
                    position += m_byte_buffer.Length;
                }

                // BYTE mode hands out the internal buffer itself, so its contents are only valid
                // until the next call.
                if (m_bt == BUFFER_TYPE.BYTE)
                {
                    byte_buffer = m_byte_buffer;
                    char_buffer = null;
                    return byte_count;
                }
                else
                {
                    byte_buffer = null;
                    if (m_byte_buffer == null) char_buffer = null;
                    if (!m_cvt_to_base64)
                    {
                        Encoding.UTF8.GetChars(m_byte_buffer, 0, byte_count, m_char_buffer, 0);
                    }
                    else
                    {
                        // ToBase64CharArray returns the number of characters written, and that
                        // replaces byte_count as the result. A full 64512-byte chunk gives 86016
                        // characters.
                        byte_count = Convert.ToBase64CharArray(m_byte_buffer, 0, byte_count, m_char_buffer, 0);
                    }
                    char_buffer = m_char_buffer;
                    return byte_count;
                }
            }

        }

        #endregion

    }
}
