/*
 * Wraps a Windows named pipe as a .NET Stream, either as a server or as a client. open_server
 * creates the pipe and starts a background thread. That thread waits for a client with an
 * overlapped ConnectNamedPipe, then builds the stream and calls the callback on that same thread.
 * open_client retries opening the pipe every 25 ms until it succeeds or its deadline passes. Both
 * sides share pipe_handle and stream, and close releases the handle and joins the listener thread.
 */
using System;
using System.IO;
using System.Threading;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;
using System.Security.AccessControl;


namespace TalriVia
{
    /// <summary>
    /// Called on the listener thread once a client has connected, after stream has been set.
    /// </summary>
    public delegate void NAMED_PIPE_CONNECTED_CALLBACK(NAMED_PIPE named_pipe);

    public class NAMED_PIPE
    {
        /// <summary>
        /// INVALID_HANDLE_VALUE marks "no open handle"; close tests for it and resets to it.
        /// </summary>
        IntPtr pipe_handle = KERNEL32_CONSTANTS.INVALID_HANDLE_VALUE;

        /// <summary>
        /// Stays null until a connection exists: the listener thread sets it on the server side,
        /// _open_client on the client side.
        /// </summary>
        public Stream stream;

        int buffer_size;
        Thread listen_thread;
        NAMED_PIPE_CONNECTED_CALLBACK named_pipe_connected_callback;

        public void close()
        {
            // The handle must be closed here because each SafeFileHandle wrapping it is created
            // with ownsHandle false.
            if ( pipe_handle != KERNEL32_CONSTANTS.INVALID_HANDLE_VALUE )
                KERNEL32_IMPORTS.CloseHandle( pipe_handle );

            if ( listen_thread != null ) {
                // Join is skipped when close runs inside the callback on the listener thread,
                // since a thread joining itself would block forever.
                if ( Thread.CurrentThread != listen_thread )
                    listen_thread.Join();
                listen_thread = null;
            }

            pipe_handle =  KERNEL32_CONSTANTS.INVALID_HANDLE_VALUE;
        }

        private void
        listen_thread_proc()
        {
            IntPtr event_handle = IntPtr.Zero;
            IntPtr ptr_to_overlapped = IntPtr.Zero;

            try {           

                // Manual-reset, initially unsignaled event for the overlapped structure, so
                // GetOverlappedResult has something to wait on.
                if ( ( event_handle = KERNEL32_IMPORTS.CreateEvent(
                    IntPtr.Zero, true, false, null ) ) == IntPtr.Zero ) {
                    FB_EXCEPTION.throw_fb_win32_last_error_exception("Bad CreateEvent");
                }

                OVERLAPPED.init_and_get_unmanaged_overlapped( event_handle, ref ptr_to_overlapped );

                int num_bytes_read;
                bool do_connect = true;
                // ERROR_IO_PENDING means no client yet, so GetOverlappedResult with wait true
                // blocks until one connects. ERROR_PIPE_CONNECTED means a client arrived between
                // create and connect, which also counts as connected. Any other failure leaves
                // stream null and skips the callback.
                if ( ! KERNEL32_IMPORTS.ConnectNamedPipe( pipe_handle, ptr_to_overlapped ) ) {
                    int win32_err_num = Marshal.GetLastWin32Error();
                    if ( win32_err_num == KERNEL32_CONSTANTS.ERROR_IO_PENDING ) {
                        if ( ! KERNEL32_IMPORTS.GetOverlappedResult(
                            pipe_handle, ptr_to_overlapped,
                            out num_bytes_read, true ) ) {
                            do_connect = false;
                        }
                    } else if ( win32_err_num != KERNEL32_CONSTANTS.ERROR_PIPE_CONNECTED ) {
                        do_connect = false;
                    }
                }

                if ( do_connect ) {
                stream = new FileStream( new SafeFileHandle( pipe_handle, false ), FileAccess.ReadWrite, buffer_size, true );

                named_pipe_connected_callback( this );
                }

            } finally {
                // This cleanup runs only after the callback returns, so the event and overlapped
                // memory stay allocated for the callback's duration.
                if ( ptr_to_overlapped != IntPtr.Zero ) {
                    INTEROP_UTIL.free_unmanaged_data( ref ptr_to_overlapped );
                }
                if ( event_handle != IntPtr.Zero ) {
                    KERNEL32_IMPORTS.CloseHandle( event_handle );
                }
            }
        }

