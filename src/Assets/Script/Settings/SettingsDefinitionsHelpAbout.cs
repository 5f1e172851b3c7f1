/*
 * Declares the settings screen's button IDs and descriptor structs, and runs its help and about
 * pages as coroutines. HelpPage fetches the help data, rebuilds a three-level tree of category
 * buttons, item buttons and description panels, and records every node in m_HelpDescs in creation
 * order. ViewHelpItem flips one node's open state and shows or hides its direct children.
 * LocateHelpItems then walks m_HelpDescs in that order to restack the visible rows and resize the
 * scroll content. The about page and the back actions only switch pages and make no request.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using LitJson;

/**
概要：設定

BUTTON           enum     ボタンの種別
*/
public partial class Settings : MonoBehaviour
{
	// 遷移するときのコールバック
	public delegate void TransitionCallback( string _FromName, string _ToName );

	/**
	ボタンの定義
	*/
	public enum BUTTON
	{
		/// <summary>
		/// Most screens own a block of 100 with their main button on the round number and
		/// sub-actions on the following numbers; the *_START_INDEX members are bases for IDs
		/// generated at runtime, not single buttons.
		/// </summary>
		INVALID						= 0,			// 不正な値

		CLOSE						= 103,			// 閉じる

		NOTIFY						= 200,			// お知らせ
		NOTIFY_RECEIVE				= 201,			// お知らせ－通知受け取り
		NOTIFY_BACK_TO_TOP			= 202,			// お知らせ－通知受け取りからTOPに戻る
		NOTIFY_BACK_TO_NOTIFY		= 203,			// お知らせ－通知受け取りからお知らせに戻る
		NOTIFY_START_INDEX			= 3000,			// お知らせの開始インデックス(3000から9999まで)

		INQUIRY						= 300,			// お問い合わせ
		INQUIRY_ID					= 400,			// お問い合わせ－ID

		SUBSCRIPTION				= 500,			// サブスクリプション
		SUBSCRIPTION_BUY			= 501,			// サブスクリプション－購入
		SUBSCRIPTION_ABOUT			= 502,			// サブスクリプション－サブスクリプションについて
		SUBSCRIPTION_RESTORE		= 503,			// サブスクリプション－復元
		SUBSCRIPTION_BACK_TO_TOP	= 504,			// サブスクリプション－TOPに戻る
		SUBSCRIPTION_BACK_TO_SUBSCRIPTION		= 505,			// サブスクリプション－サブスクリプションに戻る
		SUBSCRIPTION_GOTO_SETTING_APP			= 506,			// サブスクリプション－端末設定アプリに飛ぶ(手動で解約の案内用)

		PAYMENT						= 600,			// 支払い
		PAYMENT_SUBSCRIPTION		= 601,			// 支払い－サブスクリプション
		PAYMENT_BUY					= 602,			// 支払い－購入
        PAYMENT_POINT               = 603,          // 支払い－ポイント支払い
        PAYMENT_BACK_TO_TOP			= 604,			// 支払い－TOPに戻る

        POINT_INFO                  = 700,          // ポイント情報
        POINT_INFO_BACK_TO_TOP		= 701,			// ポイント情報－TOPに戻る

		REGISTRATION				= 800,			// 会員登録
		REGISTRATION_REGIST			= 801,			// 会員登録－新規登録
		REGISTRATION_PRIVACY_POLICY	= 802,			// 会員登録－プライバシーポリシー
		REGISTRATION_LOGIN			= 803,			// 会員登録－ログイン
		REGISTRATION_LOGIN2			= 804,			// 会員登録－ログイン２
		REGISTRATION_FORGET_PASSWORD= 805,			// 会員登録－パスワードを忘れた場合
		REGISTRATION_SUBMIT_PASSWORD= 806,			// 会員登録－パスワード送信
		REGISTRATION_BACK_TO_REGISTRATION = 807,	// 会員登録－会員登録に戻る
		REGISTRATION_BACK_TO_LOGIN	= 808,			// 会員登録－ログインに戻る
		REGISTRATION_BACK_TO_REGISTRATION2 = 809,	// 会員登録－会員登録２に戻る
		REGISTRATION_BACK_TO_TOP	= 810,			// 会員登録－TOPに戻る
		REGISTRATION_LOGOUT1		= 811,			// 会員登録－メールアドレスとパスワード設定済みのログアウト
		REGISTRATION_LOGOUT2		= 812,			// 会員登録－メールアドレスもパスワードも設定していないログアウト
		REGISTRATION_LOGOUT3		= 813,			// 会員登録－メールアドレスを設定済み、パスワードは未設定のログアウト
		REGISTRATION_RESIGN			= 814,			// 会員登録－退会
		REGISTRATION_CHANGE_MAIL_ADDRESS = 815,		// 会員登録－メールアドレス変更
		REGISTRATION_CHANGE_PASSWORD = 816,			// 会員登録－パスワード変更
		REGISTRATION_BACK_TO_REGISTRATION3 = 817,	// 会員登録－会員登録３に戻る
		REGISTRATION_CHANGE_MAIL_ADDRESS_OK = 818,	// 会員登録－メールアドレス変更「はい」
		REGISTRATION_CHANGE_PASSWORD_OK = 819,		// 会員登録－パスワード変更「はい」
		REGISTRATION_CHANGE_PASSWORD_FORGET = 820,	// 会員登録－パスワードを忘れたからパスワード送信
		REGISTRATION_BACK_TO_REGISTRATION4 = 821,	// 会員登録－会員登録４に戻る

