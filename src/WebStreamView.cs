using System.Collections.Generic;
using UnityEngine;

namespace WebSlinger;

/// <summary>
/// Renders one WebStream: the same skinned line as the hand strands, fed the
/// stream's particle path instead of pinned palm to tip.
/// </summary>
public sealed class WebStreamView
{
	private readonly LineRenderer _main;
	private readonly LineRenderer _fibre;
	private readonly float _width;
	/// <summary>-1 picks up the player's own skin.</summary>
	public readonly int Skin;
	private readonly WebSkinStyle _style;
	public readonly WebStream S = new();
	private readonly WebLit _lit = new();
	private readonly List<Vector3> _pts = new(256);
	public float Fade = 1f;

	public WebStreamView(float width, int skin = -1)
	{
		Skin = skin < 0 ? WebLook.LocalSkin : skin;
		_style = WebSkins.Get(Skin);
		// Draw and SetWidths overwrite the widths NewLine was given with this styled width. With
		// width 0.02 and a style width of 1.5, a full-strength line is 0.054 at the end and 0.0324
		// at the start.
		_width = width * _style.Width;
		_main = WebLook.NewLine("Web Stream", width, true, Skin);
		_fibre = WebLook.NewLine("Web Stream Fibre", width * 0.35f, true, Skin);
		S.Collide = Cast.Solid;
	}

	public bool Alive => _main != null;

	/// <summary>Feeds the stream's point path (plus the open hand end) to the skinned line.</summary>
	public void Draw(Vector3? hand)
	{
		if (_main == null) return;
		_pts.Clear();
		_pts.AddRange(S.P);
		// The hand point is only drawn and is never added to the stream.
		if (hand.HasValue) _pts.Add(hand.Value);
		// Fewer than two points cannot form a line, so both lines are emptied.
		if (_pts.Count < 2) { _main.positionCount = 0; if (_fibre != null) _fibre.positionCount = 0; return; }
		LineBuf.Set(_main, _pts);
		float w = _width * Mathf.Clamp01(Fade) * 1.8f;
		_main.startWidth = w * 0.6f;
		_main.endWidth = w;
		float brightness = 1f;
		// In performance mode the fibre is hidden and brightness stays 1.
		if (Prefs.PerfMode.Value) { if (_fibre != null) _fibre.positionCount = 0; }
		else brightness = WebLineView.Animate(_style, _main, _fibre, null, _pts, w, 0.5f);
		_lit.Apply(_main, _fibre, null, _pts, brightness, 0.04f + _style.Glow * 0.6f);
	}

	/// <summary>Re-apply widths without solving again (used as a strand fades out).</summary>
	public void SetWidths()
	{
		if (_main == null) return;
		float w = _width * Mathf.Clamp01(Fade) * 1.8f;
		_main.startWidth = w * 0.6f;
		_main.endWidth = w;
		if (_fibre != null) { _fibre.startWidth = w * 0.28f; _fibre.endWidth = w * 0.35f; }
	}

	public void Destroy()
	{
		if (_main != null) Object.Destroy(_main.gameObject);
		if (_fibre != null) Object.Destroy(_fibre.gameObject);
	}
}
