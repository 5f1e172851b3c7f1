// Job 24 (images and cache): TextureManager, stepped by GaltaZa.Update, loads an image URL into a RawImage through
// NetworkRequest.Image and FileCacheUtil's disk cache (15-day expiry); Util's hash/date helpers and StringUtil's text rules.
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class Job24ImagesCacheTests
{
	static RawImage Image(string name, float y = 300)
	{
		var go = TestApp.Node("/Main Camera/Canvas/Top/" + name);
		go.GetComponent<RectTransform>().anchoredPosition = new Vector2(300, y);
		return go.AddComponent<RawImage>();
	}

	static string NewUrl() => "http://img.example/img/cover_" + Guid.NewGuid().ToString("N") + ".png";

	[Fact]
	public void ImageLoadsThroughQueueThenCacheAndIsFreed()
	{
		using var app = new TestApp();
		Scene.Build();
		string url = NewUrl(), file = FileCacheUtil.EncodePath(url);
		var raw = Image("Cover");
		ulong id = TextureManager.Load(ref raw, url, -1, -1, true, new Vector2(120, 80));
		Assert.True(TestApp.Run(() => raw.texture != null, 300));
		Assert.True(TextureManager.CheckLoaded(id));
		Assert.Equal(new Vector2(120, 80), raw.rectTransform.sizeDelta);
		Assert.True(File.Exists(file));
		Assert.EndsWith("/cache/icon/" + Util.md5(url), file);

		// a second load reads the cache: the server is gone; no size given, so the image takes its own (1x1)
		app.Api.Dispose();
		var again = Image("Again");
		ulong id2 = TextureManager.Load(ref again, url);
		Assert.True(TestApp.Run(() => again.texture != null, 300));
		Assert.Equal(new Vector2(1, 1), again.rectTransform.sizeDelta);

		var tex = raw.texture;
		TextureManager.Unload(id);
		TextureManager.Unload(id2);
		Assert.Null(raw.texture);
		EngineHost.Step();
		Assert.True(tex == null);
		Assert.Throws<System.Collections.Generic.KeyNotFoundException>(() => TextureManager.CheckLoaded(id));
	}

	// a cache-only download still on its way when the loads are cleared is saved all the same
	[Fact]
	public void CacheOnlyDownloadIsSavedAfterLoadsAreCleared()
	{
		using var app = new TestApp();
		Scene.Build();
		string url = NewUrl();
		TextureManager.LoadOnlyCache(url, 5, 7);
		Assert.True(TestApp.Run(() => NetworkRequest.Image.GetRequestCount() > 0, 300));
		TextureManager.ClearLoads();
		Assert.True(TestApp.Run(() => FileCacheUtil.IsExist(url, 5, 7), 300), TestApp.Log);
	}

	[Theory]
	[InlineData(14, false)]
	[InlineData(16, true)]
	public void CachedFilePastFifteenDaysIsFetchedAgain(int days, bool fetched)
	{
		using var app = new TestApp();
		Scene.Build();
		string url = NewUrl(), file = FileCacheUtil.EncodePath(url);
		FileCacheUtil.Save(url, File.ReadAllBytes(CachedPng()));
		var old = DateTime.Now.AddDays(-days);
		File.SetLastWriteTime(file, old);
		var raw = Image("Cover");
		TextureManager.Load(ref raw, url, -1, -1, true, new Vector2(10, 10));
		Assert.True(TestApp.Run(() => raw.texture != null, 300));
		Assert.Equal(fetched, File.GetLastWriteTime(file) > old.AddDays(1));
	}

	static string CachedPng()
	{
		string path = Path.Combine(Path.GetTempPath(), "job24-" + Environment.ProcessId + ".png");
		File.WriteAllBytes(path, Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8DwHwAFBQIAX8jx0gAAAABJRU5ErkJggg=="));
		return path;
	}

	[Fact]
	public void ImageOffScreenWaitsAndLeavingTheScreenFreesIt()
	{
		using var app = new TestApp();
		Scene.Build();
		var raw = Image("Cover", -5000);
		TextureManager.Load(ref raw, NewUrl());
		for (int i = 0; i < 30; i++) EngineHost.Step();
		Assert.Null(raw.texture);
		raw.rectTransform.anchoredPosition = new Vector2(300, 300);
		Assert.True(TestApp.Run(() => raw.texture != null, 300));
		raw.rectTransform.anchoredPosition = new Vector2(300, -5000);
		EngineHost.Step();
		Assert.Null(raw.texture);
	}

	[Fact]
	public void UtilHashesAndDates()
	{
		Assert.Equal("900150983cd24fb0d6963f7d28e17f72", Util.md5("abc"));
		Assert.Equal("ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad", Util.sha256("abc"));
		Assert.Equal(new DateTime(2024, 3, 18, 10, 5, 0), Util.dateFromString("2024-03-18 10:05:00"));
		Assert.Equal(new DateTime(2024, 3, 18), Util.dateFromString("2024-03-18", "yyyy-MM-dd"));
		Assert.Null(Util.dateFromString("18/03/2024"));
		Assert.Null(Util.dateFromString(""));
		Assert.Equal(1710756300L, Util.toUTC(new DateTime(2024, 3, 18, 10, 5, 0, DateTimeKind.Utc)));
		Assert.Equal(new DateTime(2024, 3, 18, 10, 5, 0), Util.fromUTC(1710756300L));
	}

	[Fact]
	public void StringUtilLabelsFoldingMailAndTags()
	{
		Assert.Equal("2024年 10号", StringUtil.getIssueString(2024, "10", 1));
		Assert.Equal("2024年 4月号", StringUtil.getIssueString(2024, "4", 2));
		Assert.Equal("2024年 12,13合併号", StringUtil.getIssueString(2024, "12,13", 1));
		Assert.Equal("2024年 3,4月合併号", StringUtil.getStoreViewString(2024, "3,4", 2));
		Assert.Equal("2024年 3月号", StringUtil.getStoreViewString(2024, "3", 2));
		Assert.Equal("第21号", StringUtil.getSerialCodeListIssue("21"));
		Assert.Equal("1,2合併号", StringUtil.getSerialCodeListIssue("1,2"));

		Assert.Equal("ABC xyz 123 かな", StringUtil.TransZen2Han("ＡＢＣ　ｘｙｚ　１２３　かな"));

		Assert.True(StringUtil.IsMailAddress("Reader.One+pm@mail.example.co.jp"));
		foreach (string bad in new[] { "", null, "reader@", "reader@example", "re ader@example.com", "reader@example.technology" })
			Assert.False(StringUtil.IsMailAddress(bad), bad);

		Assert.Equal("bold and red, sized", StringUtil.TruncateHtmlTag("<b>bold</b> and <color=#ff0000ff>red</color>, <size=20>sized</size>"));
		// two tags of a kind are each removed, not taken as one from the first opening to the last closing
		Assert.Equal("A x B", StringUtil.TruncateHtmlTag("<b>A</b> x <b>B</b>"));
		Assert.Equal("赤と緑です", StringUtil.TruncateHtmlTag("<color=#ff0000>赤</color>と<color=#00ff00>緑</color>です"));
		Assert.Null(StringUtil.TruncateHtmlTag(""));
		Assert.Equal("顔文字", StringUtil.Truncate4byteUTF("顔😀文字"));
	}
}
