/*
 * Stores events in per-name log files under a configured folder and answers XML commands against
 * them. set_config must run first: it fixes the folder, the default size and count limits, and an
 * optional forwarding writer handed to each log. dispatch walks a command block and sends OpenLog,
 * CloseLog, WriteEvent, QueryEvents and QueryLogs to handlers, each of which reads its own child
 * elements and writes a response section. The public open, close, write_event and flush calls do
 * the same work directly. Open logs live in a static dictionary keyed by base name, filled lazily
 * by open_if_needed and accessed under lock(this).
 */
using System;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using TalriVia.LogServices;

namespace TalriVia
{
    internal class EVENT_LOG_SERVICE_FILE : EVENT_LOG_SERVICE_API
    {
        // we have to use this LOG_FILE_SORTER to sort the [#xx] files being extracted, otherwise
        // things like [#9] come after [#10]
        internal class LOG_FILE_SORTER : IComparer<string>
        {
            /// <summary>
            /// Shared comparer instance; query_logs passes it to a SortedList.
            /// </summary>
            public static LOG_FILE_SORTER lfs = new LOG_FILE_SORTER();

            /// <summary>
            /// Compares names after the numeric rewrite, ignoring case, so the bracketed index
            /// orders by value.
            /// </summary>
            public int Compare( string x, string y )
            {
                return String.Compare( correct_for_number_compare( x ), correct_for_number_compare( y ), StringComparison.OrdinalIgnoreCase );
            }

            /// <summary>
            /// Replaces the decimal digits between the last '#' and the next ']' with eight hex
            /// digits. "app[#9].log" becomes "app[#00000009].log" and "app[#10].log" becomes
            /// "app[#0000000A].log"; since '9' sorts before 'A', the fixed-width form orders
            /// numerically. A name with no '#' after its first character, no following ']', or
            /// non-numeric text there is returned unchanged.
            /// </summary>
            private string correct_for_number_compare( string filename )
            {
                int pound_loc;
                int bracket_loc;
                int num;

                pound_loc = filename.LastIndexOf( '#' );
                if ( pound_loc > 0 ) {
                    // The pre-increment moves past the '#', so the digits start one character
                    // further on and the '#' stays in the kept prefix.
                    bracket_loc = filename.IndexOf( ']', ++pound_loc );
                    if ( bracket_loc > 0 ) {
                        if ( Int32.TryParse( filename.Substring( pound_loc, bracket_loc - pound_loc ), out num ) ) {
                            // we have #xx]
                            System.Text.StringBuilder sb = new StringBuilder( 64 );
                            sb.Append( filename.Substring( 0, pound_loc ) );
                            sb.Append( num.ToString( "X8" ) );
                            sb.Append( filename.Substring( bracket_loc ) );
                            return sb.ToString();
                        }
                    }
                }
                return filename;
            }
        }

        /// <summary>
        /// File storage needs no setup; null means success.
        /// </summary>
        public override FB_ERROR install( string ConfigName, bool DestroyAnyExistingData )
        {
            return null;
        }

        public override FB_ERROR uninstall( bool DestroyAnyExistingData )
        {
            return null;
        }

        /// <summary>
        /// Static, so every instance of this class shares one set of open logs, keyed by log base
        /// name.
        /// </summary>
        static Dictionary<string, ACTIVITY_LOG_FILE> m_log_files = new Dictionary<string, ACTIVITY_LOG_FILE>();
        /// <summary>
        /// Defaults from set_config. They seed newly created logs and act as floors for the limits
        /// requested through open.
        /// </summary>
        int m_default_max_file_size;
        int m_default_max_file_count;

        /// <summary>
        /// Created only when LogURI is configured, otherwise null; it is passed to every log file
        /// this instance creates.
        /// </summary>
        UniversalLogWriter ulw;

