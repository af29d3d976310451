/*
 * Manages a reusable pool of SocketAsyncEventArgs objects, each holding one accepted socket and a
 * lazily created HTTP connection. start_async_rcv_for_new_socket takes a free or new object and
 * starts an asynchronous receive; when it completes, the object is handed to a pool thread running
 * http_connection.process, or queued if the thread limit is reached. A background loop started by
 * init closes sockets whose receive wait outlasts the timeout. All static lists, the queue and the
 * counters in FB_WEBSITE_STATS are shared across threads and are changed only under
 * FB_WEBSITE_STATS.lock_object. init must run before any other member.
 */
using System;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Threading;

namespace TalriVia
{ 
//
// FB_ASYNC_SOCKET
//

public class FB_ASYNC_SOCKET : SocketAsyncEventArgs
    {

        public  Socket                              socket;     // internal socket

    private FB_HTTP_CONNECTION                      http_con;   // internal http connection

    /// <summary>
    /// A fresh deadline is created each time a receive starts; the timeout loop checks it while
    /// this object sits in async_rcv_linked_list.
    /// </summary>
    private HTTP_TIMEOUT                            rcv_timeout;

    /// <summary>
    /// Holds the result of the last receive, copied from the event args on completion, and is also
    /// set to TimedOut by the timeout loop.
    /// </summary>
    public SocketError	                            socket_error;
    public X509Certificate	                    ssl_certificate;     

  /// <summary>
  /// This one node moves between async_rcv_linked_list and free_linked_list. A LinkedListNode can
  /// be in only one list at a time, so it must be removed from one before it is added to the other.
  /// </summary>
  private LinkedListNode<FB_ASYNC_SOCKET>        node;               // FB_ASYNC_SOCKET holding node
  /// <summary>
  /// A separate node, so every object can stay in everything_linked_list while node moves between
  /// the other lists.
  /// </summary>
  private LinkedListNode<FB_ASYNC_SOCKET>        everything_node;    // FB_ASYNC_SOCKET holding node

    private static FB_WEB_SERVER_INTERFACE          wsi;

    /// <summary>
    /// Holds objects whose receive completed while the thread count was at max_thread_count; busy
    /// pool threads take them from here before exiting.
    /// </summary>
    private static Queue<FB_ASYNC_SOCKET>           sockets_requiring_processing_queue = new Queue<FB_ASYNC_SOCKET>();
    private static HTTP_THREAD_POOL                 thread_pool;
    private static HTTP_THREAD.THREAD_START         process_http_thread_start_obj;
    private static byte[]                           empty_byte_array = new byte [0];

    /// <summary>
    /// Once set, start_async_session starts no new receives and close_socket skips the graceful
    /// Shutdown call.
    /// </summary>
    private static bool                             shutting_down;

    internal static  int                            max_thread_count;

    internal static int                             receive_timeout_msecs;

    /// <summary>
    /// Queue lengths above which new accepts are slowed down; see start_async_rcv_for_new_socket.
    /// </summary>
    private static int                              sockets_requiring_processing_highwater_1;
    private static int                              sockets_requiring_processing_highwater_2;

    //----------------------------------------
    // global lists of FB_ASYNC_SOCKETS
    //----------------------------------------
    
    // all asyn_sockets waiting on an async read to complete
    public  static LinkedList<FB_ASYNC_SOCKET>  async_rcv_linked_list;

    // all asyn_sockets not doing anything other than waiting to be reallocated
    public  static LinkedList<FB_ASYNC_SOCKET>  free_linked_list;

