using UnityEngine;

/// <summary>
/// 端末に保存するユーザー情報（PlayerPrefs）
/// </summary>
public static class UserManager
{
	const string KEY_USER_ID = "user_id";
	const string KEY_UUID = "uuid";
	const string KEY_HASH_KEY = "hash_key";
	const string KEY_QA_SERVER = "connects_to_qa_server";
	const string KEY_QA_SERVER_URL = "connects_to_qa_server_url";
	const string KEY_SUBSCRIBER = "is_subscriber";
	const string KEY_LOGGED_IN = "is_logged_in";
	const string KEY_EMAIL = "email_address";
	const string KEY_URL_SCHEME = "url_scheme";
	const string KEY_GCM_ID = "gcm_registration_id";
	const string KEY_TUTORIAL = "tutorial_viewed";
	const string KEY_TOP_TUTORIAL = "top_tutorial_viewed";
	const string KEY_VIEWER_TUTORIAL = "viewer_tutorial_viewed";
	const string KEY_CAMPAIGN_TUTORIAL = "campaign_tutorial_viewed";
	const string KEY_LOUNGE_TUTORIAL = "lounge_tutorial_viewed";
	const string KEY_FIRST_EPISODE_TUTORIAL = "first_episode_tutorial_viewed";
	const string KEY_VIEWER_LAUNCHED = "viewer_launched";
	const string KEY_AUTO_DOWNLOAD = "auto_download";
	const string KEY_ENABLE_ON_WIFI = "enable_on_wifi";
	const string KEY_COMMUNITY_COMMENTS = "show_community_comments";
	const string KEY_CHECK_STORAGE_SIZE = "check_storage_size";
	const string KEY_BRIGHTNESS = "brightness";
	const string KEY_REVIEW_REVIEWED = "review_requester_reviewed";
	const string KEY_REVIEW_DAILY_COUNT = "review_requester_daily_launch_count";
	const string KEY_REVIEW_WEEKLY_COUNT = "review_requester_weekly_launch_count";
	const string KEY_REVIEW_LAST_VERSION = "review_requester_last_launch_version";
	const string KEY_REVIEW_LAST_DATE = "review_requester_last_launch_date";

	const float DEFAULT_BRIGHTNESS = 0.5f;
	const float MIN_BRIGHTNESS = 0.1f;		// 真っ暗にならないように
	const float MAX_BRIGHTNESS = 1.0f;

	/// <summary>
	/// この起動でハッシュキーを取得（更新）済みか
	/// </summary>
	public static bool isUpdateHashKey { get; private set; }

	/// <summary>
	/// ビューアを一度でも起動したか
	/// </summary>
	public static bool mViewerLaunched {
		get { return getBool(KEY_VIEWER_LAUNCHED, false); }
		set { setBool(KEY_VIEWER_LAUNCHED, value); }
	}

	// ユーザー
	public static int getUserID() { return PlayerPrefs.GetInt(KEY_USER_ID, 0); }
	public static void setUserID(int _UserId) { setInt(KEY_USER_ID, _UserId); }

	public static string getUUID() { return PlayerPrefs.GetString(KEY_UUID, string.Empty); }
	/// <summary>
	/// UUIDを作成します（作成済みならそのまま）
	/// </summary>
	public static void generateUUID() {
		if (string.IsNullOrEmpty(getUUID())) {
			setString(KEY_UUID, Util.randomUUID());
		}
	}

	public static string getHashKey() { return PlayerPrefs.GetString(KEY_HASH_KEY, string.Empty); }
	public static void setHashKey(string _HashKey) {
		setString(KEY_HASH_KEY, _HashKey);
		isUpdateHashKey = true;
	}

	// 接続先
	public static bool getConnectsToQAServer() { return getBool(KEY_QA_SERVER, false); }
	public static void setConnectsToQAServer(bool _Flag) { setBool(KEY_QA_SERVER, _Flag); }
	public static void setConnectsToQAServerUrl(string _Url) { setString(KEY_QA_SERVER_URL, _Url); }

	// アカウント
	public static bool getIsSubscriber() { return getBool(KEY_SUBSCRIBER, false); }
	public static void setIsSubscriber(bool _Flag) { setBool(KEY_SUBSCRIBER, _Flag); }

	public static bool isLoggedIn() { return getBool(KEY_LOGGED_IN, false); }
	public static void setLoggedIn(bool _Flag) { setBool(KEY_LOGGED_IN, _Flag); }

	public static string getEmailAddress() { return PlayerPrefs.GetString(KEY_EMAIL, string.Empty); }
	public static void setEmailAddress(string _Address) { setString(KEY_EMAIL, _Address); }

	// 起動URLスキーム
	public static string getUrlScheme() { return PlayerPrefs.GetString(KEY_URL_SCHEME, string.Empty); }
	public static void setUrlScheme(string _Url) { setString(KEY_URL_SCHEME, _Url); }

	// プッシュ通知
	public static string getGCMRegistrationID() { return PlayerPrefs.GetString(KEY_GCM_ID, string.Empty); }
	public static void setGCMRegistrationID(string _Id) { setString(KEY_GCM_ID, _Id); }

