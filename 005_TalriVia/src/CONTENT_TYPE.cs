namespace TalriVia
{
	/// <summary>
	/// Type of a content part, sent as its number in CONTENT_TYPE (1 is text, as 008's ExceptionDialog sends it).
	/// </summary>
	public enum CONTENT_TYPE
	{
		UNKNOWN = 0,
		ASCII = 1,
		PCX = 2,
		DCX = 3,
		TIF = 4
	}
}
