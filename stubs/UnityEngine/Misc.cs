// Stand-in for Unity's platform services (PlayerPrefs, Input, Screen, Application, Debug, JsonUtility, UnityEngine.Analytics)
// and inspector attributes: in-memory state that the host sets and reads; Engine.Reset clears it.
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Return = 13, Escape = 27, Space = 32,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12
    }

    public enum SystemLanguage
    {
        English,
        Portuguese
    }

    public enum NetworkReachability
    {
        NotReachable,
        ReachableViaCarrierDataNetwork,
        ReachableViaLocalAreaNetwork
    }

    public static class PlayerPrefs
    {
        static readonly Dictionary<string, object> prefs = new Dictionary<string, object>();

        static PlayerPrefs()
        {
            Engine.Resetting += DeleteAll;
        }

        /// <summary>
        /// Values live only in this process and Engine.Resetting wipes them, unlike Unity, which
        /// keeps PlayerPrefs between runs.
        /// </summary>
        public static int GetInt(string key, int defaultValue = 0) => prefs.TryGetValue(key, out object v) && v is int i ? i : defaultValue;
        public static string GetString(string key, string defaultValue = "") => prefs.TryGetValue(key, out object v) && v is string s ? s : defaultValue;

        public static void SetInt(string key, int value)
        {
            prefs[key] = value;
        }

        public static void SetString(string key, string value)
        {
            prefs[key] = value;
        }

        public static void DeleteAll()
        {
            prefs.Clear();
        }

        public static void Save()
        {
            // Kept in memory only: there is no disk to write.
        }
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
        static readonly HashSet<int> buttons = new HashSet<int>();
        public static Vector3 mousePosition;

        static Input()
        {
            Engine.FrameEnded += Release;
            Engine.Resetting += Release;
        }

        static void Release()
        {
            keys.Clear();
            buttons.Clear();
        }

        public static void Press(KeyCode key)
        {
            keys.Add(key);
        }

        public static void PressMouse(int button)
        {
            buttons.Add(button);
        }

        public static bool GetKeyDown(KeyCode key) => keys.Contains(key);
        /// <summary>
        /// The name is parsed as a KeyCode member, ignoring case, and an unknown name gives false
        /// here, where Unity throws an ArgumentException.
        /// </summary>
        public static bool GetKeyDown(string name) => Enum.TryParse(name, true, out KeyCode k) && keys.Contains(k);
        public static bool GetMouseButtonDown(int button) => buttons.Contains(button);
    }

    public static class Screen
    {
        public const int width = 1280, height = 720;
    }

    public static class Application
    {
        public static string version;
        public static SystemLanguage systemLanguage;
        public static NetworkReachability internetReachability;
        public static bool QuitCalled;
        public static string LastOpenedURL;

        static Application()
        {
            Defaults();
            Engine.Resetting += Defaults;
        }

        static void Defaults()
        {
            version = "1.0";
            systemLanguage = SystemLanguage.English;
            internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            QuitCalled = false;
            LastOpenedURL = null;
        }

        public static void Quit()
        {
            QuitCalled = true;
        }

        public static void OpenURL(string url)
        {
            LastOpenedURL = url;
        }
    }

    public static class Debug
    {
        public static readonly List<string> Lines = new List<string>();

        static Debug()
        {
            Engine.Resetting += Lines.Clear;
        }

        public static void Log(object message) => Write("", message);
        public static void LogWarning(object message) => Write("Warning: ", message);
        public static void LogError(object message) => Write("Error: ", message);
        public static void LogException(Exception exception) => Write("Exception: ", exception);

        static void Write(string level, object message)
        {
            string s = message?.ToString() ?? "Null";
            Lines.Add(s);
            Console.WriteLine(level + s);
        }
    }

    public static class JsonUtility
    {
        static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true, PropertyNameCaseInsensitive = true };

        /// <summary>
        /// System.Text.Json matches names ignoring case and also fills properties, where Unity's
        /// JsonUtility matches serialized field names exactly.
        /// </summary>
        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, options);
    }

    public class SerializeField : Attribute
    {
    }

    public class HideInInspector : Attribute
    {
    }

    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    public class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip)
        {
        }
    }

    public class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max)
        {
        }
    }
}

namespace UnityEngine.Analytics
{
    public static class Analytics
    {
        public static readonly List<(string name, IDictionary<string, object> data)> Events = new List<(string, IDictionary<string, object>)>();

        static Analytics()
        {
            Engine.Resetting += Events.Clear;
        }

        public static void CustomEvent(string customEventName, IDictionary<string, object> eventData = null)
        {
            Events.Add((customEventName, eventData));
        }
    }
}
