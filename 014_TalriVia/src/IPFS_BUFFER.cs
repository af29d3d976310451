using System;
using System.Collections.Generic;
using System.IO;

namespace TalriVia
{
	/// <summary>
	/// The types and lengths of the data held in an IPFS_BUFFER, oldest first. Stream data of one
	/// type written in a row is one entry; every packet is an entry of its own.
	/// </summary>
	internal class IPFS_DTI_QUEUE
	{
		internal List<IPFS_DATA_TYPE_INFO> items = new List<IPFS_DATA_TYPE_INFO>();

		public int count { get { return items.Count; } }

		/// <summary>
		/// Stream data can be cut to any size; a packet is sent whole, so it must fit.
		/// </summary>
		public bool next_out_fits_in_buffer(int space_in_buffer)
		{
			if (items.Count == 0 || space_in_buffer <= 0)
				return false;
			return (items[0].type & IPFS_DATA_TYPE.Packet) == 0 || items[0].length <= space_in_buffer;
		}
	}

	/// <summary>
	/// The ring buffer of one direction of an IPFS_SESSION, with the type of every piece of data.
	/// </summary>
	internal struct IPFS_BUFFER : IDisposable
	{
		byte[] data;
		int in_index, out_index;
		public int bytes_in_buffer;
		public IPFS_DTI_QUEUE dti_queue;

		public void init(IPFS_SESSION session, int size, bool is_in)
		{
			data = new byte[size];
			in_index = out_index = bytes_in_buffer = 0;
			dti_queue = new IPFS_DTI_QUEUE();
		}

		public int space_in_buffer { get { return data == null ? 0 : data.Length - bytes_in_buffer; } }

		public void Dispose()
		{
			data = null;
			bytes_in_buffer = 0;
			if (dti_queue != null)
				dti_queue.items.Clear();
		}

		/// <summary>
		/// Takes up to length bytes from the stream, or else from buf at offset; a packet that does
		/// not fit whole is not taken. Returns the number of bytes taken.
		/// </summary>
		public int write(Stream from_stream, byte[] buf, int offset, int length, IPFS_DATA_TYPE type)
		{
			if (data == null || length <= 0)
				return 0;
			if (length > space_in_buffer)
			{
				if ((type & IPFS_DATA_TYPE.Packet) != 0)
					return 0;
				length = space_in_buffer;
			}
			int done = 0;
			while (done < length)
			{
				int n = Math.Min(length - done, data.Length - in_index);
				if (from_stream != null)
					n = from_stream.Read(data, in_index, n);
				else
					Array.Copy(buf, offset + done, data, in_index, n);
				if (n <= 0)
					break;
				in_index = (in_index + n) % data.Length;
				done += n;
			}
			bytes_in_buffer += done;
			List<IPFS_DATA_TYPE_INFO> items = dti_queue.items;
			if (done > 0)
			{
				if ((type & IPFS_DATA_TYPE.Packet) == 0 && items.Count > 0 && items[items.Count - 1].type == type)
				{
					IPFS_DATA_TYPE_INFO last = items[items.Count - 1];
					last.length += done;
					items[items.Count - 1] = last;
				}
				else
				{
					IPFS_DATA_TYPE_INFO dti;
					dti.type = type;
					dti.length = done;
					items.Add(dti);
				}
			}
			return done;
		}

		/// <summary>
		/// Gives up to length bytes of the oldest entry to the stream, or else to buf at offset,
		/// with that entry's type. A packet is given whole: if length is too small for it, nothing
		/// is read and type carries Error_BufferTooSmallForPacket.
		/// </summary>
		public int read(Stream to_stream, byte[] buf, int offset, int length, out IPFS_DATA_TYPE type)
		{
			IPFS_DATA_TYPE_INFO dti;
			peek_next_read(out dti);
			type = dti.type;
			if (dti.length == 0)
				return 0;
			if (length < dti.length)
			{
				if ((dti.type & IPFS_DATA_TYPE.Packet) != 0)
				{
					type |= IPFS_DATA_TYPE.Error_BufferTooSmallForPacket;
					return 0;
				}
			}
			else
				length = dti.length;
			int done = 0;
			while (done < length)
			{
				int n = Math.Min(length - done, data.Length - out_index);
				if (to_stream != null)
					to_stream.Write(data, out_index, n);
				else
					Array.Copy(data, out_index, buf, offset + done, n);
				out_index = (out_index + n) % data.Length;
				done += n;
			}
			bytes_in_buffer -= done;
			if ((dti.length -= done) == 0)
				dti_queue.items.RemoveAt(0);
			else
				dti_queue.items[0] = dti;
			return done;
		}

		public void peek_next_read(out IPFS_DATA_TYPE_INFO dti)
		{
			if (dti_queue != null && dti_queue.items.Count > 0)
				dti = dti_queue.items[0];
			else
			{
				dti.type = IPFS_DATA_TYPE.Unknown;
				dti.length = 0;
			}
		}
	}
}
