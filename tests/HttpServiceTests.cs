/*
 * Runs HttpService.dll inside a LOADER_SERVER on a background thread, using a Loader.xml written
 * into a temp folder, and serves a small site on a free loopback port. xUnit builds one
 * HTTP_SERVICE_FIXTURE for all tests of HttpServiceTests, so the module is loaded once and event
 * logs persist between tests. Tests use request, get and api to check status codes, headers and
 * bodies, and api XML sent to /HttpService.api. The constructor must see the loader's startup
 * event before loading the module. Dispose unloads it, then signals shutdown and joins the thread.
 * The SQL test also needs a PostgreSQL server reachable through ODBC_DSN.
 */
using System;
using System.Data.Odbc;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using Xunit;

namespace TalriVia.Tests
{
	/// <summary>
	/// Loads HttpService.dll through LOADER_SERVER's module-load call, as the loader does behind
	/// its licence check, with a site of a page, a folder, an ASP.NET web app, a disabled web app
	/// and a folder whose address filter denies 127.0.0.1.
	/// </summary>
	public class HTTP_SERVICE_FIXTURE : IDisposable
	{
		/// <summary>
		/// Used both in the SqlService section of Loader.xml and directly by the SQL test to create
		/// its table.
		/// </summary>
		public const string ODBC_DSN = "DRIVER={PostgreSQL Unicode};SERVER=127.0.0.1;PORT=5432;DATABASE=talrivia;UID=talrivia;PWD=talrivia";

		/// <summary>
		/// Set once the port is known. Request paths are appended to it as they are.
		/// </summary>
		public readonly string base_url;
		public readonly string dir = Path.Combine(Path.GetTempPath(), "HttpServiceTests." + Guid.NewGuid().ToString("N"));
		readonly LOADER_SERVER svr = new LOADER_SERVER();
		readonly Thread server_thread;
		/// <summary>
		/// Zero means no module was loaded: Dispose then skips the unload, and the first test
		/// asserts it is not zero.
		/// </summary>
		readonly int module_id;

		public HTTP_SERVICE_FIXTURE()
		{
			// CodeBase is a file URI, and LocalPath turns it into a path. Both the loaded module
			// and the DLLs copied into the web app come from this folder.
			string bin_dir = Path.GetDirectoryName(new Uri(typeof(LOADER_SERVER).Assembly.CodeBase).LocalPath);
			string site = Path.Combine(dir, "site");
			// index.html serves both "/" and "/index.html". The docs folder holds two files, one
			// with a non-ASCII name, for the listing test.
			Directory.CreateDirectory(Path.Combine(site, "docs"));
			File.WriteAllText(Path.Combine(site, "index.html"), "<html><body>home page</body></html>");
			File.WriteAllText(Path.Combine(site, "docs", "readme.txt"), "read me");
			File.WriteAllText(Path.Combine(site, "docs", "传真.txt"), "fax");
			Directory.CreateDirectory(Path.Combine(dir, "private"));
			File.WriteAllText(Path.Combine(dir, "private", "secret.html"), "secret");
			Directory.CreateDirectory(Path.Combine(dir, "off"));
			File.WriteAllText(Path.Combine(dir, "off", "page.html"), "off");
			// the web app's ApplicationHost loads the engine from the app's bin folder
			Directory.CreateDirectory(Path.Combine(dir, "app", "bin"));
			// The expression is evaluated server-side, so a body containing "aspx 42" shows that
			// the page ran rather than being sent as text.
			File.WriteAllText(Path.Combine(dir, "app", "default.aspx"), "<%@ Page Language=\"C#\" %><html><body>aspx <%= 6 * 7 %></body></html>");
			foreach (string dll in new string[] { "007_TalriVia.dll", "008_TalriVia.dll" })
				File.Copy(Path.Combine(bin_dir, dll), Path.Combine(dir, "app", "bin", dll));

			int port;
			// Binding to port 0 lets the system pick a free port. Closing the probe releases it
			// for the server to bind.
			Socket probe = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			probe.Bind(new IPEndPoint(IPAddress.Loopback, 0));
			port = ((IPEndPoint)probe.LocalEndPoint).Port;
			probe.Close();
			base_url = "http://127.0.0.1:" + port;

			string cfg_file = Path.Combine(dir, "Loader.xml");
			// One site rooted at "/" with browsing allowed, so /docs/ gets a listing. It has the
			// denied /private/ folder and two web apps: /app/ handling .aspx and /off/ disabled.
			// Event logs and the server's temp files go under the test folder, and SQL goes
			// through ODBC.
			File.WriteAllText(cfg_file,
				"<Configuration><Loader><LoadAsApplication>1</LoadAsApplication></Loader>" +
				"<HttpService><server_port>" + port + "</server_port><no_user_lookup>true</no_user_lookup>" +
				"<start_server_on_signal>-1</start_server_on_signal><temp_path>" + Path.Combine(dir, "temp") + "</temp_path>" +
				"<web_site><virtual_path>/</virtual_path><physical_path>" + site + "</physical_path><allow_browsing>true</allow_browsing>" +
				"<additional_virtual_folders><FB_VIRTUAL_FOLDER><virtual_path>/private/</virtual_path><physical_path>" + Path.Combine(dir, "private") + "</physical_path>" +
				"<ip_filter><deny_addresses><string>127.0.0.1</string></deny_addresses></ip_filter></FB_VIRTUAL_FOLDER></additional_virtual_folders>" +
				"<additional_web_apps>" +
				"<FB_WEB_APP><name>app</name><virtual_path>/app/</virtual_path><physical_path>" + Path.Combine(dir, "app") + "</physical_path><asp_net_extensions>.aspx</asp_net_extensions></FB_WEB_APP>" +
				"<FB_WEB_APP><name>off</name><enabled>false</enabled><virtual_path>/off/</virtual_path><physical_path>" + Path.Combine(dir, "off") + "</physical_path></FB_WEB_APP>" +
				"</additional_web_apps></web_site></HttpService>" +
				"<EventLogService><LogPath>" + Path.Combine(dir, "logs") + "</LogPath></EventLogService>" +
				"<SqlService><DefaultApi>ODBC</DefaultApi><OdbcDsn>" + ODBC_DSN + "</OdbcDsn></SqlService>" +
				"</Configuration>");

			// the loader answers GetModuleInfo from its first instance; in this test process that is ours
			LOADER_SERVER.ldr_server = svr;
			server_thread = new Thread(() => svr.loader_server(cfg_file, ""));
			server_thread.Start();
			// Waits until the loader has started before asking it to load a module.
			svr.m_startup_event.WaitOne();
			module_id = svr.module_load(Path.Combine(bin_dir, "HttpService.dll"), "HTTP service", "", "", LOADER_FILE_TYPE.UNKNOWN);
		}

