/*
 * Exercises shared library parts one at a time. These are SIPTester (run both as a separate mono
 * process and as a form), FB_XML_SERIALIZER with FB_XML_DESERIALIZER, JSON_CONVERT in both
 * directions and on bad input, ExceptionDialog, FB_MSG send-error classes and FB_ERROR. The SIP
 * tests share start_sip_responder, a thread that answers one request on a loopback UdpClient.
 * run_sip_tester points the tester at that port and reads the XML result it writes to a temp file.
 * The timeout test binds a port and frees it again, so nothing answers there.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Xunit;

namespace TalriVia.Tests
{
	/// <summary>
	/// Public fields of several kinds (Size and Point structs, an enum, a bool, strings) for the
	/// serializer round trip. missing_path starts non-null, so reading back can show that a
	/// serialized null overwrites its default.
	/// </summary>
	public class SettingsLike
	{
		public Size form_size;
		public Point form_location;
		public FormWindowState form_window_state;
		public bool verbose_output;
		public string boston_path;
		public string missing_path = "default";
	}

	public class SharedLibTests
	{
		/// <summary>
		/// Folder of the test assembly, where SIPTester.exe is expected to lie.
		/// </summary>
		internal static string bin_dir = Path.GetDirectoryName(typeof(SharedLibTests).Assembly.Location);

		static XmlDocument run_sip_tester(string sip_host)
		{
			// GetTempFileName creates an empty file. The tester writes its XML result there and
			// its log to the same name plus ".log".
			string out_file = Path.GetTempFileName();
			var psi = new ProcessStartInfo("mono", "\"" + Path.Combine(bin_dir, "SIPTester.exe") + "\" SIPHOST=" + sip_host + " \"OUT=" + out_file + "\" \"LOGNAME=" + out_file + ".log\"");
			// Starts mono directly as a process rather than through the shell.
			psi.UseShellExecute = false;
			using (Process p = Process.Start(psi))
				Assert.True(p.WaitForExit(60000));
			XmlDocument doc = new XmlDocument();
			doc.Load(out_file);
			return doc;
		}

		// A SIP endpoint on loopback that answers one OPTIONS request with 200 OK.
		static Thread start_sip_responder(UdpClient udp)
		{
			// With no datagram for 20 s, Receive throws SocketException and the thread returns
			// without replying, so nothing waits on it indefinitely.
			udp.Client.ReceiveTimeout = 20000;
			Thread t = new Thread(() =>
			{
				IPEndPoint from = null;
				string request;
				// Receive fills in from with the sender, and the reply is sent back there.
				try { request = Encoding.ASCII.GetString(udp.Receive(ref from)); }
				catch (SocketException) { return; }
				StringBuilder sb = new StringBuilder("SIP/2.0 200 OK\r\n");
				// After splitting on CRLF, any leftover "\n" means a line ended in a bare LF.
				string[] lines = request.Split(new string[] { "\r\n" }, StringSplitOptions.None);
				// a request whose lines don't end in CRLF is no SIP request: no answer
				if (Array.Exists(lines, l => l.Contains("\n")))
					return;
				// Copies the Via, From, To, Call-ID and CSeq headers, as a SIP response echoes
				// these so the client can match it to its request.
				foreach (string line in lines)
					if (line.StartsWith("Via:") || line.StartsWith("From:") || line.StartsWith("To:") || line.StartsWith("Call-ID:") || line.StartsWith("CSeq:"))
						sb.Append(line).Append("\r\n");
				// The User-Agent value is what the SIPUserAgent check expects; the empty line ends
				// the headers.
				sb.Append("User-Agent: loopback-gateway\r\nContent-Length: 0\r\n\r\n");
				byte[] reply = Encoding.ASCII.GetBytes(sb.ToString());
				udp.Send(reply, reply.Length, from);
			});
			t.Start();
			return t;
		}

		[Fact]
		public void SIPTester_command_line_reports_OK_from_a_responding_endpoint()
		{
			// Port 0 lets the system choose a free port, which is read back from LocalEndPoint.
			using (UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
			{
				int port = ((IPEndPoint)udp.Client.LocalEndPoint).Port;
				Thread t = start_sip_responder(udp);
				XmlDocument doc = run_sip_tester("127.0.0.1:" + port);
				// The wait is bounded; the responder has normally answered before the tester
				// exits.
				t.Join(5000);
				Assert.Equal("OK", XmlDoc.GetElementText(doc.DocumentElement, "Status"));
				Assert.Equal("OK", XmlDoc.GetElementText(doc.DocumentElement, "SIPStatus"));
				Assert.Equal("loopback-gateway", XmlDoc.GetElementText(doc.DocumentElement, "SIPUserAgent"));
			}
		}

		[Fact]
		public void SIPTester_command_line_reports_a_timeout_when_nothing_answers()
		{
			int port;
			// Binding and then disposing yields a port known to be free, where nothing listens
			// afterwards.
			using (UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
				port = ((IPEndPoint)udp.Client.LocalEndPoint).Port;
			XmlDocument doc = run_sip_tester("127.0.0.1:" + port);
			Assert.Equal("Timeout waiting for response", XmlDoc.GetElementText(doc.DocumentElement, "Status"));
			// GetElementText gives null for an element that is absent.
			Assert.Null(XmlDoc.GetElementText(doc.DocumentElement, "SIPOptionsResponse"));
		}

		[Fact]
		public void SIPTester_window_shows_the_request_and_response()
		{
			using (UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
			using (SIPTester form = new SIPTester())
			{
				Thread t = start_sip_responder(udp);
				BindingFlags f = BindingFlags.Instance | BindingFlags.NonPublic;
				((TextBox)typeof(SIPTester).GetField("AddressTextBox", f).GetValue(form)).Text = "127.0.0.1:" + ((IPEndPoint)udp.Client.LocalEndPoint).Port;
				// The private click handler is invoked directly with a null sender; the address
				// box is filled first through reflection.
				typeof(SIPTester).GetMethod("TestButton_Click", f).Invoke(form, new object[] { null, EventArgs.Empty });
				t.Join(5000);
				string result = ((TextBox)typeof(SIPTester).GetField("ResultTextBox", f).GetValue(form)).Text;
				// The result text uses a "[Status]" heading followed by its value on the next
				// line.
				Assert.Contains("[Status]" + Environment.NewLine + "OK", result);
				Assert.Contains("SIP/2.0 200 OK", result);
			}
		}

		[Fact]
		public void FB_XML_SERIALIZER_output_reads_back_through_FB_XML_DESERIALIZER()
		{
			SettingsLike settings = new SettingsLike { form_size = new Size(640, 480), form_location = new Point(12, 34), form_window_state = FormWindowState.Maximized, verbose_output = true, boston_path = "C:\\Boston", missing_path = null };
			StringWriter sw = new StringWriter();
			// XmlTextWriter over a StringWriter; Close flushes everything into sw before it is
			// read.
			XmlTextWriter writer = new XmlTextWriter(sw);
			writer.WriteStartDocument();
			FB_XML_SERIALIZER.serialize_to_xml(settings, writer);
			writer.WriteEndDocument();
			writer.Close();

			SettingsLike read = new SettingsLike();
			XmlTextReader reader = new XmlTextReader(new StringReader(sw.ToString()));
			// MoveToContent skips the XML declaration, so the deserializer starts on the root
			// element.
			reader.MoveToContent();
			FB_XML_DESERIALIZER.deserialize_from_xml(read, reader);

			Assert.Equal(new Size(640, 480), read.form_size);
			Assert.Equal(new Point(12, 34), read.form_location);
			Assert.Equal(FormWindowState.Maximized, read.form_window_state);
			Assert.True(read.verbose_output);
			Assert.Equal("C:\\Boston", read.boston_path);
			// The null written for missing_path replaces the "default" value that the fresh
			// instance started with.
			Assert.Null(read.missing_path);
		}

		[Fact]
		public void JSON_CONVERT_turns_json_into_xml_and_back()
		{
			string json = "{\"fax\":{\"to\":\"5551234\",\"pages\":\"2\"}}";
			JSON_CONVERT.CONVERT_PARAMS p = new JSON_CONVERT.CONVERT_PARAMS();
			p.input_type = JSON_CONVERT.TYPE.Json;
			p.input_stream = new MemoryStream(Encoding.UTF8.GetBytes(json));
			p.input_stream_encoding = Encoding.UTF8;
			p.output_type = JSON_CONVERT.TYPE.Xml;
			p.output_stream = new MemoryStream();
			// UTF8Encoding(false) writes no byte order mark. With one, the decoded string would
			// start with U+FEFF and the exact comparison would fail.
			p.output_stream_encoding = new UTF8Encoding(false);
			JSON_CONVERT cvt = new JSON_CONVERT();
			Assert.True(cvt.convert(ref p), cvt.last_error_str);
			string xml = Encoding.UTF8.GetString(((MemoryStream)p.output_stream).ToArray());
			// The values stay strings ("2", not 2), so converting back yields the very same JSON
			// text.
			Assert.Equal("<fax><to>5551234</to><pages>2</pages></fax>", xml);

			JSON_CONVERT.CONVERT_PARAMS back = new JSON_CONVERT.CONVERT_PARAMS();
			back.input_type = JSON_CONVERT.TYPE.Xml;
			back.input_stream = new MemoryStream(Encoding.UTF8.GetBytes(xml));
			back.input_stream_encoding = Encoding.UTF8;
			back.output_type = JSON_CONVERT.TYPE.Json;
			back.output_stream = new MemoryStream();
			back.output_stream_encoding = new UTF8Encoding(false);
			Assert.True(cvt.convert(ref back), cvt.last_error_str);
			Assert.Equal(json, Encoding.UTF8.GetString(((MemoryStream)back.output_stream).ToArray()));
		}

		[Fact]
		public void JSON_CONVERT_rejects_input_that_is_not_json()
		{
			JSON_CONVERT.CONVERT_PARAMS p = new JSON_CONVERT.CONVERT_PARAMS();
			p.input_type = JSON_CONVERT.TYPE.Json;
			// Text with no braces, which the Json reader must refuse.
			p.input_stream = new MemoryStream(Encoding.UTF8.GetBytes("no braces here"));
			p.input_stream_encoding = Encoding.UTF8;
			p.output_type = JSON_CONVERT.TYPE.Xml;
			p.output_stream = new MemoryStream();
			JSON_CONVERT cvt = new JSON_CONVERT();
			Assert.False(cvt.convert(ref p));
			Assert.Contains("Unrecognized format", cvt.last_error_str);
		}

		[Fact]
		public void ExceptionDialog_opens_with_the_exception_text()
		{
			using (ExceptionDialog dialog = new ExceptionDialog(new InvalidOperationException("fax queue is stuck")))
			{
				Assert.NotNull(dialog.Icon);
				Assert.Contains("fax queue is stuck", dialog.ERROR.Text);
			}
		}

		[Fact]
		public void FB_MSG_classifies_send_errors_in_list_order()
		{
			// The four expected classes: 0 is SUCCESS, 311 ABORTED, 30237 NO_ANSWER, and 123456
			// NON_RETRYABLE.
			Assert.Equal(FB_SEND_ERROR_TYPE.SUCCESS, FB_MSG.get_send_error_type(0));
			Assert.Equal(FB_SEND_ERROR_TYPE.ABORTED, FB_MSG.get_send_error_type(311));
			Assert.Equal(FB_SEND_ERROR_TYPE.NO_ANSWER, FB_MSG.get_send_error_type(30237));
			Assert.Equal(FB_SEND_ERROR_TYPE.NON_RETRYABLE, FB_MSG.get_send_error_type(123456));
		}

		[Fact]
		public void FB_ERROR_from_a_message_enum_keeps_its_class_and_number()
		{
			FB_ERROR err = new FB_ERROR(GENERIC_MSG_CLASS.UNLOAD);
			// The class name comes from the enum type, the message name from the member, and the
			// number is the member's value as uint.
			Assert.Equal("GENERIC_MSG_CLASS", err.class_enum_name);
			Assert.Equal("UNLOAD", err.msg_enum_name);
			Assert.Equal((uint)GENERIC_MSG_CLASS.UNLOAD, err.error_number);
			Assert.StartsWith("Unknown message number", err.error_message);
		}
	}
}
