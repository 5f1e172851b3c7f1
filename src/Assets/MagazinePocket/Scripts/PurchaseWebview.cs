/*
 * Shows a purchase-related web page in a native web view. StartShowWeb sets the header caption
 * from the page key and starts ShowWeb, which sizes the view below the header, loads the URL and
 * reveals it once loaded. Both the back key and the close button re-enable the activity viewer and
 * destroy the object through Close.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PurchaseWebview : MonoBehaviour {
	
	/// <summary>
	/// True from the start of ShowWeb until the page is shown, so Close knows it must hide the
	/// loading sign.
	/// </summary>
	private bool isLoading = false;
	
	void Awake() {
		//戻るキーの設定
		LinkManager.instance.SetOtherActivity(LinkManager.Scene.WEBVIEW, () =>
        {
            LinkManager.enableActivityViewer();
            Close();
        });
        Button b = transform.Find("WebViewPage/CloseButton").GetComponent<Button>();
        b.onClick.AddListener(() => LinkManager.DoubleClickCheck(()=>
        {
            LinkManager.enableActivityViewer();
            Close();
        }));
    }

	// Closeの処理
	private void Close () {
		if (isLoading) {
			ModalLoadingSign.Hide();
		}
		LinkManager.instance.SetActivityEnd(false, false);
		DestroyImmediate( gameObject );
	}

    public void StartShowWeb(string _Url) {
		string _CaptionText = "";
        // Only the keys rule and about/subscription get a caption. Any other key leaves the header
        // empty.
        switch (_Url) {
        case "rule":
            _CaptionText = "利用規約";
            break;
        case "about/subscription":
            _CaptionText = "定期購読・ポイントについて";
            break;
        }

		// ヘッダーテキスト変更
		GameObject _HeaderTextObj = transform.Find("WebViewPage/CaptionText").gameObject;
		Text _HeaderText = _HeaderTextObj.GetComponent<Text>();
		_HeaderText.text = _CaptionText;
        StartCoroutine(ShowWeb(_Url));
    }
	
    // Webページ表示処理
	private IEnumerator ShowWeb(string _Url)
    {
        ModalLoadingSign.Show(true, 100);
        isLoading = true;

        _Url = NetworkRequest.Api.GenerateWebviewUrl(_Url);

        yield return new WaitForEndOfFrame();

        // WebView表示
        GameObject _WebViewGameObject = transform.Find("WebViewPage/WebViewObject").gameObject;

        WebViewObject _WebViewObject = _WebViewGameObject.GetComponent<WebViewObject>();

        // 普通にシーンから配置する手段が見つからなかったので（スクリプト的な初期化が必要だった）
        // 動的に生成するようにしてみました。
        if (_WebViewObject == null)
        {
            _WebViewObject = _WebViewGameObject.AddComponent<WebViewObject>();
            _WebViewObject.Init((msg) =>
            {
            });
            _WebViewObject.SetVisibility(false);
            _WebViewObject.SetCenterPositionWithScale(Vector2.zero, Vector2.zero);
        }

        // Scale is the screen width over a reference width, doubled. A 1080-wide phone gives scale
        // 2 and a header of 200 minus the status bar height, clamped to the range 55 to 300
        // pixels.
        float aspectScale = Screen.width / (Util.isTablet() ? 2592f : 1080f);
        float baseScale = 2f;
        float scale = baseScale * aspectScale;
        float headerHeight = Mathf.Clamp(100f * scale - Util.getStatusBarHeight(), 55f, 300f);

        float width = Screen.width;
        float height = Screen.height - headerHeight;
        _WebViewObject.SetCenterPositionWithScale(new Vector2(0f, headerHeight), new Vector2(width, height));

        _WebViewObject.SetVisibility(false);

        _WebViewObject.LoadURL(_Url);

        yield return new WaitForSeconds(0.5f);

        var waitForWebViewLoad = new WaitForWebViewLoad(_WebViewObject);
        yield return waitForWebViewLoad;

        ModalLoadingSign.Hide(true);

        // On timeout the view stays hidden and isLoading stays true, so Close still calls
        // ModalLoadingSign.Hide.
        if (waitForWebViewLoad.m_TimeoutSeconds <= 0)
        {
            yield break;
        }
            
        _WebViewObject.SetVisibility(true);
        ModalLoadingSign.Hide();
        
		isLoading = false;
	}
}
