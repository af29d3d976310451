using System;

using TalriVia;

namespace TalriVia
{
    /// <summary>
    /// Fax communication modes.
    /// </summary>
	[FlagsAttribute]
    public enum FAX_COMM_MODE : byte
	{
		/// <summary>
		/// Only bit 0 is defined.
		/// </summary>
		SNIFFER_MODE_MASK	= (byte) 1 << 0,
		SNIFFER_MODE		= SNIFFER_MODE_MASK,
		IMMEDIATE_PAGE		= SNIFFER_MODE_MASK	//!< The plug-in sends its pages as they come, as in sniffer mode.
	}

	/// <summary>
	/// The (sub) state the fax device is in.
	/// </summary>
	public enum FAX_COMMAND_STATE : byte
	{
		IDLE_COMMAND_STATE				= 0,
		RESET_COMMAND_STATE				= 1,
		DIAGNOSTICS_COMMAND_STATE		= 2, //! Running diagnostics.
		SET_AUTO_ANSWER_COMMAND_STATE   = 3,
		ABORTING						= 4
	}

	/// <summary>
	/// FAX allowed baud rates.
	/// </summary>
	[FlagsAttribute]
	public enum FAX_ALLOWED_BAUD_RATES 	: byte
	{
		BAUD_300_MASK	= (byte) 1 << 0,
		BAUD_2400_MASK	= (byte) 1 << 1,
		BAUD_4800_MASK	= (byte) 1 << 2,
		BAUD_7200_MASK	= (byte) 1 << 3,
		BAUD_9600_MASK	= (byte) 1 << 4,
		BAUD_12000_MASK	= (byte) 1 << 5,
		BAUD_14400_MASK	= (byte) 1 << 6,
		/// <summary>
		/// ALL is 0x7F, the seven rate bits together; the top bit is unused.
		/// </summary>
		ALL				= (BAUD_300_MASK | 
						   BAUD_2400_MASK | 
						   BAUD_4800_MASK | 
						   BAUD_7200_MASK | 
						   BAUD_9600_MASK | 
						   BAUD_12000_MASK | 
						   BAUD_14400_MASK)
	}

	/// <summary>
	/// FAX device types.  Since they are based on a byte, there cannot be
    /// more than 256 different types.
	/// </summary>
	public enum FAX_DEVICE_TYPE : byte
	{
		/// <summary>
		/// Values are byte-sized, so 255 is kept for UNKNOWN_FAX_DEVICE_TYPE.
		/// </summary>
		CLASS1_DEVICE_TYPE			= 0,
		CLASS2_DEVICE_TYPE			= 1,
		SATISFAX_DEVICE_TYPE        = 2,
		GAMMAFAX_DEVICE_TYPE        = 3,
		WILDFAX_DEVICE_TYPE			= 4,
		BROOKFAX_DEVICE_TYPE        = 5,
		NULLFAX_DEVICE_TYPE         = 6,
		BT_MAN_DEVICE_TYPE          = 7,
        DX_MAN_DEVICE_TYPE			= 8,
		BOS_MAN_DEVICE_TYPE         = 9,
        IP_FAX_DEVICE_TYPE          = 10,
        PLUGIN_FAX_DEVICE_TYPE      = 11,
        NULLFAX_PLUGIN_DEVICE_TYPE      = 12,
        DOTFAX_PLUGIN_DEVICE_TYPE = 13,
        DOTFAX = DOTFAX_PLUGIN_DEVICE_TYPE,

		UNKNOWN_FAX_DEVICE_TYPE     = 255
	}

    /// <summary>
    /// These are size limits shared with native structures; changing them alters the layout on both
    /// sides.
    /// </summary>
    public enum FAX_CONSTANTS : uint
    {
        MAX_FAX_DEVICES = 1024,
        MAX_FAX_DEVICE_NAME_STRLEN = 32,
        MAX_CSID_STRLEN = 20,
        MAX_DIAL_PREFIX_STRLEN = 60,
        MAX_DTMF_DIGITS_STRLEN = 31,
        MAX_DIAL_NUMBER_STRLEN = 60,
        MAX_CALLER_ID_STRLEN = 31,
        MAX_DIS_SIZE = 15,
        MAX_NSF_SIZE = 64
    }
    
