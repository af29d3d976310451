/* Stand-in for dotfax_w32.dll: the native fax_comm driver interface (DOTFAX_W32_IMPORTS) with the
 * fax devices of the drivers registered with it, and the fax image converter (DOTFAX_W32).
 *
 * A registered driver brings a pair of fax devices joined back to back by a line, a send-only
 * device _1 and a receive-only device _2: a dial on _1 rings _2; once it answers (fax_comm_release_holdup), what one port writes the other
 * reads, page by page, with the status, the status deltas and the status change event the
 * direct back end waits on. The converter passes image data through where the image codings
 * agree and nothing needs recoding.
 *
 * The status change event must be a handle Mono can wait on: it is an AutoResetEvent made and
 * set through Mono's embedding API (every call here comes from a managed thread). */
#include <dlfcn.h>
#include <pthread.h>
#include <stddef.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

#include "../fax_comm_records.h"

/* FAX_DEVICE_MODE */
#define SEND_CAPABLE_MASK 0x10
#define RECEIVE_CAPABLE_MASK 0x20
/* FAX_DEVICE_TYPE */
#define NULLFAX_DEVICE_TYPE 6
/* FAX_STATUS_MODE */
#define MODE_OFF_HOOK 0x0001        /* HOLDUP_MASK: a call waits for fax_comm_release_holdup */
#define MODE_SEND 0x0002
#define MODE_RECEIVE 0x0004
#define MODE_END_OF_PAGE_OK 0x0008  /* READY_FOR_MORE_PAGES, the direct back end's BODY_MASK */
#define MODE_DONE 0x0020            /* FAX_ALL_DONE_MASK, the direct back end's IDLE_MASK */
#define MODE_RINGING 0x2000
#define MODE_END_OF_PAGE_SCAN_LINES 0x80000
/* FAX_STATUS_DELTA_BITS */
#define DELTA_MODE 0x0001
#define DELTA_COMMAND_STATE 0x0002
#define DELTA_PROTOCOL_STATE 0x0004
#define DELTA_TRANSFER_SIZE 0x0020
#define DELTA_TRANSFER_PAGE_NUMBER 0x0040
#define DELTA_PAGE_COUNT 0x0080
#define DELTA_ERROR_CODE 0x0100
#define DELTA_FAX_COMM 0x0800
#define DELTA_CURRENT_IMAGE_TYPE 0x1000
#define DELTA_CURRENT_TRANSFER_TYPE 0x2000
#define DELTA_MODULATION_PAGE_BYTES_SENT 0x8000
/* FAX_PROTOCOL_STATE */
#define PROTOCOL_IDLE 0
#define PROTOCOL_DIAL 1
#define PROTOCOL_ANSWER 2
#define PROTOCOL_TRANSMITTING 3
#define PROTOCOL_RECEIVING 4
/* FAX_RECEIVED_DIAL_NUMBER_TYPE */
#define DID_RECEIVED_DIAL_NUMBER_TYPE 2
/* FAX_TRANSFER_TYPES, FAX_IMAGE_TYPES */
#define T30 0x01
#define T4_1D 0x0001
#define IMAGE_CODING_MASK 0x0087    /* T4_1D | FIT_2D | T6 | JBIG: how the lines are coded */
#define DEVICE_IMAGE_TYPES 0x0233   /* T4_1D | FIT_2D | FIT_200D | FIT_200 | FIT_R8 */
/* Call results, numbers the product's send error classes know (008 FB_MSG.get_send_error_type). */
#define ERROR_BUSY 30245u
#define ERROR_NO_ANSWER 30247u
#define ERROR_LINE_DROPPED 30209u   /* the far end hung up during the call: retryable */
#define ERROR_NOT_COMPATIBLE 30220u

/* ---- Mono events ---- */

typedef void *(*FN_P)(void);
typedef void *(*FN_PP)(void *);
typedef void *(*FN_PPSS)(void *, const char *, const char *);
typedef void *(*FN_PSI)(void *, const char *, int);
typedef void *(*FN_PPPPP)(void *, void *, void **, void **);
typedef void *(*FN_PPP)(void *, void *);
typedef uint32_t (*FN_UPI)(void *, int);
typedef void *(*FN_PU)(uint32_t);
typedef void (*FN_VU)(uint32_t);
#define MONO(type, name) ((type)dlsym(RTLD_DEFAULT, name))

