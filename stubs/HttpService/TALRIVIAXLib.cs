// Compile-only stand-in for Interop.TALRIVIAXLib.dll, the COM interop assembly of the TalriViaX.dll type library (Windows COM server, not available here).
// HttpService only creates soapClass when <utils>/casdrive.dll exists; here creating it fails as a missing COM server does.
using System;
using System.Runtime.InteropServices;

namespace TALRIVIAXLib
{
	public interface soap
	{
	}

	public class soapClass : soap
	{
		public soapClass()
		{
			throw new COMException("TalriViaX COM server is not available");
		}
	}
}
