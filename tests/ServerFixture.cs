using System;
using System.Net;
using System.Net.Sockets;

/// <summary>The game server stand-in, started in-process on a free port.</summary>
public sealed class ServerFixture : IDisposable
{
	public readonly GameServer.Server Server;

	public ServerFixture()
	{
		Server = new GameServer.Server("http://127.0.0.1:" + FreePort() + "/");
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
	}
}
