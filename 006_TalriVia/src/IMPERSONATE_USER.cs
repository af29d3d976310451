/*
 * Logs on a Windows account with LogonUser and impersonates it on the current thread from
 * construction until Dispose. The constructor splits an optional domain prefix from the user name.
 * A failed logon does not throw: it fills error_str and leaves no token, so Dispose then does
 * nothing.
 */
namespace TalriVia {
using System;
using System.Runtime.InteropServices;
using System.Security.Principal;



internal class IMPERSONATE_USER: IDisposable
{
  [DllImport("advapi32.dll", SetLastError=true)]
  private static extern bool LogonUser(string lpszUsername, string lpszDomain, string lpszPassword, int dwLogonType, int dwLogonProvider, out IntPtr phToken);

  private const int LOGON32_PROVIDER_DEFAULT = 0;
  private const int LOGON32_LOGON_INTERACTIVE = 2;
  private const int LOGON32_LOGON_SERVICE     = 5;
  private             WindowsImpersonationContext impersonatedUser;
  private             IntPtr                      user_token      = IntPtr.Zero;

  public string error_str;  // set if progrm was unable to log in


  public IMPERSONATE_USER(string user, string password)
  {
    string domain;
    // "SRV\bob" gives domain "SRV" and user "bob"; a name with no backslash is passed with domain
    // ".".
    int    pos = user.IndexOf('\\');

    if (pos < 0)
    {
      domain = ".";
    }
    else
    {
      domain = user.Substring(0, pos);
      user   = user.Substring(pos+1);
    }

    // Call LogonUser to obtain a handle to an access token.
    if (!LogonUser(user, domain, password, LOGON32_LOGON_INTERACTIVE, LOGON32_PROVIDER_DEFAULT, out user_token))
    {
      // Keeps only the text after the first colon of the exception's string form, dropping the
      // type-name prefix so the message reads as plain text.
      error_str = new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error()).ToString();
      pos = error_str.IndexOf(':');
      if (pos > 0)
      {
        error_str = error_str.Substring(pos + 1);
      }
      user_token = IntPtr.Zero;
      return;
    }

    // Use the token handle returned by LogonUser.
    impersonatedUser = new WindowsIdentity(user_token).Impersonate();
  }




  public void Dispose()
  {
    // A zero token means logon failed or Dispose already ran, so repeated calls do nothing and
    // Undo is only reached after a successful Impersonate.
    if (user_token != IntPtr.Zero)
    {
      impersonatedUser.Undo();
      KERNEL32_IMPORTS.CloseHandle(user_token);
      user_token = IntPtr.Zero;
    }
  }
}
}
