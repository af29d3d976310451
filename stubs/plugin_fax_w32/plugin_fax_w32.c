/* Stand-in for plugin_fax_w32.dll, through which the native fax server (Icanfax) takes plug-in fax
 * devices (016 PLUGIN_FAX_W32_IMPORTS), and for the part of the fax server that drives them.
 *
 * add_fax_device/remove_fax_device register and remove a device with its fax_comm entry points;
 * the assign_* calls write what the plug-in reports into the fax server's records. The fax server
 * part opens every registered device (fax_server_open_devices), and sends one fax from a device
 * (fax_server_send) or answers one call on a device and takes the fax (fax_server_receive) through
 * the device's entry points, as the fax server does: open, reset, dial or auto answer with release
 * of the holdup, image data through the ring buffer by get/put write or read image pointer, end of
 * send page and next receive page, the status read by fax_comm_get_status. The status change
 * event the plug-in signals is a Mono handle here, so the status is polled instead of waited for. */
#include <pthread.h>
#include <stddef.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <time.h>

#include "../fax_comm_records.h"

/* The fax server's comm record: the FAX_COMM the plug-in reads and writes, then the fax server's own fields. */
typedef struct {
	FAX_COMM fax_comm;
	FAX_DEVICE *fax_device;
	uint8_t *transfer_image_ptr;
	uint32_t status_delta_bits;
} COMM;

/* FAX_STATUS_MODE */
#define MODE_HOLDUP 0x0001    /* OFF_HOOK: a call waits for fax_comm_release_holdup */
#define MODE_RECEIVING 0x0004
#define MODE_ALL_DONE 0x0020
/* FAX_COMMAND_STATE */
#define COMMAND_ABORTING 4

#define FAX_SERVER_TIMEOUT 0xFFFFFFFFu
#define FAX_SERVER_NO_SUCH_DEVICE 0xFFFFFFFEu

/* ---- the fax_comm entry points of a plug-in device (016 FAX_COMM_DELEGATES) ---- */

typedef uint32_t (*FAX_COMM_OPEN)(COMM *fax_comm_ptr, const char *device_name);
typedef void (*FAX_COMM_VOID)(void);
typedef void (*FAX_COMM_GET_STATUS)(FAX_STATUS *fax_status_ptr);
typedef void (*FAX_COMM_BOOL)(int32_t flag);
typedef uint32_t (*FAX_COMM_GET_PTR)(void);
typedef void (*FAX_COMM_PUT_PTR)(uint32_t count_to_put);
typedef void (*FAX_COMM_END_SEND_TRANSFER_PAGE)(int32_t more_pages_to_follow, uint32_t page_line_count);
typedef void (*START_THREAD_VIA_DOTNET)(void *thread_func_ptr, void *thread_param_ptr);
typedef void *(*GET_READ_AUDIO_PTR)(uint32_t *count_ptr);
typedef void (*SET_STRING)(const char *str);
typedef void (*SET_STRING2)(const char *str1, const char *str2);

typedef struct DEVICE {
	struct DEVICE *next;
	FAX_DEVICE *fax_device;
	FAX_COMM_OPEN open;
	FAX_COMM_VOID close, reset;
	FAX_COMM_GET_STATUS get_status;
	FAX_COMM_VOID set_auto_answer_mode;
	FAX_COMM_BOOL dial;
	FAX_COMM_VOID manual_receive;
	FAX_COMM_GET_PTR get_read_image_ptr;
	FAX_COMM_PUT_PTR put_read_image_ptr;
	FAX_COMM_GET_PTR get_write_image_ptr;
	FAX_COMM_PUT_PTR put_write_image_ptr;
	FAX_COMM_VOID next_receive_transfer_page;
	FAX_COMM_END_SEND_TRANSFER_PAGE end_send_transfer_page;
	FAX_COMM_BOOL release_holdup;
	START_THREAD_VIA_DOTNET start_thread_via_dotnet;
	FAX_COMM_VOID wait_thread_exit_via_dotnet;
	GET_READ_AUDIO_PTR get_read_audio_ptr;
	FAX_COMM_PUT_PTR put_read_audio_ptr;
	uint32_t audio_read_buffer_size;
	SET_STRING set_mega_dial_number;
	SET_STRING2 set_sip_authentication_username_password;
	SET_STRING set_sip_custom_tags;
	COMM *active_fax_comm;
	uint32_t audio_read_buffer_count;
	COMM *comm;                       /* the fax server's open comm on this device */
} DEVICE;

