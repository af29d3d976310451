using System;

namespace TalriVia
{
	/// <summary>
	/// Debug text from the far end of a net session.
	/// </summary>
	public class DOTFAX_DEBUG
	{
		public string debug_str;
	}
}
