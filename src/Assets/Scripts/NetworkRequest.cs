/*
 * Queues HTTP requests made with Unity's WWW, starts a few at a time from Update, and reports each
 * result through a per-request callback. A reference-counted modal spinner can cover the screen in
 * the meantime. Request builds a RequestDesc and puts it in an API queue or an image queue. Update
 * moves queued descs into the active list while fewer than the connection limit are running, and
 * CreateRequest builds the URL or form and starts ProcessRequest as a coroutine. ProcessRequest
 * waits on the desc's WWW, validates JSON, calls the callback, and DisposeRequest either finishes
 * the desc or resends it, while Update times each attempt to retry, show error dialogs, and pause
 * dispatch when the device has no network.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using System.Text;
using LitJson;

/// <summary>
/// Lets a coroutine yield until ModalLoadingSign has been hidden down to a show count of zero.
/// </summary>
public class WaitForModalLoadingSign : CustomYieldInstruction {
    public override bool keepWaiting => ModalLoadingSign.m_IsShow == true; //awake on close.
}

/// <summary>
/// Holds one static reference to its own object so Show and Hide can be called statically; both
/// return with no effect until Awake has run.
/// </summary>
public class ModalLoadingSign : MonoBehaviour {
    private static float m_Angle = 0f;
    /// <summary>
    /// Degrees per second that the indicator turns.
    /// </summary>
    public static float m_Velocity = 475f;
    
    private static ModalLoadingSign m_This;
    private static Transform m_Indicator;
    private static Transform m_BgImage;
    private static Transform m_PanelImage;
    
    /// <summary>
    /// Number of outstanding Show calls; the object stays active until Hide brings this back to
    /// zero.
    /// </summary>
    private static int m_ShowCount = 0;
    public static bool m_IsShow = false;

    public void Awake() {
        m_This = this;
        m_Indicator = this.transform.FindChild("Indicator");
        m_BgImage = this.transform.FindChild("BgImage");
        m_PanelImage = this.transform.FindChild("PanelImage");
        
        // Starts hidden; the clamp in Hide keeps the count at zero here.
        ModalLoadingSign.Hide(false);
    }

    /// <summary>
    /// Runs only while the object is active, because Unity stops coroutines when a GameObject is
    /// deactivated, which is why OnEnable starts it again each time.
    /// </summary>
    IEnumerator UpdateIndicator() {
        while(true) {
            m_Indicator.SetLocalEulerAnglesZ(m_Angle);
            // Clamping the frame time to 0.066 s limits a single step to 475 × 0.066 ≈ 31 degrees,
            // so a long frame does not make the spinner jump.
            m_Angle -= m_Velocity * Mathf.Clamp(Time.deltaTime, 0f, 0.066f);
            yield return null;
        }
    }

    void OnEnable() {
        StartCoroutine("UpdateIndicator");
    }

    /// <summary>
    /// _FullScreen only chooses between a half-transparent black backdrop and a fully transparent
    /// one; _SortOrder becomes the canvas sorting order so the spinner can be drawn above other
    /// canvases.
    /// </summary>
    public static void Show(bool _FullScreen = false, int _SortOrder = 100) {
        if(m_This == null) return;
        if(_FullScreen) {
            m_BgImage.GetComponent<Image>().color = new Color(0f, 0f, 0f, 0.5f);
            m_PanelImage.gameObject.SetActive(false);
        }
        else {
            m_BgImage.GetComponent<Image>().color = new Color(0f, 0f, 0f, 0f);
            m_PanelImage.gameObject.SetActive(false);
        }
        m_This.GetComponent<RectTransform>().localScale = new Vector2(1f, 1f);
        m_This.GetComponent<Canvas>().sortingOrder = _SortOrder;
        m_This.gameObject.SetActive(true);
        // Calls nest: two Show calls need two Hide calls before the spinner disappears.
        ++m_ShowCount;
        m_IsShow = true;
    }

    public static void Hide(bool _Force = false) {
        if(m_This == null) return;
        // The clamp keeps an extra Hide from driving the count negative; for example, Show, Show,
        // Hide leaves 1 and the spinner visible, while Hide(true) hides it at once whatever the
        // count.
        m_ShowCount = Mathf.Clamp(m_ShowCount - 1, 0, 1000000);
        if(_Force) m_ShowCount = 0;
        if(0 < m_ShowCount) return;
        m_This.gameObject.SetActive(false);
        m_IsShow = false;
    }
}

/// <summary>
/// Two scene objects carry this component, reached through Api and Image. Because every queue and
/// counter used for dispatch is static, both instances' Update calls work on the same queues and
/// either can start requests.
/// </summary>
[ExecutionOrder(-99)]
public class NetworkRequest : MonoBehaviour {
	//------------------------------
	//■■■定数■■■
	const string TAG = "NetworkRequest";             //!< コンソール表示用タグ.
	const string TAGd = "NetworkRequest - ";         //!< コンソール表示ダンプ用タグ.
	public const float TIMEOUT_SECONDS = 60.0f;       //!< タイムアウト.
    public const float TIMEOUT_SECONDS_MAX = 60.0f;   //!< タイムアウト.
    /// <summary>
    /// With a value of 1, a timed-out request gets one silent resend before Update escalates.
    /// </summary>
    const int RETRY_COUNT = 1;                       //!< リトライ回数.
	const float RETRY_WAIT_SECONDS = 3.0f;           //!< リトライ復活時の待機時間（秒）.
	/// <summary>
	/// Starting limit on simultaneous active requests, used until CheckConnectionCount has timings
	/// to adjust it.
	/// </summary>
	const int DEFAULT_CONNECTION = 4;                //!< デフォルト同時接続数.

	//------------------------------
	//■■■スキーム列挙型■■■
	public enum SCHEME {
		NONE = 0,
		HTTP = 1,
		HTTPS = 2,
	};
	//------------------------------
	//■■■HTTPメソッド列挙型■■■
	public enum METHOD {
		POST,
		GET,
	};
	//------------------------------
	//■■■結果列挙型■■■
	public enum RESULT {
		JSON,
		HTML,
		IMAGE,
	};

	/// <summary>
	/// The return value only matters for failures: returning false makes DisposeRequest resend the
	/// same request instead of finishing it, and the value returned after a success is ignored.
	/// </summary>
	public delegate bool RequestCallback(bool _Success, RequestDesc _Desc, string _DebugString = "");

	//------------------------------
	//■■■リクエストデスク■■■
	public class RequestDesc {
		public METHOD m_Method = METHOD.GET;             //!< HTTPメソッド.
		public WWW m_WWW;
		public WWWForm m_Form;
		public SCHEME m_Scheme;
		public string m_Url = "";                        //!< リクエスト先.
		/// <summary>
		/// Full URL as first sent, with scheme and query string; resends reuse it unchanged.
		/// </summary>
		public string m_ReuqestedUrl = "";               //!< リクエスト済URL.
		public RESULT m_Result;                          //!< 結果の種類.
		public bool m_ValidateData;                      //!< データ受信時にレスポンスがcode;successまで解析して終了するか否か.
		/// <summary>
		/// This is the caller's own dictionary, and AddDefaultApiParams adds keys to it in place.
		/// </summary>
		public Dictionary<string, string> m_Params;      //!< リクエストのパラメータ.
		public RequestCallback m_RequestCallback;        //!< リクエスト結果のコールバック.
		public object m_UserData;
		public JsonData m_Response = null;               //!< レスポンス取得.
		public string m_ErrorMessage = "";
		/// <summary>
		/// Set only when the request is finished and removed, not when it is handed back for a
		/// resend.
		/// </summary>
		public bool m_Disposed;
		public ulong m_UniqueId = 0;
		public string m_DebugString = "";
		public IEnumerator m_ProcessCoroutine;
        public string m_TexGroupName = "";
		public APITYPE m_ApiType;
        /// <summary>
        /// Seconds spent on the current attempt, reset by every send and resend; Update compares it
        /// with the timeout.
        /// </summary>
        public float m_ElapsedTime;
        /// <summary>
        /// Counts resends since the last completion and drops back to zero when the request is
        /// removed.
        /// </summary>
        public int m_RetryCount = 0;
	};

	//------------------------------
	//■■■ネットワーク通信情報■■■
	private static float m_TimeoutSeconds = TIMEOUT_SECONDS;

	/// <summary>
	/// Starts at 1 and grows with each Request call, so a desc whose id is 0 was not created by
	/// Request.
	/// </summary>
	private static ulong m_UniqueId = 1;
	private static NetworkRequest m_InstanceApi = null;
	private static NetworkRequest m_InstanceImage = null;                       //!< 自身のインスタンス
	private static Queue<RequestDesc> m_RequestDescs = new Queue<RequestDesc>();   //!< リクエストキュー
	private static IEnumerator m_ProcessCoroutine = null;                       //!< リクエスト処理コルーチン
	private static Queue<RequestDesc> m_ApiRequestDescs = new Queue<RequestDesc>(); //!< リクエストキュー
	private static Queue<RequestDesc> m_RetryRequestDescs = new Queue<RequestDesc>(); //!< リクエストキュー
	private static List<RequestDesc> m_ActiveRequestDescs = new List<RequestDesc>(); //!< アクティブリクエストキュー
	/// <summary>
	/// Keeps at most the last ten elapsed-time samples, which set the connection limit.
	/// </summary>
	private static Queue<float> m_AvarageElapsedTimes = new Queue<float> ();
	private static float m_RetryWaitTime = 0.0f;								//!< リトライ中断時間
	private static int m_MaxConnection = DEFAULT_CONNECTION;                    //!< 同時接続数
    /// <summary>
    /// Becomes 1 on the first frame without a network, giving one frame of grace before the wait
    /// and dialog logic applies.
    /// </summary>
    private static int m_NetworkDisableCount = 0;
    /// <summary>
    /// Non-null while an error dialog is shown; Update does nothing at all during that time.
    /// </summary>
    private static SystemDialog.DialogOk m_ErrorDialog = null;
	/// <summary>
	/// Once a timeout dialog has been dismissed this is set, and nothing in this class clears it,
	/// so GetTimeoutSeconds returns TIMEOUT_SECONDS_MAX from then on.
	/// </summary>
	private static bool m_DidTimeout = false; 

	/// <summary>
	/// Finds the object by its scene path on first access and caches the component.
	/// </summary>
	public static NetworkRequest Api {
		get {
			if(m_InstanceApi == null) {
				m_InstanceApi = GameObject.Find("System/NetworkObject_Api").GetComponent<NetworkRequest>();
			}
			return m_InstanceApi;
		}
	}

	public static NetworkRequest Image {
		get {
			if(m_InstanceImage == null) {
				m_InstanceImage = GameObject.Find("System/NetworkObject_Image").GetComponent<NetworkRequest>();
			}
			return m_InstanceImage;
		}
	}

    //------------------------------
    //■■■その他デバッグ情報■■■
    private static bool m_DebugDisableNetwork = false;
	private static bool m_DebugTimeout = false;
	private static bool m_DebugWait = false;
	private static bool m_DebugError = false;
    public static bool m_IsNetworkError = false;
    public enum APITYPE {
        API,
        IMAGE
    }

	void Awake() {
	}


	//------------------------------
	//■■■リクエストをQueueに積む■■■
	public RequestDesc Request(SCHEME _Scheme, METHOD _Method, RESULT _Result, string _Url, Dictionary<string, string> _Params = null, bool _ValidateData = true, RequestCallback _RequestCallback = null, object _UserData = null, string _DebugString = "", APITYPE _ApiType = APITYPE.API, string _TexGroupName = "") {
		// API requests go to the API queue and every other type goes to the image queue, which
		// ApiDelete can prune by group name and which CreateRequest serves only when the API queue
		// is empty.
		RequestDesc _NewDesc = new RequestDesc() {
			m_Scheme = _Scheme,
			m_Method = _Method,
			m_Result = _Result,
			m_ValidateData = _ValidateData,
			m_Url = _Url,
			m_Params = _Params,
			m_RequestCallback = _RequestCallback,
			m_UserData = _UserData,
			m_DebugString = _DebugString,
			m_Disposed = false,
		};

		// Post-increment gives this desc the current counter value and moves the counter on.
		_NewDesc.m_UniqueId = m_UniqueId++;

		_NewDesc.m_TexGroupName = _TexGroupName;

        _NewDesc.m_ElapsedTime = 0f;
        _NewDesc.m_RetryCount = 0;

		_NewDesc.m_ApiType = _ApiType;
		if (_ApiType == APITYPE.API) {
			m_ApiRequestDescs.Enqueue (_NewDesc);
		} else {
			m_RequestDescs.Enqueue (_NewDesc);
		}

		return _NewDesc;
	}

	/// <summary>
	/// Update copies GetTimeoutSeconds into this field before each dispatch, so a value set here
	/// holds only until a timeout dialog has been dismissed.
	/// </summary>
	public void SetTimeoutSeconds(float _Time) {
		m_TimeoutSeconds = _Time;
	}

    public float GetTimeoutSeconds() {
		if(m_DidTimeout) {
			return TIMEOUT_SECONDS_MAX;
		}
        return m_TimeoutSeconds;
    }


	//テクスチャ削除
	public static void ApiDelete(string _TexGroupName) {
		// Rebuilds each queue without the matching entries so the remaining ones keep their order;
		// the API queue and requests already active are left as they are.
		int _Count = m_RequestDescs.Count;
		RequestDesc[] _RequestDescs = new RequestDesc[_Count];
		m_RequestDescs.CopyTo(_RequestDescs, 0);
		m_RequestDescs.Clear();

		for(int i = 0; i < _Count; i++) {
			if (_RequestDescs [i].m_TexGroupName != _TexGroupName) {
				m_RequestDescs.Enqueue (_RequestDescs [i]);
			}
		}

		_RequestDescs = null;

		_Count = m_RetryRequestDescs.Count;
		_RequestDescs = new RequestDesc[_Count];
		m_RetryRequestDescs.CopyTo (_RequestDescs, 0);
		m_RetryRequestDescs.Clear ();

		for (int i = 0; i < _Count; i++) {
			if (_RequestDescs [i].m_TexGroupName != _TexGroupName) {
				m_RetryRequestDescs.Enqueue (_RequestDescs [i]);
			}
		}

		_RequestDescs = null;
	}

	//------------------------------
	//■■■レスポンス待機は共通■■■
	public WaitForNetworkRequest WaitForFinish(RequestDesc _Desc) {
		//----------------------
		return new WaitForNetworkRequest(_Desc);
	}

	//------------------------------
	//■■■コルーチン処理■■■
	void Update() {
        // While a dialog is open, no request is dispatched or timed.
        if (m_ErrorDialog != null)
            return;
        if (!CanConnectNetwork()) {
            if (m_NetworkDisableCount == 0) {
                m_NetworkDisableCount++;
            }
            else {
                // m_RetryWaitTime is zero at start, so with no network the -200 dialog appears on
                // the second frame; after a dismissal or a web view skip, the next check waits
                // RETRY_WAIT_SECONDS.
                if (m_RetryWaitTime <= 0.0f) {

                    //通信を伴わないwebview起動時は、再起動ポップアップを出さずにリトライ頻度を極端に減らす
                    if (GameObject.Find("WebViewObject") != null) {
                        // When an object named WebViewObject exists, the count is reset and the
                        // check postponed, repeating every few seconds without a dialog.
                        m_NetworkDisableCount = 0;
                        m_RetryWaitTime = RETRY_WAIT_SECONDS;
                        return;
                    }

                    //接続断、再起動要求
                    m_IsNetworkError = true;
                    m_ErrorDialog = new SystemDialog.DialogOk();
                    m_ErrorDialog.Text = "通信エラーが発生しました\n\nしばらく経ってからお試し頂くか\nアプリを再起動してください。"+"\n" + "[エラーコード:-200]";
                    m_ErrorDialog.Order = 105;
                    // Dismissing clears the error flag and counters and waits RETRY_WAIT_SECONDS
                    // before checking again.
                    m_ErrorDialog.Action += delegate () {
                        SystemDialog.HideWithCallback(delegate () {
                            m_IsNetworkError = false;
                            m_NetworkDisableCount = 0;
                            m_ErrorDialog = null;
                            m_RetryWaitTime = RETRY_WAIT_SECONDS;
                        });
                    };
                    SystemDialog.ShowDialogOk(m_ErrorDialog, 256);
                }
                else {
                    m_RetryWaitTime -= Time.deltaTime;
                }
            }
            return;
        }

		// At most one request starts per Update. All three branches call CreateRequest the same
		// way and differ only in which queue's count gates the call; CreateRequest itself takes
		// from the API queue before the image queue.
		if (m_RetryRequestDescs.Count > 0 && m_ActiveRequestDescs.Count < m_MaxConnection) {
			m_TimeoutSeconds = GetTimeoutSeconds ();
			CreateRequest (false, false);
		} else if (m_ApiRequestDescs.Count > 0 && m_ActiveRequestDescs.Count < m_MaxConnection) {
			m_TimeoutSeconds = GetTimeoutSeconds ();
			CreateRequest (false, false);
		} else if(m_RequestDescs.Count > 0 && m_ActiveRequestDescs.Count < m_MaxConnection) {
			m_TimeoutSeconds = GetTimeoutSeconds ();
			CreateRequest (false, false);
		}

		//------------------------------
		//■■アクティブなリクエストのタイムアウト判定■■
		for(int i = 0; i < m_ActiveRequestDescs.Count; ++i) {
			RequestDesc _ActiveDesc = m_ActiveRequestDescs[i];
			_ActiveDesc.m_ElapsedTime += Time.deltaTime;
			// This debug flag pushes about one check in 200 past the timeout.
			if(m_DebugTimeout && UnityEngine.Random.Range(0, 200) < 1) {
				_ActiveDesc.m_ElapsedTime += GetTimeoutSeconds();
			}

            if (m_TimeoutSeconds < _ActiveDesc.m_ElapsedTime) {
                //----------------------
                //タイムアウト順次無視判定
                CheckConnectionCount(_ActiveDesc.m_ElapsedTime);
                //----------------------
                //タイムアウト検知
                if (_ActiveDesc.m_RetryCount < RETRY_COUNT) {
                    //----------------------
                    //リトライ	
                    RecreateRequest(false, _ActiveDesc);
                }
                else {
                    //----------------------
                    //タイムアウト

                    if (_ActiveDesc.m_ApiType == APITYPE.IMAGE) {
                        // Image requests never escalate: each timeout resends them and resets
                        // their count, so they keep retrying.
                        RecreateRequest(false, _ActiveDesc);
                        _ActiveDesc.m_RetryCount = 0;
                    }
                    else {
						// Another API request that times out in the same frame gets no dialog of
						// its own; from the next frame Update returns early until this one is
						// dismissed.
						if (m_ErrorDialog == null) {
							//リトライも失敗の場合はサーバーとの接続まで可能なのでReachabilityは除外してエラー表示を行う。
							m_ErrorDialog = new SystemDialog.DialogOk ();
							m_ErrorDialog.Text = "通信エラーが発生しました\n\nしばらく経ってからお試し頂くか\nアプリを再起動してください。" + "\n" + "[エラーコード:-100]";
							m_ErrorDialog.Order = 105;
							m_ErrorDialog.Action += delegate() {
								SystemDialog.HideWithCallback(delegate() {
									// Dismissing resends this request, restores the base timeout
									// and sets m_DidTimeout, so later dispatches use
									// TIMEOUT_SECONDS_MAX.
									RecreateRequest(false, _ActiveDesc);
									_ActiveDesc.m_RetryCount = 0;
									m_ErrorDialog = null;
									m_RetryWaitTime = RETRY_WAIT_SECONDS;
									m_TimeoutSeconds = TIMEOUT_SECONDS;
									m_DidTimeout = true;
								});
							};
							SystemDialog.ShowDialogOk (m_ErrorDialog, 256);
						}
                    }

                    //----------------------
                }
            }
		}
	}

	/// <summary>
	/// Either takes the next queued desc and adds it to the active list, or reuses _DescRetry,
	/// which is already in that list. With _ReplaceWWW true the stored URL is reused and default
	/// parameters are not added again. A new ProcessRequest coroutine starts only for first sends
	/// or when _WithCoroutine is true.
	/// </summary>
	private void CreateRequest(bool _ReplaceWWW, bool _WithCoroutine, RequestDesc _DescRetry = null) {
		RequestDesc _CreateDesc = null;
		if(_DescRetry == null) {
			if(m_RequestDescs.Count == 0 && m_ApiRequestDescs.Count == 0) {
				// Returns with nothing done when both queues are empty.
				return;
			}
			if (m_ApiRequestDescs.Count > 0) {
				_CreateDesc = m_ApiRequestDescs.Dequeue ();
			} else {
				_CreateDesc = m_RequestDescs.Dequeue ();
			}
			m_ActiveRequestDescs.Add(_CreateDesc);
		}
		else {
			_CreateDesc = _DescRetry;
		}

        _CreateDesc.m_ElapsedTime = 0f;

		string _Url = string.Empty;
		if(!_ReplaceWWW) {
			// SCHEME.NONE adds no prefix, so m_Url must then carry its own scheme.
			if(_CreateDesc.m_Scheme == SCHEME.HTTP) {
				_Url = "http://";
			}
			else if(_CreateDesc.m_Scheme == SCHEME.HTTPS) {
				_Url = "https://";
			}
			_Url += _CreateDesc.m_Url;

			//----------------------
			//■■■API送信時のみハッシュキー等の付加情報を足し込む■■■
			if(_CreateDesc.m_Result == RESULT.JSON) {//apiサーバー接続時
				AddDefaultApiParams(_CreateDesc);
			}
		}

		// The POST form is rebuilt from m_Params on every send, resends included, because the
		// previous form has been dropped or replaced.
		if(_CreateDesc.m_Method == METHOD.POST) {
			_CreateDesc.m_Form = new WWWForm();
			if(_CreateDesc.m_Params != null) {
				foreach(KeyValuePair<string, string> _Pair in _CreateDesc.m_Params) {
					_CreateDesc.m_Form.AddField(_Pair.Key, _Pair.Value);
				}
			}
		}
		else {
			if(_CreateDesc.m_Params != null && 0 < _CreateDesc.m_Params.Count) {
				_Url += "?";
				foreach(KeyValuePair<string, string> _Pair in _CreateDesc.m_Params) {
					_Url += _Pair.Key + "=" + WWW.EscapeURL(_Pair.Value) + "&";
				}
				_Url = _Url.Remove(_Url.Length - 1, 1);
			}
		}

		if(_ReplaceWWW) {
			// On a resend the query built above is thrown away in favour of the stored URL.
			_Url = _CreateDesc.m_ReuqestedUrl;
		}

		if(_CreateDesc.m_Method == METHOD.POST) {
			_CreateDesc.m_WWW = new WWW(_Url, _CreateDesc.m_Form);
		}
		else {
			_CreateDesc.m_WWW = new WWW(_Url);
		}

		// A resend without a coroutine only stores the new WWW; the coroutine already waiting on
		// this desc reads m_WWW each frame, so it now waits on the new one.
		if(!_ReplaceWWW || _WithCoroutine) {
			_CreateDesc.m_ReuqestedUrl = _Url;
			ProcessCoroutine(_CreateDesc, ProcessRequest(_CreateDesc));
		}

    }

	/// <summary>
	/// Always counts as a retry; _WithCoroutine chooses between starting a new ProcessRequest after
	/// a finished attempt and letting the running one continue after a timeout.
	/// </summary>
	private void RecreateRequest(bool _WithCoroutine, RequestDesc _Desc) {
        _Desc.m_ElapsedTime = 0f;
        _Desc.m_RetryCount++;
		CreateRequest(true, _WithCoroutine, _Desc);
	}
	
	private IEnumerator ProcessRequest (RequestDesc _Desc) {
		// The measured time runs from the start of the coroutine, so it includes any timed-out
		// attempts swapped in during the wait.
		float _ElapsedTime = Time.time;
		while(_Desc.m_WWW != null && !_Desc.m_WWW.isDone) {
			yield return null;
		}
		
		if(m_DebugWait) {
			yield return new WaitForSeconds(UnityEngine.Random.Range(0, 1f));
		}
		
		_ElapsedTime = Time.time - _ElapsedTime;
		
		//----------------------
		//■■■応答処理■■■
        if(_Desc.m_WWW == null) { yield break; }

		// Every completed attempt, failed or not, adds a sample to the connection-limit average.
		CheckConnectionCount(_ElapsedTime);

		string _DebugString = string.Empty;
		// This debug flag makes about 20 in 100 responses fail with a fixed error body.
		if(m_DebugError && UnityEngine.Random.Range(0, 100) < 20) {
			_DebugString = "{\"status\": \"error\",\"response_code\": -999,\"error_title\": \"\\u30c7\\u30fc\\u30bf\\u304c\\u53d6\\u5f97\\u3067\\u304d\\u307e\\u305b\\u3093\\u3067\\u3057\\u305f\",\"error_message\": \"\\u3057\\u3070\\u3089\\u304f\\u3057\\u305f\\u5f8c\\u518d\\u5ea6\\u304a\\u8a66\\u3057\\u304f\\u3060\\u3055\\u3044\"}";
		}

		// Transport errors go straight to the callback with success false, and a false return from
		// it asks DisposeRequest to resend.
		if(_Desc.m_WWW.error != null || _DebugString != string.Empty) {
            DebugLog(_Desc, "ERROR", _ElapsedTime);
            bool _PopFlag = true;
			if(_Desc.m_RequestCallback != null) {
				_PopFlag = _Desc.m_RequestCallback(false, _Desc, _DebugString);
			}
			DisposeRequest(_Desc, true, _PopFlag);
			yield break;
		}
		if(_Desc.m_Result == RESULT.JSON) {
			JsonData _JsonData = null;
			if(!ValidateApiResult(ref _Desc, ref _JsonData)) {
				DebugLog(_Desc, "ERROR2", _ElapsedTime);
				bool _PopFlag = true;
				if(_Desc.m_RequestCallback != null) {
					_PopFlag = _Desc.m_RequestCallback(false, _Desc, string.Empty);
				}
				DisposeRequest(_Desc, true, _PopFlag);
				yield break;
			}
			
			// Only the "data" member reaches m_Response; for non-JSON results m_Response stays
			// null.
			_Desc.m_Response = _JsonData["data"];
		}
		
		DebugLog(_Desc, "SUCCESS", _ElapsedTime);
		// Callbacks run before DisposeRequest, so they are the only place where m_WWW, such as a
		// downloaded image, can still be read.
		if(_Desc.m_RequestCallback != null) {
			_Desc.m_RequestCallback(true, _Desc, string.Empty);
		}
		DisposeRequest(_Desc, true, true);
		yield break;
	}
	
	/// <summary>
	/// The WWW is released every time. When _PopFlag is false, the desc stays in the active list
	/// and is resent with a fresh coroutine, keeping its retry count.
	/// </summary>
	private void DisposeRequest(RequestDesc _Desc, bool _DisposedFlag, bool _PopFlag) {
		if(_DisposedFlag && _PopFlag) {
			_Desc.m_Disposed = true;
		}

		if(_Desc.m_WWW != null) {
			_Desc.m_WWW.Dispose();
		}
		_Desc.m_WWW = null;
		_Desc.m_Form = null;


		if(_PopFlag) {
			_Desc.m_RetryCount = 0;
			m_ActiveRequestDescs.Remove(_Desc);
			InvalidCoroutine(_Desc, !_DisposedFlag);
		}
		else {
			this.RecreateRequest(true, _Desc);
		}
	}

	//------------------------------
	//■■■シーケンスコルーチン■■■
	private Coroutine ProcessCoroutine(RequestDesc _Desc, IEnumerator _Coroutine) {
		// Keeps the enumerator on the desc so the running coroutine is tied to its request.
		_Desc.m_ProcessCoroutine = _Coroutine;
		return StartCoroutine(_Desc.m_ProcessCoroutine);
	}
	private void InvalidCoroutine(RequestDesc _Desc, bool _Force) {
		_Desc.m_ProcessCoroutine = null;
	}

	//------------------------------
	//■■■コネクション数を状況に応じて判定■■■
	private void CheckConnectionCount(float _ElapsedTime) {
		// Rolling average of the last ten samples; for example, samples averaging 0.8 s allow 8
		// connections, and an average of 12 s allows only 1.
		m_AvarageElapsedTimes.Enqueue (_ElapsedTime);

		if (m_AvarageElapsedTimes.Count > 10) {
			m_AvarageElapsedTimes.Dequeue ();
		}

		_ElapsedTime = m_AvarageElapsedTimes.Average();

		if(_ElapsedTime < 1.0f) {
			m_MaxConnection = 8;
		}
		else if(_ElapsedTime < 5.0f) {
			m_MaxConnection = 4;
		}
		else if(_ElapsedTime < 10.0f) {
			m_MaxConnection = 2;
		}
		else {
			m_MaxConnection = 1;
		}
	}

	public bool IsProcessing () {
		return !(m_ProcessCoroutine == null);
	}

    /// <summary>
    /// Application.internetReachability only reports whether a network is available, not whether
    /// the server answers.
    /// </summary>
    public bool CanConnectNetwork() {
        if (m_DebugDisableNetwork) {
            return false;
        }
        if (Application.internetReachability == NetworkReachability.NotReachable) {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Counts only the image queue; API requests are not included.
    /// </summary>
    public int GetRequestCount() {
        return m_RequestDescs.Count;
    }

    //------------------------------

    private bool ValidateApiResult(ref RequestDesc _Desc, ref JsonData _JsonData) {
		string _Text = _Desc.m_WWW.text;
		if(string.IsNullOrEmpty(_Text)) {
			return false;
		}

		//PHPErrorが出ることがあるため、htmlと判断したものは余計なタグごと除去して比較する
		if(0 < _Text.Length && _Text[0] == '<') {
			int _IndexOf = _Text.IndexOf("</html>");
			if(0 < _IndexOf) {
				_Text = _Text.Substring(_IndexOf + 7);
			}
			_IndexOf = _Text.IndexOf("</pre>{");
			if(0 < _IndexOf) {
				// "</pre>{" is seven characters but only six are cut, so the brace stays:
				// "<pre>x</pre>{...}" becomes "{...}".
				_Text = _Text.Substring(_IndexOf + 6);
			}
		}
		
		//----------------------
		//stringの内容が不正な場合、JsonMapperがExceptionを投げてしまい、Coroutineがそこで止まるため、catchして回避（コードの頑強性修正に値する問題なのかもしれない）
		try {
			// Any parse failure is turned into a false return so the coroutine can go on to the
			// callback.
			_JsonData = JsonMapper.ToObject(_Text);
		}
		catch(Exception) {
			_Desc.m_ErrorMessage = "ValidateError: invalid response.";
			return false;
		}
		
		if(!_JsonData.Contains("status")) {
			_Desc.m_ErrorMessage = "ValidateError: no response status.";
			return false;
		}
		
		if(_JsonData.GetString("status") == "success") {
			// With m_ValidateData false, a success body needs no "data" member.
			if(!_Desc.m_ValidateData) {
				return true;
			}
			
			if(_JsonData.Contains("data")) {
				return true;
			}
			
			_Desc.m_ErrorMessage = "ValidateError: Success. But no response data.";
			return false;
		}
		
		// Any status other than "success" builds the message from response_code, error_title and
		// error_message.
		_Desc.m_ErrorMessage = StringBufferTemporary.Sbt.large + "ValidateError: " + _JsonData.GetInt("response_code") + ". " + _JsonData.GetString("error_title") + " - " + _JsonData.GetString("error_message");
		return false;
	}
	
	private void DebugLog(RequestDesc _Desc, string _Result, float _ElapsedTime) {
	}
	
	private void AddDefaultApiParams(RequestDesc _Desc) {
		//自分の共通情報を送信できるようにする
		if(_Desc.m_Params == null) {
			_Desc.m_Params = new Dictionary<string, string>();
		}
		// Dictionary.Add throws if the caller already supplied user_id, hash, platform or version;
		// noah_id is the only key checked first.
		_Desc.m_Params.Add("user_id", "" + UserManager.getUserID());

		if(!_Desc.m_Params.ContainsKey("noah_id") && ((NoahUnity.Noah.Instance != null) && !String.IsNullOrEmpty(NoahUnity.Noah.Instance.GetNoahID()))) {
			_Desc.m_Params.Add("noah_id", NoahUnity.Noah.Instance.GetNoahID());
		}

		string _HashKey = UserManager.getHashKey();
		// With no stored hash key, no hash parameter is sent.
		if(!string.IsNullOrEmpty(_HashKey)) {
			bool _WithHashKey = false;
			// A non-empty hash_key from the caller is already among the hashed values, so the
			// stored key is not injected; otherwise the stored key is hashed but never itself
			// sent.
			if(_Desc.m_Params.ContainsKey("hash_key") && !string.IsNullOrEmpty(_Desc.m_Params["hash_key"])) {
				//hash_keyがある場合は明示的にそちらを使う
				_WithHashKey = true;
			}
			// The hash is computed before platform and version are added, so those two values are
			// outside it.
			_Desc.m_Params.Add("hash", GenerateHash(_Desc.m_Params, _WithHashKey ? null : _HashKey));
		}
		
		_Desc.m_Params.Add("platform", "" + Util.GetPlatform());
		_Desc.m_Params.Add("version", Util.getVersionName());
	}
	
	private string GenerateHash(Dictionary<string, string> _Params, string _HashKey) {
		// Values are hashed in key order, and the copy keeps the injected hash_key out of the
		// request parameters. For example, {b:"2", a:"1"} with key "k" gives sha256(md5("1") +
		// md5("2") + md5("k")), and key names never enter the hash.
		SortedDictionary<string, string> _SortedDictionary = new SortedDictionary<string, string>(_Params);
		if(_HashKey != null) {
			_SortedDictionary["hash_key"] = _HashKey;
		}
		
		StringBuilder _Builder = new StringBuilder();
		foreach(KeyValuePair<string, string> _Pair in _SortedDictionary) {
			_Builder.Append(Util.md5(_Pair.Value));
		}
		
		return Util.sha256(_Builder.ToString());
	}

	public string GenerateWebviewUrl(string path) {
		Dictionary<string, string> _Params = new Dictionary<string, string> ();
		// Builds the same identity parameters as AddDefaultApiParams, but always hashes with the
		// stored key.
		_Params.Add ("user_id", "" + UserManager.getUserID ());

		if ((NoahUnity.Noah.Instance != null) && !String.IsNullOrEmpty (NoahUnity.Noah.Instance.GetNoahID ())) {
			_Params.Add ("noah_id", NoahUnity.Noah.Instance.GetNoahID ());
		}

		string _HashKey = UserManager.getHashKey ();

		_Params.Add ("hash", GenerateHash (_Params, _HashKey));

		_Params.Add ("platform", "" + Util.GetPlatform ());
		_Params.Add ("version", Util.getVersionName ());

		StringBufferTemporary.Sbt _Url = StringBufferTemporary.Sbt.large;
        _Url = _Url + "https://" + ( UserManager.getConnectsToQAServer () ? "api-qa.reader-service.example/v1/" : "api.reader-service.example/v1/" ) + path + "?";

		foreach (KeyValuePair<string, string> _Pair in _Params) {
			_Url = _Url + _Pair.Key + "=" + _Pair.Value + "&";
		}

		_Url.Remove(_Url.Length - 1, 1);

		return (string)_Url;
	}
    //------------------------------
    //PCHUB-1240不具合時の暫定コード: スリープ復帰時にフリーズする場合がありタイムアウトを判定で対策
    void OnApplicationPause(bool _PauseStatus) {
        //m_ElapsedTimeを再度計算
        foreach (RequestDesc _ActiveDesc in m_ActiveRequestDescs) {
            // Runs on both pause and resume; zeroing the counters keeps time spent suspended from
            // counting towards a timeout.
            _ActiveDesc.m_ElapsedTime = 0f;
        }
        // After resuming, the no-network dialog waits RETRY_WAIT_SECONDS before it can appear.
        m_RetryWaitTime = RETRY_WAIT_SECONDS;

        m_NetworkDisableCount = 0;
    }
}
