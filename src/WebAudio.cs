using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
namespace WebSlinger;

// The mod's sounds: seven clips (the user's own, recorded or synthesized) played as 3D one-shots through
// a small pool of AudioSources, and one looping wind source at the head.
public static class WebAudio
{
    public static float Volume = 1f;

    private const int Rate = 22050;
    private static readonly string[] Names = { "thwip", "zip", "splat", "bridge", "snap", "swing", "wind" };
    private static Dictionary<string, AudioClip> _clips, _synth, _recorded;
    private static readonly AudioSource[] _pool = new AudioSource[8];
    private static int _next;
    private static AudioSource _wind;
    private static float _windLevel;
    private static bool _builtRecorded;   // the "Recorded sounds" value the clip set was built for

    public static void Thwip(Vector3 pos, float vol) => Play("thwip", pos, vol, 1f);
    public static void Splat(Vector3 pos, float vol) => Play("splat", pos, vol, 1f);
    public static void Snap(Vector3 pos) => Play("snap", pos, 0.7f, 1f);
    public static void Zip(Vector3 pos) => Play("zip", pos, 0.8f, 1f);
    public static void Bridge(Vector3 pos) => Play("bridge", pos, 0.9f, 1f);
    // Louder and higher the faster the swing: half volume at 10 m/s, full at 20.
    public static void Swing(Vector3 pos, float speed) =>
        Play("swing", pos, Mathf.Clamp01(speed / 20f), 0.8f + Mathf.Clamp01(speed / 40f) * 0.5f);
    // The band creak is the snap played low, rising with the tension t (0..1).
    public static void Creak(Vector3 pos, float t) => Play("snap", pos, 0.2f + 0.4f * t, 0.4f + 0.4f * t);
    public static void Sling(Vector3 pos) => Play("swing", pos, 1f, 1.4f);
    public static void Slam(Vector3 pos, float strength) => Play("splat", pos, strength, 0.5f);
    public static void WallRun(Vector3 pos) => Play("zip", pos, 0.6f, 0.75f);

    /// <summary>
    /// One looping wind at the head. Its level eases toward speed/40 (full at 40 m/s), so it fades in and
    /// out; at 0 or without a head it stops.
    /// </summary>
    public static void UpdateWind(Transform head, float speed, float dt)
    {
        _windLevel = Mathf.MoveTowards(_windLevel, Mathf.Clamp01(speed / 40f), dt * 1.5f);
        if (head == null || _windLevel <= 0f)
        {
            if (_wind != null && _wind.isPlaying) _wind.Stop();
            return;
        }
        if (_wind == null) _wind = NewSource("Web Wind");
        _wind.transform.position = head.position;
        _wind.volume = _windLevel * Volume;
        _wind.pitch = 0.7f + _windLevel * 0.8f;
        if (_wind.isPlaying) return;
        _wind.clip = Clip("wind");
        _wind.loop = true;
        _wind.Play();
    }

    /// <summary>
    /// Builds the clip set. A user's file in DataDir/Sounds replaces its clip when custom sounds are on; the
    /// rest are recorded or synthesized. A file that can't be read keeps the clip it had. The next sound after
    /// "Recorded sounds" changes builds it again.
    /// </summary>
    public static void Reload()
    {
        _synth ??= Synthesize();
        if (_recorded == null)
        {
            _recorded = new Dictionary<string, AudioClip>();
            var asm = typeof(WebAudio).Assembly;
            foreach (string n in Names)
            {
                var c = Read(n, n + ".wav (built in)", () => asm.GetManifestResourceStream("WebSlinger.Sounds." + n + ".wav"));
                if (c != null) _recorded[n] = c;
            }
        }
        var old = _clips;
        _clips = new Dictionary<string, AudioClip>();
        _builtRecorded = Prefs.RecordedSounds.Value;
        string dir = Path.Combine(Core.DataDir, "Sounds");
        foreach (string n in Names)
        {
            AudioClip c = Prefs.RecordedSounds.Value && _recorded.TryGetValue(n, out var r) ? r : _synth[n];
            string file = Path.Combine(dir, n + ".wav");
            if (Prefs.CustomSounds.Value && File.Exists(file))
                c = Read(n, file, () => File.OpenRead(file)) ?? old?.GetValueOrDefault(n) ?? c;
            _clips[n] = c;
        }
    }

    private static AudioClip Clip(string name)
    {
        if (_clips == null || _builtRecorded != Prefs.RecordedSounds.Value) Reload();
        return _clips.TryGetValue(name, out var c) ? c : null;
    }

    private static void Play(string name, Vector3 pos, float vol, float pitch)
    {
        AudioClip clip = Clip(name);
        if (clip == null) return;
        // Round robin over the pool; a source destroyed with its level is made again.
        _next = (_next + 1) % _pool.Length;
        AudioSource s = _pool[_next];
        if (s == null) _pool[_next] = s = NewSource("Web Sound");
        s.transform.position = pos;
        s.clip = clip;
        s.loop = false;
        s.volume = vol * Volume;
        s.pitch = pitch;
        s.Play();
    }

