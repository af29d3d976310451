/*
 * Builds error records and the exceptions that carry them. FB_ERROR holds a message-class name, a
 * message name, a numeric code, an optional Win32 code, texts and an app-defined object. Each
 * constructor resets these to an unknown state, then fills them from message enums whose text
 * FB_MSG provides, from a raw number or message, or from the thread's last Win32 error.
 * FB_EXCEPTION is built only through its static create_ helpers, which wrap an FB_ERROR and use
 * its error_message as the exception message; the throw_ helpers throw whatever the matching
 * create_ returns. Both types are serializable, and the exception stores its FB_ERROR under the
 * key "fb_error".
 */
using System;
using System.Text;
using System.Runtime.Serialization;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;



namespace TalriVia
{
#pragma warning disable 1591 // .NET API documentation missing


	[Serializable]
	public class FB_ERROR
	{
		/// <summary>
		/// Tells FormatMessage to look the code up in the system message table.
		/// </summary>
		const int FORMAT_MESSAGE_FROM_SYSTEM = 0x1000;

		[DllImport ("kernel32.dll", CharSet = CharSet.Auto)]
		static extern int FormatMessage( 
			int flags, 
			IntPtr source, 
			int messageId, 
			int languageId, 
			System.Text.StringBuilder buffer, 
			int size, 
			IntPtr arguments); 

		/// <summary>
		/// Every other constructor chains here first, so each instance starts in the unknown state.
		/// </summary>
		public FB_ERROR()
		{
			this.set_unknown();
		}

		public FB_ERROR( Enum class_enum, Enum msg_enum, params object[] args ) : this()
		{
			this.set_error( class_enum, msg_enum, args );
		}

		public FB_ERROR( Enum msg_enum, params object[] args ) : this()
		{
			this.set_error( msg_enum, args );
		}

		public FB_ERROR( Enum class_enum, Enum msg_enum ) : this()
		{
			this.set_error( class_enum, msg_enum );
		}

		public FB_ERROR( Enum msg_enum ) : this()
		{
			this.set_error( msg_enum );
		}


		/// <summary>
		/// Only the message is set; error_number stays 0xFFFFFFFF and the names keep their unknown
		/// values.
		/// </summary>
		public FB_ERROR( string error_message ) : this()
		{
			this.error_message = error_message;
		}

		public FB_ERROR( uint error_number ) : this()
		{
			this.set_error( error_number );
		}

		/// <summary>
		/// The names keep their unknown values here instead of being looked up from error_number,
		/// as the single-number constructor does.
		/// </summary>
		public FB_ERROR( uint error_number, string error_message ) : this()
		{
			this.error_number = error_number;
			this.error_message = error_message;
		}

		/// <summary>
		/// Must run right after the failing P/Invoke, which has to be declared with SetLastError =
		/// true, because a later call can overwrite the saved code; the system text is passed as a
		/// format argument after the function name and the code.
		/// </summary>
		public void set_win32_last_error( string function_name )
		{
			uint error_code = (uint)Marshal.GetLastWin32Error();

			// get the error message for the reason
			StringBuilder sb = new StringBuilder(1024);
			// When no system text exists for the code, the new StringBuilder stays empty and the
			// message simply lacks that text.
			int result = FormatMessage( FORMAT_MESSAGE_FROM_SYSTEM, IntPtr.Zero, (int)error_code, 0, sb, sb.Capacity, IntPtr.Zero );

			this.set_error( FB_MSG_CLASSES.DOTNET_FB_UTIL_MSG_CLASS, DOTNET_FB_UTIL_MSG_CLASS.DLLIMPORT_CALL_FAILED, function_name, error_code, sb );
			// Set after set_error, because the set_unknown call inside that overload would
			// otherwise zero it.
			this.extended_error_number = error_code;
		}
	
