// Job 23 (ads and analytics): NoahManager on the /Noah object (its lifecycle run by the engine) called as the app calls
// it (connect at start-up, banner, offer wall, rewards once connected, viewed-episode and subscription posts), and
// GAManager (on /System, set up from /GAv3) and FoxManager handing screen views and events to their SDK stand-ins.
// The test plays the Noah SDK's side: AllowNextConnection, and its OnConnect callback message.
using System.Linq;
using CALLEVEL;
using NoahUnity;
using UnityEngine;
using Xunit;

public class Job23AdsAnalyticsTests
{
	static TestApp Start()
	{
		var app = new TestApp();
		Scene.Build();
		UserManager.setUserID(1);
		UserManager.setHashKey("demo-hash-key");
		Noah.Calls.Clear();
		GoogleAnalyticsV3.Hits.Clear();
		FoxPlugin.Calls.Clear();
		TestApp.Add<NoahManager>("Noah");
		EngineHost.Step();
		return app;
	}

	static int Count(string call) => Noah.Calls.Count(c => c == call);

	[Fact]
	public void ConnectedNoahShowsAdsRewardsAndPostsViews()
	{
		using var app = Start();
		Noah.AllowNextConnection("noah-7", 2);
		NoahManager.instance.connectAndCommit();
		NoahManager.instance.OnConnect("{\"result\":0}");
		NoahManager.instance.showBanner();
		NoahManager.instance.showOffer();
		NoahManager.instance.commitViewEpisode(3);
		NoahManager.instance.commitSubscribed();
		Assert.True(TestApp.Run(() => app.Api.Logs.Count >= 2, 300));

		Assert.Equal(new[] { "SetDebugMode False", "SetSSLConnectFlag True", "Connect YOUR_NOAH_APP_ID", "SetGUID 1", "SetRewardEffect EffectDown",
			"ShowRewardView", "SetBannerEffect EffectUp", "ShowBannerView Size320x50", "Offer 1" }, Noah.Calls);
		Assert.Contains(app.Api.Logs, l => l.StartsWith("noah/view_episode user=1 noah_id=noah-7&episode_id=3&"));
		Assert.Contains(app.Api.Logs, l => l.StartsWith("noah/subscription user=1 noah_id=noah-7&"));

		// leaving the app closes the banner and suspends; coming back resumes and connects again
		EngineHost.Pause(true);
		EngineHost.Pause(false);
		Assert.Equal(new[] { "CloseBanner", "Suspend", "Resume", "SetSSLConnectFlag True", "Connect YOUR_NOAH_APP_ID" }, Noah.Calls.Skip(9));
		Assert.Empty(TestApp.Errors);
	}

	[Fact]
	public void UnconnectedNoahRetriesTwiceThenShowsAndPostsNothing()
	{
		using var app = Start();
		NoahManager.instance.connectAndCommit();
		NoahManager.instance.OnConnect("not json");
		for (int i = 0; i < 3; i++) NoahManager.instance.OnConnect("{\"result\":1}");
		Assert.Equal(3, Count("Connect YOUR_NOAH_APP_ID")); // two failures connect again; the third gives up
		NoahManager.instance.OnConnect("{\"result\":1}");
		Assert.Equal(4, Count("Connect YOUR_NOAH_APP_ID")); // and a later failure starts over

		NoahManager.instance.showBanner();
		NoahManager.instance.closeBanner();
		NoahManager.instance.commitViewEpisode(3);
		NoahManager.instance.commitSubscribed();
		NoahManager.instance.showOffer(); // the offer wall opens without a connection
		for (int i = 0; i < 120; i++) EngineHost.Step(0.5f);
		Assert.DoesNotContain(Noah.Calls, c => c.StartsWith("ShowBannerView") || c == "CloseBanner" || c == "SetGUID 1");
		Assert.Contains("Offer 1", Noah.Calls);
		Assert.Empty(app.Api.Logs);
	}

