/*
 * Feeds BgServer.HasError an error reply, a non-JSON reply and a status reply. An error is either
 * shown in the message box, returning null, or handed back without showing anything when the
 * second argument is false.
 */
using UnityEngine;
using Xunit;

/// <summary>How the game reads the server's error replies.</summary>
public class ServerErrorTests
{
	[Fact]
	public void ServerErrorsAreShownOrHandedBackAsAsked()
	{
		Play.Start();
		string error = "{\"error\":\"1\",\"msg\":\"Not enough credits\"}";
		Assert.Equal("Not enough credits", BgServer.HasError(error, false)["msg"].Value);
		Assert.False(MessageControllerNew.isActive);
		Assert.Null(BgServer.HasError(error));
		Assert.Equal("An error has been encountered.\nPlease try again later or visit the forum for help.\nError: Not enough credits", MessageControllerNew.thisInstance.label.text);
		Assert.Null(BgServer.HasError("<html>", false));
		// A reply with no error key is passed back parsed, so its fields can be read.
		Assert.Equal(7, BgServer.HasError("{\"Status\":\"1\",\"Price\":7}")["Price"].AsInt);
	}
}
