/*
 * Routes the app between its screens ("activities"): canvases under the top canvas, or the
 * Settings object under its own canvas, looked up by name through GetActivityName. Custom-scheme
 * URLs from onOpenURL, from the app resuming or from event records pass through whichScene,
 * whichActivity and parseParam into launchActivity. launchActivity clears canvases and calls
 * execActivity. execActivity pushes the scene being left onto m_SceneStack, switches mNowScene and
 * builds or configures the prefab. SetActivityEnd, driven by the back key, pops that stack to
 * rebuild, hide or destroy screens.
 */
using System.IO;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using DG.Tweening;
using CALLEVEL;

//-------------------------------------------------------------------------
// 遷移管理です
//-------------------------------------------------------------------------
public class LinkManager : MonoBehaviour
{
    private const string TAG = "LinkManager";
    private const string TAGd = "LinkManager - ";

    //----------------------------------------
    // 統合版 enum
    //----------------------------------------
    // 遷移先アクティビティ
    public enum Host
    {
        MAIN,               // MainActivity
        BOOKSHELF_EPISODE,  // TitleActivity(本棚)
        STORE_EPISODE,      // TitleActivity(バックナンバー)
        POINT_PURCHASE,     // ポイント購入
        EVENT,              // 特集記事
        VIEWER,             // アクティビティビューア
        SETTING,            // 設定
        LOUNGE,             // ラウンジ
        /// <summary>
        /// whichActivity returns NONE for every scene it does not list, including the dialog,
        /// side-menu and web-view scenes.
        /// </summary>
        NONE,               // 遷移先なし
    }

    // 遷移先Scene
    public enum Scene
    {
        // メインメニュー
        MAGAZINE,           // 雑誌
        CAMPAIGN,           // キャンペーン
        BACK_NUMBER1,       // バックナンバー(連載タブ)
        SUBSCRIPTION,       // 定期購読
        PRIVILEGE_EPISODE,  // 特典エピソードページ(レコメンデーションから遷移する先)
        FIRST_EPISODE,      // 一話試し読み
        BOOKSHELF,          // 本棚
        BACK_NUMBER2,       // バックナンバー(雑誌タブ)
        LOUNGE,             // ラウンジ
        POINT_PURCHASE,     // ポイント購入
        SETTING,            // 設定
        // 上記以外の遷移先
        MAGAZINE_LAUNCH,    // 起動時の雑誌ページ表示
        MAGAZINE_NEW,       // 起動時の新着リスト表示
        MAGAZINE_FREE,      // 起動時の試し読みリスト表示
        BOOKSHELF_MAGAZINE, // 本棚(雑誌タブ)
        BOOKSHELF_TITLE, // 本棚(連載タブ)
        STORE_MAGAZINE, // バックナンバー(雑誌タブ)
        STORE_TITLE, // バックナンバー(連載タブ)
        BOOKSHELF_EPISODE, // 本棚>エピソードページ
        STORE_EPISODE, // バックナンバー>エピソードページ
        BACK_NUMBER3,       // バックナンバー(推しタブ)
        LOUNGE_EVENT,       // 特集
        LOUNGE_COMMUNITY,   // ラウンジ>コミュニティタブ
        LOUNGE_COMMENT,     // コミュニティ記事詳細
        SETTING_NOTICE, // 設定>お知らせ一覧
        SETTING_SUBSCRIPTION, // 設定>定期購読一覧
        SETTING_PAYMENT, // 設定>ポイント購入履歴一覧
        SETTING_REGISTER, // 設定>アカウント登録
        SETTING_LOGIN, // 設定>ログイン
        SETTING_PROFILE, // 設定>会員情報
        SETTING_PUSH_NOTIFICATION, // 設定>通知設定
        SETTING_DATA_MANAGEMENT, // 設定>データ管理
        SETTING_HELP, // 設定>ヘルプ
        SETTING_PRIVACY, // 設定>プライバシーポリシー
        SETTING_RULE, // 設定>利用規約
        SETTING_TRANSACTION, // 設定>特定商取引法に基づく表記
        SETTING_ABOUT, // 設定>このアプリについて
        SETTING_POINT, // 設定>有料ポイントについて
        SETTING_TERMS, // 設定>約款・規約
        SETTING_CODE, // 設定>コード読取
        SETTING_LICENSE, // 設定>ライセンス
        SETTING_BACKGROUND_DOWNLOAD, // 設定>バックグラウンドダウンロード設定
        EVENT,              // 特集P
        VIEWER,             // ビューア
        VIEWER_SIDE_VIEW,   // ビューアサイドビュー
        MAGAZINE_SIDE_MENU, // メインサイドメニュー
        /// <summary>
        /// execActivity builds nothing for the dialog, web-view and side-menu scenes.
        /// IsOtherActivity marks them as overlays, so SetActivityEnd only swaps scene names when
        /// leaving them or returning to them.
        /// </summary>
        SYSTEM_DIALOG,      // システムダイアログ
        MODAL_DIALOG,       // モーダルダイアログ
        WEBVIEW,            // WEBビュー
        SPLASH,             // スプラッシュ
        /// <summary>
        /// NONE is the value of mNowScene and mOldScene before the first execActivity. It is also
        /// the scene of the root entry that SetSceneStack leaves at the bottom of the stack.
        /// </summary>
        NONE,               // 遷移先なし
    }

    // アクティビティ制御用
    public delegate void ExecActivityCallback();
    // BackKey押下時のコールバック
    public delegate void PushBackKeyCallback();
    // BackKey押下時のコールバック
    public delegate bool IsDisableBackKeyCallback();
    // クリックイベントのコールバック
    public delegate void ClickEvent();
    // 購入完了時のコールバック
    public delegate void OnPurchasedAction();

    // シーンスタック管理用
    private struct LinkStep
    {
        /// <summary>
        /// The callback receives the step's UserData, so one handler can serve several steps.
        /// </summary>
        public delegate void Callback(int _UserData);

        /// <summary>
        /// Seconds counted from StartLinkSteps, not from the previous step. UpdateLinkSteps
        /// compares this value with the total time elapsed since the sequence started.
        /// </summary>
        public float    Time;
        public Callback UserCallback;
        public int      UserData;

        /// <summary>
        /// UserData defaults to -1. The step queued by execActivity for the settings screen ignores
        /// it.
        /// </summary>
        public LinkStep( float _Time, Callback _Callback, int _UserData = -1)
        {
            Time = _Time;
            UserCallback = _Callback;
            UserData = _UserData;
        }
    }

    //----------------------

    public class SceneStackDesc
    {
        /// <summary>
        /// The scene to return to. execActivity and SetOtherActivity store the scene being left
        /// here, not the one being opened.
        /// </summary>
        public Scene               m_Scene;
        /// <summary>
        /// execActivity sets this for title screens. When SetActivityEnd pops an entry with it set,
        /// it hides the current activity instead of destroying it. RemoveSceneStack clears it on
        /// the entry just below a removed one.
        /// </summary>
        public bool                m_IsHide;
        /// <summary>
        /// Copied back into m_NowCanvasDispPriority when this entry is popped, so the returning
        /// screen gets its old sorting order.
        /// </summary>
        public int                 m_CanvasDispPriority;
        /// <summary>
        /// The back-key callbacks that were active on the left screen. Popping the entry makes them
        /// current again.
        /// </summary>
        public PushBackKeyCallback m_PushBackKeyCallback;
        public IsDisableBackKeyCallback m_IsDisableBackKeyCallback;
        /// <summary>
        /// Copies of the execActivity arguments of the call that pushed this entry. ReExecActivity
        /// replays all five; SetActivityEnd reuses m_Param3 to m_Param5 only when the entry's scene
        /// is an episode page.
        /// </summary>
        public int                 m_Param1;
        public ExecActivityCallback m_Param2;
        public int                 m_Param3;
        public int                 m_Param4;
        public int                 m_Param5;
    }

    // 遷移先アクティビティ
    private Host                        mHost;
    // 遷移先シーン
    private Scene                       mScene;
    // 現在シーン
    private Scene                       mNowScene                   = Scene.NONE;
    // 前回シーン
    private Scene                       mOldScene                   = Scene.NONE;
    // BackKey押下時のコールバック
    private PushBackKeyCallback         m_NowPushBackKeyCallback    = null;
    // BackKey押下時のコールバックのキャンセル
    private IsDisableBackKeyCallback    m_NowIsDisableBackKeyCallback    = null;
    // 表示Priority
    private int                         m_NowCanvasDispPriority     = 0;
    // BackKey外部コントロール
    private bool                        m_IsExternalControlBackKey  = false;
    // パッチ適用済みフラグ
    private bool                        isEndPatch                  = false;
    // アクティビティ遷移中フラグ
    private bool                        isStopJobActivityEnd        = false;
    // URLスキームから起動中フラグ
    private bool                        isExecOnOpenUrl             = false;

    /// <summary>
    /// Remembers the last title id and connection type handed to TitleActivity. An execActivity
    /// call that passes -1 and has no matching URL parameter reopens the previous title. Both
    /// values start at 1.
    /// </summary>
    class StackTitleActivity
    {
        public int titleId = 1;
        public int connectType = 1;
    }
    private StackTitleActivity mTitle = new StackTitleActivity();

    // シーンスタック
    private Stack< SceneStackDesc >     m_SceneStack                = new Stack<SceneStackDesc>();

    // トレースログ
    List<string>                        m_TraceExecActivityLog      = new List<string>();

    // チェック間隔
    private float                       m_CheckActivityWait         = 0;
    // リンクステップ用の時間計測
    private float                       m_LinkStepTime              = 0;
    // BackKey 無効時間
    private float                       m_DisableBackKeyTime        = 0;

    // クリック時間
    private float                       m_ClickTime                 = 0;

    // 指定画面からサイドメニューへ遷移したときの情報
    public int                          backnumberSidemenuType      = int.MaxValue;
    public string                       backnumberTitleName         = string.Empty;

    // SplashActivity の削除フラグ
    private bool                        m_isKillSplashActivity      = false;

    // アクティビティ遷移制御用
    private List<LinkStep>              m_LinkSteps                 = new List<LinkStep>();
    /// <summary>
    /// Index of the next step to run, or -1 when no sequence is running. UpdateLinkSteps puts it
    /// back to -1 and clears the list after the last step.
    /// </summary>
    private int                         m_LinkStep                  = -1;

    // 設定ステータスバッファ
    private static AndroidBarMan.States oldStatusBar;
    /// <summary>
    /// While set, a pause skips saving and hiding the status bar and a resume skips restoring it.
    /// Each resume clears it, so one set covers at most one pause/resume cycle.
    /// </summary>
    public static bool ignoreHiddenStatusbar;

    // ダブルクリック秒数
    private float m_DoubleClickTime                                 = 0.4f;

    //
    // singleton.
    //====================================================================//
    private static LinkManager instance_ = null;
    /// <summary>
    /// Returns instance_ once Awake has stored it. Before that, it looks for a root object named
    /// System and takes that object's LinkManager; it returns null if neither exists. The static
    /// double-click helpers read instance_ directly, so they depend on Awake having run.
    /// </summary>
    public static LinkManager instance
    {
        get
        {
            if (instance_ == null) {
                GameObject go = GameObject.Find("/System");
                if (go != null) {
                    instance_ = go.GetComponent<LinkManager>();
                }
            }
            return instance_;
        }
    }

    // アクティビティ遷移登録
    private void AddLinkStep( LinkStep _LinkStep )
    {
        // Steps run in the order they are added, because UpdateLinkSteps walks the list by index.
        m_LinkSteps.Add( _LinkStep );
    }

    // アクティビティ遷移開始
    private void StartLinkSteps()
    {
        // Restarts both the clock and the index. At least one step must be queued first, since the
        // next Update reads m_LinkSteps[0].
        m_LinkStepTime  = 0;
        m_LinkStep      = 0;
    }

    // アクティビティ遷移更新
    private void UpdateLinkSteps()
    {
        //------------------
        // リンクステップを進めます
        if (m_LinkStep == -1)
        {
            // シーンなし
            return;
        }

        // At most one step fires per frame. Example: with a single step at 0.125 s and frames of
        // about 0.016 s, the step fires on the first frame where the accumulated time has reached
        // 0.125 (roughly the ninth frame), and the sequence then ends.
        LinkStep step = m_LinkSteps[ m_LinkStep ];
        if (step.Time <= m_LinkStepTime)
        {
            // 指定された秒数になったら次のリンクステップへ
            step.UserCallback( step.UserData );

            // リンクステップを進める
            m_LinkStep++;

            // After the last step the list is emptied, so the next sequence starts from a clean
            // list.
            if (m_LinkSteps.Count <= m_LinkStep)
            {
                //最後のリンクステップに達した
                m_LinkStep = -1;
                m_LinkSteps.Clear();
            }
        }

        //経過時間追加
        m_LinkStepTime += Time.deltaTime;
    }

    // 遷移用アクティビティトレース実行
    private void TraceExecActivity( Scene _Scene )
    {
        // Called at the start of every execActivity, so the log records each screen change
        // together with a memory snapshot taken at that moment.
        string LogMessage = string.Empty;

        // メモリ情報収集
        float total = Profiler.GetMonoUsedSize();
        float mono = Profiler.GetMonoHeapSize();
        float heap = Profiler.GetTotalAllocatedMemory();
        float Othr = Profiler.GetTotalReservedMemory();

        // Byte counts are divided by 1024 twice to give megabytes. Each percentage is used over
        // reserved size: for example, 50 MB of Mono memory used in an 80 MB Mono heap prints
        // 62.5%.
        string strDebug = string.Format("Mono: {0}/{1} MB({2:f1}%), Total: {3}/{4} MB({5:f1}%)"
            , total / 1024f / 1024f
            , mono / 1024f / 1024f
            , 100d * total / mono
            , heap / 1024f / 1024f
            , Othr / 1024f / 1024f
            , 100d * heap / Othr
            );


        // Each entry is one comma-separated line: the UserManager ids, device name, OS and app
        // version values, the activity name of the scene, then the memory figures. Scenes that
        // GetActivityName does not list leave the name field empty.
        LogMessage += UserManager.getUUID() + ", ";
        LogMessage += UserManager.getUserID() + ", ";
        LogMessage += Util.getDeviceName() + ", ";
        LogMessage += Util.getOSVersion(false) + ", ";
        LogMessage += Util.getVersionName() + ", ";
        LogMessage += Util.getVersionCode() + ", ";
        LogMessage += GetActivityName( _Scene ) + ", ";
        LogMessage += strDebug;

        // Entries accumulate for the lifetime of this component. Nothing in this class removes
        // them.
        m_TraceExecActivityLog.Add( LogMessage );
    }

