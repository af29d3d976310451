/*
 * Holds the web server's log level, read once at construction, and passes each write_log call,
 * with that server, on to FB_WEB_UTILS.write_log.
 */
namespace TalriVia
{
    public class FB_ASP_NET_DATA : FB_MARSHAL_BY_REF_OBJECT
    {
        public FB_WEB_LOG_LEVEL log_level;
        FB_WEB_SERVER_INTERFACE web_server;

        public FB_ASP_NET_DATA(FB_WEB_SERVER_INTERFACE web_server)
        {
            this.web_server = web_server;
            this.log_level = web_server.log_level;
        }

        public void write_log(string process, string message, string debug)
        {
            FB_WEB_UTILS.write_log(web_server, process, message, debug);
        }
    }
}
