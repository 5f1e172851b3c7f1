// Stand-in for the app's web API server (the real backend can't be had): start-up.
// dotnet run --project stubs/ApiServer -- --port 8765   serves on 127.0.0.1 until killed.
using System;
using System.Threading;

namespace ApiServerStandIn
{
	static class Program
	{
		static void Main(string[] args)
		{
			int port = 8765;
			for (int i = 0; i + 1 < args.Length; i++)
				if (args[i] == "--port") port = int.Parse(args[i + 1]);
			using var server = ApiServer.Start(port);
			Console.WriteLine("API stand-in serving on " + server.BaseUrl + "/v1/");
			Thread.Sleep(Timeout.Infinite);
		}
	}
}
