// Job 18 (Community): the lounge's community tab (Community, CommunityListAdapter), a thread (CommunityComment,
// CommunityCommentAdapter) and writing (CommunityCommentWrite) on test-made prefabs and the API stand-in.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class Job18CommunityTests
{
	static void CommunityPrefabs()
	{
		Job17LoungeTests.LoungePrefabs();
		TestApp.Prefab("prefab/view_community_title", ":Button,ViewCell");
		TestApp.Prefab("prefab/view_community_title_cell", "intent/view/thumbnail:RawImage", "intent/view/title:Text", "intent/view/comment_number:Text", "intent/view/updated:Text");
		TestApp.Prefab("prefab/activity_community_comment", ":CommunityComment", "Panel/CloseButton:Button", "Panel/CommunityInfo/TitleButton:Button",
			"Panel/CommunityInfo/ShareButton:Button", "Panel/CommunityInfo/Title:Text", "Panel/CommunityInfo/Introduction:Text", "Panel/CommunityInfo/Thumbnail:RawImage",
			"Panel/Footer:Button", "Panel/FooterRes/BtnReturn:Button", "Panel/FooterRes/BtnClose:Button", "Panel/ScrollView:ScrollRectExt",
			"Panel/ScrollView/ScrollContent:VisibleController", "Panel/Header", "Panel/CaptionText:Text");
		TestApp.Prefab("prefab/view_community_comment_empty", ":ViewCell", "base/button_comment/comment:Text");
		foreach (var name in new[] { "view_community_comment", "view_community_comment_my" })
			TestApp.Prefab("prefab/" + name, "base/button_name/name:Text", "base/posttime:Text", "base/button_comment:Button", "base/button_comment/comment:Text",
				"base/button:Button", "base/button_reply:Button");
		TestApp.Prefab("prefab/activity_community_comment_write", ":CommunityCommentWrite", "Panel/CloseButton:Button", "Panel/SubmitButton:Button",
			"Panel/InputField:InputField", "Panel/InputField/Text:Text", "Panel/Count/Text:Text");
		UserManager.setLoungeTutorialViewed(true);
	}

	static Transform Top => Constant.Static.RtrsCanvasTop;
	static Transform List => Top.Find("activity_Lounge/Community/view_community_list/ScrollView/ScrollContent");
	static InputField Search => List.parent.parent.Find("searchbox/searchview/innerview/InputField").GetComponent<InputField>();
	static IEnumerable<Transform> Children(Transform t) => Enumerable.Range(0, t.childCount).Select(i => t.GetChild(i));
	static List<string> Communities() => Children(List).Select(c => c.Find("view_community_title_cell/intent/view/title")).Where(t => t != null)
		.Select(t => t.GetComponent<Text>().text).ToList();
	static Transform Thread => Top.Find("activity_community_comment/Panel/ScrollView/ScrollContent");
	/// <summary>The thread's shown cells: "seq nickname" and text, with "(my)" for the user's own.</summary>
	static List<string> Comments() => Children(Thread).Where(c => c.childCount > 0).Select(c => c.GetChild(0)).Where(c => c.Find("base/button_name/name") != null)
		.Select(c => c.Find("base/button_name/name").GetComponent<Text>().text + ": " + c.Find("base/button_comment/comment").GetComponent<Text>().text
			+ (c.name.EndsWith("_my") ? " (my)" : "")).ToList();
	static Transform Cell(int seq) => Children(Thread).Where(c => c.childCount > 0).Select(c => c.GetChild(0))
		.First(c => c.Find("base/button_name/name").GetComponent<Text>().text.StartsWith(seq + " "));
	static Transform Write => Top.Find("activity_community_comment_write/Panel");

	static void OpenCommunityTab()
	{
		LinkManager.instance.execActivity(LinkManager.Scene.LOUNGE_COMMUNITY);
		Assert.True(TestApp.Run(() => Communities().Count == 5, 600), "community list: " + Communities().Count);
	}

	static void OpenThread(string name, int shown)
	{
		TestApp.Tap(Children(List).First(c => c.Find("view_community_title_cell/intent/view/title")?.GetComponent<Text>().text == name));
		Assert.True(TestApp.Run(() => Thread != null && Comments().Count == shown && !ModalLoadingSign.m_IsShow, 600), "thread: " + (Thread == null ? -1 : Comments().Count));
		TestApp.Wait(0.3f);
	}

	static void Seed(TestApp app, int community, int count)
	{
		for (int i = 1; i <= count; i++)
			app.Call("community/comment/add", "user_id", "9", "community_id", community.ToString(), "comment", i == count ? ">>2 わかる" : i == count - 1 ? ">>99 どこ？" : "コメント" + i);
	}

	[Fact]
	public void CommunityListThreadAndWriting()
	{
		using var app = new TestApp();
		CommunityPrefabs();
		OpenCommunityTab();
		Assert.Equal("銀河の剣士 ファンの集い", Communities()[0]);
		OpenThread("銀河の剣士 ファンの集い", 3);
		Assert.Equal("銀河の剣士 ファンの集い", Top.Find("activity_community_comment/Panel/CaptionText").GetComponent<Text>().text);
		Assert.Equal(new[] { "3 ほしのこ: 決闘の回が楽しみ", "2 剣士推し: 師匠がかっこいい", "1 ほしのこ: 第1話から熱い！" }, Comments());

		// write a comment: the footer opens the form, submit asks, the thread reloads with it as the user's own
		UserManager.setUserID(1);
		TestApp.Tap(Top.Find("activity_community_comment/Panel/Footer"));
		Write.Find("InputField").GetComponent<InputField>().text = "楽しみです";
		Assert.Equal("5/255", Write.Find("Count/Text").GetComponent<Text>().text);
		TestApp.Tap(Write.Find("SubmitButton"));
		Assert.Equal("<size=100>コメント投稿</size>\n入力内容を投稿しますか？", TestApp.Dialog("Confirm"));
		TestApp.Press("ButtonYes");
		Assert.True(TestApp.Run(() => Comments().Count == 4, 600), "after writing: " + Comments().Count);
		Assert.Equal("4 デモ読者: 楽しみです (my)", Comments()[0]);
	}

	[Theory]
	[InlineData("ギンガ", "銀河の剣士 ファンの集い")]   // title kana (katakana typed)
	[InlineData("山田", "銀河の剣士 ファンの集い")]     // author
	[InlineData("部室", "放課後ベーカリー 部室")]       // community name
	[InlineData("ストライカー", "雷鳴のストライカー 応援席")]
	[InlineData("ないよ", null)]                        // nothing matches: an empty list and a message
	public void SearchFiltersTheListOnThePhone(string word, string found)
	{
		using var app = new TestApp();
		CommunityPrefabs();
		OpenCommunityTab();
		Search.text = word;
		Search.onEndEdit.Invoke(word);
		Assert.True(TestApp.Run(() => Communities().Count <= 1 && !ModalLoadingSign.m_IsShow, 600), "filtered: " + Communities().Count);
		TestApp.Wait(0.2f);
		Assert.Equal(found == null ? new string[0] : new[] { found }, Communities());
		if (found == null) Assert.Equal("検索ワードが含まれるコミュニティはありませんでした。", List.Find("view_content_base/base/text").GetComponent<Text>().text);
	}

	[Fact]
	public void ThreadPagesAndJumpsToTheRepliedComment()
	{
		using var app = new TestApp();
		Seed(app, 15, 25); // 26 comments: 25 "コメントN", ">>99 どこ？" (seq 25), ">>2 わかる" (seq 26)
		CommunityPrefabs();
		OpenCommunityTab();
		OpenThread("森の図書館 閲覧室", 20);
		Assert.Equal("26 ゲスト: <color=#0080ffff>>>2</color> わかる", Comments()[0]);
		Assert.Equal("7 ゲスト: コメント6", Comments()[19]);

		// ">>2": the older comments are loaded until 2 is there, and the view moves to it with a way back
		TestApp.Tap(Cell(26).Find("base/button_comment"));
		Assert.True(TestApp.Run(() => Comments().Count == 26 && !ModalLoadingSign.m_IsShow, 600), "jump: " + Comments().Count);
		Assert.Equal(-Cell(2).parent.GetComponent<RectTransform>().anchoredPosition.y, Thread.GetComponent<RectTransform>().anchoredPosition.y);
		Assert.True(Top.Find("activity_community_comment/Panel/FooterRes").gameObject.activeSelf);

		// ">>99": there is no such comment
		TestApp.Tap(Cell(25).Find("base/button_comment"));
		Assert.True(TestApp.Run(() => TestApp.Dialog("Ok") != null, 600));
		Assert.Equal("該当コメントが存在しません", TestApp.Dialog("Ok"));
	}

	[Fact]
	public void WritingKeepsTheLimitAndDropsWhatShiftJisCannotHold()
	{
		using var app = new TestApp();
		CommunityPrefabs();
		UserManager.setUserID(1);
		OpenCommunityTab();
		OpenThread("銀河の剣士 ファンの集い", 3);

		// replying to 2 starts the text with ">>2"
		TestApp.Tap(Cell(2).Find("base/button_reply"));
		var input = Write.Find("InputField").GetComponent<InputField>();
		Assert.Equal(">>2\n", input.text);
		input.text = new string('あ', 300);
		Assert.Equal(255, input.text.Length);
		Assert.Equal("255/255", Write.Find("Count/Text").GetComponent<Text>().text);
		// 4-byte characters and a character Shift_JIS can't hold are removed
		input.text = ">>2 剣士😀é";
		Assert.Equal(">>2 剣士", input.text);
		Assert.Equal("6/255", Write.Find("Count/Text").GetComponent<Text>().text);	// the counter counts what is left
		TestApp.Tap(Write.Find("SubmitButton"));
		TestApp.Press("ButtonYes");
		Assert.True(TestApp.Run(() => Comments().Count == 4, 600), "after writing: " + Comments().Count);
		Assert.Equal("4 デモ読者: <color=#0080ffff>>>2</color> 剣士 (my)", Comments()[0]);
	}

	[Fact]
	public void CommunityLinkWhileAThreadIsOpenShowsThatThread()
	{
		using var app = new TestApp();
		CommunityPrefabs();
		OpenCommunityTab();
		OpenThread("銀河の剣士 ファンの集い", 3);
		SplashActivity.isEnableUrlScheme = true;
		LinkManager.instance.onOpenURL("magazinepocket://lounge/community?community_id=12");
		Assert.True(TestApp.Run(() => TestApp.Text(Top, "activity_community_comment/Panel/CaptionText") == "放課後ベーカリー 部室" && !ModalLoadingSign.m_IsShow, 600), TestApp.Log);
		Assert.True(TestApp.Errors.Count == 0, TestApp.Log);
	}

	[Fact]
	public void OwnCommentIsDeletedAndOthersReported()
	{
		using var app = new TestApp();
		CommunityPrefabs();
		UserManager.setUserID(9001); // ほしのこ: comments 1 and 3
		OpenCommunityTab();
		OpenThread("銀河の剣士 ファンの集い", 3);
		Assert.Equal("3 ほしのこ: 決闘の回が楽しみ (my)", Comments()[0]);

		TestApp.Tap(Cell(3).Find("base/button"));
		Assert.Equal("<size=100>コメント削除</size>\nコメントを削除しますか？", TestApp.Dialog("Confirm"));
		TestApp.Press("ButtonYes");
		Assert.True(TestApp.Run(() => TestApp.Dialog("Ok") != null, 600));
		Assert.Equal("コメントの削除を完了しました", TestApp.Dialog("Ok"));
		TestApp.Press("Button");
		Assert.True(TestApp.Run(() => Comments().Count == 2 && !ModalLoadingSign.m_IsShow, 600), "after deleting: " + Comments().Count);
		TestApp.Wait(0.3f);

		TestApp.Tap(Cell(2).Find("base/button"));
		Assert.Equal("<size=100>コメント通報</size>\nこのコメントを通報しますか？", TestApp.Dialog("Confirm"));
		TestApp.Press("ButtonYes");
		Assert.True(TestApp.Run(() => TestApp.Dialog("Ok") != null, 600));
		Assert.Equal("コメントの通報を完了しました", TestApp.Dialog("Ok"));
	}
}
