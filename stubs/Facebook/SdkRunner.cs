// Stands in for the SDKs' native side that answers a call later: callbacks run on a following frame, web requests through WWW.
using System;
using System.Collections;
using UnityEngine;

internal class SdkRunner : MonoBehaviour
{
	static SdkRunner s_runner;

	static SdkRunner Runner
	{
		get
		{
			if (s_runner == null)
			{
				GameObject go = new GameObject("SdkRunner");
				DontDestroyOnLoad(go);
				s_runner = go.AddComponent<SdkRunner>();
			}
			return s_runner;
		}
	}

	// Runs the answer on the next frame, as the native SDKs answer after the call returns.
	public static void Later(Action answer)
	{
		Runner.StartCoroutine(CR_Later(answer));
	}

	// Requests the address (sent to the game server stand-in when BRIDAFEN_SERVER is set); answers (error, text).
	public static void Get(string url, Action<string, string> answer)
	{
		Runner.StartCoroutine(CR_Get(url, answer));
	}

	static IEnumerator CR_Later(Action answer)
	{
		yield return null;
		answer();
	}

	static IEnumerator CR_Get(string url, Action<string, string> answer)
	{
		WWW www = new WWW(url);
		yield return www;
		answer(string.IsNullOrEmpty(www.error) ? null : www.error, www.text);
	}
}
