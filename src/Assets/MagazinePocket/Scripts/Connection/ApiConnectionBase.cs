/*
 * Base for API calls. ApiRequest builds the request URL and picks the scheme, method and result
 * type, hands the request to NetworkRequest.Api, and stores the wait handle in con. When the
 * request ends, RequestCallback fills the JSON, HTML or image buffer on success. On failure it
 * fills the error code, title and message and, depending on the retry mode, may show an error
 * dialog. Because the class is a CustomYieldInstruction, a coroutine can yield on an instance
 * until con finishes and then read the results through the getters. The QA-server choice is static
 * and shared by every instance.
 */
using System.Collections.Generic;
using UnityEngine;
using LitJson;

public class ApiConnectionBase : CustomYieldInstruction, System.IDisposable
{
	private const string TAG = "ApiConnectionBase";
	private const string TAGd = "ApiConnectionBase - ";

	public ApiConnectionBase()
	{

	}

	/// <summary>
	/// Passes _isDirectApiCall as true. A JSON request that fails with an HTML body then ends with
	/// IsError set, skipping error parsing and any dialog.
	/// </summary>
	public ApiConnectionBase(string _Api, string _Method, Dictionary<string, string> _Params = null, string _DebugString = "", ApiConnection.RETRY_MODE _ForceRetry = ApiConnection.RETRY_MODE.NO_RETRY_AND_GOTO_TOP)
	{
		ApiRequest(_Api, _Method, _Params, _DebugString, _ForceRetry, true);
	}

	/// <summary>
	/// Makes the QA flag lazy. setQAServer fixes it explicitly; otherwise the first isQAServer call
	/// reads it once from UserManager, and every later call reuses that value.
	/// </summary>
	private static bool isInitQA = false;
	public static void setQAServer(bool isFlag) {
		isInitQA = true;
		isQA = isFlag;
	}
	protected static bool isQAServer() {
		if (!isInitQA) {
			isInitQA = true;
			isQA = UserManager.getConnectsToQAServer();
		}
		return isQA;
	}

	protected void ApiRequest(string _Api, string _Method, Dictionary<string, string> _Params = null, string _DebugString = "", ApiConnection.RETRY_MODE _ForceRetry = ApiConnection.RETRY_MODE.NO_RETRY_AND_GOTO_TOP, bool _isDirectApiCall = false)
	{
		// Resets the error state so a leftover error from an earlier request on this instance does
		// not carry over.
		m_DirectApiCall = _isDirectApiCall;
		m_IsError = false;
		m_ErrorCode = 0;
		m_ErrorTitle = string.Empty;
		m_ErrorMessage = string.Empty;
		conApi = _Api;
		conRetry = _ForceRetry;
		string Method = _Method;

		NetworkRequest.SCHEME Scheme = NetworkRequest.SCHEME.HTTPS;
		NetworkRequest.METHOD Method_ = NetworkRequest.METHOD.GET;
		NetworkRequest.RESULT Result = NetworkRequest.RESULT.JSON;
		string Api;

		// "PURE" uses _Api as given: no host prefix, scheme NONE and an HTML result. Any method
		// other than "POST" or "PURE" is sent as GET.
		if (Method != "PURE")
		{
			Api = isQAServer() ? "api-qa.service.example/v1/" : "api.service.example/v1/";
		}else{
			Api = string.Empty;
		}

		if (_Api.Contains("dev.imagehost.example") || _Api.Contains ("webhost.example/gallery/")) {
			Api = _Api.Replace("https://", string.Empty);
			Result = NetworkRequest.RESULT.IMAGE;
		} else {
			Api += _Api;
		}

		if (Method == "POST")
		{
			Method_ = NetworkRequest.METHOD.POST;
		}else if(Method == "PURE")
		{
			Scheme = NetworkRequest.SCHEME.NONE;
			Result = NetworkRequest.RESULT.HTML;
		}

		// RequestCallback runs when the request ends. con is the handle that keepWaiting polls.
		NetworkRequest.RequestDesc Desc = NetworkRequest.Api.Request(Scheme, Method_, Result, Api, _Params, false, RequestCallback, null, _DebugString, NetworkRequest.APITYPE.API, string.Empty);
		con = NetworkRequest.Api.WaitForFinish(Desc);
	}


