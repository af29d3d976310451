/*
 * Declares the delegate types through which the fax communicator hands receive setup, send-page
 * images, received-page data, status changes, completion, initialization results and debug text to
 * application code. It also declares a flags enum of port modes. The receive-start callback pairs
 * with the others by returning several of them through its out parameters.
 */
using System;
using TalriVia;

namespace TalriVia
{
	/// <summary>
	/// Besides the bool result, its out parameters return an application object, an accept choice
	/// and handlers matching the delegates declared below.
	/// </summary>
	public delegate bool DOTFAX_COMMUNICATOR_START_RECEIVE_CALLBACK(
		DOTFAX_COMMUNICATOR_PORT dotfax_communicator_port,
		out Object app_object, out DOTFAX_ACCEPT_RECEIVE accept_receive,
		out DOTFAX_COMMUNICATOR_STATUS_CHANGED_CALLBACK status_changed_callback,
		out DOTFAX_COMMUNICATOR_FAX_DONE_CALLBACK fax_done_callback,
		out DOTFAX_COMMUNICATOR_DEBUG_CALLBACK debug_callback,
		out DOTFAX_COMMUNICATOR_START_RECEIVE_PAGE_CALLBACK start_receive_page_callback,
		out DOTFAX_COMMUNICATOR_WRITE_RECEIVE_PAGE_IMAGE_CALLBACK write_receive_page_image_callback
	);

	/// <summary>
	/// Both image types come back through out parameters, one for the header and one for the page
	/// body.
	/// </summary>
	public delegate bool DOTFAX_COMMUNICATOR_START_SEND_PAGE_CALLBACK(
		DOTFAX_COMMUNICATOR_PORT dotfax_communicator_port,
		out FAX_IMAGE_TYPES header_image_types, out FAX_IMAGE_TYPES page_image_types
	);

	public delegate uint DOTFAX_COMMUNICATOR_READ_SEND_HEADER_IMAGE_CALLBACK(
		DOTFAX_COMMUNICATOR_PORT dotfax_communicator_port, byte[] buffer
	);

	public delegate uint DOTFAX_COMMUNICATOR_READ_SEND_PAGE_IMAGE_CALLBACK(
		DOTFAX_COMMUNICATOR_PORT dotfax_communicator_port, byte[] buffer
	);

	public delegate void DOTFAX_COMMUNICATOR_START_RECEIVE_PAGE_CALLBACK(
		DOTFAX_COMMUNICATOR_PORT dotfax_communicator_port, FAX_IMAGE_TYPES fax_image_types
	);

	/// <summary>
	/// The buffer comes with a separate byte count, so it need not be full.
	/// </summary>
	public delegate void DOTFAX_COMMUNICATOR_WRITE_RECEIVE_PAGE_IMAGE_CALLBACK(
		DOTFAX_COMMUNICATOR_PORT dotfax_communicator_port, byte[] buffer,
		uint count_to_write, uint scan_line_count, uint bad_scan_line_count
	);

	public delegate void DOTFAX_COMMUNICATOR_STATUS_CHANGED_CALLBACK(
		DOTFAX_COMMUNICATOR_PORT dotfax_communicator_port, FAX_STATUS_DELTA_BITS status_delta_bits
	);

	public delegate void DOTFAX_COMMUNICATOR_FAX_DONE_CALLBACK(
		DOTFAX_COMMUNICATOR_PORT dotfax_communicator_port
	);

	public delegate void DOTFAX_COMMUNICATOR_INIT_DONE_CALLBACK(
		FB_ERROR fb_error
	);

	public delegate void DOTFAX_COMMUNICATOR_GLOBAL_DEBUG_CALLBACK(
		string debug_str
	);

	public delegate void DOTFAX_COMMUNICATOR_INIT_OUTPUT_CALLBACK(
		string str
	);

	/// <summary>
	/// Each value is a distinct power of two, so modes combine with bitwise OR: FAX_IN | RECEIVING
	/// gives 4 + 16 = 20.
	/// </summary>
	[Flags]
	public enum DOTFAX_COMMUNICATOR_PORT_MODE : int
	{
		CLOSE = 1,
		RESET = 2,
		FAX_IN = 4,
		FAX_OUT = 8,
		RECEIVING = 16,
		SENDING = 32,
	}
}
