// Stand-in for the app's web API server (the real backend can't be had): data files, per-server user state,
// and the user / account / point / payment / notice / help endpoints.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;

namespace ApiServerStandIn
{
	/// <summary>What the server keeps about one user (one app install).</summary>
	public sealed class User
	{
		public int Id, Platform, Paid, Free, PushNotice = 1, PushVersion = 1;
		public string Uuid = "", Email = "", Device = "";
		public bool LoggedIn;
		/// <summary>The magazine types (1 weekly, 2 monthly) of the subscriptions bought.</summary>
		public HashSet<int> Plans = new HashSet<int>();
		public bool Subscriber => Plans.Count > 0;
		public HashSet<int> Episodes = new HashSet<int>(), Magazines = new HashSet<int>(), Events = new HashSet<int>();
		public HashSet<int> Viewed = new HashSet<int>(), Gained = new HashSet<int>(), Shared = new HashSet<int>(), NoticesRead = new HashSet<int>();
		public HashSet<string> Claims = new HashSet<string>();
		public JsonArray PointLog = new JsonArray(), PaymentLog = new JsonArray(), SubscriptionLog = new JsonArray();
		public Dictionary<string, string> Profile = new Dictionary<string, string>();
	}

	public sealed partial class ApiServer
	{
		JsonObject catalog, site;
		List<JsonObject> magazines, titles, episodes, communities, notices, events;
		readonly Dictionary<int, User> users = new Dictionary<int, User>();
		readonly Dictionary<string, string> accounts = new Dictionary<string, string>();
		readonly List<string> logs = new List<string>();
		/// <summary>The log posts received (log/review, log/trace, noah/*), for tests.</summary>
		public IReadOnlyList<string> Logs => logs;
		int nextUserId = 1000;

		static int I(JsonNode n, string key) => n?[key] == null ? 0 : (int)n[key];
		static string S(JsonNode n, string key) => n?[key]?.ToString() ?? string.Empty;
		static List<JsonObject> List(JsonNode n) => n.AsArray().Select(x => x.AsObject()).ToList();
		const string DateFormat = "yyyy-MM-dd HH:mm:ss";
		static string Now() => DateTime.Now.ToString(DateFormat);
		static JsonArray Arr(IEnumerable<JsonNode> items) => new JsonArray(items.ToArray());
		string Img(string name) => BaseUrl + "/img/" + name + ".png";

		static ApiError NotFound(string what) => new ApiError(404, "データが見つかりません", what + "が見つかりませんでした");

		void Load(string dir)
		{
			JsonObject Read(string file) => JsonNode.Parse(File.ReadAllText(Path.Combine(dir, file)).Replace("http://127.0.0.1/", BaseUrl + "/")).AsObject();
			catalog = Read("catalog.json");
			site = Read("site.json");
			var community = Read("community.json");
			magazines = List(catalog["magazines"]).OrderByDescending(m => S(m, "release_date")).ToList();
			titles = List(catalog["titles"]);
			episodes = List(catalog["episodes"]);
			communities = List(community["communities"]);
			comments = List(community["comments"]);
			notices = List(site["notices"]);
			events = List(site["lounge_events"]);
			foreach (var a in List(site["accounts"])) accounts[S(a, "email")] = S(a, "password");
			foreach (var d in List(site["users"])) {
				var u = new User { Id = I(d, "id"), Uuid = S(d, "uuid"), Paid = I(d, "paid_point"), Free = I(d, "free_point") };
				foreach (var e in d["episodes"].AsArray()) u.Episodes.Add((int)e);
				foreach (var m in d["magazines"].AsArray()) u.Magazines.Add((int)m);
				u.Profile["nickname"] = S(d, "nickname");
				users[u.Id] = u;
			}
			RegisterUsers();
			RegisterCatalog();
			RegisterCommunity();
		}