	/// <summary>
	/// FAX device modes.
	/// </summary>
	[FlagsAttribute]
    public enum FAX_DEVICE_MODE : byte
	{
		/// <summary>
		/// Bits 0 to 6 are used; bit 7 stays free in this byte.
		/// </summary>
		DEFECTIVE_FAX_DEVICE_MASK				    = (byte) (1 << 0),		//!< If set in a FAX device, the FAX device is defective.
		FAX_DEVICE_IN_USE_MASK				        = (byte) (1 << 1),		//!< Other programs may not use the FAX card.
		DATA_DEVICE_IN_USE_MASK				        = (byte) (1 << 2),		//!< Other programs may not use the Data card.
		DOWNLINE_DEVICE_IN_USE_MASK			        = (byte) (1 << 3),		//!< Other programs may not use the Downline card.
		SEND_CAPABLE_MASK						    = (byte) (1 << 4),		//!< This FAX device may transmit (send) faxes.
		RECEIVE_CAPABLE_MASK					    = (byte) (1 << 5),		//!< This FAX device may receive (answer) faxes.
		NO_BUFFERED_PAGE_PERCENT_LOGIC_MASK         = (byte) (1 << 6),      //!< Pretend the percent of pages sent is based on all the free buffers.
		DOTFAX									    = (byte) (1 << 7),		//!< A DotFax plug-in port.
		IN_USE_MASK								    = FAX_DEVICE_IN_USE_MASK,
		FAX_OUT									    = SEND_CAPABLE_MASK,
		FAX_IN									    = RECEIVE_CAPABLE_MASK
	}
	/// <summary>
	/// FAX dial modes.
	/// </summary>
	public enum FAX_DIAL_MODE : byte
	{
		TONE_DIAL = 0,			//!< Tone Dial (DTMF).
		PULSE_DIAL = 1			//!< Pulse Dial.
	}

	/// <summary>
	/// FAX line types.
	/// </summary>
	public enum FAX_LINE_TYPE : byte
	{
		NORMAL_LINE = 0,			//!< Normal single ringtone line.
		DISTINCTIVE_RING_LINE = 1,	//!< Distinctive Ring - multiple ringtones.
        DTMF_PROMPT_LINE = 2	    //!< Wait for DTMF when a call is initiated.
	}

	/// <summary>
	/// Speaker volume control.
	/// </summary>
	public enum FAX_SPEAKER_VOLUME : byte
	{
		LOW_SPEAKER_VOLUME = 0,		//!< Low speaker volume.
		MEDIUM_SPEAKER_VOLUME = 1,	//!< Medium speaker volume.
		HIGH_SPEAKER_VOLUME = 2		//!< High speaker volume.
	}

	/// <summary>
	/// Speaker mode control.
	/// </summary>
	public enum FAX_SPEAKER_MODE : byte
	{
		SPEAKER_ALWAYS_OFF= 0,		//!< Always off.
		SPEAKER_ON_UNTIL_CARRIER = 1,//!< Off when carrier is detected.
		SPEAKER_ALWAYS_ON = 2		//!< Always ON (monitoring feature).
	}

