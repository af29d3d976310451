using System;
using System.Text.RegularExpressions;

namespace TalriVia
{
	/// <summary>
	/// A phone number or caller ID filter of the porta fax back end. The spec is a substitution
	/// written as in sed, "/pattern/replacement/": the first character is the delimiter, the
	/// pattern is a .NET regular expression and every match is replaced ($1... name groups).
	/// For example "/^\+?1?(\d{10})$/$1/" turns "+15556667777" into "5556667777".
	/// </summary>
	public class REGEX_FILTER
	{
		Regex regex;
		string replacement;

		public REGEX_FILTER(string spec)
		{
			string[] parts = spec.Split(spec[0]);

			if (parts.Length < 3)
				throw new ArgumentException("regex filter is not /pattern/replacement/: " + spec);
			regex = new Regex(parts[1]);
			replacement = parts[2];
		}

		/// <summary>
		/// Returns the filtered string; pre_filtered_str gets the input as it was before.
		/// </summary>
		public string run(string str, out string pre_filtered_str)
		{
			pre_filtered_str = str;
			if (str == null)
				return null;
			return regex.Replace(str, replacement);
		}
	}
}
