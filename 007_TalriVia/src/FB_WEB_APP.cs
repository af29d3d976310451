/*
 * Runs a web application on demand. The first request, or the first one after a stop, creates an
 * application host through FB_ASP_NET_HOST.create_application_host for this folder's virtual and
 * physical paths, and later requests reuse that host. Each request is handed over by filling the
 * shared request_callback with the request and its connection and then calling the host's process,
 * all under a lock on this object, so only one request at a time uses the callback. An optional
 * one-shot idle timer, rearmed on every request, stops the app after idle_msecs without traffic,
 * and the host's domain-unload event also stops it; stop unloads the host's AppDomain so the next
 * request starts afresh.
 */
using System;
using System.Threading;

namespace TalriVia
{
    public class FB_WEB_APP : FB_VIRTUAL_FOLDER
    {
        public string name = string.Empty;
        public bool enabled = true;
        /// <summary>
        /// Defaults to -1; start only creates the idle timer when this is above zero, so zero or a
        /// negative value keeps the host until it is stopped some other way.
        /// </summary>
        public int idle_msecs = -1;
        public FB_VIRTUAL_FOLDER[] additional_virtual_folders;
        /// <summary>
        /// Set while stop runs, so a call to stop made while one is already in progress returns at
        /// once.
        /// </summary>
        private bool stopping;
        private System.Threading.Timer idle_timer;
        
        EventHandler host_app_domain_unload_event;
        FB_ASP_NET_HOST asp_net_host;
        FB_ASP_NET_HOST_EVENTS asp_net_host_events;
        FB_ASP_NET_HOST_REQUEST_CALLBACK request_callback;
        
        /// <summary>
        /// Returns false only when no host exists and start fails; otherwise it returns true once
        /// the host has processed the request.
        /// </summary>
        public bool process(FB_HTTP_REQUEST http_request)
        {
            bool ret = false;
            
            lock (this)
            {
                if ((asp_net_host == null) && (!(start())))
                {
                    return ret;
                }
                
                // If a timeout value is set, restart the idle timer.
                if (idle_timer != null)
                {
                    // With Timeout.Infinite as the period the timer stays one-shot, and its
                    // deadline moves to idle_msecs after this request.
                    idle_timer.Change(idle_msecs, Timeout.Infinite);
                }

                // Both fields must be set before process, since the host reaches the request
                // through this shared callback; the lock keeps another request from overwriting
                // them mid-call.
                request_callback.http_request = http_request;
                request_callback.http_connection = http_request.http_connection;
                asp_net_host.process();
            }
            return true;
        }
        
        public void init(FB_WEB_SERVER_INTERFACE web_server, FB_WEB_SITE parent_web_site)
        {
            base.init(web_server, parent_web_site);
            // init additional virtual folders
            if (additional_virtual_folders != null)
            {
                foreach (FB_VIRTUAL_FOLDER virtual_folder in additional_virtual_folders)
                {
                    // Each extra folder is given this app as its second init argument.
                    virtual_folder.init(web_server, this);
                }
            }
        }

        public void stop()
        {
            if (stopping)
            {
                return;
            }
            stopping = true;
            if (asp_net_host != null)
            {
                FB_WEB_UTILS.write_brief_log(web_server, "Web App", "Stopping Web App: {0}", name);
                asp_net_host.stop();
                // The domain is unloaded after the host's own stop, and the references are then
                // cleared so that process sees null and starts a new host.
                AppDomain.Unload(asp_net_host.app_domain);
                asp_net_host = null;
                asp_net_host_events = null;
            }
            if (idle_timer != null)
            {
                idle_timer.Dispose();
                idle_timer = null;
            }
            // Reset so that a later stop, after a restart, is not skipped.
            stopping = false;
        }

        public bool start()
        {
            try
            {
                FB_WEB_UTILS.write_brief_log(web_server,
                    "Web App", 
                    "Creating ApplicationHost for Web App: {0}",
                    name);

                asp_net_host_events = new FB_ASP_NET_HOST_EVENTS();
                stopping = false;
                host_app_domain_unload_event = new EventHandler(host_app_domain_unload_proc);
                // The handler is attached before the host starts, so an unload from then on stops
                // this app.
                asp_net_host_events.host_app_domain_unload_event += host_app_domain_unload_event;
                FB_ASP_NET_DATA asp_net_data = new FB_ASP_NET_DATA(web_server);
                request_callback = new FB_ASP_NET_HOST_REQUEST_CALLBACK();
                // The host is created for this folder's virtual_path and physical_path, and the
                // returned object is cast to FB_ASP_NET_HOST.
                asp_net_host = (FB_ASP_NET_HOST)FB_ASP_NET_HOST.create_application_host(virtual_path, physical_path);
                asp_net_host.start(asp_net_host_events, asp_net_data);
                // The callback object is created once per start; process refills its two fields on
                // every request.
                asp_net_host.request_callback = request_callback;

                // Only a positive idle_msecs creates a timer; e.g. 60000 fires once, 60000 ms
                // after start or after the last request that rearmed it.
                if (idle_msecs > 0)
                {
                    idle_timer = new Timer(new TimerCallback(idle_timer_proc), 
                        null,
                        idle_msecs,
                        Timeout.Infinite);
                }

                return true;
            }
            catch (Exception e)
            {
                FB_WEB_UTILS.write_log_exception(web_server, 
                    "Web App",
                    string.Format("Error creating ApplicationHost for Web App: {0}",name),
                    e);
                // A host that was created but failed to start is discarded and its domain
                // unloaded, so the next request creates a new host.
                FB_ASP_NET_HOST failed_host = asp_net_host;
                asp_net_host = null;
                asp_net_host_events = null;
                // Errors from unloading are swallowed, so start still returns false instead of
                // throwing.
                if (failed_host != null)
                {
                    try
                    {
                        AppDomain.Unload(failed_host.app_domain);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            return false;
        }
        
        void idle_timer_proc(object o)
        {
            FB_WEB_UTILS.write_brief_log(
                web_server, 
                "Web App", 
                "ApplicationHost idle for {0} msecs. Stopping Web App: {1}", 
                idle_msecs, 
                name);
            // Timer callbacks run on a thread-pool thread, so stop takes the same lock as process
            // and cannot tear the host down in the middle of a request.
            lock (this)
            {
                stop();
            }
        }
        
        // this is called when the underlying application
        // domain in the host app domain is being unloaded.
        // this can happen for any number of reasons, e.g.
        // a config file has been changed, etc.
        private void host_app_domain_unload_proc(object sender, System.EventArgs e)
        {
            // The references are cleared first, so stop skips the host shutdown and unload and
            // only disposes the idle timer.
            asp_net_host = null;
            asp_net_host_events = null;
            stop();
        }
    }
}
