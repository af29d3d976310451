/*
 * Fills an existing object from XML. It reads child elements with an XmlReader and matches each
 * element name, through reflection, to a public writable field or property of the target. Strings,
 * primitives, DateTime, TimeSpan and Color come from element text through parsing or
 * TypeConverters, while other classes and structs are filled by recursing into
 * deserialize_from_xml. Arrays and IEnumerable collections are filled from grandchild elements.
 * Before each value is read, get_type_and_null_attributes applies any "type" and "null"
 * attributes, and an optional callback can take over any member or item. Every loop measures depth
 * from the element the reader is on at entry, so callers must first place the reader on the
 * object's own element.
 */
using System;
using System.Xml;
using System.Collections;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using System.ComponentModel;

namespace TalriVia
{
	/// <summary>
	/// This class allows you to convert an xml file into an object.
	/// </summary>
	public class FB_XML_DESERIALIZER
	{
		/// <summary>
		/// The callback receives the object being filled, the reader on the current element and a
		/// slash-separated path such as "Customer/Address". Returning true means it consumed the
		/// element, and the caller then handles the reader's current node without calling Read
		/// again.
		/// </summary>
		public delegate bool DESERIALIZE_FROM_XML_CALLBACK_DELEGATE(object serialize_to_object, XmlReader input_xml, string object_path_name, object app_callback_data);

		/// <summary>
		/// Lets BinaryFormatter resolve only the expected array type or its element type; any other
		/// type named in the stream throws SerializationException.
		/// </summary>
		private class PRIMITIVE_ARRAY_BINDER : SerializationBinder
		{
			private Type allowed_type;

			public PRIMITIVE_ARRAY_BINDER(Type allowed_type)
			{
				this.allowed_type = allowed_type;
			}

			public override Type BindToType(string assemblyName, string typeName)
			{
				// If Type.GetType cannot resolve the rebuilt assembly-qualified name,
				// requested_type is null and the throw below applies.
				Type requested_type = Type.GetType(typeName + ", " + assemblyName);

				if (requested_type != null && (requested_type == allowed_type || requested_type == allowed_type.GetElementType()))
				{
					return requested_type;
				}

				throw new SerializationException("Unexpected type in primitive array data: " + typeName);
			}
		}

		/// <summary>
		/// Scans the current element's attributes. "type" replaces type_attr only when the named
		/// type resolves and is assignable to it, and "null" sets null_attr. Any other attribute
		/// goes into attribute_table, which stays null when there are none. A type still left as
		/// object becomes string. Example: with type_attr object and type="System.Int32", the
		/// result is int because int is a value type.
		/// </summary>
		private static void get_type_and_null_attributes(XmlReader input_xml, ref Type type_attr, out bool null_attr, out Hashtable attribute_table)
		{
			null_attr = false;
			attribute_table = null;

			if (input_xml.HasAttributes)
			{
				while (input_xml.MoveToNextAttribute())
				{
					if (input_xml.Name == "type")
					{
						Type new_type;

						// Where the member only says object, the named type must be a value type or one of this product's own.
						if ((new_type = Type.GetType(input_xml.Value)) != null && type_attr.IsAssignableFrom(new_type) &&
							(type_attr != typeof(object) || new_type.IsValueType || new_type.Namespace == typeof(FB_XML_DESERIALIZER).Namespace))
						{
							type_attr = new_type;
						}
					}
					else if (input_xml.Name == "null")
					{
						// Only the attribute's presence counts; its value is never examined.
						null_attr = true;
					}
					else
					{
						if (attribute_table == null)
						{
							attribute_table = new Hashtable();
						}

						// Later steps read extra attributes from this table, such as "Kind" for
						// DateTime values.
						attribute_table[input_xml.Name] = input_xml.Value;
					}
				}
				// Returns from the attributes to the element, so that ReadString and
				// IsEmptyElement act on the element itself.
				input_xml.MoveToElement();
			}

			if (type_attr == typeof(object))
			{
				type_attr = typeof(string);
			}
		}



