/*
 * Holds a content type plus attachment and no-cache flags, both false by default.
 */
using System.Security;

#pragma warning disable CS1591

namespace TalriVia
{
	internal class FB_CACHED_EXTENSION
	{
		public string	content_type;
		public bool		send_as_attachment = false;
		public bool		browser_should_not_cache = false;
	}
}
