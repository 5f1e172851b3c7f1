// Job 5, side menu: SideMenuFragment opened as the main screen's toolbar button does it (MainActivity.OnButtonMenu →
// SideMenuFragment.Instance, made from prefab/activity_sidemenu), SideMenuAdapter's rows from magazine/menu,
// the weekly/monthly tabs, a magazine row → the main screen, the bottom buttons → their scenes.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class Job05SideMenuTests
{
	static Transform Top => Constant.Static.RtrsCanvasTop;
	static Transform Menu => Top.Find("activity_sidemenu");
	static Transform Rows => Menu.Find("view_side_menu/Panel/ScrollView/ScrollContent");
	static List<string> Issues() => Enumerable.Range(0, Rows.childCount).Select(i => Rows.GetChild(i)).Where(r => r.gameObject.activeSelf)
		.Select(r => r.Find("Base/Issue").GetComponent<Text>().text).ToList();

	/// <summary>The magazine top with the side menu's prefabs (and the settings it makes on waking), then the menu opened from the toolbar.</summary>
	static SideMenuFragment OpenMenu()
	{
		Scene.Build();
		Scene.IdleMainActivity();
		Prefabs();
		UserManager.setUserID(1);
		LinkManager.instance.execActivity(LinkManager.Scene.MAGAZINE);
		var main = Top.Find("activity_main").GetComponent<MainActivity>();
		TestApp.Wait(0.5f);
		main.OnButtonMenu();		// the toolbar's menu button
		Assert.True(TestApp.Run(() => Menu != null && Rows.childCount > 0, 600), TestApp.Log);
		TestApp.Wait(0.5f);
		return Menu.GetComponent<SideMenuFragment>();
	}

	/// <summary>On the Main scene: prefab/activity_sidemenu, its magazine row and the settings it makes on waking (Job19's prefab).</summary>
	internal static void Prefabs()
	{
		Object.DestroyImmediate(Top.Find("activity_sidemenu").gameObject);	// the Main scene's sleeping stand-in: here the real one is made
		Job19SettingsTests.SettingsPrefab("Mask/SubscriptionPage/ScrollView/Content/InfoText:Text",
			"Mask/SubscriptionPage/ScrollView/Content/NoSubscribedPanel/InfoImage:RawImage", "Mask/SubscriptionPage/ScrollView/Content/SubscribedPanel/SettingAppButton");
		var menu = TestApp.Prefab("prefab/activity_sidemenu", ":Canvas,Image,Button", "view_side_menu/view_side_menu_header/TabL:Button",
			"view_side_menu/view_side_menu_header/TabR:Button", "view_side_menu/Panel/ScrollView/ScrollContent", "view_side_menu/bottom/MenuBtn02/Image:Image", ":SideMenuFragment");
		for (int i = 1; i <= 10; i++) TestApp.Tree(menu, "view_side_menu/bottom/MenuBtn" + i.ToString("00") + ":Button");
		menu.transform.Find("view_side_menu").GetComponent<RectTransform>().anchoredPosition = new Vector2(-900, 0);
		TestApp.Size(TestApp.Prefab("prefab/view_side_menu_magazine_row", ":Image,Button", "Base:Image", "Base/Thumbnail:RawImage", "Base/Date:Text", "Base/Issue:Text",
			"Base/New!", "Base/BadgeFree!", "Base/BadgeBookshelf!"), 900, 300);
	}

	static Transform Row(string issue) => Enumerable.Range(0, Rows.childCount).Select(i => Rows.GetChild(i)).First(r => r.gameObject.activeSelf && r.Find("Base/Issue").GetComponent<Text>().text == issue);
	static object MainStatic(string name) => typeof(MainActivity).GetField(name, System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null);

	[Fact]
	public void ToolbarOpensTheMenuAndARowOpensItsMagazine()
	{
		using var app = new TestApp();
		var menu = OpenMenu();
		Assert.True(menu.isMenuOpen);
		Assert.Equal(LinkManager.Scene.MAGAZINE_SIDE_MENU, LinkManager.instance.getNowScene());
		Assert.Equal(new[] { "2024年 12,13合併号", "2024年 11号", "2024年 10号", "2024年 9号" }, Issues());		// the weekly tab, newest first

		TestApp.Tap(Row("2024年 11号"));
		Assert.Equal(LinkManager.Scene.MAGAZINE, LinkManager.instance.getNowScene());
		Assert.Equal(1, MainStatic("m_SelectTabNo"));
		Assert.Equal(new[] { 1, 0 }, (int[])MainStatic("m_SelectMagazineNo"));		// the second weekly issue
		Assert.True(Top.Find("activity_main/Panel/tabs_weekly").gameObject.activeSelf);
		Assert.Contains("event category=010_menu_go action=zassi label=102", GoogleAnalyticsV3.Hits);
		Assert.True(TestApp.Run(() => !menu.gameObject.activeSelf, 120));
		Assert.False(menu.isMenuOpen);
		Assert.True(TestApp.Errors.Count == 0, TestApp.Log);
	}

	// Each tab lists only its own magazines; a row of the monthly tab opens that issue of the monthly tab.
	[Fact]
	public void TabsFilterTheRows()
	{
		using var app = new TestApp();
		OpenMenu();
		var header = Menu.Find("view_side_menu/view_side_menu_header");
		TestApp.Tap(header.Find("TabR"));
		Assert.Equal(new[] { "2024年 4月号", "2024年 3月号", "2024年 2月号" }, Issues());
		TestApp.Tap(header.Find("TabL"));
		Assert.Equal(new[] { "2024年 12,13合併号", "2024年 11号", "2024年 10号", "2024年 9号" }, Issues());
		TestApp.Tap(header.Find("TabR"));
		TestApp.Tap(Row("2024年 3月号"));
		Assert.Equal(2, MainStatic("m_SelectTabNo"));
		Assert.Equal(1, ((int[])MainStatic("m_SelectMagazineNo"))[1]);
		Assert.True(Top.Find("activity_main/Panel/tabs_monthly").gameObject.activeSelf);
		Assert.Contains("event category=010_menu_go action=zassi label=201", GoogleAnalyticsV3.Hits);
		Assert.True(TestApp.Errors.Count == 0, TestApp.Log);
	}

	[Theory]
	[InlineData(1, LinkManager.Scene.CAMPAIGN, "activity_campaign")]
	[InlineData(2, LinkManager.Scene.BACK_NUMBER3, "activity_backnumber")]
	[InlineData(3, LinkManager.Scene.SETTING_SUBSCRIPTION, "Settings")]
	[InlineData(4, LinkManager.Scene.PRIVILEGE_EPISODE, "activity_privilegeepisode")]
	[InlineData(5, LinkManager.Scene.FIRST_EPISODE, "activity_firstepisode")]
	[InlineData(6, LinkManager.Scene.BOOKSHELF_MAGAZINE, "activity_bookshelf")]
	[InlineData(7, LinkManager.Scene.BACK_NUMBER2, "activity_backnumber")]
	[InlineData(8, LinkManager.Scene.LOUNGE, "activity_Lounge")]
	[InlineData(9, LinkManager.Scene.POINT_PURCHASE, "activity_PointPayment")]
	[InlineData(10, LinkManager.Scene.SETTING, "Settings")]
	public void EachBottomButtonOpensItsScene(int no, LinkManager.Scene scene, string activity)
	{
		using var app = new TestApp();
		foreach (string a in new[] { "activity_campaign", "activity_backnumber", "activity_privilegeepisode", "activity_firstepisode",
			"activity_bookshelf", "activity_Lounge", "activity_PointPayment" })
			Scene.PlainActivity(a);
		OpenMenu();
		TestApp.Tap(Menu.Find("view_side_menu/bottom/MenuBtn" + no.ToString("00")));
		Transform shown = null;
		Assert.True(TestApp.Run(() => (shown = activity == "Settings" ? GameObject.Find("/Main Camera/SettingsCanvas/SettingsOffset").transform.Find("Settings") : Top.Find(activity)) != null
			&& shown.gameObject.activeSelf && LinkManager.instance.getNowScene() == scene, 300), activity + " not shown");
		if (no == 3) {		// the settings opened on their subscription page
			var info = shown.Find("Mask/SubscriptionPage/ScrollView/Content/InfoText").GetComponent<Text>();
			Assert.True(TestApp.Run(() => info.text == "定期購読されていません", 600), TestApp.Log);
		}
		Assert.True(TestApp.Errors.Count == 0, TestApp.Log);
	}
}
