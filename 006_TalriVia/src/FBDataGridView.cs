using System.Windows.Forms;

namespace TalriVia
{
	/// <summary>
	/// The grid of the SIP remotes list.
	/// </summary>
	public class FBDataGridView : DataGridView
	{
	}
}