    // all asyn_sockets that have ever been allocated
    public  static LinkedList<FB_ASYNC_SOCKET>  everything_linked_list;

//
// init
//
    public static void init(FB_WEB_SERVER_INTERFACE wsi, int thread_stack_size, int max_thread_count, int initial_thread_count, int receive_timeout_msecs)
        {
        shutting_down = false;

        async_rcv_linked_list = new LinkedList<FB_ASYNC_SOCKET> ();
        free_linked_list = new LinkedList<FB_ASYNC_SOCKET> ();
        everything_linked_list = new LinkedList<FB_ASYNC_SOCKET> ();


        FB_ASYNC_SOCKET.wsi = wsi;
        FB_ASYNC_SOCKET.max_thread_count = max_thread_count;
        sockets_requiring_processing_highwater_1 = max_thread_count;
        // With max_thread_count 10, the first threshold is 10 and the second is (10 / 2) * 3 = 15.
        // With 11, the integer division still gives 15.
        sockets_requiring_processing_highwater_2 = (max_thread_count / 2) * 3;

        FB_ASYNC_SOCKET.receive_timeout_msecs = receive_timeout_msecs;

        // One delegate is created here and reused for every dispatch.
        process_http_thread_start_obj = new HTTP_THREAD.THREAD_START (process_http_thread_ep);

        thread_pool = new HTTP_THREAD_POOL (thread_stack_size, initial_thread_count);

	    // The first pool thread runs the keep-alive timeout loop, which needs no start data.
	    thread_pool.start (timeout_keep_alives_ep, null);
        }

    //
    // constructor
    //
    private FB_ASYNC_SOCKET ()
        {
        // Each node carries this object as its value, so removing it from a list leads straight
        // back to the owner.
        node = new LinkedListNode<FB_ASYNC_SOCKET>  (this);
        everything_node = new LinkedListNode<FB_ASYNC_SOCKET>  (this);

            // A buffer of length zero means a receive started on this object transfers no data
            // into it.
            SetBuffer (empty_byte_array, 0, 0);  
        }


    //
    // OnCompleted
    //
    // SocketAsyncEventArgs
    // http://msdn.microsoft.com/en-us/library/ms145670.aspx

    protected override void OnCompleted(SocketAsyncEventArgs e) 
        {
        try {

            // Runs for receives that complete asynchronously; any exception is swallowed so none
            // escapes the completion callback.
            dispatch_completed_socket (); 
            base.OnCompleted(e);

            } 
        catch (Exception) 
            {
            }
        }

    //----------------------------------------------------
    //
    // dispatch_completed_socket
    //
    //----------------------------------------------------
    
    private void dispatch_completed_socket ()
    {

    socket_error = this.SocketError;

    bool  start_busy_thread;
    
                                // lock
                                Monitor.Enter (FB_WEBSITE_STATS.lock_object);


        try
            {
            // The timeout loop may already have removed the node, so removal happens only if it is
            // still in the receive list.
            if (node.List == async_rcv_linked_list)
               async_rcv_linked_list.Remove (node);

            // For example, with max_thread_count 4 and 4 threads busy, this object is queued
            // instead and a thread picks it up when its own work ends.
            if (FB_WEBSITE_STATS.CurrentThreadCount < max_thread_count)
                {
                FB_WEBSITE_STATS.CurrentThreadCount ++;
                if (FB_WEBSITE_STATS.CurrentThreadCount > FB_WEBSITE_STATS.PeakThreadCount)
                    FB_WEBSITE_STATS.PeakThreadCount = FB_WEBSITE_STATS.CurrentThreadCount;

                start_busy_thread = true;
                }
            else
                {
                sockets_requiring_processing_queue.Enqueue (this);
                start_busy_thread = false;
                }
            }
        finally
            {
            // The pool thread is started after the lock is released, so the lock is not held while
            // thread start-up runs.
            Monitor.Exit (FB_WEBSITE_STATS.lock_object); 
                // unlock
                }



        // do this outside lock

        if (start_busy_thread)
            {
            // Dispatch a new thread to process the http request

            thread_pool.start (process_http_thread_start_obj, this);
            }
    }


    //----------------------------------------------------
    // process_http_thread_ep
    //----------------------------------------------------
    