        /// <summary>
        /// Reads the EventLogService settings from the whole config document. A missing or empty
        /// LogPath returns NO_LOG_FILE_PATH and leaves both defaults at zero. Any exception, for
        /// instance when the folder can't be created, returns CANT_READ_CFG_FILE_ELEMENT with the
        /// exception text.
        /// </summary>
        public override FB_ERROR set_config( XmlDocument cfg_xml_doc )
        {
            string str;

            FB_ERROR fb_err = null;

            try {
                str = Utils.GetElementText( cfg_xml_doc.DocumentElement, "EventLogService/LogURI" );
                if ( !String.IsNullOrEmpty( str ) ) {
                    ulw = new UniversalLogWriter( str, LogEventType.LocalAndLogURI );
                }

                m_log_path = Utils.GetElementText( cfg_xml_doc.DocumentElement, "EventLogService/LogPath" );
                if ( m_log_path == null || m_log_path.Length == 0 ) {
                    fb_err = new FB_ERROR( HTTP_SERVICE_MSG_CLASS.NO_LOG_FILE_PATH, "LogPath" );
                }
                else {
                    // create the directories if needed
                    DirectoryInfo log_path = new DirectoryInfo( m_log_path );

                    if ( !log_path.Exists ) {
                        log_path.Create();
                    }
                    // After a successful call the path always ends with a separator.
                    if ( !m_log_path.EndsWith( Path.DirectorySeparatorChar.ToString() ) ) {
                        m_log_path += Path.DirectorySeparatorChar;
                    }
                    m_default_max_file_count = Utils.GetElementInt( cfg_xml_doc.DocumentElement, "EventLogService/MaxFileCount", 4 );
                    // The defaults are 4 files of 4194304 bytes, which is 4 × 1024 × 1024.
                    m_default_max_file_size = Utils.GetElementInt( cfg_xml_doc.DocumentElement, "EventLogService/MaxFileSize", 4194304 );
                }
            }
            catch ( Exception e ) {
                fb_err = new FB_ERROR( HTTP_SERVICE_MSG_CLASS.CANT_READ_CFG_FILE_ELEMENT, e.ToString() );
            }
            return fb_err;
        }

        /// <summary>
        /// Handles a block of commands, one child element each, and writes one response per
        /// command. Once a command fails, later elements are only read past, so at most one error
        /// section is written. An exception ends the whole block with status -1, the message and
        /// the stack trace.
        /// </summary>
        public override void dispatch( DISPATCH_INFO di, XmlTextReader xml_input, XmlTextWriter xml_output )
        {
            FB_ERROR fb_err;

            try {
                // whitespace seems to break things here, so just get rid of it
                xml_input.WhitespaceHandling = WhitespaceHandling.None;
                // At depth 0, one Read steps ahead first. elem_depth then marks the level being
                // walked, and the loop ends at the first node shallower than that level.
                if ( xml_input.Depth == 0 ) {
                    xml_input.Read();
                }
                int elem_depth = xml_input.Depth;
                fb_err = null;

                while ( xml_input.Read() ) {
                    if ( xml_input.Depth < elem_depth ) {
                        break;
                    }
                    if ( fb_err != null || xml_input.NodeType != XmlNodeType.Element ) {
                        continue;
                    }
                    // Each handler reads up to its own element's end tag, so the loop's next Read
                    // lands on the following command.
                    switch ( xml_input.LocalName ) {
                    case "OpenLog":
                        open_log( xml_input, xml_output );
                        break;
                    case "CloseLog":
                        close_log( xml_input, xml_output );
                        break;
                    case "WriteEvent":
                        write_event( xml_input, xml_output );
                        break;
                    case "QueryEvents":
                        // restrict Query to admin users only.
                        USER_ID uid = new USER_ID( di.user_pl );
                        // Every bit of USER_MANAGER_PRIVS must be set. A user with only some of
                        // them gets PERMISSION_DENIED, which is written out after the switch.
                        if ( ( uid.privileges & USER_ID.USER_MANAGER_PRIVS ) != USER_ID.USER_MANAGER_PRIVS ) {
                            fb_err = new FB_ERROR( USER_SERVICE_MSG_CLASS.PERMISSION_DENIED );
                            break;
                        }
                        query_events( xml_input, xml_output );
                        break;
                    case "QueryLogs":
                        // Leaves the reader inside the QueryLogs element so the loop's next read
                        // reaches the following command.
                        if ( !xml_input.IsEmptyElement ) {
                            xml_input.Read();
                        }
                        // query_logs opens its own response section, without the EventLogService
                        // wrapper the other handlers use.
                        query_logs( xml_output );
                        break;
                    default:
                        // Any other element name is an error and stops processing of the rest of
                        // the block.
                        fb_err = new FB_ERROR( 0xFFFFFFFF, "Unknown command: " + xml_input.LocalName );
                        break;
                    }
                    // Handlers report their own status, so this writes only for errors raised in
                    // the switch itself.
                    if ( fb_err != null ) {
                        DISPATCH_RESPONSE response = open_dispatch_response( xml_output );
                        response.set_status( (int) fb_err.error_number, fb_err.error_message, null );
                        close_dispatch_response( response );
                    }
                }
            }
            catch ( Exception e ) {
                DISPATCH_RESPONSE response = open_dispatch_response( xml_output );
                response.set_status( -1, e.Message, e.StackTrace );
                close_dispatch_response( response );
            }
        }

