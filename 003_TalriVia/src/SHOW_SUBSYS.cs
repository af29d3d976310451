using System;

namespace TalriVia
{
	/// <summary>
	/// The debug subsystem a net port's SHOW channel is opened for; it takes the ring3 buffer
	/// size argument of SHOW.open, and the net client keeps no ring3 buffer.
	/// </summary>
	public static class SHOW_SUBSYS
	{
		public const uint SHOW_SUBSYS_FAX_NET_CLIENT = 0;
	}

	/// <summary>
	/// The output format of a SHOW channel; it takes the console scroll back size argument of
	/// SHOW.open, where 0 keeps the console's default.
	/// </summary>
	public static class SHOW_FORMAT
	{
		public const uint SHOW_FORMAT_DEFAULT = 0;
	}
}
