/*
 * Loads and unloads the HTTP service module when the loader calls init_overlay with a command
 * line. Under one lock, a command line containing "/U" tears down a loaded module, and any other
 * command line loads it. Loading reads the configuration XML, creates the event log service,
 * starts the HTTP service, optionally checks that a COM server can be created, registers two
 * lookup names with the loader and logs the server URLs. The static fields hold the services that
 * GetHttpServiceAPI and GetEventLogServiceAPI hand back after registration. Each outcome,
 * including success and unload, is carried as an FB_ERROR, sent to the loader's output and
 * returned.
 */
using System;
using System.IO;
using System.Xml;
using System.Threading;

namespace TalriVia
{
	/// <summary>
	/// HTTP_INIT_OVERLAY.
	/// </summary>
	public class HTTP_INIT_OVERLAY : LOADER_INTERFACE
    {
        /// <summary>
        /// log_svc.
        /// </summary>
        internal static EVENT_LOG_SERVICE_API log_svc;
        /// <summary>
        /// http_svc.
        /// </summary>
        public static HTTP_SERVICE http_svc;
        /// <summary>
        /// start_server.
        /// </summary>
        public static ManualResetEvent start_server;

        /// <summary>
        /// Incremented only after a load fully succeeds and decremented on unload. Because a second
        /// load is refused while it is nonzero, it only moves between 0 and 1.
        /// </summary>
        private static uint load_count = 0;
        /// <summary>
        /// Serializes load and unload, so the counter, the services and the registrations change
        /// together.
        /// </summary>
        private static object lock_obj = new Object();
        /// <summary>
        /// Kept so that loader_log can write to the loader later without the pointer being passed
        /// in.
        /// </summary>
        private static object loader_callback_ptr;
        