        /// <summary>
        /// Every handler's response sits inside an EventLogService section. close_dispatch_response
        /// must follow, to add the final status and end that section.
        /// </summary>
        private DISPATCH_RESPONSE open_dispatch_response( XmlTextWriter xml_output )
        {
            DISPATCH_RESPONSE response = new DISPATCH_RESPONSE( xml_output );
            response.BeginSection( "EventLogService" );
            return response;
        }

        private void close_dispatch_response( DISPATCH_RESPONSE response )
        {
            response.add_final_status();
            response.EndSection();
        }

        /// <summary>
        /// Reads LogFile, MaxFileSize and MaxFileCount from the OpenLog element, in any order. A
        /// size or count that is not a number keeps the configured default, and a missing LogFile
        /// gives status -1. The error returned by open is not passed on. The final status is added
        /// both inside OpenLogResponse and in the outer section.
        /// </summary>
        private void open_log( XmlTextReader xml_input, XmlTextWriter xml_output )
        {
            DISPATCH_RESPONSE response;
            xml_input.WhitespaceHandling = WhitespaceHandling.None;

            response = open_dispatch_response( xml_output );
            response.BeginSection( "OpenLogResponse" );
            try {
                int ele_depth = xml_input.Depth;
                string log_file = null;
                int max_file_size = m_default_max_file_size;
                int max_file_count = m_default_max_file_count;

                // The loop starts on the command element itself, which the default case reads
                // past. ReadElementString already moves beyond the element it reads, so those
                // cases need no extra Read. The loop stops below the start depth or on the
                // command's own end tag.
                while ( !xml_input.EOF ) {
                    if ( xml_input.NodeType == XmlNodeType.Element ) {
                        switch ( xml_input.LocalName ) {
                        case "LogFile":
                            log_file = xml_input.ReadElementString();
                            break;

                        case "MaxFileSize":
                            try {
                                max_file_size = Convert.ToInt32( xml_input.ReadElementString() );
                            }
                            catch {
                            }
                            break;

                        case "MaxFileCount":
                            try {
                                max_file_count = Convert.ToInt32( xml_input.ReadElementString() );
                            }
                            catch {
                            }
                            break;

                        default:
                            xml_input.Read();
                            break;
                        }
                    }
                    else {
                        xml_input.Read();
                    }
                    if ( xml_input.Depth < ele_depth || ( xml_input.Depth == ele_depth && xml_input.NodeType == XmlNodeType.EndElement ) ) {
                        break;
                    }
                }

                if ( log_file == null ) {
                    response.set_status( -1, "Missing log name", "" );
                }
                else {
                    open( log_file, max_file_size, max_file_count );
                }
            }
            catch ( Exception e ) {
                response.set_status( -1, e.Message, e.StackTrace );
            }
            response.add_final_status();
            response.EndSection();
            close_dispatch_response( response );
        }

        /// <summary>
        /// Zero limits don't exceed non-negative defaults, so the configured limits apply.
        /// </summary>
        public override FB_ERROR open( string log_base_name )
        {
            return open( log_base_name, 0, 0 );
        }

