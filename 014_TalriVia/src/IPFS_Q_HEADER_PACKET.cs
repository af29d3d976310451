using System;
using System.Runtime.InteropServices;
using System.Text;

namespace TalriVia
{
	/// <summary>
	/// Common head of the IPFS queue packets: the packet type and the byte length of the packet.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack=1)]
	internal struct IPFS_Q_HEADER_PACKET
	{
		public IPFS_Q_PACKET_TYPE packet_type;
		public UInt32 packet_length;

		public void dump(StringBuilder sb)
		{
			sb.AppendLine("HEADER:");

			sb.Append("packet_type=");
			sb.AppendLine(this.packet_type.ToString());

			sb.Append("packet_length=");
			sb.AppendLine(this.packet_length.ToString());
		}
	};
}
