/*
 * Sets up an ASP.NET application host for a virtual and physical directory and serves each request
 * in that host through a new worker request fed by request_callback. start must run first: it
 * stores the event relay, publishes the shared data under the app-domain key "FB_ASP_NET_DATA",
 * and subscribes to the domain unload so the relay hears of it.
 */
using System;
using System.Threading;
using System.Web.Hosting;

//
// FB_ASP_NET_HOST
//

namespace TalriVia
{ 
public class FB_ASP_NET_HOST : FB_MARSHAL_BY_REF_OBJECT
 {
    public AppDomain                      app_domain = AppDomain.CurrentDomain;
    private EventHandler                  domain_unload_event;
    private FB_ASP_NET_HOST_EVENTS        events;
    public  FB_ASP_NET_HOST_REQUEST_CALLBACK request_callback;

   public static object create_application_host(string virtual_dir, string physical_dir)
    {
       // A missing trailing separator is appended, so on Windows "C:\web" becomes "C:\web\" before
       // the host is created.
       if (! physical_dir.EndsWith (System.IO.Path.DirectorySeparatorChar.ToString()))
            {
            physical_dir += System.IO.Path.DirectorySeparatorChar;
            }

        return ApplicationHost.CreateApplicationHost(typeof(FB_ASP_NET_HOST), virtual_dir , physical_dir);
    }
    
    public void process()
    {
        // Each call builds a fresh worker request, so no response state carries over from one
        // request to the next.
        FB_ASP_NET_WORKER_REQUEST iasp_net_worker_request = new FB_ASP_NET_WORKER_REQUEST();
        iasp_net_worker_request.process(request_callback);
    }
    
    void domain_unload_proc(object sender, EventArgs e)
    {
        Thread.GetDomain().DomainUnload -= domain_unload_event;

        if (events != null)
        {
            events.host_app_domain_unload_proc(sender, e);
        }
    }
    
    public void stop()
    {

    }

    public void start(FB_ASP_NET_HOST_EVENTS events, FB_ASP_NET_DATA asp_net_data)
    {
        this.events = events;
        AppDomain.CurrentDomain.SetData("FB_ASP_NET_DATA", asp_net_data);

        domain_unload_event = domain_unload_proc;
        Thread.GetDomain().DomainUnload += domain_unload_event;
    }
 
   }

}