static DEVICE *devices;
static pthread_mutex_t devices_lock = PTHREAD_MUTEX_INITIALIZER;

static DEVICE *find_device(const FAX_DEVICE *fax_device)
{
	DEVICE *device;

	for (device = devices; device != NULL; device = device->next)
		if (device->fax_device == fax_device)
			return device;
	return NULL;
}

static DEVICE *find_device_by_name(const char *name)
{
	DEVICE *device;

	pthread_mutex_lock(&devices_lock);
	for (device = devices; device != NULL; device = device->next)
		if (strcasecmp(device->fax_device->fax_device_name, name) == 0)
			break;
	pthread_mutex_unlock(&devices_lock);
	return device;
}

/* ---- plugin_fax_w32.dll ---- */

void add_fax_device(FAX_DEVICE *fax_device_ptr, FAX_COMM_OPEN open, FAX_COMM_VOID close, FAX_COMM_VOID reset,
	FAX_COMM_GET_STATUS get_status, FAX_COMM_VOID set_auto_answer_mode, FAX_COMM_BOOL dial,
	FAX_COMM_VOID manual_receive, FAX_COMM_GET_PTR get_read_image_ptr, FAX_COMM_PUT_PTR put_read_image_ptr,
	FAX_COMM_GET_PTR get_write_image_ptr, FAX_COMM_PUT_PTR put_write_image_ptr,
	FAX_COMM_VOID next_receive_transfer_page, FAX_COMM_END_SEND_TRANSFER_PAGE end_send_transfer_page,
	FAX_COMM_BOOL release_holdup, START_THREAD_VIA_DOTNET start_thread_via_dotnet,
	FAX_COMM_VOID wait_thread_exit_via_dotnet, GET_READ_AUDIO_PTR get_read_audio_ptr,
	FAX_COMM_PUT_PTR put_read_audio_ptr, uint32_t audio_read_buffer_size, SET_STRING set_mega_dial_number,
	SET_STRING2 set_sip_authentication_username_password, SET_STRING set_sip_custom_tags)
{
	DEVICE *device = calloc(1, sizeof(DEVICE));

	device->fax_device = fax_device_ptr;
	device->open = open;
	device->close = close;
	device->reset = reset;
	device->get_status = get_status;
	device->set_auto_answer_mode = set_auto_answer_mode;
	device->dial = dial;
	device->manual_receive = manual_receive;
	device->get_read_image_ptr = get_read_image_ptr;
	device->put_read_image_ptr = put_read_image_ptr;
	device->get_write_image_ptr = get_write_image_ptr;
	device->put_write_image_ptr = put_write_image_ptr;
	device->next_receive_transfer_page = next_receive_transfer_page;
	device->end_send_transfer_page = end_send_transfer_page;
	device->release_holdup = release_holdup;
	device->start_thread_via_dotnet = start_thread_via_dotnet;
	device->wait_thread_exit_via_dotnet = wait_thread_exit_via_dotnet;
	device->get_read_audio_ptr = get_read_audio_ptr;
	device->put_read_audio_ptr = put_read_audio_ptr;
	device->audio_read_buffer_size = audio_read_buffer_size;
	device->set_mega_dial_number = set_mega_dial_number;
	device->set_sip_authentication_username_password = set_sip_authentication_username_password;
	device->set_sip_custom_tags = set_sip_custom_tags;
	pthread_mutex_lock(&devices_lock);
	device->next = devices;
	devices = device;
	pthread_mutex_unlock(&devices_lock);
}

