/*
 * Returns a product's certificate as text, looking up the file name in upper case.
 */
using System;
using System.Runtime.CompilerServices;

namespace TalriVia
{
	public class CertificateTools { 
		public static string GetCertificate(string ProductId, string FileName)
		{
			MODULE_CERTIFICATE_INFO mci = new MODULE_CERTIFICATE_INFO(ProductId);
			return mci.get_certificate_as_string(FileName.ToUpper());
		}
	}
}
