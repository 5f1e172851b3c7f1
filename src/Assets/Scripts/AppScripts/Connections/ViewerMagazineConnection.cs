/*
 * Loads a magazine for the viewer with a GET to "viewer/magazine" and, on the first read of res,
 * turns the reply into pages, episodes, ads, neighbouring episode ids and magazine details. The
 * constructor keeps the requested ids in fields because Convert uses them when the reply leaves
 * magazine_id or episode_id at zero. Nothing is caught, so a malformed reply throws from res and,
 * with cache still unset, the next read parses again.
 */
using System;
using System.Collections.Generic;

public class ViewerMagazineConnection : ApiConnectionBase {
	/// <summary>
	/// The requested ids, kept only as fallbacks for Convert.
	/// </summary>
	private int mMagazineId;
	private int mEpisodeId;
	private Response mRes;
	
	public ViewerMagazineConnection (int magazineId, int episodeId) {
		Dictionary<string, string> propertyPairs = new Dictionary<string, string> ();
		propertyPairs.Add ("magazine_id", magazineId.ToString());
		// An episodeId of 0 means none: the parameter is left out, e.g. (12, 0) sends only
		// magazine_id=12.
		if(episodeId != 0){
			propertyPairs.Add ("episode_id", episodeId.ToString());
		}
		
		ApiRequest ("viewer/magazine", "GET", propertyPairs, "", ApiConnection.RETRY_MODE.NO_RETRY_AND_GOTO_TOP, false);
		
		mMagazineId = magazineId;
		mEpisodeId = episodeId;
	}
	
