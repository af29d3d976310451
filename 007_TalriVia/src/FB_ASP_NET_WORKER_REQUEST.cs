/*
 * Lets ASP.NET run a request through a host-supplied callback object. HttpRuntime.ProcessRequest
 * pulls request data (URL parts, headers, body, addresses) through overrides that forward to
 * request_callback. Response output is collected in the meantime: the status code and header lines
 * go into a string builder, and body chunks go into a list of copied byte arrays. FlushResponse
 * writes the status and headers once, then sends and clears the buffered body. process must be
 * called to reset this state before the runtime uses the object.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Web.Hosting;
using Microsoft.Win32.SafeHandles;

namespace TalriVia
{ 
public   class FB_ASP_NET_WORKER_REQUEST : SimpleWorkerRequest
{



    /// <summary>
    /// Source of all request data and sink for all response output; it is set by process before the
    /// runtime calls any override.
    /// </summary>
    private FB_ASP_NET_HOST_REQUEST_CALLBACK     request_callback;
    /// <summary>
    /// Becomes true on the first FlushResponse. After that, header and content-length calls are
    /// ignored because the headers have already been written.
    /// </summary>
    private bool                              headers_sent;
    /// <summary>
    /// Starts at 200 and holds the last code given to SendStatus; it is only read when the headers
    /// are first flushed.
    /// </summary>
    private int                               response_status;
    /// <summary>
    /// Holds the accumulated header block, one "Name: value\r\n" line per header, passed as a
    /// single string on the first flush.
    /// </summary>
    private StringBuilder                     response_headers_sb;
    private List<byte[]>                      response_body_bytes;


    /// <summary>
    /// Set once an "Accept-Ranges: bytes" header is seen. From then on, Expires and Last-Modified
    /// headers are dropped.
    /// </summary>
    bool _specialCaseStaticFileHeaders = false;


    public FB_ASP_NET_WORKER_REQUEST	() : base(String.Empty,String.Empty,null)
    {
    }
    

       public void process(FB_ASP_NET_HOST_REQUEST_CALLBACK request_callback)
    {
        // Resets every piece of response state before the runtime starts, so headers and body from
        // an earlier call are not resent.
        headers_sent         = false;
        response_status      = 200;
        response_headers_sb  = new StringBuilder(256);
        response_body_bytes  = new List<byte[]>();
        this.request_callback = request_callback;

        System.Web.HttpRuntime.ProcessRequest(this);
    }


    
//----------------------------------------------------
// ProcessRequest
//----------------------------------------------------
// http://msdn.microsoft.com/en-us/library/system.web.hosting.iapplicationhost.processrequest.aspx
// http://msdn.microsoft.com/en-us/library/system.web.hosting.workerrequest_members.aspx
//
//----------------------------------------------------

     public override IntPtr GetUserToken()
    {
        return request_callback.GetUserToken();
    }

     public override string GetUriPath()
    {
	      return request_callback.GetUriPath();
    }
    
     public override string GetQueryString()
    {
	      return request_callback.GetQueryString();
    }

     public override byte[] GetQueryStringRawBytes()
    {
	      return request_callback.GetQueryStringRawBytes();
    }

     public override string GetRawUrl()
    {
	      return request_callback.GetRawUrl();
    }
    
     public override string GetHttpVerbName()
    {
	      return request_callback.GetHttpVerbName();
    }
    
     public override string GetHttpVersion() 
    {
	      return request_callback.GetHttpVersion();
    }

     public override string GetRemoteAddress()
    {
	      return request_callback.GetRemoteAddress();
    }
    
     public override int GetRemotePort()
    {
	      return request_callback.GetRemotePort();
    }

     public override string GetLocalAddress()
    {
	      return request_callback.GetLocalAddress();
    }

     public override int GetLocalPort()
    {
	      return request_callback.GetLocalPort();
    }
    
     public override string GetServerName()
    {
	      // Uses the Host header with any port removed. For example, "host:8080" gives "host",
	      // while a missing, empty or ":8080" header falls back to the local address.
	      string server_name = GetKnownRequestHeader(HeaderHost);

	      if (server_name == null || server_name.Length == 0)
	          {
	          server_name = GetLocalAddress();
	          }
	      else
	          {
	          // strip the port from the Host header
	          int colon_pos = server_name.IndexOf(':');

	          if (colon_pos > 0)
	              {
	              server_name = server_name.Substring(0, colon_pos);
	              }
	          else if (colon_pos == 0)
	              {
	              server_name = GetLocalAddress();
	              }
	          }

	      return server_name;
    }
    
     public override string GetFilePath() 
    {
	      return request_callback.GetFilePath();
    }
    
     public override string GetFilePathTranslated()
    {
	      return request_callback.GetFilePathTranslated();
    }
    
     public override string GetPathInfo()
    {
	      return request_callback.GetPathInfo();
    }
     public override String GetAppPath()
    {
	      return request_callback.GetAppPath();
    }
    
     public override String GetAppPathTranslated()
    {
	      return request_callback.GetAppPathTranslated();
    }

//
// FB_WORKER_REQUEST
//
     public override  int ReadEntityBody(byte[] buffer, int size)
    {
    
    try
    {
        // The callback is asked for at most size bytes, and whatever array it returns is copied
        // into the runtime's buffer. Any exception, including a null array or one longer than
        // buffer, makes the method report 0 bytes, which reads as end of body.
        byte[] buffer2 = request_callback.input_stream_read (size);
        Buffer.BlockCopy(buffer2, 0, buffer, 0, buffer2.Length);

        return buffer2.Length;
        }
    catch (Exception)
    {
        // no action - ok !
    }
    
        return 0;
    }

//
// FB_WORKER_REQUEST
//
     public override  String GetKnownRequestHeader(int index)
     {
     return  request_callback.GetKnownRequestHeader(index);
     }
    
     public override  String GetUnknownRequestHeader(string name)
     {
     return request_callback.GetUnknownRequestHeader(name);
     }

     public override string[][] GetUnknownRequestHeaders ()
     {
     return request_callback.GetUnknownRequestHeaders ();
     }
    
     public override string GetServerVariable(string name)
     {
         return request_callback.GetServerVariable(name);
     }

     public override string MapPath(string path) 
     {
             return request_callback.MapPath(path);
     }


     public override bool IsClientConnected()
    {
	      return request_callback.IsClientConnected();
    }
    
     public override void CloseConnection()
    {
	      request_callback.CloseConnection();
    }
    
//
// WorkerRequestResponse
//
     public override void SendStatus(int status_code, string status_description)
    {
        // Only the numeric code is kept; the description is discarded.
        response_status = status_code;
    }
    
     public override void SendKnownResponseHeader(int index, string value)
    {
        // Once headers have been flushed, later headers cannot be added to the response, so they
        // are dropped silently.
        if (headers_sent)
            {
            return;
            }

        switch (index)
            {
            // Connection, Date and Server headers from the runtime are never forwarded.
            case HeaderConnection:
            case HeaderDate:
            case HeaderServer:
                // Ignore these

                return;

            case HeaderAcceptRanges:
                // An "Accept-Ranges: bytes" header is itself dropped, but it switches on the
                // suppression of Expires and Last-Modified for the rest of the response.
                if (value == "bytes")
                    {
                    // Serving a static file - Expires and Last-Modified are skipped from now on
                    _specialCaseStaticFileHeaders = true;
                    return;
                    }
                break;

            case HeaderExpires:
            case HeaderLastModified:
                if (_specialCaseStaticFileHeaders)
                    {
                    return;
                    }
                break;
            }

        // Every header that passes the filter is written with its standard name as "Name: value"
        // plus CRLF.
        response_headers_sb.Append(GetKnownResponseHeaderName(index));
        response_headers_sb.Append(": ");
        response_headers_sb.Append(value);
        response_headers_sb.Append("\r\n");
    }
    
     public override void SendUnknownResponseHeader(string name, string value)
    {
        if (headers_sent)
            {
            return;
            }
        response_headers_sb.Append(name);
        response_headers_sb.Append(": ");
        response_headers_sb.Append(value);
        response_headers_sb.Append("\r\n");
    }
    
     public override void SendCalculatedContentLength(int contentLength)
    {
        if (headers_sent)
            {
                return;
            }

            // Adds the runtime's computed length as a header line unless the headers have already
            // gone out.
            response_headers_sb.Append("Content-Length: ");
            response_headers_sb.Append(contentLength.ToString());
            response_headers_sb.Append("\r\n");
    }
    
     public override bool HeadersSent()
    {
	      return headers_sent;
    }

     public override void SendResponseFromMemory(byte[] data, int length)
    {
        if (length > 0)
        {
            // The data is copied because callers may reuse their buffer;
            // sendResponseFromFileStream refills one 64 KB buffer between calls. Lengths of zero
            // or below add nothing.
            byte[] data_copy = new byte[length];
            Buffer.BlockCopy(data, 0, data_copy, 0, length);

            response_body_bytes.Add(data_copy);
        }
    }

     public override void SendResponseFromFile(string file_name, long offset, long length)
    {

            if (length == 0)
                return;

            FileStream f = null;
            try {
                // The file is opened read-only with read sharing and is always closed in finally,
                // even when sending throws.
                f = new FileStream(file_name, FileMode.Open, FileAccess.Read, FileShare.Read);
                sendResponseFromFileStream(f, offset, length);
                }
            finally {
                if (f != null)
                    f.Close();
                }
    }

     public override void SendResponseFromFile (IntPtr handle, long offset, long length)
    {
        if (length == 0)
           return;

        FileStream f = null;
        try {
            // ownsHandle is false, so closing this FileStream leaves the caller's handle open.
            f = new FileStream(new SafeFileHandle(handle, false), FileAccess.Read);
            sendResponseFromFileStream(f, offset, length);
            }
        finally {
            if (f != null)
                f.Close();
            }
    }


        void sendResponseFromFileStream(FileStream f, long offset, long length) {

            // The file size is read first, because it is needed to resolve a length of -1 and to
            // check the requested range.
            long fileSize = f.Length;       // this will throw if file is too large

            // A length of -1 means the rest of the file. For example, size 100 and offset 30 give
            // length 70.
            if (length == -1)
                length = fileSize - offset;

            // Empty ranges, negative offsets and ranges that run past the end of the file send
            // nothing.
            if (length == 0 || offset < 0 || length > fileSize - offset)         // sanity
                return;

            if (offset > 0)
                f.Seek(offset, SeekOrigin.Begin);

            // Ranges up to 64 KB are read in one call and buffered as a single chunk.
            if (length <= 64 * 1024)
                {
                byte[] fileBytes = new byte[(int)length];
                int bytes = f.Read(fileBytes, 0, (int)length);
                SendResponseFromMemory(fileBytes, bytes);
                }
            else {
                // send in 64 kb blocks
                const int blockSize = 64 * 1024;
                var buffer = new byte[blockSize];

                // For example, 153600 bytes are read as blocks of 65536, 65536 and 22528.
                int bytesToRead = (int)length;

                while (bytesToRead > 0) {
                    int bytesToReadInBlock = (bytesToRead < blockSize) ? bytesToRead : blockSize;
                    int bytes = f.Read(buffer, 0, bytesToReadInBlock);
                    SendResponseFromMemory(buffer, bytes);

                    bytesToRead -= bytes;
                    // A read that returns zero bytes stops the loop early, so a file that shrinks
                    // while being read cannot cause an endless loop.
                    if (bytes == 0)
                        break;

                    // The response is flushed after every block except the last, which keeps the
                    // buffered body to one block; the final block waits for a later flush.
                    if ((bytesToRead > 0) && (bytes > 0)) {
                        FlushResponse(false);
                        }
                    }
                }
        }

     public override void FlushResponse(bool finalFlush)
    {
        // Status and headers are written only on the first flush, and headers_sent then blocks any
        // further header output.
        if (!headers_sent)
            {
                request_callback.http_connection_write_headers(response_status, response_headers_sb.ToString());

                headers_sent = true;
            }

        request_callback.http_connection_output_stream_flush(); // send headers


        // Buffered chunks are sent in the order they were added, and the list is then cleared so
        // no chunk goes out twice.
        for (int i = 0; i < response_body_bytes.Count; i++)
            {
            var body_bytes = response_body_bytes [i];

            request_callback.http_connection_send(body_bytes); // send body
            }

        response_body_bytes.Clear();
        request_callback.http_connection_output_stream_flush(); // send body

        if (finalFlush)
        {
            // Only a final flush signals the callback that the response is complete.
            request_callback.http_request_flush_response ();
        }

    }

     public override void EndOfRequest()
    {
    }
}
}
