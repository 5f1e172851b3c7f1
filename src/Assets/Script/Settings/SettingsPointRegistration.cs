/*
 * Builds and tears down parts of the settings screen: the point tab of the payment page, the point
 * detail page, the account registration page, and the registration submit. Most coroutines follow
 * the same pattern. They show a loading sign, open an ApiConnectionBase request inside a using
 * block and yield until it finishes, then hide the sign. On an error they call ClenaupOnError and
 * stop; otherwise they fill UI objects found under Mask by path and finish with InvalidCoroutine.
 * The back-to-top coroutines wait for TopPage(1) through ProcessCoroutine before calling
 * Transition back. Layout relies on shared fields such as m_SettingSize, m_Stride1 to m_Stride3
 * and the font sizes, and the registration page keeps its device list in m_UserDescs.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using CALLEVEL;

public partial class Settings : MonoBehaviour {
  #region ポイント支払い
  /// <summary>
  /// Shows only the point scroll view of the payment page, fetches the point history and fills
  /// Content top-down: a balance panel at y 0, then one row per history entry, each m_Stride1
  /// lower. The NoTouch blocker stays on until the end of the method.
  /// </summary>
  private IEnumerator PaymentPoint()
  {
    GAManager.instance.sendScreenView("009_set_rireki_point");
    ShowLoadingSign(0.0f, 0.0f, m_PaymentLoadingSignPositionY, 0.0f, m_PaymentLoadingSignPositionY);
    // Blocks touches while the request and rebuild run; it is turned off near the end, but only on
    // the paths that reach the end.
    transform.FindChild("Mask/PaymentPage/NoTouch").gameObject.SetActive(true);
    transform.FindChild("Mask/PaymentPage/SubscriptionToggle/ScrollView").gameObject.SetActive(false);
    transform.FindChild("Mask/PaymentPage/BuyToggle/ScrollView").gameObject.SetActive(false);
    transform.FindChild("Mask/PaymentPage/PointToggle/ScrollView").gameObject.SetActive(true);
    // The selected tab's label is white and the other two are red.
    transform.FindChild("Mask/PaymentPage/SubscriptionToggle/Label").GetComponent<Text>().color = Color.red;
    transform.FindChild("Mask/PaymentPage/BuyToggle/Label").GetComponent<Text>().color = Color.red;
    transform.FindChild("Mask/PaymentPage/PointToggle/Label").GetComponent<Text>().color = Color.white;

    // ポイント取得
    using (ApiConnectionBase api = new ApiConnectionBase("account/payment/point", "GET", null, "PaymentPoint", ApiConnection.RETRY_MODE.NO_RETRY_AND_GOTO_TOP))
    {
      // Yielding the connection suspends the coroutine until the request finishes (the same object
      // exposes keepWaiting, which RegistrationPage polls).
      yield return api;
      HideLoadingSign();

      // エラー
      if (api.IsError())
      {
        // Returning here skips both the InvalidCoroutine call and the NoTouch reset at the end of
        // the method.
        ClenaupOnError();
        yield break;
      }

      // An empty "points" array takes the message branch, so no balance panel or rows are built.
      LitJson.JsonData _Points = api.GetJsonData()["points"];
      // もし1件も購入履歴がない場合
      if (_Points.Count == 0)
      {
        ShowMessageOnLoadingSign("保有ポイントはありません", "ポイントを購入するか、ポイントのもらえる話を読もう！");
      }
      else
      {
        HideLoadingSign();

        Transform _ToggleTransform  = transform.FindChild("Mask/PaymentPage/PointToggle");
        Transform _ScrollTransform  = _ToggleTransform.FindChild("ScrollView");
        Transform _ContentTransform = _ToggleTransform.FindChild("ScrollView/Content");

        // Clears rows from an earlier visit. Destroy takes effect at the end of the frame, so the
        // old children still exist while the new ones are added beside them.
        foreach (Transform _Transform in _ContentTransform)
        {
          Destroy(_Transform.gameObject);
        }

        // 余白を無視するのでSettingsPageと同一幅
        _ScrollTransform.GetComponent<RectTransform>().sizeDelta = new Vector2(_ScrollTransform.gameObject.GetComponent<RectTransform>().sizeDelta.x,
                                                                              m_SettingSize.y);

        // 保有ポイント
        Transform _InfoTransform = PrefabUtil.Create("prefab/PaymentPointInfoPanel", _ContentTransform, false);
        // 余白を無視するのでSettingsPageと同一幅
        _ScrollTransform.GetComponent<RectTransform>().sizeDelta = new Vector2(_ScrollTransform.gameObject.GetComponent<RectTransform>().sizeDelta.x,
                                                                               m_SettingSize.y );
        // _y is the layout cursor for Content. It starts at the top and drops by m_Stride1 after
        // each item.
        float   _x              = 0.0f;
        float   _y              = 0.0f;
        _InfoTransform.GetComponent<RectTransform>().anchoredPosition = new Vector2(_x, _y);
        _InfoTransform.name     = "Item_Point";
        // The first history row therefore sits at -m_Stride1.
        _y                     -= m_Stride1;

        GameObject _PointImage           = _InfoTransform.FindChild("PointImage").gameObject;
        GameObject _PostfixPointText     = _InfoTransform.FindChild("PostfixPointText").gameObject;
        GameObject _CountPointText       = _InfoTransform.FindChild("CountPointText").gameObject;
        Text       _Text0                = _CountPointText.GetComponent<Text>();
        // The balance comes from m_AccountPoint, not from this API response.
        _Text0.text = m_AccountPoint.ToString(); 
        float      _OffsetX              = _CountPointText.GetComponent<RectTransform>().anchoredPosition.x;
        // Puts the icon left of the centred count text: the text x, minus half the page width,
        // minus half the text's preferred width, minus a 20 gap. Example: x 540, width 1080, text
        // width 100 gives 540 - 540 - 50 - 20 = -70.
        _PointImage.GetComponent<RectTransform>().anchoredPosition           = new Vector2(_OffsetX - m_SettingSize.x * 0.5f - _Text0.preferredWidth * 0.5f - 20.0f,
                                                                                           _PointImage.GetComponent<RectTransform>().anchoredPosition.y);
        // Mirrors the icon on the right side. With the same numbers, 540 + 540 + 50 + 20 = 1150.
        _PostfixPointText.GetComponent<RectTransform>().anchoredPosition     = new Vector2(_OffsetX + m_SettingSize.x * 0.5f + _Text0.preferredWidth * 0.5f + 20.0f,
                                                                                           _PostfixPointText.GetComponent<RectTransform>().anchoredPosition.y);

        // ポイント履歴
        for (int i = 0; i < _Points.Count; i++)
        {
          // Missing keys fall back to an empty string or 0, so a malformed entry still produces a
          // row.
          string _Date      = _Points[i].GetString("date", string.Empty);
          string _Name      = _Points[i].GetString("name", string.Empty);
          int    _Point     = _Points[i].GetInt("point", 0);
          int    _Operation = _Points[i].GetInt("operation", 0);
          // Keeps everything before the first space; for "A B" the result is "A". A value without
          // a space is kept whole.
          _Date             = _Date.Split(' ')[0];                                        // 時刻を切り落とす
          // Each history row reuses the settings button prefab as a fixed 142-high display row, 10
          // wider than the page.
          Transform _ButtonTransform = PrefabUtil.Create("prefab/SettingsPageButton", _ContentTransform, false);
          _ButtonTransform.GetComponent<RectTransform>().anchoredPosition      = new Vector2(0.0f, _y);
          _ButtonTransform.GetComponent<RectTransform>().sizeDelta             = new Vector2(m_SettingSize.x + 10.0f, 142.0f);
                                                                                            // 余白を無視するのでSettingsPageと同一幅
          _ButtonTransform.name     = "Item_" + i;
          // The amount label is created at run time with the built-in Arial font rather than
          // coming from the prefab.
          GameObject _PointTextObject = new GameObject("PointText_" + i);
          _PointTextObject.isStatic   = true;
          _PointTextObject.transform.SetParent(_ButtonTransform, false);
          Text       _PointText       = _PointTextObject.AddComponent<Text>(); 
          _PointText.font             = Resources.GetBuiltinResource(typeof(Font), "Arial.ttf") as Font;
          _PointText.fontSize         = m_BaseFontSize;
          // Only operation 2 is shown as a deduction, in green with a minus sign. Every other
          // value, including a missing one (0), shows a plus sign in red. Example: operation 2 and
          // point 50 give "-50".
          _PointText.text             = _Operation == 2 ? "-" : "+";
          _PointText.text            += _Point.ToString();   
          _PointText.color            = _Operation == 2 ? Color.green : Color.red; 
          _PointText.alignment        = TextAnchor.MiddleRight; 
          RectTransform _RectTransform = _PointTextObject.GetComponent<RectTransform>();
          // Anchor, pivot and alignment are all at the right middle, so amounts of any width line
          // up 20 in from the row's right edge.
          _RectTransform.anchoredPosition = new Vector2(-20.0f, 0.0f);
          _RectTransform.sizeDelta        = new Vector2(300.0f, m_Stride3);
          _RectTransform.anchorMax        = new Vector2(1.0f, 0.5f);
          _RectTransform.anchorMin        = new Vector2(1.0f, 0.5f);
          _RectTransform.pivot            = new Vector2(1.0f, 0.5f);
          // The prefab's Image child is hidden because history rows are not navigable buttons.
          _ButtonTransform.FindChild("Image").gameObject.SetActive(false);
          Transform _TextTransform = _ButtonTransform.FindChild("Text");
          _TextTransform.GetComponent<Text>().fontSize                         = m_ContentFontSize;   // 固定値
          _TextTransform.GetComponent<Text>().text                             = _Name;
          // The name sits at y 25 and the date is placed at y -40, so the date reads as a grey
          // second line under the name.
          _TextTransform.GetComponent<RectTransform>().anchoredPosition        = new Vector2(25.0f, 25.0f);
          _TextTransform.GetComponent<RectTransform>().sizeDelta               = new Vector2(860.0f, m_Stride2);
                                                                                            // 余白を無視するのでSettingsPageから10引く

          GameObject  _Object = new GameObject("Text_" + i);
          _Object.isStatic    = true;
          _Object.transform.SetParent(_ButtonTransform, false);
          Text _Text          = _Object.AddComponent<Text>(); 
          _Text.font          = Resources.GetBuiltinResource(typeof(Font), "Arial.ttf") as Font;
          _Text.fontSize      = m_ContentFontSize;                                      // 固定値
          _Text.text          = _Date;
          _Text.color         = Color.gray; 
          _Text.alignment     = TextAnchor.UpperLeft; 

          _Object.GetComponent<RectTransform>().anchoredPosition = new Vector2(25.0f, -40.0f);
          _Object.GetComponent<RectTransform>().sizeDelta        = new Vector2(m_SettingSize.x - 20.0f, m_Stride2);
          // Advances the cursor after each row, so after n entries _y equals -(n + 1) * m_Stride1.
          _y -= m_Stride1;
        }

        // サイズ
        Vector2   _ContentSize     = _ContentTransform.GetComponent<RectTransform>().sizeDelta;
        RectTransform _ToggleRect  = _ToggleTransform.GetComponent<RectTransform>();
        // Content height is the toggle's top offset plus its height plus the rows' extent (-_y).
        // Example: toggle y -100, height 80, and two entries with m_Stride1 150 (so _y is -450)
        // give 100 + 80 + 450 = 630.
        _ContentTransform.GetComponent<RectTransform>().sizeDelta = new Vector2(_ContentSize.x, -_ToggleRect.anchoredPosition.y + _ToggleRect.sizeDelta.y - _y);
      }
    }

    InvalidCoroutine();
    transform.FindChild("Mask/PaymentPage/NoTouch").gameObject.SetActive(false);
    yield break;
  }

  /// <summary>
  /// Waits for TopPage(1) to finish rebuilding the top page before sliding back, and hides the
  /// message the empty-history branch may have shown.
  /// </summary>
  private IEnumerator PaymentBackToTop()
  {
    yield return ProcessCoroutine(TopPage(1));
    HideMessageOnLoadingSign();
    Transition("PaymentPage", "TopPage", true);
    InvalidCoroutine();
  }
  #endregion

  #region 画面生成を行う際には最初に全オブジェクト削除を行う
  /// <summary>
  /// Removes every generated child under the Content objects of the notify, payment (all three
  /// tabs), data clear and help pages, so the next build starts empty. Every path must exist,
  /// because Find returns null for a missing one and the foreach on it would throw. Destruction is
  /// deferred to the end of the frame.
  /// </summary>
  private void DestroyObjects()
  {
    Transform _MaskTransform;
    Transform _ContentTransform;
    _MaskTransform    = transform.Find("Mask");

    // 通知設定
    _ContentTransform = _MaskTransform.Find("NotifyPage/ScrollView/Content");
    foreach (Transform _Transform in _ContentTransform)
    {
      Destroy(_Transform.gameObject);
    }

    _ContentTransform = _MaskTransform.Find("PaymentPage/SubscriptionToggle/ScrollView/Content");
    foreach (Transform _Transform in _ContentTransform)
    {
      Destroy(_Transform.gameObject);
    }

    _ContentTransform = _MaskTransform.Find("PaymentPage/BuyToggle/ScrollView/Content");
    foreach (Transform _Transform in _ContentTransform)
    {
      Destroy(_Transform.gameObject);
    }

    _ContentTransform = _MaskTransform.Find("PaymentPage/PointToggle/ScrollView/Content");
    foreach (Transform _Transform in _ContentTransform)
    {
      Destroy(_Transform.gameObject);
    }

    // データクリア
    _ContentTransform = _MaskTransform.Find("DataClearPage/ScrollView/Content");
    foreach (Transform _Transform in _ContentTransform)
    {
      Destroy(_Transform.gameObject);
    }

    // ヘルプ
    _ContentTransform = _MaskTransform.Find("HelpPage/ScrollView/Content");
    foreach (Transform _Transform in _ContentTransform)
    {
      Destroy(_Transform.gameObject);
    }
  }
  #endregion

  #region ポイント詳細
  /// <summary>
  /// Starts the slide to the point page together with the loading sign so the animation runs while
  /// account/point is fetched. It then fills the total, paid and free counts and aligns their icons
  /// to the text widths.
  /// </summary>
  private IEnumerator PointInfoPage()
  {
    // 残りポイント
    ShowLoadingSign(m_PageMoveDuration, m_SettingSize.x, 0.0f, 0.0f, 0.0f);
    Transition("TopPage", "PointInfoPage");

    // API取得
    using (ApiConnectionBase api = new ApiConnectionBase("account/point", "GET", null, "PointInfoPage", ApiConnection.RETRY_MODE.NO_RETRY_AND_GOTO_TOP))
    {
      // The loading sign is hidden as soon as the request finishes, before the error check.
      yield return api;
      HideLoadingSign();

      // エラー
      if (api.IsError())
      {
        // The error path returns before LinkManager.finishLink, so that call only happens after a
        // successful load.
        ClenaupOnError();
        yield break;
      }

      //Panel
      Transform  _PageTransform                = transform.FindChild("Mask").FindChild("PointInfoPage");
      GameObject _UpperPanel                   = _PageTransform.FindChild("UpperPanel").gameObject;
      GameObject _BottomPanel                  = _PageTransform.FindChild("BottomPanel").gameObject;
      GameObject _PointImage                   = _UpperPanel.transform.FindChild("PointImage").gameObject;
      GameObject _CountPointText               = _UpperPanel.transform.FindChild("CountPointText").gameObject;
      GameObject _PostfixPointText             = _UpperPanel.transform.FindChild("PostfixPointText").gameObject;
      GameObject _DelimiterLine0               = _BottomPanel.transform.FindChild("DelimiterLine0").gameObject;
      GameObject _DelimiterLine1               = _BottomPanel.transform.FindChild("DelimiterLine1").gameObject;
      GameObject _DelimiterLine2               = _BottomPanel.transform.FindChild("DelimiterLine2").gameObject;
      GameObject _PaidPointImage               = _DelimiterLine1.transform.FindChild("PaidPointImage").gameObject;
      GameObject _CountPaidPointText           = _DelimiterLine1.transform.FindChild("CountPaidPointText").gameObject;
      GameObject _FreePointImage               = _DelimiterLine1.transform.FindChild("FreePointImage").gameObject;
      GameObject _CountFreePointText           = _DelimiterLine1.transform.FindChild("CountFreePointText").gameObject;
   
      // Panels and delimiter lines are widened to the page width plus 10; the lines are 2 high.
      _UpperPanel.GetComponent<RectTransform>().sizeDelta      = new Vector2(m_SettingSize.x + 10.0f, _UpperPanel.GetComponent<RectTransform>().sizeDelta.y);
      _BottomPanel.GetComponent<RectTransform>().sizeDelta     = new Vector2(m_SettingSize.x + 10.0f, _BottomPanel.GetComponent<RectTransform>().sizeDelta.y);
      _DelimiterLine0.GetComponent<RectTransform>().sizeDelta  = new Vector2(m_SettingSize.x + 10.0f, 2.0f);
      _DelimiterLine1.GetComponent<RectTransform>().sizeDelta  = new Vector2(m_SettingSize.x + 10.0f, 2.0f);
      _DelimiterLine2.GetComponent<RectTransform>().sizeDelta  = new Vector2(m_SettingSize.x + 10.0f, 2.0f);

      Text       _Text0                                        = _CountPointText.GetComponent<Text>();
      // The JsonData value is rendered with ToString before its preferred width is measured, so
      // the icon offset below depends on the text actually shown.
      _Text0.text = api.GetJsonData()["point"].ToString(); 
      float      _OffsetX                                      = _CountPointText.GetComponent<RectTransform>().anchoredPosition.x;
      // Uses the same centring formula as the balance panel on the payment page.
      _PointImage.GetComponent<RectTransform>().anchoredPosition       = new Vector2(_OffsetX - m_SettingSize.x * 0.5f - _Text0.preferredWidth * 0.5f - 20.0f, 
                                                                                    _PointImage.GetComponent<RectTransform>().anchoredPosition.y);
      _PostfixPointText.GetComponent<RectTransform>().anchoredPosition = new Vector2(_OffsetX + m_SettingSize.x * 0.5f + _Text0.preferredWidth * 0.5f + 20.0f, 
                                                                                    _PostfixPointText.GetComponent<RectTransform>().anchoredPosition.y);

      Text       _Text1                                        = _CountPaidPointText.GetComponent<Text>();
      _Text1.text = api.GetJsonData()["paid_point"].ToString();
      _OffsetX                                                 = _CountPaidPointText.GetComponent<RectTransform>().anchoredPosition.x;
      // Unlike the total, the paid and free icons move left by the full preferred width plus 20.
      // Example: text x -30 and width 60 give -110.
      _PaidPointImage.GetComponent<RectTransform>().anchoredPosition   = new Vector2(_OffsetX - _Text1.preferredWidth - 20.0f,
                                                                                    _PaidPointImage.GetComponent<RectTransform>().anchoredPosition.y);
      Text       _Text2                                        = _CountFreePointText.GetComponent<Text>();
      _Text2.text = api.GetJsonData()["free_point"].ToString();
      _OffsetX                                                 = _CountFreePointText.GetComponent<RectTransform>().anchoredPosition.x;
      _FreePointImage.GetComponent<RectTransform>().anchoredPosition  = new Vector2(_OffsetX - _Text2.preferredWidth - 20.0f,
                                                                                    _FreePointImage.GetComponent<RectTransform>().anchoredPosition.y);
    }

    LinkManager.instance.finishLink();
    InvalidCoroutine();
    yield break;
  }

  /// <summary>
  /// Rebuilds the top page first, then slides back; the ordering matches PaymentBackToTop.
  /// </summary>
  private IEnumerator PointInfoBackToTop()
  {
    yield return ProcessCoroutine(TopPage(1));
    Transition("PointInfoPage", "TopPage", true);
    InvalidCoroutine();
  }
  #endregion

  #region 登録
  /// <summary>
  /// Opens or refreshes the registration page. When _Reflesh is true, the slide from TopPage is
  /// skipped and the page is rebuilt in place. All controls are hidden until both user requests
  /// succeed, and then either the logged-in set (email shown read-only, device list, logout and
  /// resign) or the logged-out set (empty fields, register, login) is shown.
  /// </summary>
  private IEnumerator RegistrationPage(bool _Reflesh)
  {
    if (!_Reflesh)
    {
      Transition("TopPage", "RegistrationPage");
    }

    Transform _PageTransform = transform.FindChild("Mask").FindChild("RegistrationPage");
    // Hiding everything first prevents a mix of both modes from showing while the requests are
    // pending or after an error.
    _PageTransform.FindChild("InfoText").gameObject.SetActive(false);
    _PageTransform.FindChild("MailAddressText").gameObject.SetActive(false);
    _PageTransform.FindChild("MailAddressInputField").gameObject.SetActive(false);
    _PageTransform.FindChild("PasswordText").gameObject.SetActive(false);
    _PageTransform.FindChild("Password1InputField").gameObject.SetActive(false);
    _PageTransform.FindChild("Password2InputField").gameObject.SetActive(false);
    _PageTransform.FindChild("RegistButton").gameObject.SetActive(false);
    _PageTransform.FindChild("PrivacyPolicyButton").gameObject.SetActive(false);
    _PageTransform.FindChild("LoginButton").gameObject.SetActive(false);
    _PageTransform.FindChild("DevicesText").gameObject.SetActive(false);
    _PageTransform.FindChild("Device1Button").gameObject.SetActive(false);
    _PageTransform.FindChild("Device2Button").gameObject.SetActive(false);
    _PageTransform.FindChild("Device3Button").gameObject.SetActive(false);
    _PageTransform.FindChild("LogoutButton").gameObject.SetActive(false);
    _PageTransform.FindChild("ResignButton").gameObject.SetActive(false);

    // InputField入力時のチェックのオプションを設定
    StringUtil.isRunningTextCalueChanged       = false;
    InputField input1                          = _PageTransform.Find<InputField>("MailAddressInputField");
    InputField input2                          = _PageTransform.Find<InputField>("Password1InputField");
    InputField input3                          = _PageTransform.Find<InputField>("Password2InputField");
    // This method runs on every visit and refresh. Clearing the run-time listeners first keeps
    // them from piling up, which would otherwise call the check once more per keystroke each time.
    // Listeners set in the Inspector are not removed by RemoveAllListeners.
    input1.onValueChanged.RemoveAllListeners();
    input2.onValueChanged.RemoveAllListeners();
    input3.onValueChanged.RemoveAllListeners();
    // Each listener passes its field's current text and the field itself to the shared StringUtil
    // check.
    input1.onValueChanged.AddListener(delegate
	{
      StringUtil.OnInputFieldValueChanged(input1.text, input1);
    });
    input2.onValueChanged.AddListener(delegate 
	{
      StringUtil.OnInputFieldValueChanged(input2.text, input2);
    });
    input3.onValueChanged.AddListener(delegate 
	{
      StringUtil.OnInputFieldValueChanged(input3.text, input3);
    });

    // 登録済みユーザー数取得
    m_UserDescs.Clear();
    // Both requests are created together so they run at the same time.
    using (ApiConnectionBase api = new ApiConnectionBase("user", "GET", null, "RegistrationPage", ApiConnection.RETRY_MODE.NO_RETRY_AND_GOTO_TOP))
    using (ApiConnectionBase api2 = new ApiConnectionBase("account/users", "GET", null, "RegistrationPage", ApiConnection.RETRY_MODE.NO_RETRY_AND_GOTO_TOP))
    {
      // Polls keepWaiting each frame until both requests are done, instead of waiting for them one
      // after the other.
      while (api.keepWaiting || api2.keepWaiting )
      {
        yield return null;
      }
      HideLoadingSign();

      // エラー
      if (api.IsError() || api2.IsError())
      {
        // Either failure aborts the method, which leaves every control hidden and skips
        // InvalidCoroutine and finishLink.
        ClenaupOnError();
        yield break;
      }

      // 更新
      UserManager.setIsSubscriber((int) api.GetJsonData()["is_subscriber"] == 1);
      UserManager.setLoggedIn((int) api.GetJsonData()["is_logged_in"] == 1);
      UserManager.setEmailAddress((string) api.GetJsonData()["email"]);

      // 端末名リストArray
      LitJson.JsonData _Users = api2.GetJsonData()["users"];
      // Slot 0 is reserved for this device with an empty name and platform -1, and it is
      // overwritten when the list contains the current user ID. Example: current ID 10 and users
      // [5, 10, 7] give [10 with the current-device label, 5, 7].
      m_UserDescs.Add(new UserDesc(UserManager.getUserID(), string.Empty, -1));
      for (int i = 0; i < _Users.Count; i++)
      {
        int    _Id       = _Users[i].GetInt("id", 0);
        string _Device   = _Users[i].GetString("device", string.Empty);
        int    _Platform = _Users[i].GetInt("platform", 0);
        // 現在の端末
        if (_Id == UserManager.getUserID())
        {
          m_UserDescs[0] = new UserDesc(UserManager.getUserID(), "現在の端末", _Platform);
        }
        // 他の端末
        else
        {
          m_UserDescs.Add(new UserDesc(_Id, _Device, _Platform));
        }
      }
    }
    // Both groups are switched together by bVisible below: the first group is shown when logged
    // out and the second when logged in.
    GameObject[] _LogoutVisibles = new GameObject[]{_PageTransform.FindChild("Password2InputField").gameObject,
                                                    _PageTransform.FindChild("RegistButton").gameObject,
                                                    _PageTransform.FindChild("PrivacyPolicyButton").gameObject,
                                                    _PageTransform.FindChild("LoginButton").gameObject};
    GameObject[] _LoginVisibles  = new GameObject[]{_PageTransform.FindChild("MailAddressInputField").FindChild("IconImage").gameObject,
                                                    _PageTransform.FindChild("Password1InputField").FindChild("IconImage").gameObject,
                                                    _PageTransform.FindChild("LogoutButton").gameObject,
                                                    _PageTransform.FindChild("ResignButton").gameObject,
                                                    _PageTransform.FindChild("DevicesText").gameObject};
    // もしログインしているなら機器名を表示
    for (int i = 0; i < 3; i++)
    {
      // All three device buttons are hidden first, so buttons left over from an earlier visit do
      // not stay visible.
      _PageTransform.FindChild("Device" + (i + 1) + "Button").gameObject.SetActive(false);
    }
    bool  bVisible = true;
    // bVisible false means logged in, so the logged-out group is hidden and the logged-in group is
    // shown.
    if (UserManager.isLoggedIn())
    {
      bVisible  = false;
      _PageTransform.FindChild("MailAddressInputField").GetComponent<InputField>().text = UserManager.getEmailAddress();
      _PageTransform.FindChild("MailAddressInputField").GetComponent<InputField>().enabled = false;
      _PageTransform.FindChild("Password1InputField").GetComponent<InputField>().enabled = false;
      // Relies on m_UserDescs holding at most three entries, since only Device1Button to
      // Device3Button are looked up above.
      for (int i = 0; i < m_UserDescs.Count; i++)
      {
        _PageTransform.FindChild("Device" + (i + 1) + "Button").gameObject.SetActive(true);
        _PageTransform.FindChild("Device" + (i + 1) + "Button").FindChild("Text").gameObject.GetComponent<Text>().text = m_UserDescs[i].Device;
      }
      // Places the logout button below the device list and the resign button 190 lower. Example:
      // two devices with m_Stride3 100 give -750 - 200 - 10 = -960 and -1150.
      float   _OffsetY = -750.0f;
      Vector2 _Position1                                                      = new Vector2(0.0f, _OffsetY - m_UserDescs.Count * m_Stride3 - 10.0f);
      Vector2 _Position2                                                      = new Vector2(0.0f, _Position1.y - 50.0f - 140.0f);
      _PageTransform.FindChild("LogoutButton").GetComponent<RectTransform>().anchoredPosition = _Position1; 
      _PageTransform.FindChild("ResignButton").GetComponent<RectTransform>().anchoredPosition = _Position2; 
      _PageTransform.FindChild("CaptionText").GetComponent<Text>().text       = "ユーザー情報";
    }
    // ログインしていないならフィールドを入力可能とする
    else
    {
      _PageTransform.FindChild("MailAddressInputField").GetComponent<InputField>().enabled    = true;
      _PageTransform.FindChild("Password1InputField").GetComponent<InputField>().enabled      = true;
      _PageTransform.FindChild("CaptionText").GetComponent<Text>().text                       = "ユーザー登録";
      // When logged out, all three fields are cleared so a previous input is not carried over.
      _PageTransform.FindChild("MailAddressInputField").GetComponent<InputField>().text       = string.Empty;
      _PageTransform.FindChild("Password1InputField").GetComponent<InputField>().text         = string.Empty;
      _PageTransform.FindChild("Password2InputField").GetComponent<InputField>().text         = string.Empty;
    }
    for (int i = 0; i < _LogoutVisibles.Length; i++)
    {
      _LogoutVisibles[i].SetActive(bVisible);
    }
    for (int i = 0; i < _LoginVisibles.Length; i++)
    {
      _LoginVisibles[i].SetActive(!bVisible);
    }

    // Re-shows the controls common to both modes. Password2InputField is not here because it
    // belongs to the logged-out group.
    _PageTransform.FindChild("InfoText").gameObject.SetActive(true);
    _PageTransform.FindChild("MailAddressText").gameObject.SetActive(true);
    _PageTransform.FindChild("MailAddressInputField").gameObject.SetActive(true);
    _PageTransform.FindChild("PasswordText").gameObject.SetActive(true);
    _PageTransform.FindChild("Password1InputField").gameObject.SetActive(true);
    InvalidCoroutine();

    // 署名付きリンクによってユーザー登録画面へ遷移
    if (LinkManager.instance.getScene() == LinkManager.Scene.SETTING_LOGIN)
    {
      // When the current link targets SETTING_LOGIN, waits each frame until IsDoubleClickCheck is
      // false. It then clears m_Transition and triggers PushButton(803) from code, as if that
      // button had been pressed.
      while (LinkManager.IsDoubleClickCheck()) { yield return null; }
      m_Transition = false;
      PushButton(803);
    }

    // Reached on every non-error path, whether or not a link was pending.
    LinkManager.instance.finishLink();
  }

  /// <summary>
  /// Validates the form in order (email, password, confirmation, match). The first failure shows a
  /// dialog, calls InvalidCoroutine and stops. Otherwise it posts account/register, shows the
  /// confirmation dialog and returns to the top page.
  /// </summary>
  private IEnumerator RegistrationRegist()
  {
    Transform  _PageTransform = transform.FindChild("Mask/RegistrationPage");
    string     _EmailAddress  = _PageTransform.FindChild("MailAddressInputField").GetComponent<InputField>().text;
    string     _Password1     = _PageTransform.FindChild("Password1InputField").GetComponent<InputField>().text;
    string     _Password2     = _PageTransform.FindChild("Password2InputField").GetComponent<InputField>().text;
    // An empty field and one rejected by StringUtil.IsMailAddress get the same message.
    if (_EmailAddress == string.Empty || !StringUtil.IsMailAddress(_EmailAddress))
    {
      yield return ShowConfirmDialog("アドレスが不正です", "メールアドレスが正しく入力されていません", "OK");
      InvalidCoroutine();
      yield break;
    }
    // Only the minimum of 8 characters is checked here: "abcdefg" fails and "abcdefgh" passes.
    if (_Password1 == string.Empty || _Password1.Length < 8)
    {
      yield return ShowConfirmDialog( string.Empty, "パスワードに8〜32文字の値を入力してください", "OK");
      InvalidCoroutine();
      yield break;
    }
    if (_Password2 == string.Empty || _Password2.Length < 8)
    {
      yield return ShowConfirmDialog( string.Empty, "確認のためもう一度パスワードを入力してください", "OK");
      InvalidCoroutine();
      yield break;
    }
    // Equality is checked only after both passwords have passed the length check, so a short
    // confirmation gets the re-enter message instead of the mismatch message.
    if (_Password1 != _Password2)
    {
      yield return ShowConfirmDialog( string.Empty, "パスワードが一致しませんでした。もう一度パスワードを入力してください", "OK");
      InvalidCoroutine();
      yield break;
    }

    // 登録
    ShowLoadingSign(0.0f, 0.0f, 0.0f, 0.0f, 0.0f);
    string _Url = "account/register";
    string _Method = "POST";
    Dictionary<string, string>    _Params = new Dictionary<string, string>();
    _Params.Add("email", _EmailAddress);
    _Params.Add("password", _Password1);
    using (ApiConnectionBase api = new ApiConnectionBase(_Url, _Method, _Params, "RegistrationRegist", ApiConnection.RETRY_MODE.NO_RETRY_AND_GOTO_TOP))
    {
      yield return api;
      HideLoadingSign();

      // エラー
      if (api.IsError())
      {
        // Skips the success dialog and the return to the top page.
        ClenaupOnError();
        yield break;
      }
    }

    // 確認メール送信しました
    yield return ShowConfirmDialog("確認", "確認メールを送信しました。メールを開いて表示されたURLをクリックしてください", "OK");
    InvalidCoroutine();
    // RegistrationBackToTop is started but not yielded, so this coroutine ends while the page
    // change runs on its own.
    ProcessCoroutine(RegistrationBackToTop());
  }

  #endregion
}
