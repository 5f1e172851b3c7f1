/*
 * Wraps the Google Analytics V3 plugin for the rest of the app. Awake registers this component as
 * the static instance and fills the tracking settings on the GoogleAnalyticsV3 component of the
 * root GAv3 object. The send methods then forward screen views and events to
 * GoogleAnalyticsV3.instance. The event overloads all funnel into the three-string sendEvent.
 */
using UnityEngine;

namespace CALLEVEL {
	[ExecutionOrder(-50)]
	public class GAManager : MonoBehaviour {
		
		const string TAG = "GAMan";
		const string TAGd = "GAMan - ";
		
		/// <summary>
		/// Set in Awake and cleared in OnDestroy; the getter below falls back to a scene lookup
		/// only while isLive is true.
		/// </summary>
		private static GAManager instance_;
		//Null判定が出来ない隙間があるので、Null判定の代わりにこれ。
		private static bool isLive = false;

		public static GAManager instance {
			get {
				// Searches for the component on the root "/System" object only between Awake and
				// OnDestroy; after OnDestroy it returns null without searching.
				if (instance_ == null && isLive) {
					instance_ = GameObject.Find("/System").GetComponent<GAManager>();
				}
				return instance_;
			}
		}

		// Use this for initialization
		void Awake () {
			instance_ = this;
			isLive = true;
			// A root object named "GAv3" with a GoogleAnalyticsV3 component must exist when Awake
			// runs, since Find's result is used without a check.
			GoogleAnalyticsV3 ga = GameObject.Find("/GAv3").GetComponent<GoogleAnalyticsV3>();
			ga.bundleIdentifier = Util.getPackageName();
			ga.bundleVersion = Util.getVersionName();
			ga.androidTrackingCode = "YOUR_GA_TRACKING_CODE";
			ga.IOSTrackingCode = "YOUR_GA_TRACKING_CODE";
			ga.otherTrackingCode = "YOUR_GA_TRACKING_CODE";
			// ディスパッチ間隔を30分に設定。
			ga.dispatchPeriod = 1800;
		}
		
		void OnDestroy() {
			instance_ = null;
			isLive = false;
		}

		/// <summary>
		/// スクリーンビューを送信する
		/// </summary>
		/// <param name='screenName'>カスタムディメンションに指定するスクリーン名</param>
		/// <param name='userType'>カスタムディメンション番号1に指定するユーザータイプ(データ番号)</param>
		/// <param name='gender'>カスタムディメンション番号2に指定する性別(データ番号)</param>
		public void sendScreenView(string screenName, int userType, int gender) {
			// Codes outside the handled values leave the dimension as an empty string; for example
			// userType 4 and gender 0 send "" for both dimensions 1 and 2.
			string sendUserType = string.Empty;
			string sendGender = string.Empty;
			// ユーザータイプ設定.
			if ( userType == 1 ) {		// 非会員ユーザ
				sendUserType = "nonmember";
			}
			else if ( userType == 2 ) {		// 定期購読ユーザ
				sendUserType = "teikiuser";
			}
			else if ( userType == 3 ) {		// ポイントユーザ
				sendUserType = "pointuser";
			}
			// 性別設定.
			if ( gender == 1 ) {				// 男性ユーザ
				sendGender = "male";
			}
			else if ( gender == 2 ) {			// 女性ユーザ
				sendGender = "female";
			}
			GoogleAnalyticsV3.instance.LogScreen( 
					new AppViewHitBuilder()
						.SetScreenName( screenName )
	                    .SetCustomDimension(1, sendUserType)
	                    .SetCustomDimension(2, sendGender)
	                  );
		}
		
		public void sendScreenView(string screenName) {
			GoogleAnalyticsV3.instance.LogScreen( screenName );
		}

		/// <summary>
		/// カテゴリ情報だけを送信してイベントを送信する。
		/// </summary>
		public void sendEvent(string category) {
			// Action and label are sent as "-" so every event carries all three fields.
			this.sendEvent( category, "-","-");	
		}
		
		/// <summary>
		/// ラベルが数値だった時用のオーバーロード。
		/// </summary>
		public void sendEvent(string category, string action, int label) {
			// For example, label 5 is sent as the string "5".
			this.sendEvent( category, action, label.ToString() );	
		}

		/// <summary>
		/// イベント送信用フォーマット。
		/// sendEventにとりあえず一本化
		/// </summary>
		public void sendEvent(string category, string action, string label) {
			GoogleAnalyticsV3.instance.LogEvent( 
					new EventHitBuilder()
                        .SetEventCategory( category )
                        .SetEventAction( action )
                        .SetEventLabel( label )
                       );
		}

	}

}
