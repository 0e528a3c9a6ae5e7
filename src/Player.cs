using System;
using System.Collections.Generic;
using SimpleJSON;

/// <summary>
/// The signed-in player's state, as the server sends it at login.
/// </summary>
public class Player
{
	public int memberLevel;
}
