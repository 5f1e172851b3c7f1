/*
 * Shows the store campaign list. Start wires the toolbar buttons, swaps in the campaign title,
 * starts OnStart, which starts OnLoad, and shows a tutorial the first time. OnLoad fetches the
 * campaign response each time Start runs and either shows an empty-list message or hands the
 * titles to CampaignAdapter. Tapping a title logs an event and opens the store episode screen for
 * it.
 */
using CALLEVEL;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CampaignActivity : MonoBehaviour
{
    private Transform TrsToolbar;
    private Transform TrsScrollView;
    private Transform TrsScrollContent;
    private IEnumerator coroutine;
    private bool IsCampaignLoad;
    private CampaignAdapter campaignAdapter;
    private CampaignAdapter.CellInfoViewData campaignCellViewData;
    private StoreCampaignConnection.Response campaignRes;

    private void Awake()
    {
        Transform transform = base.transform.Find("Panel");
        this.TrsToolbar = transform.FindChild("toolbar");
        this.TrsScrollView = transform.FindChild("activity_container/ScrollView");
        this.TrsScrollContent = this.TrsScrollView.FindChild("ScrollContent");
    }

    /// <summary>
    /// Only destroys the list cells; unlike the bookshelf screen it does not unset a message view.
    /// </summary>
    private void Clear()
    {
        foreach (Transform child in this.TrsScrollContent)
        {
            UnityEngine.Object.Destroy(child.gameObject);
        }
    }

    public void OnButtonPointPayment()
    {
        // Listeners are removed before opening the purchase screen, so taps do nothing until
        // PaymentCloseCallback restores them; taps are ignored once another scene group is
        // current.
        LinkManager.DoubleClickCheck(delegate {
            if (LinkManager.IsSameSceneGroup(LinkManager.instance.getNowScene(), LinkManager.Scene.CAMPAIGN))
            {
                Button component = this.TrsToolbar.Find("view_main_titlelayout/view_main_titlelayout_right_layout").GetComponent<Button>();
                component.onClick.RemoveAllListeners();
                LinkManager.instance.execActivity(LinkManager.Scene.POINT_PURCHASE, -1, new LinkManager.ExecActivityCallback(this.PaymentCloseCallback), -1, -1, -1, true, false, false);
            }
        });
    }

    public void OnButtonMenu()
    {
        LinkManager.DoubleClickCheck(delegate {
            if (LinkManager.IsSameSceneGroup(LinkManager.instance.getNowScene(), LinkManager.Scene.CAMPAIGN))
            {
                SideMenuFragment.Instance.OnClickMenuOpen();
            }
        });
    }

    /// <summary>
    /// The title id goes to the episode screen through a fresh LinkManager.mParam dictionary, with
    /// connection_type 1 for this screen.
    /// </summary>
    public void OnClickSelectCampaign(StoreCampaignConnection.Title item)
    {
        CALLEVEL.GAManager.instance.sendEvent("015_campaign_sakuhin", "sakuhin", item.Id);
        LinkManager.instance.mParam = new Dictionary<string, int>();
        LinkManager.instance.mParam.Add("title_id", item.Id);
        LinkManager.instance.mParam.Add("connection_type", 1);
        LinkManager.instance.execActivity(LinkManager.Scene.STORE_EPISODE, 0x13, null, -1, -1, -1, true, false, false);
    }

    /// <summary>
    /// On error the list is cleared and an empty message shown; the cell view data is built before
    /// the empty check, but only a non-empty response reaches the adapter.
    /// </summary>
    private IEnumerator OnLoad()
    {
        ModalLoadingSign.Show(false, 100);
        StoreCampaignConnection con = new StoreCampaignConnection();
        using (con)
        {
            yield return con;
            if (con.IsError())
            {
                this.Clear();
                LinkManager.instance.setContentView(this.TrsScrollView, string.Empty, 0f);
            }
            else
            {
                this.campaignRes = con.res;
                this.campaignCellViewData = new CampaignAdapter.CellInfoViewData();
                this.campaignCellViewData.scrollView = this.TrsScrollView.GetComponent<RectTransform>();
                this.campaignCellViewData.scrollContent = this.TrsScrollContent.GetComponent<RectTransform>();
                this.campaignCellViewData.OnClick = new UnityEngine.Events.UnityAction<StoreCampaignConnection.Title>(item => this.OnClickSelectCampaign(item));
                // An empty Titles list shows a message instead of creating the adapter.
                if (this.campaignRes.Titles.Count == 0)
                {
                    LinkManager.instance.setContentView(this.TrsScrollView, "キャンペーンはありません。", 0f);
                }
                else
                {
                    this.campaignAdapter = new CampaignAdapter();
                    this.campaignAdapter.setCampaignItems(this.campaignRes, ref this.campaignCellViewData);
                }
            }
        }
        ModalLoadingSign.Hide(false);
        yield return null;
    }

    private IEnumerator OnStart()
    {
        this.coroutine = this.OnLoad();
        base.StartCoroutine(this.coroutine);
        yield return null;
    }

    /// <summary>
    /// Runs the fetch chain synchronously up to its first wait: OnStart starts OnLoad, which shows
    /// the loading sign and starts the connection before Start continues.
    /// </summary>
    private IEnumerator Start()
    {
        Button btn = this.TrsToolbar.Find("view_main_titlelayout/view_episode_titlelayout_backlayout").GetComponent<Button>();
        btn.onClick.RemoveAllListeners();
        btn.onClick.AddListener(new UnityEngine.Events.UnityAction(this.OnButtonMenu));
        Button button2 = this.TrsToolbar.Find("view_main_titlelayout/view_main_titlelayout_right_layout").GetComponent<Button>();
        button2.onClick.RemoveAllListeners();
        button2.onClick.AddListener(new UnityEngine.Events.UnityAction(this.OnButtonPointPayment));
        this.TrsToolbar.Find("view_main_titlelayout/view_main_titlelayout_title_magazine").gameObject.SetActive(false);
        this.TrsToolbar.Find("view_main_titlelayout/view_main_titlelayout_title_campaign").gameObject.SetActive(true);
        this.coroutine = this.OnStart();
        base.StartCoroutine(this.coroutine);
        GaltaZa.instance.SetPointPanel(this.TrsToolbar.gameObject, false, string.Empty);
        // The viewed flag is stored before the tutorial is created, so the tutorial appears only
        // while the flag is unset.
        if (!UserManager.getCampaignTutorialViewed())
        {
            UserManager.setCampaignTutorialViewed(true);
            PrefabUtil.Create<TutorialManagerEx>("prefab/activity_tutorial_ex", Constant.Static.RtrsCanvasTop, false);
            TutorialManagerEx.Instance.Show(TutorialManagerEx.TutorialType.FIRST_CAMPAIGN);
        }
        yield break;
    }

    /// <summary>
    /// Called when the purchase screen closes; puts back the listener removed by
    /// OnButtonPointPayment.
    /// </summary>
    private void PaymentCloseCallback()
    {
        Button component = this.TrsToolbar.Find("view_main_titlelayout/view_main_titlelayout_right_layout").GetComponent<Button>();
        component.onClick.RemoveAllListeners();
        component.onClick.AddListener(new UnityEngine.Events.UnityAction(this.OnButtonPointPayment));
    }
}
