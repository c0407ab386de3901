using Il2CppInterop.Runtime.InteropTypes.Arrays;
using Il2CppSLZ.Marrow;
using Il2CppSLZ.Marrow.Input;
using UnityEngine;
using UnityEngine.Rendering;

namespace WebSlinger
{
    /// <summary>
    /// Motion sickness helper: a comfort vignette, faded in only when the player is moving fast
    /// or tilting. Off when the setting is zero.
    /// </summary>
    public static class Comfort
    {
        // Vignette: a flat quad stuck to the eye a short way out. Fades with speed so slow
        // movement doesn't get a permanent tunnel.
        static GameObject _go;
        static Material _mat;
        static Mesh _mesh;
        static Transform _parent;
        static float _alpha;

        public static void LateUpdate(float dt)
        {
            float want = Mathf.Clamp01(Prefs.Vignette.Value);
            // Reset alpha so turning the setting back on fades in from clear.
            if (want <= 0.01f) { Hide(); return; }
            try
            {
                Camera cam = Camera.main;
                // Falls back to the BoneLib head when there is no main camera.
                Transform eye = cam != null ? cam.transform : BoneLib.Player.Head;
                if (eye == null) { Hide(); return; }
                float speed = PlayerBody.Velocity.magnitude;
                // Your own body tilting, scaled by how much the camera follows it.
                float tilt = Quaternion.Angle(Quaternion.identity, BodyTilt.LocalRotation) * Mathf.Clamp01(Prefs.CameraFollow.Value);
                // Speed ramps from 7 m/s to 25 m/s, so 16 m/s gives 0.5. Tilt reaches its 0.8 cap
                // at 50 degrees. The stronger of the two is scaled by the setting.
                float a = want * Mathf.Max(Mathf.Clamp01((speed - 7f) / 18f), Mathf.Clamp01(tilt / 50f) * 0.8f);
                // 1.8 per second, so a full fade takes about 0.56 s.
                _alpha = Mathf.MoveTowards(_alpha, a, dt * 1.8f);
                if (_alpha <= 0.005f) { if (_go != null) _go.SetActive(false); return; }
                // Rebuilt whenever the eye transform changes, for example when the camera is
                // replaced.
                if (_go == null || _parent != eye) Build(eye);
                if (_go == null) return;   // Build() failed and logged; don't NRE every frame from here.
                _go.SetActive(true);
                _mat.color = new Color(0f, 0f, 0f, _alpha);
            }
            catch (System.Exception e)
            {
                if (_errors++ == 0) Core.Log.Warning($"Comfort vignette: {e.Message}");
                Hide();
            }
        }

        // Logged once rather than every frame.
        static int _errors;

        static void Build(Transform eye)
        {
            if (_go != null) Object.Destroy(_go);
            _parent = eye;
            _go = new GameObject("Dynamic Spider-Man Comfort Vignette");
            _go.transform.SetParent(eye, false);   // parented: follows the head
            // 12 cm in front of the eye. The quad is 0.84 m square.
            _go.transform.localPosition = new Vector3(0f, 0f, 0.12f);
            _go.transform.localRotation = Quaternion.identity;

            // The last quad's mesh goes with it; destroying its object leaves the mesh behind.
            if (_mesh != null) Object.Destroy(_mesh);
            var mesh = _mesh = new Mesh();
            mesh.vertices = new Il2CppStructArray<Vector3>(new[] {
                new Vector3(-0.42f, -0.42f, 0f), new Vector3(0.42f, -0.42f, 0f),
                new Vector3(-0.42f, 0.42f, 0f), new Vector3(0.42f, 0.42f, 0f) });
            mesh.uv = new Il2CppStructArray<Vector2>(new[] {
                new Vector2(0f, 0f), new Vector2(1f, 0f), new Vector2(0f, 1f), new Vector2(1f, 1f) });
            // Wound clockwise as seen from the eye, which Unity renders as the front face.
            mesh.triangles = new Il2CppStructArray<int>(new[] { 0, 2, 1, 2, 3, 1 });
            mesh.bounds = new Bounds(Vector3.zero, Vector3.one * 2f);
            _go.AddComponent<MeshFilter>().sharedMesh = mesh;
            var r = _go.AddComponent<MeshRenderer>();
            if (_mat == null)
            {
                _mat = WebLook.MakeMaterial(Color.black, Ring());
                // Queue 4000 is the Overlay range, drawn after transparent geometry.
                if (_mat != null) _mat.renderQueue = 4000;
            }
            r.sharedMaterial = _mat;
            r.shadowCastingMode = ShadowCastingMode.Off;
            r.receiveShadows = false;
        }

