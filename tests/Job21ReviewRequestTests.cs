// Job 21: ReviewRequester on the System object (as in the scene): its Awake counts the launch, showDialogRequestReview
// asks through SystemDialog once the launches reach the threshold, and the answer goes to log/review.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class Job21ReviewRequestTests
{
	const string Format = "yyyy-MM-dd HH:mm:ss";

	static void Saved(DateTime last, int daily, int weekly, string version = null)
	{
		UserManager.setReviewRequesterLastLaunchDate(last.ToString(Format));
		UserManager.setReviewRequesterDailyLaunchCount(daily);
		UserManager.setReviewRequesterWeeklyLaunchCount(weekly);
		UserManager.setReviewRequesterLastLaunchVersion(version ?? Util.getVersionName());
	}

	static Transform Dialog() => GameObject.Find("Main Camera/Canvas/Top").transform.Find("SystemDialog/Border/Body/ScrollView/ScrollContent/Dialog3Button");

	static void Launch()
	{
		Scene.Build();
		TestApp.User();
	}

	// "Write a review now" (1) also opens the store page through LinkManager; "don't show again" (3) only answers.
	[Theory]
	[InlineData(1)]
	[InlineData(3)]
	public void AskedOnTheThirdDayAndNotAgainOnceAnswered(int button)
	{
		using var app = new TestApp();
		Saved(DateTime.Today.AddDays(-1).AddHours(12), 2, 1);
		Launch();
		ReviewRequester.showDialogRequestReview();
		Assert.True(Dialog().gameObject.activeSelf);
		Assert.Contains("レビューのお願い", Dialog().Find("Layout/Title/Text").GetComponent<Text>().text);
		Assert.Equal("今後表示しない", Dialog().Find("Layout/Button3/Image/Text").GetComponent<Text>().text);

		Assert.Equal("今すぐレビューを書く", Dialog().Find("Layout/Button1/Image/Text").GetComponent<Text>().text);

		Dialog().Find("Layout/Button" + button).GetComponent<Button>().onClick.Invoke();
		Assert.True(TestApp.Run(() => app.Api.Logs.Any(l => l.StartsWith("log/review") && l.Contains("button=" + button)), 600));
		Assert.Equal(button == 1 ? new[] { "https://play.google.com/store/apps/details?id=YOUR_APP_ID" } : new string[0], Application.OpenedUrls);
		Assert.True(TestApp.Errors.Count == 0, TestApp.Log);
		Assert.True(UserManager.getReviewRequesterReviewed());
		Assert.False(ReviewRequester.shouldRequestReview());
	}

	// The viewer's close asks once the launches qualify; a fresh install is not asked.
	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void ClosingTheViewerAsksOnceTheLaunchesQualify(bool qualifying)
	{
		using var app = new TestApp();
		if (qualifying) Saved(DateTime.Today.AddDays(-1).AddHours(12), 2, 1);
		PurchaseStage.Build(1);
		ViewerStage.Build();
		ViewerStage.Open(102, 1102);
		TestApp.Tap(ViewerStage.Viewer.Find("Menu/ButtonBack"));
		Assert.True(TestApp.Run(() => ViewerStage.Viewer == null, 300), "the viewer did not close");
		Assert.Equal(qualifying, Dialog().gameObject.activeSelf);
	}

	[Fact]
	public void LaterResetsTheCountsSoTheDialogWaits()
	{
		using var app = new TestApp();
		Saved(DateTime.Now.AddDays(-7), 1, 2);
		Launch();
		Assert.True(ReviewRequester.shouldRequestReview());   // third week
		ReviewRequester.showDialogRequestReview();
		Dialog().Find("Layout/Button2").GetComponent<Button>().onClick.Invoke();
		Assert.True(TestApp.Run(() => app.Api.Logs.Any(l => l.StartsWith("log/review") && l.Contains("button=2")), 600));
		Assert.False(UserManager.getReviewRequesterReviewed());
		Assert.False(ReviewRequester.shouldRequestReview());
	}

	// The back key closes the dialog unanswered: no store page, and it asks again later.
	[Fact]
	public void BackKeyClosesTheDialogUnanswered()
	{
		using var app = new TestApp();
		Saved(DateTime.Today.AddDays(-1).AddHours(12), 2, 1);
		Launch();
		ReviewRequester.showDialogRequestReview();
		TestApp.Wait(0.5f);
		EngineHost.PressKey(KeyCode.Escape);
		Assert.True(TestApp.Run(() => !Dialog().gameObject.activeSelf, 60));
		TestApp.Wait(0.5f);
		Assert.Empty(Application.OpenedUrls);
		Assert.False(UserManager.getReviewRequesterReviewed());
	}

	// How one launch counts: days back of the last launch (-1: none), the saved counts, the same version or not.
	[Theory]
	[InlineData(-1, 0, 0, true, 1, 1)]      // first launch
	[InlineData(0, 2, 2, true, 2, 2)]       // again the same day
	[InlineData(7, 2, 1, true, 1, 2)]       // a week ago: the daily run is broken, one more week
	[InlineData(20, 2, 2, true, 1, 1)]      // weeks ago: both start again
	[InlineData(0, 2, 2, false, 1, 1)]      // a new version starts again
	public void LaunchesAreCountedByDayAndWeek(int daysBack, int daily, int weekly, bool sameVersion, int expectDaily, int expectWeekly)
	{
		using var app = new TestApp();
		if (daysBack >= 0) Saved(DateTime.Now.AddDays(-daysBack).AddMinutes(daysBack == 0 ? -1 : 0), daily, weekly, sameVersion ? null : "0.0.1");
		Launch();
		Assert.Equal(expectDaily, UserManager.getReviewRequesterDailyLaunchCount());
		Assert.Equal(expectWeekly, UserManager.getReviewRequesterWeeklyLaunchCount());
	}
}
