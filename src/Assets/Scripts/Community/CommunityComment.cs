/*
 * Shows a community's comment thread in a sliding side panel. The panel is a singleton made by
 * Create and filled by onCreate, which loads the community header and the first comment page in
 * tryLoadComment. The list adapter draws the pages, and collectPosition records each comment's
 * vertical position by sequence number. Later pages arrive either from the scroll view's auto-load
 * event or from tryCommentJump, which keeps loading until a referenced reply number is known.
 * Clear resets the shared state: responses, loaded-cursor list, position map, thumbnail and cells.
 * A reload runs Clear before fetching again, and closing the panel runs it too.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using DG.Tweening;

public class CommunityComment : MonoBehaviour 
{
	/// <summary>
	/// Only one panel exists at a time; Create replaces it, so any reference taken from Instance
	/// before a Create call points at the destroyed copy.
	/// </summary>
	private static CommunityComment instance = null;
	public static CommunityComment Instance
	{
		get{ return CommunityComment.instance; }
	}
	/// <summary>
	/// DestroyImmediate removes the old panel in the same frame, so FindOrCreate under the Top
	/// canvas node makes a fresh one and does not return the dying one.
	/// </summary>
	public static void Create()
	{
		if (CommunityComment.instance != null)
			GameObject.DestroyImmediate(CommunityComment.instance.gameObject);
        Transform topObject = GameObject.Find("Main Camera/Canvas/Top").GetComponent<Transform>();
		CommunityComment.instance = PrefabUtil.FindOrCreate<CommunityComment>("prefab/activity_community_comment", topObject, false);
	}
	
	private RectTransform TrsCommunity;
	private Transform TrsScrollView;
	private Transform TrsScrollContent;
	private GameObject PrefabViewComment;
	private GameObject PrefabViewCommentMy;
	private GameObject PrefabViewCommentEmpty;

	private CommunityViewConnection.Response communityRes = null;
	/// <summary>
	/// Holds only the most recently fetched comment page; each auto-load or jump step overwrites
	/// it, and its last comment is used as the paging cursor.
	/// </summary>
	private CommunityCommentConnection.Response commentRes = null;
	private CommunityCommentAdapter CommunityCommentAdapter = null;
	private CommunityCommentAdapter.CellInfoViewData communityListCellViewData;

	[ShowOnly]
	public bool isMenuOpen;
	/// <summary>
	/// Comment ids already used as paging cursors; a cursor is added before its request runs, so
	/// each page is requested at most once until Clear rebuilds the list.
	/// </summary>
	private List<int> autoLoadedCommentId;
	/// <summary>
	/// Maps comment SeqNo to the content's Y position, built up across every page loaded since the
	/// last Clear; it stays null until the first Clear.
	/// </summary>
	private Dictionary<int, float> positionList;
	/// <summary>
	/// Valid only while isSetThumbnailRawImage is true; both Clear and OnDestroy unload it and
	/// reset the flag, so the texture is released once.
	/// </summary>
	private ulong mThumbnailRawImageHandler;
		
	private bool isSetThumbnailRawImage = false;
	/// <summary>
	/// Set once cells have been rendered, so Clear and OnDestroy destroy cell objects only after
	/// the adapter has been given the content transform.
	/// </summary>
	private bool isSetScrollContent = false;

	private int nowCommunityId;

	/// <summary>
	/// SeqNo to scroll back to after a jump; 0 means there is no return point, so a SeqNo of 0
	/// cannot be stored as one.
	/// </summary>
	private int returnResNo = 0;

	/// <summary>
	/// Scroll view size and position captured at the end of Awake, after the tablet adjustments, as
	/// the base for the tablet layout in OnClickMenuOpen.
	/// </summary>
	Vector2 scrollViewSize;
	Vector2 scrolLViewAnchoredPosition;
	RectTransform rtrs;
	/// <summary>
	/// Closed X position of the panel; the phone slide animates between this and 0.
	/// </summary>
	float defaultSideMenuPosX;

	private bool isTablet;

	/// <summary>
	/// Caches transforms and prefabs, wires every button and applies tablet layout offsets. The
	/// scroll view size is read only after those offsets, so later layout code starts from the
	/// adjusted values.
	/// </summary>
	void Awake()
	{
		this.isMenuOpen = false;
		this.isTablet = Util.isTablet();
		
		Transform base_Transform = this.transform;
		this.TrsScrollView = base_Transform.Find("Panel/ScrollView");
		this.TrsScrollContent = base_Transform.Find("Panel/ScrollView/ScrollContent");
		this.PrefabViewComment = Resources.Load<GameObject>("prefab/view_community_comment");
		this.PrefabViewCommentMy = Resources.Load<GameObject>("prefab/view_community_comment_my");
		this.PrefabViewCommentEmpty = Resources.Load<GameObject>("prefab/view_community_comment_empty");

		// メニュー
		rtrs = base_Transform.Find("Panel").GetComponent<RectTransform>();
		defaultSideMenuPosX = rtrs.anchoredPosition.x;

		Button btn = rtrs.Find("CloseButton").GetComponent<Button>();
		btn.onClick.RemoveAllListeners();
		// Each handler goes through DoubleClickCheck so a rapid second tap does not run the action
		// twice; RemoveAllListeners keeps a re-run of Awake from stacking handlers.
		btn.onClick.AddListener( () =>
		{
			LinkManager.DoubleClickCheck( () => 
			{
				this.OnClickMenuClose();
			} );
		} );

		btn = rtrs.Find("CommunityInfo/TitleButton").GetComponent<Button>();
		btn.onClick.RemoveAllListeners();
		btn.onClick.AddListener( () =>
		{
			LinkManager.DoubleClickCheck( () => 
			{
				OnClickSelectTitle();
			} );
		} );

		btn = rtrs.Find("CommunityInfo/ShareButton").GetComponent<Button>();
		btn.onClick.RemoveAllListeners();
		btn.onClick.AddListener( () =>
		{
			LinkManager.DoubleClickCheck( () => 
			{
				OnClickSelectShare();
			} );
		} );
		
		// ブラックメニューを閉じるボタン
		btn = rtrs.Find("Footer").GetComponent<Button>();
		btn.onClick.RemoveAllListeners();
		btn.onClick.AddListener( () =>
		{
			LinkManager.DoubleClickCheck( () => 
			{
				OnClickFooter();
			} );
		} );
		
		btn = rtrs.Find<Button> ("FooterRes/BtnReturn");
		btn.onClick.RemoveAllListeners();
		btn.onClick.AddListener( () =>
		{
			LinkManager.DoubleClickCheck( () =>
			{
				// Returns to the position saved by the first jump, then clears returnResNo so the
				// next jump can store a new return point.
				this.TrsScrollContent.GetComponent<RectTransform> ().SetAnchoredPositionY (positionList[returnResNo]);
				// 現在の動作速度を終了するため、明示的にscrollの速さを0にする
				this.TrsScrollView.GetComponent<ScrollRectExt> ().velocity = Vector2.zero;
				returnResNo = 0;
                rtrs.Find("FooterRes").gameObject.SetActive( false );	
            } );
		} );

		// Dismisses the return bar without scrolling, dropping the saved return point.
		btn = rtrs.Find<Button> ("FooterRes/BtnClose");
		btn.onClick.RemoveAllListeners();
		btn.onClick.AddListener( () =>
		{
			LinkManager.DoubleClickCheck( () =>
			{
				returnResNo = 0;
                rtrs.Find("FooterRes").gameObject.SetActive( false );	
            } );
		} );

        rtrs.Find("FooterRes").gameObject.SetActive( false );	

		// On tablets the buttons shift right by 420 and the info block moves down 96.5; the scroll
		// view moves and shrinks by half of that, 48.25.
		if (isTablet) {
			// ボタン移動
			rtrs.Find ("CommunityInfo/TitleButton").GetComponent<RectTransform> ().anchoredPosition += new Vector2 (420, 0);
			rtrs.Find ("CommunityInfo/ShareButton").GetComponent<RectTransform> ().anchoredPosition += new Vector2 (420, 0);
			// コミュニティ枠移動
			rtrs.Find ("CommunityInfo").GetComponent<RectTransform> ().anchoredPosition += new Vector2 (0, -96.5f);
			// スクロールビュー移動・サイズ変更
			rtrs.Find ("ScrollView").GetComponent<RectTransform> ().anchoredPosition += new Vector2 (0, -48.25f);
			rtrs.Find ("ScrollView").GetComponent<RectTransform> ().sizeDelta += new Vector2 (0, -48.25f);
		}
		
		// Adds the canvas height to the scroll view's sizeDelta height; for example, a canvas of
		// 1920 and a sizeDelta of -400 give 1520, which ScrollRectExt uses as the view height for
		// its auto-load event.
		float widthGap = Constant.Static.RtrsCanvas.sizeDelta.y + this.TrsScrollView.GetComponent<RectTransform>().sizeDelta.y;
		this.TrsScrollView.GetComponent<ScrollRectExt> ().scrollViewHeight = widthGap;
		this.TrsScrollView.GetComponent<ScrollRectExt> ().eventAutoLoad.AddListener( () =>
			{
				OnAutoLoad();
			} );

		if (isTablet) {
			rtrs.Find ("Header").gameObject.SetActive (false);
			rtrs.Find ("CaptionText").gameObject.SetActive (false);
			rtrs.Find ("CloseButton").gameObject.SetActive (false);
		}
		scrollViewSize = this.TrsScrollView.GetComponent<RectTransform> ().sizeDelta.Clone ();
		scrolLViewAnchoredPosition = this.TrsScrollView.GetComponent<RectTransform> ().anchoredPosition.Clone ();
	}

	/// <summary>
	/// Releases the same resources as Clear, and also closes the write screen and the adapter;
	/// child cells are destroyed only if rendering ever ran.
	/// </summary>
	private void OnDestroy()
	{
		if ( this.isSetThumbnailRawImage )
		{
			TextureManager.Unload( this.mThumbnailRawImageHandler, true );
			this.isSetThumbnailRawImage = false;
		}
		this.communityRes = null;
		this.commentRes = null;
		this.autoLoadedCommentId = null;
		this.positionList = null;
		CommunityCommentWrite.onDestroy();

		if ( this.CommunityCommentAdapter != null )
		{
			this.CommunityCommentAdapter.Close( this.communityListCellViewData );
			this.CommunityCommentAdapter = null;
		}

		if ( this.isSetScrollContent && this.communityListCellViewData.scrollContent != null )
		{
			foreach (Transform child in this.communityListCellViewData.scrollContent.transform)
			{
				GameObject.Destroy(child.gameObject);
			}
		}
		if (this.TrsScrollView != null) {
			LinkManager.instance.unsetContentView(this.TrsScrollView);
		}
	}
	
	/// <summary>
	/// Used as the callback after deleting, reporting or writing; it clears everything and reloads
	/// the current community from its first page.
	/// </summary>
	public void reloadActivity()
	{
		this.Clear ();
		this.StartCoroutine( this.tryLoadComment(this.nowCommunityId) );
	}
	
	public void onCreate( int communityId)
	{
		this.gameObject.SetActive( true );
		this.StartCoroutine( this.tryLoadComment(communityId) );
	}
	
	/// <summary>
	/// Fetches the community header first and fetches comments only if that succeeds. The content
	/// view is marked empty when either response is missing, and the scroll is reset to the top.
	/// </summary>
	private IEnumerator tryLoadComment( int communityId )
	{
		this.nowCommunityId = communityId;
		ModalLoadingSign.Show(false, 100);
		using( CommunityViewConnection con = new CommunityViewConnection(communityId) )
		{
			yield return con;
			// Clear runs after the first response arrives but before communityRes is assigned, so
			// old state is dropped while the new response survives.
			Clear ();
			if ( con.IsError() == false && con.res != null )
			{
				this.communityRes = con.res;
				// -1 selects the first page; later pages pass a comment id as the cursor.
				using( CommunityCommentConnection con2 = new CommunityCommentConnection(communityId, -1) )
				{
				yield return con2;
				if ( con2.IsError()== false && con2.res != null )
					{
						this.commentRes = con2.res;
						this.renderComments();
						this.collectPosition();
					}
				}
			}
			if ( this.communityRes == null || this.commentRes == null )
			{
				LinkManager.instance.setContentView(this.TrsScrollView, string.Empty, 0.0f);
			}
		}
		ModalLoadingSign.Hide(false);
		
		// A normalized position of 1 is the top of a vertical ScrollRect.
		this.TrsScrollView.GetComponent<ScrollRect>().verticalNormalizedPosition = 1.0f;
		yield return null;
	}
	/// <summary>
	/// Assumes communityRes and commentRes are set. It fills the header, loads the thumbnail and
	/// hands the first page to a new adapter, which draws the cells into the content transform.
	/// </summary>
	public void renderComments()
	{
		if(this.TrsScrollView == null)
		{
			return;
		}
		
		this.communityListCellViewData	= new CommunityCommentAdapter.CellInfoViewData();
		this.communityListCellViewData.scrollView		= this.TrsScrollView.GetComponent<RectTransform>();
		this.communityListCellViewData.scrollContent	= this.TrsScrollContent.GetComponent<RectTransform>();
		this.communityListCellViewData.prefab			= this.PrefabViewComment;
		this.communityListCellViewData.prefabMy			= this.PrefabViewCommentMy;
		this.communityListCellViewData.prefabEmpty		= this.PrefabViewCommentEmpty;

		// Reserves 400 units above the first cell, which is presumably room for the community
		// header.
		this.communityListCellViewData.ContentHeaderSize = 400.0f;
		this.communityListCellViewData.ScrollAdjustSize  = 0.0f;
		
		this.isSetScrollContent = true;
		this.communityListCellViewData.OnClickMenu = (CommunityCommentConnection.Comment item) =>
		                                                                                              {
			this.OnClickSelectMenu( item );
		};
		this.communityListCellViewData.OnClickResNo = (int resNo) =>
		                                                                                              {
			OnClickFooter(resNo);
		};
		this.communityListCellViewData.OnClickComment = (CommunityCommentConnection.Comment item) =>
		                                                                                              {
			OnClickComment( item );
		};
		this.TrsScrollContent.gameObject.SetActive( true );
		this.transform.Find<Text>("Panel/CommunityInfo/Title").text 	 = this.communityRes.TitleName;
		this.transform.Find<Text>("Panel/CommunityInfo/Introduction").text 	 = this.communityRes.Introduction;
		this.transform.Find<Text>("Panel/CaptionText").text 	 = this.communityRes.Name;
		Transform thumbnail = this.transform.Find("Panel/CommunityInfo/Thumbnail");
		RawImage image = thumbnail.GetComponent<RawImage>();
		// The returned handle is stored so Clear or OnDestroy can unload this texture before a new
		// one is loaded.
		this.mThumbnailRawImageHandler = TextureManager.Load(ref image,communityRes.ImageUrl, -1, -1, true, thumbnail.GetComponent<RectTransform>().sizeDelta, 1.0f, false, string.Empty);
		this.isSetThumbnailRawImage = true;
		
		// A new adapter is built on every render; older cells are removed by Clear, not by the
		// adapter.
		this.CommunityCommentAdapter = new CommunityCommentAdapter();
		this.CommunityCommentAdapter.setCommunityComment( this.commentRes, ref this.communityListCellViewData );
	}
	
	/// <summary>
	/// Runs after the adapter has been given the page, reading each comment's posY into
	/// positionList; a repeated SeqNo overwrites its earlier entry.
	/// </summary>
	private void collectPosition ()
	{
		int count = this.commentRes.Comments.Count;
		for( int i = 0; i < count; ++i )
		{
			CommunityCommentConnection.Comment item = this.commentRes.Comments[i];
			this.positionList[item.SeqNo] = item.posY;
		}
	}
	
	/// <summary>
	/// On tablets the panel is docked at a fixed layout and isMenuOpen is left unchanged. The
	/// scroll view loses 133.5 in height and moves up by half of that, 66.75, to make room for the
	/// raised footers.
	/// </summary>
	public void OnClickMenuOpen()
	{
		if(isTablet == true)
		{
			Clear();
			this.rtrs.anchoredPosition = new Vector2(1080, -133.5f);
			this.rtrs.sizeDelta = new Vector2(-1080, this.rtrs.sizeDelta.y);
			this.rtrs.Find<RectTransform> ("Footer").anchoredPosition = new Vector2(0, 133.5f);
			this.rtrs.Find<RectTransform> ("FooterRes").anchoredPosition = new Vector2(0, 133.5f);
			this.TrsScrollView.GetComponent<RectTransform> ().sizeDelta = this.scrollViewSize - new Vector2(0, 133.5f);
			this.TrsScrollView.GetComponent<RectTransform> ().anchoredPosition = this.scrolLViewAnchoredPosition + new Vector2(0, 66.75f);
			return;
		}
		// The phone path toggles the open flag and slides the panel over 0.25 s; a tap during a
		// running tween on this transform is ignored.
		if (DOTween.IsTweening(this.transform) == false)
		{
			this.isMenuOpen = !this.isMenuOpen;
			this.rtrs.DOAnchorPosX( this.isMenuOpen ? 0.0f : this.defaultSideMenuPosX, 0.25f, false ).SetEase( Ease.InOutExpo );
		}
	} 
	
	/// <summary>
	/// Returns true only if the panel was open and not animating. In that case it slides the panel
	/// back, clears the data, hides the object and notifies the scene and tutorial managers.
	/// </summary>
	public bool OnClickMenuClose()
	{
		if ( this.isMenuOpen && !DOTween.IsTweening(this.rtrs) ) 
		{
			// Called here only for its toggle: with isMenuOpen true, it flips the flag to false
			// and starts the slide back.
			this.OnClickMenuOpen();
			
			this.Clear();
			
			this.gameObject.SetActive( false );
			LinkManager.instance.SetActivityEnd( false, true );
			Lounge lounge = LinkManager.findScene<Lounge>( LinkManager.Scene.LOUNGE );
			if(lounge != null)
				lounge.CheckTutorial();
			TutorialManager.instance.showTop( LinkManager.instance.getNowScene() );
			
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Resets everything tied to the loaded community, leaving the adapter in place. It recreates
	/// the cursor list and the position map so later code can use them without null checks.
	/// </summary>
	private void Clear()
	{
		// サムネールバグ修正
		if ( this.isSetThumbnailRawImage )
		{
			TextureManager.Unload( this.mThumbnailRawImageHandler, true );
			this.isSetThumbnailRawImage = false;
		}
		this.transform.Find<Text>("Panel/CommunityInfo/Title").text 	 = string.Empty;
		this.transform.Find<Text>("Panel/CommunityInfo/Introduction").text 	 = string.Empty;
		this.transform.Find<Text>("Panel/CaptionText").text 	 = string.Empty;
		this.rtrs.Find ("FooterRes").gameObject.SetActive( false );
		this.returnResNo = 0;
		
		this.communityRes = null;
		this.commentRes = null;
		this.autoLoadedCommentId = null;
		this.positionList = null;
		this.autoLoadedCommentId = new List<int>();
		this.positionList = new Dictionary<int, float>();
		// Destroy is deferred to the end of the frame, so the old cells are still present during
		// the rest of this frame.
		if ( this.isSetScrollContent && this.communityListCellViewData.scrollContent != null )
		{
			foreach (Transform child in this.communityListCellViewData.scrollContent.transform)
			{
				GameObject.Destroy(child.gameObject);
			}
		}
		if (this.TrsScrollView != null) {
			LinkManager.instance.unsetContentView(this.TrsScrollView);
		}
			
	}
	
	/// <summary>
	/// The author of a comment gets a delete prompt; anyone else gets a report prompt. The request
	/// starts only after the dialog has finished hiding.
	/// </summary>
	public void OnClickSelectMenu( CommunityCommentConnection.Comment item )
	{
		if ( item.Account.IsMySelf )
		{
			string text = "<size=100>コメント削除</size>\nコメントを削除しますか？";
			SystemDialog.DialogConfirm param = new SystemDialog.DialogConfirm()
			{
				Text = text,
				ActionYes = () =>
				{
					SystemDialog.HideWithCallback(( ) =>
					{ 
						this.StartCoroutine( this.tryDeleteComment(item.Id ) );
					}, true);
				},
			};
			SystemDialog.ShowDialogConfirm( param, 256f, 700f );
		}
		else
		{
			string text = "<size=100>コメント通報</size>\nこのコメントを通報しますか？";
			SystemDialog.DialogConfirm param = new SystemDialog.DialogConfirm()
			{
				Text = text,
				ActionYes = () =>
				{
					SystemDialog.HideWithCallback(( ) =>
					                  {
						this.StartCoroutine( this.tryReportComment(item.Id ) );
					}, true);
				},
			};
			SystemDialog.ShowDialogConfirm( param, 256f, 700f );
		}
	}

	/// <summary>
	/// On confirm, opens the store episode list through a link built from the community's TitleId.
	/// </summary>
	public void OnClickSelectTitle()
	{
		string text = "漫画一覧に移動しますか？";
		SystemDialog.DialogConfirm param = new SystemDialog.DialogConfirm()
		{
			Text = text,
			ActionYes = () =>
			{
				SystemDialog.HideWithCallback(( ) =>
				                  { 
					LinkManager.instance.launchActivity( "magazinepocket://store/episode?title_id=" + this.communityRes.TitleId.ToString(), true );
				}, true);
			},
		};
		SystemDialog.ShowDialogConfirm( param, 256f, 700f );
	}

	/// <summary>
	/// Shows the share dialog with default parameters.
	/// </summary>
	public void OnClickSelectShare()
	{
		ModalDialog.DialogShareParam param = new ModalDialog.DialogShareParam();
		ModalDialog.ShowDialogShare( param );
	}

	/// <summary>
	/// id is a reply number when called from a cell and 0 from the footer button. The write screen
	/// gets reloadActivity as its callback.
	/// </summary>
	public void OnClickFooter(int id = 0)
	{
		CommunityCommentWrite.onCreate();
		CommunityCommentWrite.Instance.onCreate( this.nowCommunityId, () => this.reloadActivity()  );
		CommunityCommentWrite.Instance.OnClickMenuOpen(id);
	}

	/// <summary>
	/// Jumps to the reply the comment refers to, storing the tapped comment's SeqNo as the return
	/// point.
	/// </summary>
	public void OnClickComment(CommunityCommentConnection.Comment item)
	{
		this.StartCoroutine( this.tryCommentJump(item.resNo,item.SeqNo) );
	}
	
	private IEnumerator tryCommentJump( int resNo, int retResNo )
	{
		bool isFoundResNo = false;
		bool isIllegalError = false;
		ModalLoadingSign.Show(false, 100);
		// 該当のレス番号JUMP先orコメントがない間、一番下のコメント取得。
		using( CommunityCommentConnection con = new CommunityCommentConnection(this.nowCommunityId, resNo.ToString() ) )
		{
			yield return con;
			// The first request only confirms that the reply number exists on the server; its page
			// is not shown. The loop then pages forward locally until the number appears in
			// positionList.
			if ( con.IsError() == false && con.res != null && con.res.Comments.Count > 0 )
			{
				// The loop ends when the target is found, no page is held, or the last comment's
				// id was already used as a cursor. A failed page fetch leaves commentRes
				// unchanged, so the next pass hits that repeat and stops. Example: pages hold
				// SeqNo 1–20, the target is 45; loading 21–40 and then 41–60 finds it.
				while(true)
				{
					if ( this.positionList.ContainsKey( resNo ) ) 
					{
						isFoundResNo = true;
						break;
					}
					if ( this.commentRes == null || this.commentRes.Comments.Count == 0 )
					{
						break;
					}
					CommunityCommentConnection.Comment item = this.commentRes.Comments.Last();
					// A repeated cursor means no further pages can be loaded, so the failure
					// dialog will also reload the thread.
					if ( this.autoLoadedCommentId.Contains( item.Id ))
					{
						// もうロードするコメントがありません的なエラーでよい
						isIllegalError = true;
						break;
					}
					this.autoLoadedCommentId.Add(item.Id);
					using( CommunityCommentConnection con2 = new CommunityCommentConnection(this.nowCommunityId, item.Id ) )
					{
						yield return con2;
						if ( con2.IsError() == false && con2.res != null )
						{
							this.commentRes = con2.res;
							
							// データを追加し、リサイクル
							this.CommunityCommentAdapter.appendCommunityComment( this.commentRes);
							
							this.collectPosition();
						}
					}
				}
			}
		}
		// When found, the content jumps to the stored Y position and inertia is cancelled;
		// otherwise a not-found dialog is shown.
		if(isFoundResNo)
		{
			
			// 一度入ったら引き返し位置が変わらないようにする
			if(returnResNo == 0)
			{
				// Only the first jump in a chain stores a return point, so chained jumps all
				// return to where the reader started.
				returnResNo = retResNo;
				this.rtrs.Find("FooterRes").gameObject.SetActive( true );
			}
			// 該当位置があれば移動。無ければエラー
			this.TrsScrollContent.GetComponent<RectTransform>().SetAnchoredPositionY ( this.positionList[resNo] );
			this.TrsScrollView.GetComponent<ScrollRectExt>().velocity = Vector2.zero;
		}
		else
		{
			// エラー
			SystemDialog.DialogOk param = new SystemDialog.DialogOk();
			param.Text = "該当コメントが存在しません";
			// Only the repeated-cursor case reloads on OK; a failed or empty first lookup just
			// closes the dialog.
			if ( isIllegalError )
			{
				param.Action = () => SystemDialog.HideWithCallback(() => { this.reloadActivity(); }, true);
			}
			else
			{
				param.Action = () => SystemDialog.HideWithCallback(null, true);
			}
			SystemDialog.ShowDialogOk( param, 256f );
		}
		// 現在の動作速度を終了するため、明示的にscrollの速さを0にする
		this.TrsScrollView.GetComponent<ScrollRectExt>().velocity = Vector2.zero;
		ModalLoadingSign.Hide(false);
	}

	/// <summary>
	/// Uses the last comment of the current page as the cursor. A cursor already requested,
	/// including one used by a jump, is skipped, so each page is requested once.
	/// </summary>
	public void OnAutoLoad()
	{
		if(this.commentRes == null || this.commentRes.Comments.Count == 0  )
		{
			return;
		}
		CommunityCommentConnection.Comment item = this.commentRes.Comments.Last();
		if ( this.autoLoadedCommentId.Contains( item.Id ))
		{
			return;
		}
		this.autoLoadedCommentId.Add(item.Id);
		this.StartCoroutine( this.tryAutoLoadComment(item.Id) );
	}

	/// <summary>
	/// Bounce and inertia are turned off while the page loads, so the content does not drift past
	/// the new cells as they are appended.
	/// </summary>
	private IEnumerator tryAutoLoadComment( int commentId )
	{
		// 一旦処理に時間が掛かるので、慣性を0にする
		ScrollRectExt scrlView = this.TrsScrollView.GetComponent<ScrollRectExt>();
		Vector2 oldVelocity = scrlView.velocity;
		scrlView.elasticity = 0.0f;
		scrlView.velocity   = Vector2.zero;

		ModalLoadingSign.Show(false, 100);
		using( CommunityCommentConnection con = new CommunityCommentConnection(this.nowCommunityId, commentId ) )
		{
			yield return con;
			if ( con.IsError() == false && con.res != null )
			{
				this.commentRes = con.res;
				
				// データを追加し、リサイクル
				this.CommunityCommentAdapter.appendCommunityComment( this.commentRes);
				
				this.collectPosition();
			}
		}
		// After loading, elasticity is set to a fixed 0.1, not the value it had before, and the
		// saved velocity is applied again.
		ModalLoadingSign.Hide(false);

		// 復帰させる
		scrlView.elasticity = 0.1f;
		scrlView.velocity   = oldVelocity;
		yield break;	
	}
	
	/// <summary>
	/// On success, the OK button reloads the whole thread so the deleted comment disappears; an
	/// error shows nothing here.
	/// </summary>
	private IEnumerator tryDeleteComment( int commentId )
	{
		ModalLoadingSign.Show(false, 100);
		using( CommunityCommentDeleteConnection con = new CommunityCommentDeleteConnection(commentId) )
		{
			yield return con;
			if ( !con.IsError() )
			{
				// 常にtrueしかない
				// 削除が完了しました
				SystemDialog.DialogOk param = new SystemDialog.DialogOk() 
				{ 
					Text = "コメントの削除を完了しました",
					Action = () => { SystemDialog.HideWithCallback( () => { this.reloadActivity(); }, true); },
				};
				SystemDialog.ShowDialogOk( param, 256f );
			}
		}
		ModalLoadingSign.Hide(false);
	}

	/// <summary>
	/// Same flow as deletion: a successful report reloads the thread when the dialog is dismissed.
	/// </summary>
	private IEnumerator tryReportComment( int commentId )
	{
		ModalLoadingSign.Show(false, 100);
		using( CommunityCommentReportConnection con = new CommunityCommentReportConnection(commentId) )
		{
			yield return con;
			if ( !con.IsError() )
			{
				// 常にtrueしかない
				SystemDialog.DialogOk param = new SystemDialog.DialogOk() 
				{ 
					Text = "コメントの通報を完了しました",
					Action = () => { SystemDialog.HideWithCallback( () => { this.reloadActivity(); }, true); },
				};
				SystemDialog.ShowDialogOk( param, 256f );
			}
		}
		ModalLoadingSign.Hide(false);
	}
}
