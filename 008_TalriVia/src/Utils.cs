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
			STOPPED,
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
