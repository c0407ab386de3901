using System.Collections.Generic;
using UnityEngine;

namespace WebSlinger;

/// <summary>
/// Webs left behind after a release: they hang from their anchor, fly off in the
/// direction of the swing, or ride a hand until they fade out.
/// </summary>
public static class DanglingWebs
{
	/// <summary>
	/// Kept in order of addition. Trim drops from the front, so the oldest loose strand goes first.
	/// </summary>
	private static readonly List<Dangle> _all = new();

	/// <summary>Left-behind strands stay until this many seconds have passed, then fade away.</summary>
	public static float Lifetime = 10f;
	/// <summary>
	/// A soft cap: held strands are never trimmed, so the count can stay above this while hands
	/// hold them.
	/// </summary>
	public static int Max = 14;

	private const float FlyAwayTime = 0.7f;
	private class Dangle
	{
		public WebLineView View;
		public List<Vector3> Fixed;
		public Rigidbody Body;
		public Vector3 Local;
		public float Age, Life, Still;
		public GameObject Splat;
		public Vector3 SplatScale;
		public bool HadBody;
		// Held while either end is in a hand.
		public bool Held => StartHand >= 0 || EndHand >= 0;
		public int StartHand = -1;
		public int EndHand = -1;
		public bool OnWrist;
		public bool Flying;
		public Vector3 FlyVel;
	}

	public static void Add(WebLineView view, List<Vector3> fixedPts, Rigidbody body, Vector3 local, GameObject splat)
	{
		if (view == null || !view.Alive) return;
		// With lifetime off, the strand and its splat are destroyed at once instead of being kept.
		if (Lifetime <= 0f) { view.Destroy(); if (splat != null) Object.Destroy(splat); return; }
		view.Strand.Collide = Cast.Solid;
		view.Strand.PinEnd = false;
		view.Strand.PinStart = fixedPts != null && fixedPts.Count > 0;
		if (view.Strand.PinStart) view.Strand.StartPin = fixedPts[fixedPts.Count - 1];
		_all.Add(new Dangle
		{
			View = view,
			Fixed = fixedPts != null ? new List<Vector3>(fixedPts) : null,
			Body = body,
			HadBody = body != null,
			Local = local,
			Life = Lifetime,
			Splat = splat,
			SplatScale = splat != null ? splat.transform.localScale : Vector3.one
		});
		Trim();
	}

	/// <summary>
	/// A web hanging from the wrist: it rides this hand until it is dropped and
	/// lives at least five seconds.
	/// </summary>
	public static void AddOnWrist(WebLineView view, int handId)
	{
		if (view == null || !view.Alive) return;
		view.Strand.Collide = Cast.Solid;
		view.Strand.PinStart = false;
		_all.Add(new Dangle
		{
			View = view,
			Life = Mathf.Max(Lifetime, 5f),
			EndHand = handId,
			OnWrist = true,
			SplatScale = Vector3.one
		});
		Trim();
	}

	/// <summary>When you let go while still being pulled, the web keeps flying the way you were going and fades out as it goes.</summary>
	public static void FlyAway(WebLineView view, Vector3 vel)
	{
		if (view == null || !view.Alive) return;
		view.Strand.PinStart = false;
		view.Strand.PinEnd = false;
		_all.Add(new Dangle { View = view, Life = FlyAwayTime, Flying = true, FlyVel = vel, SplatScale = Vector3.one });
		Trim();
	}

	public static void DropFromWrist(int handId)
	{
		foreach (var d in _all)
			if (d.OnWrist && d.EndHand == handId)
			{
				d.EndHand = -1;
				d.OnWrist = false;
				d.View.Strand.PinEnd = false;
				// Reset so the strand starts simulating again once its end is let go.
				d.Still = 0f;
			}
	}

	private static void Trim()
	{
		// Prefer to drop loose strands over ones still being held.
		while (_all.Count > Max)
		{
			// FindIndex scans from the front, so this picks the oldest strand no hand holds. If
			// every strand is held, the loop stops and the list stays over Max.
			int loose = _all.FindIndex(d => !d.Held);
			if (loose < 0) break;
			Remove(loose);
		}
	}

