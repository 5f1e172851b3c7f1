/*
 * Shows one modal dialog at a time, an OK, confirm or three-button layout, inside a shared panel
 * under "Main Camera/Canvas/Top", all through static members. Each Show method resolves cached
 * transforms, checks priority against the open dialog, registers the back-key handler with
 * LinkManager, fills the texts, wires button listeners through LinkManager.DoubleClickCheck, sizes
 * the border and scales it in with DOTween. Hiding removes every button listener on the dialog,
 * tells LinkManager the activity ended, and scales the border out before deactivating the objects
 * and running an optional callback.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class SystemDialog : MonoBehaviour {

	public delegate void DialogAnimationCompleteCallback();
	public delegate void DialogConfirmAction();

	/// <summary>
	/// Action defaults to Hide, so OK closes the dialog, and UserAction runs after it; SCENE names
	/// the child of the content root that holds this layout, and Order is its priority.
	/// </summary>
	public class DialogOk {
		public string Text;
		public DialogConfirmAction Action;
		public DialogConfirmAction UserAction;
		public string SCENE = "DialogOk";
		public int Order = 1;

		public DialogOk() {
			Action = SystemDialog.Hide;
		}
	}

	/// <summary>
	/// ActionNo is also what the back key runs.
	/// </summary>
	public class DialogConfirm {
		public string Text;
		public DialogConfirmAction ActionYes;
		public DialogConfirmAction ActionNo;
		public string SCENE = "DialogConfirm";
		public int Order = 1;

		public DialogConfirm() {
			ActionYes = SystemDialog.Hide;
			ActionNo = SystemDialog.Hide;
		}
	}

	/// <summary>
	/// The back key only hides this dialog and runs none of the three actions.
	/// </summary>
	public class Dialog3Button {
		public string Text;
		public string Button1Text;
		public string Button2Text;
		public string Button3Text;
		public DialogConfirmAction Action1;
		public DialogConfirmAction Action2;
		public DialogConfirmAction Action3;
		public string SCENE = "Dialog3Button";
		public int Order = 1;

		public Dialog3Button() {
			Action1 = SystemDialog.Hide;
			Action2 = SystemDialog.Hide;
			Action3 = SystemDialog.Hide;
		}
	}
	/// <summary>
	/// Runs once through BackKeyCallback and is then cleared.
	/// </summary>
	private static DialogConfirmAction BackKeyAction;

	private static Transform Trs;
	private static Transform TrsContent;
	private static Transform TrsView;
	private static Transform TrsDialog;
	private static SystemDialog self;

	private static bool isOpen = false;

	private static float width = 877.5f;

	/// <summary>
	/// Priority of the open dialog; Hide resets it to 0, but HideWithCallback alone leaves it as it
	/// is.
	/// </summary>
	private static int currentOrder = 0;

	public static void ShowDialogOk(DialogOk dialog, float height = 256f) {

		SetupReferences();

		if (!BeforeShowAction(dialog.Order)) {
			return;
		}

		// BeforeShowAction has already run, so an open dialog may have been hidden and
		// currentOrder changed even when this returns.
		if (LinkManager.instance.getNowScene() == LinkManager.Scene.SYSTEM_DIALOG) {
			return;
		}

		BackKeyAction = dialog.Action;
		LinkManager.instance.SetOtherActivity(LinkManager.Scene.SYSTEM_DIALOG, BackKeyCallback, IsDisableBackKeyCallback);

		TrsDialog = TrsContent.FindChild(dialog.SCENE);

		// Total height is height + 128 while the title area flexes by height, e.g. the default 256
		// gives 384.
		TrsDialog.GetComponent<RectTransform>().sizeDelta = new Vector2(0f, height + 128);
		TrsDialog.FindChild("Layout/Title").GetComponent<LayoutElement>().flexibleHeight = height;

		Transform layout = TrsDialog.FindChild("Layout");
		layout.FindChild("Title/Text").GetComponent<Text>().text = dialog.Text;
		// Listeners are added on every show and only cleared by HideWithCallback, which keeps them
		// from stacking.
		layout.FindChild("Button").GetComponent<Button>().onClick.AddListener(delegate {
			LinkManager.DoubleClickCheck(delegate {
				dialog.Action();
				if (dialog.UserAction != null) {
					dialog.UserAction();
				}
			});
		});

		AdjustDialogHeight();
		Show();
	}

	/// <summary>
	/// height2 sets the text rect's height, with its width fixed at 1500.
	/// </summary>
	public static void ShowDialogConfirm(DialogConfirm dialog, float height = 256f, float height2 = 700f) {

		SetupReferences();

		if (!BeforeShowAction(dialog.Order)) {
			return;
		}

		if (LinkManager.instance.getNowScene() == LinkManager.Scene.SYSTEM_DIALOG) {
			return;
		}

		BackKeyAction = dialog.ActionNo;
		LinkManager.instance.SetOtherActivity(LinkManager.Scene.SYSTEM_DIALOG, BackKeyCallback, IsDisableBackKeyCallback);

		TrsDialog = TrsContent.FindChild(dialog.SCENE);

		TrsDialog.GetComponent<RectTransform>().sizeDelta = new Vector2(0, height + 128);
		TrsDialog.FindChild("Layout/Title").GetComponent<LayoutElement>().flexibleHeight = height;

		Transform layout = TrsDialog.FindChild("Layout");
		RectTransform rect = layout.FindChild("Title/Text").GetComponent<RectTransform>();
		rect.sizeDelta = new Vector2(1500, height2);

		layout.FindChild("Title/Text").GetComponent<Text>().text = dialog.Text;
		layout.FindChild("ButtonGroup/ButtonNo").GetComponent<Button>().onClick.AddListener(delegate {
			LinkManager.DoubleClickCheck(delegate {
				dialog.ActionNo();
			});
		});
		layout.FindChild("ButtonGroup/ButtonYes").GetComponent<Button>().onClick.AddListener(delegate {
			LinkManager.DoubleClickCheck(delegate {
				dialog.ActionYes();
			});
		});

		AdjustDialogHeight();
		Show();
	}

	public static void ShowDialog3Button(Dialog3Button dialog, float height = 400f) {

		SetupReferences();

		if (!BeforeShowAction(dialog.Order)) {
			return;
		}

		if (LinkManager.instance.getNowScene() == LinkManager.Scene.SYSTEM_DIALOG) {
			return;
		}

		BackKeyAction = SystemDialog.Hide;

		LinkManager.instance.SetOtherActivity(LinkManager.Scene.SYSTEM_DIALOG, BackKeyCallback, IsDisableBackKeyCallback);

		TrsDialog = TrsContent.FindChild(dialog.SCENE);

		// Three buttons get a fixed 384 added, so the default 400 gives 784.
		TrsDialog.GetComponent<RectTransform>().sizeDelta = new Vector2(0, height + 384);
		TrsDialog.FindChild("Layout/Title").GetComponent<LayoutElement>().flexibleHeight = height;

		Transform layout = TrsDialog.FindChild("Layout");
		layout.FindChild("Title/Text").GetComponent<Text>().text = dialog.Text;
		layout.FindChild("Button1/Image/Text").GetComponent<Text>().text = dialog.Button1Text;
		layout.FindChild("Button2/Image/Text").GetComponent<Text>().text = dialog.Button2Text;
		layout.FindChild("Button3/Image/Text").GetComponent<Text>().text = dialog.Button3Text;
		layout.FindChild("Button1").GetComponent<Button>().onClick.AddListener(delegate {
			LinkManager.DoubleClickCheck(delegate {
				dialog.Action1();
			});
		});

		layout.FindChild("Button2").GetComponent<Button>().onClick.AddListener(delegate {
			LinkManager.DoubleClickCheck(delegate {
				dialog.Action2();
			});
		});
		layout.FindChild("Button3").GetComponent<Button>().onClick.AddListener(delegate {
			LinkManager.DoubleClickCheck(delegate {
				dialog.Action3();
			});
		});
		AdjustDialogHeight();
		Show();
	}

	/// <summary>
	/// Copies the chosen dialog's height to Border and Border/Body at the fixed width and turns off
	/// vertical scrolling.
	/// </summary>
	private static void AdjustDialogHeight() {

		Vector2 vec2 = new Vector2(width, TrsDialog.GetComponent<RectTransform>().sizeDelta.y);

		Trs.FindChild("Border/Body").GetComponent<RectTransform>().sizeDelta = vec2;
		Trs.FindChild("Border").GetComponent<RectTransform>().sizeDelta = vec2;

		TrsView.GetComponent<ScrollRectExt>().vertical = false;
	}

	/// <summary>
	/// With a dialog open, a higher order hides it at once without animation and proceeds, while an
	/// equal or lower order is refused, e.g. open 1 with new 1 gives false and new 2 replaces it.
	/// With nothing open, any running border tween is completed first, firing a pending hide's
	/// completion before the new scale-in starts.
	/// </summary>
	private static bool BeforeShowAction(int order) {

		System.Action commonAction = delegate {
			if (DOTween.IsTweening(Trs.FindChild("Border").GetComponent<RectTransform>())) {
				Trs.FindChild("Border").GetComponent<RectTransform>().DOComplete();
			}
		};

		if (isOpen) {
			if (currentOrder < order) {
				HideWithCallback(null, false);
			} else {
				// NOT show
				return false;
			}
		} else {
			commonAction();
		}

		currentOrder = order;
		return true;
	}

	/// <summary>
	/// Closes the side menu when it is open and was the previous scene. The border starts at scale
	/// 0 and grows to 1 over 0.25 s; the scroll view is activated and scrolled to the top only when
	/// that finishes.
	/// </summary>
	private static void Show() {

		SetupReferences();

		if (SideMenuFragment.Instance != null &&
			 SideMenuFragment.Instance.isMenuOpen &&
			 LinkManager.instance.getOldScene() == LinkManager.Scene.MAGAZINE_SIDE_MENU) {

			SideMenuFragment.Instance.OnErrorMenuHide();
		}

		isOpen = true;

		TrsDialog.gameObject.SetActive(true);
		Trs.GetComponent<RectTransform>().localScale = new Vector2(1f, 1f);
		Trs.FindChild("Border").GetComponent<RectTransform>().localScale = new Vector2(0f, 0f);
		self.gameObject.SetActive(true);

		Trs.FindChild("Border").GetComponent<RectTransform>().DOScale(new Vector3(1f, 1f), 0.25f)
							.SetEase(Ease.OutBack).OnComplete(delegate {
								TrsView.gameObject.SetActive(true);
								TrsView.GetComponent<ScrollRect>().verticalNormalizedPosition = 1f;
							});

		// Forces the canvas layout to apply the sizes set above right away.
		Canvas.ForceUpdateCanvases();
	}

	public static void Hide() {
		Hide(null);
	}

	/// <summary>
	/// Resets the priority so any later dialog may show; HideWithCallback alone does not.
	/// </summary>
	public static void Hide(DialogAnimationCompleteCallback action) {
		currentOrder = 0;
		HideWithCallback(action);
	}

	/// <summary>
	/// isOpen is cleared before the tween, and its completion passes isOpen as read at that time:
	/// if another dialog was shown during the 0.1 s scale-out, only the callback runs and the new
	/// dialog's objects stay active.
	/// </summary>
	public static void HideWithCallback(DialogAnimationCompleteCallback action = null, bool isAnimation = true) {

		isOpen = false;
		LinkManager.instance.SetActivityEnd(false);

		foreach (var child in TrsDialog.GetComponentsInChildren<Button>()) {
			child.onClick.RemoveAllListeners();
		}

		// スケール
		if (isAnimation) {
			Trs.FindChild("Border").GetComponent<RectTransform>().DOScale(new Vector3(0f, 0f), 0.1f)
				.SetEase(Ease.InOutExpo).OnComplete(delegate {
					HideCompletedAction(action, isOpen);
				});
		} else {
			// Without animation the objects are deactivated at once, before the callback runs.
			HideCompletedAction(action);
		}
	}

	private static void HideCompletedAction(DialogAnimationCompleteCallback action = null, bool isActionOnly = false) {
		if (!isActionOnly) {
			TrsDialog.gameObject.SetActive(false);
			TrsView.gameObject.SetActive(false);
			self.gameObject.SetActive(false);
		}

		if (action != null) {
			action();
		}
	}

	private static void BackKeyCallback() {
		if (BackKeyAction != null) {
			BackKeyAction();
			BackKeyAction = null;
		}
	}

	/// <summary>
	/// The back key is ignored while the border is animating.
	/// </summary>
	private static bool IsDisableBackKeyCallback() {
		RectTransform rtf = Trs.FindChild("Border").GetComponent<RectTransform>();
		return DOTween.IsTweening(rtf);
	}

	/// <summary>
	/// False until a Show method has chosen a dialog; after that it reflects that dialog's own
	/// active flag.
	/// </summary>
	public static bool IsShow() {
		if (TrsDialog == null) {
			return false;
		} else {
			return TrsDialog.gameObject.activeSelf;
		}
	}

	/// <summary>
	/// Resolves the fixed transform paths once; self being set marks the cache as filled.
	/// </summary>
	public static void SetupReferences() {
		if (self != null) {
			return;
		}

		GameObject obj = GameObject.Find("Main Camera/Canvas/Top");

		Trs = obj.transform.FindChild("SystemDialog");
		TrsContent = Trs.FindChild("Border/Body/ScrollView/ScrollContent");
		TrsView = Trs.FindChild("Border/Body/ScrollView");
		self = Trs.GetComponent<SystemDialog>();
	}
}
