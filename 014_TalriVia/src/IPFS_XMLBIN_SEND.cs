using System;
using System.IO;

namespace TalriVia
{
	/// <summary>
	/// An XmlBin message being built: the binary data of its D elements goes to one stream, and
	/// each D element's O attribute is its offset in that stream.
	/// </summary>
	public class IPFS_XMLBIN_SEND : XMLBIN_SEND
	{
		public Stream get_stream()
		{
			if (bin_stream == null)
				bin_stream = new MemoryStream();
			return bin_stream;
		}
	}
}