    // トレース取得
    public string GetTraceLog()
    {
        // Numbers the entries from 0, one per line, each followed by a colon and a space. An empty
        // log gives an empty string.
        string Log = string.Empty;
        for ( int i = 0; i < m_TraceExecActivityLog.Count; ++i )
        {
            Log += i;
            Log += ": ";
            Log += m_TraceExecActivityLog[ i ];
            Log += "\n";
        }

        return Log;
    }

    // トレースログを追加
    public void AddTraceLog( string _Log )
    {
        // Stores the text as given, without the user, device and memory fields that
        // TraceExecActivity adds. The entry still gets a number in GetTraceLog.
        m_TraceExecActivityLog.Add( _Log );
    }

    // パラメタ文字列を取る
    public Dictionary<string,int> mParam = null;

    // クエリ文字列を取る
    public Dictionary<string,string> mQuery = null;

    //
    // function.
    //====================================================================//
    void Update () 
    {
        // スプラッシュアクティビティを削除
        CheckKillSplashActivity();

        // アクティビティ遷移更新
        UpdateLinkSteps();

        // アクティビティチェック
        CheckActivity();
    }

    // スプラッシュアクティビティを削除
    private void CheckKillSplashActivity()
    {
        // The body runs once. As soon as SplashActivity reports that URL schemes are enabled, the
        // splash object is destroyed, and the flag stops later frames from searching for it again.
        if( !m_isKillSplashActivity && SplashActivity.isEnableUrlScheme )
        {
            // スプラッシュアクティビティ削除
            m_isKillSplashActivity = true;
            GameObject goSplash = GameObject.Find("activity_splash");
            if( goSplash != null ) {
                DestroyImmediate( goSplash );
            }
        }
    }

    // イベント情報を読み込んで起動します
    public void LoadEventAndLaunch( int _EventId )
    {
        // Starts a coroutine and returns at once, before the event has been fetched.
        StartCoroutine( ShowEvent( _EventId ) );
    }

    // イベント情報を読み込んで起動します
    private IEnumerator ShowEvent( int _EventId )
    {
        // The event id goes to the event endpoint as a GET parameter, and the reply's url field
        // decides where the user lands.
        Dictionary<string,string> param = new Dictionary<string, string>();
        param.Add( "event_id", _EventId.ToString() );

        // イベントを取得
        using( ApiConnectionBase api = new ApiConnectionBase( "event", "GET", param, string.Empty, ApiConnection.RETRY_MODE.NO_RETRY_AND_GOTO_TOP ) )
        {
            yield return api;
            // On an error the coroutine simply stops. Any handling of the failure happens inside
            // the connection, which is built with NO_RETRY_AND_GOTO_TOP.
            if (api.IsError())
            {
                yield break;
            }
            string url = api.GetJsonData()["url"].ToString();

            if(url != string.Empty && url.Substring(0, 1) == "#")
            {
                url = url.Substring(1);
                LinkManager.instance.launchActivity(url);
                yield break;
            }
            else
            {
                // Other urls are parsed as absolute URIs. The app's own scheme is launched in-app;
                // anything else opens in MainActivity's web view, and only if the main activity
                // object currently exists.
                Uri uri = new Uri(url);
                string scheme = uri.Scheme;
                if (scheme.Equals("magazinepocket"))
                {
                    LinkManager.instance.launchActivity(url);
                    yield break;
                }
                else
                {
                    // Webページ移動
                    GameObject goMainActivity = GameObject.Find( StringBufferTemporary.Sbt.medium + "Main Camera/Canvas/Top" + "/activity_main" );
                    if( goMainActivity != null ) {
                        MainActivity MainActivity = goMainActivity.GetComponent<MainActivity>();
                        MainActivity.ProcessCoroutine( MainActivity.ShowWebView(url) );
                    }
                }
            }
        }
    }

    /// <summary>
    /// Claims the singleton and resets the pending destination and the two one-shot flags. It also
    /// registers BackKeyCallback(int) with GaltaZa, so hardware back presses reach this component.
    /// </summary>
    void Awake ()
    {
        instance_    = this;
        mHost         = LinkManager.Host.NONE;
        mScene        = LinkManager.Scene.NONE;

        isEndPatch             = false;
        isStopJobActivityEnd   = false;

        // バックキーのコールバックを設定
        GaltaZa.instance.RegisterBackKeyCallback( BackKeyCallback, 0, false );
    }

    void Start()
    {
    }

    // URLスキームから起動します
    public void onOpenURL ( string url )
    {
        // Web views open in the main or lounge activity are hidden first, so the linked screen is
        // not drawn beneath them.
        GameObject go = GameObject.Find("Main Camera/Canvas/Top/activity_main");
        if (go != null)
            go.GetComponent<MainActivity>().HideWeb();

        go = GameObject.Find("Main Camera/Canvas/Top/activity_Lounge");
        if (go != null)
            go.GetComponent<Lounge> ().HideWeb ();
                
        // Until the splash screen allows URL schemes, the url is only stored on
        // SplashActivity.openUrl and launched from there later.
        if (SplashActivity.isEnableUrlScheme) {
            // This flag becomes launchActivity's _DeleteActivity argument. From a magazine-group
            // scene the existing activity canvases stay in place; from any other scene they are
            // removed before the new screen opens.
            bool isPushStack = true;
            if ( IsSameSceneGroup( getNowScene(), LinkManager.Scene.MAGAZINE ) ) {
                isPushStack = false;
            }
            // Tells execActivity to reload MainActivity when the link lands on a main scene.
            // launchActivity clears the flag when it finishes.
            isExecOnOpenUrl = true;
            launchActivity( url, isPushStack );
        } else {
            SplashActivity.openUrl = url;
        }

        // Clears the stored scheme so that OnApplicationPause does not replay the same url on the
        // next resume.
        UserManager.setUrlScheme(string.Empty);
    }

    // リモート通知のデバイストークン登録時
    public void onDidRegisterForRemoteNotificationsWithDeviceToken( string token )
    {
    }

    //--------
    // 復帰時にURLスキームをチェックして起動します
    void OnApplicationPause ( bool isPause )
    {
        // On resume, a scheme stored by UserManager is launched as if it had just been opened, and
        // onOpenURL then clears it.
        if ( isPause == false ) {
            string urlScheme = UserManager.getUrlScheme();
            if ( !string.IsNullOrEmpty( urlScheme ) ) {
                onOpenURL( urlScheme );
            }
            if (!ignoreHiddenStatusbar) {
                AndroidBarMan.statusBarState = oldStatusBar;
            }
            ignoreHiddenStatusbar = false;

        } else {
            // On pause, the current status bar state is saved and the bar hidden, unless
            // ignoreHiddenStatusbar is set. The resume branch above puts the saved state back.
            if (!ignoreHiddenStatusbar) {
                //オリジナルステータスバーに変更されるので戻す
                oldStatusBar = AndroidBarMan.statusBarState;
                AndroidBarMan.statusBarState = AndroidBarMan.States.Hidden;
            }
        }
        if (isPause == false) {
            Util.sendPnote();
        }
    }
    //--------

    //
    // private.
    //====================================================================//
    // パラメタを取得
    public int getParam (string key)
    {
        // Throws if mParam is null (before any URL, or after finishLink) or if it lacks the key.
        // The two-argument overload returns a default instead.
        return mParam [key];
    }

    public int getParam (string key, int def)
    {
        // For example, getParam("title_id", 0) returns 0 when the last URL had no title_id, or
        // when its value was not an integer and putIntParam skipped it.
        if (mParam == null || !mParam.ContainsKey (key)) {
            return def;
        } else {
            return mParam [key];
        }
    }


    public bool hasParam (string Key)
    {
        // Returns false rather than throwing when no URL has been parsed or finishLink has cleared
        // the parameters.
        if( mParam == null ) {
            return false;
        } else {
            return mParam.ContainsKey( Key );
        }
    }


    // シーンを取得
    public Scene getScene ()
    {
        return mScene;
    }
    
    // 前回シーンを取得
    public Scene getOldScene ()
    {
        return mOldScene;
    }
    
    // 現在シーンを取得
    public Scene getNowScene ()
    {
        return mNowScene;
    }
    
    // 現在シーンを入れます
    public void setNowScene(Scene scene)
    {
        mNowScene = scene;
    }
    
    // 雑誌・バックナンバータブ変更対応
    public void changeScene(Scene _Scene)
    {
        // Only the tab-like back-number and bookshelf scenes are recorded; any other value is
        // ignored. Switching to the scene that is already current does nothing, so mOldScene keeps
        // the scene from before the last real change.
        if (_Scene == Scene.BACK_NUMBER1
            || _Scene == Scene.BACK_NUMBER2
            || _Scene == Scene.BACK_NUMBER3
            || _Scene == Scene.BOOKSHELF_MAGAZINE
            || _Scene == Scene.BOOKSHELF_TITLE
            ) {
            if ( mNowScene != _Scene) {
                mOldScene = mNowScene; //一回前の場所を保持しておきます。
                mNowScene = _Scene;
            }
        }
    }

    //----------------

    // 遷移先を取得
    public Host getHost ()
    {
        return mHost;
    }


    // 遷移先を特定します
    private Scene whichScene (Uri uri)
    {
        string host = uri.Host;
        string path = uri.LocalPath;

        // parseParam fills mQuery here, which the back_number title case reads. launchActivity
        // calls parseParam again after assigning mScene, so the scene-specific integer values in
        // mParam match the new scene.
        parseParam (uri);

        // Magazine paths other than /new and /free fall back to plain MAGAZINE.
        if (host.Equals ("magazine")) {
            if (path.Equals ("/new")) {
                return LinkManager.Scene.MAGAZINE_NEW;
            } else if (path.Equals ("/free")) {
                return LinkManager.Scene.MAGAZINE_FREE;
            }
            return LinkManager.Scene.MAGAZINE;
        }

        if (host.Equals ("privilege_episode")) {
            return LinkManager.Scene.PRIVILEGE_EPISODE;
        }

        if (host.Equals ("first_episode")) {
            return LinkManager.Scene.FIRST_EPISODE;
        }
        // A bookshelf link with any other path is not resolved here. It matches none of the later
        // hosts and ends as NONE.
        if (host.Equals ("bookshelf")) {
            if (path.Equals ("/magazine")) {
                return LinkManager.Scene.BOOKSHELF_MAGAZINE;
            } else if (path.Equals ("/title")) {
                return LinkManager.Scene.BOOKSHELF_TITLE;
            } else if (path.Equals ("/episode")) {
                return LinkManager.Scene.BOOKSHELF_EPISODE;
            }
        }

        // Lounge paths other than /event and /community open the lounge itself.
        if (host.Equals ("lounge")) {
            if (path.Equals ("/event")) {
                return LinkManager.Scene.LOUNGE_EVENT;
            } else if (path.Equals ("/community")) {
                return LinkManager.Scene.LOUNGE_COMMUNITY;
            } else {
                return LinkManager.Scene.LOUNGE;
            }
        }

        if (host.Equals ("point_purchase")) {
            return LinkManager.Scene.POINT_PURCHASE;
        }
        
        // An unrecognised settings path opens the top settings page.
        if (host.Equals ("setting")) {
            if (path.Equals ("/notice")) {
                return LinkManager.Scene.SETTING_NOTICE;
            } else if (path.Equals ("/subscription")) {
                return LinkManager.Scene.SETTING_SUBSCRIPTION;
            } else if (path.Equals ("/payment")) {
                return LinkManager.Scene.SETTING_PAYMENT;
            } else if (path.Equals ("/register")) {
                return LinkManager.Scene.SETTING_REGISTER;
            } else if (path.Equals ("/register/login")) {
                return LinkManager.Scene.SETTING_LOGIN;
            } else if (path.Equals ("/profile")) {
                return LinkManager.Scene.SETTING_PROFILE;
            } else if (path.Equals ("/push_notification")) {
                return LinkManager.Scene.SETTING_PUSH_NOTIFICATION;
            } else if (path.Equals ("/data_management")) {
                return LinkManager.Scene.SETTING_DATA_MANAGEMENT;
            } else if (path.Equals ("/help")) {
                return LinkManager.Scene.SETTING_HELP;
            } else if (path.Equals ("/privacy")) {
                return LinkManager.Scene.SETTING_PRIVACY;
            } else if (path.Equals ("/rule")) {
                return LinkManager.Scene.SETTING_RULE;
            } else if (path.Equals ("/transaction")) {
                return LinkManager.Scene.SETTING_TRANSACTION;
            } else if (path.Equals ("/about")) {
                return LinkManager.Scene.SETTING_ABOUT;
            } else if (path.Equals ("/point")) {
                return LinkManager.Scene.SETTING_POINT;
            } else if (path.Equals ("/code")) {
                return LinkManager.Scene.SETTING_CODE;
            } else if (path.Equals ("/license")) {
                return LinkManager.Scene.SETTING_LICENSE;
            } else if (path.Equals ("/background_download")) {
                return LinkManager.Scene.SETTING_BACKGROUND_DOWNLOAD;
            } else if ( path.Equals ( "/terms" ) ) {
                return LinkManager.Scene.SETTING_TERMS;
            } else {
                return LinkManager.Scene.SETTING;
            }
        }

        if (host.Equals ("event")) {
            return LinkManager.Scene.EVENT;
        }

        if (host.Equals ("viewer")) {
            return LinkManager.Scene.VIEWER;
        }
        if (host.Equals ("launch")) {
            return LinkManager.Scene.MAGAZINE_LAUNCH;
        }

        // Two host spellings lead to the same back-number scenes. For /title, the query
        // order=recommend selects BACK_NUMBER3; any other or missing order selects BACK_NUMBER1.
        if (host.Equals ("back_number") || host.Equals ("store")) {
            if (path.Equals ("/magazine")) {
                return LinkManager.Scene.BACK_NUMBER2;
            } else if (path.Equals ("/title")) {
                if (mQuery.ContainsKey ("order") && mQuery["order"] == "recommend") {
                    return LinkManager.Scene.BACK_NUMBER3;
                }
                return LinkManager.Scene.BACK_NUMBER1;
            } else if (path.Equals ("/episode")) {
                return LinkManager.Scene.STORE_EPISODE;
            }
        }
        if ( host.Equals("campaign" ) ) {
            return LinkManager.Scene.CAMPAIGN;
        }

        // Unknown hosts give NONE. execActivity does nothing for NONE apart from its trace,
        // analytics and tutorial calls.
        return LinkManager.Scene.NONE;
    }
    
