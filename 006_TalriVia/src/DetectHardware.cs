using System.Xml;

namespace TalriVia
{
	/// <summary>
	/// One fax channel found by a hardware scan: the port name it gets and the settings the port
	/// is configured with (DeviceInfo children: ser_device_name, tapi_modem_name, init_string,
	/// close_string, flow_control, module_number, channel_number).
	/// </summary>
	public class DetectHardware
	{
		public enum HardwareTypes { Serial, Brooktrout }

		public HardwareTypes HardwareType;
		public string DeviceName;
		public XmlNode DeviceInfo;

		public DetectHardware(HardwareTypes type, string device_name, params string[] info_names_and_values)
		{
			HardwareType = type;
			DeviceName = device_name;
			XmlDocument doc = new XmlDocument();
			DeviceInfo = doc.AppendChild(doc.CreateElement("DeviceInfo"));
			for (int i = 0; i + 1 < info_names_and_values.Length; i += 2)
				XmlDoc.AddElement(DeviceInfo, info_names_and_values[i], info_names_and_values[i + 1]);
		}
	}
}
