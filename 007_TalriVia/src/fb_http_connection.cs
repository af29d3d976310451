using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.IO;
using System.Threading;
using System.Web;

#pragma warning disable CS1591

namespace TalriVia
{
	/// <summary>
	/// One client connection: wraps the accepted socket in a plain or TLS stream and writes
	/// responses; reused across keep-alive requests until close() runs.
	/// </summary>
	public class FB_HTTP_CONNECTION
	{
		private const string	TCP_LOG = "TCP Connection";

		public String			local_address = string.Empty;
		public int				local_port;
		public String			remote_address = string.Empty;
		public int				remote_port;

		public bool				keep_alive = true;		// false to close after response is sent
		public int				status_code;			// last status code returned to client

		public FB_WEB_SERVER_INTERFACE	web_server;
		public FB_WEB_SITE				web_site;

		public Stream					network_stream;
		public FB_HTTP_STREAM_READER	input_stream;
		public StreamWriter				output_stream;

		public String			user_name = string.Empty;
		public String			domain_name = string.Empty;
		public FB_ASYNC_SOCKET	fb_as;

		/// <summary>
		/// Incremented atomically in close(); only the first caller sees 1 and does the teardown,
		/// so close() may be called from several paths or threads.
		/// </summary>
		private int closed_count = 0;		// close() can be called multiple times, but only close once

		public int				id;
		private static int		next_id;

		public FB_VIRTUAL_FOLDER virtual_folder;

		//---------------------------------------------------------------------------

		public SECURITY_SUPPORT_PROVIDER	ssp = null;

		public string			cors_response_headers;

		//---------------------------------------------------------------------------

		public FB_HTTP_CONNECTION(FB_WEB_SERVER_INTERFACE web_server, FB_ASYNC_SOCKET fb_as)
		{
			try
			{
				this.fb_as				= fb_as;
				Socket iSocket			= fb_as.socket;

				if (iSocket.LocalEndPoint is IPEndPoint local && local.Address is not null)
				{
					local_address = local.Address.ToString();
					local_port = local.Port;
				}
				else
				{
					local_address = "127.0.0.1";
					local_port = 0;
				}

				if (iSocket.RemoteEndPoint is IPEndPoint remote && remote.Address is not null)
				{
					remote_address = remote.Address.ToString();
					remote_port = remote.Port;
				}
				else
				{
					remote_address = "127.0.0.1";
					remote_port = 0;
				}

				this.web_server = web_server;
				web_site = web_server.web_site;

				// Applied before any stream is built, so both the TLS handshake and later blocking
				// reads give up after this many milliseconds.
				iSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, FB_ASYNC_SOCKET.receive_timeout_msecs);

				if (fb_as.ssl_certificate is null)
				{
					// Passing false means the stream does not own the socket; the socket is
					// released through end_async_session() in close().
					network_stream = new NetworkStream(iSocket, false);
				}
				else
				{
					try
					{
						network_stream = new System.Net.Security.SslStream(new NetworkStream(iSocket, false), false);
						((System.Net.Security.SslStream)network_stream).AuthenticateAsServer(fb_as.ssl_certificate);
					}
					catch (Exception e)
					{
						if (web_server.log_level >= FB_WEB_LOG_LEVEL.VERBOSE)
						{
							FB_WEB_UTILS.write_log(web_server, TCP_LOG,
								"SSL exception: Session #{0}: {1}", e.ToString(), id, e.Message);
						}
						// Rethrown so the outer catch closes the connection and the caller sees
						// the handshake failure.
						throw;
					}
				}
				input_stream = new FB_HTTP_STREAM_READER(network_stream);
				output_stream = new StreamWriter(network_stream);

				// Assigned only after the streams exist, so the SSL failure log above and any
				// close() from the constructor report id 0.
				id = Interlocked.Increment(ref next_id);

				if (web_server.log_level >= FB_WEB_LOG_LEVEL.VERBOSE)
				{
					FB_WEB_UTILS.write_log(web_server, TCP_LOG,
						"Session #{0} Opened with {1}:{2}", null, id, remote_address, remote_port);
				}
			}
			catch
			{
				// close() must cope with streams that were never created; each step is wrapped so
				// null members just fall through to the next.
				close();			// cleanup socket/thread
				throw;
			}
		}

		//
		// In order to recycle objects, don't create new ones unless a pool is out of free instances.
		//
		internal void init_for_reuse()
		{
			// Clears per-request state so CORS headers from one request are not sent on the next.
			cors_response_headers = null;
		}

		//------------------------------------------------------------------------------

