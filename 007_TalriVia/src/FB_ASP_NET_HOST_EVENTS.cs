/*
 * Relays an app-domain unload notification to any subscribed handlers, passing sender and
 * arguments through unchanged.
 */
using System;

//
// FB_ASP_NET_HOST_EVENTS
//
namespace TalriVia
{
public class FB_ASP_NET_HOST_EVENTS : FB_MARSHAL_BY_REF_OBJECT
{
    public event EventHandler host_app_domain_unload_event;


    public void host_app_domain_unload_proc (object sender, EventArgs e)  
    { 
    	if(host_app_domain_unload_event != null)
	    host_app_domain_unload_event(sender,e);
    }
}}
