/*
 * Implements the event log interface over one database table. set_config chooses ODBC or SQL
 * Server and the table name. Every call that touches data opens its own connection through
 * connect, builds a parameterized command through command, and closes the connection in a finally
 * block. Nothing is held between calls, so open, close and flush do nothing. dispatch and
 * query_events turn XML requests into inserts and selects, and write the answers through
 * DISPATCH_RESPONSE.
 */
using System;
using System.Collections;
using System.Data.Common;
using System.IO;
using System.Xml;

namespace TalriVia
{
    /// <summary>
    /// Event log kept in a database table, chosen when EventLogService has no LogPath. The
    /// connection comes from EventLogService/OdbcDsn (ODBC) or EventLogService/SqlServer and
    /// Database (SQL Server); the table (EventLogService/Table, default EventLog) has the columns
    /// LogName, EventTime, Process, Message and Debug, and install() creates it. Events are
    /// answered in the same &lt;Event Time Process Message&gt; form as the file log.
    /// </summary>
    internal class EVENT_LOG_SERVICE_SQL : EVENT_LOG_SERVICE_API
    {
        /// <summary>
        /// Under ODBC this holds the DSN; connect passes it to connect_to_server either way.
        /// </summary>
        string m_server_name;
        string m_database_name;
        string m_user_name;
        string m_password;
        /// <summary>
        /// Kept when the config has no Table element or an empty one.
        /// </summary>
        string m_table = "EventLog";
        bool m_odbc;

        public override FB_ERROR set_config( XmlDocument cfg_xml_doc )
        {
            XmlNode node = cfg_xml_doc.DocumentElement.SelectSingleNode( "EventLogService" );
            if ( node == null ) {
                return new FB_ERROR( HTTP_SERVICE_MSG_CLASS.NO_LOG_FILE_PATH, "LogPath" );
            }
            string odbc_dsn = Utils.GetElementText( node, "OdbcDsn" );
            // Any non-empty OdbcDsn selects ODBC, and SqlServer and Database are then not read.
            m_odbc = !String.IsNullOrEmpty( odbc_dsn );
            m_server_name = m_odbc ? odbc_dsn : Utils.GetElementText( node, "SqlServer" );
            // Under ODBC the database name is fixed to "ODBC", so the emptiness check below passes
            // when only a DSN is configured.
            m_database_name = m_odbc ? "ODBC" : Utils.GetElementText( node, "Database" );
            m_user_name = Utils.GetElementText( node, "UserName" );
            m_password = Utils.GetElementText( node, "Password" );
            string table = Utils.GetElementText( node, "Table" );
            if ( !String.IsNullOrEmpty( table ) ) {
                m_table = table;
            }
            // Either value being empty means neither a DSN nor a full SqlServer and Database pair
            // was given. A null return means success.
            if ( String.IsNullOrEmpty( m_server_name ) || String.IsNullOrEmpty( m_database_name ) ) {
                return new FB_ERROR( HTTP_SERVICE_MSG_CLASS.CANT_READ_CFG_FILE_ELEMENT, "EventLogService/LogPath, OdbcDsn or SqlServer and Database" );
            }
            return null;
        }

        /// <summary>
        /// Opens a connection for one call; the caller closes it with close_connection.
        /// </summary>
        DATABASE_UTIL connect()
        {
            // A new utility object for each call, so concurrent calls never share a connection.
            DATABASE_UTIL db = m_odbc ? (DATABASE_UTIL)new ODBC_UTIL() : new SQL_UTIL( false );
            // An empty user name is passed as null. A failure in either step throws with the
            // utility's last error, and callers turn that into an FB_ERROR or a response status.
            if ( !db.connect_to_server( m_server_name, String.IsNullOrEmpty( m_user_name ) ? null : m_user_name, m_password, m_database_name )
                || !db.open_connection( m_database_name ) ) {
                throw new Exception( db.last_error_str );
            }
            return db;
        }

        DbCommand command( DATABASE_UTIL db, string sql, params object[] values )
        {
            DbCommand cmd = db.create_command();
            int i = 0;
            // ODBC takes '?' in order, SqlClient named @pN
            foreach ( object value in values ) {
                // ODBC binds ? by position, so the values must come in the order their markers
                // appear in the SQL; the insert in write_event uses {0} to {4} from left to right.
                sql = sql.Replace( "{" + i + "}", m_odbc ? "?" : "@p" + i );
                DbParameter p = cmd.CreateParameter();
                p.ParameterName = "@p" + i++;
                // A null value is stored as SQL NULL, which query reads back as an empty attribute
                // or as no Debug content.
                p.Value = value ?? DBNull.Value;
                cmd.Parameters.Add( p );
            }
            cmd.CommandText = sql;
            return cmd;
        }