        // copy start data into locals so that reusable socket does not override them when it is restarted
    private static void process_http_thread_ep (HTTP_THREAD thread)
        {
        FB_ASYNC_SOCKET  socket = (FB_ASYNC_SOCKET) thread.m_start_data;

        // The thread keeps going while queued work remains, so a burst of completions does not
        // need a new thread for each one.
        while (true)
            {
            try
                {
                socket.http_connection.process ();
                }
            catch (Exception)
                {
                }

	    Monitor.Enter (FB_WEBSITE_STATS.lock_object);


                try
                    {
                    // The thread count is lowered only under the lock after the queue is seen
                    // empty. Since dispatch queues only when the count is at the limit, a queued
                    // object always has a running thread to take it.
                    if (sockets_requiring_processing_queue.Count == 0)
                        {
                        FB_WEBSITE_STATS.CurrentThreadCount --;
                        break;
                        }
                    else
                        {
                        socket = sockets_requiring_processing_queue.Dequeue ();
                        }
                    }
                finally
                    {
                    // unlock
		    Monitor.Exit (FB_WEBSITE_STATS.lock_object);

                    }
            }
        }

    //
    // is_socket_connected
    //
    public bool is_socket_connected
        {
        get
            {
	    // Returns false when a receive error was recorded, when no socket is held, or when
	    // Connected throws.
	    if (socket_error == SocketError.Success && socket != null)
                    {
		    try
			    {
			    return socket.Connected;
			    }
		    catch
			    {

			    }
		    }

	    return false;
            }
        }



	//----------------------------------------
	// start_asynchronous_session
	//----------------------------------------
	
        public void start_async_session (Socket socket_if_start_of_session)
        {
        // During shutdown no receive is started; control falls straight to dispatch.
        if  (! shutting_down)
	    {

            // if socket is passed then this is the 'start' of the session
	    // note we can't simply use http_con == null since it is not null at startup until is is "popped" off

	    if (socket_if_start_of_session != null)
                {
                // A new session drops the previous connection, and the http_connection getter
                // builds a fresh one on demand.
                socket = socket_if_start_of_session;
                http_con = null;
		}
	    else
		{
		if (http_con != null)
		    {
		    // With null, the existing connection is reset for another request on the same socket.
		    http_con.init_for_reuse ();
		    }
		}

	    socket_error = SocketError.Success;
	    rcv_timeout = new HTTP_TIMEOUT (receive_timeout_msecs);

	     Monitor.Enter (FB_WEBSITE_STATS.lock_object);

                try
                    {

                    // Appending at the tail keeps the list in start order. Because every entry has
                    // the same timeout length, the earliest deadline is at the head, and the
                    // timeout loop relies on this.
                    async_rcv_linked_list.AddLast (node);
                    }
                finally
                    {
                    // unlock
		    Monitor.Exit (FB_WEBSITE_STATS.lock_object);

                    }


	    try
		{


                bool  async_pending;

                // http://msdn.microsoft.com/en-us/library/system.net.sockets.socket.receiveasync.aspx

		async_pending = socket.ReceiveAsync (this);

		// When the receive is pending, OnCompleted dispatches later. When it completed at once or
		// threw, dispatch happens below on this thread.
		if (async_pending)
			{
			return;
			}  
		}
        catch
            {
            }
        }
   
        // if not pending - dispatch socket now

        dispatch_completed_socket ();
    }


    //----------------------------------------
    // end_asynchronous_session
    //----------------------------------------

    // this is called by http.process when a connection is lost, or do not want a keep alive

    public void end_async_session ()  
	{
    // Closes the socket and drops the connection, then puts this object on the free list for reuse
    // by the next accepted socket.
    close_socket (socket);
        socket = null;
    http_con = null;

				Monitor.Enter (FB_WEBSITE_STATS.lock_object);


            try
                {
                free_linked_list.AddLast (node);

                }
            finally
                {
                // unlock
				Monitor.Exit (FB_WEBSITE_STATS.lock_object);

                }
        }