		PROFILE						= 900,			// プロフィール
		PROFILE_GENDER				= 901,			// プロフィール－性別
		PROFILE_BORN				= 902,			// プロフィール－生年月日
		PROFILE_PREFECTURE			= 903,			// プロフィール－お住まい
		PROFILE_JOB					= 904,			// プロフィール－お仕事
		PROFILE_NICKNAME			= 905,			// プロフィール－ニックネーム
		PROFILE_SAVE				= 906,			// プロフィール－保存
		PROFILE_BACK_TO_TOP			= 907,			// プロフィール－TOPに戻る
		PROFILE_NEXT				= 908,			// プロフィール－NEXT
		PROFILE_DECIDE				= 909,			// プロフィール－決定

		COMMENT						= 1000,			// ご意見・ご要望

		AUTO_DOWNLOAD				= 1100,			// 自動ダウンロード

		ENABLE_ON_WIFI				= 1200,			// Wi-fi接続時のみ

		PUSH_NOTIFICATION			= 1300,         // プッシュ通知
		PUSH_NOTIFICATION_BACK_TO_TOP = 1301,       // プッシュ通知－TOPに戻る

		DATA_CLEAR					= 1400,			// データ削除
		DATA_CLEAR_BACK_TO_TOP		= 1401,			// データ削除－TOPに戻る
		DATA_CLEAR_START_INDEX		= 6000,			// データ削除で使用する開始インデックス(6000から9999まで)
		DATA_CLEAR_SUM				= 1402,			// データ削除－合計サイズ確認

		HELP						= 1500,			// ヘルプ
		HELP_BACK_TO_TOP			= 1501,			// ヘルプ－TOPに戻る
		/// <summary>
		/// HelpPage gives category i the ID 5000 + i*30 and numbers its rows consecutively:
		/// category 0 is 5000, item 0 is 5001, its panel 5002, item 1 is 5003. A category uses 1 +
		/// 2 × items IDs, which fits its 30-ID slot for up to 14 items, and categories 0 to 33 stay
		/// below 6000.
		/// </summary>
		HELP_START_INDEX			= 5000,			// ヘルプの開始インデックス(5000から5999まで)

		TERM_OF_SERVICE				= 1600,			// 利用規約
		TERM_OF_SERVICE_BACK_TO_TOP	= 1601,			// 利用規約－TOPに戻る

		PRIVACY						= 1700,			// ブライバシーポリシー
		PRIVACY_BACK_TO_TOP			= 1701,			// ブライバシーポリシー－TOPに戻る

		TRADING_INFO				= 1800,			// 特定商取引法に基づく表記
		TRADING_INFO_BACK_TO_TOP	= 1801,			// 特定商取引法に基づく表記－TOPに戻る

		SETTLEMENT_INFO				= 1900,			// 資金決済法の規定に基づく表記
		SETTLEMENT_INFO_BACK_TO_TOP	= 1901,			// 資金決済法の規定に基づく表記－TOPに戻る

		ABOUT						= 2000,			// このアプリについて
		ABOUT_BACK_TO_TOP			= 2001,			// このアプリについて－TOPに戻る
	}

	/**
	ボタンの定義
	*/
	private struct ButtonDesc
	{
		public BUTTON Id;			// ボタンID
		public int Type;			// ボタンタイプ
		public string Text;			// テキスト
		public float Stride;		// 刻み
		public int UserData;		// ポインタに渡す情報