		// Once we are closed, we are no use anymore.
		// This should be called for all but session keep-alives.
		public void close()
		{
			// Second and later calls return at once, so the live TCP counter is decremented only
			// once per connection.
			if (Interlocked.Increment(ref closed_count) > 1)
				return;

			if (web_server.log_level >= FB_WEB_LOG_LEVEL.VERBOSE)
			{
				FB_WEB_UTILS.write_log(web_server, TCP_LOG,
					"Session #{0} Closed", null, id);
			}

			if (ssp is not null)
			{
				try
				{
					ssp.free_security_support_provider();
				}
				catch { }
				finally
				{
					ssp = null;
				}
			}

			try
			{
				// Flush only when the peer is still connected, to avoid a write into a dead
				// socket; Close still runs either way.
				if (fb_as.is_socket_connected)
					output_stream.Flush();
				output_stream.Close();
			}
			catch { }
			finally
			{
				output_stream = null;
			}

			try
			{
				input_stream.br.Close();
			}
			catch { }
			finally
			{
				input_stream = null;
			}

			try
			{
				network_stream.Close();
			}
			catch { }
			finally
			{
				network_stream = null;
			}

			fb_as.end_async_session();

			object lock_object = FB_WEBSITE_STATS.lock_object;
			lock (lock_object)
			{
				// The counter is unsigned, so decrementing from 0 wraps to uint.MaxValue; that is
				// clamped back to 0.
				if (--FB_WEBSITE_STATS.CurrentTcpCount == uint.MaxValue)		// sanity
					FB_WEBSITE_STATS.CurrentTcpCount = 0;
			}
		}

		public void close_after_taking_over_http_connection()
		{
			try
			{
				// A keep-alive connection is handed back to the async socket to wait for the next
				// request instead of being closed.
				if (keep_alive)
				{
					if (web_server.log_level >= FB_WEB_LOG_LEVEL.VERBOSE)
					{
						FB_WEB_UTILS.write_log(web_server, TCP_LOG,
							"Session #{0} Reusing keep-alive session", null, id);
					}
					fb_as.start_async_session(null);
					return;
				}
			}
			catch (Exception e)
			{
				process_exception(e);
			}
			// Reached when keep-alive is off or rearming threw.
			close();
		}

		public bool check_connected()
		{
			// Non-zero means close() has already run, so the streams are already null.
			if (closed_count != 0)
				return false;
			else if (!fb_as.is_socket_connected)
			{
				close();			// client died in mid-processing
				return false;
			}
			else
				return true;
		}

		public void process()
		{
			Exception?	exception = null;

			try
			{
				// A socket error recorded by the async layer is turned into an exception so it is
				// logged through the same path as other failures.
				if (fb_as.socket_error != 0)
				{
					exception = new SocketException((int)fb_as.socket_error);
				}
				else
				{
					FB_HTTP_REQUEST request = new FB_HTTP_REQUEST(this);
					request.process();
					if (request.dispatched_module_took_over_http_connection)
					{
						if (web_server.log_level >= FB_WEB_LOG_LEVEL.VERBOSE)
						{
							FB_WEB_UTILS.write_log(web_server, TCP_LOG,
								"Session #{0} Dispatched module now owns the session", null, id);
						}
						// Returns without closing: the module now owns the streams and must finish
						// with close_after_taking_over_http_connection().
						return;			// dispatch has taken over the session
					}
					else if (check_connected())
					{
						// The response must be fully flushed before rearming for the next request,
						// or the client may wait forever for its tail.
						output_stream.Flush();

						if (keep_alive)
						{
							if (web_server.log_level >= FB_WEB_LOG_LEVEL.VERBOSE)
							{
								FB_WEB_UTILS.write_log(web_server, TCP_LOG,
									"Session #{0} Reusing keep-alive session", null, id);
							}
							fb_as.start_async_session(null);
							return;
						}
					}
				}
			}
			catch (Exception e1)
			{
				exception = e1;
			}

			if (exception is not null)
				process_exception(exception);

			// Close the socket, but only if we are not keeping the session alive
			close();
		}

		//---------------------------------------------------------------------------