	/// <summary>
	/// Protocol State.
	/// </summary>
	public enum FAX_PROTOCOL_STATE : byte
	{
		IDLE_PROTOCOL_STATE			    =   0,		//!< Protocol is idle.
        DIALING_PROTOCOL_STATE          = 	1,		//!< Protocol is dialing.
	    ANSWERING_PROTOCOL_STATE        =   2,		//!< Protocol is answering.
		TRANSMITTING_PROTOCOL_STATE     =   3,		//!< Protocol is transmitting.
	    RECEIVING_PROTOCOL_STATE        =   4,		//!< Protocol is receiving.
		PRE_MESSAGE_PROTOCOL_STATE      =   5,		//!< Protocol is emitting the pre-message(s).
		POST_MESSAGE_PROTOCOL_STATE     =   6,		//!< Protocol is emitting the post-message(s).
		DISCONNECTING_PROTOCOL_STATE    =   7,		//!< Protocol is disconnecting.
		RESYNCING						=	8,
		ESTABLISHING_SEND_MODEM_PARMS	=	9,
		ESTABLISHING_SEND_TRAINING		=	10,
		TRANSFERRING_ECM_COMMAND_DATA	=	11,
		RECEIVING_RESPONSE				=	12,
		SENDING_RESPONSE				=	13,
		GENERATING_TONE					=	14,
		NONE							=	IDLE_PROTOCOL_STATE,
		IDLE							=	IDLE_PROTOCOL_STATE,
		DIAL							=	DIALING_PROTOCOL_STATE,
		ANSWER							=	ANSWERING_PROTOCOL_STATE,
		FPS_SENDING_PAGE				=	TRANSMITTING_PROTOCOL_STATE,
		TRANSFERRING_IMAGE_DATA			=	TRANSMITTING_PROTOCOL_STATE
	}

	/// <summary>
	/// FAX Status Mode for current fax operation
	/// </summary>
	[FlagsAttribute]
	public enum FAX_STATUS_MODE	: UInt32
	{
		/// <summary>
		/// Bits 0-5 describe the running operation, bits 6-10 diagnostics results, bits 11-12 image
		/// and audio details.
		/// </summary>
		HOLDUP_MASK 							    = (UInt16) 1 << 0,
	 	SENDING_MASK								= (UInt16) 1 << 1,
	 	RECEIVING_MASK								= (UInt16) 1 << 2,
		PENDING_ACK_RECEIVE_PAGE_MASK				= (UInt16) 1 << 3,
		FRIENDLY_ABORTING_MASK						= (UInt16) 1 << 4,
	   	FAX_ALL_DONE_MASK					   	    = (UInt16) 1 << 5,
	   					
		DIAGNOSTICS_FAX_MODEM_FAILURE_MASK          = (UInt16) 1 << 6,
		DIAGNOSTICS_DATA_MODEM_FAILURE_MASK         = (UInt16) 1 << 7,
		DIAGNOSTICS_BUSY_MASK				        = (UInt16) 1 << 8,
		DIAGNOSTICS_UNKNOWN_FAILURE_MASK	    	    = (UInt16) 1 << 9,
		DIAGNOSTICS_SUCCESS_MASK				    = (UInt16) 1 << 10,

        SANITIZED_IMAGE_MASK                        = (UInt16) 1 << 11,
        G711_ALAW_AUDIO_MASK                        = (UInt16) 1 << 12,
        RINGING                                     = (UInt32) 1 << 13,
        HANGING_UP                                  = (UInt32) 1 << 14,
        COPY_QUALITY_OK                             = (UInt32) 1 << 15,
        OVERFLOW_OCCURRED                           = (UInt32) 1 << 16,
        TIFF_READ_FAIL_MASK                         = (UInt32) 1 << 17,
        DONT_CLOSE_ON_NEXT_FAX                      = (UInt32) 1 << 18,
        END_OF_PAGE_SCAN_LINES                      = (UInt32) 1 << 19,     //!< end_of_page_scan_line_count holds the page just ended.

