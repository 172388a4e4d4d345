// Stand-in for the engine (UnityEngine): only the members the project calls, plus the host's frame step.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>The host's part: one frame step advances the clock and updates each live behaviour.</summary>
    public static class Host
    {
        public static void Step(float pfSeconds = 1f / 60f)
        {
            Time.time += pfSeconds;
            Time.frameCount++;
            foreach (MonoBehaviour lOBehaviour in Component.All.OfType<MonoBehaviour>().ToArray())
            {
                // Only Update is looked up and called; unlike Unity, nothing here calls a
                // behaviour's Start or checks whether it is enabled.
                lOBehaviour.GetType().GetMethod("Update", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(lOBehaviour, null);
            }
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public static class Debug
    {
        public static void Log(object pOMessage) => Console.WriteLine(pOMessage);
    }

    public static class Mathf
    {
        public static int Clamp(int piValue, int piMin, int piMax) => Math.Min(Math.Max(piValue, piMin), piMax);
        public static int FloorToInt(float pfValue) => (int)Math.Floor(pfValue);
        public static float Sqrt(float pfValue) => (float)Math.Sqrt(pfValue);
        public static float Sin(float pfValue) => (float)Math.Sin(pfValue);
        public static float Pow(float pfValue, float pfPower) => (float)Math.Pow(pfValue, pfPower);
        public static int Min(int piA, int piB) => Math.Min(piA, piB);
        public static int Max(int piA, int piB) => Math.Max(piA, piB);
        public const float PI = (float)Math.PI;
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float pfX, float pfY) { x = pfX; y = pfY; }
        public static Vector2 zero => new Vector2(0f, 0f);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float pfX, float pfY, float pfZ) { x = pfX; y = pfY; z = pfZ; }
        public static Vector3 zero => new Vector3(0f, 0f, 0f);
    }

    public struct Color32
    {
        public byte r, g, b, a;
        public Color32(byte pyR, byte pyG, byte pyB, byte pyA) { r = pyR; g = pyG; b = pyB; a = pyA; }
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float pfX, float pfY, float pfWidth, float pfHeight) { x = pfX; y = pfY; width = pfWidth; height = pfHeight; }
    }

    public class Object
    {
        public string name;

        /// <summary>Takes a component out of the live set; other objects are left to the collector.</summary>
        public static void Destroy(Object pOObject)
        {
            // Unity defers destruction to the end of the frame and also destroys a GameObject's
            // components; this stub removes only a Component, at once, and leaves a Texture2D or
            // GameObject as it was.
            if (pOObject is Component lOComponent)
            {
                Component.All.Remove(lOComponent);
            }
        }
    }

    public class GameObject : Object
    {
        public string tag = "Untagged";
        public readonly Transform transform;

        public GameObject(string psName = "GameObject")
        {
            name = psName;
            transform = new Transform { gameObject = this };
        }

        /// <summary>Adds a component and, as the engine does, calls its Awake.</summary>
        public T AddComponent<T>() where T : Component, new()
        {
            T lOComponent = new T { gameObject = this, name = name };
            Component.All.Add(lOComponent);
            // Unity also calls OnEnable here; this stub calls only Awake.
            typeof(T).GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(lOComponent, null);
            return lOComponent;
        }

        public T GetComponent<T>() where T : Component => GetComponents<T>().FirstOrDefault();
        public T[] GetComponents<T>() where T : Component => Component.All.OfType<T>().Where(lO => lO.gameObject == this).ToArray();
    }

    public class Component : Object
    {
        /// <summary>Every live component, in the order they were added.</summary>
        internal static readonly List<Component> All = new List<Component>();
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
    }

    public class Transform : Component
    {
        public Vector3 position;
    }

    public class MonoBehaviour : Component
    {
    }

    public class Camera : Component
    {
        /// <summary>The latest live camera whose object is tagged MainCamera.</summary>
        public static Camera main => All.OfType<Camera>().LastOrDefault(lO => lO.gameObject.tag == "MainCamera");
    }

    public enum FilterMode { Point }

    public enum TextureWrapMode { Clamp }

    public enum TextureFormat { RGBA32 }

    /// <summary>Raw RGBA bytes in and out, rows from the bottom.</summary>
    public class Texture2D : Object
    {
        private byte[] myData;
        public readonly int width, height;
        public FilterMode filterMode;
        public TextureWrapMode wrapMode;

        /// <summary>
        /// The format and mip chain are ignored: the buffer is always width times height times 4
        /// bytes.
        /// </summary>
        public Texture2D(int piWidth, int piHeight, TextureFormat peFormat, bool pbMipChain)
        {
            width = piWidth;
            height = piHeight;
            myData = new byte[piWidth * piHeight * 4];
        }

        /// <summary>
        /// Data of any length is taken; Unity throws when it is too short for the texture.
        /// </summary>
        public void LoadRawTextureData(byte[] pyData) => myData = (byte[])pyData.Clone();
        public byte[] GetRawTextureData() => (byte[])myData.Clone();
        public void Apply() { }
    }

    public class AudioClip : Object
    {
        private float[] mfData;
        public int samples => mfData.Length;
        public int frequency { get; private set; }
        public float length => (float)samples / frequency;

        public static AudioClip Create(string psName, int piSamples, int piChannels, int piFrequency, bool pbStream)
        {
            return new AudioClip { name = psName, mfData = new float[piSamples * piChannels], frequency = piFrequency };
        }

        public bool SetData(float[] pfData, int piOffset)
        {
            Array.Copy(pfData, 0, mfData, piOffset, Math.Min(pfData.Length, mfData.Length - piOffset));
            return true;
        }
    }

    /// <summary>Plays by the clock: it sounds while Time.time is inside the clip since Play, or while it loops.</summary>
    public class AudioSource : Component
    {
        private float mfStart;
        private bool mbPlaying;
        public AudioClip clip;
        public float volume = 1f;
        public bool loop;
        public bool isPlaying => mbPlaying && clip != null && (loop || Time.time - mfStart < clip.length);

        public void Play()
        {
            mfStart = Time.time;
            mbPlaying = true;
        }

        public void Stop() => mbPlaying = false;
    }
}
