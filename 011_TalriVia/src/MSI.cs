/*
 * Windows Installer flag and value enums, plus P/Invoke declarations that install a product, set
 * the installer's internal UI level and enable logging through msi.dll.
 */
using System;
using System.Runtime.InteropServices;

namespace TalriVia
{

[Flags]
public enum MsiInstallLogMode : uint
{
None=0,
FatalExit=(1 << 0),
Error = (1 << 1),
Warning = (1 << 2),
User = (1 << 3),
Info=(1 << 4),
ResolveSource = (1 << 6),
OutOfDiskSpace = (1 << 7),
ActionStart = (1 << 8),
ActionData = (1 << 9),
CommonData=(1 << 11),
/// <summary>
/// Progress shares bit 10 with PropertyDump, Initialize shares bit 12 with Verbose, and Terminate
/// shares bit 13 with ExtraDebug, so these pairs cannot be told apart once combined.
/// </summary>
PropertyDump=(1 << 10),
Verbose = (1 << 12),
ExtraDebug = (1 << 13),

// Non-Standard values
Progress=(1 << 10),
Initialize=(1 << 12),
Terminate=(1 << 13),
ShowDialog=(1 << 14),

    ExternalUI = 20239
}

/// <summary>
/// Message kinds sit in the top byte, for example Progress is 0x0a shifted left by 24.
/// </summary>
public enum MsiInstallMessage : long
{
FatalExit=0x00000000,
Error=0x01000000,
Warning=0x02000000,
User=0x03000000,
Info=0x04000000,
FilesInUse=0x05000000,
ResolveSource=0x06000000,
OutOfDiskSpace=0x07000000,
ActionStart=0x08000000,
ActionData=0x09000000,
Progress=0x0a000000,
CommonData=0x0b000000,
Initialize=0x0c000000,
Terminate=0x0d000000,
ShowDialog=0x0e000000
}

public enum MsiInstallUILevel : uint
{
NoChange=0,
Default=1,
None=2,
Basic=3,
Reduced=4,
Full=5,
EndDialog=0x80,
ProgressOnly=0x40,
HideCancel=0x20,
SourceResOnly=0x100
}

/// <summary>
/// Flags that can be combined, e.g. 0x03 to append and flush each line.
/// </summary>
public enum MsiLogAttribute
{
Append=0x01,
FlushEachLine=0x02
}

public class MSI
{
private const string MSI_LIB="msi";

[DllImport(MSI_LIB, CharSet=CharSet.Auto)]
public static extern MsiError MsiInstallProduct(string product, string commandLine);

[DllImport(MSI_LIB, CharSet=CharSet.Auto)]
public static extern MsiInstallUILevel MsiSetInternalUI(MsiInstallUILevel level, ref IntPtr parentWindow);

[DllImport(MSI_LIB, CharSet=CharSet.Auto)]
public static extern MsiError MsiEnableLog(MsiInstallLogMode logMode, string logFile, MsiLogAttribute logAttributes);
}
}
