using UnityEngine;
using System.Collections;
using SWorker;

public class TwitterManager : MonoBehaviour {

	#region シェアボタン
	private string m_NoAccountTwitterMessage = "Twitterのアカウントが設定画面で登録されていません";

	public void PushTwitterButton(int _EpisodeID)
	{
		SocialWorker.PostTwitter(ViewerLastPageAdapter.getShareMessage(), string.Empty, string.Empty, (SocialWorkerResult result) => {
			if (result == SocialWorkerResult.NotAvailable) {
				ModalDialog.ShowDialogOk(new ModalDialog.DialogOk{ Text = m_NoAccountTwitterMessage });
				return;
			}
			ViewerLastPageAdapter viewerLastAdapter = new ViewerLastPageAdapter();
			StartCoroutine(viewerLastAdapter.SharePostApi(1));
			StartCoroutine(CheckAfterShareInfo(viewerLastAdapter, _EpisodeID));
		});
	}

	private IEnumerator CheckAfterShareInfo(ViewerLastPageAdapter _ViewerLastPageAdapter, int _EpisodeID)
	{
		using(var con = new ViewerFinishConnection(_EpisodeID)){
			yield return con;
			if (con.IsError()) {
				yield break;
			}

			//シェア情報更新
			_ViewerLastPageAdapter.setIsShareInfo(con.res.Share);
			// シェアボタンタップ可能化
			var _ShareButton = GameObject.Find ("view_share_button").GetComponent<RectTransform> ();
			_ViewerLastPageAdapter.changeShareButton (_ShareButton);
		}
	}
	#endregion
}
