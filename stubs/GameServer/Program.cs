// The game server stand-in's start: serves the game on the GAME_SERVER_URL setting
// (default http://127.0.0.1:5080/) until it is stopped.
using System;
using System.Threading;

namespace GameServer
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			string url = Environment.GetEnvironmentVariable("GAME_SERVER_URL");
			if (string.IsNullOrEmpty(url)) url = Server.DefaultUrl;
			using Server server = new Server(url);
			server.Start();
			Console.WriteLine("Game server stand-in listening on " + server.Url + " (Ctrl+C stops it)");
			ManualResetEvent stop = new ManualResetEvent(false);
			Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
			stop.WaitOne();
		}
	}
}
