using System.Collections.Generic;
using MelonLoader;
using UnityEngine;
namespace WebSlinger;

// Multiplayer side of the web: strands, one-shot events, body ownership and
// player hits go out through the Fusion glue (FusionSync / FusionPvP) while a
// server is running. Everything here is a no-op without Fusion.
public static class Net
{
    /// <summary>
    /// Body pointer mapped to the last unscaled time ownership was requested.
    /// </summary>
    static readonly Dictionary<nint, float> _claimed = new();
    static ushort _nextKey = 1;
    static float _nextPrune;

    public const byte Protected = 255;
    // what PlayerAt returns: nobody (or yourself), and a protected player
    public const byte NoBody = 0, SelfBody = Protected;

    public static bool On
    {
        get
        {
            if (!Core.FusionLoaded) return false;
            // Any exception from Fusion reads as not in a server.
            try { return FInServer(); } catch { return false; }
        }
    }

    // Take Fusion ownership of a body we act on. Throttled per body: callers
    // may ask every frame, and taking ownership is not free.
    public static void Own(Rigidbody rb)
    {
        if (!Core.FusionLoaded || rb == null || rb.isKinematic) return;
        float now = Time.unscaledTime;
        var p = rb.Pointer;
        // Keyed by native pointer. Using unscaledTime keeps the 0.5 s throttle in real seconds
        // when the time scale changes.
        if (_claimed.TryGetValue(p, out float t) && now - t < 0.5f) return;
        _claimed[p] = now;
        // Every 10 s, drop entries older than 5 s. Anything past 0.5 s would be claimed again
        // anyway, so this only bounds the dictionary.
        if (now > _nextPrune) { _nextPrune = now + 10f; Prune(now); }
        try { FOwn(rb); }
        catch (System.Exception e) { Core.Log.Warning("Fusion ownership: " + e.Message); }
    }

    static void Prune(float now)
    {
        var dead = new List<nint>();
        foreach (var kv in _claimed) if (now - kv.Value > 5f) dead.Add(kv.Key);
        foreach (var p in dead) _claimed.Remove(p);
    }

    public static ushort NewKey()
    {
        ushort k = _nextKey++;
        // Wraps from 65535 to 1, skipping 0, so 0 never becomes a key. Event sends 0 for events
        // tied to no strand.
        if (_nextKey == 0) _nextKey = 1;
        return k;
    }

    // local = the anchor point in the body's own frame.
    public static void Strand(byte kind, ushort key, Rigidbody body, Vector3 local,
                              Vector3 wall, Vector3 normal, float life, bool strong)
    {
        // Until is set in game time (Time.time), the same clock Update compares against.
        if (!On || body == null) return;
        var p = new Pending { Kind = kind, Key = key, Body = body, Local = local,
                              Wall = wall, Normal = normal, Life = life, Strong = (byte)(strong ? 1 : 0),
                              Until = Time.time + 2f };
        // A body not yet synced is queued rather than dropped, and Update retries it.
        if (!TrySend(p, false)) _pending.Add(p);
    }

    // Resolve the body's sync id at send time. A body Fusion doesn't know yet
    // waits in _pending; once late it goes out as a world-space point with
    // ownerId 0 and the waited time taken off its life.
    static bool TrySend(Pending p, bool late)
    {
        if (p.Body == null) return true;   // it went while we waited: nothing to say
        ushort id = 0; byte idx = 0; bool known = false;
        // Any Fusion failure counts as an unknown body.
        try { known = FBodyRef(p.Body, out id, out idx); } catch { }
        if (!known && !late) return false;
        // When the body is known, the point stays in the body's frame for the receiver to resolve
        // by id. When late, it is fixed in world space now, since the receiver has no body to
        // attach it to.
        var a = known ? p.Local : p.Body.transform.TransformPoint(p.Local);
        // The 2 s taken off matches the wait set in Until, so a late strand runs out close to when
        // the local one does.
        try { FSendStrand(p.Kind, p.Key, known ? id : (ushort)0, idx, a, p.Wall, p.Normal,
                          p.Life - (late ? 2f : 0f), p.Strong); }
        catch { }
        return true;
    }

