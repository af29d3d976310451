/*
 * Reads and writes RIFF WAVE files through the Windows winmm multimedia I/O (mmio) functions,
 * keeping one open handle and three unmanaged chunk/IO-info blocks per instance. Reading runs
 * open_file (checks RIFF/WAVE and loads the fmt chunk into wave_format), then start_data_read
 * (finds the data chunk), then repeated read_file calls, then close_read_file. Writing runs
 * create_file (RIFF, fmt and a placeholder fact chunk), then start_data_write, then repeated
 * write_file calls, then close_write_file, which closes the open chunks and patches the sample
 * count into fact. Both byte loops copy straight into or out of the mmio I/O buffer between
 * mmioGetInfo and mmioSetInfo, and winmm failures become Exceptions, most carrying the result code
 * held in mmr.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.IO;
using System.Security.Cryptography;

namespace TalriVia
{
	public class WAVE_UTIL
	{
		public IntPtr mmio_handle = IntPtr.Zero;
		/// <summary>
		/// Unmanaged MMCKINFO for the outer RIFF chunk, filled by winmm on descend or create and
		/// kept until close so later descends and the final ascend can use it as the parent.
		/// </summary>
		IntPtr mm_RIFF_chunk_info_ptr = IntPtr.Zero;
		/// <summary>
		/// Unmanaged MMCKINFO reused in turn for fmt, fact and data; whichever chunk was handled
		/// last is the one the next ascend closes.
		/// </summary>
		IntPtr mm_chunk_info_ptr = IntPtr.Zero;
		/// <summary>
		/// Unmanaged MMIOINFO holding the buffer pointers (pchNext, pchEndRead, pchEndWrite) that
		/// read_file and write_file move directly; it must stay in step with winmm through
		/// mmioGetInfo, mmioAdvance and mmioSetInfo.
		/// </summary>
		IntPtr mm_io_info_ptr = IntPtr.Zero;

		const int MMIOERR_BASE        = 256;       
		const int MMIOERR_FILENOTFOUND = 257;
		const int MMIOERR_OUTOFMEMORY = 258;    
		const int MMIOERR_CANNOTOPEN = 259;    
		const int MMIOERR_CANNOTCLOSE = 260;    
		const int MMIOERR_CANNOTREAD = 261;    
		const int MMIOERR_CANNOTWRITE = 262;    
		const int MMIOERR_CANNOTSEEK = 263;    
		const int MMIOERR_CANNOTEXPAND = 264;    
		const int MMIOERR_CHUNKNOTFOUND = 265;
		const int MMIOERR_UNBUFFERED = 266;    
		const int MMIOERR_PATHNOTFOUND = 267;    
		const int MMIOERR_ACCESSDENIED  = 268;  
		const int MMIOERR_SHARINGVIOLATION = 269; 
		const int MMIOERR_NETWORKERROR = 270;   
		const int MMIOERR_TOOMANYOPENFILES =271;
		const int MMIOERR_INVALIDFILE = 272;

		/// <summary>
		/// Last result code from a winmm call; public methods reset it to 0 first so
		/// throw_mmio_exception does not report a stale code.
		/// </summary>
		public int mmr;	//MMRESULT 
		/// <summary>
		/// Set from the file's fmt chunk by open_file, or from the caller's argument by
		/// create_file.
		/// </summary>
		public WAVEFORMATEX wave_format;
		/// <summary>
		/// Managed snapshot of mm_chunk_info_ptr; after start_data_read its cksize is the count of
		/// data bytes still unread, and read_file decrements it.
		/// </summary>
		MMCKINFO mm_chunk_info;
		MMCKINFO mm_RIFF_chunk_info;

		[DllImport("winmm.dll", CharSet=CharSet.Auto)]
		static extern IntPtr mmioOpen(string szFilename, IntPtr lpmmioinfo, MMIO_FLAGS dwOpenFlags);
	
		[DllImport("winmm.dll")]
		static extern int mmioClose(IntPtr hmmio, MMIO_FLAGS wFlags);

		[DllImport("winmm.dll")]
		static extern uint mmioStringToFOURCC(string sz, MMIO_FLAGS wFlags);

		[DllImport("winmm.dll")]
		static extern int mmioCreateChunk(IntPtr hmmio, IntPtr lpck, MMIO_FLAGS wFlags);

		[DllImport("winmm.dll")]
		static extern int mmioWrite(IntPtr hmmio, IntPtr pch, int cch);

		[DllImport("winmm.dll")]
		static extern int mmioRead(IntPtr hmmio, IntPtr pch, int cch);

		[DllImport("winmm.dll")]
		static extern int mmioSeek(IntPtr hmmio, Int32 lOffset, Int32 iOrigin);
	
		[DllImport("winmm.dll")]
		static extern int mmioAscend(IntPtr hmmio, IntPtr lpck, MMIO_FLAGS wFlags);

		[DllImport("winmm.dll")]
		static extern int mmioDescend(IntPtr hmmio, IntPtr lpck, IntPtr lpckParent, MMIO_FLAGS wFlags);

		[DllImport("winmm.dll")]
		static extern int mmioAdvance(IntPtr hmmio, IntPtr lpmmioinfo, MMIO_FLAGS wFlags);

		[DllImport("winmm.dll")]
		static extern int mmioGetInfo(IntPtr hmmio, IntPtr lpmmioinfo, MMIO_FLAGS wFlags);
		
		[DllImport("winmm.dll")]
		static extern int mmioSetInfo(IntPtr hmmio, IntPtr lpmmioinfo, MMIO_FLAGS wFlags);

		[DllImport("winmm.dll")]
		static extern int mmioFlush(IntPtr hmmio, MMIO_FLAGS fuFlush);

		/// <summary>
		/// Maps a code to short text: 0 gives an empty string, listed codes a phrase, any other
		/// value "???".
		/// </summary>
		string get_mmio_err_str(int mmr)
		{
			switch (mmr)
			{
				case 0:		//MMSYSERR_NOERROR
				{
					return "";
				}
				case MMIOERR_FILENOTFOUND:
				{
					return "file not found";
				}
				case MMIOERR_OUTOFMEMORY:
				{
					return "out of memory";
				}
				case MMIOERR_CANNOTOPEN:
				{
					return "cannot open";
				}
				case MMIOERR_CANNOTCLOSE:
				{
					return "cannot close";
				}
				case MMIOERR_CANNOTREAD:
				{
					return "cannot read";
				}
				case MMIOERR_CANNOTWRITE:
				{
					return "cannot write";
				}
				case MMIOERR_CANNOTSEEK:
				{
					return "cannot seek";
				}
				case MMIOERR_CANNOTEXPAND:
				{
					return "cannot expand";
				}
				case MMIOERR_CHUNKNOTFOUND:
				{
					return "chunk not found";
				}
				case MMIOERR_UNBUFFERED:
				{
					return "unbuffered";
				}
				case MMIOERR_PATHNOTFOUND:
				{
					return "path not found";
				}
				case MMIOERR_ACCESSDENIED:
				{
					return "access denied";
				}
				case MMIOERR_SHARINGVIOLATION:
				{
					return "sharing violation";
				}
				case MMIOERR_NETWORKERROR:
				{
					return "network error";
				}
				case MMIOERR_TOOMANYOPENFILES:
				{
					return "too many open files";
				}
				case MMIOERR_INVALIDFILE:
				{
					return "invalid file";
				}
			}
			return "???";
		}


		/// <summary>
		/// Always throws; the code and its text are added only when mmr is nonzero, so a failed
		/// mmioOpen (which leaves mmr at 0 here) reports just the function name.
		/// </summary>
		void throw_mmio_exception(string function_name)
		{
			StringBuilder s = new StringBuilder();
		
			s.Append(function_name+" error");
			if (mmr != 0)
			{
				s.AppendFormat("\r\nmmr={0} \"{1}\"",mmr,get_mmio_err_str(mmr));
			}
			throw new Exception(s.ToString());
		}

		/// <summary>
		/// Builds a fresh, zeroed MMCKINFO with only ckid set and writes it to unmanaged memory, so
		/// a following descend with the search flag looks for that id and nothing else.
		/// </summary>
		void set_chunk_info_ckid(IntPtr mm_chunk_info_ptr, uint ckid)
		{
			MMCKINFO mm_chunk_info = new MMCKINFO();
			mm_chunk_info.ckid = ckid;
			Marshal.StructureToPtr(mm_chunk_info,mm_chunk_info_ptr,false);
		}

		/// <summary>
		/// Writes ckid, fccType and flags with a zero size field into the unmanaged block for
		/// mmioCreateChunk; each chunk's length is written later by its mmioAscend.
		/// </summary>
		void set_chunk_info(IntPtr mm_chunk_info_ptr, uint ckid, uint fccType, uint cksize, MMIO_FLAGS mmio_flags)
		{
			MMCKINFO mm_chunk_info = new MMCKINFO();
			mm_chunk_info.ckid = ckid;
			mm_chunk_info.fccType = fccType;
			mm_chunk_info.cksize = 0;
			mm_chunk_info.dwFlags = (uint)mmio_flags;
			Marshal.StructureToPtr(mm_chunk_info,mm_chunk_info_ptr,false);
		}

		/// <summary>
		/// Reads length_to_read bytes from the current position and converts them to
		/// object_to_read_type. Only the first min(length, struct size) bytes are copied into a
		/// zero-filled array, so a chunk shorter than the struct leaves trailing fields zero and a
		/// longer one is consumed in full but its extra bytes are dropped.
		/// </summary>
		object mmio_read(Type object_to_read_type, int length_to_read)
		{
			IntPtr data_ptr = IntPtr.Zero;

			try
			{
				INTEROP_UTIL.alloc_unmanaged_data(ref data_ptr,length_to_read);
			
				// A short read (end of file inside the chunk) is treated as an error rather than
				// returning partial data.
				if (mmioRead(mmio_handle,data_ptr,length_to_read) != length_to_read)
				{
					throw new Exception("mmioRead "+object_to_read_type.ToString());
				}

				byte[] tmp_array = new byte[Marshal.SizeOf(object_to_read_type)];
				Marshal.Copy(data_ptr,tmp_array,0,(length_to_read <= tmp_array.Length) ? length_to_read : tmp_array.Length);
				return INTEROP_UTIL.copy_byte_array_to_structure(tmp_array,0,object_to_read_type);
			}
			finally
			{
				INTEROP_UTIL.free_unmanaged_data_structure(ref data_ptr,object_to_read_type);
			}
		}


		/// <summary>
		/// Leaves the file positioned just after the fmt chunk; start_data_read must be called
		/// before read_file. On any failure the handle and unmanaged blocks are released and the
		/// exception is rethrown.
		/// </summary>
		public void open_file(string file_name)
		{
			mmr = 0;
			try
			{
				INTEROP_UTIL.alloc_unmanaged_data(ref mm_RIFF_chunk_info_ptr,Marshal.SizeOf(typeof(MMCKINFO)));
				INTEROP_UTIL.alloc_unmanaged_data(ref mm_chunk_info_ptr,Marshal.SizeOf(typeof(MMCKINFO)));
				INTEROP_UTIL.alloc_unmanaged_data(ref mm_io_info_ptr,Marshal.SizeOf(typeof(MMIOINFO)));

				if ((mmio_handle = mmioOpen(file_name, IntPtr.Zero, MMIO_FLAGS.ALLOCBUF)) == IntPtr.Zero)
				{
					throw_mmio_exception("mmioOpen open_file");
				}

				// No parent and flag 0, so the descend takes whatever chunk starts the file; the
				// next lines check it is RIFF with form type WAVE.
				if ((mmr = mmioDescend(mmio_handle, mm_RIFF_chunk_info_ptr, IntPtr.Zero, MMIO_FLAGS.READ)) != 0)
				{
					throw_mmio_exception("mmioDescend open_file");
				}
				mm_RIFF_chunk_info = (MMCKINFO)(Marshal.PtrToStructure(mm_RIFF_chunk_info_ptr,typeof(MMCKINFO)));
				if ((mm_RIFF_chunk_info.ckid != mmioStringToFOURCC("RIFF",MMIO_FLAGS.READ)) ||
					(mm_RIFF_chunk_info.fccType != mmioStringToFOURCC("WAVE",MMIO_FLAGS.READ)))
				{
					throw new Exception("Not a RIFF Wave");
				}

				set_chunk_info_ckid(mm_chunk_info_ptr,mmioStringToFOURCC("fmt ",MMIO_FLAGS.READ));
				// EXCLUSIVE has the value 0x10, the same bit as FINDCHUNK, so this searches the
				// RIFF chunk's children for the id set just above.
				if ((mmr = mmioDescend(mmio_handle, mm_chunk_info_ptr, mm_RIFF_chunk_info_ptr, MMIO_FLAGS.EXCLUSIVE)) != 0)
				{
					throw_mmio_exception("mmioDescend open_file");
				}
				mm_chunk_info = (MMCKINFO)(Marshal.PtrToStructure(mm_chunk_info_ptr,typeof(MMCKINFO)));
				// A fmt chunk smaller than PCMWAVEFORMAT cannot hold the basic format fields, so
				// the file is rejected.
				if ((uint)mm_chunk_info.cksize < Marshal.SizeOf(typeof(PCMWAVEFORMAT)))
				{
					throw new Exception("Too small for PCMWAVEFORMAT");
				}
				wave_format = (WAVEFORMATEX)mmio_read(typeof(WAVEFORMATEX),(int)mm_chunk_info.cksize);
				// Ascending moves past the rest of the fmt chunk, including any pad byte, ready
				// for later chunk searches.
				if ((mmr = mmioAscend(mmio_handle, mm_chunk_info_ptr, MMIO_FLAGS.READ)) != 0)
				{
					throw_mmio_exception("mmioAscend open_file");
				}
			}
			catch (Exception e)
			{
				try
				{
					close_read_file();
				}
				catch
				{
				}
				throw e;
			}
		}
		
		/// <summary>
		/// Can be called again to rewind to the start of the samples, since it always searches from
		/// the first child of the RIFF chunk.
		/// </summary>
		public void start_data_read()
		{
			// start at begining of 'data'
			mmr = 0;
			// dwDataOffset points to the RIFF chunk's data, which begins with the 4-byte form
			// type; adding 4 places the file at the first subchunk header. A seek failure throws
			// without an mmio code.
			if (mmioSeek(mmio_handle, (Int32)mm_RIFF_chunk_info.dwDataOffset + 4, 0/*SEEK_SET*/) == -1)
			{
				throw new Exception("mmioSeek Error start_data_read");
			}

			set_chunk_info_ckid(mm_chunk_info_ptr,mmioStringToFOURCC("data",MMIO_FLAGS.READ));
			if ((mmr = mmioDescend(mmio_handle, mm_chunk_info_ptr, mm_RIFF_chunk_info_ptr, MMIO_FLAGS.EXCLUSIVE)) != 0)
			{
                throw_mmio_exception("mmioDescend start_data_read");
			}
			mm_chunk_info = (MMCKINFO)(Marshal.PtrToStructure(mm_chunk_info_ptr,typeof(MMCKINFO)));
		}

		/// <summary>
		/// Copies up to count_to_read bytes of sample data into data at data_offset and returns the
		/// number copied, which is clamped to what remains of the data chunk. For example with 1000
		/// bytes left and a request of 4096, it copies and returns 1000; the next call returns 0.
		/// </summary>
		public int read_file(byte[] data,int data_offset,int count_to_read)
		{
			mmr = 0;
			// Takes direct access to the mmio buffer; from here until mmioSetInfo no other mmio
			// call but mmioAdvance may touch the handle.
			if ((mmr = mmioGetInfo(mmio_handle, mm_io_info_ptr, MMIO_FLAGS.READ)) != 0)
			{
				throw_mmio_exception("mmioGetInfo read_file");
			}

			MMIOINFO mm_io_info = (MMIOINFO)Marshal.PtrToStructure(mm_io_info_ptr,typeof(MMIOINFO));

			if (count_to_read > (uint)mm_chunk_info.cksize)
			{
				count_to_read = (int)(uint)mm_chunk_info.cksize;
			}
			// The remaining count is reduced up front; if the loop throws part-way, those bytes
			// are still counted as consumed.
			mm_chunk_info.cksize -= (uint)count_to_read;

			int i;
			int count_read = 0;
			while (count_read < count_to_read)
			{
				// Buffer exhausted: mmioAdvance refills it from the file and updates the unmanaged
				// MMIOINFO, which is then re-read. No progress after an advance means the file
				// ended early.
				if (mm_io_info.pchNext == mm_io_info.pchEndRead)
				{
					if ((mmr = mmioAdvance(mmio_handle, mm_io_info_ptr, MMIO_FLAGS.READ)) != 0)
					{
						throw_mmio_exception("mmioAdvance read_file");
					}
					mm_io_info = (MMIOINFO)Marshal.PtrToStructure(mm_io_info_ptr,typeof(MMIOINFO));
					if (mm_io_info.pchNext == mm_io_info.pchEndRead)
					{
						throw new Exception("mmioAdvance did not advance - read_file");
					}
				}
				// Copies the smaller of what the buffer holds and what is still wanted; e.g. 300
				// bytes buffered and 120 wanted copies 120.
				if ((i = (int)(((IntPtr)mm_io_info.pchEndRead).ToInt64() - ((IntPtr)mm_io_info.pchNext).ToInt64())) > (count_to_read - count_read))
				{
					i = count_to_read - count_read;
				}
				Marshal.Copy(mm_io_info.pchNext, data, data_offset+count_read, i);
				count_read += i;
				// The advanced pchNext is written back so that mmioAdvance and mmioSetInfo see how
				// far the buffer was consumed.
				mm_io_info.pchNext = (IntPtr)(((IntPtr)mm_io_info.pchNext).ToInt64()+i);
				Marshal.StructureToPtr(mm_io_info,mm_io_info_ptr,false);
			}

			if ((mmr = mmioSetInfo(mmio_handle, mm_io_info_ptr, MMIO_FLAGS.READ)) != 0)
			{
				throw_mmio_exception("mmioSetInfo read_file");
			}

			return count_to_read;			
		}

		/// <summary>
		/// Safe to call more than once: the handle is cleared after closing, and the free helper
		/// takes the pointers by ref.
		/// </summary>
		public void close_read_file()
		{
			if (mmio_handle != IntPtr.Zero)
			{
				mmioClose(mmio_handle, MMIO_FLAGS.READ);
				mmio_handle = IntPtr.Zero;
			}
			INTEROP_UTIL.free_unmanaged_data(ref mm_io_info_ptr);
			INTEROP_UTIL.free_unmanaged_data(ref mm_chunk_info_ptr);
			INTEROP_UTIL.free_unmanaged_data(ref mm_RIFF_chunk_info_ptr);
		}

		/// <summary>
		/// Writes the chunk description and asks winmm to start that chunk at the current position;
		/// the block at mm_chunk_info_ptr then describes the open chunk for the matching ascend.
		/// </summary>
		void create_chunk(IntPtr mm_chunk_info_ptr, uint ckid,uint fccType,uint cksize, MMIO_FLAGS mmio_flags)
		{
			set_chunk_info(mm_chunk_info_ptr,ckid,fccType,cksize,mmio_flags);
			if ((mmr = mmioCreateChunk(mmio_handle, mm_chunk_info_ptr, mmio_flags)) != 0)
			{
				throw_mmio_exception("mmioCreateChunk");
			}
		}

		/// <summary>
		/// Marshals object_to_write into a temporary unmanaged block and writes length_to_write
		/// bytes of it; a boxed int or uint writes 4 bytes. A short write throws.
		/// </summary>
		void mmio_write(object object_to_write, int length_to_write)
		{
			IntPtr data_ptr = IntPtr.Zero;

			try
			{
				INTEROP_UTIL.alloc_unmanaged_data_and_copy_structure(ref data_ptr,object_to_write);
				if (mmioWrite(mmio_handle, data_ptr, length_to_write) != length_to_write)
				{
					throw new Exception("mmioWrite "+object_to_write.GetType().ToString());
				}
			}
			finally
			{
				INTEROP_UTIL.free_unmanaged_data_structure(ref data_ptr,object_to_write.GetType());
			}
		}

		/// <summary>
		/// Builds the header of a new WAVE file and leaves the fmt and fact chunks closed and the
		/// RIFF chunk open; start_data_write must follow. On failure the handle is closed and the
		/// partial file deleted before rethrowing.
		/// </summary>
		public void create_file(string file_name,WAVEFORMATEX wave_format)
		{
			int dummy_int = -1;
			mmr = 0;
			this.wave_format = wave_format;

			try
			{
				INTEROP_UTIL.alloc_unmanaged_data(ref mm_RIFF_chunk_info_ptr,Marshal.SizeOf(typeof(MMCKINFO)));
				INTEROP_UTIL.alloc_unmanaged_data(ref mm_chunk_info_ptr,Marshal.SizeOf(typeof(MMCKINFO)));
				INTEROP_UTIL.alloc_unmanaged_data(ref mm_io_info_ptr,Marshal.SizeOf(typeof(MMIOINFO)));

				if ((mmio_handle = mmioOpen(file_name, IntPtr.Zero, MMIO_FLAGS.CREATE | MMIO_FLAGS.ALLOCBUF | MMIO_FLAGS.READWRITE)) == IntPtr.Zero)
				{
					throw_mmio_exception("mmioOpen create_file");
				}


				// DENYWRITE has the value 0x20, the same bit as CREATERIFF, so mmioCreateChunk
				// writes a RIFF header with form type WAVE.
				create_chunk(mm_RIFF_chunk_info_ptr, 0, mmioStringToFOURCC("WAVE",MMIO_FLAGS.READ), 0, MMIO_FLAGS.DENYWRITE);
				create_chunk(mm_chunk_info_ptr, mmioStringToFOURCC("fmt",MMIO_FLAGS.READ), 0, (uint)Marshal.SizeOf(typeof(PCMWAVEFORMAT)), MMIO_FLAGS.READ);
				
				mmio_write(wave_format,Marshal.SizeOf(typeof(WAVEFORMATEX)));
				
				if ((mmr = mmioAscend(mmio_handle, mm_chunk_info_ptr, MMIO_FLAGS.READ)) != 0)
				{
					throw_mmio_exception("mmioAscend fmt create_file");
				}

				// The fact chunk holds a 4-byte placeholder of -1 that close_write_file overwrites
				// with the real sample count.
				create_chunk(mm_chunk_info_ptr, mmioStringToFOURCC("fact",MMIO_FLAGS.READ), 0, 0, MMIO_FLAGS.READ);
				
				mmio_write(dummy_int,Marshal.SizeOf(dummy_int));
				
				if ((mmr = mmioAscend(mmio_handle, mm_chunk_info_ptr, MMIO_FLAGS.READ)) != 0)
				{
					throw_mmio_exception("mmioAscend fact create_file");
				}
			}
			catch (Exception e)
			{
				try
				{
					close_write_file(0);
				}
				catch
				{
				}
				try
				{
					File.Delete(file_name);
				}
				catch
				{
				}

				throw e;
			}
		}

		/// <summary>
		/// Opens the data chunk inside the still-open RIFF chunk, then takes direct buffer access
		/// for write_file; the handle must not be used by other mmio calls until close_write_file.
		/// </summary>
		public void start_data_write()
		{
			create_chunk(mm_chunk_info_ptr, mmioStringToFOURCC("data",MMIO_FLAGS.READ), 0, 0, MMIO_FLAGS.READ);

			if ((mmr = mmioGetInfo(mmio_handle, mm_io_info_ptr, MMIO_FLAGS.READ)) != 0)
			{
				throw_mmio_exception("mmioGetInfo start_data_write");
			}
		}

		/// <summary>
		/// Copies count_to_write bytes into the mmio buffer in pieces no larger than the room left
		/// before pchEndWrite.
		/// </summary>
		public void write_file(byte[] data,int data_offset,int count_to_write)
		{
			int count_written = 0;
			int i;

			while (count_written < count_to_write)
			{
				MMIOINFO mm_io_info = (MMIOINFO)Marshal.PtrToStructure(mm_io_info_ptr,typeof(MMIOINFO));
				if ((i = (count_to_write - count_written)) > (((IntPtr)mm_io_info.pchEndWrite).ToInt64() - ((IntPtr)mm_io_info.pchNext).ToInt64()))
				{
					i = (int)(((IntPtr)mm_io_info.pchEndWrite).ToInt64() - ((IntPtr)mm_io_info.pchNext).ToInt64());
				}
				Marshal.Copy(data, data_offset + count_written, mm_io_info.pchNext, i);
				count_written += i;
				mm_io_info.pchNext = (IntPtr)(((IntPtr)mm_io_info.pchNext).ToInt64() + i);
				// A full buffer is flagged DIRTY and passed to mmioAdvance, which writes it out
				// and refills the pointers in the unmanaged MMIOINFO read at the top of the next
				// pass. Otherwise only the new pchNext is saved.
				if (((IntPtr)mm_io_info.pchNext).ToInt64() >= ((IntPtr)mm_io_info.pchEndWrite).ToInt64())
				{
					mm_io_info.dwFlags |= MMIO_FLAGS.DIRTY;
					Marshal.StructureToPtr(mm_io_info,mm_io_info_ptr,false);
					if ((mmr = mmioAdvance(mmio_handle, mm_io_info_ptr, MMIO_FLAGS.WRITE)) != 0)
					{
						throw_mmio_exception("mmioAdvance write_file");
					}
				}
				else
				{
					Marshal.StructureToPtr(mm_io_info,mm_io_info_ptr,false);
				}
			}
		}

		/// <summary>
		/// cSamples is stored in the fact chunk. The buffer is marked dirty and handed back with
		/// mmioSetInfo so pending bytes are written, then the data and RIFF chunks are ascended so
		/// their sizes are filled in.
		/// </summary>
		public void close_write_file(uint cSamples)
		{
			if (mmio_handle != IntPtr.Zero)
			{
				try
				{
					MMIOINFO mm_io_info = (MMIOINFO)Marshal.PtrToStructure(mm_io_info_ptr,typeof(MMIOINFO));
					mm_io_info.dwFlags |= MMIO_FLAGS.DIRTY;
					Marshal.StructureToPtr(mm_io_info,mm_io_info_ptr,false);
					if ((mmr = mmioSetInfo(mmio_handle, mm_io_info_ptr, MMIO_FLAGS.READ)) != 0)
					{
						throw_mmio_exception("mmioSetInfo close_write_file");
					}
	
					if ((mmr = mmioAscend(mmio_handle, mm_chunk_info_ptr, MMIO_FLAGS.READ)) != 0)
					{
						throw_mmio_exception("mmioAscend close_write_file");
					}
			
					if ((mmr = mmioAscend(mmio_handle, mm_RIFF_chunk_info_ptr, MMIO_FLAGS.READ)) != 0)
					{
						throw_mmio_exception("mmioAscend RIFF close_write_file");
					}
			
					// EXCLUSIVE has the value 0x10, the same bit as EMPTYBUF, for this flush. The
					// file is then reread from offset 0 to find the fact chunk again.
					mmioFlush(mmio_handle,MMIO_FLAGS.EXCLUSIVE);
					mmioSeek(mmio_handle,0,0/* SEEK_SET */);
		
					if ((mmr = mmioDescend(mmio_handle, mm_RIFF_chunk_info_ptr, IntPtr.Zero, MMIO_FLAGS.READ)) != 0)
					{
						throw_mmio_exception("mmioDescend RIFF close_write_file");
					}
		
					set_chunk_info(mm_chunk_info_ptr, mmioStringToFOURCC("fact",MMIO_FLAGS.READ), 0, 0, MMIO_FLAGS.READ);

					if ((mmr = mmioDescend(mmio_handle, mm_chunk_info_ptr, mm_RIFF_chunk_info_ptr, MMIO_FLAGS.EXCLUSIVE)) != 0)
					{
						throw_mmio_exception("mmioDescend fact close_write_file");
					}
			
					// Overwrites the -1 placeholder written by create_file; the result codes of
					// the two ascends after it are not checked.
					mmio_write(cSamples,Marshal.SizeOf(cSamples));

					mmioAscend(mmio_handle, mm_chunk_info_ptr, MMIO_FLAGS.READ);
					mmioAscend(mmio_handle, mm_RIFF_chunk_info_ptr, MMIO_FLAGS.READ);
				}
				finally
				{
					// The handle is closed even when a step above throws.
					mmioClose(mmio_handle,MMIO_FLAGS.READ);
					mmio_handle = IntPtr.Zero;
				}
			}
			INTEROP_UTIL.free_unmanaged_data(ref mm_io_info_ptr);
			INTEROP_UTIL.free_unmanaged_data(ref mm_chunk_info_ptr);
			INTEROP_UTIL.free_unmanaged_data(ref mm_RIFF_chunk_info_ptr);
		}
	}

	/// <summary>
	/// Format tags stored in WAVEFORMATEX: PCM, A-law and mu-law.
	/// </summary>
	public enum WAVE_FORMAT : ushort
	{
		UNKNOWN = 0,
		PCM = 1,		//PCM
		ALAW = 6,		//CCITT A-Law
		MULAW = 7		//CCITT u-Law
	}

	/// <summary>
	/// Classes of call-progress signal, each value with its number and, for most, the pattern that
	/// identifies it.
	/// </summary>
	public enum CALL_PROGRESS_ID
	{
		INCOMPLETE,   /* 0 */
		SILENCE,	  /* 1 Sequence of repeated energy levels below a threshold  */
		NOISE,		  /* 2 Observed energy doesn't match any expected pattern */
		TALKING,	  /* 3 Sequence of repeated energy levels above a threshold */
		RINGING,	  /* 4 Two burst (within certain time limit) followed by a pause	*/
		DIALTONE,     /* 5 */
		BUSY,         /* 6 Two burst (within certain time limit) followed by a pause	*/
		FAST_BUSY,	  /* 7 */
		SIT,          /* 8 Three bursts (of varying frequencies, indicating either Operator intercept or reorder tones) followed by a pause	*/
		CED,		  /* 9 Periodic answer tone. CED is an abbreviation for called station identification	*/
		CNG,		  /* 10  A burst followed by a pause followed by a series of short bursts. 
						  CNG is an abbreviation for calling tone, which is transmitted by a sending facsimile	*/
		ANSAM,		  /* 11 Periodic answer tone. This   *ANSAM* tone is answer signal from Modem used in the testing 
						  for DSVD ( V.61 ) conformance	*/
	}

	/// <summary>
	/// Mirrors winmm mmio flag values. RWMODE and SHAREMODE are masks, and several names share one
	/// value (0x10, 0x20, 0x40, 0x10000, 0x20000, 0x10000000) because each is read by a different
	/// function.
	/// </summary>
	[Flags]
	public enum MMIO_FLAGS : uint
	{
		RWMODE		= (0x00000003),
		SHAREMODE	= (0x00000070),

		CREATE		= (0x00001000),
		PARSE		= (0x00000100),
		DELETE		= (0x00000200),
		EXIST		= (0x00004000),
		ALLOCBUF	= (0x00010000),
		GETTEMP		= (0x00020000),
		DIRTY		= (0x10000000),

		//  read/write mode numbers (bit field 0-3)
		READ   = (0x00000000),
		WRITE	= (0x00000001),
		READWRITE = (0x00000002),

		//  share mode numbers (bit field 4-7)
		COMPAT	= (0x00000000),
		EXCLUSIVE	= (0x00000010),
		DENYWRITE	= (0x00000020),
		DENYREAD	= (0x00000030),
		DENYNONE	= (0x00000040),

		FHOPEN		= (0x00000010),
		EMPTYBUF	= (0x00000010),
		TOUPPER		= (0x00000010),

		//  extended open flags for use when calling mmioOpen() also
		//  used by mmioInstallIOProc()
		INSTALLPROC	= (0x00010000),
		GLOBALPROC	= (0x10000000),
		REMOVEPROC	= (0x00020000),
		UNICODEPROC	= (0x01000000),

		//  extended open flags for use when calling mmioOpen()
		FINDPROC	= (0x00040000),

		FINDCHUNK	= (0x00000010),
		FINDRIFF	= (0x00000020),
		FINDLIST	= (0x00000040),

		//  open flags for use when calling mmioCreateChunk()
		CREATERIFF	= (0x00000020),
		CREATELIST	= (0x00000040)
	}

}
