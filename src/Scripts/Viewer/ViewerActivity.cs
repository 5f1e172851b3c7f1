using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using CALLEVEL;

/// <summary>
/// 誌面ビューアのアクティビティ
/// </summary>
public class ViewerActivity : MonoBehaviour
{
	public const string TEX_GROUP_NAME = "TexViewerActivity";

	// 起動時のスライドイン時間
	public float createEasingNum = 0.3f;
	private float navigationsEasingNum = 0.2f;

	private Carousel m_Carousel;		// ページ(最後は最終ページ)
	private Transform m_Menu;			// タップで出し入れするメニュー
	private Transform m_ScrollView;		// フッターのエピソード一覧

	private ViewerMagazineConnection.Response m_Res;
	private ViewerMagazineConnection.Episode m_Episode;
	private int m_MagazineId;
	private int m_EpisodeId;
	private int m_PageIndex;
	private bool m_IsLastPageLoaded;

	private FooterEpisodeListAdapter m_FooterAdapter = new FooterEpisodeListAdapter();
	private FooterEpisodeListAdapter.CellInfoViewData m_FooterViewData;
	private ViewerLastPageAdapter m_LastPageAdapter = new ViewerLastPageAdapter();
	private ViewerLastPageAdapter.CellInfoViewData m_LastPageViewData;

	void Awake()
	{
		m_Carousel = transform.Find("MagazineCarousel").GetComponent<Carousel>();
		m_Menu = transform.Find("Menu");
		m_ScrollView = m_Menu.Find("Footer/ScrollView");
		m_Menu.Find("ButtonBack").GetComponent<Button>().onClick.AddListener(OnClickBack);
		m_Menu.Find("ButtonSideView").GetComponent<Button>().onClick.AddListener(OnClickSideView);
	}

	//----------------------------------------------------
	// 起動
	//----------------------------------------------------
	public void onCreate(int magazineId, int episodeId, int page)
	{
		setBackKey();
		Constant.Static.RtrsCanvas.GetComponent<CanvasScalerController>().SetUpRotate((bool isLandScape, Vector2 size, float barSize) => {
			if (m_Res != null) {
				setupPages(m_PageIndex);
			}
		});
		load(magazineId, episodeId, page);
	}

	public void setBackKey()
	{
		LinkManager.instance.SetPushBackKeyCallback(() => {
			Close();
		});
	}

	public void setEnableRotate(bool _CanRotate)
	{
		Constant.Static.RtrsCanvas.GetComponent<CanvasScalerController>().SetEnableRotate(_CanRotate);
	}

	// 閉じるボタン
	public void OnClickBack()
	{
		LinkManager.DoubleClickCheck(() => {
			Close();
			LinkManager.instance.SetActivityEnd(false, false);
		});
	}

	// 作品のサイドビューボタン
	public void OnClickSideView()
	{
		LinkManager.DoubleClickCheck(() => {
			LinkManager.instance.execActivity(LinkManager.Scene.VIEWER_SIDE_VIEW, m_Episode != null ? m_Episode.titleId : 0, null, m_MagazineId, m_Res.magazineBadge, m_Res.isAlone ? 1 : 0);
		});
	}

	// 購入後にビューアへ移らなかった場合
	public void setPurchasedEpisodeId(int episodeId)
	{
		ViewerMagazineConnection.Episode episode = findEpisode(episodeId);
		if (episode != null) {
			episode.isAvailable = true;
		}
	}

	// シェアで特権ポイントを獲得した
	public void showPrivillegePoint(int point)
	{
		RectTransform privilegepoint = PrefabUtil.FindOrCreate<RectTransform>("prefab/view_privilegepoint", transform, false);
		privilegepoint.FindChild("Label").GetComponent<Text>().text = (string)(StringBufferTemporary.Sbt.small + "+" + point + "ポイント獲得しました");
		privilegepoint.SetSiblingIndex(1);
		privilegepoint.gameObject.SetActive(true);
		privilegepoint.DOAnchorPosY(-270f, navigationsEasingNum).SetEase(Ease.InOutExpo).OnComplete(() => {
			privilegepoint.DOAnchorPosY(0f, navigationsEasingNum).SetDelay(1f).SetEase(Ease.InOutExpo).OnComplete(() => {
				Destroy(privilegepoint.gameObject);
			});
		});
	}