        /// <summary>
        /// Checks the name, renames two-digit indexed files to single-digit form, then gets or
        /// creates the log. Its limits become the larger of each request and the default: a size of
        /// 1000 with default 4194304 gives 4194304, and a count of 10 with default 4 gives 10. Once
        /// the name passes the check the result is always null, because failures in either stage
        /// are swallowed.
        /// </summary>
        public override FB_ERROR open( string log_base_name, int max_file_size, int max_file_count )
        {
            // check if there's dormant sorter files around it could be a structured log file:
            //      name[#5]+[#3].log    or a plain one:   name.log
            // check for each of the 10 possibilities in turn

            if ( !is_log_base_name( log_base_name ) ) {
                return new FB_ERROR( "Invalid log name: " + log_base_name );
            }

            try {
                // The templates run from "#00]" to "#09]". Removing the character after '#' drops
                // the leading zero, so "name[#07].log" is moved to "name[#7].log" after any file
                // already at that name is deleted. Only the first matching template is used for
                // each file.
                string[] match_str = new string[10];
                int i;

                for ( i = 0; i < 10; i++ ) {
                    match_str[i] = String.Format( "#{0:D2}]", i );
                }
                // The pattern matches every .log file whose name starts with the base name.
                foreach ( string filename in Directory.GetFiles( m_log_path, log_base_name + "*.log" ) ) {
                    foreach ( string templ in match_str ) {
                        int pound_loc = filename.IndexOf( templ );

                        if ( pound_loc > 0 ) {
                            string plus_path = filename.Remove( pound_loc + 1, 1 );
                            File.Delete( plus_path );
                            File.Move( filename, plus_path );
                            break;
                        }
                    }
                }
            }
            catch {
            }

            // The dictionary is only touched under this lock. set_log_info also applies to a log
            // that was already open.
            try {
                lock ( this ) {
                    ACTIVITY_LOG_FILE log_file = open_if_needed( log_base_name );
                    if ( log_file != null ) {
                        log_file.set_log_info(
                            ( max_file_size > m_default_max_file_size ) ? max_file_size : m_default_max_file_size,
                            ( max_file_count > m_default_max_file_count ) ? max_file_count : m_default_max_file_count
                        );
                    }
                }
            }
            catch {
            }
            return null;
        }

        /// <summary>
        /// Uses the same parsing loop as open_log but looks only for LogFile. A missing name gives
        /// status -1, and the final status is likewise written twice.
        /// </summary>
        private void close_log( XmlTextReader xml_input, XmlTextWriter xml_output )
        {
            xml_input.WhitespaceHandling = WhitespaceHandling.None;

            DISPATCH_RESPONSE response = open_dispatch_response( xml_output );
            response.BeginSection( "CloseLogResponse" );
            try {
                int ele_depth = xml_input.Depth;
                string log_file = null;

                while ( !xml_input.EOF ) {
                    if ( xml_input.NodeType == XmlNodeType.Element ) {
                        switch ( xml_input.LocalName ) {
                        case "LogFile":
                            log_file = xml_input.ReadElementString();
                            break;

                        default:
                            xml_input.Read();
                            break;
                        }
                    }
                    else {
                        xml_input.Read();
                    }

                    if ( xml_input.Depth < ele_depth || ( xml_input.Depth == ele_depth && xml_input.NodeType == XmlNodeType.EndElement ) ) {
                        break;
                    }
                }

                if ( log_file == null ) {
                    response.set_status( -1, "Missing log name", "" );
                }
                else {
                    close( log_file );
                }
            }
            catch ( Exception e ) {
                response.set_status( -1, e.Message, e.StackTrace );
            }
            response.add_final_status();
            response.EndSection();
            close_dispatch_response( response );
        }

        /// <summary>
        /// An unknown name does nothing. A null name throws inside TryGetValue, and that exception
        /// is swallowed.
        /// </summary>
        public override void close( string log_base_name )
        {
            try {
                lock ( this ) {
                    ACTIVITY_LOG_FILE ACTIVITY_LOG_FILE;

                    if ( m_log_files.TryGetValue( log_base_name, out ACTIVITY_LOG_FILE ) ) {
                        ACTIVITY_LOG_FILE.close();
                        m_log_files.Remove( log_base_name );
                    }
                }
            }
            catch {
            }
        }

        /// <summary>
        /// Registers a log for each .log file in the folder, using the text before the first '[' as
        /// the base name, so "app[#3].log" adds "app". Files without '[' are ignored. It takes no
        /// lock itself; both of its callers hold lock(this).
        /// </summary>
        private void update_internal_log_list()
        {
            try {
                foreach ( string filename in Directory.GetFiles( m_log_path, "*.log" ) ) {
                    string local_name = Path.GetFileName( filename );
                    int pound_loc = local_name.IndexOf( "[" );
                    if ( pound_loc == -1 ) {
                        // safeguard against crap left lying about
                    }
                    else {
                        open_if_needed( local_name.Substring( 0, pound_loc ) );
                    }
                }
            }
            catch {
            }
        }

