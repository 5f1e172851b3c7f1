// Job 19, the rest of Settings: help, user id and inquiry, subscription info, payment/point history and breakdown, account
// changes (forgotten password, e-mail, password, resign), logout of another device, the auto-download toggles, the terms/privacy
// web views; opened and driven by Job19SettingsTests' helpers, with the nodes these pages use.
using System.Linq;
using System.Net.Http;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using T19 = Job19SettingsTests;

public class Job19SettingsMoreTests
{
	const string Sub = "Mask/SubscriptionPage/ScrollView/Content/";

	internal static Settings Open()
	{
		TestApp.Prefab("prefab/SettingsHelpButton", ":Image,Button", "Image:Image", "Text:Text"); TestApp.Prefab("prefab/SettingsHelpText", ":Text");
		TestApp.Prefab("prefab/SettingPaymentSubscribedPanel", "Line/StartTimeText:Text", "Line/FinishTimeText:Text", "Line/TierYenText:Text");
		TestApp.Prefab("prefab/SeparateLine", ":Image"); TestApp.Prefab("prefab/SettingsPaymentItem", "DateText:Text", "NameText:Text", "PriceText:Text");
		TestApp.Prefab("prefab/PaymentPointInfoPanel", "PointImage:Image", "PostfixPointText:Text", "CountPointText:Text");
		string[] Under(string parent, string children) => children.Split(' ').Select(c => "Mask/" + parent + "/" + c).ToArray();
		var nodes = Under("SubscriptionPage/ScrollView/Content", "InfoText:Text NoSubscribedPanel/InfoImage:RawImage SubscribedPanel/ContentText:Text "
				+ "SubscribedPanel/SettingAppButton:Image,Button SubscribedPanel/StartTimeText:Text SubscribedPanel/FinishTimeText:Text SubscribedPanel/TierYenText:Text")
			.Concat(Under("PaymentPage", "NoTouch SubscriptionToggle:Toggle BuyToggle:Toggle PointToggle:Toggle"))
			.Concat(new[] { "Subscription", "Buy", "Point" }.SelectMany(t => Under("PaymentPage/" + t + "Toggle", "Background/Checkmark Label:Text ScrollView/Content")))
			.Concat(Under("PointInfoPage/UpperPanel", "PointImage:Image CountPointText:Text PostfixPointText:Text"))
			.Concat(Under("PointInfoPage/BottomPanel", "DelimiterLine0 DelimiterLine2 DelimiterLine1/PaidPointImage:Image "
				+ "DelimiterLine1/CountPaidPointText:Text DelimiterLine1/FreePointImage:Image DelimiterLine1/CountFreePointText:Text"))
			.Concat(Under("RegistrationForgetPassword", "MailAddressInputField:InputField Password1InputField:InputField Password2InputField:InputField"))
			.Concat(Under("RegistrationChangeMailAddress", "MailAddressInputField:InputField Password1InputField:InputField"))
			.Concat(Under("RegistrationChangePassword", "MailAddressInputField:InputField OldPasswordInputField:InputField Password1InputField:InputField Password2InputField:InputField"));
		return T19.Open(nodes.ToArray());
	}

	static void Go(Settings s, Settings.BUTTON id) => Go(s, (int)id);
	static void Go(Settings s, int id) { T19.Push(s, id); Assert.True(TestApp.Run(() => T19.Idle(s), 600)); }
	static void Said(Settings s, string text) { T19.WaitDialog(s, text); T19.Ok(s); }
	static string Text(Settings s, string path) => s.transform.Find(path).GetComponent<Text>().text;
	static void Fill(Settings s, string page, params string[] fieldValues)
	{
		Assert.True(TestApp.Run(() => T19.Idle(s), 600));
		for (int i = 0; i < fieldValues.Length; i += 2) T19.Page(s, page + "/" + fieldValues[i]).GetComponent<InputField>().text = fieldValues[i + 1];
	}
	/// <summary>Presses a button, accepts the confirmation it asks, and waits for the dialog that ends it.</summary>
	static void Confirmed(Settings s, Settings.BUTTON id, string done)
	{
		T19.Push(s, id);
		Assert.True(TestApp.Run(() => T19.DialogText(s) != null, 100));
		T19.Ok(s);
		Said(s, done);
		Assert.True(TestApp.Run(() => T19.Idle(s), 600));
	}

