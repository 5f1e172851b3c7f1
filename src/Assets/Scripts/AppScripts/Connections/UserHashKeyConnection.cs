/*
 * Posts the UUID held by UserManager to "user/hash_key" and, on the first read of res, returns the
 * server's "hash_key" string, or null if reading it throws.
 */
using System;
using System.Collections.Generic;

public class UserHashKeyConnection : ApiConnectionBase {
	private Response mRes;
	
	public UserHashKeyConnection () {
		Dictionary<string, string> propertyPairs = new Dictionary<string, string> ();
		propertyPairs.Add("uuid", UserManager.getUUID());
		ApiRequest ("user/hash_key", "POST", propertyPairs, "UserHashKeyConnection", ApiConnection.RETRY_MODE.NO_RETRY_AND_SHOW_DIALOG, false);
	}
	
	private void Convert(){
		try{
			var jsonData = GetJsonData();
			mRes = new Response();
			
			// On failure mRes is nulled and cache is still set, so later reads of res keep
			// returning null.
			mRes.hashKey = jsonData.GetString("hash_key");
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
		public string hashKey;
	};
}
