/*
 * Routes every settings button id, whether from a tap, the back key or a deep link, to the
 * coroutine that handles it. Input is dropped while a double click is detected, the loading sign
 * animates, an action coroutine runs or a page slides. Named BUTTON values go through a switch,
 * while ids from 3000 upward select notice, help and data-clear items by numeric range. Also maps
 * pages and buttons to analytics names, and inserts the subscriber-only auto-download rows into
 * the top-page list.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using CALLEVEL;
using GA = CALLEVEL.GAManager;

public partial class Settings : MonoBehaviour
{
  /// <summary>
  /// Guards run in this order: double click, loading-sign tween, running action, page transition.
  /// Any one of them drops the request without queueing it.
  /// </summary>
  public void PushButton (int Id)
  {
    if (LinkManager.IsDoubleClickCheck ()) {
      return;
    }
    // The double-click state is cleared only after the check passes.
    LinkManager.ClearDoubleClickCheck ();

    if (IsAnimateLoadingSign ()) {
      return;
    }
    if (null != m_ProcessCoroutine) {
      return;
    }
    if (true == m_Transition) {
      return;
    }

    // Sent with IsExternalControl true, so only the sub-action names in the second switch of
    // SendGoogleAnalyticsButtonEvent can fire here. A tap on PROFILE_SAVE added through
    // AddButtonEvent sends nothing on its first call and "009_set_profile_save" here. A tap on
    // NOTIFY sends "009_set_unei" there and nothing here.
    SendGoogleAnalyticsButtonEvent (Id, true);

    switch (Id) {
    case (int)BUTTON.CLOSE:
      SettingsClose ();
      break;
    case (int)BUTTON.NOTIFY:
      ProcessCoroutine (SetupNotifyPage ());
      break;
    case (int)BUTTON.NOTIFY_BACK_TO_TOP:
      ProcessCoroutine (NotifyBackToTop ());
      break;
    case (int)BUTTON.NOTIFY_BACK_TO_NOTIFY:
      ProcessCoroutine (NotifyBackToNotify ());
      break;
    case (int)BUTTON.NOTIFY_RECEIVE:
      ProcessCoroutine (GetPointOnNotify ());
      break;
    case (int)BUTTON.INQUIRY:
      ProcessCoroutine (InquiryPage ());
      break;
    case (int)BUTTON.INQUIRY_ID:
      ProcessCoroutine (InqauiryIdPage ());
      break;
    case (int)BUTTON.SUBSCRIPTION:
      ProcessCoroutine (SubscriptionPage (false));
      break;
    case (int)BUTTON.SUBSCRIPTION_BUY:
      ProcessCoroutine (SubscriptionBuy ());
      break;
    case (int)BUTTON.SUBSCRIPTION_ABOUT:
      ProcessCoroutine (ShowWeb ("about/subscription", "SubscriptionPage", "SubscriptionAbout"));
      break;
    case (int)BUTTON.SUBSCRIPTION_RESTORE:
      ProcessCoroutine (SubscriptionRestore ());
      break;
    case (int)BUTTON.SUBSCRIPTION_BACK_TO_TOP:
      ProcessCoroutine (SubscriptionBackToTop ());
      break;
    case (int)BUTTON.SUBSCRIPTION_BACK_TO_SUBSCRIPTION:
      ProcessCoroutine (HideWeb ("SubscriptionAbout", "SubscriptionPage"));
      break;
    case (int)BUTTON.SUBSCRIPTION_GOTO_SETTING_APP:
      ProcessCoroutine (SubscriptionGotoSettingApp ());
      break;
    case (int)BUTTON.PAYMENT:
      ProcessCoroutine (PaymentPage ());
      break;
    case (int)BUTTON.PAYMENT_SUBSCRIPTION:
      ProcessCoroutine (PaymentSubscription ());
      break;
    case (int)BUTTON.PAYMENT_BUY:
      ProcessCoroutine (PaymentBuy ());
      break;
    case (int)BUTTON.PAYMENT_POINT:
      ProcessCoroutine (PaymentPoint ());
      break;
    case (int)BUTTON.PAYMENT_BACK_TO_TOP:
      ProcessCoroutine (PaymentBackToTop ());
      break;
    case (int)BUTTON.POINT_INFO:
      ProcessCoroutine (PointInfoPage ());
      break;
    case (int)BUTTON.POINT_INFO_BACK_TO_TOP:
      ProcessCoroutine (PointInfoBackToTop ());
      break;
    case (int)BUTTON.REGISTRATION:
      ProcessCoroutine (RegistrationPage (false));
      break;
    case (int)BUTTON.REGISTRATION_REGIST:
      ProcessCoroutine (RegistrationRegist ());
      break;
    case (int)BUTTON.REGISTRATION_PRIVACY_POLICY:
      ProcessCoroutine (ShowWeb ("privacy", "RegistrationPage", "RegistrationPrivacyPolicy"));
      break;
    case (int)BUTTON.REGISTRATION_LOGIN:
      ProcessCoroutine (RegistrationLogin ());
      break;
    case (int)BUTTON.REGISTRATION_LOGIN2:
      ProcessCoroutine (RegistrationLogin2 ());
      break;
    case (int)BUTTON.REGISTRATION_FORGET_PASSWORD:
      ProcessCoroutine (RegistrationForgetPassword ());
      break;
    case (int)BUTTON.REGISTRATION_SUBMIT_PASSWORD:
      ProcessCoroutine (RegistrationSubmitPassword ());
      break;
    case (int)BUTTON.REGISTRATION_BACK_TO_REGISTRATION:
      ProcessCoroutine (RegistrationBackToRegistration ());
      break;
    case (int)BUTTON.REGISTRATION_BACK_TO_LOGIN:
      ProcessCoroutine (RegistrationBackToLogin ());
      break;
    case (int)BUTTON.REGISTRATION_BACK_TO_REGISTRATION2:
      ProcessCoroutine (HideWeb ("RegistrationPrivacyPolicy", "RegistrationPage"));
      break;
    case (int)BUTTON.REGISTRATION_BACK_TO_TOP:
      ProcessCoroutine (RegistrationBackToTop ());
      break;
    case (int)BUTTON.REGISTRATION_LOGOUT1:
      ProcessCoroutine (RegistrationLogout (0));
      break;
    case (int)BUTTON.REGISTRATION_LOGOUT2:
      ProcessCoroutine (RegistrationLogout (1));
      break;
    case (int)BUTTON.REGISTRATION_LOGOUT3:
      ProcessCoroutine (RegistrationLogout (2));
      break;
    case (int)BUTTON.REGISTRATION_RESIGN:
      ProcessCoroutine (RegistrationResign ());
      break;
    case (int)BUTTON.REGISTRATION_CHANGE_MAIL_ADDRESS:
      // Mail-address and password changes start only for a logged-in user; otherwise the tap does
      // nothing.
      if (UserManager.isLoggedIn ()) {
        ProcessCoroutine (RegistrationChangeMailAddress ());
      }
      break;
    case (int)BUTTON.REGISTRATION_CHANGE_PASSWORD:
      if (UserManager.isLoggedIn ()) {
        ProcessCoroutine (RegistrationChangePassword ());
      }
      break;
    case (int)BUTTON.REGISTRATION_BACK_TO_REGISTRATION3:
      ProcessCoroutine (RegistrationBackToRegistration3 ());
      break;
    case (int)BUTTON.REGISTRATION_CHANGE_MAIL_ADDRESS_OK:
      ProcessCoroutine (RegistrationChangeMailAddressOk ());
      break;
    case (int)BUTTON.REGISTRATION_CHANGE_PASSWORD_OK:
      ProcessCoroutine (RegistrationChangePasswordOk ());
      break;
    case (int)BUTTON.REGISTRATION_CHANGE_PASSWORD_FORGET:
      ProcessCoroutine (RegistrationChangePasswordForget ());
      break;
    case (int)BUTTON.REGISTRATION_BACK_TO_REGISTRATION4:
      ProcessCoroutine (RegistrationBackToRegistration4 ());
      break;
    case (int)BUTTON.PROFILE:
      ProcessCoroutine (ProfilePage ());
      break;
    case (int)BUTTON.PROFILE_GENDER:
      ProcessCoroutine (ProfileGender ());
      break;
    case (int)BUTTON.PROFILE_BORN:
      ProcessCoroutine (ProfileBorn ());
      break;
    case (int)BUTTON.PROFILE_PREFECTURE:
      ProcessCoroutine (ProfilePrefecture ());
      break;
    case (int)BUTTON.PROFILE_JOB:
      ProcessCoroutine (ProfileJob ());
      break;
    case (int)BUTTON.PROFILE_NICKNAME:
      ProcessCoroutine (ProfileNickname ());
      break;
    case (int)BUTTON.PROFILE_SAVE:
      ProcessCoroutine (ProfileSave ());
      break;
    case (int)BUTTON.PROFILE_BACK_TO_TOP:
      ProcessCoroutine (ProfileBackToTop ());
      break;
    case (int)BUTTON.PROFILE_NEXT:
      ProcessCoroutine (ProfileNext ());
      break;
    case (int)BUTTON.PROFILE_DECIDE:
      ProcessCoroutine (ProfileDecide ());
      break;
    case (int)BUTTON.PUSH_NOTIFICATION:
      ProcessCoroutine (PushNotificationPage (false));
      break;
    case (int)BUTTON.PUSH_NOTIFICATION_BACK_TO_TOP:
      ProcessCoroutine (PushNotificationBackToTop ());
      break;
    case (int)BUTTON.DATA_CLEAR:
      ProcessCoroutine (DataClearPage (false));
      break;
    case (int)BUTTON.DATA_CLEAR_BACK_TO_TOP:
      ProcessCoroutine (DataClearBackToTop ());
      break;
    case (int)BUTTON.DATA_CLEAR_SUM:
      ProcessCoroutine (DataClearSum ());
      break;
    case (int)BUTTON.HELP:
      ProcessCoroutine (HelpPage ());
      break;
    case (int)BUTTON.HELP_BACK_TO_TOP:
      ProcessCoroutine (HelpPageBackToTop ());
      break;
    case (int)BUTTON.TERM_OF_SERVICE:
      ProcessCoroutine (ShowWeb ("rule", "TopPage", "TermOfServicePage"));
      break;
    case (int)BUTTON.TERM_OF_SERVICE_BACK_TO_TOP:
      ProcessCoroutine (HideWeb ("TermOfServicePage", "TopPage"));
      break;
    case (int)BUTTON.PRIVACY:
      ProcessCoroutine (ShowWeb ("privacy", "TopPage", "PrivacyPolicyPage"));
      break;
    case (int)BUTTON.PRIVACY_BACK_TO_TOP:
      ProcessCoroutine (HideWeb ("PrivacyPolicyPage", "TopPage"));
      break;
    case (int)BUTTON.TRADING_INFO:
      ProcessCoroutine (ShowWeb ("transaction", "TopPage", "TradingLawPage"));
      break;
    case (int)BUTTON.TRADING_INFO_BACK_TO_TOP:
      ProcessCoroutine (HideWeb ("TradingLawPage", "TopPage"));
      break;
    case (int)BUTTON.SETTLEMENT_INFO:
      ProcessCoroutine (ShowWeb ("settlement", "TopPage", "SettlementLowPage"));
      break;
    case (int)BUTTON.SETTLEMENT_INFO_BACK_TO_TOP:
      ProcessCoroutine (HideWeb ("SettlementLowPage", "TopPage"));
      break;
    case (int)BUTTON.ABOUT:
      ProcessCoroutine (AboutPage ());
      break;
    case (int)BUTTON.ABOUT_BACK_TO_TOP:
      ProcessCoroutine (AboutBackToTop ());
      break;
    }

    // Range ids are checked after the switch. 3000–4999 is converted by NotifyButtonToNoticeId
    // before opening a notice, for example 3002 → SetupNotifyInfo(NotifyButtonToNoticeId(3002)).
    // 5000–5999 goes to ViewHelpItem unchanged. Everything from 6000 up, with no upper bound, goes
    // to DataClearItem.
    if (3000 <= Id && Id < 5000) {
      ProcessCoroutine (SetupNotifyInfo (NotifyButtonToNoticeId (Id)));
    }
    else if (5000 <= Id && Id < 6000) {
      ProcessCoroutine (ViewHelpItem (Id));
    }
    else if (6000 <= Id) {
      ProcessCoroutine (DataClearItem (Id));
    }
  }

  /// <summary>
  /// The back key passes a button id as user data, so it goes through the same guards as a tap.
  /// </summary>
  void BackKeyCallback (int UserData)
  {
    PushButton (UserData);
  }

  /// <summary>
  /// Called by Transition with the destination page. Pages missing from the switch, such as the web
  /// sub-pages, send no screen view.
  /// </summary>
  private void SendGoogleAnalyticsViewScene (string SceneName)
  {
    string AnalyticsScreenName = string.Empty;
    switch (SceneName) {
    case "TopPage":         AnalyticsScreenName = "009_set";                break;
    case "NotifyPage":      AnalyticsScreenName = "009_set_unei";           break;
    case "AboutPage":       AnalyticsScreenName = "009_set_appli";          break;
    case "SettlementLowPage": AnalyticsScreenName = "009_set_shikinkessai"; break;
    case "DataClearPage":   AnalyticsScreenName = "009_set_data";           break;
    case "TradingLawPage":  AnalyticsScreenName = "009_set_tokutei";        break;
    case "PrivacyPolicyPage": AnalyticsScreenName = "009_set_ppolicy";      break;
    case "ProfilePage":     AnalyticsScreenName = "009_set_profile";        break;
    case "HelpPage":        AnalyticsScreenName = "009_set_help";           break;
    case "PointInfoPage":   AnalyticsScreenName = "009_set_pointuchiwake";  break;
    case "RegistrationPage":AnalyticsScreenName = "009_set_userinfo";       break;
    case "SubscriptionPage":AnalyticsScreenName = "009_set_teiki";          break;
    }
    if (AnalyticsScreenName != string.Empty) {
      GA.instance.sendScreenView (AnalyticsScreenName);
    }
  }

  /// <summary>
  /// IsExternalControl picks the name table. false is the top-page entry names, used by
  /// AddButtonEvent; true is the in-page action names, used by PushButton. An id with no entry
  /// sends nothing.
  /// </summary>
  private void SendGoogleAnalyticsButtonEvent (int Id, bool IsExternalControl = false)
  {
    string AnalyticsScreenName = string.Empty;
    if (!IsExternalControl) {
      switch (Id) {
      case (int)BUTTON.NOTIFY:              AnalyticsScreenName = "009_set_unei";         break;
      case (int)BUTTON.ABOUT:               AnalyticsScreenName = "009_set_appli";        break;
      case (int)BUTTON.SETTLEMENT_INFO:     AnalyticsScreenName = "009_set_shikinkessai"; break;
      case (int)BUTTON.DATA_CLEAR:          AnalyticsScreenName = "009_set_data";         break;
      case (int)BUTTON.TRADING_INFO:        AnalyticsScreenName = "009_set_tokutei";      break;
      case (int)BUTTON.PUSH_NOTIFICATION:   AnalyticsScreenName = "009_set_push";         break;
      case (int)BUTTON.PRIVACY:             AnalyticsScreenName = "009_set_ppolicy";      break;
      case (int)BUTTON.PROFILE:             AnalyticsScreenName = "009_set_profile";      break;
      case (int)BUTTON.HELP:                AnalyticsScreenName = "009_set_help";         break;
      case (int)BUTTON.POINT_INFO:          AnalyticsScreenName = "009_set_pointuchiwake";break;
      case (int)BUTTON.REGISTRATION:
        AnalyticsScreenName = "009_set_userinfo";
        break;
      case (int)BUTTON.INQUIRY:             AnalyticsScreenName = "009_set_otoiawase";    break;
      case (int)BUTTON.INQUIRY_ID:          AnalyticsScreenName = "009_set_otoiawaseID";  break;
      case (int)BUTTON.PAYMENT:             AnalyticsScreenName = "009_set_rireki";       break;
      case (int)BUTTON.SUBSCRIPTION:        AnalyticsScreenName = "009_set_teiki";        break;
      }
      // In the top-level path, any id of 6000 or more reports as a data-delete event, whatever the
      // switch chose.
      if (6000 <= Id) {
        AnalyticsScreenName = "009_set_data_delete";
      }
    }
    else {
      switch (Id) {
      case (int)BUTTON.PROFILE_SAVE:            AnalyticsScreenName = "009_set_profile_save";   break;
      case (int)BUTTON.PAYMENT_SUBSCRIPTION:    AnalyticsScreenName = "009_set_rireki_teiki";   break;
      case (int)BUTTON.PAYMENT_BUY:             AnalyticsScreenName = "009_set_rireki_kounyu";  break;
      case (int)BUTTON.PAYMENT_POINT:           AnalyticsScreenName = "009_set_rireki_point";   break;
      case (int)BUTTON.SUBSCRIPTION_BUY:        AnalyticsScreenName = "009_set_teiki_kodoku";   break;
      case (int)BUTTON.SUBSCRIPTION_RESTORE:    AnalyticsScreenName = "009_set_teiki_fukugen";  break;
      }
    }
    if (AnalyticsScreenName != string.Empty) {
      GA.instance.sendEvent (AnalyticsScreenName);
    }
  }

  /// <summary>
  /// Idempotent: the original list has HELP at index 17 after the spacer at 16. After one insertion
  /// index 17 holds AUTO_DOWNLOAD, so later calls return early. The four rows inserted are two
  /// toggle rows (type 3, last argument 2 and 3), a zero-height spacer and a 100-high description
  /// row. HELP moves to index 21.
  /// </summary>
  private void AddTopPageItems ()
  {
    if (BUTTON.AUTO_DOWNLOAD == m_ButtonDescs[17].Id) {
      return;
    }

    m_ButtonDescs.Insert (17, new ButtonDesc(BUTTON.AUTO_DOWNLOAD,  3, "自動ダウンロード",                    m_Stride1, 2));
    m_ButtonDescs.Insert (18, new ButtonDesc(BUTTON.ENABLE_ON_WIFI, 3, "WiFi接続時のみ有効",                 m_Stride1, 3));
    m_ButtonDescs.Insert (19, new ButtonDesc(BUTTON.INVALID,        0, string.Empty,                        0,         0));
    m_ButtonDescs.Insert (20, new ButtonDesc(BUTTON.INVALID,        4, "定期購読者は,最新号を自動的にダウンロードします",      m_Stride3, 0));
  }
}
