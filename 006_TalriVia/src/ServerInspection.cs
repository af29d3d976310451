using Microsoft.Win32;

namespace TalriVia
{
	internal static class ServerInspection
	{
		/// <summary>
		/// A value under HKLM as a string, or default_value when the key or the value is missing.
		/// </summary>
		public static string get_HKLM_value(string key_name, string value_name, string default_value)
		{
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(key_name))
			{
				object value = (key != null) ? key.GetValue(value_name) : null;
				return (value != null) ? value.ToString() : default_value;
			}
		}
	}
}
