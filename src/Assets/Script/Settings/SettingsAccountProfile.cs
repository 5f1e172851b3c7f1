using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using System.Text;
#if AND || IOS
using Facebook.Unity;
#endif

public partial class Settings : MonoBehaviour
{
    private IEnumerator RegistrationLogin()
    {
        Transform _PageTransform = transform.FindChild("Mask").FindChild("RegistrationLogin");
        StringUtil.isRunningTextCalueChanged = false;

        UnityEngine.UI.InputField _MailAddressInputField = _PageTransform.Find<InputField>("MailAddressInputField");
        UnityEngine.UI.InputField _Password1InputField = _PageTransform.Find<InputField>("Password1InputField");

        _MailAddressInputField.text = string.Empty;
        _Password1InputField.text = string.Empty;

        _MailAddressInputField.onValueChanged.RemoveAllListeners();
        _Password1InputField.onValueChanged.RemoveAllListeners();

        _MailAddressInputField.onValueChanged.AddListener((str) =>
        {
            StringUtil.OnInputFieldValueChanged(str, _MailAddressInputField);
        });
        _Password1InputField.onValueChanged.AddListener((str) =>
        {
            StringUtil.OnInputFieldValueChanged(str, _Password1InputField);
        });

        Transition("RegistrationPage", "RegistrationLogin", false);

        InvalidCoroutine();
        yield break;
    }

    private IEnumerator RegistrationLogin2()
    {
        Transform _PageTransform = transform.FindChild("Mask").FindChild("RegistrationLogin");
        string _EmailAddress = _PageTransform.FindChild("MailAddressInputField").GetComponent<InputField>().text;
        string _Password1 = _PageTransform.FindChild("Password1InputField").GetComponent<InputField>().text;

        if (_EmailAddress == string.Empty || !StringUtil.IsMailAddress(_EmailAddress))
        {
            yield return ShowConfirmDialog("アドレスが不正です", "メールアドレスが正しく入力されていません", "OK", string.Empty);
            InvalidCoroutine();
            yield break;
        }

        if (_Password1 == string.Empty || _Password1.Length < 8)
        {
            yield return ShowConfirmDialog(string.Empty, "パスワードに8〜32文字の値を入力してください", "OK", string.Empty);
            InvalidCoroutine();
            yield break;
        }

        ShowLoadingSign();
        using (ApiConnectionBase api = new ApiConnectionBase("user/login", "POST", new Dictionary<string, string>()
            {
                {"email", _EmailAddress},
                {"password", _Password1},
            }, "RegistrationLogin2", ApiConnection.RETRY_MODE.NO_RETRY_AND_GOTO_TOP))
        {
            yield return api;
            HideLoadingSign();
            if (api.IsError())
            {
                ClenaupOnError();
                yield break;
            }
        }

        yield return ShowConfirmDialog("ログイン完了", "ログインに成功しました", "OK", string.Empty);

        // ポイント取得
        using (ApiConnectionBase api = new ApiConnectionBase("account/point", "GET", null, "RegistrationLogin2", ApiConnection.RETRY_MODE.NO_RETRY_AND_GOTO_TOP))
        {
            yield return api;
            HideLoadingSign();
            if (api.IsError())
            {
                ClenaupOnError();
                yield break;
            }

            m_AccountPoint = api.GetJsonData().GetInt("point", 0, int.MaxValue);
        }
        LinkManager.instance.ReloadPoint(false);
        yield return ProcessCoroutine(TopPage(1));

        Transition("RegistrationLogin", "TopPage", true);

        InvalidCoroutine();
    }

