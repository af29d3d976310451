using System;

namespace TalriVia
{
	/// <summary>
	/// The send and receive bits of a direct port's FAX_DEVICE mode.
	/// </summary>
	[Flags]
	public enum DOTFAX_PORT_MODE : byte
	{
		DOTFAX_PORT_MODE_SEND = (byte)FAX_DEVICE_MODE.SEND_CAPABLE_MASK,
		DOTFAX_PORT_MODE_RECEIVE = (byte)FAX_DEVICE_MODE.RECEIVE_CAPABLE_MASK
	}
}
