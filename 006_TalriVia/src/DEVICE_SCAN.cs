using System;
using System.Threading;
using System.Xml;

namespace TalriVia
{
	/// <summary>
	/// Runs a device-setup detection (011) to its end, passing its progress to the scan dialog, and
	/// returns its log and results as xml; a detection that fails (no driver, no board) has found
	/// nothing, and its error stays in the log.
	/// </summary>
	internal static class DEVICE_SCAN
	{
		public static XmlDocument run(DEVICE_SETUP setup, string title, DetectFaxHardware.UpdateNotification notify)
		{
			XmlDocument log = new XmlDocument();
			XmlNode root = log.AppendChild(log.CreateElement("Scan"));
			XmlDoc.AddAttribute(root, "Type", title);
			ManualResetEvent done = new ManualResetEvent(false);

			setup.detect(delegate() { done.Set(); },
				delegate(DEVICE_SETUP_OUTPUT_MODE mode, string prompt, string str)
				{
					lock (log)
						XmlDoc.AddElement(root, "Output", prompt + str);
					if (notify != null && mode == DEVICE_SETUP_OUTPUT_MODE.NORMAL)
						notify(null, str);
				},
				DEVICE_SETUP_OUTPUT_MODE.NORMAL | DEVICE_SETUP_OUTPUT_MODE.VERBOSE);
			while (!setup.done)
				done.WaitOne(250);

			lock (log)
			{
				if (setup.fb_error != null && setup.fb_error.error_number != 0)
					XmlDoc.AddElement(root, "Error", setup.fb_error.error_message);
				if (setup.detect_results != null)
					XmlDoc.AddElement(root, "Results", setup.detect_results.ToString());
			}
			return log;
		}
	}
}