    private IEnumerator RegistrationForgetPassword()
    {
        Transform _PageTransform = transform.FindChild("Mask").FindChild("RegistrationForgetPassword");
        _PageTransform.FindChild("MailAddressInputField").GetComponent<InputField>().text = string.Empty;
        _PageTransform.FindChild("Password1InputField").GetComponent<InputField>().text = string.Empty;
        _PageTransform.FindChild("Password2InputField").GetComponent<InputField>().text = string.Empty;

        StringUtil.isRunningTextCalueChanged = false;

        UnityEngine.UI.InputField _MailAddressInputField = _PageTransform.Find<InputField>("MailAddressInputField");
        UnityEngine.UI.InputField _Password1InputField = _PageTransform.Find<InputField>("Password1InputField");
        UnityEngine.UI.InputField _Password2InputField = _PageTransform.Find<InputField>("Password2InputField");

        _MailAddressInputField.text = string.Empty;
        _Password1InputField.text = string.Empty;
        _Password2InputField.text = string.Empty;

        _MailAddressInputField.onValueChanged.RemoveAllListeners();
        _Password1InputField.onValueChanged.RemoveAllListeners();
        _Password2InputField.onValueChanged.RemoveAllListeners();

        _MailAddressInputField.onValueChanged.AddListener((str) =>
        {
            StringUtil.OnInputFieldValueChanged(str, _MailAddressInputField);
        });
        _Password1InputField.onValueChanged.AddListener((str) =>
        {
            StringUtil.OnInputFieldValueChanged(str, _Password1InputField);
        });
        _Password2InputField.onValueChanged.AddListener((str) =>
        {
            StringUtil.OnInputFieldValueChanged(str, _Password2InputField);
        });

        Transition("RegistrationLogin", "RegistrationForgetPassword", false);

        InvalidCoroutine();
        yield break;
    }

    private IEnumerator RegistrationSubmitPassword()
    {
        Transform _PageTransform = transform.FindChild("Mask").FindChild("RegistrationForgetPassword");
        string _EmailAddress = _PageTransform.FindChild("MailAddressInputField").GetComponent<InputField>().text;
        string _Password1 = _PageTransform.FindChild("Password1InputField").GetComponent<InputField>().text;
        string _Password2 = _PageTransform.FindChild("Password2InputField").GetComponent<InputField>().text;

        if (_EmailAddress == string.Empty || !StringUtil.IsMailAddress(_EmailAddress))
        {
            yield return ShowConfirmDialog("アドレスが不正です", "メールアドレスが正しく入力されていません", "OK", string.Empty);
            InvalidCoroutine();
            yield break;
        }

        if (_Password1 == string.Empty || _Password1.Length < 8)
        {
            yield return ShowConfirmDialog(string.Empty, "パスワードに8〜32文字の値を入力してください", "OK", string.Empty);
            InvalidCoroutine();
            yield break;
        }

        if (_Password2 == string.Empty || _Password2.Length < 8)
        {
            yield return ShowConfirmDialog(string.Empty, "確認のためもう一度パスワードを入力してください", "OK", string.Empty);
            InvalidCoroutine();
            yield break;
        }

        if (_Password1 != _Password2)
        {
            yield return ShowConfirmDialog(string.Empty, "パスワードが一致しませんでした。もう一度パスワードを入力してください", "OK", string.Empty);
            InvalidCoroutine();
            yield break;
        }

        yield return ShowConfirmDialog(string.Empty, "現在ご登録のパスワードを変更します", "キャンセル", "OK");
        if (IsPushedCancel())
        {
            InvalidCoroutine();
            yield break;
        }

        ShowLoadingSign();
        using (ApiConnectionBase api = new ApiConnectionBase("account/forget/password", "POST", new Dictionary<string, string>()
            {
                {"email", _EmailAddress},
                {"password", _Password1},
            }, "RegistrationSubmitPassword", ApiConnection.RETRY_MODE.NO_RETRY_AND_GOTO_TOP))
        {
            yield return api;
            HideLoadingSign();
            if (api.IsError())
            {
                ClenaupOnError();
                yield break;
            }
        }

        yield return ShowConfirmDialog("パスワード変更", "パスワード変更認証メールを送信しました。メールを開いて表示されたURLをクリックしてください", "OK", string.Empty);
        if (m_PreviousPageName == "RegistrationChangePassword")
        {
            Transition("RegistrationForgetPassword", "RegistrationChangePassword", true);
        }
        else
        {
            Transition("RegistrationForgetPassword", "RegistrationLogin", true);
        }

        InvalidCoroutine();
        yield break;
    }

    private IEnumerator RegistrationBackToRegistration()
    {
        Transition("RegistrationLogin", "RegistrationPage", true);

        InvalidCoroutine();
        yield break;
    }

    private IEnumerator RegistrationBackToLogin()
    {
        if (m_PreviousPageName == "RegistrationChangePassword")
        {
            Transition("RegistrationForgetPassword", "RegistrationChangePassword", true);
        }
        else
        {
            Transition("RegistrationForgetPassword", "RegistrationLogin", true);
        }

        InvalidCoroutine();
        yield break;
    }

