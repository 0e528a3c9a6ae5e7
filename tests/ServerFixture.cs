using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;

/// <summary>The game server stand-in, started in-process on a free port.</summary>
public sealed class ServerFixture : IDisposable
{
	public readonly GameServer.Server Server;
	readonly string data = Path.Combine(Path.GetTempPath(), "game-server-data-" + Guid.NewGuid().ToString("N"));

	/// <summary>The tests play as players past the tutorial, unless a test takes one through it.</summary>
	public ServerFixture()
	{
		string shipped = Path.Combine(AppContext.BaseDirectory, "data");
		foreach (string file in Directory.GetFiles(shipped, "*", SearchOption.AllDirectories)) {
			string copy = Path.Combine(data, Path.GetRelativePath(shipped, file));
			Directory.CreateDirectory(Path.GetDirectoryName(copy));
			File.Copy(file, copy);
		}
		string newPlayer = Path.Combine(data, "new_player.json");
		JsonNode player = JsonNode.Parse(File.ReadAllText(newPlayer));
		player["Tutorial"] = TutorialController.COMPLETED_TUTORIAL_ID;
		File.WriteAllText(newPlayer, player.ToJsonString());
		Server = new GameServer.Server("http://127.0.0.1:" + FreePort() + "/", data);
		Server.Start();
	}

	public static int FreePort()
	{
		TcpListener l = new TcpListener(IPAddress.Loopback, 0);
		l.Start();
		int port = ((IPEndPoint)l.LocalEndpoint).Port;
		l.Stop();
		return port;
	}

	public void Dispose()
	{
		Server.Dispose();
		Directory.Delete(data, true);
	}
}