    //
    // http_connection 
    //
    public FB_HTTP_CONNECTION http_connection
        {
        get 
            {
            // Created on first use, so a new session or a reused object gets a connection only
            // when processing actually needs one.
            if (http_con == null)
                {
                http_con = new FB_HTTP_CONNECTION (wsi, this);
                }

            return http_con;
            }
        }


    //----------------------------------------
    // start_async_rcv_for_new_socket
    //----------------------------------------
    
    // Used to start the async process - used repeatedly

        public static void start_async_rcv_for_new_socket (Socket s, X509Certificate  ssl_certificate)
        {
        FB_ASYNC_SOCKET    socket;
        int                queue_size;

				Monitor.Enter (FB_WEBSITE_STATS.lock_object);


            try
                {

                // A free object is reused before a new one is allocated; new ones are recorded in
                // everything_linked_list so shutdown can reach them.
                if (free_linked_list.Count > 0)
                    {
		    
		    socket = free_linked_list.First.Value;
		    free_linked_list.RemoveFirst ();

                    }
                else
                    {
		    socket = new FB_ASYNC_SOCKET ();
                    everything_linked_list.AddLast (socket.everything_node);
                    }

                socket.ssl_certificate = ssl_certificate;

                // stats

                FB_WEBSITE_STATS.CurrentTcpCount ++;
                if (FB_WEBSITE_STATS.CurrentTcpCount > FB_WEBSITE_STATS.PeakTcpCount)
                    FB_WEBSITE_STATS.PeakTcpCount = FB_WEBSITE_STATS.CurrentTcpCount;


                FB_WEBSITE_STATS.TcpAccepted ++;

                // The queue length is read under the lock and then used after release to decide
                // whether to throttle.
                queue_size = sockets_requiring_processing_queue.Count;

                }
            finally
                {
                                // unlock
				Monitor.Exit (FB_WEBSITE_STATS.lock_object);

                }



            // use in this thread - not async
	    
            socket.start_async_session (s);

            // Throttles accepting. With thresholds 10 and 15, a queue of 12 sleeps 40 ms and a
            // queue of 20 sleeps 200 ms.
            if (queue_size > sockets_requiring_processing_highwater_1)
                {
                queue_size = queue_size > sockets_requiring_processing_highwater_2 ? 200 : 40;

                System.Threading.Thread.Sleep (queue_size);

                }
        }

    //----------------------------------------------------
    // timeout_keep_alives_ep
    //
    // Used to timeout HTTP_KEEP_ALIVES
    //----------------------------------------------------
    

