/*
 * Ends a sent page through DOTFAX_SESSION.end_send_page, saying whether more pages follow and how
 * many lines it had.
 */
using System;

namespace TalriVia
{
	public class DOTFAX_END_SEND_PAGE
	{
		public bool more_pages_to_follow;
		public uint page_line_count;

		public DOTFAX_END_SEND_PAGE()
		{
		}

		public DOTFAX_END_SEND_PAGE(bool more_pages_to_follow, uint page_line_count)
		{
			this.more_pages_to_follow = more_pages_to_follow;
			this.page_line_count = page_line_count;
		}
	}
}