	// チュートリアル
	public static bool getTutorialViewed() { return getBool(KEY_TUTORIAL, false); }
	public static void setTutorialViewed(bool _Flag) { setBool(KEY_TUTORIAL, _Flag); }
	public static bool getTopTutorialViewed() { return getBool(KEY_TOP_TUTORIAL, false); }
	public static void setTopTutorialViewed(bool _Flag) { setBool(KEY_TOP_TUTORIAL, _Flag); }
	public static bool getViewerTutorialViewed() { return getBool(KEY_VIEWER_TUTORIAL, false); }
	public static void setViewerTutorialViewed(bool _Flag) { setBool(KEY_VIEWER_TUTORIAL, _Flag); }
	public static bool getCampaignTutorialViewed() { return getBool(KEY_CAMPAIGN_TUTORIAL, false); }
	public static void setCampaignTutorialViewed(bool _Flag) { setBool(KEY_CAMPAIGN_TUTORIAL, _Flag); }
	public static bool getLoungeTutorialViewed() { return getBool(KEY_LOUNGE_TUTORIAL, false); }
	public static void setLoungeTutorialViewed(bool _Flag) { setBool(KEY_LOUNGE_TUTORIAL, _Flag); }
	public static bool getFirstEpisodeTutorialViewed() { return getBool(KEY_FIRST_EPISODE_TUTORIAL, false); }
	public static void setFirstEpisodeTutorialViewed(bool _Flag) { setBool(KEY_FIRST_EPISODE_TUTORIAL, _Flag); }

	// 設定（自動ダウンロードは初期値ON、Wi-Fi接続時のみ）
	public static bool isAutoDownload() { return getBool(KEY_AUTO_DOWNLOAD, true); }
	public static void setAutoDownload(bool _Flag) { setBool(KEY_AUTO_DOWNLOAD, _Flag); }
	public static bool isEnableOnWifi() { return getBool(KEY_ENABLE_ON_WIFI, true); }
	public static void setEnableOnWifi(bool _Flag) { setBool(KEY_ENABLE_ON_WIFI, _Flag); }
	public static bool isShowCommunityComments() { return getBool(KEY_COMMUNITY_COMMENTS, true); }
	public static void setShowCommunityComments(bool _Flag) { setBool(KEY_COMMUNITY_COMMENTS, _Flag); }

	// 容量チェック（このMB数以上で警告、0は常に）
	public static int getCheckStrageSize() { return PlayerPrefs.GetInt(KEY_CHECK_STORAGE_SIZE, 0); }
	public static void setCheckStrageSize(int _MBytes) { setInt(KEY_CHECK_STORAGE_SIZE, _MBytes); }

	// 画面の明るさ
	public static float getBrightness() { return PlayerPrefs.GetFloat(KEY_BRIGHTNESS, DEFAULT_BRIGHTNESS); }
	public static void setBrightness(float _Value) {
		PlayerPrefs.SetFloat(KEY_BRIGHTNESS, limitBritness(_Value));
		PlayerPrefs.Save();
	}
	public static float limitBritness(float _Value) { return Mathf.Clamp(_Value, MIN_BRIGHTNESS, MAX_BRIGHTNESS); }

	// レビュー依頼
	public static bool getReviewRequesterReviewed() { return getBool(KEY_REVIEW_REVIEWED, false); }
	public static void setReviewRequesterReviewed(bool _Flag) { setBool(KEY_REVIEW_REVIEWED, _Flag); }
	public static int getReviewRequesterDailyLaunchCount() { return PlayerPrefs.GetInt(KEY_REVIEW_DAILY_COUNT, 0); }
	public static void setReviewRequesterDailyLaunchCount(int _Count) { setInt(KEY_REVIEW_DAILY_COUNT, _Count); }
	public static int getReviewRequesterWeeklyLaunchCount() { return PlayerPrefs.GetInt(KEY_REVIEW_WEEKLY_COUNT, 0); }
	public static void setReviewRequesterWeeklyLaunchCount(int _Count) { setInt(KEY_REVIEW_WEEKLY_COUNT, _Count); }
	public static string getReviewRequesterLastLaunchVersion() { return PlayerPrefs.GetString(KEY_REVIEW_LAST_VERSION, string.Empty); }
	public static void setReviewRequesterLastLaunchVersion(string _Version) { setString(KEY_REVIEW_LAST_VERSION, _Version); }
	public static string getReviewRequesterLastLaunchDate() { return PlayerPrefs.GetString(KEY_REVIEW_LAST_DATE, string.Empty); }
	public static void setReviewRequesterLastLaunchDate(string _Date) { setString(KEY_REVIEW_LAST_DATE, _Date); }

	static bool getBool(string _Key, bool _Default) { return PlayerPrefs.GetInt(_Key, _Default ? 1 : 0) != 0; }
	static void setBool(string _Key, bool _Value) { setInt(_Key, _Value ? 1 : 0); }
	static void setInt(string _Key, int _Value) {
		PlayerPrefs.SetInt(_Key, _Value);
		PlayerPrefs.Save();
	}
	static void setString(string _Key, string _Value) {
		PlayerPrefs.SetString(_Key, _Value ?? string.Empty);
		PlayerPrefs.Save();
	}
}