        // Names of the other fax layers; a name means what the *_MASK it equals means.
        OFF_HOOK                                    = HOLDUP_MASK,          //!< A call waits for fax_comm_release_holdup.
        SEND                                        = SENDING_MASK,
        SEND_ACTIVE                                 = SENDING_MASK,
        RECEIVE                                     = RECEIVING_MASK,
        RECEIVE_ACTIVE                              = RECEIVING_MASK,
        RECEIVER                                    = RECEIVING_MASK,
        TRANSFER_ACTIVE_MASK                        = SENDING_MASK | RECEIVING_MASK,
        READY_FOR_MORE_PAGES                        = PENDING_ACK_RECEIVE_PAGE_MASK, //!< Page ended; next_receive_page is wanted.
        END_OF_PAGE_OK                              = PENDING_ACK_RECEIVE_PAGE_MASK,
        DONE                                        = FAX_ALL_DONE_MASK,    //!< The fax is finished, good or bad.
        ALL_DONE                                    = FAX_ALL_DONE_MASK,
        WORK_COMPLETE                               = FAX_ALL_DONE_MASK,
        TERMINATED                                  = FAX_ALL_DONE_MASK
	}

    /// <summary>
    /// Status delta bits.
    /// </summary>
	[FlagsAttribute]
    public enum FAX_STATUS_DELTA_BITS 	: UInt32
	{
		/// <summary>
		/// Each bit marks one status field that changed, so a reader can copy only changed fields;
		/// ALL sets every bit, including the unused ones above bit 15.
		/// </summary>
		MODE_DELTA_MASK									= (UInt32) 1 << 0,		//!< Mode delta.
		COMMAND_STATE_DELTA_MASK						= (UInt32) 1 << 1,		//!< Command state delta.
		PROTOCOL_STATE_DELTA_MASK						= (UInt32) 1 << 2,		//!< Protocol state delta.			    
		BAUD_RATE_DELTA_MASK							= (UInt32) 1 << 3,		//!< Baud rate delta.
		FREE_BUFFER_KBYTES_DELTA_MASK					= (UInt32) 1 << 4,		//!< Free buffer kbytes delta.		    
		MAX_IMAGE_TRANSFER_SIZE_DELTA_MASK				= (UInt32) 1 << 5,		//!< Maximum image transfer size delta.
		TRANSFER_PAGE_NUMBER_DELTA_MASK					= (UInt32) 1 << 6,		//!< Transfer page number delta.	    
		PAGE_COUNT_DELTA_MASK							= (UInt32) 1 << 7,		//!< Page count delta.				    
		ERROR_CODE_DELTA_MASK							= (UInt32) 1 << 8,		//!< Error code delta.
		RETRANSMIT_PAGE_NUMBER_DELTA_MASK				= (UInt32) 1 << 9,		//!< Retransmit page number delta.
    	CONNECT_SECONDS_DELTA_MASK						= (UInt32) 1 << 10,		//!< ConnectSeconds delta.
    	ACTIVE_FAX_COMM_DELTA_MASK						= (UInt32) 1 << 11,		//!< Fax communication delta.       
    	CURRENT_IMAGE_TYPE_DELTA_MASK					= (UInt32) 1 << 12,		//!< Current image type (Coarse/Fine) delta.
		CURRENT_TRANSFER_TYPE_DELTA_MASK				= (UInt32) 1 << 13,		//!< Current transfer type delta.
    	ERROR_COUNT_DELTA_MASK							= (UInt32) 1 << 14,		//!< Error count delta.
        MODULATION_PAGE_BYTES_SENT_DELTA_MASK			= (UInt32) 1 << 15,		//!< Modulation page bytes sent delta.
        CAPABILITIES									= (UInt32) 1 << 16,		//!< Allowed image/transfer types of the FAX_COMM changed.
        ALL												= 0xFFFFFFFF,

