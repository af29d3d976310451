using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;

namespace TalriVia
{
	/// <summary>
	/// Pack=1 keeps fields at their byte offsets with no padding, so packet_size matches the wire
	/// layout of the header plus status.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack=1)]
	    internal class IPFS_Q_ACK_PACKET
		{   
			/// <summary>
			/// Computed once from the marshalled layout; adding or reordering fields changes this
			/// size and the wire format.
			/// </summary>
			static public readonly int packet_size = Marshal.SizeOf(typeof(IPFS_Q_ACK_PACKET));
			public IPFS_Q_HEADER_PACKET hdr;
			public UInt32 status;

            public void dump(StringBuilder sb)
            {
                // Header fields are written first so every packet dump starts with the same common
                // section.
                this.hdr.dump(sb);

                sb.AppendLine(IPFS_CORE.NewLine + "ACK:");

                sb.Append("status=");
                sb.AppendLine(this.status.ToString());
            }
		};


	[StructLayout(LayoutKind.Sequential, Pack=1)]
	    internal class IPFS_Q_STATUS_PACKET
		{
			/// <summary>
			/// Marshalled size of header plus three 32-bit fields; it must stay in step with the
			/// peer's layout.
			/// </summary>
			static public readonly int packet_size = Marshal.SizeOf(typeof(IPFS_Q_STATUS_PACKET));
			public IPFS_Q_HEADER_PACKET hdr;
			public UInt32 status;
			public UInt32 txfer_type;
			public UInt32 txfer_value;

            public void dump(StringBuilder sb)
            {
                this.hdr.dump(sb);

                sb.AppendLine(IPFS_CORE.NewLine + "STATUS:");

                sb.Append("status=");
                sb.AppendLine(this.status.ToString());

                sb.Append("txfer_type=");
                sb.AppendLine(this.txfer_type.ToString());

                sb.Append("txfer_value=");
                sb.AppendLine(this.txfer_value.ToString());
            }
		};


	[StructLayout(LayoutKind.Sequential, Pack=1)]
		internal class IPFS_Q_CONTAINER_PACKET
		{
			static public readonly int packet_size = Marshal.SizeOf(typeof(IPFS_Q_CONTAINER_PACKET));

            /// <summary>
            /// Frame codes carried in the low 31 bits when the container holds a raw T.30 frame.
            /// </summary>
            public const int T30_NSF_FRAME = 32;
            public const int T30_DIS_FRAME = 128;

			public IPFS_Q_HEADER_PACKET hdr;
			public UInt32 container_type;
			public int length;

            public void dump(StringBuilder sb)
            {
                this.hdr.dump(sb);

                sb.AppendLine(IPFS_CORE.NewLine + "CONTAINER:");

                sb.Append("container_type=");
                // With the top bit clear the value is a plain container type name; with it set the
                // low bits are a T.30 frame code.
                if ((this.container_type & 0x80000000) == 0)
                {
                    sb.Append(this.container_type);
                    sb.Append(" (");
                    // Values with no matching enum member print as their number, so unknown types
                    // still dump without failing.
                    sb.Append(((IPFS_Q_CONTAINER_TYPE)this.container_type).ToString());
                    sb.AppendLine(")");
                }
                else
                {
                    // Strips the T30_MASK bit, so 0x80000080 prints as 128 (T30_DIS).
                    UInt32 t30 = this.container_type & 0x7FFFFFFF;
                    sb.Append(t30);

                    switch (t30)
                    {
                        case T30_NSF_FRAME:
                            sb.AppendLine(" (T30_NSF)");
                            break;

                        case T30_DIS_FRAME:
                            sb.AppendLine(" (T30_DIS)");
                            break;

                        default:
                            // Any other frame code is still labelled as a T.30 frame rather than
                            // rejected.
                            sb.AppendLine(" (T30 frame)");
                            break;
                    }   // switch()
                }   // if
                
                sb.Append("length=");
                sb.AppendLine(this.length.ToString());
            }
		};


	[StructLayout(LayoutKind.Sequential, Pack=1)]
		internal class IPFS_Q_END_PACKET
		{
			/// <summary>
			/// The end packet carries only a tag and no header, so its size is four bytes.
			/// </summary>
			static public readonly int packet_size = Marshal.SizeOf(typeof(IPFS_Q_END_PACKET));
			public UInt32 end_tag;
		};


	[System.Flags]
	public enum IPFS_DATA_TYPE : uint
		{
			Unknown=0,
			Stream =1,		// All data is just a stream of 0's and 1's for file I/O
			Packet =2,		// Application data is in packets.  Includes packet framing bits from the caller.
			XmlUtf8 =4,		// This is wrapped by Packet and will have raw Xml in UTF-8
									//    The raw xml can go to multiple protocols.

			Error_BufferTooSmallForPacket = 0x80000000,

			NONE = Unknown,
			PAYLOAD = Stream,
			XML = XmlUtf8 | Packet,
			HAS_NON_BLOCKING_DATA = XmlUtf8 | Packet		// A whole packet or XML block is ready to read.
		};
  
	public struct IPFS_DATA_TYPE_INFO
		{
			public IPFS_DATA_TYPE type;

			// payload length 
			// For XML this is the length of the XML as CHARACTERS not octets
			public int length;
		}
	
	public enum IPFS_TRANSFER_TYPE {Any, Realtime, Queue, Generic};
  
    [System.Flags]
	internal enum IPFS_ENROLL_ACTION : uint
        {
            None = 0,
            DynamicLogin = 1,
            AutoEnroll = 2,

            /// <summary>
            /// High-word values report outcomes and sit apart from the low-word request flags.
            /// </summary>
            AccountCreated = 0x00010000,

            AccountLogin = 0x00020000
        };


        public enum IPFS_RECEIVE_STATE 
        {
            AccountDefault = 0,
            EnableReceive = 1,
            DisableReceive = 2,
            INBOUND_SESSIONS = EnableReceive,
            NONE = DisableReceive
        };


    /// <summary>
    /// Controls when (if ever) we send logs to a server for analysis.
    /// </summary>
	public enum IPFS_UPLOAD_LOGS 
    {
        /// <summary>
        /// Marks a setting not yet read, distinct from an explicit Never.
        /// </summary>
        Uninitialized = -1,
        Never = 0,               ///<summary>Never send logs</summary>
        AfterErrors = 1,         ///<summary>Take zip file after any error in an IPFS session</summary>
        AfterAllSessions = 2     ///<summary>Take zip file after all sessions that have logs this period</summary>
    };

}