    private IEnumerator RegistrationBackToTop()
    {
        yield return ProcessCoroutine(TopPage(1));
        Transition("RegistrationPage", "TopPage", true);

        InvalidCoroutine();
        yield break;
    }

    private IEnumerator RegistrationLogout(int _Index)
    {
        yield return ShowConfirmDialog(string.Empty, "ログアウトするとその端末ではポイントを利用できなくなります。ポイントで購入したエピソードも読むことができなくなります", "キャンセル", "OK");
        if (IsPushedCancel())
        {
            InvalidCoroutine();
            yield break;
        }

        string _Url = "user/logout";
        Dictionary<string, string> _Param = null;
        if (_Index != 0)
        {
            _Url = "account/users/logout";
            _Param = new Dictionary<string, string>() { { "target_user_id", m_UserDescs[_Index].Id.ToString() } };
        }

        ShowLoadingSign();
        using (ApiConnectionBase api = new ApiConnectionBase(_Url, "POST", _Param, "RegistrationLogout", ApiConnection.RETRY_MODE.NO_RETRY_AND_GOTO_TOP))
        {
            yield return api;
            HideLoadingSign();
            if (api.IsError())
            {
                ClenaupOnError();
                yield break;
            }
        }

        if (_Index == 0)
        {
            UserManager.setLoggedIn(false);
            UserManager.setEmailAddress(string.Empty);
        }

        yield return ShowConfirmDialog(string.Empty, "ログアウトに成功しました。", "OK", string.Empty);

        using (ApiConnectionBase api = new ApiConnectionBase("account/point", "GET", null, "RegistrationLogout", ApiConnection.RETRY_MODE.NO_RETRY_AND_GOTO_TOP))
        {
            yield return api;
            HideLoadingSign();
            if (api.IsError())
            {
                ClenaupOnError();
                yield break;
            }

            m_AccountPoint = api.GetJsonData().GetInt("point", 0, int.MaxValue);
        }

        LinkManager.instance.ReloadPoint(false);

        yield return ProcessCoroutine(TopPage(1));
        Transition("RegistrationPage", "TopPage", true);

        InvalidCoroutine();
        ClearProfile();
    }

    private IEnumerator RegistrationResign()
    {
        yield return ShowConfirmDialog(string.Empty, "退会するとその端末ではポイントを利用できなくなり、ポイントで購入したエピソードも読むことができなくなります。また1度退会したアカウントではログインすることができなくなります", "キャンセル", "OK");
        if (IsPushedCancel())
        {
            InvalidCoroutine();
            yield break;
        }

        ShowLoadingSign();
        using (ApiConnectionBase api = new ApiConnectionBase("account/resign", "POST", null, "RegistrationResign", ApiConnection.RETRY_MODE.NO_RETRY_AND_GOTO_TOP))
        {
            yield return api;
            HideLoadingSign();
            if (api.IsError())
            {
                ClenaupOnError();
                yield break;
            }
        }

        yield return ShowConfirmDialog(string.Empty, "退会に成功しました。", "OK", string.Empty);
        Transform _PageTransform = transform.FindChild("Mask").FindChild("RegistrationPage");
        _PageTransform.FindChild("MailAddressInputField").GetComponent<InputField>().text = string.Empty;
        _PageTransform.FindChild("Password1InputField").GetComponent<InputField>().text = string.Empty;
        _PageTransform.FindChild("Password2InputField").GetComponent<InputField>().text = string.Empty;

        using (ApiConnectionBase api = new ApiConnectionBase("account/point", "GET", null, "RegistrationResign", ApiConnection.RETRY_MODE.NO_RETRY_AND_GOTO_TOP))
        {
            yield return api;
            HideLoadingSign();
            if (api.IsError())
            {
                ClenaupOnError();
                yield break;
            }

            m_AccountPoint = api.GetJsonData().GetInt("point", 0, int.MaxValue);
        }

        yield return ProcessCoroutine(TopPage(1));
        Transition("RegistrationPage", "TopPage", true);

        InvalidCoroutine();
        ClearProfile();
    }