static void *event_set_method;

/* Makes an AutoResetEvent, keeps it alive with a GC handle and returns its wait handle. */
static void *create_event(uint32_t *gc_handle)
{
	void *corlib = MONO(FN_P, "mono_get_corlib")();
	void *event_class = MONO(FN_PPSS, "mono_class_from_name")(corlib, "System.Threading", "AutoResetEvent");
	void *wait_handle_class = MONO(FN_PPSS, "mono_class_from_name")(corlib, "System.Threading", "WaitHandle");
	void *event_wait_handle_class = MONO(FN_PPSS, "mono_class_from_name")(corlib, "System.Threading", "EventWaitHandle");
	void *event = MONO(FN_PPP, "mono_object_new")(MONO(FN_P, "mono_domain_get")(), event_class);
	int initial_state = 0;
	void *args[1] = { &initial_state };

	MONO(FN_PPPPP, "mono_runtime_invoke")(MONO(FN_PSI, "mono_class_get_method_from_name")(event_class, ".ctor", 1), event, args, NULL);
	*gc_handle = MONO(FN_UPI, "mono_gchandle_new")(event, 0);
	event_set_method = MONO(FN_PSI, "mono_class_get_method_from_name")(event_wait_handle_class, "Set", 0);
	void *handle = MONO(FN_PPPPP, "mono_runtime_invoke")(MONO(FN_PSI, "mono_class_get_method_from_name")(wait_handle_class, "get_Handle", 0), event, NULL, NULL);
	return *(void **)MONO(FN_PP, "mono_object_unbox")(handle);
}

static void set_event(uint32_t gc_handle)
{
	if (gc_handle != 0)
		MONO(FN_PPPPP, "mono_runtime_invoke")(event_set_method, MONO(FN_PU, "mono_gchandle_get_target")(gc_handle), NULL, NULL);
}

/* ---- devices, ports and the line between them ---- */

#define LINE_BUFFER_SIZE 16384
#define TRANSFER_SIZE 4096

typedef struct PORT PORT;
typedef struct DRIVER DRIVER;

struct PORT {
	FAX_DEVICE fax_device;          /* first: a device pointer is its port pointer */
	PORT *next;
	DRIVER *driver;
	PORT *peer;                     /* the other end of the line */
	int open;
	FAX_COMM fax_comm;
	FAX_STATUS fax_status;
	uint32_t event_gc_handle;
	int auto_answer;
	uint8_t transfer[TRANSFER_SIZE];
};

/* One call on a line: the sender's page data waiting for the receiver. */
typedef struct {
	PORT *sender;
	PORT *receiver;
	int offered;                    /* the receiver rings: it has armed auto-answer */
	int connected;
	uint8_t buffer[LINE_BUFFER_SIZE];
	uint32_t count;
	int page_ended;
	int last_page;
} CALL;

struct DRIVER {
	char name[64];
	int linked;
	PORT ports[2];
	CALL call;
};

#define MAX_DRIVERS 8
static DRIVER drivers[MAX_DRIVERS];
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

#define PORT_OF_COMM(fc) ((PORT *)((char *)(fc) - offsetof(PORT, fax_comm)))

static void changed(PORT *port, uint32_t delta_bits)
{
	port->fax_status.status_delta_bits |= delta_bits;
	set_event(port->event_gc_handle);
}

/* Ends the call on the line: both ends are done, each with its own result. */
static void end_call(CALL *call, uint32_t sender_error, uint32_t receiver_error)
{
	PORT *ends[2] = { call->sender, call->receiver };
	uint32_t errors[2] = { sender_error, receiver_error };

	for (int i = 0; i < 2; i++) {
		FAX_STATUS *status = &ends[i]->fax_status;

		status->mode = (status->mode & ~(MODE_OFF_HOOK | MODE_RINGING | MODE_SEND | MODE_RECEIVE)) | MODE_DONE;
		status->protocol_state = PROTOCOL_IDLE;
		status->error_code = errors[i];
		changed(ends[i], DELTA_MODE | DELTA_PROTOCOL_STATE | (errors[i] != 0 ? DELTA_ERROR_CODE : 0));
	}
	memset(call, 0, sizeof(*call));
}

