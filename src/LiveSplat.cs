using UnityEngine;
using UnityEngine.Rendering;

namespace WebSlinger
{
    // ---------------------------------------------------------------------------
    // LiveSplat — builds one splat's quad mesh from the SplatSim, using the
    // scene's light direction for shading.
    // ---------------------------------------------------------------------------
    public sealed class LiveSplat
    {
        private readonly GameObject _go;
        private readonly Transform _t;
        private readonly Mesh _mesh;
        private readonly SplatSim _sim;
        private Vector3 _light;   // web-local: points from splat toward the light
        private Vector3 _half;    // (light + view) normalised, for the spec term
        private Color _amb, _key;
        private float _floor;
        private readonly WebSplat3D _g = new WebSplat3D();

        private LiveSplat(GameObject go, SplatSim sim, Mesh mesh)
        {
            _go = go; _t = go.transform; _sim = sim; _mesh = mesh;
        }

        /// <summary>Spawn a splat at the given surface point and return its object.</summary>
        public static GameObject Place(Vector3 point, Vector3 normal, Transform parent,
            float radius, int skin, Material shadowMat, Material webMat,
            WebSkinStyle style)
        {
            var go = new GameObject("Web Splat");
            // The int overload excludes the upper bound, so seeds run 0..1048575.
            var seed = UnityEngine.Random.Range(0, 1 << 20);
            if (normal.sqrMagnitude < 0.0001f) normal = Vector3.up;
            // local frame, +z = into the surface; random roll around the normal
            var t = go.transform;
            // Lifted a millimetre off the surface so the splat does not depth-fight with it.
            t.position = point + normal * 0.001f;
            t.rotation = Quaternion.LookRotation(-normal)
                         * Quaternion.AngleAxis(UnityEngine.Random.Range(0f, 360f), Vector3.forward);

            // The cast works in the splat's local frame. The null check returns a miss once the
            // splat object has been destroyed.
            var cast = new LineCast((Vector3 a, Vector3 b, out Vector3 p, out Vector3 n) =>
            {
                p = n = Vector3.zero;
                if (t == null) return false;
                if (!WebSlinger.Cast.Solid(t.TransformPoint(a), t.TransformPoint(b), out var wp, out var wn)) return false;
                p = t.InverseTransformPoint(wp);
                n = t.InverseTransformDirection(wn).normalized;
                return true;
            });
            // Gravity is converted once, in the spawn orientation. Later rotation of the object
            // does not update it.
            var sim = new SplatSim(radius, seed, cast,
                t.InverseTransformDirection(Physics.gravity));

            var mesh = new Mesh();
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            var mr = go.AddComponent<MeshRenderer>();
            mr.sharedMaterials = new[] { shadowMat, webMat };   // submesh 0 shadow, 1 strands
            mr.shadowCastingMode = ShadowCastingMode.Off;
            mr.receiveShadows = false;

            var ls = new LiveSplat(go, sim, mesh);
            // Scene light direction (world), mapped into the splat's local frame.
            var ambCol = new Color(0.5f, 0.5f, 0.52f);
            var keyCol = new Color(0.6f, 0.6f, 0.58f);
            var worldLight = (Vector3.up * 0.8f + normal * 0.6f).normalized;
            try { if (WebLight.On) WebLight.Probe(point + normal * 0.1f, out ambCol, out worldLight, out keyCol); }
            catch { /* defaults above */ }
            ls._amb = ambCol; ls._key = keyCol;
            ls._light = t.InverseTransformDirection(worldLight).normalized;
            // The view is taken along local -z, straight out of the surface, so this is the Blinn
            // half vector for a head-on view.
            ls._half = (ls._light + new Vector3(0, 0, -1)).normalized;
            // visibility floor comes from the skin's glow
            ls._floor = 0.04f + style.Glow * 0.6f;
            ls.Rebuild();
            // Reparented last with world pose kept, so the mesh already built in local space still
            // lines up with the surface.
            if (parent != null) t.SetParent(parent, true);
            return go;
        }

        private void Rebuild()
        {
            _sim.Write(_g);
            int nStrand = _g.V.Count, nShadow = _g.SV.Count;
            var vs = new Vector3[nStrand + nShadow];
            var uv = new Vector2[nStrand + nShadow];
            var cs = new Color[nStrand + nShadow];
            for (int i = 0; i < nStrand; i++)
            {
                vs[i] = _g.V[i];
                uv[i] = new Vector2(_g.U[i], _g.W[i]);
                var n = _g.N[i];
                // wrapped lambert fill from two lights, an analytic occlusion mask, plus
                // a tight specular term for the glossy look.
                float wrap = Mathf.Clamp01((Vector3.Dot(n, _light) + 0.35f) / 1.35f);
                float spec = Mathf.Pow(Mathf.Max(0f, Vector3.Dot(n, _half)), 22f) * 0.55f;
                var occl = _g.Occlusion(_g.H[i]);
                var col = (_amb * 0.8f + _key * (0.25f + 0.85f * wrap)) * occl + _key * spec;
                // keep colour, just cap the brightest channel under LDR-ish range;
                // a fully dark scene bottoms out at the per-skin glow floor
                float m = Mathf.Max(col.r, Mathf.Max(col.g, col.b));
                // Scaling all channels by the same factor keeps the hue. Example: (1.32, 1.1,
                // 0.88) becomes (1.1, 0.917, 0.733).
                if (m > 1.1f) { col *= 1.1f / m; }
                col.r = Mathf.Max(col.r, _floor); col.g = Mathf.Max(col.g, _floor);
                col.b = Mathf.Max(col.b, _floor); col.a = 1f;
                cs[i] = col;
            }
            // shadow strips: dark, alpha from the sim
            for (int i = 0; i < nShadow; i++)
            {
                vs[nStrand + i] = _g.SV[i];
                uv[nStrand + i] = new Vector2(0.5f, 0.5f);
                cs[nStrand + i] = new Color(0f, 0f, 0f, _g.SA[i]);
            }
            var ti = new int[_g.ST.Count];
            // Shadow indices from the sim count from the first shadow vertex, and shadow vertices
            // sit after the strand vertices in the shared array, so each index is shifted by
            // nStrand.
            for (int i = 0; i < ti.Length; i++) ti[i] = _g.ST[i] + nStrand;
            // Clearing first keeps the old triangles from pointing past the end of a shorter
            // vertex array while the new one is assigned.
            _mesh.Clear();
            // Unity's default 16-bit index buffer can only address 65535 vertices, so the wider
            // format has to be set before the vertex arrays are assigned.
            if (nStrand + nShadow > 65000) _mesh.indexFormat = IndexFormat.UInt32;
            _mesh.vertices = vs; _mesh.uv = uv; _mesh.colors = cs;
            _mesh.subMeshCount = 2;
            _mesh.SetTriangles(ti, 0);
            _mesh.SetTriangles(_g.T.ToArray(), 1);
            _mesh.RecalculateBounds();
        }
    }
}
