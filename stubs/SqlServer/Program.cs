// Stand-in for SQL Server, which these machines lack: a small TDS server for Mono's SqlClient that
// listens on loopback only, as the instance SQLEXPRESS, with an SQL Browser on UDP 1434. Each
// database is one SQLite file (Mono.Data.Sqlite): master.mdf in the data folder holds the catalog,
// a user database lives at the .mdf path that creates or attaches it. It accepts any sign-in, SQL
// or Windows (SPNEGO around NTLM: it answers the challenge and accepts). On start it registers the
// instance in the registry as an installed SQL Server is seen. A login that asks for a user
// instance is sent on to a named pipe (a Unix socket at a short temporary path) that serves the same
// sessions.
// Usage: mono SqlServer.exe <data folder> <port> [edition]
using System;
using System.IO;
using System.IO.Pipes;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Microsoft.Win32;

namespace SqlServerStandIn
{
	static class Program
	{
		public const string Instance = "SQLEXPRESS";
		public const string Version = "9.00.5000.00";
		public static string DataFolder;
		public static string Edition = "Express Edition";
		public static string UserInstancePipe;
		static int smPort;

		static void Main(string[] args)
		{
			DataFolder = Path.GetFullPath(args[0]);
			smPort = int.Parse(args[1]);
			if (args.Length > 2)
				Edition = args[2];
			Directory.CreateDirectory(DataFolder);
			Engine.CreateMaster();
			Register();
			foreach (IPAddress address in new[] { IPAddress.Loopback, IPAddress.IPv6Loopback })
			{
				TcpListener listener = new TcpListener(address, smPort);
				listener.Start();
				StartThread(delegate { Accept(listener); });
				UdpClient browser = new UdpClient(new IPEndPoint(address, 1434));
				StartThread(delegate { Browse(browser); });
			}
			UserInstancePipe = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "tsql", "query");
			Directory.CreateDirectory(Path.GetDirectoryName(UserInstancePipe));
			StartThread(AcceptOnPipe);
			Console.WriteLine("SQL Server stand-in: instance {0} on port {1}, data in {2}", Instance, smPort, DataFolder);
			Thread.Sleep(Timeout.Infinite);
		}

		static void StartThread(ThreadStart start)
		{
			Thread thread = new Thread(start);
			thread.IsBackground = true;
			thread.Start();
		}

		static void Accept(TcpListener listener)
		{
			while (true)
			{
				TcpClient client = listener.AcceptTcpClient();
				StartThread(delegate { new Session(client.GetStream()).Run(); });
			}
		}

		static void AcceptOnPipe()
		{
			while (true)
			{
				NamedPipeServerStream pipe = new NamedPipeServerStream(UserInstancePipe, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances);
				pipe.WaitForConnection();
				StartThread(delegate { new Session(pipe).Run(); });
			}
		}

		/// <summary>
		/// The SQL Browser: 0x04 + instance name asks for one instance, 0x02 or 0x03 for all.
		/// </summary>
		static void Browse(UdpClient udp)
		{
			while (true)
			{
				IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
				byte[] request = udp.Receive(ref from);
				string asked = Encoding.ASCII.GetString(request, 1, request.Length - 1).TrimEnd('\0');
				if (request[0] == 4 && !asked.Equals(Instance, StringComparison.OrdinalIgnoreCase))
					continue;
				byte[] text = Encoding.ASCII.GetBytes(String.Format("ServerName;{0};InstanceName;{1};IsClustered;No;Version;{2};tcp;{3};;", Environment.MachineName, Instance, Version, smPort));
				byte[] response = new byte[text.Length + 3];
				response[0] = 5;
				BitConverter.GetBytes((ushort)text.Length).CopyTo(response, 1);
				text.CopyTo(response, 3);
				udp.Send(response, response.Length, from);
			}
		}

		/// <summary>
		/// Records the instance, its edition and version where an installed SQL Server is seen.
		/// </summary>
		static void Register()
		{
			try
			{
				using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Microsoft SQL Server"))
					key.SetValue("InstalledInstances", new[] { Instance }, RegistryValueKind.MultiString);
				using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Microsoft SQL Server\" + Instance + @"\Setup"))
				{
					key.SetValue("Edition", Edition);
					key.SetValue("Version", Version);
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine("Could not register the instance: " + ex.Message);
			}
		}
	}
}