		// ボタンタイプ
		public static class TYPE
		{
			/// <summary>
			/// Type holds these plain int constants rather than an enum, so any int compiles; 0 to
			/// 7 are the defined kinds.
			/// </summary>
			public const int TEXT = 0, DEFAULT_LINK = 1, NOTIFY = 2, TOGGLE = 3, DISPTEXT = 4, UUID = 5, BRIGHT_SLIDER = 6, BUTTON = 7;
		}

		/// <summary>
		/// UserData defaults to 0, so callers pass it only when a button needs it.
		/// </summary>
		public ButtonDesc( BUTTON _Id, int _Type, string _Text, float _Stride, int _UserData = 0 )
		{
			Id = _Id;
			Type = _Type;
			Text = _Text;
			Stride = _Stride;
			UserData = _UserData;
		}
	}

	/**
	お知らせの定義
	*/
	private struct NotifyDesc
	{
		public BUTTON ButtonId;		// ボタンのID
		public int NoticeId;		// お知らせID

		public NotifyDesc( BUTTON _ButtonId, int _NoticeId )
		{
			ButtonId = _ButtonId;
			NoticeId = _NoticeId;
		}
	}

	/**
	ユーザーの定義
	*/
	private struct UserDesc
	{
		public int Id;				// ユーザーNo
		public string Device;		// 端末情報
		public int Platform;		// 1: android, 2:ios

		public UserDesc( int _Id, string _Device, int _Platform )
		{
			Id = _Id;
			Device = _Device;
			Platform = _Platform;
		}
	}

	//----------------------------------------------------------
	// データ削除

	private struct DataDesc
	{
		public int Id;			// 番号(0-99)
		/// <summary>
		/// long, so sizes above about 2 GB still fit in bytes.
		/// </summary>
		public long SizeBytes;	// サイズ(バイト)
		public string Name;		// 名称

		public DataDesc( int _Id, long _SizeBytes, string _Name )
		{
			Id = _Id;
			SizeBytes = _SizeBytes;
			Name = _Name;
		}
	}

	//----------------------------------------------------------
	// ヘルプ

	// ヘルプの定義
	private struct HelpDesc
	{
		public int ButtonId;					// ボタンID
		/// <summary>
		/// ParentButtonId is -1 for categories, the category's ID for items, and the item's ID for
		/// panels.
		/// </summary>
		public int ParentButtonId;				// 親ボタンID
		/// <summary>
		/// The list stores copies of this struct, so changing OpenState means writing a new
		/// HelpDesc back at its index, as ViewHelpItem does.
		/// </summary>
		public bool OpenState;					// 開閉状態(true:開いている false:閉じている)
		/// <summary>
		/// m_Stride1 for category and item rows, the measured text height for panels;
		/// LocateHelpItems reads it only for panels.
		/// </summary>
		public float OpenHeight;				// 開いた時サイズ
		public GameObject Target;				// 対象アイテム
		/// <summary>
		/// 0 category, 1 item, 2 panel. Items are children of their category's GameObject and
		/// panels of their item's, which ViewHelpItem relies on.
		/// </summary>
		public int Level;						// レベル

		public HelpDesc( int _ButtonId, int _ParentButtonId, bool _OpenState, float _OpenHeight, GameObject _Target, int _Level )
		{
			ButtonId = _ButtonId;
			ParentButtonId = _ParentButtonId;
			OpenState = _OpenState;
			OpenHeight = _OpenHeight;
			Target = _Target;
			Level = _Level;
		}
	}

	//-------------------------------------------------------
	// ヘルプ画面の制御