        /// <summary>
        /// Takes no lock. It closes and forgets every open log, then disposes the forwarding
        /// writer; the try also absorbs ulw being null when no LogURI was set.
        /// </summary>
        public override void close_all()
        {
            foreach ( KeyValuePair<string, ACTIVITY_LOG_FILE> kvp in m_log_files ) {
                kvp.Value.close();
            }
            m_log_files.Clear();

            try {
                ulw.Dispose();
            }
            catch {
            }
        }

        /// <summary>
        /// A null or empty name does nothing. The forwarding writer is flushed whether or not the
        /// named log is open, and the log's own flush runs outside the lock.
        /// </summary>
        public override void flush( string log_base_name )
        {
            if ( !String.IsNullOrEmpty( log_base_name ) ) {
                try {
                    ACTIVITY_LOG_FILE log_file;

                    lock ( this ) {
                        m_log_files.TryGetValue( log_base_name, out log_file );
                    }

                    if ( log_file != null ) {
                        log_file.flush();
                    }
                    this.ulw.Flush();
                }
                catch {
                }
            }
        }

        /// <summary>
        /// Collects LogFile, Process and Message, which default to empty strings, until the Debug
        /// element or the end. On a Debug that follows LogFile, the event is written at once with
        /// the reader positioned on Debug. log_file is then cleared so the write after the loop
        /// doesn't repeat it; a Debug before LogFile is skipped. Other children must therefore come
        /// before Debug to be included: LogFile, Message, Debug gives one event with debug data,
        /// while LogFile and Message alone give one event without.
        /// </summary>
        private void write_event( XmlTextReader xml_input, XmlTextWriter xml_output )
        {
            DISPATCH_RESPONSE response;
            xml_input.WhitespaceHandling = WhitespaceHandling.None;

            response = open_dispatch_response( xml_output );
            response.BeginSection( "WriteEventResponse" );
            try {
                int ele_depth = xml_input.Depth;
                string log_file = null;
                string process_str = "";
                string event_str = "";

                while ( !xml_input.EOF ) {
                    if ( xml_input.NodeType == XmlNodeType.Element ) {
                        switch ( xml_input.LocalName ) {
                        case "LogFile":
                            log_file = xml_input.ReadElementString();
                            break;

                        case "Process":
                            process_str = xml_input.ReadElementString();
                            break;

                        case "Message":
                            event_str = xml_input.ReadElementString();
                            break;

                        case "Debug":
                            if ( log_file != null ) {
                                write_event( log_file, process_str, event_str, xml_input );
                                log_file = null;
                            }
                            else {
                                xml_input.Skip();
                            }
                            break;

                        default:
                            xml_input.Read();
                            break;
                        }
                    }
                    else {
                        xml_input.Read();
                    }

                    if ( xml_input.Depth < ele_depth || ( xml_input.Depth == ele_depth && xml_input.NodeType == XmlNodeType.EndElement ) ) {
                        break;
                    }
                }
                if ( log_file != null ) {
                    write_event( log_file, process_str, event_str );
                }
            }
            catch ( Exception e ) {
                response.set_status( -1, e.Message, e.StackTrace );
            }
            response.add_final_status();
            response.EndSection();
            close_dispatch_response( response );
        }

        /// <summary>
        /// The cast picks the string overload; a bare null would be ambiguous with the Stream and
        /// reader overloads.
        /// </summary>
        public override FB_ERROR write_event( string log_base_name, string process_str, string message_str )
        {
            return write_event( log_base_name, process_str, message_str, (string) null );
        }

        /// <summary>
        /// Each write_event overload fills exactly one of the three debug slots (reader, stream or
        /// string) and leaves the others null. The lookup runs under the lock but the write itself
        /// doesn't. Any failure is swallowed and null is returned.
        /// </summary>
        public override FB_ERROR write_event( string log_base_name, string process_str, string message_str, string xml_debug )
        {
            try {
                ACTIVITY_LOG_FILE log_file = null;

                lock ( this ) {
                    log_file = open_if_needed( log_base_name );
                }
                if ( log_file != null ) {
                    log_file.write_event( System.DateTime.Now, process_str, message_str, null, (Stream) null, xml_debug );
                }
            }
            catch {
            }
            return null;
        }