    private IEnumerator RegistrationChangeMailAddress()
    {
        Transform _PageTransform = transform.FindChild("Mask").FindChild("RegistrationChangeMailAddress");
        StringUtil.isRunningTextCalueChanged = false;

        UnityEngine.UI.InputField _MailAddressInputField = _PageTransform.Find<InputField>("MailAddressInputField");
        UnityEngine.UI.InputField _Password1InputField = _PageTransform.Find<InputField>("Password1InputField");

        _MailAddressInputField.text = string.Empty;
        _Password1InputField.text = string.Empty;

        _MailAddressInputField.onValueChanged.RemoveAllListeners();
        _Password1InputField.onValueChanged.RemoveAllListeners();

        _MailAddressInputField.onValueChanged.AddListener((str) =>
        {
            StringUtil.OnInputFieldValueChanged(str, _MailAddressInputField);
        });
        _Password1InputField.onValueChanged.AddListener((str) =>
        {
            StringUtil.OnInputFieldValueChanged(str, _Password1InputField);
        });

        Transition("RegistrationPage", "RegistrationChangeMailAddress", false);

        InvalidCoroutine();
        yield break;
    }

    private IEnumerator RegistrationBackToRegistration3()
    {
        Transition("RegistrationChangeMailAddress", "RegistrationPage", true);

        InvalidCoroutine();
        yield break;
    }

    private IEnumerator RegistrationChangeMailAddressOk()
    {
        Transform _PageTransform = transform.FindChild("Mask").FindChild("RegistrationChangeMailAddress");
        string _EmailAddress = _PageTransform.FindChild("MailAddressInputField").GetComponent<InputField>().text;
        string _Password1 = _PageTransform.FindChild("Password1InputField").GetComponent<InputField>().text;

        if (_EmailAddress == string.Empty || !StringUtil.IsMailAddress(_EmailAddress))
        {
            yield return ShowConfirmDialog("アドレスが不正です", "メールアドレスが正しく入力されていません", "OK", string.Empty);
            InvalidCoroutine();
            yield break;
        }

        if (_Password1 == string.Empty || _Password1.Length < 8)
        {
            yield return ShowConfirmDialog(string.Empty, "パスワードに8〜32文字の値を入力してください", "OK", string.Empty);
            InvalidCoroutine();
            yield break;
        }

        yield return ShowConfirmDialog(string.Empty, "現在ご登録のメールアドレスを変更します", "キャンセル", "OK");
        if (IsPushedCancel())
        {
            InvalidCoroutine();
            yield break;
        }

        ShowLoadingSign();
        using (ApiConnectionBase api = new ApiConnectionBase("account/reset/email", "POST", new Dictionary<string, string>()
            {
                {"email", _EmailAddress},
                {"password", _Password1},
            }, "RegistrationChangeMailAddressOk", ApiConnection.RETRY_MODE.NO_RETRY_AND_GOTO_TOP))
        {
            yield return api;
            HideLoadingSign();
            if (api.IsError())
            {
                ClenaupOnError();
                yield break;
            }
        }

        yield return ShowConfirmDialog("メールアドレス変更", "メールアドレス変更確認メールを送信しました。メールを開いて表示されたURLをクリックしてください", "OK", string.Empty);

        yield return ProcessCoroutine(RegistrationPage(true));

        Transition("RegistrationChangeMailAddress", "RegistrationPage", true);

        InvalidCoroutine();
    }

    private IEnumerator RegistrationChangePassword()
    {
        Transform _PageTransform = transform.FindChild("Mask").FindChild("RegistrationChangePassword");
        StringUtil.isRunningTextCalueChanged = false;

        UnityEngine.UI.InputField _MailAddressInputField = _PageTransform.Find<InputField>("MailAddressInputField");
        UnityEngine.UI.InputField _OldPasswordInputField = _PageTransform.Find<InputField>("OldPasswordInputField");
        UnityEngine.UI.InputField _Password1InputField = _PageTransform.Find<InputField>("Password1InputField");
        UnityEngine.UI.InputField _Password2InputField = _PageTransform.Find<InputField>("Password2InputField");

        _MailAddressInputField.text = string.Empty;
        _Password1InputField.text = string.Empty;
        _Password2InputField.text = string.Empty;
        _OldPasswordInputField.text = string.Empty;

        _MailAddressInputField.onValueChanged.RemoveAllListeners();
        _Password1InputField.onValueChanged.RemoveAllListeners();
        _Password2InputField.onValueChanged.RemoveAllListeners();
        _OldPasswordInputField.onValueChanged.RemoveAllListeners();

        _MailAddressInputField.onValueChanged.AddListener((str) =>
        {
            StringUtil.OnInputFieldValueChanged(str, _MailAddressInputField);
        });
        _Password1InputField.onValueChanged.AddListener((str) =>
        {
            StringUtil.OnInputFieldValueChanged(str, _Password1InputField);
        });
        _Password2InputField.onValueChanged.AddListener((str) =>
        {
            StringUtil.OnInputFieldValueChanged(str, _Password2InputField);
        });
        _OldPasswordInputField.onValueChanged.AddListener((str) =>
        {
            StringUtil.OnInputFieldValueChanged(str, _OldPasswordInputField);
        });

        Transition("RegistrationPage", "RegistrationChangePassword", false);

        InvalidCoroutine();
        yield break;
    }

