// Stand-in for the app's web API server (the real backend can't be had): communities and comments,
// lounge events, sharing and the log endpoints.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace ApiServerStandIn
{
	public sealed partial class ApiServer
	{
		List<JsonObject> comments;
		readonly List<JsonObject> reports = new List<JsonObject>();

		JsonObject Community(int id) => communities.FirstOrDefault(c => I(c, "id") == id) ?? throw NotFound("コミュニティ");
		JsonObject Comment(int id) => comments.FirstOrDefault(c => I(c, "id") == id) ?? throw NotFound("コメント");
		IEnumerable<JsonObject> CommentsOf(JsonObject c) => comments.Where(x => I(x, "community_id") == I(c, "id"));
		JsonObject Event(int id) => events.FirstOrDefault(e => I(e, "id") == id) ?? throw NotFound("イベント");

		static string Elapsed(string created)
		{
			var span = DateTime.Now - DateTime.ParseExact(created, DateFormat, null);
			return span.TotalMinutes < 1 ? "たった今" : span.TotalHours < 1 ? (int)span.TotalMinutes + "分前"
				: span.TotalDays < 1 ? (int)span.TotalHours + "時間前" : created.Substring(0, 16).Replace('-', '/');
		}

		JsonObject CommunityItem(JsonObject c, int index)
		{
			var t = Title(I(c, "title_id"));
			var last = CommentsOf(c).Select(x => S(x, "created")).Append(S(c, "updated")).Max();
			return new JsonObject {
				["id"] = I(c, "id"), ["title_id"] = I(t, "id"), ["name"] = S(c, "name"), ["title_name"] = S(t, "name"), ["title_name_kana"] = S(t, "name_kana"),
				["title_author"] = S(t, "author"), ["title_author_kana"] = S(t, "author_kana"), ["index"] = index, ["comment_number"] = CommentsOf(c).Count(),
				["updated"] = last, ["is_editable"] = 0, ["image_url"] = Img("community_" + I(c, "id")) };
		}

		JsonObject EventItem(User u, JsonObject e) => new JsonObject {
			["id"] = I(e, "id"), ["is_available"] = I(e, "point") == 0 || u.Events.Contains(I(e, "id")) ? 1 : 0, ["url"] = S(e, "url"),
			["thumbnail_image_url"] = Img("event_" + I(e, "id")), ["category_name"] = S(List(site["lounge_categories"]).First(c => I(c, "id") == I(e, "category")), "name"),
			["name"] = S(e, "name"), ["description"] = S(e, "description"), ["start_time"] = S(e, "start_time"), ["finish_time"] = S(e, "finish_time"),
			["badge"] = I(e, "point") == 0 ? 2 : u.Events.Contains(I(e, "id")) ? 3 : 1, ["point"] = I(e, "point"),
			["privilege_point"] = u.Claims.Contains("lounge:" + I(e, "id")) ? 0 : I(e, "privilege_point"), ["is_new"] = I(e, "is_new"), ["is_old"] = I(e, "is_old") };

		void RegisterCommunity()
		{
			foreach (var g in comments.GroupBy(c => I(c, "community_id")))
				foreach (var (c, i) in g.OrderBy(c => I(c, "id")).Select((c, i) => (c, i))) c["seq_no"] = i + 1;

			Get("community", r => new JsonObject { ["communities"] = Arr(communities.Select(CommunityItem)
				.Where(o => r["keyword"] == "" || new[] { "name", "title_name", "title_name_kana", "title_author", "title_author_kana" }.Any(k => S(o, k).Contains(r["keyword"])))) });
			Get("community/view", r => {
				var c = Community(r.Int("community_id"));
				var t = Title(I(c, "title_id"));
				return new JsonObject { ["title_id"] = I(t, "id"), ["title_name"] = S(t, "name"), ["name"] = S(c, "name"), ["introduction"] = S(c, "introduction"),
					["image_url"] = Img("community_" + I(c, "id")), ["is_editable"] = 0 };
			});
			Get("community/comment", r => {
				var list = CommentsOf(Community(r.Int("community_id"))).OrderByDescending(c => I(c, "seq_no")).AsEnumerable();
				if (r.Fields["comment_seq_no"] != null) list = list.Where(c => I(c, "seq_no") == r.Int("comment_seq_no"));
				else if (r.Int("comment_id") > 0) list = list.Where(c => I(c, "id") < r.Int("comment_id"));
				return new JsonObject { ["comments"] = Arr(list.Take(20).Select(c => new JsonObject {
					["id"] = I(c, "id"), ["seq_no"] = I(c, "seq_no"), ["comment"] = S(c, "comment"), ["elapsed_time"] = Elapsed(S(c, "created")),
					["account"] = new JsonObject { ["nickname"] = S(c, "nickname"), ["is_myself"] = r.User.Id > 0 && I(c, "user_id") == r.User.Id ? 1 : 0 } })) };
			});
			Post("community/comment/add", r => {
				var community = Community(r.Int("community_id"));
				if (r["comment"].Trim() == "") throw new ApiError(400, "投稿できません", "コメントを入力してください");
				var nickname = r.User.Profile.GetValueOrDefault("nickname");
				var c = new JsonObject {
					["id"] = comments.Max(x => I(x, "id")) + 1, ["community_id"] = I(community, "id"), ["user_id"] = r.User.Id,
					["nickname"] = string.IsNullOrEmpty(nickname) ? "ゲスト" : nickname, ["comment"] = r["comment"], ["created"] = Now(),
					["seq_no"] = CommentsOf(community).Select(x => I(x, "seq_no")).DefaultIfEmpty(0).Max() + 1 };
				comments.Add(c);
				return new JsonObject { ["comment"] = new JsonObject { ["id"] = I(c, "id"), ["comment"] = S(c, "comment"), ["created"] = S(c, "created"),
					["account"] = new JsonObject { ["nickname"] = S(c, "nickname") } } };
			});
			Post("community/comment/delete", r => {
				var c = Comment(r.Int("comment_id"));
				if (I(c, "user_id") != r.User.Id || r.User.Id <= 0) throw new ApiError(403, "削除できません", "自分のコメントだけ削除できます");
				comments.Remove(c);
				return new JsonObject();
			});
			Post("community/comment/report", r => {
				var c = Comment(r.Int("comment_id"));
				reports.Add(new JsonObject { ["comment_id"] = I(c, "id"), ["user_id"] = r.User.Id, ["date"] = Now() });
				return new JsonObject();
			});

			// lounge and events
			Get("lounge", r => {
				var cats = List(site["lounge_categories"]);
				var list = events.Where(e => r.Int("category") == 0 || I(e, "category") == r.Int("category"));
				return new JsonObject {
					["events"] = Arr(list.Skip(r.Int("offset")).Take(r.Fields["limit"] == null ? 20 : r.Int("limit")).Select(e => EventItem(r.User, e))),
					["categories"] = Arr(cats.Prepend(new JsonObject { ["id"] = 0, ["name"] = "すべて" }).Select(c => new JsonObject { ["name"] = S(c, "name"),
						["num"] = events.Count(e => I(c, "id") == 0 || I(e, "category") == I(c, "id")) })) };
			});
			Get("lounge/event", r => {
				var e = Event(r.Int("event_id"));
				var u = r.User;
				int privilege = u.Claims.Contains("lounge:" + I(e, "id")) ? 0 : I(e, "privilege_point"), price = u.Events.Contains(I(e, "id")) ? 0 : I(e, "point");
				var o = new JsonObject { ["flow"] = 1, ["notice"] = "", ["notice2"] = "", ["url"] = S(e, "url") };
				if (privilege > 0) {
					o["flow"] = 2;
					o["notice"] = privilege + "ポイントを受け取りますか？";
				} else if (price > 0) {
					o["flow"] = u.Paid + u.Free >= price ? 3 : 4;
					o["notice"] = u.Paid + u.Free >= price ? price + "ポイントで交換しますか？" : "ポイントが不足しています。ポイントを購入しますか？";
					o["notice2"] = "所持ポイント: " + (u.Paid + u.Free);
				}
				return o;
			});
			Post("lounge/privilege/point", r => {
				var e = Event(r.Int("event_id"));
				Claim(r.User, "lounge:" + I(e, "id"), I(e, "privilege_point"), S(e, "name"));
				return null;
			});
			Post("payment/point/event", r => {
				var e = Event(r.Int("event_id"));
				if (I(e, "point") == 0 || r.User.Events.Contains(I(e, "id"))) throw new ApiError(409, "交換済みです", "このイベントはすでに利用できます");
				Spend(r.User, I(e, "point"), S(e, "name"));
				r.User.Events.Add(I(e, "id"));
				return null;
			});
			Get("event", r => new JsonObject { ["url"] = S(Event(r.Int("event_id")), "url") });

			// sharing and logs
			Post("share", r => {
				var e = Ep(r.Int("episode_id"));
				int point = r.User.Shared.Add(I(e, "id")) ? I(catalog["share"], "point") : 0;
				if (point > 0) AddPoints(r.User, point, false, S(e, "name") + " シェア");
				return new JsonObject { ["share_point"] = point };
			});
			Post("noah/subscription", r => Log(r, "noah/subscription"));
			Post("noah/view_episode", r => Log(r, "noah/view_episode"));
			Post("log/review", r => Log(r, "log/review"));
			Post("log/trace", r => Log(r, "log/trace"));
		}
	}
}