    // 遷移先アクティビティを特定します
    private Host whichActivity (Scene scene)
    {
        // Groups scenes by the activity kind that hosts them; the result is stored in mHost and
        // read through getHost. Scenes that are not listed give NONE.
        switch (scene) {
        case Scene.MAGAZINE:
        case Scene.PRIVILEGE_EPISODE:
        case Scene.FIRST_EPISODE:
        case Scene.MAGAZINE_LAUNCH:
        case Scene.MAGAZINE_NEW:
        case Scene.MAGAZINE_FREE:
        case Scene.BOOKSHELF_MAGAZINE:
        case Scene.BOOKSHELF_TITLE:
        case Scene.STORE_MAGAZINE:
        case Scene.STORE_TITLE:
        case Scene.BOOKSHELF_EPISODE:
            return Host.MAIN;
        case Scene.STORE_EPISODE:
            return Host.STORE_EPISODE;
        case Scene.POINT_PURCHASE:
            return Host.POINT_PURCHASE;
        case Scene.SETTING:
        case Scene.SETTING_NOTICE:
        case Scene.SETTING_SUBSCRIPTION:
        case Scene.SETTING_PAYMENT:
        case Scene.SETTING_REGISTER:
        case Scene.SETTING_LOGIN:
        case Scene.SETTING_PROFILE:
        case Scene.SETTING_PUSH_NOTIFICATION:
        case Scene.SETTING_DATA_MANAGEMENT:
        case Scene.SETTING_HELP:
        case Scene.SETTING_PRIVACY:
        case Scene.SETTING_RULE:
        case Scene.SETTING_TRANSACTION:
        case Scene.SETTING_ABOUT:
        case Scene.SETTING_POINT:
        case Scene.SETTING_CODE:
        case Scene.SETTING_LICENSE:
        case Scene.SETTING_BACKGROUND_DOWNLOAD:
            return Host.SETTING;  // 設定：Setting

        case Scene.LOUNGE:
        case Scene.LOUNGE_EVENT:
        case Scene.LOUNGE_COMMUNITY:
            return Host.LOUNGE;//  拾い読みラウンジ
        case Scene.EVENT:
            return Host.EVENT;  //  特集P：EventActivity
        case Scene.VIEWER:
            return Host.VIEWER;
        default:
            return Host.NONE;
        }
    }
    
    // パラメータを取得
    private void parseParam (Uri uri)
    {
        // Both dictionaries are replaced on every call, so values from an earlier URL never carry
        // over into the next one.
        mParam = new Dictionary<string, int> ();
        mQuery = new Dictionary<string, string>();
        
        string qurty = uri.Query;
        //?で始まるならsubstring
        if (qurty.Length > 0) {
            if (qurty [0] == '?') {
                qurty = qurty.Substring (1);
            }
            // Pairs are split on '&' and then on '='. In ?a=1&b&a=2, b maps to an empty string and
            // a ends as "2", because later duplicates overwrite earlier ones. Text after a second
            // '=' in a pair is dropped, and values are kept as they appear in the query.
            string[] qs = qurty.Split (new char[]{'&'});
            for (int i=0, len=qs.Length; i<len; i++) {
                string[] q = qs [i].Split(new char[]{'='});
                mQuery [q [0]] = q.Length > 1 ? q [1] : string.Empty;
            }
        }
        
        // Only the keys each scene uses are converted to integers in mParam. Everything else stays
        // as text in mQuery.
        switch (mScene) {
        // 雑誌
        case LinkManager.Scene.MAGAZINE:
            if (mQuery.ContainsKey ("magazine_id")) {
                putIntParam ("magazine_id");

            }
            if (mQuery.ContainsKey("magazine_type")) {
                putIntParam("magazine_type");
            }
            break;
        case LinkManager.Scene.MAGAZINE_NEW:
        case LinkManager.Scene.MAGAZINE_FREE:
            if (mQuery.ContainsKey("magazine_type")) {
                putIntParam("magazine_type");
            }
            break;

        // 本棚エピソード
        case LinkManager.Scene.BOOKSHELF_EPISODE:
            // The two episode scenes set connection_type themselves, 2 for the bookshelf and 1 for
            // the store. TitleActivity receives it through execActivity's fallback to mParam.
            mParam ["connection_type"] = 2;
            putIntParam ("title_id");

            break;
        // バックナンバーエピソード
        case LinkManager.Scene.STORE_EPISODE:
            mParam ["connection_type"] = 1;
            putIntParam ("title_id");

            break;
        // お知らせ一覧
        case LinkManager.Scene.SETTING_NOTICE:
            putIntParam ("notice_id");

            break;
        // アクティビティビューア
        case LinkManager.Scene.VIEWER:
            putIntParam ("magazine_id");
            putIntParam ("episode_id");
         
            break;
        // 特集
        case LinkManager.Scene.LOUNGE_EVENT:
        case LinkManager.Scene.EVENT:
            putIntParam( "event_id" );
            break;
        // ラウンジコミュニティ
        case LinkManager.Scene.LOUNGE_COMMUNITY:
            if ( mQuery.ContainsKey( "community_id" ) ) {
                putIntParam( "community_id" );
            } else {
                // A community link without community_id still gets the key, set to 0, so
                // getParam("community_id") does not throw.
                mParam[ "community_id" ] = 0;
            }

            break;
        }
    }

    // パラメタをキー指定でputします
    private void putIntParam (string key)
    {
        // A missing key, a non-integer value or a key already in mParam throws inside the try and
        // is swallowed, leaving mParam without that entry.
        try {
            int param = int.Parse (mQuery[key]);
            mParam.Add (key, param);
        } catch (Exception) {
        }
    }
    
    /// <summary>
    /// Scans the query of a magazinepocket URL for the first magazine_id pair; other schemes or no
    /// such pair give 0. Unlike putIntParam, a value that int.Parse rejects, or a pair with no '=',
    /// lets the exception escape to the caller.
    /// </summary>
    public static int parseMagazineId (string url)
    {
        Uri uri = new Uri (url);
        string qscheme = uri.Scheme;

        if (qscheme.Equals ("magazinepocket")) {
            string query = uri.Query;
            //?で始まるならsubstring
            if (query.Length > 0) {
                if (query [0] == '?') {
                    query = query.Substring (1);
                }
                string[] qs = query.Split (new char[]{'&'});
                for (int i=0, len=qs.Length; i<len; i++) {
                    string[] q = qs [i].Split (new char[]{'='});
                    if (q [0].Equals ("magazine_id")) {
                        return int.Parse (q [1]);
                    }
                }
            }
            
        }
        return 0;
    }
    
    /// <summary>
    /// Same scan as parseMagazineId, but for episode_id. launchActivity calls both on a viewer link
    /// and hands the pair to LaunchViewer.
    /// </summary>
    public static int parseEpisodeId (string url)
    {
        Uri uri = new Uri (url);
        string qscheme = uri.Scheme;

        if (qscheme.Equals ("magazinepocket")) {
            string query = uri.Query;
            //?で始まるならsubstring
            if (query.Length > 0) {
                if (query [0] == '?') {
                    query = query.Substring (1);
                }
                string[] qs = query.Split (new char[]{'&'});
                for (int i=0, len=qs.Length; i<len; i++) {
                    string[] q = qs [i].Split (new char[]{'='});
                    if (q [0].Equals ("episode_id")) {
                        return int.Parse (q [1]);
                    }
                }
            }
            
        }
        return 0;
    }
    // アクティビティを起動(URLSchemeから)
    public void launchActivity (string url, bool _DeleteActivity = true)
    {
        // Any loading sign is dismissed first so it does not cover the screen being opened.
        ModalLoadingSign.Hide( true );

        Uri uri = new Uri (url);
        string qscheme = uri.Scheme;
        
        // URL形式チェック
        if (qscheme.Equals ("magazinepocket")) {
            // The host and parameters are resolved before any canvas changes, because every branch
            // below reads mScene or the new mParam.
            mScene = whichScene (uri);
            mHost = whichActivity (mScene);
            parseParam (uri);
            
            // 実行
            int menuType = 0;
            // On the magazine screens, a url that contains "setting" anywhere, query included,
            // opens the side menu. Other urls clear the other activities and open their target.
            if ( IsSameSceneGroup( mNowScene, LinkManager.Scene.MAGAZINE ) ) { // main, side
                //sidemenuなしならMAGAZINEへ
                if ( !url.Contains( "setting" ) ) {
                    if (_DeleteActivity) {
                        deleteActivity(); //メインとサイドメニュー以外が対象
                    }
                    string host = uri.Host;
                    // A host spelled "backnumber" opens the back-number activity and then selects
                    // tab 1, overriding the tab execActivity chose. The lounge host only sets
                    // menuType.
                    switch (host) {
                        case "backnumber":
                            {
                                Transform sg = (Transform)execActivity(Scene.BACK_NUMBER1);
                                sg.GetComponent<BacknumberActivity>().OnSelectTab(1);
                                if (mScene == Scene.STORE_EPISODE) {
                                    menuType = 19;
                                }
                            }
                            break;

                        case "lounge":
                            menuType = 1;//拾い読みラウンジ
                            break;

                        default:
                            break; 
                    }

                } else {
                    // On a top activity the side menu is opened in place. Otherwise the main
                    // activity is opened first and its menu button is pressed.
                    if ( IsTopActivity( mNowScene ) ) {
                        //メインからはサイドメニューを開く
                        instance.findOrCreatePrefab<SideMenuFragment>( Scene.MAGAZINE_SIDE_MENU ).OnClickMenuOpen();
                    } else {
                        MainActivity MainActivity = ((Transform)execActivity ( Scene.MAGAZINE )).GetComponent<MainActivity>();
                        MainActivity.OnButtonMenu(true);
                    }
                }
            } else {
                // From other screens, a setting link first pops the current screen. It then opens
                // the side menu from a top screen or from the main screen, and deletes every
                // activity except the side menu and that screen.
                if (url.Contains("setting")) {
                    if (_DeleteActivity) {
                        SetActivityEnd();
                    }
                    if ( mNowScene != LinkManager.Scene.MAGAZINE_SIDE_MENU ) {
                        // メインからは開く
                        if ( IsTopActivity( mNowScene ) ) {
                            deleteActivity( new LinkManager.Scene[] { LinkManager.Scene.MAGAZINE_SIDE_MENU, mNowScene } );
                            instance.findOrCreatePrefab<SideMenuFragment>( Scene.MAGAZINE_SIDE_MENU ).OnClickMenuOpen();
                        } else {
                            MainActivity MainActivity = ((Transform)execActivity ( Scene.MAGAZINE )).GetComponent<MainActivity>();
                            MainActivity.OnButtonMenu(true);
                            deleteActivity( new LinkManager.Scene[] { Scene.MAGAZINE_SIDE_MENU, Scene.MAGAZINE } );
                        }
                    }
                } else if ( mNowScene == Scene.LOUNGE_EVENT ) {
                    if ( mScene == Scene.EVENT ) {
                        if (_DeleteActivity) {
                            SetActivityEnd();//特集はデリートなしで
                        }
                    } else{
                        if ( mScene == Scene.LOUNGE_COMMUNITY ) {
                            menuType = 1; // 拾い読みラウンジへ戻る
                        }
                        if (_DeleteActivity) {
                            deleteActivity();//指定領域だけ
                        }
                    }
                } else if ( mScene == Scene.LOUNGE_COMMUNITY && mNowScene == Scene.VIEWER ) {
                    menuType = 1; // 拾い読みラウンジへ戻る
                    if (_DeleteActivity) {
                        deleteActivity();
                    }
                } else if ( mScene == Scene.STORE_EPISODE ) {
                    if (_DeleteActivity) {
                        deleteActivity(); //雑誌メニューはキープ
                    }
                    Transform titleActivity = (Transform)execActivity(Scene.BACK_NUMBER1, -1, null, -1, -1, -1, true, false, true);
                    titleActivity.GetComponent<BacknumberActivity>().OnSelectTab(1);
                    menuType = 19;

                } else if ( mScene == Scene.BOOKSHELF_EPISODE ) {
                    if (_DeleteActivity) {
                        deleteActivity(); //雑誌メニューはキープ
                    }
                    Transform titleActivity = (Transform)execActivity(Scene.BOOKSHELF);
                    titleActivity.GetComponent<BookShelfActivity>().OnSelectTab(2);

                } else {
                    if (_DeleteActivity) {
                        deleteActivity(); //指定領域だけ
                    }
                }
            }
            // メインのサイドメニューを消す
            if ( IsSameSceneGroup( mScene, Scene.MAGAZINE ) ) {
                string activityName = GetActivityName(Scene.MAGAZINE_SIDE_MENU);
                SideMenuFragment sideMenu = PrefabUtil.Find<SideMenuFragment>( activityName, Constant.Static.RtrsCanvasTop );
                if ( sideMenu != null ) {
                    sideMenu.OnClickMenuClose( SideMenuFragment.SceneCloseType.NORMAL_DELETE );
                }
            }
            // Viewer links bypass execActivity here and go through LaunchViewer with the ids read
            // from the url. isAvailable is passed as true, so no purchase dialog is shown.
            if ( mScene == Scene.VIEWER ) {
                int magazineId = parseMagazineId(url);
                int episodeId  = parseEpisodeId(url);
                LaunchViewer(magazineId, episodeId, true);
            } else {
                execActivity(mScene, menuType);
            }
        
        // 他URL形式
        } else if (qscheme.Equals ( StringBufferTemporary.Sbt.medium + "fb" + Config.FacebookAPIId ) ) {
            // Facebook認証

        } else {
            // アクティビティを介さないのでキャンペーンやエラーハンドリングできないっすね
            Application.OpenURL (url);
            
        }
        // Reset on every path, so only the execActivity calls made during this launch see the URL
        // flag.
        isExecOnOpenUrl = false;
    }
    
