// Stand-in for the Unity engine: assets (TextAsset, Texture2D, AudioClip), Resources, AudioSource and Animation (state only).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] _bytes;
        public TextAsset(string text) : this(Encoding.UTF8.GetBytes(text ?? "")) { }
        internal TextAsset(byte[] bytes) { _bytes = bytes; }
        public byte[] bytes { get { return _bytes; } }
        public string text { get { return Net.Text(_bytes); } }
        public override string ToString() { return text; }
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        // Reads the size from a PNG or JPEG header (an unknown format gives Unity's 8x8 "?" and false).
        public bool LoadImage(byte[] data)
        {
            int w = 0, h = 0;
            var d = data ?? new byte[0];
            if (d.Length >= 24 && d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G') { w = BE(d, 16, 4); h = BE(d, 20, 4); }
            else if (d.Length > 4 && d[0] == 0xFF && d[1] == 0xD8)
                for (int i = 2; i + 9 < d.Length && d[i] == 0xFF; i += 2 + BE(d, i + 2, 2))
                    if (d[i + 1] >= 0xC0 && d[i + 1] <= 0xCF && d[i + 1] != 0xC4 && d[i + 1] != 0xC8 && d[i + 1] != 0xCC) { h = BE(d, i + 5, 2); w = BE(d, i + 7, 2); break; }
            bool ok = w > 0 && h > 0;
            width = ok ? w : 8;
            height = ok ? h : 8;
            return ok;
        }
        static int BE(byte[] d, int at, int n) { int v = 0; for (int i = 0; i < n; i++) v = v << 8 | d[at + i]; return v; }
    }

    public class AudioClip : Object
    {
        public float length { get; set; } = 1;
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, length = (float)lengthSamples / frequency };
        }
        // Length from a WAV header; other formats keep the 1 s default.
        internal static AudioClip FromFile(string name, byte[] d)
        {
            var c = new AudioClip { name = name };
            if (d.Length < 12 || Encoding.ASCII.GetString(d, 0, 4) != "RIFF") return c;
            int rate = 0;
            for (int i = 12, n; i + 8 <= d.Length && (n = BitConverter.ToInt32(d, i + 4)) >= 0; i += 8 + n + (n & 1))
            {
                var id = Encoding.ASCII.GetString(d, i, 4);
                if (id == "fmt " && i + 20 <= d.Length) rate = BitConverter.ToInt32(d, i + 16);
                if (id == "data" && rate > 0) { c.length = (float)n / rate; break; }
            }
            return c;
        }
    }

    public static class Resources
    {
        static string _root;
        internal static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
        public static string Root
        {
            get { return _root ?? Application.Env("THB_RESOURCES") ?? Path.Combine(Directory.GetCurrentDirectory(), "resources"); }
            set { _root = value; }
        }
        static readonly string[] Exts = { ".txt", ".bytes", ".json", ".xml", ".png", ".jpg", ".jpeg", ".wav", ".ogg", ".mp3" };

        /// <summary>
        /// Unity loads assets built from Resources folders, but this stub reads a file under Root
        /// instead. It tries the extensions in Exts order, so the first file that exists wins, and
        /// it caches by full file path, so a second Load of the same file returns the same object
        /// even if the file has changed.
        /// </summary>
        public static Object Load(string path)
        {
            foreach (var ext in Exts)
            {
                var f = Path.Combine(Root, path + ext);
                if (!File.Exists(f)) continue;
                if (cache.TryGetValue(f, out var o)) return o;
                var data = File.ReadAllBytes(f);
                var name = Path.GetFileNameWithoutExtension(f);
                if (Array.IndexOf(Exts, ext) < 4) o = new TextAsset(data) { name = name };
                else if (ext[1] == 'p' || ext[1] == 'j') { var t = new Texture2D(0, 0) { name = name }; t.LoadImage(data); o = t; }
                else o = AudioClip.FromFile(name, data);
                return cache[f] = o;
            }
            return null;
        }
        public static T Load<T>(string path) where T : Object { return Load(path) as T; }
    }

    public static class AudioSettings
    {
        /// <summary>
        /// Returns the stub's simulated Time.now rather than a separate audio clock, so scheduled
        /// playback lines up exactly with game time.
        /// </summary>
        public static double dspTime { get { return Time.now; } }
    }

    // State only: playing runs on simulated time and ends after clip.length unless loop.
    public class AudioSource : Behaviour
    {
        [SerializeField] AudioClip _clip;
        public float volume = 1;
        public bool loop;
        double _start, _oneShotEnd;
        float _pausedAt;
        bool _playing;

        public AudioClip clip { get { return _clip; } set { _clip = value; } }
        float Length { get { return _clip == null ? 0 : _clip.length; } }
        public bool isPlaying
        {
            get
            {
                if (Time.now < _oneShotEnd) return true;
                if (!_playing || _clip == null) return false;
                return loop || Time.now < _start + Length;
            }
        }
        public float time
        {
            get
            {
                if (!_playing) return _pausedAt;
                var t = (float)Math.Max(0, Time.now - _start);
                return loop && Length > 0 ? t % Length : t < Length ? t : 0;
            }
            set { if (_playing) _start = Time.now - value; else _pausedAt = value; }
        }
        public void Play() { PlayAt(Time.now); }
        public void PlayDelayed(float delay) { PlayAt(Time.now + delay); }
        public void PlayScheduled(double time) { PlayAt(Math.Max(time, Time.now)); }
        void PlayAt(double start) { _start = start - _pausedAt; _pausedAt = 0; _playing = true; }
        public void Stop() { _playing = false; _pausedAt = 0; _oneShotEnd = 0; }
        public void PlayOneShot(AudioClip clip) { PlayOneShot(clip, 1); }
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip != null) _oneShotEnd = Math.Max(_oneShotEnd, Time.now + clip.length);
        }
    }

    // State only: records which animations were asked to play.
    public class Animation : Behaviour
    {
        readonly List<string> _playing = new List<string>();
        public bool isPlaying { get { return _playing.Count > 0; } }
        public bool IsPlaying(string name) { return _playing.Contains(name); }
        /// <summary>
        /// Always returns true and accepts any name, and the name stays listed until Stop. In
        /// Unity, Play returns false for an unknown clip, and a clip that does not loop stops
        /// playing when it ends.
        /// </summary>
        public bool Play(string animation) { _playing.Clear(); _playing.Add(animation); return true; }
        public void Blend(string animation, float targetWeight = 1, float fadeLength = 0.3f) { if (!IsPlaying(animation)) _playing.Add(animation); }
        public void PlayQueued(string animation) { if (!IsPlaying(animation)) _playing.Add(animation); }
        public void Stop() { _playing.Clear(); }
        public void Stop(string name) { _playing.Remove(name); }
    }
}
