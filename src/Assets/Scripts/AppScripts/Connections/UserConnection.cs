/*
 * Fetches the current user's state with a GET to "user" and, on the first read of res, copies
 * login, email, subscriber flag, user type and gender into Response.
 */
using System;

public class UserConnection : ApiConnectionBase {
	private Response mRes;
	
	public UserConnection () {
		ApiRequest ("user", "GET", null, "UserConnection", ApiConnection.RETRY_MODE.NO_RETRY_AND_SHOW_DIALOG, false);
	}
	
	private void Convert(){
		try{
			var jsonData = GetJsonData();
			mRes = new Response();
			
			// Each read can throw; if any does, the catch nulls mRes and
			// UserManager.setIsSubscriber is skipped, so the stored flag is only updated by a
			// fully parsed reply.
			mRes.isLoggedIn = jsonData.GetBool("is_logged_in");
			mRes.email = jsonData.GetString("email");
			mRes.isSubscriber = jsonData.GetBool("is_subscriber");
			mRes.userType = jsonData.GetInt("user_type");
			mRes.gender = jsonData.GetInt("gender");
			
			// リクエストの度に作成・上書きされるので、
			UserManager.setIsSubscriber(mRes.isSubscriber);
		} catch (Exception) {
			mRes = null;
		}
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

	public class Response {
		public bool isLoggedIn;
		public string email;
		public bool isSubscriber;
		public int userType;
		public int gender;
	};
}
