namespace TalriVia
{
	/// <summary>
    /// C# counterpart of psFaxHardwareType enumeration
	/// </summary>
	public enum FaxHardwareTypes
	{
		/// <summary>
		/// Values are fixed to match psFaxHardwareType, so never renumber or reorder members.
		/// </summary>
		NoHardware						= 0,
		IP_FAX							= 1,
		Mainpine						= 2,
		Eicon							= 3,
		Brooktrout						= 4,
		Serial							= 5,
		DotFaxPlugin					= 6,
		DotFaxNetServer					= 7
	}
}
