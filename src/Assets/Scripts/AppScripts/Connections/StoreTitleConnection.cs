/*
 * Fetches the store's title catalogue with a GET to "store/title" and, on the first read of res,
 * builds a Title per entry of "titles" plus three top-level values. Besides the raw fields, each
 * Title gets search keys: name and author are run through StringUtil.TransZen2Han and lowercased,
 * while the kana fields are copied as they are. Parsing is all-or-nothing: any exception in any
 * entry discards the whole response, and res then returns null.
 */
using System;
using LitJson;
using System.Collections.Generic;

public class StoreTitleConnection : ApiConnectionBase {
	private Response mRes;
	
	public StoreTitleConnection () {
		Dictionary<string, string> propertyPairs = new Dictionary<string, string> ();
		ApiRequest ("store/title", "GET", propertyPairs, string.Empty, ApiConnection.RETRY_MODE.NO_RETRY_AND_SHOW_DIALOG, false);
	}
	
	private void Convert(){
		try{
			var jsonData = GetJsonData();
			mRes = new Response();
			// titles
			JsonData jsonDataTitles = jsonData["titles"];
			mRes.Titles = new List<Title>();
			for (int i = 0; i < jsonDataTitles.Count; i++) {
				var title = new Title();
				JsonData jsonDataTitle = jsonDataTitles[i];
				title.Id = jsonDataTitle.GetInt("id");
				title.Index = jsonDataTitle.GetInt("index");
				title.IndexKana = jsonDataTitle.GetInt("index_kana");
				title.IndexRecommend = jsonDataTitle.GetInt("index_recommend");
				title.Name = jsonDataTitle.GetString("name");
				title.ImageUrl = jsonDataTitle.GetString("image_url");
				title.V2ImageUrl = jsonDataTitle.GetString("v2_image_url");
				title.MagazineName = jsonDataTitle.GetString("magazine_name");
				title.Author = jsonDataTitle.GetString("author");
				title.RegistedEpisodeNumber = jsonDataTitle.GetInt("registed_episode_number");
				title.FreeEpisodeNumber = jsonDataTitle.GetInt("free_episode_number");
				title.MagazineTypes = jsonDataTitle.GetIntArray("magazine_types");
				title.NameKana = jsonDataTitle.GetString("name_kana");
				title.AuthorKana = jsonDataTitle.GetString("author_kana");
				title.NameHead = jsonDataTitle.GetString("name_head");
				// The underscored keys are derived only after Name and Author have been read; the
				// kana copies get no conversion at all.
				title._Name = StringUtil.TransZen2Han(title.Name).ToLower();
				title._Author = StringUtil.TransZen2Han(title.Author).ToLower();
				title._NameKana = title.NameKana;
				title._AuthorKana = title.AuthorKana;
				var episodeRange = new EpisodeRange();
				// episode_range is a nested object; if it is absent the indexer throws, and the
				// catch below drops every title already parsed.
				JsonData jsonDataEpisodeRange = jsonDataTitle["episode_range"];
				episodeRange.First = jsonDataEpisodeRange.GetInt("first");
				episodeRange.Last = jsonDataEpisodeRange.GetInt("last");
				title.EpisodeRange = episodeRange;
				mRes.Titles.Add(title);
			}
			// テーブル以外
			mRes.RankingName = jsonData.GetString("ranking_name", "オススメ");
			mRes.SubcaptionName = jsonData.GetString("subcaption_name");
			mRes.SubcaptionDisplay = jsonData.GetInt("subcaption_display");
		} catch (Exception) {
			mRes = null;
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
		public List<Title> Titles;
		public string RankingName;
		public string SubcaptionName;
		public int SubcaptionDisplay;
	};
	
	/// <summary>
	/// Title extends BacknumberTitleAdapter.ItemBase so the parsed list can be handed to that
	/// adapter; EndOfSound is not filled by Convert and keeps its default false.
	/// </summary>
	public class Title : BacknumberTitleAdapter.ItemBase{
		public int Id;
		public int Index;
		public int IndexKana;
		public int IndexRecommend;
		public List<int> MagazineTypes;
		public string Name;
		public string ImageUrl;
		public string V2ImageUrl;
		public EpisodeRange EpisodeRange;
		public string MagazineName;
		public string Author;
		public int RegistedEpisodeNumber;
		public int FreeEpisodeNumber;
		public bool EndOfSound;
		public string NameKana;
		public string AuthorKana;
		public string NameHead;
		public string _Name;
		public string _Author;
		public string _NameKana;
		public string _AuthorKana;
	}
	
	public class EpisodeRange {
		public int First;
		public int Last;
	}	
}
