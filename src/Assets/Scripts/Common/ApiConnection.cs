/*
 * Sends API calls through NetworkRequest and keeps each outcome in static fields instead of
 * returning it. Request or WebviewImageRequest clears the error state, records the retry mode and
 * returns a WaitForNetworkRequest. When the transfer ends, RequestCallback stores the JSON, HTML
 * text or image bytes, or fills the error code, title and message and may show a dialog. Callers
 * wait on the returned object and then read the getters, which reflect whichever request finished
 * last because all requests share one set of fields.
 */
using UnityEngine;
using LitJson;

public class ApiConnection
{
    public const string METHOD_GET = "GET";
    public const string METHOD_POST = "POST";

    /// <summary>
    /// Decides what RequestCallback does after a failure: show a dialog and go to the magazine top,
    /// show a dialog only, return quietly, or for RETRY return false.
    /// </summary>
    public enum RETRY_MODE
    {
        NO_RETRY_AND_GOTO_TOP,
        NO_RETRY_AND_THRU,
        RETRY,
        NO_RETRY_AND_SHOW_DIALOG
    }

    /// <summary>
    /// One field per result type; a success of one type leaves the other two holding older data.
    /// </summary>
    private static JsonData m_JsonData;
    private static string m_HtmlString = string.Empty;
    private static byte[] m_ImageBytes;
    private static bool m_IsError;
    private static int m_ErrorCode;
    private static string m_ErrorTitle = string.Empty;
    private static string m_ErrorMessage = string.Empty;
    private static RETRY_MODE m_RetryMode;
    /// <summary>
    /// When true, about one in five successful responses is treated as failed, since
    /// Random.Range(0, 100) &lt; 20 matches 20 of the 100 possible values.
    /// </summary>
    private static bool m_DebugError;

    public static WaitForNetworkRequest Request(string _Api, string _Method, System.Collections.Generic.Dictionary<string, string> _Params = null, string _DebugString = "", RETRY_MODE _RetryMode = RETRY_MODE.NO_RETRY_AND_GOTO_TOP)
    {
        m_IsError = false;
        m_ErrorCode = 0;
        m_ErrorTitle = string.Empty;
        m_ErrorMessage = string.Empty;
        m_RetryMode = _RetryMode;

        NetworkRequest.SCHEME Scheme = NetworkRequest.SCHEME.HTTPS;
        // Any method string other than "POST" or "PURE" stays a GET.
        NetworkRequest.METHOD Method = NetworkRequest.METHOD.GET;
        NetworkRequest.RESULT Result = NetworkRequest.RESULT.JSON;

        string PostHead = string.Empty;

        if(_Method != "PURE") {
            PostHead = UserManager.getConnectsToQAServer() ? "api-qa.comicreader.example/v1/" : "api.comicreader.example/v1/";
        }

        if (_Api.Contains(Config.GALLARY_WEBVIEW_DOMAIN))
        {
            PostHead = _Api.Replace("https://", string.Empty);
            Result = NetworkRequest.RESULT.IMAGE;
        }
        else
        {
            PostHead += _Api;
        }

        if(_Method == "POST") {
            Method = NetworkRequest.METHOD.POST;
        } else if(_Method == "PURE") {
            Scheme = NetworkRequest.SCHEME.NONE;
            Result = NetworkRequest.RESULT.HTML;
        }

        NetworkRequest.RequestDesc Desc = NetworkRequest.Api.Request(Scheme, Method, Result, PostHead, _Params, false, RequestCallback, null, _DebugString);
        WaitForNetworkRequest Wait = NetworkRequest.Api.WaitForFinish(Desc);
        return Wait;
    }
    
    public static WaitForNetworkRequest WebviewImageRequest(string _Api, string _Method, System.Collections.Generic.Dictionary<string, string> _Params = null, string _DebugString = "", RETRY_MODE _RetryMode = RETRY_MODE.NO_RETRY_AND_GOTO_TOP)
    {
        m_IsError = false;
        m_ErrorCode = 0;
        m_ErrorTitle = string.Empty;
        m_ErrorMessage = string.Empty;
        m_RetryMode = _RetryMode;

        NetworkRequest.SCHEME Scheme = NetworkRequest.SCHEME.HTTPS;
        NetworkRequest.METHOD Method = NetworkRequest.METHOD.GET;
        NetworkRequest.RESULT Result = NetworkRequest.RESULT.JSON;

        string PostHead = string.Empty;

        if (_Method != "PURE")
        {
            PostHead = UserManager.getConnectsToQAServer() ? "api-qa.comicreader.example/v1/" : "api.comicreader.example/v1/";
        }

        PostHead = _Api.Replace("https://", string.Empty);
        Result = NetworkRequest.RESULT.IMAGE;
        if (_Method == "POST")
        {
            Method = NetworkRequest.METHOD.POST;
        }
        else if (_Method == "PURE")
        {
            Scheme = NetworkRequest.SCHEME.NONE;
            Result = NetworkRequest.RESULT.HTML;
        }

        NetworkRequest.RequestDesc Desc = NetworkRequest.Api.Request(Scheme, Method, Result, PostHead, _Params, false, RequestCallback, null, _DebugString);
        WaitForNetworkRequest Wait = NetworkRequest.Api.WaitForFinish(Desc);
        return Wait;
    }

