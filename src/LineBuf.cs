/*
 * Caches one il2cpp Vector3 array per point count and reuses it to feed LineRenderer.SetPositions.
 * Each Set overload copies n points into the shared array for that count, so two renderers with
 * the same count share one buffer, and each call overwrites the last.
 */
using System.Collections.Generic;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using UnityEngine;

namespace WebSlinger
{
    /// <summary>
    /// pooled managed-array buffers for the per-frame line renderers.
    /// one cached il2cpp array per point count, reused instead of allocating
    /// a fresh Il2CppStructArray<Vector3> every frame.
    /// </summary>
    public static class LineBuf
    {
        private static readonly Dictionary<int, Il2CppStructArray<Vector3>> _arrays = new Dictionary<int, Il2CppStructArray<Vector3>>();

        public static Il2CppStructArray<Vector3> Get(int n)
        {
            // a cached null entry is rebuilt, just like a missing one.
            if (!_arrays.TryGetValue(n, out var arr) || arr == null)
            {
                arr = new Il2CppStructArray<Vector3>(n);
                _arrays[n] = arr;
            }
            return arr;
        }

        public static void Set(LineRenderer lr, List<Vector3> pts) => Set(lr, pts, pts.Count);

        public static void Set(LineRenderer lr, List<Vector3> pts, int n)
        {
            if (lr == null) return;
            // positionCount is only written when it changes, and zero points clear the line
            // without touching any buffer.
            if (lr.positionCount != n) lr.positionCount = n;
            if (n == 0) return;
            var arr = Get(n);
            for (int i = 0; i < n; i++) arr[i] = pts[i];
            lr.SetPositions(arr);
        }

        public static void Set(LineRenderer lr, Vector3[] pts, int n)
        {
            if (lr == null) return;
            if (lr.positionCount != n) lr.positionCount = n;
            if (n == 0) return;
            var arr = Get(n);
            for (int i = 0; i < n; i++) arr[i] = pts[i];
            lr.SetPositions(arr);
        }

        public static void Clear() => _arrays.Clear();
    }
}
