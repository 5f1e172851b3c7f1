/*
 * Requests subscription products with a GET to "subscription", sending a fixed namespace
 * parameter, and on the first read of res maps each "subscription_assets" entry to an Asset with
 * its nested price tier. Any parse failure leaves res null for good, since cache is still set
 * after the catch.
 */
using System;
using LitJson;

public class SubscriptionConnection : ApiConnectionBase {
	private Response mRes;
	
	public SubscriptionConnection() {
		var propertyPairs = new System.Collections.Generic.Dictionary<string, string>();
		propertyPairs.Add ("namespace", "com.magazinepocket");
		ApiRequest ("subscription", "GET", propertyPairs, "subscription", ApiConnection.RETRY_MODE.NO_RETRY_AND_THRU, false);
	}
	
	private void Convert() {
		try {
			var jsonData = GetJsonData();
			mRes = new Response();
			var jsonDataAssets = jsonData["subscription_assets"];
			mRes.Assets = new System.Collections.Generic.List<Asset>();
			for(int i = 0; i < jsonDataAssets.Count; i++) {
				var asset = new Asset();
				var jsonDataAsset = jsonDataAssets[i];
				asset.Name = jsonDataAsset.GetString("name");
				asset.ProductId = jsonDataAsset.GetString("product_id");
				asset.Term = jsonDataAsset.GetInt("term");
				// tier is a nested object of which only the yen amount is read; a missing tier
				// throws and discards all assets.
				var jsonDataTier = jsonDataAsset["tier"];
				var tier = new Tier();
				tier.Jpy = jsonDataTier.GetInt("jpy");
				asset.Tier = tier;
				mRes.Assets.Add(asset);
			}
		} catch(Exception) {
			mRes = null;
		}
	}
	
	public Response res {
		get {
			if(cache == false) {
				Convert();
				cache = true;
			}
			return mRes;
		}
	}
	
	public override void Dispose(){
		base.Dispose();
		mRes = null;
	}
	
	// レスポンス
	public class Response {
		public System.Collections.Generic.List<Asset> Assets;
	}
	
	// アセット
	public class Asset {
		public string Name;
		public string ProductId;
		public int Term;
		public Tier Tier;
	}
	
	// ティア
	public class Tier {
		public int Jpy;
	}
}
