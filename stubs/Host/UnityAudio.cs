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
            _end = Time.time + clip.length / System.Math.Max(System.Math.Abs(pitch), 0.01f);
            Vector3 p = transform != null ? transform.position : default;
            Played.Add(string.Format(CultureInfo.InvariantCulture,
                "sound {0} at ({1:F1}, {2:F1}, {3:F1}) vol {4:F2} pitch {5:F2} len {6:F2}s loop {7}",
                clip.name, p.x, p.y, p.z, volume, pitch, clip.length, loop));
        }

        public void Stop() => _playing = false;
    }
}