	/**
	ヘルプページの更新
	*/
	private IEnumerator HelpPage()
	{
		// The loading sign and the switch to HelpPage happen before the request; HideLoadingSign
		// runs once the request has finished.
		ShowLoadingSign( m_PageMoveDuration, m_SettingSize.x, 0f, 0f, 0f );
		Transition( "TopPage", "HelpPage", false, null );
		// The using block disposes the connection when it ends, including through the yield break
		// on error.
		using ( ApiConnectionBase api = new ApiConnectionBase( "help", "GET", null, "HelpPage", ApiConnection.RETRY_MODE.NO_RETRY_AND_GOTO_TOP ) )
		{
			// 通信まち表示しつつ、通信に成功するまで待つ
			yield return api;
			HideLoadingSign();

			// エラー
			if ( api.IsError() )
			{
				// On error nothing is rebuilt, and the layout and link calls after the block are
				// not reached.
				ClenaupOnError();
				yield break;
			}

			// ヘルプのアイテム基準にする
			GameObject _ScrollView = transform.FindChild( "Mask/HelpPage/ScrollView" ).gameObject;
			// The scroll view fills the settings height below the header.
			float _ScrollViewHeight = m_SettingSize.y - m_HeaderHeight;
			_ScrollView.GetComponent<RectTransform>().sizeDelta = new Vector2( m_SettingSize.x, _ScrollViewHeight );
			GameObject _Content = _ScrollView.transform.FindChild( "Content" ).gameObject;
			// Scroll back to the top before the old rows are removed.
			_Content.GetComponent<RectTransform>().anchoredPosition = new Vector2( 0, 0 );
			foreach ( Transform _Transform in _Content.transform )
			{
				// Unity defers Destroy to the end of the frame; clearing m_HelpDescs right after
				// keeps the old rows out of every later lookup and layout pass.
				GameObject.Destroy( _Transform.gameObject );
			}
			m_HelpDescs.Clear();

			// 再帰的に作成する
			float _y = 0f;
			// Each category has "title" and a "helps" array whose entries have "title" and
			// "description".
			JsonData _Items = api.GetJsonData()["help_categories"];
			int _ButtonId = (int)BUTTON.HELP_START_INDEX;
			for ( int i = 0; i < _Items.Count; i++ )
			{
				// タイトル名作成
				_ButtonId = (int)BUTTON.HELP_START_INDEX + ( i * 30 );
				Transform _ButtonTransform = PrefabUtil.Create( "prefab/SettingsHelpButton", _Content.transform, false );
				_ButtonTransform.GetComponent<RectTransform>().sizeDelta = new Vector2( m_SettingSize.x + 10, 142 );
				_ButtonTransform.name = "_" + _ButtonId;
				RectTransform _ImageRectTransform = _ButtonTransform.FindChild( "Image" ).gameObject.GetComponent<RectTransform>();
				_ImageRectTransform.anchoredPosition = new Vector2( -70, -35 );
				// A z-only quaternion with z = -w turns the arrow about 90 degrees clockwise.
				_ImageRectTransform.rotation = new Quaternion( 0f, 0f, -0.7f, 0.7f );
				_ImageRectTransform.localScale = new Vector3( 0.8f, 0.8f, 1f );
				// These red/white colors are replaced by LocateHelpItems(-1) at the end, which
				// gives closed categories a white background with red text.
				_ButtonTransform.GetComponent<Image>().color = Color.red;
				Transform _TextTransform = _ButtonTransform.FindChild( "Text" );
				_TextTransform.GetComponent<Text>().fontSize = m_ContentFontSize;
				_TextTransform.GetComponent<Text>().text = _Items[i].GetString( "title", string.Empty );
				_TextTransform.GetComponent<Text>().color = Color.white;
				_TextTransform.GetComponent<RectTransform>().anchoredPosition = new Vector2( 25, 0 );
				_TextTransform.GetComponent<RectTransform>().sizeDelta = new Vector2( m_SettingSize.x - 20, m_Stride2 );
				// Casting gives BUTTON values with no named member, which C# allows, so generated
				// IDs go through the same event path as named buttons.
				AddButtonEvent( _ButtonTransform.GetComponent<Button>(), (BUTTON)_ButtonId );
				// The arrow ignores raycasts, so taps on it reach the button.
				_ButtonTransform.FindChild( "Image" ).GetComponent<Image>().raycastTarget = false;
				_y -= m_Stride1;
				m_HelpDescs.Add( new HelpDesc( _ButtonId, -1, false, m_Stride1, _ButtonTransform.gameObject, 0 ) ); // レベル0

				// はじめに作成した親ボタンのID
				int _ParentButtonId = _ButtonId;
				// The first item gets the category ID + 1.
				_ButtonId++;
				// 項目名作成
				JsonData _Helps = _Items[i]["helps"];
				float _OffsetY = 0f;
				for ( int j = 0; j < _Helps.Count; j++ )
				{
					// Parented to the category button, so its anchoredPosition is local to that
					// button and it is hidden along with it.
					Transform _SubButtonTransform = PrefabUtil.Create( "prefab/SettingsHelpButton", _ButtonTransform, false );
					_SubButtonTransform.GetComponent<RectTransform>().sizeDelta = new Vector2( m_SettingSize.x + 10, 142 );
					// Hidden until ViewHelpItem opens the category.
					_SubButtonTransform.gameObject.SetActive( false ); // 最初は隠しておく
					_SubButtonTransform.name = "_" + _ButtonId;
					RectTransform _SubImageRectTransform = _SubButtonTransform.FindChild( "Image" ).gameObject.GetComponent<RectTransform>();
					_SubImageRectTransform.anchoredPosition = new Vector2( -70, -35 );
					_SubImageRectTransform.rotation = new Quaternion( 0f, 0f, -0.7f, 0.7f );
					_SubImageRectTransform.localScale = new Vector3( 0.8f, 0.8f, 1f );
					_SubButtonTransform.GetComponent<Image>().color = Color.gray;
					Transform _SubTextTransform = _SubButtonTransform.FindChild( "Text" );
					_SubTextTransform.GetComponent<Text>().fontSize = 40;
					_SubTextTransform.GetComponent<Text>().text = _Helps[j].GetString( "title", string.Empty );
					_SubTextTransform.GetComponent<Text>().color = Color.white;
					_SubTextTransform.GetComponent<RectTransform>().sizeDelta = new Vector2( m_SettingSize.x - 180, m_Stride3 );
					AddButtonEvent( _SubButtonTransform.GetComponent<Button>(), (BUTTON)_ButtonId );
					_SubButtonTransform.FindChild( "Image" ).GetComponent<Image>().raycastTarget = false;
					_y -= m_Stride1;
					m_HelpDescs.Add( new HelpDesc( _ButtonId, _ParentButtonId, false, m_Stride1, _SubButtonTransform.gameObject, 1 ) ); // レベル1
					_ButtonId++;
					// 項目内容作成
					Transform _Panel = PrefabUtil.Create( "prefab/SettingsHelpText", _SubButtonTransform, false );
					_Panel.gameObject.SetActive( false ); // 最初は隠しておく
					// Width is set before preferredHeight is read because wrapped text height
					// depends on width; the zero height is replaced once measured.
					_Panel.GetComponent<RectTransform>().sizeDelta = new Vector2( m_SettingSize.x - 40, 0f );
					_Panel.name = "_" + _ButtonId;
					Text _Text = _Panel.GetComponent<Text>();
					_Text.text = _Helps[j].GetString( "description", string.Empty );
					float _Height = _Text.preferredHeight;
					_Panel.GetComponent<RectTransform>().sizeDelta = new Vector2( m_SettingSize.x - 40, _Height );
					_y -= _Height;
					// _ButtonId - 1 is the item just added, so the panel's parent ID is its
					// item's.
					m_HelpDescs.Add( new HelpDesc( _ButtonId, ( _ButtonId - 1 ), false, _Height, _Panel.gameObject, 2 ) ); // レベル2
					_ButtonId++;
					// 全体の高さを更新する
					_OffsetY += m_Stride1 + _Height;
				}
			}
		}

		// Lays out the freshly built, all-collapsed list: only categories are active, so the
		// content height is categories × m_Stride1 + 50.
		LocateHelpItems( -1 );
		LinkManager.instance.finishLink();
		InvalidCoroutine();
	}

