// Stand-in for the surveillance system's management server: the console program that runs it.
using System;
using System.Configuration;
using System.IO;

namespace ManagementServer
{
	static class Program
	{
		static void Main(string[] args)
		{
			string address = ConfigurationManager.AppSettings["Address"] ?? "http://localhost:8080/";
			string siteFile = Path.GetFullPath(args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "site.xml"));
			var server = new ManagementServer(address, siteFile);
			server.Start();
			Console.WriteLine("Management server stand-in on " + address + " with site file " + siteFile + ". Press Enter to stop.");
			if (Console.ReadLine() == null)
			{
				System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
			}
			server.Stop();
		}
	}
}
