/*
 * Slide-in side menu that dims the screen with a grey overlay and animates a panel in from the
 * right. The menu offers sharing to social services, a jump to the episode store and a magazine
 * viewer launch. Open stores the title and magazine ids that PushButton later reads, shows or
 * hides the related read and buy controls, and routes the device back key to Close. Close does
 * nothing while the panel is still moving, and it deactivates the object only after the slide-out
 * finishes.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using DG.Tweening;
using CALLEVEL;

// タイトルサイドメニュー
public class SideView : MonoBehaviour
{
	// Twitterの文章
	string m_NoAccountTwitterMessage = "Twitterのアカウントが設定画面で登録されていません";
	string m_NoAccountFacebookMessage = "Facebookのアカウントが設定画面で登録されていません";
	string m_NoAccountLineMessage = "LINEアプリケーションがインストールされていません";
	string m_NoAccountMailMessage = "メールアカウントが設定画面で登録されていません";
	string m_TwitterDefaultMessage = "週刊少年マガジン・別冊少年マガジンが無料で読めるよ！ #マガポケ";
	string m_FacebookDefaultMessage = "週刊少年マガジン・別冊少年マガジンが無料で読めるよ！";
	string m_LineDefaultMessage = "週刊少年マガジン・別冊少年マガジンが無料で読めるよ！";
	string m_MailDefaultMessage = "週刊少年マガジン・別冊少年マガジンが無料で読めるよ！";
	/// <summary>
	/// Link added to every share. For mail it is appended to the body after a newline.
	/// </summary>
	string m_AppStoreURL = "http://api.comicapp.example/v1/redirection/google_play_store/";
	string m_MailDefaultTitle = "週刊少年マガジン";
	
	// 作品ID
	int m_TitleId = -1;
	// 雑誌ID
	int m_MagazineId = -1;
	// 開く時間
	private float m_OpenDuration = 0.5f;
	
	/// <summary>
	/// 初期化
	/// </summary>
	void Awake()
	{
	}

	/// <summary>
	/// 開始
	/// </summary>
	void Start()
	{
		// ボタンイベントを登録
		AddButtonEvent(transform.FindChild("GrayImage").gameObject.AddComponent<Button>(), 0);
		
		// パネルの大きさを画面全体の大きさに合わせる
		Vector2 _SidePanelSize = transform.FindChild("SidePanel").GetComponent<RectTransform>().sizeDelta;
		// Keeps the panel's width and sets its height to the canvas height plus 100.
		_SidePanelSize = new Vector2(_SidePanelSize.x, Constant.Static.RtrsCanvas.sizeDelta.y + 100);
		transform.FindChild("SidePanel").GetComponent<RectTransform>().sizeDelta = _SidePanelSize;
	}
	
	/// <summary>
	/// サイドメニューを開く
	/// </summary>
	public void Open(int _TitleId, int _MagazineId, int _MagagineBadge, int _IsAlone)
	{
		// 明るさ合わせ
		transform.FindChild("SidePanel/BrightnessPanel/Slider").GetComponent<Slider>().value = Util.GetBrightness();
		
		// 端末の戻るボタンが押されたら閉じる
		LinkManager.instance.SetPushBackKeyCallback(() =>
		{
			// This callback is set again on each Open. Pressing back goes through Close, so it has
			// no effect while the panel is still sliding.
			Close();
		});
		
		// タイトルIDを設定
		this.m_TitleId = _TitleId;
		
		// マガジンIDを設定
		this.m_MagazineId = _MagazineId;
		
		// この話を読むボタンが存在するか
		if (_IsAlone == 1)
		{
			// An _IsAlone value of 1 hides the read button. Any other value shows it.
			transform.FindChild("SidePanel/RelativeReadButton").gameObject.SetActive(false);
		}
		else
		{
			transform.FindChild("SidePanel/RelativeReadButton").gameObject.SetActive(true);
		}
		
		// この話を買うボタンが存在するか
		if (_MagagineBadge == 3)
		{
			// A _MagagineBadge value of 3 hides the buy button. Any other value shows it.
			transform.FindChild("SidePanel/RelativeBuyButton").gameObject.SetActive(false);
		}
		else
		{
			transform.FindChild("SidePanel/RelativeBuyButton").gameObject.SetActive(true);
		}
		
		// この話を読む or 買うが存在するか
		if (_IsAlone == 1 && _MagagineBadge == 3)
		{
			// The icon and text are hidden only when both buttons are hidden (_IsAlone 1 and badge
			// 3). If either button remains, they stay visible.
			transform.FindChild("SidePanel/RelativeIcon").gameObject.SetActive(false);
			transform.FindChild("SidePanel/RelativeText").gameObject.SetActive(false);
		}
		else
		{
			transform.FindChild("SidePanel/RelativeIcon").gameObject.SetActive(true);
			transform.FindChild("SidePanel/RelativeText").gameObject.SetActive(true);
		}
		
		gameObject.SetActive(true);
		// Alpha is reset to 0 first, so every opening fades the overlay in from fully transparent
		// rather than from whatever value the last close left.
		transform.FindChild("GrayImage").GetComponent<Image>().color = new Color(0.0f, 0.0f, 0.0f, 0.0f);
		var _Image = transform.FindChild("GrayImage").GetComponent<Image>();
		// グレー画像全体の透明度を設定
		DOTween.ToAlpha(() => _Image.color, x => _Image.color = x, 0.627451f, m_OpenDuration);
		
		// The panel starts at x 825 and slides to x 0 over m_OpenDuration. Close slides it back to
		// 825.
		transform.FindChild("SidePanel").GetComponent<RectTransform>().anchoredPosition = new Vector2(825, 0);
		transform.FindChild("SidePanel").GetComponent<RectTransform>().DOAnchorPosX(0, m_OpenDuration).SetEase(Ease.InOutExpo);
	}
	
	/// <summary>
	/// 閉じる
	/// </summary>
	void Close()
	{
		// 再生中だったら何もしない
		if (DOTween.IsTweening(transform.FindChild("SidePanel")))
		{
			// A close requested during the open or close slide is dropped, not queued.
			return;
		}
		
		LinkManager.instance.SetActivityEnd();
		
		{
			var _Image = transform.FindChild("GrayImage").GetComponent<Image>();
			// グレー画像全体の透明度を設定
			DOTween.ToAlpha(() => _Image.color, x => _Image.color = x, 0.0f, m_OpenDuration);
		}
		
		transform.FindChild("SidePanel").GetComponent<RectTransform>().DOAnchorPosX(825, m_OpenDuration).SetEase(Ease.InOutExpo).OnComplete(() =>
		{
			// Deactivation waits until the slide-out completes. The overlay fade-out runs for the
			// same duration.
			gameObject.SetActive(false);
		});
	}
	
	/// <summary>
	/// The closure captures the id so the listener calls PushButton with it. Start wires only the
	/// grey overlay, as id 0, this way.
	/// </summary>
	void AddButtonEvent(Button _Button, int _Id)
	{
		_Button.onClick.AddListener(() =>
		{
			PushButton(_Id);
		});
	}
	
	/// <summary>
	/// ボタンを押した
	/// </summary>
	/// <param name="_Id">ID</param>
	public void PushButton(int _Id)
	{
		// Id 0 closes the menu. Ids 10 to 13 share the default text and link to Twitter, Facebook,
		// LINE and mail. Id 20 opens the episode store and id 21 opens the magazine. Any other id
		// does nothing.
		if (_Id == 0)
		{
			Close();
		}
		else if (_Id == 10)
		{
			// Only a NotAvailable result shows a dialog. Every other result is ignored.
			SWorker.SocialWorker.PostTwitter(m_TwitterDefaultMessage, m_AppStoreURL, string.Empty, (SWorker.SocialWorkerResult _SocialWorkerResult) =>
			{
				if (_SocialWorkerResult == SWorker.SocialWorkerResult.NotAvailable)
				{
					ModalDialog.ShowDialogOk(new ModalDialog.DialogOk
					{
						Text = m_NoAccountTwitterMessage,
					});
				}
			});
		}
		else if (_Id == 11)
		{
			SWorker.SocialWorker.PostFacebook(m_FacebookDefaultMessage, m_AppStoreURL, string.Empty, (SWorker.SocialWorkerResult _SocialWorkerResult) =>
			{
				if (_SocialWorkerResult == SWorker.SocialWorkerResult.NotAvailable)
				{
					ModalDialog.ShowDialogOk(new ModalDialog.DialogOk
					{
						Text = m_NoAccountFacebookMessage,
					});
				}
			});
		}
		else if (_Id == 12)
		{
			// LINE sharing goes through an instance on the SocialWorker GameObject. The component
			// is added if that object lacks one.
			var _Object = GameObject.Find("SocialWorker").gameObject;
			var _SocialWorker = _Object.GetComponent<SWorker.SocialWorker>();
			if (_SocialWorker == null)
			{
				_SocialWorker = _Object.AddComponent<SWorker.SocialWorker>();
			}
			_SocialWorker.PostLine(m_LineDefaultMessage, m_AppStoreURL, string.Empty, (SWorker.SocialWorkerResult _SocialWorkerResult) =>
			{
				if (_SocialWorkerResult == SWorker.SocialWorkerResult.NotAvailable)
				{
					ModalDialog.ShowDialogOk(new ModalDialog.DialogOk
					{
						Text = m_NoAccountLineMessage,
					});
				}
			}, 1);
		}
		else if (_Id == 13)
		{
			SWorker.SocialWorker.PostMail(null, null, null, m_MailDefaultTitle, m_MailDefaultMessage+"\n"+m_AppStoreURL, string.Empty, (SWorker.SocialWorkerResult _SocialWorkerResult) =>
			{
				if (_SocialWorkerResult == SWorker.SocialWorkerResult.NotAvailable)
				{
					ModalDialog.ShowDialogOk(new ModalDialog.DialogOk
					{
						Text = m_NoAccountMailMessage,
					});
				}
			});
		}
		// 話を選択に移動
		else if (_Id == 20)
		{
			// Close is requested first, but the scene change below still runs even if Close
			// returns early because a slide is in progress.
			Close();
			{
				// A new dictionary replaces any earlier parameters. The title id is -1 if Open has
				// not set it.
				LinkManager.instance.mParam = new System.Collections.Generic.Dictionary<string, int>();
				LinkManager.instance.mParam.Add("title_id", this.m_TitleId);
				//表示タブ
				LinkManager.instance.mParam.Add("connection_type", 1);
				LinkManager.instance.execActivity(LinkManager.Scene.STORE_EPISODE, 23);
			}
		}
		// 雑誌を読むに移動 
		else if (_Id == 21)
		{
			// Uses the magazine id stored by Open, which is -1 if Open never ran.
			LinkManager.instance.LaunchViewerMagazine(this.m_MagazineId, false);
		}
	}
}
