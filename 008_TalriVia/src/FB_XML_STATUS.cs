/*
 * Converts between FB_ERROR objects and XML status elements. get_status_and_update_fb_error
 * presets a "not found" error, then scans the rest of the reader and passes each element at the
 * given depth to check_status_element_and_update_fb_error, which fills the field matching the tag
 * name regardless of case. The write_xml_status overloads emit STATUS and STATUS_NUM, plus enum,
 * detailed and extended elements only when they hold values. The Exception overload first turns a
 * plain exception into an FB_ERROR. Every writer swallows exceptions, so a failed write can leave
 * partial output with no signal.
 */
using System;
using System.Xml;
using System.Net.Sockets;
using Microsoft.Win32.SafeHandles;
using System.Security.AccessControl;

namespace TalriVia
{
    public class FB_XML_STATUS
    {
        static public void
        check_status_element_and_update_fb_error(XmlReader xml_reader, FB_ERROR fb_error)
        {
            // Upper-casing makes tag matching case-insensitive, and unknown names are ignored.
            // ReadString consumes the element's text and moves the reader forward.
            switch ( xml_reader.Name.ToUpper() ) {

                case "STATUS" :
                    fb_error.error_message = xml_reader.ReadString();
                    break;

                case "STATUS_NUM" :
                    try {
                        fb_error.error_number =
                            Convert.ToUInt32( xml_reader.ReadString() );
                    } catch {
                        // Empty or non-numeric text yields 0, which also skips the enum-name
                        // lookup below.
                        fb_error.error_number = 0;
                    }
                    if ( fb_error.error_number != 0 ) {
                        // The looked-up names overwrite any STATUS_CLASS_ENUM or STATUS_MSG_ENUM
                        // read earlier, while those elements override the lookup if they come
                        // later, so element order decides the result.
                        FB_MSG.get_enum_names_for_msg_number( fb_error.error_number,
                            ref fb_error.class_enum_name,
                            ref fb_error.msg_enum_name );
                    }
                    break;

                case "STATUS_CLASS_ENUM" :
                    fb_error.class_enum_name = xml_reader.ReadString();
                    break;

                case "STATUS_MSG_ENUM" :
                    fb_error.msg_enum_name = xml_reader.ReadString();
                    break;

                case "STATUS_DETAILED" :
                    fb_error.detailed_error_message = xml_reader.ReadString();
                    break;

                case "STATUS_EXTENDED_ERROR_NUMBER" :
                    // Unlike STATUS_NUM, bad text here is not caught, so conversion exceptions
                    // reach the caller.
                    fb_error.extended_error_number =
                        Convert.ToUInt32( xml_reader.ReadString() );
                    break;
            }
        }

        static public void
        set_fb_error_to_status_not_found(FB_ERROR fb_error)
        {
            fb_error.set_error(
                FB_MSG_CLASSES.DOTNET_FB_UTIL_MSG_CLASS,
                DOTNET_FB_UTIL_MSG_CLASS.RESULT_ELEMENT_NOT_FOUND);
        }

        static public void
        get_status_and_update_fb_error(XmlReader xml_reader,
            FB_ERROR fb_error, int status_depth)
        {
            // Preset so that a reader with no status elements leaves this error in place.
            set_fb_error_to_status_not_found(fb_error);
            // Reads to the end of the input rather than to the end of the parent element, and only
            // elements exactly at status_depth are examined.
            while ( xml_reader.Read() ) {
                if ( xml_reader.Depth == status_depth ) {
                    if ( xml_reader.NodeType == XmlNodeType.Element ) {
                        check_status_element_and_update_fb_error(xml_reader, fb_error);
                    }
                }
            }
        }


        static public void
        write_xml_status(XmlWriter xml_writer, string status, uint status_num )
        {
            try {
                xml_writer.WriteElementString("STATUS", status);
                xml_writer.WriteElementString("STATUS_NUM", status_num.ToString() );
            } catch {
            }
        }

        static public void
        write_xml_success_status(XmlWriter xml_writer)
        {
            try {
                string success_str = FB_MSG.get_brief_msg_string(
                        DOTNET_FB_UTIL_MSG_CLASS.SUCCESS );

                // A missing or empty message text falls back to "Success", and number 0 tells
                // readers to skip the enum lookup.
                if ( ( success_str == null ) || ( success_str == "" ) )
                    success_str = "Success";

                write_xml_status(xml_writer, success_str, 0);
            } catch {
            }
        }

        static public void
        write_xml_status(XmlWriter xml_writer, FB_ERROR fb_error)
        {
            try {
                write_xml_status(xml_writer, fb_error.error_message, fb_error.error_number );
                // Enum names are written only for a nonzero number, matching the reader, which
                // looks them up only in that case.
                if ( fb_error.error_number != 0 ) {
                    xml_writer.WriteElementString("STATUS_CLASS_ENUM",
                                fb_error.class_enum_name);
                    xml_writer.WriteElementString("STATUS_MSG_ENUM",
                                fb_error.msg_enum_name);
                }
                if ( fb_error.detailed_error_message != null
                && fb_error.detailed_error_message != string.Empty )
                    xml_writer.WriteElementString("STATUS_DETAILED",
                        fb_error.detailed_error_message);

                if ( fb_error.extended_error_number != 0 )
                    xml_writer.WriteElementString( "STATUS_EXTENDED_ERROR_NUMBER",
                        fb_error.extended_error_number.ToString() );
            } catch {
            }
        }

        static public void
        write_xml_status(XmlWriter xml_writer, Exception e)
        {
            try {
                FB_ERROR fb_error;

                // An exact type match, so subclasses of FB_EXCEPTION take the generic branch and
                // lose their fb_error.
                if ( e.GetType() == typeof( FB_EXCEPTION ) )
                    fb_error = ( (FB_EXCEPTION)e ).fb_error;
                else {
                    fb_error = new FB_ERROR( e.Message );
                    // Exception.ToString adds the type, stack trace and inner exceptions to the
                    // detailed message.
                    fb_error.detailed_error_message = e.ToString();
                }

                write_xml_status( xml_writer, fb_error);
            } catch {
            }
        }
    }
}