		public void Dispose()
		{
			if (module_id != 0)
				svr.module_unload(module_id, "");
			// The shutdown event lets loader_server return, and Join waits for that, so the thread
			// does not outlive the fixture.
			svr.m_server_shutdown_event.Set();
			server_thread.Join();
		}

		public XmlDocument loader_log()
		{
			XmlDocument doc = new XmlDocument();
			// The loader's log path is derived from the config file's path.
			doc.Load(LOADER_SERVER.cvt_loader_cfg_name_to_log_name(Path.Combine(dir, "Loader.xml")));
			return doc;
		}

		public int module { get { return module_id; } }

		/// <summary>
		/// Auto-redirect is off so a test can see a 302 and its Location header. KeepAlive is off
		/// so each call uses its own connection. A body is sent as UTF-8 text/xml.
		/// </summary>
		public int request(string method, string path, string body, out string response_body, out WebHeaderCollection headers)
		{
			HttpWebRequest req = (HttpWebRequest)WebRequest.Create(base_url + path);
			req.Method = method;
			req.AllowAutoRedirect = false;
			req.KeepAlive = false;
			if (body != null)
			{
				byte[] bytes = Encoding.UTF8.GetBytes(body);
				req.ContentType = "text/xml";
				req.ContentLength = bytes.Length;
				using (Stream s = req.GetRequestStream())
					s.Write(bytes, 0, bytes.Length);
			}
			HttpWebResponse rsp;
			try
			{
				rsp = (HttpWebResponse)req.GetResponse();
			}
			catch (WebException e) when (e.Response != null)
			{
				rsp = (HttpWebResponse)e.Response;
			}
			using (rsp)
			using (StreamReader sr = new StreamReader(rsp.GetResponseStream()))
			{
				response_body = sr.ReadToEnd();
				headers = rsp.Headers;
				return (int)rsp.StatusCode;
			}
		}

		public int get(string path, out string response_body)
		{
			WebHeaderCollection headers;
			return request("GET", path, null, out response_body, out headers);
		}

		/// <summary>
		/// Asserts a 200 before parsing. A body that is not XML makes LoadXml throw.
		/// </summary>
		public XmlElement api(string request_xml)
		{
			string body;
			WebHeaderCollection headers;
			Assert.Equal(200, request("POST", "/HttpService.api", request_xml, out body, out headers));
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(body);
			return doc.DocumentElement;
		}
	}

	/// <summary>
	/// xUnit builds this class anew per test but passes the same fixture each time. Tests that
	/// write events use their own log names, such as TestLog, BatchLog and DebugLog.
	/// </summary>
	public class HttpServiceTests : IClassFixture<HTTP_SERVICE_FIXTURE>
	{
		readonly HTTP_SERVICE_FIXTURE http;