        /// <summary>
        /// init_overlay - set up, but don't start.
        /// </summary>
        /// <param name="loader_callback_ptr">Use this to carry loader callback pointer back to loader.</param>
        /// <param name="cmd_line">Command line for loaded module.</param>
        /// <returns>FB_ERROR for status.</returns>
        public static FB_ERROR init_overlay(object loader_callback_ptr, string cmd_line)
        {
            // Null means nothing has been decided yet. The catch block below relies on this to
            // tell a failure it already recorded from an unexpected exception.
            FB_ERROR error = null;

            // Stored first so that loader_log works while the service starts and logs its URLs.
            HTTP_INIT_OVERLAY.loader_callback_ptr = loader_callback_ptr;


            try
            {
                lock (lock_obj)
                {
                    string msg = get_module_signon_message(
                                                    FB_MSG_CLASSES.WEB_SERVER,
                                                    HTTP_SERVICE_MSG_CLASS.BEGIN);

                    loader_output(loader_callback_ptr, 0, msg + "\r\n", 0);

                    // The test is case-insensitive and matches anywhere in the string, so "/u" or
                    // any argument containing "/U" selects unload.
                    if (cmd_line.ToUpper().IndexOf("/U") != -1)
                    {
                        if (load_count == 0)
                        {
                            error = new FB_ERROR(GENERIC_MSG_CLASS.NOT_LOADED);
                        }
                        else
                        {
                            // The lookup names are withdrawn first, and only then are the services
                            // they return stopped and the logs closed.
                            unregister_module_interface(
                                            loader_callback_ptr,
                                            "GetHttpServiceAPI");
                            unregister_module_interface(
                                            loader_callback_ptr,
                                            "GetEventLogServiceAPI");

                            http_svc.stop();
                            log_svc.close_all();

                            load_count--;

                            error = new FB_ERROR(GENERIC_MSG_CLASS.UNLOAD);
                        }
                    }
                    else
                    {
                        // A second load without an unload in between is refused with
                        // ALREADY_LOADED.
                        if (load_count != 0)
                        {
                            error = new FB_ERROR(GENERIC_MSG_CLASS.ALREADY_LOADED);
                        }
                        else
                        {
                            string config_filename = LOADER_SERVER.config_filename;

                            XmlDocument config_doc = new XmlDocument();
                            // On a load failure the specific CONFIG_FILE_FAILURE error is set and
                            // the exception is rethrown. The outer catch keeps it because error is
                            // no longer null.
                            try { config_doc.Load(config_filename); }
                            catch
                            {
                                error = new FB_ERROR(
                                                HTTP_SERVICE_MSG_CLASS.CONFIG_FILE_FAILURE,
                                                config_filename);
                                throw;
                            }

                            // Reports failure through error. If it fails, the HTTP service is
                            // never created.
                            log_svc = EVENT_LOG_SERVICE_API.new_event_log_service(null, out error);
                            if (error == null)
                            {
                                http_svc = new HTTP_SERVICE();

                                // start returns null on success. Any other value is kept as the
                                // result, and the log service is closed below because load_count
                                // is still 0.
                                if ((error = http_svc.start(config_doc)) == null)
                                {
                                    // The COM check runs only when this DLL exists in the utils
                                    // directory. The same flag also adds the extra URL line in
                                    // log_server_url.
                                    bool casx =
                                        File.Exists(Path.Combine(
                                                        FB_PATH.fb_utils_dir_name,
                                                        "casdrive.dll"));
                                    if (casx) 
                                    {
                                        try
                                        {
                                            // Construction alone creates and releases the COM
                                            // object. Any exception becomes an EXCEPTION error
                                            // that names the two DLLs.
                                            new TEST_TalriViaX();
                                        }
                                        catch
                                        {
                                            error = new FB_ERROR(
                                                            HTTP_SERVICE_MSG_CLASS.EXCEPTION,
                                                            "Missing TalriViaX.dll or Interop.TALRIVIAXLib.dll"
                                                            );
                                        }
                                    }

                                    if (error == null)
                                    {                                
                                        // Each call returns 0 on success. The && operator skips
                                        // the second registration if the first one fails.
                                        if ((
                                            register_module_interface(
                                                        loader_callback_ptr,
                                                        "GetHttpServiceAPI") == 0 &&
                                            register_module_interface(
                                                        loader_callback_ptr,
                                                        "GetEventLogServiceAPI") == 0))
                                        {
                                            log_server_url(
                                                http_svc.get_server_url(),
                                                http_svc.get_server_port_number(),
                                                casx);
                                            // The SSL URL is logged only when the SSL port number
                                            // is greater than 0.
                                            int ssl = http_svc.get_server_ssl_port_number();
                                            if (ssl > 0)
                                            {
                                                log_server_url(
                                                    http_svc.get_server_ssl_url(),
                                                    ssl,
                                                    casx);
                                            }

                                            // This is the only increment, so the cleanup checks
                                            // below still see 0 on every failed path.
                                            load_count++;

                                            error = new FB_ERROR(GENERIC_MSG_CLASS.SUCCESS);
                                        }
                                        else
                                        {
                                            error = new FB_ERROR(
                                                            HTTP_SERVICE_MSG_CLASS.INTERFACE_REG_FAILURE);
                                        }
                                    }

                                    // Rolls back a partial load by stopping the HTTP service. On
                                    // success, load_count is 1 and nothing is stopped.
                                    if (load_count == 0)
                                        http_svc.stop();
                                }

                                // Closes the logs on any failure after the log service was
                                // created, including a failure of http_svc.start.
                                if (load_count == 0)
                                    log_svc.close_all();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An error set before the throw, such as CONFIG_FILE_FAILURE, is kept. Otherwise
                // the exception message becomes the error and its full text becomes the detail.
                if (error == null)
                {
                    error = new FB_ERROR(
                                    HTTP_SERVICE_MSG_CLASS.EXCEPTION,
                                    ex.Message);
                    error.detailed_error_message = ex.ToString();
                }
            }

            loader_output(loader_callback_ptr, 0, error, 0);

            return error;
        }

        /// <summary>
        /// log_server_url - output a URL that is useable on the HTTP server.
        /// </summary>
        /// <param name="url">String URL.</param>
        /// <param name="port_number">Port number for the URL.</param>
        /// <param name="casx">True if the CAS driver is installed too.</param>
        private static void log_server_url(
                                            string url,
                                            int port_number,
                                            bool casx)
        {
            // Logs the host address with the given port. For example, port 443 gives "Host: <host
            // address>:443".
            loader_log(
                    "Host: "+
                    http_svc.get_server_host_address()+":"+
                    port_number+
                    "\r\n");
            loader_log(
                        "Server Url: "+
                        url+"\r\n");
            if (casx)
            {
                // Keeps the URL up to and including its last '/'. For example, "a/b/c" becomes
                // "a/b/" and then "a/b/casxml.api". If the URL has no '/', LastIndexOf gives -1,
                // so the prefix is empty.
                url = url.Substring(0, url.LastIndexOf('/') + 1);
                loader_log("CAS Url: "+
                            url+"casxml.api\r\n");
            }
        }

        /// <summary>
        /// loader_log - format a log message.
        /// </summary>
        /// <param name="str">Message</param>
        internal static void loader_log(string str)
        {
            // Uses the callback pointer that init_overlay stored.
            loader_output(loader_callback_ptr, 0, str, 0);
        }

        /// <summary>
        /// GetEventLogServiceAPI - get the API that provides access to
        /// the Event log service of the HttpService.
        /// </summary>
        /// <param name="Request">Not used currently.</param>
        /// <returns>Object pointer to EVENT_LOG_SERVICE.</returns>
        public static object GetEventLogServiceAPI(object Request) {
            // The Request argument is ignored. Before the first load this is null.
            return log_svc;
        }
        /// <summary>
        /// GetHttpServiceAPI - get the API that provides access to
        /// the HttpService - mainly for making the Connection API handler.
        /// </summary>
        /// <param name="Request">Not used currently.</param>
        /// <returns>Object pointer to HTTP_SERVICE.</returns>
        public static object GetHttpServiceAPI(object Request) {
            // The Request argument is ignored. After a failed start this still refers to the
            // stopped service.
            return http_svc;
        }
        /// <summary>
        /// Checks that the TalriViaX COM server can be created.
        /// </summary>
        private class TEST_TalriViaX
        {
            /// <summary>
            /// Test the troublesome HTTPServices hosting of TalriVia.x interfaces.
            /// </summary>
            public TEST_TalriViaX()
            {
                // The object is released at once. Only the ability to create it is being tested.
                TALRIVIAXLib.soap fb = new TALRIVIAXLib.soapClass();
                System.Runtime.InteropServices.Marshal.ReleaseComObject(fb);
            }
        }
    }
}