	[Fact]
	public void ViewIsPostedOnceTheNoahIdArrivesAndGivenUpAfterTenTries()
	{
		using var app = Start();
		Noah.AllowNextConnection("");
		NoahManager.instance.connectAndCommit();
		NoahManager.instance.commitViewEpisode(5);
		for (int i = 0; i < 80; i++) EngineHost.Step(0.5f); // 40 s: ten tries 3 s apart, then it gives up
		Noah.AllowNextConnection("noah-9");
		NoahManager.instance.connectAndCommit();
		for (int i = 0; i < 20; i++) EngineHost.Step(0.5f);
		Assert.Empty(app.Api.Logs);

		Noah.AllowNextConnection("");
		NoahManager.instance.connectAndCommit();
		NoahManager.instance.commitViewEpisode(6);
		for (int i = 0; i < 10; i++) EngineHost.Step(0.5f);
		Noah.AllowNextConnection("noah-9");
		NoahManager.instance.connectAndCommit(); // the id arrives while it is still trying
		Assert.True(TestApp.Run(() => app.Api.Logs.Count > 0, 600));
		Assert.StartsWith("noah/view_episode user=1 noah_id=noah-9&episode_id=6&", app.Api.Logs.Single());
	}

	// A server that answers each post with an error: each is tried ten more times, 5 s apart, then given up.
	[Fact]
	public void PostsAnsweredWithErrorsAreGivenUpAfterTenRetries()
	{
		using var app = Start();
		using var raw = new RawServer(n => "{\"status\":\"error\",\"response_code\":500,\"error_title\":\"T\",\"error_message\":\"M\"}");
		Noah.AllowNextConnection("noah-9");
		NoahManager.instance.connectAndCommit();
		NoahManager.instance.commitViewEpisode(5);
		NoahManager.instance.commitSubscribed();
		EngineHost.RunUntil(() => false, 300, 0.5f); // 150 s
		Assert.Equal(22, raw.Requests);
	}

	[Theory]
	[InlineData(1, 1, "screen name=012_dokuryo cd1=nonmember cd2=male")]
	[InlineData(2, 2, "screen name=012_dokuryo cd1=teikiuser cd2=female")]
	[InlineData(3, 0, "screen name=012_dokuryo cd1=pointuser cd2=")]
	[InlineData(0, 3, "screen name=012_dokuryo cd1= cd2=")]
	public void AnalyticsScreenViewsCarryUserTypeAndGender(int userType, int gender, string hit)
	{
		using var app = Start();
		GAManager.instance.sendScreenView("012_dokuryo", userType, gender);
		Assert.Equal(hit, GoogleAnalyticsV3.Hits.Single());
	}

	[Fact]
	public void AnalyticsAndFoxGetTheAppsEvents()
	{
		using var app = Start();
		var ga = GameObject.Find("/GAv3").GetComponent<GoogleAnalyticsV3>();
		Assert.Equal(1800, ga.dispatchPeriod);
		Assert.False(string.IsNullOrEmpty(ga.bundleIdentifier));

		// the back number search field's tap, guarded against double taps
		var field = TestApp.Add<BacknumberSearchInputfield>("SearchField");
		field.OnPointerClick(null);
		field.OnPointerDown(null);
		GAManager.instance.sendScreenView("007_hondana_zasshi");
		GAManager.instance.sendEvent("012_dokuryo_community", "sakuhin", 12);
		Assert.Equal(new[] { "event category=004_backnumber_50onsearch action=- label=-", "screen name=007_hondana_zasshi",
			"event category=012_dokuryo_community action=sakuhin label=12" }, GoogleAnalyticsV3.Hits);

		FoxManager.purchasePoint(500);
		FoxManager.finishTutorial();
		FoxManager.sendPurchaseEvent("point_500", "point_500", 500);
		Assert.Equal(new[] { "sendCallevel 5684 _price=500&_currency=JPY", "sendCallevel 5683",
			"sendEventPurchase purchase point_500 point_500 500 1 JPY" }, FoxPlugin.Calls);
	}
}
