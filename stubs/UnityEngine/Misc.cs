// Stand-in for the rest of UnityEngine that the game uses: audio with no device (sources keep
// their state), Debug, Application, PlayerPrefs (kept in a file in Application.dataPath) and
// TextAsset.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; set; }
    }

    public class AudioSource : Behaviour
    {
        private float playedAt = -1f;
        [field: SerializeField] public AudioClip clip { get; set; }
        [field: SerializeField] public float volume { get; set; } = 1f;
        [field: SerializeField] public bool loop { get; set; }

        /// <summary>Plays from the start.</summary>
        public void Play() => playedAt = Time.time;
        /// <summary>
        /// Depends only on Time.time and clip.length; unlike Unity, a disabled source or one on an
        /// inactive GameObject still counts as playing.
        /// </summary>
        public bool isPlaying => playedAt >= 0f && clip != null && (loop || Time.time - playedAt < clip.length);
    }

    public static class Debug
    {
        public static void Log(object message) => System.Console.WriteLine(message);
        public static void LogError(object message) => System.Console.Error.WriteLine(message);
    }

    public static class Application
    {
        public static string dataPath { get; set; } = ".";
    }

    public static class PlayerPrefs
    {
        private static string FilePath => Path.Combine(Application.dataPath, "PlayerPrefs.txt");

        private static Dictionary<string, int> Load() => File.Exists(FilePath)
            ? File.ReadAllLines(FilePath).Select(l => l.Split('=')).ToDictionary(p => p[0], p => int.Parse(p[1]))
            : new Dictionary<string, int>();

        public static int GetInt(string key, int defaultValue) => Load().TryGetValue(key, out var v) ? v : defaultValue;

        public static void SetInt(string key, int value)
        {
            var prefs = Load();
            prefs[key] = value;
            File.WriteAllLines(FilePath, prefs.Select(p => p.Key + "=" + p.Value));
        }
    }

    public class TextAsset : Object
    {
        public TextAsset(string text) { this.text = text; }
        public string text { get; }
    }
}
