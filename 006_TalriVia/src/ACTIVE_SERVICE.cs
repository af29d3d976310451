namespace TalriVia
{
	/// <summary>
	/// A fax service: a loader instance named after its configuration file.
	/// </summary>
	internal class ACTIVE_SERVICE
	{
		public string service_name;
		/// <summary>
		/// Full path of the loader configuration, as listed in Global.xml.
		/// </summary>
		public string loader_cfg_filename;
	}
}
