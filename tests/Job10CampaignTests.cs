// Job 10: campaigns (CampaignActivity + CampaignAdapter, store/campaign).
using System.Linq;
using UnityEngine;
using Xunit;

public class Job10CampaignTests
{
	static Transform Open()
	{
		UserManager.setCampaignTutorialViewed(true);   // the first-visit tutorial is job 20's
		Scene.Activity("prefab/activity_campaign", "CampaignActivity", "view_main_titlelayout_title_campaign");
		TestApp.Size(TestApp.Prefab("prefab/view_campaign", ":ViewCell,Button"), 1080, 400);
		TestApp.Size(TestApp.Prefab("prefab/view_campaign_cell", ":Image", "intent:Image", "intent/thumbnail:RawImage", "intent/title:Text", "intent/term:Text",
			"intent/description:Text", "intent/info_badge_new!", "intent/info_badge_end!", "intent/badge_free!", "intent/badge_otoku!"), 1080, 400);
		var activity = (Transform)LinkManager.instance.execActivity(LinkManager.Scene.CAMPAIGN);
		var content = activity.Find("Panel/activity_container/ScrollView/ScrollContent");
		Assert.True(TestApp.Run(() => Scene.Cells(content, "view_campaign_cell").Count == 2, 600));
		return content;
	}

	[Fact]
	public void CampaignCellsShowTermTextAndNewOrEndBadges()
	{
		using var app = new TestApp();
		Scene.Build();
		TestApp.User();
		var cells = Scene.Cells(Open(), "view_campaign_cell").Select(c => c.Find("view_campaign_cell/intent")).ToArray();
		Assert.Equal("銀河の剣士", TestApp.Text(cells[0], "title"));
		Assert.Equal("2024年3月1日〜12月31日", TestApp.Text(cells[0], "term"));   // same year: the end without its year
		Assert.Equal("1〜2話 無料公開中", TestApp.Text(cells[0], "description"));
		Assert.True(cells[0].Find("info_badge_new").gameObject.activeSelf);
		Assert.False(cells[0].Find("info_badge_end").gameObject.activeSelf);
		Assert.Equal("月夜の探偵", TestApp.Text(cells[1], "title"));
		Assert.Equal("2024年4月1日〜", TestApp.Text(cells[1], "term"));          // no finish time: the start only
		Assert.False(cells[1].Find("info_badge_new").gameObject.activeSelf);
		Assert.True(cells[1].Find("info_badge_end").gameObject.activeSelf);
		Assert.True(cells[0].Find("badge_free").gameObject.activeSelf);          // badge 1: not everything bought
	}

	[Fact]
	public void TapOnACampaignOpensThatTitlesEpisodes()
	{
		using var app = new TestApp();
		Scene.Build();
		TestApp.User();
		Job07TitleTests.TitlePrefabs();
		var cells = Scene.Cells(Open(), "view_campaign_cell");
		TestApp.Tap(cells[1]);
		var title = Scene.Top("activity_title");
		Assert.NotNull(title);
		Assert.Equal(LinkManager.Scene.STORE_EPISODE, LinkManager.instance.getNowScene());
		Assert.True(TestApp.Run(() => TestApp.Text(title, "view_title/ScrollView/ScrollContent/Title") == "月夜の探偵", 600));
	}
}
