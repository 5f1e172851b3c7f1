// Stand-in for the F.O.X ad-tracking plugin (FoxPlugin; tracking service not available here): nothing is sent,
// each call is recorded in FoxPlugin.Calls (parameters added with addParameter go with the next sendCallevel).
using System.Collections.Generic;

public static class FoxPlugin
{
	public static readonly List<string> Calls = new List<string>();
	static readonly List<string> parameters = new List<string>();

	public static void sendConversion(string url) { Calls.Add("sendConversion " + url); }
	public static void sendStartSession() { Calls.Add("sendStartSession"); }

	public static void sendEventPurchase(string eventName, string action, string label, string orderId,
		string sku, string itemName, double price, int quantity, string currency)
	{
		Calls.Add("sendEventPurchase " + eventName + " " + sku + " " + itemName + " " + price + " " + quantity + " " + currency);
	}

	public static void addParameter(string name, string value) { parameters.Add(name + "=" + value); }

	public static void sendCallevel(int id)
	{
		Calls.Add("sendCallevel " + id + (parameters.Count > 0 ? " " + string.Join("&", parameters) : ""));
		parameters.Clear();
	}
}