		private void process_exception(Exception excep)
		{
			try
			{
				// At trace level every exception is logged; otherwise IOExceptions stay quiet and
				// other exceptions are checked below.
				bool	always_log_it = web_server.log_level >= FB_WEB_LOG_LEVEL.DEBUG;

				if (!always_log_it && excep is not IOException)
				{
					always_log_it = true;
					Exception? e = excep;
					// Walks the inner-exception chain; the first socket error code in the quiet
					// list stops the walk and hides the log entry.
					do
					{
						if (e is SocketException socket_excep)
						{
							switch (socket_excep.ErrorCode)
							{
								case 995:		// : The I/O operation has been aborted because of either a thread exit or an application request.
								case 10004:		// : (WSAEINTR) A blocking operation was interrupted by a call to WSACancelBlockingCall.
								case 10058:		// : (WSAESHUTDOWN) Cannot send after socket shutdown.
								case 10060:		// : (WSAETIMEDOUT) A connection attempt failed because the connected party did not properly respond after a period of time
									always_log_it = false;
									break;

								// Leaves always_log_it true, so this code is logged and the walk
								// goes on to the inner exceptions.
								case 10059:		// : (WSAETOOMANYREFS) A graceful disconnect? <<== observed doing this with Amazon Cloud Drive client version 1.17.1
									break;

							}
							if (!always_log_it)
								break;
						}
						e = e.InnerException;
					}
					while (e is not null);
				}

				// hide cancelled I/O exception caused by timeout
				if (always_log_it)
				{
					FB_WEB_UTILS.write_log_exception(web_server, TCP_LOG,
						string.Format("Process (Session #{0})", id), excep);
				}
			}
			catch { }
		}

		//---------------------------------------------------------------------------
		// Convenient code to send a common response.
		//---------------------------------------------------------------------------

		public void Write100Continue()
		{
			// An interim response: it neither closes the connection nor waits behind the body.
			bool keep_alive_after = keep_alive;
			keep_alive = true;
			write_entire_response_from_string(100, null, null);
			keep_alive = keep_alive_after;
			output_stream.Flush();
		}

		public void write_entire_response_from_string(int status_code, string? extra_headers, string? body)
		{
			// Recorded before sending so status_code is kept even when the write fails.
			this.status_code = status_code;

			try
			{
				if (body is null)
					body = string.Empty;

				// Content-Length is mandatory in a response if other end of keepalive is to know where our response ends
				send(make_response_headers(status_code, null, extra_headers, output_stream.Encoding.GetByteCount(body)));

				// .NET doesn't like to send an empty entity body (it considers it invalid), but in that
				// special case, we want to send nothing anyway.
				if (body.Length > 0)
				{
					send(body);
				}
			}
			catch (SocketException)
			{
				// A socket failure means the client is gone; not logged, but keep_alive is cleared
				// so finally closes the connection.
				keep_alive = false;
			}
			catch (Exception e)
			{
				// Wow, doesn't look like we managed to fully respond to the client.
				keep_alive = false;
				FB_WEB_UTILS.write_log_exception(web_server, TCP_LOG,
					string.Format("WriteEntireResponseFromString (Session #{0})", id), e);
			}
			finally
			{
				// don't keep session open if we failed to write everything
				if (!keep_alive)
				{
					// Sending the very last response prior to socket close
					close();
				}
			}
		}   // write_entire_response_from_string

		public void write_error_and_close(int status_code)
		{
			write_error_and_close(status_code, null);
		}

		public void write_error_and_close(int status_code, string? message)
		{
			// Clearing keep_alive before the write also makes the headers carry "Connection:
			// close" and makes the finally block close the connection.
			string output = FB_HTTP_MESSAGES.format_error_message_body(web_server.server_name, web_server.version_string, status_code,
				"");

			// Extra detail goes inside an HTML comment, so it is in the page source but not shown
			// by browsers.
			if (message is not null && message.Length > 0)
			{
				// Allow more info in the actual message.
				output += "\r\n<!--\r\n" + message + "\r\n-->";
			}

			keep_alive = false;
			write_entire_response_from_string(status_code, null, output);
		}

		// Pass in extra_headers with a \r\n on the end or it's assumed not to exist.
		public void write_headers(int status_code, string? extra_headers)
		{
			this.status_code = status_code;
			// -1 leaves out Content-Length; the caller must then end the body by closing the
			// connection or by other framing.
			send(make_response_headers(status_code, null, extra_headers, -1));
		}

		public void write_headers(int status_code, string? status_str, string? extra_headers)
		{
			this.status_code = status_code;
			send(make_response_headers(status_code, status_str, extra_headers, -1));
		}

		//---------------------------------------------------------------------------

		public string make_response_headers(int status_code, string? moreHeaders, int contentLength)
		{
			return make_response_headers(status_code, null, moreHeaders, contentLength);
		}