static CALL *call_of(PORT *port)
{
	CALL *call = &port->driver->call;

	return (call->sender == port || call->receiver == port) ? call : NULL;
}

/* The receiver rings once it answers calls; until then the call waits, as a line rings on. */
static void offer_call(CALL *call)
{
	PORT *port = call->sender, *peer = call->receiver;

	if (call->offered || !peer->auto_answer)
		return;
	call->offered = 1;
	memcpy(peer->fax_comm.dial_number, port->fax_comm.dial_number, sizeof(peer->fax_comm.dial_number));
	memcpy(peer->fax_comm.caller_id, port->fax_comm.caller_id, sizeof(peer->fax_comm.caller_id));
	memcpy(peer->fax_comm.remote_csid, port->fax_comm.local_csid, sizeof(peer->fax_comm.remote_csid));
	memcpy(peer->fax_comm.sub_address, port->fax_comm.sub_address, sizeof(peer->fax_comm.sub_address));
	peer->fax_comm.received_dial_number_type = DID_RECEIVED_DIAL_NUMBER_TYPE;
	peer->fax_status.mode = (peer->fax_status.mode & ~MODE_DONE) | MODE_RINGING | MODE_OFF_HOOK;
	peer->fax_status.protocol_state = PROTOCOL_ANSWER;
	changed(peer, DELTA_MODE | DELTA_PROTOCOL_STATE | DELTA_FAX_COMM);
}

/* Called by a driver's init_overlay: its two devices, joined back to back. */
uint32_t fax_comm_register_driver(const char *driver_name)
{
	uint32_t result = 1;

	pthread_mutex_lock(&lock);
	for (int i = 0; i < MAX_DRIVERS; i++) {
		DRIVER *driver = &drivers[i];

		if (driver->name[0] != 0)
			continue;
		memset(driver, 0, sizeof(*driver));
		snprintf(driver->name, sizeof(driver->name), "%s", driver_name);
		for (int p = 0; p < 2; p++) {
			PORT *port = &driver->ports[p];
			FAX_DEVICE *fd = &port->fax_device;

			snprintf(fd->fax_device_name, sizeof(fd->fax_device_name), "%s_%d", driver_name, p + 1);
			fd->mode = p == 0 ? SEND_CAPABLE_MASK : RECEIVE_CAPABLE_MASK; /* the line runs from 1 to 2 */
			fd->specific_fax_device_type = NULLFAX_DEVICE_TYPE;
			fd->rings_before_answer = 1;
			fd->allowed_send_transfer_types = fd->allowed_receive_transfer_types = T30;
			fd->allowed_send_image_types = fd->allowed_receive_image_types = DEVICE_IMAGE_TYPES;
			fd->dial_prefix_string_ptr = "";
			port->driver = driver;
			port->peer = &driver->ports[1 - p];
			port->next = p == 0 ? &driver->ports[1] : NULL;
		}
		result = 0;
		break;
	}
	pthread_mutex_unlock(&lock);
	return result;
}

void fax_comm_unregister_driver(const char *driver_name)
{
	pthread_mutex_lock(&lock);
	for (int i = 0; i < MAX_DRIVERS; i++)
		if (strcasecmp(drivers[i].name, driver_name) == 0 && !drivers[i].linked)
			memset(&drivers[i], 0, sizeof(drivers[i]));
	pthread_mutex_unlock(&lock);
}

uint32_t fax_comm_link_interface(const char *driver_name, void **fci_ptr, void **fax_device_list)
{
	uint32_t result = 2; /* no such driver loaded */

	*fci_ptr = *fax_device_list = NULL;
	pthread_mutex_lock(&lock);
	for (int i = 0; i < MAX_DRIVERS; i++) {
		if (drivers[i].name[0] == 0 || strcasecmp(drivers[i].name, driver_name) != 0)
			continue;
		if (drivers[i].linked) {
			result = 3; /* already linked */
			break;
		}
		drivers[i].linked = 1;
		*fci_ptr = &drivers[i];
		*fax_device_list = &drivers[i].ports[0].fax_device;
		result = 0;
		break;
	}
	pthread_mutex_unlock(&lock);
	return result;
}