    // 遷移拒否終了メソッド（最後に必ずやる）
    public void finishLink ()
    {
        // Clears the pending scene and both parameter dictionaries. Until another URL is parsed,
        // getParam(key) throws and hasParam returns false.
        mScene = LinkManager.Scene.NONE;
        mParam = null;
        mQuery = null;
    }

    //
    // function to Scene.
    //====================================================================//
    // 指定Sceneと同じSceneカテゴリかどうか現在の画面から取得します
    public static bool IsSameSceneGroup( LinkManager.Scene _SceneGroup )
    {
        // Tests the current scene. This needs the instance getter to find the component.
        return IsSameSceneGroup( LinkManager.instance.getNowScene(), _SceneGroup );
    }

    // 指定Sceneと同じSceneカテゴリかどうか取得します
    public static bool IsSameSceneGroup( LinkManager.Scene _Scene , LinkManager.Scene _SceneGroup )
    {
        bool IsIn = false;
        // The group argument picks a family. MAGAZINE covers the launch variants; BOOKSHELF or
        // BOOKSHELF_MAGAZINE cover the bookshelf scenes including its episode page; any
        // BACK_NUMBER value covers all three tabs; SETTING covers every settings page. Other
        // groups match only themselves, so STORE_EPISODE is not in the BACK_NUMBER1 group and
        // LOUNGE_COMMENT is not in LOUNGE.
        switch ( _SceneGroup )
        {
        case Scene.MAGAZINE:
            switch ( _Scene )
            {
            case Scene.MAGAZINE_LAUNCH:
            case Scene.MAGAZINE_NEW:
            case Scene.MAGAZINE_FREE:
            case Scene.MAGAZINE:
                IsIn = true;
                break;
            }
            break;
        case Scene.LOUNGE:
            switch ( _Scene )
            {
            case Scene.LOUNGE_EVENT:
            case Scene.LOUNGE_COMMUNITY:
            case Scene.LOUNGE:
                IsIn = true;
                break;
            }
            break;
        case Scene.BOOKSHELF:
        case Scene.BOOKSHELF_MAGAZINE:
            switch ( _Scene )
            {
            case Scene.BOOKSHELF_MAGAZINE:
            case Scene.BOOKSHELF_TITLE:
            case Scene.BOOKSHELF_EPISODE:
            case Scene.BOOKSHELF:
                IsIn = true;
                break;
            }
            break;
        case Scene.BACK_NUMBER2:
        case Scene.BACK_NUMBER1:
        case Scene.BACK_NUMBER3:
            switch ( _Scene )
            {
            case Scene.BACK_NUMBER1:
            case Scene.BACK_NUMBER2:
            case Scene.BACK_NUMBER3:
                IsIn = true;
                break;
            }
            break;
        case Scene.SETTING:
            switch ( _Scene )
            {
            case Scene.SETTING:
            case Scene.SETTING_NOTICE:
            case Scene.SETTING_SUBSCRIPTION:
            case Scene.SETTING_PAYMENT:
            case Scene.SETTING_REGISTER:
            case Scene.SETTING_LOGIN:
            case Scene.SETTING_PROFILE:
            case Scene.SETTING_PUSH_NOTIFICATION:
            case Scene.SETTING_DATA_MANAGEMENT:
            case Scene.SETTING_HELP:
            case Scene.SETTING_PRIVACY:
            case Scene.SETTING_RULE:
            case Scene.SETTING_TRANSACTION:
            case Scene.SETTING_ABOUT:
            case Scene.SETTING_POINT:
            case Scene.SETTING_TERMS:
            case Scene.SETTING_CODE:
            case Scene.SETTING_LICENSE:
            case Scene.SETTING_BACKGROUND_DOWNLOAD:
                IsIn = true;
                break;
            }
            break;
        default:
            if ( _Scene == _SceneGroup ) {
                IsIn = true;
            }
            break;
        }

        return IsIn;
    }

    // 指定シーンの文字列を取得
    public static string GetActivityName( LinkManager.Scene _Scene )
    {
        // Several scenes share one object name. For example, EVENT resolves to activity_main and
        // both episode scenes to activity_title, so finding or deleting one also reaches the
        // other. Callers treat the empty string returned for unlisted scenes, such as VIEWER, as
        // "no canvas".
        switch (_Scene) {
            // メインメニュー
        case Scene.MAGAZINE: // 雑誌
        case Scene.MAGAZINE_LAUNCH:
        case Scene.MAGAZINE_NEW:
        case Scene.MAGAZINE_FREE:
        case Scene.EVENT:
            return "activity_main";
        case Scene.MAGAZINE_SIDE_MENU:// 雑誌サイドメニュー
            return "activity_sidemenu";
        case Scene.CAMPAIGN: // キャンペーン
            return "activity_campaign";
        case Scene.BACK_NUMBER1: // バックナンバー(連載タブ)
        case Scene.BACK_NUMBER2: // バックナンバー(雑誌タブ)
        case Scene.BACK_NUMBER3: // バックナンバー(推しタブ)
            return "activity_backnumber";
        case Scene.BOOKSHELF_EPISODE: // 本棚>エピソードページ
        case Scene.STORE_EPISODE: // バックナンバー>エピソードページ
            return "activity_title";
        case Scene.BOOKSHELF: // 本棚
        case Scene.BOOKSHELF_MAGAZINE: // 本棚(雑誌タブ)
        case Scene.BOOKSHELF_TITLE: // 本棚(連載タブ)
            return "activity_bookshelf";
        case Scene.FIRST_EPISODE: // 一話試し読み
            return "activity_firstepisode";
        case Scene.PRIVILEGE_EPISODE: // 特典エピソードページ(レコメンデーションから遷移する先)
            return "activity_privilegeepisode";
        case Scene.LOUNGE:       // ラウンジ
        case Scene.LOUNGE_EVENT:       // 特集
        case Scene.LOUNGE_COMMUNITY:    // ラウンジ>コミュニティタブ
            return "activity_Lounge";
        case Scene.LOUNGE_COMMENT:
            return "activity_community_comment";
        case Scene.SETTING:      // 設定

        case Scene.SETTING_NOTICE: // 設定>お知らせ一覧
        case Scene.SETTING_SUBSCRIPTION: // 設定>定期購読一覧
        case Scene.SETTING_PAYMENT: // 設定>ポイント購入履歴一覧
        case Scene.SETTING_REGISTER: // 設定>アカウント登録
        case Scene.SETTING_LOGIN: // 設定>ログイン
        case Scene.SETTING_PROFILE: // 設定>会員情報
        case Scene.SETTING_PUSH_NOTIFICATION: // 設定>通知設定
        case Scene.SETTING_DATA_MANAGEMENT: // 設定>データ管理
        case Scene.SETTING_HELP: // 設定>ヘルプ
        case Scene.SETTING_PRIVACY: // 設定>プライバシーポリシー
        case Scene.SETTING_RULE: // 設定>利用規約
        case Scene.SETTING_TRANSACTION: // 設定>特定商取引法に基づく表記
        case Scene.SETTING_ABOUT: // 設定>このアプリについて
        case Scene.SETTING_POINT: // 設定>有料ポイントについて
        case Scene.SETTING_TERMS:   // 設定>約款・規約
        case Scene.SETTING_CODE: // 設定>コード読取
        case Scene.SETTING_LICENSE: // 設定>ライセンス
        case Scene.SETTING_BACKGROUND_DOWNLOAD:     // 設定>バックグラウンドダウンロード設定
            return "Settings";

        case Scene.VIEWER_SIDE_VIEW: // ビューアサイドビュー
            return "activity_SideView";
        case Scene.POINT_PURCHASE: // ポイント購入
            return "activity_PointPayment";

        default:
            return string.Empty;
        }
    }

    // アクティビティを全て非表示にします
    public void hideActivity ( bool isIncludeSideMenu = false )
    {
        // Only canvases that are currently active are collected, and any canvas whose name starts
        // with activity_ counts, nested ones included. Substring(9) drops that nine-character
        // prefix, so activity_sidemenu yields "sidemenu" and is spared unless isIncludeSideMenu is
        // true.
        RectTransform canvasTrs = Constant.Static.RtrsCanvasTop;
        Canvas[] activityCanvasArray = canvasTrs.GetComponentsInChildren<Canvas>();
        for ( int i = 0, cnt = activityCanvasArray.Length ; i < cnt ; ++i ) {
            if (activityCanvasArray[i].name.IndexOf("activity_") == 0) {
                if (isIncludeSideMenu || activityCanvasArray[i].name.Substring(9) != "sidemenu") {
                    activityCanvasArray[i].gameObject.SetActive(false);
                }
            }
        }
    }

    // ActivityをVisibleします
    public void dispActivity ( LinkManager.Scene _Scene ) { StartCoroutine( implVisibleActivity( _Scene, true ) ); }
    // ActivityをInvisibleします
    public void hideActivity ( LinkManager.Scene _Scene ) { StartCoroutine( implVisibleActivity( _Scene, false ) ); }
    // ActivityをVisiblethisします内部呼び出し
    private IEnumerator implVisibleActivity ( LinkManager.Scene _Scene, bool _Visible )
    {
        // Waits on WaitForModalLoadingSign first, so dispActivity and hideActivity(Scene) return
        // before the visibility actually changes.
        yield return new WaitForModalLoadingSign();

        string activityName = GetActivityName( _Scene );
        Transform actTransform = null;
        if (activityName != string.Empty) {
            // Settings is looked up under the separate SettingsCanvas; every other name is looked
            // up directly under the top canvas. A missing object is silently ignored.
            if (activityName != "Settings") {
                actTransform = Constant.Static.RtrsCanvasTop.Find( activityName );
            } else {
                actTransform = GameObject.Find( "Main Camera/SettingsCanvas" ).transform.Find( activityName );
            }
        }
        if (actTransform != null) {
            actTransform.gameObject.SetActive( _Visible );
        }
    }

    // アクティビティを削除する
    public void deleteActivity ( LinkManager.Scene[] excludeSceneList = null )
    {
        // With no list, only the side menu survives. Names are compared through GetActivityName,
        // so excluding BOOKSHELF_EPISODE also spares the STORE_EPISODE screen, since both are
        // activity_title.
        if( excludeSceneList == null ) excludeSceneList = new LinkManager.Scene[] { LinkManager.Scene.MAGAZINE_SIDE_MENU };

        RectTransform canvasTrs = Constant.Static.RtrsCanvasTop;
        Canvas[] activityCanvasArray = canvasTrs.GetComponentsInChildren<Canvas>();
        for ( int i = 0, cnt = activityCanvasArray.Length ; i < cnt ; ++i ) {
            if (activityCanvasArray[i].name.IndexOf("activity_") == 0) {
                bool isDel = true;
                for( int j = 0; j < excludeSceneList.Length; j++ ) {
                    // 指定したActivity以外は消す
                    if ( activityCanvasArray[i].name == GetActivityName( excludeSceneList[j] ) ) {
                        isDel = false;
                        break;
                    }
                }
                if( isDel ) {
                    // DestroyImmediate removes the object at once. A Find later in the same frame
                    // no longer sees it, and a following findOrCreatePrefab builds a fresh one.
                    DestroyImmediate( activityCanvasArray[i].gameObject );
                }
            }
        }
    }

    // 指定したActivityを削除する
    public void deleteActivity ( LinkManager.Scene _Scene )
    {
        // Same name lookup as implVisibleActivity, but the found object is destroyed at once
        // rather than toggled on a later frame.
        string activityName = GetActivityName( _Scene );
        Transform actTransform = null;
        if (activityName != string.Empty) {
            if (activityName != "Settings") {
                actTransform = Constant.Static.RtrsCanvasTop.Find( activityName );
            } else {
                actTransform = GameObject.Find( "Main Camera/SettingsCanvas" ).transform.Find( activityName );
            }
        }
        if (actTransform != null) {
            DestroyImmediate( actTransform.gameObject );
        }

    }

    // prefabを指定したActivityのプレハブを探して無ければ作成します
    public T findOrCreatePrefab < T > ( LinkManager.Scene scene )
    {
        // Prefabs load from the prefab folder by activity name and are parented to the top canvas,
        // or, for Settings, to the SettingsOffset child of the settings canvas. A scene with no
        // activity name, such as VIEWER, falls back to the main activity prefab.
        string activityName = GetActivityName( scene );
        if (activityName != string.Empty) {
            if (activityName != "Settings") {
                return PrefabUtil.FindOrCreate<T>( StringBufferTemporary.Sbt.medium + "prefab/" + activityName, Constant.Static.RtrsCanvasTop, false );
            } else {
                Transform goTransform = GameObject.Find( "Main Camera/SettingsCanvas" ).transform;
                return PrefabUtil.FindOrCreate<T>( StringBufferTemporary.Sbt.medium + "prefab/" + activityName, goTransform.Find( "SettingsOffset" ).transform, false );
            }
        }

        return PrefabUtil.FindOrCreate<T>( "prefab/activity_main", Constant.Static.RtrsCanvasTop, false );
    }

