// Stand-in for UnityEngine.GameObject: a scene object holding components, with activation and lookup.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        private bool active = true;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            var transform = new Transform();
            Attach(transform);
            all.Add(this);
        }

        public Transform transform => (Transform)components[0];
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }
        public bool activeInHierarchy => active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public GameObject gameObject => this;

        public void SetActive(bool value)
        {
            if (active == value) return;
            active = value;
            foreach (var behaviour in transform.GetComponentsInChildren<Behaviour>(true))
                if (behaviour.enabled && behaviour.gameObject.activeInHierarchy == value)
                    Messages.Send(behaviour, value ? "OnEnable" : "OnDisable");
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type);
            Attach(component);
            if (activeInHierarchy) Wake(component);
            return component;
        }

        private void Attach(Component component)
        {
            component.gameObject = this;
            components.Add(component);
        }

        internal static void Wake(Component component)
        {
            Messages.Send(component, "Awake");
            if (component is Behaviour { enabled: true }) Messages.Send(component, "OnEnable");
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);
        public T GetComponentInChildren<T>() => transform.GetComponentInChildren<T>();
        public bool TryGetComponent<T>(out T component) => (component = GetComponent<T>()) != null;
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => transform.GetComponentsInChildren<T>(includeInactive);

        /// <summary>Finds an active object by its name, or by a path of names from a root object.</summary>
        public static GameObject Find(string name)
        {
            var parts = name.Split('/');
            foreach (var root in all.Where(g => g.transform.parent == null && g.name == parts[0] && g.activeInHierarchy))
            {
                var found = parts.Length == 1 ? root.transform : root.transform.Find(string.Join("/", parts.Skip(1)));
                if (found != null && found.gameObject.activeInHierarchy) return found.gameObject;
            }
            return all.FirstOrDefault(g => parts.Length == 1 && g.name == name && g.activeInHierarchy);
        }

        internal void DestroyTree()
        {
            foreach (Transform child in transform.children.ToArray()) child.gameObject.DestroyTree();
            transform.parent?.children.Remove(transform);
            foreach (var component in components.ToArray()) component.DestroyComponent();
            destroyed = true;
            all.Remove(this);
        }

        internal GameObject CopyTree(Transform parent, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(name) { hideFlags = hideFlags, tag = tag, layer = layer, active = active };
            map[this] = copy;
            map[transform] = copy.transform;
            copy.transform.localPosition = transform.localPosition;
            copy.transform.localEulerAngles = transform.localEulerAngles;
            if (parent != null) copy.transform.SetParent(parent, false);
            foreach (var component in components.Skip(1))
            {
                var clone = component.Clone();
                copy.Attach(clone);
                map[component] = clone;
            }
            foreach (Transform child in transform.children.ToArray()) child.gameObject.CopyTree(copy.transform, map);
            return copy;
        }

        internal void AwakeTree()
        {
            if (!activeInHierarchy) return;
            foreach (var component in components.Skip(1).ToArray()) Wake(component);
            foreach (Transform child in transform.children.ToArray()) child.gameObject.AwakeTree();
        }
    }
}