    private IEnumerator RegistrationChangePasswordOk()
    {
        Transform _PageTransform = transform.FindChild("Mask").FindChild("RegistrationChangePassword");
        string _EmailAddress = _PageTransform.FindChild("MailAddressInputField").GetComponent<InputField>().text;
        string _PasswordOld = _PageTransform.FindChild("OldPasswordInputField").GetComponent<InputField>().text;
        string _Password1 = _PageTransform.FindChild("Password1InputField").GetComponent<InputField>().text;
        string _Password2 = _PageTransform.FindChild("Password2InputField").GetComponent<InputField>().text;

        if (_EmailAddress == string.Empty || !StringUtil.IsMailAddress(_EmailAddress))
        {
            yield return ShowConfirmDialog("アドレスが不正です", "メールアドレスが正しく入力されていません", "OK", string.Empty);
            InvalidCoroutine();
            yield break;
        }

        if (_Password1 == string.Empty || _Password1.Length < 8)
        {
            yield return ShowConfirmDialog(string.Empty, "パスワードに8〜32文字の値を入力してください", "OK", string.Empty);
            InvalidCoroutine();
            yield break;
        }

        if (_Password2 == string.Empty || _Password2.Length < 8)
        {
            yield return ShowConfirmDialog(string.Empty, "確認のためもう一度パスワードを入力してください", "OK", string.Empty);
            InvalidCoroutine();
            yield break;
        }

        if (_Password1 != _Password2)
        {
            yield return ShowConfirmDialog(string.Empty, "パスワードが一致しませんでした。もう一度パスワードを入力してください", "OK", string.Empty);
            InvalidCoroutine();
            yield break;
        }

        yield return ShowConfirmDialog(string.Empty, "現在ご登録のパスワードを変更します", "キャンセル", "OK");
        if (IsPushedCancel())
        {
            InvalidCoroutine();
            yield break;
        }

        ShowLoadingSign();
        using (ApiConnectionBase api = new ApiConnectionBase("account/reset/password", "POST", new Dictionary<string, string>()
            {
                {"email", _EmailAddress},
                {"password", _Password1},
                {"old_password", _PasswordOld},
            }, "RegistrationChangePasswordOk", ApiConnection.RETRY_MODE.NO_RETRY_AND_GOTO_TOP))
        {
            yield return api;
            HideLoadingSign();
            if (api.IsError())
            {
                ClenaupOnError();
                yield break;
            }
        }

        yield return ShowConfirmDialog(string.Empty, "パスワード変更認証メールを送信しました。メールを開いて表示されたURLをクリックしてください", "OK", string.Empty);

        yield return ProcessCoroutine(RegistrationPage(true));

        Transition("RegistrationChangePassword", "RegistrationPage", true);

        InvalidCoroutine();
    }

    private IEnumerator RegistrationChangePasswordForget()
    {
        Transition("RegistrationChangePassword", "RegistrationForgetPassword", false);

        InvalidCoroutine();
        yield break;
    }

    private IEnumerator RegistrationBackToRegistration4()
    {
        Transition("RegistrationChangePassword", "RegistrationPage", true);

        InvalidCoroutine();
        yield break;
    }