	protected WaitForNetworkRequest con;
	private string conApi;
	private string conMethod;
	private string conDebug;
	private ApiConnection.RETRY_MODE conRetry;


	/// <summary>
	/// On success it stores the body by result type and returns true without any dialog. On failure
	/// it fills the error fields, and it returns true in the three no-retry modes. It returns false
	/// only when conRetry is none of those modes.
	/// </summary>
	private bool RequestCallback(bool _Success, NetworkRequest.RequestDesc _Desc, string _DebugString)
	{
		// Debug
		if (m_DebugError && Random.Range(0, 100) < 50)
		{
			_Success = false;
		}

		if (_Success)
		{
			if (_Desc.m_Result == NetworkRequest.RESULT.JSON)
			{
				m_JsonData = _Desc.m_Response;
			}else if(_Desc.m_Result == NetworkRequest.RESULT.HTML)
			{
				m_HtmlString = _Desc.m_WWW.text;
			}else if(_Desc.m_Result == NetworkRequest.RESULT.IMAGE)
			{
				m_ImageBytes = _Desc.m_WWW.bytes;
			}
			return true;
		}
		else
		{
			// For JSON results, the error body (or _DebugString when non-empty) is parsed for
			// response_code, error_title and error_message.
			if (_Desc.m_Result == NetworkRequest.RESULT.JSON)
			{
				string ErrorText = (_Desc.m_WWW != null) ? _Desc.m_WWW.text : string.Empty;
				if(_DebugString != string.Empty)
				{
					ErrorText = _DebugString;
				}
				// An HTML-looking body is cut to the JSON after "</html>" or "</pre>". For
				// example, "...</pre>{\"response_code\":1}" is cut at Index + 6, the length of
				// "</pre>", so it starts at "{".
				if (ErrorText.Length > 0 && ErrorText[0] == '<') // "<", "<!DOCTYPE html><html" etc...
				{
					if(m_DirectApiCall)
					{
						m_IsError = true;
						return true;
					}
					int Index = ErrorText.IndexOf("</html>");
					if (0 < Index)
					{
						ErrorText = ErrorText.Substring(Index + 7);
					}
					Index = ErrorText.IndexOf("</pre>{");
					if(0 < Index)
					{
						ErrorText = ErrorText.Substring(Index + 6);
					}
				}
				// Bodies over 10000 characters are not parsed. They get code 0, the fixed title
				// and the transport error text.
				if(10000 < ErrorText.Length)
				{
					m_IsError = true;
					m_ErrorCode = 0;
					m_ErrorTitle = "通信エラーが発生しました";
					m_ErrorMessage = (_Desc.m_WWW != null) ? _Desc.m_WWW.error : string.Empty;					
				}else{
					JsonData Data = null;
					try
					{
						Data = JsonMapper.ToObject(ErrorText);
					}
					catch (System.Exception)
					{
						Data = null;
					}
					m_IsError = true;
					// When the body is not a JSON object, for example because parsing threw or it
					// is an array, the code falls back to 0 and the transport error text.
					if (Data != null && Data.IsObject)
					{
						m_ErrorCode = Data.GetInt("response_code");
						m_ErrorTitle = Data.GetString("error_title");
						m_ErrorMessage = Data.GetString("error_message", (_Desc.m_WWW != null) ? _Desc.m_WWW.error : string.Empty);
					}
					else
					{
						m_ErrorCode = 0;
						m_ErrorTitle = "通信エラーが発生しました";
						m_ErrorMessage = (_Desc.m_WWW != null) ? _Desc.m_WWW.error : string.Empty;
					}
				}
			}
			else
			{
				// HTML and image failures get code -200 and the transport error text.
				if(_Desc.m_Result == NetworkRequest.RESULT.HTML || _Desc.m_Result == NetworkRequest.RESULT.IMAGE)
				{
					m_IsError = true;
					m_ErrorCode = -200;
					m_ErrorTitle = "通信エラーが発生しました";					
					m_ErrorMessage = (_Desc.m_WWW != null) ? _Desc.m_WWW.error : string.Empty;				
				}
			}

			// A message containing UnknownHostException is blanked, so the generic -300 title and
			// message below replace it. A null or empty message ends the same way.
			if(m_ErrorMessage != null && m_ErrorMessage.IndexOf("UnknownHostException") >= 0){
				m_ErrorMessage = string.Empty;
			}
			if(string.IsNullOrEmpty(m_ErrorMessage)){
				m_IsError = true;
				m_ErrorCode = -300;
				m_ErrorTitle = "通信エラーが発生しました";
				m_ErrorMessage = "しばらく経ってからお試し頂くか\nアプリを再起動してください。";	
			}
		}

		// NO_RETRY_AND_GOTO_TOP shows the title, message and code. On OK it closes and destroys
		// the settings screen if it is open, deletes the current activity and shows the magazine
		// top. NO_RETRY_AND_SHOW_DIALOG only shows the dialog, and NO_RETRY_AND_THRU shows
		// nothing.
		if (conRetry == ApiConnection.RETRY_MODE.NO_RETRY_AND_GOTO_TOP)
		{
			SystemDialog.ShowDialogOk(new SystemDialog.DialogOk
				{
					Text = StringBufferTemporary.Sbt.large + m_ErrorTitle + "\n\n" + m_ErrorMessage + "\n[エラーコード:" + m_ErrorCode + "]",
					UserAction = delegate() {
						string settingsTag = LinkManager.GetActivityName(LinkManager.Scene.SETTING);
						Settings settings = PrefabUtil.Find<Settings>(settingsTag, GameObject.Find("Main Camera/SettingsCanvas/SettingsOffset").transform);
						if(settings != null) {
							settings.Close(false);
							GameObject.DestroyImmediate(settings.gameObject);
						}

						LinkManager.instance.deleteActivity();
						LinkManager.instance.ShowMagazineTop();
					},
					Order = 100,
				}, 256);
			return true;
		}
		else if (conRetry == ApiConnection.RETRY_MODE.NO_RETRY_AND_SHOW_DIALOG)
		{
			SystemDialog.ShowDialogOk(new SystemDialog.DialogOk
				{
					Text = StringBufferTemporary.Sbt.large + m_ErrorTitle + "\n\n" + m_ErrorMessage + "\n[エラーコード:" + m_ErrorCode + "]",
					Order = 100,
				}, 256);
			return true;
		}
		else if (conRetry == ApiConnection.RETRY_MODE.NO_RETRY_AND_THRU)
		{
			return true;
		}

		return false;
	}