		/// <summary>The caller (user_id); an unknown id starts as a fresh user.</summary>
		User UserOf(Req r)
		{
			int id = r.Int("user_id");
			if (id <= 0) return new User();
			if (!users.TryGetValue(id, out var u)) users[id] = u = new User { Id = id };
			return u;
		}

		/// <summary>A new hash key (hashes are not checked, so none is kept).</summary>
		static string NewHashKey() => Guid.NewGuid().ToString("N");

		static void AddPoints(User u, int points, bool paid, string name)
		{
			if (paid) u.Paid += points; else u.Free += points;
			u.PointLog.Insert(0, new JsonObject { ["date"] = Now(), ["name"] = name, ["point"] = points, ["operation"] = 1 });
		}

		/// <summary>Spends free points first, then paid ones; too few points is an error.</summary>
		static void Spend(User u, int points, string name)
		{
			if (u.Paid + u.Free < points) throw new ApiError(402, "ポイントが不足しています", "ポイントを購入してから再度お試しください");
			int free = Math.Min(u.Free, points);
			u.Free -= free;
			u.Paid -= points - free;
			u.PointLog.Insert(0, new JsonObject { ["date"] = Now(), ["name"] = name, ["point"] = points, ["operation"] = 2 });
		}

		void Claim(User u, string key, int points, string name)
		{
			if (points <= 0) throw new ApiError(400, "特典はありません", "この特典はポイントの対象ではありません");
			if (!u.Claims.Add(key)) throw new ApiError(409, "受け取り済みです", "この特典はすでに受け取っています");
			AddPoints(u, points, false, name);
		}

		JsonObject Points(User u) => new JsonObject { ["point"] = u.Paid + u.Free, ["paid_point"] = u.Paid, ["free_point"] = u.Free };

		User Account(Req r)
		{
			if (!r.User.LoggedIn) throw new ApiError(401, "ログインしていません", "ログインしてから再度お試しください");
			return r.User;
		}

		static void Need(string value, string what)
		{
			if (string.IsNullOrEmpty(value)) throw new ApiError(400, "入力エラー", what + "を入力してください");
		}

		JsonObject Log(Req r, string what)
		{
			logs.Add(what + " user=" + r.User.Id + " " + r.Fields);
			return new JsonObject();
		}