        // Names of the other fax layers; a name means what the *_DELTA_MASK it equals means.
        MODE = MODE_DELTA_MASK, MODE_BIT = MODE_DELTA_MASK, SET_MODE = MODE_DELTA_MASK,
        COMMAND_STATE = COMMAND_STATE_DELTA_MASK, COMMAND_STATE_BIT = COMMAND_STATE_DELTA_MASK,
        PROTOCOL_STATE = PROTOCOL_STATE_DELTA_MASK, PROTOCOL_BIT = PROTOCOL_STATE_DELTA_MASK,
        MODEM_PARMS = BAUD_RATE_DELTA_MASK, BAUD_RATE_BIT = BAUD_RATE_DELTA_MASK,
        FREE_KBYTES = FREE_BUFFER_KBYTES_DELTA_MASK,
        TRANSFER_SIZE = MAX_IMAGE_TRANSFER_SIZE_DELTA_MASK,
        TRANSFER_PAGE_NUMBER = TRANSFER_PAGE_NUMBER_DELTA_MASK, TRANSFER_PAGE_NUMBER_BIT = TRANSFER_PAGE_NUMBER_DELTA_MASK,
        PAGE_COUNT = PAGE_COUNT_DELTA_MASK, PAGE_COUNT_BIT = PAGE_COUNT_DELTA_MASK, FSDB_PAGE_NUMBER = PAGE_COUNT_DELTA_MASK,
        ERROR_CODE = ERROR_CODE_DELTA_MASK, ERROR_BIT = ERROR_CODE_DELTA_MASK,
        TIMERS = CONNECT_SECONDS_DELTA_MASK, SECONDS_BIT = CONNECT_SECONDS_DELTA_MASK,
        FAX_COMM = ACTIVE_FAX_COMM_DELTA_MASK, DOTFAX_CALL = ACTIVE_FAX_COMM_DELTA_MASK, CONFIGURED_MASK = ACTIVE_FAX_COMM_DELTA_MASK,
        CURRENT_IMAGE_TYPE = CURRENT_IMAGE_TYPE_DELTA_MASK, CURRENT_IMAGE_TYPE_BIT = CURRENT_IMAGE_TYPE_DELTA_MASK,
        CURRENT_TRANSFER_TYPE = CURRENT_TRANSFER_TYPE_DELTA_MASK, TRANSFER_STATE_BIT = CURRENT_TRANSFER_TYPE_DELTA_MASK,
        ERROR_COUNTS = ERROR_COUNT_DELTA_MASK, ERROR_COUNTS_BIT = ERROR_COUNT_DELTA_MASK,
        MODULATION_PAGE_BYTES_SENT = MODULATION_PAGE_BYTES_SENT_DELTA_MASK, FSDB_MODULATION_PAGE_BYTES_SENT = MODULATION_PAGE_BYTES_SENT_DELTA_MASK,
        TIFF_TAG_BIT = MODULATION_PAGE_BYTES_SENT_DELTA_MASK

	}

	[FlagsAttribute]
	public enum FAX_RECEIVED_RING_TYPE 	: byte
	{
		/// <summary>
		/// Zero is a value, not a flag, so it tests false against any mask.
		/// </summary>
		UNKNOWN_RING_TYPE					= 0,
		LONG_RING_TYPE_MASK					= 1 << 0,
		LONG_LONG_RING_TYPE_MASK			= 1 << 1,
		SHORT_LONG_SHORT_RING_TYPE_MASK		= 1 << 2
	}

    public enum FAX_RECEIVED_DIAL_NUMBER_TYPE : byte
    {
        UNKNOWN_RECEIVED_DIAL_NUMBER_TYPE = 0,
		/// <summary>
		/// Value 1 is not defined.
		/// </summary>
		DID_RECEIVED_DIAL_NUMBER_TYPE = 2,
		LOCAL_FAX_DTMF_DIGITS_DIAL_NUMBER_TYPE = 3,
		SIP_URI = 4
    }

