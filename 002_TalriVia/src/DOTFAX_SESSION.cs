using System;
using System.Threading;

namespace TalriVia
{
	/// <summary>
	/// One fax call on one port, whatever the back end (direct driver, porta fax or net client).
	/// The back ends derive from it; the communicator and the plug-in drive a call only through
	/// these members.
	/// </summary>
	public abstract class DOTFAX_SESSION
	{
		public DOTFAX_PORT port;
		public string debug_image_base_name;

		protected DOTFAX_SESSION(DOTFAX_PORT port)
		{
			this.port = port;
		}

		public abstract SHOW show { get; set; }
		public abstract AutoResetEvent wait_event { get; }
		public abstract bool aborting { get; set; }
		public abstract uint audio_read_buffer_count { get; }

		public abstract void update_status();
		public abstract void wait_and_update_status();
		public abstract void write(DOTFAX_WRITE write);
		public abstract byte[] read();
		public abstract byte[] read_audio_data();
		public abstract void end_send_page(DOTFAX_END_SEND_PAGE end_send_page);
		public abstract void next_receive_page(DOTFAX_NEXT_RECEIVE_PAGE next_receive_page);
		public abstract void accept_receive(DOTFAX_ACCEPT_RECEIVE accept_receive);

		public virtual void close()
		{
		}

		/// <summary>
		/// Mirrors page data to a debug image named from debug_image_base_name. No debug image
		/// folder is configured anywhere in the product, so nothing is written.
		/// </summary>
		protected void write_debug_page(byte[] data, int offset, int count)
		{
		}
	}
}
