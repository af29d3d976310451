using porta_fax_dotnet;

namespace TalriVia
{
	/// <summary>
	/// One row of the SIP remotes grid, over the engine's remote.
	/// </summary>
	internal class SIPRemote
	{
		public PORTA_FAX_SIP_REMOTE Remote { get; set; }

		public SIPRemote(PORTA_FAX_SIP_REMOTE remote)
		{
			Remote = remote;
		}

		public string GatewayAddress { get { return Remote.gateway_address_str; } }
		public uint Capacity { get { return Remote.capacity; } }
		public string UserName { get { return Remote.user_name_str; } }
		public string Password { get { return string.IsNullOrEmpty(Remote.password_str) ? string.Empty : "********"; } }
	}
}