	/// <summary>
	/// FAX available image types.
	/// </summary>
	[FlagsAttribute]
	public enum FAX_IMAGE_TYPES :  UInt16
	{
		HUFFMAN_IMAGE_TYPE_MASK                 = (UInt16) 1 << 0,
        TWO_D_HUFFMAN_IMAGE_TYPE_MASK           = (UInt16) 1 << 1,
        T6_IMAGE_TYPE_MASK                      = (UInt16) 1 << 2,
        PCX_IMAGE_TYPE_MASK                     = (UInt16) 1 << 3,
		COARSE_IMAGE_TYPE_MASK			        = (UInt16) 1 << 4,
		FINE_IMAGE_TYPE_MASK				    = (UInt16) 1 << 5,
 		JPEG_IMAGE_TYPE_MASK				    = (UInt16) 1 << 6,
 		JBIG_IMAGE_TYPE_MASK			   	    = (UInt16) 1 << 7,
 		COLOR_IMAGE_TYPE_MASK				    = (UInt16) 1 << 8,
        DPI_200H_400V_IMAGE_TYPE_MASK           = (UInt16) 1 << 9,
        DPI_300H_300V_IMAGE_TYPE_MASK           = (UInt16) 1 << 10,
        DPI_400H_400V_IMAGE_TYPE_MASK           = (UInt16) 1 << 11,
        /// <summary>
        /// ALL is 0x0FFF, bits 0 to 11.
        /// </summary>
        ALL						                = (HUFFMAN_IMAGE_TYPE_MASK | 
                                                    TWO_D_HUFFMAN_IMAGE_TYPE_MASK | 
                                                    T6_IMAGE_TYPE_MASK | 
                                                    PCX_IMAGE_TYPE_MASK | 
                                                    COARSE_IMAGE_TYPE_MASK | 
                                                    FINE_IMAGE_TYPE_MASK | 
                                                    JPEG_IMAGE_TYPE_MASK | 
                                                    JBIG_IMAGE_TYPE_MASK | 
                                                    COLOR_IMAGE_TYPE_MASK | 
                                                    DPI_200H_400V_IMAGE_TYPE_MASK | 
                                                    DPI_300H_300V_IMAGE_TYPE_MASK | 
                                                    DPI_400H_400V_IMAGE_TYPE_MASK),
        FIT_CLEAR                               = (UInt16) 1 << 12,
        FIT_FINE                                = (UInt16) 1 << 13,
        FIT_SUPERFINE                           = (UInt16) 1 << 14,
        FIT_ASN1                                = (UInt16) 1 << 15,

        // Names of the other fax layers. The type is 16 bits wide (plugin_fax casts it to ushort),
        // so each name is the *_MASK of the same coding or vertical resolution; widths are not kept.
        NULL                                    = 0,
        T4_1D                                   = HUFFMAN_IMAGE_TYPE_MASK,
        T4_2D                                   = TWO_D_HUFFMAN_IMAGE_TYPE_MASK,
        FIT_2D                                  = TWO_D_HUFFMAN_IMAGE_TYPE_MASK,
        BILEVEL_MMR_MASK                        = T6_IMAGE_TYPE_MASK,
        BILEVEL_MMR_SEG_MASK                    = T6_IMAGE_TYPE_MASK,
        RAW                                     = PCX_IMAGE_TYPE_MASK,
        BILEVEL_MASK                            = HUFFMAN_IMAGE_TYPE_MASK | TWO_D_HUFFMAN_IMAGE_TYPE_MASK | T6_IMAGE_TYPE_MASK | PCX_IMAGE_TYPE_MASK,
        TIFF6_BILEVEL                           = BILEVEL_MASK,     //!< Documents the fax server renders to bilevel fax pages.
        DCM3                                    = BILEVEL_MASK,
        TEXT_PLAIN                              = BILEVEL_MASK,
        TEXT_FORMATTED                          = BILEVEL_MASK,
        UNIDRVHI                                = BILEVEL_MASK,
        GRAY_MASK                               = JPEG_IMAGE_TYPE_MASK,
        TIFF6_GRAY5                             = JPEG_IMAGE_TYPE_MASK,
        COLOR_MASK                              = COLOR_IMAGE_TYPE_MASK,
        JBIG_FINE                               = JBIG_IMAGE_TYPE_MASK,
        FIT_200D                                = COARSE_IMAGE_TYPE_MASK,   //!< 98 lines per inch.
        FIT_200                                 = FINE_IMAGE_TYPE_MASK,     //!< 196 lines per inch.
        FIT_R8                                  = DPI_200H_400V_IMAGE_TYPE_MASK, //!< 1728 pels a line.
        FIT_R12                                 = DPI_300H_300V_IMAGE_TYPE_MASK, //!< 2592 pels a line.
        FIT_R16                                 = DPI_400H_400V_IMAGE_TYPE_MASK, //!< 3456 pels a line.
        NORMAL_RES_NORMAL_WIDTH                 = COARSE_IMAGE_TYPE_MASK,
        NORMAL_RES_A4_WIDTH                     = COARSE_IMAGE_TYPE_MASK,
        NORMAL_RES_B4_WIDTH                     = COARSE_IMAGE_TYPE_MASK,
        FINE_RES_NORMAL_WIDTH                   = FINE_IMAGE_TYPE_MASK,
        FINE_RES_A4_WIDTH                       = FINE_IMAGE_TYPE_MASK,
        FINE_RES_B4_WIDTH                       = FINE_IMAGE_TYPE_MASK,
        SUPERFINE_RES_NORMAL_WIDTH              = DPI_200H_400V_IMAGE_TYPE_MASK,
        SUPERFINE_RES_A4_WIDTH                  = DPI_200H_400V_IMAGE_TYPE_MASK,
        SUPERFINE_RES_B4_WIDTH                  = DPI_200H_400V_IMAGE_TYPE_MASK,
        F300_RES_NORMAL_WIDTH                   = DPI_300H_300V_IMAGE_TYPE_MASK,
        F300_RES_A4_WIDTH                       = DPI_300H_300V_IMAGE_TYPE_MASK,
        F300_RES_B4_WIDTH                       = DPI_300H_300V_IMAGE_TYPE_MASK
	}

