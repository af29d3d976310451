/*
 * Static server-wide counters for threads, TCP connections and requests, with current, peak and
 * total values.
 */
#pragma warning disable CS1591

namespace TalriVia
{
	public class FB_WEBSITE_STATS
	{
		public static object	lock_object = new object();

		public static uint		CurrentThreadCount = 0;
		public static uint		PeakThreadCount = 0;

		/// <summary>
		/// Closing a connection decrements this under lock_object and resets it to 0 if it would
		/// wrap below zero.
		/// </summary>
		public static uint		CurrentTcpCount = 0;
		public static uint		PeakTcpCount = 0;			// also count of HTTP/1.1 keepalives
		public static uint		TcpAccepted = 0;			// (a.k.a. "Total connections made")

		public static uint		CurrentRequestCount = 0;
		public static uint		PeakRequestCount = 0;
		public static uint		RequestsProcessed = 0;
	}
}
