/*
 * Sits on the main camera and runs app-wide housekeeping. It forwards error and exception logs to
 * the server trace endpoint and then quits. It drops the frame rate after a spell without touch.
 * It measures cached storage on a background ThreadStorage thread, which a coroutine polls through
 * isEnd. It also sets up the point button from campaign data fetched from the server, dispatches
 * registered back-key callbacks on Escape, and reads the build date from a bundled text resource.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Threading;
using LitJson;

[ExecutionOrder(-100)]
[ExecuteInEditMode]
public class GaltaZa : MonoBehaviour
{
    /// <summary>
    /// Update holds FPS_HIGH while the screen is touched and switches to FPS_LOW once waitTimer
    /// reaches this many seconds without touch.
    /// </summary>
    private const float FPS_WAIT_TIME = 5.0f;	// 何秒間タッチしないとFPSを下げるか
    private const int FPS_HIGH = 60;
    private const int FPS_LOW = 20;
    private static GaltaZa instance_;
    [ShowOnly, SerializeField]public string buildDate = string.Empty;
    public bool changeFps;
    /// <summary>
    /// Last rate passed to Application.targetFrameRate, so SetFps can tell whether a call really
    /// changes anything.
    /// </summary>
    [ShowOnly, SerializeField]private int forceFps;
    [ShowOnly, SerializeField]private float waitTimer;
    /// <summary>
    /// -1 until the point/extra response sets it; a value of 1 selects the campaign look in
    /// SetPointPanelDetail.
    /// </summary>
    public static int m_IsCampaign = -1;
    public static string m_CampaignStartDate = string.Empty;
    public static string m_CampaignFinishDate = string.Empty;
    [ShowOnly, SerializeField]public string userData = string.Empty;

    /// <summary>
    /// Two descriptors are equal only when Callback, UserData and RemoveOnCall all match, so one
    /// delegate can be registered once per UserData and flag pair.
    /// </summary>
    private struct BackKeyCallbackDesc {
        public BackKeyCallback Callback;
        public int UserData;
        public bool RemoveOnCall;
        public override bool Equals(System.Object _Object) {
            // nullチェック及びキャスト可能かどうかの検査
            if (_Object == null || GetType() != _Object.GetType()) {
                return false;
            }

            BackKeyCallbackDesc _Desc = (BackKeyCallbackDesc)_Object;
            if (Callback != _Desc.Callback) {
                return false;
            }
            if (UserData != _Desc.UserData) {
                return false;
            }
            if (RemoveOnCall != _Desc.RemoveOnCall) {
                return false;
            }

            return true;
        }

        public override int GetHashCode() {
            // Leaves out RemoveOnCall, which is harmless because equal descriptors always share
            // Callback and UserData.
            return Callback.GetHashCode() + UserData;
        }
        public static bool operator == (BackKeyCallbackDesc _Desc1, BackKeyCallbackDesc _Desc2) {
            return _Desc1.Equals(_Desc2);
        }
        public static bool operator != (BackKeyCallbackDesc _Desc1, BackKeyCallbackDesc _Desc2) {
            return !_Desc1.Equals(_Desc2);
        }
    }
    /// <summary>
    /// Registration order is the order in which LateUpdate invokes the callbacks.
    /// </summary>
    List<BackKeyCallbackDesc> m_BackKeyCallbackDescs = new List<BackKeyCallbackDesc>();

    /// <summary>
    /// Shared between the main thread and one worker thread: progress is written under lock(this),
    /// isEnd is polled by the coroutine, and listKey/listSize filled by a size calculation are what
    /// a later delete walks.
    /// </summary>
    public class ThreadStorage
    {
        public Thread system = null;
        public JsonData magazines;
        public string path;
        public string path2;
        public bool isEnd;
        public bool isExec = false;
        public long totalSize;

        public Dictionary<string, long> listSize = null;
        public List<string> listKey = null;
        int deleteId;
        public float progress = 0.0f;

        public ThreadStorage()
        {
            this.system = null;
            this.isExec = false;
            this.listSize = null;
            this.listKey = null;
            this.path = FileCacheUtil.getCachePath();
        }

        public void Init()
        {
            // isExec stays true until End, which keeps CalcUseStorage from starting a second job
            // in the meantime.
            this.isExec = true;
            this.isEnd = false;
            this.progress = 0.0f;
        }

        public void StartCalc(JsonData _magazines)
        {
            this.isEnd = false;

            this.magazines = _magazines;
            this.progress = 0.0f;
            // Fresh collections each run, so keys from an earlier calculation never leak into this
            // one.
            this.listSize = new Dictionary<string, long>();
            this.listKey = new List<string>();
            this.system = new Thread(this.threadCalcStorageSize);
            this.system.Start();
        }

        /// <summary>
        /// Relies on listKey from a prior StartCalc; 0 deletes the icon directory, -1 deletes every
        /// recorded directory, and any other value deletes that magazine id.
        /// </summary>
        public void StartDelete(int deleteId)
        {
            this.isEnd = false;
            this.deleteId = deleteId;
            this.progress = 0.0f;
            this.system = new Thread(this.threadDeleteStorage);
            this.system.Start();
        }

        public void End()
        {
            if (this.system != null)
            {
                // Blocks until the worker finishes before the shared collections are cleared under
                // it.
                this.system.Join();
                this.system = null;
            }
            if (this.listSize != null)
            {
                this.listSize.Clear();
                this.listSize = null;
            }
            if (this.listKey != null)
            {
                this.listKey.Clear();
                this.listKey = null;
            }
            this.magazines = null;
            this.isExec = false;
            this.isEnd = false;
        }

        /// <summary>
        /// For each magazine id whose cache subdirectory exists, it records the size and adds it to
        /// totalSize. Then it does the same for the icon directory. Any exception ends the magazine
        /// loop but keeps the sizes gathered so far.
        /// </summary>
        private void threadCalcStorageSize()
        {
            lock (this)
            {
                this.progress = 0.0f;
            }
            this.totalSize = 0;
            try
            {
                int max = this.magazines.Count;
                for (int i = 0; i < max; ++i) {
                    JsonData magazine = this.magazines[i];
                    string id = magazine.GetInt("id").ToString();

                    string mpath = this.path + "/" + id; 
                    if(FileCacheUtil.isExistDir(mpath)) {
                        long size = FileCacheUtil.getCacheSize(mpath);
                        this.listKey.Add(id);
                        this.listSize.Add(id, size);
                        this.totalSize += size;
                    }

                    lock (this)
                    {
                        // Progress runs i/max, so for 4 magazines it reports 0, 0.25, 0.5, 0.75;
                        // completion is signalled by isEnd, not by progress reaching 1.
                        this.progress = (float)i / (float)max;
                    }
                }
            }
            catch (Exception e) { }

            try
            {
                string icon_path = this.path + "/icon";
                if(FileCacheUtil.isExistDir(icon_path)) {
                    long icon_size = FileCacheUtil.getCacheSize(icon_path);
                    this.listKey.Add("icon");
                    this.listSize.Add("icon", icon_size);
                    this.totalSize += icon_size;
                }
            }
            catch (Exception e) { }
            // Set last, after totalSize is final, so the polling coroutine reads a complete total.
            this.isEnd = true;

        }

        private void threadDeleteStorage()
        {
            lock (this)
            {
                this.progress = 0.0f;
            }
            // For example, deleteId 12 removes "<path>/12" only when "12" was recorded in listKey.
            string id = deleteId == 0 ? "icon" : deleteId.ToString();
            int max = this.listKey.Count;
            for (int i = 0; i < max; ++i)
            {
                // With -1, each key is compared with itself, so every recorded directory is
                // removed.
                if (deleteId == -1) {
                    id = this.listKey[i];
                }
                if (this.listKey[i] == id) {
                    string mpath = this.path + "/" + id;
                    FileCacheUtil.deleteCacheDir(mpath);
                }

                lock (this)
                {
                    this.progress = (float)i / (float)max;
                }
            }
            this.isEnd = true;
        }

    }
    private ThreadStorage threadStorage;

    /// <summary>
    /// Resolved lazily from the object named "Main Camera"; returns null when that object is
    /// absent.
    /// </summary>
    public static GaltaZa instance {
        get {
            if (instance_ == null) {
                GameObject go = GameObject.Find("Main Camera");
                if (go != null) {
                    instance_ = go.GetComponent<GaltaZa>();
                }
            }
            return instance_;
        }
    }

    /// <summary>
    /// Hooked to Application.logMessageReceived in Awake. For errors and exceptions it logs
    /// locally, posts the trace to log/trace when a user id and hash key are present, then quits.
    /// </summary>
    void HandleLog(string logString, string stackTrace, LogType type)
    {
        if (type == LogType.Error || type == LogType.Exception)
        {
            Util.Log("{0}\n{1}".Formats(type.ToString(), logString));
            Util.Log("{0}".Formats(stackTrace));

            string traceLog = "[Exception Error]\n" + type.ToString() + ", " + logString + ", " + stackTrace + "\n" + LinkManager.instance.GetTraceLog();

            if (UserManager.getUserID() != 0 && UserManager.isUpdateHashKey)
            {
                using (ApiConnectionBase Api = new ApiConnectionBase("log/trace", "POST", new Dictionary<string, string>{{"trace_data", traceLog}}, "GaltaZa:HandleLog", ApiConnection.RETRY_MODE.NO_RETRY_AND_THRU))
                {
                }
            }

            // Stale-touch errors are still reported but do not close the app.
            if (traceLog.Contains("Stale touch detected"))
            {
                return;
            }

            Application.Quit();
        }
    }

    void Awake() {
        Application.logMessageReceived += HandleLog;

        // OnGUI関数を使っていない
        useGUILayout = false;

        // カメラの背景色は白
        GetComponent<Camera>().backgroundColor = new Color32(255, 255, 255, 255);

        // 余分なアセットをアンロード
        Resources.UnloadUnusedAssets();

        // Chooses the QA or production API base from the user's QA setting before any request is
        // made.
        if(UserManager.getConnectsToQAServer()) {
            UserManager.setConnectsToQAServerUrl("api-qa.comics-service.example/v1/");
        }
        else {
            UserManager.setConnectsToQAServerUrl("api.comics-service.example/v1/");
        }

        Canvas.ForceUpdateCanvases ();
        // Unity ignores targetFrameRate while vSync is on, so this must be 0 for SetFps to take
        // effect.
        QualitySettings.vSyncCount = 0;
    }

    void Start() {
        waitTimer = 0;
        SetFps(FPS_HIGH);

        Util.EnableRotateLockMan(true);

        //ビルド日を取得
        StartCoroutine(ReadMakeBuildDate());
    }

    void OnDestroy() {
        Util.EnableRotateLockMan(false);
    }

    /// <summary>
    /// With changeFps on and no touch, waitTimer grows each frame until it reaches 5 s. SetFps(20)
    /// then returns true only on the frame the rate actually drops, so unused assets are unloaded
    /// once per drop. A touch resets the timer and the rate goes back to 60.
    /// </summary>
    void Update()
    {
        TextureManager.Update(Time.deltaTime);
        if (changeFps == true) {
            if( Input.GetMouseButton(0) ) {
                // タッチ or クリックしている
                waitTimer = 0;
                SetFps(FPS_HIGH);
            } else {
                // タッチ or クリックしていない
                if( waitTimer < FPS_WAIT_TIME ) {
                    waitTimer += Time.deltaTime;
                } else {
                    if( SetFps(FPS_LOW) ) {
                        // リソースの整理
                        Resources.UnloadUnusedAssets();
                    }
                }
            }
        }
        else {
            // SetFps does nothing after the first call here, because forceFps already equals
            // FPS_HIGH.
            SetFps(FPS_HIGH);
        }
    }

    public void CalcUseStorage()
    {

        if (this.threadStorage == null)
        {
            this.threadStorage = new GaltaZa.ThreadStorage();
        }
        if (this.threadStorage.isExec == false)
        {
            this.threadStorage.Init();
            StartCoroutine(JobCalcUseStorage());
        }
    }

    /// <summary>
    /// Fetches the magazine list, starts the worker, waits one frame at a time until isEnd, then
    /// turns the byte total into megabytes.
    /// </summary>
    private IEnumerator JobCalcUseStorage()
    {
        float MBytes = 0.0f;
        using(ApiConnectionBase api = new ApiConnectionBase("magazine/list", "GET", null, string.Empty, ApiConnection.RETRY_MODE.NO_RETRY_AND_GOTO_TOP))
        {
            yield return api;
            if(!api.IsError ()) {
                JsonData magazines = api.GetJsonData()["magazines"];

                float starttime = Time.realtimeSinceStartup;
                this.threadStorage.StartCalc(magazines);
                for (;;)
                {
                    if (this.threadStorage.isEnd == true)
                    {
                        break;
                    }
                    yield return null;
                }

                // The first division is integer, so 1,500,000,000 bytes becomes 1,464,843 KB and
                // then about 1430.5 MB.
                MBytes = this.threadStorage.totalSize / 1024 / 1024f;

                // 端末容量が十分じゃないならポップアップを出す。
                if (1200.0f <= MBytes && UserManager.getCheckStrageSize() <= MBytes) {
                    MainActivity.m_ShowStrageCheckPopup = true;
                    MainActivity.m_ShowStrageCheckMBytes = MBytes;
                }
                else {
                    MainActivity.m_ShowStrageCheckPopup = false;
                }
            }
            // Runs on both success and API error, joining any worker and clearing isExec so a
            // later CalcUseStorage can start again.
            this.threadStorage.End();
        }

        Debug.Log("UseStorageByteSize: " + MBytes + "MB.");
    }

    /// <summary>
    /// Frees managed memory and unused assets, then posts the trace log as a memory warning when a
    /// user id and hash key are present.
    /// </summary>
    public void DidReceiveMemoryWarning(string _Message) {
        // ガベージコレクション
        System.GC.Collect();
        // 余分なアセットをアンロード
        Resources.UnloadUnusedAssets();

        if(UserManager.getUserID() != 0 && UserManager.isUpdateHashKey) {
            string traceLog = "[MemoryWarning]\n" + LinkManager.instance.GetTraceLog();
            using (ApiConnectionBase Api = new ApiConnectionBase("log/trace", "POST", new Dictionary<string, string>{{"trace_data", traceLog}}, "GaltaZa:MemoryWarning", ApiConnection.RETRY_MODE.NO_RETRY_AND_THRU))
            {
            }
        }
    }

    /// <summary>
    /// ポイントボタンを入れます
    /// </summary>
    /// <param name="_ParentToolBar">ツールバーのゲームオブジェクト</param>
    /// <param name="_Lounge">ラウンジかどうか</param>
    /// <param name="_ShiftItemName">ラウンジ時にシフトさせる位置のアイテム</param>
    public void SetPointPanel(GameObject _ParentToolBar, bool _Lounge = false, string _ShiftItemName = "") {
        // ポイントボタンの見た目だけ設定
        SetPointPanelDetail(_ParentToolBar, _Lounge, _ShiftItemName, m_IsCampaign);

        // ポイントキャンペーンの確認（直近にキャンペーンがあるかどうか的な）
        StartCoroutine(SetPointPanelInternal(_ParentToolBar, _Lounge, _ShiftItemName));
    }

    /// <summary>
    /// On an API error it leaves m_IsCampaign and the dates as they were. Otherwise it stores the
    /// campaign flag and dates, and redraws the button when the flag is not -1.
    /// </summary>
    private IEnumerator SetPointPanelInternal(GameObject _ParentToolBar, bool _Lounge, string _ShiftItemName) {
        using(ApiConnectionBase api = new ApiConnectionBase(
            "point/extra", "GET", 
            new Dictionary<string, string>{{"namespace", "com.magazinepocket"}}, 
            "PointPayment_Setup", 
            ApiConnection.RETRY_MODE.NO_RETRY_AND_GOTO_TOP
        )) {
            yield return api;

            if (api.IsError()) {
                yield break;
            }

            JsonData jsonData =api.GetJsonData();
            JsonData sale = jsonData["sale"];
            m_IsCampaign = sale.GetInt("campaign");
            SetCampaignDate(sale.GetString("start_time"), sale.GetString("finish_time"));
            if (m_IsCampaign != -1) {
                SetPointPanelDetail(_ParentToolBar, _Lounge, _ShiftItemName, m_IsCampaign);
            }
        }
    }

    /// <summary>
    /// A null or empty argument keeps the previously stored date.
    /// </summary>
    public static void SetCampaignDate(string start, string finish) {
        if (! start.IsNullOrEmpty() ) {
            m_CampaignStartDate = start;
        }
        if (! finish.IsNullOrEmpty() ) {
            m_CampaignFinishDate = finish;
        }
    }

    /// <summary>
    /// Campaign id 1 shows the campaign sprite with the text raised by 5; any other id shows the
    /// plain point sprite. For example, in the lounge the button sits at Y 2.0 for a campaign and
    /// at Y -30.0 otherwise.
    /// </summary>
    private void SetPointPanelDetail(GameObject _ParentToolBar, bool _Lounge, string _ShiftItemName, int _Id) {
        // The implicit bool test also treats a destroyed GameObject as absent.
        Transform ParentToolBar = _ParentToolBar ? _ParentToolBar.transform : null;
        if(ParentToolBar == null) {
            return;
        }

        string btnPath = "view_main_titlelayout/view_main_titlelayout_right_layout";
        float btnPosX = -2.0f;
        float txtPosX = 0.0f;
        if(_Lounge) {
            btnPath = "PointButton";
            btnPosX = 2.0f;
            txtPosX = -30.0f;
        }
        
        // 文字列を引き継ぐ場合
        if(_ShiftItemName != string.Empty &&  _Id == 1) {
            // シフト先を指摘
            Transform shiftGo = ParentToolBar.Find("view_main_titlelayout/" + _ShiftItemName);
            // The named item is moved to X -65 only in campaign mode, and only when it is found.
            if(shiftGo != null) {
                shiftGo.GetComponent<RectTransform>().SetAnchoredPositionX(-65.0f);
            }
        }

        // ボタンの位置
        Transform btnGo = _ParentToolBar.transform.Find(btnPath);
        // ボタンの文章
        Transform btnTextGo = _ParentToolBar.transform.Find(btnPath + "/Text");
        if(_Id == 1) {
            btnGo.GetComponent<Image>().sprite = Resources.Load<Sprite>("res/campaign_p");
            btnGo.GetComponent<Image>().SetNativeSize();
            btnGo.GetComponent<RectTransform>().SetAnchoredPositionY(btnPosX);
            btnTextGo.GetComponent<RectTransform>().SetAnchoredPositionY(5.0f);
        } else {
            btnGo.GetComponent<Image>().sprite = Resources.Load<Sprite>("res/point_plus_btn");
            btnGo.GetComponent<Image>().SetNativeSize();
            btnGo.GetComponent<RectTransform>().SetAnchoredPositionY(txtPosX);
            btnTextGo.GetComponent<RectTransform>().SetAnchoredPositionY(0.0f);
        }
    }    

    /// <summary>
    /// Returns true only when the rate actually changed, which Update uses to unload assets once
    /// per drop.
    /// </summary>
    private bool SetFps(int n) {
        if( forceFps != n ) {
            forceFps = n;
            Application.targetFrameRate = n;
            return true;
        }

        return false;
    }

    /// <summary>
    /// A descriptor equal in all three fields to one already registered is ignored.
    /// </summary>
    public void RegisterBackKeyCallback(BackKeyCallback Callback, int UserData, bool RemoveOnCall) {
        BackKeyCallbackDesc Desc;
        Desc.Callback = Callback;
        Desc.UserData = UserData;
        Desc.RemoveOnCall = RemoveOnCall;

        for (int i = 0; i < m_BackKeyCallbackDescs.Count; ++i) {
            if (m_BackKeyCallbackDescs[i] == Desc) {
                return;
            }
        }

        m_BackKeyCallbackDescs.Add(Desc);
    }

    /// <summary>
    /// Removes only the first descriptor that matches all three fields, so RemoveOnCall must be the
    /// same as at registration.
    /// </summary>
    public void RemoveBackKeyCallback(BackKeyCallback Callback, int UserData, bool RemoveOnCall) {
        BackKeyCallbackDesc Desc;
        Desc.Callback = Callback;
        Desc.UserData = UserData;
        Desc.RemoveOnCall = RemoveOnCall;

        for (int i = 0; i < m_BackKeyCallbackDescs.Count; ++i) {
            if (m_BackKeyCallbackDescs[i] == Desc) {
                m_BackKeyCallbackDescs.RemoveAt(i);
                return;
            }
        }
    }

    /// <summary>
    /// Escape, which Unity also reports for the Android back key, calls every registered callback
    /// in order. After all have run, the ones flagged RemoveOnCall are dropped.
    /// </summary>
    void LateUpdate() {
        if (Input.GetKeyDown(KeyCode.Escape)) {
            for (int i = 0; i < m_BackKeyCallbackDescs.Count; ++i) {
                m_BackKeyCallbackDescs[i].Callback(m_BackKeyCallbackDescs[i].UserData);
            }
            m_BackKeyCallbackDescs.RemoveAll((e) => {
                var True = true;
                return e.RemoveOnCall == True;
            });
        }
    }

    /// <summary>
    /// Waits one second, then loads the "makedate" text resource and strips every newline from it.
    /// </summary>
    private IEnumerator ReadMakeBuildDate() {
        yield return new WaitForSeconds(1.0f);

        TextAsset makeDateText = Resources.Load<TextAsset>("makedate");
        if(makeDateText != null) {
            //最後に追加された改行文字列を取り除いて保持
            this.buildDate = makeDateText.text.Replace("\n", string.Empty);
        }
    }
}
