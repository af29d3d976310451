/*
 * Sends this tag list's content as an XML POST body to a URI and parses the reply into an
 * XmlDocument. It then reads the reply's StatusNum, Status and StatusExt elements into
 * last_error_num and last_error_str. A null document means the send failed, and the reason is in
 * last_error_str and web_exception_status. One static counter, shared by all instances, tracks
 * consecutive failures and periodically forces a garbage collection.
 */
namespace TalriVia
{
	using System;
	using System.IO;
	using System.Xml;
	using System.Text;
	using System.Net;
	using System.Threading;

	class HTTP_TAGLIST : XML_TEXT_TAGLIST
	{
		public string last_error_str;
		public int last_error_num;
		public WebExceptionStatus web_exception_status;
		public XmlNode response_node;
		public string x_ipfs_header_str;
		
		/// <summary>
		/// Shared by every instance and changed only through Interlocked; counts failed sends since
		/// the last success or forced collection.
		/// </summary>
		static int failed_send_count;

		public HTTP_TAGLIST() : base(1024, System.Text.Encoding.UTF8)
		{
		}

		static HTTP_TAGLIST()
		{
			// Runs once, before the type is first used, and replaces the process-wide callback, so
			// every HTTPS request in the process is accepted only when validate_certificate
			// returns true.
			System.Net.ServicePointManager.ServerCertificateValidationCallback = validate_certificate;
		}

		private static bool validate_certificate(Object sender, System.Security.Cryptography.X509Certificates.X509Certificate cert, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors errors)
		{
			return errors == System.Net.Security.SslPolicyErrors.None;
		}

		public XmlDocument http_send(Uri uri)
		{
			HttpWebRequest http = null;
			return http_send(ref http, uri, -1);
		}

		public XmlDocument http_send(Uri uri, int seconds_timeout)
		{
			HttpWebRequest http = null;
			return http_send(ref http, uri, seconds_timeout);
		}

		public XmlDocument http_send(ref HttpWebRequest http, Uri uri, int seconds_timeout)
		{
			web_exception_status = System.Net.WebExceptionStatus.UnknownError;

			try
			{
				XmlDocument document = null;

				http = (HttpWebRequest)WebRequest.Create(uri);

				http.KeepAlive = false;
				http.ContentType = "text/xml";
				http.Method = "POST";
				http.UserAgent = "FaxHardwareSetup/1.0";
				http.ServicePoint.Expect100Continue = false;

				if (x_ipfs_header_str != null)
					http.Headers.Add("x-Ipfs", x_ipfs_header_str);

				// -1 keeps the request's default timeout; otherwise seconds become milliseconds,
				// e.g. 30 gives 30000.
				if (seconds_timeout != -1)
					http.Timeout = seconds_timeout * 1000;

				using (Stream stream = http.GetRequestStream())
				{
					base.WriteTo(stream);
					stream.Close();

					using (WebResponse response = http.GetResponse())
					{
						document = new XmlDocument();
						document.Load(response.GetResponseStream());
						response.Close();
					}
				}

				http = null;

				// Example: after 3 failed sends, a success gets 3 back from the exchange, zeroes
				// the count and collects once; a success after a success only zeroes it.
				if (Interlocked.Exchange(ref failed_send_count, 0) > 0)
					GC.Collect();

				return document;
			}
			catch (WebException we)
			{
				web_exception_status = we.Status;
				this.last_error_str = we.Message;
				this.last_error_num = -1;
			}
			catch (Exception e)
			{
				this.last_error_str = e.Message;
				this.last_error_num = -1;
			}

			http = null;

			// The tenth consecutive failure resets the count and collects, so a long outage
			// collects once per ten failures.
			if (Interlocked.Increment(ref failed_send_count) >= 10)
			{
				Interlocked.Exchange(ref failed_send_count, 0);
				GC.Collect();
			}

			return null;
		}

		public bool get_status(XmlNode root_node, string response_name)
		{
			/* AFAIK, this is mostly obsolete. This has already been done on the other side unless
			 * one of them is sending us a http error code, which would result
			 * in an exception in http_send() and we wouldn't make it this far. Only
			 * exceptions are sent by the healthchecker... */
			try
			{
				int state = 0;
				string path;
				do
				{
					switch (state)
					{
						case 0:
							path = "*/" + response_name;	/* Some responses are wrapped once. */
							int lio = response_name.LastIndexOf('/');
							if (lio == -1)
								state = 1;
							else
								response_name = response_name.Substring(0, lio);
							break;
						default:
							path = "*";						/* Some are wrapped twice (top node). */
							state = -1;
							break;
					}

					if ((response_node = root_node.SelectSingleNode(path)) != null)
					{
						XmlNode status_num_node = response_node.SelectSingleNode("StatusNum");
						if (status_num_node == null)
						{
							// A matched node without StatusNum falls back to the root; if the root
							// has none either, the loop tries the next path.
							response_node = root_node;
							status_num_node = response_node.SelectSingleNode("StatusNum");
						}

						if (status_num_node != null)
						{
							this.last_error_num = STR_UTIL.GetInt(status_num_node.InnerText, -1);
							this.last_error_str = XmlDoc.GetElementText(response_node, "Status");
							XmlNode n = response_node.SelectSingleNode("StatusExt");
							if (n != null)
								this.last_error_str += "\r\n" + n.InnerText;
							return this.last_error_num == 0;
						}
					}
				} while (state >= 0);
			}
			catch {}
			// Reached when no path yields a StatusNum or when an exception is swallowed by the
			// empty catch.
			this.last_error_num = -1;
			this.last_error_str = "Unknown error";
			return false;
		}

		public bool get_status_this_node(XmlNode node)
		{
			response_node = node;

			XmlNode status_num_node = response_node.SelectSingleNode("StatusNum");
			if (status_num_node == null)
			{
				this.last_error_num = -1;
				this.last_error_str = "StatusNum not found";
			}
			else
			{
				this.last_error_num = STR_UTIL.GetInt(status_num_node.InnerText, -1);
				this.last_error_str = XmlDoc.GetElementText(response_node, "Status");
				XmlNode n = response_node.SelectSingleNode("StatusExt");
				if (n != null)
					this.last_error_str += "\r\n" + n.InnerText;
			}
			return this.last_error_num == 0;
		}
	}
}