    /// <summary>
    /// On success it stores the payload by result type and returns true. On failure it fills the
    /// error fields and then acts on m_RetryMode, returning false only for RETRY.
    /// </summary>
    private static bool RequestCallback(bool _Success, NetworkRequest.RequestDesc _Desc, string _DebugString)
    {
        if(m_DebugError) {
            if(Random.Range(0, 100) < 20) {
                _Success = false;
            }
        }

        if(_Success) {
            if(_Desc.m_Result == NetworkRequest.RESULT.JSON) {
                m_JsonData = _Desc.m_Response;
                return true;
            } else if(_Desc.m_Result == NetworkRequest.RESULT.HTML) {
                m_HtmlString = _Desc.m_WWW.text;
                return true;
            } else if(_Desc.m_Result == NetworkRequest.RESULT.IMAGE) {
                m_ImageBytes = _Desc.m_WWW.bytes;
                return true;
            } else {
                return true;
            }
        } else {
            if(_Desc.m_Result == NetworkRequest.RESULT.JSON) {
                // A failed JSON call may still carry a JSON error body; a non-empty _DebugString
                // is parsed in place of the real response.
                string response_string = _Desc.m_WWW.text;
                if(_DebugString != string.Empty) {
                    response_string = _DebugString;
                }
                // Strips an HTML prefix before the JSON: IsPos + 7 skips the 7-character
                // "</html>", and IsPos + 6 keeps the "{" after "</pre>". For example,
                // "<pre>x</pre>{...}" finds "</pre>{" at index 6 and becomes "{...}". A match at
                // index 0 is ignored by the 0 < IsPos tests.
                if(0<response_string.Length && response_string[0]=='<')
                {
                    int IsPos = response_string.IndexOf("</html>");
                    if(0 < IsPos) {
                        response_string = response_string.Substring(IsPos + 7);
                    }
                    IsPos = response_string.IndexOf("</pre>{");
                    if(0 < IsPos) {
                        response_string = response_string.Substring(IsPos + 6);
                    }
                }

                // The flag is set before parsing, so a body that is not JSON still counts as an
                // error. The catch empties the message so the -300 fallback below takes over.
                m_IsError = true;
                try {
                    JsonData JD = JsonMapper.ToObject(response_string);
                    m_ErrorCode = JD.GetInt("response_code");
                    m_ErrorTitle = JD.GetString("error_title");
                    m_ErrorMessage = JD.GetString("error_message");
                } catch(System.Exception) {
                    m_ErrorMessage = string.Empty;
                }
            } else if(_Desc.m_Result == NetworkRequest.RESULT.HTML) {
                // HTML failures get code -200 and image failures -400, each with the transfer's
                // error text as the message; an empty text leads to the -300 fallback.
                m_IsError = true;
                m_ErrorCode = -200;
                m_ErrorTitle = "通信エラーが発生しました";
                m_ErrorMessage = _Desc.m_WWW.error;
            } else if(_Desc.m_Result == NetworkRequest.RESULT.IMAGE)
            {
                m_IsError = true;
                m_ErrorCode = -400;
                m_ErrorTitle = "通信エラーが発生しました";
                m_ErrorMessage = _Desc.m_WWW.error;
            }

            // Also covers a JSON body whose error_message is empty, overwriting its parsed code
            // and title.
            if(m_ErrorMessage == string.Empty) {
                m_IsError = true;
                m_ErrorCode = -300;
                m_ErrorTitle = "通信エラーが発生しました";
                m_ErrorMessage = "しばらく経ってからお試し頂くか" + "\n" + "アプリを再起動してください。";
            }

            // The dialog joins the title, the message and the code in brackets; its OK action
            // clears the current activity and opens the magazine top.
            if(m_RetryMode == RETRY_MODE.NO_RETRY_AND_GOTO_TOP) {
                SystemDialog.ShowDialogOk(
                        new SystemDialog.DialogOk() {
                            Text = m_ErrorTitle + "\n\n" + m_ErrorMessage + "\n" + "[エラーコード:" + m_ErrorCode + "]",
                            UserAction = () =>
                            {
                                LinkManager.instance.deleteActivity();
                                LinkManager.instance.ShowMagazineTop();
                            },
                            Order = 100
                        }, 
                        256f);

                return true;
            } else if(m_RetryMode == RETRY_MODE.NO_RETRY_AND_SHOW_DIALOG) {
                SystemDialog.ShowDialogOk(
                        new SystemDialog.DialogOk() {
                            Text = m_ErrorTitle + "\n\n" + m_ErrorMessage + "\n" + "[エラーコード:" + m_ErrorCode + "]",
                            Order = 100
                        },
                        256f);
                return true;
            } else if(m_RetryMode == RETRY_MODE.NO_RETRY_AND_THRU) {
                return true;
            } else {
                return false;
            }
        }
    }

    public static JsonData GetJsonData()
    {
        return m_JsonData;
    }
    
    public static string GetHtmlString()
    {
        return m_HtmlString;
    }
    
    public static byte[] GetImageBytes()
    {
        return m_ImageBytes;
    }

    public static bool IsError()
    {
        return m_IsError;
    }

    public static int GetErrorCode()
    {
        return m_ErrorCode;
    }

    public static string GetErrorTitle()
    {
        return m_ErrorTitle;
    }

    public static string GetErrorMessage()
    {
        return m_ErrorMessage;
    }
}
