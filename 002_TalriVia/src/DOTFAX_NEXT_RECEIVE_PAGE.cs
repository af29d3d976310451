using System;

namespace TalriVia
{
	/// <summary>
	/// Tells the far end that the received page was taken and the next one may follow.
	/// </summary>
	public class DOTFAX_NEXT_RECEIVE_PAGE
	{
	}
}