		public string make_response_headers(int status_code, string? status_str, string? moreHeaders, int contentLength)
		{
			StringBuilder sb = new(256);

			// Format status line
			if (status_str is not null)
				sb.AppendFormat("HTTP/1.1 {0} {1}\r\n", status_code, status_str);
			else if (status_code == 200)		// performance optimination
				sb.Append("HTTP/1.1 200 OK\r\n");
			else
				sb.AppendFormat("HTTP/1.1 {0} {1}\r\n", status_code, status_code == 401 ? "Access Denied" :
					HttpWorkerRequest.GetStatusDescription(status_code));

			// Format Mandatory Response Headers
			sb.Append("Server: ");
			sb.Append(web_server.server_hdr_value);			// server name given to web server object

			// Date is in RFC1123 format
			sb.Append("\r\nDate: ");
			sb.Append(DateTime.UtcNow.ToString("R", System.Globalization.DateTimeFormatInfo.InvariantInfo));
			// eg. Sun, 06 Nov 1994 08:49:37 GMT

			// Format Optional Response Headers
			if (contentLength >= 0)
			{
				sb.Append("\r\nContent-Length: ");
				sb.Append(contentLength);
			}
			sb.Append("\r\n");
			if (moreHeaders is not null)
				sb.Append(moreHeaders);					// module wants to write some more arbitrary headers

			if (cors_response_headers is not null)
				sb.Append(cors_response_headers);			// website has enabled CORS handling

			if (!keep_alive)
				sb.Append("Connection: close\r\n");

			if (web_server.log_level >= FB_WEB_LOG_LEVEL.VERBOSE)
			{
				// Drops the trailing CRLF and indents each header with a tab for the log.
				string	header_output = sb.ToString().Substring(0, sb.Length - 2).Replace("\r\n", "\r\n\t");
				FB_WEB_UTILS.write_verbose_log(web_server, TCP_LOG,
					"Session #{0} response header:\r\n\t{1}", id, header_output);
			}

			// Blank line ending the header block; moreHeaders and CORS headers must each end with
			// CRLF, or they run into it.
			sb.Append("\r\n");					// only a single CRLF to terminate headers, therefore caller must come back with \r\n if they call again
			return sb.ToString();
		}   // make_response_headers

		//---------------------------------------------------------------------------

		public void send(char[] data_chars, int offset, int length)
		{
			output_stream.Write(data_chars, offset, length);
		}

		/// <summary>
		/// Flushes buffered text first so raw bytes are not sent ahead of headers still held by the
		/// StreamWriter.
		/// </summary>
		public void send(byte[] data_bytes, int offset, int length)
		{
			output_stream.Flush();
			network_stream.Write(data_bytes, offset, length);
		}

		public void send(byte[] data_bytes)
		{
			output_stream.Flush();
			network_stream.Write(data_bytes, 0, data_bytes.Length);
		}

		public void send(string data_str)
		{
			output_stream.Write(data_str);
		}
	}

	//---------------------------------------------------------------------------

	public struct FB_ACTIVE_READ_TIMEOUT
	{
		/// <summary>
		/// Idle timer; a timeout_ms of 0 means no idle period is being timed.
		/// </summary>
		public HTTP_TIMEOUT		to;

		// Returns true once nothing has been read for the whole timeout period
		public bool timeout(int bytes_read)
		{
			if (bytes_read != 0)
			{
				// Any progress restarts the idle period, so only 10 s with no bytes at all
				// triggers a timeout.
				to.timeout_ms = 0;
			}
			else
			{
				if (to.timeout_ms == 0)
					to.reset(10000);
				else if (to.timeout())
					return true;

				// Short sleep so a read that returns nothing does not spin the CPU.
				Thread.Sleep(10);
			}
			return false;
		}

		public static Exception get_read_timeout_exception()
		{
			return new Exception("Read timeout");
		}
	}

	//---------------------------------------------------------------------------

	public class FB_HTTP_STREAM_READER : MarshalByRefObject
	{
		public BinaryReader				br;
		private FB_ACTIVE_READ_TIMEOUT	art;
		private StringBuilder			read_line_sb = new StringBuilder(256);

		internal FB_HTTP_STREAM_READER(Stream iStream)
		{
			br = new BinaryReader(iStream);
		}

		public byte[] read(int count)
		{
			byte[] buffer = new byte[count];
			int offset = 0;
			while (true)
			{
				int bytes_read = br.Read(buffer, offset, count);
				// Stops once the requested total has arrived. Each Read still asks for the full
				// original count, which can be more than the space left past offset.
				if ((count -= bytes_read) <= 0)
					break;

				if (art.timeout(bytes_read))
					throw FB_ACTIVE_READ_TIMEOUT.get_read_timeout_exception();

				offset += bytes_read;
			}
			return buffer;
		}

		// Reads up to the next line feed, dropping carriage returns
		public string read_line()
		{
			read_line_sb.Length = 0;
			char ch;
			// BinaryReader.ReadChar throws EndOfStreamException at end of stream, so a line with
			// no final LF never returns a partial string.
			while ((ch = br.ReadChar()) != '\n')
			{
				if (ch != '\r')
					read_line_sb.Append(ch);
			}
			return read_line_sb.ToString();
		}
	}
}
