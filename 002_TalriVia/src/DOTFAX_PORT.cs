using System;

namespace TalriVia
{
	/// <summary>
	/// A fax port as the session layer sees it: the device it runs on and the fax_comm call and
	/// status records of the current call. Public fields and a parameterless constructor, as it
	/// travels as XML between the net client and server.
	/// </summary>
	public class DOTFAX_PORT
	{
		public DOTFAX_PORT_DEVICE device;
		public FAX_COMM fax_comm;
		public FAX_STATUS fax_status;

		public DOTFAX_PORT()
		{
		}

		public DOTFAX_PORT(string driver_name, FAX_DEVICE fax_device)
		{
			device = new DOTFAX_PORT_DEVICE(driver_name, fax_device);
		}
	}
}
