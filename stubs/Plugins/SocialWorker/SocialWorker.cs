// Stand-in for the SocialWorker sharing plugin (SWorker; Twitter/Facebook/LINE/mail sharing not available
// here): nothing is shared; each post is recorded in SocialWorker.Posts and answers NotAvailable.
// Stand-in only: SocialWorker.AllowNextPost(), a test's own call, makes the next post answer Success.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SWorker
{
	public enum SocialWorkerResult { Success, NotAvailable }

	public class SocialWorker : MonoBehaviour
	{
		public static readonly List<string> Posts = new List<string>();

		static bool allowNext;

		// Stand-in only (tests): the next post answers Success.
		public static void AllowNextPost() { allowNext = true; }

		static void NotShared(string post, Action<SocialWorkerResult> onResult)
		{
			Posts.Add(post);
			var result = allowNext ? SocialWorkerResult.Success : SocialWorkerResult.NotAvailable;
			allowNext = false;
			if (onResult != null) onResult(result);
		}

		public static void PostTwitter(string message, string url, string imagePath, Action<SocialWorkerResult> onResult)
		{
			NotShared("Twitter " + message + " " + url, onResult);
		}

		public static void PostFacebook(string message, string url, string imagePath, Action<SocialWorkerResult> onResult)
		{
			NotShared("Facebook " + message + " " + url, onResult);
		}

		public static void PostMail(string[] to, string[] cc, string[] bcc, string subject, string message, string imagePath, Action<SocialWorkerResult> onResult)
		{
			NotShared("Mail " + subject + " " + message, onResult);
		}

		public void PostLine(string message, string url, string imagePath, Action<SocialWorkerResult> onResult, int mode)
		{
			NotShared("Line " + message + " " + url, onResult);
		}

		public void PostMail(string message, string imagePath, Action<SocialWorkerResult> onResult)
		{
			NotShared("Mail " + message, onResult);
		}
	}
}