		public HttpServiceTests(HTTP_SERVICE_FIXTURE fixture)
		{
			http = fixture;
		}

		[Fact]
		public void Module_loads_through_the_loader()
		{
			Assert.NotEqual(0, http.module);
			Assert.Equal("Loaded", http.loader_log().SelectSingleNode("//Module/State").InnerText);
		}

		[Fact]
		public void Static_file_is_served()
		{
			string body;
			Assert.Equal(200, http.get("/index.html", out body));
			Assert.Contains("home page", body);
		}

		[Fact]
		public void Folder_root_serves_its_default_document()
		{
			string body;
			Assert.Equal(200, http.get("/", out body));
			Assert.Contains("home page", body);
		}

		[Fact]
		public void Folder_without_slash_is_redirected_and_listed()
		{
			string body;
			WebHeaderCollection headers;
			// A folder asked for without its trailing slash is redirected to the slash form, which
			// is then listed.
			Assert.Equal(302, http.request("GET", "/docs", null, out body, out headers));
			Assert.Equal("/docs/", headers["Location"]);
			Assert.Equal(200, http.request("GET", "/docs/", null, out body, out headers));
			Assert.Contains("readme.txt", body);
			// a name of multi-byte characters: Content-Length counts the body's bytes
			Assert.Equal(Encoding.UTF8.GetByteCount(body).ToString(), headers["Content-Length"]);
		}

		[Fact]
		public void Aspx_page_of_a_web_app_runs()
		{
			string body;
			Assert.Equal(200, http.get("/app/default.aspx", out body));
			Assert.Contains("aspx 42", body);
		}

		[Fact]
		public void Missing_file_is_404()
		{
			string body;
			Assert.Equal(404, http.get("/nothing.html", out body));
		}

		[Fact]
		public void Other_verb_on_a_file_is_405()
		{
			string body;
			WebHeaderCollection headers;
			// A body is sent with PUT on a static file, which the server answers 405.
			Assert.Equal(405, http.request("PUT", "/index.html", "<x/>", out body, out headers));
		}

		[Fact]
		public void Denied_address_is_403()
		{
			string body;
			Assert.Equal(403, http.get("/private/secret.html", out body));
		}

		[Fact]
		public void Disabled_web_app_is_410()
		{
			string body;
			Assert.Equal(410, http.get("/off/page.html", out body));
		}

		[Fact]
		public void Event_written_through_the_api_is_queried_back()
		{
			XmlElement rsp = http.api("<HttpService><EventLogService><WriteEvent><LogFile>TestLog</LogFile><Process>Tests</Process><Message>hello event</Message></WriteEvent></EventLogService></HttpService>");
			Assert.Equal("0", rsp.SelectSingleNode("EventLogService/WriteEventResponse/StatusNum").InnerText);
			// closing the log writes out what the open log still buffers
			rsp = http.api("<HttpService><EventLogService><CloseLog><LogFile>TestLog</LogFile></CloseLog></EventLogService></HttpService>");
			Assert.Equal("0", rsp.SelectSingleNode("EventLogService/CloseLogResponse/StatusNum").InnerText);

			// Without Count, the query returns the event just written. With Count 10, only 1 is
			// reported, as the log holds one event.
			rsp = http.api("<HttpService><EventLogService><QueryEvents><LogFile>TestLog</LogFile></QueryEvents></EventLogService></HttpService>");
			XmlNode ev = rsp.SelectSingleNode("EventLogService/QueryEventsResponse/Events/Event");
			Assert.Equal("hello event", ev.Attributes["Message"].Value);
			Assert.Equal("Tests", ev.Attributes["Process"].Value);

			// asking for more events than the log holds reports the ones there are
			rsp = http.api("<HttpService><EventLogService><QueryEvents><LogFile>TestLog</LogFile><Count>10</Count></QueryEvents></EventLogService></HttpService>");
			Assert.Equal("1", rsp.SelectSingleNode("EventLogService/QueryEventsResponse/Count").InnerText);
		}

		[Fact]
		public void Commands_of_one_api_request_are_each_answered()
		{
			XmlElement rsp = http.api("<HttpService><EventLogService>" +
				"<OpenLog><LogFile>BatchLog</LogFile></OpenLog>" +
				"<WriteEvent><LogFile>BatchLog</LogFile><Message>batch event</Message></WriteEvent>" +
				"<CloseLog><LogFile>BatchLog</LogFile></CloseLog>" +
				"<QueryLogs/>" +
				"<QueryEvents><LogFile>BatchLog</LogFile></QueryEvents>" +
				"</EventLogService></HttpService>");
			// Each command's answer is an element named after it plus "Response". The query after
			// CloseLog sees the event written in the same request.
			foreach (string name in new string[] { "OpenLog", "WriteEvent", "CloseLog", "QueryLogs", "QueryEvents" })
				Assert.NotNull(rsp.SelectSingleNode("//" + name + "Response"));
			Assert.Equal("batch event", rsp.SelectSingleNode("//QueryEventsResponse/Events/Event/@Message").Value);
		}