	static void Receipt(TestApp app, string product) => app.Call("payment/receipt", "user_id", "1", "product_id", product, "receipt", "r-" + product);

	[Fact]
	public void HelpCategoriesOpenAndClose()
	{
		using var app = new TestApp();
		var s = Open();
		Go(s, Settings.BUTTON.HELP);
		var content = T19.Page(s, "HelpPage/ScrollView/Content");
		Assert.Equal(new[] { "ポイントについて", "アカウントについて" }, new[] { "_5000", "_5030" }.Select(c => content.Find(c + "/Text").GetComponent<Text>().text));
		var second = content.Find("_5030").GetComponent<RectTransform>();
		Assert.Equal(-150f, second.anchoredPosition.y);
		Assert.False(content.Find("_5000/_5001").gameObject.activeSelf);
		Go(s, 5000);   // the category opens: its two questions show and the next category moves down
		Assert.True(content.Find("_5000/_5001").gameObject.activeSelf && content.Find("_5000/_5003").gameObject.activeSelf);
		Assert.Equal(-450f, second.anchoredPosition.y);
		Go(s, 5001);   // a question opens its answer
		Assert.True(content.Find("_5000/_5001/_5002").gameObject.activeSelf);
		Assert.Equal("有料の話や雑誌の購入に使えます。", content.Find("_5000/_5001/_5002").GetComponent<Text>().text);
		Go(s, 5000);   // and the category closes again
		Assert.False(content.Find("_5000/_5001").gameObject.activeSelf);
		Assert.Equal(-150f, second.anchoredPosition.y);
	}

	[Fact]
	public void UserIdIsCopiedAndInquiryOpensTheBrowserOnceConfirmed()
	{
		using var app = new TestApp();
		AndroidJavaObject.DeviceState.Remove("clipboard");
		var s = Open();
		T19.Page(s, "TopPage/ScrollView/Content/Button_3").GetComponent<Button>().onClick.Invoke();
		Said(s, "クリップボードにコピーしました");
		Assert.Equal("demo-uuid", AndroidJavaObject.DeviceState["clipboard"]);
		T19.Push(s, Settings.BUTTON.INQUIRY);
		Said(s, "ブラウザを起動します。よろしいですか？");
		Assert.True(TestApp.Run(() => T19.Idle(s), 100));
		Assert.Contains("http://api.reader-service.example/v1/redirection/support", Application.OpenedUrls);
	}

	[Fact]
	public void SubscriptionInfoAndTheSubscribersAutoDownloadTogglesAreKept()
	{
		using var app = new TestApp();
		var s = Open();
		Go(s, Settings.BUTTON.SUBSCRIPTION);
		Assert.Equal("定期購読されていません", Text(s, Sub + "InfoText"));
		Assert.True(s.transform.Find(Sub + "NoSubscribedPanel").gameObject.activeSelf && !s.transform.Find(Sub + "SubscribedPanel").gameObject.activeSelf);
		Receipt(app, "com.magazinepocket.subscription.monthly");   // bought in the store meanwhile
		T19.Push(s, Settings.BUTTON.SUBSCRIPTION_BACK_TO_TOP);   // the top page, rebuilt, now has the subscriber's toggles
		var top = T19.Page(s, "TopPage/ScrollView/Content");
		Assert.True(TestApp.Run(() => T19.Idle(s) && top.Find("Button_18/SettingsToggle") != null, 600));
		Assert.Equal("自動ダウンロード", Text(s, "Mask/TopPage/ScrollView/Content/Button_17/Text"));
		top.Find("Button_17/SettingsToggle").GetComponent<Toggle>().isOn = false;
		Assert.False(UserManager.isAutoDownload());
		Go(s, Settings.BUTTON.SUBSCRIPTION);
		var log = app.Call("account/subscription?user_id=1");
		Assert.Equal("定期購入を継続中です", Text(s, Sub + "InfoText"));
		Assert.Equal((string)log["data"]["start_time"], Text(s, Sub + "SubscribedPanel/StartTimeText"));
		Assert.Equal("￥1000", Text(s, Sub + "SubscribedPanel/TierYenText"));   // the price of the user's own plan
		T19.Push(s, Settings.BUTTON.SUBSCRIPTION_BACK_TO_TOP);   // rebuilt again from what was kept
		Assert.True(TestApp.Run(() => T19.Idle(s) && top.Find("Button_17/SettingsToggle") != null, 600));
		Assert.False(top.Find("Button_17/SettingsToggle").GetComponent<Toggle>().isOn);
		Assert.True(top.Find("Button_18/SettingsToggle").GetComponent<Toggle>().isOn);
	}