		/// <summary>
		/// Resets first, so the extended code, the detail text and the app object go back to their
		/// defaults. The unboxing cast reads msg_enum's numeric value and throws
		/// InvalidCastException if its underlying type differs from that of DUMMY_UINT_ENUM.
		/// </summary>
		public void set_error( Enum class_enum, Enum msg_enum, params Object[] args )
		{
			this.set_unknown();

			this.class_enum_name = class_enum.ToString();
			this.msg_enum_name = msg_enum.ToString();
			this.error_number = (uint)(DUMMY_UINT_ENUM)msg_enum;
			this.error_message = FB_MSG.get_formatted_brief_msg_str( class_enum, msg_enum, args );
		}

		public void set_error( Enum msg_enum, params Object[] args )
		{
			this.set_unknown();

			this.class_enum_name = FB_MSG.get_class_name_for_msg_enum( msg_enum );
			this.msg_enum_name = msg_enum.ToString();
			this.error_number = (uint)(DUMMY_UINT_ENUM)msg_enum;
			this.error_message = FB_MSG.get_formatted_brief_msg_str( msg_enum, args );
		}

		/// <summary>
		/// Unlike the args overloads, this one does not reset first, so on a reused instance the
		/// extended code, detail text and app object keep their earlier values.
		/// </summary>
		public void set_error( Enum class_enum, Enum msg_enum )
		{
			this.class_enum_name = class_enum.ToString();
			this.msg_enum_name = msg_enum.ToString();
			this.error_number = (uint)(DUMMY_UINT_ENUM)msg_enum;
			this.error_message = FB_MSG.get_brief_msg_string( msg_enum );
		}

		/// <summary>
		/// Also no reset; the class name is looked up from the message enum instead of being passed
		/// in.
		/// </summary>
		public void set_error( Enum msg_enum )
		{
			this.class_enum_name = FB_MSG.get_class_name_for_msg_enum( msg_enum );
			this.msg_enum_name = msg_enum.ToString();
			this.error_number = (uint)(DUMMY_UINT_ENUM)msg_enum;
			this.error_message = FB_MSG.get_brief_msg_string( msg_enum );
		}

		/// <summary>
		/// Fills both names by reference from the number and takes the brief text for that number;
		/// there is no reset here either.
		/// </summary>
		public void set_error( uint error_number )
		{
			this.error_number = error_number;
			FB_MSG.get_enum_names_for_msg_number( error_number, ref this.class_enum_name, ref this.msg_enum_name );
			this.error_message = FB_MSG.get_brief_msg_string( error_number );
		}

		/// <summary>
		/// 0xFFFFFFFF marks an error with no number; ToString prints it as 4294967295 (0xFFFFFFFF).
		/// </summary>
		public void set_unknown()
		{
			this.class_enum_name = FB_MSG_CLASSES.DOTNET_UNKNOWN_MSG_CLASS.ToString();
			this.msg_enum_name = GENERIC_MSG_CLASS.UNKNOWN.ToString();
			this.error_number = 0xFFFFFFFF;
            this.extended_error_number = 0x00000000;
			this.error_message = String.Empty;
			this.detailed_error_message = String.Empty;
			this.app_specific_error_object = null;
		}

		/// <summary>
		/// Prints one field per line, each prefixed with its name. error_message and error_number
		/// always appear; the names are skipped when empty, the extended code when 0 and the detail
		/// when null or empty. A null name passes the String.Empty test and prints as blank.
		/// </summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder(64);
		
			sb.Append( "error_message = " );
			sb.Append( this.error_message );

			if( this.class_enum_name != String.Empty )
			{
				sb.AppendLine();
				sb.Append( "class_enum_name = " );
				sb.Append( this.class_enum_name );
			}

			if( this.msg_enum_name != String.Empty )
			{
				sb.AppendLine();
				sb.Append( "msg_enum_name = " );
				sb.Append( this.msg_enum_name );
			}

			sb.AppendLine();
			// The same number is formatted twice, so 5 prints as "5 (0x00000005)".
			sb.AppendFormat( "error_number = {0} (0x{0:X8})", this.error_number );

