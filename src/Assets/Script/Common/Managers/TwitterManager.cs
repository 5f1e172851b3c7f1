using UnityEngine;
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
			StartCoroutine(FacebookManager.CheckAfterShareInfo(viewerLastAdapter, _EpisodeID));
		});
	}

	#endregion
}
