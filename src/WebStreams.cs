using System.Collections.Generic;
using UnityEngine;

namespace WebSlinger;

/// <summary>
/// Skinned strands on their own paths: stream drops and caught projectiles.
/// They live as long as DanglingWebs' strands and stop simulating once settled.
/// </summary>
public static class WebStreams
{
	/// <summary>
	/// When full, the oldest stream is removed first, whether or not it has settled.
	/// </summary>
	public const int Max = 10;

	private sealed class Loose
	{
		public WebStreamView View;
		public float Age, Life, Still;
	}

	private static readonly List<Loose> _all = new();

	public static void Add(WebStreamView v)
	{
		if (v == null || !v.Alive) return;
		// With lifetime off, the view is destroyed at once and must not be used afterwards.
		if (DanglingWebs.Lifetime <= 0f) { v.Destroy(); return; }
		_all.Add(new Loose { View = v, Life = DanglingWebs.Lifetime });
		while (_all.Count > Max) Remove(0);
	}

	/// <summary>
	/// Hand a flying strand's particle state to a new view, which carries on
	/// simulating it from there.
	/// </summary>
	public static void AddPiece(WebStream piece, float width, int skin = -1)
	{
		var v = new WebStreamView(width, skin);
		v.S.P.AddRange(piece.P);
		v.S.V.AddRange(piece.V);
		v.S.Stuck.AddRange(piece.Stuck);
		v.S.Rest.AddRange(piece.Rest);
		v.S.Age = piece.Age;
		Add(v);
	}

	public static void Update(float dt)
	{
		var g = Physics.gravity;
		// Capped at 1/30 s per frame. Age uses the capped value too, so long frames stretch the
		// lifetime.
		dt = Mathf.Min(dt, 1f / 30f);
		for (int i = _all.Count - 1; i >= 0; i--)
		{
			var l = _all[i];
			l.Age += dt;
			if (l.Age >= l.Life || !l.View.Alive) { Remove(i); continue; }
			// After 0.5 s of reporting settled, simulation stops for good, because Still is no
			// longer updated.
			if (l.Still < 0.5f)
			{
				l.View.S.Step(dt, g);
				l.Still = l.View.S.Settled ? l.Still + dt : 0f;
			}
			l.View.Fade = Mathf.Clamp01((l.Life - l.Age) / 1.5f);
			if (l.Still < 0.5f) l.View.Draw(null);
			else if (l.Age > l.Life - 1.6f) l.View.SetWidths();
		}
	}

	private static void Remove(int i)
	{
		_all[i].View.Destroy();
		_all.RemoveAt(i);
	}

	public static void Clear()
	{
		for (int i = _all.Count - 1; i >= 0; i--) Remove(i);
	}
}