            if (this.extended_error_number != 0x00000000)
            {
                sb.AppendLine();
                sb.AppendFormat("extended error_code = {0} (0x{0:X8})", this.extended_error_number);
            }

			if( (this.detailed_error_message != null) && (this.detailed_error_message != String.Empty) )
			{
				sb.AppendLine();
				sb.Append( "detailed error message = " );
				sb.Append( this.detailed_error_message );
			}

			return sb.ToString();
		}

		public String class_enum_name;
		public String msg_enum_name;
		public uint error_number;
        public uint extended_error_number;
		public String error_message;
		public String detailed_error_message;
		/// <summary>
		/// Free slot for callers' own data, cleared by set_unknown; serializing the record includes
		/// this object, so it must be serializable too.
		/// </summary>
		public Object app_specific_error_object;
	}

	[Serializable]
	public class FB_EXCEPTION : ApplicationException, ISerializable
	{
		public FB_ERROR fb_error;

		/// <summary>
		/// Private, so instances come only from the create_ helpers, which always pass
		/// fb_error.error_message as the message.
		/// </summary>
		private FB_EXCEPTION( string message, Exception inner, FB_ERROR fb_error )
			: base( message, inner )
		{
			this.fb_error = fb_error;
		}

		/// <summary>
		/// Deserialization constructor; it reads the "fb_error" entry that GetObjectData writes, so
		/// the two key strings must match.
		/// </summary>
		protected FB_EXCEPTION( SerializationInfo info, StreamingContext context )
			: base( info, context )
		{
			this.fb_error = (FB_ERROR)info.GetValue( "fb_error", typeof(FB_ERROR) );
		}

		public override void GetObjectData( SerializationInfo info, StreamingContext context )
		{
			base.GetObjectData( info, context );
			info.AddValue( "fb_error", this.fb_error );
		}

		/// <summary>
		/// Puts the FB_ERROR fields ahead of the base text, which holds the type, message, inner
		/// exception and stack trace.
		/// </summary>
		public override string ToString()
		{
			if( this.fb_error != null )
				return this.fb_error.ToString() + Environment.NewLine + base.ToString();
			else
				return base.ToString();
		}

		/// <summary>
		/// A null fb_error throws NullReferenceException here instead of producing an exception.
		/// </summary>
		static public FB_EXCEPTION create_fb_exception( FB_ERROR fb_error )
		{
			return new FB_EXCEPTION( fb_error.error_message, null, fb_error ); 
		}

		static public FB_EXCEPTION create_fb_exception( Enum class_enum, Enum msg_enum )
		{
			FB_ERROR fb_error = new FB_ERROR( class_enum, msg_enum );

			return new FB_EXCEPTION( fb_error.error_message, null, fb_error ); 
		}

		static public FB_EXCEPTION create_fb_exception( Enum msg_enum )
		{
			FB_ERROR fb_error = new FB_ERROR( msg_enum );

			return new FB_EXCEPTION( fb_error.error_message, null, fb_error ); 
		}

		static public FB_EXCEPTION create_fb_exception( Enum class_enum, Enum msg_enum, params Object[] args )
		{
			FB_ERROR fb_error = new FB_ERROR( class_enum, msg_enum, args );

			return new FB_EXCEPTION( fb_error.error_message, null, fb_error ); 
		}

		static public FB_EXCEPTION create_fb_exception( Enum msg_enum, params Object[] args )
		{
			FB_ERROR fb_error = new FB_ERROR( msg_enum, args );

			return new FB_EXCEPTION( fb_error.error_message, null, fb_error ); 
		}

		/// <summary>
		/// The overloads that take inner keep it as InnerException, so the cause appears in
		/// ToString.
		/// </summary>
		static public FB_EXCEPTION create_fb_exception( Enum class_enum, Enum msg_enum, Exception inner )
		{
			FB_ERROR fb_error = new FB_ERROR( class_enum, msg_enum );
			
			return new FB_EXCEPTION( fb_error.error_message, inner, fb_error ); 
		}

		static public FB_EXCEPTION create_fb_exception( Enum msg_enum, Exception inner )
		{
			FB_ERROR fb_error = new FB_ERROR( msg_enum );
			
			return new FB_EXCEPTION( fb_error.error_message, inner, fb_error ); 
		}

		static public FB_EXCEPTION create_fb_exception( Enum class_enum, Enum msg_enum, Exception inner, params Object[] args )
		{
			FB_ERROR fb_error = new FB_ERROR( class_enum, msg_enum, args );
			
			return new FB_EXCEPTION( fb_error.error_message, inner, fb_error ); 
		}

		static public FB_EXCEPTION create_fb_exception( Enum msg_enum, Exception inner, params Object[] args )
		{
			FB_ERROR fb_error = new FB_ERROR( msg_enum, args );
			
			return new FB_EXCEPTION( fb_error.error_message, inner, fb_error ); 
		}


		/// <summary>
		/// Plain-text errors keep the unknown names and the number 0xFFFFFFFF.
		/// </summary>
		static public FB_EXCEPTION create_fb_exception( string error_message )
		{
			FB_ERROR fb_error = new FB_ERROR( error_message );

			return new FB_EXCEPTION( fb_error.error_message, null, fb_error ); 
		}

		static public FB_EXCEPTION create_fb_exception( string error_message, Exception inner )
		{
			FB_ERROR fb_error = new FB_ERROR( error_message );

			return new FB_EXCEPTION( fb_error.error_message, inner, fb_error ); 
		}


		/// <summary>
		/// Call this straight after the failing native call, before anything else can replace the
		/// last-error code.
		/// </summary>
		static public FB_EXCEPTION create_fb_win32_last_error_exception( string function_name )
		{
			FB_ERROR fb_error = new FB_ERROR();

			fb_error.set_win32_last_error( function_name );
			return create_fb_exception( fb_error );
		}


		/// <summary>
		/// The throw_ helpers never return normally; each throws the exception built by the
		/// matching create_ overload.
		/// </summary>
		static public void throw_fb_exception( FB_ERROR fb_error )
		{
			throw create_fb_exception( fb_error );
		}

		static public void throw_fb_exception( Enum class_enum, Enum msg_enum )
		{
			throw create_fb_exception( class_enum, msg_enum );
		}

		static public void throw_fb_exception( Enum msg_enum )
		{
			throw create_fb_exception( msg_enum );
		}

		static public void throw_fb_exception( Enum class_enum, Enum msg_enum, params Object[] args )
		{
			throw create_fb_exception( class_enum, msg_enum, args );
		}

		static public void throw_fb_exception( Enum msg_enum, params Object[] args )
		{
			throw create_fb_exception( msg_enum, args );
		}

		static public void throw_fb_exception( Enum class_enum, Enum msg_enum, Exception inner )
		{
			throw create_fb_exception( class_enum, msg_enum, inner );
		}

		static public void throw_fb_exception( Enum msg_enum, Exception inner )
		{
			throw create_fb_exception( msg_enum, inner );
		}

		static public void throw_fb_exception( Enum class_enum, Enum msg_enum, Exception inner, params Object[] args )
		{
			throw create_fb_exception( class_enum, msg_enum, inner, args );
		}

		static public void throw_fb_exception( Enum msg_enum, Exception inner, params Object[] args )
		{
			throw create_fb_exception( msg_enum, inner, args );
		}


		static public void throw_fb_exception( string error_message )
		{
			throw create_fb_exception( error_message );
		}

		static public void throw_fb_exception( string error_message, Exception inner )
		{
			throw create_fb_exception( error_message, inner );
		}

		static public void throw_fb_win32_last_error_exception( string function_name )
		{
			throw create_fb_win32_last_error_exception( function_name );
		}
	}
#pragma warning restore 1591 // .NET API documentation missing
}