uint32_t fax_comm_unlink_interface(const char *driver_name)
{
	pthread_mutex_lock(&lock);
	for (int i = 0; i < MAX_DRIVERS; i++)
		if (strcasecmp(drivers[i].name, driver_name) == 0)
			drivers[i].linked = 0;
	pthread_mutex_unlock(&lock);
	return 0;
}

void *get_next_fax_device_ptr(void *fd_ptr)
{
	PORT *next = ((PORT *)fd_ptr)->next;

	return next != NULL ? &next->fax_device : NULL;
}

uint32_t fax_comm_open(void *fci_ptr, void *fd_ptr, void **fc_ptr)
{
	PORT *port = (PORT *)fd_ptr;
	uint32_t result = 0;

	pthread_mutex_lock(&lock);
	if (port->open)
		result = 4; /* device in use */
	else {
		memset(&port->fax_comm, 0, sizeof(port->fax_comm));
		memset(&port->fax_status, 0, sizeof(port->fax_status));
		port->fax_comm.rings_before_answer = port->fax_device.rings_before_answer;
		port->fax_comm.allowed_send_transfer_types = port->fax_device.allowed_send_transfer_types;
		port->fax_comm.allowed_receive_transfer_types = port->fax_device.allowed_receive_transfer_types;
		port->fax_comm.allowed_send_image_types = port->fax_device.allowed_send_image_types;
		port->fax_comm.allowed_receive_image_types = port->fax_device.allowed_receive_image_types;
		port->fax_comm.wait_status_change_event = create_event(&port->event_gc_handle);
		port->auto_answer = 0;
		port->open = 1;
		*fc_ptr = &port->fax_comm;
	}
	pthread_mutex_unlock(&lock);
	return result;
}

uint32_t fax_comm_close(void *fci_ptr, void *fc_ptr)
{
	PORT *port = PORT_OF_COMM(fc_ptr);
	CALL *call;

	pthread_mutex_lock(&lock);
	if ((call = call_of(port)) != NULL)
		end_call(call, ERROR_LINE_DROPPED, ERROR_LINE_DROPPED);
	MONO(FN_VU, "mono_gchandle_free")(port->event_gc_handle);
	port->event_gc_handle = 0;
	port->open = 0;
	pthread_mutex_unlock(&lock);
	return 0;
}

/* Hangs up any call (the far end sees the line drop) and clears the status. */
uint32_t fax_comm_reset(void *fci_ptr, void *fc_ptr)
{
	PORT *port = PORT_OF_COMM(fc_ptr);
	CALL *call;

	pthread_mutex_lock(&lock);
	if ((call = call_of(port)) != NULL && (call->sender == port || call->offered))
		end_call(call, call->sender == port ? 0 : ERROR_LINE_DROPPED, call->receiver == port ? 0 : ERROR_LINE_DROPPED);
	memset(&port->fax_status, 0, sizeof(port->fax_status));
	port->auto_answer = 0;
	changed(port, DELTA_MODE | DELTA_COMMAND_STATE | DELTA_PROTOCOL_STATE | DELTA_ERROR_CODE);
	pthread_mutex_unlock(&lock);
	return 0;
}

uint32_t fax_comm_set_auto_answer_mode(void *fci_ptr, void *fc_ptr)
{
	PORT *port = PORT_OF_COMM(fc_ptr);

	pthread_mutex_lock(&lock);
	port->auto_answer = port->fax_comm.rings_before_answer != 0;
	if (port->driver->call.receiver == port)
		offer_call(&port->driver->call);
	pthread_mutex_unlock(&lock);
	return 0;
}

uint32_t fax_comm_get_status(void *fci_ptr, void *fc_ptr, FAX_STATUS *status, uint32_t *audio_read_buffer_count)
{
	PORT *port = PORT_OF_COMM(fc_ptr);
	CALL *call;
	uint32_t size = 0;

	pthread_mutex_lock(&lock);
	/* max_image_transfer_size: room to write for the sender, data to read for the receiver. */
	if ((call = call_of(port)) != NULL && call->connected)
		size = call->sender == port ? (call->page_ended ? 0 : LINE_BUFFER_SIZE - call->count) : call->count;
	port->fax_status.max_image_transfer_size = (uint16_t)(size > 0xFFFF ? 0xFFFF : size);
	*status = port->fax_status;
	port->fax_status.status_delta_bits = 0;
	*audio_read_buffer_count = 0;
	pthread_mutex_unlock(&lock);
	return 0;
}

