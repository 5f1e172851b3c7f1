/*
 * Drives three settings sub-pages of the Settings page: profile entry, push-notification toggles
 * and cache-data clearing. Profile entry is a stepwise flow in which m_ProfileIndex selects
 * gender, birth year, prefecture or job. For each step SetupProfileCarousel builds a carousel,
 * ProfileDecide stores the chosen index, and ProfileNext advances until nickname input;
 * ProfileSave then validates everything and posts it. The push toggles post one flag each and
 * reload the page through PushNotificationPage(true). The data-clear page has a background
 * ThreadStorage measure per-magazine cache sizes into m_DataDescs, and the delete coroutines
 * rebuild that list through DataClearPage(true); the coroutines end with InvalidCoroutine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using LitJson;

/// <summary>
/// 設定ページ
/// </summary>
public partial class Settings : MonoBehaviour
{
    // プロフィール変更・入力
    #region ProfileSave
    private IEnumerator ProfileSave()
    {
        Transform _PageTransform = transform.FindChild("Mask").FindChild("ProfilePage");
        // Gender is sent one-based: carousel index 0 becomes "1", index 1 becomes "2".
        string _Gender = (m_GenderIndex + 1).ToString();
        // Birth-year items are listed newest first, so the index counts years back from the
        // current year; index 30 sends the current year minus 30, matching what ProfileDecide
        // displayed.
        string _Birth = (DateTime.Now.Year - m_BirthYearIndex).ToString();
        // Prefecture and job are read back from the button labels rather than from their indexes,
        // so the placeholder text set by ClearProfile has to be rejected below.
        string _Prefecture = _PageTransform.FindChild("PrefectureButton").FindChild("Text").GetComponent<Text>().text;
        string _Job = _PageTransform.FindChild("JobButton").FindChild("Text").GetComponent<Text>().text;
        string _Nickname = _PageTransform.FindChild("NicknameInputField").GetComponent<InputField>().text;

		string _ErrMess = string.Empty;
		
		// Checks run in display order and only the first missing field is reported. The gender and
		// birth-year flags are set by SetupProfileCarousel when that step's carousel is built.
		if (!m_IsGenderSelect)
		{
		    _ErrMess = "性別を選択してください";
		}
		else if (!m_IsBirthYearSelect)
		{
		    _ErrMess = "生まれた年を選択してください";
		}
		else if (_Prefecture.IsNullOrEmpty() || _Prefecture.Equals("選択してください"))
		{
		    _ErrMess = "都道府県を選択してください";
		}
		else if (_Job.IsNullOrEmpty() || _Job.Equals("選択してください"))
		{
		    _ErrMess = "職業を選択してください";
		}
		else if (_Nickname.IsNullOrEmpty())
		{
		    _ErrMess = "ニックネームを入力してください";
		}

		if (!_ErrMess.IsNullOrEmpty())
		{
            // On a validation failure the dialog is awaited and the coroutine ends before any
            // loading sign or request is started.
            yield return ShowConfirmDialog(string.Empty, _ErrMess, "OK", string.Empty);
			InvalidCoroutine();
	        yield break;
		}

        ShowLoadingSign(0f, 0f);
        using (ApiConnectionBase api = new ApiConnectionBase("account/profile", ApiConnection.METHOD_POST, new Dictionary<string, string> {
								{ "sex"		, _Gender},
								{ "birthyear"	, _Birth},
								{ "prefecture"	, _Prefecture},
								{ "job"		, _Job},
                                { "nickname", _Nickname} },"ProfileSave",ApiConnection.RETRY_MODE.NO_RETRY_AND_GOTO_TOP))
        {
            yield return api;

            // The loading sign is hidden before the error check, so it disappears on both the
            // failure and the success path.
            HideLoadingSign();
            if (api.IsError())
            {
                ClenaupOnError();
                yield break;
            }
        }
        yield return ShowConfirmDialog(string.Empty,"プロフィールを登録しました", "OK" , string.Empty);
        // TopPage(1) is awaited before the transition, so the top page is ready when the profile
        // page slides away.
        yield return ProcessCoroutine(TopPage(1));
        Transition("ProfilePage", "TopPage", true);

        InvalidCoroutine();
        yield break;
    }
	#endregion

	// プロフィール「戻る」ボタン
    #region ProfileBackToTop
	private IEnumerator ProfileBackToTop()
	{
        yield return ProcessCoroutine(TopPage(1));
        Transition("ProfilePage", "TopPage",true);
        InvalidCoroutine();
        yield break;
	}
	#endregion

	// プロフィール「次へ」ボタン
    #region ProfileNext
	private IEnumerator ProfileNext()
	{
		// ProfileDecide has no yield return before its end, so its whole body runs on its first
		// step; it reads m_ProfileIndex, which is incremented just below.
		ProcessCoroutine(ProfileDecide());
    
		m_ProfileIndex++;
		// Index 4 means all four carousel steps (0–3) are done; the nickname field is focused
		// instead of building another carousel.
		if (m_ProfileIndex == 4)
		{
			Transform _PageTransform = transform.FindChild("Mask").FindChild("ProfilePage");

			// ニックネーム入力に上げる
			var nickname = _PageTransform.FindChild("NicknameInputField").GetComponent<InputField>();
			nickname.ActivateInputField();
		}
		else
		{
			SetupProfileCarousel();
		}
        
        InvalidCoroutine();
        yield break;
	}
	#endregion

	// プロフィール決定
	#region ProfileDecide
	private IEnumerator ProfileDecide()
	{
		Transform _PageTransform = transform.FindChild("Mask").FindChild("ProfilePage");
		Text _Text = null;
		// Expects m_ProfileIndex between 0 and 3; any other value leaves _Text null and the colour
		// assignment below fails.
		switch (m_ProfileIndex)
		{
		case 0:	_Text = _PageTransform.FindChild("GenderButton").FindChild("Text").GetComponent<Text>();	break;	// 性別
		case 1: _Text = _PageTransform.FindChild("BornButton").FindChild("Text").GetComponent<Text>();	break;	// 生まれた年
		case 2: _Text = _PageTransform.FindChild("PrefectureButton").FindChild("Text").GetComponent<Text>();	break;	// 都道府県
		case 3: _Text = _PageTransform.FindChild("JobButton").FindChild("Text").GetComponent<Text>();	break;	// ご職業
		}

		// テキストを黒文字に変更
		_Text.color = new Color(0f, 0f, 0f, 1f);

		// 現在位置取得
		int _Index = _PageTransform.FindChild("Carousel").GetComponent<Carousel>().m_SelectedIndex;
	
		// 性別 or 都道府県 or 職業
		if (m_ProfileIndex == 0)
		{
			m_GenderIndex = _Index;
			_Text.text = m_Genders[_Index];
		}
		else if (m_ProfileIndex == 1)
		{
		    m_BirthYearIndex = _Index ;
			// Same arithmetic as ProfileSave: the label shows the current year minus the carousel
			// index.
			_Text.text = (System.DateTime.Now.Year - m_BirthYearIndex).ToString();
		}
		else if (m_ProfileIndex == 2)
		{
			m_PrefectureIndex = _Index;
			_Text.text = m_Prefectures[_Index];
		}
		else if (m_ProfileIndex == 3)
		{
			m_JobIndex = _Index;
			_Text.text = m_Jobs[_Index];
		}

		// カルーセルの削除
		if (m_ProfileCarouselTransform != null)
		{
			Destroy(m_ProfileCarouselTransform.gameObject);
			m_ProfileCarouselTransform = null;
		}

		// 「次へ」
		_PageTransform.FindChild("TouchArea").gameObject.SetActive(false);
		// The swipe area and Next button stay hidden until SetupProfileCarousel shows them for the
		// next step.
		_PageTransform.FindChild("NextButton").gameObject.SetActive(false);

        InvalidCoroutine();
        yield break;
	}
	#endregion

	
	/// <summary>
	/// プロフィールカルーセルセットアップ
	/// </summary>
    #region SetupProfileCarousel
	private void SetupProfileCarousel()
	{
		// 現在インデックス
		int _DefaultIndex = 0;
		// Items are copied into a new list per step so the carousel gets exactly that step's
		// options, with the previously stored index as its starting position.
		List<string> _Items = new List<string>();
		if (m_ProfileIndex == 0)
		{
			// The gender and birth-year flags are set here, when the step opens, and ProfileSave's
			// first two checks rely on them.
			m_IsGenderSelect = true;
			for (int i = 0; i < m_Genders.Length; ++i)
			{
				_Items.Add(m_Genders[i]);
			}
			_DefaultIndex = m_GenderIndex;
		}
		else if (m_ProfileIndex == 1)
		{
			// 1900年開始
			m_IsBirthYearSelect = true;
			// The loop runs from the current year down to 1900, so item 0 is the current year and
			// the last item is 1900; one year offset i adds the item (1900 + i) + "年".
			int _DiffYear = System.DateTime.Now.Year - 1900;
			for (int i=_DiffYear		 ; 0 <= i; --i)
			{ 
				_Items.Add((1900 + i) + "年");
			}
			_DefaultIndex = m_BirthYearIndex;
		}
		else if (m_ProfileIndex == 2)
		{
			for (int i = 0; i < m_Prefectures.Length; ++i)
			{
				_Items.Add(m_Prefectures[i]);
			}
			_DefaultIndex = m_PrefectureIndex;
		}
		else if (m_ProfileIndex == 3)
		{
			for (int i = 0; i < m_Jobs.Length; ++i)
			{
				_Items.Add(m_Jobs[i]);
			}
			_DefaultIndex = m_JobIndex;
		}

		// カルーセルの削除
		if (m_ProfileCarouselTransform != null)
		{
			// Any previous carousel is destroyed before the new one is created and assigned to
			// m_ProfileCarouselTransform.
			Destroy(m_ProfileCarouselTransform.gameObject);
		}
        Transform _PageTransform = this.transform.FindChild("Mask").FindChild("ProfilePage");
		m_ProfileCarouselTransform = PrefabUtil.Create("prefab/Carousel", _PageTransform, false);
		
		// 各値セットアップ
		Carousel _Carousel = m_ProfileCarouselTransform.GetComponent<Carousel>();
		_Carousel.m_Mode		= Carousel.MODE.NOLOOP_BOTTOMSIDE;
		_Carousel.m_Indicator	= false;
		_Carousel.m_Fade		= true;
		_Carousel.m_DefaultIndex		= _DefaultIndex;
		_Carousel.m_Cursor				= true;
		// Text colour, row stride and size are fixed here; the layout below anchors the carousel
		// to the bottom centre of the page.
		_Carousel.LoadTexts(_Items, Color.black, m_Stride3, 60);

		RectTransform _Rect = m_ProfileCarouselTransform.GetComponent<RectTransform>();
		_Rect.anchorMax = new Vector2(0.5f, 0f);
		_Rect.anchorMin = new Vector2(0.5f, 0f);
		_Rect.pivot		= new Vector2(0.5f, 0f);
		Image _Image = m_ProfileCarouselTransform.GetComponent<Image>();
		_Image.color = new Color(1f, 1f, 1f, 1f);
		_Carousel.SetPosition(0f, 140f);
		_Carousel.SetSize(m_SettingSize.x, 660f);

		// スワイプエリア（カルーセル領域）
		_PageTransform.FindChild("TouchArea").gameObject.SetActive(true);

		// 「次へ」
		_PageTransform.FindChild("NextButton").gameObject.SetActive(true);
	}
	#endregion

	/// <summary>
	/// クリアプロフィール
	/// </summary>
    #region ClearProfile
	private void ClearProfile()
	{
		// 初期化
		m_ProfileIndex = 0;
		m_GenderIndex = 0;
		// Birth year starts at int.MaxValue rather than 0, unlike the other indexes; its real
		// value comes from ProfileDecide.
		m_BirthYearIndex = int.MaxValue;
		m_PrefectureIndex = 12;// 東京
		m_JobIndex = 0;

		// テキスト初期化
		string _Placeholder = "選択してください";
		// Placeholder colour is black at alpha 100/255; ProfileDecide switches a label to opaque
		// black once a value is chosen.
		Color _Color = new Color(0f, 0f, 0f, 100f / 255f);
		Transform _PageTransform = transform.FindChild("Mask").FindChild("ProfilePage");
		_PageTransform.FindChild("GenderButton").FindChild("Text").GetComponent<Text>().text = _Placeholder;	// 性別
		_PageTransform.FindChild("GenderButton").FindChild("Text").GetComponent<Text>().color = _Color;// 性別
		_PageTransform.FindChild("BornButton").FindChild("Text").GetComponent<Text>().text = _Placeholder;	// 生まれた年
		_PageTransform.FindChild("BornButton").FindChild("Text").GetComponent<Text>().color = _Color;	// 生まれた年		
		_PageTransform.FindChild("PrefectureButton").FindChild("Text").GetComponent<Text>().text = _Placeholder;	// 都道府県
		_PageTransform.FindChild("PrefectureButton").FindChild("Text").GetComponent<Text>().color = _Color;	// 都道府県
		_PageTransform.FindChild("JobButton").FindChild("Text").GetComponent<Text>().text = _Placeholder;	// ご職業
		_PageTransform.FindChild("JobButton").FindChild("Text").GetComponent<Text>().color = _Color;	// ご職業
		_PageTransform.FindChild("NicknameInputField").GetComponent<InputField>().text = string.Empty;	// ニックネーム
		_PageTransform.FindChild("NicknameInputField/Placeholder").GetComponent<Text>().color = _Color;	// ニックネーム
	}
	#endregion

	/// <summary>
	/// プッシュ通知設定オーバーレイ遷移
	/// </summary>
	#region PushNotificationPage
    private IEnumerator PushNotificationPage(bool _Reflesh = false)
	{
		// Without refresh, the overlay transition starts before the request, so the page is
		// visible while settings load; refresh calls only reload the toggles.
		if(!_Reflesh)
			Transition("TopPage", "PushNotificationPage", false);// overlay

		using (ApiConnectionBase api = new ApiConnectionBase("user/push_notification",ApiConnection.METHOD_GET, null,"PushNotificationPage",ApiConnection.RETRY_MODE.NO_RETRY_AND_GOTO_TOP))
		{
			yield return api;

			HideLoadingSign();
			if (api.IsError())
			{
				ClenaupOnError();
				yield break;
			}

			Transform _PageTransform = transform.FindChild("Mask").FindChild("PushNotificationPage");
			// Each toggle is on only when the server returns exactly 1 for its field.
			_PageTransform.FindChild("FromManegimentPanel").FindChild("Toggle").GetComponent<Toggle>().isOn = api.GetJsonData().GetInt("push_notification_notice") == 1;
			_PageTransform.FindChild("UpdateInformationPanel").FindChild("Toggle").GetComponent<Toggle>().isOn = api.GetJsonData().GetInt("push_notification_version") == 1;
		}

		LinkManager.instance.finishLink();
		InvalidCoroutine();
		yield break;
	}
	#endregion

	/// <summary>
	/// プッシュ通知オーバーレイから戻る
	/// </summary>
	#region PushNotificationBackToTop
	private IEnumerator PushNotificationBackToTop()
	{
        yield return ProcessCoroutine(TopPage(1));
        Transition("PushNotificationPage", "TopPage", true);// fadeOutOverlay
		InvalidCoroutine();
        yield break;
	}
	#endregion

	/// <summary>
	/// ToggleONOFFプッシュ通知
	/// </summary>
	#region  PushNotificationOnValueChangedFromManegement
    public void PushNotificationOnValueChangedFromManegement(bool _Flag)
	{
		Transform _PageTransform = transform.FindChild("Mask").FindChild("PushNotificationPage");
		// The incoming argument is overwritten with the toggle's current isOn, so the posted value
		// always comes from the UI state.
		_Flag = _PageTransform.FindChild("FromManegimentPanel").FindChild("Toggle").GetComponent<Toggle>().isOn;

		CALLEVEL.GAManager.instance.sendEvent("009_set_push_unei","switch",_Flag ? 1 : 0);
		// Posts to the notice endpoint; the version toggle below uses the same shared
		// PostPushNotification path.
		ProcessCoroutine(PostPushNotification("user/push_notification/notice", _Flag));
	}
	#endregion

	/// <summary>
	/// ToggleONOFFプッシュ通知
	/// </summary>
	#region  PushNotificationOnValueChangedUpdateInformation
	public void PushNotificationOnValueChangedUpdateInformation(bool _Flag)
	{
		Transform _PageTransform = transform.FindChild("Mask").FindChild("PushNotificationPage");
		_Flag = _PageTransform.FindChild("UpdateInformationPanel").FindChild("Toggle").GetComponent<Toggle>().isOn;

		CALLEVEL.GAManager.instance.sendEvent("009_set_update","switch",_Flag ? 1 : 0);	
		ProcessCoroutine(PostPushNotification("user/push_notification/version", _Flag));
	}
	#endregion

	
	/// <summary>
	/// ToggleONOFFプッシュ通知（共通処理）
	/// </summary>
	#region  PostPushNotification
    private IEnumerator PostPushNotification(string _Url,bool _Flag)
	{
		// The flag is sent as the string "1" or "0" under the key "status".
		string _Status = _Flag ? "1" : "0";
		using (ApiConnectionBase api = new ApiConnectionBase(_Url, ApiConnection.METHOD_POST, new Dictionary<string, string> {
			{ "status", _Status},
		},"PostPushNotification",ApiConnection.RETRY_MODE.NO_RETRY_AND_GOTO_TOP))
		{
			yield return api;

			HideLoadingSign();
			if (api.IsError())
			{
				ClenaupOnError();
				yield break;
			}
		}

		InvalidCoroutine();

		// After a successful post the page reloads with refresh=true, so the toggles show the
		// server's stored values and no transition is replayed.
		ProcessCoroutine(PushNotificationPage(true));
		yield break;
	}
	#endregion

	/// <summary>
	/// データクリアオーバーレイ遷移
	/// </summary>
	#region DataClearPage
    private IEnumerator DataClearPage(bool _Reflesh)
	{
		// Any running ThreadStorage is ended before a fresh one is created, so only one size
		// calculation is active for this page.
		if (threadStorage != null)
		{
			threadStorage.End();
			threadStorage = null;
		}
		threadStorage = new GaltaZa.ThreadStorage();

		// The entry list is rebuilt from scratch on each call; button ids and DataClearItem index
		// into this list.
		m_DataDescs.Clear();

		ModalLoadingSign.Show(false,100);
		ShowDialog("データ容量チェック中", "\n\n\n\n\n\n容量計算中\n ");

		using (ApiConnectionBase api = new ApiConnectionBase("magazine/list",ApiConnection.METHOD_GET, null,"DataClearPage",ApiConnection.RETRY_MODE.NO_RETRY_AND_GOTO_TOP))
		{
			yield return api;

			// On failure both the modal sign and the progress dialog are cleared before
			// ClenaupOnError, since both were shown above.
			if (api.IsError())
			{
				ModalLoadingSign.Hide(false);
				ShowDialog(string.Empty, string.Empty);
				ClenaupOnError();
				yield break;
			}
			JsonData _Magazines = api.GetJsonData()["magazines"];

			// 容量チェック
			float starttime = UnityEngine.Time.realtimeSinceStartup;
			threadStorage.StartCalc(_Magazines);
			// Polls once per frame; the progress text is the calculation progress scaled by
			// m_Stride3 and truncated to an int.
			while (!threadStorage.isEnd)
			{
				ShowDialog("データ容量チェック中", "\n\n\n\n\n\n容量計算中\n" + (int)(threadStorage.progress * m_Stride3) + "%");
				yield return null;
			}

			for (int i = 0; i < _Magazines.Count; i++)
			{			
				JsonData _Magazine = _Magazines[i];
				int _Id = _Magazine.GetInt("id");

				// long.MaxValue marks a magazine with no measured size; those magazines get no
				// row.
				long _Size = threadStorage.listSize.TryGetValueEx(_Id.ToString(),long.MaxValue);
				if (_Size != long.MaxValue)
				{
					int _Year = _Magazine.GetInt("year");
					string _Issue = _Magazine.GetString("issue");
					// Label is the Sbt.small prefix, then the year with "年 ", then the issue with
					// "号", for example prefix + year + "年 3号" for issue "3".
					string _Name = StringBufferTemporary.Sbt.small + _Year + "年 " + _Issue + "号";
					m_DataDescs.Add(new DataDesc(_Id, _Size, _Name));
				}
			}
		}

		// The "icon" size is added as a separate entry with Id 0 after the magazines.
		long _IconSize = threadStorage.listSize.TryGetValueEx("icon",long.MaxValue);
		if (_IconSize != long.MaxValue)
		{
			m_DataDescs.Add(new DataDesc(0, _IconSize, "アイコン"));
		}

		ShowDialog(string.Empty, string.Empty);

		HideLoadingSign();
		ModalLoadingSign.Hide(false);

		long _SumByteSize = 0;

		// 前のコンテンツを破棄
		Transform _PageTransform = transform.FindChild("Mask").FindChild("DataClearPage");
		GameObject _ScrollView = _PageTransform.FindChild("ScrollView").gameObject;
		GameObject _Content = _ScrollView.transform.FindChild("Content").gameObject;
        Vector2 _ScrollSize = _ScrollView.GetComponent<RectTransform>().sizeDelta;
        // The scroll view height is set to m_SettingSize.y plus its anchored y position.
        _ScrollView.GetComponent<RectTransform>().sizeDelta = new Vector2(_ScrollSize.x, m_SettingSize.y + _ScrollView.GetComponent<RectTransform>().anchoredPosition.y);
		// Rows from an earlier build are destroyed so that a refresh does not stack duplicate
		// buttons.
		foreach (Transform _Transform in _Content.transform)
		{
			Destroy(_Transform.gameObject);
		}

		float _x = 0f;
		float _y = 0f;
		for (int i = 0; i < m_DataDescs.Count; i++)
		{
			Transform _ButtonTransform = PrefabUtil.Create("prefab/SettingsPageButton", _Content.transform, false);
			_ButtonTransform.GetComponent<RectTransform>().anchoredPosition = new Vector2(_x, _y);
            _ButtonTransform.GetComponent<RectTransform>().sizeDelta = new Vector2(m_SettingSize.x + 10f, 142f);
            _ButtonTransform.name = "Button_" + i;

			_ButtonTransform.FindChild("Image").gameObject.SetActive(false);

			Transform _TextTransform = _ButtonTransform.FindChild("Text");
			_TextTransform.GetComponent<Text>().fontSize = m_ContentFontSize;
			// An entry with Id 1 is labelled "その他の話" instead of its built name.
			_TextTransform.GetComponent<Text>().text = m_DataDescs[i].Id == 1 ? "その他の話" : m_DataDescs[i].Name;
			_TextTransform.GetComponent<Text>().color = Color.gray;
            _TextTransform.GetComponent<RectTransform>().sizeDelta = new Vector2(500, m_Stride3);

			// Button id is DATA_CLEAR_START_INDEX plus the row index; DataClearItem subtracts the
			// same base to find the entry.
			AddButtonEvent(_ButtonTransform.GetComponent<Button>(), BUTTON.DATA_CLEAR_START_INDEX + i);

			GameObject _Object = new GameObject("Text_" + i);
			_Object.isStatic = true;
			_Object.transform.SetParent(_ButtonTransform, false);
			// Bytes are converted to megabytes by dividing by 1024 twice; 5,242,880 bytes shows as
			// "5.00MB".
			float _ByteSize = (m_DataDescs[i].SizeBytes / 1024f / 1024f);
			Text _Text = _Object.AddComponent<Text>();
			_Text.font = Resources.GetBuiltinResource(typeof(Font), "Arial.ttf") as Font;
			_Text.fontSize = m_ContentFontSize;
			_Text.text = _ByteSize.ToString("F2") + "MB";
			_Text.color = Color.gray;
			_Text.alignment = TextAnchor.MiddleRight;
			_Object.GetComponent<RectTransform>().anchoredPosition = new Vector2(-40f, 0f);

            _Object.GetComponent<RectTransform>().sizeDelta = new Vector2(500, m_Stride3);
			_Object.GetComponent<RectTransform>().anchorMax = new Vector2(1f, 0.5f);
			_Object.GetComponent<RectTransform>().anchorMin = new Vector2(1f, 0.5f);
			_Object.GetComponent<RectTransform>().pivot = new Vector2(1f, 0.5f);

			// Rows are stacked downward by m_Stride1, so after n rows _y is -n·m_Stride1 and the
			// content height below becomes n·m_Stride1.
			_y -= m_Stride1;
			_SumByteSize += m_DataDescs[i].SizeBytes;
		}
		_Content.GetComponent<RectTransform>().SetSizeDeltaY(-_y);

		GameObject _SizeText = _PageTransform.FindChild("SumButton").FindChild("SizeText").gameObject;
		float _MBytes = (_SumByteSize / 1024f / 1024f);

		_SizeText.GetComponent<Text>().text = _MBytes.ToString("F2") + "MB";
		
		// The storage popup flags are set only when the total reaches 1200 MB and is at least
		// UserManager.getCheckStrageSize(); otherwise the popup flag is cleared.
		if(_MBytes >= 1200f && UserManager.getCheckStrageSize() <= _MBytes)
		{
			MainActivity.m_ShowStrageCheckPopup = true;
			MainActivity.m_ShowStrageCheckMBytes = _MBytes;
		}
		else
		{
			MainActivity.m_ShowStrageCheckPopup = false;
		}
		// The transition comes last here, so a first visit shows the page only after the rows are
		// built.
		if(!_Reflesh)
			Transition("TopPage", "DataClearPage", false);// overlay
		LinkManager.instance.finishLink();
		InvalidCoroutine();
        yield break;
	}
    #endregion


	/// <summary>
	/// データクリアページから戻る
	/// </summary>
	#region DataClearBackToTop
    private IEnumerator DataClearBackToTop()
	{
		// The background storage worker is ended and released when leaving the page.
		if (threadStorage != null)
		{
			threadStorage.End();
			threadStorage = null;
		}
        Transition("DataClearPage", "TopPage",true);// fadeOutOverlay
		InvalidCoroutine();
        yield break;
	}
	#endregion


	/// <summary>
	/// すべてクリア
	/// </summary>
	#region DataClearSum
    private IEnumerator DataClearSum()
	{
		// With no measured entries nothing is confirmed or deleted.
		if (m_DataDescs.Count == 0)
		{
			InvalidCoroutine();
			yield break;
		}
		CALLEVEL.GAManager.instance.sendScreenView("009_set_data_kakunin");
        yield return ShowConfirmDialog("確認", "キャッシュデータを削除します。（購入した作品は再ダウンロード可能です）", "キャンセル", "OK");
		if (IsPushedCancel())
		{
			CALLEVEL.GAManager.instance.sendEvent("009_set_data_kakunin_cancel");
			InvalidCoroutine();
			yield break;
		}

		ModalLoadingSign.Show(false,100);

		float starttime = UnityEngine.Time.realtimeSinceStartup;
		// -1 is passed instead of an entry id, for the "clear all" action; the loop then shows
		// progress each frame until the worker finishes.
		threadStorage.StartDelete(-1);
		while (!threadStorage.isEnd)
		{
			ShowDialog("データ削除", "\n\n\n\n\n\n削除中\n" + (int)(threadStorage.progress * m_Stride3) + "%");
			yield return null;
		}
		ShowDialog(string.Empty, string.Empty);
		ModalLoadingSign.Hide(false);

		CALLEVEL.GAManager.instance.sendEvent("009_set_data_kakunin_yes");
		yield return ShowConfirmDialog("データ削除", "対象のデータを削除しました", "OK", string.Empty);

		// The page is rebuilt with refresh=true, so sizes are recalculated and the rows match the
		// remaining data.
		ProcessCoroutine(DataClearPage(true));
		InvalidCoroutine();
        yield break;
	}
	#endregion

	/// <summary>
	/// IDを指定してクリア
	/// </summary>
	#region DataClearItem
    private IEnumerator DataClearItem(int _Id)
	{
		CALLEVEL.GAManager.instance.sendScreenView("009_set_data_kakunin");
		yield return ShowConfirmDialog("確認", "キャッシュデータを削除します。（購入した作品は再ダウンロード可能です）", "キャンセル", "OK");
		if (IsPushedCancel())
		{
			CALLEVEL.GAManager.instance.sendEvent("009_set_data_kakunin_cancel");
			InvalidCoroutine();
			yield break;
		}

		// Converts the button id back to an index into m_DataDescs; button DATA_CLEAR_START_INDEX
		// + 2 becomes index 2.
		_Id -= (int)BUTTON.DATA_CLEAR_START_INDEX;
		ModalLoadingSign.Show(false,100);

		float starttime = UnityEngine.Time.realtimeSinceStartup;
		// The entry's own Id is passed, so the "icon" row deletes with Id 0.
		threadStorage.StartDelete(m_DataDescs[_Id].Id);
		while (!threadStorage.isEnd)
		{
			ShowDialog("データ削除", "\n\n\n\n\n\n削除中\n" + (int)(threadStorage.progress * m_Stride3) + "%");
			yield return null;
		}
		ShowDialog(string.Empty, string.Empty);
		ModalLoadingSign.Hide(false);

		CALLEVEL.GAManager.instance.sendEvent("009_set_data_kakunin_yes");
		yield return ShowConfirmDialog("データ削除", "対象のデータを削除しました", "OK", string.Empty);

		ProcessCoroutine(DataClearPage(true));
		InvalidCoroutine();
        yield break;
	}
	#endregion
}