	private JsonData m_JsonData;

	private string m_HtmlString = string.Empty;

	private byte[] m_ImageBytes;

	private bool m_IsError;

	private int m_ErrorCode;

	private string m_ErrorTitle = string.Empty;

	private string m_ErrorMessage = string.Empty;

	private bool m_DirectApiCall;

	private bool m_DebugError;

	public JsonData GetJsonData()
	{
		return m_JsonData;
	}

	protected string GetHtmlString()
	{
		return m_HtmlString;
	}

	public byte[] GetImageBytes()
	{
		return m_ImageBytes;
	}

	public bool IsError()
	{
		return m_IsError;
	}

	public int GetErrorCode()
	{
		return m_ErrorCode;
	}

	public string GetErrorTitle()
	{
		return m_ErrorTitle;
	}

	public string GetErrorMessage()
	{
		return m_ErrorMessage;
	}

	/// <summary>
	/// Keeps waiting while the network request runs. If isErrorWait is set, it also keeps waiting
	/// after completion for as long as IsError is true.
	/// </summary>
	public override bool keepWaiting
	{
		get
		{
			bool KeepWaiting = con.keepWaiting;
			if (!KeepWaiting && isErrorWait)
			{
				KeepWaiting = IsError();
			}
			return KeepWaiting;
		}
	}

	public bool isErrorWait;

	// DataCache
	protected bool cache = false;

	/// <summary>
	/// Drops only the reference to con; the stored results and error fields stay.
	/// </summary>
	public virtual void Dispose()
	{
		if (con != null)
		{
			con = null;
		}
	}

	private static bool isQA;

	private static SystemDialog.DialogConfirmAction rb;
}
