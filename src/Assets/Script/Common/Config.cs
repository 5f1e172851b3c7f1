/*
 * Holds the program's fixed settings as static members of one class: the API server domains, three
 * sets of build identity values (release, prerelease and debug) with per-platform names, ids,
 * versions and keystore settings, and a few connection flags. The const members are copied into
 * each caller at compile time, so changing one means rebuilding every assembly that uses it. The
 * static readonly and plain static members are read at run time instead.
 */
using UnityEngine;

public static class Config
{
	// サーバー接続先設定
	public const int DOMAIN_TYPE = 1;	// 接続サーバー設定

	// 接続可能なサーバーリストを記載
	public const string API_DOMAIN		= "api.comicreader.example/v1/";
	public const string QA_API_DOMAIN	= "api-qa.comicreader.example/v1/";

	//*******************************************************
	//////////////　ビルド設定

	// リリース版ビルド設定【本番】
	// iOSビルド設定
	public const string RELEASE_COMPANY_NAME			= "eltevio";							// CompanyName
	public const string RELEASE_PRODUCT_NAME_I			= "マガポケ";							// ProductName
	public const string RELEASE_BUNDLE_ID_I				= "jp.co.eltevio.ios.magazinepocket";	// BundleID
	public const string RELEASE_VERSION_I				= "2.3.0";								// Version
	/// <summary>
	/// iOS build numbers are kept as strings while the Android ones are ints, so the two can't be
	/// swapped without changing their type.
	/// </summary>
	public const string RELEASE_BUILD_VERSION_I			= "3.2";								// BuildVersion

	// Androidビルド設定
	public const string RELEASE_PRODUCT_NAME_A			= "マガポケ";							// ProductName
	public const string RELEASE_BUNDLE_ID_A				= "jp.co.eltevio.android.magazinepocket";	// BundleID
	public const string RELEASE_VERSION_A				= "2.3.0";								// VersionName
	public const int RELEASE_BUILD_VERSION_A			= 22;									// BuildVersion

	// keystore設定
	public const string RELEASE_KEYSTORENAME	= "";		// keystoreファイル名
	public const string RELEASE_KEYSTOREPASS	= "";		// keystoreパス
	public const string RELEASE_KEYALIASNAME	= "";		// keyaliasname
	public const string RELEASE_KEYALIASPASS	= "";		// keyaliaspass


	// プレリリース版ビルド設定【検証】
	// iOSビルド設定
	public const string PRERELEASE_COMPANY_NAME			= "dorbetor";				// CompanyName
	public const string PRERELEASE_PRODUCT_NAME_I		= "マガポケdev";		// ProductName
	public const string PRERELEASE_BUNDLE_ID_I			= "com.dorbetor.mage.dev";	// BundleID
	public const string PRERELEASE_VERSION_I			= "2.3.0";				// Version
	public const string PRERELEASE_BUILD_VERSION_I		= "2.3.0_";				// BuildVersion

	// Androidビルド設定
	public const string PRERELEASE_PRODUCT_NAME_A		= "マガポケdev";		// ProductName
	public const string PRERELEASE_BUNDLE_ID_A			= "com.dorbetor.magedebug";	// BundleID
	public const string PRERELEASE_VERSION_A			= "2.3.0";				// VersionName
	public const int PRERELEASE_BUILD_VERSION_A			= 2;					// BuildVersion

	// keystore設定
	public const string PRERELEASE_KEYSTORENAME	= "mage_debug.keystore";	// keystoreファイル名
	public const string PRERELEASE_KEYSTOREPASS	= "YOUR_KEYSTORE_PASSWORD";	// keystoreパス
	public const string PRERELEASE_KEYALIASNAME	= "mage_debug";				// keyaliasname
	public const string PRERELEASE_KEYALIASPASS	= "YOUR_KEYALIAS_PASSWORD";	// keyaliaspass


	// デバッグ版ビルド設定【開発】
	public const string DEBUG_COMPANY_NAME				= "Bradefen";							// CompanyName
	public const string DEBUG_PRODUCT_NAME				= "com.bradefen.devuser.android.mage";	// ProductName
	public const string DEBUG_BUNDLE_ID					= "com.bradefen.mage.dev";				// BundleID

	/// <summary>
	/// The debug set has one version string for both platforms but separate build numbers: a string
	/// for iOS and an int for Android.
	/// </summary>
	public const string DEBUG_VERSION					= "2.3.0";								// VersionName
	public const string DEBUG_BUILD_VERSION_I			= "10";									// BuildVersion
	public const int DEBUG_BUILD_VERSION_A				= 58;									// BuildVersion
	// keystore設定
	public const string DEBUG_KEYSTORENAME	= "bradefen_magapoke.keystore";	// keystoreファイル名
	public const string DEBUG_KEYSTOREPASS	= "YOUR_KEYSTORE_PASSWORD";			// keystoreパス
	public const string DEBUG_KEYALIASNAME	= "bradefen_magapoke";				// keyaliasname
	public const string DEBUG_KEYALIASPASS	= "YOUR_KEYALIAS_PASSWORD";			// keyaliaspass

	/// <summary>
	/// Scheme prefixes, which the API domains above lack.
	/// </summary>
	public const string HTTP = "http://";
	public const string HTTPS = "https://";
	
	/// <summary>
	/// This is static readonly rather than const, as are the two flags below, so each is read when
	/// the class is initialised and is not baked into callers.
	/// </summary>
	public static readonly bool FORCE_HTTPS = true;
	
	// ギャラリーwebViewのドメイン
	public static string GALLARY_WEBVIEW_DOMAIN = "https://gallery.comicreader.example/gallery/";

	// FacebookAPIキー
	public static string FacebookAPIId = "YOUR_FACEBOOK_APP_ID";

	
	// 接続先確認
	public static readonly bool SECURE_CONNECTIN = true;	  // 通信先確認
	
	// 通信確認
	public static readonly bool DEBUG_CONNECTION = true;
}
