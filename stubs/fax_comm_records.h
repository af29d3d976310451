/* Stand-in support: the fax_comm records shared by the stand-ins of the native fax drivers
 * (dotfax_w32) and of the fax server's plug-in interface (plugin_fax_w32). */
#ifndef FAX_COMM_RECORDS_H
#define FAX_COMM_RECORDS_H
#include <stdint.h>

/* Laid out as the managed FAX_DEVICE, FAX_COMM and FAX_STATUS (009). */

typedef struct {
	char fax_device_name[33];
	uint8_t mode;                     /* FAX_DEVICE_MODE */
	uint8_t specific_fax_device_type; /* FAX_DEVICE_TYPE */
	uint8_t rings_before_answer;
	void *show_ring3_handle;
	uint8_t allowed_send_transfer_types;
	uint8_t allowed_receive_transfer_types;
	uint16_t allowed_send_image_types;
	uint16_t allowed_receive_image_types;
	char default_csid[21];
	char *dial_prefix_string_ptr;
} FAX_DEVICE;

typedef struct {
	uint8_t mode;
	uint8_t rings_before_answer;
	uint8_t allowed_send_transfer_types;
	uint8_t allowed_receive_transfer_types;
	uint16_t allowed_send_image_types;
	uint16_t allowed_receive_image_types;
	char dial_number[61];
	char dial_prefix_used[61];
	char local_csid[21];
	char remote_csid[21];
	char remote_dtmf_digits[32];
	char sub_address[32];
	char caller_id[32];
	uint8_t received_dial_number_type;
	uint8_t received_ring_type;
	uint8_t dis_length;
	uint8_t dis[15];
	uint8_t nsf1_length;
	uint8_t nsf1[64];
	uint8_t nsf2_length;
	uint8_t nsf2[64];
	void *wait_status_change_event;
} FAX_COMM;

typedef struct {
	uint32_t status_delta_bits;
	uint32_t mode;
	uint8_t command_state;
	uint8_t protocol_state;
	uint32_t baud_rate;
	uint32_t highest_image_rate;
	uint32_t lowest_image_rate;
	uint16_t max_image_transfer_size;
	uint16_t transfer_page_number;
	uint16_t page_count;
	uint16_t connect_seconds;
	uint16_t dial_seconds;
	uint16_t v21_frame_error_count;
	uint16_t ecm_frame_error_count;
	uint16_t rtn_count;
	uint16_t rtp_count;
	uint32_t error_code;
	uint32_t extended_error_code;
	uint32_t modulation_page_bytes_sent;
	uint32_t end_of_page_scan_line_count;
	uint32_t end_of_page_bad_scan_line_count;
	uint16_t current_image_type;
	uint8_t current_transfer_type;
	char *sip_call_id_str_ptr;
	char *referred_by_str_ptr;
} FAX_STATUS;

#endif