	[Fact]
	public void PaymentAndPointHistoryAndThePointBreakdown()
	{
		using var app = new TestApp();
		Receipt(app, "com.magazinepocket.point100");
		Receipt(app, "com.magazinepocket.subscription.weekly");
		var s = Open();
		const string Pay = "Mask/PaymentPage/";
		Go(s, Settings.BUTTON.PAYMENT);
		var panel = s.transform.Find(Pay + "SubscriptionToggle/ScrollView/Content").GetChild(0);
		Assert.Equal("￥800", panel.Find("Line/TierYenText").GetComponent<Text>().text);
		Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d$", panel.Find("Line/StartTimeText").GetComponent<Text>().text);
		Go(s, Settings.BUTTON.PAYMENT_BUY);
		Assert.Equal(new[] { "週刊ポケット 定期購読", "100ポイント" }, new[] { 0, 1 }.Select(i => Text(s, Pay + "BuyToggle/ScrollView/Content/Item_" + i + "/NameText")));
		Assert.Equal("¥120", Text(s, Pay + "BuyToggle/ScrollView/Content/Item_1/PriceText"));
		Go(s, Settings.BUTTON.PAYMENT_POINT);
		Assert.Equal("640", Text(s, Pay + "PointToggle/ScrollView/Content/Item_Point/CountPointText"));
		Assert.Equal("100ポイント 購入", Text(s, Pay + "PointToggle/ScrollView/Content/Item_0/Text"));
		Assert.Equal("+100", Text(s, Pay + "PointToggle/ScrollView/Content/Item_0/PointText_0"));
		T19.Push(s, Settings.BUTTON.PAYMENT_BACK_TO_TOP);
		Go(s, Settings.BUTTON.POINT_INFO);
		Assert.Equal(new[] { "640", "600", "40" }, new[] { "UpperPanel/CountPointText", "BottomPanel/DelimiterLine1/CountPaidPointText",
			"BottomPanel/DelimiterLine1/CountFreePointText" }.Select(p => Text(s, "Mask/PointInfoPage/" + p)));
	}