    // 指定したActivityを探す
    public static T findScene<T>( LinkManager.Scene scene ) // T:Type, scene
    {
        string activityName = GetActivityName( scene );
        return findScene<T>( activityName );
    }

    // 指定したActivityを探す
    public static T findScene<T>( string _Name ) // T:Type, _Name
    {
        // Searches only the direct children of the top canvas. Settings pages, which live under
        // the settings canvas, therefore give default(T), as do empty names and missing objects.
        if ( !string.IsNullOrEmpty( _Name ) ) {
            Transform find = Constant.Static.RtrsCanvasTop.Find( _Name );
            if ( find != null ) {
                return find.GetComponent<T>();
            }
        }
        return default( T );
    }

    // GoogleAnalitics送信
    public void sendGoogleAnalytics (Scene scene)
    {
        // Each scene family sends one fixed screen name. EVENT, the episode and viewer scenes, and
        // unlisted scenes such as dialogs send nothing.
        switch (scene) {
        case Scene.MAGAZINE:
        case Scene.MAGAZINE_LAUNCH:
        case Scene.MAGAZINE_NEW:
        case Scene.MAGAZINE_FREE:
            GAManager.instance.sendScreenView ("003_gotop");
            break;
        case Scene.EVENT:

            break;
        case Scene.CAMPAIGN:
            GAManager.instance.sendScreenView ("015_campaign");
            break;
        case Scene.FIRST_EPISODE:
            GAManager.instance.sendScreenView ("005_tameshiyomi");
            break;
        case Scene.PRIVILEGE_EPISODE:
            GAManager.instance.sendScreenView ("006_pointpresent");
            break;
        case Scene.BACK_NUMBER1:
        case Scene.BACK_NUMBER2:
        case Scene.BACK_NUMBER3:
            GAManager.instance.sendScreenView ("004_backnumber");
            break;
        case Scene.BOOKSHELF:
        case Scene.BOOKSHELF_MAGAZINE:
        case Scene.BOOKSHELF_TITLE:
            GAManager.instance.sendScreenView ("007_hondana");
            break;
        case Scene.BOOKSHELF_EPISODE:
        case Scene.STORE_EPISODE:

            break;
        case Scene.LOUNGE:
        case Scene.LOUNGE_EVENT:
        case Scene.LOUNGE_COMMUNITY:
            GAManager.instance.sendScreenView ("016_lounge");
            break;
        case Scene.SETTING:
        case Scene.SETTING_NOTICE:
        case Scene.SETTING_SUBSCRIPTION:
        case Scene.SETTING_PAYMENT:
        case Scene.SETTING_REGISTER:
        case Scene.SETTING_LOGIN:
        case Scene.SETTING_PROFILE:
        case Scene.SETTING_PUSH_NOTIFICATION:
        case Scene.SETTING_DATA_MANAGEMENT:
        case Scene.SETTING_HELP:
        case Scene.SETTING_PRIVACY:
        case Scene.SETTING_RULE:
        case Scene.SETTING_TRANSACTION:
        case Scene.SETTING_ABOUT:
        case Scene.SETTING_POINT:
        case Scene.SETTING_TERMS:
        case Scene.SETTING_CODE:
        case Scene.SETTING_LICENSE:
        case Scene.SETTING_BACKGROUND_DOWNLOAD:
            GAManager.instance.sendScreenView ("009_set");
            break;
        case Scene.VIEWER:
        case Scene.VIEWER_SIDE_VIEW:
            break;
        case Scene.POINT_PURCHASE:
            GAManager.instance.sendScreenView ("008_point");
            break;
        }
    }

    // アクティビティを開く
    public object execActivity ( LinkManager.Scene scene, int _Param1 = -1, ExecActivityCallback _Param2 = null, int _Param3 = -1, int _Param4 = -1, int _Param5 = -1, bool _IsPushStack = true, bool _IsNoChangeScene = false, bool _IsIgnoreTutorial = false )
    {
        // Returns the activity's Transform as an object, or null for VIEWER, LOUNGE_COMMENT and
        // scenes outside the switch. The trace, analytics and closing tutorial calls run for every
        // scene, even ones the switch ignores.
        object r = null;
        TraceExecActivity( scene );

        // GA送信
        sendGoogleAnalytics (scene);
        
        switch (scene) {

            case Scene.MAGAZINE:
            case Scene.CAMPAIGN:
            case Scene.BACK_NUMBER1:
            case Scene.PRIVILEGE_EPISODE:
            case Scene.FIRST_EPISODE:
            case Scene.BOOKSHELF:
            case Scene.BACK_NUMBER2:

            case Scene.LOUNGE:
            case Scene.POINT_PURCHASE:
            case Scene.SETTING:

            case Scene.MAGAZINE_LAUNCH:
            case Scene.MAGAZINE_NEW:
            case Scene.MAGAZINE_FREE:
            case Scene.BOOKSHELF_MAGAZINE:
            case Scene.BOOKSHELF_TITLE:
            case Scene.BOOKSHELF_EPISODE:
            case Scene.STORE_EPISODE:
            case Scene.BACK_NUMBER3:

            case Scene.LOUNGE_EVENT:
            case Scene.LOUNGE_COMMUNITY:
            case Scene.LOUNGE_COMMENT:

            case Scene.SETTING_NOTICE:
            case Scene.SETTING_SUBSCRIPTION:
            case Scene.SETTING_PAYMENT:
            case Scene.SETTING_REGISTER:
            case Scene.SETTING_LOGIN:
            case Scene.SETTING_PROFILE:
            case Scene.SETTING_PUSH_NOTIFICATION:
            case Scene.SETTING_DATA_MANAGEMENT:
            case Scene.SETTING_HELP:
            case Scene.SETTING_PRIVACY:
            case Scene.SETTING_RULE:
            case Scene.SETTING_TRANSACTION:
            case Scene.SETTING_ABOUT:
            case Scene.SETTING_POINT:
            case Scene.SETTING_TERMS:
            case Scene.SETTING_CODE:
            case Scene.SETTING_LICENSE:
            case Scene.SETTING_BACKGROUND_DOWNLOAD:

            case Scene.EVENT:
            case Scene.VIEWER:
            case Scene.VIEWER_SIDE_VIEW:
                // シーンスタックに入れる
                SceneStackDesc SceneStackDesc = null;

                // nowScene keeps the scene being left. The stack entry records it together with
                // this call's parameters and the back-key state that was active until now.
                Scene nowScene = mNowScene;
                if ( _IsPushStack ) {
                    SceneStackDesc = new SceneStackDesc();
                    SceneStackDesc.m_Scene                = nowScene;
                    SceneStackDesc.m_IsHide               = false;
                    SceneStackDesc.m_CanvasDispPriority   = m_NowCanvasDispPriority;
                    SceneStackDesc.m_PushBackKeyCallback  = m_NowPushBackKeyCallback;
                    SceneStackDesc.m_IsDisableBackKeyCallback = m_NowIsDisableBackKeyCallback;
                    SceneStackDesc.m_Param1               = _Param1;
                    SceneStackDesc.m_Param2               = _Param2;
                    SceneStackDesc.m_Param3               = _Param3;
                    SceneStackDesc.m_Param4               = _Param4;
                    SceneStackDesc.m_Param5               = _Param5;
                }

                // シーンを入れ替え
                if ( _IsNoChangeScene == false ) {
                    mOldScene = nowScene;
                    mNowScene = scene;
                    m_NowPushBackKeyCallback    = null;
                    m_NowIsDisableBackKeyCallback    = null;
                }

                Transform trfPrefab = null;
                // No viewer prefab is made here; LaunchViewer creates it. A title_id from the URL
                // goes into the pushed entry, with connection type defaulting to 1, so that
                // SetActivityEnd can pass them back when that entry is an episode page.
                if ( scene == Scene.VIEWER ) {
                    if ( _IsPushStack ) {
                        if ( hasParam("title_id") ) {
                            SceneStackDesc.m_Param3 = mParam[ "title_id" ];
                            SceneStackDesc.m_Param4 = hasParam("connection_type") ? mParam[ "connection_type" ] : 1;
                            SceneStackDesc.m_Param5 = _Param5;
                        }
                    }
                } else if ( scene == Scene.LOUNGE_COMMENT ) {
                    // プレハブは作成しない
                } else {
                    // findOrCreatePrefab returns the existing activity or builds it. The object is
                    // activated before the component checks below, which choose the setup by which
                    // component is present.
                    trfPrefab = findOrCreatePrefab<Transform>( scene );
                    trfPrefab.gameObject.SetActive( true );

                    // When _Param1 is 1, the entry goes through SetSceneStack right away and the
                    // later push is skipped, so it is not pushed twice.
                    if( trfPrefab.GetComponent<Lounge>() != null ) {
                        // 拾い読みラウンジ
                        if ( _Param1 == 1 ) { // 拾い読みラウンジへ戻ったらサイドメニューからメインへ戻るときに効かないので消しておく
                            SetSceneStack( ref SceneStackDesc );
                            _IsPushStack = false;
                        }
                        trfPrefab.GetComponent<Lounge>().Open();
                    } else if ( trfPrefab.GetComponent<TitleActivity>() != null ) {
                        //
                        // タイトル
                        //
                        TitleActivity titleActivity = trfPrefab.GetComponent<TitleActivity>();
                        // Parameters left at -1 come from the URL or from mTitle. Example: after a
                        // bookshelf/episode?title_id=42 link, onCreate gets 42 and connection type
                        // 2, and both are remembered; a later call without URL values reopens
                        // title 42 with type 2.
                        if ( _Param3 == -1 ) {
                            _Param3 = mTitle.titleId = hasParam("title_id") ? mParam[ "title_id" ] : mTitle.titleId;
                        }
                        if ( _Param4 == -1 ) {
                            _Param4 = hasParam("connection_type") ? mParam[ "connection_type" ] : -1;
                            if (_Param4 == -1) {
                                _Param4 = mTitle.connectType;
                            } else {
                                mTitle.connectType = _Param4;
                            }
                        }
                        if ( _Param5 == -1 ) {
                            _Param5 = 0;
                        }
                        titleActivity.onCreate ( _Param3 );
                        titleActivity.setConnectionType( _Param4 );
                        titleActivity.setFunctionParam( _Param5 );

                        // The opening animation's callback hides the previous screen's activity
                        // when it finishes. The scene is captured first, because mNowScene has
                        // already changed.
                        if ( titleActivity.isMenuOpen == false ) {
                            Scene _OldScene = nowScene;
                            titleActivity.OnClickMenuOpen ( () => {
                                hideActivity(_OldScene);
                            }, false );
                        }

                        // _Param1 doubles as the canvas sorting order and is kept for the stack.
                        // For example, 19 from launchActivity gives order 19; the default -1 gives
                        // order -1.
                        m_NowCanvasDispPriority = _Param1;
                        trfPrefab.GetComponent<Canvas>().sortingOrder = _Param1;
                        Canvas.ForceUpdateCanvases ();

                        // The pushed entry marks this screen to be hidden, rather than destroyed,
                        // when the back key leaves it.
                        if ( SceneStackDesc != null ) {
                            SceneStackDesc.m_IsHide = true;
                        }

                    } else if ( trfPrefab.GetComponent<Settings>() != null ) {
                        //
                        // 設定
                        //
                        if ( _Param1 != -1 ) {
                            // When _Param1 is given, the side menu is opened 0.125 s later through
                            // the link-step queue. The queue starts immediately and is advanced
                            // from Update.
                            AddLinkStep( new LinkStep( 0.125f, (int _UserData) => {
                                Transform trfCanvasTop = GameObject.Find( "Main Camera/Canvas/Top" ).GetComponent<Transform>();
                                SideMenuFragment sideMenuPrefab = PrefabUtil.FindOrCreate<SideMenuFragment>( "prefab/activity_sidemenu", trfCanvasTop, false );
                                sideMenuPrefab.gameObject.SetActive( true );
                                sideMenuPrefab.StartSettingCoroutine( false );
                            } ) );
                            StartLinkSteps();
                        }
                    } else if ( trfPrefab.GetComponent<SideView>() != null ) {
                        //
                        // サイドビュー
                        //
                        trfPrefab.GetComponent<SideView>().Open( _Param1, _Param3, _Param4, _Param5 );

                    } else if ( trfPrefab.GetComponent<PointPayment>() != null ) {
                        //
                        // ポイント購入ページ
                        //
                        trfPrefab.GetComponent<PointPayment>().Open( _Param2 );

                    } else if ( trfPrefab.GetComponent<BacknumberActivity>() != null ) {
                        //
                        // バックナンバーページ
                        //
                        int tab = 1;
                        // BACK_NUMBER3 opens tab 1, BACK_NUMBER1 tab 2 and BACK_NUMBER2 tab 3.
                        switch ( scene )
                        {
                        case Scene.BACK_NUMBER3: tab = 1; break;
                        case Scene.BACK_NUMBER1: tab = 2; break;
                        case Scene.BACK_NUMBER2: tab = 3; break;
                        }
                        trfPrefab.GetComponent<BacknumberActivity>().OnSelectTab( tab );
                    } else if ( trfPrefab.GetComponent<BookShelfActivity>() != null ) {
                        //
                        // 本棚ページ
                        //
                        int tab = 1;
                        // BOOKSHELF_MAGAZINE opens tab 1 and BOOKSHELF_TITLE tab 2; plain
                        // BOOKSHELF keeps the default of 1.
                        switch ( scene )
                        {
                        case Scene.BOOKSHELF_MAGAZINE: tab = 1; break;
                        case Scene.BOOKSHELF_TITLE:    tab = 2; break;
                        case Scene.BACK_NUMBER3:       tab = 3; break;
                        }
                        trfPrefab.GetComponent<BookShelfActivity>().OnSelectTab( tab );

                    } else if ( trfPrefab.GetComponent<PrivilegeEpisodeActivity>() != null ) {
                        //
                        // 特典エピソードページ
                        //
                        // 強制リロード指定ならリロードする
                        if ( _Param5 > 0 ) {
                            reloadNowActivity();
                        }
                    } else if( trfPrefab.GetComponent<MainActivity>() != null ) {
                        //
                        // main
                        //
                        if( scene == Scene.MAGAZINE_LAUNCH ) {
                            MainActivity.SetTabNoAndMagazineId(1, 0);
                            PopupManager.instance.InformationRequested = false;
                            PopupManager.instance.NoticeRequested = false;
                        } else if( scene == Scene.MAGAZINE_NEW || scene == Scene.MAGAZINE_FREE ) {
                            MainActivity.SetTabNoAndMagazineId(1, 0);
                            PopupManager.instance.InformationRequested = true;
                            PopupManager.instance.NoticeRequested = true;
                        } else if( isExecOnOpenUrl ) {
                            trfPrefab.GetComponent<MainActivity>().reloadActivity();
                        }
                    }
                }
                // Pushed last, so SetSceneStack sees the new mNowScene and can reset history when
                // a top activity has been reached.
                if ( _IsPushStack ) {
                    SetSceneStack( ref SceneStackDesc );
                }
                // Puts back the scene current on entry, undoing any change made by the calls
                // above.
                if ( _IsNoChangeScene ) {
                    mNowScene = nowScene;
                }
                r = trfPrefab;
            break;
        }
        // The tutorial is chosen from the scene now current, which is the new scene unless
        // _IsNoChangeScene kept the old one.
        if (_IsIgnoreTutorial == false) {
            TutorialManager.instance.showTop( mNowScene );
        }
        return r;
    }

