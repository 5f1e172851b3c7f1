/*
 * Static helpers that log each in-app event and forward it to FoxPlugin: a purchase event priced
 * in JPY with a quantity of 1, and fixed-number events for tutorial completion, point purchase and
 * subscription purchase.
 */
using UnityEngine;

namespace CALLEVEL
{
	public class FoxManager {
		private const string TAG = "FoxMan";

		public static void sendPurchaseEvent(string sku, string productId, int price)
		{
			Debug.Log("FoxMan-purchaseEvent " + productId + ":" + sku + ":" + price);
			FoxPlugin.sendEventPurchase("purchase", null, null, null, sku, productId, (double)price, 1, "JPY");
		}
		// チュートリアル完了
		public static void finishTutorial() {
			int param = 5683;

			Debug.Log("FoxMan(" + param + ")finishTutorial");

			FoxPlugin.sendCallevel(param);			
		}
		
		// ポイント購入完了
		public static void purchasePoint(int price) {
			int param = 5684;

			Debug.Log("FoxMan(" + param + ")purchasePoint " + price);

			// Price and currency parameters are added before sendCallevel is called, and
			// purchaseSubscription keeps the same order.
			FoxPlugin.addParameter("_price", price.ToString());
			FoxPlugin.addParameter("_currency", "JPY");

			FoxPlugin.sendCallevel(param);			
		}
		
		// 購読購入完了
		public static void purchaseSubscription(int price) {
			int param = 5747;

			Debug.Log("FoxMan(" + param + ")purchaseSubscription " + price);

			FoxPlugin.addParameter("_price", price.ToString());
			FoxPlugin.addParameter("_currency", "JPY");

			FoxPlugin.sendCallevel(param);			
		}
	}
}
