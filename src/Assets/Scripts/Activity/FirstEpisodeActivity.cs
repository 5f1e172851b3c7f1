/*
 * Builds the free first-episode list screen. Awake caches the toolbar and scroll view transforms.
 * Start uses them to wire the menu and point-purchase buttons, switch the toolbar title, show a
 * one-time tutorial and launch the OnLoad coroutine. OnLoad shows a loading sign while episodes
 * are fetched, then either hands them to an adapter with a click callback, shows a no-episodes
 * message, or clears the list on error. Tapping an episode logs an analytics event and opens the
 * viewer. The purchase button loses its listener while the purchase screen is open, and the close
 * callback reattaches it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/*! @brief 無料読切エピソードActivity */
public class FirstEpisodeActivity : MonoBehaviour
{
   /*---定数プロパティ---BEGIN---*/
   private const string SHIFT_ITEM_NAME = "view_main_titlelayout_title_firstepisode";
   /*---定数プロパティ---END---*/

   /*---メンバプロパティ---BEGIN---*/
   /*! @brief ツールバーのTrs */
   private Transform TrsToolbar;
   /*! @brief スクロールビューのTrs */
   private Transform TrsScrollView;
   /*! @brief スクロールコンテンツ */
   private Transform TrsScrollContent;
   /*! @brief 無料読切表示アダプター */
   private FirstEpisodeAdapter firstEpisodeAdapter;
   /*! @brief セル描画用のデータ */
   private FirstEpisodeAdapter.CellInfoViewData firstEpisodeCellViewData;
   /*! @brief APIレスポンスデータ */
   private FirstEpisodeConnection.Response res;
   /*---メンバプロパティ---END---*/

   /*! @brief 初期化 */
   private void Awake() {
      // The Panel child and these relative paths must exist, because Find returns null otherwise
      // and every later lookup through these fields would fail.
      Transform trsPanel = transform.Find("Panel");
      TrsToolbar = trsPanel.Find("toolbar");
      TrsScrollView = trsPanel.Find("activity_container/ScrollView");
      TrsScrollContent = TrsScrollView.Find("ScrollContent");

   }
   /*! @brief ツールバーの設定と読み込み開始 */
   private IEnumerator Start() {
      TrsToolbar.Find("view_main_titlelayout/view_main_titlelayout_title_firstepisode/Text").gameObject.SetActive(false);
      
      {  // メニューボタン・ポイント購入ボタンの設定
         Button btn = TrsToolbar.Find("view_main_titlelayout/view_episode_titlelayout_backlayout").GetComponent<Button>();
         btn.onClick.RemoveAllListeners();
         btn.onClick.AddListener(OnButtonMenu);

         Transform trsPayment = TrsToolbar.Find("view_main_titlelayout/view_main_titlelayout_right_layout");
         // Uses the same item name that is passed to SetPointPanel at the end of Start.
         trsPayment.GetComponent<Point>().setShiftItemName(SHIFT_ITEM_NAME);
         Button btnPayment = trsPayment.GetComponent<Button>();
         btnPayment.onClick.RemoveAllListeners();
         btnPayment.onClick.AddListener(OnButtonPointPayment);
      }
      
      {  // タイトル表示設定
         TrsToolbar.Find("view_main_titlelayout/view_main_titlelayout_title_magazine").gameObject.SetActive(false);
         TrsToolbar.Find("view_main_titlelayout/view_main_titlelayout_title_firstepisode").gameObject.SetActive(true);
         // On tablets only the x of the title text's anchored position moves, to -870, and its y
         // is kept.
         if (Util.isTablet())
         {
             RectTransform titleRect = TrsToolbar.Find("view_main_titlelayout/view_main_titlelayout_title_firstepisode/Text").GetComponent<RectTransform>();
             Vector2 pos = titleRect.anchoredPosition;
             pos.x = -870.0f;
             titleRect.anchoredPosition = pos;
         }
      }
      
      // 無料試し読みのチュートリアルが未だであれば、チュートリアルを表示する。
      if (UserManager.getFirstEpisodeTutorialViewed() == false)
      {
          // The flag is stored before the tutorial is shown, so it appears only on the first
          // visit.
          UserManager.setFirstEpisodeTutorialViewed(true);
          PrefabUtil.Create<TutorialManagerEx>("prefab/activity_tutorial_ex", Constant.Static.RtrsCanvasTop, false);
          TutorialManagerEx.Instance.Show(TutorialManagerEx.TutorialType.FIRST_EPISODE);
      }

      // Loading runs as its own coroutine, so Start configures the point panel without waiting for
      // the request.
      StartCoroutine(OnLoad());

      GaltaZa.instance.SetPointPanel(TrsToolbar.gameObject, false, SHIFT_ITEM_NAME);
      yield break;
   }
   /*! @brief 読み込み処理 */
   private IEnumerator OnLoad() {
      //取得処理中は通信アイコンを表示する
      ModalLoadingSign.Show(false, 100);

      using (var con = new FirstEpisodeConnection()) {
         // Suspends the coroutine on the connection before its error state and response are read.
         yield return con;

         if (!con.IsError())
         { // 読込成功時
            res = con.res;

            firstEpisodeCellViewData = new FirstEpisodeAdapter.CellInfoViewData();
            firstEpisodeCellViewData.scrollView = TrsScrollView.GetComponent<RectTransform>();
            firstEpisodeCellViewData.scrollContent = TrsScrollContent.GetComponent<RectTransform>();
            // Each cell click forwards its episode to OnClickSelectEpisode.
            firstEpisodeCellViewData.OnClick = (FirstEpisodeConnection.Episode id) => { OnClickSelectEpisode(id); };

            if (res.Episodes.Count == 0)
            { // エピソードがない場合
               LinkManager.instance.setContentView(TrsScrollView, "現在、対象のエピソードは\nございません。", 0.0f);
            }
            else
            {
               firstEpisodeAdapter = new FirstEpisodeAdapter();
               // The view data is passed by ref, so the adapter may replace the instance held in
               // this field.
               firstEpisodeAdapter.setFirstEpisodeItems(res.Episodes, ref firstEpisodeCellViewData);
            }
         }
         else
         { // 読込失敗時
            // On failure any existing cells are destroyed and the view gets an empty message.
            Clear();

            LinkManager.instance.setContentView(TrsScrollView, string.Empty, 0.0f);
         }
      }
      ModalLoadingSign.Hide(false);

      // A vertical normalized position of 1.0 is the top, so the list always starts scrolled up.
      TrsScrollView.GetComponent<ScrollRect>().verticalNormalizedPosition = 1.0f;
      yield return null;
   }