	public static void Update(float dt)
	{
		Vector3 g = Physics.gravity;
		// Walks backwards so Remove(i) does not shift entries still to be visited.
		for (int i = _all.Count - 1; i >= 0; i--)
		{
			var d = _all[i];
			d.Age += dt;
			if (d.Age >= d.Life || !d.View.Alive) { Remove(i); continue; }
			if (d.Flying)
			{
				// The whole strand keeps drifting in the direction the swing ended. The
				// current and previous points move together so the strand keeps its motion.
				var s = d.View.Strand;
				Vector3 delta = d.FlyVel * dt;
				for (int k = 0; k < s.Count; k++) { s.P[k] += delta; s.Prev[k] += delta; }
				// Linear fade over FlyAwayTime: at 0.35 s of 0.7 s it is drawn at half strength.
				d.View.Fade = 1f - d.Age / d.Life;
				d.View.Draw(null);
				continue;
			}
			// A pinned end whose body has been despawned must drop: the anchor point is
			// in world space and becomes a ghost the moment the body is gone.
			if (d.HadBody && (d.Body == null || !d.Body.gameObject.activeInHierarchy))
			{
				// Clearing Fixed turns it into a loose strand. TakePinned now skips it and
				// HoldLoose can catch it.
				d.HadBody = false; d.Body = null; d.Fixed = null;
				d.View.Strand.PinStart = false;
				d.Still = 0f;
			}
			if (d.Body != null && d.Fixed != null && d.Fixed.Count > 0)
			{
				Vector3 anchor = d.Body.transform.TransformPoint(d.Local);
				d.Fixed[0] = anchor;
				// With more fixed points the start pin stays on the last one, and only Fixed[0]
				// follows the body.
				if (d.Fixed.Count == 1) d.View.Strand.StartPin = anchor;
			}
			if (d.Held)
			{
				// Follow the hand that holds an end and keep the dangle alive while it is held.
				if (d.StartHand >= 0) { d.View.Strand.PinStart = true; d.View.Strand.StartPin = HandOf(d.StartHand).HandPos; }
				if (d.EndHand >= 0) { var h = HandOf(d.EndHand); d.View.Strand.PinEnd = true; d.View.Strand.EndPin = d.OnWrist ? h.WristPos : h.HandPos; }
				// Leaves at least four seconds after release: with a 10 s life, the age is held at
				// 6 s or less while any hand holds an end.
				d.Age = Mathf.Min(d.Age, d.Life - 4f);
				d.Still = 0f;
			}
			// Fades over the last 1.5 s: with a 10 s life, age 9.25 gives 0.5.
			d.View.Fade = Mathf.Clamp01((d.Life - d.Age) / 1.5f);
			// Once the strand has come to rest it is no longer simulated and redrawn
			// every frame.
			if (d.Body != null || d.Still < 0.4f)
			{
				d.View.Strand.Step(dt, g, 1.2f, 6);
				d.Still = d.View.Strand.LastMaxMove < 0.0015f ? d.Still + dt : 0f;
				d.View.Draw(d.Fixed);
			}
			else if (d.Age > d.Life - 1.6f) d.View.SetWidths();
			if (d.Splat != null && d.Age > d.Life - 0.6f)
				d.Splat.transform.localScale = d.SplatScale * Mathf.Clamp01((d.Life - d.Age) / 0.6f);
		}
	}

	private static void Remove(int i)
	{
		var d = _all[i];
		d.View.Destroy();
		if (d.Splat != null) Object.Destroy(d.Splat);
		_all.RemoveAt(i);
	}

	/// <summary>Closest distance along the strand to a point.</summary>
	private static float Nearest(VerletStrand s, Vector3 p, out float along, out float t)
	{
		// Returns float.MaxValue for fewer than two points. t counts segments, not length: halfway
		// along the second of four segments gives 1.5 / 4 = 0.375.
		float best = float.MaxValue, walked = 0f; along = 0f; t = 0f;
		for (int i = 1; i < s.Count; i++)
		{
			Vector3 a = s.P[i - 1], d = s.P[i] - a;
			float len = d.magnitude;
			float u = len > 1e-5f ? Mathf.Clamp01(Vector3.Dot(p - a, d) / (len * len)) : 0f;
			float dist = Vector3.Distance(p, a + d * u);
			if (dist < best) { best = dist; along = walked + len * u; t = (i - 1 + u) / (s.Count - 1); }
			walked += len;
		}
		return best;
	}

	/// <summary>Removes a stuck dangle and hands over its line (and splat) so it can be grabbed again.</summary>
	public static bool TakePinned(Vector3 hand, float radius, out WebLineView view, out Vector3 pivot, out float along, out GameObject splat)
	{
		view = null; pivot = Vector3.zero; along = 0f; splat = null;
		for (int i = _all.Count - 1; i >= 0; i--)
		{
			var d = _all[i];
			if (d.Fixed == null || d.Fixed.Count == 0 || d.Body != null || d.Held) continue;
			// A dangle about to fade away is not something you can catch.
			if (!d.View.Alive || d.Life - d.Age < 0.8f) continue;
			if (Nearest(d.View.Strand, hand, out float a, out _) > radius) continue;
			view = d.View;
			pivot = d.Fixed[d.Fixed.Count - 1];
			along = a;
			splat = d.Splat;
			// Undo any shrinking from the last 0.6 s before handing it over.
			if (splat != null) splat.transform.localScale = d.SplatScale;
			// RemoveAt, not Remove: the view and splat now belong to the caller and must not be
			// destroyed.
			_all.RemoveAt(i);
			return true;
		}
		return false;
	}

