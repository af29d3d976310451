using System;
using System.Collections.Generic;
using System.Text;
using System.Reflection;

using TalriVia;

namespace TalriVia
{
    public class STRING_SERIALIZER
    {
        /// <summary>
        /// Writes one line per public instance field and property of the given type, recursing into
        /// members that are themselves objects. An object already being expanded higher up the
        /// current path is not expanded again, so a reference cycle ends.
        /// </summary>
        public static void serialize_object_members_to_sb(Object serialize_from_object, StringBuilder sb, int indent, Type serialize_from_object_type)
        {
            object member_value;
            Type member_type;

            foreach (MemberInfo member_info in serialize_from_object_type.GetMembers(BindingFlags.Public | BindingFlags.Instance | BindingFlags.GetField | BindingFlags.GetProperty))
            {
                if ((member_info.MemberType & MemberTypes.Field) != 0)
                {
                    FieldInfo field_info = (FieldInfo) member_info;
                    // Do this using try/catch because some fields cause exceptions.
                    try
                    {
                        // Getters that throw, such as indexers called with no arguments, are
                        // skipped instead of stopping the dump.
                        member_value = field_info.GetValue(serialize_from_object);
                        member_type = field_info.FieldType;

                    }
                    catch { continue; }
                } 
                else if ((member_info.MemberType & MemberTypes.Property) != 0)
                {
                    PropertyInfo property_info = (PropertyInfo)member_info;
                    try
                    {
                        member_value = property_info.GetValue(serialize_from_object, null);
                        member_type = property_info.PropertyType;
                    }
                    catch { continue; }
                }
                else
                    continue;

                // The runtime type is used when the value is non-null, so derived-type members
                // appear; a null falls back to the declared type.
                serialize_object_to_sb(member_value, sb, indent, member_info.Name, member_value == null ? member_type : member_value.GetType());
            }
        }

        // Objects whose members are being expanded on the current thread's recursion path.
        [ThreadStatic]
        private static List<object> members_path;

        private static bool is_on_members_path(object value)
        {
            foreach (object on_path in members_path)
                if (ReferenceEquals(on_path, value))
                    return true;
            return false;
        }

        public static void serialize_object_to_sb(Object serialize_from_object, StringBuilder sb, int indent, string object_name, Type serialize_from_object_type)
        {
            // Indent grows by two spaces per nesting level.
            sb.Append("".PadLeft(indent));

            if (serialize_from_object_type == null)
                serialize_from_object_type = serialize_from_object.GetType();

            sb.Append(object_name == null ? serialize_from_object_type.Name : object_name);

            if (serialize_from_object == null)
            {
                sb.Append("=null\r\n");
                return;
            }

            // Strings, DateTime, decimal, Guid and primitives print by value; other classes and structs expand
            // member by member. Arrays, and enums (whose base type is Enum), fall to the value
            // branch.
            if (!serialize_from_object_type.IsPrimitive
                    && serialize_from_object_type != typeof(string) && serialize_from_object_type != typeof(DateTime)
                    && serialize_from_object_type != typeof(decimal) && serialize_from_object_type != typeof(Guid)
                    && ((serialize_from_object_type.IsClass && !serialize_from_object_type.IsArray)
                        || serialize_from_object_type.BaseType == typeof(System.ValueType)
                        || serialize_from_object_type.BaseType == typeof(System.Object)
                        || serialize_from_object_type.BaseType == typeof(System.MarshalByRefObject)))
            {
                sb.Append("\r\n");
                if (members_path == null)
                    members_path = new List<object>();
                if (is_on_members_path(serialize_from_object))
                    return;
                members_path.Add(serialize_from_object);
                try { serialize_object_members_to_sb(serialize_from_object, sb, indent + 2, serialize_from_object_type); }
                finally { members_path.RemoveAt(members_path.Count - 1); }
            }
            else
            {
                if (serialize_from_object_type.IsArray)
                {
                    // Arrays print only their name, with no elements.
                    sb.Append("\r\n");

                    return;
                }
                sb.AppendFormat("={0}\r\n", serialize_from_object.ToString());
            }
        }

        /// <summary>
        /// Serialize an opaque object class given using reflection.
        /// </summary>
        /// <returns>String representation of this object.</returns>
        public static string serialize_object_to_string(string message_str, Object serialize_from_object, Type serialize_from_object_type)
        {
            StringBuilder return_sb = new StringBuilder();
            
            if(message_str != null)
                return_sb.Append(message_str + "\r\n");

            serialize_object_to_sb(serialize_from_object, return_sb, 
                                            0,
                                            serialize_from_object_type.Name,
                                            serialize_from_object_type);

            string return_value;
            // The trailing CR LF is trimmed so line_write callers end without an empty line.
            if ((return_value = return_sb.ToString()).EndsWith("\r\n"))
            {
                return_sb = return_sb.Remove(return_sb.Length - 2, 2);
                return_value = return_sb.ToString();
            }

            return return_value;
        }
    }
}
