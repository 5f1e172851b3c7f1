// Job 1, start-up: SplashActivity from the step after its genuine check (Application.genuine stays false, so
// Start itself quits): user registration or hash key update, user info, version, GCM id, launchMain, and a
// deep link that came in during the splash, on the API stand-in.
using System;
using System.Collections;
using System.Reflection;
using UnityEngine;
using Xunit;

public class Job01StartUpTests
{
	// The Main scene with the splash in it; Start is marked as already run (its own double-start guard), so the
	// test starts the code's step after the genuine check: ExecCoroutine("userRegister", userRegister()).
	static SplashActivity Splash()
	{
		Scene.Build();
		Scene.IdleMainActivity();
		Scene.PlainActivity("activity_campaign");
		var splash = TestApp.Node("/Main Camera/Canvas/Top/activity_splash").AddComponent<SplashActivity>();
		typeof(SplashActivity).GetField("isStarted", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(splash, true);
		return splash;
	}

	static void Begin(SplashActivity splash)
	{
		var exec = typeof(SplashActivity).GetMethod("ExecCoroutine", BindingFlags.Instance | BindingFlags.NonPublic);
		var job = (IEnumerator)typeof(SplashActivity).GetMethod("userRegister", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(splash, null);
		exec.Invoke(splash, new object[] { "userRegister", job });
	}

	[Fact]
	public void NewUserIsRegisteredAndTheMainScreenOpens()
	{
		using var app = new TestApp();
		var splash = Splash();
		Assert.Equal(LinkManager.Scene.SPLASH, LinkManager.instance.getNowScene());
		Begin(splash);
		Assert.True(TestApp.Run(() => SplashActivity.isSplashEnd, 600), TestApp.Log);
		Assert.True(UserManager.getUserID() > 1000);			// the id the server gave
		Assert.Matches("^[0-9a-f]{32}$", UserManager.getHashKey());
		Assert.False(string.IsNullOrEmpty(UserManager.getUUID()));
		Assert.True(SplashActivity.isEnableUrlScheme);
		Assert.Equal(LinkManager.Scene.MAGAZINE, LinkManager.instance.getNowScene());
		Assert.NotNull(GameObject.Find("/Main Camera/Canvas/Top/activity_main"));
		Assert.Contains(GoogleAnalyticsV3.Hits, h => h.StartsWith("screen name=001_apptop"));
		Assert.False(ModalLoadingSign.m_IsShow);
		Assert.True(TestApp.Errors.Count == 0, TestApp.Log);
	}

	[Fact]
	public void KnownUserGetsANewHashKeyAndAPendingLinkOpensAfterTheSplash()
	{
		using var app = new TestApp();
		PlayerPrefs.SetString("uuid", "demo-uuid");
		UserManager.setUserID(1);
		UserManager.setHashKey("demo-hash-key");
		UserManager.setGCMRegistrationID("reg-1");			// sent with user/regid before launchMain
		var splash = Splash();
		LinkManager.instance.onOpenURL("magazinepocket://campaign");	// arrives during the splash: kept
		Assert.Equal("magazinepocket://campaign", SplashActivity.openUrl);
		Begin(splash);
		Assert.True(TestApp.Run(() => SplashActivity.isSplashEnd, 600), TestApp.Log);
		Assert.Equal(1, UserManager.getUserID());
		Assert.NotEqual("demo-hash-key", UserManager.getHashKey());
		Assert.Equal(LinkManager.Scene.CAMPAIGN, LinkManager.instance.getNowScene());
		Assert.NotNull(GameObject.Find("/Main Camera/Canvas/Top/activity_campaign"));
		Assert.Equal("", SplashActivity.openUrl);
		Assert.True(TestApp.Errors.Count == 0, TestApp.Log);
	}

	[Fact]
	public void ApiErrorShowsTheDialogAndOkRetries()
	{
		using var app = new TestApp();
		PlayerPrefs.SetString("uuid", "unknown-device");		// a known install the server has no record of
		UserManager.setUserID(-5);
		var splash = Splash();
		Begin(splash);
		Assert.True(TestApp.Run(() => Scene.DialogShown, 600), TestApp.Log);
		Assert.Equal("データが見つかりません\n\nユーザーが見つかりませんでした\n[エラーコード:404]", TestApp.Dialog());
		Assert.False(SplashActivity.isEnableUrlScheme);
		UserManager.setUserID(0);						// (the next try registers it)
		TestApp.Press("Button");
		Assert.True(TestApp.Run(() => SplashActivity.isSplashEnd, 600), TestApp.Log);
		Assert.True(UserManager.getUserID() > 1000);
	}

	// The version step: the API stand-in answers by the app's version (UNITY_APP_VERSION, sent with every request)
	// against its latest 1.0.0 and required 0.9.0.
	static void AsVersion(string version, Action test)
	{
		Environment.SetEnvironmentVariable("UNITY_APP_VERSION", version);
		try { test(); } finally { Environment.SetEnvironmentVariable("UNITY_APP_VERSION", null); }
	}

	[Theory]
	[InlineData("ButtonYes", 1)]
	[InlineData("ButtonNo", 0)]
	public void SuggestedUpdateAsksOnceAndStartUpGoesOn(string button, int urls) => AsVersion("0.9.5", () => {
		using var app = new TestApp();
		TestApp.User();
		Begin(Splash());
		Assert.Equal("新しいバージョンがあります。\n\nアップデートしますか？", TestApp.Await("Confirm", "新しいバージョン"));
		Assert.False(SplashActivity.isSplashEnd);
		TestApp.Press(button);
		Assert.Equal(urls, Application.OpenedUrls.Count);
		if (urls > 0) Assert.Equal(app.Api.BaseUrl + "/store", Application.OpenedUrls[0]);
		Assert.True(TestApp.Run(() => SplashActivity.isSplashEnd, 600), TestApp.Log);
		Assert.Equal(LinkManager.Scene.MAGAZINE, LinkManager.instance.getNowScene());
		Assert.True(TestApp.Errors.Count == 0, TestApp.Log);
	});

	[Fact]
	public void RequiredUpdateOpensTheStoreAndDoesNotGoOn() => AsVersion("0.8.2", () => {
		using var app = new TestApp();
		TestApp.User();
		Begin(Splash());
		Assert.Equal("新しいバージョンがあります。\n\nアップデートしてください。", TestApp.Await("Ok", "新しいバージョン"));
		TestApp.Press("Button");
		Assert.Equal(new[] { app.Api.BaseUrl + "/store" }, Application.OpenedUrls);
		TestApp.Await("Ok", "新しいバージョン");				// back again: the app can't be used until it is updated
		TestApp.Wait(2f);
		Assert.False(SplashActivity.isSplashEnd);
		Assert.Null(GameObject.Find("/Main Camera/Canvas/Top/activity_main"));
	});
}