        public override FB_ERROR write_event( string log_base_name, string process_str, string message_str, Stream xml_debug )
        {
            try {
                ACTIVITY_LOG_FILE log_file = null;

                lock ( this ) {
                    log_file = open_if_needed( log_base_name );
                }

                if ( log_file != null ) {
                    log_file.write_event( System.DateTime.Now, process_str, message_str, null, xml_debug, null );
                }
            }
            catch {
            }
            return null;
        }

        /// <summary>
        /// Used by the XML handler; the reader is handed over while positioned on the Debug
        /// element.
        /// </summary>
        private FB_ERROR write_event( string log_base_name, string process_str, string message_str, XmlTextReader xml_debug )
        {
            try {
                ACTIVITY_LOG_FILE log_file = null;
                lock ( this ) {
                    log_file = open_if_needed( log_base_name );
                }
                if ( log_file != null ) {
                    log_file.write_event( System.DateTime.Now, process_str, message_str, xml_debug, (Stream) null, (string) null );
                }
            }
            catch {
            }
            return null;
        }

        /// <summary>
        /// Like the Stream overload, but the caller supplies the event time instead of
        /// DateTime.Now.
        /// </summary>
        public FB_ERROR write_event( DateTime date_time, string log_base_name, string process_str, string message_str, Stream xml_debug )
        {
            try {
                ACTIVITY_LOG_FILE log_file = null;

                lock ( this ) {
                    log_file = open_if_needed( log_base_name );
                }
                if ( log_file != null ) {
                    log_file.write_event( date_time, process_str, message_str, null, xml_debug, (string) null );
                }
            }
            catch {
            }
            return null;
        }

        /// <summary>
        /// Reads LogFile, Key, Count and Direction; a Direction of "-1" searches backwards and any
        /// other value searches forwards. If the log isn't open, the folder is rescanned once and
        /// the lookup retried; an unknown log adds nothing but the final status. It always returns
        /// null and carries errors in the response.
        /// </summary>
        public override FB_ERROR query_events( XmlTextReader xml_input, XmlTextWriter xml_output )
        {
            DISPATCH_RESPONSE response;
            xml_input.WhitespaceHandling = WhitespaceHandling.None;

            response = open_dispatch_response( xml_output );
            response.BeginSection( "QueryEventsResponse" );
            try {
                int ele_depth = xml_input.Depth;
                string log_file = null;
                string query_str = "";
                int query_num = 0;
                bool query_direction = true;

                while ( !xml_input.EOF ) {
                    if ( xml_input.NodeType == XmlNodeType.Element ) {
                        switch ( xml_input.LocalName ) {
                        case "LogFile":
                            log_file = xml_input.ReadElementString();
                            break;

                        case "Key":
                            query_str = xml_input.ReadElementString();
                            break;

                        case "Count":
                            try {
                                query_num = Convert.ToInt32( xml_input.ReadElementString() );
                            }
                            catch {
                                // allow it to default to 0 -> forwards, all
                            }
                            break;

                        case "Direction":
                            if ( xml_input.ReadElementString() == "-1" ) {
                                query_direction = false;
                            }
                            break;

                        default:
                            xml_input.Read();
                            break;
                        }
                    }
                    else {
                        xml_input.Read();
                    }

                    if ( xml_input.Depth < ele_depth || ( xml_input.Depth == ele_depth && xml_input.NodeType == XmlNodeType.EndElement ) ) {
                        break;
                    }
                }

                if ( log_file != null ) {
                    ACTIVITY_LOG_FILE ACTIVITY_LOG_FILE = null;

                    lock ( this ) {
                        bool RETRY = false;

                        // Runs at most twice. A first miss rescans and sets RETRY; a second miss
                        // breaks with the out variable left null, so nothing is queried.
                        while ( !m_log_files.TryGetValue( log_file, out ACTIVITY_LOG_FILE ) ) {
                            if ( RETRY ) {
                                break;
                            }
                            update_internal_log_list();
                            RETRY = true;
                        }
                    }

                    if ( ACTIVITY_LOG_FILE != null ) {
                        ACTIVITY_LOG_FILE.query( query_str, query_direction, query_num, response );
                    }
                }
            }
            catch ( Exception e ) {
                response.set_status( -1, e.Message, e.StackTrace );
            }
            response.add_final_status();
            response.EndSection();
            close_dispatch_response( response );

            return null;
        }

