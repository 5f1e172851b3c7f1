/*
 * Drives one reusable modal dialog whose prefab holds a child per dialog kind under ScrollContent;
 * each static Show method finds that child by the SCENE name in its parameter object, fills it,
 * wires button listeners and then calls Show to scale the border in. Awake must run first, because
 * it caches the static transforms and close-button sprites that every other method uses. Most Show
 * methods begin with BeforeShowAction, which force-hides a dialog still marked open, and register
 * BackKeyCallback with LinkManager so the back key runs the one-shot BackKeyAction. Hiding strips
 * the listeners from the close button and from every button in the current dialog, deactivates the
 * dialog and unloads every texture loaded while it was shown.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.UI.ProceduralImage;


/// <summary>
/// All state below is static and filled in Awake, so whichever instance woke last is the one every
/// static method drives.
/// </summary>
public class ModalDialog : MonoBehaviour
{
	/// <summary>
	/// Callback type for close, back-key and button actions; the static Hide matches it, which is
	/// why the parameter classes can default their actions to Hide.
	/// </summary>
	public delegate void DefaultAction();

	/// <summary>
	/// Receives the refine bitmask built by the OK button in ShowDialogTitleRefine, a value from 0
	/// to 3.
	/// </summary>
	public delegate void DefaultActionArg(int argc);

	/// <summary>
	/// Parameter classes share one rule: SCENE is the exact name of the child under ScrollContent
	/// that the matching Show method looks up and activates.
	/// </summary>
	public class DialogTest
	{
		public string Text;
		public string SCENE = "DialogTest";
	}

	public class DialogTitleInfoParam
	{
		public string Name;
		public string Author;
		public string Introduction;
		public string ImageUrl;
		public string SCENE = "DialogTitleInfo";
	}

	public class DialogOk
	{
		public string Text;
		public string SCENE = "DialogOk";
	}

	/// <summary>
	/// isMagazine picks the layout: false reroutes to ShowDialogPurchaseEpisode2 with SCENE
	/// rewritten, true keeps the DialogPurchaseEpisode layout; the has* flags decide which sections
	/// are turned on.
	/// </summary>
	public class DialogPurchaseEpisodeParam
	{
		public int EpisodeId;
		public string EpisodeImageUrl;
		public string EpisodeTitle;
		public string EpisodeName;
		public string EpisodeIntroduction;
		public string EpisodeAuthor;
		public int EpisodePoint;
		public bool hasEpisodePointPurchase;
		public int MagazineId;
		public string MagazineCoverImageUrl;
		public string MagazineTitle;
		public string MagazineIssue;
		public int MagazineType;
		public string MagazineDescription;
		public int MagazinePoint;
		public bool hasMagazinePointPurchase;
		public bool hasMagazineSubscriptionPurchase;
		public int TitleId;
		public bool isMagazine;
		public int PointCount;
		public string subscription_image;
		public string SCENE = "DialogPurchaseEpisode";
	}

	public class DialogShareParam
	{
		public string SCENE = "DialogShare";
	}

	/// <summary>
	/// CloseAction is invoked only after the close animation has completed, from inside
	/// HideWithCallback's completion callback.
	/// </summary>
	public class DialogPopupView
	{
		public string ImageUrl;
		public string ButtonName;
		public string Comment;
		public string UrlScheme;
		public int PopupId;
		public string SCENE = "DialogPopupView";
		public DefaultAction CloseAction = Hide;
	}

	/// <summary>
	/// ShowDialogViewerBookmarker calls both actions directly without hiding on its own, so with
	/// the Hide defaults these actions are what actually close the dialog.
	/// </summary>
	public class DialogViewerBookmarker
	{
		public DefaultAction ButtonAction = Hide;
		public DefaultAction CloseAction = Hide;
		public string SCENE = "DialogViewerBookmarker";
	}

	/// <summary>
	/// refineNo is the initial selection passed to ChangeRefineType (0 all, 1 left, 2 right, 3
	/// both); OKAction receives the resulting bitmask.
	/// </summary>
	public class DialogTitleRefine
	{
		public int refineNo;
		public DefaultAction CloseAction = Hide;
		public DefaultActionArg OKAction;
		public string SCENE = "DialogTitleRefine";
	}

	/// <summary>
	/// Count of backdrop taps inside the current double-tap window; OnPointerDown only closes on
	/// the first one, and both CountClick and HideCompletedAction reset it to zero.
	/// </summary>
	public static int m_TouchCount = 0;
	/// <summary>
	/// Length in seconds of the window in which a further tap counts as part of the same burst.
	/// </summary>
	private float m_DoubleClickTime = 0.4f;
	/// <summary>
	/// Time of the most recent backdrop tap, compared by CountClick to decide whether the window
	/// has expired.
	/// </summary>
	private float m_ClickTime = 0f;


	/// <summary>
	/// Root of the modal; its scale and active state control visibility of the whole dialog.
	/// </summary>
	static Transform Trs;
	/// <summary>
	/// ScrollContent, which holds one inactive child per dialog kind.
	/// </summary>
	static Transform TrsContent;
	/// <summary>
	/// The scroll view whose scrolling, mask and width are adjusted per dialog.
	/// </summary>
	static Transform TrsView;
	/// <summary>
	/// The dialog child currently in use; set by each Show method and read afterwards by the hide
	/// path, ChangeRefineType and the reload helpers, and it is not cleared on hide.
	/// </summary>
	static Transform TrsDialog;
	/// <summary>
	/// Shared close button; its listeners are re-added on each show because HideWithCallback
	/// removes them all.
	/// </summary>
	static Transform TrsButton;
	static ModalDialog self;

	static Sprite closeButtonRed;
	static Sprite closeButtonWhite;

	/// <summary>
	/// width is the body width used by both height adjusters and by ShowDialogPurchaseEpisode2 for
	/// the view; width2 is the narrower view width set by BeforeShowAction before every dialog that
	/// calls it.
	/// </summary>
	static float width = 945.0f;
	static float width2 = 877.5f;

	/// <summary>
	/// Default MarginTop flexible height in ShowDialogPurchaseEpisode2, replaced by 120 when no
	/// episode section is shown.
	/// </summary>
	static float marginTopFflexibleHeight = 33.75f;
	/// <summary>
	/// When false, tapping the backdrop does not close the dialog; the red popup-style dialogs set
	/// it false and the white ones set it true.
	/// </summary>
	static bool EnableOnPointDown = true;

	/// <summary>
	/// Set true by Show and false only by Hide; HideWithCallback leaves it untouched, so after a
	/// close that goes through HideWithCallback alone the next BeforeShowAction runs a forced hide
	/// again.
	/// </summary>
	static bool isOpen = false;

	/// <summary>
	/// One-shot back-key handler; BackKeyCallback clears it after running it, and each Show path
	/// that registers with LinkManager sets it anew.
	/// </summary>
	static DefaultAction BackKeyAction;

	/// <summary>
	/// Texture handles returned by TextureManager.Load during a show; DestroyRawImages unloads them
	/// all once the hide completes.
	/// </summary>
	static List<ulong> mRawImageHandlers = new List<ulong>();

	/// <summary>
	/// Caches the shared transforms by fixed child paths, so these paths must match the prefab
	/// hierarchy, and loads both close-button sprites once from Resources.
	/// </summary>
	public void Awake()
	{
		self = this;
		Trs = this.transform;
		TrsContent = Trs.FindChild ("Border/Body/ScrollView/ScrollContent");
		TrsView = Trs.FindChild ("Border/Body/ScrollView");
		TrsButton = Trs.FindChild ("Border/Body/DefaultCloseButton");

		closeButtonRed = Resources.Load<Sprite> ("res/btn_close4@3x");
		closeButtonWhite = Resources.Load<Sprite> ("res/btn_close3@3x");
	}

	public void Start()
	{

	}


	/// <summary>
	/// Converts 0 to 255 channel values to Unity's 0 to 1 range, with alpha left at 1; for example
	/// 239, 30, 24 becomes about 0.937, 0.118, 0.094. Body and scroll view get the same color so
	/// they read as one surface.
	/// </summary>
	public static void setBackgroundColor(int r, int g, int b)
	{
		Color bgColor = new Color ( (float)r / 255.0f, (float)g / 255.0f, (float)b / 255.0f);
		Trs.FindChild ("Border/Body").GetComponent<ProceduralImage> ().color = bgColor;
		Trs.FindChild ("Border/Body/ScrollView").GetComponent<Image> ().color = bgColor;
	}

	/// <summary>
	/// Swaps only the close button's image sprite: the red sprite goes on white dialogs and the
	/// white sprite on red ones.
	/// </summary>
	public static void setCloseButton(Sprite sp)
	{
		Trs.FindChild ("Border/Body/DefaultCloseButton/Image").GetComponent<Image> ().sprite = sp;
	}

	public static void ShowDialogTest(DialogTest dialog)
	{
		BeforeShowAction ();

		// TrsDialog has to be set before AdjustDialogHeight, which reads its height to size the
		// body and border.
		TrsDialog = TrsContent.FindChild (dialog.SCENE);
		setBackgroundColor (255, 255, 255);
		setCloseButton (closeButtonRed);
		EnableOnPointDown = true;

		AdjustDialogHeight ();
		TrsDialog.FindChild ("Text").GetComponent<Text> ().text = dialog.Text;
		// Listeners are attached on every show; they do not pile up because the hide path removes
		// all listeners from this dialog's buttons.
		TrsDialog.FindChild ("Button1").GetComponent<Button> ().onClick.AddListener ( () => {
			LinkManager.DoubleClickCheck(() => {
				SystemDialog.ShowDialogOk(new SystemDialog.DialogOk(){
					Text = "OKですか"
				});
			});
		});
		TrsDialog.FindChild ("Button2").GetComponent<Button> ().onClick.AddListener ( () => {
			LinkManager.DoubleClickCheck(() => {
				SystemDialog.ShowDialogConfirm(
					new SystemDialog.DialogConfirm(){
						Text = "確認お願いします"
					});
			});
		});

		SetDefaultCloseButton ();
		TrsDialog.gameObject.SetActive (true);
		Show ();
	}

	public static void ShowDialogTitleInfo(DialogTitleInfoParam dialog)
	{
		BeforeShowAction ();

		TrsDialog = TrsContent.FindChild (dialog.SCENE);
		setBackgroundColor (255, 255, 255);
		setCloseButton (closeButtonRed);
		EnableOnPointDown = true;

		AdjustDialogHeight ();

		Transform Thumbnail = TrsDialog.FindChild ("Thumbnail");
		RawImage ri = Thumbnail.GetComponent<RawImage> ();
		// The handle is kept so the thumbnail texture is unloaded on hide; the target size is the
		// thumbnail's own rect size.
		mRawImageHandlers.Add(TextureManager.Load (ref ri, dialog.ImageUrl, -1, -1, true,
			Thumbnail.GetComponent<RectTransform> ().sizeDelta));
		TrsDialog.FindChild ("Title").GetComponent<Text> ().text = dialog.Name;
		Text text = TrsDialog.FindChild ("Author").GetComponent<Text> ();
		// Keeps the author text's color but sets alpha to 0, so the author is assigned below yet
		// not visible.
		text.color =  new UnityEngine.Color(text.color.r, text.color.g, text.color.b, 0f);
		text.text = dialog.Author;
		// Every ASCII space in the introduction is replaced by a full-width ideographic space
		// before display.
		TrsDialog.FindChild ("Intro").GetComponent<Text> ().text = dialog.Introduction.Replace (" ", "　");

		SetDefaultCloseButton ();
		TrsDialog.gameObject.SetActive (true);
		Show ();
	}

	public static void ShowDialogOk(DialogOk dialog)
	{
		BeforeShowAction ();

		TrsDialog = TrsContent.FindChild (dialog.SCENE);
		setBackgroundColor (255, 255, 255);
		setCloseButton (closeButtonRed);
		EnableOnPointDown = true;

		AdjustDialogHeight ();
		TrsDialog.FindChild ("Text").GetComponent<Text> ().text = dialog.Text;
		// This dialog's own button is its close path; SetDefaultCloseButton is not called, so the
		// shared close button is not activated here.
		TrsDialog.FindChild ("Button").GetComponent<Button> ().onClick.AddListener ( () => {
			LinkManager.DoubleClickCheck(() => {
				Hide ();
			});
		});
		BackKeyAction = Hide;
		// Registers the modal with LinkManager so a back-key press reaches BackKeyCallback, which
		// runs Hide once.
		LinkManager.instance.SetOtherActivity (LinkManager.Scene.MODAL_DIALOG, BackKeyCallback, IsDisableBackKeyCallback);
		TrsDialog.gameObject.SetActive (true);
		Show ();
	}

	public static void ShowDialogPurchaseEpisode(DialogPurchaseEpisodeParam dialog)
	{
		// Non-magazine purchases use the second layout; SCENE is rewritten first because
		// ShowDialogPurchaseEpisode2 looks the layout up by it.
		if (!dialog.isMagazine)
		{
			dialog.SCENE = "DialogPurchaseEpisode2";
			ShowDialogPurchaseEpisode2(dialog);
			return;
		}


		BeforeShowAction ();

		TrsDialog = TrsContent.FindChild (dialog.SCENE);
		setBackgroundColor (255, 255, 255);
		setCloseButton (closeButtonRed);
		EnableOnPointDown = true;

		// Every section is hidden first because hiding the dialog does not reset its sections, so
		// ones turned on by an earlier show would otherwise stay visible.
		Transform Layout = TrsDialog.FindChild ("Layout");


		// Header エピソード
		Layout.FindChild ("EpisodeHeader").gameObject.SetActive (false);
		// 説明
		Layout.FindChild ("EpisodeDescription").gameObject.SetActive (false);
		// ポイントで読むボタン
		Layout.FindChild ("EpisodePointButton").gameObject.SetActive (false);
		// ポイントについて
		Layout.FindChild ("EpisodeAboutPoint").gameObject.SetActive (false);
		// 利用規約
		Layout.FindChild ("EpisodeAboutRule").gameObject.SetActive (false);
		// 雑誌と登録部分の区切り線
		Layout.FindChild ("EpisodeSeparator").gameObject.SetActive (false);

		// Header 雑誌
		Layout.FindChild ("MagazineHeader").gameObject.SetActive (false);
		// 説明
		Layout.FindChild ("MagazineDescription").gameObject.SetActive (false);
		// ポイントボタン
		Layout.FindChild ("MagazinePointButton").gameObject.SetActive (false);
		// ポイントについて
		Layout.FindChild ("MagazineAboutPoint").gameObject.SetActive (false);
		// サブスクリプション
		Layout.FindChild ("SubscriptionButton").gameObject.SetActive (false);
		// 利用規約
		Layout.FindChild ("MagazineAboutRule").gameObject.SetActive (false);
		// 区切り線
		Layout.FindChild ("MagazineSeparator").gameObject.SetActive (false);

		TrsDialog.gameObject.SetActive (true);


		if (dialog.hasEpisodePointPurchase) {
			// EpisodeHeader
			Transform TrsEpisodeImage = Layout.FindChild ("EpisodeHeader/Image");
			RawImage ri = TrsEpisodeImage.GetComponent<RawImage> ();
			mRawImageHandlers.Add(TextureManager.Load (ref ri, dialog.EpisodeImageUrl,-1, -1, true,
				TrsEpisodeImage.GetComponent<RectTransform> ().sizeDelta));
			Layout.FindChild("EpisodeHeader/Title").GetComponent<Text>().text = dialog.EpisodeTitle;
			Layout.FindChild("EpisodeHeader/Issue").GetComponent<Text>().text = dialog.EpisodeName;
			Layout.FindChild ("EpisodeHeader/Author").GetComponent<Text> ().text = dialog.EpisodeAuthor;
			Layout.FindChild ("EpisodeHeader").gameObject.SetActive (true);

			// Epiosode 説明文
			if(dialog.EpisodeIntroduction.Length > 0)
			{
				// Base height of 200 per text line; descriptions of 60 characters or more get two
				// lines.
				float newHeight = 200.0f ;			//（説明の１行テキストの固定値）
				Transform TrsEpisodeDescText = Layout.FindChild ("EpisodeDescription/Description");
				// Takes the width from the description text's own rect; only the height is changed
				// below.
				Vector2 DiscrRectSize = TrsEpisodeDescText.GetComponent<RectTransform> ().sizeDelta.Clone();

				// Worked example: a 45-character intro gives container height 200, text rect 400
				// and flexible height 200; an 80-character intro gives 400, 800 and 400.
				if (dialog.EpisodeIntroduction.Length >= 60) { //2行
					newHeight = newHeight*2.0f;
				}
				DiscrRectSize.y = newHeight;
				Layout.FindChild("EpisodeDescription").GetComponent<RectTransform>().sizeDelta = DiscrRectSize;
				// The text rect is made twice as tall as its container.
				DiscrRectSize.y = DiscrRectSize.y*2.0f;
				TrsEpisodeDescText.GetComponent<RectTransform>().sizeDelta = DiscrRectSize;
				Layout.FindChild("EpisodeDescription").GetComponent<LayoutElement>().flexibleHeight = newHeight;

				TrsEpisodeDescText.GetComponent<Text>().text = dialog.EpisodeIntroduction.Replace ( " ", "　");
				Layout.FindChild ("EpisodeDescription").gameObject.SetActive (true);
			}

			// ポイントボタン
			Layout.FindChild("EpisodePointButton/Point").GetComponent<Text>().text = dialog.EpisodePoint.ToString();
			Layout.FindChild ("EpisodePointButton").gameObject.SetActive (true);

			Layout.FindChild("EpisodeAboutPoint").gameObject.SetActive(true);
			Layout.FindChild ("EpisodeAboutRule").gameObject.SetActive (true);

			Layout.FindChild ("EpisodePointButton/Image1").GetComponent<Button> ().onClick.AddListener ( () => {
				LinkManager.DoubleClickCheck(() => {
					// ポイントで買う
					PurchaseManager.instance.purchaseEpisode (dialog.EpisodeId, dialog.EpisodePoint, dialog.MagazineId);
				});
			});
			Layout.FindChild ("EpisodeAboutRule/Button").GetComponent<Button> ().onClick.AddListener ( () => {
				LinkManager.DoubleClickCheck(() => {
					OpenWebviewRule();
				});
			});
			Layout.FindChild ("EpisodeAboutPoint/Button").GetComponent<Button> ().onClick.AddListener ( () => {
				LinkManager.DoubleClickCheck(() => {
					OpenWebviewPoint();
				});
			});
		}

		// Magazine section; the separator between sections appears only when the episode section
		// is also shown.
		if (dialog.hasMagazinePointPurchase) {
			if (dialog.hasEpisodePointPurchase) {
				// 雑誌と登録部分の区切り線
				Layout.FindChild ("EpisodeSeparator").gameObject.SetActive (true);
			}

			// MagazineHeader
			Transform TrsMagzetContent = Layout.FindChild ("MagazineHeader/Image");
			RawImage ri = TrsMagzetContent.GetComponent<RawImage> ();
			mRawImageHandlers.Add(TextureManager.Load (ref ri, dialog.MagazineCoverImageUrl,-1,-1, true,
				TrsMagzetContent.GetComponent<RectTransform> ().sizeDelta));
			Layout.FindChild ("MagazineHeader/Title").GetComponent<Text> ().text = dialog.MagazineTitle;
			Layout.FindChild ("MagazineHeader/Issue").GetComponent<Text> ().text = dialog.MagazineIssue;
			Layout.FindChild ("MagazineHeader").gameObject.SetActive (true);

			// MagazineDescription
			float newHeight = 200.0f ;			//（説明の１行テキストの固定値）
			Transform TrsMagzetDescription = Layout.FindChild ("MagazineDescription/Description");
			Vector2 DiscrRectSize = TrsMagzetDescription.GetComponent<RectTransform> ().sizeDelta.Clone();

			if (dialog.MagazineDescription.Length >= 60) { //2行
				newHeight = newHeight*2.0f;
			}
			DiscrRectSize.y = newHeight;
			Layout.FindChild("MagazineDescription").GetComponent<RectTransform>().sizeDelta = DiscrRectSize;
			DiscrRectSize.y = DiscrRectSize.y*2.0f;
			TrsMagzetDescription.GetComponent<RectTransform>().sizeDelta = DiscrRectSize;
			Layout.FindChild("MagazineDescription").GetComponent<LayoutElement>().flexibleHeight = newHeight;

			TrsMagzetDescription.GetComponent<Text> ().text = dialog.MagazineDescription.Replace(" ", "　");
			Layout.FindChild ("MagazineDescription").gameObject.SetActive (true);

			Layout.FindChild ("MagazineDescription").gameObject.SetActive (true);

			// ポイントボタン
			Layout.FindChild("MagazinePointButton/Point").GetComponent<Text>().text = dialog.MagazinePoint.ToString();
			Layout.FindChild ("MagazinePointButton").gameObject.SetActive (true);

			// サブスクリプションボタン
			if (dialog.hasMagazineSubscriptionPurchase) {
				Transform TrsSubscriptionButton = Layout.FindChild ("SubscriptionButton");
				Text subscriptionText = TrsSubscriptionButton.FindChild ("Text").GetComponent<Text> ();
				List<SubscriptionConnection.Asset> asset = IAPManager.instance.subscriptionAsset;
				TrsSubscriptionButton.gameObject.SetActive (true);
				// Drops the last three characters of the button label and appends the yen price of
				// the first subscription tier, or "---" when the asset list is empty; the trim
				// works on whatever text the label currently holds.
				subscriptionText.text = subscriptionText.text.Substring (0, subscriptionText.text.Length - 3);
				subscriptionText.text += (asset.Count > 0) ? asset [0].Tier.Jpy.ToString () : "---";

				// The MagazineInfo child is optional in this layout; the Transform tests false
				// when FindChild finds nothing, so the link is only wired when it exists.
				if(Layout.FindChild("MagazineInfo")) // 雑誌情報
				{
					Layout.FindChild("MagazineInfo/AboutSubscription").gameObject.SetActive(true);
					Layout.FindChild ("MagazineInfo/AboutSubscription/Button").GetComponent<Button> ().onClick.AddListener ( () => {
						LinkManager.DoubleClickCheck(() => {
							OpenWebviewPoint();
						});
					});
				}
			}

			// 「ポイントについて」，「利用規約」
			if (!dialog.hasEpisodePointPurchase) {
				Layout.FindChild ("MagazineAboutPoint").gameObject.SetActive (true);
				Layout.FindChild ("MagazineAboutRule").gameObject.SetActive (true);
				Layout.FindChild ("MagazineAboutRule/Button").GetComponent<Button> ().onClick.AddListener ( () => {
					LinkManager.DoubleClickCheck(() => {
						OpenWebviewRule();
					});
				});
				Layout.FindChild ("MagazineAboutPoint/Button").GetComponent<Button> ().onClick.AddListener ( () => {
					LinkManager.DoubleClickCheck(() => {
						OpenWebviewPoint();
					});
				});
			}
				
			// Magazine purchase passes the episode id too, matching the argument order of
			// purchaseMagazine.
			Layout.FindChild ("MagazinePointButton/Image1").GetComponent<Button> ().onClick.AddListener ( () => {
				LinkManager.DoubleClickCheck(() => {
					PurchaseManager.instance.purchaseMagazine (dialog.MagazineId, dialog.MagazinePoint, dialog.EpisodeId);
				});
			});

			// The subscription listener is added whatever the flags say; the button only receives
			// clicks when hasMagazineSubscriptionPurchase turned it on above.
			Layout.FindChild ("SubscriptionButton/Image").GetComponent<Button> ().onClick.AddListener ( () => {
				LinkManager.DoubleClickCheck(() => {
					PurchaseManager.instance.purchaseSubscription (dialog.EpisodeId, dialog.MagazineId);
				});
			});


		}

		// キック、オートレイアウトによる高さ調整
		AdjustDialogHeightByAutoLayout (0f);

		// Height is taken from the sections that are active at this point, so every section toggle
		// must happen before the auto-layout sizing call above.
		SetDefaultCloseButton ();
		// キック、描画
		TrsDialog.gameObject.SetActive (true);
		Show ();
	}

	public static void ShowDialogPurchaseEpisode2(DialogPurchaseEpisodeParam dialog)
	{
		// Sends the screen view and resets the tutorial GainPoint before anything is shown.
		CALLEVEL.GAManager.instance.sendScreenView ("018_episode");

		BeforeShowAction ();
		TutorialManager.instance.GainPoint = 0;
		Vector2 TrsViewSizeDelta = TrsView.GetComponent<RectTransform> ().sizeDelta;
		// Restores the wider width for the view, overriding the narrower width2 just applied by
		// BeforeShowAction.
		TrsView.GetComponent<RectTransform> ().sizeDelta = new Vector2 (width, TrsViewSizeDelta.y);
		float marginTopFlexibleHeight = marginTopFflexibleHeight;

		TrsDialog = TrsContent.FindChild (dialog.SCENE);
		setBackgroundColor (255, 255, 255);
		setCloseButton (closeButtonRed);
		EnableOnPointDown = true;

		Transform Layout = TrsDialog.FindChild ("Layout");

		// One identifier built from TitleId and EpisodeId, captured by every analytics event in
		// this dialog.
		string gaParam = StringExtensions.Formats("{0}_{1}", dialog.TitleId, dialog.EpisodeId);

		// Header エピソード
		Layout.FindChild ("EpisodeHeader").gameObject.SetActive (false);
		// 説明
		Layout.FindChild ("EpisodeDescription").gameObject.SetActive (false);
		// ポイントで読むボタン
		Layout.FindChild ("EpisodePointButton").gameObject.SetActive (false);
		// ポイントについて
		Layout.FindChild ("EpisodeAboutPoint").gameObject.SetActive (false);
		// 利用規約
		Layout.FindChild ("EpisodeAboutRule").gameObject.SetActive (false);

		TrsDialog.gameObject.SetActive (true);

		// ポイント
		Layout.FindChild ("PointPaymentButton/Image1/Point").GetComponent<Text> ().text = Point.MaxLimit(dialog.PointCount).ToString();

		if (dialog.hasEpisodePointPurchase) {
            Transform TrsEpisodeImage = Layout.FindChild("EpisodeHeader/Image");
            RawImage ri = TrsEpisodeImage.GetComponent<RawImage>();
            mRawImageHandlers.Add(TextureManager.Load(ref ri, dialog.EpisodeImageUrl, -1, -1, true,
                TrsEpisodeImage.GetComponent<RectTransform>().sizeDelta));

            Text Title = Layout.FindChild("EpisodeHeader/Title").GetComponent<Text>();
            Text Issue = Layout.FindChild("EpisodeHeader/Issue").GetComponent<Text>();
			Text Author = Layout.FindChild ("EpisodeHeader/Author").GetComponent<Text> ();

			Title.text = dialog.EpisodeTitle;
			Issue.text = dialog.EpisodeName;
			Author.text = dialog.EpisodeAuthor;

			// All three header texts keep their colors with alpha 0, so their values are assigned
			// but not visible.
			Title.color =  new UnityEngine.Color(Title.color.r, Title.color.g, Title.color.b, 0f);
			Issue.color = new UnityEngine.Color(Issue.color.r, Issue.color.g, Issue.color.b, 0f);
			Author.color = new UnityEngine.Color(Author.color.r, Author.color.g, Author.color.b, 0f);

			Layout.FindChild ("EpisodeHeader").gameObject.SetActive (true);

			// Epiosode 説明文
			if(dialog.EpisodeIntroduction.Length > 0)
			{
				Transform TrsEpisodeDescText = Layout.FindChild ("EpisodeDescription/Description");
				Vector2 descRectSize = TrsEpisodeDescText.GetComponent<RectTransform> ().sizeDelta.Clone();
				TrsEpisodeDescText.GetComponent<Text>().text = dialog.EpisodeIntroduction.Replace ( " ", "　");

				Layout.FindChild ("EpisodeDescription").gameObject.SetActive (true);

				// preferredHeight is read after the text is assigned and the section activated, so
				// it reflects the new wrapped text.
				float textHeight = Layout.FindChild ("EpisodeDescription/Description").GetComponent<Text> ().preferredHeight;
				TrsEpisodeDescText.GetComponent<RectTransform> ().sizeDelta = new Vector2( descRectSize.x , textHeight);

				// Worked example: a preferred height of 300 gives a text rect 300 tall, flexible
				// height 300 / 2 + 20 = 170 and a container 150 tall.
				float hof = textHeight / 2.0f + 20.0f;
				Layout.FindChild ("EpisodeDescription").GetComponent<LayoutElement> ().flexibleHeight = hof;

				Layout.FindChild ("EpisodeDescription").GetComponent<RectTransform> ().sizeDelta = new Vector2( Layout.FindChild("EpisodeDescription").GetComponent<RectTransform>().sizeDelta.x , textHeight / 2.0f);
			}

			// ポイントボタン
			Layout.FindChild("EpisodePointButton/Point").GetComponent<Text>().text = dialog.EpisodePoint.ToString() + "ポイントで購入";
			Layout.FindChild ("EpisodePointButton").gameObject.SetActive (true);

			Layout.FindChild("EpisodeAboutPoint").gameObject.SetActive(true);
			Layout.FindChild ("EpisodeAboutRule").gameObject.SetActive (true);

			Layout.FindChild ("EpisodePointButton/Image1").GetComponent<Button> ().onClick.AddListener ( () => {
				LinkManager.DoubleClickCheck(() => {
					CALLEVEL.GAManager.instance.sendEvent("018_episode_buy", "episode", gaParam);
					// ポイントで買う
					PurchaseManager.instance.purchaseEpisode (dialog.EpisodeId, dialog.EpisodePoint, dialog.MagazineId);
				});
			});
			Layout.FindChild ("EpisodeAboutRule/Button").GetComponent<Button> ().onClick.AddListener ( () => {
				LinkManager.DoubleClickCheck(() => {
					LinkManager.disableActivityViewer ();
					OpenWebviewRule();
				});
			});
			Layout.FindChild ("EpisodeAboutPoint/Button").GetComponent<Button> ().onClick.AddListener ( () => {
				LinkManager.DoubleClickCheck(() => {
					LinkManager.disableActivityViewer ();
					OpenWebviewPoint();
				});
			});
		} else {
			// Without an episode section the top margin grows from 33.75 to 120.
			marginTopFlexibleHeight = 120f;
		}
		Layout.FindChild ("MarginTop").GetComponent<LayoutElement> ().flexibleHeight = marginTopFlexibleHeight;

		// Both point buttons open POINT_PURCHASE and differ only in the analytics event name they
		// send first.
		Layout.FindChild ("PointPaymentButton/Image1").GetComponent<Button> ().onClick.AddListener ( () => {
			LinkManager.DoubleClickCheck(() => {
				CALLEVEL.GAManager.instance.sendEvent("018_episode_point_ur", "episode", gaParam);
				LinkManager.instance.execActivity (LinkManager.Scene.POINT_PURCHASE);
			});
		});
		Layout.FindChild ("BuyPointButton/Image1").GetComponent<Button> ().onClick.AddListener ( () => {
			LinkManager.DoubleClickCheck(() => {
				CALLEVEL.GAManager.instance.sendEvent("018_episode_point", "episode", gaParam);
				LinkManager.instance.execActivity (LinkManager.Scene.POINT_PURCHASE);
			});
		});
		Layout.FindChild ("FreePointGetButton/Image1").GetComponent<Button> ().onClick.AddListener ( () => {
			LinkManager.DoubleClickCheck(() => {
				CALLEVEL.GAManager.instance.sendEvent("018_episode_pointget", "episode", gaParam);
				// The current activity is deleted before the privilege-episode activity is
				// executed.
				LinkManager.instance.deleteActivity();

				LinkManager.instance.execActivity (LinkManager.Scene.PRIVILEGE_EPISODE);
			});
		});

		if (dialog.hasMagazinePointPurchase) {
			Layout.FindChild ("EpisodeSeparator2").gameObject.SetActive (true);

			Layout.FindChild ("MagazineInfo").gameObject.SetActive (true);

			// 雑誌ボタン
			Transform TrsMagzetContent = Layout.FindChild ("MagazineInfo/MagazineButton/Image1/RawImage");
			RawImage ri = TrsMagzetContent.GetComponent<RawImage> ();
			// The cover is loaded at a fixed 152 by 218 target size, not the RawImage's rect size.
			mRawImageHandlers.Add(TextureManager.Load (ref ri, dialog.MagazineCoverImageUrl,-1,-1, true,
				new Vector2(152.0f, 218.0f)));
			// Shows the magazine price with a "p" suffix, for example 300 becomes "300p".
			Layout.FindChild ("MagazineInfo/MagazineButton/Image1/Image/Text").GetComponent<Text> ().text = dialog.MagazinePoint.ToString() + "p";

			Transform TrsMagazineButton = Layout.FindChild ("MagazineInfo/MagazineButton");
			Vector2 newPos = TrsMagazineButton.GetComponent<RectTransform> ().anchoredPosition;

			// subscriptionHeight stays 0 when the subscription block is hidden, which collapses
			// AboutSubscription's rect below; baseHeight is the MagazineInfo height used in that
			// case.
			float subscriptionHeight = 0;
			float baseHeight = 486f;
			Vector2 TrsSubscriptionSize = Layout.FindChild("MagazineInfo/AboutSubscription").GetComponent<RectTransform>().sizeDelta;
			Vector2 TrsMagazineInfoSize = Layout.FindChild("MagazineInfo").GetComponent<RectTransform>().sizeDelta;
			// サブスクリプションボタン
			if (!dialog.hasMagazineSubscriptionPurchase || dialog.MagazineType != 1 || UserManager.getIsSubscriber()) {
				Layout.FindChild ("MagazineInfo/SubscriptionButton").gameObject.SetActive (false);
				Layout.FindChild ("MagazineInfo/AboutSubscription").gameObject.SetActive (false);
				// オフセット調整
				newPos = new Vector2 (-190f, newPos.y);
				Layout.FindChild ("MagazineInfo").GetComponent<RectTransform> ().sizeDelta = new Vector2(TrsMagazineInfoSize.x, baseHeight);
			} else {
				Layout.FindChild ("MagazineInfo/SubscriptionButton").gameObject.SetActive (true);
				// This link opens the subscription webview directly, like OpenWebviewPoint, after
				// disabling the activity viewer, and does not go through DoubleClickCheck.
				Layout.FindChild ("MagazineInfo/AboutSubscription/Button").GetComponent<Button> ().onClick.AddListener ( () => {
					LinkManager.disableActivityViewer ();
					Transform webview = PrefabUtil.FindOrCreate<Transform> ("prefab/activity_purchaseweb", Constant.Static.RtrsCanvasTop, false);
					webview.gameObject.SetActive (true);
					webview.GetComponent<PurchaseWebview>().StartShowWeb("about/subscription");
				});

				// オフセット調整
				newPos = new Vector2 (-400f, newPos.y);

				Layout.FindChild("MagazineInfo/AboutSubscription").gameObject.SetActive(true);
				// The text's preferred height becomes the AboutSubscription rect height applied
				// after this branch.
				subscriptionHeight = Layout.FindChild ("MagazineInfo/AboutSubscription/Text").GetComponent<Text> ().preferredHeight;

				// サブスクリプションボタン(金額)
				Layout.FindChild ("MagazineInfo/SubscriptionButton/Image1").GetComponent<Button> ().onClick.AddListener ( () => {
					LinkManager.DoubleClickCheck(() => {
						CALLEVEL.GAManager.instance.sendEvent("018_episode_teiki", "episode", gaParam);

						PurchaseManager.instance.purchaseSubscription (dialog.EpisodeId, dialog.MagazineId);
					});
				});

			}

			// サブスクリプションの合計高さで雑誌エリアのマージンを補正
			Layout.FindChild("MagazineInfo/AboutSubscription").GetComponent<RectTransform>().sizeDelta = new Vector2(TrsSubscriptionSize.x, subscriptionHeight);
			// newPos holds the x offset chosen in the branch above and the y read from the button
			// before it.
			TrsMagazineButton.GetComponent<RectTransform> ().anchoredPosition = newPos;

			// 雑誌ボタン(金額), (詳細)
			Layout.FindChild ("MagazineInfo/MagazineButton/Image1").GetComponent<Button> ().onClick.AddListener ( () => {
				LinkManager.DoubleClickCheck(() => {
					CALLEVEL.GAManager.instance.sendEvent("018_episode_zasshi", "episode", 
						StringExtensions.Formats("{0}_{1}", dialog.TitleId, dialog.MagazineId));
					PurchaseManager.instance.purchaseMagazine (dialog.MagazineId, dialog.MagazinePoint, dialog.EpisodeId);
				});
			});


            // サブスクリプションボタンに画像を設定
            {
				Transform TrsSubscriptionButton = Layout.FindChild("MagazineInfo/SubscriptionButton/Image1");
                RawImage subscriptionImage = TrsSubscriptionButton.GetComponent<RawImage>();
                // This handle is tracked like the others so the subscription image is unloaded on
                // hide.
                mRawImageHandlers.Add(TextureManager.Load(ref subscriptionImage, dialog.subscription_image,
                    -1, -1, true, Vector2.zero, 2.0f, true));
			}

		} else {
			// Both magazine parts are hidden explicitly so state from an earlier show does not
			// remain.
			Layout.FindChild ("EpisodeSeparator2").gameObject.SetActive (false);

			Layout.FindChild ("MagazineInfo").gameObject.SetActive (false);
		}

		// Sizes the dialog from the sections now active; must run after all toggles above.
		AdjustDialogHeightByAutoLayout (0f);
		SetDefaultCloseButton ();
		TrsDialog.gameObject.SetActive (true);
		Show ();
	}
    
	/// <summary>
	/// True when the current dialog has the point label path of the second purchase layout; since
	/// TrsDialog is not cleared on hide, the check follows the last dialog shown.
	/// </summary>
	public static bool IsReloadDialogPurchaseEpisode2()
    {
        if (TrsDialog != null)
        {
            var Layout = TrsDialog.FindChild("Layout");
            if (Layout != null)
            {
                var TrsPoint = Layout.FindChild("PointPaymentButton/Image1/Point");
                if (TrsPoint != null)
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Rewrites the point label with the current balance capped by Point.MaxLimit, guarded by the
    /// same path checks as IsReloadDialogPurchaseEpisode2.
    /// </summary>
    public static void ReloadDialogPurchaseEpisode2()
    {
        if (TrsDialog != null)
        {
            var Layout = TrsDialog.FindChild("Layout");
            if (Layout != null)
            {
                var TrsPoint = Layout.FindChild("PointPaymentButton/Image1/Point");
                if (TrsPoint != null)
                {
                    int p = Point.getPoint();
                    TrsPoint.GetComponent<Text>().text = Point.MaxLimit(p).ToString();
                }
            }
        }
    }

    public static void ShowDialogShare(DialogShareParam dialog)
	{
		BeforeShowAction ();

		TrsDialog = TrsContent.FindChild (dialog.SCENE);
		setBackgroundColor (255, 255, 255);
		setCloseButton (closeButtonRed);
		EnableOnPointDown = true;
		AdjustDialogHeight ();
		// Back key only hides; the shared close button is not wired here because
		// SetDefaultCloseButton is not called.
		BackKeyAction = Hide;
		LinkManager.instance.SetOtherActivity (LinkManager.Scene.MODAL_DIALOG, BackKeyCallback, IsDisableBackKeyCallback);
			

		TrsDialog.FindChild ("twitter").GetComponent<Button> ().onClick.AddListener ( () => {
			LinkManager.DoubleClickCheck(() => {
				// Each share button hides first and, once the close animation completes, passes
				// its own code, 10 to 13, to SideView.PushButton.
				HideWithCallback (() => {
					SideView sv = new SideView ();
					sv.PushButton (10);
				});
			});
		});
		TrsDialog.FindChild ("facebook").GetComponent<Button> ().onClick.AddListener ( () => {
			LinkManager.DoubleClickCheck(() => {
				HideWithCallback (() => {
					SideView sv = new SideView ();
					sv.PushButton (11);
				});
			});
		});
		TrsDialog.FindChild ("line").GetComponent<Button> ().onClick.AddListener ( () => {
			LinkManager.DoubleClickCheck(() => {
				HideWithCallback (() => {
					SideView sv = new SideView ();
					sv.PushButton (12);
				});
			});
		});
		TrsDialog.FindChild ("mail").GetComponent<Button> ().onClick.AddListener ( () => {
			LinkManager.DoubleClickCheck(() => {
				HideWithCallback (() => {
					SideView sv = new SideView ();
					sv.PushButton (13);
				});
			});
		});
		TrsDialog.gameObject.SetActive (true);
		Show ();
	}

	public static void ShowDialogPopupView(DialogPopupView dialog)
	{
		BeforeShowAction ();
		CALLEVEL.GAManager.instance.sendScreenView ("002_popup");
		TrsDialog = TrsContent.FindChild (dialog.SCENE);
		setBackgroundColor (239, 30, 24);
		setCloseButton (closeButtonWhite);
		EnableOnPointDown = false;
		// A nonzero width replaces the default 945, so this popup is 1012.5 wide.
		AdjustDialogHeight (1012.5f);

		Transform TrsViewImage = TrsDialog.FindChild ("View/Image");
		RawImage ri = TrsViewImage.GetComponent<RawImage> ();
		mRawImageHandlers.Add(TextureManager.Load (ref ri, dialog.ImageUrl, -1, -1, true,
			TrsViewImage.GetComponent<RectTransform> ().sizeDelta));
		TrsDialog.FindChild ("Button/Text").GetComponent<Text> ().text = dialog.ButtonName;
		TrsDialog.FindChild ("View/Comment").GetComponent<Text> ().text = dialog.Comment;
		// Captures the scheme in a local for the button closure below.
		string url = dialog.UrlScheme;
		TrsDialog.FindChild ("Button").GetComponent<Button> ().onClick.AddListener ( () => {
			LinkManager.DoubleClickCheck(() => {
				CALLEVEL.GAManager.instance.sendEvent("002_popup_button", "popup",dialog.PopupId);
				// Hide only starts the close animation, so unmarking and launching happen right
				// away, without waiting for it to finish.
				Hide();

				ViewerBookmarker.unmark ();
				LinkManager.instance.launchActivity (url);
			});
		});
		// The back key sends the close event, then runs CloseAction after the close animation
		// completes.
		BackKeyAction = () => {
			CALLEVEL.GAManager.instance.sendEvent("002_popup_close", "popup",dialog.PopupId);
			HideWithCallback (() => {
					dialog.CloseAction ();
			});
		};
		LinkManager.instance.SetOtherActivity (LinkManager.Scene.MODAL_DIALOG, BackKeyCallback, IsDisableBackKeyCallback);
		// This dialog wires the shared close button itself, on the same path as the back key,
		// instead of using SetDefaultCloseButton.
		TrsButton.GetComponent<Button> ().onClick.AddListener ( () => {
			LinkManager.DoubleClickCheck(() => {
				CALLEVEL.GAManager.instance.sendEvent("002_popup_close", "popup",dialog.PopupId);
				HideWithCallback (() => {
						dialog.CloseAction ();
				});
			});
		});
		TrsButton.gameObject.SetActive (true);
		TrsDialog.gameObject.SetActive (true);
		Show ();
	}

	public static void ShowDialogViewerBookmarker(DialogViewerBookmarker dialog)
	{
		BeforeShowAction ();

		TrsDialog = TrsContent.FindChild (dialog.SCENE);
		setBackgroundColor (239, 30, 24);
		setCloseButton (closeButtonWhite);
		EnableOnPointDown = false;
		AdjustDialogHeight (1012.5f);

		TrsDialog.FindChild ("Button").GetComponent<Button> ().onClick.AddListener ( () => {
			LinkManager.DoubleClickCheck(() => {
				// ButtonAction runs before ViewerBookmarker.unmark, and neither step hides the
				// dialog on its own.
				dialog.ButtonAction ();
				ViewerBookmarker.unmark ();
			});
		});
		BackKeyAction = () => {
			dialog.CloseAction ();
		};
		LinkManager.instance.SetOtherActivity (LinkManager.Scene.MODAL_DIALOG, BackKeyCallback, IsDisableBackKeyCallback);
		TrsButton.GetComponent<Button> ().onClick.AddListener ( () => {
			LinkManager.DoubleClickCheck(() => {
				dialog.CloseAction ();
			});
		});
		TrsButton.gameObject.SetActive (true);
		TrsDialog.gameObject.SetActive (true);
		Show ();
	}

	public static void ShowDialogTitleRefine(DialogTitleRefine dialog)
	{
		// Unlike the other Show methods, BeforeShowAction is not called, so an open dialog is not
		// force-hidden first and the view width is not reset to width2.
		TrsDialog = TrsContent.FindChild (dialog.SCENE);
		setBackgroundColor (255, 255, 255);
		setCloseButton (closeButtonRed);
		EnableOnPointDown = true;
		AdjustDialogHeight ();

		TrsDialog.FindChild ("ButtonOK").GetComponent<Button> ().onClick.AddListener ( () => {
			LinkManager.DoubleClickCheck(()=> {
				Hide ();
				// Bitmask: 1 for left selected, 2 for right selected, counted only while All is
				// not selected; All selected gives 0, left alone 1, right alone 2, both 3. Hide
				// only starts the animation, so the toggle states are still readable here.
				int checkCount = 0;
				if (TrsDialog.FindChild ("ButtonAll/Off").gameObject.activeSelf) {
					if (!TrsDialog.FindChild ("ButtonL/Off").gameObject.activeSelf) {
						checkCount += 1;
					}
					if (!TrsDialog.FindChild ("ButtonR/Off").gameObject.activeSelf) {
						checkCount += 2;
					}
				}
				dialog.OKAction (checkCount);
			});
		});

		// isInit true makes 1 and 2 select just that side rather than toggling it.
		ChangeRefineType (dialog.refineNo, true);

		TrsDialog.FindChild ("ButtonAll").GetComponent<Button> ().onClick.AddListener ( () => {
			LinkManager.DoubleClickCheck(() => {
				ChangeRefineType (0, false);
			});
		});
		TrsDialog.FindChild ("ButtonL").GetComponent<Button> ().onClick.AddListener ( () => {
			LinkManager.DoubleClickCheck(() => {
				ChangeRefineType (1, false);
			});
		});
		TrsDialog.FindChild ("ButtonR").GetComponent<Button> ().onClick.AddListener ( () => {
			LinkManager.DoubleClickCheck(() => {
				ChangeRefineType (2, false);
			});
		});

		SetDefaultCloseButton ();
		TrsDialog.gameObject.SetActive (true);
		Show ();
	}

	/// <summary>
	/// An active "Off" child means that button is deselected. 0 selects All only; 3 selects both
	/// sides with All off; on init, 1 or 2 select that side alone. On a tap, 1 or 2 first deselect
	/// All and then toggle their side; turning a side off while the other is already off re-selects
	/// All. Other values change nothing.
	/// </summary>
	public static void ChangeRefineType(int refineNo, bool isInit = false)
	{
		if (refineNo == 0) {
			TrsDialog.FindChild ("ButtonAll/Off").gameObject.SetActive (false);
			TrsDialog.FindChild ("ButtonL/Off").gameObject.SetActive (true);
			TrsDialog.FindChild ("ButtonR/Off").gameObject.SetActive (true);
		} else if (refineNo == 1) {
			TrsDialog.FindChild ("ButtonAll/Off").gameObject.SetActive (true);
			if (isInit) {
				TrsDialog.FindChild ("ButtonL/Off").gameObject.SetActive (false);
				TrsDialog.FindChild ("ButtonR/Off").gameObject.SetActive (true);
			} else {
				if (TrsDialog.FindChild ("ButtonL/Off").gameObject.activeSelf) {
					TrsDialog.FindChild ("ButtonL/Off").gameObject.SetActive (false);
				} else {
					TrsDialog.FindChild ("ButtonL/Off").gameObject.SetActive (true);
					if (TrsDialog.FindChild ("ButtonR/Off").gameObject.activeSelf) {
						TrsDialog.FindChild ("ButtonAll/Off").gameObject.SetActive (false);
					}
				}
			}
		} else if (refineNo == 2) {
			TrsDialog.FindChild ("ButtonAll/Off").gameObject.SetActive (true);
			if (isInit) {
				TrsDialog.FindChild ("ButtonL/Off").gameObject.SetActive (true);
				TrsDialog.FindChild ("ButtonR/Off").gameObject.SetActive (false);
			} else {
				if (TrsDialog.FindChild ("ButtonR/Off").gameObject.activeSelf) {
					TrsDialog.FindChild ("ButtonR/Off").gameObject.SetActive (false);
				} else {
					TrsDialog.FindChild ("ButtonR/Off").gameObject.SetActive (true);
					if (TrsDialog.FindChild ("ButtonL/Off").gameObject.activeSelf) {
						TrsDialog.FindChild ("ButtonAll/Off").gameObject.SetActive (false);
					}
				}
			}
		} else if (refineNo == 3) {
			TrsDialog.FindChild ("ButtonAll/Off").gameObject.SetActive (true);
			TrsDialog.FindChild ("ButtonL/Off").gameObject.SetActive (false);
			TrsDialog.FindChild ("ButtonR/Off").gameObject.SetActive (false);
		}
	}


	/// <summary>
	/// Re-adds the close listener (the previous one was removed on hide), shows the button, sets
	/// the back key to Hide and registers with LinkManager.
	/// </summary>
	static void SetDefaultCloseButton()
	{
		TrsButton.GetComponent<Button> ().onClick.AddListener ( () => {
			LinkManager.DoubleClickCheck(()=> {
				Hide();
			});
		});
		TrsButton.gameObject.SetActive (true);
		BackKeyAction = Hide;
		LinkManager.instance.SetOtherActivity (LinkManager.Scene.MODAL_DIALOG, BackKeyCallback, IsDisableBackKeyCallback);
	}

	/// <summary>
	/// A width of 0 means the default 945. The height comes from the current dialog's rect and is
	/// capped at canvas height minus 100; only a capped dialog scrolls and masks. Example: canvas
	/// 1920 and dialog 2000 give a 945 by 1820 body, a 949 by 1824 border and scrolling on.
	/// </summary>
	static void AdjustDialogHeight(float w = 0.0f)
	{
		w = (w == 0.0f) ? width : w;

		Vector2 size = new Vector2 (w, TrsDialog.GetComponent<RectTransform> ().sizeDelta.y);
		float maxHeight = Constant.Static.RtrsCanvas.GetComponent<RectTransform> ().sizeDelta.y - 100f;

		if (size.y > maxHeight) {
			size.y = maxHeight;
			TrsView.GetComponent<ScrollRectExt> ().vertical = true;
			TrsView.GetComponent<Mask> ().enabled = true;
		} else {
			TrsView.GetComponent<ScrollRectExt> ().vertical = false;
			TrsView.GetComponent<Mask> ().enabled = false;
		}
		Trs.FindChild ("Border/Body").GetComponent<RectTransform> ().sizeDelta = size;
		size.x = size.x+4;
		size.y = size.y+4;
		Trs.FindChild ("Border").GetComponent<RectTransform> ().sizeDelta = size;
	}

	/// <summary>
	/// Sums the heights of active Layout children, for example 300 + 400 + 200 = 900, and applies
	/// that to the content and dialog. Body width is always 945 here and the mask always stays on,
	/// unlike AdjustDialogHeight.
	/// </summary>
	static void AdjustDialogHeightByAutoLayout( float _ForceHeight = 0.0f)
	{
		float HOffset = 0.0f;

		foreach (Transform child in TrsDialog.FindChild ("Layout")) {
			if (child.gameObject.activeSelf) {
				HOffset += child.GetComponent<RectTransform> ().sizeDelta.y;
			}
		}

		Vector2 size = new Vector2 (0.0f, HOffset);
		TrsContent.GetComponent<RectTransform> ().sizeDelta = size;
		TrsDialog.GetComponent<RectTransform> ().sizeDelta = size;

		// The same cap as AdjustDialogHeight: canvas height minus 100, beyond which the view
		// scrolls.
		float maxHeight = Constant.Static.RtrsCanvas.GetComponent<RectTransform> ().sizeDelta.y - 100f;

		if (size.y > maxHeight) {
			size.y = maxHeight;
			TrsView.GetComponent<ScrollRectExt> ().vertical = true;
		} else {
			TrsView.GetComponent<ScrollRectExt> ().vertical = false;
		}
		size = new Vector2 (width, size.y);
		Trs.FindChild ("Border/Body").GetComponent<RectTransform> ().sizeDelta = size;
		size.x = size.x+4;
		// The border is kept 4 units larger than the body in each dimension.
		size.y = size.y+4;
		Trs.FindChild ("Border").GetComponent<RectTransform> ().sizeDelta = size;
		TrsView.GetComponent<Mask> ().enabled = true;
	}


	static void BeforeShowAction()
	{
		if (isOpen) {
			// Forced hide without animation and without ending the activity in LinkManager, so the
			// new dialog replaces the old one immediately.
			HideWithCallback (null, false, true);
		}

		Vector2 TrsViewSizeDelta = TrsView.GetComponent<RectTransform> ().sizeDelta;
		// Narrows the view to width2 while keeping its height; ShowDialogPurchaseEpisode2 widens
		// it again.
		TrsView.GetComponent<RectTransform> ().sizeDelta = new Vector2 (width2, TrsViewSizeDelta.y);
	}

	public static void Show()
	{
		// If the side menu exists, its error menu is hidden before the modal appears.
		GameObject sideMenu = GameObject.Find("Main Camera/Canvas/Top/activity_sidemenu");
		if( sideMenu != null )
		{
			var sideMenuFragment = sideMenu.GetComponent<SideMenuFragment>();
			if (sideMenuFragment != null)
			{
				sideMenuFragment.OnErrorMenuHide();
			}
		}
		
		isOpen = true;
		Trs.GetComponent<RectTransform> ().localScale = new Vector2 (1.0f, 1.0f);
		// The border starts at scale 0 and tweens to 1 over 0.25 seconds, which also blocks the
		// back key meanwhile through IsDisableBackKeyCallback.
		Trs.FindChild ("Border").GetComponent<RectTransform> ().localScale = new Vector2 (0.0f, 0.0f);
		self.gameObject.SetActive (true);
		Trs.FindChild ("Border").GetComponent<RectTransform> ().DOScale (new Vector3 (1.0f, 1.0f), 0.25f).SetEase (Ease.InOutExpo).OnComplete(
		() => {
			// The view, which HideCompletedAction deactivates, comes back here once the tween
			// finishes; switching it off then on also runs its OnDisable and OnEnable if it was
			// already active. A normalized position of 1 scrolls it to the top.
			TrsView.gameObject.SetActive(false);
			TrsView.gameObject.SetActive(true);
			TrsView.GetComponent<ScrollRect>().verticalNormalizedPosition = 1.0f;
			Canvas.ForceUpdateCanvases();
		});
	}

	/// <summary>
	/// The only hide path that clears isOpen.
	/// </summary>
	public static void Hide()
	{
		isOpen = false;
		HideWithCallback ();
	}

	public static void HideWithCallback( DefaultAction action = null, bool isAnimation = true ,bool isForceHide = false)
	{
		if (!isForceHide) {
			// A forced hide skips telling LinkManager the activity ended, since a new dialog
			// follows right away.
			LinkManager.instance.SetActivityEnd (false, false);
		}
		TrsButton.GetComponent<Button> ().onClick.RemoveAllListeners ();
		// Passing true includes inactive buttons, so listeners on hidden sections are removed too.
		foreach (Button button in TrsDialog.GetComponentsInChildren<Button>(true)) {
			button.onClick.RemoveAllListeners ();
		}
		
		if (isAnimation) {
			// The animated path scales the border to 0 over 0.25 seconds and finishes in its
			// completion callback; otherwise it finishes at once.
			Trs.FindChild ("Border").GetComponent<RectTransform> ().DOScale (new Vector3 (0f, 0f), 0.25f).SetEase (Ease.InOutExpo).OnComplete(
			() => {
				HideCompletedAction(action);
			});
		}else
		{
			HideCompletedAction(action);
		}
	}

	private static void HideCompletedAction( DefaultAction action = null )
	{
		// Everything is deactivated and textures unloaded before the action runs, so an action
		// that opens another dialog starts from a closed state.
		TrsDialog.gameObject.SetActive (false);
		self.gameObject.SetActive (false);
		TrsView.gameObject.SetActive (false);
		TrsButton.gameObject.SetActive (false);
		DestroyRawImages();

		if (action != null) {
			action ();
		}
		m_TouchCount = 0;
	}

	public static void OpenWebviewRule()
	{
		// Reuses or creates the purchase webview under the top canvas and opens its rule page.
		Transform webview = PrefabUtil.FindOrCreate<Transform>("prefab/activity_purchaseweb", Constant.Static.RtrsCanvasTop, false);
		webview.gameObject.SetActive (true);
		webview.GetComponent<PurchaseWebview>().StartShowWeb("rule");
	}

	public static void OpenWebviewPoint()
	{
		// The same webview, opened on the subscription page.
		Transform webview = PrefabUtil.FindOrCreate<Transform>("prefab/activity_purchaseweb", Constant.Static.RtrsCanvasTop, false);
		webview.gameObject.SetActive (true);
		webview.GetComponent<PurchaseWebview>().StartShowWeb("about/subscription");
	}

	public void OnPointerDown( BaseEventData bed )
	{
		// CountClick runs up to its first yield right away, so the count is already incremented:
		// the first tap sees 1 and hides, a second tap within 0.4 seconds sees 2 and does nothing.
		StartCoroutine (CountClick ());
		if (m_TouchCount <= 1 && EnableOnPointDown) {
			Hide ();
		}
	}

	/// <summary>
	/// After the window ends, the count resets only if no later tap moved m_ClickTime. Example:
	/// taps at 0.0 and 0.3; the first coroutine at 0.4 sees 0.1 elapsed and keeps the count, the
	/// second at 0.7 sees 0.4 and resets it.
	/// </summary>
	IEnumerator CountClick()
	{
		m_TouchCount ++;
		m_ClickTime = Time.time;
		yield return new WaitForSeconds (m_DoubleClickTime);

		if ((Time.time - m_ClickTime) >= m_DoubleClickTime) {
			m_TouchCount = 0;
		}
	}

	private static void BackKeyCallback()
	{
		// The handler is cleared after running, so further back-key presses do nothing until a
		// show sets a new one.
		if (BackKeyAction != null) {
			BackKeyAction ();
			BackKeyAction = null;
		}
	}

	/// <summary>
	/// The back key is ignored while the border is tweening, that is, during the open or close
	/// scale animation.
	/// </summary>
	private static bool IsDisableBackKeyCallback(){
		RectTransform TrsModalDialogBorder = Trs.FindChild ("Border").GetComponent<RectTransform> ();
		return DOTween.IsTweening (TrsModalDialogBorder);
	}

	public static void DestroyRawImages()
	{
		// Unloads every handle loaded since the last hide, then empties the list so handles are
		// never unloaded twice.
		for (int i = 0, iMax = mRawImageHandlers.Count; i < iMax; ++i) {
			TextureManager.Unload(mRawImageHandlers[i]);
		}
		mRawImageHandlers.Clear();
	}
}