	//----------------------------------------------------
	// 読み込み
	//----------------------------------------------------
	private void load(int magazineId, int episodeId, int page)
	{
		StopAllCoroutines();
		StartCoroutine(LoadMagazine(magazineId, episodeId, page));
	}

	private IEnumerator LoadMagazine(int magazineId, int episodeId, int page)
	{
		ModalLoadingSign.Show(false);

		// エピソードだけの指定は雑誌を調べる
		if (magazineId == 0) {
			using (ViewerMagazineEpisodeConnection con = new ViewerMagazineEpisodeConnection(episodeId)) {
				yield return con;
				if (con.IsError()) {
					ModalLoadingSign.Hide(false);
					yield break;
				}
				if (!con.res.isAvailable) {
					ModalLoadingSign.Hide(false);
					LinkManager.instance.LaunchViewer(0, episodeId, false);
					yield break;
				}
				magazineId = con.res.magazine.id;
			}
		}

		using (ViewerMagazineConnection con = new ViewerMagazineConnection(magazineId, episodeId)) {
			yield return con;
			if (con.IsError()) {
				ModalLoadingSign.Hide(false);
				yield break;
			}
			Clear();
			m_Res = con.res;
		}
		m_MagazineId = m_Res.magazineID;
		m_EpisodeId = m_Res.episodeID;
		m_Episode = findEpisode(m_EpisodeId);
		ModalLoadingSign.Hide(false);

		// 未購入は購入へ
		if (m_Episode != null && !m_Episode.isAvailable) {
			LinkManager.instance.LaunchViewer(m_MagazineId, m_EpisodeId, false);
			yield break;
		}

		setupPages(page);
		setupFooter();

		// 閲覧を送る
		using (ViewerEpisodeConnection con = new ViewerEpisodeConnection(m_EpisodeId)) {
			yield return con;
			if (!con.IsError() && con.res != null && con.res.gainPoint > 0) {
				TutorialManager.instance.GainPoint = con.res.gainPoint;
			}
		}
		if (NoahManager.instance != null) {
			NoahManager.instance.commitViewEpisode(m_EpisodeId);
		}

		// 初回チュートリアル
		if (TutorialManager.shouldViewerTutorial()) {
			PrefabUtil.Create<TutorialManagerEx>("prefab/activity_tutorial_ex", Constant.Static.RtrsCanvasTop, false);
			TutorialManagerEx.Instance.Show(TutorialManagerEx.TutorialType.FIRST_VIEWER);
			TutorialManager.instance.hideViewer();
		}
	}

	private void setupPages(int page)
	{
		Vector2 size = Constant.Static.RtrsCanvas.sizeDelta;
		List<string> objects = new List<string>();
		for (int i = 0; i < m_Res.pages.Count; i++) {
			objects.Add(m_Res.pages[i].imageUrl);
		}
		objects.Add("prefab/view_lastpage");

		m_Carousel.DestoryObjects();
		m_Carousel.m_Mode = Carousel.MODE.NOLOOP_RIGHTSIDE;
		m_Carousel.m_Indicator = false;
		m_Carousel.m_PageConstraint = true;
		m_Carousel.m_FlickSensitivity = 4.0f;
		m_Carousel.m_ClickUpCallback = (Carousel _Carousel, BaseEventData bed) => {
			m_Menu.gameObject.SetActive(!m_Menu.gameObject.activeSelf);
		};
		m_Carousel.m_IndexChangedCallback = (Carousel _Carousel, int indexDiff) => {
			OnPageChanged(_Carousel.m_SelectedIndex);
		};
		m_Carousel.LoadObjects(objects.ToArray(), size.x, size.x, size.y, 0, TEX_GROUP_NAME);
		m_Carousel.SetPosition(0, 0);
		m_Carousel.SetSize(size.x, size.y);

		m_IsLastPageLoaded = false;
		m_Carousel.JumpToPageIndex(page, true);
		OnPageChanged(m_Carousel.m_SelectedIndex);
	}

