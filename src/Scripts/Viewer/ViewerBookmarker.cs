using UnityEngine;

/// <summary>
/// ビューアで読んでいた場所(雑誌、エピソード、ページ)を覚えて、次回に続きから読めるようにする
/// </summary>
public class ViewerBookmarker
{
	private const string KEY_MAGAZINE_ID = "ViewerBookmarkerMagazineId";
	private const string KEY_EPISODE_ID = "ViewerBookmarkerEpisodeId";
	private const string KEY_PAGE = "ViewerBookmarkerPage";

	//静的にインスタンスを持つ
	private static ViewerBookmarker instance_ = null;

	//インスタンスを取得する
	public static ViewerBookmarker instance
	{
		get
		{
			if (instance_ == null)
			{
				instance_ = new ViewerBookmarker();
			}
			return instance_;
		}
	}

	// 読んでいる場所を覚える
	public void mark(int magazineId, int episodeId, int page)
	{
		PlayerPrefs.SetInt(KEY_MAGAZINE_ID, magazineId);
		PlayerPrefs.SetInt(KEY_EPISODE_ID, episodeId);
		PlayerPrefs.SetInt(KEY_PAGE, page);
		PlayerPrefs.Save();
	}

	// 忘れる
	public static void unmark()
	{
		instance.mark(0, 0, 0);
	}

	public bool isShowDialogViewerBookmark()
	{
		return PlayerPrefs.GetInt(KEY_EPISODE_ID, 0) != 0;
	}

	// 続きから読むか聞く
	public void showDialogViewerBookmark()
	{
		int magazineId = PlayerPrefs.GetInt(KEY_MAGAZINE_ID, 0);
		int episodeId = PlayerPrefs.GetInt(KEY_EPISODE_ID, 0);
		int page = PlayerPrefs.GetInt(KEY_PAGE, 0);

		ModalDialog.ShowDialogViewerBookmarker(new ModalDialog.DialogViewerBookmarker() {
			ButtonAction = () => {
				ModalDialog.Hide();
				LinkManager.instance.LaunchViewer(magazineId, episodeId, true, page);
			},
			CloseAction = () => {
				unmark();
				ModalDialog.Hide();
			},
		});
	}
}
