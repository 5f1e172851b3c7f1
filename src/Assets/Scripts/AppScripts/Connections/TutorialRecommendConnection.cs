/*
 * Posts the user's birth year and sex to "tutorial/recommend" in RETRY mode; the reply body is
 * never read, so res only ever yields an empty Response.
 */
using System;
using System.Collections.Generic;

public class TutorialRecommendConnection : ApiConnectionBase {
	private Response mRes;
	
	public TutorialRecommendConnection(int birthyear, int sex){
		var propertyPairs = new System.Collections.Generic.Dictionary<string, string> ();
		propertyPairs.Add("birthyear", birthyear.ToString());
		propertyPairs.Add("sex", sex.ToString());

		ApiRequest ("tutorial/recommend", "POST", propertyPairs, "tutorial/recommend", ApiConnection.RETRY_MODE.RETRY, false);
	}
	
	/// <summary>
	/// No JSON is parsed; a Response is made whatever the server sent.
	/// </summary>
	private void Convert(){
		mRes = new Response();
	}
	
	public Response res {
		get {
			if(cache == false){
				Convert();
				cache = true;
			}
			return mRes;
		}
	}
	
	public override void Dispose() {
		base.Dispose();
		mRes = null;
	}
	
	// レスポンス
	public class Response {
	};
}
