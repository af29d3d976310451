using System;
using porta_fax_dotnet;

namespace TalriVia
{
	/// <summary>
	/// What DOTFAX_COMMUNICATOR.init loads: the net client, the porta fax engine and the direct
	/// drivers, each when its use_ flag is set, and the porta fax DNIS and regex filter settings.
	/// The DotFax net server reads it from the DOTFAX_NET_SERVER section of its Port Server
	/// configuration, which the setup program (006) edits.
	/// </summary>
	public class DOTFAX_COMMUNICATOR_SETTINGS
	{
		public bool use_net_client;
		public DOTFAX_COMMUNICATOR_NET_SETTINGS net_settings;

		public bool use_porta_fax;
		public PORTA_FAX_CONFIG porta_fax_config = new PORTA_FAX_CONFIG();
		public bool use_diversion_as_dnis;
		public bool use_to_as_dnis;
		public string send_phone_number_filter_str;
		public string send_caller_id_filter_str;
		public string receive_phone_number_filter_str;
		public string receive_caller_id_filter_str;

		public bool load_and_use_direct_drivers;
		public string[] driver_names_to_load;
	}
}
