// Stand-in for the Unity engine (UnityEngine): Time, Input, key events, Application, Debug and the attributes, for running the project's code outside Unity.
using System;

namespace UnityEngine
{
    public static class Time
    {
        /// <summary>Seconds from the first frame's start to this frame's start.</summary>
        public static float time => (float)HostLoop.time;

        public static float deltaTime => HostLoop.deltaTime;

        public static int frameCount => HostLoop.frameCount;
    }

    public static class Input
    {
        /// <summary>True during the frame after the host's HostLoop.PressKey(key).</summary>
        public static bool GetKeyDown(KeyCode key) => HostLoop.keysDown.Contains(key);
    }

    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Return = 13,
        Escape = 27,
        A = 97, K = 107, P = 112, R = 114, S = 115, T = 116, X = 120,
    }

    public enum EventType
    {
        KeyDown = 4,
        Used = 12,
    }

    /// <summary>An input event; Event.current is set while OnGUI runs for it.</summary>
    public sealed class Event
    {
        internal Event(EventType type, KeyCode keyCode, char character)
        {
            this.type = type;
            this.keyCode = keyCode;
            this.character = character;
        }

        public static Event current { get; internal set; }

        public EventType type { get; set; }

        public KeyCode keyCode { get; set; }

        public char character { get; set; }

        public bool isKey => type == EventType.KeyDown;

        public void Use() => type = EventType.Used;
    }

    public enum RuntimePlatform
    {
        OSXPlayer = 1,
        WindowsPlayer = 2,
        LinuxPlayer = 13,
        WebGLPlayer = 17,
    }

    /// <summary>Settable by the host (a web player gets WebGLPlayer and a URL as dataPath).</summary>
    public static class Application
    {
        public static string dataPath { get; set; } = AppContext.BaseDirectory.Replace('\\', '/').TrimEnd('/') + "/Data";

        public static RuntimePlatform platform { get; set; } = OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer
            : OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;
    }

    /// <summary>Writes one line per message to the console, prefixed with its kind.</summary>
    public static class Debug
    {
        public static void Log(object message) => Write("Log", message);

        public static void LogWarning(object message) => Write("Warning", message);

        public static void LogError(object message) => Write("Error", message);

        public static void LogException(Exception exception) => Write("Exception", exception);

        private static void Write(string kind, object message)
        {
            lock (Console.Out)
            {
                Console.Out.WriteLine($"[{kind}] {message}");
            }
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class HeaderAttribute : Attribute
    {
        public readonly string header;

        public HeaderAttribute(string header)
        {
            this.header = header;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute
    {
        public readonly float min;
        public readonly float max;

        public RangeAttribute(float min, float max)
        {
            this.min = min;
            this.max = max;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class TextAreaAttribute : Attribute
    {
        public readonly int minLines;
        public readonly int maxLines;

        public TextAreaAttribute() : this(3, 3)
        {
        }

        public TextAreaAttribute(int minLines, int maxLines)
        {
            this.minLines = minLines;
            this.maxLines = maxLines;
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }

        public string menuName { get; set; }
    }

    /// <summary>AddComponent adds the required component first when it is missing.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        public readonly Type m_Type0;

        public RequireComponent(Type requiredComponent)
        {
            m_Type0 = requiredComponent;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    /// <summary>The project only imports this namespace; nothing in it is called.</summary>
    public static class SceneManager
    {
    }
}
