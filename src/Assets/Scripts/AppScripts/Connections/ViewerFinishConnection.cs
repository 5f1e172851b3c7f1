using System;
using LitJson;
using System.Collections.Generic;

public class ViewerFinishConnection : ApiConnectionBase {
	private Response mRes;
	
	public ViewerFinishConnection (int episodeId) {
		Dictionary<string, string> propertyPairs = new Dictionary<string, string> ();
		propertyPairs.Add ("episode_id", episodeId.ToString());
		ApiRequest ("viewer/finish", "GET", propertyPairs, "", ApiConnection.RETRY_MODE.NO_RETRY_AND_GOTO_TOP, false);
	}
	
	/// <summary>
	/// There is no try/catch, so a missing "comments", "share" or "title" object throws out of res.
	/// cache is then not set, and the next read tries again.
	/// </summary>
	private void Convert(){
		JsonData jsonData = GetJsonData();
		
		mRes = new Response();
		
		// next_episode
		JsonData jsonDataNextEpisode = jsonData.Contains("next_episode") ? jsonData["next_episode"] : null;
		mRes.NextEpisode = new NextEpisode();
		if (jsonDataNextEpisode != null) {
			mRes.NextEpisode.Id = jsonDataNextEpisode.GetInt("id");
			mRes.NextEpisode.Name = jsonDataNextEpisode.GetString("name");
			mRes.NextEpisode.ImageUrl = jsonDataNextEpisode.GetString("image_url");
		}
		
		mRes.Badge = jsonData.GetInt("badge");
		mRes.Point = jsonData.GetInt("point");
		mRes.PrivilegePoint = jsonData.GetInt("privilege_point");
		// enable_share is kept as an int, not a bool.
		mRes.IsEnableShare = jsonData.GetInt("enable_share");
		
		// comments
		JsonData jsonDataComments = jsonData["comments"];
		mRes.Comments = new List<Comment>();
		for(int i = 0; i < jsonDataComments.Count; i++) {
			var comment = new Comment();
			JsonData jsonDataComment = jsonDataComments[i];
			comment.Id = jsonDataComment.GetInt("id");
			comment.Index = jsonDataComment.GetInt("index");
			comment.CommentText = jsonDataComment.GetString("comment");
			comment.CommunityId = jsonDataComment.GetInt("community_id");
			mRes.Comments.Add(comment);
		}
		
		// share
		JsonData jsonDataShare = jsonData["share"];
		mRes.Share = new Share();
		mRes.Share.IsAvailable = jsonDataShare.GetInt("is_available");
		mRes.Share.Remain = jsonDataShare.GetInt("remain");
		mRes.Share.Point = jsonDataShare.GetInt("point");
		mRes.Share.HeaderText = jsonDataShare.GetString("header_text");
		mRes.Share.SubText = jsonDataShare.GetString("sub_text");
		
		// share_title
		JsonData jsonDataShareTitle = jsonData["title"];
		mRes.ShareTitle = new ShareTitle();
		mRes.ShareTitle.TitleId = jsonDataShareTitle.GetString("id");
		mRes.ShareTitle.TitleName = jsonDataShareTitle.GetString("name");
		mRes.ShareTitle.TitleNameShort = jsonDataShareTitle.GetString("name_short");
		mRes.ShareTitle.TitleAuthor = jsonDataShareTitle.GetString("author");
		mRes.ShareTitle.TitleAuthorShort = jsonDataShareTitle.GetString("author_short");
		mRes.ShareTitle.TitleIntroduction = jsonDataShareTitle.GetString("introduction");
		mRes.ShareTitle.TitleIntroductionShort = jsonDataShareTitle.GetString("introduction_short");
		mRes.ShareTitle.TitleUrl = jsonDataShareTitle.GetString("url");
		mRes.ShareTitle.TitlePostText = jsonDataShareTitle.GetString("twitter_post_text");
		
		mRes.CommunityId = jsonData.GetInt("v22_community_id");
		
		mRes.SubscriptionImageUrl = jsonData.GetString("subscription_image");
		// Only 1 counts as a subscriber; 0 or any other value gives false.
		mRes.IsSubscriber = jsonData.GetInt("is_subscriber") == 1 ? true : false;
		mRes.IsAlone = jsonData.GetInt("is_alone");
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
		public int CommunityId;
		public NextEpisode NextEpisode;
		public int Badge;
		public int Point;
		public int PrivilegePoint;
		public List<Comment> Comments;
		public bool IsSubscriber;
		public string SubscriptionImageUrl;
		public int IsAlone;
		public Share Share;
		public ShareTitle ShareTitle;
		public int IsEnableShare;
	}
	
	public class Title {
		public int Id;
		public string Name;
		public string ImageUrl;
	}
	
	public class NextEpisode {
		public int Id;
		public string Name;
		public string ImageUrl;
	}
	
	public class Comment {
		public int Id;
		public int Index;
		public string CommentText;
		public int CommunityId;
	}
	
	public class Share {
		public int IsAvailable;
		public int Remain;
		public int Point;
		public string HeaderText;
		public string SubText;
	}
	
	public class ShareTitle {
		public string TitleId;
		public string TitleName;
		public string TitleNameShort;
		public string TitleAuthor;
		public string TitleAuthorShort;
		public string TitleIntroduction;
		public string TitleIntroductionShort;
		public string TitleUrl;
		public string TitlePostText;
	}
}
