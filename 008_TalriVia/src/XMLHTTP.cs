/*
 * Posts an XML string as a text/xml request to the URL given to the constructor and returns the
 * response body as text, either by blocking or through a Begin/End pair. Each instance wraps one
 * request, so it serves a single send.
 */
using System.IO;
using System.Net;
using System;

namespace TalriVia
{
	public class XMLHTTP
	{
		public HttpWebRequest http;
		public XMLHTTP(string ProxyURL)
		{
			this.http = (HttpWebRequest) HttpWebRequest.Create(ProxyURL);
			this.http.Method = "POST";
			this.http.KeepAlive = false;
			this.http.ContentType = "text/xml";
		}

		public string SendSync(string XML_str)
		{
			write_http(XML_str);
			return read_http_response((HttpWebResponse) http.GetResponse());
		}

		public IAsyncResult SendASync(string XML_str, AsyncCallback callback)
		{
			write_http(XML_str);
			// The body is written before the asynchronous call starts; ReadASync then ends it with
			// the returned result.
			return http.BeginGetResponse(callback, 0);
		}

		public string ReadASync(IAsyncResult ar)
		{
			return read_http_response((HttpWebResponse) http.EndGetResponse(ar));
		}

		private void write_http(string XML_str)
		{
			using (StreamWriter sw = new StreamWriter(this.http.GetRequestStream()))
			{
				sw.Write(XML_str);
				sw.Close();
			}
		}

		private string read_http_response(HttpWebResponse response)
		{
			using (StreamReader sr = new StreamReader(response.GetResponseStream()))
			{
				return sr.ReadToEnd();
			}
		}
	}
}
