using System;

namespace TalriVia
{
	/// <summary>
	/// HTTP text exchanges of IPFS; log_http_stats turns on the logging of their statistics
	/// (the LogHttp setting).
	/// </summary>
	public class HTTP_TEXT_TAGLIST
	{
		public static bool log_http_stats = false;
	}
}
