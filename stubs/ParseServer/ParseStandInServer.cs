// Stand-in for the game's server (Parse); keeps what it is sent in memory; not the real server.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// HTTP + JSON on the loopback address under /parse/: POST unlockedSongs, leaderboard, challengeRecord.
/// </summary>
public class ParseStandInServer
{
	public string url;

	HttpListener listener;
	Thread thread;
	readonly Dictionary<string, HashSet<string>> unlockedSongs = new Dictionary<string, HashSet<string>>();
	Dictionary<string, List<JObject>> scores = new Dictionary<string, List<JObject>>();
	readonly Dictionary<string, Dictionary<string, JObject>> challenges = new Dictionary<string, Dictionary<string, JObject>>();

	/// <summary>Listens on port; scoresFile (may be null) holds {"songFile": [{"playerId","name","score"}]}.</summary>
	public void start(int port, string scoresFile)
	{
		if (scoresFile != null) {
			scores = JsonConvert.DeserializeObject<Dictionary<string, List<JObject>>>(File.ReadAllText(scoresFile));
		}
		url = "http://" + IPAddress.Loopback + ":" + port + "/parse";
		listener = new HttpListener();
		listener.Prefixes.Add(url + "/");
		listener.Start();
		thread = new Thread(serve) { IsBackground = true };
		thread.Start();
	}

	public void stop()
	{
		listener.Stop();
		listener.Close();
		thread.Join();
	}

	void serve()
	{
		while (true) {
			HttpListenerContext context;
			try {
				context = listener.GetContext();
			} catch (Exception) {
				return;
			}
			string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
			string path = context.Request.Url.AbsolutePath;
			Console.WriteLine("ParseServer: " + context.Request.HttpMethod + " " + path + " " + body);
			int status = 200;
			string reply;
			try {
				reply = answer(path, JObject.Parse(body));
			} catch (Exception e) {
				status = 400;
				reply = new JObject { ["error"] = e.Message }.ToString();
			}
			if (reply == null) {
				status = 404;
				reply = new JObject { ["error"] = "no such endpoint" }.ToString();
			}
			byte[] bytes = Encoding.UTF8.GetBytes(reply);
			context.Response.StatusCode = status;
			context.Response.ContentType = "application/json";
			context.Response.OutputStream.Write(bytes, 0, bytes.Length);
			context.Response.Close();
		}
	}

	string answer(string path, JObject request)
	{
		string playerId = (string)request["playerId"];
		switch (path) {
		case "/parse/unlockedSongs": {
				if (!unlockedSongs.ContainsKey(playerId)) unlockedSongs[playerId] = new HashSet<string>();
				unlockedSongs[playerId].Add((string)request["songId"]);
				return new JObject { ["songs"] = new JArray(unlockedSongs[playerId]) }.ToString();
			}
		case "/parse/leaderboard": {
				string songFile = (string)request["songFile"];
				if (!scores.ContainsKey(songFile)) scores[songFile] = new List<JObject>();
				List<JObject> records = scores[songFile];
				JObject mine = records.FirstOrDefault(r => (string)r["playerId"] == playerId);
				if (mine == null) {
					mine = new JObject { ["playerId"] = playerId, ["score"] = 0 };
					records.Add(mine);
				}
				mine["score"] = Math.Max((int)mine["score"], (int)request["score"]);
				return new JArray(records.OrderByDescending(r => (int)r["score"])).ToString();
			}
		case "/parse/challengeRecord": {
				string challengeId = (string)request["challengeId"];
				if (!challenges.ContainsKey(challengeId)) challenges[challengeId] = new Dictionary<string, JObject>();
				Dictionary<string, JObject> records = challenges[challengeId];
				JObject sent = (JObject)request["record"];
				JObject mine = records.ContainsKey(playerId) ? records[playerId] : new JObject();
				mine["playerId"] = playerId;
				foreach (string slot in new[] { "score1", "score2", "score3", "completion" }) {
					mine[slot] = Math.Max((int?)mine[slot] ?? 0, (int?)sent[slot] ?? 0);
				}
				mine["completion"] = Math.Max((int)mine["completion"], (int)request["completion"]);
				records[playerId] = mine;
				JArray all = new JArray(records.Values.OrderByDescending(r => (int)r["score1"] + (int)r["score2"] + (int)r["score3"]));
				return new JObject { ["myRecord"] = mine, ["records"] = all }.ToString();
			}
		}
		return null;
	}
}