   /*! @brief サイドメニューボタンタップ */
   public void OnButtonMenu()
   {
      LinkManager.DoubleClickCheck(() => {
         // The tap does nothing unless the current scene is in the first-episode group.
         if (LinkManager.IsSameSceneGroup(LinkManager.instance.getNowScene(), LinkManager.Scene.FIRST_EPISODE))
         {
            SideMenuFragment.Instance.OnClickMenuOpen();
         }
      });
   }
   /*! @brief エピソードアイテムをクリックした際に呼ばれる処理。詳細画面へ遷移をする */
   public void OnClickSelectEpisode(FirstEpisodeConnection.Episode item)
   {
      CALLEVEL.GAManager.instance.sendEvent("005_tameshiyomi_sakuhin", "sakuhin", item.TitleId);
      LinkManager.instance.LaunchViewerEpisode(item.Id, true, 0);
   }
   /*! @brief ポイント購入ボタンタップ */
   public void OnButtonPointPayment()
   {
      LinkManager.DoubleClickCheck(() => {
         if (LinkManager.IsSameSceneGroup(LinkManager.instance.getNowScene(), LinkManager.Scene.FIRST_EPISODE))
         {
            Button button = TrsToolbar.Find("view_main_titlelayout/view_main_titlelayout_right_layout").GetComponent<Button>();
            // With its listeners removed, the button ignores taps while the purchase screen is
            // open, and PaymentCloseCallback adds the handler back.
            button.onClick.RemoveAllListeners();

            LinkManager.instance.execActivity(LinkManager.Scene.POINT_PURCHASE, -1, PaymentCloseCallback, -1, -1, -1, true, false, false);
         }
      });
   }
   /*! @brief ポイント購入画面から戻った際に呼ばれる処理 */
   void PaymentCloseCallback()
   {
      Button button = TrsToolbar.Find("view_main_titlelayout/view_main_titlelayout_right_layout").GetComponent<Button>();
      button.onClick.RemoveAllListeners();
      button.onClick.AddListener(() => OnButtonPointPayment());
   }

   /*! @brief スクロールコンテンツの子要素を破棄する */
   private void Clear() {
      // Destroy is deferred to the end of the frame, so the children stay in place while this loop
      // runs.
      foreach (Transform child in TrsScrollContent) {
         Destroy(child.gameObject);
      }
   }
}
