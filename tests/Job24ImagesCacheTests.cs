// Job 24 (images and cache): TextureManager, stepped by GaltaZa.Update, loads an image URL into a RawImage through
// NetworkRequest.Image and FileCacheUtil's disk cache (15-day expiry); Util's hash/date helpers and StringUtil's text rules.
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class Job24ImagesCacheTests
{
	static RawImage Image(string name)
	{
		var go = MainScene.Node("/Main Camera/Canvas/Top/" + name);
		go.GetComponent<RectTransform>().anchoredPosition = new Vector2(300, 300);
		return go.AddComponent<RawImage>();
	}

	[Fact]
	public void ImageLoadsThroughQueueAndCache()
	{
		using var app = new TestApp();
		MainScene.Build();
		string url = "http://img.example/img/cover_" + Guid.NewGuid().ToString("N") + ".png";
		string file = FileCacheUtil.EncodePath(url);
		Console.WriteLine(file);
		var raw = Image("Cover");
		ulong id = TextureManager.Load(ref raw, url, -1, -1, true, new Vector2(120, 80));
		Assert.True(TestApp.Run(() => raw.texture != null, 300));
		Console.WriteLine(raw.texture.width + " " + File.Exists(file));
		Assert.True(TextureManager.CheckLoaded(id));
		var tex = raw.texture;
		TextureManager.Unload(id);
		Assert.Null(raw.texture);
		Assert.True(tex == null);
	}
}
