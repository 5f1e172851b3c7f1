/*
 * Builds and refreshes the settings screen's pages: the top menu, the notice list, a single notice
 * with an optional point reward, and the inquiry actions. Each page coroutine shows the loading
 * sign, waits on one or more ApiConnectionBase requests, and on any error calls ClenaupOnError and
 * stops. Otherwise it builds rows under the page's "Mask/<Page>/ScrollView/Content" from prefabs
 * and code-made Text objects. Rows are named "Button_<index>", and later steps find them by that
 * name. Fields written here carry state between coroutines: the notice badge objects,
 * m_NotifyDescs, the pending reward's id and points, and m_SetupedTop. Most paths end with
 * InvalidCoroutine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using DG.Tweening;
using LitJson;

public partial class Settings : MonoBehaviour {

    /// <summary>
    /// _RefleshMode 0 or 2 builds the whole top page. 1 only refreshes the notice badge made by an
    /// earlier full build, and stops there. After a full build, mode 0 hides the settings object
    /// unless the current scene is in the SETTING group.
    /// </summary>
    private IEnumerator TopPage(int _RefleshMode)
    {
        // Mode 1 shows no loading sign; that refresh runs in the background of a page that is
        // already built.
        if( _RefleshMode == 0 || _RefleshMode == 2 ) {
            ShowLoadingSign(m_SettingsMoveDuration, 0f, 0f, 0f, 0f);
        }

        // Both requests are created before any waiting, so they are in flight together, and both
        // are disposed when the using blocks end.
        using( var api = new ApiConnectionBase("user","GET",null,"TopPage",ApiConnection.RETRY_MODE.NO_RETRY_AND_GOTO_TOP ) ) {
            using( var api2 = new ApiConnectionBase("magazine/notice","GET",null,"TopPage",ApiConnection.RETRY_MODE.NO_RETRY_AND_GOTO_TOP ) ) {
                // Polls keepWaiting on each request instead of yielding one of them, so the
                // coroutine resumes only when neither is still pending.
                while( api.keepWaiting || api2.keepWaiting ) {
                    yield return null;
                }

                HideLoadingSign();

                // A failure of either request counts as a failure of the whole page.
                if( api.IsError() || api2.IsError() ) {
                    // エラー表示
                    ClenaupOnError();
                    // The settings object itself is removed on error, not just this page.
                    GameObject.DestroyImmediate(gameObject);
                    yield break;
                }

                // API-User 処理
                UserManager.setIsSubscriber     ( ((int)api.GetJsonData()["is_subscriber"])==1);
                // The numeric flags count as true only when exactly 1.
                UserManager.setLoggedIn         ( ((int)api.GetJsonData()["is_logged_in"])==1);
                UserManager.setEmailAddress     ( (string)api.GetJsonData()["email"]);
                // AddTopPageItems is called for subscribers before the loop below reads
                // m_ButtonDescs to build the rows.
                if( ((int)api.GetJsonData()["is_subscriber"])==1 ) {
                    AddTopPageItems();
                }

                // API-Notice
                if( _RefleshMode == 1 ) {
                    // Reuses m_NotifyCountText and m_NotifyCountCircle, which the NOTIFY branch of
                    // a full build assigned. Both are shown only when the "number" field read
                    // through GetInt is above 0.
                    JsonData _Notice = api2.GetJsonData()["notice"];
                    if( _Notice != null ) {
                        m_NotifyCountText.GetComponent<Text>().text = _Notice.GetInt("number", 0, int.MaxValue).ToString();
                        m_NotifyCountText  .SetActive(0<_Notice.GetInt("number", 0, int.MaxValue));
                        m_NotifyCountCircle.SetActive(0<_Notice.GetInt("number", 0, int.MaxValue));
                    }else{
                        m_NotifyCountText  .SetActive(false);
                        m_NotifyCountCircle.SetActive(false);
                    }

                    // Mode 1 ends here; the rows, layout and m_SetupedTop are left untouched.
                    InvalidCoroutine();
                    UpdateUserRegistrationButton();
                    yield break;
                }

                // Each FindChild path has to match the settings prefab's hierarchy.
                GameObject _TopPage     = transform.FindChild("Mask").FindChild("TopPage").gameObject;
                GameObject _ScrollView  = _TopPage.transform.FindChild("ScrollView").gameObject;
                GameObject _Content     = _ScrollView.transform.FindChild("Content").gameObject;

                // 設定画面の表示
                _TopPage.SetActive(true);

                // ScrollViewのサイズを決める
                float    _ScrollViewHeight = m_SettingSize.y - m_HeaderHeight;
                // The scroll view fills the settings area below the header, so its height is
                // m_SettingSize.y minus m_HeaderHeight.
                _ScrollView.GetComponent<RectTransform>().sizeDelta = new Vector2(m_SettingSize.x, _ScrollViewHeight);

                // Contentの子を削除
                float    _x = 0f;
                // _y is the top of the next row. It starts at 0 and moves down by each row's
                // Stride, so it is zero or negative.
                float    _y = 0f;
                // Clears rows left by an earlier build before new ones are added.
                foreach( Transform _Transform in _Content.transform ) {
                    Destroy(_Transform.gameObject);
                }

                // Rows are laid out in m_ButtonDescs order, and the index _i becomes part of each
                // row's name.
                for( int _i=0 ; _i<m_ButtonDescs.Count ; _i++ ){

                    // 個別ボタン取得、生成
                    Transform   _ButtonTransform = null;
                    // The six listed types get a standard button row. TEXT and DISPTEXT rows get
                    // none, so _ButtonTransform stays null for them.
                    if( m_ButtonDescs[_i].Type == ButtonDesc.TYPE.DEFAULT_LINK || m_ButtonDescs[_i].Type == ButtonDesc.TYPE.NOTIFY ||
                        m_ButtonDescs[_i].Type == ButtonDesc.TYPE.TOGGLE  ||  m_ButtonDescs[_i].Type == ButtonDesc.TYPE.UUID   ||
                        m_ButtonDescs[_i].Type == ButtonDesc.TYPE.BRIGHT_SLIDER || m_ButtonDescs[_i].Type == ButtonDesc.TYPE.BUTTON ) {
                        _ButtonTransform = PrefabUtil.Create("prefab/SettingsPageButton", _Content.transform, false);
                        // The row height is m_Stride1 minus 8, which leaves a gap between rows
                        // spaced m_Stride1 apart. The width is 10 wider than the settings area.
                        _ButtonTransform.GetComponent<RectTransform>().anchoredPosition = new Vector2(_x, _y);
                        _ButtonTransform.GetComponent<RectTransform>().sizeDelta = new Vector2(m_SettingSize.x + 10, m_Stride1-8);
                        // UpdateUserRegistrationButton finds a row by this "Button_<index>" name.
                        _ButtonTransform.name = "Button_" + _i;

                        // The label is pinned to the left middle edge, 30 units in from the left.
                        GameObject  _Text = _ButtonTransform.FindChild("Text").gameObject;
                        _Text.GetComponent<Text>().text = m_ButtonDescs[_i].Text;
                        RectTransform _TextRectTransform = _Text.GetComponent<RectTransform>();
                        _TextRectTransform.pivot     = new Vector2(0f, 0.5f );
                        _TextRectTransform.anchorMax = new Vector2(0f, 0.5f );
                        _TextRectTransform.anchorMin = new Vector2(0f, 0.5f );
                        _TextRectTransform.anchoredPosition = new Vector2(30f, 0f );
                        GameObject _Arrow = _ButtonTransform.FindChild("Image").gameObject;
                        // Toggle rows hide the arrow image. Every other row gets the arrow pinned
                        // 15 units in from the right edge.
                        if( m_ButtonDescs[_i].Type == ButtonDesc.TYPE.TOGGLE ) {
                            _Arrow.SetActive(false);
                        }else{
                            RectTransform _ArrowRectTransform = _Arrow.GetComponent<RectTransform>();
                            _ArrowRectTransform.pivot     = new Vector2(1f, 0.5f );
                            _ArrowRectTransform.anchorMax = new Vector2(1f, 0.5f );
                            _ArrowRectTransform.anchorMin = new Vector2(1f, 0.5f );
                            _ArrowRectTransform.anchoredPosition = new Vector2(-15f, 0f );
                        }
                        // The desc's Id goes to AddButtonEvent. Some branches below then disable
                        // or destroy this Button again.
                        AddButtonEvent(_ButtonTransform.GetComponent<Button>(), m_ButtonDescs[_i].Id );
                    }

                    // タイプ別の処理
                    if( m_ButtonDescs[_i].Type == ButtonDesc.TYPE.TEXT ) {
                        // テキスト表示は変化なし
                    }else if( m_ButtonDescs[_i].Type == ButtonDesc.TYPE.NOTIFY ) {
                        // The badge is built only when the notice JSON has at least one member.
                        if( 0 < api2.GetJsonData().Count ) {
                            // The red circle is anchored to the row's right middle, 160 units left
                            // of that edge, and scaled 1.5 times.
                            GameObject _RedCircle = new GameObject("RedCircle");
                            _RedCircle.isStatic = true;
                            Image _Image = _RedCircle.AddComponent<Image>();
                            _Image.sprite = Resources.Load<Sprite>("res/btn_redcircle@3x");
                            _Image.SetNativeSize();
                            _RedCircle.transform.SetParent(_ButtonTransform.transform);
                            RectTransform _RedRectTransform = _RedCircle.GetComponent<RectTransform>();
                            _RedRectTransform.anchoredPosition = new Vector2(-160f, 0f);
                            _RedRectTransform.anchorMax = new Vector2(1f, 0.5f);
                            _RedRectTransform.anchorMin = new Vector2(1f, 0.5f);
                            _RedRectTransform.localScale = new Vector2(1.5f, 1.5f);
                            // This field and m_NotifyCountText are kept so that a later TopPage(1)
                            // can update the badge without rebuilding the rows.
                            m_NotifyCountCircle = _RedCircle;

                            // The count text is a square, m_Stride3 on each side, centred in the
                            // circle.
                            GameObject _Count = new GameObject("NotifyCountText");
                            _Count.isStatic = true;
                            _Count.transform.SetParent(_RedCircle.transform, false);
                            Text _Text = _Count.AddComponent<Text>();
                            _Text.font      = Resources.GetBuiltinResource(typeof(Font), "Arial.ttf") as Font;
                            _Text.fontSize  = 30;
                            _Text.alignment = TextAnchor.MiddleCenter;
                            RectTransform _CountRectTransform = _Count.GetComponent<RectTransform>();
                            _CountRectTransform.anchoredPosition = new Vector2(0f, 0f);
                            _CountRectTransform.sizeDelta = new Vector2(m_Stride3, m_Stride3);
                            m_NotifyCountText = _Count;

                            // Same rule as the mode 1 refresh: the count is shown only when
                            // "number" is above 0. A missing "notice" hides both objects.
                            JsonData _Notice = api2.GetJsonData()["notice"];
                            if( _Notice != null ) {
                                _Text.text = _Notice.GetInt("number", 0, int.MaxValue).ToString();
                                m_NotifyCountText  .SetActive(0<_Notice.GetInt("number", 0, int.MaxValue));
                                m_NotifyCountCircle.SetActive(0<_Notice.GetInt("number", 0, int.MaxValue));
                            }else{
                                m_NotifyCountText  .SetActive(false);
                                m_NotifyCountCircle.SetActive(false);
                            }
                        }
                    }else if( m_ButtonDescs[_i].Type == ButtonDesc.TYPE.TOGGLE ) {
                        // Toggleを作成して置き換える
                        Transform _SettingsTransform = PrefabUtil.Create("prefab/SettingsToggle", _ButtonTransform, false);
                        // The toggle is a child of the row, pinned to its right middle edge and
                        // offset by m_Stride3.
                        RectTransform _ToggleRectTransform = _SettingsTransform.GetComponent<RectTransform>();
                        _ToggleRectTransform.anchoredPosition = new Vector2(m_Stride3, 0f );
                        _ToggleRectTransform.pivot     = new Vector2(1f, 0.5f );
                        _ToggleRectTransform.anchorMax = new Vector2(1f, 0.5f );
                        _ToggleRectTransform.anchorMin = new Vector2(1f, 0.5f );

                        // コメント表示
                        Toggle _Toggle = _SettingsTransform.GetComponent<Toggle>();
                        // UserData picks which user setting the toggle reflects. 1, 2 and 3 map to
                        // community comments, auto download and the wifi setting. Each listener
                        // saves the new value and sends an event with 1 for on and 0 for off.
                        if( m_ButtonDescs[_i].UserData == 1 ) {
                            _Toggle.isOn = UserManager.isShowCommunityComments();
                            _Toggle.onValueChanged.AddListener
                            (
                                (bool Flag) =>
                                {
                                    UserManager.setShowCommunityComments(Flag);
                                    CALLEVEL.GAManager.instance.sendEvent("009_set_community", "switch", Flag?1:0);
                                }
                            );
                        }else if( m_ButtonDescs[_i].UserData == 2 ) {
                            // Same pattern as UserData 1, but for the auto download setting.
                            _Toggle.isOn = UserManager.isAutoDownload();
                            _Toggle.onValueChanged.AddListener
                            (
                                (bool Flag) =>
                                {
                                    UserManager.setAutoDownload(Flag);
                                    CALLEVEL.GAManager.instance.sendEvent("009_set_autodl", "switch", Flag?1:0);
                                }
                            );
                        }else if( m_ButtonDescs[_i].UserData == 3 ) {
                            // Same pattern as UserData 1, but for the wifi setting.
                            _Toggle.isOn = UserManager.isEnableOnWifi();
                            _Toggle.onValueChanged.AddListener
                            (
                                (bool Flag) =>
                                {
                                    UserManager.setEnableOnWifi(Flag);
                                    CALLEVEL.GAManager.instance.sendEvent("009_set_wifi", "switch", Flag?1:0);
                                }
                            );
                        }

                        // ボタンを無効にする
                        _ButtonTransform.GetComponent<Button>().enabled = false;
                    }else if( m_ButtonDescs[_i].Type == ButtonDesc.TYPE.DISPTEXT ) {
                        // A DISPTEXT row takes an extra 10 units of space above it, on top of its
                        // own Stride. For example, with _y at -300 and Stride 60, the text's top
                        // sits at -310 and the next row starts at -370.
                        _y -= 10f;
                        // コメントをテキストによる部分補足
                        GameObject  _Object = new GameObject("Text_" + _i );
                        // The text is parented to Content, not to a button, and is pinned top-left
                        // at x = 23.
                        _Object.isStatic = true;
                        _Object.transform.SetParent(_Content.transform, false);
                        Text    _Text = _Object.AddComponent<Text>();
                        _Text.font      = Resources.GetBuiltinResource(typeof(Font), "Arial.ttf") as Font;
                        _Text.fontSize  = m_DescFontSize;
                        _Text.text      = m_ButtonDescs[_i].Text;
                        _Text.color     = Color.gray;
                        _Text.alignment = TextAnchor.UpperLeft;
                        _Object.GetComponent<RectTransform>().anchoredPosition = new Vector2(23f, _y);
                        _Object.GetComponent<RectTransform>().sizeDelta = new Vector2(1000f, m_Stride3);
                        _Object.GetComponent<RectTransform>().pivot     = new Vector2(0f, 1f );
                        _Object.GetComponent<RectTransform>().anchorMax = new Vector2(0f, 1f );
                        _Object.GetComponent<RectTransform>().anchorMin = new Vector2(0f, 1f );
                    }else if( m_ButtonDescs[_i].Type == ButtonDesc.TYPE.UUID ) {
                        // UUIDの表示
                        GameObject  _Object = new GameObject("Text_UUID" );
                        // The UUID text is added to the row made above. It is shown in upper case,
                        // in half-transparent black, right-aligned 27 units in from the right
                        // edge.
                        _Object.isStatic = true;
                        _Object.transform.SetParent(_ButtonTransform, false);
                        Text    _Text = _Object.AddComponent<Text>();
                        _Text.font      = Resources.GetBuiltinResource(typeof(Font), "Arial.ttf") as Font;
                        _Text.fontSize  = 30;
                        _Text.text      = UserManager.getUUID();
                        _Text.text      = _Text.text.ToUpper();     // 全部を大文字表示
                        _Text.color     = new Color(0f,0f,0f,0.5f);
                        _Text.alignment = TextAnchor.MiddleRight;
                        _Object.GetComponent<RectTransform>().anchoredPosition = new Vector2(-27f, 0f);
                        _Object.GetComponent<RectTransform>().sizeDelta = new Vector2(1000f, m_Stride3);
                        _Object.GetComponent<RectTransform>().pivot     = new Vector2(1f, 0.5f );
                        _Object.GetComponent<RectTransform>().anchorMax = new Vector2(1f, 0.5f );
                        _Object.GetComponent<RectTransform>().anchorMin = new Vector2(1f, 0.5f );
                        // 矢印は非表示
                        _ButtonTransform.FindChild("Image").gameObject.SetActive(false);
                    }else if( m_ButtonDescs[_i].Type == ButtonDesc.TYPE.BRIGHT_SLIDER ) {
                        // 「画面の明るさ」の表示
                        GameObject  _Object = new GameObject("Brightness_Text");
                        // This type adds an empty "Brightness_Text" object to its row. It hides
                        // the arrow and destroys the row's Button, so the row no longer reacts to
                        // taps.
                        _Object.isStatic = true;
                        _Object.transform.SetParent(_ButtonTransform, false);
                        // 矢印を非表示にする
                        _ButtonTransform.FindChild("Image").gameObject.SetActive(false);
                        // ボタンを削除する
                        Destroy(_ButtonTransform.GetComponent<Button>());
                    }else if( m_ButtonDescs[_i].Type == ButtonDesc.TYPE.BUTTON ) {
                        // This type puts the "prefab/BrightnessPanel" slider into its row. It also
                        // hides the arrow and destroys the row's Button.
                        Transform _Obejct = PrefabUtil.Create("prefab/BrightnessPanel", _ButtonTransform, false);
                        // 矢印を非表示にする
                        _ButtonTransform.FindChild("Image").gameObject.SetActive(false);
                        // ボタンを削除する
                        Destroy(_ButtonTransform.GetComponent<Button>());
                        // スライダー値変更処理追加
                        Slider _Slider = _Obejct.FindChild("Slider").GetComponent<Slider>();
                        // Init is passed true only for the handle's SettingBrightSlider; the fill
                        // and background get false. The listener below calls OnMove on the
                        // handle's instance.
                        _Slider.handleRect.gameObject.AddComponent<SettingBrightSlider>().Init(true);
                        _Slider.fillRect  .gameObject.AddComponent<SettingBrightSlider>().Init(false);
                        _Slider.transform.FindChild("Background").gameObject.AddComponent<SettingBrightSlider>().Init(false);
                        // Each slider change calls OnMove on the handle's component and passes the
                        // value to Util.SetBrightness.
                        _Slider.onValueChanged.AddListener( ( float _Value )=> {
                            _Slider.handleRect.GetComponent<SettingBrightSlider>().OnMove();
                            Util.SetBrightness(_Value);
                        });
                        // The slider starts at the current brightness. It is set after the
                        // listener is attached, so a change here also goes through the listener.
                        _Slider.value = Util.GetBrightness();
                    }

                    // Each row moves the cursor down by its own Stride, whatever its type.
                    _y -= m_ButtonDescs[_i].Stride;
                }
                // The content height is the total height used, which is -_y. For example, three
                // rows with Stride 100 give _y = -300, so a height of 300.
                _Content.GetComponent<RectTransform>().sizeDelta = new Vector2(m_SettingSize.x, -_y );

                // Dispatchを強制
                LinkManager.instance.PatchForceDispPriority();


                // 設定画面に戻る
                if( LinkManager.IsSameSceneGroup( LinkManager.instance.getScene() , LinkManager.Scene.SETTING )) {
                    // When the current scene is already in the SETTING group, the mode becomes 1,
                    // so the object is not hidden below.
                    _RefleshMode = 1;
                }

                // 設定画面を非表示にする
                if( _RefleshMode == 0 ) {
                    // With mode 0 the page is built while the object stays hidden. Mode 2 leaves
                    // it visible.
                    gameObject.SetActive(false);
                }

                // 処理終了
                InvalidCoroutine();

                // 最後に登録ボタンの名称を変更する
                UpdateUserRegistrationButton();

                // Set only after a full build completes, and read through IsSetupedTop.
                m_SetupedTop = true;
            }
        }
    }

    /// <summary>
    /// Reports whether a full top-page build has finished. It does not change on mode 1 refreshes
    /// or on errors.
    /// </summary>
    public bool IsSetupedTop() {
        return m_SetupedTop;
    }

    // -------------------------
    // 登録ボタンの名称を更新
    // -------------------------
    private void UpdateUserRegistrationButton() {
        // Needs the rows built by TopPage, because it finds the label through that row's
        // "Button_<index>" name.
        for( int _i=0 ; _i<m_ButtonDescs.Count ; _i++ ){
            // Only the first desc with the REGISTRATION Id is updated; the method returns after
            // it.
            if( m_ButtonDescs[_i].Id == BUTTON.REGISTRATION ) {
                // 登録ボタンの取得
                Transform _Text = transform.FindChild("Mask").FindChild("TopPage/ScrollView/Content/Button_"+ _i +"/Text");
                // The label depends on UserManager.isLoggedIn(), so it follows the login flag set
                // from the user API in TopPage.
                if( UserManager.isLoggedIn() ) {
                    // ログイン済みの場合
                    _Text.GetComponent<Text>().text = "ユーザー情報";
                }else{
                    _Text.GetComponent<Text>().text = "ユーザー登録";
                }
                return;
            }
        }
    }

    /// <summary>
    /// Syncs the brightness slider with Util.GetBrightness. It does nothing when no
    /// "BrightnessPanel/Slider" object is found.
    /// </summary>
    private void ResumeBrightnessSlider() {
        // GameObject.Find searches active objects in the scene by path, not only under this
        // settings object.
        GameObject _Object = GameObject.Find("BrightnessPanel/Slider");
        if( _Object != null ) {
            Slider _Slider = _Object.GetComponent<Slider>();
            _Slider.value = Util.GetBrightness();
        }
    }

    /// <summary>
    /// Builds the notice list. Each row maps to a notice id through m_NotifyDescs. If the link
    /// carries a notice_id parameter, that notice is opened right after the list is built.
    /// </summary>
    private IEnumerator SetupNotifyPage()
    {
        // The transition to the notice page starts before the request, while the loading sign is
        // up.
        ShowLoadingSign(m_PageMoveDuration, m_SettingSize.x, 0f, 0f, 0f);

        // 通常切り替え時のアニメーション
        Transition("TopPage", "NotifyPage" );

        using( var api = new ApiConnectionBase("notice","GET",null,"SetupNotifyPage",ApiConnection.RETRY_MODE.NO_RETRY_AND_GOTO_TOP ) ) {
            // Yielding the request itself waits for it to finish.
            yield return api;

            HideLoadingSign();
            if( api.IsError() ) {
                // エラー表示
                ClenaupOnError();
                yield break;
            }

            // The layout follows the same rule as the top page: the scroll view height is the
            // settings height minus the header.
            GameObject _ScrollView = transform.FindChild("Mask").FindChild("NotifyPage").FindChild("ScrollView").gameObject;
            GameObject _Content    = _ScrollView.transform.FindChild("Content").gameObject;
            // ScrollViewのサイズを決める
            float    _ScrollViewHeight = m_SettingSize.y - m_HeaderHeight;
            _ScrollView.GetComponent<RectTransform>().sizeDelta = new Vector2(m_SettingSize.x, _ScrollViewHeight);

            // Contentの子を削除
            foreach( Transform _Transform in _Content.transform ) {
                Destroy(_Transform.gameObject);
            }
            // Clearing m_NotifyDescs with the rows keeps index _i of each desc equal to the
            // "Button_<index>" row it belongs to.
            m_NotifyDescs.Clear();

            float    _x = 0f;
            float    _y = 0f;

            JsonData _Notices = api.GetJsonData()["notices"];
            // With no notices, a message is shown on the loading sign and the coroutine stops
            // before finishLink is reached.
            if( _Notices.Count == 0 ) {
                // お知らせがなかった場合の通知
                ShowMessageOnLoadingSign("お知らせはありません", string.Empty);

                InvalidCoroutine();
                yield break;
            }

            // Row spacing is a fixed m_Stride1 per notice.
            for( int _i=0 ; _i<_Notices.Count ; _i++ ){

                // Each notice gets a button id of 3000 plus its index, for example 3002 for the
                // third notice. NotifyButtonToNoticeId reads this mapping back.
                m_NotifyDescs.Add(new NotifyDesc((BUTTON)(3000 + _i), _Notices[_i].GetInt("id", 0, int.MaxValue)));

                // ボタン生成
                Transform   _ButtonTransform = PrefabUtil.Create("prefab/SettingsPageButton", _Content.transform, false);
                // Rows use the same size and naming as top-page rows.
                _ButtonTransform.GetComponent<RectTransform>().anchoredPosition = new Vector2(_x, _y);
                _ButtonTransform.GetComponent<RectTransform>().sizeDelta = new Vector2(m_SettingSize.x + 10, m_Stride1-8);
                // SetupNotifyInfo finds this row by its name to mark it as read.
                _ButtonTransform.name = "Button_" + _i;

                // 矢印は非表示にする（お知らせコメントのため）
                _ButtonTransform.FindChild("Image").gameObject.SetActive(false);
                // 未読ならばおしらせは白くして、既読ならばお知らせを薄いグレーにする
                _ButtonTransform.GetComponent<Image>().color = (_Notices[_i].GetInt("is_viewed", 0, int.MaxValue)==0)
                    ? Color.white : new Color( 0.95f,0.95f,0.95f,1f);

                // お知らせ表題を表示
                Transform   _TextTransform = _ButtonTransform.FindChild("Text");
                // The title sits 25 units right and 25 units up from the row's default text
                // position. The date below it sits 40 units down.
                _TextTransform.GetComponent<Text>().fontSize = m_ContentFontSize;
                _TextTransform.GetComponent<Text>().text = _Notices[_i].GetString("title");
                // is_viewed 0 means unread, with a white row and a red title. Any other value
                // gives a light gray row and a gray title.
                _TextTransform.GetComponent<Text>().color = (_Notices[_i].GetInt("is_viewed", 0, int.MaxValue)==0)
                    ? Color.red : Color.gray;
                _TextTransform.GetComponent<RectTransform>().anchoredPosition = new Vector2(25f, 25f);
                _TextTransform.GetComponent<RectTransform>().sizeDelta = new Vector2(m_SettingSize.x-20, m_Stride2);

                // The click handler gets the 3000-based id, not the notice id.
                AddButtonEvent(_ButtonTransform.GetComponent<Button>(), (BUTTON)(3000 + _i) );

                // The date text is added as a child of the row, so it moves with the row.
                GameObject  _Object = new GameObject("Text_" + _i );
                _Object.isStatic = true;
                _Object.transform.SetParent(_ButtonTransform, false);
                Text    _Text = _Object.AddComponent<Text>();
                _Text.font      = Resources.GetBuiltinResource(typeof(Font), "Arial.ttf") as Font;
                _Text.fontSize  = m_ContentFontSize;
                _Text.text      = _Notices[_i].GetString("date");
                _Text.color     = Color.gray;
                _Text.alignment = TextAnchor.UpperLeft;
                _Object.GetComponent<RectTransform>().anchoredPosition = new Vector2(25f, -40f);
                _Object.GetComponent<RectTransform>().sizeDelta = new Vector2(m_SettingSize.x-20, m_Stride2);

                // Content size is not changed here, unlike on the top page.
                _y -= m_Stride1;
            }
        }

        // 処理終了
        InvalidCoroutine();

        // お知らせ情報の取得
        if( LinkManager.instance.hasParam("notice_id") ) {
            // The "notice_id" link parameter opens that notice directly after the list is built.
            int    _NoticeId = LinkManager.instance.getParam("notice_id");
            ProcessCoroutine(SetupNotifyInfo(_NoticeId));
        }
        // finishLink is reached only when the list was built; the error and empty paths return
        // before it.
        LinkManager.instance.finishLink();
    }


    /// <summary>
    /// Maps a 3000-based button id back to its notice id by a linear search. Returns -1 when no
    /// desc has that button id.
    /// </summary>
    private int NotifyButtonToNoticeId(int _ButtonId) {
        for( int _i=0 ; _i<m_NotifyDescs.Count ; _i++ ) {
            if( (int)m_NotifyDescs[_i].ButtonId == _ButtonId ) {
                return m_NotifyDescs[_i].NoticeId;
            }
        }
        return -1;
    }

    // --------------------
    // お知らせページ作成
    // --------------------
    private IEnumerator SetupNotifyInfo(int _NoticeId)
    {
        // Opens one notice. It fills the title and description, shows a point button when the
        // notice carries a point reward, and records the reward for GetPointOnNotify.
        ShowLoadingSign(m_PageMoveDuration, m_SettingSize.x, 0f, 0f, 0f);

        // 通常切り替え時のアニメーション
        Transition("NotifyPage", "NotifyInfo" );

        // All page objects are looked up before the request, so a missing child fails before any
        // network call.
        Transform   _PageTransform    = transform.FindChild("Mask").FindChild("NotifyInfo");
        GameObject  _ScrollView       = _PageTransform.FindChild("ScrollView").gameObject;
        GameObject  _Content          = _ScrollView.transform.FindChild("Content").gameObject;
        GameObject  _InfoTitleText    = _PageTransform.transform.FindChild("ScrollView/Content/InfoTitleText").gameObject;
        GameObject  _InfoContentText  = _PageTransform.transform.FindChild("ScrollView/Content/InfoContentText").gameObject;
        GameObject  _InfoButton       = _PageTransform.transform.FindChild("ScrollView/Content/InfoButton").gameObject;

        // ScrollViewのサイズを決める
        float    _ScrollViewHeight = m_SettingSize.y - m_HeaderHeight;
        // Uses the same scroll height rule as the other pages.
        _ScrollView.GetComponent<RectTransform>().sizeDelta = new Vector2(m_SettingSize.x, _ScrollViewHeight);

        // テキスト表の非表示
        _InfoTitleText  .SetActive(false);
        // The title, body and reward button are hidden while loading, so text from the previously
        // opened notice is not shown.
        _InfoContentText.SetActive(false);
        _InfoButton     .SetActive(false);

        // The notice id is sent as a query parameter in decimal form.
        using( var api = new ApiConnectionBase("notice/topic","GET",new Dictionary<string,string>{{"notice_id", _NoticeId.ToString()}},"SetupNotifyInfo",ApiConnection.RETRY_MODE.NO_RETRY_AND_GOTO_TOP ) ) {

            yield return api;

            HideLoadingSign();
            if( api.IsError() ) {
                // エラー表示
                ClenaupOnError();
                yield break;
            }

            // The reward button stays hidden unless the reward check below passes.
            _InfoTitleText  .SetActive(true);
            _InfoContentText.SetActive(true);

            // 表題内容表示
            _InfoTitleText  .GetComponent<Text>().text = (string)api.GetJsonData()["title"];
            _InfoContentText.GetComponent<Text>().text = (string)api.GetJsonData()["description"];

            // 特権情報の取得
            JsonData   _Privilege = api.GetJsonData()["privilege"];
            // A reward counts only when "type" is 1 and "amount" is above 0.
            int _Type   = _Privilege.GetInt("type",0,int.MaxValue);

            int _Amount  = _Privilege.GetInt("amount",0,int.MaxValue);
            // The button's position follows the body text. For example, with the body at y = -200
            // and a preferred height of 300, the button goes to -200 - 300 - 50 = -550.
            if( _Type==1 && 0 < _Amount ) {
                // ポイント取得ボタン
                float    _OffsetY = _InfoContentText.GetComponent<RectTransform>().anchoredPosition.y;
                _OffsetY -= _InfoContentText.GetComponent<Text>().preferredHeight;
                _OffsetY -= 50f;
                _InfoButton.SetActive(true);
                _InfoButton.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, _OffsetY );
            }

            // preferredHeight is read after the text is assigned, so it measures the new content.
            float   _TextHeight1 = _InfoTitleText  .GetComponent<Text>().preferredHeight;
            float   _TextHeight2 = _InfoContentText.GetComponent<Text>().preferredHeight;

            // サイズ変化
            RectTransform   _Rect = _InfoContentText.GetComponent<RectTransform>();
            // The body's rect is resized to its preferred height so the full text fits.
            _Rect.sizeDelta = new Vector2( _Rect.sizeDelta.x, _TextHeight2 );

            // Contentのサイズを決める
            _Content.GetComponent<RectTransform>().sizeDelta = new Vector2(m_SettingSize.x, m_HeaderHeight + _TextHeight1 + _TextHeight2 + m_Stride3 );

            // These are stored even when there is no reward; m_ReceiveNoticePoint is then 0 or
            // less. GetPointOnNotify reads both.
            m_ReceiveNoticeId    = _NoticeId;
            m_ReceiveNoticePoint = _Amount;

            // お知らせ既読
            for( int _i=0 ; _i<m_NotifyDescs.Count ; _i++ ) {
                // Marks the matching list row as read on screen. This relies on desc index _i
                // matching row "Button_<index>".
                if( m_NotifyDescs[_i].NoticeId == _NoticeId ) {

                    // Uses the same colours as a viewed row in SetupNotifyPage.
                    Transform   _ButtonTransform = transform.FindChild("Mask/NotifyPage/ScrollView/Content/Button_" + _i );
                    _ButtonTransform.GetComponent<Image>().color = new Color( 0.95f, 0.95f, 0.95f, 1f );
                    Transform   _TextTransform = _ButtonTransform.FindChild("Text");
                    _TextTransform.GetComponent<Text>().color = Color.gray;
                    break;
                }
            }
        }

        // On error the coroutine stops before this line.
        InvalidCoroutine();
    }

    // --------------------
    // ポイントの取得
    // --------------------
    private IEnumerator GetPointOnNotify()
    {
        // Claims the reward recorded by SetupNotifyInfo. It posts m_ReceiveNoticeId and shows
        // m_ReceiveNoticePoint in the confirm dialog.
        ShowLoadingSign(0f, 0f, 0f, 0f, 0f);

        // This is a POST, with the notice id sent as a form parameter.
        using( var api = new ApiConnectionBase("notice/topic/privilege/point","POST",new Dictionary<string,string>{{"notice_id", m_ReceiveNoticeId.ToString()}},"GetPointOnNotify",ApiConnection.RETRY_MODE.NO_RETRY_AND_GOTO_TOP ) ) {

            yield return api;

            HideLoadingSign();
            if( api.IsError() ) {
                // エラー表示
                ClenaupOnError();
                yield break;
            }
        }

        // After success, any message on the loading sign is cleared before the dialog opens.
        HideMessageOnLoadingSign();

        // ポップアップの表示
        yield return ShowConfirmDialog(m_ReceiveNoticePoint + "ポイント取得", "ポイントを受け取りました", "OK", string.Empty );

        // The coroutine is released before PushButton starts the next action.
        InvalidCoroutine();

        // ポイントのリロード
        LinkManager.instance.ReloadPoint(false);
        // Pushes the NOTIFY button through the same handler as a tap, so the next step follows
        // that button's action.
        PushButton( (int)BUTTON.NOTIFY );

        // The stored reward is reset to -1 and 0 only on success.
        m_ReceiveNoticeId = -1;
        m_ReceiveNoticePoint = 0;
    }
    // --------------------
    // 設定TOPへ
    // --------------------
    private IEnumerator NotifyBackToTop()
    {
        // Runs TopPage in mode 1 first, so the notice badge is up to date before the top page
        // slides back in.
        yield return ProcessCoroutine(TopPage(1));

        // 通常切り替え時のアニメーション
        Transition("NotifyPage", "TopPage", true );

        InvalidCoroutine();
    }

    // --------------------
    // お知らせページへ
    // --------------------
    private IEnumerator NotifyBackToNotify()
    {
        // 戻り時のアニメーション
        Transition("NotifyInfo", "NotifyPage", true );

        // Only plays the back animation. The list is not reloaded, so rows marked read in
        // SetupNotifyInfo keep their colours.
        InvalidCoroutine();
        yield break;
    }

    // --------------------
    // お問い合わせ
    // --------------------
    private IEnumerator InquiryPage()
    {
        // The dialog's buttons are "キャンセル" and "OK", in that order, and IsPushedCancel checks the
        // first.
        yield return ShowConfirmDialog("確認", "ブラウザを起動します。よろしいですか？", "キャンセル", "OK" );

        // Cancelling ends the coroutine without opening the browser.
        if( IsPushedCancel() ) {
            InvalidCoroutine();
            yield break;
        }

        // Application.OpenURL hands the address to the platform's browser.
        Application.OpenURL( "http://api.reader-service.example/v1/redirection/support" );

        InvalidCoroutine();
    }

    // --------------------
    // UUIDをクリップボードにコピー
    // --------------------
    private IEnumerator InqauiryIdPage() {
        // The UUID is copied as UserManager returns it, not in the upper case the UUID row shows.
        Util.setClipBoard(UserManager.getUUID());
        yield return ShowConfirmDialog(string.Empty, "クリップボードにコピーしました", "OK", string.Empty );

        InvalidCoroutine();
    }
}
