// Stand-in for the Unity engine, with only what the plugin calls, plus Time.Frame for a host to
// play frames.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum HideFlags { HideAndDontSave }

    public class Object
    {
        public HideFlags hideFlags;

        // There are no scenes here, so nothing is ever unloaded.
        public static void DontDestroyOnLoad(Object target) { }
    }

    public class Component : Object { }

    public class MonoBehaviour : Component { }

    public class GameObject : Object
    {
        internal static readonly List<Component> All = new();
        private readonly List<Component> components = new();

        public GameObject(string name) { }

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T();
            components.Add(component);
            All.Add(component);
            Call(component, "Awake");
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        // The engine's search includes the object itself; there is no hierarchy below it here.
        public T[] GetComponentsInChildren<T>(bool includeInactive) => components.OfType<T>().ToArray();

        // The engine calls these messages by name, whatever their access.
        internal static void Call(Component component, string message) =>
            component.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(component, null);
    }

    public static class Time
    {
        public static float deltaTime { get; private set; }
        public static float time { get; private set; }

        // Plays one frame: advances the clock, then calls Update on every component made so far.
        public static void Frame(float seconds)
        {
            deltaTime = seconds;
            time += seconds;
            foreach (var component in GameObject.All.ToList()) GameObject.Call(component, "Update");
        }
    }

    public static class Mathf
    {
        public static int Min(int a, int b) => System.Math.Min(a, b);
    }
}
