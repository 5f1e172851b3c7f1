// Job 11: free first episodes (FirstEpisodeActivity + FirstEpisodeAdapter, first_episode).
using System.Linq;
using UnityEngine;
using Xunit;

public class Job11FirstEpisodeTests
{
	static Transform Open()
	{
		Scene.Activity("prefab/activity_firstepisode", "FirstEpisodeActivity", "view_main_titlelayout_title_firstepisode");
		TestApp.Size(TestApp.Prefab("prefab/view_first_episode", ":ViewCell,Button"), 340, 500);
		TestApp.Prefab("prefab/view_first_episode_cell", "base/intent/thumbnail:RawImage", "base/intent/title:Text", "caption/intent/title:Text");
		TestApp.Prefab("prefab/activity_tutorial_ex", ":TutorialManagerEx", "FirstEpisode!", "FirstEpisode/TouchImage:Image", "FirstEpisode/Gray:Image",
			"FirstEpisode/CircleImage:Image", "FirstEpisode/TextImage:Image", "FirstEpisode/InfoImage:Image", "FirstEpisode/ArrowImage1:Image",
			"FirstEpisode/ArrowImage2:Image", "FirstEpisode/ArrowImage3:Image", "FirstEpisode/ArrowImage4:Image", "FirstEpisode/ArrowImage5:Image",
			"FirstEpisode/ArrowImage6:Image");
		var activity = (Transform)LinkManager.instance.execActivity(LinkManager.Scene.FIRST_EPISODE);
		var content = activity.Find("Panel/activity_container/ScrollView/ScrollContent");
		Assert.True(TestApp.Run(() => Scene.Cells(content, "view_first_episode_cell").Count == 5, 600));
		return content;
	}

	[Fact]
	public void FirstEpisodesFillTheGridAndATapOpensThatEpisode()
	{
		using var app = new TestApp();
		Scene.Build();
		TestApp.User();
		Scene.ViewerPrefab();
		var cells = Scene.Cells(Open(), "view_first_episode_cell");
		Assert.Equal(new[] { "銀河の剣士", "放課後ベーカリー", "雷鳴のストライカー", "月夜の探偵", "森の図書館" },
			cells.Select(c => TestApp.Text(c, "view_first_episode_cell/base/intent/title")));
		Assert.Equal("夜にだけ現れる名探偵", TestApp.Text(cells[3], "view_first_episode_cell/caption/intent/title"));
		TestApp.Tap(cells[3]);
		Assert.Equal(LinkManager.Scene.VIEWER, LinkManager.instance.getNowScene());
		Assert.NotNull(Scene.Top("activity_viewer"));
	}

	[Fact]
	public void ItsTutorialShowsOnlyOnTheFirstVisit()
	{
		using var app = new TestApp();
		Scene.Build();
		TestApp.User();
		Open();
		var tutorial = Scene.Top("activity_tutorial_ex");
		Assert.NotNull(tutorial);
		Assert.True(tutorial.Find("FirstEpisode").gameObject.activeSelf);
		Object.DestroyImmediate(tutorial.gameObject);
		LinkManager.instance.deleteActivity(LinkManager.Scene.FIRST_EPISODE);
		Open();
		Assert.Null(Scene.Top("activity_tutorial_ex"));
	}
}
