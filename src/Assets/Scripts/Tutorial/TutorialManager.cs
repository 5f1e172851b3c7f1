/*
 * Decides whether a one-time tutorial overlay should appear for a scene, shows it, and records
 * that it has been seen. The seen flags are kept in an in-memory TutorialStatus, copied from
 * UserManager by load and written back by save. showTop checks the scene and flags. It then waits
 * for any running TutorialManagerEx sequence, and shows either that class's point-gain tutorial or
 * its own animated overlay. Closing the overlay through hideTop or hideTopAndMenuOpen marks it
 * viewed and persists the flags.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System.Collections.Generic;
using System;

public class TutorialManager : MonoBehaviour
{
	private const string TAG = "TutorialManager";

	//静的にインスタンスを持つ
	private static TutorialManager instance_ = null;

	//インスタンスを取得する
	public static TutorialManager instance
    {
		get
        { 
			// Found once by the path "/System" and cached; it stays null if no such root object or
			// component exists.
			if (instance_ == null)
            {
                GameObject system = GameObject.Find("/System");
                if (system != null)
                {
                    instance_ = system.GetComponent<TutorialManager>();
                }
			}
            return instance_;
		}
	}

    [Serializable]
    public class TutorialStatus
    {
        /// <summary>
        /// load and save both set this to false, and nothing here sets it to true.
        /// </summary>
        public bool isSet; //一度でもロードしたか

        public bool ViewerLaunched; //ビューアを一度でも起動したか

        public bool TopTutorialViewed; //ビューア起動前のチュートリアルを既読したか
        public bool ViewerTutorialViewed; //ビューア起動後のチュートリアルを既読したか

        public int GainPoint; //ガチャで獲得したP
    }

    /// <summary>
    /// Shared by the static helpers through instance_, so Awake must have run before any of them is
    /// called.
    /// </summary>
    private TutorialStatus status = new TutorialStatus();

    bool inShowTop;
    bool inShowViewer;

    /// <summary>
    /// Stays false until the intro animation's last step runs, so early taps on the overlay are
    /// ignored.
    /// </summary>
    bool isEnableButton;
	//----------------------------------------------------
	// override methods
	//----------------------------------------------------

	//ゲーム開始時に最初に呼ばれる(起動直後）
	void Awake()
	{
		instance_ = this;

        // load does not touch GainPoint, so this line is what resets the point count to zero on
        // every start.
        load();
        GainPoint = 0;
	}

    public int GainPoint
    {
        set
        {
            status.GainPoint = value;
        }
        get { return status.GainPoint; }
    }

    //----------------------------------------------------
    // Top
    //----------------------------------------------------
    static bool shouldTopTutorial(LinkManager.Scene scene)
    {
        TutorialStatus res = instance_.status;
        // Because isSet is always false here, the else branch runs and the flags are refreshed
        // from UserManager before they are checked.
        if (res.isSet)
        {
            TutorialManager.save();
        }
        else
        {
            TutorialManager.load();
        }
        
        bool showTutorial = false;
        switch (scene)
        {
            case LinkManager.Scene.MAGAZINE:  //ガチャ＞雑誌一覧
            case LinkManager.Scene.CAMPAIGN:  //ガチャ＞クジ引く一覧
            case LinkManager.Scene.BACK_NUMBER1: //ガチャ＞バックナンバー一覧
            case LinkManager.Scene.PRIVILEGE_EPISODE: //ガチャ＞特典紙芝居一覧
            case LinkManager.Scene.FIRST_EPISODE: //ガチャ＞初回紙芝居一覧

            case LinkManager.Scene.BOOKSHELF://本棚＞雑誌一覧
            case LinkManager.Scene.BACK_NUMBER2: //本棚＞バックナンバー一覧
                
            case LinkManager.Scene.LOUNGE://ラウンジ＞おすすめ

            case LinkManager.Scene.MAGAZINE_LAUNCH://雑誌＞創刊号    
            case LinkManager.Scene.MAGAZINE_NEW://雑誌＞最新号
            case LinkManager.Scene.MAGAZINE_FREE://雑誌＞公開中の号
            case LinkManager.Scene.BOOKSHELF_MAGAZINE://雑誌（本棚）＞雑誌一覧
            case LinkManager.Scene.BOOKSHELF_TITLE://雑誌（本棚）＞シリーズ一覧
            case LinkManager.Scene.BOOKSHELF_EPISODE://雑誌（本棚）＞紙芝居一覧
            case LinkManager.Scene.BACK_NUMBER3: //本棚＞雑誌（本棚）＞バックナンバー一覧
            case LinkManager.Scene.LOUNGE_EVENT://ラウンジ＞イベント
            case LinkManager.Scene.LOUNGE_COMMUNITY://ラウンジ＞コミュニティ
                showTutorial = true;
                break;

            // The store episode scene shows the tutorial only when points were gained, e.g.
            // GainPoint 3 qualifies and 0 does not.
            case LinkManager.Scene.STORE_EPISODE:
                if(res.GainPoint > 0)
                    showTutorial = true;
                break;
        }
        // All four conditions must hold: after hideViewer sets ViewerLaunched and
        // ViewerTutorialViewed, MAGAZINE returns true until hideTop sets TopTutorialViewed.
        // Unlisted scenes always return false.
        bool res_b = showTutorial && res.ViewerLaunched && !res.TopTutorialViewed && res.ViewerTutorialViewed;
        return res_b;
    }

    public void showTop(LinkManager.Scene scene)
    {
        if (shouldTopTutorial(scene))
        {
            StartCoroutine(coroutineShowTop());
        }
    }

    IEnumerator coroutineShowTop()
    {
        // Polls once per frame so this overlay never starts while a TutorialManagerEx sequence is
        // still playing.
        while (TutorialManagerEx.IsExec())
        {
            yield return null;
        }

        // With points gained, the point-gain sequence replaces the top overlay; TopTutorialViewed
        // is not set on that path.
        if( status.GainPoint > 0)
        {
            var obj = PrefabUtil.Create<TutorialManagerEx>("prefab/activity_tutorial_ex",
                Constant.Static.RtrsCanvasTop, false);
            TutorialManagerEx.Instance.Show(TutorialManagerEx.TutorialType.FREE_POINT_GET);
        }
        else
        {
            showTopAnimation();
        }
    }

    public void showTopAnimation()
    {
        ViewerActivity act = PrefabUtil.Create<ViewerActivity>("prefab/activity_tutorial",
                Constant.Static.RtrsCanvasTop, false);

        // The overlay is found again by its child name; hideTop looks it up the same way.
        Transform rtrsTutorial = Constant.Static.RtrsCanvasTop.FindChild("activity_tutorial");

        Transform rtrsBar = rtrsTutorial.FindChild("ImageBar");
        rtrsBar.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 0);
        // An alpha of 179 out of 255 makes the bar about 70% opaque black.
        rtrsBar.GetComponent<Image>().color = new Color32(0, 0, 0, 179);

        Transform rtrsTutorialTop = rtrsTutorial.FindChild("top");
        rtrsTutorialTop.gameObject.SetActive(true);
        // The inner button closes the overlay and opens the side menu; a tap on the panel itself
        // only closes it.
        rtrsTutorialTop.FindChild("Button").GetComponent<Button>().onClick.AddListener(() =>
        {
            LinkManager.DoubleClickCheck(() =>
            {
                if (isEnableButton)
                    this.hideTopAndMenuOpen();
            });
        });
        rtrsTutorialTop.GetComponent<Button>().onClick.AddListener(()=> {
            LinkManager.DoubleClickCheck(() =>
            {
                if (isEnableButton)
                    this.hideTop();
            });
        });

        //タップして開始表示アニメーション
        Transform rtrsImage = rtrsTutorialTop.FindChild("Image");
        Transform rtrsMov1 = rtrsTutorialTop.FindChild("mov1");
        Transform rtrsMov2 = rtrsTutorialTop.FindChild("mov2");
        Transform rtrsMov3 = rtrsTutorialTop.FindChild("mov3");

        //リングの点滅（常態）
        rtrsImage.DOScale(1.1f, 1f).SetEase(Ease.InOutCubic).SetLoops(-1, LoopType.Yoyo);

        Sequence seq = DOTween.Sequence();
        // The steps run one after another: 0.05 + 0.4 + 0.2 + 0.2 + 0.5 = 1.35 seconds before the
        // buttons are enabled.
        seq.AppendInterval(0.05f).Append(rtrsMov1.DOScale(1.0f, 0.4f).SetEase(Ease.InOutBack))
            .Append(rtrsMov2.DOScale(1.0f, 0.2f).SetEase(Ease.InOutBack))
            .Append(rtrsMov3.GetComponent<Graphic>().DOFade(1.0f, 0.2f))
            .AppendInterval(0.5f)
            .AppendCallback(() =>
            {
                isEnableButton = true;
            });

        inShowTop = true;
        // This runs in the same call, before the sequence's callback can fire, so the buttons
        // start disabled.
        isEnableButton = false;
    }

    public void hideTopAndMenuOpen()
    {
        hideTop();
        SideMenuFragment.Instance.OnClickMenuOpen();
    }

    public void hideTop()
    {
        Transform rtrsTutorialTop = Constant.Static.RtrsCanvasTop.FindChild("activity_tutorial");
        // DestroyImmediate removes the overlay at once, so a later search by name in the same
        // frame will not find it.
        GameObject.DestroyImmediate(rtrsTutorialTop.gameObject);
        
        // This is persisted on every close, including a close forced by dispose.
        instance_.status.TopTutorialViewed = true;
        save();

        inShowTop = false;
    }

    //----------------------------------------------------
    // Viewer
    //----------------------------------------------------
    public static bool shouldViewerTutorial()
    {
        TutorialStatus res = instance_.status;
        // Stays true until hideViewer has run once.
        return !res.ViewerTutorialViewed; //一度でもビューアを見ていない

    }

    public void hideViewer()
    {
        TutorialStatus res = instance_.status;

        // Closing the viewer tutorial also counts as a viewer launch, which is one of the
        // conditions shouldTopTutorial needs.
        res.ViewerTutorialViewed = true;
        res.ViewerLaunched = true; 
        save();

        inShowViewer = false;
    }

	//----------------------------------------------------
	// 保存・読み込み
	//----------------------------------------------------
    static void load()
    {
        // GainPoint is not read back here, so its in-memory value is kept.
        TutorialStatus res = instance_.status;
        res.isSet = false;
        res.ViewerLaunched = UserManager.mViewerLaunched;
        res.TopTutorialViewed = UserManager.getTopTutorialViewed();
        res.ViewerTutorialViewed = UserManager.getViewerTutorialViewed();
    }

    static void save()
    {
        // Writes the three flags back to UserManager.
        TutorialStatus res = instance_.status;
        res.isSet = false;
        UserManager.mViewerLaunched = res.ViewerLaunched;
        UserManager.setTopTutorialViewed(res.TopTutorialViewed);
        UserManager.setViewerTutorialViewed(res.ViewerTutorialViewed);
    }

    //シーン切り替えのたびに消す
    public void dispose()
    {
        // On a scene change, an open overlay is closed, so leaving a scene also marks its tutorial
        // as viewed.
        if (inShowTop)
            hideTop();

        if (inShowViewer)
            hideViewer();
    }
}