/* The device's entry points are not called after this; a comm the fax server still had open on it is dropped. */
void remove_fax_device(FAX_DEVICE *fax_device_ptr)
{
	DEVICE **link, *device = NULL;

	pthread_mutex_lock(&devices_lock);
	for (link = &devices; *link != NULL; link = &(*link)->next)
		if ((*link)->fax_device == fax_device_ptr) {
			device = *link;
			*link = device->next;
			break;
		}
	pthread_mutex_unlock(&devices_lock);
	if (device != NULL) {
		free(device->comm);
		free(device);
	}
}

void assign_fax_comm_fax_device_ptr(COMM *fax_comm_ptr, FAX_DEVICE *fax_device_ptr)
{
	if (fax_comm_ptr != NULL)
		fax_comm_ptr->fax_device = fax_device_ptr;
}

void assign_fax_device_active_fax_comm_ptr(FAX_DEVICE *fax_device_ptr, COMM *fax_comm_ptr)
{
	DEVICE *device;

	pthread_mutex_lock(&devices_lock);
	if ((device = find_device(fax_device_ptr)) != NULL)
		device->active_fax_comm = fax_comm_ptr;
	pthread_mutex_unlock(&devices_lock);
}

void assign_fax_device_mode(FAX_DEVICE *fax_device_ptr, uint8_t mode)
{
	if (fax_device_ptr != NULL)
		fax_device_ptr->mode = mode;
}

void assign_fax_comm_status_delta_bits(COMM *fax_comm_ptr, uint32_t status_delta_bits)
{
	if (fax_comm_ptr != NULL)
		fax_comm_ptr->status_delta_bits = status_delta_bits;
}

void assign_fax_comm_wait_status_change_event(COMM *fax_comm_ptr, void *wait_status_change_event)
{
	if (fax_comm_ptr != NULL)
		fax_comm_ptr->fax_comm.wait_status_change_event = wait_status_change_event;
}

void assign_fax_comm_transfer_image_ptr(COMM *fax_comm_ptr, uint8_t *transfer_image_ptr)
{
	if (fax_comm_ptr != NULL)
		fax_comm_ptr->transfer_image_ptr = transfer_image_ptr;
}

void call_thread_func(void (*thread_func_ptr)(void *), void *thread_param_ptr)
{
	thread_func_ptr(thread_param_ptr);
}

void fax_comm_memcpy(void *dst_ptr, const void *src_ptr, int32_t length)
{
	memcpy(dst_ptr, src_ptr, length);
}

void assign_fax_device_audio_read_buffer_count(FAX_DEVICE *fax_device_ptr, uint32_t audio_read_buffer_count)
{
	DEVICE *device;

	pthread_mutex_lock(&devices_lock);
	if ((device = find_device(fax_device_ptr)) != NULL)
		device->audio_read_buffer_count = audio_read_buffer_count;
	pthread_mutex_unlock(&devices_lock);
}

/* ---- the fax server: every call below is made on the caller's thread ---- */

static uint64_t now_ms(void)
{
	struct timespec ts;

	clock_gettime(CLOCK_MONOTONIC, &ts);
	return (uint64_t)ts.tv_sec * 1000 + ts.tv_nsec / 1000000;
}

static void poll_wait(void)
{
	struct timespec ts = { 0, 2 * 1000 * 1000 };

	nanosleep(&ts, NULL);
}

/* Resets the comm and waits until the plug-in has finished the reset. */
static uint32_t reset_comm(DEVICE *device, uint32_t timeout_ms)
{
	FAX_STATUS status;
	uint64_t end = now_ms() + timeout_ms;

	device->reset();
	do {
		memset(&status, 0, sizeof(status));
		device->get_status(&status);
		if (status.command_state != COMMAND_ABORTING)
			return 0;
		poll_wait();
	} while (now_ms() < end);
	return FAX_SERVER_TIMEOUT;
}

static uint32_t open_device(DEVICE *device)
{
	uint32_t error;
	COMM *comm;

	if (device->comm != NULL)
		return 0;
	comm = calloc(1, sizeof(COMM));
	comm->fax_comm.rings_before_answer = device->fax_device->rings_before_answer;
	if ((error = device->open(comm, device->fax_device->fax_device_name)) != 0) {
		free(comm);
		return error;
	}
	device->comm = comm;
	return reset_comm(device, 10000);
}

