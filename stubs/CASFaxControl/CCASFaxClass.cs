// Stand-in for the CASFax ActiveX control's COM class CASFaxControl.CCASFaxClass: a thin shim over the fax engine SDK stand-in CASFax.dll (stubs/casfax).
using System.Runtime.InteropServices;

namespace CASFaxControl
{
	public class CCASFaxClass
	{
		[DllImport("CASFax", CharSet = CharSet.Ansi)]
		extern static uint sdkOpen(uint mode, string dbg_file, uint dbg_size);

		[DllImport("CASFax")]
		extern static void sdkClose(uint cas_instance);

		[DllImport("CASFax")]
		[return: MarshalAs(UnmanagedType.BStr)]
		extern static string sdkProcessXML(uint cas_instance, [MarshalAs(UnmanagedType.BStr)] string xml_cmd);

		public int Open(int mode, string dbg_file, int dbg_size)
		{
			return (int)sdkOpen((uint)mode, dbg_file, (uint)dbg_size);
		}

		public string ProcessXML(int cas_instance, string xml_cmd)
		{
			return sdkProcessXML((uint)cas_instance, xml_cmd);
		}

		public void Close(int cas_instance)
		{
			sdkClose((uint)cas_instance);
		}
	}
}
