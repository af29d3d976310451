using System;

namespace TalriVia
{
	/// <summary>
	/// The device a DOTFAX_PORT runs on: the driver that owns it and its fax_comm device record.
	/// </summary>
	public class DOTFAX_PORT_DEVICE
	{
		public string driver_name;
		public FAX_DEVICE fax_device;

		public DOTFAX_PORT_DEVICE()
		{
		}

		public DOTFAX_PORT_DEVICE(string driver_name, FAX_DEVICE fax_device)
		{
			this.driver_name = driver_name;
			this.fax_device = fax_device;
		}
	}
}
