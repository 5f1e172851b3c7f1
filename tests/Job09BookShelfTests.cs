// Job 9: bookshelf (BookShelfActivity + BookShelfMagazineAdapter/BookShelfTitleAdapter, bookshelf/magazine, bookshelf/title).
using System.Linq;
using UnityEngine;
using Xunit;

public class Job09BookShelfTests
{
	static Transform Open()
	{
		Scene.Activity("prefab/activity_bookshelf", "BookShelfActivity", "view_main_titlelayout_title_bookshelf", "Panel/tab", "Panel/checkbox");
		TestApp.Prefab("prefab/activity_sidemenu", ":SideMenuFragment").SetActive(false);   // the side menu is job 5's; only its open flag is read
		TestApp.Prefab("prefab/view_tab1", "Button:Button", "Button/On/Label:Text", "Button/On/BG1:Image", "Button/Off/Label:Text", "Button/Off/Border:ProceduralImage");
		TestApp.Prefab("prefab/view_checkbox1", "Button:Button", "Button/On/Label:Text", "Button/Off/Label:Text");
		TestApp.Prefab("prefab/view_content_footer", "base/button");
		TestApp.Prefab("prefab/view_backnumber_button1", "Button:Button");
		TestApp.Size(TestApp.Prefab("prefab/view_bookshelf_magazines", ":ViewCell,Button"), 340, 500);
		TestApp.Size(TestApp.Prefab("prefab/view_bookshelf_magazine_cell", "episode:Text", "thumbnail:RawImage", "title:Text"), 340, 500);
		TestApp.Size(TestApp.Prefab("prefab/view_bookshelf_titles", ":ViewCell,Button"), 1080, 300);
		TestApp.Size(TestApp.Prefab("prefab/view_bookshelf_title_cell", "intent:Image", "intent/thumbnail:RawImage", "intent/title:Text", "intent/author:Text", "intent/description:Text"), 1080, 300);
		var activity = (Transform)LinkManager.instance.execActivity(LinkManager.Scene.BOOKSHELF);
		return activity;
	}

	static Transform Content(Transform a) => a.Find("Panel/activity_container/ScrollView/ScrollContent");

	[Fact]
	public void BoughtMagazinesAndTitlesShowIncludingAnEpisodeBoughtWithPoints()
	{
		using var app = new TestApp();
		Scene.Build();
		TestApp.User();
		app.Call("payment/point/episode", "episode_id", "1303", "user_id", "1");   // the demo user buys 雷鳴のストライカー 第3話 with points
		var a = Open();
		Assert.True(TestApp.Run(() => Scene.Cells(Content(a), "view_bookshelf_magazine_cell").Count == 1, 600));
		Assert.Equal("2024年 3月号", TestApp.Text(Scene.Cells(Content(a), "view_bookshelf_magazine_cell")[0], "view_bookshelf_magazine_cell/title"));
		a.GetComponent<BookShelfActivity>().OnSelectTab(2);
		Assert.True(TestApp.Run(() => Scene.Cells(Content(a), "view_bookshelf_title_cell").Count == 5, 600));
		Assert.Equal(new[] { "銀河の剣士", "放課後ベーカリー", "雷鳴のストライカー", "月夜の探偵", "森の図書館" },
			Scene.Cells(Content(a), "view_bookshelf_title_cell").Select(c => TestApp.Text(c, "view_bookshelf_title_cell/intent/title")));
	}

	[Fact]
	public void NothingBoughtShowsTheEmptyStateWithTheBacknumberButton()
	{
		using var app = new TestApp();
		Scene.Build();
		TestApp.User(5000);   // a fresh user
		var a = Open();
		var view = a.Find("Panel/activity_container/ScrollView");
		Assert.True(TestApp.Run(() => view.Find("view_content_base") != null, 600));
		Assert.Equal("購入履歴がありません。", TestApp.Text(view, "view_content_base/base/text"));
		Assert.NotNull(view.Find("view_content_base/base/button/view_backnumber_button1/Button"));
	}
}
