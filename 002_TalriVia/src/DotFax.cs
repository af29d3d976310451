using System;

using porta_fax_dotnet;

namespace TalriVia
{
	/// <summary>
	/// Flag values sent to a port's direct thread; they can be combined, so a dial and a release
	/// can go in one command.
	/// </summary>
	[Flags]
	internal enum DOTFAX_DIRECT_THREAD_CMDS
	{
		DIAL_MASK = 2,
		// Telling the send port thread to close does not work.
		// The thread cannot shutdown until the next command arrives.
		// So, we might as well pass it a value that says we need
		// to release the direct thread when the port is done.
		RELEASE_SESSION_MASK = 1,
	}

	/// <summary>
	/// Both image delegates take a raw buffer pointer and a size, and return an int for the host to
	/// interpret.
	/// </summary>
	public delegate int READ_IMAGE_DELEGATE(IntPtr buffer_ptr, int buffer_size);
	public delegate int WRITE_IMAGE_DELEGATE(IntPtr buffer_ptr, int buffer_count);

	public delegate void DOTFAX_STATUS_CHANGED_CALLBACK(DOTFAX_SESSION session);
	/// <summary>
	/// Returning false refuses the incoming call; the session is then closed and the port is not
	/// started.
	/// </summary>
	public delegate bool DOTFAX_START_RECEIVE_PORT_CALLBACK(DOTFAX_SESSION session, out DOTFAX_STATUS_CHANGED_CALLBACK status_changed_callback, out DOTFAX_PROCESS_CALLBACK process_callback, out DOTFAX_DEBUG_CALLBACK debug_callback);
	public delegate void DOTFAX_DEBUG_CALLBACK(DOTFAX_SESSION session, string str);
	public delegate void DOTFAX_NET_SERVER_LOG_WRITE_CALLBACK(string str);
	public delegate void DOTFAX_PROCESS_CALLBACK(DOTFAX_SESSION session);

	[Flags]
	internal enum DOTFAX_PORTA_FAX_SESSION_MODE
	{
		/// <summary>
		/// Bit flags for one session's state. Each value is a distinct bit so several states can be
		/// held in one mode field at once.
		/// </summary>
		HOLDUP_MODE_VALID_MASK = 0x00000001,
		NEED_RELEASE_HOLDUP_MASK = 0x00000002,
		START_END_SESSION_CALLED_MASK = 0x00000004,
		SESSION_STARTED_MASK = 0x00000008,
		CLOSE_DONE_MASK = 0x00000010,
		HAVE_RECEIVE_IMAGE_DATA_MASK = 0x00000020,
		NEED_SEND_IMAGE_DATA_MASK = 0x00000040,
		NEED_START_SESSION_END_MASK = 0x00000080,
		SENDING_MASK = 0x00000100,
		RECEIVING_MASK = 0x00000200,
	}
}