    // シーンスタック管理
    private void SetSceneStack( ref SceneStackDesc _SceneStackDesc )
    {
        // Reaching a top activity resets history. The entry is pushed only so that modal dialogs
        // in the stack can be closed through their back callbacks, and then everything is cleared.
        // From a magazine scene the stack ends as a single NONE root; from another top scene it
        // ends as NONE with MAGAZINE above it, so back leads to the main screen and then to the
        // exit prompt.
        if ( IsTopActivity( mNowScene ) ) {
            m_SceneStack.Push( _SceneStackDesc );

            // スタックから古いモーダルを消す
            foreach ( var StackDesc in m_SceneStack )
            {
                if ( StackDesc.m_Scene == Scene.MODAL_DIALOG ) {
                    if ( StackDesc.m_PushBackKeyCallback != null ) {
                        // シーン移動したので閉じる
                        isStopJobActivityEnd = true;
                        StackDesc.m_PushBackKeyCallback();
                        isStopJobActivityEnd = false;
                    }
                }
            }
            m_SceneStack.Clear();

            _SceneStackDesc.m_Scene               = Scene.NONE;
            _SceneStackDesc.m_IsHide              = false;
            _SceneStackDesc.m_PushBackKeyCallback = null;
            _SceneStackDesc.m_IsDisableBackKeyCallback = null;
            _SceneStackDesc.m_Param1              = -1;
            _SceneStackDesc.m_Param2              = null;
            _SceneStackDesc.m_Param3              = -1;
            _SceneStackDesc.m_Param4              = -1;
            _SceneStackDesc.m_Param5              = -1;

            // 雑誌以外のトップならMagazineシーンへ戻るようにする
            if( !IsSameSceneGroup( mNowScene, Scene.MAGAZINE ) )
            {
                m_SceneStack.Push( _SceneStackDesc );
                // Because the parameter is passed by ref, the caller's variable ends up pointing
                // at this new MAGAZINE entry.
                _SceneStackDesc = new SceneStackDesc();
                _SceneStackDesc.m_Scene               = Scene.MAGAZINE;
                _SceneStackDesc.m_IsHide              = false;
                _SceneStackDesc.m_PushBackKeyCallback = null;
                _SceneStackDesc.m_IsDisableBackKeyCallback = null;
                _SceneStackDesc.m_Param1              = -1;
                _SceneStackDesc.m_Param2              = null;
                _SceneStackDesc.m_Param3              = -1;
                _SceneStackDesc.m_Param4              = -1;
                _SceneStackDesc.m_Param5              = -1;
            }
        }
        m_SceneStack.Push( _SceneStackDesc );
    }

    // シーンスタックを消す
    public void RemoveSceneStack( LinkManager.Scene _Scene )
    {
        // Removes only the topmost entry for the scene and clears m_IsHide on the entry just below
        // it. Example, top first: [VIEWER, STORE_EPISODE(hide), MAGAZINE] with VIEWER becomes
        // [STORE_EPISODE, MAGAZINE], and the episode page is now destroyed, not hidden, when left.
        bool LookFirst = true;
        bool Remove = false;
        Stack< SceneStackDesc > tmp = new Stack< SceneStackDesc >();
        foreach ( var StackDesc in m_SceneStack )
        {
            // シーンスタックから削除
            if ( LookFirst == false || StackDesc.m_Scene != _Scene ) {
                if (Remove == true) {
                    Remove = false;
                    if (StackDesc.m_IsHide == true) {
                    //  次の履歴要素を取得して非表示フラグはずしておくですよ
                        StackDesc.m_IsHide = false;
                    }
                }
                tmp.Push( StackDesc );
            } else {
                LookFirst = false;
                Remove = true;
            }
        }
        // スタックから古い指定シーンを消す
        m_SceneStack.Clear();
        // tmp holds the surviving entries in reverse order, bottom first when enumerated, so
        // pushing them back restores the original order.
        foreach ( var StackDesc in tmp )
        {
            m_SceneStack.Push( StackDesc );
        }
    }

    // 他アクティビティを開く
    public void SetOtherActivity( LinkManager.Scene scene, PushBackKeyCallback pushCallback = null, IsDisableBackKeyCallback disableCallback = null, int param5 = -1 )
    {
        // For screens that execActivity does not build. The scene being left is pushed with the
        // current back-key state and priority, and the given callbacks take over. param5 is stored
        // for SetActivityEnd to return to an episode page; LaunchViewer passes its function_param
        // here.
        mOldScene = mNowScene;
        mNowScene = scene;
        SceneStackDesc SceneStackDesc = new SceneStackDesc();
        SceneStackDesc.m_Scene                = mOldScene;
        SceneStackDesc.m_IsHide               = false;
        SceneStackDesc.m_CanvasDispPriority   = m_NowCanvasDispPriority;
        SceneStackDesc.m_PushBackKeyCallback  = m_NowPushBackKeyCallback;
        SceneStackDesc.m_IsDisableBackKeyCallback  = m_NowIsDisableBackKeyCallback;
        SceneStackDesc.m_Param1               = -1;
        SceneStackDesc.m_Param2               = null;
        SceneStackDesc.m_Param3               = -1;
        SceneStackDesc.m_Param4               = -1;
        SceneStackDesc.m_Param5               = param5;
        m_SceneStack.Push( SceneStackDesc );

        m_NowPushBackKeyCallback   = pushCallback;
        m_NowIsDisableBackKeyCallback   = disableCallback;
    }
    
    // トップアクティビティ判定
    private bool IsTopActivity( Scene _Scene )
    {
        // The main tabs and their variants. Settings, episode pages, event, viewer and dialogs are
        // not top activities. SetSceneStack resets history when one of these becomes current, and
        // launchActivity uses this to choose how to open the side menu.
        switch ( _Scene )
        {
        case Scene.MAGAZINE:
        case Scene.CAMPAIGN:
        case Scene.BACK_NUMBER1:
        case Scene.PRIVILEGE_EPISODE:
        case Scene.FIRST_EPISODE:
        case Scene.BOOKSHELF:
        case Scene.BACK_NUMBER2:
        case Scene.LOUNGE:
        case Scene.MAGAZINE_LAUNCH:
        case Scene.MAGAZINE_NEW:
        case Scene.MAGAZINE_FREE:
        case Scene.BOOKSHELF_MAGAZINE:
        case Scene.BOOKSHELF_TITLE:
        case Scene.BACK_NUMBER3:
        case Scene.LOUNGE_EVENT:       // 特集
        case Scene.LOUNGE_COMMUNITY:
            return true;
        default:
            return false;
        }
    }
    
    // 外部アクティビティ判定
    private bool IsOtherActivity( Scene _Scene )
    {
        // Overlay scenes. SetActivityEnd only swaps scene names for them and leaves their objects
        // to their own code. BackKeyCallback relies on their back callbacks to close them.
        if (_Scene == Scene.SYSTEM_DIALOG 
            || _Scene == Scene.MODAL_DIALOG 
            || _Scene == Scene.WEBVIEW
            || _Scene == Scene.MAGAZINE_SIDE_MENU
            || _Scene == Scene.VIEWER_SIDE_VIEW
            || _Scene == Scene.EVENT
            ) {
            return true;
        }
        return false;
    }

    // Applicationを終了します
    private IEnumerator EndApplication()
    {
        // Run as a coroutine started after the confirmation dialog has hidden.
        Application.Quit();
        yield break;
    }

    // アクティビティを終了する
    public object SetActivityEnd (bool isEacapeKey = false, bool isIgnoreTutorial = false)
    {
        // Set while SetSceneStack closes stale modal dialogs, so their callbacks cannot pop the
        // stack.
        if( isStopJobActivityEnd ) {
            return null;
        }

        object r = null;
        // A single entry is the root left by SetSceneStack. Nothing is popped: a back-key press
        // asks whether to quit, and any other call returns null.
        if (m_SceneStack.Count == 1) {
            // シーンスタックが1個しか無い
            if ( isEacapeKey ) {
                // アプリケーションを終了させます
                SystemDialog.ShowDialogConfirm( new SystemDialog.DialogConfirm()
                    {
                        Text = "アプリケーションを終了します",
                        ActionYes = () => {
                            SystemDialog.HideWithCallback( () => {
                                StartCoroutine( EndApplication() );
                            }, true );
                        }
                    },
                    256, 700 );
            }
            return null;
        } else {
            SceneStackDesc SceneStackDesc = m_SceneStack.Pop();

            // Leaving a normal screen hides or destroys its activity, depending on the m_IsHide
            // flag set when it was opened.
            if ( IsOtherActivity( mNowScene ) == false ) {
                if ( SceneStackDesc.m_IsHide == true ) {
                    hideActivity( mNowScene );
                } else {
                    deleteActivity( mNowScene );
                }
                // A normal previous screen is rebuilt through execActivity without pushing, so
                // going back never grows the stack.
                if ( IsOtherActivity( SceneStackDesc.m_Scene ) == false ) {
                    // 古いシーンを作る
                    int Param1 = -1;
                    int Param3 = -1;
                    int Param4 = -1;
                    int Param5 = -1;
                    // STORE_EPISODE takes the sorting order of the screen being left, which is
                    // still in m_NowCanvasDispPriority at this point. PRIVILEGE_EPISODE is forced
                    // to reload, and the episode pages then take their title, connection and
                    // function values from the entry.
                    if ( SceneStackDesc.m_Scene == Scene.STORE_EPISODE ) {
                        // 優先度を入れる
                        Param1 = m_NowCanvasDispPriority;
                    }
                    if ( SceneStackDesc.m_Scene == Scene.PRIVILEGE_EPISODE ) {
                        // 強制リロードフラグ
                        Param5 = 1;
                    }
                    if ( SceneStackDesc.m_Scene == Scene.STORE_EPISODE || SceneStackDesc.m_Scene == Scene.BOOKSHELF_EPISODE ) {
                        // スタックのパラメータをそのまま返す
                        Param3 = SceneStackDesc.m_Param3;
                        Param4 = SceneStackDesc.m_Param4;
                        Param5 = SceneStackDesc.m_Param5;
                    }

                    // 起動時の雑誌シーンは雑誌シーンに戻す
                    if ( SceneStackDesc.m_Scene == Scene.MAGAZINE_NEW 
                        || SceneStackDesc.m_Scene == Scene.MAGAZINE_FREE 
                        || SceneStackDesc.m_Scene == Scene.MAGAZINE_LAUNCH ) {
                        SceneStackDesc.m_Scene = Scene.MAGAZINE;
                    }
                    // execActivity clears the back-key callbacks, so the entry's callbacks and
                    // priority are restored only after it returns.
                    r = execActivity( SceneStackDesc.m_Scene, Param1, null, Param3, Param4, Param5, false, false, isIgnoreTutorial );
                } else {
                    // 遷移元(外部アクティビティ)をOldSに入れる
                    mOldScene = mNowScene;
                    mNowScene = SceneStackDesc.m_Scene;
                }
            } else {
                // 遷移元(外部アクティビティ)をOldSに入れる
                mOldScene = mNowScene;
                mNowScene = SceneStackDesc.m_Scene;
            }
            m_NowPushBackKeyCallback   = SceneStackDesc.m_PushBackKeyCallback;
            m_NowIsDisableBackKeyCallback   = SceneStackDesc.m_IsDisableBackKeyCallback;
            m_NowCanvasDispPriority    = SceneStackDesc.m_CanvasDispPriority;
        }
        return r;
    }

    // シーンスタックからPopしてシーンを入れかえます
    public void PopSceneStack()
    {
        // Changes only the recorded scene and back-key state. No canvas is created, hidden or
        // destroyed, so the caller handles the visuals. Popping an empty stack throws
        // InvalidOperationException.
        SceneStackDesc SceneStackDesc = m_SceneStack.Pop();
        mOldScene = mNowScene;
        mNowScene = SceneStackDesc.m_Scene;
        m_NowPushBackKeyCallback   = SceneStackDesc.m_PushBackKeyCallback;
        m_NowIsDisableBackKeyCallback   = SceneStackDesc.m_IsDisableBackKeyCallback;
        m_NowCanvasDispPriority    = SceneStackDesc.m_CanvasDispPriority;
    }

