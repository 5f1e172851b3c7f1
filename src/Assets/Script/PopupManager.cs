/*
 * Chains the startup popups of the magazine screen: an information popup, then a notice
 * confirmation, then the viewer bookmark dialog. Each showPopup call starts the first step whose
 * flag is still false and sets that flag. The dialogs' close or decline actions call showPopup
 * again, so the chain advances one step at a time. The flags are cleared only in Awake or through
 * the two properties.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PopupManager : MonoBehaviour
{
	private const string TAG = "PopupManager";

	private static PopupManager instance_;
	public static PopupManager instance {
		get{
			if ( instance_ == null )
			{
				GameObject obj = GameObject.Find("/System");
				
				if ( obj != null )
				{
					instance_ = obj.GetComponent<PopupManager>();
				}
			}
			return instance_;
		}
	}
	
	[System.Serializable]
	public class PopupStatus
	{
		public bool IsInformationRequested;
		public bool IsNoticeRequested;
	}

	public PopupStatus status;

	void Awake ()
	{
		instance_ = this;
		status.IsInformationRequested = false;
		status.IsNoticeRequested = false;
	}

	public bool InformationRequested { get{return status.IsInformationRequested;} set{status.IsInformationRequested = value;} }
	public bool NoticeRequested { get{return status.IsNoticeRequested;} set{status.IsNoticeRequested = value;} }

	/// <summary>
	/// True only while the current scene is in the MAGAZINE group and no web view is shown. The
	/// coroutines check it again after the response, so leaving the screen during a request ends
	/// the chain.
	/// </summary>
	private bool isReadyPopup() {
		if (LinkManager.IsSameSceneGroup(LinkManager.instance.getNowScene(),LinkManager.Scene.MAGAZINE) && !MainActivity.m_ShowWebView) {
			return true;
		}
		return false;
	}

	public void showPopup() {
		if (!isReadyPopup()) return;

		if (!status.IsInformationRequested) {
			status.IsInformationRequested = true;
			StartCoroutine(tryGetMagazineInformation());
		} else if (!status.IsNoticeRequested) {
			status.IsNoticeRequested = true;
			StartCoroutine(tryGetMagazineNotice());
		} else if (ViewerBookmarker.instance.isShowDialogViewerBookmark()) {
      ViewerBookmarker.instance.showDialogViewerBookmark();
    }
  }

  private IEnumerator tryGetMagazineNotice() {
    ModalLoadingSign.Show (false);
    using (MagazineNoticeConnection con = new MagazineNoticeConnection()) {
      yield return con;
      // A request error also ends the chain; an unread count of 0 skips straight to the next step.
      if (!con.IsError () && isReadyPopup()) {
        if (con.res.Notice.Number > 0 ) {
          CALLEVEL.GAManager.instance.sendScreenView("002_popup");
          SystemDialog.ShowDialogConfirm(new SystemDialog.DialogConfirm() {
            Text = string.Format("<size=100>{0}</size>\n\n未読のお知らせが{1}件あります。\nすぐに確認しますか？",con.res.Notice.Title, con.res.Notice.Number),
            ActionYes = () => {
              SystemDialog.HideWithCallback(()=>{
                ViewerBookmarker.unmark();
                // Accepting removes the viewer bookmark and opens the notice settings page instead
                // of continuing the chain.
                LinkManager.instance.launchActivity("magazinepocket://setting/notice", true);
              },true);
            },
            ActionNo = () => {
              SystemDialog.Hide();
              showPopup();
            }
          }, 400f, 700f);
        } else {
          showPopup();
        }
      }
    }
    ModalLoadingSign.Hide (false);
  }
  
  private IEnumerator tryGetMagazineInformation() {
    ModalLoadingSign.Show (false);
    using (MagazineInformationConnection con = new MagazineInformationConnection()) {
      yield return con;
      if (!con.IsError () && isReadyPopup()) {
        // An Id of 0 or less skips to the next step; otherwise closing the popup continues the
        // chain.
        if (con.res.Information.Id > 0 ) {
          ModalDialog.ShowDialogPopupView(new ModalDialog.DialogPopupView() {
            Comment = con.res.Information.Description,
            ImageUrl = con.res.Information.Image.Url,
            UrlScheme = con.res.Information.UrlScheme,
            ButtonName = con.res.Information.ApproveButton,
            PopupId = con.res.Information.Id,
            CloseAction = () => {
              showPopup();
            }
          });
        } else {
          showPopup();
        }
      }
    }
    ModalLoadingSign.Hide (false);
  }
}
