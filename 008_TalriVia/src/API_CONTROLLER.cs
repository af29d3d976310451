/******************************************************************
 @doc
 @module APIController.cs | Implementation of the <c API_CONTROLLER> class.

 @head3 List of Classes: |
 @index class | API_CONTROLLER

 @end
**********************************************************************/

namespace TalriVia
{
	using System.Threading;

	/// <summary>
	/// Summary description for API_CONTROLLER.
	/// </summary>
	public class API_CONTROLLER
	{
		/// <summary>
		/// Number of calls in progress; it never drops below zero.
		/// </summary>
		private int api_call_count = 0;
		private bool shutdown_now = false;

		public bool enter_api_if_ok ()
		{
			lock (this)
			{
				// Once shutdown starts, new calls are refused.
				if (shutdown_now)
					return false;
				++api_call_count;
			}
			return true;
		}
		public void exit_api ()
		{
			lock (this)
			{
				if (api_call_count > 0)
					--api_call_count;
			}
		}
		public void shutdown_api ()
		{
			// Waits for running calls to finish for at most about ten seconds (20 tries of 500
			// ms), then returns even if calls are still running.
			for (int i=0; i<20; ++i)
			{
				lock (this)
				{
					shutdown_now = true;
					if (api_call_count == 0)
						break;
				}
				Thread.Sleep (500);
			}
		}

	}
}
