/*
 * Requests viewer data for one episode with a GET to "viewer/episode", passing its id, and on the
 * first read of res returns only the gain_point value.
 */
using System;
using System.Collections.Generic;

public class ViewerEpisodeConnection : ApiConnectionBase {
	private Response mRes;
	
	public ViewerEpisodeConnection (int episodeId) {
		Dictionary<string, string> propertyPairs = new Dictionary<string, string> ();
		propertyPairs.Add ("episode_id", episodeId.ToString());
		
		ApiRequest ("viewer/episode", "GET", propertyPairs, "", ApiConnection.RETRY_MODE.NO_RETRY_AND_GOTO_TOP, false);
	}
	
	private void Convert(){
		try{
			var jsonData = GetJsonData();

			mRes = new Response();
			// Unlike the other int reads, gain_point is read with two extra arguments; any
			// exception still nulls the whole Response.
			mRes.gainPoint = jsonData.GetInt("gain_point", 0, 0);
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
		public int gainPoint;
	};
}
