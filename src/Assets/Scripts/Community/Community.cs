/*
 * Shows a scrollable list of communities fetched from a CommunityConnection, with a search box,
 * pull-to-refresh and tap-to-open. Awake builds the prefab, finds its nodes and wires the input
 * and drag events. Every load runs through ProcessCoroutine, which keeps a single tracked
 * coroutine in processCoroutine and stops the previous one before starting the next.
 * RenderViewCommunityList clears the content, filters the response by an optional word and either
 * hands the matches to a CommunityListAdapter or shows a message. Ending a search edit waits
 * briefly, then reloads with the box's text, and tapping a cell opens the comment screen for that
 * community.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections;
using System.Collections.Generic;
using CALLEVEL;

/// <summary>
///	コミュニティ一覧
/// </summary>
public class Community : MonoBehaviour {

	//--------------------------------------------
	// 参照オブジェクト
	//--------------------------------------------
	//	全体ノード
	private RectTransform TrsCommunityList;
	//	コンテンツ ノード
	private Transform TrsScrollView;
	private Transform TrsScrollContent;
	private Transform TrsRefreshSign;
	//	コミュニティリストコンポーネント
	private ScrollRectExt CmpScrollRect;
	//	コミュニティリスト表示用Adapter
	private CommunityListAdapter communityListAdapter;
	//	コミュニティリスト表示用Adapterに渡す構造体
	private	CommunityListAdapter.CellInfoViewData communityListCellViewData;
	//	コミュニティ一覧ロード完了判定
	private IEnumerator processCoroutine;
	
	//--------------------------------------------
	// Local Method
	//--------------------------------------------
	/// <summary>
	/// Awake処理
	/// </summary>
	void Awake()
	{
		//------------------------------------------
		// プレハブ生成
		//------------------------------------------
		TrsCommunityList = PrefabUtil.Create<RectTransform>("prefab/view_community_list", transform, false);
		// On tablets an extra line prefab is added under this object, beside the list.
		if(Util.isTablet()){
			PrefabUtil.Create<RectTransform>("prefab/view_community_tablet_line", transform, false);
		}
		// The ScrollView/ScrollContent path must exist in the list prefab, or the Find calls below
		// return nothing.
		TrsScrollView = TrsCommunityList.Find("ScrollView");
		TrsScrollContent = TrsScrollView.Find("ScrollContent");
		//	コンポーネント取得
		CmpScrollRect = TrsScrollView.GetComponent<ScrollRectExt>();
		
		//	初期化
		TrsRefreshSign = TrsCommunityList.Find("RefreshSign");
		// The refresh sign starts unrotated and fully transparent, so it is hidden until a drag
		// sets its alpha.
		TrsRefreshSign.SetLocalEulerAnglesZ(0);
		TrsRefreshSign.GetComponent<Image>().color = new Color(1f, 1f, 1f, 0);

		//	入力検索
		StringUtil.isRunningTextCalueChanged = false;
		InputField input = TrsCommunityList.Find<InputField>("searchbox/searchview/innerview/InputField");
		// Existing listeners are dropped so only the handlers added here react to the field.
		input.onEndEdit.RemoveAllListeners();
		input.onEndEdit.AddListener( delegate(string str){
			OnEndInputSearchBox();
			
			// A garbage collection is forced each time editing ends, right after the search is
			// scheduled.
			System.GC.Collect();
		} );
		input.onValueChanged.RemoveAllListeners();
		input.onValueChanged.AddListener( delegate(string str){
			StringUtil.OnInputFieldValueChanged(str, input);
		} );
		
		
		//------------------------------------------
		// 更新系
		//------------------------------------------
		//	引っ張って更新
		CmpScrollRect.eventPullToRefresh.AddListener(delegate{
			// Pull-to-refresh reloads with no word, so the whole list is shown even if the box
			// holds text.
			ProcessCoroutine(RenderViewCommunityList());
		});
		
		//	ドラッグしている間
		CmpScrollRect.eventOnDrag.AddListener(delegate{
			// The indicator value drives both fade and spin, e.g. 0.5 gives alpha 0.5 and a
			// rotation of -180 degrees.
			var v = CmpScrollRect.indicatorPercent;
			TrsRefreshSign.GetComponent<Image>().SetColorA(v);
			TrsRefreshSign.SetLocalEulerAnglesZ(-360f * v);
		});
		//	ドラッグ終了
		CmpScrollRect.eventOnEndDrag.AddListener(delegate{
			// Only the alpha is reset when the drag ends; the rotation stays until the next drag
			// sets it.
			TrsRefreshSign.GetComponent<Image>().SetColorA(0);
		});
	}

	/// <summary>
	/// OnDestroy処理
	/// </summary>
	void OnDestroy()
	{
		//	End Navi
		processCoroutine = null;
	}
	
	/// <summary>
	/// コミュニティ一覧取得
	/// </summary>
	public void ViewCommunityList()
	{
		// Sends an analytics screen view, then empties the search box so the full list loads.
		CALLEVEL.GAManager.instance.sendScreenView("016_lounge_community");

		//------------------------------------------
		TrsCommunityList.Find<InputField>("searchbox/searchview/innerview/InputField").text = string.Empty;
		//	Destroy
		Clear();
		//	表示
		ProcessCoroutine( RenderViewCommunityList() );
	}
	
	/// <summary>
	/// コミュニティトップ取得
	/// </summary>
	/// <param name="communityId">コミュニティID</param>
	public void ViewCommunity(int communityId)
	{
	}
	
	//=====================================================
	
	/// <summary>
	/// StartCoroutine
	/// </summary>
	/// <param name="_coroutine"></param>
	/// <returns></returns>
	public Coroutine ProcessCoroutine(IEnumerator _coroutine) {
		// Stopping the tracked coroutine first means a new load cancels a pending search wait or
		// an unfinished load.
		if (processCoroutine != null)
		{
			//	Repeat回避
			StopCoroutine(processCoroutine);
		}
		
		processCoroutine = _coroutine;
		return StartCoroutine(processCoroutine);
	}

	/// <summary>
	/// Invalid処理
	/// </summary>
	void InvalidCoroutine()
	{
		// Clearing the reference here stops a later ProcessCoroutine from stopping a coroutine
		// that has already finished.
		processCoroutine = null;
		//	ローディング非表示
		ModalLoadingSign.Hide();
	}

	//=====================================================
	//	Process Coroutine にてコールする関数の定義を行う
	
	/// <summary>
	/// コミュニティ一覧取得
	/// </summary>
	IEnumerator RenderViewCommunityList(string word = null)
	{
		//	ローディング表示
		ModalLoadingSign.Show();
		
		//	コネクション
		using(var con = new CommunityConnection())
		{
			// The connection is yielded to the coroutine scheduler, and its result is read only
			// after this resumes.
			yield return con;

			//	Destroy
			Clear();

			// Filtered results go into a new response, so the connection's own list is read but
			// never changed.
			if (!con.IsError() && con.res != null)
			{
				CommunityConnection.Response res = con.res;
				CommunityConnection.Response finalRes = new CommunityConnection.Response();
				finalRes.Communities = new List<CommunityConnection.Community>();
				if( word.IsNullOrEmpty() ){
					int max = res.Communities.Count;
					for (int i = 0; i < max; i++){
						finalRes.Communities.Add(res.Communities[i]);
					}
				}
				else{
					// Only the word goes through ToHiragana; the fields are just lowercased, e.g.
					// the word "ABC" becomes "abc" and matches the name "xAbCx".
					word = word.ToHiragana().ToLower();
					int max = res.Communities.Count;
					for (int i = 0; i < max; i++){
						//	コミュニティ
						var comm = res.Communities[i];
						
						// A community is kept when any of the five fields contains the word, and
						// it is added once at most, since the checks are joined with OR.
						if( 0 <= comm.Name.ToLower().IndexOf(word) ||
							0 <= comm.TitleName.ToLower().IndexOf(word) ||		//	作品名
							0 <= comm.TitleNameKana.ToLower().IndexOf(word) ||	//	作品名ふりがな
							0 <= comm.AuthorName.ToLower().IndexOf(word) ||		//	作家名
							0 <= comm.AuthorNameKana.ToLower().IndexOf(word) ){	//	作家名ふりがな
							//	表示処理を行う
							finalRes.Communities.Add(res.Communities[i]);
						}
					}
				}
				
				if ( finalRes.Communities.Count == 0 )
				{
					// With no matches the VisibleController is turned off and a message view is
					// added in place of the cells.
					TrsScrollContent.GetComponent<VisibleController>().enabled = false;
					
					// The message view is stretched across the top and made 500 units high, while
					// the content's size is set to zero.
					Transform cbase = LinkManager.instance.setContentView(TrsScrollContent, "検索ワードが含まれるコミュニティはありませんでした。");
					RectTransform rtrs = cbase.GetComponent<RectTransform>();
					rtrs.anchorMin = new Vector2(0f, 1f);
					rtrs.anchorMax = new Vector2(1f, 1f);
					rtrs.sizeDelta = new Vector2(0, 500f);
					
					TrsScrollContent.GetComponent<RectTransform>().sizeDelta = new Vector2(0, 0);

					if (Util.isTablet ())
					{
						// The view is shifted by half the gap between 1080 and the canvas width,
						// e.g. a width of 1440 gives an x of -180.
						cbase.GetComponent<RectTransform>().anchoredPosition = new Vector2((1080f - Constant.Static.RtrsCanvas.sizeDelta.x) / 2f, 0f);
					}
				}
				else
				{
					TrsScrollContent.GetComponent<VisibleController>().enabled = true;
					
					//	CellInfoViewData
					communityListCellViewData = new CommunityListAdapter.CellInfoViewData();
					communityListCellViewData.scrollView = TrsScrollView.GetComponent<RectTransform>();
					communityListCellViewData.scrollContent = TrsScrollContent.GetComponent<RectTransform>();
					// Each tap sends an analytics event with the community's Id and then opens
					// that community.
					communityListCellViewData.OnClick = delegate(CommunityConnection.Community item) {
						CALLEVEL.GAManager.instance.sendEvent("016_lounge_community_community", "community", item.Id);
						OnClickSelectCommunity(item);
					};
					//	Adapter
					communityListAdapter = new CommunityListAdapter();
					//	リスト表示
					communityListAdapter.setCommunityList(finalRes,ref communityListCellViewData);
				}
			}
			else
			{
				// On an error or an empty response, an empty-text content view is set on the whole
				// list node instead of the scroll content.
				Transform cview = LinkManager.instance.setContentView(TrsCommunityList, string.Empty);

				if (Util.isTablet ())
				{
					cview.GetComponent<RectTransform>().anchoredPosition = new Vector2((1080f - Constant.Static.RtrsCanvas.sizeDelta.x) / 2f, 0f);
				}
			}
		}
		
		//	ローディング非表示
		ModalLoadingSign.Hide();
		
		// The loading sign is hidden again here, and the tracked coroutine reference is cleared.
		InvalidCoroutine();
		yield break;
	}
	
	//==================================================
	//	イベント
	//==================================================
	
	/// <summary>
	/// コミュニティ選択
	/// </summary>
	/// <param name="community"></param>
	void OnClickSelectCommunity(CommunityConnection.Community community)
	{
		//	コミュニティコメント画面の二重起動防止
		if (LinkManager.instance.getNowScene() == LinkManager.Scene.LOUNGE_COMMENT)
		{
			//母艦を閉じる
			LinkManager.instance.SetActivityEnd();
		}

		// Phones whose OS version number parses to 15 or less free the list and unused assets
		// before the comment screen opens.
		if (!Util.isTablet () && int.Parse (Util.getOSVersion (true)) <= 15) {
			Clear ();
			System.GC.Collect ();
			Resources.UnloadUnusedAssets ();
		}

		//コミュニティコメント画面へ
		LinkManager.instance.execActivity(LinkManager.Scene.LOUNGE_COMMENT);
		// Create is called before the two Instance calls that follow, which load the chosen
		// community and open its menu.
		CommunityComment.Create();
		CommunityComment.Instance.onCreate(community.Id);
		CommunityComment.Instance.OnClickMenuOpen();
	}
	
	/// <summary>
	/// 検索ボックスの入力が終了しました
	/// </summary>
	void OnEndInputSearchBox()
	{
		//	naviからだとトラブる可能性があるのでこのスクリプトが生存している時のみ処理をする
		if(!gameObject.activeInHierarchy ){
			// StartCoroutine cannot run on an inactive object, so the search is skipped when this
			// object is not active.
			return ;
		}
		
		//	ウェイト
		float waitTime = 0f;
		// The fixed 0.5-second wait keeps the loading sign up before the list reloads.
		waitTime = 0.5f;
		
		ProcessCoroutine( coroutineInputSearchBox(waitTime) );
	}
	
	/// <summary>
	/// 検索ボックスの入力が終了しました
	/// </summary>
	IEnumerator coroutineInputSearchBox(float _waitTime)
	{
		//	ローディング表示
		if( 0 < _waitTime )
		{
			//	ローディング表示
			ModalLoadingSign.Show();
			yield return new WaitForSeconds(_waitTime);
			//	ローディング非表示
			ModalLoadingSign.Hide();
		}
		
		string word = TrsCommunityList.Find<InputField>("searchbox/searchview/innerview/InputField").text;
		// The box text passes through StringUtil.Truncate4byteUTF before it is used as the filter
		// word.
		word = StringUtil.Truncate4byteUTF(word);
		
		// The reload replaces this coroutine as the tracked one in processCoroutine.
		ProcessCoroutine( RenderViewCommunityList(word) );
	}
	
	/// <summary>
	/// Destroy
	/// </summary>
	public void Clear()
	{
		// Clear does nothing before Awake has found the content node; otherwise it unsets the
		// content view and then destroys every child.
		if( TrsScrollContent != null ){
			//	OnDisable
			LinkManager.instance.unsetContentView(TrsScrollContent);
			//	Destroy
			foreach(Transform tran in TrsScrollContent){
				// Unity destroys objects at the end of the frame, so the children still exist for
				// the rest of this frame.
				Destroy(tran.gameObject);
			}
		}
	}

}