        public override FB_ERROR install( string ConfigName, bool DestroyAnyExistingData )
        {
            try {
                // Dropping first lets the create succeed over an existing table. The result of
                // uninstall is ignored, so a missing table does not stop the create.
                if ( DestroyAnyExistingData ) {
                    uninstall( true );
                }
                DATABASE_UTIL db = connect();
                try {
                    // EventTime is a text column; write_event stores the sortable form, so ORDER
                    // BY EventTime sorts by time.
                    command( db, "CREATE TABLE " + m_table + " (LogName VARCHAR(128), EventTime VARCHAR(32), Process VARCHAR(256), Message VARCHAR(4000), Debug TEXT)" ).ExecuteNonQuery();
                }
                finally {
                    db.close_connection();
                }
            }
            catch ( Exception e ) {
                return new FB_ERROR( e.Message );
            }
            return null;
        }

        public override FB_ERROR uninstall( bool DestroyAnyExistingData )
        {
            // Without DestroyAnyExistingData the table and its events are kept and no connection
            // is opened.
            if ( DestroyAnyExistingData ) {
                try {
                    DATABASE_UTIL db = connect();
                    try {
                        command( db, "DROP TABLE " + m_table ).ExecuteNonQuery();
                    }
                    finally {
                        db.close_connection();
                    }
                }
                catch ( Exception e ) {
                    return new FB_ERROR( e.Message );
                }
            }
            return null;
        }

        // All logs share the table, so opening and closing one keeps nothing.
        public override FB_ERROR open( string log_base_name, int max_file_size, int max_file_count )
        {
            return null;
        }

        public override FB_ERROR open( string log_base_name )
        {
            return null;
        }

        public override void close( string log_base_name )
        {
        }

        public override void close_all()
        {
        }

        public override void flush( string log_base_name )
        {
        }

        public override FB_ERROR write_event( string log_base_name, string process, string message )
        {
            // The string cast selects the string overload, since a bare null would match both it
            // and the Stream overload.
            return write_event( log_base_name, process, message, (string)null );
        }

        public override FB_ERROR write_event( string log_base_name, string process, string message, Stream xml_debug )
        {
            string debug = null;
            if ( xml_debug != null ) {
                // Disposing the reader also disposes xml_debug, so the caller's stream is closed
                // once it has been read.
                using ( StreamReader sr = new StreamReader( xml_debug ) ) {
                    debug = sr.ReadToEnd();
                }
            }
            return write_event( log_base_name, process, message, debug );
        }

        public override FB_ERROR write_event( string log_base_name, string process, string message, string xml_debug )
        {
            // The time is taken before connecting, so it records when the write was requested.
            DateTime now = DateTime.Now;
            try {
                DATABASE_UTIL db = connect();
                try {
                    // EventTime is the local time in "s" form plus milliseconds padded to three
                    // digits; 9 ms past the second gives the suffix ".009".
                    command( db, "INSERT INTO " + m_table + " (LogName, EventTime, Process, Message, Debug) VALUES ({0}, {1}, {2}, {3}, {4})",
                        log_base_name, now.ToString( "s" ) + '.' + now.Millisecond.ToString( "D3" ), process, message, xml_debug ).ExecuteNonQuery();
                }
                finally {
                    db.close_connection();
                }
            }
            catch ( Exception e ) {
                return new FB_ERROR( e.Message );
            }
            return null;
        }

        public override void dispatch( DISPATCH_INFO di, XmlTextReader xml_input, XmlTextWriter xml_output )
        {
            // One outer EventLogService section holds one <Name>Response section for each child
            // element of the request.
            DISPATCH_RESPONSE response = new DISPATCH_RESPONSE( xml_output );
            response.BeginSection( "EventLogService" );
            try {
                XmlNode request = new XmlDocument().ReadNode( xml_input );
                foreach ( XmlNode cmd in request.SelectNodes( "*" ) ) {
                    response.BeginSection( cmd.Name + "Response" );
                    string log_file = Utils.GetElementText( cmd, "LogFile" );
                    FB_ERROR fb_err = null;
                    switch ( cmd.Name ) {
                    case "OpenLog":
                    case "CloseLog":
                        // OpenLog and CloseLog only check that a log name is given, since the
                        // shared table needs no setup for each log.
                        if ( log_file == null ) {
                            response.set_status( -1, "Missing log name" );
                        }
                        break;
                    case "WriteEvent":
                        XmlNode debug = cmd.SelectSingleNode( "Debug" );
                        // Debug is stored as the element's own XML, so query can write it back
                        // unchanged inside the Event element.
                        fb_err = write_event( log_file, Utils.GetElementText( cmd, "Process" ) ?? "", Utils.GetElementText( cmd, "Message" ) ?? "",
                            debug == null ? null : debug.OuterXml );
                        break;
                    case "QueryEvents":
                        USER_ID uid = new USER_ID( di.user_pl );
                        // Every bit of USER_MANAGER_PRIVS must be held; a user with only some of
                        // them is denied.
                        if ( ( uid.privileges & USER_ID.USER_MANAGER_PRIVS ) != USER_ID.USER_MANAGER_PRIVS ) {
                            fb_err = new FB_ERROR( USER_SERVICE_MSG_CLASS.PERMISSION_DENIED );
                        }
                        else {
                            // Direction "-1" asks for the newest first, and any other or missing
                            // value gives the oldest first. A Count of 0 returns every event.
                            query( log_file, Utils.GetElementInt( cmd, "Count", 0 ), Utils.GetElementText( cmd, "Direction" ) == "-1", response );
                        }
                        break;
                    case "QueryLogs":
                        query_logs( response );
                        break;
                    default:
                        fb_err = new FB_ERROR( 0xFFFFFFFF, "Unknown command: " + cmd.Name );
                        break;
                    }
                    if ( fb_err != null ) {
                        response.set_status( (int)fb_err.error_number, fb_err.error_message, null );
                    }
                    // Each command's final status goes inside its own response section.
                    response.add_final_status();
                    response.EndSection();
                }
            }
            catch ( Exception e ) {
                // An exception stops the remaining commands, and its message and stack trace
                // become the status.
                response.set_status( -1, e.Message, e.StackTrace );
            }
            response.add_final_status();
            response.EndSection();
        }

