/*
 * Runs a single slide-in panel for writing a comment to a community. Static onCreate finds or
 * creates the prefab under the canvas, and the instance onCreate stores the community ID and
 * callback and then shows the panel. OnClickMenuOpen flips isMenuOpen and tweens the panel between
 * x 0 and its starting position, hiding the object once a close finishes. Submitting first asks
 * for confirmation, then a coroutine sends the text, clears the field, closes the panel and calls
 * the stored callback. LinkManager's external back-key flag is switched on and off around each of
 * these steps.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class CommunityCommentWrite : MonoBehaviour
{
	/*===========================================================================
   *	コメントの文字数該当文字
   *=========================================================================*/
	private const int MAX_COMMENT = 255;

	/*===========================================================================
     *	プロパティ
     *=========================================================================*/
	[ShowOnly]
	public bool isMenuOpen;
	/// <summary>
	/// Set by the instance onCreate and invoked without a null check after every submit, so
	/// onCreate must run before any submit.
	/// </summary>
	private CallbackAfterSubmit _CallbackAfterSubmit;

	/*===========================================================================
     *	参照
     *=========================================================================*/
	private RectTransform rtrs;

	// デフォルトHPOS
	private float defaultSideMenuPosX = 0;

	// 選択中のコミュニティID
	private int nowCommunityId;

	public delegate void CallbackAfterSubmit();

	public static CommunityCommentWrite Instance = null;

	/*===========================================================================
     *	静的メソッド
     *=========================================================================*/
	public static void onCreate()
	{ // シングルトン生成時に呼んでください
		// Repeated calls reuse the existing instance instead of creating a second panel.
		if (Instance == null)
		{
			Transform parent = GameObject.Find("Main Camera/Canvas/Top").GetComponent<Transform>();
			Instance = PrefabUtil.FindOrCreate<CommunityCommentWrite>("prefab/activity_community_comment_write", parent, false);
		}
	}
	public static void onDestroy()
	{ // シングルトン削除する時に呼んでください
		if (Instance != null)
		{
			Destroy(Instance.gameObject);
			Instance = null;
		}
	}

	/*===========================================================================
     *	ライフサイクル
     *=========================================================================*/
	void Awake()
	{
		// activeなオブジェクトの初期化
		this.isMenuOpen = false;

		Transform trns = gameObject.transform;
		rtrs = trns.Find<RectTransform>("Panel");
		// The prefab's layout position is taken as the closed position that closing tweens back
		// to.
		this.defaultSideMenuPosX = rtrs.anchoredPosition.x;

		rtrs.Find<Button>("CloseButton").onClick.AddListener(() => { LinkManager.DoubleClickCheck(() => OnClickMenuClose()); });
		rtrs.Find<Button>("SubmitButton").onClick.AddListener(() => { LinkManager.DoubleClickCheck(() => OnClickSubmit()); });

		//--------------------------------
		// テキスト入力AREAのマスク座標をタブレットならサイズ２倍(左右両端と中央で3倍後ろにつける)にしておく
		//--------------------------------
		if (Util.isTablet())
		{
			Vector2 vec = Constant.Static.RtrsCanvas.sizeDelta.Clone(); // canvasサイズ
			Vector2 stdVec = rtrs.Find<RectTransform>("InputField/ScrollView/Text").sizeDelta.Clone();
			// The text width becomes twice the canvas width minus 60; for example, a canvas 1080
			// wide gives (1080 - 60) * 2 = 2040.
			stdVec.x = (vec.x - 60) * 2;
			rtrs.Find<RectTransform>("InputField/ScrollView/Text").sizeDelta = stdVec;
		}

		//--------------------------------
		// 文字の長さを表示に反映
		//--------------------------------
		StringUtil.isRunningTextCalueChanged = false;
		var inputfield = rtrs.Find<InputField>("InputField");
		// Clearing existing listeners first ensures that exactly one handler updates the counter.
		inputfield.onValueChanged.RemoveAllListeners();
		inputfield.onValueChanged.AddListener((str) => { StringUtil.OnInputFieldValueChanged(str, inputfield); showCounter(inputfield.text); });
		inputfield.characterLimit = MAX_COMMENT;
		rtrs.Find<Text>("Count/Text").text = "0" + "/" + MAX_COMMENT;
	}

	void Update()
	{
		// Escape closes the panel only while no system dialog is shown, and goes through the same
		// double-click guard as the close button.
		if ((Input.GetKeyDown(KeyCode.Escape) && (!SystemDialog.IsShow()))) LinkManager.DoubleClickCheck(() => OnClickMenuClose());
	}

	/*===========================================================================
     *	パブリックメソッド
     *=========================================================================*/
	public void onCreate(int communityId, CallbackAfterSubmit callback)
	{
		LinkManager.instance.SetEnableExternalControlBackKey(true);
		this._CallbackAfterSubmit = callback;
		this.nowCommunityId = communityId;
		rtrs.Find<InputField>("InputField").ActivateInputField();
		gameObject.SetActive(true);
	}

	// サイドメニュー開く
	public void OnClickMenuOpen(int id=0)
	{
		if (!DOTween.IsTweening(transform))
		{
			// When opening with an id above 0, the field is prefilled with ">>" followed by the id
			// and a newline; for example, id 42 gives ">>42\n". Otherwise the field starts empty.
			isMenuOpen = !isMenuOpen;
			if (isMenuOpen)
			{
				rtrs.Find<InputField>("InputField").text = id > 0 ? (string)(StringBufferTemporary.Sbt.medium + ">>" + id + "\n") : string.Empty;
			}

			// Deactivation waits for OnComplete so that the panel slides fully out before it is
			// hidden.
			rtrs.DOAnchorPosX(isMenuOpen ? 0 : defaultSideMenuPosX, 0.25f, false).SetEase(Ease.InOutExpo).OnComplete(() =>
			{
				if (!isMenuOpen) Clear();
			});
		}
	}

	public bool OnClickMenuClose()
	{
		// Returns true only when it actually starts a close, and false if the panel is already
		// closed or still moving.
		if (isMenuOpen && !DOTween.IsTweening(rtrs))
		{
			LinkManager.instance.SetEnableExternalControlBackKey(false);
			OnClickMenuOpen();
			return true;
		}
		return false;
	}
	private void Clear()
	{
		gameObject.transform.gameObject.SetActive(false);
	}

	public void OnClickSubmit()
	{
		// The displayed text is read and passed through StringUtil.Truncate4byteUTF before
		// confirmation, so the value captured here is what gets posted.
		var str = transform.Find<InputField>("Panel/InputField").textComponent.text;
		str= StringUtil.Truncate4byteUTF(str);
		SystemDialog.DialogConfirm dialog = new SystemDialog.DialogConfirm();
		dialog.Text = "<size=100>コメント投稿</size>\n入力内容を投稿しますか？";
		// コメント投稿ダイアログがしつこく閉じなくなる場合がある
		dialog.ActionYes = () =>
		{
			SystemDialog.HideWithCallback(() =>
			{
				LinkManager.instance.SetEnableExternalControlBackKey(true);
				StartCoroutine(TryWriteSubmit(nowCommunityId, str));
			}, true);
		};
		dialog.ActionNo = () =>
		{
			SystemDialog.Hide(() =>
			{
				LinkManager.instance.SetEnableExternalControlBackKey(true);
			});
		};
		LinkManager.instance.SetEnableExternalControlBackKey(false);
		SystemDialog.ShowDialogConfirm(dialog, 256f, 700f);
	}

	private IEnumerator TryWriteSubmit(int communityId, string word)
	{
		ModalLoadingSign.Show(false, 100);
		// The input field is cleared only after the connection has yielded, and the connection is
		// disposed when the block ends.
		using (CommunityCommentAddConnection con = new CommunityCommentAddConnection(communityId, word))
		{
			yield return con;
			rtrs.Find<InputField>("InputField").text = string.Empty;
		}
		ModalLoadingSign.Hide(false); // コメント追加通信中にメニューを閉じると、コメントが追加されない
		// The panel closes after the loading sign is hidden, and then the callback runs.
		OnClickMenuClose();
		_CallbackAfterSubmit();
		yield return null;
	}

	public void showCounter(string str)
	{
		// Shows the current length against the limit; for example, 12 characters display as
		// "12/255".
		StringBufferTemporary.Sbt buf = StringBufferTemporary.Sbt.medium + str.Length + "/" + MAX_COMMENT;
		rtrs.Find<Text>("Count/Text").text = (string)buf;
	}
}
