// Stand-in for Unity's UnityEngine: only the members the plug-in and its host call. Objects live in
// one plain list that plays the scene; there is no rendering, physics or player loop beyond
// RunFrame, which the host calls where Unity would begin a frame.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        private static readonly List<GameObject> s_world = new List<GameObject>();

        internal static void ClearWorld()
        {
            s_world.Clear();
        }

        /// <summary>
        /// Removes a component from its object at once, where Unity waits for the end of the frame.
        /// </summary>
        public static void Destroy(Object obj)
        {
            var component = obj as Component;
            if (component != null) component.gameObject.m_components.Remove(component);
        }

        /// <summary>
        /// Copies the object with copies of its components into the world, then runs their Awake.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            var copy = original.Copy();
            copy.transform.position = position;
            s_world.Add(copy);
            foreach (var behaviour in copy.GetComponentsInChildren<MonoBehaviour>(true)) behaviour.Run("Awake");
            return copy;
        }

        public static T[] FindObjectsOfType<T>() where T : Component
        {
            return s_world.SelectMany(o => o.GetComponentsInChildren<T>(true)).ToArray();
        }

        /// <summary>
        /// Runs Start once on each behaviour in the world that has not started yet.
        /// </summary>
        public static void RunFrame()
        {
            foreach (var behaviour in FindObjectsOfType<MonoBehaviour>().Where(b => !b.m_started))
            {
                behaviour.m_started = true;
                behaviour.Run("Start");
            }
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        public readonly Transform transform = new Transform();

        public GameObject(string name)
        {
            this.name = name;
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            m_components.Add(component);
            (component as MonoBehaviour)?.Run("Awake");
            return component;
        }

        public T GetComponent<T>() where T : Component
        {
            return m_components.OfType<T>().FirstOrDefault();
        }

        /// <summary>
        /// Objects here have no children, so this returns the object's own components.
        /// </summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component
        {
            return m_components.OfType<T>().ToArray();
        }

        internal GameObject Copy()
        {
            var copy = new GameObject(name);
            foreach (var component in m_components)
            {
                var clone = component.Copy();
                clone.gameObject = copy;
                copy.m_components.Add(clone);
            }
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public T GetComponent<T>() where T : Component
        {
            return gameObject.GetComponent<T>();
        }

        internal virtual Component Copy()
        {
            return (Component)MemberwiseClone();
        }
    }

    public class MonoBehaviour : Component
    {
        internal bool m_started;

        /// <summary>
        /// Unity finds Awake and Start by name, private or not.
        /// </summary>
        internal void Run(string message)
        {
            GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new System.Type[0], null)
                ?.Invoke(this, null);
        }
    }

    public sealed class Transform
    {
        public Vector3 position;

        /// <summary>
        /// Nothing here is rotated, so every object faces along z.
        /// </summary>
        public Vector3 forward => new Vector3(0f, 0f, 1f);
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 up => new Vector3(0f, 1f, 0f);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);

        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
    }

    public struct Quaternion
    {
        public static Quaternion identity => new Quaternion();
    }

    public static class Mathf
    {
        public static int Min(int a, int b) => a < b ? a : b;

        public static int Max(int a, int b) => a > b ? a : b;
    }
}
