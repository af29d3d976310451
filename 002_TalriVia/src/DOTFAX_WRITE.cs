using System;

namespace TalriVia
{
	/// <summary>
	/// Page image data for DOTFAX_SESSION.write; the session moves offset and count on as the
	/// data is taken.
	/// </summary>
	public class DOTFAX_WRITE
	{
		public byte[] data;
		public int offset;
		public int count;

		public DOTFAX_WRITE()
		{
		}

		public DOTFAX_WRITE(byte[] data) : this(data, 0, data.Length)
		{
		}

		public DOTFAX_WRITE(byte[] data, int offset, int count)
		{
			this.data = data;
			this.offset = offset;
			this.count = count;
		}
	}
}
