// Stand-in for the Unity engine (not the real engine): math, time, input, application, log,
// camera, audio and particles, with only the members the game's scripts call.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class SpaceAttribute : Attribute { }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 one
        {
            get { return new Vector3(1f, 1f, 1f); }
        }

        public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
        {
            return new Vector3(Mathf.Lerp(a.x, b.x, t), Mathf.Lerp(a.y, b.y, t), Mathf.Lerp(a.z, b.z, t));
        }

        public static Vector3 operator *(Vector3 a, float d)
        {
            return new Vector3(a.x * d, a.y * d, a.z * d);
        }
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white
        {
            get { return new Color(1f, 1f, 1f); }
        }
    }

    public static class Mathf
    {
        public static float Min(float a, float b)
        {
            return a < b ? a : b;
        }

        /// <summary>t is clamped to 0..1.</summary>
        public static float Lerp(float a, float b, float t)
        {
            t = t < 0f ? 0f : t > 1f ? 1f : t;
            return a + (b - a) * t;
        }
    }

    public static class Random
    {
        private static readonly System.Random random = new System.Random();

        /// <summary>min included, max excluded.</summary>
        public static int Range(int min, int max)
        {
            return min < max ? random.Next(min, max) : min;
        }
    }

    public static class Time
    {
        public static float deltaTime
        {
            get { return Engine.FrameStep; }
        }

        public static float unscaledDeltaTime
        {
            get { return Engine.FrameStep; }
        }

        public static float time
        {
            get { return Engine.frameCount * Engine.FrameStep; }
        }
    }

    public enum KeyCode
    {
        Escape
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>();

        public static bool multiTouchEnabled { get; set; }

        public static bool GetKeyDown(KeyCode key)
        {
            return pressed.Contains(key);
        }

        /// <summary>The host presses a key: GetKeyDown is true during the next frame.</summary>
        public static void PressKey(KeyCode key)
        {
            pressed.Add(key);
        }

        internal static void EndFrame()
        {
            pressed.Clear();
        }
    }

    public static class Application
    {
        public static int targetFrameRate { get; set; }

        public static string identifier
        {
            get { return "com.example.towergame"; }
        }

        public static string version
        {
            get { return "1.0"; }
        }

        /// <summary>The folder saved data goes to; the host sets it.</summary>
        public static string persistentDataPath { get; set; } = "save";

        /// <summary>Ends the frame loop after the current frame.</summary>
        public static void Quit()
        {
            Engine.quitRequested = true;
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.Out.WriteLine(message);
        }

        public static void LogWarning(object message)
        {
            Console.Out.WriteLine(message);
        }

        public static void LogError(object message)
        {
            Console.Error.WriteLine(message);
        }

        public static void LogException(Exception exception)
        {
            Console.Error.WriteLine(exception);
        }
    }

    /// <summary>The one orthographic main camera, made when first asked for.</summary>
    public class Camera : Component
    {
        private static Camera mainCamera;

        public float orthographicSize = 5f;
        public float aspect = 9f / 16f;

        public static Camera main
        {
            get
            {
                if (mainCamera == null)
                {
                    mainCamera = new GameObject("Main Camera").AddComponent<Camera>();
                    mainCamera.transform.position = new Vector3(0f, 0f, -10f);
                }
                return mainCamera;
            }
        }
    }

    /// <summary>Plays nothing: each sound is written to the log, and a clip plays for its length.</summary>
    public class AudioSource : Component
    {
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        public AudioClip clip;

        private bool playing;
        private float playingUntil;

        public bool isPlaying
        {
            get { return playing && clip != null && (loop || Time.time < playingUntil); }
        }

        public void Play()
        {
            if (clip == null)
            {
                return;
            }
            Debug.Log("Sound: " + clip.name + (loop ? " (loop)" : ""));
            playing = true;
            playingUntil = Time.time + clip.length;
        }

        public void Stop()
        {
            playing = false;
        }

        public void PlayOneShot(AudioClip oneShot, float volumeScale = 1f)
        {
            Debug.Log("Sound: " + oneShot.name);
        }
    }

    public class ParticleSystem : Component
    {
        public void Emit(int count)
        {
        }
    }
}
