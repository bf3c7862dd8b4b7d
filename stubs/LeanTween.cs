// Stands in for the LeanTween plug-in (dentedpixel, 2.x): real tweens on the engine stand-in's clock, advanced by Host.Step.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum LeanTweenType { linear, easeInQuad, easeInOutSine, once, clamp, pingPong }

public class LTBezierPath
{
	public Vector3[] pts;
	float[] m_lengths;
	const int Samples = 30;

	public LTBezierPath(Vector3[] pts_) { setPoints(pts_); }

	// As LeanTween reads them: groups of 4 = start, end control, start control, end.
	public void setPoints(Vector3[] pts_)
	{
		pts = pts_;
		int n = pts.Length / 4;
		m_lengths = new float[n * Samples + 1];
		Vector3 prev = pts[0];
		for (int i = 1; i <= n * Samples; i++)
		{
			Vector3 p = Raw(i / (float)(n * Samples));
			m_lengths[i] = m_lengths[i - 1] + Vector3.Distance(prev, p);
			prev = p;
		}
	}

	Vector3 Raw(float u)
	{
		int n = pts.Length / 4;
		int k = Math.Min((int)(u * n), n - 1);
		float t = u * n - k;
		Vector3 a = pts[k * 4], c2 = pts[k * 4 + 1], c1 = pts[k * 4 + 2], b = pts[k * 4 + 3];
		float s = 1f - t;
		return a * (s * s * s) + c1 * (3f * s * s * t) + c2 * (3f * s * t * t) + b * (t * t * t);
	}

	// ratio 0..1 along the length of the whole path.
	public Vector3 point(float ratio)
	{
		float total = m_lengths[m_lengths.Length - 1];
		if (total <= 0f) return Raw(Mathf.Clamp01(ratio));
		float want = Mathf.Clamp01(ratio) * total;
		int i = 1;
		while (i < m_lengths.Length - 1 && m_lengths[i] < want) i++;
		float seg = m_lengths[i] - m_lengths[i - 1];
		float f = seg > 0f ? (want - m_lengths[i - 1]) / seg : 0f;
		return Raw((i - 1 + f) / (m_lengths.Length - 1));
	}
}

public class LTDescr
{
	internal enum Kind { Move, MovePath, Scale }
	internal Kind m_kind;
	internal GameObject m_go;
	internal bool m_started;
	internal Vector3 m_from, m_to;
	internal LTBezierPath m_path;
	internal float m_time, m_passed, m_direction = 1f;
	internal int m_loopCount;
	internal LeanTweenType m_ease = LeanTweenType.linear, m_loopType = LeanTweenType.once;
	internal bool m_orient2d;
	internal Action m_onComplete;
	internal Action<object> m_onCompleteObject;
	internal object m_onCompleteParam;

	public LTDescr setEase(LeanTweenType easeType) { m_ease = easeType; return this; }
	public LTDescr setOnComplete(Action onComplete) { m_onComplete = onComplete; return this; }
	public LTDescr setOnComplete(Action<object> onComplete) { m_onCompleteObject = onComplete; return this; }
	public LTDescr setOnCompleteParam(object onCompleteParam) { m_onCompleteParam = onCompleteParam; return this; }
	public LTDescr setOrientToPath2d(bool doesOrient2d) { m_orient2d = doesOrient2d; return this; }
	public LTDescr setRepeat(int repeat)
	{
		m_loopCount = repeat;
		if (repeat != 1 && repeat != 0 && m_loopType == LeanTweenType.once) m_loopType = LeanTweenType.clamp;
		return this;
	}
	public LTDescr setLoopPingPong() { m_loopType = LeanTweenType.pingPong; if (m_loopCount == 0) m_loopCount = -1; return this; }