/* Rings the other end of the line, which then holds the call up until it answers or refuses. */
uint32_t fax_comm_dial(void *fci_ptr, void *fc_ptr, int dont_use_dial_prefix)
{
	PORT *port = PORT_OF_COMM(fc_ptr);
	PORT *peer = port->peer;
	CALL *call = &port->driver->call;

	pthread_mutex_lock(&lock);
	port->fax_status.mode &= ~MODE_DONE;
	if (call->sender != NULL || !peer->open) {
		CALL busy = { port, port };
		uint32_t error = call->sender != NULL ? ERROR_BUSY : ERROR_NO_ANSWER;

		/* a busy line, or a far end not open, ends this dial only */
		end_call(&busy, error, error);
		pthread_mutex_unlock(&lock);
		return 0;
	}
	call->sender = port;
	call->receiver = peer;
	port->fax_status.mode |= MODE_OFF_HOOK;
	port->fax_status.protocol_state = PROTOCOL_DIAL;
	changed(port, DELTA_MODE | DELTA_PROTOCOL_STATE);
	offer_call(call);
	pthread_mutex_unlock(&lock);
	return 0;
}

/* The ringing end answers (accept) or refuses the call. Answering agrees the transfer and image
 * types both ends allow and connects the line. */
uint32_t fax_comm_release_holdup(void *fci_ptr, void *fc_ptr, int accept)
{
	PORT *port = PORT_OF_COMM(fc_ptr);
	CALL *call;

	pthread_mutex_lock(&lock);
	if ((call = call_of(port)) == NULL || call->receiver != port || !call->offered || call->connected) {
		port->fax_status.mode &= ~(MODE_RINGING | MODE_OFF_HOOK);
		changed(port, DELTA_MODE);
		pthread_mutex_unlock(&lock);
		return 0;
	}
	PORT *sender = call->sender;
	uint16_t image_types = sender->fax_comm.allowed_send_image_types & port->fax_comm.allowed_receive_image_types;
	uint8_t transfer_types = sender->fax_comm.allowed_send_transfer_types & port->fax_comm.allowed_receive_transfer_types;

	if (!accept) {
		end_call(call, ERROR_NO_ANSWER, 0);
		port->fax_status.mode &= ~MODE_DONE;
		pthread_mutex_unlock(&lock);
		return 0;
	}
	if (image_types == 0 || transfer_types == 0) {
		end_call(call, ERROR_NOT_COMPATIBLE, ERROR_NOT_COMPATIBLE);
		pthread_mutex_unlock(&lock);
		return 0;
	}
	call->connected = 1;
	memcpy(sender->fax_comm.remote_csid, port->fax_comm.local_csid, sizeof(sender->fax_comm.remote_csid));
	sender->fax_status.mode = (sender->fax_status.mode & ~MODE_OFF_HOOK) | MODE_SEND;
	sender->fax_status.protocol_state = PROTOCOL_TRANSMITTING;
	port->fax_status.mode = (port->fax_status.mode & ~(MODE_OFF_HOOK | MODE_RINGING)) | MODE_RECEIVE;
	port->fax_status.protocol_state = PROTOCOL_RECEIVING;
	for (int i = 0; i < 2; i++) {
		PORT *end = i == 0 ? sender : port;

		end->fax_status.current_image_type = image_types;
		end->fax_status.current_transfer_type = transfer_types;
		end->fax_status.transfer_page_number = 1;
		end->fax_status.page_count = 0;
		changed(end, DELTA_MODE | DELTA_PROTOCOL_STATE | DELTA_CURRENT_IMAGE_TYPE | DELTA_CURRENT_TRANSFER_TYPE |
		             DELTA_TRANSFER_PAGE_NUMBER | DELTA_TRANSFER_SIZE | (end == sender ? DELTA_FAX_COMM : 0));
	}
	pthread_mutex_unlock(&lock);
	return 0;
}

