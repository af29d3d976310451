/*
 * Probes the network for SIP endpoints by sending one OPTIONS request from a new UDP socket and
 * recording each host that answers. start sends the request and hands the socket to a background
 * thread. That thread and get_detected_devices share the detected list under its lock, so callers
 * can poll it while replies keep arriving.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;

namespace TalriVia
{
	/// <summary>
	/// Looks for SIP/T.38 fax gateways on the local network: sends a SIP OPTIONS request to the
	/// address in the program's config (SIPBrowseAddress, by default the SIP multicast group
	/// sip.mcast.net, 224.0.1.75:5060) and keeps every host that answers.
	/// </summary>
	internal class VOIPFAX_BROWSE
	{
		IPEndPoint sip_mcast = new IPEndPoint(IPAddress.Parse("224.0.1.75"), 5060);
		List<VOIPFAX_DEVICE> detected = new List<VOIPFAX_DEVICE>();
		UdpClient udp;

		public void start()
		{
			// Only the first call sends the request and starts a receiver.
			if (udp != null)
				return;
			XmlDocument cfg = new XmlDocument();
			if (System.IO.File.Exists(Program.main_xml_cfg_name))
				cfg.Load(Program.main_xml_cfg_name);
			XmlNode address_node = XmlDoc.GetElement(cfg, "SIPBrowseAddress");
			string[] address = (address_node == null ? "" : address_node.InnerText).Split(':');
			if (address[0].Length != 0)
				sip_mcast = new IPEndPoint(IPAddress.Parse(address[0]), address.Length > 1 ? int.Parse(address[1]) : 5060);
			// Port 0 lets the system pick the local port, which the Via header then carries.
			udp = new UdpClient(0);
			string local = ((IPEndPoint)udp.Client.LocalEndPoint).Port.ToString();
			// This gives 32 hex digits: the first 10 go to the branch and the next 8 to the From
			// tag.
			string call_id = Guid.NewGuid().ToString("N");
			string options = "OPTIONS sip:" + sip_mcast.Address + " SIP/2.0\r\n"
				+ "Via: SIP/2.0/UDP 0.0.0.0:" + local + ";branch=z9hG4bK" + call_id.Substring(0, 10) + "\r\n"
				+ "Max-Forwards: 70\r\n"
				+ "From: <sip:browse@0.0.0.0>;tag=" + call_id.Substring(10, 8) + "\r\n"
				+ "To: <sip:" + sip_mcast.Address + ">\r\n"
				+ "Call-ID: " + call_id + "\r\n"
				+ "CSeq: 1 OPTIONS\r\n"
				+ "Accept: application/sdp\r\n"
				+ "Content-Length: 0\r\n\r\n";
			byte[] bytes = Encoding.ASCII.GetBytes(options);
			udp.Send(bytes, bytes.Length, sip_mcast);

			Thread th = new Thread(receive_thread);
			th.IsBackground = true;
			th.Start();
		}

		void receive_thread()
		{
			try
			{
				while (true)
				{
					IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
					string reply = Encoding.ASCII.GetString(udp.Receive(ref from));
					if (!reply.StartsWith("SIP/2.0"))
						continue;
					VOIPFAX_DEVICE vd = new VOIPFAX_DEVICE();
					vd.IPAddress = from.Address.ToString();
					// If both headers appear, the later line wins.
					foreach (string line in reply.Split(new string[] { "\r\n" }, StringSplitOptions.None))
						if (line.StartsWith("Server:", StringComparison.OrdinalIgnoreCase) || line.StartsWith("User-Agent:", StringComparison.OrdinalIgnoreCase))
							vd.Description = line.Substring(line.IndexOf(':') + 1).Trim();
					lock (detected)
					{
						// The first reply from an address is kept and later ones from it are
						// dropped.
						if (!detected.Exists(d => d.IPAddress == vd.IPAddress))
							detected.Add(vd);
					}
				}
			}
			catch
			{
				// The socket was closed.
			}
		}

		/// <summary>
		/// Returns a copy taken under the lock, so callers can iterate it while the thread adds
		/// replies.
		/// </summary>
		public IEnumerable<VOIPFAX_DEVICE> get_detected_devices()
		{
			lock (detected)
				return detected.ToArray();
		}
	}
}