	[Fact]
	public void ForgottenPasswordMailAndPasswordChangeThenResign()
	{
		using var app = new TestApp();
		app.Call("account/register", "user_id", "1", "email", "reader@example.jp", "password", "password123");   // registered before (Job19SettingsTests)
		var s = Open();
		foreach (var b in new[] { Settings.BUTTON.REGISTRATION, Settings.BUTTON.REGISTRATION_LOGIN, Settings.BUTTON.REGISTRATION_FORGET_PASSWORD }) T19.Push(s, b);
		Fill(s, "RegistrationForgetPassword", "MailAddressInputField", "reader@example.jp", "Password1InputField", "forgotten1", "Password2InputField", "forgotten1");
		Confirmed(s, Settings.BUTTON.REGISTRATION_SUBMIT_PASSWORD, "パスワード変更認証メールを送信しました。メールを開いて表示されたURLをクリックしてください");
		Fill(s, "RegistrationLogin", "MailAddressInputField", "reader@example.jp", "Password1InputField", "forgotten1");
		T19.Push(s, Settings.BUTTON.REGISTRATION_LOGIN2);   // the new password lets this device in
		Said(s, "ログインに成功しました");
		Assert.True(TestApp.Run(() => T19.Idle(s) && UserManager.isLoggedIn(), 600));
		T19.Push(s, Settings.BUTTON.REGISTRATION);
		T19.Push(s, Settings.BUTTON.REGISTRATION_CHANGE_MAIL_ADDRESS);
		Fill(s, "RegistrationChangeMailAddress", "MailAddressInputField", "renamed@example.jp", "Password1InputField", "forgotten1");
		Confirmed(s, Settings.BUTTON.REGISTRATION_CHANGE_MAIL_ADDRESS_OK, "メールアドレス変更確認メールを送信しました。メールを開いて表示されたURLをクリックしてください");
		Assert.Equal("renamed@example.jp", T19.Page(s, "RegistrationPage/MailAddressInputField").GetComponent<InputField>().text);
		T19.Push(s, Settings.BUTTON.REGISTRATION_CHANGE_PASSWORD);
		Fill(s, "RegistrationChangePassword", "MailAddressInputField", "renamed@example.jp", "OldPasswordInputField", "forgotten1",
			"Password1InputField", "changed22", "Password2InputField", "changed22");
		Confirmed(s, Settings.BUTTON.REGISTRATION_CHANGE_PASSWORD_OK, "パスワード変更認証メールを送信しました。メールを開いて表示されたURLをクリックしてください");
		string Login() => (string)app.Call("user/login", "user_id", "77", "email", "renamed@example.jp", "password", "changed22")["status"];
		Assert.Equal("success", Login());   // what another device can log in with now

		Confirmed(s, Settings.BUTTON.REGISTRATION_RESIGN, "退会に成功しました。");
		Assert.False(UserManager.isLoggedIn());
		Assert.Equal("ユーザー登録", Text(s, "Mask/TopPage/ScrollView/Content/Button_11/Text"));
		Assert.Equal("error", Login());
	}

	[Fact]
	public void AnotherDeviceOfTheAccountIsLoggedOut()
	{
		using var app = new TestApp();
		int other = (int)app.Call("user/register", "uuid", "tablet", "device", "Tablet X", "platform", "1")["data"]["user_id"];
		foreach (int id in new[] { 1, other }) app.Call("user/login", "user_id", id.ToString(), "email", "reader@example.invalid", "password", "password123");
		var s = Open();
		T19.Push(s, Settings.BUTTON.REGISTRATION);
		Assert.True(TestApp.Run(() => T19.Idle(s) && T19.Page(s, "RegistrationPage/Device2Button").gameObject.activeSelf, 600));
		Assert.Equal(new[] { "現在の端末", "Tablet X" }, new[] { 1, 2 }.Select(i => Text(s, "Mask/RegistrationPage/Device" + i + "Button/Text")));
		Confirmed(s, Settings.BUTTON.REGISTRATION_LOGOUT2, "ログアウトに成功しました。");
		Assert.Equal(0, (int)app.Call("user?user_id=" + other)["data"]["is_logged_in"]);
		Assert.True(UserManager.isLoggedIn());
	}

	[Fact]
	public void TermsAndPrivacyOpenInTheWebViewWithTheSignedUrl()
	{
		using var app = new TestApp();
		UserManager.setHashKey("demo-hash-key");
		var s = Open();
		foreach (var (open, back, page, path) in new[] { (Settings.BUTTON.TERM_OF_SERVICE, Settings.BUTTON.TERM_OF_SERVICE_BACK_TO_TOP, "TermOfServicePage", "rule"),
			(Settings.BUTTON.PRIVACY, Settings.BUTTON.PRIVACY_BACK_TO_TOP, "PrivacyPolicyPage", "privacy") }) {
			Go(s, open);
			var web = s.transform.Find("WebViewObject").GetComponent<WebViewObject>();
			Assert.Matches("^https://api\\.reader-service\\.example/v1/" + path + "\\?user_id=1&hash=[0-9a-f]{64}&platform=1&version=", web.LoadedUrls.Last());
			Assert.True(T19.Page(s, page).gameObject.activeSelf);
			T19.Push(s, back);
			Assert.True(TestApp.Run(() => T19.Idle(s) && !T19.Page(s, page).gameObject.activeSelf, 100));
			Assert.False(web.gameObject.activeSelf);
		}
	}
}
