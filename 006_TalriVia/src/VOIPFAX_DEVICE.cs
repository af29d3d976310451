namespace TalriVia
{
	/// <summary>
	/// A VoIP fax gateway found on the network.
	/// </summary>
	internal class VOIPFAX_DEVICE
	{
		public string IPAddress;
		public string Description;

		public override string ToString()
		{
			return string.IsNullOrEmpty(Description) ? IPAddress : IPAddress + " (" + Description + ")";
		}
	}
}
