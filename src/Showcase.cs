using System.Collections.Generic;
using Il2CppSLZ.Marrow;
using Il2CppSLZ.Marrow.SceneStreaming;
using Il2CppSLZ.Marrow.Warehouse;
using MelonLoader;
using UnityEngine;
using Object = UnityEngine.Object;

namespace WebSlinger;

// Sets up splats and lines in front of the nearest wall and renders them from several fixed
// viewpoints, writing numbered PNGs into <data>/Showcase. Only active while the showcase.txt flag exists.
public static class Showcase
{
    private sealed class Line
    {
        public WebLineView View;
        public Vector3 A, B;
        public bool Hang;
    }

    private static readonly List<Line> _lines = new();
    private static readonly List<GameObject> _objs = new();
    private static float _startAt = -1f, _shotAt = -1f;
    private static Vector3 _w, _n, _side;
    private static string Dir => System.IO.Path.Combine(Core.DataDir, "Showcase");
    private static string Flag => System.IO.Path.Combine(Core.DataDir, "showcase.txt");

    private const string MainMenu = "c2534c5a-80e1-4a29-93ca-f3254d656e75";
    private static readonly string[] Levels = { "fa534c5a83ee4ec6bd641fec424c4142.Level.LevelHalfwayPark", "c2534c5a-6b79-40ec-8e98-e58c5363656e" };
    private static int _levelIdx = -1;
    private static string _prefix = "";
    private static float _loadAt = -1f;
    private static int _stage;

