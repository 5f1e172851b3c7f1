// Stand-in for the app's web API server (the real backend can't be had): magazines, titles, episodes,
// store, bookshelf, viewer and point purchases of episodes and magazines.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace ApiServerStandIn
{
	public sealed partial class ApiServer
	{
		JsonObject Ep(int id) => episodes.FirstOrDefault(e => I(e, "id") == id) ?? throw NotFound("話");
		JsonObject Mag(int id) => magazines.FirstOrDefault(m => I(m, "id") == id) ?? throw NotFound("雑誌");
		JsonObject Title(int id) => titles.FirstOrDefault(t => I(t, "id") == id) ?? throw NotFound("作品");
		IEnumerable<JsonObject> EpsOfMag(JsonObject m) => episodes.Where(e => I(e, "magazine_id") == I(m, "id"));
		IEnumerable<JsonObject> EpsOfTitle(int titleId) => episodes.Where(e => I(e, "title_id") == titleId).OrderBy(e => I(e, "index"));

		/// <summary>Bought on its own, with its magazine, or covered by a subscription to its magazine's type.</summary>
		bool Bought(User u, JsonObject e) => u.Episodes.Contains(I(e, "id")) || MagBought(u, Mag(I(e, "magazine_id")));
		/// <summary>Bought with points, or covered by a subscription to its type.</summary>
		bool MagBought(User u, JsonObject m) => u.Magazines.Contains(I(m, "id")) || u.Plans.Contains(I(m, "type"));
		bool Available(User u, JsonObject e) => I(e, "point") == 0 || Bought(u, e);
		/// <summary>Points reading the episode still grants this user.</summary>
		static int Gain(User u, JsonObject e) => u.Gained.Contains(I(e, "id")) ? 0 : I(e, "gain_point");
		/// <summary>1 paid, 2 free (its points to gain answered beside it), 3 bought.</summary>
		int Badge(User u, JsonObject e) => Bought(u, e) ? 3 : I(e, "point") > 0 ? 1 : 2;
		int MagBadge(User u, JsonObject m) => MagBought(u, m) ? 3 : EpsOfMag(m).All(e => I(e, "point") == 0) ? 2 : 1;
		int MagIndex(JsonObject e) => EpsOfMag(Mag(I(e, "magazine_id"))).ToList().IndexOf(e) + 1;
		bool Newest(JsonObject m) => magazines.First(x => I(x, "type") == I(m, "type")) == m;
		string MagName(int type) => S(catalog["magazine_names"], type.ToString());

		JsonObject MagBrief(JsonObject m) => new JsonObject { ["id"] = I(m, "id"), ["year"] = I(m, "year"), ["issue"] = S(m, "issue"), ["type"] = I(m, "type") };

		JsonObject StoreEp(User u, JsonObject e) => new JsonObject {
			["id"] = I(e, "id"), ["name"] = S(e, "name"), ["index"] = I(e, "index"), ["is_viewed"] = u.Viewed.Contains(I(e, "id")) ? 1 : 0,
			["is_read"] = u.Viewed.Contains(I(e, "id")) ? 1 : 0, ["image_url"] = Img("episode_" + I(e, "id")), ["badge"] = Badge(u, e),
			["point"] = Gain(u, e), ["featured_text"] = I(e, "point") == 0 ? "無料公開中" : "", ["payment_point"] = I(e, "point"),
			["magazine"] = MagBrief(Mag(I(e, "magazine_id"))) };

		JsonObject FirstEp(User u, int titleId)
		{
			var e = EpsOfTitle(titleId).First();
			return new JsonObject { ["id"] = I(e, "id"), ["image_url"] = Img("episode_" + I(e, "id")), ["badge"] = Badge(u, e), ["point"] = Gain(u, e) };
		}

		JsonObject TitleInfo(JsonObject t) => new JsonObject {
			["id"] = I(t, "id"), ["name"] = S(t, "name"), ["banner_image_url"] = Img("banner_" + I(t, "id")), ["comment"] = S(t, "comment"),
			["introduction"] = S(t, "introduction"), ["author"] = S(t, "author"), ["author_image_url"] = Img("author_" + I(t, "id")) };

		JsonObject TitleItem(JsonObject t, int index)
		{
			var eps = EpsOfTitle(I(t, "id")).ToList();
			return new JsonObject {
				["id"] = I(t, "id"), ["index"] = index, ["index_kana"] = titles.OrderBy(x => S(x, "name_kana")).ToList().IndexOf(t),
				["index_recommend"] = I(t, "recommend"), ["index_recommended"] = I(t, "recommend"), ["name"] = S(t, "name"),
				["name_kana"] = S(t, "name_kana"), ["name_head"] = S(t, "name_head"), ["author"] = S(t, "author"), ["author_kana"] = S(t, "author_kana"),
				["image_url"] = Img("title_" + I(t, "id")), ["v2_image_url"] = Img("title_v2_" + I(t, "id")), ["magazine_name"] = MagName(I(t, "type")),
				["magazine_types"] = new JsonArray(I(t, "type")), ["registed_episode_number"] = eps.Count, ["free_episode_number"] = eps.Count(e => I(e, "point") == 0),
				["episode_range"] = new JsonObject { ["first"] = I(eps.First(), "index"), ["last"] = I(eps.Last(), "index") } };
		}

		JsonObject PageList(JsonObject e) => new JsonObject { ["pages"] = Arr(Enumerable.Range(1, I(e, "pages")).Select(n =>
			new JsonObject { ["id"] = I(e, "id") * 100 + n, ["index"] = n, ["image_url"] = Img("page_" + I(e, "id") + "_" + n) })) };

		void RegisterCatalog()
		{
			Get("magazine/all", r => new JsonObject { ["magazines"] = Arr(magazines.Select((m, i) => new JsonObject {
				["id"] = I(m, "id"), ["type"] = I(m, "type"), ["index"] = i, ["year"] = I(m, "year"), ["issue"] = S(m, "issue"),
				["release_date"] = S(m, "release_date"), ["is_available"] = r.User.Magazines.Contains(I(m, "id")) ? 1 : 0,
				["shows_separator"] = I(m, "shows_separator"),
				["episodes"] = Arr(EpsOfMag(m).Select(e => {
					var t = Title(I(e, "title_id"));
					return new JsonObject {
						["id"] = I(e, "id"), ["index"] = I(e, "index"), ["magazine_index"] = MagIndex(e), ["name"] = S(e, "name"), ["is_new"] = Newest(m) ? 1 : 0,
						["start_time"] = S(e, "start_time"), ["is_available"] = Available(r.User, e) ? 1 : 0, ["point"] = Gain(r.User, e),
						["title"] = new JsonObject { ["name"] = S(t, "name"), ["short_introduction"] = S(t, "short_introduction"),
							["v2_thumbnail_image_url"] = e["start_time"] == null ? Img("thumb_" + I(t, "id")) : "", ["v2_greyscale_thumbnail_image_url"] = Img("thumb_grey_" + I(t, "id")) } };
				})),
				["events"] = Arr((m["events"]?.AsArray() ?? new JsonArray()).Select((id, k) => {
					var ev = Event((int)id);
					return new JsonObject { ["id"] = I(ev, "id"), ["index"] = k, ["image_url"] = Img("event_" + I(ev, "id")), ["url"] = S(ev, "url") };
				})) })) });
			Get("magazine/menu", r => new JsonObject {
				["magazines"] = Arr(magazines.Select((m, i) => new JsonObject {
					["id"] = I(m, "id"), ["index"] = i, ["year"] = I(m, "year"), ["issue"] = S(m, "issue"),
					["unread_episode_number"] = EpsOfMag(m).Count(e => !r.User.Viewed.Contains(I(e, "id"))), ["badge"] = MagBadge(r.User, m),
					["date_text"] = S(m, "release_date").Replace('-', '/') + "発売", ["belt"] = 0, ["payment_point"] = I(m, "point"), ["type"] = I(m, "type"),
					["thumbnail_image_url"] = Img("cover_" + I(m, "id")), ["is_new"] = Newest(m) ? 1 : 0 })),
				["trailer"] = catalog["trailer"].DeepClone(), ["button_manga_list"] = 1, ["ranking_name"] = "オススメ" });
			Get("magazine/list", r => new JsonObject { ["magazines"] = Arr(magazines.Select(MagBrief)) });
			Get("magazine/image_list", r => {
				var m = magazines.FirstOrDefault(x => EpsOfMag(x).Any(e => Available(r.User, e))) ?? magazines[0];
				return new JsonObject { ["magazine_id"] = I(m, "id"), ["episodes"] = Arr(EpsOfMag(m).Where(e => Available(r.User, e)).Select(e => new JsonObject {
					["episode_id"] = I(e, "id"), ["image_urls"] = Arr(PageList(e)["pages"].AsArray().Select(p => (JsonNode)S(p, "image_url"))) })) };
			});
			Get("store/title", r => new JsonObject { ["titles"] = Arr(titles.Select(TitleItem)),
				["ranking_name"] = "オススメ", ["subcaption_name"] = "作品一覧", ["subcaption_display"] = 1 });
			Get("store/magazine", r => new JsonObject { ["magazines"] = Arr(magazines.Select((m, i) => new JsonObject {
				["id"] = I(m, "id"), ["index"] = i, ["year"] = I(m, "year"), ["issue"] = S(m, "issue"), ["image_url"] = Img("cover_" + I(m, "id")),
				["badge"] = MagBadge(r.User, m), ["payment_point"] = I(m, "point"), ["type"] = I(m, "type") })) });
			Get("store/episode", r => {
				var t = Title(r.Int("title_id"));
				return new JsonObject { ["episodes"] = Arr(EpsOfTitle(I(t, "id")).Select(e => StoreEp(r.User, e))), ["first_episode"] = FirstEp(r.User, I(t, "id")), ["title"] = TitleInfo(t) };
			});
			Get("store/campaign", r => new JsonObject { ["titles"] = Arr(titles.Where(t => t["campaign"] != null).Select((t, i) => new JsonObject {
				["id"] = I(t, "id"), ["index"] = i, ["badge"] = EpsOfTitle(I(t, "id")).All(e => Bought(r.User, e)) ? 3 : 1, ["name"] = S(t, "name"),
				["image_url"] = Img("campaign_" + I(t, "id")), ["campaign"] = t["campaign"].DeepClone() })) });
			Get("bookshelf/magazine", r => new JsonObject { ["magazines"] = Arr(magazines.Where(m => r.User.Magazines.Contains(I(m, "id"))).Select((m, i) => new JsonObject {
				["id"] = I(m, "id"), ["type"] = I(m, "type"), ["index"] = i, ["year"] = I(m, "year"), ["issue"] = S(m, "issue"),
				["unread_episode_number"] = EpsOfMag(m).Count(e => !r.User.Viewed.Contains(I(e, "id"))), ["image_url"] = Img("cover_" + I(m, "id")) })) });
			Get("bookshelf/title", r => new JsonObject { ["titles"] = Arr(titles.Where(t => EpsOfTitle(I(t, "id")).Any(e => Bought(r.User, e))).Select(TitleItem)) });
			Get("bookshelf/episode", r => {
				var t = Title(r.Int("title_id"));
				return new JsonObject { ["episodes"] = Arr(EpsOfTitle(I(t, "id")).Where(e => Bought(r.User, e)).Select(e => StoreEp(r.User, e))),
					["first_episode"] = FirstEp(r.User, I(t, "id")), ["title"] = TitleInfo(t) };
			});
			Get("first_episode", r => new JsonObject { ["episodes"] = Arr(titles.Select(t => {
				var e = EpsOfTitle(I(t, "id")).First();
				return new JsonObject { ["id"] = I(e, "id"), ["magazine_id"] = I(e, "magazine_id"), ["title_id"] = I(t, "id"), ["title_name"] = S(t, "name"),
					["thumbnail_image_url"] = Img("thumb_" + I(t, "id")), ["short_introduction"] = S(t, "short_introduction"), ["index"] = I(e, "index"),
					["is_available"] = Available(r.User, e) ? 1 : 0 };
			})) });
			Get("privilege_episode", r => new JsonObject { ["image_url"] = Img("privilege"), ["episodes"] = Arr(episodes.Where(e => I(e, "gain_point") > 0).Select((e, i) => {
				var t = Title(I(e, "title_id"));
				return new JsonObject { ["id"] = I(e, "id"), ["title_id"] = I(t, "id"), ["title_name"] = S(t, "name"), ["short_introduction"] = S(t, "short_introduction"),
					["index"] = I(e, "index"), ["is_featured"] = i == 0 ? 1 : 0, ["thumbnail_image_url"] = Img("thumb_" + I(t, "id")), ["point"] = Gain(r.User, e),
					["magazine"] = MagBrief(Mag(I(e, "magazine_id"))) };
			})) });

			// viewer
			Get("viewer/magazine", r => {
				var m = Mag(r.Int("magazine_id"));
				var eps = EpsOfMag(m).ToList();
				var e = r.Int("episode_id") != 0 ? Ep(r.Int("episode_id")) : eps.FirstOrDefault(x => Available(r.User, x)) ?? eps[0];
				if (!Available(r.User, e)) throw new ApiError(403, "購入が必要です", "この話を読むには購入が必要です");
				int at = eps.IndexOf(e);
				var t = Title(I(e, "title_id"));
				var o = PageList(e);
				o["episodes"] = Arr(eps.Select(x => new JsonObject {
					["id"] = I(x, "id"), ["name"] = S(x, "name"), ["title_id"] = I(x, "title_id"), ["title_name"] = S(Title(I(x, "title_id")), "name"),
					["thumbnail_image_url"] = Img("episode_" + I(x, "id")), ["magazine_index"] = MagIndex(x), ["total_page_number"] = I(x, "pages"),
					["is_viewed"] = r.User.Viewed.Contains(I(x, "id")) ? 1 : 0, ["has_blank_page"] = 0, ["is_available"] = Available(r.User, x) ? 1 : 0, ["has_advertisement_num"] = 0 }));
				o["name"] = S(e, "name");
				o["index"] = MagIndex(e);
				o["community_id"] = I(t, "community_id");
				o["badge"] = Badge(r.User, e);
				o["magazine_badge"] = MagBadge(r.User, m);
				o["point"] = Gain(r.User, e);
				o["is_alone"] = eps.Count == 1 ? 1 : 0;
				o["noah_offered"] = 0;
				o["before_episode"] = at > 0 ? new JsonObject { ["id"] = I(eps[at - 1], "id") } : new JsonObject();
				o["after_episode"] = at < eps.Count - 1 ? new JsonObject { ["id"] = I(eps[at + 1], "id") } : new JsonObject();
				o["advertisements"] = new JsonArray();
				o["magazine_id"] = I(m, "id");
				o["episode_id"] = I(e, "id");
				o["magazine"] = MagBrief(m);
				return o;
			});
			Get("viewer/episode", r => {
				var e = Ep(r.Int("episode_id"));
				if (!Available(r.User, e)) throw new ApiError(403, "購入が必要です", "この話を読むには購入が必要です");
				int gain = Gain(r.User, e);
				r.User.Viewed.Add(I(e, "id"));
				if (gain > 0) {
					r.User.Gained.Add(I(e, "id"));
					AddPoints(r.User, gain, false, S(e, "name") + " 閲覧");
				}
				return new JsonObject { ["gain_point"] = gain };
			});
			Get("viewer/magazine/episode", r => {
				var e = Ep(r.Int("episode_id"));
				var m = Mag(I(e, "magazine_id"));
				return new JsonObject { ["id"] = I(e, "id"), ["name"] = S(e, "name"), ["is_available"] = Available(r.User, e) ? 1 : 0, ["magazine"] = new JsonObject {
					["id"] = I(m, "id"), ["cover_image_url"] = Img("cover_" + I(m, "id")), ["year"] = I(m, "year"), ["issue"] = S(m, "issue"),
					["is_available"] = r.User.Magazines.Contains(I(m, "id")) ? 1 : 0 } };
			});
			Get("viewer/finish", r => {
				var e = Ep(r.Int("episode_id"));
				var t = Title(I(e, "title_id"));
				var next = EpsOfTitle(I(t, "id")).FirstOrDefault(x => I(x, "index") > I(e, "index"));
				var share = catalog["share"];
				bool shared = r.User.Shared.Contains(I(e, "id"));
				return new JsonObject {
					["next_episode"] = next == null ? new JsonObject() : new JsonObject { ["id"] = I(next, "id"), ["name"] = S(next, "name"), ["image_url"] = Img("episode_" + I(next, "id")) },
					["badge"] = Badge(r.User, e), ["point"] = Gain(r.User, e), ["privilege_point"] = 0, ["enable_share"] = 1,
					["comments"] = Arr(comments.Where(c => I(c, "community_id") == I(t, "community_id")).OrderByDescending(c => I(c, "id")).Take(3).Select(c => new JsonObject {
						["id"] = I(c, "id"), ["index"] = I(c, "seq_no"), ["comment"] = S(c, "comment"), ["community_id"] = I(c, "community_id") })),
					["share"] = new JsonObject { ["is_available"] = shared ? 0 : 1, ["remain"] = shared ? 0 : 1, ["point"] = I(share, "point"),
						["header_text"] = S(share, "header_text"), ["sub_text"] = S(share, "sub_text") },
					["title"] = new JsonObject { ["id"] = I(t, "id").ToString(), ["name"] = S(t, "name"), ["name_short"] = S(t, "name"), ["author"] = S(t, "author"),
						["author_short"] = S(t, "author"), ["introduction"] = S(t, "introduction"), ["introduction_short"] = S(t, "short_introduction"),
						["url"] = BaseUrl + "/title/" + I(t, "id"), ["twitter_post_text"] = S(t, "name") + "を読みました" },
					["v22_community_id"] = I(t, "community_id"), ["subscription_image"] = S(catalog, "subscription_image"),
					["is_subscriber"] = r.User.Subscriber ? 1 : 0, ["is_alone"] = 0 };
			});

			// payment
			Get("payment/episode", r => {
				var e = Ep(r.Int("episode_id"));
				var t = Title(I(e, "title_id"));
				var m = Mag(I(e, "magazine_id"));
				var o = PaymentMagazine(r.User, m);
				o["magazine_payments"] = o["payments"].DeepClone();
				o["payments"] = Bought(r.User, e) || I(e, "point") == 0 ? new JsonArray() : new JsonArray(new JsonObject { ["type"] = 1, ["point"] = I(e, "point") });
				o["episode"] = new JsonObject { ["id"] = I(e, "id"), ["title_id"] = I(t, "id"), ["title_name"] = S(t, "name"), ["name"] = S(e, "name"), ["author"] = S(t, "author"),
					["thumbnail_image_url"] = Img("episode_" + I(e, "id")), ["short_introduction"] = S(t, "short_introduction") };
				o["point"] = r.User.Paid + r.User.Free;
				o["subscription_image"] = S(catalog, "subscription_image");
				return o;
			});
			Get("payment/magazine", r => PaymentMagazine(r.User, Mag(r.Int("magazine_id"))));
			Post("payment/point/episode", r => {
				var e = Ep(r.Int("episode_id"));
				if (Available(r.User, e)) throw new ApiError(409, "購入済みです", "この話はすでに読むことができます");
				Spend(r.User, I(e, "point"), S(Title(I(e, "title_id")), "name") + " " + S(e, "name"));
				r.User.Episodes.Add(I(e, "id"));
				return Points(r.User);
			});
			Post("payment/point/magazine", r => {
				var m = Mag(r.Int("magazine_id"));
				if (r.User.Magazines.Contains(I(m, "id"))) throw new ApiError(409, "購入済みです", "この雑誌はすでに購入しています");
				Spend(r.User, I(m, "point"), MagName(I(m, "type")) + " " + I(m, "year") + "年" + S(m, "issue") + "号");
				r.User.Magazines.Add(I(m, "id"));
				return null;
			});
		}

		JsonObject PaymentMagazine(User u, JsonObject m)
		{
			var payments = new JsonArray();
			if (!MagBought(u, m)) {
				payments.Add(new JsonObject { ["type"] = 1, ["point"] = I(m, "point") });
				if (!u.Subscriber) payments.Add(new JsonObject { ["type"] = 5, ["point"] = 0 });
			}
			return new JsonObject { ["payments"] = payments, ["magazine"] = new JsonObject {
				["id"] = I(m, "id"), ["year"] = I(m, "year"), ["issue"] = S(m, "issue"), ["type"] = I(m, "type"),
				["cover_image_url"] = Img("cover_" + I(m, "id")), ["short_introduction"] = S(m, "short_introduction") } };
		}
	}
}