	internal void Apply(float ratio)
	{
		Transform t = m_go.transform;
		float v = Ease(m_ease, ratio);
		switch (m_kind)
		{
			case Kind.Move: t.position = m_from + (m_to - m_from) * v; break;
			case Kind.Scale: t.localScale = m_from + (m_to - m_from) * v; break;
			case Kind.MovePath:
				t.position = m_path.point(v);
				if (m_orient2d)
				{
					Vector3 dir = m_path.point(Mathf.Min(1f, v + 0.01f)) - t.position;
					t.eulerAngles = new Vector3(0f, 0f, Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg);
				}
				break;
		}
	}

	static float Ease(LeanTweenType e, float t)
	{
		switch (e)
		{
			case LeanTweenType.easeInQuad: return t * t;
			case LeanTweenType.easeInOutSine: return -0.5f * (Mathf.Cos(Mathf.PI * t) - 1f);
			default: return t;
		}
	}
}

public class LeanTween : MonoBehaviour
{
	static List<LTDescr> s_tweens = new List<LTDescr>();

	/// <summary>
	/// This body is empty, so there is no cap on how many tweens run at once, unlike LeanTween,
	/// where init sets the size of the tween pool and tweens past it are refused.
	/// </summary>
	public static void init(int maxSimultaneousTweens) { }

	internal static void Clear() { s_tweens.Clear(); }

	static LTDescr Add(GameObject go, LTDescr.Kind kind, Vector3 to, float time)
	{
		LTDescr d = new LTDescr { m_go = go, m_kind = kind, m_to = to, m_time = time };
		s_tweens.Add(d);
		return d;
	}

	public static LTDescr move(GameObject gameObject, Vector3 to, float time) { return Add(gameObject, LTDescr.Kind.Move, to, time); }
	public static LTDescr move(GameObject gameObject, Vector2 to, float time) { return move(gameObject, new Vector3(to.x, to.y, gameObject.transform.position.z), time); }
	public static LTDescr move(GameObject gameObject, Vector3[] to, float time)
	{
		LTDescr d = Add(gameObject, LTDescr.Kind.MovePath, Vector3.zero, time);
		d.m_path = new LTBezierPath(to);
		return d;
	}
	public static LTDescr scale(GameObject gameObject, Vector3 to, float time) { return Add(gameObject, LTDescr.Kind.Scale, to, time); }

	// No object: whether any tween runs.
	public static bool isTweening(GameObject gameObject = null)
	{
		if ((object)gameObject == null) return s_tweens.Count > 0;
		foreach (LTDescr d in s_tweens) if (d.m_go == (object)gameObject) return true;
		return false;
	}

	// One frame of every tween; a tween whose object was destroyed is dropped without its callback.
	internal static void Advance(float dt)
	{
		foreach (LTDescr d in s_tweens.ToArray())
		{
			if (!s_tweens.Contains(d)) continue;
			if (d.m_go == null) { s_tweens.Remove(d); continue; }
			if (!d.m_started)
			{
				d.m_started = true;
				if (d.m_kind == LTDescr.Kind.Move) d.m_from = d.m_go.transform.position;
				else if (d.m_kind == LTDescr.Kind.Scale) d.m_from = d.m_go.transform.localScale;
			}
			d.m_passed += dt * d.m_direction;
			bool end = d.m_direction > 0f ? d.m_passed >= d.m_time - 1e-5f : d.m_passed <= 1e-5f;
			float ratio = d.m_time > 0f ? Mathf.Clamp01(d.m_passed / d.m_time) : 1f;
			if (end) ratio = d.m_direction > 0f ? 1f : 0f;
			d.Apply(ratio);
			if (!end) continue;
			if (d.m_loopType == LeanTweenType.once || d.m_loopCount == 1)
			{
				s_tweens.Remove(d);
				if (d.m_onComplete != null) d.m_onComplete();
				if (d.m_onCompleteObject != null) d.m_onCompleteObject(d.m_onCompleteParam);
				continue;
			}
			if (d.m_loopCount >= 1) d.m_loopCount--;
			if (d.m_loopType == LeanTweenType.pingPong) d.m_direction = -d.m_direction;
			else d.m_passed = 0f;
		}
	}
}
