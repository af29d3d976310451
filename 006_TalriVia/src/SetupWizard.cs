using System.Windows.Forms;

namespace TalriVia
{
	/// <summary>
	/// The first-run wizard the pages report to while it runs them automatically
	/// (Program.auto_wizard_form, null when the setup dialog runs on its own).
	/// </summary>
	internal abstract class SetupWizard : Form
	{
		public enum AUTOWIZ_ACTION { Next, Stop, Done }

		public abstract void autowiz_action(AUTOWIZ_ACTION action);
		public abstract void cancel_autowiz();
		public abstract void restore_full_wizard();
	}
}
