/*
 * Fetches version info with a GET to "version" and, on the first read of res, exposes type,
 * version string and url; a failed read of any field makes res null.
 */
using System;

public class VersionConnection : ApiConnectionBase {
	private Response mRes;
	
	public VersionConnection () {
		ApiRequest ("version", "GET", null, "VersionConnection", ApiConnection.RETRY_MODE.NO_RETRY_AND_SHOW_DIALOG, false);
	}
	
	private void Convert(){
		try{
			var jsonData = GetJsonData();
			mRes = new Response();
			
			mRes.type = jsonData.GetInt("type");
			mRes.version = jsonData.GetString("version");
			mRes.url = jsonData.GetString("url");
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
		public int type;
		public string version;
		public string url;
	};
}
