// Stand-in for Unity audio: AudioClip (keeps its samples) and AudioSource (no device; each Play is logged).
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
    public partial class AudioClip : Object
    {
        private float[] _data;
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length => frequency > 0 ? (float)samples / frequency : 0f;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            if (lengthSamples <= 0 || channels <= 0 || frequency <= 0)
                throw new System.ArgumentException($"AudioClip.Create: bad clip {name} ({lengthSamples}, {channels}, {frequency})");
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency,
                                   _data = new float[lengthSamples * channels] };
        }

        // Interleaved samples from offsetSamples on; whatever does not fit is dropped.
        public bool SetData(float[] data, int offsetSamples)
        {
            int start = offsetSamples * channels, n = System.Math.Min(data.Length, _data.Length - start);
            if (n <= 0) return false;
            System.Array.Copy(data, 0, _data, start, n);
            return true;
        }
    }

    public partial class AudioSource : Behaviour
    {
        /// <summary>One line per Play since host/'s last print (it prints and clears them).</summary>
        public static List<string> Played = new List<string>();

        private float _volume = 1f, _end;
        private bool _playing;
        public AudioClip clip { get; set; }
        public float volume { get => _volume; set => _volume = System.Math.Clamp(value, 0f, 1f); }
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public float spatialBlend { get; set; }
        public bool isPlaying => _playing && clip != null && (loop || Time.time < _end);

        public void Play()
        {
            if (clip == null) return;
            _playing = true;
            // No sound is produced in this stub. isPlaying turns false once Time.time passes this
            // estimated end, unlike Unity, where it follows the actual playback in the audio
            // engine.
            _end = Time.time + clip.length / System.Math.Max(System.Math.Abs(pitch), 0.01f);
            Played.Add(Line("sound"));
        }

        /// <summary>For host/'s print: the looping sounds playing now, as they sound now.</summary>
        public static IEnumerable<string> Loops()
        {
            foreach (var s in FindObjectsOfType<AudioSource>())
                if (s != null && s.loop && s.isPlaying) yield return s.Line("playing");
        }

        private string Line(string what)
        {
            Vector3 p = transform != null ? transform.position : default;
            return string.Format(CultureInfo.InvariantCulture,
                "{0} {1} at ({2:F1}, {3:F1}, {4:F1}) vol {5:F2} pitch {6:F2} len {7:F2}s loop {8}",
                what, clip.name, p.x, p.y, p.z, volume, pitch, clip.length, loop);
        }

        public void Stop() => _playing = false;
    }
}
