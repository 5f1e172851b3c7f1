/*
 * Runs the startup sequence behind the splash screen. It hides the splash image, then chains
 * network coroutines that either register a new user or refresh an existing user's hash key, fetch
 * user info and continue to confirmVersion, while a parallel coroutine waits for a GCM
 * registration id. Every step is started through ExecCoroutine under a name, so restarting a step
 * stops the earlier run with that name. Failures go to errorDialog, which waits for any shown
 * SystemDialog to close and then restarts the step matching its CONNECT_TAG. isCallRegisterId is
 * shared by the GCM callback and the coroutines that wait on it (-1 idle, 0 waiting, 1 id
 * received), and launchMain runs once to hide the loading modal, turn the background white, handle
 * a pending URL scheme and finally set isSplashEnd.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using CALLEVEL;
using Object = UnityEngine.Object;
using Hashtable = System.Collections.Hashtable;

/// <summary>
/// スプラッシュ画面.
/// </summary>
[RequireComponent( typeof( UnityEngine.UI.Image ) )]
public partial class SplashActivity : MonoBehaviour {

	/// <summary>デバック用タグ</summary>
	private const string	TAG						= "SplashActivity";

	/// <summary>デバック用タグ</summary>
	private const string	TAGd					= TAG + " - ";

	/// <summary>接続時のタイムアウト時間（秒）</summary>
	private const float TIMEOUT						= 5f;

	/// <summary>接続時のタイムアウト時間（秒）GCM登録用</summary>
	private const float TIMEOUT_GCM					= 10f;

	/// <summary>接続時のタイムアウト時間（秒）IAP用</summary>
	public const float TIMEOUT_IAP					= 60f;
	
	/// <summary>
	/// 接続時のタグ
	/// </summary>
	private enum CONNECT_TAG {
		/// <summary>
		/// Each tag picks which step errorDialog restarts: ERROR_CONFIRM_VERSION reruns
		/// confirmVersion, ERROR_SEND_GCM reruns sendGCMID, and ERROR_USER_REGISTER (or any other
		/// value) reruns the whole chain from userRegister.
		/// </summary>
		ERROR_USER_REGISTER = 0,
		ERROR_CONFIRM_VERSION,
		ERROR_SEND_GCM,
	}

	//---------------------------------------------------------------

	/// <summary>起動時処理フラグ</summary>
	private bool isLaunchExec_ = false;

	/// <summary>MainActivity</summary>
	private GameObject mainActivity = null;

	//---------------------------------------------------------------

	/// <summary>キーコールバック対象処理とコルーチンの辞書</summary>
	private Dictionary<string, IEnumerator> coroutine_ = new Dictionary<string, IEnumerator>();

	//---------------------------------------------------------------

	/// <summary>URLスキーム</summary>
	public static bool		isEnableUrlScheme		= false;
	/// <summary>
	/// URL to open once startup ends; launchMain falls back to UserManager.getUrlScheme() when this
	/// is empty, and resets it to empty after passing it to LinkManager.
	/// </summary>
	public static string	openUrl					= string.Empty;

	//---------------------------------------------------------------

	/// <summary>初回起動時のスプラッシュコルーチン終了フラグ</summary>
	public static bool		isSplashEnd				= false;

	//---------------------------------------------------------------

	/// <summary>OnExit 二度押し防止</summary>
	private bool isStarted = false;

	//---------------------------------------------------------------

	/// <summary>GCM登録の完了チェック</summary>
	private int isCallRegisterId = -1;

	//---------------------------------------------------------------
	// コンストラクタ.
	//---------------------------------------------------------------
	public SplashActivity() {}

	//---------------------------------------------------------------
	// 初期化時に呼ばれます.
	//---------------------------------------------------------------
	private void Awake() {
		using( TimeLog tl = new TimeLog( "Splash.Awake" ) ) {
			float sec = Time.realtimeSinceStartup;			

			// Static flags outlive this object, so they are reset for each new splash; isSplashEnd
			// stays false until the end of launchMain, and changeFps stays off until launchMain
			// turns it back on.
			isEnableUrlScheme	= false;
			isSplashEnd			= false;
			GaltaZa.instance.changeFps	= false;

			//---------------------------------------------------------------

			// スプラッシュ画像を非表示にしてバックグラウンドカラーを黒にする
			SetBackgroundColor( new Color32( 0, 0, 0, 0 ), new Color32( 0, 0, 0, 0 ) );

			//---------------------------------------------------------------

			// 設定
			Transform trCanvas = GameObject.Find("Main Camera/SettingsCanvas").transform;
			Canvas canvas = trCanvas.GetComponent<Canvas>();
			// Any existing Settings object under SettingsOffset is destroyed immediately, so it is
			// already gone when Start runs.
			Transform trSettings = canvas.transform.Find( "SettingsOffset/Settings" );
			if( trSettings != null ) {
				GameObject.DestroyImmediate(trSettings.gameObject);
				trSettings = null;
			}

			//---------------------------------------------------------------

			// MainActivityを取得してnon-activeにする
			mainActivity = GameObject.Find("activity_main");
			// The main activity stays inactive during the splash; requestGCMID reactivates it, or
			// opens the MAGAZINE scene when no activity_main object was found.
			if( mainActivity != null ) {
				mainActivity.SetActive( false );
			}
			//---------------------------------------------------------------

			Util.sendPnote();
			// 戻るボタンの管理
			LinkManager.instance.SetOtherActivity( LinkManager.Scene.SPLASH );
			// External back-key control stays enabled through the splash and is switched off again
			// in launchMain.
			LinkManager.instance.SetEnableExternalControlBackKey( true );
		}
	}

	private void OnDestroy() {
		// Restores the white camera background even if this object is destroyed before launchMain
		// runs.
		RemoveSplashImage();
	}

	//---------------------------------------------------------------
	// 初回起動時に呼ばれます.
	//---------------------------------------------------------------
	private IEnumerator Start() {
		using( TimeLog tl = new TimeLog( "Splash.Start" ) ) {
			// OnExitを二度押し
			if( isStarted ) {
				yield break;
			}

			isStarted = true;

			// 不要なので削除しておく
			GameObject boot_modal = GameObject.Find("Boot Camera/Canvas/Top/ModalLoadingSign");
			if( boot_modal != null ) {
				GameObject.DestroyImmediate( boot_modal );
				boot_modal = null;
			}

			//---------------------------------------------------------------

			ModalLoadingSign.Show( false, 100 );

			// A build that Unity reports as not genuine quits here, before any network work
			// starts.
			if( !Application.genuine ) {
				Application.Quit();
				yield break;
			}

			//---------------------------------------------------------------

			NoahManager.instance.connectAndCommit();

			//---------------------------------------------------------------

			ExecCoroutine( "userRegister"	, userRegister() );

			string res = Util.checkPlayServices();
			
			// Only the exact string "true" starts the GCM wait; with any other result registration
			// goes on alone, and isCallRegisterId stays -1, so later waits on it end at once.
			if( res == "true" )
			{
				ExecCoroutine( "waitGCMID"	, waitGCMID() );
			}
		}
	}

	/// <summary>
	/// ユーザーを登録.
	/// </summary>
	private IEnumerator userRegister() {
		// A user id of 0 means no account yet, so a QA check and a register request run first;
		// otherwise only the hash key is refreshed. Both paths end in getUserInfo.
		using( TimeLog tl = new TimeLog( "Splash.userRegister" ) ) {
			// 新規会員登録処理 
			if (UserManager.getUserID() == 0) {

				// 初アクセス時
				NetworkRequest.Api.SetTimeoutSeconds( 30f );
				// The QA check comes first so the QA server choice is passed to both UserManager
				// and ApiConnectionBase before the register request is opened.
				using( QaConnection con = new QaConnection() ) {
					yield return con;

					// エラー
					if( con.IsError() == true || con.res == null ) {
						// An error or a null response counts as failure; the whole chain restarts
						// from userRegister after the dialog closes.
						ExecCoroutine( "error", errorDialog( CONNECT_TAG.ERROR_USER_REGISTER ) );
						yield break;
					}

					// QA用サーバに接続するか
					if( con.res.isQaMode ) {
						UserManager.setConnectsToQAServer( true );
					} else {
						UserManager.setConnectsToQAServer( false );
					}
					ApiConnectionBase.setQAServer( con.res.isQaMode );

					NetworkRequest.Api.SetTimeoutSeconds( 30f );
					// On success the hash key is set before the user id, in the order the
					// scrambling comments below describe, and only then does getUserInfo start.
					using( UserRegisterConnection con2 = new UserRegisterConnection() ) {
						yield return con2;

						// エラー
						if( con2.IsError() == true || con2.res == null ) {
							ExecCoroutine( "error", errorDialog( CONNECT_TAG.ERROR_USER_REGISTER ) );
							yield break;
						}

						// データスクランブルを初期化する
						// セキュリティまわりなので、ネットワーク通信ルートだけで、他の箇所からはコールしないように。
						UserManager.setHashKey( con2.res.hashKey );

						// データのスクランブル化。
						UserManager.setUserID( con2.res.userId );

						ExecCoroutine( "getUserInfo", getUserInfo() );
					}
				}


			} else {
				// 既会員（ハッシュキー更新）
				ExecCoroutine( "updateHashKey", updateHashKey() );
			}
		}
	}

	/// <summary>
	/// ハッシュキーを更新.
	/// </summary>
	private IEnumerator updateHashKey() {
		// A failure here uses ERROR_USER_REGISTER, so the retry goes back through userRegister,
		// which takes this branch again while the stored user id is nonzero.
		using( TimeLog tl = new TimeLog( "Splash.updateHashKey" ) ) {
			NetworkRequest.Api.SetTimeoutSeconds( 30f );
			using( UserHashKeyConnection con = new UserHashKeyConnection() ) {
				yield return con;

				// エラー
				if( con.IsError() == true || con.res == null ) {
					ExecCoroutine( "error", errorDialog( CONNECT_TAG.ERROR_USER_REGISTER ) );
					yield break;
				}

				// データスクランブルの初期化。
				UserManager.setHashKey( con.res.hashKey );

				ExecCoroutine( "getUserInfo", getUserInfo() );
			}
		}
	}

	/// <summary>
	/// ユーザー情報を取得.
	/// </summary>
	private IEnumerator getUserInfo() {
		using( TimeLog tl = new TimeLog( "Splash.getUserInfo" ) ) {
			NetworkRequest.Api.SetTimeoutSeconds( 30f );
			using( UserConnection con = new UserConnection() ) {
				yield return con;

				// エラー
				if( con.IsError() == true || con.res == null ) {
					ExecCoroutine( "error", errorDialog( CONNECT_TAG.ERROR_USER_REGISTER ) );
					yield break;
				}

				// Sends the 001_apptop screen view with the user type and gender from this
				// response before moving on to the version check.
				GAManager.instance.sendScreenView( "001_apptop" , con.res.userType , con.res.gender );

				ExecCoroutine( "confirmVersion", confirmVersion() );
			}
		}
	}

	//---------------------------------------------------------------

	public void OnPostExecute(string id)
	{
		// Reached by name through the strings passed in waitGCMID; the state moves from 0 to 1
		// only while waitGCMID is waiting, so a late callback leaves -1 untouched, but the id is
		// stored either way.
		if( isCallRegisterId == 0 ) {
			isCallRegisterId = 1;
		}

		UserManager.setGCMRegistrationID( id );
	}
	//---------------------------------------------------------------

	/// <summary>
	/// GCMIDの登録チェック待ち.
	/// </summary>
	private IEnumerator waitGCMID() {
		isCallRegisterId = 0;

		// Passes this GameObject's name and "OnPostExecute" so the result comes back to
		// OnPostExecute above.
		Util.getGcmResistrationId(this.name, "OnPostExecute");

		float	timeout	= 0f;
		// Polls every frame until the callback sets 1 or the summed Time.deltaTime passes
		// TIMEOUT_GCM; at 60 fps that is about 600 frames.
		while( isCallRegisterId == 0 ) {
			timeout += Time.deltaTime;
			if( timeout > TIMEOUT_GCM ) {
				break;
			}

			yield return null;
		}
		// Returning to -1 releases sendGCMID and the end of launchMain, which both wait for that
		// value.
		isCallRegisterId = -1;
	}

	/// <summary>
	/// GCMID登録.
	/// </summary>
	private IEnumerator requestGCMID() {
		using( TimeLog tl = new TimeLog( "Splash.requestGCMID" ) ) {
			// Shows the main screen before the Play services check, using the MAGAZINE scene when
			// no activity_main object was found.
			if( mainActivity != null ) {
				mainActivity.SetActive( true );
			} else {
				LinkManager.instance.execActivity( LinkManager.Scene.MAGAZINE, -1, null );
			}

			yield return null;

			while( true ) {
				string res = Util.checkPlayServices();

				// Any result other than "true" or "false" waits one second and asks whether to
				// check again; No sends the GCM id at once, Yes loops back to a new check.
				if( res == "true" || res == "false" ) {
					break;
				}

				yield return new WaitForSeconds( 1f );

				bool isDialogEnd = false;
				bool isDialogRetry = false;
				SystemDialog.ShowDialogConfirm( new SystemDialog.DialogConfirm(){
					Text = "Google Play開発者サービス\n\n再度チェックしますか？\nGoogle Play 開発者サービスが\n更新されていない場合、\nマガポケのPUSH通知がアプリの設定に\n関わらず受け取ることができません。\nその他、Google Playに関わるサービスが\nご利用になれない可能性があります。",
					ActionNo = delegate() {
						SystemDialog.HideWithCallback( delegate() {
							isDialogEnd = true;
							isDialogRetry = false;
						}, true );
					},
					ActionYes = delegate() {
						SystemDialog.HideWithCallback( delegate() {
							isDialogEnd = true;
							isDialogRetry = true;
						}, true );
					},
				}, 550, 900 );

				// Holds here until either button's hide callback sets isDialogEnd.
				yield return new WaitWhile( () => {return (isDialogEnd == false);} );

				if( isDialogRetry == false ) {
					ExecCoroutine( "sendGCMID", sendGCMID() );
					yield break;
				}
			}

			ExecCoroutine( "sendGCMID", sendGCMID() );
		}
	}

	/// <summary>
	/// GCMIDをサーバーに送信.
	/// </summary>
	private IEnumerator sendGCMID() {
		using( TimeLog tl = new TimeLog( "Splash.sendGCMID" ) ) {

			// Waits for waitGCMID to finish or time out, so the id read below is whatever arrived
			// in that window.
			while( isCallRegisterId != -1 ) {
				yield return null;
			}

			string regId = UserManager.getGCMRegistrationID();
		
			// No id means nothing to send, so startup goes straight to launchMain.
			if(string.IsNullOrEmpty(regId))
			{
				ExecCoroutine( "launchMain", launchMain() );
				yield break;
			}

			using( UserRegidConnection con = new UserRegidConnection( regId ) ) {
				yield return con;

				// エラー
				if( con.IsError() == true ) {
					// A failed send reruns only sendGCMID after the dialog closes, not the
					// registration chain.
					ExecCoroutine( "error", errorDialog( CONNECT_TAG.ERROR_SEND_GCM ) );
					yield break;
				}
			}

			ExecCoroutine( "launchMain", launchMain() );
		}

	}

	/// <summary>
	/// MainActivityの起動処理（遅延するならここを遅延させる）
	/// </summary>
	private IEnumerator launchMain() {
		using( TimeLog tl = new TimeLog( "Splash.launchMain" ) ) {
			// More than one path can start this coroutine, so isLaunchExec_ lets the body run only
			// once.
			if( isLaunchExec_ == true ) {
				yield break;
			}
			isLaunchExec_ = true;

			yield return null;

			FoxPlugin.sendConversion( "default" );
			FoxPlugin.sendStartSession();

			yield return null;

			// モーダルを隠す
			ModalLoadingSign.Hide();

			// スプラッシュ画像を非表示にしてバックグラウンドカラーを白にする
			RemoveSplashImage();

			// URLスキームが有効になる
			isEnableUrlScheme = true;

			// 戻るボタンの管理
			LinkManager.instance.SetEnableExternalControlBackKey( false );

			//------------------------------------------------------

			// 起動用URLスキーム空でなければタグを送る
			if( string.IsNullOrEmpty( openUrl ) ) {
				openUrl	= UserManager.getUrlScheme();	
			}
			// A pending URL is handed to LinkManager and cleared so it is not handled twice;
			// IAPManager.CheckInitSystem runs only in this case.
			if( string.IsNullOrEmpty( openUrl ) == false ) {
				LinkManager.instance.onOpenURL( openUrl );
				openUrl	= string.Empty;

				IAPManager.instance.CheckInitSystem();
			}

			GaltaZa.instance.changeFps	= true;
		}

		// Outside the TimeLog block, isSplashEnd is set only after any GCM wait has ended; each
		// yield of false simply resumes on the next frame.
		while( isCallRegisterId != -1 ) {
			yield return false;
		}
		isSplashEnd = true;
	}

	/// <summary>
	/// エラーダイアログの表示.
	/// </summary>
	/// <param name="tag">Tag.</param>
	private IEnumerator errorDialog( CONNECT_TAG tag ) {

		// Waits until no SystemDialog is showing, plus one more frame, before restarting a step.
		while( SystemDialog.IsShow() ) {
			yield return null;
		}
		yield return null;

		// ここで一度削除しておくと、ラッピング表示がなくて嫌だけど、二重通信を防ぐためには必要
		RemoveCoroutine( "error" );

		switch( tag ) {
		case CONNECT_TAG.ERROR_CONFIRM_VERSION:
			ExecCoroutine( "confirmVersion", confirmVersion() );
			break;
		case CONNECT_TAG.ERROR_SEND_GCM:
			ExecCoroutine( "sendGCMID", sendGCMID() );
			break;
		case CONNECT_TAG.ERROR_USER_REGISTER:
		default:
			ExecCoroutine( "userRegister", userRegister() );
			break;
		}
	}

	/// <summary>
	/// 指定の名前を持ったコルーチンを削除する.
	/// </summary>
	/// <param name="name">Name.</param>
	private void RemoveCoroutine( string name ) {
		// A missing or null entry is skipped; a stopped entry keeps its key with a null value.
		if( coroutine_.ContainsKey( name ) == true ) {
			if( coroutine_[name] != null ) {
				StopCoroutine( coroutine_[name] );
				coroutine_[name] = null;
			}
		}
	}

	/// <summary>
	/// 指定の名前でコルーチンを実行する.
	/// </summary>
	/// <param name="name">Name.</param>
	/// <param name="job">Job.</param>
	private void ExecCoroutine( string name, IEnumerator job ) {
		// Stopping any earlier job under the same name first keeps at most one tracked coroutine
		// per name; for example, a second getUserInfo start cancels the first.
		RemoveCoroutine( name );
		coroutine_[name] = job;
		StartCoroutine( coroutine_[name] );
	}


	/// <summary>
	/// スプラッシュ画像を非表示にしてバックグラウンドカラーを白にする
	/// </summary>
	public void RemoveSplashImage() {
		// The camera turns white and this object's Image becomes fully transparent, hiding the
		// splash picture.
		SetBackgroundColor( new Color32( 255, 255, 255, 255 ), new Color32( 0, 0, 0, 0 ) );
	}

	/// <summary>
	/// 色を指定する.
	/// </summary>
	/// <param name="col">Col.</param>
	private void SetBackgroundColor( Color32 col, Color32 col2 ) {
		// バックグラウンドカラー
		GameObject camobj = GameObject.Find( "Main Camera" );
		// col sets the camera background and col2 sets this object's Image color; a missing camera
		// or Image is skipped.
		if( camobj != null ) {
			Camera cam = camobj.GetComponent<Camera>();
			if( cam != null ) {
				cam.backgroundColor = col;
			}
		}

		// 自分自体のカラー
		if( gameObject != null ) {
			UnityEngine.UI.Image imgObj = gameObject.GetComponent<UnityEngine.UI.Image>();
			if( imgObj != null ) {
				imgObj.color = col2;
			}
		}
	}
}
