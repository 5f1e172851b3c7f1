// Job 19: Settings (the eight partial files are one class), opened as SideMenuFragment does it:
// PrefabUtil.FindOrCreate<Settings>("prefab/Settings", SettingsOffset) on a test-registered prefab tree.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class Job19SettingsTests
{
	static readonly string[] Pages = { "TopPage", "NotifyPage", "NotifyInfo", "SubscriptionPage", "SubscriptionAbout", "PaymentPage", "PointInfoPage",
		"RegistrationPage", "RegistrationLogin", "RegistrationForgetPassword", "RegistrationPrivacyPolicy", "RegistrationChangeMailAddress",
		"RegistrationChangePassword", "ProfilePage", "PushNotificationPage", "DataClearPage", "HelpPage", "TermOfServicePage", "PrivacyPolicyPage",
		"TradingLawPage", "SettlementLowPage", "AboutPage" };

	internal static Settings Open(params string[] more)
	{
		Scene.Build();
		TestApp.User();
		SettingsPrefab(more);
		var settings = PrefabUtil.FindOrCreate<Settings>("prefab/Settings", GameObject.Find("Main Camera/SettingsCanvas/SettingsOffset").transform);
		Assert.True(TestApp.Run(() => settings.IsSetupedTop(), 600), "the top page was not set up");
		settings.gameObject.SetActive(true);
		return settings;
	}

	/// <summary>Registers prefab/Settings and the prefabs it loads (for any scene that opens the settings).</summary>
	internal static void SettingsPrefab(params string[] more)
	{
		TestApp.Prefab("prefab/LoadingSign", "Indicator:Image", "Text:Text", "InfoText:Text");
		TestApp.Prefab("prefab/SettingsPageButton", ":Image,Button", "Text:Text", "Image:Image");
		TestApp.Prefab("prefab/SettingsToggle", ":Toggle");
		TestApp.Prefab("prefab/Carousel", ":Image").AddComponent<Carousel>();
		var nodes = Pages.Select(p => "Mask/" + p + "/ScrollView/Content").Concat(new[] {
			"Mask/HeaderLine:Image", "Dialog", "Dialog/BgImage:Image", "Dialog/CancelButton:Image,Button", "Dialog/OkButton:Image,Button", "Dialog/TitleText:Text", "Dialog/ContentText:Text", "WebViewObject",
			"Mask/NotifyInfo/ScrollView/Content/InfoTitleText:Text", "Mask/NotifyInfo/ScrollView/Content/InfoContentText:Text", "Mask/NotifyInfo/ScrollView/Content/InfoButton:Image,Button",
			"Mask/RegistrationPage/InfoText:Text", "Mask/RegistrationPage/MailAddressText:Text", "Mask/RegistrationPage/MailAddressInputField:InputField",
			"Mask/RegistrationPage/MailAddressInputField/IconImage:Image", "Mask/RegistrationPage/PasswordText:Text", "Mask/RegistrationPage/Password1InputField:InputField",
			"Mask/RegistrationPage/Password1InputField/IconImage:Image", "Mask/RegistrationPage/Password2InputField:InputField", "Mask/RegistrationPage/RegistButton:Image,Button",
			"Mask/RegistrationPage/PrivacyPolicyButton:Image,Button", "Mask/RegistrationPage/LoginButton:Image,Button", "Mask/RegistrationPage/DevicesText:Text",
			"Mask/RegistrationPage/Device1Button/Text:Text", "Mask/RegistrationPage/Device2Button/Text:Text", "Mask/RegistrationPage/Device3Button/Text:Text",
			"Mask/RegistrationPage/LogoutButton:Image,Button", "Mask/RegistrationPage/ResignButton:Image,Button", "Mask/RegistrationPage/CaptionText:Text",
			"Mask/RegistrationLogin/MailAddressInputField:InputField", "Mask/RegistrationLogin/Password1InputField:InputField",
			"Mask/ProfilePage/GenderButton/Text:Text", "Mask/ProfilePage/BornButton/Text:Text", "Mask/ProfilePage/PrefectureButton/Text:Text", "Mask/ProfilePage/JobButton/Text:Text",
			"Mask/ProfilePage/NicknameInputField:InputField", "Mask/ProfilePage/NicknameInputField/Placeholder:Text", "Mask/ProfilePage/TouchArea", "Mask/ProfilePage/NextButton:Image,Button",
			"Mask/PushNotificationPage/FromManegimentPanel/Toggle:Toggle", "Mask/PushNotificationPage/UpdateInformationPanel/Toggle:Toggle",
			"Mask/DataClearPage/SumButton/SizeText:Text",
		}).Concat(more).ToArray();
		var prefab = TestApp.Prefab("prefab/Settings", nodes);
		prefab.transform.Find("Dialog").gameObject.AddComponent<Dialog>();
		prefab.AddComponent<Settings>();
	}

	internal static Transform Page(Settings s, string path) => s.transform.Find("Mask/" + path);
	internal static bool Idle(Settings s) => typeof(Settings).GetField("m_ProcessCoroutine", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(s) == null;

	internal static void Push(Settings s, Settings.BUTTON id) => Push(s, (int)id);
	internal static void Push(Settings s, int id)
	{
		Assert.True(TestApp.Run(() => Idle(s), 600), "settings still busy");
		TestApp.Run(() => false, 30);   // let the page slide end
		s.PushButton(id);
	}

	internal static string DialogText(Settings s) => s.m_Dialog.activeSelf ? s.m_Dialog.transform.Find("ContentText").GetComponent<Text>().text : null;
	internal static void WaitDialog(Settings s, string content)
	{
		Assert.True(TestApp.Run(() => DialogText(s) == content, 600), "no dialog: " + content + " (got " + DialogText(s) + ")");
	}
	internal static void Ok(Settings s) => s.m_Dialog.GetComponent<Dialog>().PushOk();

	[Fact]
	public void MenuShowsUnreadNoticesAndANoticePrivilegeIsClaimedOnce()
	{
		using var app = new TestApp();
		var s = Job19SettingsMoreTests.Open();   // with the pages that closing the settings empties
		var content = Page(s, "TopPage/ScrollView/Content");
		Assert.Equal("運営からのお知らせ", content.Find("Button_1/Text").GetComponent<Text>().text);
		Assert.Equal("3", content.Find("Button_1/RedCircle/NotifyCountText").GetComponent<Text>().text);
		Assert.Equal("DEMO-UUID", content.Find("Button_3/Text_UUID").GetComponent<Text>().text);
		Assert.Equal("ユーザー登録", content.Find("Button_11/Text").GetComponent<Text>().text);

		content.Find("Button_1").GetComponent<Button>().onClick.Invoke();   // the listener the top page wired
		Assert.True(TestApp.Run(() => Page(s, "NotifyPage/ScrollView/Content/Button_2") != null, 600));
		Assert.Equal("ログインボーナスのお知らせ", Page(s, "NotifyPage/ScrollView/Content/Button_0/Text").GetComponent<Text>().text);

		Push(s, 3000);
		Assert.True(TestApp.Run(() => Page(s, "NotifyInfo/ScrollView/Content/InfoButton").gameObject.activeSelf, 600));
		Assert.Equal("いつもご利用ありがとうございます。30ポイントをプレゼントします。", Page(s, "NotifyInfo/ScrollView/Content/InfoContentText").GetComponent<Text>().text);
		Push(s, Settings.BUTTON.NOTIFY_RECEIVE);
		WaitDialog(s, "ポイントを受け取りました");
		Ok(s);
		Assert.True(TestApp.Run(() => Idle(s), 600));
		Assert.Equal(570, app.Points());

		// a second claim (the app has reopened the notice list itself) is refused; the error's OK closes the settings and goes to the magazine top
		Assert.True(TestApp.Run(() => Idle(s) && Page(s, "NotifyPage/ScrollView/Content/Button_0") != null, 600));
		Push(s, 3000);
		Assert.True(TestApp.Run(() => Idle(s) && Page(s, "NotifyInfo/ScrollView/Content/InfoButton").gameObject.activeSelf, 600));
		Push(s, Settings.BUTTON.NOTIFY_RECEIVE);
		Assert.True(TestApp.Run(() => TestApp.Dialog("Ok") != null, 600));
		Assert.EndsWith("この特典はすでに受け取っています\n[エラーコード:409]", TestApp.Dialog("Ok"));
		Assert.Equal(570, app.Points());
		TestApp.Prefab("prefab/activity_main");   // a place holder: the magazine top the error returns to is job 3's
		TestApp.Press("Button");
		Assert.True(s == null);
		Assert.Equal(LinkManager.Scene.MAGAZINE, LinkManager.instance.getNowScene());
	}

	[Theory]
	[InlineData("reader.example", "password123", "password123", "メールアドレスが正しく入力されていません")]
	[InlineData("new@example.jp", "short", "short", "パスワードに8〜32文字の値を入力してください")]
	[InlineData("new@example.jp", "password123", "", "確認のためもう一度パスワードを入力してください")]
	[InlineData("new@example.jp", "password123", "password124", "パスワードが一致しませんでした。もう一度パスワードを入力してください")]
	[InlineData("new@example.jp", "password123", "password123", "確認メールを送信しました。メールを開いて表示されたURLをクリックしてください")]
	public void RegistrationChecksItsEntriesBeforeRegistering(string mail, string pass1, string pass2, string message)
	{
		using var app = new TestApp();
		var s = Open();
		Push(s, Settings.BUTTON.REGISTRATION);
		Assert.True(TestApp.Run(() => Idle(s) && Page(s, "RegistrationPage/RegistButton").gameObject.activeSelf, 600));
		Page(s, "RegistrationPage/MailAddressInputField").GetComponent<InputField>().text = mail;
		Page(s, "RegistrationPage/Password1InputField").GetComponent<InputField>().text = pass1;
		Page(s, "RegistrationPage/Password2InputField").GetComponent<InputField>().text = pass2;
		Push(s, Settings.BUTTON.REGISTRATION_REGIST);
		WaitDialog(s, message);
	}

	[Fact]
	public void LoginThenLogoutOfThisDevice()
	{
		using var app = new TestApp();
		var s = Open();
		Push(s, Settings.BUTTON.REGISTRATION);   // an account registered here (the app's mail check refuses the stand-in's ".invalid" one)
		Assert.True(TestApp.Run(() => Idle(s), 600));
		Page(s, "RegistrationPage/MailAddressInputField").GetComponent<InputField>().text = "reader@example.jp";
		Page(s, "RegistrationPage/Password1InputField").GetComponent<InputField>().text = "password123";
		Page(s, "RegistrationPage/Password2InputField").GetComponent<InputField>().text = "password123";
		Push(s, Settings.BUTTON.REGISTRATION_REGIST);
		WaitDialog(s, "確認メールを送信しました。メールを開いて表示されたURLをクリックしてください");
		Ok(s);
		Push(s, Settings.BUTTON.REGISTRATION);
		Push(s, Settings.BUTTON.REGISTRATION_LOGIN);
		Assert.True(TestApp.Run(() => Idle(s), 600));
		Page(s, "RegistrationLogin/MailAddressInputField").GetComponent<InputField>().text = "reader@example.jp";
		Page(s, "RegistrationLogin/Password1InputField").GetComponent<InputField>().text = "password123";
		Push(s, Settings.BUTTON.REGISTRATION_LOGIN2);
		WaitDialog(s, "ログインに成功しました");
		Ok(s);
		var regButton = Page(s, "TopPage/ScrollView/Content/Button_11/Text").GetComponent<Text>();
		Assert.True(TestApp.Run(() => Idle(s) && regButton.text == "ユーザー情報", 600));
		Assert.True(UserManager.isLoggedIn());

		Push(s, Settings.BUTTON.REGISTRATION);
		Assert.True(TestApp.Run(() => Idle(s) && Page(s, "RegistrationPage/LogoutButton").gameObject.activeSelf, 600));
		Assert.Equal("現在の端末", Page(s, "RegistrationPage/Device1Button/Text").GetComponent<Text>().text);
		Assert.Equal("reader@example.jp", Page(s, "RegistrationPage/MailAddressInputField").GetComponent<InputField>().text);
		Push(s, Settings.BUTTON.REGISTRATION_LOGOUT1);
		Assert.True(TestApp.Run(() => DialogText(s) != null, 100));
		Ok(s);
		WaitDialog(s, "ログアウトに成功しました。");
		Ok(s);
		Assert.True(TestApp.Run(() => Idle(s) && regButton.text == "ユーザー登録", 600));
		Assert.False(UserManager.isLoggedIn());
	}

	[Fact]
	public void ProfileIsCheckedSavedAndReadBack()
	{
		using var app = new TestApp();
		var s = Open();
		Push(s, Settings.BUTTON.PROFILE);
		Assert.True(TestApp.Run(() => Idle(s), 600));
		Assert.Equal("デモ読者", Page(s, "ProfilePage/NicknameInputField").GetComponent<InputField>().text);
		Push(s, Settings.BUTTON.PROFILE_SAVE);
		WaitDialog(s, "性別を選択してください");
		Ok(s);
		foreach (var b in new[] { Settings.BUTTON.PROFILE_GENDER, Settings.BUTTON.PROFILE_BORN, Settings.BUTTON.PROFILE_PREFECTURE, Settings.BUTTON.PROFILE_JOB }) {
			Push(s, b);
			Push(s, Settings.BUTTON.PROFILE_DECIDE);
		}
		Push(s, Settings.BUTTON.PROFILE_SAVE);
		WaitDialog(s, "プロフィールを登録しました");
		Ok(s);
		Assert.True(TestApp.Run(() => Idle(s), 600));

		Push(s, Settings.BUTTON.PROFILE);
		Assert.True(TestApp.Run(() => Idle(s), 600));
		Assert.Equal(new[] { "男性", "1990", "東京", "社会人・公務員" },
			new[] { "GenderButton", "BornButton", "PrefectureButton", "JobButton" }.Select(b => Page(s, "ProfilePage/" + b + "/Text").GetComponent<Text>().text));
	}

	[Fact]
	public void PushNotificationTogglesAreSavedAndReadBack()
	{
		using var app = new TestApp();
		var s = Open();
		Push(s, Settings.BUTTON.PUSH_NOTIFICATION);
		var notice = Page(s, "PushNotificationPage/FromManegimentPanel/Toggle").GetComponent<Toggle>();
		var version = Page(s, "PushNotificationPage/UpdateInformationPanel/Toggle").GetComponent<Toggle>();
		Assert.True(TestApp.Run(() => Idle(s) && notice.isOn && version.isOn, 600));
		notice.isOn = false;
		s.PushNotificationOnValueChangedFromManegement(false);   // what the toggle's event calls in the prefab
		Assert.True(TestApp.Run(() => Idle(s), 600));
		notice.isOn = true;   // a stale screen value: the page reloads what the server kept
		Push(s, Settings.BUTTON.PUSH_NOTIFICATION_BACK_TO_TOP);
		Push(s, Settings.BUTTON.PUSH_NOTIFICATION);
		Assert.True(TestApp.Run(() => Idle(s), 600));
		Assert.False(notice.isOn);
		Assert.True(version.isOn);
	}

	[Fact]
	public void DataClearMeasuresAndDeletesAMagazinesCache()
	{
		using var app = new TestApp();
		if (Directory.Exists(FileCacheUtil.getCachePath())) Directory.Delete(FileCacheUtil.getCachePath(), true);   // only this magazine cached
		string dir = Path.Combine(FileCacheUtil.getCachePath(), "102");
		Directory.CreateDirectory(dir);
		File.WriteAllBytes(Path.Combine(dir, "page1.jpg"), new byte[1024 * 1024]);
		var s = Open();
		Push(s, Settings.BUTTON.DATA_CLEAR);
		var size = Page(s, "DataClearPage/SumButton/SizeText").GetComponent<Text>();
		Assert.True(TestApp.Run(() => Idle(s) && size.text == "1.00MB", 600), "size " + size.text);
		Assert.Equal("2024年 11号", Page(s, "DataClearPage/ScrollView/Content/Button_0/Text").GetComponent<Text>().text);
		Push(s, 6000);
		Assert.True(TestApp.Run(() => DialogText(s) != null, 100));
		Ok(s);
		WaitDialog(s, "対象のデータを削除しました");
		Ok(s);
		Assert.True(TestApp.Run(() => Idle(s) && size.text == "0.00MB", 600));
		Assert.False(Directory.Exists(dir));
	}
}
