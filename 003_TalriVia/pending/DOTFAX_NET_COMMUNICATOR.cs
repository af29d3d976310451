using System;
using System.Xml;

namespace TalriVia
{
	/// <summary>
	/// Placeholder, until the net client is built (its own issue), for src/DOTFAX_NET_COMMUNICATOR.cs,
	/// which is left out of the build with src/DOTFAX_NET_COMMUNICATOR_SESSION.cs: the IPFS client
	/// they run on (IPFS_CLIENT, IPFS_CLIENT_SESSION, DOTFAX_NET_SESSION, DOTFAX_XML_SERIALIZER and
	/// DOTFAX_XML_DESERIALIZER) is not written yet. Only the members DOTFAX_COMMUNICATOR calls;
	/// settings.use_net_client then fails init with this message.
	/// </summary>
	public class DOTFAX_NET_COMMUNICATOR
	{
		const string NOT_BUILT = "The DotFax net client is not built yet";

		public void open(int receive_session_count, XmlNode ipfs_cfg_node)
		{
			FB_EXCEPTION.throw_fb_exception(NOT_BUILT);
		}

		public void close()
		{
		}

		public DOTFAX_SESSION start_send_port(DOTFAX_START_SEND_PORT start_send_port_params, bool uses_a_receive_session,
			DOTFAX_STATUS_CHANGED_CALLBACK status_changed_callback, DOTFAX_DEBUG_CALLBACK debug_callback, SHOW show)
		{
			FB_EXCEPTION.throw_fb_exception(NOT_BUILT);
			return null;
		}

		public void set_start_receive_port_callback(DOTFAX_START_RECEIVE_PORT_CALLBACK start_receive_port_callback)
		{
		}

		public void set_receive_state(bool can_receive)
		{
		}
	}
}
