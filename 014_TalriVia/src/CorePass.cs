/*
 * Numeric codes for the queued packet protocol: packet, message and document kinds, fax format
 * bits, status and container kinds, and capability bits.
 */
using System;

namespace TalriVia
{
	internal enum IPFS_Q_PACKET_TYPE : uint
		{
		BEGIN_DOC = 1,
		/// <summary>
		/// Implicit values count up from 1, so CONTAINER is 7.
		/// </summary>
		NEXT_PAGE,
		END_DOC,
		CHANGE_DOC,
		ACK,
		STATUS,
		CONTAINER,
		END = 0xffffffff
		};


	public enum IFPS_Q_MSG_TYPE : UInt32
		{
			FAX = 1,
			SUCCESS_NOTIFICATION,
			FAILURE_NOTIFICATION
		};


	public enum IFPS_Q_DOC_TYPE : UInt32
		{
			FAX = 1
		};


	[Flags]
	internal enum IPFS_Q_FAX : UInt32
		{
			G31D = 1,
			G32D = 2,
			G4 = 4,
			JBIG = 8,
			JPEG = 16,
			COLOR = 32,
			BPP8 = 64,
			BPP24 = 128,
			COARSE = 256,
			FINE = 512,
			DPI_200H_400V = 1024,
			DPI_300H_300V = 2048,
			DPI_400H_400V = 4096
		};


	internal enum IPFS_Q_STATUS_TXFER_TYPE : UInt32
		{
			PAGES = 1
		};


	internal enum IPFS_Q_CONTAINER_TYPE : UInt32
		{
			T30_CSI = 1,
			T30_TSI = 2,
			/// <summary>
			/// When this bit is set, IPFS_Q_CONTAINER_PACKET.dump reads the low 31 bits as a T30
			/// frame code.
			/// </summary>
			T30_MASK = 0x80000000
		};


	[Flags]
	public enum IPFS_Q_CAPABILITIES
		{
			JBIG         = 1,
			JPEG         = 2,
			COLOR        = 4,
			RES_200_400  = 8,
			RES_300_300  = 16,
			RES_400_400  = 32
		};
}