	/**
	ヘルプページの戻る
	*/
	private IEnumerator HelpPageBackToTop()
	{
		Transition( "HelpPage", "TopPage", true, null );
		InvalidCoroutine();
		yield break;
	}

	/**
	ヘルプ項目を開く
	*/
	private IEnumerator ViewHelpItem( int _Id )
	{
		// _Id must match an entry built by HelpPage; the search keeps the first match.
		int _PushIndex = -1; // 押されたボタンインデックス

		// ボタンを探す
		for ( int i = 0; i < m_HelpDescs.Count; i++ )
		{
			if ( m_HelpDescs[ i ].ButtonId == _Id )
			{
				_PushIndex = i;
				break;
			}
		}

		HelpDesc _PushHelpDesc = m_HelpDescs[ _PushIndex ];

		// 子を持つオブジェクトを探す
		List<GameObject> _ChildTransforms = new List<GameObject>();
		for ( int i = 0; i < m_HelpDescs.Count; i++ )
		{
			// Matching on the GameObject parent collects a category's items, or an item's single
			// panel; category targets sit under Content, so they never match.
			if ( _PushHelpDesc.Target == m_HelpDescs[ i ].Target.transform.parent.gameObject )
			{
				_ChildTransforms.Add( m_HelpDescs[ i ].Target );
			}
		}

		// 子の表示状態を切り替える
		for ( int i = 0; i < _ChildTransforms.Count; i++ )
		{
			// Children take the opposite of the current state, so a closed node opens. Closing a
			// category hides only its items; each panel keeps its own active flag and its item
			// keeps OpenState, so reopening the category restores them.
			_ChildTransforms[ i ].gameObject.SetActive( !_PushHelpDesc.OpenState );
		}

		// 状態を更新する
		m_HelpDescs[ _PushIndex ] = new HelpDesc( _PushHelpDesc.ButtonId, _PushHelpDesc.ParentButtonId, !_PushHelpDesc.OpenState, _PushHelpDesc.OpenHeight, _PushHelpDesc.Target, _PushHelpDesc.Level );

		// 全体のオブジェクトを再配置する
		LocateHelpItems( _PushIndex );

		InvalidCoroutine();
		yield break;
	}

