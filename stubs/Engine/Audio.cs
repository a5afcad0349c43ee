// Stand-in for the Unity engine (UnityEngine): AudioClip loaded from WAV files by Resources,
// AudioSource (no sound output: each clip started prints "sound <name>"), and PlayerPrefs kept
// in memory and, when PLAYERPREFS names a file, in that file.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; internal set; }
    }

    public static class Resources
    {
        /// <summary>Loads the .wav files under Resources/&lt;path&gt; beside the program: name = file name, length from the header.</summary>
        public static T[] LoadAll<T>(string path) where T : Object
        {
            var list = new List<T>();
            string dir = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            // Only AudioClip is loaded here, and only from .wav files; any other type, or a
            // missing folder, gives an empty array, unlike Unity, which loads every asset of the
            // type found under its Resources folders.
            if (typeof(T) == typeof(AudioClip) && Directory.Exists(dir))
            {
                var files = Directory.GetFiles(dir, "*.wav");
                Array.Sort(files, StringComparer.Ordinal);
                foreach (var file in files)
                {
                    list.Add((T)(Object)new AudioClip { name = Path.GetFileNameWithoutExtension(file), length = WavLength(File.ReadAllBytes(file)) });
                }
            }
            return list.ToArray();
        }

        static float WavLength(byte[] data)
        {
            int byteRate = 0;
            for (int i = 12; i + 8 <= data.Length;)
            {
                string id = System.Text.Encoding.ASCII.GetString(data, i, 4);
                int size = BitConverter.ToInt32(data, i + 4);
                if (id == "fmt ")
                {
                    byteRate = BitConverter.ToInt32(data, i + 16);
                }
                else if (id == "data" && byteRate > 0)
                {
                    return (float)size / byteRate;
                }
                i += 8 + size + (size & 1);
            }
            return 0;
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1;
        public bool loop;
        public float spatialBlend;
        public bool playOnAwake = true;
        public float minDistance = 1;
        public float maxDistance = 500;

        bool playing;
        double endTime;

        /// <summary>True for the clip's length after it starts (in real time, so also while paused), or while looping.</summary>
        public bool isPlaying
        {
            get { return playing && (loop || FrameLoop.realTime < endTime - 1e-9); }
        }

        internal override void OnWake()
        {
            if (playOnAwake && clip != null)
            {
                Play();
            }
        }

        public void Play()
        {
            if (clip == null)
            {
                return;
            }
            Begin(clip);
        }

        /// <summary>
        /// volumeScale is ignored here, unlike Unity, where it scales the volume of the one-shot
        /// sound.
        /// </summary>
        public void PlayOneShot(AudioClip oneShot, float volumeScale = 1)
        {
            if (oneShot != null)
            {
                Begin(oneShot);
            }
        }

        void Begin(AudioClip c)
        {
            playing = true;
            endTime = FrameLoop.realTime + c.length;
            Console.WriteLine("sound " + c.name);
        }

        public void Stop()
        {
            playing = false;
        }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume = 1)
        {
            var go = new GameObject("One shot audio");
            go.transform.position = position;
            var source = go.AddComponent<AudioSource>();
            source.clip = clip;
            source.volume = volume;
            source.spatialBlend = 1;
            source.Play();
            Object.Destroy(go, clip.length);
        }
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, int> values;

        static string FilePath { get { return Environment.GetEnvironmentVariable("PLAYERPREFS"); } }

        static Dictionary<string, int> Values
        {
            get
            {
                if (values == null)
                {
                    values = new Dictionary<string, int>();
                    string path = FilePath;
                    if (!string.IsNullOrEmpty(path) && File.Exists(path))
                    {
                        foreach (var line in File.ReadAllLines(path))
                        {
                            int eq = line.LastIndexOf('=');
                            int v;
                            if (eq > 0 && int.TryParse(line.Substring(eq + 1), out v))
                            {
                                values[line.Substring(0, eq)] = v;
                            }
                        }
                    }
                }
                return values;
            }
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            int v;
            return Values.TryGetValue(key, out v) ? v : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            Values[key] = value;
            // Each SetInt writes the file at once here, whereas Unity keeps changes in memory
            // until Save is called or the application quits.
            Save();
        }

        public static void Save()
        {
            string path = FilePath;
            if (string.IsNullOrEmpty(path))
            {
                return;
            }
            var lines = new List<string>();
            foreach (var pair in Values)
            {
                lines.Add(pair.Key + "=" + pair.Value);
            }
            File.WriteAllLines(path, lines);
        }

        /// <summary>Drops the in-memory copy, so the next use reads the file again (a restart).</summary>
        internal static void Forget()
        {
            values = null;
        }
    }
}
