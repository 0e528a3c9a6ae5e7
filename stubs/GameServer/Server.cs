// The game server stand-in: an HttpListener on this machine that keeps players in memory and
// reads its game data (configs, a new player's state) from the JSON files in data/. Each
// endpoint the game calls answers from the posted form and the stored state; a request it
// can't honour gets the error shape the client checks: {"error":"1","msg":"..."}. It also
// answers the announcement service's requests, from data/announcements.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace GameServer
{
	public partial class Server : IDisposable
	{
		public const string DefaultUrl = "http://127.0.0.1:5080/";

		delegate JsonNode Handler(Dictionary<string, string> form, JsonObject player);

		readonly HttpListener listener = new HttpListener();
		readonly Dictionary<string, Handler> routes = new Dictionary<string, Handler>();
		readonly string dataDir;
		readonly object gate = new object();

		/// <summary>Players by their device id, and the signed-in ones by session token.</summary>
		readonly Dictionary<string, JsonObject> playersByDevice = new Dictionary<string, JsonObject>();
		readonly Dictionary<string, JsonObject> playersByToken = new Dictionary<string, JsonObject>();
		long nextPlayerId = 1;

		public string Url { get; private set; }

		public Server(string url) : this(url, Path.Combine(AppContext.BaseDirectory, "data")) { }

		public Server(string url, string dataDir)
		{
			Url = url.EndsWith("/") ? url : url + "/";
			this.dataDir = dataDir;
			listener.Prefixes.Add(Url);
			routes["player/login"] = Login;
			routes["config/all"] = Configs;
			routes["player/tutorial"] = Tutorial;
			routes["player/research/get_base_info"] = ResearchInfo;
			routes["player/research/upgrade_base"] = UpgradeResearch;
			routes["player/inventory/sell_list_str"] = SellItems;
			routes["shop/buy_package"] = BuyPackage;
			routes["player/powerup"] = Powerup;
			routes["player/ship/unlock3"] = UnlockShip;
			routes["player/ship/equip_str"] = EquipShip;
			routes["player/profile"] = SetProfile;
			routes["player/ship/equipskin"] = EquipShipSkin;
			routes["player/ship/unlockskin"] = UnlockShipSkin;
			routes["player/profile_flagship"] = SetFlagship;
			routes["player/dailyloginreward/claim"] = ClaimDailyLoginReward;
			routes["player/achievement/get"] = GetAchievements;
			routes["player/achievement/get_reward"] = GetAchievementReward;
			routes["player/gacha/open"] = OpenGacha;
			routes["payment/transactionandroid"] = AndroidTransaction;
			routes["explore/start_str"] = StartExplore;
			routes["pvp/start_str"] = StartPvp;
			routes["pvp/reset"] = ResetBountyTargets;
			routes["explore/resourcenode"] = CollectResourceNode;
			routes["ads/video/watched_today"] = VideosWatchedToday;
			routes["ads/video/before_watch"] = BeforeWatchVideo;
			routes["ads/video/after_watch"] = AfterWatchVideo;
			routes["player/tutorial/unobtainium"] = GachaTutorialUnobtainium;
			routes["explore/end2"] = ExploreEnd;
			routes["pvp/end3"] = PvpEnd;
		}

		public void Start()
		{
			listener.Start();
			Task.Run(Serve);
		}

		public void Dispose()
		{
			if (listener.IsListening) listener.Stop();
			listener.Close();
		}

		async Task Serve()
		{
			while (listener.IsListening) {
				HttpListenerContext context;
				try {
					context = await listener.GetContextAsync();
				} catch (Exception) {
					return;
				}
				_ = Task.Run(() => Answer(context));
			}
		}

		void Answer(HttpListenerContext context)
		{
			string path = context.Request.Url.AbsolutePath.Trim('/');
			JsonNode reply;
			try {
				Dictionary<string, string> form = ReadForm(context.Request);
				lock (gate) {
					reply = Route(path, form);
				}
			} catch (Exception e) {
				reply = Error("Server error: " + e.Message);
			}
			byte[] body = Encoding.UTF8.GetBytes(reply.ToJsonString());
			// No kept-alive connection: the client would send on one that the listener resets when idle.
			context.Response.KeepAlive = false;
			context.Response.ContentType = "application/json";
			context.Response.ContentLength64 = body.Length;
			context.Response.OutputStream.Write(body, 0, body.Length);
			context.Response.Close();
		}

		JsonNode Route(string path, Dictionary<string, string> form)
		{
			// The announcement service's getannouncements/<game>/<platform>/<lang>, the same for all.
			if (path.StartsWith("getannouncements/") && path.Split('/').Length == 4) return ReadData("announcements.json");
			if (!routes.TryGetValue(path, out Handler handler)) return Error("Unknown request " + path);
			JsonObject player = null;
			if (BattleRoutes.Contains(path)) return handler(form, PlayerOfBattle(form));
			if (path != "player/login") {
				string token = form.TryGetValue("token", out string t) ? t : string.Empty;
				if (!playersByToken.TryGetValue(token, out player)) return Error("Your session has expired. Please log in again.");
				Regenerate(player);
				NewDay(player);
			}
			return handler(form, player);
		}

		static Dictionary<string, string> ReadForm(HttpListenerRequest request)
		{
			Dictionary<string, string> form = new Dictionary<string, string>();
			if (!request.HasEntityBody) return form;
			using StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8);
			string body = reader.ReadToEnd();
			foreach (string pair in body.Split('&', StringSplitOptions.RemoveEmptyEntries)) {
				int eq = pair.IndexOf('=');
				string key = WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq));
				form[key] = eq < 0 ? string.Empty : WebUtility.UrlDecode(pair.Substring(eq + 1));
			}
			return form;
		}

		public static JsonObject Error(string msg)
		{
			return new JsonObject { ["error"] = "1", ["msg"] = msg };
		}

		static JsonObject Ok()
		{
			return new JsonObject { ["Status"] = "1" };
		}

		JsonNode ReadData(string relativePath)
		{
			return JsonNode.Parse(File.ReadAllText(Path.Combine(dataDir, relativePath)));
		}

		// ------------------------------------------------------------ login and configs

		/// <summary>Signs in a device; a device seen for the first time gets a new player.</summary>
		JsonObject Login(Dictionary<string, string> form, JsonObject none)
		{
			form.TryGetValue("platform", out string platform);
			form.TryGetValue("deviceId", out string deviceId);
			if (!playersByDevice.TryGetValue(deviceId, out JsonObject player)) {
				player = ReadData("new_player.json").AsObject();
				player["Id"] = nextPlayerId++;
				playersByDevice[deviceId] = player;
			}
			string token = Guid.NewGuid().ToString("N");
			foreach (string old in playersByToken.Where(p => p.Value == player).Select(p => p.Key).ToList()) playersByToken.Remove(old);
			playersByToken[token] = player;
			Regenerate(player);
			NewDay(player);
			DateTime now = DateTime.UtcNow;
			JsonObject reply = Ok();
			reply["Token"] = token;
			reply["ServerTime"] = now.ToString("yyyy-MM-dd HH:mm:ss");
			reply["ServerTimeStamp"] = new DateTimeOffset(now).ToUnixTimeSeconds();
			JsonObject state = player.DeepClone().AsObject();
			state.Remove("Battles");
			reply["Player"] = state;
			return reply;
		}

		/// <summary>Every kind of game data, each an array of entries, from data/configs/Kind.json.</summary>
		JsonObject Configs(Dictionary<string, string> form, JsonObject player)
		{
			JsonObject all = new JsonObject();
			foreach (string file in Directory.GetFiles(Path.Combine(dataDir, "configs"), "*.json").OrderBy(f => f)) {
				all[Path.GetFileNameWithoutExtension(file)] = JsonNode.Parse(File.ReadAllText(file));
			}
			JsonObject reply = Ok();
			reply["Configs"] = all;
			return reply;
		}

		// ------------------------------------------------------------ tutorial

		/// <summary>Records the tutorial step the player has reached.</summary>
		JsonObject Tutorial(Dictionary<string, string> form, JsonObject player)
		{
			player["Tutorial"] = FormInt(form, "tutorial");
			return Ok();
		}
	}
}
