// Stand-in for Unity Standard Assets' CrossPlatformInputManager: virtual axes and buttons the host sets (as the
// on-screen joysticks and buttons would). An axis keeps its value until changed; a button is down for one frame.
using System.Collections.Generic;
using UnityEngine;

namespace UnityStandardAssets.CrossPlatformInput
{
    public static class CrossPlatformInputManager
    {
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        static readonly HashSet<string> buttonsDown = new HashSet<string>();

        static CrossPlatformInputManager()
        {
            Engine.FrameEnded += buttonsDown.Clear;
            Engine.Resetting += () =>
            {
                axes.Clear();
                buttonsDown.Clear();
            };
        }

        public static float GetAxis(string name)
        {
            float v;
            return axes.TryGetValue(name, out v) ? v : 0f;
        }

        public static bool GetButtonDown(string name) { return buttonsDown.Contains(name); }

        public static void SetAxis(string name, float value) { axes[name] = value; }

        public static void SetButtonDown(string name) { buttonsDown.Add(name); }
    }
}
