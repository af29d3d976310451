using System;
using System.Threading;

namespace TalriVia
{
	/// <summary>
	/// The worker thread of one porta fax port. A session is handed over in start_session and
	/// the thread woken; it starts a pending send session and then runs the session's process
	/// callback (send_fax or receive_fax) to its end.
	/// </summary>
	internal class DOTFAX_PORTA_FAX_PORT
	{
		internal int port_number;
		internal DOTFAX_PORTA_FAX dotfax_porta_fax;
		internal Thread thread;
		internal AutoResetEvent thread_event;
		internal DOTFAX_PORTA_FAX_SESSION start_session;
		bool closing = false;

		internal DOTFAX_PORTA_FAX_PORT(int port_number, DOTFAX_PORTA_FAX dotfax_porta_fax)
		{
			this.port_number = port_number;
			this.dotfax_porta_fax = dotfax_porta_fax;
		}

		internal void open()
		{
			thread_event = new AutoResetEvent(false);
			thread = new Thread(thread_func);
			thread.Start();
		}

		internal void close()
		{
			if (thread != null)
			{
				closing = true;
				thread_event.Set();
				thread.Join();
				thread = null;
			}
		}

		void thread_func()
		{
			for (;;)
			{
				thread_event.WaitOne();
				if (closing)
					break;

				DOTFAX_PORTA_FAX_SESSION session = start_session;

				if (session == null)
					continue;
				try
				{
					if (session.start_send_session_params != null)
						session.start_send_session(session.start_send_session_params);
					session.process_callback(session);
				}
				catch
				{
					session.close();
				}
			}
		}
	}
}
