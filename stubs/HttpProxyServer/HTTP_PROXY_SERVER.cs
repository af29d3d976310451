// Stand-in for the HTTP proxy host (nsps.aspx) that the setup program's HTTP Proxy dialog (006) asks for its routing table: it listens on 127.0.0.1 and answers IPFSProxy/GetStats with the RoutingTable of the HttpProxyServer section of the proxy configuration file it was started with, read again for every request.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;

namespace TalriVia
{
	public class HTTP_PROXY_SERVER : IDisposable
	{
		public readonly string url, config_file;
		HttpListener listener = new HttpListener();

		public HTTP_PROXY_SERVER(string config_file, int port)
		{
			this.config_file = Path.GetFullPath(config_file);
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/nsps/");
			listener.Start();
			url = "http://127.0.0.1:" + port + "/nsps/nsps.aspx";
			Thread listen_thread = new Thread(listen_thread_proc);
			listen_thread.IsBackground = true;
			listen_thread.Start();
		}

		public static int Main(string[] args)
		{
			if (args.Length < 1)
			{
				Console.Error.WriteLine("usage: HttpProxyServer <proxy configuration file> [port, default 8085]");
				return 1;
			}
			using (HTTP_PROXY_SERVER server = new HTTP_PROXY_SERVER(args[0], args.Length > 1 ? int.Parse(args[1]) : 8085))
			{
				Console.WriteLine("HTTP proxy stand-in at " + server.url + " serving the RoutingTable of " + server.config_file + " - Enter stops it");
				Console.ReadLine();
			}
			return 0;
		}

		public void Dispose()
		{
			try { listener.Close(); }
			catch { }
		}

		void listen_thread_proc()
		{
			while (true)
			{
				HttpListenerContext context;
				try
				{
					context = listener.GetContext();
				}
				catch
				{
					break;
				}
				try
				{
					byte[] answer = answer_request(context.Request.InputStream);
					context.Response.ContentType = "text/xml";
					context.Response.Close(answer, false);
				}
				catch (Exception e)
				{
					Console.WriteLine(e.Message);
				}
			}
		}

		/// <summary>
		/// One response, named after its command, for each command of the request but PW2, each
		/// with its Status and StatusNum (0 good, -1 failed); a request that can't be read gets
		/// just a failed Status and StatusNum under IPFSProxy.
		/// </summary>
		byte[] answer_request(Stream input)
		{
			XmlDocument request = new XmlDocument(), config = new XmlDocument();
			XmlNode proxy = null;
			string error = null;
			try
			{
				request.XmlResolver = config.XmlResolver = null;
				request.Load(input);
				if (request.DocumentElement.Name != "IPFSProxy")
					throw new InvalidDataException("Unknown request: " + request.DocumentElement.Name);
				config.Load(config_file);
				if ((proxy = config.DocumentElement.SelectSingleNode("HttpProxyServer")) == null)
					throw new InvalidDataException(config_file + " has no HttpProxyServer section");
			}
			catch (Exception e)
			{
				error = e.Message;
			}
			XML_TEXT_TAGLIST answer = new XML_TEXT_TAGLIST(new UTF8Encoding(false));
			answer.BeginSection("IPFSProxy");
			if (error != null)
				answer.AddStatus(error, -1);
			else
			{
				bool pw_ok = password_matches(XmlDoc.GetElementText(proxy, "AdminPW2"), XmlDoc.GetElementText(request.DocumentElement, "PW2"));
				foreach (XmlNode cmd in request.DocumentElement.SelectNodes("*[name() != 'PW2']"))
				{
					answer.BeginSection(cmd.Name + "Response");
					if (!pw_ok)
						answer.AddStatus(error = "Invalid password", -1);
					else if (cmd.Name != "GetStats")
						answer.AddStatus(error = "Unknown command: " + cmd.Name, -1);
					else
					{
						answer.AddStatus("OK", 0);
						if (cmd.SelectSingleNode("RoutingTable") != null)
							answer.AddTag(proxy.SelectSingleNode("RoutingTable") ?? config.CreateElement("RoutingTable"));
					}
					answer.EndSection();
				}
			}
			answer.EndSection();
			Console.WriteLine(DateTime.Now.ToString("T") + " " + (error ?? "OK"));
			return answer.GetBytes();
		}

		/// <summary>
		/// Both are pw2 encoded (IPFS_CORE.pw2); with no AdminPW2 in the file any PW2 will do.
		/// </summary>
		static bool password_matches(string admin_pw2, string pw2)
		{
			if (string.IsNullOrEmpty(admin_pw2))
				return true;
			try
			{
				return pw2 != null && IPFS_CORE.pw2(pw2, false) == IPFS_CORE.pw2(admin_pw2, false);
			}
			catch (FormatException)
			{
				return false;
			}
		}
	}
}
