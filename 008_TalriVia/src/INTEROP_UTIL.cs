/*
 * Keeps each caller's IntPtr variable either zero or pointing at a live HGlobal block. Allocation
 * frees any old block before allocating a new one, and frees reset the variable to zero. The
 * structure helpers add marshaling on top of this. copy_byte_array_to_structure uses a temporary
 * block of its own and frees it before returning.
 */
using System;
using System.Runtime.InteropServices;

namespace TalriVia
{
	/// <summary>
	/// Unmanaged memory from AllocHGlobal. Every free resets the pointer to IntPtr.Zero, so a
	/// second free of the same variable does nothing, and every alloc frees the old block first.
	/// </summary>
	public class INTEROP_UTIL
	{
		public static void free_unmanaged_data(ref IntPtr unmanaged_data)
		{
			if (unmanaged_data != IntPtr.Zero)
			{
				try
				{
					Marshal.FreeHGlobal(unmanaged_data);
				}
				catch { }
				finally
				{
					unmanaged_data = IntPtr.Zero;
				}
			}
		}

		public static void alloc_unmanaged_data(ref IntPtr unmanaged_data, int size_to_alloc)
		{
			free_unmanaged_data(ref unmanaged_data);
			unmanaged_data = Marshal.AllocHGlobal(size_to_alloc);
		}

		public static void alloc_unmanaged_data_and_copy_structure(ref IntPtr unmanaged_data, object structure)
		{
			// The size comes from the runtime type, so an object passed in gets the size of its
			// own layout.
			alloc_unmanaged_data(ref unmanaged_data, Marshal.SizeOf(structure.GetType()));
			try
			{
				// fDeleteOld is false because the block was just allocated and holds no earlier
				// structure whose fields own memory.
				Marshal.StructureToPtr(structure, unmanaged_data, false);
			}
			catch (Exception e)
			{
				free_unmanaged_data(ref unmanaged_data);
				throw e;
			}
		}

		public static void free_unmanaged_data_structure(ref IntPtr unmanaged_data, Type structure_type)
		{
			if (unmanaged_data != IntPtr.Zero)
				Marshal.DestroyStructure(unmanaged_data, structure_type);
			free_unmanaged_data(ref unmanaged_data);
		}

		public static object copy_byte_array_to_structure(byte[] byte_array, int offset, Type structure_type)
		{
			IntPtr unmanaged_data = IntPtr.Zero;
			int size = Marshal.SizeOf(structure_type);

			alloc_unmanaged_data(ref unmanaged_data, size);
			try
			{
				// Copies exactly SizeOf bytes starting at offset, so byte_array must hold offset +
				// size bytes; a 20-byte structure read at offset 4 needs 24.
				Marshal.Copy(byte_array, offset, unmanaged_data, size);
				return Marshal.PtrToStructure(unmanaged_data, structure_type);
			}
			finally
			{
				free_unmanaged_data(ref unmanaged_data);
			}
		}
	}
}