    private static void timeout_keep_alives_ep (HTTP_THREAD thread)
        {
        // The list is allocated only when a timed-out socket is found and is set back to null
        // after each batch is closed.
        List<Socket>        sockets_to_close = null;

        while (true)
            {
            // Each pass waits up to 2250 ms on the pool's shutdown event; a signal ends the loop,
            // and a timeout runs one scan.
            try
                {
                // wait for the next period
	 

                    if (thread.m_shutdown_event.WaitOne (2250, false))
                    break;
                    


                // use now to time out all waiters

                int  now;
                LinkedListNode<FB_ASYNC_SOCKET>  node;
                FB_ASYNC_SOCKET  fb_async_socket;
                Socket  socket;

					Monitor.Enter (FB_WEBSITE_STATS.lock_object);


                    try
                        {
                        now = HTTP_TIMEOUT.get_current_tick_count ();

                        while ((node = async_rcv_linked_list.First) != null)
                            {
                            fb_async_socket = node.Value;

                            // The scan stops at the first entry that has not timed out, since
                            // entries behind it started later.
                            if (! fb_async_socket.rcv_timeout.timeout (now))
                                break;

                            async_rcv_linked_list.RemoveFirst ();

                            socket = fb_async_socket.socket;
                            
                            fb_async_socket.socket_error = SocketError.TimedOut;

                            // The object gives up its socket under the lock, so end_async_session
                            // and shutdown will not close it a second time.
                            fb_async_socket.socket = null;

                            if (socket != null)
                                {
                                if (sockets_to_close == null)
                                    {
                                    // dynamically allocate this 99.999 % of the time it will never get allocated

                                    sockets_to_close =  new List<Socket> (20);
                                    }

                                sockets_to_close.Add (socket);
                                }
                            }
                        }
                    finally
                        {
                        // unlock
						Monitor.Exit (FB_WEBSITE_STATS.lock_object);

                        }

                // Sockets are closed after the lock is released, so slow closes do not block
                // dispatch or accepts.
                if (sockets_to_close != null)
                    {
                    foreach (Socket s in sockets_to_close)
                        {
                        try {
                            s.Close ();
                            }
                        catch (Exception) {
                            }
                        }

                    sockets_to_close = null;

                    }
                }
	    catch (Exception e)
		{
		// what can we do here - just log it and hope for the best

		wsi.write_log ("timeout_keep_alives_ep", "Exception: " + e.Message, FB_WEB_UTILS.str_to_dbg_xml (e.ToString ()));
		// A short pause after an exception keeps a repeating failure from spinning the loop.
		System.Threading.Thread.Sleep (100);
		}
            }
        }

//
// shutdown
//
public static void shutdown ()
    {
    // Set first so that no new receives start while existing sockets are being torn down.
    shutting_down = true;


    // wait until all requests have finished or 5 seconds has elapsed
				Monitor.Enter (FB_WEBSITE_STATS.lock_object);

        try
        {
        foreach (FB_ASYNC_SOCKET fb_async_socket in everything_linked_list)
            {
            try
                {
                // Disconnect is tried on every object ever allocated; failures, including objects
                // with no socket, are ignored.
                fb_async_socket.socket.Disconnect (false);  
                }
            catch
                {
                }
            }
        }
    finally
        {
        // unlock
				Monitor.Exit (FB_WEBSITE_STATS.lock_object);

        }



    // for 5 seconds

    for (int i = 0; i < 500; i++)
        {
	     // Polls up to 500 times at 10 ms, about 5 seconds, and stops early once CurrentTcpCount
	     // reaches zero.
	     Monitor.Enter (FB_WEBSITE_STATS.lock_object);


	    try
		{
                if (FB_WEBSITE_STATS.CurrentTcpCount == 0)
                    break;
		}
	    finally
		{
                    // unlock
		    Monitor.Exit (FB_WEBSITE_STATS.lock_object);

		}
        
	System.Threading.Thread.Sleep (10);
        }

			Monitor.Enter (FB_WEBSITE_STATS.lock_object);


        try
            {
            // forcibly close any sockets that are still there

            foreach (FB_ASYNC_SOCKET fb_async_socket in everything_linked_list)
                {
                try 
                {
                    // Any socket still held after the wait is closed without a graceful shutdown.
                    close_socket (fb_async_socket.socket);  
                    }
                catch
                    {
                    }
                }
            }
        finally
            {
            // unlock
		    Monitor.Exit (FB_WEBSITE_STATS.lock_object);

            }


            // This can cause us to block

            if (thread_pool != null)
                {
                // Pool threads are told to stop and their events are closed; thread_pool is
                // cleared so a repeated shutdown skips this step.
                thread_pool.signal_all_threads_to_stop ();
                thread_pool.close_all_events ();
                thread_pool = null;
                }
            
            foreach (FB_ASYNC_SOCKET fb_async_socket in everything_linked_list)
                {
                    // Every event-args object is disposed, including those still on the free list.
                    fb_async_socket.Dispose ();
                    }

        }


  /// <summary>
  /// Ignores null. Outside shutdown it shuts down both directions before closing; any exception
  /// from either step is ignored.
  /// </summary>
  private static void close_socket (Socket socket)
    {
    if (socket != null)
        {
        if (! shutting_down)
            {
                try {
            	    socket.Shutdown (SocketShutdown.Both);
            	    }
            	catch
            	    {
            	    }
            	}

        try
            {
            // without this close the caller may potentially get an unexpected SocketError on the ReceiveAsync

            socket.Close ();
            }
        catch
            {
            }
        }
    }
}
}
