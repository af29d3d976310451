/*
 * Server kinds; their names are sent and parsed as ServerType text.
 */
namespace TalriVia
{
	internal partial class DRIVERS_CONFIG : System.Xml.XmlDocument
	{
		public enum PORT_SERVER_TYPE
		{
			CS,
			PS,
			QS,
			DS,
			ProvServ
		}
	}
}
