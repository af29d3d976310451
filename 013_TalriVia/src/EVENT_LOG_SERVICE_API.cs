/*
 * Defines the contract every event log service implements and picks the concrete one from
 * configuration. new_event_log_service works out a config file path, loads it as XML, and chooses
 * the file-based implementation when EventLogService/LogPath exists and the SQL one otherwise. It
 * then hands the whole document to that instance's set_config. Any error comes back through the
 * out parameter, so a caller must check it even when an instance is returned. str_to_dbg_xml is a
 * standalone helper that wraps text in a Debug element.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections;

namespace TalriVia
{
    public abstract class EVENT_LOG_SERVICE_API
    {
        /// <summary>
        /// XmlDocument escapes the text, so "a&lt;b" comes back as
        /// "&lt;Debug&gt;a&amp;lt;b&lt;/Debug&gt;"; a null input or any exception gives null.
        /// </summary>
        public static string str_to_dbg_xml( string dbg_str )
        {
            XmlDocument dbg_doc;
            XmlElement dbg_element;

            if ( dbg_str != null ) {
                try {
                    dbg_doc = new XmlDocument();
                    dbg_element = dbg_doc.CreateElement( "Debug" );
                    dbg_doc.AppendChild( dbg_element );
                    dbg_element.AppendChild( dbg_doc.CreateTextNode( dbg_str ) );
                    return dbg_doc.OuterXml;
                }
                catch ( Exception ) {
                    // nothin'
                }
            }
            return null;
        }

        public static EVENT_LOG_SERVICE_API new_event_log_service( string config_name, out FB_ERROR out_fb_err )
        {
            XmlDocument config_doc;
            string config_filename;
            EVENT_LOG_SERVICE_API default_service;

            try {
                config_doc = new XmlDocument();

                // There are four cases. With no loader config file, a null name uses the
                // executable path with its extension changed to .xml, and a given name is taken
                // from the startup folder. Otherwise a null name reuses the loader's file, and a
                // given name sits beside it: "log.xml" with a loader file C:\cfg\srv.xml gives
                // C:\cfg\log.xml.
                if ( String.IsNullOrEmpty( LOADER_SERVER.config_filename ) ) {
                    if ( config_name == null ) {
                        config_filename = Path.ChangeExtension( System.Windows.Forms.Application.ExecutablePath, ".xml" );
                    }
                    else {
                        config_filename = Path.Combine( System.Windows.Forms.Application.StartupPath, config_name );
                    }
                }
                else {
                    if ( config_name == null ) {
                        config_filename = LOADER_SERVER.config_filename;
                    }
                    else {
                        config_filename = Path.Combine( Path.GetDirectoryName( LOADER_SERVER.config_filename ), config_name );
                    }
                }
                // A missing or malformed file is reported as CANT_LOAD_INI_FILE, carrying the path
                // that was tried.
                try {
                    config_doc.Load( config_filename );
                }
                catch {
                    out_fb_err = new FB_ERROR( HTTP_SERVICE_MSG_CLASS.CANT_LOAD_INI_FILE, config_filename );
                    return null;
                }
                if ( config_doc.DocumentElement.SelectSingleNode( "EventLogService/LogPath" ) == null ) {
                    default_service = new EVENT_LOG_SERVICE_SQL();
                }
                else {
                    default_service = new EVENT_LOG_SERVICE_FILE();
                }

                // The instance is returned even when set_config reports an error in out_fb_err.
                out_fb_err = default_service.set_config( config_doc );
                return default_service;
            }
            catch ( Exception e ) {
                out_fb_err = new FB_ERROR( e.ToString() );
            }
            return null;
        }

        public abstract FB_ERROR open( string log_base_name, int max_file_size, int max_file_count );
        public abstract FB_ERROR open( string log_base_name );
        public abstract void close( string log_base_name );

        public abstract FB_ERROR write_event( string log_base_name, string process, string message, Stream xml_debug );
        public abstract FB_ERROR write_event( string log_base_name, string process, string message, string xml_debug );
        public abstract FB_ERROR write_event( string log_base_name, string process, string message );

        public abstract FB_ERROR query_events( XmlTextReader xml_input, XmlTextWriter xml_output );

        public abstract void dispatch( DISPATCH_INFO di, XmlTextReader xml_input, XmlTextWriter xml_output );

        public abstract FB_ERROR install( string ConfigName, bool DestroyAnyExistingData );
        public abstract FB_ERROR uninstall( bool DestroyAnyExistingData );
        public abstract void close_all();

        public abstract void flush( string log_base_name );

        public abstract FB_ERROR set_config( XmlDocument cfg_xml_doc );

        /// <summary>
        /// Set by the file implementation's set_config, which makes it end with a directory
        /// separator.
        /// </summary>
        public String m_log_path;

        public abstract FB_ERROR open_log_file_extraction( out ArrayList file_list );
        public abstract void close_log_file_extraction( ArrayList file_list );
    }
}
