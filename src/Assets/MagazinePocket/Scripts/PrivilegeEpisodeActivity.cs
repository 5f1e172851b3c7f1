/*
 * Drives the privilege episode screen. Awake caches panel transforms, Start wires the menu and
 * point purchase buttons and launches the load, and OnLoad fetches the episodes and hands them to
 * an adapter. Coroutines are tracked by slot in a dictionary, so ONLOAD and NOAH each have at most
 * one running instance, and all are stopped on destroy. After a successful load, OnNoah waits for
 * an offer, then inserts a banner button in the toolbar and shifts the list down. The payment
 * button loses its listener while the purchase screen is open, and the close callback restores it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;
using CALLEVEL;

public class PrivilegeEpisodeActivity : MonoBehaviour
{
	private const string SHIFT_ITEM_NAME = "view_main_titlelayout_title_privilegeepisode";
	private Transform TrsToolbar;
	private Transform TrsScrollView;
    private Transform TrsScrollContent;
	private EpisodeListAdapter.CellInfoViewData viewData;
	private PrivilegeEpisodeAdapter privilegeEpisodeAdapter;
	private EpisodeConnectionBase.Response res;
    private ulong  m_PointGetImageHandle = 0;

    /// <summary>
    /// Keyed by the int value of COROUTINE. A null value means the slot is free.
    /// </summary>
    private Dictionary<int, IEnumerator> coroutine = new Dictionary<int, IEnumerator>();

    /// <summary>
    /// Stops every tracked coroutine and then drops the dictionary, so no execCoroutine or
    /// isExecCoroutine call may follow it.
    /// </summary>
    private void allRemoveCoroutine()
    {
        foreach (int no in coroutine.Keys.ToArray())
        {
            removeCoroutine(no);
        }
        coroutine = null;
    }

    private void removeCoroutine(int no)
    {
        if (coroutine.ContainsKey(no) == true && coroutine[no] != null)
        {
            StopCoroutine(coroutine[no]);
            coroutine[no] = null;
        }
    }

    enum COROUTINE
    {
        ONLOAD,
        NOAH,
    }

    /// <summary>
    /// Stops whatever already runs in the slot before starting the job, so calling it twice for
    /// ONLOAD restarts the load instead of running two at once.
    /// </summary>
    private void execCoroutine(COROUTINE co, IEnumerator job)
    {
        int no = (int)co;
        removeCoroutine(no);
        coroutine[no] = job;
        StartCoroutine(coroutine[no]);
    }

    /// <summary>
    /// True while a job is stored in the slot. The entry is not cleared when the coroutine ends on
    /// its own, so a finished load still counts.
    /// </summary>
    private bool isExecCoroutine(COROUTINE co)
    {
        int no = (int)co;
        return coroutine.ContainsKey(no) == true && coroutine[no] != null;
    }


    /// <summary>
    /// Cached here so that Start, OnLoad and OnNoah can reach the toolbar and scroll areas.
    /// </summary>
    void Awake(){
		Transform trsPanel = transform.Find("Panel");
        Transform trsScrollView = trsPanel.Find("activity_container/ScrollView");
		TrsToolbar = trsPanel.Find("toolbar");
        TrsScrollView = trsScrollView;
        TrsScrollContent = trsScrollView.Find("ScrollContent");
	}

    /// <summary>
    /// The toolbar is shared layout: the magazine title is hidden, this screen's title item is
    /// shown, and the same item name is passed to Point and GaltaZa.SetPointPanel.
    /// </summary>
    IEnumerator Start(){
		Transform TrsLayout = TrsToolbar.Find("view_main_titlelayout");
        Transform TrsRightLayout = TrsToolbar.Find("view_main_titlelayout/view_main_titlelayout_right_layout");

		TrsToolbar.Find("view_main_titlelayout/view_main_titlelayout_title_privilegeepisode/Text").gameObject.SetActive(false);

		//MenuButton
		Button ButtonMenu = TrsLayout.Find("view_episode_titlelayout_backlayout").GetComponent<Button>();
		// Listeners are cleared before adding so the button never holds more than this one
		// handler.
		ButtonMenu.onClick.RemoveAllListeners();
		ButtonMenu.onClick.AddListener(OnButtonMenu);

        TrsRightLayout.GetComponent<Point>().setShiftItemName(SHIFT_ITEM_NAME);
		//PaymentButton
		Button PaymentButton = TrsRightLayout.GetComponent<Button>();
		PaymentButton.onClick.RemoveAllListeners();
		PaymentButton.onClick.AddListener(OnButtonPointPayment);
				
		TrsLayout.Find("view_main_titlelayout_title_magazine").gameObject.SetActive(false);
		TrsLayout.Find(SHIFT_ITEM_NAME).gameObject.SetActive(true);

		GaltaZa.instance.SetPointPanel(TrsToolbar.gameObject, false, SHIFT_ITEM_NAME);
        if (!isExecCoroutine(COROUTINE.ONLOAD)){
            execCoroutine(COROUTINE.ONLOAD, OnLoad());
        }
		yield break;
	}

    void OnDestroy()
    {
        allRemoveCoroutine();
    }


	void OnClickNoahPointOffer() {
		CALLEVEL.GAManager.instance.sendEvent("006_pointpresent_freep");		
		if(CALLEVEL.NoahManager.instance != null) {
			CALLEVEL.NoahManager.instance.showOffer();
		}		
	}

	/// <summary>
	/// Shows a loading sign at order 100 and requests the episodes. On success it starts the offer
	/// poll and builds the list; on error it clears the content and shows an empty view. The sign
	/// is hidden in both cases.
	/// </summary>
	private IEnumerator OnLoad(){

		ModalLoadingSign.Show(false, 100);
		
		using (PrivilegeEpisodeConnection con = new PrivilegeEpisodeConnection()) {
			yield return con;
			if (!con.IsError()) {
				res = con.res;
            	execCoroutine(COROUTINE.NOAH, OnNoah());

				viewData = new EpisodeListAdapter.CellInfoViewData();
				viewData.scrollView = TrsScrollView.GetComponent<RectTransform>();
				viewData.scrollContent = TrsScrollContent.GetComponent<RectTransform>();
				viewData.ContentHeaderSize = 0;
				// Tablets get 300 units of scroll adjustment and phones get 230.
				viewData.ScrollAdjustSize = Util.isTablet() ? 300 : 230;
				viewData.OnClick = delegate(EpisodeConnectionBase.Episode item) {
					OnClickSelectEpisode(item);
				};
				// An empty result shows a message instead of creating the adapter, so
				// privilegeEpisodeAdapter stays unset.
				if (res.Episodes.Count == 0)
				{
					//エピソードが存在しない場合
					LinkManager.instance.setContentView(TrsScrollView, "現在、対象のエピソードは\nございません。", 0);
				}
				else
				{
					privilegeEpisodeAdapter = new PrivilegeEpisodeAdapter();
					privilegeEpisodeAdapter.setEpisodes(res.Episodes, ref viewData, 0);
				}

			} else {
                Clear();
                LinkManager.instance.setContentView(TrsScrollView, string.Empty, 0);
			}
		}
		ModalLoadingSign.Hide(false);
		yield break;
	}


	/// <summary>
	/// Polls every half second until the offer service is connected and reports an offer, then
	/// builds the banner once and stops.
	/// </summary>
	private IEnumerator OnNoah()
	{
		while (true) 
		{
			if ( NoahUnity.Noah.Instance.IsConnecting () && NoahUnity.Noah.Instance.GetOfferFlag () ) {

				Transform  TrsLayout = TrsToolbar.Find("view_main_titlelayout");
				RectTransform RtrsPoint = PrefabUtil.Create<RectTransform>("prefab/PointPaymentPointGetButton2", TrsLayout, false); 
				// Releases any banner texture before the handle is replaced.
				TextureManager.Unload( m_PointGetImageHandle);
				RawImage _RawImage = RtrsPoint.GetComponent<RawImage> ();
				m_PointGetImageHandle = TextureManager.Load( ref _RawImage,res.ImageUrl,-1,-1);
				// The banner sits 260 units down the title layout. The list container is moved
				// down and shrunk by 520 to make room for it.
				RtrsPoint.anchoredPosition = new Vector2(0, -260);
				RtrsPoint.name = "Item_PointGet";
				RtrsPoint.GetComponent<Button>().onClick.AddListener( ()=>OnClickNoahPointOffer());
				//リストを下げる
				RectTransform TrsScroll = TrsScrollView.parent.GetComponent<RectTransform>();
				TrsScroll.anchoredPosition = new Vector2 (0, -520);
				TrsScroll.sizeDelta = new Vector2 (0, -520); 
				yield break;
			}
			
			yield return new WaitForSeconds(0.5f);
		}
	}

	/// <summary>
	/// Clears the list and banner texture, restarts the load (stopping any load already running)
	/// and reloads the toolbar point display.
	/// </summary>
	public void reloadActivity(){

		Clear();
        execCoroutine(COROUTINE.ONLOAD, OnLoad());

        Transform trsPointTranslate = TrsToolbar.Find("view_main_titlelayout/view_main_titlelayout_right_layout");
        trsPointTranslate.GetComponent<Point>().reloadPoint(true);
	}
	
	public void OnButtonMenu(){
		LinkManager.DoubleClickCheck( delegate{		
			if(LinkManager.IsSameSceneGroup( LinkManager.instance.getNowScene(), LinkManager.Scene.PRIVILEGE_EPISODE)){
				SideMenuFragment.Instance.OnClickMenuOpen();
			}
		});
	}

	public void OnClickSelectEpisode(EpisodeConnectionBase.Episode item){
		GAManager.instance.sendEvent("006_pointpresent_sakuhin", "sakuhin", item.TitleId);
        LinkManager.instance.LaunchViewer(item.Magazine.Id, item.Id, true);
	}
	
	#region 無料取得
	//Noah	
	public void OnClickPointGet(){		
		GAManager.instance.sendEvent("006_pointpresent_freep");
		if(NoahManager.instance != null) {
			NoahManager.instance.showOffer();
		}
	}
	#endregion
	
	
	#region ポイント購入処理	
	/// <summary>
	/// Removing the listener before opening the purchase screen stops more taps from opening it
	/// again until PaymentCloseCallback restores it.
	/// </summary>
	public void OnButtonPointPayment(){
		LinkManager.DoubleClickCheck( delegate{	
			if(LinkManager.IsSameSceneGroup( LinkManager.instance.getNowScene(), LinkManager.Scene.PRIVILEGE_EPISODE)){
				Button _Button = TrsToolbar.Find<Button>("view_main_titlelayout/view_main_titlelayout_right_layout");
				_Button.onClick.RemoveAllListeners();
				LinkManager.instance.execActivity( LinkManager.Scene.POINT_PURCHASE, -1, PaymentCloseCallback );	
				
			}
		});
	}
	private void PaymentCloseCallback(){
		Button _Button = TrsToolbar.Find<Button>("view_main_titlelayout/view_main_titlelayout_right_layout");
		_Button.onClick.RemoveAllListeners();
		_Button.onClick.AddListener( OnButtonPointPayment );
	}
	#endregion


    /// <summary>
    /// Releases the banner texture and destroys every row under the scroll content. The banner
    /// itself lives in the toolbar and is not destroyed here.
    /// </summary>
    void Clear()
    {
        TextureManager.Unload(m_PointGetImageHandle);
        m_PointGetImageHandle = 0;

        foreach (Transform child in TrsScrollContent)
        {
            Object.Destroy(child.gameObject);
        }
    }

    /// <summary>
    /// The banner texture is released whenever the screen is disabled, not only through Clear.
    /// </summary>
    void OnDisable()
    {
        TextureManager.Unload(m_PointGetImageHandle);
        m_PointGetImageHandle = 0;
    }

}
