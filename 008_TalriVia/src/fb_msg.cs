/*
 * Builds a process-wide cache of numbered messages from XML files and answers lookups by number or
 * enum value. It also sorts send error numbers into categories. The first lookup runs init once,
 * which reads Messages.xml from culture-specific folders under Resources and then from Resources
 * itself. Each class element found there pulls in per-class XML files from the region, language
 * and base folders, and then its own inline messages. A message number is added only when absent,
 * so whatever loads first wins, and the culture-specific folders are read before the neutral ones.
 * Lookups return clones, and unknown numbers get a formatted placeholder message.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Globalization;
using System.Resources;
using System.Collections.Generic;

namespace TalriVia
{
	/// <summary>
	/// Contains functions for getting messages from message database.
	/// </summary>
	public class FB_MSG : FB_RESOURCE_MSG, ICloneable
	{
		/// <summary>
		/// Index file looked for in each resource directory; its class_ elements decide which
		/// per-class files get loaded.
		/// </summary>
		public const string	MESSAGES_XML_FILE_NAME = "Messages.xml";
		/// <summary>
		/// Root folder name under FB_PATH.fb_utils_dir_name; init appends the UI culture names to
		/// it.
		/// </summary>
		public const string	RESOURCES_PATH_NAME = "Resources";

		/// <summary>
		/// Number of the placeholder message that get_msg returns for numbers not in the cache. A
		/// loaded entry with this number replaces the built-in text, and
		/// get_formatted_brief_msg_str uses the number to recognise the placeholder.
		/// </summary>
		const uint	UNKNOWN_MESSAGE_NUMBER = 16777226u;

		/// <summary>
		/// Class this message was loaded under; shared by reference among all messages of that
		/// class, and read by get_enum_names_for_msg_number.
		/// </summary>
		CLASS_ENTRY	class_entry;

		public FB_MSG()
		{}

		public FB_MSG ( uint msg_number ) : base ( msg_number )
		{}
		/// <summary>
		/// Shallow copy: text fields can be reassigned on the copy without affecting the cached
		/// entry, while class_entry stays shared.
		/// </summary>
		public object Clone()
		{
			return MemberwiseClone(); 
		}
		/// <summary>
		/// Turns an element name into a number. Text after the first 'x' is read as hex; otherwise
		/// the text after the six-character class_ prefix is read as decimal. For example,
		/// class_0x1F gives 31 and class_12 gives 12; any parse failure yields 0.
		/// </summary>
		static UInt32	get_number_from_node_name ( string node_name )
		{
			UInt32	number=0;

			try
			{
				int	pos;
				if ( (pos = node_name.IndexOf ( 'x' )) != -1 )
				{
					number = UInt32.Parse ( node_name.Substring ( pos+1 ), NumberStyles.HexNumber );
				}
				else
				{
					number = UInt32.Parse ( node_name.Substring ( "class_".Length ) );
				}
			}
			catch
			{}
			return number;
		}
		/// <summary>
		/// Returns the element's own text only when its first child is a text node; an empty
		/// element, or one starting with a child element or comment, gives an empty string.
		/// </summary>
		static string get_node_text ( XmlNode node )
		{
			string text=string.Empty;

			XmlNode	text_node;
			if ( (text_node = node.FirstChild) != null )
			{
				if ( text_node.NodeType == XmlNodeType.Text )
				{
					text = text_node.InnerText;
				}
			}
			return text;
		}
		/// <summary>
		/// Adds one cache entry per child element of a class node, numbered from the element name.
		/// A number that is already cached is skipped, so the earliest load wins and later files
		/// cannot override it.
		/// </summary>
		static void		add_msgs ( XmlNode	class_node, CLASS_ENTRY	class_entry )
		{
			string	msg_name;
			uint	msg_number;

			foreach ( XmlNode node in class_node.ChildNodes )
			{
				if ( node.GetType() == typeof ( XmlElement ) )
				{
					msg_number = get_number_from_node_name ( node.Name );
					msg_name = ((XmlElement)node).GetAttribute ( "name" );

					if ( !message_list.ContainsKey ( msg_number ) )
					{
						FB_MSG	fb_msg = new FB_MSG ( msg_number );

						//fill in none-xml-serialized members
						fb_msg.msg_name = msg_name;
						fb_msg.brief_str = get_node_text ( node );

						//fill in remaining xml-serialized members
						XmlNode	text_node;
						// The optional detail child supplies the long text; without it
						// detailed_str keeps its initial value.
						if ( (text_node = node.SelectSingleNode ( "detail" )) != null )
						{
							fb_msg.detailed_str = get_node_text ( text_node );
						}

						fb_msg.class_entry = class_entry;
						message_list.Add ( fb_msg.msg_number, fb_msg );
					}
				}
			}
		}//add_msgs
		/// <summary>
		/// Loads the per-class file named after the class inside the given folder and merges only
		/// the class_ elements whose name attribute matches this class, ignoring case. A missing or
		/// malformed file is swallowed and simply adds nothing.
		/// </summary>
		static void		load_and_add_msgs ( string sub_dir, CLASS_ENTRY	class_entry )
		{
			XmlDocument doc = new XmlDocument();

			try
			{
				String	file_path = Path.Combine ( Path.Combine ( FB_PATH.fb_utils_dir_name, sub_dir ), class_entry.class_name ) + ".xml";
				doc.Load ( file_path );
			}
			catch {}

			// Only a successfully parsed file has a root element; otherwise nothing is added.
			if ( doc.DocumentElement != null )
			{
				foreach ( XmlNode node in doc.DocumentElement.ChildNodes )
				{
					if ( node.Name.StartsWith ( "class_" ) && node.GetType() == typeof ( XmlElement ) )
					{
						string		class_name;
						if ( (class_name = ((XmlElement)node).GetAttribute ( "name" )) != null )
						{
							if ( String.Compare ( class_name, class_entry.class_name, true ) == 0 )
							{
								add_msgs ( node, class_entry );
							}
						}
					}
				}//foreach
			}
		}//load_and_add_msgs
		/// <summary>
		/// Reads Messages.xml in sub_dir and registers each class_ element by its number, reusing
		/// any entry already in class_list. It then loads messages in a fixed order: the per-class
		/// file in the region folder, then in the language folder, then in sub_dir itself, and
		/// finally the inline messages. Because add_msgs keeps the first copy of a number, this
		/// order sets precedence.
		/// </summary>
		static void		load_and_add_classes_and_msgs ( string sub_dir, string language_region_sub_dir, string language_neutral_sub_dir )
		{
			XmlDocument doc = new XmlDocument();

			// The outer catch quietly ends this file's processing if any later step throws,
			// leaving the entries already added in place.
			try
			{
				try
				{
					String	file_path = Path.Combine ( Path.Combine ( FB_PATH.fb_utils_dir_name, sub_dir ), MESSAGES_XML_FILE_NAME );
					doc.Load ( file_path );
				}
				catch {}

				if ( doc.DocumentElement != null )
				{
					foreach ( XmlNode node in doc.DocumentElement.ChildNodes )
					{
						CLASS_ENTRY	class_entry = null;
						if ( node.Name.StartsWith ( "class_" ) && 
								node.GetType() == typeof ( XmlElement ) )
						{
							string		class_name;
							if ( (class_name = ((XmlElement)node).GetAttribute ( "name" )) != null )
							{
								uint	class_number = get_number_from_node_name ( node.Name );
								// Class numbers are shared across directories, so the entry
								// created by the first file naming a class keeps that file's class
								// name.
								if ( !class_list.TryGetValue ( class_number, out class_entry ) )
								{
									class_entry = new CLASS_ENTRY ( class_name, class_number );
									class_list.Add ( class_number, class_entry );
								}

								//load messages attributes from locale-specific message databases.
								if ( language_region_sub_dir != null )
								{
									load_and_add_msgs ( Path.Combine ( Path.Combine ( FB_PATH.fb_utils_dir_name, sub_dir ), language_region_sub_dir ), class_entry );
								}
								if ( language_neutral_sub_dir != null )
								{
									load_and_add_msgs ( Path.Combine ( Path.Combine ( FB_PATH.fb_utils_dir_name, sub_dir ), language_neutral_sub_dir ), class_entry );
								}

								load_and_add_msgs ( Path.Combine ( FB_PATH.fb_utils_dir_name, sub_dir ), class_entry );

								add_msgs ( node, class_entry );
							}
						}
					}//foreach
				}
			}
			catch {}
		}//load_and_add_classes_and_msgs

		/// <summary>
		/// Loads every source in order from most to least specific culture. For a UI culture named
		/// de-AT it reads Resources/de-AT, then Resources/de, then Resources with de-AT and de as
		/// the per-class subfolders.
		/// </summary>
		static	void		init()
		{
			//only run this method once, the first time it is called
			if ( init_done ) return;
			// The flag is set before loading, so a load that throws is not retried on later calls.
			init_done = true;

			try
			{
				//load message names and string messages from current UI culture message database.
				//these are the first source of messages
				load_and_add_classes_and_msgs ( RESOURCES_PATH_NAME + Path.DirectorySeparatorChar + CultureInfo.CurrentUICulture.Name, null, null );
				// Skipped for neutral cultures such as de, whose name already equals the
				// two-letter code, so the same folder is not read twice.
				if ( CultureInfo.CurrentUICulture.TwoLetterISOLanguageName != CultureInfo.CurrentUICulture.Name )
				{
					load_and_add_classes_and_msgs ( RESOURCES_PATH_NAME + Path.DirectorySeparatorChar + CultureInfo.CurrentUICulture.TwoLetterISOLanguageName, null, null );
				}
				load_and_add_classes_and_msgs ( RESOURCES_PATH_NAME, CultureInfo.CurrentUICulture.Name,
												( CultureInfo.CurrentUICulture.TwoLetterISOLanguageName != CultureInfo.CurrentUICulture.Name ) ? CultureInfo.CurrentUICulture.TwoLetterISOLanguageName : null );
			}
			catch {}
		}
		static	bool			init_done = false;
		/// <summary>
		/// Classes keyed by the number parsed from their class_ element name.
		/// </summary>
		static  Dictionary<uint,CLASS_ENTRY>	class_list = new Dictionary<uint,CLASS_ENTRY>();
		/// <summary>
		/// Message cache keyed by message number; entries are never replaced once added, and
		/// get_msg hands out clones of them.
		/// </summary>
		static  Dictionary<uint,FB_MSG>			message_list = new Dictionary<uint,FB_MSG>();

		/// <summary>
		/// Builds a plain FB_RESOURCE_MSG from an XML string by deserializing into A and copying
		/// its three fields into the number, brief and detailed text. The result is not added to
		/// the cache.
		/// </summary>
		public static FB_RESOURCE_MSG	deserialize_msg ( string msg_xml )
		{
			A					a_msg = new A();
			FB_RESOURCE_MSG		fb_msg = new FB_RESOURCE_MSG();

			XmlReader	reader = new XmlTextReader ( new StringReader ( msg_xml ) );
			FB_XML_DESERIALIZER.deserialize_from_xml ( a_msg, reader );

			fb_msg.msg_number = a_msg.b;
			fb_msg.brief_str = a_msg.c;
			fb_msg.detailed_str = a_msg.d;

			return fb_msg;
		}
		/// <summary>
		/// Fetches the named resource from rm and expects a string of XML. A missing resource
		/// throws a bare Exception, and a non-string object makes the cast throw.
		/// </summary>
		public static FB_RESOURCE_MSG	read_and_deserialize_msg ( ResourceManager	rm, string msg_name )
		{
			string	msg_xml;
			if ( ( msg_xml = (string)rm.GetObject ( msg_name ) ) == null )
			{
				throw new Exception();
			}
			return FB_MSG.deserialize_msg ( msg_xml );
		}
		/// <summary>
		/// Returns the enum type name without its namespace, so TalriVia.MyMsgs gives MyMsgs. For a
		/// nested enum, FullName uses '+', so Outer+Inner is returned whole.
		/// </summary>
		public	static	string	get_class_name_for_msg_enum ( Enum	msg_enum )
		{
			int		pos;
			string	type_string = msg_enum.GetType().FullName;

			if ( ( pos = type_string.LastIndexOf ( '.' ) ) != -1 )
			{
				type_string = type_string.Substring ( pos+1 );
			}

			return type_string;
		}

		/// <summary>
		/// Reports the class and message names recorded for a number, loading the cache first. On a
		/// miss both refs are set to empty strings and false is returned.
		/// </summary>
		public	static	bool	get_enum_names_for_msg_number ( uint msg_number, ref string class_name_str, ref string msg_name_str )
		{
			init(); 
			
			FB_MSG fb_msg;
			if ( message_list.TryGetValue ( msg_number, out fb_msg ) )
			{
				class_name_str = fb_msg.class_entry.class_name;
				msg_name_str = fb_msg.msg_name;
				return true;
			}

			class_name_str = string.Empty;
			msg_name_str = string.Empty;
			return false;
		}

		public static FB_RESOURCE_MSG	get_msg ( uint msg_number )
		{
			MESSAGE_DLL_RETURN	return_status;
			return get_msg ( msg_number, out return_status );
		}
		public static FB_RESOURCE_MSG	get_msg ( Enum	msg_enum )
		{
			// The double cast unboxes the enum straight to uint, so it works only for enums whose
			// underlying type is uint; other enums throw InvalidCastException.
			return get_msg ((uint)(UInt32)(object)msg_enum);
		}

		/// <summary>
		/// Always returns a message: a clone of the cached entry when found, otherwise the
		/// placeholder with msg_number formatted in. The placeholder comes from the cache if a file
		/// defined UNKNOWN_MESSAGE_NUMBER, or is built here without being cached. For 255 the
		/// built-in text becomes Unknown message number 0xFF.
		/// </summary>
		public static FB_RESOURCE_MSG	get_msg ( uint msg_number, out MESSAGE_DLL_RETURN msg_dll_return )
		{
			//load message names and string messages from current UI culture message database if not already done
			init(); 
				
			FB_MSG fb_msg;
			if ( message_list.TryGetValue ( msg_number, out fb_msg ) )
			{
				msg_dll_return = MESSAGE_DLL_RETURN.ORES_FOUND_REQUESTED_RESOURCE_MESSAGE_STR;
				fb_msg = (FB_MSG)fb_msg.Clone();
			}
			else
			{
				msg_dll_return = MESSAGE_DLL_RETURN.ORES_FOUND_UNKNOWN_RESOURCE_MESSAGE_STR;

				if ( message_list.TryGetValue ( UNKNOWN_MESSAGE_NUMBER, out fb_msg ) )
				{
					fb_msg = (FB_MSG)fb_msg.Clone();
				}
				else
				{
					fb_msg = new FB_MSG(UNKNOWN_MESSAGE_NUMBER);
					fb_msg.msg_name = "UNKNOWN_MESSAGE";
					fb_msg.brief_str = "Unknown message number 0x{0:X}";
				}

				try
				{
					// A template with bad placeholders throws FormatException here, and the text
					// is then left unformatted.
					fb_msg.brief_str = String.Format ( fb_msg.brief_str, msg_number );
				}
				catch {}
			}

			return fb_msg;
		}
		public static string	get_brief_msg_string ( uint msg_number )
		{
			FB_RESOURCE_MSG	fb_msg = FB_MSG.get_msg ( msg_number );
			return fb_msg.brief_str;
		}
		public static string	get_brief_msg_string ( Enum	msg_enum )
		{
			return get_brief_msg_string ((uint)(UInt32)(object)msg_enum);
		}
		/// <summary>
		/// class_enum is ignored here, as in the other two-enum overloads below; the message number
		/// alone selects the text.
		/// </summary>
		public static string	get_brief_msg_string ( Enum class_enum, Enum msg_enum )
		{
			return get_brief_msg_string ( msg_enum );
		}
		/// <summary>
		/// Formats the brief text with args. The placeholder message already had its number
		/// formatted in by get_msg, so it is returned as is, and a format failure returns the raw
		/// template. get_msg returns a copy, so overwriting brief_str does not alter the cache.
		/// </summary>
		public static string get_formatted_brief_msg_str(uint msg_number, params object[] args)
		{
			FB_RESOURCE_MSG fb_msg = FB_MSG.get_msg(msg_number);
			if (fb_msg.msg_number != UNKNOWN_MESSAGE_NUMBER)
			{
				try
				{
					fb_msg.brief_str = String.Format(fb_msg.brief_str, args);
				}
				catch { }
			}
			return fb_msg.brief_str;
		}
		public static string get_formatted_brief_msg_str(Enum class_enum, Enum msg_enum, params object[] args)
		{
			return get_formatted_brief_msg_str(msg_enum, args);
		}
		public static string get_formatted_brief_msg_str(Enum msg_enum, params object[] args)
		{
			return get_formatted_brief_msg_str((uint)(UInt32)(object)msg_enum, args);
		}
		public static string	get_detailed_msg_string ( uint msg_number )
		{
			FB_RESOURCE_MSG	fb_msg = FB_MSG.get_msg ( msg_number );
			return fb_msg.detailed_str;
		}
		public static string	get_detailed_msg_string ( Enum	msg_enum )
		{
			return get_detailed_msg_string ((uint)(UInt32)(object)msg_enum);
		}
		public static string	get_detailed_msg_string ( Enum class_enum, Enum msg_enum )
		{
			return get_detailed_msg_string ( msg_enum );
		}
		/// <summary>
		/// Prefers the detailed text and falls back to the brief text when the detail is null or
		/// empty.
		/// </summary>
		public static string	get_detailed_or_brief_msg_string ( uint msg_number )
		{
			FB_RESOURCE_MSG	fb_msg = FB_MSG.get_msg ( msg_number );
			if ( String.IsNullOrEmpty ( fb_msg.detailed_str ) )
			{
				return fb_msg.brief_str;
			}
			return fb_msg.detailed_str;
		}
		public static string	get_detailed_or_brief_msg_string ( Enum	msg_enum )
		{
			return get_detailed_or_brief_msg_string ((uint)(UInt32)(object)msg_enum);
		}
		public static string	get_detailed_or_brief_msg_string ( Enum class_enum, Enum msg_enum )
		{
			return get_detailed_or_brief_msg_string ( msg_enum );
		}

		/// <summary>
		/// Maps an error number to one category by testing categories in this fixed order and
		/// taking the first match. A number present in two lists therefore gets the earlier
		/// category: 30237 is in both the no-answer and retryable lists and yields NO_ANSWER. Zero
		/// is SUCCESS, and anything unmatched is NON_RETRYABLE.
		/// </summary>
		public static FB_SEND_ERROR_TYPE	get_send_error_type ( uint error_number )
		{
			if ( error_number == 0 )
			{
				return FB_SEND_ERROR_TYPE.SUCCESS;
			}
			if ( is_send_error_type ( FB_SEND_ERROR_TYPE.BUSY, error_number ) )
			{
				return FB_SEND_ERROR_TYPE.BUSY;
			}
			if ( is_send_error_type ( FB_SEND_ERROR_TYPE.NO_DIAL_TONE, error_number ) )
			{
				return FB_SEND_ERROR_TYPE.NO_DIAL_TONE;
			}
			if ( is_send_error_type ( FB_SEND_ERROR_TYPE.NO_ANSWER, error_number ) )
			{
				return FB_SEND_ERROR_TYPE.NO_ANSWER;
			}
			if ( is_send_error_type ( FB_SEND_ERROR_TYPE.RETRYABLE, error_number ) )
			{
				return FB_SEND_ERROR_TYPE.RETRYABLE;
			}
			if ( is_send_error_type ( FB_SEND_ERROR_TYPE.DOCUMENT_CONVERSION, error_number ) )
			{
				return FB_SEND_ERROR_TYPE.DOCUMENT_CONVERSION;
			}
			if ( is_send_error_type ( FB_SEND_ERROR_TYPE.VOICE_ANSWERED, error_number ) )
			{
				return FB_SEND_ERROR_TYPE.VOICE_ANSWERED;
			}
			if ( is_send_error_type ( FB_SEND_ERROR_TYPE.ABORTED, error_number ) )
			{
				return FB_SEND_ERROR_TYPE.ABORTED;
			}
			return FB_SEND_ERROR_TYPE.NON_RETRYABLE;
		}

		/// <summary>
		/// Tests one category. Zero matches only SUCCESS; the list categories use a linear
		/// Array.IndexOf scan; VOICE_ANSWERED and ABORTED compare fixed numbers inline. For a
		/// nonzero number, SUCCESS gives false and NON_RETRYABLE gives true, even when a list
		/// category also matches.
		/// </summary>
		public static bool	is_send_error_type ( FB_SEND_ERROR_TYPE error_type, uint error_number )
		{
			if ( error_number == 0 )
			{
				return error_type == FB_SEND_ERROR_TYPE.SUCCESS;
			}
			switch ( error_type )
			{
				case FB_SEND_ERROR_TYPE.BUSY:
					return Array.IndexOf ( busy_error_numbers, error_number ) >= 0;
				case FB_SEND_ERROR_TYPE.NO_DIAL_TONE:
					return Array.IndexOf ( no_dial_tone_error_numbers, error_number ) >= 0;
				case FB_SEND_ERROR_TYPE.NO_ANSWER:
					return Array.IndexOf ( no_answer_error_numbers, error_number ) >= 0;
				case FB_SEND_ERROR_TYPE.RETRYABLE:
					return Array.IndexOf ( retryable_error_numbers, error_number ) >= 0;
				case FB_SEND_ERROR_TYPE.DOCUMENT_CONVERSION:
					return Array.IndexOf ( document_conversion_error_numbers, error_number ) >= 0;
				case FB_SEND_ERROR_TYPE.VOICE_ANSWERED:
					return error_number == 28025u || error_number == 30246u;
				case FB_SEND_ERROR_TYPE.ABORTED:
					return error_number == 311u || error_number == 4118u || error_number == 30258u;
			}
			return error_type == FB_SEND_ERROR_TYPE.NON_RETRYABLE;
		}

		/// <summary>
		/// Membership lists for is_send_error_type. Order inside a list does not matter, and a
		/// number may appear in several lists, with get_send_error_type's test order deciding its
		/// category.
		/// </summary>
		static uint[] busy_error_numbers = new uint[]
		{
			30245u, 30248u, 30265u, 28024u, 28027u, 27969u, 29201u, 28496u, 28502u, 28675u,
			28928u, 30007u, 30080u, 30081u, 30082u, 30083u, 30084u, 30085u, 30086u, 30087u,
			30088u, 30089u, 29502u, 1112u, 1095u, 1620u, 1607u, 21085u, 9729u, 9730u,
			9731u, 9777u, 9476u, 9480u, 9481u, 5702u, 5695u
		};
		static uint[] no_dial_tone_error_numbers = new uint[]
		{
			1113u, 1621u, 1283u, 9473u, 9474u, 9219u
		};
		static uint[] no_answer_error_numbers = new uint[]
		{
			30247u, 30244u, 30237u, 28026u, 28023u, 27977u, 29202u, 29203u, 1114u, 1622u,
			9753u, 9755u, 9759u, 9758u, 9757u, 9732u, 9733u, 9734u, 9746u, 9762u,
			5707u
		};
		static uint[] retryable_error_numbers = new uint[]
		{
			30209u, 30211u, 30212u, 30213u, 30214u, 30215u, 30216u, 30217u, 30218u, 30219u,
			30220u, 30221u, 30222u, 30226u, 30227u, 30228u, 30232u, 30236u, 30237u, 30238u,
			30239u, 30240u, 30241u, 30242u, 30243u,
			27976u, 27977u, 27978u, 27979u, 27980u, 27981u, 27982u, 27983u, 27985u, 27988u,
			27989u, 27990u, 27991u, 27992u, 27994u, 27995u, 27996u, 27997u, 27998u, 27999u,
			28003u, 28004u, 28005u, 28010u,
			29218u, 29225u,
			1090u, 1115u, 1117u, 1118u, 1119u, 1120u, 1121u, 1122u, 1128u, 1129u,
			1130u, 1131u, 1132u, 1133u, 1136u, 1139u, 1602u, 1625u, 1626u,
			1281u, 1290u, 1291u, 1300u, 1302u, 1303u, 1304u, 1305u, 1306u, 1307u,
			1308u, 1320u, 1323u, 1330u, 1331u, 1332u, 1333u, 1334u, 1335u, 1336u,
			1337u, 1338u,
			9217u, 9227u, 9236u, 9237u, 9238u, 9239u, 9240u, 9241u, 9242u, 9243u,
			9244u, 9245u, 9246u, 9250u, 9256u, 9257u, 9258u, 9259u, 9260u, 9267u,
			9268u, 9269u, 9270u, 9271u, 9272u, 9273u, 9276u, 9277u, 9278u, 9279u,
			9280u, 9281u, 9282u, 9283u, 9284u, 9286u, 9287u, 9288u, 9289u, 9290u,
			9291u, 9292u, 9293u, 9294u, 9295u, 9317u, 9318u, 9319u, 9320u, 9321u,
			9322u, 9323u, 9324u, 9456u, 9457u, 9458u, 9460u,
			5701u, 5703u, 5704u, 5706u,
			30028u, 30029u, 30066u, 30051u, 18415619u
		};
		static uint[] document_conversion_error_numbers = new uint[]
		{
			4134u, 4228u, 4229u, 4245u, 4246u, 4247u, 4248u, 4249u, 4250u, 4251u,
			4252u, 4253u, 4320u, 4321u, 4322u, 4323u, 4324u, 4325u, 4326u, 4327u,
			4328u, 4330u, 4329u, 4331u, 4332u, 4333u, 4334u, 4335u, 4336u, 4337u,
			19333154u, 19333155u, 19333157u, 19333156u
		};

		/// <summary>
		/// Name and number of a message class, created once per class number and referenced by each
		/// of its messages.
		/// </summary>
		class CLASS_ENTRY
		{
			public string	class_name;
			public uint		class_number;

			public CLASS_ENTRY ( string class_name, uint class_number )
			{
				this.class_name = class_name;
				this.class_number = class_number;
			}
		}
	}

	/// <summary>
	/// Shape that deserialize_msg fills from XML: b becomes the message number, c the brief text
	/// and d the detailed text.
	/// </summary>
	[Serializable()]
	class A
	{
		public UInt32	b;
		public string	c;
		public string	d;
	}
}