    // シーンスタックからアクティビティを表示する
    public object ReExecActivity( SceneStackDesc _Desc, bool _IsSceneOnly = false, bool _IsNoChangeScene = false )
    {
        // Rebuilds the screen an entry describes, without pushing. A null entry returns null.
        if ( _Desc == null ) {
            return null;
        }
        object r = null;
        int Param5 = _Desc.m_Param5;
        if ( _Desc.m_Scene == Scene.PRIVILEGE_EPISODE ) {
            Param5 = 1;
        }
        // PRIVILEGE_EPISODE is forced to reload, as in SetActivityEnd. With _IsSceneOnly the
        // current back-key state is kept instead of the entry's.
        r = execActivity( _Desc.m_Scene, _Desc.m_Param1, _Desc.m_Param2, _Desc.m_Param3, _Desc.m_Param4, Param5, false, _IsNoChangeScene );
        if ( _IsSceneOnly == false ) {
            m_NowPushBackKeyCallback   = _Desc.m_PushBackKeyCallback;
            m_NowIsDisableBackKeyCallback   = _Desc.m_IsDisableBackKeyCallback;
            m_NowCanvasDispPriority    = _Desc.m_CanvasDispPriority;
        }

        return r;
    }

    // Backkeyを押したときの処理
    public void BackKeyCallback ( int UserData )
    {
        // The instance getter can return null; in that case the press is allowed. Presses pass
        // through DoubleClickCheck, so one arriving within 0.4 s of the last accepted click is
        // dropped.
        bool isEnable = true;
        if ( instance != null ) {
            isEnable = instance.IsEnableBackKey(true);
        }
        if ( isEnable )
        {
            DoubleClickCheck(delegate() {
                BackKeyCallback();
            });
        }
    }

    // Backkeyコールバック設定関数
    public void BackKeyCallback ()
    {
        // The scene is read before the callback runs, because the callback may itself pop the
        // stack. SetActivityEnd runs only when the press started on a screen that is not an
        // overlay.
        Scene oldScene = mNowScene;
        if ( m_NowPushBackKeyCallback != null ) {
            m_NowPushBackKeyCallback();
        }
        // チュートリアルを閉じる
        TutorialManager.instance.dispose();

        if ( !IsOtherActivity( oldScene  ) ) {
            SetActivityEnd( true );
        }
        // The time stamp makes IsEnableBackKey refuse presses for the next 0.4 s.
        m_DisableBackKeyTime = Time.time;
    }

    // Backkeyコールバック設定関数
    public void SetPushBackKeyCallback ( PushBackKeyCallback callback ) { m_NowPushBackKeyCallback = callback; }
    // Backkey外部コントロールを有効にする関数
    public void SetEnableExternalControlBackKey( bool _Enable ) { m_IsExternalControlBackKey = _Enable; }
    // BackKeyを無効にするコールバックを設定します
    public void SetDisableBackKeyCallback ( IsDisableBackKeyCallback disableCallback ) { m_NowIsDisableBackKeyCallback = disableCallback; }
    // BackKeyが押せない状態か判定します
    public bool IsDisableBackKey ()
    {
        // With no callback installed, the back key is not disabled.
        if ( m_NowIsDisableBackKeyCallback != null ) {
            return m_NowIsDisableBackKeyCallback ();
        }
        return false;
    }

    // BackKeyが押せる状態か判定します
    public bool IsEnableBackKey ( bool _IsMain = false )
    {
        // Holding a touch or mouse button keeps pushing the stamp forward. For example, a release
        // at t=10.0 blocks the back key until after t=10.4.
        if ( UnityEngine.Input.GetMouseButton( 0 ) ) {
            m_DisableBackKeyTime = Time.time;
        }

        if ( Time.time - m_DisableBackKeyTime <= m_DoubleClickTime ) {
            return false;
        }

        if ( ModalLoadingSign.m_IsShow ) {
            return false;
        }

        // When external control is enabled, only the hardware path, which passes true, is blocked;
        // callers that pass false are still allowed.
        if ( _IsMain && m_IsExternalControlBackKey ) {
            return false;
        }

        if ( IsDisableBackKey() ) {
            return false;
        }
        return true;
    }

    // 設定画面の表示優先度パッチ対応
    public void PatchForceDispPriority ()
    {
        // Only the first call after Awake has an effect: it puts the settings canvas at sorting
        // order 50 and refreshes the canvases.
        if ( !isEndPatch ) {
            isEndPatch = true;
            var goSettingCanvas = GameObject.Find( "/Main Camera/SettingsCanvas" ).GetComponent<Canvas>();
            goSettingCanvas.sortingOrder = 50;
            Canvas.ForceUpdateCanvases();
        }
    }

    // アクティビティビューアを起動(課金確認開始)
    public void LaunchViewerMagazine( int magazineId, bool isAvailable, int page = 0 ) { LaunchViewer( magazineId, 0, isAvailable ); }

    // アクティビティビューアを起動(課金確認開始)
    public void LaunchViewerEpisode ( int episodeId, bool isAvailable, int page = 0 ) { LaunchViewer( 0, episodeId, isAvailable ); }

    // アクティビティビューアを起動(課金確認開始)
    public void LaunchViewer ( int magazineId, int episodeId, bool isAvailable, int page = 0, int function_param = 0 )
    {
        // Bookmarks are cleared before either branch runs, including the purchase branch.
        ViewerBookmarker.unmark();

        // Content that is not available opens a purchase dialog instead of the viewer. An episode
        // id of 0 selects the magazine flow.
        if (!isAvailable) {
            if (episodeId == 0) {
                OnPurchasedAction OnPurchased = () => {
                };
                StartCoroutine( LaunchPurchaseMagazineViewOnView( magazineId, OnPurchased ) );
            } else {
                OnPurchasedAction OnPurchased = () => {
                };
                StartCoroutine( LaunchPurchaseEpisodeViewOnView( episodeId, OnPurchased ) );
            }
            return;
        }

        // Any open title screen's menu is closed before the viewer appears.
        TitleActivity activityEpisode = PrefabUtil.Find<TitleActivity>( GetActivityName(Scene.BOOKSHELF_EPISODE), Constant.Static.RtrsCanvasTop );
        if ( activityEpisode != null ) {
            activityEpisode.OnClickMenuClose( true );
        }

        // An existing viewer object is reused. A dialog on top is popped first.
        GameObject goActivity = GameObject.Find( StringBufferTemporary.Sbt.medium + "Main Camera/Canvas/Top" + "/activity_viewer" );
        if (goActivity != null) {
            if ( mNowScene == Scene.MODAL_DIALOG || mNowScene == Scene.SYSTEM_DIALOG ) {
                instance.SetActivityEnd();
            }


            // BeforeS and BeforeSS are the top and second stack entries, with side-menu entries
            // counted.
            Scene BeforeS = GetBeforeScene( true );
            Scene BeforeSS = GetBeforeScene( true, 2 );
            // From the side view shown over the viewer, the older viewer entry is removed, the
            // side view destroyed and the stack popped again, so the viewer reopens without a
            // duplicate viewer entry.
            if (mNowScene == Scene.VIEWER_SIDE_VIEW && BeforeS == Scene.VIEWER) {
                // サイドビューの場合はスタックから消す
                instance.RemoveSceneStack( BeforeS );

                // サイド表示
                instance.deleteActivity( Scene.VIEWER_SIDE_VIEW );
                instance.SetActivityEnd();
            }
            else if ( mNowScene == Scene.STORE_EPISODE && BeforeS == Scene.VIEWER ) {
                // エピソード画面経由のビューアの場合はスタックから消す
                instance.RemoveSceneStack( BeforeS );

                if ( BeforeSS == Scene.STORE_EPISODE ) {
                    instance.RemoveSceneStack( BeforeSS );
                }
            }

            // Only a scene that is not already VIEWER pushes a stack entry for it.
            if ( mNowScene != Scene.VIEWER ) {
                instance.SetOtherActivity( LinkManager.Scene.VIEWER, null, null, function_param );
            }

            goActivity.gameObject.SetActive(true);
            ViewerActivity viewerPrefab = goActivity.GetComponent<ViewerActivity>();
            viewerPrefab.onCreate( magazineId, episodeId, page );
            viewerPrefab.setBackKey();
            viewerPrefab.setEnableRotate( true );
        } else {
            // A new viewer hides the current screen and keeps only the side menu and the title
            // screen. execActivity then records VIEWER on the stack before the prefab is created.
            hideActivity( mNowScene );
            deleteActivity( new LinkManager.Scene[] { LinkManager.Scene.MAGAZINE_SIDE_MENU, Scene.BOOKSHELF_EPISODE } );
            execActivity( Scene.VIEWER, -1, null, -1, -1, function_param );

            ViewerActivity viewerPrefab = PrefabUtil.Create<ViewerActivity>( "prefab/activity_viewer", Constant.Static.RtrsCanvasTop, false );
            RectTransform trsActivity = viewerPrefab.GetComponent< RectTransform>();
            // The viewer starts one canvas height below the screen and slides up to y 0, with
            // onCreate called when the slide completes.
            trsActivity.anchoredPosition = new Vector2( trsActivity.anchoredPosition.x, -1 * Constant.Static.RtrsCanvas.sizeDelta.y );
            // The tween check is made on this component's own transform, not on the viewer's.
            if ( !DOTween.IsTweening( transform ) ) {
                trsActivity.DOAnchorPosY(
                    0,
                    viewerPrefab.createEasingNum
                    ).SetEase(Ease.InOutExpo).OnComplete(() => {
                        viewerPrefab.onCreate( magazineId, episodeId, page );
                    });
            }
        }
    }

    // 課金確認画面用コルーチンエピソード版
    private IEnumerator LaunchPurchaseEpisodeViewOnView ( int episodeId, OnPurchasedAction onPurchased )
    {
        // The loading sign stays up through all three requests. Each error path hides it before
        // stopping.
        ModalLoadingSign.Show( true, 100 );

        // エピソード取得
        using( PaymentEpisodeConnection con = new PaymentEpisodeConnection(episodeId) ) {
            yield return con;
            if ( con.IsError() ) {
                ModalLoadingSign.Hide( false );
                yield break;
            }
            // The episode response is kept, because the later requests reuse the variable name
            // con.
            PaymentConnectionBase.Response response = con.res;

            using( SubscriptionConnection con2 = new SubscriptionConnection() ) {
                yield return con2;
                if ( con2.IsError() ) {
                    ModalLoadingSign.Hide( false );
                    yield break;
                }

                using( AccountPointConnection con3 = new AccountPointConnection( string.Empty ) ) {
                    yield return con3;
                    if ( con3.IsError() ) {
                        ModalLoadingSign.Hide( false );
                        yield break;
                    }
                    AccountPointConnection.Response response3 =  con3.res;

                    // 購入確認ダイアログ起動
                    ModalDialog.DialogPurchaseEpisodeParam param = new ModalDialog.DialogPurchaseEpisodeParam();
                    param.TitleId = response.titleId;
                    param.EpisodeId = response.Episode.Id;
                    param.EpisodeImageUrl = response.Episode.ThumbnailImageUrl;
                    param.EpisodeTitle = response.Episode.TitleName;
                    param.EpisodeName = response.Episode.Name;
                    param.EpisodeIntroduction = response.Episode.ShortIntroduction;
                    param.EpisodeAuthor = response.Episode.Author;
                    param.hasEpisodePointPurchase = false;
                    param.EpisodePoint = 0;
                    param.PointCount = response3.point;
                    Point.setPoint(response3.point);
                    // When several point payments exist, the last one wins for EpisodePoint.
                    int maxI = response.EpisodePayments.Count;
                    for( int i=0; i<maxI; i++ )
                    {
                        PaymentConnectionBase.Payment p = response.EpisodePayments[ i ];
                        if ( p.Type == 1 ) { // JniObjectItemPurchase.PAYMENT_TYPE_POINT 
                            param.hasEpisodePointPurchase = true;
                            param.EpisodePoint = p.Point;
                        } else if ( p.Type == 5 ) { // JniObjectItemPurchase.PAYMENT_TYPE_SUBSCRIPTION
                            param.hasMagazineSubscriptionPurchase = true;
                        }

                    }

                    param.MagazineId = response.Magazine.Id;
                    param.MagazineCoverImageUrl = response.Magazine.CoverImageUrl;
                    param.MagazineTitle = StringUtil.getMagazineString(response.Magazine.Type);
                    param.MagazineIssue = StringUtil.getIssueString( response.Magazine.Year, response.Magazine.Issue, response.Magazine.Type  );
                    param.MagazineType = response.Magazine.Type;
                    param.MagazineDescription = response.Magazine.ShortIntroduction;

                    param.hasMagazinePointPurchase = false;
                    param.MagazinePoint = 0;

                    //181022 定期購読制
                    param.subscription_image = response.subscription_image;

                    // Magazine payments are scanned the same way. A subscription payment on either
                    // list sets hasMagazineSubscriptionPurchase.
                    int j = 0;
                    int c = response.MagazinePayments.Count;
                    while ( j < c )
                    {
                        if ( response.MagazinePayments[ j ].Type == 1 ) { // JniObjectItemPurchase.PAYMENT_TYPE_POINT
                            param.hasMagazinePointPurchase = true;
                            param.MagazinePoint = response.MagazinePayments[ j ].Point;
                        } else if ( response.MagazinePayments[ j ].Type == 5 ) { // JniObjectItemPurchase.PAYMENT_TYPE_SUBSCRIPTION //181022 定期購読制
                            param.hasMagazineSubscriptionPurchase = true;
                        }
                        j++;
                    }

                    // Without any point price for either the episode or the magazine, a fixed OK
                    // dialog is shown instead of the purchase dialog.
                    if ( !param.hasEpisodePointPurchase && !param.hasMagazinePointPurchase ) {
                        SystemDialog.ShowDialogOk(new SystemDialog.DialogOk() { Text = "購入できません\n\nデータが更新されたため、購入できませんアプリを再起動し再度ご確認ください"}, 256);
                    } else {
                        ModalDialog.ShowDialogPurchaseEpisode( param );
                    }
                }
            }
        }
        // Reached only on success; the error paths hide the sign themselves.
        ModalLoadingSign.Hide( false );
    }