		/// <summary>
		/// This will deserialize an xml file into a object.
		/// </summary>
		/// <param name="deserialize_to_object">Object to serialize into.</param>
		/// <param name="input_xml">XmlReader that is open on the incoming xml document.</param>
		/// <param name="callback_delegate">Delegate for callback.  Set to null to ignore this.</param>
		/// <param name="object_path_name">Path name for first level of signature.</param>
		/// <param name="app_callback_data">Application data to pass into calllback.</param>
		public static void deserialize_from_xml(object deserialize_to_object, XmlReader input_xml, DESERIALIZE_FROM_XML_CALLBACK_DELEGATE callback_delegate, string object_path_name, object app_callback_data)
		{
			// Member elements sit at this depth + 1 and array or collection items at + 2; an end
			// element at this depth or shallower ends the object.
			int object_xml_depth = input_xml.Depth;

			// A null target throws NullReferenceException here, before the reader moves.
			deserialize_to_object.GetType();

			// An empty path becomes the target's type name, e.g. "Customer", which is the root of
			// every path passed to the callback.
			if (object_path_name == null || object_path_name == string.Empty)
			{
				object_path_name = deserialize_to_object.GetType().Name;
			}

			// An element such as <Customer/> has no end tag, so reading on would run into the
			// parent's content; the target is left unchanged.
			if (input_xml.IsEmptyElement)
			{
				return;
			}

			bool skip_read = false;

			// skip_read lets a node that a callback already moved to be examined without another
			// Read, which would skip it.
			while (skip_read || input_xml.Read())
			{
				skip_read = false;

				if (input_xml.NodeType == XmlNodeType.Element)
				{
					// Deeper elements belong to members already handled, because the nested loops
					// and recursive calls read through them. Only direct children name members.
					if (input_xml.Depth == (object_xml_depth + 1))
					{
						MemberInfo[] members;

						// The element name must match a public instance member exactly. Elements
						// with no match are passed over, because their content is deeper than the
						// depth this loop acts on.
						members = deserialize_to_object.GetType().GetMember(
							input_xml.Name,
							BindingFlags.Instance|BindingFlags.Public|BindingFlags.GetField|BindingFlags.GetProperty);

						if (members != null && members.Length != 0)
						{
							// When several members share the name, only the first returned is
							// used.
							MemberInfo member = members[0];
							PropertyInfo property_info = null;
							FieldInfo field_info = null;
							Type member_type;
							bool member_has_null_attribute;
							Hashtable value_attributes;
                            

							if (member != null)
							{
								if ((member.MemberType & MemberTypes.Field) != 0)
								{
									field_info = (FieldInfo) member;
									// readonly and const fields are skipped, and their element's
									// content is passed over.
									if (field_info.IsInitOnly || field_info.IsLiteral)
									{
										continue;
									}
									member_type = field_info.FieldType;
								}
								else if ((member.MemberType & MemberTypes.Property) != 0)
								{
									property_info = (PropertyInfo) member;
									// Properties need both get and set, because the nested-object
									// path reads the current value before writing it back.
									if (!property_info.CanRead || !property_info.CanWrite)
										continue;

									member_type = property_info.PropertyType;
								}
								else
								{
									continue;
								}


								// Members whose type derives directly from MulticastDelegate
								// (delegate types) are never deserialized.
								if (member_type.BaseType != typeof(MulticastDelegate))
								{
									if (callback_delegate != null)
									{
										// The callback gets the parent object rather than the
										// member's value, with a path such as "Customer/Address".
										if (callback_delegate(deserialize_to_object, input_xml, object_path_name + "/" + member.Name, app_callback_data))
										{
											skip_read = true;
											continue;
										}
									}

									// This may narrow member_type from a "type" attribute, and an
									// object-typed member falls back to string.
									get_type_and_null_attributes(input_xml, ref member_type, out member_has_null_attribute, out value_attributes);

									if (member_has_null_attribute)
									{
										// Whatever it's type it is NULL
										if (field_info != null)
											field_info.SetValue(deserialize_to_object, null);
										else
											property_info.SetValue(deserialize_to_object, null, null);
									}
									else
									{
										Type enumerable_interface = null;
										object new_object;

										if (member_type == typeof(string))
										{
											// ReadString consumes the element's text and leaves
											// the reader on its end element, which the next loop
											// pass reads past.
											string value = input_xml.ReadString();

											if (field_info != null)
												field_info.SetValue(deserialize_to_object, value);
											else
												property_info.SetValue(deserialize_to_object, value, null);
										}
										else
										{
											// These types skip the recursive branch and fall
											// through to the converter branch at the end.
											if (!member_type.IsPrimitive &&
												member_type != typeof(DateTime) &&
												member_type != typeof(TimeSpan) &&
												member_type != typeof(System.Drawing.Color))
											{
												// Non-enumerable classes and structs are filled
												// recursively. string never reaches here because it
												// was handled above.
												if ((enumerable_interface = member_type.GetInterface("IEnumerable")) == null &&
													((member_type.IsClass && !member_type.IsArray) ||
													member_type.BaseType == typeof(ValueType) ||
													member_type.BaseType == typeof(object) ||
													member_type.BaseType == typeof(MarshalByRefObject)))
												{
													// Could be a DataSet
													if (member_has_null_attribute)
													{
														new_object = null;
													}
													else
													{
														// Reusing the current value keeps whatever the
														// constructor set for elements the XML leaves out.
														// For a struct, GetValue returns a boxed copy, which
														// is filled and then written back below.
														if (field_info != null)
															new_object = field_info.GetValue(deserialize_to_object);
														else
															new_object = property_info.GetValue(deserialize_to_object, null);

														// A new instance is created only when the member is
														// null, and this needs a parameterless constructor.
														if (new_object == null)
															new_object = Activator.CreateInstance(member_type);

														if (new_object != null)
															deserialize_from_xml(new_object, input_xml, callback_delegate, object_path_name + "/" + member.Name, app_callback_data);
													}

													// The write-back is required for boxed struct copies
													// and for newly created instances.
													if (field_info != null)
														field_info.SetValue(deserialize_to_object, new_object);
													else
														property_info.SetValue(deserialize_to_object, new_object, null);
													continue;	// Already did read to end element (this is recursive)
												}
											}

											if (member_type.IsArray)
											{
												// Array types that
												// FB_XML_SERIALIZER.is_primitive_array accepts are
												// stored as Base64 text.
												if (FB_XML_SERIALIZER.is_primitive_array(member_type))
												{
													// Invalid Base64 makes Convert.FromBase64String
													// throw FormatException, which is outside any try
													// and leaves deserialize_from_xml.
													byte[] input_bytes = Convert.FromBase64String(input_xml.ReadString());

													if (member_type.GetElementType() == typeof(byte)) // This is for speed of passing in Bitmaps in DB Table.
													{
														if (field_info != null)
															field_info.SetValue(deserialize_to_object, input_bytes);
														else
															property_info.SetValue(deserialize_to_object, input_bytes, null);
													}
													else if (input_bytes.Length > 0)
													{
														// For primitive element types other than byte, the
														// decoded bytes hold a BinaryFormatter stream.
														MemoryStream input_memory_stream = new MemoryStream(input_bytes);
														BinaryFormatter binary_formatter_reader = new BinaryFormatter();

														// The binder rejects any type in the stream other
														// than this array type or its element type.
														binary_formatter_reader.Binder = new PRIMITIVE_ARRAY_BINDER(member_type);

														if ((new_object = binary_formatter_reader.Deserialize(input_memory_stream)) != null)
														{
															if (field_info != null)
																field_info.SetValue(deserialize_to_object, new_object);
															else
																property_info.SetValue(deserialize_to_object, new_object, null);
														}
													}
													else
													{
														// Empty text produces a zero-length array rather
														// than null.
														new_object = Array.CreateInstance(member_type.GetElementType(), 0);

														if (field_info != null)
															field_info.SetValue(deserialize_to_object, new_object);
														else
															property_info.SetValue(deserialize_to_object, new_object, null);
													}
												}
												else
												{
													// Items of any other array are collected here first,
													// then copied into a typed array.
													ArrayList array_list = new ArrayList();
													bool enum_bitmask = false;

													// Items of a Flags enum carry their value as text,
													// e.g. <Access>Read, Write</Access>. Items of any
													// other enum are encoded by the element name itself,
													// e.g. <Red/>.
													if (member_type.GetElementType().IsEnum)
													{
														object[] custom_attributes = member_type.GetElementType().GetCustomAttributes(false);

														if (custom_attributes.Length > 0)
														{
															foreach (object attribute in custom_attributes)
															{
																if (attribute is FlagsAttribute)
																{
																	enum_bitmask = true;
																	break;
																}
															}
														}
													}

													// The path uses the element type's name, not each
													// item element's name, e.g. "Customer/Orders/Order".
													string array_element_path_name = object_path_name + "/" + member.Name + "/" + member_type.GetElementType().Name;

													// An empty array element skips the item loop and
													// yields a zero-length array.
													if (!input_xml.IsEmptyElement)
													{
														bool skip_array_read = false;

														while (skip_array_read || input_xml.Read())
														{
															skip_array_read = false;

															if (input_xml.NodeType == XmlNodeType.Element)
															{
																// Only direct item elements are acted on; deeper
																// nodes are content of items already consumed.
																if (input_xml.Depth == (object_xml_depth + 2))
																{
																	if (member_type.GetElementType() == typeof(string))
																	{
																		array_list.Add(input_xml.ReadString());
																	}
																	else if (member_type.GetElementType().IsEnum)
																	{
																		string enum_string_value;

																		if (enum_bitmask)
																			enum_string_value = input_xml.ReadString();
																		else
																			enum_string_value = input_xml.Name;

																		try
																		{
																			// Values the converter rejects are dropped, so the
																			// array can hold fewer entries than there are item
																			// elements.
																			array_list.Add(TypeDescriptor.GetConverter(member_type.GetElementType()).ConvertFromString(enum_string_value));
																		}
																		catch
																		{
																		}

																	}
																	else if ((new_object = Activator.CreateInstance(member_type.GetElementType())) != null)
																	{
																		// Items of other types each get a fresh instance
																		// from a parameterless constructor.
																		if (callback_delegate != null)
																		{
																			// When the callback returns true, it has taken over
																			// this item, and the item is never added to the
																			// array.
																			if (callback_delegate(new_object, input_xml, array_element_path_name, app_callback_data))
																			{
																				skip_array_read = true;
																				continue;
																			}
																		}

																		deserialize_from_xml(new_object, input_xml, callback_delegate, array_element_path_name, app_callback_data);

																		array_list.Add(new_object);
																	}
																}
															}
															else if (input_xml.NodeType == XmlNodeType.EndElement)
															{
																// The array element's own end tag ends the item
																// loop. The reader stays on that tag, so the outer
																// loop's next Read moves past it.
																if (input_xml.Depth <= (object_xml_depth + 1))
																	break;
															}
														}
													}

													Array array_of_stuff;

													// ToArray with the element type builds a strongly
													// typed array, e.g. int[] rather than object[],
													// which replaces the member's whole array.
													if ((array_of_stuff = array_list.ToArray(member_type.GetElementType())) != null)
													{
														if (field_info != null)
															field_info.SetValue(deserialize_to_object, array_of_stuff);
														else
															property_info.SetValue(deserialize_to_object, array_of_stuff, null);
													}
												}
											}
											else if (enumerable_interface != null)
											{
												// Unlike nested objects, a collection is always
												// created fresh through its parameterless
												// constructor, replacing any existing instance.
												if ((new_object = Activator.CreateInstance(member_type)) != null)
												{
													Type dictionary_interface = member_type.GetInterface("IDictionary");
													Type list_interface = member_type.GetInterface("IList");
													MethodInfo icollection_interface_add_method = null;

													// For generic collections, Add is taken from
													// ICollection<T> and called by reflection.
													if (member_type.IsGenericType)
													{
														Type icollection_interface;

														if ((icollection_interface = member_type.GetInterface("ICollection`1")) != null)
														{
															icollection_interface_add_method = icollection_interface.GetMethod("Add");
														}
													}

													// Get an IEnumerable object and find if it is a IDictionary or a IList
													if (!input_xml.IsEmptyElement)
													{
														bool skip_collection_read = false;

														while (skip_collection_read || input_xml.Read())
														{
															skip_collection_read = false;

															if (input_xml.NodeType == XmlNodeType.Element)
															{
																if (input_xml.Depth == (object_xml_depth + 2))
																{
																	Type element_type;
																	object element_type_object;
																	// Collection paths use each item element's own name.
																	string child_name = object_path_name + "/" + member.Name + "/" + input_xml.Name;

																	// IDictionary items are read as DictionaryEntry and
																	// generic items as the first type argument. Other
																	// items are read as object, which becomes string
																	// unless a "type" attribute names another type.
																	if (dictionary_interface != null)
																	{
																		element_type = typeof(DictionaryEntry);
																	}
																	else if (member_type.IsGenericType)
																	{
																		element_type = member_type.GetGenericArguments()[0];
																	}
																	else
																	{
																		element_type = typeof(object);
																	}

																	get_type_and_null_attributes(input_xml, ref element_type, out member_has_null_attribute, out value_attributes);

																	// String items of non-generic collections are added
																	// only when the collection implements IList;
																	// otherwise their text is still consumed.
																	if (element_type == typeof(string) && !member_type.IsGenericType)
																	{
																		if (list_interface != null)
																		{
																			((IList) new_object).Add(input_xml.ReadString());
																		}
																	}
																	else if (member_type == typeof(System.Collections.Generic.Dictionary<string, string>))
																	{
																		// A Dictionary<string, string> entry is encoded as
																		// <key>value</key>. After ReadString the reader is
																		// on the end tag, whose Name equals the key.
																		// Example: <Color>red</Color> adds "Color" → "red".
																		// A repeated key makes Add throw ArgumentException,
																		// which leaves this method.
																		string value_string = input_xml.ReadString();
																		((System.Collections.Generic.Dictionary<string, string>) new_object).Add(input_xml.Name, value_string);
																	}
																	else if (element_type == typeof(string) && icollection_interface_add_method != null)
																	{
																		// Generic string collections such as List<string>
																		// are filled through ICollection<T>.Add.
																		icollection_interface_add_method.Invoke(new_object, new object[] {input_xml.ReadString()});
																	}
																	else if ((element_type_object = Activator.CreateInstance(element_type)) != null)
																	{
																		// DictionaryEntry is a struct, so CreateInstance
																		// always succeeds for dictionary items. The
																		// recursion then fills its Key and Value properties
																		// from <Key> and <Value> children.
																		if (callback_delegate != null)
																		{
																			if (callback_delegate(element_type_object, input_xml, child_name, app_callback_data))
																			{
																				skip_collection_read = true;
																				continue;
																			}
																		}

																		deserialize_from_xml(element_type_object, input_xml, callback_delegate, child_name, app_callback_data);

																		// IDictionary.Add throws when a key is already
																		// present, and that exception is not caught here.
																		if (dictionary_interface != null)
																		{
																			if (element_type_object.GetType() == typeof(DictionaryEntry))
																			{
																				((IDictionary) new_object).Add(((DictionaryEntry) element_type_object).Key, ((DictionaryEntry) element_type_object).Value);
																			}
																		}
																		else if (icollection_interface_add_method != null)
																		{
																			icollection_interface_add_method.Invoke(new_object, new object[] {element_type_object});
																		}
																		else if (list_interface != null)
																		{
																			((IList) new_object).Add(element_type_object);
																		}
																	}
																}
															}
															else if (input_xml.NodeType == XmlNodeType.EndElement)
															{
																if (input_xml.Depth <= (object_xml_depth + 1))
																	break;
															}
														}
													}

													// The collection is assigned even when it holds no
													// items, so an empty element yields an empty
													// collection.
													if (field_info != null)
														field_info.SetValue(deserialize_to_object, new_object);
													else
														property_info.SetValue(deserialize_to_object, new_object, null);
												}
											}
											else
											{
												// Primitives, enums, DateTime, TimeSpan, Color and
												// other value types are converted from the element's
												// text.
												TypeConverter converter = null;
												string input_string = input_xml.ReadString();
												try
												{
													if (member_type == typeof(DateTime))
													{
														// RoundtripKind keeps a trailing "Z" as Utc and an
														// offset as Local. A Kind attribute then overrides
														// this, matched case-insensitively, e.g. Kind="utc".
														new_object = DateTime.Parse(input_string, System.Globalization.DateTimeFormatInfo.InvariantInfo, System.Globalization.DateTimeStyles.RoundtripKind);

														if (value_attributes != null && value_attributes.ContainsKey("Kind"))
														{
															new_object = DateTime.SpecifyKind((DateTime) new_object, (DateTimeKind) Enum.Parse(typeof(DateTimeKind), (string) value_attributes["Kind"], true));
														}
														if (field_info != null)
															field_info.SetValue(deserialize_to_object, new_object);
														else
															property_info.SetValue(deserialize_to_object, new_object, null);
													}
													else if ((converter = TypeDescriptor.GetConverter(member_type)) != null)
													{
														// A failed conversion throws and goes to the catch
														// below, where Color and enum values get another
														// try.
														if ((new_object = converter.ConvertFromString(input_string)) != null)
														{
															if (field_info != null)
																field_info.SetValue(deserialize_to_object, new_object);
															else
																property_info.SetValue(deserialize_to_object, new_object, null);
														}
													}
												}
												catch
												{
													// Check for new types that we do not have converters for.
													if (member_type == typeof(System.Drawing.Color))
													{
														// As a fallback, Color text is read as a signed ARGB
														// integer; e.g. "-65536" is 0xFFFF0000, which is
														// opaque red. If parsing fails, the member keeps its
														// value.
														try
														{
															// Check for ARGB
															int outer_color_int;

															outer_color_int = Int32.Parse(input_string);

															System.Drawing.Color outer_color = System.Drawing.Color.FromArgb(outer_color_int);

															if (field_info != null)
																field_info.SetValue(deserialize_to_object, outer_color);
															else
																property_info.SetValue(deserialize_to_object, outer_color, null);

															// The loop continues directly, because ReadString
															// has already advanced the reader.
															continue;
														}
														catch
														{
															continue;
														}
													}

													// Enum text containing an x is read as hex: "0x10"
													// gives 16, and the converter is then given "16".
													if (member_type.IsEnum && converter != null)
													{
														try
														{
															// Check for hex value in
															int hex_number_start_index;

															if ((hex_number_start_index = input_string.IndexOf('x')) != -1 || (hex_number_start_index = input_string.IndexOf('X')) != -1)
															{
																UInt32 unsigned_integer;

																// Everything after the first x is parsed as an
																// unsigned 32-bit hex number.
																unsigned_integer = UInt32.Parse(input_string.Substring(hex_number_start_index + 1), System.Globalization.NumberStyles.HexNumber);

																if ((new_object = converter.ConvertFromString(unsigned_integer.ToString())) != null)
																{
																	if (field_info != null)
																		field_info.SetValue(deserialize_to_object, new_object);
																	else
																		property_info.SetValue(deserialize_to_object, new_object, null);
																}
															}
														}
														catch
														{
														}
													}

													// Any other conversion failure leaves the member
													// unchanged.
													continue;
												}
											}
										}
									}
								}
							}
						}
					}
				}
				else if (input_xml.NodeType == XmlNodeType.EndElement)
				{
					// The object's own end tag ends the loop. The reader stays on it, so the
					// caller's next Read continues after this object.
					if (input_xml.Depth <= object_xml_depth)
						break;
				}
			}
		}

		/// <summary>
		/// The overloads below pass null for the callback data and, where left out, for the
		/// callback and the path, so the path defaults to the target's type name.
		/// </summary>
		public static void deserialize_from_xml(object deserialize_to_object, XmlReader input_xml, DESERIALIZE_FROM_XML_CALLBACK_DELEGATE callback_delegate, string object_path_name)
		{
			deserialize_from_xml(deserialize_to_object, input_xml, callback_delegate, object_path_name, null);
		}

		public static void deserialize_from_xml(object deserialize_to_object, XmlReader input_xml, DESERIALIZE_FROM_XML_CALLBACK_DELEGATE callback_delegate)
		{
			deserialize_from_xml(deserialize_to_object, input_xml, callback_delegate, null, null);
		}
		public static void deserialize_from_xml(object deserialize_to_object, XmlReader input_xml)
		{
			deserialize_from_xml(deserialize_to_object, input_xml, null, null, null);
		}
	}
}
