// Stand-in for UnityEngine.Object: names, destruction with Unity's null semantics, and Instantiate.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum HideFlags { None = 0, HideAndDontSave = 61 }

    public class Object
    {
        private string objectName = "";
        public virtual string name { get => objectName; set => objectName = value; }
        public HideFlags hideFlags { get; set; }
        internal bool destroyed;

        public static implicit operator bool(Object obj) => !ReferenceEquals(obj, null) && !obj.destroyed;
        public static bool operator ==(Object a, Object b) => ReferenceEquals(a, b) || (!a && !b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object obj ? this == obj : other == null && !this;
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => name;

        /// <summary>
        /// Plain objects are marked destroyed at once here; Unity delays destruction until after
        /// the current Update loop.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (!obj) return;
            if (obj is GameObject gameObject) gameObject.DestroyTree();
            else if (obj is Component component) component.DestroyComponent();
            else obj.destroyed = true;
        }


        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);

        public static Object Instantiate(Object original)
        {
            if (original is Component component) return Instantiate(component.gameObject).GetComponent(component.GetType());
            if (original is not GameObject gameObject)
            {
                // Shallow: lists and other reference fields stay shared with the original, whereas
                // Unity copies serialized data.
                var copy = (Object)original.MemberwiseClone();
                copy.name = original.name + "(Clone)";
                return copy;
            }
            // Copies the hierarchy, then points the copies' references (and arrays of them) to objects inside it at their copies.
            var map = new Dictionary<Object, Object>();
            var root = gameObject.CopyTree(null, map);
            root.name = gameObject.name + "(Clone)";
            // Remaps any instance field, private ones too, but only Object values and Object
            // arrays, whereas Unity also remaps serialized lists.
            foreach (var copy in map.Values.OfType<Component>())
                for (var type = copy.GetType(); type != typeof(Component); type = type.BaseType)
                    foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (field.GetValue(copy) is Object value && map.TryGetValue(value, out var mapped))
                            field.SetValue(copy, mapped);
                        else if (field.GetValue(copy) is Object[] array)
                        {
                            var elements = (Object[])array.Clone();
                            for (var i = 0; i < elements.Length; i++)
                                if (elements[i] is not null && map.TryGetValue(elements[i], out var element)) elements[i] = element;
                            field.SetValue(copy, elements);
                        }
            root.AwakeTree();
            return root;
        }

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();

        public static T[] FindObjectsOfType<T>() where T : Object =>
            GameObject.all.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<T>().ToArray();
    }
}