    private static AudioSource NewSource(string name)
    {
        var s = new GameObject(name).AddComponent<AudioSource>();
        s.spatialBlend = 1f;
        return s;
    }

    /// <summary>Reads a PCM WAV (8 or 16 bit, mono or stereo); anything else is skipped with a warning.</summary>
    private static AudioClip Read(string name, string from, Func<Stream> open)
    {
        try
        {
            using var r = new BinaryReader(open() ?? throw new FileNotFoundException("not found"));
            if (Tag(r) != "RIFF" || r.ReadInt32() < 0 || Tag(r) != "WAVE") throw new InvalidDataException("not a WAV file");
            int ch = 0, rate = 0, bits = 0;
            while (true)
            {
                string tag = Tag(r);
                int size = r.ReadInt32();
                if (tag == "fmt ")
                {
                    int fmt = r.ReadInt16();
                    ch = r.ReadInt16();
                    rate = r.ReadInt32();
                    r.ReadBytes(6);
                    bits = r.ReadInt16();
                    if (fmt != 1 || ch < 1 || ch > 2 || rate <= 0 || (bits != 8 && bits != 16) || size < 16)
                        throw new InvalidDataException("not 8/16-bit PCM, mono or stereo");
                    r.BaseStream.Seek(size - 16 + (size & 1), SeekOrigin.Current);
                }
                else if (tag == "data" && bits != 0)
                {
                    byte[] b = r.ReadBytes((int)Math.Min((uint)size, r.BaseStream.Length - r.BaseStream.Position));
                    int frames = b.Length / (bits / 8) / ch;
                    if (frames == 0) throw new InvalidDataException("no samples");
                    var data = new float[frames * ch];
                    for (int i = 0; i < data.Length; i++)
                        data[i] = bits == 8 ? (b[i] - 128) / 128f : BitConverter.ToInt16(b, i * 2) / 32768f;
                    var clip = AudioClip.Create(name, frames, ch, rate, false);
                    clip.SetData(data, 0);
                    return clip;
                }
                else r.BaseStream.Seek((uint)size + (size & 1), SeekOrigin.Current);
            }
        }
        catch (Exception e)
        {
            Core.Log.Warning($"Sound {from} skipped: {e.Message}");
            return null;
        }
    }

    private static string Tag(BinaryReader r) => System.Text.Encoding.ASCII.GetString(r.ReadBytes(4));

    private static float Sweep(float from, float to, float t, float len) =>
        Mathf.Sin(2f * Mathf.PI * (from * t + (to - from) * t * t / (2f * len)));
    private static float Tone(float hz, float t) => Sweep(hz, hz, t, 1f);

    // t = seconds, u = 0..1 through the clip, n = noise smoothed by `soft` (1 = white).
    private static Dictionary<string, AudioClip> Synthesize() => new()
    {
        ["thwip"] = Synth("thwip", 0.25f, 0.6f, (t, u, n) =>
            Sweep(2400f, 500f, t, 0.25f) * Mathf.Pow(1f - u, 2f) * 0.6f + n * Mathf.Pow(1f - u, 3f) * 0.4f),
        ["zip"] = Synth("zip", 0.4f, 0.4f, (t, u, n) =>
            (Sweep(300f, 1400f, t, 0.4f) * 0.5f + n * 0.3f) * Mathf.Sin(Mathf.PI * u)),
        ["splat"] = Synth("splat", 0.3f, 0.3f, (t, u, n) =>
            n * Mathf.Pow(1f - u, 4f) + Tone(90f, t) * Mathf.Pow(1f - u, 2f) * 0.4f),
        ["bridge"] = Synth("bridge", 0.6f, 1f, (t, u, n) =>
            (Tone(110f, t) + 0.5f * Tone(220f, t) + 0.25f * Tone(330f, t)) * Mathf.Exp(-5f * u) * 0.5f),
        ["snap"] = Synth("snap", 0.15f, 1f, (t, u, n) =>
            n * Mathf.Pow(1f - u, 6f) * 0.7f + Sweep(900f, 200f, t, 0.15f) * Mathf.Pow(1f - u, 3f) * 0.4f),
        ["swing"] = Synth("swing", 0.5f, 0.15f, (t, u, n) =>
            n * 2f * Mathf.Pow(Mathf.Sin(Mathf.PI * u), 2f)),
        ["wind"] = Synth("wind", 1f, 0.05f, (t, u, n) => n * 3f),
    };

    private static AudioClip Synth(string name, float len, float soft, Func<float, float, float, float> f)
    {
        var rnd = new System.Random(7);
        var data = new float[(int)(len * Rate)];
        float n = 0f;
        for (int i = 0; i < data.Length; i++)
        {
            n += ((float)rnd.NextDouble() * 2f - 1f - n) * soft;
            float t = (float)i / Rate;
            data[i] = Mathf.Clamp(f(t, t / len, n), -1f, 1f);
        }
        var clip = AudioClip.Create(name, data.Length, 1, Rate, false);
        clip.SetData(data, 0);
        return clip;
    }
}
