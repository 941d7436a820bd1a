// Stand-in for the Unity engine (UnityEngine): objects, components, transforms and the camera,
// with only the members that the game's scripts and the example call. See README.md.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }

        /// <summary>
        /// Clones the object with its children and components; references inside the original
        /// point at their copies.
        /// </summary>
        public static T Instantiate<T>(T original) where T : Object
        {
            GameObject source = original as GameObject ?? ((Component)(Object)original).gameObject;
            var copies = new Dictionary<Object, Object>();
            GameObject copy = source.Clone(null, copies);
            copy.name = source.name + "(Clone)";
            foreach (Object clone in copies.Values)
            {
                for (System.Type type = clone.GetType(); type != typeof(Object); type = type.BaseType)
                {
                    foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (field.GetValue(clone) is Object value && copies.TryGetValue(value, out Object mapped))
                            field.SetValue(clone, mapped);
                    }
                }
            }
            foreach (MonoBehaviour behaviour in copies.Values.OfType<MonoBehaviour>())
            {
                if (behaviour.gameObject.activeInHierarchy) PlayerLoop.Call(behaviour, "Awake");
            }
            return (T)copies[original];
        }

        /// <summary>
        /// Takes the object and its children out of the scene.
        /// </summary>
        public static void Destroy(GameObject gameObject)
        {
            // Removal happens at once here, while Unity destroys at the end of the frame. Object
            // has no == overload, so a destroyed object still compares non-null, unlike in Unity.
            PlayerLoop.objects.Remove(gameObject);
            foreach (Transform child in gameObject.transform.children) Destroy(child.gameObject);
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return PlayerLoop.objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components).OfType<T>().ToArray();
        }

        internal Object Copy()
        {
            return (Object)MemberwiseClone();
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        private bool active = true;

        public GameObject(string name = "New Game Object")
        {
            this.name = name;
            transform = AddComponent<Transform>();
            PlayerLoop.objects.Add(this);
        }

        public Transform transform { get; }
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            // Only the flag changes. Unlike Unity, activating an object does not run Awake for
            // behaviours added while it was inactive, and OnEnable and OnDisable are never sent.
            active = value;
        }

        /// <summary>
        /// Awake runs at once when the object is active.
        /// </summary>
        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            components.Add(component);
            if (component is MonoBehaviour behaviour && activeInHierarchy) PlayerLoop.Call(behaviour, "Awake");
            return component;
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        public T[] GetComponentsInChildren<T>()
        {
            return components.OfType<T>().Concat(transform.children.SelectMany(child => child.gameObject.GetComponentsInChildren<T>())).ToArray();
        }

        internal GameObject Clone(Transform parent, Dictionary<Object, Object> copies)
        {
            var copy = new GameObject(name) { active = active };
            copies[this] = copy;
            copies[transform] = copy.transform;
            copy.transform.SetParent(parent);
            copy.transform.localPosition = transform.localPosition;
            copy.transform.localScale = transform.localScale;
            foreach (Component component in components.Where(c => c != transform))
            {
                Object clone = component.Copy();
                copies[component] = clone;
                copy.components.Add((Component)clone);
            }
            foreach (Transform child in transform.children) child.gameObject.Clone(copy.transform, copies);
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }
    }

    /// <summary>
    /// World position is the parent's position plus localPosition; no rotation.
    /// </summary>
    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();

        public Transform parent { get; private set; }
        public Vector3 localPosition { get; set; }
        public Vector3 localScale { get; set; } = Vector3.one;

        public Vector3 position
        {
            get { return parent == null ? localPosition : parent.position + localPosition; }
            set { localPosition = parent == null ? value : value - parent.position; }
        }

        public Vector3 lossyScale => parent == null ? localScale : Vector3.Scale(parent.lossyScale, localScale);

        /// <summary>
        /// Keeps the world position, as Unity does by default.
        /// </summary>
        public void SetParent(Transform newParent)
        {
            Vector3 world = position;
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
            position = world;
        }
    }

    public class Camera : Component
    {
        public float orthographicSize { get; set; }
        public float aspect { get; set; }

        /// <summary>
        /// Any active camera qualifies here. Unity's Camera.main returns the first enabled camera
        /// tagged MainCamera.
        /// </summary>
        public static Camera main => FindObjectsOfType<Camera>().FirstOrDefault();
    }

    public class ScriptableObject : Object
    {
    }
}
