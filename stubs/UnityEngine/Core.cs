// Stand-in for Unity's engine: value types, math, logging, prefs, screen, audio, assets, attributes and JsonUtility.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 one => new Vector3(1, 1, 1);
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new Color(1, 1, 1);
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
        public Vector2 position => new Vector2(x, y);
        public Vector2 size => new Vector2(width, height);
    }

    public static class Mathf
    {
        public static int RoundToInt(float f) => (int)Math.Round(f);
        public static float Clamp01(float value) => Math.Clamp(value, 0f, 1f);
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine(message);
        public static void LogException(Exception exception) => Console.Error.WriteLine("Exception: " + exception);
    }

    /// <summary>Saved preferences, in memory for the run.</summary>
    public static class PlayerPrefs
    {
        internal static readonly Dictionary<string, object> prefs = new Dictionary<string, object>();
        public static int GetInt(string key, int defaultValue = 0) => prefs.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static void SetInt(string key, int value) => prefs[key] = value;
        public static string GetString(string key, string defaultValue = "") => prefs.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static void SetString(string key, string value) => prefs[key] = value;
        public static void DeleteKey(string key) => prefs.Remove(key);
    }

    /// <summary>The device's screen, set by the host.</summary>
    public static class Screen
    {
        public static int width, height;
        public static Rect safeArea;
    }

    public static class Application
    {
        public static int targetFrameRate = -1;
    }

    public class Sprite : Object { }

    public class AudioClip : Object
    {
        /// <summary>
        /// Every clip counts as one second long in this stub, so AudioSource.isPlaying stays true
        /// for a second after Play, whereas Unity uses the clip's real duration.
        /// </summary>
        internal float length = 1;
    }

    public static class AudioListener
    {
        public static float volume = 1;
    }

    /// <summary>Plays nothing: prints the clip it would play, and counts as playing for the clip's length.</summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        float endTime = -1;

        public bool isPlaying => Time.time < endTime;

        public void Play()
        {
            Console.WriteLine("sound: " + clip?.name);
            endTime = Time.time + (clip?.length ?? 0);
        }

        public void Stop() => endTime = -1;

        public void PlayOneShot(AudioClip oneShot) => Console.WriteLine("sound: " + oneShot?.name);
    }

    public class Canvas : Behaviour { }

    public static class JsonUtility
    {
        /// <summary>
        /// Newtonsoft fills public fields and settable public properties and skips private fields
        /// even when they carry [SerializeField]; Unity's JsonUtility fills public and
        /// [SerializeField] fields and never properties.
        /// </summary>
        public static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json);
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip) { }
    }
}
