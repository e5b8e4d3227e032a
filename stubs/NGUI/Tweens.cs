// Stands in for NGUI's tweens: UITweener and TweenPosition, TweenScale, TweenAlpha, TweenRotation, TweenColor, TweenWidth, TweenHeight.
using System.Collections.Generic;
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
	public enum Method { Linear, EaseIn, EaseOut, EaseInOut, BounceIn, BounceOut }
	public enum Style { Once, Loop, PingPong }

	public static UITweener current;

	public Method method = Method.Linear;
	public Style style = Style.Once;
	public float delay;
	public float duration = 1f;
	public List<EventDelegate> onFinished = new List<EventDelegate>();
	public GameObject eventReceiver;
	public string callWhenFinished;

	bool mStarted;
	float mStartTime;
	float mFactor;
	float mDirection = 1f;

	public float tweenFactor { get { return mFactor; } set { mFactor = Mathf.Clamp01(value); } }
	float amountPerDelta { get { return duration > 0f ? mDirection / duration : 1000f * mDirection; } }

	protected virtual void Update()
	{
		// Uses scaled game time, so a paused or slowed time scale stalls these tweens, unlike
		// NGUI's tweens, which by default ignore the time scale and run on real time.
		float delta = Time.deltaTime;
		float now = Time.time;
		if (!mStarted)
		{
			mStarted = true;
			mStartTime = now + delay;
		}
		if (now < mStartTime) return;

		mFactor += amountPerDelta * delta;
		if (style == Style.Loop)
		{
			if (mFactor > 1f) mFactor -= Mathf.Floor(mFactor);
		}
		else if (style == Style.PingPong)
		{
			if (mFactor > 1f) { mFactor = 1f - (mFactor - Mathf.Floor(mFactor)); mDirection = -mDirection; }
			else if (mFactor < 0f) { mFactor = -mFactor; mFactor -= Mathf.Floor(mFactor); mDirection = -mDirection; }
		}

		if (style == Style.Once && (duration == 0f || mFactor > 1f || mFactor < 0f))
		{
			mFactor = Mathf.Clamp01(mFactor);
			Sample(mFactor, true);
			enabled = false;
			Finish();
		}
		else Sample(mFactor, false);
	}

	// Tells whoever waits on it that the tween is done.
	void Finish()
	{
		UITweener prev = current;
		current = this;
		EventDelegate.Execute(onFinished);
		if (eventReceiver != null && !string.IsNullOrEmpty(callWhenFinished))
			eventReceiver.SendMessage(callWhenFinished, this, SendMessageOptions.DontRequireReceiver);
		current = prev;
	}

	// Applies the tween at factor, shaped by the method's curve.
	public void Sample(float factor, bool isFinished)
	{
		float val = Mathf.Clamp01(factor);
		switch (method)
		{
			case Method.EaseIn: val = 1f - Mathf.Sin(0.5f * Mathf.PI * (1f - val)); break;
			case Method.EaseOut: val = Mathf.Sin(0.5f * Mathf.PI * val); break;
			case Method.EaseInOut: val = 0.5f - 0.5f * Mathf.Cos(Mathf.PI * val); break;
			case Method.BounceIn: val = 1f - Bounce(1f - val); break;
			case Method.BounceOut: val = Bounce(val); break;
		}
		// NGUI's tweener also passes the eased value through its animationCurve before OnUpdate;
		// this stub has no curve, so the method's shape is all that applies.
		OnUpdate(val, isFinished);
	}

	static float Bounce(float x)
	{
		if (x < 1f / 2.75f) return 7.5625f * x * x;
		if (x < 2f / 2.75f) { x -= 1.5f / 2.75f; return 7.5625f * x * x + 0.75f; }
		if (x < 2.5f / 2.75f) { x -= 2.25f / 2.75f; return 7.5625f * x * x + 0.9375f; }
		x -= 2.625f / 2.75f;
		return 7.5625f * x * x + 0.984375f;
	}

	public void Play() { Play(true); }
	public void PlayReverse() { Play(false); }

	public void Play(bool forward)
	{
		SetDirection(forward);
		enabled = true;
		Update();
	}

	public void SetDirection(bool forward)
	{
		mDirection = forward ? 1f : -1f;
	}

	public void ResetToBeginning()
	{
		mStarted = false;
		mFactor = mDirection < 0f ? 1f : 0f;
		Sample(mFactor, false);
	}

	protected abstract void OnUpdate(float factor, bool isFinished);

	// Starts a tween of type T on go, over duration seconds, from where it is now.
	public static T Begin<T>(GameObject go, float duration) where T : UITweener
	{
		T comp = go.GetComponent<T>();
		if (comp == null) comp = go.AddComponent<T>();
		comp.mStarted = false;
		comp.duration = duration;
		comp.mFactor = 0f;
		comp.mDirection = 1f;
		comp.style = Style.Once;
		comp.method = Method.Linear;
		comp.delay = 0f;
		comp.eventReceiver = null;
		comp.callWhenFinished = null;
		comp.enabled = true;
		if (duration <= 0f)
		{
			comp.Sample(1f, true);
			comp.enabled = false;
		}
		return comp;
	}
}

