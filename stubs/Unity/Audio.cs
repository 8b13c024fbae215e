// Stand-in for the Unity engine's audio (AudioClip, AudioSource, Resources.Load): only what the scripts use.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; }
        internal AudioClip(string name, float length) { this.name = name; this.length = length; }
    }

    public static class Resources
    {
        public static T Load<T>(string path) where T : Object
        {
            // Only AudioClip can be loaded in this stub, read from a .wav file in a Resources
            // folder beside the program, and any other type gives null; Unity loads any asset type
            // from its Resources folders.
            if (!typeof(T).IsAssignableFrom(typeof(AudioClip))) return null;
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".wav");
            if (!File.Exists(file)) return null;
            return new AudioClip(Path.GetFileNameWithoutExtension(file), WavLength(file)) as T;
        }

        // Seconds of sound: data chunk size / byte rate of the fmt chunk.
        static float WavLength(string file)
        {
            using var r = new BinaryReader(File.OpenRead(file));
            if (Encoding.ASCII.GetString(r.ReadBytes(4)) != "RIFF") throw new InvalidDataException(file + " is not a RIFF file");
            r.ReadUInt32();
            r.ReadBytes(4); // "WAVE"
            long byteRate = 0, dataSize = -1;
            while (r.BaseStream.Length - r.BaseStream.Position >= 8)
            {
                string id = Encoding.ASCII.GetString(r.ReadBytes(4));
                long size = r.ReadUInt32(), next = r.BaseStream.Position + size + (size & 1);
                if (id == "fmt ") { r.ReadBytes(8); byteRate = r.ReadUInt32(); }
                else if (id == "data") dataSize = size;
                if (byteRate > 0 && dataSize >= 0) break;
                r.BaseStream.Position = next;
            }
            return byteRate > 0 && dataSize > 0 ? (float)dataSize / byteRate : 0;
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1;
        public bool loop;
        bool _playing, _paused;
        readonly List<(AudioClip clip, float remaining)> _oneShots = new List<(AudioClip, float)>();

        public bool isPlaying => _playing && !_paused;
        public float time { get; private set; }

        public void Play() { if (clip == null) return; _playing = true; _paused = false; time = 0; }
        public void Pause() => _paused = true;
        public void UnPause() => _paused = false;
        public void Stop() { _playing = _paused = false; time = 0; _oneShots.Clear(); }
        public void PlayOneShot(AudioClip clip) { if (clip != null) _oneShots.Add((clip, clip.length)); }

        internal IEnumerable<string> Playing()
        {
            if (isPlaying) yield return clip.name;
            foreach (var s in _oneShots) yield return s.clip.name;
        }

        void Update()
        {
            if (_paused) return;
            float dt = Time.deltaTime;
            for (int i = _oneShots.Count - 1; i >= 0; i--)
            {
                var s = _oneShots[i];
                if ((s.remaining -= dt) <= 0) _oneShots.RemoveAt(i); else _oneShots[i] = s;
            }
            if (!_playing) return;
            if (clip == null) { _playing = false; time = 0; return; }
            time += dt;
            if (time < clip.length) return;
            if (loop) time = clip.length > 0 ? time % clip.length : 0;
            else { _playing = false; time = 0; }
        }
    }
}