        /// <summary>
        /// First lists the base names of all logs, after rescanning the folder, as LogFile tags. It
        /// then lists every .log file as a File section holding its byte size. Any exception is
        /// swallowed, and the final status is still added.
        /// </summary>
        private FB_ERROR query_logs( XmlTextWriter xml_text_writer )
        {
            DISPATCH_RESPONSE response = new DISPATCH_RESPONSE( xml_text_writer );
            response.BeginSection( "QueryLogsResponse" );

            try {
                lock ( this ) {
                    update_internal_log_list();
                    foreach ( KeyValuePair<string, ACTIVITY_LOG_FILE> kvp in m_log_files ) {
                        response.AddTag( "LogFile", kvp.Key );
                    }
                }

                // Files are sorted with LOG_FILE_SORTER, so "app[#9].log" lists before
                // "app[#10].log". A name equal to another under the case-insensitive comparison
                // makes Add throw, which ends the scan with the files added so far.
                SortedList<String, FileInfo> files = new SortedList<string, System.IO.FileInfo>( LOG_FILE_SORTER.lfs );
                DirectoryInfo d;

                try {
                    d = new DirectoryInfo( m_log_path );
                    foreach ( FileInfo fi in d.GetFiles( "*.log" ) ) {
                        files.Add( fi.Name, fi );
                    }
                }
                catch {
                }
                foreach ( FileInfo fi in files.Values ) {
                    response.BeginSection( "File" );
                    response.AddAttr( "Size", fi.Length.ToString() );
                    response.AddRaw( fi.Name );
                    response.EndSection();
                }
            }
            catch {
            }

            response.add_final_status();
            response.EndSection();
            return null;
        }

        /// <summary>
        /// False for null or for any character Path.GetInvalidFileNameChars returns, which include
        /// the directory separator. An empty string passes.
        /// </summary>
        private static bool is_log_base_name( string log_base_name )
        {
            return log_base_name != null && log_base_name.IndexOfAny( Path.GetInvalidFileNameChars() ) < 0;
        }

        /// <summary>
        /// Returns the registered log, or creates one with the default limits and the forwarding
        /// writer and registers it. Callers must hold lock(this). An invalid name or a failed
        /// construction gives null.
        /// </summary>
        private ACTIVITY_LOG_FILE open_if_needed( string log_base_name )
        {
            try {
                ACTIVITY_LOG_FILE ACTIVITY_LOG_FILE;

                if ( !is_log_base_name( log_base_name ) ) {
                    return null;
                }
                if ( !m_log_files.TryGetValue( log_base_name, out ACTIVITY_LOG_FILE ) ) {
                    ACTIVITY_LOG_FILE = new ACTIVITY_LOG_FILE( m_log_path, log_base_name, m_default_max_file_size, m_default_max_file_count, ulw );
                    m_log_files.Add( log_base_name, ACTIVITY_LOG_FILE );
                }
                return ACTIVITY_LOG_FILE;
            }
            catch {
            }

            return null;
        }

        //
        // In order to perform an operation like this, it becomes the responsibility
        // of the user to call close_log_file_extraction once they have finished with
        // the ArrayList returned from this function call
        //
        public override FB_ERROR open_log_file_extraction( out ArrayList file_list )
        {
            // Builds a temporary ACTIVITY_LOG_FILE on the folder only to ask for its sorted files,
            // and returns their full paths in that order. A null list becomes a "No log files"
            // error, and file_list stays null.
            FB_ERROR fb_err = null;

            file_list = null;
            try {
                ACTIVITY_LOG_FILE log_file;
                SortedList<string, FileInfo> fi_list;

                lock ( this ) {
                    log_file = new ACTIVITY_LOG_FILE( m_log_path );
                    fi_list = log_file.get_current_sorted_logs();
                    if ( fi_list == null ) {
                        // No Log files!!!!
                        fb_err = new FB_ERROR( "No log files" );
                    }
                    else {
                        file_list = new ArrayList();

                        for ( int i = 0; i < fi_list.Count; i++ ) {
                            file_list.Add( fi_list.Values[i].FullName );
                        }
                    }
                }
            }
            catch ( Exception e ) {
                fb_err = new FB_ERROR( e.ToString() );
                file_list = null;
            }

            return fb_err;
        }

        /// <summary>
        /// File storage has nothing to release here.
        /// </summary>
        public override void close_log_file_extraction( ArrayList file_list )
        {
        }
    }
}