public class TweenPosition : UITweener
{
	public Vector3 from;
	public Vector3 to;

	public Vector3 value { get { return transform.localPosition; } set { transform.localPosition = value; } }

	protected override void OnUpdate(float factor, bool isFinished) { value = from * (1f - factor) + to * factor; }

	public static TweenPosition Begin(GameObject go, float duration, Vector3 pos)
	{
		TweenPosition comp = Begin<TweenPosition>(go, duration);
		comp.from = comp.value;
		comp.to = pos;
		if (duration <= 0f) comp.value = pos;
		return comp;
	}
}

public class TweenScale : UITweener
{
	public Vector3 from = Vector3.one;
	public Vector3 to = Vector3.one;

	public Vector3 value { get { return transform.localScale; } set { transform.localScale = value; } }

	protected override void OnUpdate(float factor, bool isFinished) { value = from * (1f - factor) + to * factor; }

	public static TweenScale Begin(GameObject go, float duration, Vector3 scale)
	{
		TweenScale comp = Begin<TweenScale>(go, duration);
		comp.from = comp.value;
		comp.to = scale;
		if (duration <= 0f) comp.value = scale;
		return comp;
	}
}

public class TweenRotation : UITweener
{
	public Vector3 from;
	public Vector3 to;

	public Quaternion value { get { return transform.localRotation; } set { transform.localRotation = value; } }

	protected override void OnUpdate(float factor, bool isFinished)
	{
		value = Quaternion.Euler(new Vector3(
			Mathf.Lerp(from.x, to.x, factor), Mathf.Lerp(from.y, to.y, factor), Mathf.Lerp(from.z, to.z, factor)));
	}

	public static TweenRotation Begin(GameObject go, float duration, Quaternion rot)
	{
		TweenRotation comp = Begin<TweenRotation>(go, duration);
		comp.from = comp.value.eulerAngles;
		comp.to = rot.eulerAngles;
		if (duration <= 0f) comp.value = rot;
		return comp;
	}
}

public class TweenAlpha : UITweener
{
	public float from = 1f;
	public float to = 1f;

	public UIRect cachedRect { get { return GetComponent<UIRect>(); } }

	public float value
	{
		get { UIRect r = cachedRect; return r != null ? r.alpha : 1f; }
		set { UIRect r = cachedRect; if (r != null) r.alpha = value; }
	}

	protected override void OnUpdate(float factor, bool isFinished) { value = Mathf.Lerp(from, to, factor); }

	public static TweenAlpha Begin(GameObject go, float duration, float alpha)
	{
		TweenAlpha comp = Begin<TweenAlpha>(go, duration);
		comp.from = comp.value;
		comp.to = alpha;
		if (duration <= 0f) comp.value = alpha;
		return comp;
	}
}

public class TweenColor : UITweener
{
	public Color from = Color.white;
	public Color to = Color.white;

	public Color value
	{
		get { UIWidget w = GetComponent<UIWidget>(); return w != null ? w.color : Color.white; }
		set { UIWidget w = GetComponent<UIWidget>(); if (w != null) w.color = value; }
	}

	protected override void OnUpdate(float factor, bool isFinished) { value = Color.Lerp(from, to, factor); }

	public static TweenColor Begin(GameObject go, float duration, Color color)
	{
		TweenColor comp = Begin<TweenColor>(go, duration);
		comp.from = comp.value;
		comp.to = color;
		if (duration <= 0f) comp.value = color;
		return comp;
	}
}

public class TweenWidth : UITweener
{
	public int from = 100;
	public int to = 100;

	public int value
	{
		get { UIWidget w = GetComponent<UIWidget>(); return w != null ? w.width : 0; }
		set { UIWidget w = GetComponent<UIWidget>(); if (w != null) w.width = value; }
	}

	protected override void OnUpdate(float factor, bool isFinished) { value = Mathf.RoundToInt(from * (1f - factor) + to * factor); }
}

public class TweenHeight : UITweener
{
	public int from = 100;
	public int to = 100;

	public int value
	{
		get { UIWidget w = GetComponent<UIWidget>(); return w != null ? w.height : 0; }
		set { UIWidget w = GetComponent<UIWidget>(); if (w != null) w.height = value; }
	}

	protected override void OnUpdate(float factor, bool isFinished) { value = Mathf.RoundToInt(from * (1f - factor) + to * factor); }
}
