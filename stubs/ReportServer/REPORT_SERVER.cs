// Stand-in for the report server that 008's ExceptionDialog submits to (http://reports.example/cgi-bin/casxml.asp, reached here through http_proxy): it takes the CAS tag-list envelope POSTed on 127.0.0.1 and stores the report text, with its RECEIVER_ADDRESS and SUBJECT, in a new file of its folder.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;

namespace TalriVia
{
	public class REPORT_SERVER : IDisposable
	{
		public readonly string url, folder;
		// Not HttpListener: Mono's refuses the proxy form of the request line ("Invalid host").
		TcpListener listener;
		const string report_path = "/cgi-bin/casxml.asp";

		public REPORT_SERVER(int port, string folder)
		{
			this.folder = Path.GetFullPath(folder);
			Directory.CreateDirectory(this.folder);
			listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + report_path;
			Thread listen_thread = new Thread(listen_thread_proc);
			listen_thread.IsBackground = true;
			listen_thread.Start();
		}

		public static void Main(string[] args)
		{
			string folder = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Reports");
			using (REPORT_SERVER server = new REPORT_SERVER(args.Length > 0 ? int.Parse(args[0]) : 8091, folder))
			{
				Console.WriteLine("Report server stand-in at " + server.url + ", reports stored in " + server.folder + " - Enter stops it");
				Console.ReadLine();
			}
		}

		public void Dispose()
		{
			listener.Stop();
		}

		void listen_thread_proc()
		{
			while (true)
			{
				TcpClient tcp;
				try
				{
					tcp = listener.AcceptTcpClient();
				}
				catch
				{
					break;
				}
				ThreadPool.QueueUserWorkItem(delegate { handle_request(tcp); });
			}
		}

		void handle_request(TcpClient tcp)
		{
			using (tcp)
			{
				try
				{
					tcp.ReceiveTimeout = 30000;
					NetworkStream stream = tcp.GetStream();
					string[] lines = read_head(stream).Split(new string[] { "\r\n" }, StringSplitOptions.None);
					string[] request_line = lines[0].Split(' ');
					long content_length = 0;
					bool expect_continue = false;
					foreach (string line in lines)
					{
						string[] header = line.Split(new char[] { ':' }, 2);
						if (header[0].Trim().Equals("Content-Length", StringComparison.OrdinalIgnoreCase))
							long.TryParse(header[1].Trim(), out content_length);
						else if (header[0].Trim().Equals("Expect", StringComparison.OrdinalIgnoreCase))
							expect_continue = header[1].Trim().Equals("100-continue", StringComparison.OrdinalIgnoreCase);
					}
					// The proxy form of the request line carries the absolute URI, the plain form the path only.
					string path = request_line.Length != 3 ? null : request_line[1].StartsWith("http://", StringComparison.OrdinalIgnoreCase) ? new Uri(request_line[1]).AbsolutePath : request_line[1].Split('?')[0];
					if (path == null)
						answer(stream, 400, "Bad Request", "Malformed request line: " + lines[0]);
					else if (path != report_path || request_line[0] != "POST")
						answer(stream, 404, "Not Found", "No such page: " + path);
					else
					{
						if (expect_continue)
							stream.Write(Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n"), 0, 25);
						byte[] body = new byte[content_length];
						for (int read = 0, n; read < body.Length; read += n)
						{
							if ((n = stream.Read(body, read, body.Length - read)) <= 0)
								return;
						}
						string error, stored = store_report(body, out error);
						if (stored != null)
							answer(stream, 200, "OK", "Report stored in " + stored);
						else
							answer(stream, 400, "Bad Request", error);
					}
				}
				catch (Exception e)
				{
					Console.WriteLine("Report server stand-in: " + e.Message);
				}
			}
		}

		/// <summary>
		/// The request line and headers, up to the empty line.
		/// </summary>
		static string read_head(NetworkStream stream)
		{
			StringBuilder head = new StringBuilder();
			while (head.Length < 4 || head.ToString(head.Length - 4, 4) != "\r\n\r\n")
			{
				int b = stream.ReadByte();
				if (b < 0)
					throw new IOException("The request headers did not end");
				head.Append((char)b);
			}
			return head.ToString(0, head.Length - 4);
		}

		static void answer(NetworkStream stream, int status, string reason, string text)
		{
			byte[] body = Encoding.UTF8.GetBytes(text + "\r\n");
			byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + " " + reason + "\r\nContent-Type: text/plain; charset=utf-8\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
			stream.Write(head, 0, head.Length);
			stream.Write(body, 0, body.Length);
		}

		/// <summary>
		/// Writes the envelope's report to a new file and returns its path; null, with the error,
		/// if the envelope is not XML or has no CONTENT_DATA.
		/// </summary>
		string store_report(byte[] body, out string error)
		{
			XmlDocument envelope = new XmlDocument();
			byte[] report;
			try
			{
				envelope.LoadXml(Encoding.UTF8.GetString(body));
				XmlNode content_data = envelope.SelectSingleNode("/CAS/TAGLIST/BEGIN_SECTION/CONTENT_DATA");
				report = content_data == null ? null : Convert.FromBase64String(content_data.InnerText);
			}
			catch (Exception e)
			{
				error = "The envelope can't be read: " + e.Message;
				return null;
			}
			error = "The envelope has no /CAS/TAGLIST/BEGIN_SECTION/CONTENT_DATA";
			if (report == null)
				return null;
			string head = "RECEIVER_ADDRESS: " + envelope.SelectSingleNode("/CAS/TAGLIST/BEGIN_SECTION/RECEIVER_ADDRESS")?.InnerText
				+ "\r\nSUBJECT: " + envelope.SelectSingleNode("/CAS/TAGLIST/BEGIN_SECTION/SUBJECT")?.InnerText + "\r\n\r\n";
			string name = "report_" + DateTime.Now.ToString("yyyyMMdd_HHmmss");
			lock (this)
			{
				string path = Path.Combine(folder, name + ".txt");
				for (int n = 2; File.Exists(path); n++)
					path = Path.Combine(folder, name + "_" + n + ".txt");
				File.WriteAllText(path, head + Encoding.UTF8.GetString(report), new UTF8Encoding(false));
				Console.WriteLine("Report stored in " + path);
				return path;
			}
		}
	}
}
