// Stand-in for Unity's ParticleSystem: emission state and the collision and trigger modules.
namespace UnityEngine
{
    public enum ParticleSystemColliderQueryMode { Disabled, One, All }

    public enum ParticleSystemOverlapAction { Ignore, Kill, Callback }

    public struct LayerMask
    {
        public int value;
        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
    }

    public class ParticleSystem : Component
    {
        private readonly CollisionState collisionState = new CollisionState();
        private readonly TriggerState triggerState = new TriggerState();
        /// <summary>
        /// Settable here and tied to nothing, whereas Unity's isEmitting is read-only and follows
        /// Play and Stop.
        /// </summary>
        public bool isEmitting { get; set; }
        public CollisionModule collision => new CollisionModule(collisionState);
        public TriggerModule trigger => new TriggerModule(triggerState);

        internal class CollisionState { public bool enabled; public LayerMask collidesWith; public float lifetimeLoss; }

        internal class TriggerState
        {
            public bool enabled;
            public ParticleSystemColliderQueryMode colliderQueryMode;
            public ParticleSystemOverlapAction enter, exit, inside;
        }

        /// <summary>Like Unity's modules, a copy of this struct writes through to its system.</summary>
        public struct CollisionModule
        {
            private readonly CollisionState state;
            internal CollisionModule(CollisionState state) { this.state = state; }
            public bool enabled { get => state.enabled; set => state.enabled = value; }
            public LayerMask collidesWith { get => state.collidesWith; set => state.collidesWith = value; }
            public float lifetimeLoss { get => state.lifetimeLoss; set => state.lifetimeLoss = value; }
        }

        public struct TriggerModule
        {
            private readonly TriggerState state;
            internal TriggerModule(TriggerState state) { this.state = state; }
            public bool enabled { get => state.enabled; set => state.enabled = value; }
            public ParticleSystemColliderQueryMode colliderQueryMode { get => state.colliderQueryMode; set => state.colliderQueryMode = value; }
            public ParticleSystemOverlapAction enter { get => state.enter; set => state.enter = value; }
            public ParticleSystemOverlapAction exit { get => state.exit; set => state.exit = value; }
            public ParticleSystemOverlapAction inside { get => state.inside; set => state.inside = value; }
        }
    }
}
