using System;
using System.Xml;

namespace TalriVia
{
	public class Utils
	{
		/// <summary>
		/// The levels rise with the amount of detail; the callers compare them numerically.
		/// Names of the same level share its value.
		/// </summary>
		public enum LogLevels
		{
			QUIET = 0,
			Warning = 1,
			BRIEF = 2,
			Brief = BRIEF,
			LogLow = BRIEF,
			VERBOSE = 3,
			Verbose = VERBOSE,
			DEBUG = 4,
			Debug = DEBUG
		}

		public enum ServiceState
		{
			STARTED
		}

		public static string GetElementText(XmlNode Node, string Select)
		{
			return XmlDoc.GetElementText(Node, Select);
		}

		public static int GetElementInt(XmlNode Node, string Select, int DefaultValue)
		{
			return XmlDoc.GetElementInt(Node, Select, DefaultValue);
		}

		/// <summary>
		/// HKLM\Software\TalriVia, where the fax drivers keep their keys (Icanfax, dotfax_plugin, ...);
		/// null when it does not exist.
		/// </summary>
		public static Microsoft.Win32.RegistryKey open_registry_base_path_key(bool writable)
		{
			return Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\TalriVia", writable);
		}

		/// <summary>
		/// A DWORD value, or a string holding a decimal or 0x hex number; default_value when the
		/// value is missing or not a number.
		/// </summary>
		public static uint read_registry_uint(Microsoft.Win32.RegistryKey reg_key, string value_name, uint default_value)
		{
			object value = reg_key.GetValue(value_name);
			if (value is int)
				return unchecked((uint)(int)value);
			if (value is long)
				return unchecked((uint)(long)value);
			if (value == null)
				return default_value;
			string str = value.ToString().Trim();
			uint result;
			if (str.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
				return uint.TryParse(str.Substring(2), System.Globalization.NumberStyles.HexNumber, null, out result) ? result : default_value;
			return uint.TryParse(str, out result) ? result : default_value;
		}

		/// <summary>
		/// A value holding one of the table's names (case ignored) gives that name's data; a number
		/// is taken as it is; a missing value or unknown name gives default_value.
		/// </summary>
		public static uint read_registry_named_value(Microsoft.Win32.RegistryKey reg_key, string value_name, uint default_value, REGISTRY_NAMED_DATA[] named_values)
		{
			object value = reg_key.GetValue(value_name);
			if (value == null || value is int || value is long)
				return read_registry_uint(reg_key, value_name, default_value);
			string str = value.ToString().Trim();
			foreach (REGISTRY_NAMED_DATA named_value in named_values)
			{
				if (String.Compare(named_value.name, str, true) == 0)
					return named_value.data;
			}
			return read_registry_uint(reg_key, value_name, default_value);
		}

		/// <summary>
		/// A value listing names of the table (separated by commas, spaces or '|', case ignored)
		/// gives their masks OR'ed; a number is taken as it is; a missing value gives default_value.
		/// An unknown name makes the whole value unknown, so default_value is returned.
		/// </summary>
		public static uint read_registry_named_masks(Microsoft.Win32.RegistryKey reg_key, string value_name, uint default_value, REGISTRY_NAMED_DATA[] named_masks)
		{
			object value = reg_key.GetValue(value_name);
			if (value == null || value is int || value is long)
				return read_registry_uint(reg_key, value_name, default_value);
			uint masks = 0;
			foreach (string name in value.ToString().Split(new char[] { ',', ' ', '|', '\t' }, StringSplitOptions.RemoveEmptyEntries))
			{
				REGISTRY_NAMED_DATA found = Array.Find(named_masks, m => String.Compare(m.name, name, true) == 0);
				if (found == null)
					return read_registry_uint(reg_key, value_name, default_value);
				masks |= found.data;
			}
			return masks;
		}

		/// <summary>
		/// A new instance of the object's type (public parameterless constructor) with its public
		/// instance fields copied: strings and values as they are, arrays as copies, other class
		/// fields cloned the same way, so the copy shares no FAX_DEVICE or other object with the
		/// original. Delegates are shared.
		/// </summary>
		public static object clone_publics(object source)
		{
			if (source == null)
				return null;
			object clone = Activator.CreateInstance(source.GetType());
			foreach (System.Reflection.FieldInfo field in source.GetType().GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance))
			{
				object value = field.GetValue(source);
				if (value is Array)
					value = ((Array)value).Clone();
				else if (value != null && !value.GetType().IsValueType && !(value is string) && !(value is Delegate))
					value = clone_publics(value);
				field.SetValue(clone, value);
			}
			return clone;
		}

		private static uint[] crc_table;

		/// <summary>
		/// The standard CRC-32 (polynomial 0xEDB88320) of the bytes.
		/// </summary>
		public static uint calc_crc(byte[] data)
		{
			if (crc_table == null)
			{
				uint[] table = new uint[256];
				for (uint n = 0; n < 256; n++)
				{
					uint c = n;
					for (int k = 0; k < 8; k++)
						c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
					table[n] = c;
				}
				crc_table = table;
			}

			uint crc = 0xFFFFFFFF;
			foreach (byte b in data)
				crc = crc_table[(crc ^ b) & 0xFF] ^ (crc >> 8);
			return crc ^ 0xFFFFFFFF;
		}
	}
}
