// Stand-in for the rest of the Unity engine that the game's scripts use: math types, time, scene
// loading, PlayerPrefs, Resources, audio, sprites, the console log and the inspector attributes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 back => new Vector3(0, 0, -1);
        public static Vector3 forward => new Vector3(0, 0, 1);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);

        /// <summary>
        /// Equal when less than 1e-5 apart, as in Unity.
        /// </summary>
        public static bool operator ==(Vector3 a, Vector3 b) => Distance(a, b) < 1e-5f;
        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
        public override bool Equals(object other) => other is Vector3 v && this == v;
        public override int GetHashCode() => (x, y, z).GetHashCode();

        public static float Distance(Vector3 a, Vector3 b)
        {
            Vector3 d = a - b;
            return (float)Math.Sqrt(d.x * d.x + d.y * d.y + d.z * d.z);
        }

        public static Vector3 MoveTowards(Vector3 current, Vector3 target, float maxDistanceDelta)
        {
            float distance = Distance(current, target);
            return distance <= maxDistanceDelta ? target : current + (target - current) * (maxDistanceDelta / distance);
        }
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }

    /// <summary>
    /// Kept as its Euler angles, each in [0, 360).
    /// </summary>
    public struct Quaternion
    {
        public Vector3 eulerAngles;

        public static Quaternion identity => new Quaternion();

        public static Quaternion Euler(float x, float y, float z) => new Quaternion { eulerAngles = new Vector3(Wrap(x), Wrap(y), Wrap(z)) };
        public static Quaternion Euler(Vector3 euler) => Euler(euler.x, euler.y, euler.z);

        static float Wrap(float angle) => (angle % 360 + 360) % 360;
    }

    public static class Mathf
    {
        public static float Clamp(float value, float min, float max) => Math.Max(min, Math.Min(max, value));
        public static float Abs(float f) => Math.Abs(f);
    }

    public static class Time
    {
        public static float timeScale = 1;
        public static float deltaTime { get; internal set; }
        internal static double now;
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
    }

    public static class Screen
    {
        public static int sleepTimeout;
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public class AsyncOperation
    {
        internal string scene;
        internal double left = 3;

        public bool isDone { get; internal set; }
    }

    public static class Application
    {
        internal static AsyncOperation loading;

        public static bool isLoadingLevel => loading != null;

        /// <summary>
        /// The load ends after 3 s of frame time, when the host's builder for that scene runs.
        /// </summary>
        public static AsyncOperation LoadLevelAsync(string levelName)
        {
            loading = new AsyncOperation { scene = levelName };
            return loading;
        }

        internal static void Advance(float dt)
        {
            if (loading != null && (loading.left -= dt) <= 1e-6)
            {
                AsyncOperation done = loading;
                loading = null;
                done.isDone = true;
                Engine.Load(done.scene);
            }
        }
    }

    /// <summary>
    /// Written through to PlayerPrefs.txt in the working directory, so values outlast a restart.
    /// </summary>
    public static class PlayerPrefs
    {
        const string path = "PlayerPrefs.txt";
        static readonly Dictionary<string, string> values = File.Exists(path)
            ? File.ReadAllLines(path).Select(line => line.Split('\t', 2)).ToDictionary(pair => pair[0], pair => pair[1])
            : new Dictionary<string, string>();

        /// <summary>
        /// A key stored by SetString with non-numeric text makes GetInt throw FormatException in
        /// this stub; Unity's GetInt returns the default for it.
        /// </summary>
        public static int GetInt(string key, int defaultValue = 0) => values.TryGetValue(key, out string value) ? int.Parse(value) : defaultValue;
        public static string GetString(string key, string defaultValue = "") => values.TryGetValue(key, out string value) ? value : defaultValue;
        public static void SetInt(string key, int value) => SetString(key, value.ToString());

        public static void SetString(string key, string value)
        {
            values[key] = value;
            Save();
        }

        public static void DeleteAll()
        {
            values.Clear();
            Save();
        }

        static void Save() => File.WriteAllLines(path, values.Select(pair => pair.Key + "\t" + pair.Value));
    }

    public static class Resources
    {
        /// <summary>
        /// An AudioClip for each file in Resources/path beside the program, named by the file.
        /// </summary>
        public static Object[] LoadAll(string path)
        {
            string folder = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            if (!Directory.Exists(folder))
                return new Object[0];
            return Directory.GetFiles(folder).OrderBy(file => file).Select(file => new AudioClip { name = Path.GetFileNameWithoutExtension(file) }).ToArray();
        }
    }

    public class AudioClip : Object
    {
    }

    public class Sprite : Object
    {
    }

    /// <summary>
    /// Plays nothing; it keeps what it was told, for the host to show.
    /// </summary>
    public class AudioSource : Behaviour
    {
        bool playing;

        public AudioClip clip;
        public AudioClip lastOneShot;
        public bool loop, mute;
        public float pitch = 1, volume = 1, spatialBlend = 1;

        /// <summary>
        /// A clip never ends in this stub: without loop, isPlaying stays true until Stop, while
        /// Unity's turns false when the clip finishes.
        /// </summary>
        public bool isPlaying => playing && enabled;

        public void Play() => playing = true;
        public void Stop() => playing = false;
        public void PlayOneShot(AudioClip clip) => lastOneShot = clip;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
    }

    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    public class AddComponentMenuAttribute : Attribute
    {
        public AddComponentMenuAttribute(string menuName)
        {
        }
    }

    public class RequireComponent : Attribute
    {
        public RequireComponent(Type requiredComponent)
        {
        }
    }
}