    // strands whose body was not yet known, retried on every Update
    static readonly List<Pending> _pending = new();
    sealed class Pending
    {
        public byte Kind;
        public ushort Key;
        public Rigidbody Body;
        public Vector3 Local, Wall, Normal;
        public float Life, Until;
        public byte Strong;
    }

    public static void StrandGone(ushort key)
    {
        if (!On) return;
        // a strand that is already gone must not be sent after
        _pending.RemoveAll(p => p.Key == key);
        // Dropping the queued copy first means a strand removed before its body was known is never
        // sent at all.
        try { FSendEvent(WebEventData.StrandGone, Vector3.zero, key); } catch { }
    }

    // One-shot events other clients mirror locally.
    public static void Event(byte kind, Vector3 a)
    {
        if (!On) return;
        try { FSendEvent(kind, a, 0); } catch { }
    }

    // Which player (0 = none) this body belongs to, with the bone and the
    // point in that bone's frame.
    public static byte PlayerAt(Rigidbody rb, Vector3 point, out byte bone, out Vector3 local)
    {
        bone = 0; local = Vector3.zero;
        if (rb == null || !On) return 0;
        try { return FPlayerAt(rb, point, out bone, out local); }
        catch { return 0; }
    }

    public static void HitPlayer(byte player, Vector3 dv, Vector3 at)
    {
        if (!On) return;
        try { FHitPlayer(player, dv, at); } catch { }
    }

    public static void TrapPlayer(byte player, byte bone, Vector3 local,
                                  Vector3 wall, Vector3 normal, float life, byte kind)
    {
        if (!On) return;
        try { FTrapPlayer(player, bone, local, wall, normal, life, kind); }
        catch (System.Exception e) { Core.Log.Warning("Web trap: " + e.Message); }
    }

    // rig transform -> its part Rigidbodies
    public static void PlayerTargets(List<KeyValuePair<Transform, List<Rigidbody>>> into)
    {
        if (!On) return;
        try { FPlayerTargets(into); } catch { }
    }

    // Retry pending strands; once past Until they are sent late.
    public static void Update()
    {
        for (int i = _pending.Count - 1; i >= 0; i--)
        {
            var p = _pending[i];
            // Iterates backwards so RemoveAt does not skip the next entry.
            if (TrySend(p, Time.time > p.Until)) _pending.RemoveAt(i);
        }
    }

    // -------------------------------------------------------- Fusion boundary

    // Each Fusion call sits in its own non-inlined method, so a missing Fusion
    // type or member only fails when that method runs, inside the caller's try.

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    static byte FPlayerAt(Rigidbody rb, Vector3 p, out byte bone, out Vector3 local)
    { return FusionPvP.PlayerAt(rb, p, out bone, out local); }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    static void FHitPlayer(byte player, Vector3 dv, Vector3 at)
    { FusionPvP.SendHit(player, dv, at); }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    static void FTrapPlayer(byte player, byte bone, Vector3 local,
                            Vector3 wall, Vector3 normal, float life, byte kind)
    { FusionPvP.Trap(player, bone, local, wall, normal, life, kind); }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    static void FPlayerTargets(List<KeyValuePair<Transform, List<Rigidbody>>> into)
    { FusionPvP.Targets(into); }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    static bool FInServer() => FusionSync.InServer();

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    static void FOwn(Rigidbody rb) => FusionSync.Own(rb);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    static bool FBodyRef(Rigidbody rb, out ushort id, out byte index)
    { return FusionSync.BodyRef(rb, out id, out index); }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    static void FSendStrand(byte kind, ushort key, ushort id, byte index, Vector3 a,
                            Vector3 wall, Vector3 normal, float life, byte strong)
    { FusionSync.SendStrand(kind, key, id, index, a, wall, normal, life, strong); }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    static void FSendEvent(byte kind, Vector3 a, ushort key) => FusionSync.SendEvent(kind, a, Vector3.zero, key, 0);

    // a new world wants nothing left over from the old one
    public static void Clear()
    {
        _pending.Clear();
        _claimed.Clear();
    }
}
