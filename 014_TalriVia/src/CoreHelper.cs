using System;

namespace TalriVia
{
	public enum IPFS_SESSION_STATE 
	{
		/// <summary>
		/// Declared in connection order; code comparing states by value relies on this order.
		/// </summary>
		Unknown = -1,
		StartOutboundConnect = 0,
		WaitOutboundConnect,
		StartInboundConnect,
		WaitInboundConnect,
		Connected,
		StartClose,
		Closed,
		OPEN = Connected,
		CLOSED = Closed
	};

	[Flags]
	internal enum IPFS_SESSION_IO : uint 
	{
		IN_BUF = 1,              // Last read set some data in the buffer, up to the EOF
		OUT_BUF = 2,             // Data was being sent out the line
		READ = 4,                // A read is pending and should not generate another read
		WRITE = 8,               // A write is pending and should not generate another write
		DELAYED_CLOSE = 16,       // Client wants to keep the connection open after the write completes
								 //    So reads will need to be posted after the buffers clear
		ACTION_EVENT = 32,       // m_iocp requires a protocol event before any I/O or requeue
								 //    of the session block.
		ACCELERATION_DONE = 64,	 // Set after the first page

		DOWNSHIFT = 128			// First page had to back off due to line quality
	};
}
