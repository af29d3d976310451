using porta_fax_dotnet;

namespace TalriVia
{
	/// <summary>
	/// The DOTFAX_NET_SERVER section of the Port Server configuration, read by FB_XML_DESERIALIZER.
	/// </summary>
	public class DOTFAX_NET_SERVER_CONFIG
	{
		public bool use_porta_fax;
		public PORTA_FAX_CONFIG porta_fax_config = new PORTA_FAX_CONFIG();
	}
}