void *get_transfer_image_ptr(void *fc_ptr)
{
	return PORT_OF_COMM(fc_ptr)->transfer;
}

uint32_t fax_comm_get_write_image_ptr(void *fci_ptr, void *fc_ptr)
{
	PORT *port = PORT_OF_COMM(fc_ptr);
	CALL *call;
	uint32_t room = 0;

	pthread_mutex_lock(&lock);
	if ((call = call_of(port)) != NULL && call->connected && call->sender == port && !call->page_ended)
		room = LINE_BUFFER_SIZE - call->count;
	pthread_mutex_unlock(&lock);
	return room > TRANSFER_SIZE ? TRANSFER_SIZE : room;
}

uint32_t fax_comm_put_write_image_ptr(void *fci_ptr, void *fc_ptr, uint32_t count)
{
	PORT *port = PORT_OF_COMM(fc_ptr);
	CALL *call;

	pthread_mutex_lock(&lock);
	if ((call = call_of(port)) != NULL && call->connected && call->sender == port) {
		if (count > LINE_BUFFER_SIZE - call->count)
			count = LINE_BUFFER_SIZE - call->count;
		memcpy(call->buffer + call->count, port->transfer, count);
		call->count += count;
		changed(port, DELTA_TRANSFER_SIZE);
		changed(call->receiver, DELTA_TRANSFER_SIZE);
	}
	pthread_mutex_unlock(&lock);
	return 0;
}

uint32_t fax_comm_get_read_image_ptr(void *fci_ptr, void *fc_ptr)
{
	PORT *port = PORT_OF_COMM(fc_ptr);
	CALL *call;
	uint32_t count = 0;

	pthread_mutex_lock(&lock);
	if ((call = call_of(port)) != NULL && call->connected && call->receiver == port) {
		count = call->count > TRANSFER_SIZE ? TRANSFER_SIZE : call->count;
		memcpy(port->transfer, call->buffer, count);
	}
	pthread_mutex_unlock(&lock);
	return count;
}

/* The receiver has taken count bytes: the sender gets the room back and counts them as sent. */
uint32_t fax_comm_put_read_image_ptr(void *fci_ptr, void *fc_ptr, uint32_t count)
{
	PORT *port = PORT_OF_COMM(fc_ptr);
	CALL *call;

	pthread_mutex_lock(&lock);
	if ((call = call_of(port)) != NULL && call->connected && call->receiver == port) {
		if (count > call->count)
			count = call->count;
		memmove(call->buffer, call->buffer + count, call->count - count);
		call->count -= count;
		call->sender->fax_status.modulation_page_bytes_sent += count;
		changed(call->sender, DELTA_TRANSFER_SIZE | DELTA_MODULATION_PAGE_BYTES_SENT);
		changed(port, DELTA_TRANSFER_SIZE);
	}
	pthread_mutex_unlock(&lock);
	return 0;
}

uint32_t get_read_audio_ptr(void *fci_ptr, void *fc_ptr, void **audio_ptr)
{
	*audio_ptr = NULL;
	return 0; /* a fax line carries no audio to monitor */
}

uint32_t put_read_audio_ptr(void *fci_ptr, void *fc_ptr, uint32_t count)
{
	return 0;
}

/* The sender ends its page: the receiver gets what is left of it and then the end of page. */
uint32_t fax_comm_end_send_transfer_page(void *fci_ptr, void *fc_ptr, int more_pages_to_follow, uint32_t page_line_count)
{
	PORT *port = PORT_OF_COMM(fc_ptr);
	CALL *call;

	pthread_mutex_lock(&lock);
	if ((call = call_of(port)) != NULL && call->connected && call->sender == port && !call->page_ended) {
		call->page_ended = 1;
		call->last_page = !more_pages_to_follow;
		call->receiver->fax_status.mode |= MODE_END_OF_PAGE_OK | MODE_END_OF_PAGE_SCAN_LINES;
		call->receiver->fax_status.end_of_page_scan_line_count = page_line_count;
		changed(call->receiver, DELTA_MODE);
		changed(port, DELTA_TRANSFER_SIZE);
	}
	pthread_mutex_unlock(&lock);
	return 0;
}

