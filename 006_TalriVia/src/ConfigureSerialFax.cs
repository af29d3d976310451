/*
 * Runs the serial device scan through DEVICE_SCAN and keeps each detected class 1 modem as a
 * DetectHardware channel. After Detect returns, the channels are read by count and index.
 */
using System.Collections.Generic;
using System.Xml;

namespace TalriVia
{
	/// <summary>
	/// Scans the serial ports for class 1 fax modems (011 SER_DEVICE_SETUP).
	/// </summary>
	internal class ConfigureSerialFax
	{
		DetectFaxHardware.UpdateNotification notify;
		List<DetectHardware> channels = new List<DetectHardware>();

		public ConfigureSerialFax(DetectFaxHardware.UpdateNotification notify)
		{
			this.notify = notify;
		}

		public XmlDocument Detect()
		{
			SER_DEVICE_SETUP setup = new SER_DEVICE_SETUP();
			XmlDocument log = DEVICE_SCAN.run(setup, "Serial", notify);
			SER_DEVICE_DETECT_RESULTS results = setup.detect_results as SER_DEVICE_DETECT_RESULTS;
			// Modems without class 1 are dropped. Each kept modem is named by its device name and
			// carries its device name, modem name, init and close strings, and flow control as
			// name-value pairs.
			if (results != null)
				foreach (SER_MODEM modem in results.detected_modem_array)
					if (modem.class1)
						channels.Add(new DetectHardware(DetectHardware.HardwareTypes.Serial, modem.ser_device_name,
							"ser_device_name", modem.ser_device_name, "tapi_modem_name", modem.tapi_modem_name,
							"init_string", modem.init_string, "close_string", modem.close_string, "flow_control", modem.flow_control));
			return log;
		}

		public int ChannelCount { get { return channels.Count; } }

		public DetectHardware GetChannelInfo(int index) { return channels[index]; }
	}
}
