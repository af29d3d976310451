using System;
using System.IO;
using System.IO.Compression;
using System.Xml;

namespace TalriVia
{
	/// <summary>
	/// A zip archive of xml documents. The archive is read when the first entry is asked for; a
	/// file that is not a zip archive, or lacks the entry, fails with an InvalidOperationException
	/// as the inner exception.
	/// </summary>
	internal class FHS_ZIP : IDisposable
	{
		FileStream file;
		ZipArchive zip;
		bool create;

		public FHS_ZIP(string filename, FileMode mode, FileAccess access)
		{
			file = new FileStream(filename, mode, access);
			create = (mode == FileMode.Create || mode == FileMode.CreateNew);
			if (create)
				zip = new ZipArchive(file, ZipArchiveMode.Create);
		}

		public void copy_to_zip(string entry_name, XmlDocument xml_doc, bool compress)
		{
			ZipArchiveEntry entry = zip.CreateEntry(entry_name, compress ? CompressionLevel.Optimal : CompressionLevel.NoCompression);
			using (Stream stream = entry.Open())
				xml_doc.Save(stream);
		}

		public Stream copy_from_zip(string entry_name)
		{
			ZipArchiveEntry entry;
			try
			{
				if (zip == null)
					zip = new ZipArchive(file, ZipArchiveMode.Read);
				entry = zip.GetEntry(entry_name);
			}
			catch (InvalidDataException e)
			{
				throw new ApplicationException(e.Message, new InvalidOperationException(e.Message, e));
			}
			if (entry == null)
				throw new ApplicationException("'" + entry_name + "' is not in the archive", new InvalidOperationException(entry_name));
			return entry.Open();
		}

		public void Dispose()
		{
			if (zip != null)
			{
				zip.Dispose();
				zip = null;
			}
			if (file != null)
			{
				file.Dispose();
				file = null;
			}
		}
	}
}
