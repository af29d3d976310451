using System;

namespace TalriVia
{
	/// <summary>
	/// Net client ports by direction, and where their debug output goes ("CONSOLE", "FILE", or
	/// anything else for none).
	/// </summary>
	public class DOTFAX_COMMUNICATOR_NET_SETTINGS
	{
		public int send_port_count;
		public int send_and_receive_port_count;
		public int receive_port_count;
		public string debug_show_output_str;
		public string debug_show_file_path;
	}
}
