using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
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

	/// <summary>Posts a form to the server, as the game does, and gives its reply.</summary>
	public JsonNode Post(string path, Dictionary<string, string> form)
	{
		using HttpClient client = new HttpClient();
		HttpResponseMessage response = client.PostAsync(Server.Url + path, new FormUrlEncodedContent(form)).Result;
		return JsonNode.Parse(response.Content.ReadAsStringAsync().Result);
	}

	/// <summary>Logs in as the device's player (which ends the game's session), as the login step does.</summary>
	public JsonNode Login(string deviceId)
	{
		return Post("player/login", new Dictionary<string, string> { ["platform"] = Constants.PLATFORM_DEVICE, ["deviceId"] = deviceId });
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