	/**
	ヘルプ項目の再配置
	*/
	private void LocateHelpItems( int _PushIndex )
	{
		// _y totals the visible row heights in Content; _ChildPosY is the next item offset inside
		// the current category button, since children are placed relative to their parent.
		float _y = 0f;
		float _ChildPosY = 0f;

		// 再配置する
		for( int i = 0; i < m_HelpDescs.Count; i++ )
		{
			HelpDesc _HelpDesc = m_HelpDescs[ i ];

			// 非アクティブは、処理しない
			if ( !_HelpDesc.Target.activeSelf )
			{
				// Inactive rows take no space; walking in creation order keeps every category
				// followed by its own items and panels.
				continue;
			}

			// An open row gets a red background with white text and arrow; a closed one the
			// reverse.
			var _ActiveColor = _HelpDesc.OpenState ? Color.red : Color.white;
			var _PassiveColor = _HelpDesc.OpenState ? Color.white : Color.red;

			if ( _HelpDesc.Level == 0 )
			{
				// レベル0
				_ChildPosY = m_PaymentLoadingSignPositionY;
				_HelpDesc.Target.GetComponent<RectTransform>().anchoredPosition = new Vector2( 0, _y );
				_HelpDesc.Target.GetComponent<Image>().color = _ActiveColor;
				_HelpDesc.Target.transform.FindChild( "Text" ).GetComponent<Text>().color = _PassiveColor;
				// ヘルプの矢印の色を変える
				_HelpDesc.Target.transform.FindChild( "Image" ).GetComponent<Image>().color = _PassiveColor;
				// _y also drops for items and panels inside open categories, so the Content height
				// covers nested rows too.
				_y -= m_Stride1;
			}
			else if ( _HelpDesc.Level == 1 )
			{
				// レベル1
				_HelpDesc.Target.GetComponent<RectTransform>().anchoredPosition = new Vector2( 0, _ChildPosY );
				// ヘルプの矢印の色を変える
				_HelpDesc.Target.transform.FindChild( "Image" ).GetComponent<Image>().color = _PassiveColor;
				_y -= m_Stride1;
				_ChildPosY -= m_Stride1;
			}
			else if ( _HelpDesc.Level == 2 )
			{
				// レベル2
				if ( _HelpDesc.Target.transform.parent.gameObject.activeSelf )
				{
					_HelpDesc.Target.GetComponent<RectTransform>().anchoredPosition = new Vector2( 0, m_PaymentLoadingSignPositionY );
					_y -= _HelpDesc.OpenHeight;
					_ChildPosY -= _HelpDesc.OpenHeight;
				}
			}
		}

		// スクロールを引き延ばす
		GameObject _ScrollView = transform.FindChild( "Mask/HelpPage/ScrollView" ).gameObject;
		GameObject _Content = _ScrollView.transform.FindChild( "Content" ).gameObject;
		// With m_Stride1 = 150, two closed categories give _y = -300 and a height of 350; opening
		// one with three items gives _y = -750 and a height of 800.
		_Content.GetComponent<RectTransform>().sizeDelta = new Vector2( m_SettingSize.x, (-_y) + 50 ); // 少し余裕を持たせる
	}

	//-------------------------------------------------------
	// このアプリについて画面の制御

	/**
	このアプリについてページの更新
	*/
	private IEnumerator AboutPage()
	{
		// No request is made; the page is switched to as it is.
		Transition( "TopPage", "AboutPage", false, null );
		LinkManager.instance.finishLink();
		InvalidCoroutine();
		yield break;
	}

	/**
	このアプリについて画面の戻る
	*/
	private IEnumerator AboutBackToTop()
	{
		// Same as AboutPage with the page names swapped and the flag set to true, as in
		// HelpPageBackToTop.
		Transition( "AboutPage", "TopPage", true, null );
		LinkManager.instance.finishLink();
		InvalidCoroutine();
		yield break;
	}
}