        public override FB_ERROR query_events( XmlTextReader xml_input, XmlTextWriter xml_output )
        {
            DISPATCH_RESPONSE response = new DISPATCH_RESPONSE( xml_output );
            response.BeginSection( "QueryEventsResponse" );
            try {
                XmlNode cmd = new XmlDocument().ReadNode( xml_input );
                // Errors are reported inside the response, so the returned FB_ERROR is null on
                // every path.
                query( Utils.GetElementText( cmd, "LogFile" ), Utils.GetElementInt( cmd, "Count", 0 ), Utils.GetElementText( cmd, "Direction" ) == "-1", response );
            }
            catch ( Exception e ) {
                response.set_status( -1, e.Message, e.StackTrace );
            }
            response.add_final_status();
            response.EndSection();
            return null;
        }

        /// <summary>
        /// Count 0 returns every event; backwards gives the newest first.
        /// </summary>
        void query( string log_file, int count, bool backwards, DISPATCH_RESPONSE response )
        {
            DATABASE_UTIL db = connect();
            try {
                // The log name is bound as parameter {0}. Sorting relies on the sortable time text
                // written by write_event.
                DbCommand cmd = command( db, "SELECT EventTime, Process, Message, Debug FROM " + m_table + " WHERE LogName = {0} ORDER BY EventTime" + ( backwards ? " DESC" : "" ), log_file );
                int n = 0;
                response.BeginSection( "Events" );
                using ( DbDataReader reader = cmd.ExecuteReader() ) {
                    // A count of 0 or less means no limit. The limit is tested after Read, so with
                    // count 2 a third row is fetched and then the loop stops.
                    while ( reader.Read() && ( count <= 0 || n < count ) ) {
                        XmlTextWriter xtw = response.xml_text_writer;
                        xtw.WriteStartElement( "Event" );
                        // EventTime is read without a null check because every insert sets it.
                        xtw.WriteAttributeString( "Time", reader.GetString( 0 ) );
                        xtw.WriteAttributeString( "Process", reader.IsDBNull( 1 ) ? "" : reader.GetString( 1 ) );
                        xtw.WriteAttributeString( "Message", reader.IsDBNull( 2 ) ? "" : reader.GetString( 2 ) );
                        if ( !reader.IsDBNull( 3 ) ) {
                            // The stored Debug XML is written raw, so it becomes child content of
                            // the Event element.
                            xtw.WriteRaw( reader.GetString( 3 ) );
                        }
                        xtw.WriteEndElement();
                        n++;
                    }
                }
                response.EndSection();
                // Count reports how many Event elements were actually written, which can be fewer
                // than the count asked for.
                response.AddTag( "Count", n );
                response.AddTag( "LogFile", log_file );
            }
            finally {
                db.close_connection();
            }
        }

        void query_logs( DISPATCH_RESPONSE response )
        {
            DATABASE_UTIL db = connect();
            try {
                // DISTINCT lists each log name once, in whatever order the database returns them.
                using ( DbDataReader reader = command( db, "SELECT DISTINCT LogName FROM " + m_table ).ExecuteReader() ) {
                    while ( reader.Read() ) {
                        response.AddTag( "LogFile", reader.GetString( 0 ) );
                    }
                }
            }
            finally {
                db.close_connection();
            }
        }

        /// <summary>
        /// The events are in the database; there are no log files to hand out.
        /// </summary>
        public override FB_ERROR open_log_file_extraction( out ArrayList file_list )
        {
            // The out parameter must be assigned before returning the error.
            file_list = null;
            return new FB_ERROR( "The event log is kept in a database, not in files" );
        }

        /// <summary>
        /// Nothing to release, since open_log_file_extraction hands out no list.
        /// </summary>
        public override void close_log_file_extraction( ArrayList file_list )
        {
        }
    }
}
