// Stand-in for the Unity engine: objects and components with Awake, repeating invokes run by a frame loop
// (Time.Advance), and an asset bundle read from a plain-text placeholder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal const BindingFlags AnyAccess = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        public string name;
        internal bool destroyed;

        public static implicit operator bool(Object o) => o != null && !o.destroyed;

        /// <summary>
        /// Marks the object destroyed at once, unlike Unity, which destroys it only after the
        /// current frame's updates.
        /// </summary>
        public static void Destroy(Object o)
        {
            o.destroyed = true;
            (o as GameObject)?.components.ForEach(c => c.destroyed = true);
        }

        public static GameObject Instantiate(GameObject original)
        {
            // The copy keeps the original's name, unlike Unity, which adds "(Clone)" to it.
            var copy = new GameObject(original.name);
            foreach (var c in original.components)
            {
                var clone = (Component)c.MemberwiseClone();
                clone.gameObject = copy;
                clone.awake = false;
                copy.components.Add(clone);
            }
            copy.Wake();
            return copy;
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new();
        bool active = true;

        public GameObject(string name) { this.name = name; }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            Wake();
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public void SetActive(bool value)
        {
            active = value;
            Wake();
        }

        // Runs Awake, once, on each component of an active object.
        internal void Wake()
        {
            foreach (var c in components.ToList().Where(c => active && !c.awake))
            {
                c.awake = true;
                c.GetType().GetMethod("Awake", AnyAccess)?.Invoke(c, null);
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;
        internal bool awake;

        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class MonoBehaviour : Component
    {
        public void InvokeRepeating(string methodName, float time, float repeatRate) =>
            Time.repeats.Add(new Time.Repeat { owner = this, method = GetType().GetMethod(methodName, AnyAccess), next = Time.time + time, rate = repeatRate });

        public static void print(object message) => Console.WriteLine(message);
    }

    public static class Time
    {
        internal class Repeat { public MonoBehaviour owner; public MethodInfo method; public float next, rate; }
        internal static readonly List<Repeat> repeats = new();
        public static float time;

        // The frame loop: advances engine time and runs the repeating invokes that fall due.
        public static void Advance(float seconds)
        {
            time += seconds;
            foreach (var r in repeats.ToList())
                for (; r.owner && r.next <= time; r.next += r.rate) r.method.Invoke(r.owner, null);
        }
    }

    // Reads one asset a line, "name: Type field=value, Type, ...". Its objects are inactive, so they never wake.
    public class AssetBundle : Object
    {
        readonly Dictionary<string, GameObject> assets = new();

        public static AssetBundle LoadFromStream(Stream stream)
        {
            var bundle = new AssetBundle();
            // The bundle is plain text, one asset a line, unlike Unity, which reads its own binary
            // bundle format.
            foreach (var line in new StreamReader(stream).ReadToEnd().Split('\n', StringSplitOptions.RemoveEmptyEntries))
            {
                var nameAndParts = line.Split(':');
                var go = new GameObject(nameAndParts[0].Trim());
                go.SetActive(false);
                foreach (var part in nameAndParts[1].Split(','))
                {
                    var words = part.Split(new[] { ' ', '=' }, StringSplitOptions.RemoveEmptyEntries);
                    var c = go.AddComponent(typeof(AssetBundle).Assembly.GetType(words[0]));
                    for (int i = 1; i < words.Length; i += 2) c.GetType().GetField(words[i]).SetValue(c, words[i + 1]);
                }
                bundle.assets[go.name] = go;
            }
            return bundle;
        }

        public T LoadAsset<T>(string name) where T : Object => assets.GetValueOrDefault(name) as T;
    }
}

namespace UnityEngine.UI
{
    public class InputField { public string text = ""; }
}
