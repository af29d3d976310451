namespace TalriVia
{
	/// <summary>
	/// The fax service's queues. GET_Q_ENTRIES_INFO sends the member name as Q_ID.
	/// </summary>
	public enum Q_ID
	{
		Q_ID_RECEIVED,
		Q_ID_RECEIVING,
		Q_ID_SEND,
		Q_ID_SENDING,
		Q_ID_SENT
	}
}
