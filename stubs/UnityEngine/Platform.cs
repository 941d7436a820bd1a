// Stand-in for the Unity engine (UnityEngine): the device that the host plays, its input, screen
// and PlayerPrefs (kept in a file), with only the members that the scripts and the example call.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor,
        WindowsEditor,
        Android
    }

    public static class Application
    {
        public static int targetFrameRate { get; set; } = 60;

        /// <summary>
        /// Set by the host.
        /// </summary>
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.Android;
    }

    public static class Screen
    {
        public static int width { get; set; }
        public static int height { get; set; }
    }

    public enum KeyCode
    {
        Space,
        RightArrow,
        LeftArrow
    }

    public enum TouchPhase
    {
        Began
    }

    public struct Touch
    {
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    /// <summary>
    /// What the host presses is reported in the next frame only.
    /// </summary>
    public static class Input
    {
        private static List<KeyCode> keys = new List<KeyCode>(), nextKeys = new List<KeyCode>();
        private static List<Touch> touchList = new List<Touch>(), nextTouches = new List<Touch>();

        public static Touch[] touches => touchList.ToArray();

        public static bool GetKeyDown(KeyCode key) => keys.Contains(key);

        /// <summary>
        /// A touch also reports mouse button 0, as on a phone.
        /// </summary>
        public static bool GetMouseButtonDown(int button) => button == 0 && touchList.Count > 0;

        public static void PressKey(KeyCode key)
        {
            nextKeys.Add(key);
        }

        public static void Touch(Vector2 position)
        {
            nextTouches.Add(new Touch { position = position, phase = TouchPhase.Began });
        }

        internal static void NextFrame()
        {
            (keys, nextKeys) = (nextKeys, new List<KeyCode>());
            (touchList, nextTouches) = (nextTouches, new List<Touch>());
        }
    }

    /// <summary>
    /// Kept in a file at path, so what is saved survives a restart.
    /// </summary>
    public static class PlayerPrefs
    {
        private static string file = "PlayerPrefs.txt";
        private static Dictionary<string, int> values;

        public static string path
        {
            get { return file; }
            set { file = value; values = null; }
        }

        private static Dictionary<string, int> Values => values ??= File.Exists(file)
            ? File.ReadAllLines(file).Select(line => line.Split('=')).ToDictionary(pair => pair[0], pair => int.Parse(pair[1]))
            : new Dictionary<string, int>();

        public static int GetInt(string key, int defaultValue = 0)
        {
            return Values.TryGetValue(key, out int value) ? value : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            Values[key] = value;
            File.WriteAllLines(file, Values.Select(pair => pair.Key + "=" + pair.Value));
        }
    }
}