/* 1 while a device of that name is registered. */
int32_t fax_server_is_registered(const char *device_name)
{
	return find_device_by_name(device_name) != NULL;
}

/* Opens every registered device, as the fax server does when it starts; returns the first error. */
uint32_t fax_server_open_devices(void)
{
	DEVICE *device;
	uint32_t error, first_error = 0;

	for (device = devices; device != NULL; device = device->next)
		if ((error = open_device(device)) != 0 && first_error == 0)
			first_error = error;
	return first_error;
}

/* Closes every device the fax server has open. */
void fax_server_close_devices(void)
{
	DEVICE *device;

	for (device = devices; device != NULL; device = device->next)
		if (device->comm != NULL) {
			device->close();
			free(device->comm);
			device->comm = NULL;
		}
}

/* Sends a one-page fax from the device: returns the fax's error code (0 when sent). */
uint32_t fax_server_send(const char *device_name, const char *dial_number, const char *local_csid,
	const uint8_t *page, uint32_t length, uint32_t page_line_count, uint32_t timeout_ms)
{
	DEVICE *device = find_device_by_name(device_name);
	FAX_STATUS status;
	uint32_t written = 0, count, error = FAX_SERVER_TIMEOUT;
	int page_ended = 0;
	uint64_t end = now_ms() + timeout_ms;

	if (device == NULL || device->comm == NULL)
		return FAX_SERVER_NO_SUCH_DEVICE;
	strncpy(device->comm->fax_comm.dial_number, dial_number, sizeof(device->comm->fax_comm.dial_number) - 1);
	strncpy(device->comm->fax_comm.local_csid, local_csid, sizeof(device->comm->fax_comm.local_csid) - 1);
	device->dial(0);
	while (now_ms() < end) {
		memset(&status, 0, sizeof(status));
		device->get_status(&status);
		if (status.mode & MODE_ALL_DONE) {
			error = status.error_code;
			break;
		}
		if (!page_ended && written < length && status.max_image_transfer_size > 0) {
			if ((count = device->get_write_image_ptr()) > length - written)
				count = length - written;
			if (count > 0) {
				memcpy(device->comm->transfer_image_ptr, page + written, count);
				device->put_write_image_ptr(count);
				written += count;
				continue;
			}
		}
		if (!page_ended && written == length) {
			device->end_send_transfer_page(0, page_line_count);
			page_ended = 1;
		}
		poll_wait();
	}
	reset_comm(device, 10000);
	return error;
}

/* Answers the next call on the device and takes its pages into buffer: returns the byte count, or
 * -1 when no call came or the fax did not end in time. */
int32_t fax_server_receive(const char *device_name, uint8_t *buffer, int32_t size, uint32_t timeout_ms)
{
	DEVICE *device = find_device_by_name(device_name);
	FAX_STATUS status;
	int32_t received = 0, result = -1;
	uint32_t count;
	int answered = 0;
	uint64_t end = now_ms() + timeout_ms;

	if (device == NULL || device->comm == NULL)
		return -1;
	device->comm->fax_comm.rings_before_answer = 1;
	device->set_auto_answer_mode();
	while (now_ms() < end) {
		memset(&status, 0, sizeof(status));
		device->get_status(&status);
		if (!answered) {
			if ((status.mode & (MODE_HOLDUP | MODE_RECEIVING)) == (MODE_HOLDUP | MODE_RECEIVING)) {
				device->release_holdup(1);
				answered = 1;
				continue;
			}
		} else if (status.max_image_transfer_size > 0) {
			count = device->get_read_image_ptr();
			if ((int32_t)count > size - received)
				memcpy(buffer + received, device->comm->transfer_image_ptr, size - received), received = size;
			else
				memcpy(buffer + received, device->comm->transfer_image_ptr, count), received += count;
			device->put_read_image_ptr(count);
			continue;
		} else if (status.mode & MODE_ALL_DONE) {
			result = received;
			break;
		} else if (status.page_count > 0 && status.page_count >= status.transfer_page_number) {
			/* the page is in and read: the next one */
			device->next_receive_transfer_page();
			continue;
		}
		poll_wait();
	}
	reset_comm(device, 10000);
	return result;
}
