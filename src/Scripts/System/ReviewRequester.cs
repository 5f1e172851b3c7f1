/*
 * Counts app launches on consecutive days and weeks, stores them through UserManager, and decides
 * whether to show a three-button review request dialog. Awake stores the instance and records a
 * launch, and the static methods read and write instance_.status, so Awake must have run first.
 * showDialogRequestReview checks the counters, then routes the pressed button through
 * handleButton, which updates and saves the status, sends a log request in a coroutine, and for
 * the first button opens the store page. A changed version string resets the counters and the
 * reviewed flag.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class ReviewRequester : MonoBehaviour {

	/// <summary>
	/// レビュー状況
	/// </summary>
	[Serializable]
	public class ReviewStatus {
		/// <summary>
		/// レビュー済みか
		/// </summary>
		public bool reviewed;
		/// <summary>
		/// 毎日の起動回数
		/// </summary>
		public int dailyLaunchCount;
		/// <summary>
		/// 毎週の起動回数
		/// </summary>
		public int weeklyLaunchCount;
		/// <summary>
		/// 最後の起動バージョン
		/// </summary>
		public string lastLaunchVersion;
		/// <summary>
		/// 最後の起動日
		/// </summary>
		public string lastLaunchDateString;
		/// <summary>
		/// DateTime型
		/// </summary>
		public DateTime? lastLaunchDate;
	}

	/// <summary>
	/// レビュー依頼ボタン
	/// </summary>
	public enum ReviewButton {
		/// <summary>
		/// レビュー済み
		/// </summary>
		REVIEWED = 1,
		/// <summary>
		/// レビューを後でする
		/// </summary>
		REVIEW_LATER = 2,
		/// <summary>
		/// レビューしない
		/// </summary>
		DONT_REVIEW = 3
	}

	private const string DIALOG_TEXT = "\n" +
		"<size=100>レビューのお願い</size>\n\n" +
		"いつもマガジンポケットを\nご利用いただきありがとうございます。\nよろしければこのアプリのレビューを\nお願いいたします。\n";

	private const string BUTTON1_TEXT = "今すぐレビューを書く";
	private const string BUTTON2_TEXT = "あとで書く";
	private const string BUTTON3_TEXT = "今後表示しない";

	private const string REVIEW_GOOGLE = "https://play.google.com/store/apps/details?id=YOUR_APP_ID";
	private const string REVIEW_APPLE = "itms-apps://itunes.apple.com/app/idYOUR_APP_ID";

	private const string TAG = "ReviewRequester";

	/// <summary>
	/// The status is reached through this field, so it must be set before any of the static methods
	/// run.
	/// </summary>
	private static ReviewRequester instance_;
	/// <summary>
	/// レビュー状況
	/// </summary>
	public ReviewStatus status;

	void Awake() {
		instance_ = this;
		// 起動ごとにカウントを加算する
		recordLaunch();
	}

	/// <summary>
	/// 起動のたびにカウントを加算する
	/// </summary>
	private static void recordLaunch() {
		// Loads first so counting starts from the persisted values rather than the serialized
		// ones, and saves right after so the launch survives a restart.
		Load();
		recordLaunch(DateTime.Now, Util.getVersionName());
		Save();
	}

	/// <summary>
	/// レビュー要求ダイアログを表示します。ダイアログの条件判定してから表示されます。
	/// </summary>
	public static void showDialogRequestReview() {
		// The check itself records a launch, so counters are brought up to the present time before
		// they are tested.
		if (!shouldRequestReview()) {
			return;
		}
		// Each button hides the dialog with its scale-out animation and only runs handleButton
		// once that finishes.
		SystemDialog.ShowDialog3Button(
			new SystemDialog.Dialog3Button {
				Text = DIALOG_TEXT, Button1Text = BUTTON1_TEXT, Button2Text = BUTTON2_TEXT, Button3Text = BUTTON3_TEXT,
				Action1 = delegate {
					SystemDialog.HideWithCallback(delegate {
						handleButton(1);
					}, true);
				},
				Action2 = delegate {
					SystemDialog.HideWithCallback(delegate {
						handleButton(2);
					}, true);
				},
				Action3 = delegate {
					SystemDialog.HideWithCallback(delegate {
						handleButton(3);
					}, true);
				}
			},
			400f);
	}

	/// <summary>
	/// Saves the in-memory status, then reloads, records and saves again, so calling it again on
	/// the same day only moves the stored launch time. Returns true when not reviewed and either
	/// count is at least 3, e.g. daily 3 and weekly 1 gives true, daily 2 and weekly 2 gives false.
	/// </summary>
	public static bool shouldRequestReview() {
		Save();
		// 最新のレビュー状況
		recordLaunch();

		ReviewStatus status = instance_.status;
		if (status.reviewed) {
			return false;
		}
		if (status.dailyLaunchCount < 3 && status.weeklyLaunchCount < 3) {
			return false;
		}
		return true;
	}

	/// <summary>
	/// レビュー状況をロード
	/// </summary>
	private static void Load() {
		ReviewStatus status = instance_.status;
		status.reviewed = UserManager.getReviewRequesterReviewed();
		status.dailyLaunchCount = UserManager.getReviewRequesterDailyLaunchCount();
		status.weeklyLaunchCount = UserManager.getReviewRequesterWeeklyLaunchCount();
		status.lastLaunchVersion = UserManager.getReviewRequesterLastLaunchVersion();
		status.lastLaunchDateString = UserManager.getReviewRequesterLastLaunchDate();
		// 日付に変換
		if (status.lastLaunchDateString.Length > 0) {
			status.lastLaunchDate = DateTime.Parse(status.lastLaunchDateString);
		} else {
			status.lastLaunchDate = null;
		}
	}

	/// <summary>
	/// レビュー状況をセーブ
	/// </summary>
	private static void Save() {
		ReviewStatus status = instance_.status;
		UserManager.setReviewRequesterReviewed(status.reviewed);
		UserManager.setReviewRequesterDailyLaunchCount(status.dailyLaunchCount);
		UserManager.setReviewRequesterWeeklyLaunchCount(status.weeklyLaunchCount);
		UserManager.setReviewRequesterLastLaunchVersion(status.lastLaunchVersion);
		UserManager.setReviewRequesterLastLaunchDate(status.lastLaunchDateString);
	}

	/// <summary>
	/// アプリの起動をカウントする
	/// </summary>
	/// <param name="now">現在の時刻</param>
	/// <param name="version">アプリのバージョン</param>
	private static void recordLaunch(DateTime now, String version) {
		// The two counters track consecutive days and consecutive weeks with at least one launch;
		// the last launch time and version are always updated before returning.
		ReviewStatus status = instance_.status;
		if (status.lastLaunchDateString.Length == 0 || (status.lastLaunchDate != null && now < status.lastLaunchDate)) {
			// 最後の起動日が未登録または、現在の時刻が最後の起動日より前の場合、最終起動日に現在の日付を入れる
			status.lastLaunchDate = now;
			status.lastLaunchDateString = status.lastLaunchDate.Value.ToString("yyyy-MM-dd HH:mm:ss");
			// 最後の起動バージョンに現在のバージョンを入れる
			status.lastLaunchVersion = version;

			// 初回起動か、日付が戻ってしまった場合、起動回数を1にリセットする
			status.dailyLaunchCount = 1;
			status.weeklyLaunchCount = 1;
			return;
		}

		// 最後に起動したバージョンが現在のバージョンと異なっていたら、レビュー状況と起動回数をリセットする
		if (status.lastLaunchVersion != version) {
			status.reviewed = false;
			status.lastLaunchDate = now;
			status.lastLaunchDateString = status.lastLaunchDate.Value.ToString("yyyy-MM-dd HH:mm:ss");
			// 最後の起動バージョンに現在のバージョンを入れる
			status.lastLaunchVersion = version;
			status.dailyLaunchCount = 1;
			status.weeklyLaunchCount = 1;
			return;
		}

		// today comes from now but yesterday from DateTime.Today; they agree because the only
		// caller passes DateTime.Now.
		DateTime today = now.Date;
		DateTime yesterday = DateTime.Today.AddDays(-1);

		// Last launch before yesterday's midnight restarts at 1, yesterday adds 1, today leaves it
		// unchanged. Example: last launch Monday 23:00, now Tuesday 08:00: Monday 23:00 is not
		// before Monday 00:00 but is before Tuesday 00:00, so the count goes up by 1.
		if (status.lastLaunchDate != null && status.lastLaunchDate < yesterday) {
			// 最後から1日以上起動していない場合
			status.dailyLaunchCount = 1;
		} else if (status.lastLaunchDate != null && status.lastLaunchDate < today) {
			status.dailyLaunchCount++;
		}

		// 水曜はじめで集計する
		int weekOffset = ((int)today.DayOfWeek + 4) % 7;
		// 今週の始まり
		DateTime thisWeekStart = today.AddDays(-weekOffset);
		// 先週の始まり
		DateTime prevWeekStart = thisWeekStart.AddDays(-7);

		// Same rule per week: last launch before the previous week restarts at 1, within the
		// previous week adds 1, within this week leaves it unchanged.
		if (status.lastLaunchDate != null && status.lastLaunchDate < prevWeekStart) {
			// 最後から1週間以上起動していない場合
			status.weeklyLaunchCount = 1;
		} else if (status.lastLaunchDate != null && status.lastLaunchDate < thisWeekStart) {
			status.weeklyLaunchCount++;
		}

		// 最終起動日に現在の日付を入れる
		status.lastLaunchDate = now;
		status.lastLaunchDateString = status.lastLaunchDate.Value.ToString("yyyy-MM-dd HH:mm:ss");
		// 最後の起動バージョンに現在のバージョンを入れる
		status.lastLaunchVersion = version;
	}

	/// <summary>
	/// レビュー状況を更新
	/// </summary>
	/// <param name="button">ボタン</param>
	private static void updateReviewStatus(ReviewButton button) {
		// Both REVIEWED and DONT_REVIEW set reviewed, which blocks the prompt until a version
		// change. REVIEW_LATER zeroes both counters with the last launch set to now, so the prompt
		// needs three more consecutive days (0 to 1 to 2 to 3) or three more consecutive weeks of
		// launches.
		ReviewStatus status = instance_.status;
		switch (button) {
			case ReviewButton.REVIEWED:
				// レビュー済みにする
				status.reviewed = true;
				break;
			case ReviewButton.REVIEW_LATER:
				// 後でレビューするにする
				status.lastLaunchDate = DateTime.Now;
				status.lastLaunchDateString = status.lastLaunchDate.Value.ToString("yyyy-MM-dd HH:mm:ss");
				// レビューダイアログを見る条件の1日と1週間の起動回数を0に戻す
				status.dailyLaunchCount = 0;
				status.weeklyLaunchCount = 0;
				break;
			case ReviewButton.DONT_REVIEW:
				// レビューしないを選択する
				status.reviewed = true;
				break;
		}
		// Saved immediately so the choice persists even if the app is not launched again.
		Save();
	}

	private static void handleButton(int buttonIndex) {
		// Only a default; an index other than 1 to 3 matches no case and changes nothing.
		ReviewButton button = ReviewButton.DONT_REVIEW;
		switch (buttonIndex) {
			case 1:
				// 今すぐレビューを書く
				button = ReviewButton.REVIEWED;
				updateReviewStatus(button);
				instance_.logReview((int)button);
				// Only the Google Play link is opened here, whatever the platform.
				String link = REVIEW_GOOGLE;
				LinkManager.instance.launchActivity(link, true);
				break;
			case 2:
				// 後で
				button = ReviewButton.REVIEW_LATER;
				updateReviewStatus(button);
				instance_.logReview((int)button);
				break;
			case 3:
				// レビューしない
				button = ReviewButton.DONT_REVIEW;
				updateReviewStatus(button);
				instance_.logReview((int)button);
				break;
		}
	}

	private void logReview(int button) {
		StartCoroutine(sendLogReview(button));
	}

	/// <summary>
	/// Shows a modal loading sign while the connection is yielded, disposes it through using, then
	/// hides the sign.
	/// </summary>
	private IEnumerator sendLogReview(int button) {
		ModalLoadingSign.Show();
		using (LogReviewConnection con = new LogReviewConnection(button)) {
			yield return con;
		}
		ModalLoadingSign.Hide();
		yield return null;
	}

	/// <summary>
	/// Falls back to the ReviewRequester on the root "/System" object and can still return null;
	/// the static methods use instance_ directly rather than this property.
	/// </summary>
	public static ReviewRequester instance {
		get {
			if (instance_ == null) {
				GameObject obj = GameObject.Find("/System");
				if (obj != null) {
					instance_ = obj.GetComponent<ReviewRequester>();
				}
			}
			return instance_;
		}
	}
}