        private void _open_server( NAMED_PIPE_CONNECTED_CALLBACK named_pipe_connected_callback,
                string pipe_name, int buffer_size )
        {
            this.buffer_size = buffer_size;
            this.named_pipe_connected_callback = named_pipe_connected_callback;

            SECURITY_ATTRIBUTES sec_attribs;

            sec_attribs.nLength = Marshal.SizeOf( typeof( SECURITY_ATTRIBUTES ) );
            sec_attribs.lpSecurityDescriptor = IntPtr.Zero;
            sec_attribs.bInheritHandle = false;

            // The call allows up to 255 instances, uses buffer_size for both the input and output
            // buffers, and passes int.MaxValue milliseconds as the default timeout.
            try {
                // No descriptor: the pipe gets the default security of the process that creates it.
                if ( ( pipe_handle = KERNEL32_IMPORTS.CreateNamedPipe(
                        "\\\\.\\pipe\\" + pipe_name,
                        ACCESS_TYPES.GENERIC_WRITE | ACCESS_TYPES.FILE_READ_DATA | ACCESS_TYPES.FILE_WRITE_DATA,
                        PIPE_TYPE_MODE.PIPE_WAIT,
                        255,
                        buffer_size,
                        buffer_size,
                        int.MaxValue,
                        ref sec_attribs  ) ) == KERNEL32_CONSTANTS.INVALID_HANDLE_VALUE ) {
                    FB_EXCEPTION.throw_fb_win32_last_error_exception( "Bad CreateNamedPipe - " + pipe_name);
                }

                // The listener thread is started only once CreateNamedPipe has returned a valid
                // handle.
                listen_thread = new Thread( new ThreadStart( listen_thread_proc ) );
                listen_thread.Start();

            } catch ( Exception e ){
                // Any failure, including a failed thread start, resets the handle state before
                // rethrowing.
                close();
                throw( e );
            } finally {
                if ( sec_attribs.lpSecurityDescriptor != IntPtr.Zero ) {
                    SECURITY_UTIL.free_security_descriptor_all_access(ref sec_attribs.lpSecurityDescriptor);
                }
            }
        }

        /// <summary>
        /// Returns at once, before any client connects; the callback arrives later on another
        /// thread.
        /// </summary>
        static public NAMED_PIPE
        open_server( NAMED_PIPE_CONNECTED_CALLBACK named_pipe_connected_callback,
                string pipe_name, int buffer_size )
        {
            NAMED_PIPE named_pipe = new NAMED_PIPE();

            named_pipe._open_server( named_pipe_connected_callback,
                pipe_name, buffer_size );

            return named_pipe;
        }

        private void _open_client( string pipe_name, int buffer_size, uint connect_wait_msecs )
        {
            this.buffer_size = buffer_size;

            // The deadline is fixed once from the wall clock. For example, 1000 ms gives roughly
            // 40 attempts spaced 25 ms apart, minus the time each CreateFile takes.
            DateTime msecs_timeout = DateTime.Now.AddMilliseconds( connect_wait_msecs );

            try {
                while( true ) {
                    // OPEN_EXISTING makes this fail until a server has created the pipe, which is
                    // what the loop retries on.
                    if ( ( pipe_handle = KERNEL32_IMPORTS.CreateFile( "\\\\.\\pipe\\" + pipe_name,
                        ACCESS_TYPES.GENERIC_READ | ACCESS_TYPES.GENERIC_WRITE,
                        0, //NO_FILE_SHARING
                        IntPtr.Zero, // default security
                        CREATION_DISPOSITION.OPEN_EXISTING,
                        FILE_FLAGS_AND_ATTRIBUTES.FILE_FLAG_OVERLAPPED,
                        IntPtr.Zero ) )
                        != KERNEL32_CONSTANTS.INVALID_HANDLE_VALUE ) {

                        stream = new FileStream( new SafeFileHandle( pipe_handle, false ),
                            FileAccess.ReadWrite, buffer_size, true );

                        break;
                    }

                    // The deadline is checked only after a failed attempt, so even
                    // connect_wait_msecs 0 tries once.
                    if ( DateTime.Now > msecs_timeout ) {
                        FB_EXCEPTION.throw_fb_win32_last_error_exception(
                            "Timeout connecting to pipe - " + pipe_name);
                    }
                    Thread.Sleep( 25 );
                }
            } catch( Exception fb_e ) {
                close();
                throw fb_e;
            }
        }

        /// <summary>
        /// On return the instance is connected and its stream is ready; a timeout instead surfaces
        /// as an exception.
        /// </summary>
        static public NAMED_PIPE
        open_client( string pipe_name, int buffer_size, uint connect_wait_msecs )
        {
            NAMED_PIPE named_pipe = new NAMED_PIPE();

            named_pipe._open_client( pipe_name, buffer_size, connect_wait_msecs);

            return named_pipe;
        }
    }
}
