namespace TalriVia
{
	/// <summary>
	/// The route defaults HttpProxyDialog is given; the dialog keeps them and reads none.
	/// </summary>
	internal class HTTP_PROXY_ROUTE_DEFAULTS
	{
	}
}
