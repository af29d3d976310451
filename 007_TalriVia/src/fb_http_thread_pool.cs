using System.Collections.Generic;
using System.Threading;

#pragma warning disable CS1591

namespace TalriVia
{
	/// <summary>
	/// One pooled worker; m_thread_start and m_start_data are set by the pool before the action
	/// event wakes the thread.
	/// </summary>
	class HTTP_THREAD
	{
		public delegate void THREAD_START(HTTP_THREAD thread);

		public HTTP_THREAD.THREAD_START?	m_thread_start;
		public object?						m_start_data;

#pragma warning disable CS8618, CS0649

		public Thread						m_thread;
		public ManualResetEvent				m_shutdown_event;		// Just when thread is closing
		public AutoResetEvent				m_action_event;			// When we need to put thread from Queue to Work
		public string						m_thread_name;

#pragma warning restore CS8618, CS0649

		//---------------------------------------------------------------------------

		public void open_events()
		{
			m_shutdown_event = new ManualResetEvent(false);
			m_action_event = new AutoResetEvent(false);
		}

		public void start_for_pool(ParameterizedThreadStart entry_point, int thread_stack_size)
		{
			m_thread = new Thread(entry_point,
				thread_stack_size);
			m_thread.IsBackground = true;
			m_thread.Name = m_thread_name;
			m_thread.Start(this);
		}

		//---------------------------------------------------------------------------

		public void stop()
		{
			try
			{
				if (m_shutdown_event is not null && m_thread is not null)
				{
					m_shutdown_event.Set();
					// Gives the thread 250 ms to see the shutdown event before Thread.Abort forces
					// it down.
					if (!m_thread.Join(250))
						m_thread.Abort();
				}
			}
			catch { }
			m_thread = null;
		}

		public void close_events()
		{
			if (m_shutdown_event is not null)
			{
				m_shutdown_event.Close();
				m_shutdown_event = null;
			}

			if (m_action_event is not null)
			{
				m_action_event.Close();
				m_action_event = null;
			}
		}
	}

	//---------------------------------------------------------------------------

	class HTTP_THREAD_POOL
	{
		private List<HTTP_THREAD>	all_threads = new();		// for diagnostics and orderly shutdown
		private Queue<HTTP_THREAD>	free_list = new();			// for threads that are waiting for a job to come in
		private uint				next_thread_num;			// for making names that help in debugging
		private int					thread_stack_size;

		//---------------------------------------------------------------------------

		public HTTP_THREAD_POOL(int thread_stack_size, int initial_thread_count)
		{
			this.thread_stack_size = thread_stack_size;
			if (initial_thread_count > 0)
			{
				int count = initial_thread_count;
				// Holding the lock while starting threads keeps them from adding themselves to
				// free_list until all are created.
				lock (this)
				{
					while (count-- > 0)
						start(null, null);
				}

				// Wait for all initial threads to get into the idle queue
				while (true)
				{
					Thread.Sleep(10);
					lock (this)
					{
						if (free_list.Count >= initial_thread_count)
							break;
					}
				}
			}
		}   // HTTP_THREAD_POOL

		//---------------------------------------------------------------------------

		public HTTP_THREAD start(HTTP_THREAD.THREAD_START?	thread_start,
								 object? start_data)
		{
			HTTP_THREAD? thread;
			bool starting_new = false;

			lock (this)
			{
				if (free_list.Count > 0)		// idle thread available?
				{
					thread = free_list.Dequeue();
				}
				else
				{
					// Start a new thread
					all_threads.Add(thread = new HTTP_THREAD());
					thread.m_thread_name = "HTTPSVR_" + next_thread_num.ToString("X");
					++next_thread_num;
					starting_new = true;
				}
			}

			// Outside of locked code...

			thread.m_thread_start = thread_start;
			thread.m_start_data = start_data;

			// A dequeued thread is blocked in WaitAny; setting the action event runs it with the
			// new start routine set above.
			if (!starting_new)			// We already have a pooled thread running, so just set the action event.
				thread.m_action_event.Set();
			else
			{
				thread.open_events();
				thread.start_for_pool(thread_home_base, thread_stack_size);
			}

			return thread;
		}   // start

		// Pick a routine to call, call it, then recycle this thread until the next call.
		private void thread_home_base(object? obj)
		{
			HTTP_THREAD thread = (HTTP_THREAD)obj!;

			WaitHandle[] wait_array = new WaitHandle[2];
			wait_array[0] = thread.m_shutdown_event;
			wait_array[1] = thread.m_action_event;

			while (true)
			{
				try
				{
					thread.m_thread_start?.Invoke(thread);			// start new thread off doing something
				}
				catch { }

				try
				{
					// Think carfully before touching any of these lines!  Put this thread into free list BEFORE waiting for
					// an action.  And reset the action event after the return call and before this thread is enqueued
					// (i.e. make threads available again).
					// This thread is going back into the thread pool waiting for the action event.
					// Setting to NULL here should make the debugger highlight crashes in spots
					// where this thread wasn't supposed to be doing anything.
					thread.m_thread_start = null;
					// Reset comes before the enqueue: once queued, start() may Set the event at
					// any moment, and resetting after that would lose the wakeup and stall the
					// thread.
					thread.m_action_event.Reset();
					lock (this)
					{
						free_list.Enqueue(thread);		// recycle
					}
				}
				catch { }

				// Wait for next action
				if (WaitHandle.WaitAny(wait_array) == 0)
				{
					break;								// shutdown!
				}
			}
		}   // thread_home_base

		//---------------------------------------------------------------------------

		public void signal_all_threads_to_stop()
		{
			HTTP_THREAD[] threads = get_pooled_threads();
			foreach (HTTP_THREAD thread in threads)
			{
				try
				{
					thread.m_shutdown_event?.Set();
				}
				catch { }
			}
		}

		public void close_all_events()
		{
			HTTP_THREAD[] threads = get_pooled_threads();
			foreach (HTTP_THREAD thread in threads)
			{
				thread.stop();
				thread.close_events();
			}
			// Called after the threads were stopped, so no worker re-enqueues itself during the
			// clears.
			all_threads.Clear();
			free_list.Clear();
		}

		private HTTP_THREAD[] get_pooled_threads()
		{
			HTTP_THREAD[] all;
			lock (this)
			{
				all = all_threads.ToArray();
			}
			return all;
		}
	}
}
