using UnityEngine;
using UnityEngine.UI;
using System;
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using Facebook.Unity;

public class FacebookManager : MonoBehaviour {

	//facebook初期化
	public static void InitFacebook()
	{
		// 初期化されていなければ初期化を行う
		if(FB.IsInitialized == false)
		{
			FB.Init(Config.FacebookAPIId, true, true, true, false, true, null ,"en_US", null, InitCallback);
		}
		// 利用可能かどうか
		else
		{
			FB.ActivateApp();
		}
	}

	//
	// コールバック関数
	//
	static void InitCallback()
	{
		#if UNITY_EDITOR
		Debug.Log("Facebook init");
		#endif

		// 初期化が完了しているか
		if(FB.IsInitialized)
		{
			FB.ActivateApp();
		}
		else
		{
			#if UNITY_EDITOR
			Debug.Log("Failed to Initialize the Facebook SDK");
			#endif
		}
	}

	#region シェアボタン
	public FacebookManager () {
	}

	private static int episodeID;
	private static string shareUrl;
	private static List<string> permission = new List<string >(){"public_profile", "email", "user_friends"};
	float navigationsEasingNum = 0.2f;

	public void PushShareButton(int _EpisodeID, string _ShareUrl)
	{
		episodeID = _EpisodeID;
		shareUrl = _ShareUrl;

		FB.Mobile.ShareDialogMode = ShareDialogMode.FEED;

		if ( FB.IsLoggedIn )
		{
			FacebookDelegate<IShareResult> callback = this.ShareCallback;

			FB.ShareLink(new System.Uri(shareUrl),
				"",
				"",
				null,
				callback);
		} else
		{
			FB.LogInWithReadPermissions (permission, AuthCallback);
		}
	}

	void AuthCallback( ILoginResult result ) {
		if (FB.IsLoggedIn ){

			FacebookDelegate<IShareResult> callback = this.ShareCallback;

			FB.ShareLink(new System.Uri(shareUrl),
				"",
				"",
				null,
				callback);
		} else {
		}
	}

	void ShareCallback(IShareResult result)
	{
		var resultJson = Utilities.ToJson(result.ResultDictionary);

		if(resultJson.Contains("error") && resultJson.Contains("facebookErrorCode")){
			foreach(string key in result.ResultDictionary.Keys){
				if(key == "error"){
					string dicValue = result.ResultDictionary[key].ToString();
					string[] dicValues = dicValue.Split(',');
					foreach( string msg in dicValues){
						if(msg.Contains("facebookErrorCode")){
							string errorCode = msg.Replace("facebookErrorCode: ", string.Empty);
							if(errorCode == " 190"){
								FB.LogOut();
								FB.LogInWithReadPermissions (permission, AuthCallback);
								break;
							}
						}
					}
					break;
				}
			}
		}else if(result.Cancelled || !String.IsNullOrEmpty(result.Error)){
		}else{
			GameObject ep = GameObject.Find("activity_viewer").gameObject;

			RectTransform privilegepoint = PrefabUtil.FindOrCreate<RectTransform>("prefab/view_privilegepoint", ep.GetComponent<Transform>(), false);
			privilegepoint.FindChild("Label").GetComponent<Text>().text = "投稿しました";
			privilegepoint.SetSiblingIndex(1);
			privilegepoint.gameObject.SetActive(true);

			privilegepoint.GetComponent<Image>().color = new Color(65f/255f, 105f/255f,225f/255f).Alpha(1f);

			if( !DOTween.IsTweening(transform)){
				privilegepoint.DOAnchorPosY(-270f,navigationsEasingNum,false).SetEase(Ease.InOutExpo).OnComplete(
					()=>{
						privilegepoint.DOAnchorPosY(0f,navigationsEasingNum,false).SetDelay(1f).SetEase(Ease.InOutExpo).OnComplete(
							()=>{
								ViewerLastPageAdapter viewerLastAdapter = new ViewerLastPageAdapter();
								StartCoroutine(viewerLastAdapter.SharePostApi(2));
								StartCoroutine(CheckAfterShareInfo(viewerLastAdapter,episodeID));

								GameObject.Destroy(privilegepoint.gameObject);
							});
					});
			}
		}
	}

	internal static IEnumerator CheckAfterShareInfo(ViewerLastPageAdapter _ViewerLastPageAdapter,int _EpisodeID)
	{
		using(var con = new ViewerFinishConnection(_EpisodeID)){
			yield return con;
			if (con.IsError()) {
				yield break;
			}	
			
			//シェア情報更新
			_ViewerLastPageAdapter.setIsShareInfo(con.res.Share);
			// シェアボタンタップ可能化
			var _ShareButtonGameObject = GameObject.Find ("view_share_button").gameObject;
			var _ShareButton = _ShareButtonGameObject.GetComponent<RectTransform> ();
			_ViewerLastPageAdapter.changeShareButton (_ShareButton);
		}
	}

	#endregion
}
