using System;

namespace TalriVia
{
/// <summary>
/// Modes are ORed together. call_bt_xml tests the VERBOSE bit in allowed_output_modes.
/// </summary>
[Flags]
public enum DEVICE_SETUP_OUTPUT_MODE
{
NORMAL=1, 
VERBOSE=2, 
XML=4,
}

public delegate void DEVICE_SETUP_DONE_CALLBACK ();
public delegate void DEVICE_SETUP_OUTPUT_CALLBACK (DEVICE_SETUP_OUTPUT_MODE output_mode, string prompt, string output_str);

/// <summary>
/// Numbered from 0 in declaration order, so inserting a state renumbers every state after it.
/// </summary>
enum SER_MODEM_STATE : uint
{
ACQUIRE_COMM_PORT_DONE_STATE = 0,
RELEASE_COMM_PORT_DONE_STATE,
SETUP_COMM_PORT_STATE,	
INIT_STRING_RESPONSE_STATE,  /* check result of issuing init string, must be OK */
ATI3_QUERY_RESPONSE_STATE,   /* check result of issuing ATI3 string, must be OK */
ATI3_QUERY_OK_RESPONSE_STATE,   /* check result of issuing ATI3 string, must be OK */
CLASS_QUERY_RESPONSE_STATE, /* detected standard modem support state, send AT+FCLASS=? */
CLASS_QUERY_OK_RESPONSE_STATE,	
V34_QUERY_STATE,
V34_QUERY_RESPONSE_STATE,
CLS8_QUERY_STATE,
CLS8_QUERY_RESPONSE_STATE,
CLS8_QUERY_OK_RESPONSE_STATE,
MODEM_BE_DONE_STATE
}

internal delegate void SER_XML_CALLBACK (int event_id);

}
