using System;

namespace TalriVia
{
	/// <summary>
	/// What a send needs: the number to dial, what may be sent, the identities to send, and
	/// optionally the driver and device to send on (null or empty: any).
	/// </summary>
	public class DOTFAX_START_SEND_PORT
	{
		public string dial_number;
		public FAX_TRANSFER_TYPES allowed_transfer_types;
		public FAX_IMAGE_TYPES allowed_image_types;
		public FAX_IMAGE_TYPES[] allowed_image_types_array;
		public string local_csid;
		public string sub_address;
		public string caller_id;
		public bool sniffer_mode;
		public bool dont_use_dial_prefix;
		public string desired_driver_name;
		public string desired_device_name;
		public string sip_user_name_str;
		public string sip_password_str;
		public string sip_custom_tags_str;

		public DOTFAX_START_SEND_PORT()
		{
		}

		public DOTFAX_START_SEND_PORT(string dial_number, FAX_TRANSFER_TYPES allowed_transfer_types, FAX_IMAGE_TYPES allowed_image_types,
			string local_csid, string sub_address, string caller_id, bool dont_use_dial_prefix, string desired_driver_name, string desired_device_name)
		{
			this.dial_number = dial_number;
			this.allowed_transfer_types = allowed_transfer_types;
			this.allowed_image_types = allowed_image_types;
			this.local_csid = local_csid;
			this.sub_address = sub_address;
			this.caller_id = caller_id;
			this.dont_use_dial_prefix = dont_use_dial_prefix;
			this.desired_driver_name = desired_driver_name;
			this.desired_device_name = desired_device_name;
		}
	}
}
