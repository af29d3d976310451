using System;

namespace TalriVia
{
	/// <summary>
	/// The receiver's answer to an incoming call: its CSID, what it takes, and an optional NSF.
	/// </summary>
	public class DOTFAX_ACCEPT_RECEIVE
	{
		public string local_csid;
		public FAX_TRANSFER_TYPES allowed_transfer_types;
		public FAX_IMAGE_TYPES allowed_image_types;
		public byte[] nsf;

		public DOTFAX_ACCEPT_RECEIVE()
		{
		}

		public DOTFAX_ACCEPT_RECEIVE(string local_csid, FAX_TRANSFER_TYPES allowed_transfer_types, FAX_IMAGE_TYPES allowed_image_types)
		{
			this.local_csid = local_csid;
			this.allowed_transfer_types = allowed_transfer_types;
			this.allowed_image_types = allowed_image_types;
		}
	}
}