		[Fact]
		public void Write_event_with_debug_before_its_log_name_is_answered()
		{
			string body;
			WebHeaderCollection headers;
			// The request runs on a task with a 5 second limit, so a server that stops answering
			// fails the test instead of hanging it.
			Task<int> answer = Task.Run(() => http.request("POST", "/HttpService.api",
				"<HttpService><EventLogService><WriteEvent><Debug><a/></Debug><LogFile>DebugLog</LogFile><Message>m</Message></WriteEvent></EventLogService></HttpService>", out body, out headers));
			Assert.True(answer.Wait(5000), "no answer to a write with its debug first");
			Assert.Equal(200, answer.Result);
		}

		[Fact]
		public void Unknown_api_function_is_refused()
		{
			XmlElement rsp = http.api("<HttpService><EventLogService><Bogus/></EventLogService></HttpService>");
			// An unknown command is answered with StatusNum -1 directly under EventLogService, not
			// in a Response element.
			Assert.Equal("-1", rsp.SelectSingleNode("EventLogService/StatusNum").InnerText);
			Assert.Contains("Unknown command: Bogus", rsp.SelectSingleNode("EventLogService/Status").InnerText);
		}

		[Fact]
		public void Cut_off_api_request_is_answered()
		{
			string body;
			WebHeaderCollection headers;
			// Only checks that some answer arrives within 5 s; its status is not asserted.
			Task<int> answer = Task.Run(() => http.request("POST", "/HttpService.api", "<HttpService><EventLogService><WriteEvent><LogFile>vALog2", out body, out headers));
			Assert.True(answer.Wait(5000), "no answer to a cut-off request");
		}

		[Fact]
		public void Loader_module_info_lists_the_module()
		{
			// The fixture made its loader the static ldr_server, so this answer lists the
			// HttpService.dll it loaded.
			XmlElement rsp = http.api("<HttpService><LoaderService><GetModuleInfo/></LoaderService></HttpService>");
			XmlNode info = rsp.SelectSingleNode("LoaderService/GetModuleInfoResponse");
			Assert.Equal("0", info["StatusNum"].InnerText);
			Assert.Contains("HttpService.dll", info.InnerXml);
		}

		[Fact]
		public void Sql_query_reads_a_postgresql_table_through_odbc()
		{
			using (OdbcConnection con = new OdbcConnection(HTTP_SERVICE_FIXTURE.ODBC_DSN))
			{
				con.Open();
				using (OdbcCommand cmd = con.CreateCommand())
				{
					// ODBC_UTIL reads the SQL Server type names; PostgreSQL reports varchar as such, but int as int4
					cmd.CommandText = "DROP TABLE IF EXISTS http_svc_test; CREATE TABLE http_svc_test (id VARCHAR(8), name VARCHAR(32), price MONEY); INSERT INTO http_svc_test VALUES ('1', 'alpha', 1), ('2', 'beta', 2.5)";
					// DROP TABLE IF EXISTS lets the test run again against the same database.
					cmd.ExecuteNonQuery();
				}
			}

			// The Select picks id '2' and Count is 0. price has no Type, yet its MONEY value 2.5
			// comes back as "2.5", and exactly one record is returned.
			XmlElement rsp = http.api("<HttpService><SqlService><Query><Database>talrivia</Database><Table>http_svc_test</Table>" +
				"<Select>id = '2'</Select><Count>0</Count><Column><Name>id</Name><Type>STRING</Type></Column><Column><Name>name</Name><Type>STRING</Type></Column>" +
				"<Column><Name>price</Name></Column>" +
				"</Query></SqlService></HttpService>");
			XmlNode query = rsp.SelectSingleNode("SqlService/QueryResponse");
			Assert.Equal("0", query["StatusNum"].InnerText);
			Assert.Equal("beta", query.SelectSingleNode("Record/name").InnerText);
			Assert.Equal("2.5", query.SelectSingleNode("Record/price").InnerText);
			Assert.Single(query.SelectNodes("Record"));

			// ODBC_UTIL lists the table through the driver manager's own handles
			ODBC_UTIL db = new ODBC_UTIL();
			Assert.True(db.connect_to_server(HTTP_SERVICE_FIXTURE.ODBC_DSN, "talrivia"));
			Assert.Contains(db.get_tables(), t => t.get_str(DATABASE_UTIL.prop_Name) == "http_svc_test");
		}
	}
}
