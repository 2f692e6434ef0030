/*
 * Stand-in for the Unity engine, which doesn't run here. It holds only what the plug-in calls,
 * with Unity's names: objects, game objects that create behaviours and call their Awake,
 * coroutines, the real-time clock and textures that keep their pixels. RunFrame is the stand-in's
 * own: it plays one frame of the engine's loop.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum HideFlags
    {
        HideAndDontSave = 61
    }

    public enum TextureFormat
    {
        RGBA32 = 4
    }

    public enum FilterMode
    {
        Point
    }

    public enum TextureWrapMode
    {
        Clamp
    }

    public enum KeyCode
    {
        Return = 13,
        KeypadEnter = 271
    }

    public class Object
    {
        public string name { get; set; }
        public HideFlags hideFlags { get; set; }

        /// <summary>
        /// There are no scenes here, so every object outlives them already.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
        }
    }

    public class GameObject : Object
    {
        public GameObject(string name)
        {
            this.name = name;
        }

        /// <summary>
        /// Creates the behaviour and calls its Awake at once, as Unity does.
        /// </summary>
        public T AddComponent<T>() where T : MonoBehaviour
        {
            T behaviour = (T)Activator.CreateInstance(typeof(T), true);
            behaviour.name = name;
            MonoBehaviour.Live.Add(behaviour);
            behaviour.Call("Awake");
            return behaviour;
        }
    }

    public sealed class Coroutine
    {
    }

    public class MonoBehaviour : Object
    {
        internal static readonly List<MonoBehaviour> Live = new List<MonoBehaviour>();
        private static readonly List<Stack<IEnumerator>> Running = new List<Stack<IEnumerator>>();
        private bool _started;

        /// <summary>
        /// Runs the routine up to its first yield at once; RunFrame steps it on.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Stack<IEnumerator> stack = new Stack<IEnumerator>();
            stack.Push(routine);
            if (Step(stack))
                Running.Add(stack);
            return new Coroutine();
        }

        /// <summary>
        /// One frame: each live behaviour's Start (on its first frame) and Update, then one step of
        /// each running coroutine. Returns true while a coroutine is still running.
        /// </summary>
        public static bool RunFrame()
        {
            foreach (MonoBehaviour behaviour in Live.ToList())
            {
                if (!behaviour._started)
                {
                    behaviour._started = true;
                    behaviour.Call("Start");
                }
                behaviour.Call("Update");
            }
            foreach (Stack<IEnumerator> routine in Running.ToList())
                if (!Step(routine))
                    Running.Remove(routine);
            return Running.Count > 0;
        }

        /// <summary>
        /// A yielded IEnumerator runs to its end before its caller resumes; null waits a frame.
        /// </summary>
        private static bool Step(Stack<IEnumerator> stack)
        {
            while (stack.Count > 0)
            {
                IEnumerator top = stack.Peek();
                if (!top.MoveNext())
                    stack.Pop();
                else if (top.Current is IEnumerator nested)
                    stack.Push(nested);
                else
                    return true;
            }
            return false;
        }

        internal void Call(string method)
        {
            GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);
        }
    }

    public static class Time
    {
        private static readonly Stopwatch Clock = Stopwatch.StartNew();

        public static float realtimeSinceStartup => (float)Clock.Elapsed.TotalSeconds;
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        public float xMax => x + width;
    }

    public class Texture : Object
    {
        public FilterMode filterMode { get; set; }
        public TextureWrapMode wrapMode { get; set; }
    }

    /// <summary>
    /// Keeps its pixels in memory, row 0 at the bottom as in Unity; Apply has no GPU to upload to.
    /// </summary>
    public class Texture2D : Texture
    {
        private readonly Color[] _pixels;
        public int width { get; }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            _pixels = new Color[width * height];
        }

        public void SetPixel(int x, int y, Color color) => _pixels[y * width + x] = color;
        public Color GetPixel(int x, int y) => _pixels[y * width + x];

        public void Apply()
        {
        }
    }
}
