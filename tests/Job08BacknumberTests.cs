// Job 8: back numbers (BacknumberActivity + BacknumberTitleAdapter/BacknumberMagazineAdapter, store/title, store/magazine).
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class Job08BacknumberTests
{
	// The prefabs the activity, Tab, Checkbox and the adapters load; then the scene as the side menu's link opens it.
	static BacknumberActivity Open(LinkManager.Scene scene, int count)
	{
		Scene.Build();
		TestApp.User();
		Scene.Activity("prefab/activity_backnumber", "BacknumberActivity", "view_main_titlelayout_title_backnumber", "Panel/tab", "Panel/checkbox", "Panel/CaptionPanel/Text:Text");
		TestApp.Prefab("prefab/view_tab1", "Button:Button", "Button/On/Label:Text", "Button/Off/Label:Text");
		TestApp.Prefab("prefab/view_checkbox1", "Button:Button", "Button/On/Label:Text", "Button/Off/Label:Text");
		TestApp.Prefab("prefab/ListIndexBar", BacknumberActivity.m_Charactors_EN.SelectMany(c => new[] { "Button_" + c + ":Button", "Button_" + c + "/Text:Text" }).Append("Cursor").ToArray());
		const string f = "SearchBox/searchview/innerview/InputField";
		var search = TestApp.Prefab("prefab/ListSearchHeader", f + ":InputField", f + "/Text:Text").transform.Find(f);
		search.GetComponent<InputField>().textComponent = search.Find("Text").GetComponent<Text>();
		TestApp.Size(TestApp.Prefab("prefab/view_backnumber_titles", ":ViewCell,Button"), 1080, 100);
		TestApp.Prefab("prefab/view_backnumber_title_cell", "intent", "intent/thumbnail:RawImage", "intent/title:Text", "intent/author:Text", "intent/description:Text", "intent/episode", "intent/episode/Text:Text");
		TestApp.Size(TestApp.Prefab("prefab/SubCaptionPanel", "Text:Text"), 1080, 50);
		TestApp.Size(TestApp.Prefab("prefab/ListSeparator", "square/Text:Text"), 1080, 50);
		TestApp.Size(TestApp.Prefab("prefab/view_backnumber_magazines", ":ViewCell,Button"), 360, 500);
		const string b = "thumbnail/badge/view_badge/";
		TestApp.Size(TestApp.Prefab("prefab/view_backnumber_magazine_cell", "thumbnail:RawImage", "title:Text", b + "payment!", b + "payment/Text:Text", b + "free!", b + "buy!"), 360, 500);
		var a = ((Transform)LinkManager.instance.execActivity(scene)).GetComponent<BacknumberActivity>();
		Assert.True(TestApp.Run(() => Shown(a).Length == count, 1500));
		return a;
	}

	static Transform Content(BacknumberActivity a) => a.transform.Find("Panel/activity_container/ScrollView/ScrollContent");

	// What the list shows, top to bottom: "[heading]" for a kana separator, else a cell's title.
	static string[] Shown(BacknumberActivity a) => Content(a).Cast<Transform>().Where(t => t.gameObject.activeSelf).Select(t =>
		t.name == "ListSeparator" ? "[" + TestApp.Text(t, "square/Text") + "]"
		: t.Find("view_backnumber_title_cell") != null ? TestApp.Text(t, "view_backnumber_title_cell/intent/title")
		: t.Find("view_backnumber_magazine_cell") != null ? TestApp.Text(t, "view_backnumber_magazine_cell/title") : null).Where(s => s != null).ToArray();

	static void Expect(BacknumberActivity a, params string[] want)
	{
		TestApp.Run(() => Shown(a).SequenceEqual(want), 200);
		Assert.Equal(want, Shown(a));
	}

	// The kana tab: headings of the rows (name_head) and titles by index_kana.
	static readonly string[] Kana = { "[か]", "銀河の剣士", "[た]", "月夜の探偵", "[は]", "放課後ベーカリー", "[ま]", "森の図書館", "[ら]", "雷鳴のストライカー" };

	static string Message(BacknumberActivity a) => a.transform.Find("Panel/activity_container/ScrollView/view_content_base/base/text")?.GetComponent<Text>().text;

	[Fact]
	public void TabsShowTitlesAndMagazinesInTheirIndexOrder()
	{
		using var app = new TestApp();
		var a = Open(LinkManager.Scene.BACK_NUMBER3, 5);
		Assert.Equal(new[] { "放課後ベーカリー", "銀河の剣士", "雷鳴のストライカー", "月夜の探偵", "森の図書館" }, Shown(a));   // index_recommend
		Assert.Equal("作品一覧", TestApp.Text(Content(a), "SubCaptionText/Text"));
		var tabs = a.transform.Find("Panel/tab");
		Assert.Equal("オススメ", TestApp.Text(tabs.GetChild(0), "Button/On/Label"));
		TestApp.Tap(tabs.GetChild(1).Find("Button"));
		Expect(a, Kana);
		Assert.Equal(LinkManager.Scene.BACK_NUMBER1, LinkManager.instance.getNowScene());
		TestApp.Tap(tabs.GetChild(2).Find("Button"));
		Expect(a, "2024年 4月号", "2024年 12,13合併号", "2024年 11号", "2024年 3月号", "2024年 10号", "2024年 9号", "2024年 2月号");   // index
		var cell = Content(a).Cast<Transform>().Select(t => t.Find("view_backnumber_magazine_cell/thumbnail/badge/view_badge")).ToArray();
		Assert.Equal("250p", TestApp.Text(cell[1], "payment/Text"));
		Assert.True(cell[3].Find("buy").gameObject.activeSelf);                     // the demo user's bought monthly issue
		Assert.Equal(LinkManager.Scene.BACK_NUMBER2, LinkManager.instance.getNowScene());
	}

	[Fact]
	public void TapOnATitleOpensItsStoreEpisodes()
	{
		using var app = new TestApp();
		var a = Open(LinkManager.Scene.BACK_NUMBER3, 5);
		Job07TitleTests.TitlePrefabs();
		TestApp.Tap(Content(a).Cast<Transform>().First(t => t.Find("view_backnumber_title_cell") != null));
		Assert.Equal(LinkManager.Scene.STORE_EPISODE, LinkManager.instance.getNowScene());
		Assert.True(TestApp.Run(() => TestApp.Text(Scene.Top("activity_title"), "view_title/ScrollView/ScrollContent/Title") == "放課後ベーカリー", 600));
	}

	[Fact]
	public void IndexBarJumpsToItsHeadingOrTheOneBefore()
	{
		using var app = new TestApp();
		var a = Open(LinkManager.Scene.BACK_NUMBER1, 10);
		var bar = a.transform.Find("ListIndexBar");
		Assert.True(bar.gameObject.activeSelf);
		float Heading(string kana) => -Content(a).Cast<Transform>().First(t => t.name == "ListSeparator" && TestApp.Text(t, "square/Text") == kana).GetComponent<RectTransform>().anchoredPosition.y;
		foreach (var (button, heading) in new[] { ("ha", "は"), ("ya", "ま"), ("a", "か") })   // や has no titles: the heading before it
		{
			TestApp.Tap(bar.Find("Button_" + button));
			Assert.Equal(Heading(heading), Content(a).GetComponent<RectTransform>().anchoredPosition.y);
			Assert.Equal(Color.red, bar.Find("Button_" + button + "/Text").GetComponent<Text>().color);
			Assert.Equal(bar.Find("Button_" + button).GetComponent<RectTransform>().anchoredPosition.y - 8, bar.Find("Cursor").GetComponent<RectTransform>().anchoredPosition.y);
		}
		Assert.Equal(1, BacknumberActivity.m_Charactors_EN.Count(c => bar.Find("Button_" + c + "/Text").GetComponent<Text>().color == Color.red));
		Assert.NotEqual(0, Heading("ま"));
		TestApp.Tap(a.transform.Find("Panel/tab").GetChild(0).Find("Button"));   // the recommended tab has no index bar nor search box
		Assert.False(bar.gameObject.activeSelf);
		Assert.False(a.transform.Find("ListSearchHeader").gameObject.activeSelf);
	}

	[Fact]
	public void WeeklyAndMonthlyBoxesFilterEveryTab()
	{
		using var app = new TestApp();
		var a = Open(LinkManager.Scene.BACK_NUMBER3, 5);
		Transform Box(int i) => a.transform.Find("Panel/checkbox").GetChild(i).Find("Button");
		Transform Tab(int i) => a.transform.Find("Panel/tab").GetChild(i).Find("Button");
		Assert.Equal("週刊少年マガジン", TestApp.Text(Box(0), "On/Label"));
		TestApp.Tap(Box(0));   // weekly off: the monthly ones
		Expect(a, "月夜の探偵", "森の図書館");
		TestApp.Tap(Tab(1));
		Expect(a, "[た]", "月夜の探偵", "[ま]", "森の図書館");
		TestApp.Tap(Tab(2));
		Expect(a, "2024年 4月号", "2024年 3月号", "2024年 2月号");
		TestApp.Tap(Box(1));   // none checked
		Expect(a);
		Assert.Equal("雑誌を選択してください。", Message(a));
		TestApp.Tap(Box(0));   // weekly only
		Expect(a, "2024年 12,13合併号", "2024年 11号", "2024年 10号", "2024年 9号");
		Assert.Null(Message(a));
	}

	[Theory]
	[InlineData("銀河", "銀河の剣士")]                                                 // name
	[InlineData("ギンガノ", "銀河の剣士")]                                             // katakana to the name's kana
	[InlineData("鈴木", "雷鳴のストライカー")]                                         // author
	[InlineData("サトウ", "放課後ベーカリー")]                                         // author kana, from katakana
	[InlineData("Ｋｅｎ", "森の図書館")]                                               // full width and case folded to the author's "KEN"
	[InlineData("の", "月夜の探偵", "森の図書館", "銀河の剣士", "雷鳴のストライカー")] // several
	[InlineData("ｚｚ")]                                                               // nothing
	public void SearchMatchesTitleAuthorAndTheirKana(string word, params string[] want)
	{
		using var app = new TestApp();
		var a = Open(LinkManager.Scene.BACK_NUMBER1, 10);
		var field = a.transform.Find("ListSearchHeader/SearchBox/searchview/innerview/InputField").GetComponent<InputField>();
		field.text = word;
		field.onEndEdit.Invoke(field.text);
		TestApp.Run(() => Shown(a).Order().SequenceEqual(want.Order()), 200);
		Assert.Equal(want.Order(), Shown(a).Order());   // hits come in no set order
		Assert.Equal(want.Length == 0 ? "検索キーワードに該当する作品はありませんでした" : null, Message(a));
		Assert.False(a.transform.Find("ListIndexBar").gameObject.activeSelf);
		field.text = "";
		field.onEndEdit.Invoke(field.text);   // an empty word: the whole list again
		Expect(a, Kana);
	}
}
