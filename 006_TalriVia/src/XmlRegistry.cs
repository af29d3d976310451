using System;
using Microsoft.Win32;

namespace TalriVia
{
	internal static class XmlRegistry
	{
		/// <summary>
		/// The registry root named as in the configuration files (HKLM, HKEY_LOCAL_MACHINE, ...);
		/// null for an unknown name.
		/// </summary>
		public static RegistryKey GetRootKey(string name)
		{
			switch (name.ToUpperInvariant())
			{
				case "HKLM": case "HKEY_LOCAL_MACHINE": return Registry.LocalMachine;
				case "HKCU": case "HKEY_CURRENT_USER": return Registry.CurrentUser;
				case "HKCR": case "HKEY_CLASSES_ROOT": return Registry.ClassesRoot;
				case "HKU": case "HKEY_USERS": return Registry.Users;
				case "HKCC": case "HKEY_CURRENT_CONFIG": return Registry.CurrentConfig;
			}
			return null;
		}
	}
}