        // Radial alpha ring: clear in the middle, opaque toward the edges, clamped.
        static Texture2D Ring()
        {
            var t = new Texture2D(128, 128, TextureFormat.RGBA32, false);
            var colors = new Color32[128 * 128];
            const float inner = 0.30f;   // fully transparent inside this
            for (int y = 0; y < 128; y++)
            {
                for (int x = 0; x < 128; x++)
                {
                    float u = (x + 0.5f) / 128f * 2f - 1f, v = (y + 0.5f) / 128f * 2f - 1f;
                    // Corners reach about 1.41. Alpha is full from 0.75 out, so the whole outer
                    // band is opaque.
                    float d = Mathf.Sqrt(u * u + v * v);      // 0 at the centre, 1 at the edge midpoints
                    // Clear inside `inner`, so the middle of the view always stays visible.
                    float a = Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(inner, 0.75f, d));
                    colors[y * 128 + x] = new Color32(255, 255, 255, (byte)(a * 255f));
                }
            }
            t.SetPixels32(colors);
            t.wrapMode = TextureWrapMode.Clamp;
            // Passing true frees the CPU copy, so this texture can't be written again.
            t.Apply(false, true);
            t.hideFlags = HideFlags.DontUnloadUnusedAsset;
            return t;
        }

        private static void Hide() { _alpha = 0f; if (_go != null) _go.SetActive(false); }

        /// <summary>
        /// The object is destroyed and state reset, so the next visible frame builds a fresh quad.
        /// </summary>
        public static void Clear()
        {
            if (_go != null) Object.Destroy(_go);
            _go = null; _parent = null; _alpha = 0f;
            // _mat is kept and reused by the next Build.
        }
    }

    /// <summary>
    /// Controller input helpers.
    /// </summary>
    public static class Controls
    {
        public static float Grip(BaseController c)
        {
            if (c == null) return 0f;
            float force = 0f;
            try { force = c.GetGripForce(); } catch { }
            try
            {
                // Finger curl catches a half-clenched grip that the grip force misses.
                float curl = (c.GetMiddleCurlAxis() + c.GetRingCurlAxis() + c.GetPinkyCurlAxis()) / 3f;
                if (curl > force) force = curl;
            }
            catch { }
            return Mathf.Clamp01(force);
        }

        // Thumbstick first; on touchpad controllers, the touchpad axis while it is touched.
        public static Vector2 Stick(BaseController c)
        {
            if (c == null) return Vector2.zero;
            Vector2 axis = Vector2.zero;
            try { axis = c.GetThumbStickAxis(); } catch { }
            // Anything past a 0.1 stick deflection wins over the touchpad.
            if (axis.sqrMagnitude > 0.01f) return axis;
            try
            {
                if (Touchpad(c) && c.GetTouchPadTouch()) return c.GetTouchPadAxis();
            }
            catch { }
            return axis;
        }

        // A button, or a touchpad press on the first touchpad controller type.
        public static bool Jump(BaseController c)
        {
            if (c == null) return false;
            try { if (c.GetAButton()) return true; } catch { }
            // Touchpad press counts as jump only on Quest, not Index.
            try { if (c.Type == XRControllerType.Quest && c.GetTouchPad()) return true; } catch { }
            return false;
        }

        private static bool Touchpad(BaseController c)
        {
            XRControllerType t = c.Type;
            return t == XRControllerType.Quest || t == XRControllerType.Index;
        }

        // Logs the controller types once per change.
        static string _logged = "";
        public static void LogTypes(BaseController l, BaseController r)
        {
            try
            {
                // Logs only when the left/right type pair differs from the last one logged.
                string s = (l != null ? l.Type.ToString() : "none") + " / " + (r != null ? r.Type.ToString() : "none");
                if (s == _logged) return;
                _logged = s;
                Core.Log.Msg($"Controllers: {s}");
            }
            catch { }
        }

    }
}
