using System;
using System.Text;

namespace TalriVia
{
	/// <summary>
	/// The IPFS session under a DotFax net session: whole reads of its next block, XML writes and
	/// the close, with the SHOW debug output of the port using it.
	/// </summary>
	public class DOTFAX_NET_SESSION
	{
		public IPFS_SESSION ipfs_session;
		public bool ipfs_session_open;
		// Replaced by the port's SHOW once the session has a port.
		public SHOW show = new SHOW();
		IPFS_ACTIVITY_LOG log;

		public DOTFAX_NET_SESSION(IPFS_SESSION ipfs_session, IPFS_ACTIVITY_LOG log)
		{
			this.ipfs_session = ipfs_session;
			this.log = log;
		}

		/// <summary>
		/// The next block (one XML packet, or the payload bytes waiting), waiting up to timeout_ms
		/// for it; null with type NONE on timeout or once the session is closed.
		/// </summary>
		public byte[] ipfs_read(out IPFS_DATA_TYPE type, int timeout_ms)
		{
			IPFS_TIMEOUT timeout = new IPFS_TIMEOUT(timeout_ms);
			int wait_ms;
			while (true)
			{
				IPFS_DATA_TYPE_INFO type_info;
				ipfs_session.peek_next_read(out type_info);
				if (type_info.length > 0)
				{
					byte[] data = new byte[type_info.length];
					if (ipfs_session.read(data, 0, data.Length, out type) == data.Length)
						return data;
				}
				if (ipfs_session.session_state == IPFS_SESSION_STATE.CLOSED ||
					(wait_ms = timeout_ms - timeout.get_elapsed_ticks()) <= 0)
					break;
				ipfs_session.action_event.WaitOne(wait_ms, false);
			}
			type = IPFS_DATA_TYPE.NONE;
			return null;
		}

		/// <summary>
		/// Writes one XML packet, waiting for room in the send buffer while the session is open.
		/// </summary>
		public void ipfs_write_xml(string xml_str)
		{
			byte[] xml = Encoding.UTF8.GetBytes(xml_str);
			while (ipfs_session.write(xml, 0, xml.Length, IPFS_DATA_TYPE.XML) != xml.Length)
			{
				if (ipfs_session.session_state != IPFS_SESSION_STATE.OPEN)
					FB_EXCEPTION.throw_fb_exception(DOTFAX_MSG_CLASS.INVALID_STATE);
				ipfs_session.action_event.WaitOne(1000, false);
			}
		}

		public void close(int flush_ms)
		{
			if (ipfs_session_open)
			{
				ipfs_session_open = false;
				ipfs_session.close_session(flush_ms);
			}
		}

		public string get_status_changed_str(string message_str, DOTFAX_PORT port, FAX_COMM fax_comm, FAX_STATUS fax_status)
		{
			StringBuilder sb = new StringBuilder(message_str);
			if (port != null)
				sb.AppendLine().Append(STRING_SERIALIZER.serialize_object_to_string("DOTFAX_PORT", port, typeof(DOTFAX_PORT)));
			if (fax_comm != null)
				sb.AppendLine().Append(STRING_SERIALIZER.serialize_object_to_string("FAX_COMM", fax_comm, typeof(FAX_COMM)));
			if (fax_status != null)
				sb.AppendLine().Append(STRING_SERIALIZER.serialize_object_to_string("FAX_STATUS", fax_status, typeof(FAX_STATUS)));
			return sb.ToString();
		}
	}
}