    // 課金確認画面用コルーチン
    private IEnumerator LaunchPurchaseMagazineViewOnView ( int magazineId, OnPurchasedAction onPurchased )
    {
        // Like the episode flow, but it skips the point balance request and the no-price check.
        ModalLoadingSign.Show( true, 100 );

        // 雑誌
        using( PaymentMagazineConnection con = new PaymentMagazineConnection(magazineId) ) {
            yield return con;
            if ( con.IsError() ) {
                ModalLoadingSign.Hide( false );
                yield break;
            }
            PaymentConnectionBase.Response response = con.res;

            using( SubscriptionConnection con2 = new SubscriptionConnection() ) {
                yield return con2;
                if ( con2.IsError() ) {
                    ModalLoadingSign.Hide( false );
                    yield break;
                }

                // 購入確認ダイアログ起動
                ModalDialog.DialogPurchaseEpisodeParam param = new ModalDialog.DialogPurchaseEpisodeParam();
                // isMagazine switches the shared purchase dialog to its magazine layout. The
                // episode fields stay unset.
                param.isMagazine = true;
                param.MagazineId = response.Magazine.Id;
                param.MagazineCoverImageUrl = response.Magazine.CoverImageUrl;
                param.MagazineTitle = StringUtil.getMagazineString(response.Magazine.Type);
                param.MagazineIssue = StringUtil.getIssueString(response.Magazine.Year, response.Magazine.Issue,response.Magazine.Type);
                param.MagazineDescription = response.Magazine.ShortIntroduction;

                param.hasMagazinePointPurchase = false;
                param.MagazinePoint = 0;

                int i = 0;
                int c = response.MagazinePayments.Count;
                while ( i < c )
                {
                    if ( response.MagazinePayments[ i ].Type == 1 ) { // JniObjectItemPurchase.PAYMENT_TYPE_POINT
                        param.hasMagazinePointPurchase = true;
                        param.MagazinePoint = response.MagazinePayments[ i ].Point;
                    } else if ( response.MagazinePayments[ i ].Type == 5 ) { // JniObjectItemPurchase.PAYMENT_TYPE_SUBSCRIPTION //181022 定期購読制
                        param.hasMagazineSubscriptionPurchase = true;
                    }
                    i++;
                }

                // The dialog opens even when no point payment exists.
                ModalDialog.ShowDialogPurchaseEpisode( param );
            }
        }
        ModalLoadingSign.Hide( false );
    }

    // 一個上のSceneを返す
    public Scene GetBeforeScene( bool isExcludeMagazineSideMenu = false, int no = 1 )
    {
        // Returns NONE when the stack has fewer matching entries than requested.
        SceneStackDesc Desc = GetBeforeSceneDesc( isExcludeMagazineSideMenu, no );
        return Desc != null ? Desc.m_Scene : LinkManager.Scene.NONE;
    }

    // 一個上のSceneDescを返す
    public SceneStackDesc GetBeforeSceneDesc( bool isExcludeMagazineSideMenu = false, int no = 1 )
    {
        int cnt = 1;
        foreach ( var StackDesc in m_SceneStack )
        {
            // When true, every entry is counted; when false, side-menu entries are skipped.
            // Example, top first: [MAGAZINE_SIDE_MENU, VIEWER, MAGAZINE] gives VIEWER for (false,
            // 1) and MAGAZINE_SIDE_MENU for (true, 1).
            if ( isExcludeMagazineSideMenu || ( isExcludeMagazineSideMenu == false && StackDesc.m_Scene != Scene.MAGAZINE_SIDE_MENU ) ) {
                if ( cnt == no ) {
                    return StackDesc;
                }
                cnt++;
            }
        }
        return null;
    }

    // 現在開いてるページのリロード
    public void reloadNowActivity()
    {
        Scene scene = mNowScene;
        Transform trfPrefab;
        // The viewer is skipped because it has no activity name, and findOrCreatePrefab would
        // otherwise return the main activity.
        if(scene == Scene.VIEWER)
            return;
        
        // Runs for every other scene, so a missing activity is instantiated even when the switch
        // has no reload for it.
        trfPrefab = findOrCreatePrefab<Transform>( mNowScene );
        switch (scene) {
        case Scene.MAGAZINE:
        case Scene.MAGAZINE_LAUNCH:
        case Scene.MAGAZINE_NEW:
        case Scene.MAGAZINE_FREE:
            if ( trfPrefab.GetComponent<MainActivity>() != null ) {
                trfPrefab.GetComponent<MainActivity>().reloadActivity();
            }
            break;
            
        case Scene.CAMPAIGN:
            break;
            
        case Scene.BACK_NUMBER1:
        case Scene.BACK_NUMBER2:
        case Scene.BACK_NUMBER3:
            if ( trfPrefab.GetComponent<BacknumberActivity>() != null ) {
                trfPrefab.GetComponent<BacknumberActivity>().reloadActivity();
            }
            break;
            
        case Scene.STORE_EPISODE:
            if ( trfPrefab.GetComponent<TitleActivity>() != null ) {
                trfPrefab.GetComponent<TitleActivity>().reloadActivity();
            }
            break;
            
        case Scene.BOOKSHELF:
            break;
            
        case Scene.LOUNGE:
            break;
            
        case Scene.PRIVILEGE_EPISODE:
            if ( trfPrefab.GetComponent<PrivilegeEpisodeActivity>() != null ) {
                trfPrefab.GetComponent<PrivilegeEpisodeActivity>().reloadActivity();
            }
            break;
        }
    }

    // MainActivityのリロード
    public void reloadMainActivity()
    {
        // Reloads only objects that already exist: the main activity, and the side menu's list.
        string activityName = GetActivityName( Scene.MAGAZINE );
        MainActivity MagazineLatestActivity = PrefabUtil.Find<MainActivity>( activityName, Constant.Static.RtrsCanvasTop );
        if ( MagazineLatestActivity != null ) {
            MagazineLatestActivity.reloadActivity();
        }

        activityName = GetActivityName( Scene.MAGAZINE_SIDE_MENU );
        SideMenuFragment sideMenu = PrefabUtil.Find<SideMenuFragment>( activityName, Constant.Static.RtrsCanvasTop );
        if ( sideMenu != null ) {
            sideMenu.ReloadAdapter(false);
        }
    }

    // ポイントリロード
    public void ReloadPoint( bool andCampainCheck = false )
    {
        // Starts a coroutine; the point display updates once the request finishes.
        StartCoroutine( coroutineReloadPoint( andCampainCheck ) );
    }
    // ポイントリロード
    private IEnumerator coroutineReloadPoint( bool andCampainCheck = false )
    {
        // The server is asked only if something visible shows points: a Point widget, the title or
        // lounge screen, or a purchase dialog that needs reloading.
        bool isUpdate = false;
        RectTransform capTrs = Constant.Static.RtrsCanvasTop;
        // Main以外のポイントもリロードする
        Point[] points = capTrs.GetComponentsInChildren<Point>(true);
        if ( points.Length > 0 ) {
            isUpdate = true;
        }

        string activityName = GetActivityName( Scene.BOOKSHELF_EPISODE );
        TitleActivity titleActivityTouch = PrefabUtil.Find<TitleActivity>( activityName, Constant.Static.RtrsCanvasTop );
        if ( titleActivityTouch != null ) {
            isUpdate = true;
        }

        activityName = GetActivityName( Scene.LOUNGE );
        Lounge loungeActivity = PrefabUtil.Find<Lounge>( activityName, Constant.Static.RtrsCanvasTop );
        if ( loungeActivity != null ) {
            isUpdate = true;
        }

        if ( ModalDialog.IsReloadDialogPurchaseEpisode2() ) {
            isUpdate = true;
        }

        if( isUpdate ) {
            using( AccountPointConnection con = new AccountPointConnection( "LinkManager_ReloadPoint" ) ) {
                yield return con;
                // On a failed request the stored point value is left as it was, but the widgets
                // below are still refreshed from it.
                if( !con.IsError() ) {
                    Point.setPoint( con.res.point );
                } 
            }
        }
        // ポイント反映
        points.Initialize();
        points = null;
        // Widgets are collected again after the request, because the hierarchy may have changed
        // while waiting.
        points = capTrs.GetComponentsInChildren<Point>(true);
        
        foreach ( var point in points )
        {
            point.reloadPoint( false );
            if ( andCampainCheck ) {
                GaltaZa.instance.SetPointPanel( point.transform.parent.parent.gameObject, false, point.getShiftItemName() );
            }
        }

        // 本棚アクティビティのポイント反映処理
        activityName = GetActivityName( Scene.BOOKSHELF_EPISODE );
        titleActivityTouch = PrefabUtil.Find<TitleActivity>( activityName, Constant.Static.RtrsCanvasTop );
        if ( titleActivityTouch != null ) {
            titleActivityTouch.ReloadUpdatePoint( false );
        }

        // 拾い読みラウンジアクティビティのポイント反映処理
        activityName = GetActivityName( Scene.LOUNGE );
        loungeActivity = PrefabUtil.Find<Lounge>( activityName, Constant.Static.RtrsCanvasTop );
        if ( loungeActivity != null ) {
            loungeActivity.ReloadUpdatePoint( false );

            if ( andCampainCheck ) {
                GaltaZa.instance.SetPointPanel( loungeActivity.gameObject, true, string.Empty );
            }
        }

        // The purchase dialog refresh runs whether or not a request was made.
        ModalDialog.ReloadDialogPurchaseEpisode2();

    }

    // 通信中メッセージを出す
    public Transform setContentView ( Transform content, string message = "", float offset = 0 )
    {
        // Instantiates the message panel under content, shifted down or up by offset in the y
        // direction, and returns it so the caller can remove it later.
        GameObject model = Resources.Load<GameObject>("prefab/view_content_base");
        RectTransform addTransform = PrefabUtil.Create<RectTransform>( model, content, false );
        addTransform.Find("base/text").GetComponent<Text>().text = message;
        addTransform.anchoredPosition += new Vector2(0, offset);
        addTransform.gameObject.SetActive(true);

        return addTransform;
    }

    // 通信中メッセージを消す
    public void unsetContentView ( Transform content )
    {
        // Finds only the first direct child with that name, so one call removes one panel.
        Transform erasePanel = content.Find( "view_content_base" );
        // Uses UnityEngine.Object's bool conversion, which is false for missing or destroyed
        // objects.
        if (erasePanel != false) {
            DestroyImmediate( erasePanel.gameObject );
        }
    }
    
#region --------バックキー氏の処理－－－－－
    // メイントップに戻ります！
    public bool ShowMagazineTop()
    {
        // 設定画面を取得
        Transform Canvas = GameObject.Find( "Main Camera/SettingsCanvas" ).transform.Find( "Settings" );

        GameObject goMainActivity = GameObject.Find( StringBufferTemporary.Sbt.medium + "Main Camera/Canvas/Top" + "/activity_main" );
        // When the main activity exists and the next stack entry, side menus skipped, is a
        // magazine scene, main is reloaded in place if it is still processing. Otherwise the main
        // screen is opened through execActivity. true means a new execActivity call was made.
        if ( goMainActivity != null && IsSameSceneGroup( GetBeforeScene(false, 1), Scene.MAGAZINE ) )
        {
            MainActivity Prefab = goMainActivity.GetComponent<MainActivity>();
            if ( !Prefab.IsFinishProcessing() ) { 
                Prefab.reloadActivity();
            }
        } else {
            LinkManager.instance.execActivity( Scene.MAGAZINE );
            return true;
        }
        return false;
    }
    
#endregion ------------------------------------


    // クリックイベント判定
    public static void DoubleClickCheck( ClickEvent callback ) {
        // A click is accepted only outside the 0.4 s window. Accepting it restarts the window;
        // rejected clicks do not.
        if ( !IsDoubleClickCheck() ) {
            ClearDoubleClickCheck();
            callback();
        }
    }
    
    // ダブルクリック判定時間外か判定
    public static bool IsDoubleClickCheck() {
        // A time of 0 means no click yet. Example: a click accepted at t=5.0 blocks clicks until
        // t=5.4, and one at 5.45 goes through.
        if ( instance_.m_ClickTime == 0 || ( (Time.time - instance_.m_ClickTime) > instance_.m_DoubleClickTime ) ) {
            return false;
        }
        return true;
    }
    
    // クリック時間を消します
    public static void ClearDoubleClickCheck() {
        // Records the current time as the last accepted click.
        instance_.m_ClickTime = Time.time;
    }
    
#region ------- アクティビティチェック ------
    // アクティビティを確認
    private void CheckActivity()
    {
    }
#endregion -------------------------------------

#region --------アクティビティビューア遷移用処理－－－－－
    
    // アクティビティビューア無効化（アクティビティビューア以外が起動してる状態）
    public static void disableActivityViewer ()
    {
        // Screen rotation is ended before the viewer is hidden, so other screens are laid out in
        // the normal orientation.
        GameObject goActivity = GameObject.Find( StringBufferTemporary.Sbt.medium + "Main Camera/Canvas/Top" + "/activity_viewer" );
        if ( goActivity!=null ) {
            Constant.Static.RtrsCanvas.GetComponent<CanvasScalerController>().EndScreenRotate();
            goActivity.SetActive( false );
        }
    }
    
    // アクティビティビューア有効化（アクティビティビューアのみ起動してる状態）
    public static void enableActivityViewer ()
    {
        // The viewer is shown again only when it is the top stack entry, or sits just below a
        // modal dialog; side-menu entries are skipped in both lookups.
        if ( instance.GetBeforeScene() == Scene.VIEWER || // == viewer > modal
                (instance.GetBeforeScene(false,2) == Scene.VIEWER && instance.GetBeforeScene() == Scene.MODAL_DIALOG) )
        {
            GameObject goActivity = GameObject.Find( StringBufferTemporary.Sbt.medium + "Main Camera/Canvas/Top" + "/activity_viewer" );

            if ( goActivity!=null ) {
                goActivity.SetActive(true);
            }
        }
    }
#endregion
}
