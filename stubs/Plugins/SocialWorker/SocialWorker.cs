// Stand-in for the SocialWorker sharing plugin (SWorker; Twitter/Facebook/LINE/mail sharing not available
// here): nothing is shared; each post is recorded in SocialWorker.Posts and answers NotAvailable.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SWorker
{
	public enum SocialWorkerResult { Success, NotAvailable }

	public class SocialWorker : MonoBehaviour
	{
		public static readonly List<string> Posts = new List<string>();

		static void NotShared(string post, Action<SocialWorkerResult> onResult)
		{
			Posts.Add(post);
			if (onResult != null) onResult(SocialWorkerResult.NotAvailable);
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
