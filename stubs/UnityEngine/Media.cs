// Stand-in for Unity's animation, audio and rendering components (Animator, AudioSource, AudioClip, AudioListener,
// Camera, Renderer, Texture, Sprite): they keep state only (no animation, sound or drawing); Camera projects points.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        class State
        {
            public Dictionary<string, bool> bools = new Dictionary<string, bool>();
            public HashSet<string> triggers = new HashSet<string>();
            public string played;
        }

        static readonly ConditionalWeakTable<Animator, State> states = new ConditionalWeakTable<Animator, State>();

        State S => states.GetValue(this, _ => new State());

        public float speed = 1f;
        public bool isInitialized => enabled && gameObject.activeInHierarchy;
        public string PlayedState => S.played;

        public void SetBool(string name, bool value)
        {
            S.bools[name] = value;
        }

        public bool GetBool(string name) => S.bools.TryGetValue(name, out bool b) && b;

        public void SetTrigger(string name)
        {
            S.triggers.Add(name);
        }

        public void ResetTrigger(string name)
        {
            S.triggers.Remove(name);
        }

        public bool IsTriggerSet(string name) => S.triggers.Contains(name);

        public void Play(string stateName)
        {
            S.played = stateName;
        }
    }

    public class AudioClip : Object
    {
        public float length;

        public AudioClip(string name, float length)
        {
            this.name = name;
            this.length = length;
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        bool playing;
        float started;

        public bool isPlaying => playing && enabled && gameObject.activeInHierarchy && (loop || clip != null && Time.time - started < clip.length);

        public void Play()
        {
            playing = true;
            started = Time.time;
        }

        public void Stop()
        {
            playing = false;
        }
    }

    public class AudioListener : Behaviour
    {
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;

        public static Camera main => Array.Find(FindObjectsOfType<Camera>(), c => c.enabled && c.tag == "MainCamera");

        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            Vector3 l = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            // Always a perspective projection from the vertical fieldOfView and the fixed Screen
            // aspect, with no near or far planes and no orthographic mode. A point straight ahead
            // of the camera gives x and y of 0.5; a point at depth zero divides by zero.
            float t = MathF.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * l.z;
            return new Vector3(0.5f + l.x / (t * Screen.width / Screen.height) * 0.5f, 0.5f + l.y / t * 0.5f, l.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 v = WorldToViewportPoint(p);
            return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
        }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
    }

    public class Texture : Object
    {
    }

    public class Sprite : Object
    {
    }
}