		void RegisterUsers()
		{
			Get("qa", r => new JsonObject { ["is_qa_mode"] = 0 });
			Get("version", r => {	// the app's version (sent with every request) against the latest and the least it may be
				var v = catalog["version"];
				Version.TryParse(r["version"], out var app);
				int type = app < Version.Parse(S(v, "required")) ? 2 : app < Version.Parse(S(v, "latest")) ? 1 : 0;
				return new JsonObject { ["type"] = type, ["version"] = S(v, "latest"), ["url"] = S(v, "url") };
			});
			Post("user/register", r => {
				var u = new User { Id = ++nextUserId, Uuid = r["uuid"], Device = r["device"], Platform = r.Int("platform") };
				users[u.Id] = u;
				return new JsonObject { ["user_id"] = u.Id, ["hash_key"] = NewHashKey() };
			});
			Post("user/hash_key", r => {
				if (r.User.Id <= 0 && !users.Values.Any(x => x.Uuid != "" && x.Uuid == r["uuid"])) throw NotFound("ユーザー");
				return new JsonObject { ["hash_key"] = NewHashKey() };
			});
			Post("user/regid", r => null);
			Get("user", r => new JsonObject {
				["is_logged_in"] = r.User.LoggedIn ? 1 : 0, ["email"] = r.User.Email, ["is_subscriber"] = r.User.Subscriber ? 1 : 0,
				["user_type"] = r.User.LoggedIn ? 1 : 0, ["gender"] = int.TryParse(r.User.Profile.GetValueOrDefault("sex"), out int g) ? g : 0 });
			Post("user/login", r => {
				Need(r["email"], "メールアドレス");
				if (!accounts.TryGetValue(r["email"], out var password) || password != r["password"])
					throw new ApiError(401, "ログインできません", "メールアドレスまたはパスワードが違います");
				r.User.Email = r["email"];
				r.User.LoggedIn = true;
				return new JsonObject();
			});
			Post("user/logout", r => { r.User.LoggedIn = false; return new JsonObject(); });
			Post("account/register", r => {
				Need(r["email"], "メールアドレス");
				Need(r["password"], "パスワード");
				if (accounts.ContainsKey(r["email"])) throw new ApiError(409, "登録できません", "このメールアドレスはすでに登録されています");
				accounts[r["email"]] = r["password"];
				r.User.Email = r["email"];
				return new JsonObject();
			});
			Post("account/forget/password", r => {
				if (!accounts.ContainsKey(r["email"])) throw NotFound("メールアドレス");
				Need(r["password"], "パスワード");
				accounts[r["email"]] = r["password"];
				return new JsonObject();
			});
			Post("account/reset/email", r => {
				var u = Account(r);
				Need(r["email"], "メールアドレス");
				if (accounts.GetValueOrDefault(u.Email) != r["password"]) throw new ApiError(401, "変更できません", "パスワードが違います");
				if (accounts.ContainsKey(r["email"])) throw new ApiError(409, "変更できません", "このメールアドレスはすでに登録されています");
				accounts.Remove(u.Email);
				accounts[r["email"]] = r["password"];
				foreach (var x in users.Values.Where(x => x.Email == u.Email).ToList()) x.Email = r["email"];
				return new JsonObject();
			});
			Post("account/reset/password", r => {
				var u = Account(r);
				Need(r["password"], "パスワード");
				if (accounts.GetValueOrDefault(u.Email) != r["old_password"]) throw new ApiError(401, "変更できません", "現在のパスワードが違います");
				accounts[u.Email] = r["password"];
				return new JsonObject();
			});
			Post("account/resign", r => {
				var u = Account(r);
				accounts.Remove(u.Email);
				foreach (var x in users.Values.Where(x => x.Email == u.Email)) { x.LoggedIn = false; x.Email = ""; }
				return new JsonObject();
			});
			Get("account/users", r => new JsonObject { ["users"] = Arr((r.User.LoggedIn ? users.Values.Where(x => x.LoggedIn && x.Email == r.User.Email) : new[] { r.User })
				.Select(x => new JsonObject { ["id"] = x.Id, ["device"] = x.Device, ["platform"] = x.Platform })) });
			Post("account/users/logout", r => {
				var u = Account(r);
				if (!users.TryGetValue(r.Int("target_user_id"), out var target) || target.Email != u.Email) throw NotFound("ユーザー");
				target.LoggedIn = false;
				return new JsonObject();
			});
			Get("account/profile", r => {
				var o = new JsonObject();
				foreach (var p in r.User.Profile) o[p.Key] = (p.Key == "sex" || p.Key == "birthyear") && int.TryParse(p.Value, out int v) ? v : p.Value;
				return o;
			});
			Post("account/profile", r => {
				foreach (var k in new[] { "sex", "birthyear", "prefecture", "job", "nickname" })
					if (r.Fields[k] != null) r.User.Profile[k] = r[k];
				return new JsonObject();
			});
			Post("tutorial/recommend", r => {
				r.User.Profile["birthyear"] = r["birthyear"];
				r.User.Profile["sex"] = r["sex"];
				return new JsonObject();
			});
			Get("user/push_notification", r => new JsonObject { ["push_notification_notice"] = r.User.PushNotice, ["push_notification_version"] = r.User.PushVersion });
			Post("user/push_notification/notice", r => { r.User.PushNotice = r.Int("status") == 1 ? 1 : 0; return new JsonObject(); });
			Post("user/push_notification/version", r => { r.User.PushVersion = r.Int("status") == 1 ? 1 : 0; return new JsonObject(); });

			// points, products and payments
			Get("account/point", r => Points(r.User));
			Get("point", r => new JsonObject { ["point_assets"] = site["point_assets"].DeepClone() });
			Get("point/extra", r => new JsonObject { ["sale"] = site["sale"].DeepClone() });
			Get("subscription", r => new JsonObject { ["subscription_assets"] = site["subscription_assets"].DeepClone() });
			Get("account/subscription", r => {
				var o = new JsonObject { ["tier"] = (r.User.Subscriber ? r.User.SubscriptionLog[0] : site["subscription_assets"][0])["tier"].DeepClone(), ["image_url"] = S(catalog, "subscription_image") };
				if (r.User.Subscriber) {
					o["start_time"] = S(r.User.SubscriptionLog[0], "start_time");
					o["finish_time"] = S(r.User.SubscriptionLog[0], "finish_time");
				}
				return o;
			});
			Get("account/payment", r => new JsonObject { ["payments"] = r.User.PaymentLog.DeepClone() });
			Get("account/payment/point", r => new JsonObject { ["points"] = r.User.PointLog.DeepClone() });
			Get("account/payment/subscription", r => new JsonObject { ["subscriptions"] = r.User.SubscriptionLog.DeepClone() });
			Post("payment/receipt", r => {
				var u = r.User;
				if (r["receipt"] == "" && r["purchase_data"] == "") throw new ApiError(400, "購入エラー", "レシートがありません");
				if (!u.Claims.Add("receipt:" + r["receipt"] + r["purchase_data"])) return new JsonObject();
				var point = List(site["point_assets"]).FirstOrDefault(p => S(p, "product_id") == r["product_id"]);
				var sub = List(site["subscription_assets"]).FirstOrDefault(p => S(p, "product_id") == r["product_id"]);
				var product = point ?? sub ?? throw NotFound("商品");
				u.PaymentLog.Insert(0, new JsonObject { ["date"] = Now(), ["name"] = S(product, "name"), ["tier"] = product["tier"].DeepClone() });
				if (point != null) AddPoints(u, I(point, "point"), true, S(point, "name") + " 購入");
				else {
					u.Plans.Add(I(sub, "type"));
					u.SubscriptionLog.Insert(0, new JsonObject { ["start_time"] = Now(), ["finish_time"] = DateTime.Now.AddMonths(I(sub, "term")).ToString(DateFormat), ["tier"] = sub["tier"].DeepClone() });
				}
				return new JsonObject();
			});

			// notices and help
			Get("magazine/notice", r => new JsonObject { ["notice"] = new JsonObject {
				["title"] = S(notices[0], "title"), ["number"] = notices.Count(n => !r.User.NoticesRead.Contains(I(n, "id"))) } });
			Get("notice", r => new JsonObject { ["notices"] = Arr(notices.Select(n => new JsonObject {
				["id"] = I(n, "id"), ["title"] = S(n, "title"), ["date"] = S(n, "date"), ["is_viewed"] = r.User.NoticesRead.Contains(I(n, "id")) ? 1 : 0 })) });
			Get("notice/topic", r => {
				var n = notices.FirstOrDefault(x => I(x, "id") == r.Int("notice_id")) ?? throw NotFound("お知らせ");
				r.User.NoticesRead.Add(I(n, "id"));
				return new JsonObject { ["title"] = S(n, "title"), ["description"] = S(n, "description"), ["privilege"] = n["privilege"].DeepClone() };
			});
			Post("notice/topic/privilege/point", r => {
				var n = notices.FirstOrDefault(x => I(x, "id") == r.Int("notice_id")) ?? throw NotFound("お知らせ");
				Claim(r.User, "notice:" + I(n, "id"), I(n["privilege"], "type") == 1 ? I(n["privilege"], "amount") : 0, S(n, "title"));
				return null;
			});
			Get("help", r => new JsonObject { ["help_categories"] = site["help_categories"].DeepClone() });
			Get("magazine/information", r => new JsonObject { ["information"] = catalog["information"].DeepClone() });
		}
	}
}
