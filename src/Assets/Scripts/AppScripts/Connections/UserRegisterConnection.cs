/*
 * Registers this device with a POST to "user/register", sending a newly generated UUID and device
 * details, then on the first read of res returns the hash key and user id from the reply.
 */
using System;
using System.Collections.Generic;

public class UserRegisterConnection : ApiConnectionBase {
	private Response mRes;
	
	public UserRegisterConnection () {
		// ユーザ登録前にUUID生成
		UserManager.generateUUID();
		
		Dictionary<string, string> propertyPairs = new Dictionary<string, string> ();
		propertyPairs.Add("uuid", UserManager.getUUID());
		propertyPairs.Add("device", Util.getDeviceName());
		propertyPairs.Add("locale", Util.getLocale());// 言語圏
		propertyPairs.Add("os_version", Util.getOSVersion());// OS
		propertyPairs.Add("timezone", Util.getTimezone());// タイムゾーン
		// Tablet status goes out as the string "1" or "0", not a boolean.
		propertyPairs.Add("tablet", Util.isTablet() ? "1" : "0");
		ApiRequest ("user/register", "POST", propertyPairs, "UserRegisterConnection", ApiConnection.RETRY_MODE.NO_RETRY_AND_SHOW_DIALOG, false);
	}
	
	private void Convert(){
		try{
			var jsonData = GetJsonData();
			mRes = new Response();
			
			// Both reads share one try, so a reply missing user_id loses the hash key too and res
			// is null.
			mRes.hashKey = jsonData.GetString("hash_key");
			mRes.userId = jsonData.GetInt("user_id");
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
		public int userId;
	};
}