    private IEnumerator ProfilePage()
    {
        System.GC.Collect();
        ShowLoadingSign(m_PageMoveDuration, m_SettingSize.x);
        Transition("TopPage", "ProfilePage", false);

        using (ApiConnectionBase api = new ApiConnectionBase("account/profile", "GET", null, "ProfilePage", ApiConnection.RETRY_MODE.NO_RETRY_AND_GOTO_TOP))
        {
            yield return api;
            HideLoadingSign();
            if (api.IsError())
            {
                ClenaupOnError();
                yield break;
            }

            int _Gender = api.GetJsonData().GetInt("sex", int.MaxValue, int.MaxValue);
            int _BirthYear = api.GetJsonData().GetInt("birthyear", int.MaxValue, int.MaxValue);
            string _Prefecture = api.GetJsonData().GetString("prefecture", string.Empty, null);
            string _Job = api.GetJsonData().GetString("job", string.Empty, null);
            string _Nickname = api.GetJsonData().GetString("nickname", string.Empty, null);

            m_GenderIndex = (_Gender >= 1 && _Gender <= 2) ? _Gender - 1 : 0;
            m_BirthYearIndex = (_BirthYear == int.MaxValue) ? (DateTime.Now.Year - 1990) : DateTime.Now.Year - _BirthYear;
            m_PrefectureIndex = 12;
            if (_Prefecture != null)
            {
                for (int i = 0; i < m_Prefectures.Length; i++)
                {
                    if (_Prefecture == m_Prefectures[i])
                    {
                        m_PrefectureIndex = i;
                        break;
                    }
                }
            }
            m_JobIndex = 0;
            if (_Job != null)
            {
                for (int i = 0; i < m_Jobs.Length; i++)
                {
                    if (_Job == m_Jobs[i])
                    {
                        m_JobIndex = i;
                        break;
                    }
                }
            }

            Transform _PageTransform = transform.Find("Mask/ProfilePage");
            UnityEngine.UI.Text _Text = _PageTransform.Find<Text>("GenderButton/Text");
            if (_Gender != int.MaxValue)
            {
                m_IsGenderSelect = true;
                _Text.text = m_Genders[m_GenderIndex];
                _Text.color = new Color(0f, 0f, 0f);
            }

            _Text = _PageTransform.Find<Text>("BornButton/Text");
            if (_BirthYear != int.MaxValue)
            {
                m_IsBirthYearSelect = true;
                _Text.text = (DateTime.Now.Year - m_BirthYearIndex).ToString();
                _Text.color = new Color(0f, 0f, 0f);
            }

            _Text = _PageTransform.Find<Text>("PrefectureButton/Text");
            if (_Prefecture != null && _Prefecture != string.Empty)
            {
                _Text.text = m_Prefectures[m_PrefectureIndex];
                _Text.color = new Color(0f, 0f, 0f);
            }

            _Text = _PageTransform.Find<Text>("JobButton/Text");
            if (_Job != null && _Job != string.Empty)
            {
                _Text.text = m_Jobs[m_JobIndex];
                _Text.color = new Color(0f, 0f, 0f);
            }

            UnityEngine.UI.InputField _NicknameInputField = _PageTransform.Find<InputField>("NicknameInputField");
            _NicknameInputField.onEndEdit.RemoveAllListeners();
            _NicknameInputField.onEndEdit.AddListener((a) =>
            {
                System.GC.Collect();
            });
            _NicknameInputField.onValueChanged.RemoveAllListeners();
            _NicknameInputField.onValueChanged.AddListener((str) =>
            {
                StringUtil.OnInputFieldValueChanged(str, _NicknameInputField);
            });


            if (_Nickname != null)
            {
                _NicknameInputField.text = _Nickname;
            }
        }



        InvalidCoroutine();
        LinkManager.instance.finishLink();
    }

    private IEnumerator ProfileGender()
    {
        m_ProfileIndex = 0;
        SetupProfileCarousel();
        InvalidCoroutine();
        yield break;
    }

    private IEnumerator ProfileBorn()
    {
        m_ProfileIndex = 1;
        SetupProfileCarousel();
        InvalidCoroutine();
        yield break;
    }

    private IEnumerator ProfilePrefecture()
    {
        m_ProfileIndex = 2;
        SetupProfileCarousel();
        InvalidCoroutine();
        yield break;
    }

    private IEnumerator ProfileJob()
    {
        m_ProfileIndex = 3;
        SetupProfileCarousel();
        InvalidCoroutine();
        yield break;
    }

    private IEnumerator ProfileNickname()
    {
        InvalidCoroutine();
        yield break;
    }
}
