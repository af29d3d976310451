/*
 * SOAP extension that routes each web-service request and response through a MemoryStream, so
 * their raw text can be written to the FB_ASP_NET_DATA log when its log_level is 2 or more. The
 * attribute class attaches the extension to a web method.
 */
namespace TalriVia

{
using System;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.IO;
using System.Windows.Forms;

public class FB_SOAP_LOGGING_EXTENSION:SoapExtension
{
	Stream old_stream;
	Stream new_stream;
	FB_ASP_NET_DATA asp_net_data;
	
	/// <summary>
	/// The framework is handed a buffer in place of the real stream, so ProcessMessage must copy
	/// between the two at each stage or the message never reaches its destination.
	/// </summary>
	public override Stream ChainStream(Stream stream)
	{
		old_stream = stream;
		new_stream = new MemoryStream();
		return new_stream;
	}

	public override object GetInitializer(LogicalMethodInfo methodInfo, SoapExtensionAttribute attribute)
	{
		return null;
	}
 
	public override object GetInitializer(Type WebServiceType)
	{
		return null;
	}
 
	public override void Initialize(object initializer)
	{
		// Reads the shared settings object from the AppDomain; when it is missing, messages still
		// pass through without being logged.
		asp_net_data = (FB_ASP_NET_DATA)AppDomain.CurrentDomain.GetData("FB_ASP_NET_DATA");
	}

	private void Copy(Stream from, Stream to)
	{
		TextReader reader = new StreamReader(from);
		TextWriter writer = new StreamWriter(to);
		writer.WriteLine(reader.ReadToEnd());

		writer.Flush();
	}
	public override void ProcessMessage(SoapMessage message)
	{
		switch (message.Stage)
		{
			// The response has been written into new_stream. It is rewound before logging and
			// again before copying, because reading leaves Position at the end.
			case SoapMessageStage.AfterSerialize:
				new_stream.Position = 0;
				if (asp_net_data != null && (int)asp_net_data.log_level >= 2)
				{
					TextReader reader = new StreamReader(new_stream);
					asp_net_data.write_log("SOAP","Soap Response",reader.ReadToEnd());
				}
				new_stream.Position = 0;
				Copy(new_stream, old_stream);
				break;
			case SoapMessageStage.BeforeDeserialize:
				// The request is copied in from the network first, and rewinding after logging
				// leaves it readable for deserialization.
				Copy(old_stream, new_stream);
				new_stream.Position = 0;
				if (asp_net_data != null && (int)asp_net_data.log_level >= 2)
				{
					TextReader reader = new StreamReader(new_stream);
					asp_net_data.write_log("SOAP","Soap Request",reader.ReadToEnd());
				}
				new_stream.Position = 0;
				break;
		}
	}
}

[AttributeUsage(AttributeTargets.Method)]
public class FB_SOAP_LOGGING_EXTENSION_ATTRIBUTE:SoapExtensionAttribute 
{
    private int priority = 1;
    public override Type ExtensionType 
	{
        get 
		{
			return typeof(FB_SOAP_LOGGING_EXTENSION); 
		}
    }
    public override int Priority 
	{
        get 
		{ 
			return priority; 
		}
        set 
		{ 
			priority = value; 
		}
	}
}

}
