/*
 * Implements HTTP_SERVICE_API on top of a WEB_SERVER instance created in the constructor;
 * dispatch, the server name, URLs, host and ports are all handed to or read from it. It also keeps
 * an in-memory table of service users keyed by name. That table is guarded by locking this
 * instance, so the register, unregister and lookup calls can run from several threads. start and
 * stop pass straight through to the web server.
 */
using System;
using System.Collections.Specialized;
using System.Xml;

namespace TalriVia
{
    public class HTTP_SERVICE : HTTP_SERVICE_API
    {
        WEB_SERVER web_server;
        ListDictionary m_registered_services = new ListDictionary();

        public HTTP_SERVICE()
        {
            web_server = new WEB_SERVER();
        }

        public override void dispatch(XmlTextReader xml_input,XmlTextWriter xml_output)
        {
            // Dispatches with a fresh DISPATCH_INFO that has no request attached, passing null for
            // the remaining arguments.
            web_server.Dispatch(new DISPATCH_INFO(),null,null,xml_input,xml_output,null);
        }

        public override string get_server_name()
        {
            return web_server.config.server_name;
        }

        public override string get_server_url()
        {
            return web_server.ServerUrl;
        }

        public override string get_server_ssl_url()
        {
            return web_server.ServerSslUrl;
        }

        public override string get_server_api_path()
        {
            return "HttpService.api";
        }

        public override string get_server_host_name()
        {
            return web_server.ServerHostName;
        }

        public override string get_server_host_address()
        {
            return web_server.ServerIp4Address;
        }

        public override int get_server_port_number()
        {
            return web_server.config.server_port;
        }

        public override int get_server_ssl_port_number()
        {
            return web_server.config.server_ssl_port;
        }

        /// <summary>
        /// Registers the name with a property list holding a fixed Id, the name and the given
        /// password. Returns false when the name is already registered or the add throws, so the
        /// first registration for a name wins.
        /// </summary>
        public override bool register_service_user(string user_name,string password)
        {
            try
            {
                SMALL_PROPS user = new SMALL_PROPS();
                user.Add("Id","1234567887654321");
                user.Add("UserName",user_name);
                user.Add("Password",password);

                lock (this)
                {
                    if (!m_registered_services.Contains(user_name))
                    {
                        m_registered_services.Add(user_name,user);
                        return true;
                    }
                }
            }
            catch (Exception) {}

            return false;
        }

        /// <summary>
        /// Returns true whether or not the name was registered; removing a name that is not present
        /// leaves the table unchanged.
        /// </summary>
        public override bool unregister_service_user(string user_name)
        {
            try
            {
                lock (this)
                {
					m_registered_services.Remove(user_name);
                }
            }
            catch (Exception) {}

            return true;
        }

        /// <summary>
        /// Returns null when the name is not registered or the lookup throws.
        /// </summary>
        internal SMALL_PROPS lookup_registered_service_user_by_name(string user_name)
        {
            SMALL_PROPS user = null;

            try
            {
                lock (this)
                {
					user = (SMALL_PROPS)m_registered_services[user_name];
                }
            }
            catch (Exception) {}

            return user;
        }


        internal FB_ERROR start(XmlDocument cfg_xml_doc)
        {
            return web_server.Start(cfg_xml_doc);
        }

        internal void stop()
        {
            web_server.Stop();
        }
    }
}