	/// <summary>Takes back the pinned dangle whose pivot lies at this point, with its line and splat.</summary>
	public static bool TakePinnedAt(Vector3 pivot, float tolerance, out WebLineView view, out GameObject splat)
	{
		view = null; splat = null;
		for (int i = _all.Count - 1; i >= 0; i--)
		{
			var d = _all[i];
			if (d.Fixed == null || d.Fixed.Count == 0 || d.Body != null || d.Held) continue;
			if (!d.View.Alive) continue;
			if (Vector3.Distance(d.Fixed[d.Fixed.Count - 1], pivot) > tolerance) continue;
			view = d.View; splat = d.Splat;
			if (splat != null) splat.transform.localScale = d.SplatScale;
			// Back to full strength with both ends pinned.
			view.Fade = 1f;
			view.Strand.PinStart = true;
			view.Strand.PinEnd = true;
			_all.RemoveAt(i);
			return true;
		}
		return false;
	}

	/// <summary>Catch a dangling strand close to this hand and let the hand carry it around loosely.</summary>
	public static bool HoldLoose(Vector3 hand, float radius, int handId)
	{
		for (int i = _all.Count - 1; i >= 0; i--)
		{
			var d = _all[i];
			if ((d.Fixed != null && d.Fixed.Count > 0) || d.Flying) continue;
			if (!d.View.Alive) continue;
			if (d.Life - d.Age < 0.8f) continue;
			// One hand never holds both ends, and a strand with both ends already held is skipped.
			if (d.StartHand == handId || d.EndHand == handId) continue;
			if (d.StartHand >= 0 && d.EndHand >= 0) continue;
			if (Nearest(d.View.Strand, hand, out float along, out float t) > radius) continue;
			if (d.OnWrist)
			{
				// Catching the middle of a strand that hangs off the wrist: this hand holds the dropped part, the wrist keeps the rest.
				CutBefore(d, along);
				d.StartHand = handId;
			}
			else if (d.EndHand >= 0) d.StartHand = handId;
			else if (d.StartHand >= 0) d.EndHand = handId;
			// The hand takes whichever end is nearer.
			else if (t < 0.5f) d.StartHand = handId;
			else d.EndHand = handId;
			d.Still = 0f;
			return true;
		}
		return false;
	}

	/// <summary>Splits the strand at this point: the part from here on keeps this hand, the part before becomes its own loose web.</summary>
	private static void CutBefore(Dangle d, float along)
	{
		var strand = d.View.Strand;
		float total = 0f;
		for (int i = 1; i < strand.Count; i++) total += Vector3.Distance(strand.P[i - 1], strand.P[i]);
		// A cut-off part of 0.3 or less is dropped rather than kept as its own strand.
		if (along > 0.3f)
		{
			var piece = new WebLineView(Prefs.LineWidth, d.View.Skin);
			Resample(strand, 0f, along, piece.Strand);
			piece.Strand.Collide = Cast.Solid;
			piece.Strand.PinStart = false;
			piece.Strand.PinEnd = false;
			// The new piece gets a full lifetime, and the Trim below may remove it straight away.
			_all.Add(new Dangle { View = piece, Life = Lifetime, SplatScale = Vector3.one });
		}
		var rest = new VerletStrand(strand.Count);
		// Starting at least 0.05 before the end keeps the remaining part from collapsing to zero
		// length.
		Resample(strand, Mathf.Min(along, total - 0.05f), total, rest);
		// rest has the same point count, so the points copy over index for index.
		for (int i = 0; i < strand.Count; i++)
		{
			strand.P[i] = rest.P[i];
			strand.Prev[i] = rest.Prev[i];
		}
		strand.SegLen = rest.SegLen;
		Trim();
	}

	private static void Resample(VerletStrand src, float from, float to, VerletStrand dst)
	{
		dst.Init(PointAt(src, from), PointAt(src, to), Mathf.Max(to - from, 0.05f));
		for (int i = 0; i < dst.Count; i++)
		{
			// Points are spaced evenly by distance along the source; this needs at least two
			// points.
			Vector3 p = PointAt(src, Mathf.Lerp(from, to, i / (float)(dst.Count - 1)));
			dst.P[i] = p;
			dst.Prev[i] = p;
		}
	}

	private static Vector3 PointAt(VerletStrand s, float dist)
	{
		for (int i = 1; i < s.Count; i++)
		{
			float seg = Vector3.Distance(s.P[i - 1], s.P[i]);
			// A distance past the end returns the last point. A negative distance gives the first
			// point, because Lerp clamps its factor.
			if (dist <= seg) return Vector3.Lerp(s.P[i - 1], s.P[i], seg > 1e-5f ? dist / seg : 0f);
			dist -= seg;
		}
		return s.P[s.Count - 1];
	}

	public static void ReleaseHeld(int handId)
	{
		foreach (var d in _all)
		{
			if (d.StartHand == handId)
			{
				d.StartHand = -1;
				d.View.Strand.PinStart = false;
				d.Still = 0f;
			}
			// A wrist end is only let go by DropFromWrist.
			if (d.EndHand == handId && !d.OnWrist)
			{
				d.EndHand = -1;
				d.View.Strand.PinEnd = false;
				d.Still = 0f;
			}
		}
	}

	/// <summary>
	/// Any id other than 0 means the right hand.
	/// </summary>
	private static WebHand HandOf(int id) => id == 0 ? Core.Left : Core.Right;

	public static void Clear()
	{
		for (int i = _all.Count - 1; i >= 0; i--) Remove(i);
	}
}