	/// <summary>
	/// FAX available transfer types.
	/// </summary>
	[FlagsAttribute]
    public enum FAX_TRANSFER_TYPES	: byte
	{
		FAX_IMAGE_TRANSFER_MASK					= (byte) 1 << 0,
		FAX_ECM_IMAGE_TRANSFER_MASK		    	= (byte) 1 << 1,
		INTEL_FILE_TRANSFER_MASK				= (byte) 1 << 2,
 		CCITT_FILE_TRANSFER_MASK				= (byte) 1 << 3,
 		GAMMAFAX_FILE_TRANSFER_MASK  			= (byte) 1 << 4,
		V34_TRANSFER_MASK						= (byte) 1 << 5,
		/// <summary>
		/// ALL is 0x3F, bits 0 to 5.
		/// </summary>
		ALL						                = (byte) (FAX_IMAGE_TRANSFER_MASK | 
                                                    FAX_ECM_IMAGE_TRANSFER_MASK | 
                                                    INTEL_FILE_TRANSFER_MASK | 
                                                    CCITT_FILE_TRANSFER_MASK | 
                                                    GAMMAFAX_FILE_TRANSFER_MASK | 
                                                    V34_TRANSFER_MASK),
		T38_IP									= (byte) 1 << 6,
		MEETME									= (byte) 1 << 7,

		// Names of the other fax layers. The type is 8 bits wide (plugin_fax casts it to byte).
		NULL									= 0,
		T30										= FAX_IMAGE_TRANSFER_MASK,
		FDT										= FAX_IMAGE_TRANSFER_MASK,
		ECHOFAX									= FAX_ECM_IMAGE_TRANSFER_MASK,
		V34FAX									= V34_TRANSFER_MASK,
		IMAGE_MASK								= FAX_IMAGE_TRANSFER_MASK | FAX_ECM_IMAGE_TRANSFER_MASK | V34_TRANSFER_MASK | T38_IP | MEETME,
		UNCOMPRESSED_FIXED_MASK					= INTEL_FILE_TRANSFER_MASK,
		UNCOMPRESSED_STRIPED_MASK				= CCITT_FILE_TRANSFER_MASK,
		UNCOMPRESSED_SEGMENTED_MASK				= GAMMAFAX_FILE_TRANSFER_MASK
	}

