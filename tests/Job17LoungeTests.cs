// Job 17 (Lounge): activity_lounge.cs run from LinkManager.execActivity on test-made prefabs and the API stand-in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using CALLEVEL;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class Job17LoungeTests
{
	/// <summary>The Main scene and the prefabs the lounge and its community tab load (shared with job 18).</summary>
	internal static void LoungePrefabs()
	{
		Scene.Build();
		TestApp.Prefab("prefab/activity_sidemenu"); // a place holder: the side menu is not part of these jobs
		TestApp.Prefab("prefab/view_community_list", "ScrollView:ScrollRectExt", "ScrollView/ScrollContent:VisibleController", "RefreshSign:Image",
			"searchbox/searchview/innerview/InputField:InputField", "searchbox/searchview/innerview/InputField/Text:Text");
		TestApp.Prefab("prefab/view_community_list_cell", ":Button,Image", "Thumbnail:RawImage", "Name:Text", "TitleName:Text", "CommentNumber:Text", "Updated:Text");
		TestApp.Prefab("prefab/activity_Lounge", ":Lounge,Canvas", "TopTabPanel", "CategoryTabPanel", "Panel2", "Container/ScrollView:ScrollRectExt",
			"Container/ScrollView/Content", "Community:Community", "PointButton:Button,Image", "PointButton/Text:Text",
			"WebViewPage/Header", "WebViewPage/Footer/BackButton:Button,Image", "WebViewPage/Footer/ForwardButton:Button,Image", "WebViewPage/CaptionText:Text", "WebViewPage/WebViewObject");
		foreach (var t in new[] { "Event", "Community" })
			TestApp.Prefab("prefab/Lounge" + t + "Toggle", ":Button", "Frame:ProceduralImage", "Icon:Image", "Text:Text");
		TestApp.Prefab("prefab/view_tab1", "Button:Button", "Button/On/Label:Text", "Button/On/BG1:Image", "Button/Off/Label:Text", "Button/Off/Border:ProceduralImage");
		TestApp.Prefab("prefab/LoungeItem", ":Button,Image", "ThumbnailImage:RawImage", "CategoryPanel:Image", "CategoryPanel/Text:Text", "TitleText:Text",
			"DescText:Text", "FrameImage:Image", "InfoBadgeImage:Image", "TermText:Text", "BadgeImage:Image", "BadgeImage/PointText:Text");
		TestApp.Prefab("prefab/LoungeButton", ":Button");
		TestApp.Prefab("prefab/activity_PointPayment", ":Canvas");
		TestApp.Prefab("prefab/activity_tutorial_ex", ":TutorialManagerEx", "FirstLounge/Gray:Image", "FirstLounge/SpotImage1:Image", "FirstLounge/TouchImage:Image",
			"FirstLounge/ArrowImage1:Image", "FirstLounge/TextImage1:Image", "FirstLounge/CircleImage:Image", "FirstLounge/InfoImage:Image",
			"FirstLounge/SpotImage2:Image", "FirstLounge/ArrowImage2:Image", "FirstLounge/TextImage2:Image");
	}

	static Transform Top => Constant.Static.RtrsCanvasTop;
	static Transform Lounge => Top.Find("activity_Lounge");
	static Transform Items => Lounge.Find("Container/ScrollView/Content");
	static string Text(Transform t, string path) => t.Find(path).GetComponent<Text>().text;
	static List<string> Names() => Enumerable.Range(0, Items.childCount).Select(i => Items.GetChild(i))
		.Where(t => t.name.StartsWith("Item_") && t.Find("TitleText") != null).Select(t => Text(t, "TitleText")).ToList();

	/// <summary>Opens the lounge as the side menu does and waits for its list.</summary>
	static void OpenLounge(int count)
	{
		LinkManager.instance.execActivity(LinkManager.Scene.LOUNGE);
		Assert.True(TestApp.Run(() => Names().Count == count && !ModalLoadingSign.m_IsShow, 600), "lounge list: " + Names().Count);
		TestApp.Wait(0.2f);
	}

	static void TapItem(string name)
	{
		TestApp.Tap(Enumerable.Range(0, Items.childCount).Select(i => Items.GetChild(i)).First(t => t.Find("TitleText") != null && Text(t, "TitleText") == name));
		TestApp.Wait(0.5f);
	}

	static string PageLoaded()
	{
		var page = Lounge.Find("WebViewPage");
		return page.gameObject.activeSelf ? page.Find("WebViewObject").GetComponent<WebViewObject>().LoadedUrls.LastOrDefault() : null;
	}

	[Fact]
	public void LoungeShowsEventsAndItsTutorialOnce()
	{
		using var app = new TestApp();
		LoungePrefabs();
		OpenLounge(4);
		Assert.Equal(new[] { "作者サイン会", "限定壁紙", "アクリルスタンド", "読者アンケート" }, Names());
		var first = Items.Find("Item_0");
		Assert.Equal("+20p", Text(first, "BadgeImage/PointText"));
		Assert.Equal("2024-03-18〜2024-04-30", Text(first, "TermText"));
		Assert.Null(Items.Find("Item_Next"));
		Assert.Equal("すべて", Text(Lounge.Find("CategoryTabPanel").GetChild(0), "Button/On/Label"));
		Assert.Equal(LinkManager.Scene.LOUNGE_EVENT, LinkManager.instance.getNowScene());

		// the tutorial shows on the first visit only
		Assert.True(UserManager.getLoungeTutorialViewed());
		Assert.Equal(1, Top.GetComponentsInChildren<TutorialManagerEx>(true).Length);
		LinkManager.instance.execActivity(LinkManager.Scene.LOUNGE);
		TestApp.Wait(0.5f);
		Assert.Equal(1, Top.GetComponentsInChildren<TutorialManagerEx>(true).Length);
	}

	[Fact]
	public void ListPagesByTwentyAndFiltersByCategory()
	{
		// an API stand-in whose lounge holds 21 more events (category 2)
		string dir = Path.Combine(Path.GetTempPath(), "t11-lounge-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		foreach (var f in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Data"))) File.Copy(f, Path.Combine(dir, Path.GetFileName(f)));
		var site = JsonNode.Parse(File.ReadAllText(Path.Combine(dir, "site.json")));
		for (int i = 0; i < 21; i++)
			site["lounge_events"].AsArray().Add(new JsonObject { ["id"] = 100 + i, ["category"] = 2, ["name"] = "壁紙" + i, ["description"] = "", ["url"] = "https://example.invalid/w",
				["start_time"] = "", ["finish_time"] = "", ["point"] = 0, ["privilege_point"] = 0, ["is_new"] = 0, ["is_old"] = 0 });
		File.WriteAllText(Path.Combine(dir, "site.json"), site.ToJsonString());
		using var app = new TestApp(dir);
		LoungePrefabs();

		OpenLounge(20);
		var more = Items.Find("Item_Next");
		Assert.NotNull(more);
		TestApp.Tap(more);
		Assert.True(TestApp.Run(() => Names().Count == 25 && !ModalLoadingSign.m_IsShow, 600), "second page: " + Names().Count);
		TestApp.Wait(0.1f);
		Assert.Null(Items.Find("Item_Next"));
		Assert.Equal("壁紙20", Names()[24]);

		// the "イベント" tab (category 1) lists its two events only
		TestApp.Tap(Lounge.Find("CategoryTabPanel").GetChild(1).Find("Button"));
		Assert.True(TestApp.Run(() => Names().Count == 2, 600), "category list: " + Names().Count);
		Assert.Equal(new[] { "作者サイン会", "読者アンケート" }, Names());
		Directory.Delete(dir, true);
	}

	// flow 1 with an in-app link ("#magazinepocket://..."): its scene opens
	[Fact]
	public void EventWithAnAppLinkOpensItsScene()
	{
		using var app = new TestApp();
		LoungePrefabs();
		Scene.PlainActivity("activity_backnumber");
		OpenLounge(4);
		TapItem("読者アンケート");
		Assert.Equal(LinkManager.Scene.BACK_NUMBER3, LinkManager.instance.getNowScene());
		Assert.NotNull(Top.Find("activity_backnumber"));
	}

	[Fact]
	public void EventFollowsItsFlowAndPrivilegePointsAreClaimedOnce()
	{
		using var app = new TestApp();
		LoungePrefabs();
		UserManager.setUserID(1); // the demo user: 540 points
		OpenLounge(4);
		var lounge = Lounge.GetComponent<Lounge>();

		// flow 2: privilege points, then the event's page
		TapItem("作者サイン会");
		Assert.Equal("20ポイントを受け取りますか？", TestApp.Dialog("Confirm"));
		TestApp.Press("ButtonYes");
		Assert.True(TestApp.Run(() => PageLoaded() != null && Text(Lounge, "PointButton/Text") == "560", 900), "claimed: " + Text(Lounge, "PointButton/Text"));
		Assert.StartsWith("https://example.invalid/event/1?user_id=1&", PageLoaded());
		lounge.HideWeb();
		Assert.True(TestApp.Run(() => Names().Count == 4 && !ModalLoadingSign.m_IsShow, 600));
		TestApp.Wait(0.2f);
		Assert.False(Items.Find("Item_0/BadgeImage/PointText").gameObject.activeSelf); // no "+20p" any more
		// claimed once: the second tap opens the page without asking
		TapItem("作者サイン会");
		Assert.Null(TestApp.Dialog("Confirm"));
		Assert.True(TestApp.Run(() => PageLoaded() != null, 900));
		lounge.HideWeb();
		TestApp.Wait(0.5f);

		// flow 3: exchange points for the event
		TapItem("限定壁紙");
		Assert.Equal("50ポイントで交換しますか？\n所持ポイント: 560", TestApp.Dialog("Confirm"));
		TestApp.Press("ButtonYes");
		Assert.True(TestApp.Run(() => PageLoaded() != null && Text(Lounge, "PointButton/Text") == "510", 900), "exchanged: " + Text(Lounge, "PointButton/Text"));
		lounge.HideWeb();
		TestApp.Wait(0.5f);

		// flow 4: a user short of points is sent to the point shop
		UserManager.setUserID(2);
		TapItem("限定壁紙");
		Assert.StartsWith("ポイントが不足しています。", TestApp.Dialog("Confirm"));
		TestApp.Press("ButtonYes");
		Assert.NotNull(Top.Find("activity_PointPayment"));
		Assert.Equal(LinkManager.Scene.POINT_PURCHASE, LinkManager.instance.getNowScene());
	}
}
