// Stand-in for the Unity engine: only the members that the plug-in, the game stand-in and the
// example call, and Engine.Frame, the engine's own loop.
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
    public enum HideFlags { HideAndDontSave }

    public class Object
    {
        public HideFlags hideFlags;
        public static void DontDestroyOnLoad(Object target) { }
    }

    public class GameObject : Object
    {
        public bool activeSelf { get; private set; } = true;
        public GameObject(string name) { }
        public void SetActive(bool value) { activeSelf = value; }

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            Engine.Call(component, "Awake");
            if (component is MonoBehaviour behaviour) Engine.added.Add(behaviour);
            return component;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
    }

    public class MonoBehaviour : Component
    {
        public bool isActiveAndEnabled => gameObject.activeSelf;

        // Runs to the first yield at once; the rest runs a step a frame while the object is active.
        public void StartCoroutine(IEnumerator routine)
        {
            if (routine.MoveNext()) Engine.running.Add((this, routine));
        }
    }

    public static class Time
    {
        public static float unscaledDeltaTime;
    }

    public static class Engine
    {
        internal static readonly List<MonoBehaviour> added = new List<MonoBehaviour>();
        internal static readonly List<(MonoBehaviour owner, IEnumerator routine)> running =
            new List<(MonoBehaviour, IEnumerator)>();

        /// <summary>
        /// Runs one frame: Start on each behaviour added since the last frame, then one step of
        /// each coroutine started before this frame.
        /// </summary>
        public static void Frame(float seconds)
        {
            Time.unscaledDeltaTime = seconds;
            var routines = running.ToList();
            var starting = added.ToList();
            added.Clear();
            foreach (var behaviour in starting)
                if (behaviour.isActiveAndEnabled) Call(behaviour, "Start");
            foreach (var r in routines)
                if (!r.owner.isActiveAndEnabled || !r.routine.MoveNext()) running.Remove(r);
        }

        internal static void Call(object target, string method) =>
            target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                ?.Invoke(target, null);
    }
}

namespace UnityEngine.Events
{
    public class UnityEventBase
    {
        internal readonly List<(object target, string method)> listeners = new List<(object, string)>();

        /// <summary>Adds a listener as a scene sets one up: a target and a method name.</summary>
        public void AddPersistentListener(object target, string method) => listeners.Add((target, method));
        public int GetPersistentEventCount() => listeners.Count;
        public string GetPersistentMethodName(int index) => listeners[index].method;
    }

    public class UnityEvent : UnityEventBase
    {
        public void Invoke()
        {
            foreach (var (target, method) in listeners) Engine.Call(target, method);
        }
    }
}

namespace UnityEngine.UI
{
    public class Button
    {
        public Events.UnityEvent onClick = new Events.UnityEvent();
    }
}
