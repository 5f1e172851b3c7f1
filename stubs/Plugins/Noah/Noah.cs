// Stand-in for the Noah ad/offer SDK (NoahUnity; ad service not available here): records every call in
// Noah.Calls and answers "not connected": no Noah id, no offers, no rewards, no banner shown, no callbacks.
// Test-only: AllowNextConnection(noahId, rewards) makes the next Connect succeed (Close ends it).
// NewJSON.JsonDecode is the SDK's JSON reader for its callback messages (Hashtable/ArrayList/values).
using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using UnityEngine;

namespace NoahUnity
{
	// Implemented by the project's NoahManager: the SDK's result messages (JSON text).
	public interface NoahHandlerInterface
	{
		void OnConnect(string arg);
		void OnCommit(string arg);
		void OnRewardView(string arg);
		void On15minutes();
		void OnDelete(string arg);
		void OnGetPoint(string arg);
		void OnGUID(string arg);
		void OnPurchased(string arg);
		void OnUsedPoint(string arg);
		void OnBannerView(string arg);
		void OnReview(string arg);
		void OnOffer(string arg);
		void OnBannerClickOfferUnity(string arg);
		void OnShop(string arg);
		void NoahBannerWallViewControllerDidFnish(string arg);
		void NoahOfferViewControllerDidDisappear(string arg);
	}

	public class Noah
	{
		public enum BannerSize { Size320x50, Size640x100 }
		public enum BannerEffect { EffectUp }
		public enum RewardEffect { EffectDown }
		public enum Orientation { Portrait }
		public enum ResultState { Success, Failure }

		public static readonly List<string> Calls = new List<string>();
		public static Noah Instance { get; } = new Noah();

		static void Record(string call) { Calls.Add(call); }

		string allowedId, noahId;
		int allowedRewards, rewards;

		public static void AllowNextConnection(string noahId, int rewards = 0) { Instance.allowedId = noahId; Instance.allowedRewards = rewards; }

		public static ResultState ConvertResultState(int code)
		{
			return code == (int)ResultState.Success ? ResultState.Success : ResultState.Failure;
		}

		public void SetDebugMode(bool debug) { Record("SetDebugMode " + debug); }
		public void SetSSLConnectFlag(bool ssl) { Record("SetSSLConnectFlag " + ssl); }
		public void Connect(string appId, string spotKey, string resultTag, object handler)
		{
			Record("Connect " + appId);
			noahId = allowedId; rewards = allowedRewards; allowedId = null;
		}
		public void Commit(string resultTag, object handler) { Record("Commit " + resultTag); }
		public bool IsConnecting() { return noahId != null; }
		public string GetNoahID() { return noahId ?? string.Empty; }
		public bool GetOfferFlag() { return false; }
		public int GetRewardNum() { return rewards; }
		public void SetGUID(string guid, object handler) { Record("SetGUID " + guid); }
		public void Suspend() { Record("Suspend"); }
		public void Resume() { Record("Resume"); }
		public void Close() { Record("Close"); noahId = null; rewards = 0; }
		public void SetBannerEffect(BannerEffect effect) { Record("SetBannerEffect " + effect); }
		public void SetRewardEffect(RewardEffect effect) { Record("SetRewardEffect " + effect); }
		public void ShowRewardView() { Record("ShowRewardView"); rewards = 0; }
		public void ShowBannerView(BannerSize size, float x, float y, object handler) { Record("ShowBannerView " + size); }
		public void CloseBanner() { Record("CloseBanner"); }
		public void Offer(string userId, Orientation orientation, object handler) { Record("Offer " + userId); }

		public Vector2 GetBannerSize(BannerSize size)
		{
			return size == BannerSize.Size640x100 ? new Vector2(640f, 100f) : new Vector2(320f, 50f);
		}
	}

	public static class NewJSON
	{
		// JSON text -> Hashtable (object), ArrayList (array), string, int/long/double, bool or null; null if unreadable.
		public static object JsonDecode(string json)
		{
			if (json == null) return null;
			try { return Convert(JsonMapper.ToObject(json)); }
			catch (FormatException) { return null; }
		}

		static object Convert(JsonData data)
		{
			if (data == null) return null;
			switch (data.GetJsonType())
			{
				case JsonType.Object:
					var hash = new Hashtable();
					foreach (string key in data.Keys) hash[key] = Convert(data[key]);
					return hash;
				case JsonType.Array:
					var list = new ArrayList();
					for (int i = 0; i < data.Count; i++) list.Add(Convert(data[i]));
					return list;
				default:
					return data.Value;
			}
		}
	}
}
