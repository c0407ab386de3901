using UnityEngine;
namespace WebSlinger;

// A segment cast against the level: true with the hit point and surface normal.
public delegate bool LineCast(Vector3 a, Vector3 b, out Vector3 point, out Vector3 normal);
