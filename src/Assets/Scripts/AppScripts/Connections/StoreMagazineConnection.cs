/*
 * Requests the store's magazine list with a GET to "store/magazine" and no parameters, then on the
 * first read of res turns the "magazines" array into Magazine objects kept in mRes. The base
 * class's cache flag guards the conversion, so a successful parse happens once and later reads
 * return the same Response.
 */
using LitJson;
using System.Collections.Generic;

public class StoreMagazineConnection : ApiConnectionBase {
	private Response mRes;
	
	public StoreMagazineConnection () {
		Dictionary<string, string> propertyPairs = new Dictionary<string, string> ();
		ApiRequest ("store/magazine", "GET", propertyPairs, string.Empty, ApiConnection.RETRY_MODE.NO_RETRY_AND_SHOW_DIALOG, false);
	}
	
	/// <summary>
	/// There is no try/catch here: a missing "magazines" key or field throws out of the res getter
	/// before cache is set, so a later read parses again.
	/// </summary>
	private void Convert(){
		JsonData jsonData = GetJsonData();
		mRes = new Response();
		// magazines
		JsonData jsonDataMagazines = jsonData["magazines"];
		mRes.Magazines = new List<Magazine>();
		for (int i = 0; i < jsonDataMagazines.Count; i++) {
			Magazine magazine = new Magazine();
			JsonData jsonDataMagazine = jsonDataMagazines[i];
			magazine.Id = jsonDataMagazine.GetInt("id");
			magazine.Index = jsonDataMagazine.GetInt("index");
			magazine.Year = jsonDataMagazine.GetInt("year");
			magazine.Issue = jsonDataMagazine.GetString("issue");
			magazine.ImageUrl = jsonDataMagazine.GetString("image_url");
			magazine.Badge = jsonDataMagazine.GetInt("badge");
			magazine.PaymentPoint = jsonDataMagazine.GetInt("payment_point");
			magazine.Type = jsonDataMagazine.GetInt("type");
			mRes.Magazines.Add(magazine);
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
		public List<Magazine> Magazines;		
	};
	
	public class Magazine {
		public int Id;
		public int Index;
		public int Year;
		public string Issue;
		public string ImageUrl;
		public int Badge;
		public int PaymentPoint;
		public int Type;
	}
}