	private void Convert(){
		LitJson.JsonData jsonData = GetJsonData();
		
		mRes = new Response();

		// pages
		var imageUrlFieldName = "image_url";
		LitJson.JsonData jsonDataPages = jsonData["pages"];
		mRes.pages = new List<Page>();
		for (int i = 0; i < jsonDataPages.Count; i++) {
			var jd = jsonDataPages[i];
			var res = new Page();
			res.id = jd.GetInt("id");
			res.index = jd.GetInt("index");
			res.imageUrl = jd.GetString(imageUrlFieldName);
			mRes.pages.Add(res);
		}
		// episodes
		LitJson.JsonData jsonDataEpisodes = jsonData["episodes"];
		mRes.episodes = new List<Episode>();
		for(int i = 0; i < jsonDataEpisodes.Count; i++) {
			LitJson.JsonData jd = jsonDataEpisodes[i];
			Episode res = new Episode();
			res.id = jd.GetInt("id");
			res.name = jd.GetString("name");
			res.titleId = jd.GetInt("title_id");
			res.titleName = jd.GetString("title_name");
			res.thumbnailImageUrl = jd.GetString("thumbnail_image_url");
			res.magazineIndex = jd.GetInt("magazine_index");
			res.totalPageNumber = jd.GetInt("total_page_number");
			res.isViewed = jd.GetBool("is_viewed");
			res.hasBlankPage = jd.GetBool("has_blank_page");
			res.isAvailable = jd.GetBool("is_available");
			res.hasAdvertisementNum = jd.GetInt("has_advertisement_num");
			mRes.episodes.Add(res);
		}
		
		mRes.name = jsonData.GetString("name");
		mRes.index = jsonData.GetInt("index");
		mRes.communityId = jsonData.GetInt("community_id");
		mRes.badge = jsonData.GetInt("badge");
		mRes.magazineBadge = jsonData.GetInt("magazine_badge");
		mRes.point = jsonData.GetInt("point");
		mRes.isAlone = jsonData.GetBool("is_alone");
		mRes.noahOffsered = jsonData.GetBool("noah_offered");
		
		// 前のエピソード
		var jsonDataBeforeEpisode = jsonData["before_episode"];
		// A sibling is built only when the object has an id; otherwise beforeEpisode or
		// afterEpisode stays null, so callers must null-check them.
		if(jsonDataBeforeEpisode.Contains("id")) {
			mRes.beforeEpisode = new SiblingEpisode();
			mRes.beforeEpisode.id = jsonDataBeforeEpisode.GetInt("id");
		}
		// 後のエピソード
		var jsonDataAfterEpisode = jsonData["after_episode"];
		if(jsonDataAfterEpisode.Contains("id")) {
			mRes.afterEpisode = new SiblingEpisode();
			mRes.afterEpisode.id = jsonDataAfterEpisode.GetInt("id");
		}
		// advertisements
		LitJson.JsonData jsonDataAds = jsonData["advertisements"];
		mRes.advertisements = new List<Advertisement>();
		// The null check covers an advertisements value that comes back null; entries without a
		// url are skipped rather than added half-filled.
		if(jsonDataAds != null) {
			for (int i = 0; i < jsonDataAds.Count; i++) {
				var jd = jsonDataAds[i];
				if(jd.Contains("url")) {
					var ad = new Advertisement();
					ad.buttonText = jd.GetString("button_text");
					ad.imageUrl = jd.GetString("image_url");
					ad.url = jd.GetString("url");
					ad.id = jd.GetInt("id");
					ad.seq = jd.GetInt("seq");
					mRes.advertisements.Add(ad);
				}
			}
		}
		// パラメータ未設定の場合はリクエストで渡した値を上書き(基本的にはおまけの再開位置を利用しているが、バグに備える)
		mRes.magazineID = jsonData.GetInt("magazine_id");
		if (mRes.magazineID == 0) {
			mRes.magazineID = mMagazineId;
		}
		mRes.episodeID = jsonData.GetInt("episode_id");
		if (mRes.episodeID == 0) {
			mRes.episodeID = mEpisodeId;
		}
		// E.g. server episode_id 0 and constructor episodeId 0 with episodes [57, 58] gives
		// episodeID 57; if episodes is empty, episodes[0] throws ArgumentOutOfRangeException out
		// of res.
		if (mRes.episodeID == 0) {
			var episode = mRes.episodes[0];
			mRes.episodeID = episode.id;
		}
		
		// magazine
		LitJson.JsonData jsonDataMagazine = jsonData["magazine"];
		// When the magazine value is null, magazineYear and magazineType stay 0 and magazineIssue
		// stays null.
		if(jsonDataMagazine != null) {
			mRes.magazineYear = jsonDataMagazine.GetInt("year");
			mRes.magazineIssue = jsonDataMagazine.GetString("issue");
			mRes.magazineType = jsonDataMagazine.GetInt("type");
		}
	}
	
	public Response res {
		get {
			if(cache == false){
				Convert();
				cache = true;
			}
			return mRes;
		}
	}	
	
	public override void Dispose() {
		base.Dispose();
		mRes = null;
	}		

	public class Response {
		public int magazineID;
		/// <summary>
		/// After a successful Convert this is never 0 unless the first episode's own id is 0.
		/// </summary>
		public int episodeID;
		public List<Page> pages;
		public List<Episode> episodes;
		public List<Advertisement> advertisements;
		public string name;
		public int index;
		public int communityId;
		public int badge;
		public int magazineBadge;
		public int point;
		public SiblingEpisode beforeEpisode;
		public SiblingEpisode afterEpisode;
		public bool isAlone;
		public bool noahOffsered;
		public int magazineYear;
		public string magazineIssue;
		public int magazineType;
	};
	
	// 前後のエピソードデータ
	public class SiblingEpisode {
		public int id;
	}
	
	// エピソードデータ
	public class Episode {
		public int id;
		public string name;
		public int titleId;
		public string titleName;
		public string thumbnailImageUrl;
		public int magazineIndex;
		public int totalPageNumber;
		public bool isViewed;
		public bool hasBlankPage;
		public bool isAvailable;
		public int hasAdvertisementNum;
	}
	
	// ページデータ
	public class Page {
		public int id;
		public int index;
		public string imageUrl;
	}
	
	public class Advertisement {
		public string imageUrl;
		public string buttonText;
		public string url;
		public int id;
		public int seq;
	}
}
