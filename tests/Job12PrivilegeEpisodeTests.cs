// Job 12: privilege episodes (PrivilegeEpisodeActivity, privilege_episode).
using System.Linq;
using UnityEngine;
using Xunit;

public class Job12PrivilegeEpisodeTests
{
	[Fact]
	public void PrivilegeEpisodesListAndATapOpensTheViewer()
	{
		using var app = new TestApp();
		Scene.Build();
		TestApp.User();
		Scene.ViewerPrefab();
		Scene.EpisodeCells();
		Scene.Activity("prefab/activity_privilegeepisode", "PrivilegeEpisodeActivity", "view_main_titlelayout_title_privilegeepisode");
		var activity = (Transform)LinkManager.instance.execActivity(LinkManager.Scene.PRIVILEGE_EPISODE);
		var content = activity.Find("Panel/activity_container/ScrollView/ScrollContent");
		Assert.True(TestApp.Run(() => Scene.Cells(content, "view_episode_cell").Count == 3, 600));
		var cells = Scene.Cells(content, "view_episode_cell");
		Assert.Equal(new[] { "銀河の剣士", "雷鳴のストライカー", "月夜の探偵" }, cells.Select(c => TestApp.Text(c, "view_episode_cell/intent/title")));
		Assert.Equal("+10p", TestApp.Text(cells[2], "view_episode_cell/intent/badge/view_badge/Text"));   // the points reading it gives
		TestApp.Tap(cells[0]);
		Assert.Equal(LinkManager.Scene.VIEWER, LinkManager.instance.getNowScene());
		Assert.NotNull(Scene.Top("activity_viewer"));
	}
}
