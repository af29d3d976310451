/* Stand-in for a fax board driver DLL of the direct back end (loaded by DOTFAX_COMMUNICATOR_DRIVER):
 * init_overlay registers with the fax_comm interface (dotfax_w32.dll) a pair of fax devices
 * joined back to back, B2BFAX_1 (sends) and B2BFAX_2 (receives); "/U" takes them away again. */
#include <stdint.h>

typedef void (*INIT_OVERLAY_DISPLAY_PROC)(void *app, uint32_t message_type, const char *message_str, uint32_t wparam);

uint32_t fax_comm_register_driver(const char *driver_name);
void fax_comm_unregister_driver(const char *driver_name);

uint32_t init_overlay(INIT_OVERLAY_DISPLAY_PROC display_proc, void *app, const char *cmd_line)
{
	if (cmd_line != 0 && (cmd_line[0] == '/' || cmd_line[0] == '-') && (cmd_line[1] == 'U' || cmd_line[1] == 'u')) {
		fax_comm_unregister_driver("B2BFAX");
		display_proc(app, 0, "B2BFAX back-to-back fax pair unloaded\r\n", 0);
		return 0;
	}
	if (fax_comm_register_driver("B2BFAX") != 0)
		return 1;
	display_proc(app, 0, "B2BFAX back-to-back fax pair loaded\r\n", 0);
	return 0;
}