    public static void OnLevel(string barcode, string title)
    {
        Clear();
        _startAt = -1f;
        _stage = 0;
        _loadAt = -1f;
        try
        {
            if (!System.IO.File.Exists(Flag)) return;
            int i = System.Array.IndexOf(Levels, barcode);
            if (i < 0)
            {
                _levelIdx = -1;
                // The current level is not in Levels, so after 4 s the first entry is loaded
                // (_levelIdx + 1 is 0).
                _loadAt = Time.realtimeSinceStartup + 4f;
                Core.Log.Msg("Showcase: loading a level to photograph");
                return;
            }
            _levelIdx = i;
            // Only letters and digits of the title are kept, e.g. index 0 and "Halfway Park" give
            // "0_HalfwayPark_"; a null title becomes "level".
            _prefix = $"{i}_" + new string(System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Where(title ?? "level", char.IsLetterOrDigit))) + "_";
            _startAt = Time.realtimeSinceStartup + 8f;
            Core.Log.Msg($"Showcase: will render web pictures in {title} in 8 s");
        }
        catch { }
    }

    private static void LoadLevel(string barcode)
    {
        SceneStreamer.Load(new Barcode(barcode), new Barcode("fa534c5a83ee4ec6bd641fec424c4142.Level.DefaultLoad"));
    }

    public static void Update(float dt)
    {
        // Checked before the _startAt early return so a pending level load still fires once the
        // showcase is idle.
        if (_loadAt > 0 && Time.realtimeSinceStartup >= _loadAt)
        {
            _loadAt = -1f;
            // _levelIdx + 1 stays in range: -1 loads Levels[0], and other loads are only scheduled
            // while a next entry exists.
            try { LoadLevel(Levels[_levelIdx + 1]); }
            catch (System.Exception e) { Core.Log.Warning("Showcase load: " + e.Message); }
        }

        if (_startAt < 0f) return;
        float now = Time.realtimeSinceStartup;
        // unscaled and clamped, so the simulation steps stay sane
        dt = Mathf.Clamp(Time.unscaledDeltaTime, 0.001f, 0.05f);
        if (!PlayerBody.Ready)
        {
            // Gives up only if the rig is still missing 20 s after the planned start and nothing
            // has been built yet.
            if (now > _startAt + 20f && _stage == 0)
            { Core.Log.Warning("Showcase: player rig not ready"); _startAt = -1f; }
            return;
        }

        try
        {
            if (_stage == 0 && now >= _startAt)
            {
                if (Build())
                { _stage = 1; _shotAt = now + 3f; }
                else
                {
                    _startAt = -1f;
                    // No wall means no pictures here; move on after 1 s, or stop if this was the
                    // last level.
                    if (_levelIdx + 1 < Levels.Length) _loadAt = now + 1f;
                }
            }
            // keep the set posed right up to the shot
            if (_stage >= 1) Animate(dt);
            if (_stage == 1 && now >= _shotAt)
            {
                Shoot();
                _stage = 2;
                // Clearing _startAt also ends Animate, so the set stays frozen as shot until the
                // next level clears it.
                _startAt = -1f;
                if (_levelIdx + 1 < Levels.Length) _loadAt = now + 2f;
            }
        }
        catch (System.Exception e) { Core.Log.Warning("Showcase: " + e); _startAt = -1f; }
    }

    // Picks the nearest vertical wall at least 3 m away around the player and lays out the set on it.
    private static bool Build()
    {
        var head = BoneLib.Player.Head;
        Vector3 eye = head != null ? head.position : PlayerBody.Chest;
        float best = 99f;
        bool have = false;
        // 16 horizontal rays, 22.5 degrees apart, each reaching 25 m; best starts at 99 so any
        // accepted hit wins.
        for (int i = 0; i < 16; i++)
        {
            float a = i / 16f * Mathf.PI * 2f;
            var d = new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a));
            if (!Cast.Ray(eye, d, 25f, out var h, true)) continue;
            if (h.distance < 3f) continue;
            if (Mathf.Abs(h.normal.y) > 0.3f) continue; // vertical face, not a floor or ceiling
            if (h.distance < best) { best = h.distance; _w = h.point; _n = h.normal; have = true; }
        }
        if (!have) { Core.Log.Warning("Showcase: no wall nearby"); return false; }
        // The normal is flattened so the set stays level; _side then runs horizontally along the
        // wall.
        _n = new Vector3(_n.x, 0f, _n.z).normalized;
        _side = Vector3.Cross(Vector3.up, _n).normalized;
        Core.Log.Msg($"Showcase: wall {best:F1} m away at {_w}");

        // 1. three splats on the wall, each with a line running away from it
        var anchors = new Vector3[]
        {
            _w + Vector3.up * 0.2f,
            _w + _side * 0.9f + Vector3.up * 0.55f,
            _w - _side * 1.0f - Vector3.up * 0.1f,
        };
        int[] skins = { 0, 0, 2 };
        // Each anchor is re-cast from 0.5 m in front of the wall so the splat sits on the real
        // surface; a miss skips that splat and its line.
        for (int i = 0; i < anchors.Length; i++)
            if (Cast.Ray(anchors[i] + _n * 0.5f, -_n, 1.5f, out var h, true))
            {
                anchors[i] = h.point;
                _objs.Add(WebLook.PlaceSplat(h.point, h.normal, null, 0.3f, skins[i]));
                // Far ends fan out: i = 0 is 5 m out and 2.2 m down, i = 2 is 8 m out and 3.0 m
                // down, with side offsets -2, 0 and +2 m.
                var far = h.point + _n * (5f + i * 1.5f) - Vector3.up * (2.2f + i * 0.4f) + _side * (i - 1) * 2f;
                AddLine(h.point, far, skins[i], false);
            }

        // 2. a strand pinned only at the wall, its lower end hanging free
        if (Cast.Ray(_w + Vector3.up * 3.2f + _side * 2.2f + _n * 0.5f, -_n, 1.5f, out var pin, true))
        {
            _objs.Add(WebLook.PlaceSplat(pin.point, pin.normal, null, 0.3f, 0));
            AddLine(pin.point, pin.point + _n * 0.4f - Vector3.up * 2.6f, 0, true);
        }

        // 3. hanging web — pinned at both ends, so it sags instead of stretching
        int[] hang = { 4, 3 };
        for (int i = 0; i < 2; i++)
            if (Cast.Ray(_w - _side * (2.6f + i * 1.2f) + Vector3.up * (1.2f + i * 0.6f) + _n * 0.5f, -_n, 1.5f, out var h, true))
            {
                _objs.Add(WebLook.PlaceSplat(h.point, h.normal, null, 0.3f, hang[i]));
                AddLine(h.point, h.point + _n * 6f - Vector3.up * 2.5f - _side * 1.5f, hang[i], false);
            }
        // Success depends only on finding the wall, even if every anchor cast missed.
        return true;
    }

    private static void AddLine(Vector3 a, Vector3 b, int skin, bool hang)
    {
        var l = new WebLineView(Prefs.LineWidth, skin);
        // Pinned strands get 1.5% slack so they sag a little, e.g. a 10 m span gets 10.15 m of
        // rest length; the free-hanging strand uses its exact span.
        l.Strand.Init(a, b, Vector3.Distance(a, b) * (hang ? 1f : 1.015f));
        l.Strand.Collide = Cast.Solid;
        _lines.Add(new Line { View = l, A = a, B = b, Hang = hang });
    }

    // Re-pins each line's ends, steps its simulation and redraws it.
    private static void Animate(float dt)
    {
        foreach (var ln in _lines)
        {
            var s = ln.View.Strand;
            // Pins are re-applied before every step, so the ends never drift from A and B.
            s.PinStart = true; s.StartPin = ln.A;
            s.PinEnd = !ln.Hang; s.EndPin = ln.B;
            s.Simulate(dt, Physics.gravity, 2f, 8);
            ln.View.Draw(null);
        }
    }

    private static void Shoot()
    {
        System.IO.Directory.CreateDirectory(Dir);

        // 1. wide shot — the whole set against the wall, 62 degree lens
        Render("1_overview", _w + _n * 6.5f + Vector3.up * 0.6f + _side * 2.5f,
            _w + _n * 1.5f - Vector3.up * 0.3f, 62f);
        // 2. splat close-up
        Render("2_splat_closeup", _w + _n * 0.95f + Vector3.up * 0.25f + _side * 0.2f,
            _w + Vector3.up * 0.25f, 55f);
        // 3. line close-up
        Render("3_line_closeup", _w + _n * 3.2f - Vector3.up * 0.9f + _side * 1.3f,
            _w + _n * 2.2f - Vector3.up * 1.2f, 50f);
        // 4. skins — the lines side by side
        Render("4_skins", _w + _n * 5f + Vector3.up * 0.8f - _side * 2.8f,
            _w + _n * 1f - _side * 2.2f + Vector3.up * 0.6f, 60f);
        // 5. hanging web on its own
        Render("5_hanging_web", _w + _n * 3.2f + Vector3.up * 2.0f + _side * 2.6f,
            _w + _n * 0.4f + Vector3.up * 1.8f + _side * 2.2f, 55f);

        // The headset view is a plain screenshot of the live frame, written alongside the rendered
        // pictures.
        try { ScreenCapture.CaptureScreenshot(System.IO.Path.Combine(Dir, _prefix + "0_headset_view.png")); } catch { }
        WebLight.EyeOverride = null; // release the override the renders above set
        Core.Log.Msg($"Showcase: pictures saved to {Dir}");
    }

    // A scratch camera cloned from the main camera, rendered into a texture and saved as a PNG.
    internal static void Render(string name, Vector3 pos, Vector3 look, float fov)
    {
        GameObject go = null; RenderTexture rt = null;
        try
        {
            go = new GameObject("Showcase Camera");
            go.transform.position = pos;
            go.transform.rotation = Quaternion.LookRotation(look - pos, Vector3.up);
            var c = go.AddComponent<Camera>();
            var head = Camera.main;
            if (head != null) c.CopyFrom(head);   // layers, culling, env — everything but the viewpoint
            // CopyFrom also copies the source camera's pose, so set it again
            go.transform.position = pos;
            go.transform.rotation = Quaternion.LookRotation(look - pos, Vector3.up);
            // Renders as a single mono camera instead of one headset eye.
            c.stereoTargetEye = StereoTargetEyeMask.None;
            c.fieldOfView = fov;
            c.nearClipPlane = 0.02f;
            c.enabled = false; // rendered by hand below, not by the pipeline
            rt = new RenderTexture(1600, 900, 24, RenderTextureFormat.ARGB32);
            rt.antiAliasing = 4;
            c.targetTexture = rt;
            WebLight.EyeOverride = pos; // light the set from where this render is looking
            Animate(0.0001f);           // redraw the lines with the override in place
            c.Render();

            // ReadPixels copies from the active render texture; the previous one is restored
            // afterwards.
            var prev = RenderTexture.active;
            RenderTexture.active = rt;
            var tex = new Texture2D(1600, 900, TextureFormat.RGB24, false);
            tex.ReadPixels(new Rect(0, 0, 1600, 900), 0, 0);
            tex.Apply();
            RenderTexture.active = prev;
            System.IO.File.WriteAllBytes(System.IO.Path.Combine(Dir, _prefix + name + ".png"), ImageConversion.EncodeToPNG(tex));
            Object.Destroy(tex);
            Core.Log.Msg($"Showcase: rendered {name}");
        }
        catch (System.Exception e) { Core.Log.Warning($"Showcase {name}: {e.Message}"); }
        finally
        {
            // Runs on failure too, so a failed render leaves no scratch camera behind.
            if (go != null)
            {
                var c = go.GetComponent<Camera>();
                if (c != null) c.targetTexture = null;   // detach before freeing the target
                Object.Destroy(go);
            }
            if (rt != null) { rt.Release(); Object.Destroy(rt); }
        }
    }

    public static void Clear()
    {
        foreach (var ln in _lines) ln.View.Destroy();
        _lines.Clear();
        // Splats may already have been destroyed, for example by a scene unload, so destroyed
        // entries are skipped.
        foreach (var o in _objs) if (o != null) Object.Destroy(o);
        _objs.Clear();
    }
}
