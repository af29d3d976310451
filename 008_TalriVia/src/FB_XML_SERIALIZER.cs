/*
 * Turns an object graph into XML by reflection. serialize_to_xml opens an element named after the
 * type, and serialize_members walks the public fields and read/write properties. serialize_value
 * then writes each value by its runtime type, recursing into collections, dictionaries and nested
 * objects.
 */
using System;
using System.Xml;
using System.Collections;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using System.ComponentModel;

namespace TalriVia
{
	/// <summary>
	/// This class converts an object into the xml that FB_XML_DESERIALIZER reads back.
	/// </summary>
	public class FB_XML_SERIALIZER
	{
		/// <summary>
		/// True for arrays such as int[] or double[]; string[] and decimal[] do not count.
		/// </summary>
		public static bool is_primitive_array(Type array_type)
		{
			return array_type.IsArray && array_type.GetElementType().IsPrimitive;
		}

		/// <summary>
		/// Writes the object as one element named after its type, with one child element per
		/// public field or read/write property.
		/// </summary>
		public static void serialize_to_xml(object serialize_object, XmlTextWriter output_xml)
		{
			output_xml.WriteStartElement(serialize_object.GetType().Name);
			serialize_members(serialize_object, output_xml);
			output_xml.WriteEndElement();
		}

		private static void serialize_members(object serialize_object, XmlWriter output_xml)
		{
			foreach (MemberInfo member in serialize_object.GetType().GetMembers(BindingFlags.Instance|BindingFlags.Public))
			{
				FieldInfo field_info = member as FieldInfo;
				PropertyInfo property_info = member as PropertyInfo;

				if (field_info != null && !field_info.IsInitOnly && !field_info.IsLiteral)
				{
					serialize_value(member.Name, field_info.FieldType, field_info.GetValue(serialize_object), output_xml);
				}
				else if (property_info != null && property_info.CanRead && property_info.CanWrite && property_info.GetIndexParameters().Length == 0)
				{
					serialize_value(member.Name, property_info.PropertyType, property_info.GetValue(serialize_object, null), output_xml);
				}
			}
		}

		private static void serialize_value(string name, Type member_type, object value, XmlWriter output_xml)
		{
			// Members of a delegate type write nothing at all, not even an empty element.
			if (member_type.BaseType == typeof(MulticastDelegate))
				return;

			output_xml.WriteStartElement(name);

			if (value == null)
			{
				// null="1" marks a null value, so it can be told apart from an empty string, which
				// writes a bare element.
				output_xml.WriteAttributeString("null", "1");
				output_xml.WriteEndElement();
				return;
			}

			Type value_type = value.GetType();

			// Written when the runtime type differs from the declared one, for example an int in
			// an object member; a string in an object member gets none.
			if (value_type != member_type && !(member_type == typeof(object) && value_type == typeof(string)))
				output_xml.WriteAttributeString("type", value_type.AssemblyQualifiedName);

			if (value is string)
			{
				output_xml.WriteString((string) value);
			}
			else if (value is DateTime)
			{
				// Kind is kept alongside the round-trip "o" text, which is written with the
				// invariant culture.
				output_xml.WriteAttributeString("Kind", ((DateTime) value).Kind.ToString());
				output_xml.WriteString(((DateTime) value).ToString("o", System.Globalization.DateTimeFormatInfo.InvariantInfo));
			}
			else if (value is System.Drawing.Color)
			{
				// Written as a signed ARGB integer; for example, Color.Red is -65536.
				output_xml.WriteString(((System.Drawing.Color) value).ToArgb().ToString());
			}
			else if (is_primitive_array(value_type))
			{
				byte[] output_bytes = value as byte[];

				// A byte[] goes out as it is, while other primitive arrays are binary-formatted
				// first; an empty array becomes an empty Base64 string.
				if (output_bytes == null && ((Array) value).Length > 0)
				{
					MemoryStream output_memory_stream = new MemoryStream();
					new BinaryFormatter().Serialize(output_memory_stream, value);
					output_bytes = output_memory_stream.ToArray();
				}
				output_xml.WriteString(Convert.ToBase64String(output_bytes ?? new byte[0]));
			}
			else if (value is System.Collections.Generic.Dictionary<string, string>)
			{
				foreach (System.Collections.Generic.KeyValuePair<string, string> pair in (System.Collections.Generic.Dictionary<string, string>) value)
					output_xml.WriteElementString(pair.Key, pair.Value);
			}
			else if (value is IDictionary)
			{
				foreach (DictionaryEntry entry in (IDictionary) value)
				{
					output_xml.WriteStartElement("DictionaryEntry");
					// Keys and values are declared as object, so each gets a type attribute unless
					// it is a string.
					serialize_value("Key", typeof(object), entry.Key, output_xml);
					serialize_value("Value", typeof(object), entry.Value, output_xml);
					output_xml.WriteEndElement();
				}
			}
			else if (value is IEnumerable && !value_type.IsPrimitive)
			{
				// The element type is the array element type, else the first generic argument,
				// else object; with object, each item gets a type attribute unless it is a string.
				Type element_type = value_type.IsArray ? value_type.GetElementType() : (value_type.IsGenericType ? value_type.GetGenericArguments()[0] : typeof(object));
				bool enum_bitmask = element_type.IsEnum && element_type.IsDefined(typeof(FlagsAttribute), false);

				foreach (object item in (IEnumerable) value)
				{
					// Items of a plain enum become empty elements named by value, so [Red, Blue]
					// gives <Red /><Blue />. Items of a flags enum go through serialize_value like
					// any other item.
					if (item != null && element_type.IsEnum && !enum_bitmask)
						output_xml.WriteElementString(item.ToString(), string.Empty);
					else
						serialize_value(item == null ? element_type.Name : item.GetType().Name, element_type, item, output_xml);
				}
			}
			else if (value_type.IsPrimitive || value_type.IsEnum || value_type == typeof(decimal) || value_type == typeof(TimeSpan) || value_type == typeof(Guid))
			{
				output_xml.WriteString(TypeDescriptor.GetConverter(value_type).ConvertToString(value));
			}
			else
			{
				// Any other type has its members written straight inside this element.
				serialize_members(value, output_xml);
			}

			output_xml.WriteEndElement();
		}
	}
}