/* The receiver has taken the page: the sender counts it as sent; after the last page the call
 * ends well, otherwise the next page may come. */
uint32_t fax_comm_next_receive_transfer_page(void *fci_ptr, void *fc_ptr)
{
	PORT *port = PORT_OF_COMM(fc_ptr);
	CALL *call;

	pthread_mutex_lock(&lock);
	if ((call = call_of(port)) != NULL && call->connected && call->receiver == port && call->page_ended) {
		PORT *sender = call->sender;

		port->fax_status.mode &= ~(MODE_END_OF_PAGE_OK | MODE_END_OF_PAGE_SCAN_LINES);
		port->fax_status.page_count++;
		sender->fax_status.page_count++;
		sender->fax_status.modulation_page_bytes_sent = 0;
		call->page_ended = 0;
		if (call->last_page) {
			changed(port, DELTA_PAGE_COUNT);
			changed(sender, DELTA_PAGE_COUNT);
			end_call(call, 0, 0);
		} else {
			port->fax_status.transfer_page_number++;
			sender->fax_status.transfer_page_number++;
			changed(port, DELTA_MODE | DELTA_PAGE_COUNT | DELTA_TRANSFER_PAGE_NUMBER);
			changed(sender, DELTA_PAGE_COUNT | DELTA_TRANSFER_PAGE_NUMBER | DELTA_TRANSFER_SIZE);
		}
	}
	pthread_mutex_unlock(&lock);
	return 0;
}

/* ---- the image converter ---- */

typedef int (*READ_IMAGE)(void *buffer, int buffer_size);
typedef int (*WRITE_IMAGE)(void *buffer, int buffer_count);

typedef struct {
	uint32_t image_types;
	READ_IMAGE read_image;
	int32_t duplicate_lines;
	uint32_t strip_line_count;
} CVT_CONVERT_INPUT;

typedef struct {
	uint32_t status;
	uint32_t extended_error;
	uint32_t output_line_count;
	uint32_t error_count;
} CVT_CONVERT_PROGRESS;

#define CVT_ERROR_CANT_RECODE 1     /* only data already in the output coding is passed through */

int is_jbig_supported(void)
{
	return 0;
}

/* How the lines are coded; a type that names no coding is T.4 1D (MH), which every fax takes. */
static uint32_t coding(uint32_t image_types)
{
	return (image_types & IMAGE_CODING_MASK) != 0 ? image_types & IMAGE_CODING_MASK : T4_1D;
}

/* Counts the T.4 EOL codes (eleven zero bits and a one) going by: the lines written. */
static uint32_t count_eols(const uint8_t *data, int count, uint32_t *zero_bits)
{
	uint32_t eols = 0;

	for (int i = 0; i < count; i++)
		for (int bit = 0; bit < 8; bit++)
			if ((data[i] >> bit) & 1) {
				if (*zero_bits >= 11)
					eols++;
				*zero_bits = 0;
			} else
				(*zero_bits)++;
	return eols;
}

uint32_t convert(CVT_CONVERT_PROGRESS *progress, uint32_t width, uint32_t out_image_types, WRITE_IMAGE write_image,
                 CVT_CONVERT_INPUT *header_input, CVT_CONVERT_INPUT *page_input)
{
	CVT_CONVERT_INPUT *inputs[2] = { header_input, page_input };
	uint8_t buffer[4096];
	uint32_t zero_bits = 0;

	memset(progress, 0, sizeof(*progress));
	for (int i = 0; i < 2; i++)
		if (inputs[i] != NULL && (inputs[i]->duplicate_lines || inputs[i]->strip_line_count != 0 ||
		                          coding(inputs[i]->image_types) != coding(out_image_types)))
			return progress->status = CVT_ERROR_CANT_RECODE;
	for (int i = 0; i < 2; i++) {
		int count;

		if (inputs[i] == NULL)
			continue;
		while ((count = inputs[i]->read_image(buffer, sizeof(buffer))) > 0) {
			progress->output_line_count += count_eols(buffer, count, &zero_bits);
			if (write_image(buffer, count) <= 0)
				return progress->status;
		}
	}
	return progress->status;
}
