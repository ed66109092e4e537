// Stand-in for UnityEngine.Component, Behaviour and MonoBehaviour, with coroutines.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public Transform transform => gameObject.transform;
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public T GetComponentInParent<T>() => transform.GetComponentInParent<T>();

        public bool TryGetComponent<T>(out T component) => gameObject.TryGetComponent(out component);

        /// <summary>A copy is a new component: not yet started, and running none of the original's coroutines.</summary>
        internal Component Clone()
        {
            var copy = (Component)MemberwiseClone();
            if (copy is Behaviour behaviour) behaviour.started = false;
            if (copy is MonoBehaviour mono) mono.coroutines = new List<Coroutine>();
            return copy;
        }

        internal virtual void DestroyComponent()
        {
            if (destroyed) return;
            if (this is Behaviour) Messages.Send(this, "OnDestroy");
            destroyed = true;
            gameObject.components.Remove(this);
        }
    }

    public class Behaviour : Component
    {
        private bool isEnabled = true;
        internal bool started;

        public bool enabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled == value) return;
                isEnabled = value;
                if (gameObject != null && gameObject.activeInHierarchy) Messages.Send(this, value ? "OnEnable" : "OnDisable");
            }
        }

    }

    public class MonoBehaviour : Behaviour
    {
        internal List<Coroutine> coroutines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine(routine);
            coroutines.Add(coroutine);
            // Like Unity, a coroutine runs to its first yield at once.
            coroutine.MoveNext();
            if (coroutine.done) coroutines.Remove(coroutine);
            return coroutine;
        }

        public void StopCoroutine(Coroutine coroutine) => coroutines.Remove(coroutine);

        public void StopAllCoroutines() => coroutines.Clear();

        internal void StepCoroutines()
        {
            foreach (var coroutine in coroutines.ToArray())
            {
                if (!coroutines.Contains(coroutine)) continue;
                if (coroutine.MoveNext() && !coroutine.done) continue;
                coroutines.Remove(coroutine);
            }
        }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        private float waitUntil = -1f;
        internal bool done;

        internal Coroutine(IEnumerator routine) { stack.Push(routine); }

        /// <summary>Advances the coroutine by one frame; a WaitForSeconds holds it until its time has passed.</summary>
        internal bool MoveNext()
        {
            if (Time.time < waitUntil) return true;
            while (stack.Count > 0)
            {
                var top = stack.Peek();
                if (!top.MoveNext()) { stack.Pop(); continue; }
                switch (top.Current)
                {
                    case WaitForSeconds wait: waitUntil = Time.time + wait.seconds; return true;
                    case IEnumerator nested: stack.Push(nested); continue;
                    default: return true;
                }
            }
            done = true;
            return false;
        }
    }
}
