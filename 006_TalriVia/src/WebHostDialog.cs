using System.IO;

namespace TalriVia
{
	internal static class WebHostDialog
	{
		/// <summary>
		/// True when the connection server's web folder holds the launch page (index.html).
		/// </summary>
		public static bool is_launchpad_hosted(DRIVERS_CONFIG.PORT_SERVER_XML.CON_SERV cs)
		{
			string www = cs.www_physical_path;
			return !string.IsNullOrEmpty(www) && File.Exists(Path.Combine(www, "index.html"));
		}
	}
}