	/// <summary>
    /// Dial progress detection modes.
	/// </summary>
	[FlagsAttribute]
    public enum FAX_DIAL_PROGRESS_MODE : byte
    {
        DETECT_DIAL_TONE_MASK					= (byte) 1 << 0,
        DETECT_BUSY_TONE_MASK					= (byte) 1 << 1
    }

    [FlagsAttribute]
    public enum SHOW_OUTPUT_CONSOLE_MODE : UInt16
    {
        USE_EXISTING_SHOW_CONSOLE_HANDLE_MASK = (UInt16)1 << 0, //!< Use existing console.
        CREATE_NEW_PROCESS_MASK = (UInt16)1 << 1, //!< Create a new console process to display on.
        CREATE_NON_BUFFERED_FIXED_TILDE_MASK = (UInt16)1 << 2, //!< Display text as fixed columns.
        /// <summary>
        /// open() sets this bit when a non-blank file path is given, and then passes the file
        /// params pointer.
        /// </summary>
        OPEN_CAPTURE_FILE_MASK = (UInt16)1 << 3, //!< Open file name after.
        WRITE_COLORS_TO_CAPTURE_FILE_MASK = (UInt16)1 << 4 //!< Write color escape sequences to the capture file.
    }


    [FlagsAttribute]
    public enum SHOW_OUTPUT_FILE_MODE : UInt16
    {
        FLUSH_AFTER_EACH_WRITE_MASK = (UInt16)1 << 0, //!< Flush after each write so it will capture things even if we crash.
        APPEND_CAPTURE_FILE_MASK = (UInt16)1 << 1, //!< Append capture messages at the end of this file.
        OVERWRITE_CAPTURE_FILE_MASK = (UInt16)1 << 2 //!< Erase the target file and open a new one.
    }

    [FlagsAttribute]
    public enum SHOW_TYPE_AND_MODE : uint
    {
        /// <summary>
        /// The low four bits hold the output type, a number, not a set of flags; test with (value
        /// &amp; MASK) == TYPE. Bits from 16 upward are independent flags.
        /// </summary>
        SHOW_OUTPUT_TYPE_MASK = 15u,
        SHOW_OUTPUT_TYPE_CONSOLE = 0u,
        SHOW_OUTPUT_TYPE_FILE = 1u,
        SHOW_OUTPUT_TYPE_FBLOGGER = 2u,
        /// <summary>
        /// NONE equals the mask, so open() treats it as "do not open".
        /// </summary>
        SHOW_OUTPUT_TYPE_NONE = 15u,
        SHOW_OUTPUT_DISPLAY_DATE_MASK = 16u,
        SHOW_OUTPUT_DISPLAY_TIME_MASK = 32u,
        SHOW_RING3_WAIT_OUTPUT_MASK = 64u,
        COMMENT = 128u, //!< Later lines are written as comments, after the header.
        TO_FILE_FROM_PRECISE_TIME_MASK = 256u,
        TO_RING3_BUFFER_FROM_PRECISE_TIME_MASK = 512u,
        SHOW_TYPE_CONSOLE = SHOW_OUTPUT_TYPE_CONSOLE,
        TO_CONSOLE_AS_COMMAND_LINE = SHOW_OUTPUT_TYPE_CONSOLE,
        SHOW_TYPE_FILE = SHOW_OUTPUT_TYPE_FILE,
        SEPARATE_FILES_AS_COMMAND_LINE = SHOW_OUTPUT_TYPE_FILE, //!< One file per device, <device>.dbg.
        SHOW_TYPE_LOG = SHOW_OUTPUT_TYPE_FBLOGGER,
        SHOW_MODE_STANDARD = SHOW_OUTPUT_DISPLAY_TIME_MASK
    }

}
