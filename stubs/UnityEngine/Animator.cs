// Stand-in for Unity's Animator: parameter values and per-layer states, taken from its controller.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }

    public class AnimatorControllerParameter
    {
        public string name { get; set; }
        public AnimatorControllerParameterType type { get; set; }
    }

    public struct AnimatorStateInfo
    {
        public int fullPathHash { get; internal set; }
        public float normalizedTime { get; internal set; }
    }

    public class RuntimeAnimatorController : Object
    {
        public AnimatorControllerParameter[] parameters = new AnimatorControllerParameter[0];
        public int layerCount = 1;
    }

    public class Animator : Behaviour
    {
        private RuntimeAnimatorController controller;
        private readonly Dictionary<int, object> values = new Dictionary<int, object>();
        private AnimatorStateInfo[] states = new AnimatorStateInfo[0];

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get => controller;
            set
            {
                // A new controller starts from its own defaults, as Unity rebinds the animator.
                controller = value;
                values.Clear();
                states = new AnimatorStateInfo[value == null ? 0 : value.layerCount];
            }
        }

        public AnimatorControllerParameter[] parameters => controller == null ? new AnimatorControllerParameter[0] : controller.parameters.ToArray();
        public int layerCount => states.Length;

        public static int StringToHash(string name)
        {
            unchecked
            {
                var hash = (int)2166136261;
                foreach (var c in name) hash = (hash ^ c) * 16777619;
                return hash;
            }
        }

        private T Get<T>(int id) => values.TryGetValue(id, out var value) ? (T)value : default;

        public float GetFloat(string name) => Get<float>(StringToHash(name));
        public int GetInteger(string name) => Get<int>(StringToHash(name));
        public bool GetBool(string name) => Get<bool>(StringToHash(name));
        public void SetFloat(string name, float value) => values[StringToHash(name)] = value;
        public void SetInteger(string name, int value) => values[StringToHash(name)] = value;
        public void SetBool(string name, bool value) => values[StringToHash(name)] = value;
        public void SetTrigger(string name) => values[StringToHash(name)] = true;
        public void ResetTrigger(string name) => ResetTrigger(StringToHash(name));
        public void ResetTrigger(int id) => values[id] = false;

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => states[layerIndex];

        public void Play(int stateNameHash, int layer, float normalizedTime) =>
            states[layer] = new AnimatorStateInfo { fullPathHash = stateNameHash, normalizedTime = normalizedTime };
    }
}
