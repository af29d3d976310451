/*
 * Drives an ActionDialog that starts or stops each service of the given array in turn, through
 * SetupFaxHardware's start_service or stop_service.
 */
namespace TalriVia
{
	using System.CodeDom.Compiler;
	using System.ComponentModel;
	using System.Windows.Forms;

	[DesignerCategory("Code")]
	class SVC_LDR_GUI : ActionDialog_Interface
	{
		ACTIVE_SERVICE[] svc_list;
		System.Collections.IEnumerator svc_enum;
		ACTIVE_SERVICE act_svc;
		bool start;
		bool do_move_next = true;

		SVC_LDR_GUI(ACTIVE_SERVICE[] svc_list, bool start)
		{
			this.svc_list = svc_list;
			this.start = start;
			svc_enum = svc_list.GetEnumerator();
		}

		public static void do_start_stop(ACTIVE_SERVICE[] svc_list, bool start)
		{
			using (ActionDialog ad = new ActionDialog(new SVC_LDR_GUI(svc_list, start)))
			{
				ad.ShowDialog();
			}
		}

		/* ActionDialog_Interface: */
		string ActionDialog_Interface.GetNextActionMessage(ref bool abort)
		{
			// Each service takes two calls: the first advances and only returns the message, the
			// second acts and returns the same message; an exhausted or empty list returns null.
			if (do_move_next)
			{
				do_move_next = false;
				if (!svc_enum.MoveNext())
					return null;
				act_svc = (ACTIVE_SERVICE)svc_enum.Current;
			}
			else
			{
				do_move_next = true;
				if (start)
					SetupFaxHardware.start_service(act_svc);
				else
					SetupFaxHardware.stop_service(act_svc);
			}

			return ((start) ? "Starting " : "Stopping ") + act_svc.service_name;
		}
	}
}
