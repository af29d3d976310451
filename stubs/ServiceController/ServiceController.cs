// Stand-in for the Windows service control manager (System.ServiceProcess.ServiceController, which throws NotImplementedException on Mono): a fax service is a loader <name>.exe beside the calling program, run under mono-service, stopped with SIGTERM.
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Threading;
using System.Xml;

namespace TalriVia
{
	/// <summary>
	/// The service named N is the program N.exe in the calling program's folder (a copy of the
	/// loader reads N.xml beside it). Start runs it under mono-service with the lock file
	/// &lt;temp&gt;/N.service.lock, which holds its process id; the service is running while that
	/// process lives; Stop sends it SIGTERM, which mono-service turns into OnStop.
	/// </summary>
	public class ServiceController : IDisposable
	{
		[DllImport("libc", SetLastError = true)]
		static extern int kill(int pid, int sig);
		const int SIGTERM = 15;

		public string ServiceName { get; private set; }

		public ServiceController(string name)
		{
			ServiceName = name;
		}

		string exe_path { get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ServiceName + ".exe"); } }
		string lock_path { get { return Path.Combine(Path.GetTempPath(), ServiceName + ".service.lock"); } }

		void check_installed()
		{
			if (!File.Exists(exe_path))
				throw new InvalidOperationException("Service " + ServiceName + " was not found on computer '.'.");
		}

		/// <summary>
		/// The &lt;Loader&gt;&lt;ServiceName&gt; of the service's configuration, else its name.
		/// </summary>
		public string DisplayName
		{
			get
			{
				check_installed();
				try
				{
					XmlDocument cfg = new XmlDocument();
					cfg.Load(Path.ChangeExtension(exe_path, ".xml"));
					XmlNode n = cfg.SelectSingleNode("/Configuration/Loader/ServiceName");
					if (n != null && n.InnerText.Length > 0)
						return n.InnerText;
				}
				catch
				{
				}
				return ServiceName;
			}
		}

		int running_pid()
		{
			try
			{
				int pid = int.Parse(File.ReadAllText(lock_path).Trim());
				if (pid > 0 && Directory.Exists("/proc/" + pid))
					return pid;
			}
			catch
			{
			}
			return 0;
		}

		public ServiceControllerStatus Status
		{
			get
			{
				check_installed();
				return running_pid() != 0 ? ServiceControllerStatus.Running : ServiceControllerStatus.Stopped;
			}
		}

		public void Refresh()
		{
		}

		public void Start()
		{
			Start(new string[0]);
		}

		public void Start(string[] args)
		{
			check_installed();
			if (running_pid() != 0)
				throw new InvalidOperationException("An instance of the service " + ServiceName + " is already running.");
			// A lock file left by a process that is gone would stop mono-service from starting.
			File.Delete(lock_path);
			ProcessStartInfo psi = new ProcessStartInfo("mono-service",
				"-l:\"" + lock_path + "\" -d:\"" + Path.GetDirectoryName(exe_path) + "\" \"" + exe_path + "\"");
			psi.UseShellExecute = false;
			using (Process p = Process.Start(psi))
				p.WaitForExit();
		}

		public void Stop()
		{
			check_installed();
			int pid = running_pid();
			if (pid == 0)
				throw new InvalidOperationException("The service " + ServiceName + " is not running.");
			kill(pid, SIGTERM);
		}

		public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
		{
			DateTime end = DateTime.Now + timeout;
			while (Status != desiredStatus)
			{
				if (DateTime.Now >= end)
					throw new System.ServiceProcess.TimeoutException("Time out has expired and the operation has not been completed.");
				Thread.Sleep(250);
			}
		}

		public void Dispose()
		{
		}
	}
}