	private void setupFooter()
	{
		m_FooterViewData = new FooterEpisodeListAdapter.CellInfoViewData();
		m_FooterViewData.selectedEpisodeIndex = m_Res.episodes.IndexOf(m_Episode);
		m_FooterViewData.scrollView = m_ScrollView.GetComponent<RectTransform>();
		m_FooterViewData.sRect = m_ScrollView.GetComponent<ScrollRect>();
		m_FooterViewData.scrollContent = m_ScrollView.Find("ScrollContent").GetComponent<RectTransform>();
		m_FooterViewData.prefabEpisode = Resources.Load<GameObject>("prefab/view_footer_episode");
		m_FooterViewData.prefabEpisodeContents = Resources.Load<GameObject>("prefab/view_footer_episode_contents");
		m_FooterViewData.OnClick = (int episodeId, int titleId) => {
			changeEpisode(episodeId);
		};
		m_FooterAdapter.setEpisodes(m_Res.episodes, ref m_FooterViewData);
	}

	private void OnPageChanged(int index)
	{
		m_PageIndex = index;
		ViewerBookmarker.instance.mark(m_MagazineId, m_EpisodeId, index);

		// 最終ページ
		if (index == m_Res.pages.Count && !m_IsLastPageLoaded) {
			m_IsLastPageLoaded = true;
			StartCoroutine(LoadLastPage());
		}
	}

	private IEnumerator LoadLastPage()
	{
		using (ViewerFinishConnection con = new ViewerFinishConnection(m_EpisodeId)) {
			yield return con;
			if (con.IsError()) {
				m_IsLastPageLoaded = false;
				yield break;
			}
			m_LastPageViewData = new ViewerLastPageAdapter.CellInfoViewData();
			m_LastPageViewData.episodeId = m_EpisodeId;
			m_LastPageViewData.titleId = m_Episode != null ? m_Episode.titleId : 0;
			m_LastPageViewData.nextEpisodeId = con.res.NextEpisode.Id;
			m_LastPageViewData.magazineType = m_Res.magazineType;
			m_LastPageViewData.item = m_Carousel.getObjects()[m_Res.pages.Count].GetComponent<RectTransform>();
			m_LastPageViewData.viewCell = m_LastPageViewData.item.GetComponent<ViewCell>();
			m_LastPageViewData.prefabLastPage = Resources.Load<GameObject>("prefab/view_lastpage_contents");
			m_LastPageViewData.OnReadNext = changeEpisode;
			m_LastPageAdapter.setLastPage(con.res, ref m_LastPageViewData);
		}
	}

	// 別のエピソードへ
	private void changeEpisode(int episodeId)
	{
		ViewerMagazineConnection.Episode episode = findEpisode(episodeId);
		if (episode != null && !episode.isAvailable) {
			LinkManager.instance.LaunchViewer(m_MagazineId, episodeId, false);
			return;
		}
		load(episode != null ? m_MagazineId : 0, episodeId, 0);
	}

	private ViewerMagazineConnection.Episode findEpisode(int episodeId)
	{
		if (m_Res == null) {
			return null;
		}
		return m_Res.episodes.Find(e => e.id == episodeId);
	}

	//----------------------------------------------------
	// 終了
	//----------------------------------------------------
	private void Clear()
	{
		if (m_LastPageViewData.viewCell != null) {
			m_LastPageViewData.viewCell.DestroyRawImages();
		}
		m_LastPageAdapter.Close(m_LastPageViewData);
		m_FooterAdapter.Close(m_FooterViewData);
		m_Carousel.DestoryObjects();
		NetworkRequest.ApiDelete(TEX_GROUP_NAME);
	}

	private void Close()
	{
		StopAllCoroutines();
		ViewerBookmarker.unmark();
		Constant.Static.RtrsCanvas.GetComponent<CanvasScalerController>().EndScreenRotate();
		Clear();
		GetComponent<RectTransform>().DOAnchorPosY(-Constant.Static.RtrsCanvas.sizeDelta.y, createEasingNum).SetEase(Ease.InOutExpo).OnComplete(() => {
			Destroy(gameObject);
		});
		ReviewRequester.showDialogRequestReview();
	}
}
