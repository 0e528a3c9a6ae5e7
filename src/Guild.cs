/*
 * Defines guild and member records. Guild holds display data with defaults set in its constructor,
 * plus rank codes and shared requirement values. GuildMember fills its ids and rank from a JSON
 * node, each only when its key is present.
 */
using UnityEngine;
using SimpleJSON;

public class Guild
{
    #region GUILD_MEMBER_RANKS
    public const int GUILD_MEMBER_RANK_LEADER = 1;
    public const int GUILD_MEMBER_RANK_OFFICER = 2;
    public const int GUILD_MEMBER_RANK_MEMBER = 10;
    #endregion

    public int      id;
    public string   name;
    public string   description;
    public string leader_name;
    public int      min_player_level;
    public int      member_count;

    public Guild()
    {
        id = 0;
        name = string.Empty;
        description = string.Empty;
        leader_name = string.Empty;
        // A new guild defaults to a minimum player level of 1, not 0.
        min_player_level = 1;
        member_count = 0;
    }

    #region GUILD_REQUIREMENTS

    /// <summary>
    /// These are static but neither readonly nor const, so they can be changed at runtime, and
    /// every use sees the change.
    /// </summary>
    public static int GUILD_CREATE_MIN_LEVEL = 10;
    public static int GUILD_JOIN_MIN_LEVEL = 5;
    public static int GUILD_MAX_MEMBER_SIZE = 20;
    public static int GUILD_CREATE_COST = 50000;
    public static int GUILD_DEMOTE_LEADER_INACTIVE_DAYS = 30;
    public static int GUILD_KICK_MEMBER_INACTIVE_DAYS = 60;
    #endregion
}

public class GuildMember
{
    public int id;
    public long user_id;
    public int guild_id;
    public int rank;

    public GuildMember()
    {
        id = 0;
        user_id = 0;
        guild_id = 0;
        rank = 0;
    }

    public void init(SimpleJSON.JSONNode json)
    {
        if (json["Id"] != null)
        {
            id = json["Id"].AsInt;
        }
        if (json["UserId"] != null)
        {
            // The user id is read as a long, unlike the other ids, which are ints.
            user_id = json["UserId"].AsLong;
        }
        if (json["GuildId"] != null)
        {
            guild_id = json["GuildId"].AsInt;
        }
        if (json["Rank"] != null)
        {
            rank = json["Rank"].AsInt;
        }
    }
}
