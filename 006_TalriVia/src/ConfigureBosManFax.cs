using System.Collections.Generic;
using System.Xml;

namespace TalriVia
{
	/// <summary>
	/// Scans the Brooktrout boards for fax channels (011 BOS_MAN_DEVICE_SETUP).
	/// </summary>
	internal class ConfigureBosManFax
	{
		DetectFaxHardware.UpdateNotification notify;
		List<DetectHardware> channels = new List<DetectHardware>();

		public ConfigureBosManFax(DetectFaxHardware.UpdateNotification notify)
		{
			this.notify = notify;
		}

		public XmlDocument Detect()
		{
			// A scan only: the Boston software is installed by the board setup program (001), not here.
			BOS_MAN_DEVICE_SETUP setup = new BOS_MAN_DEVICE_SETUP(false, string.Empty, string.Empty);
			XmlDocument log = DEVICE_SCAN.run(setup, "Brooktrout", notify);
			BOS_MAN_DEVICE_DETECT_RESULTS results = setup.detect_results as BOS_MAN_DEVICE_DETECT_RESULTS;
			if (results != null)
				foreach (BOS_MAN_CHANNEL_INFO ch in results.detected_channel_array)
					channels.Add(new DetectHardware(DetectHardware.HardwareTypes.Brooktrout,
						string.Format("BT_{0:D2}_{1:D3}", ch.module_number, ch.channel_number),
						"module_number", ch.module_number.ToString(), "channel_number", ch.channel_number.ToString()));
			return log;
		}

		public int ChannelCount { get { return channels.Count; } }

		public DetectHardware GetChannelInfo(int index) { return channels[index]; }
	}
}
