using System;

#pragma warning disable CS1591

namespace TalriVia
{
	/// <summary>
	/// Millisecond timer built on Environment.TickCount, masked to 31 bits so wraparound still
	/// gives a non-negative elapsed time.
	/// </summary>
	public struct HTTP_TIMEOUT
	{
		private int		timeout_start_ticks;
		public int		timeout_ms;

		//---------------------------------------------------------------------------

		public HTTP_TIMEOUT(int timeout_ms)
		{
			this.timeout_start_ticks = Environment.TickCount & int.MaxValue;
			this.timeout_ms = timeout_ms;
		}

		public void reset(int timeout_ms)
		{
			this.timeout_start_ticks = Environment.TickCount & int.MaxValue;
			this.timeout_ms = timeout_ms;
		}

		public bool timeout()
		{
			// Masking the difference handles wraparound: start 0x7FFFFFF0, now 0x10 gives
			// (0x10-0x7FFFFFF0)&MaxValue = 0x20 = 32 ms.
			return ((Environment.TickCount & int.MaxValue) - timeout_start_ticks & int.MaxValue) >= timeout_ms;
		}

		// Can't see why this one might be useful.
		public bool timeout(int current_tick_count)
		{
			return ((current_tick_count - timeout_start_ticks) & int.MaxValue) >= timeout_ms;
		}

		public int get_elapsed_ticks()
		{
			return ((Environment.TickCount & int.MaxValue) - timeout_start_ticks) & int.MaxValue;
		}

		// Use this version if you need to use the count for other time checks, and
		// there's an element that needs a more accurate timing.
		public int get_elapsed_ticks(int current_tick_count)
		{
			return (current_tick_count - timeout_start_ticks) & int.MaxValue;
		}

		public static int get_current_tick_count()
		{
			return Environment.TickCount & int.MaxValue;
		}
	}
}
