// Stand-in for Unity's physics: colliders as axis-aligned boxes, trigger messages, line and ray casts.
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public class Collider : Component
    {
        private bool isEnabled = true;
        public bool enabled { get => isEnabled; set => isEnabled = value; }
        public bool isTrigger { get; set; }
        /// <summary>
        /// Colliders here are unrotated boxes of this size centred on the transform, whatever shape
        /// the Unity collider type has.
        /// </summary>
        public Vector3 size { get; set; } = Vector3.one;

        internal bool Live => enabled && !destroyed && gameObject.activeInHierarchy;
        internal Vector3 min => transform.position - size / 2f;
        internal Vector3 max => transform.position + size / 2f;

        internal bool Overlaps(Collider other) =>
            min.x <= other.max.x && max.x >= other.min.x && min.y <= other.max.y && max.y >= other.min.y && min.z <= other.max.z && max.z >= other.min.z;

        /// <summary>The distance along the segment from a to b at which it enters this box, or null when it misses.</summary>
        internal float? Intersect(Vector3 a, Vector3 b)
        {
            // A segment starting inside the box hits at distance 0 here, whereas Unity's casts
            // miss a collider containing their origin.
            float enter = 0f, exit = 1f;
            float[] from = { a.x, a.y, a.z }, to = { b.x, b.y, b.z }, lo = { min.x, min.y, min.z }, hi = { max.x, max.y, max.z };
            for (var i = 0; i < 3; i++)
            {
                var d = to[i] - from[i];
                if (Mathf.Abs(d) < 1E-09f)
                {
                    if (from[i] < lo[i] || from[i] > hi[i]) return null;
                    continue;
                }
                float t1 = (lo[i] - from[i]) / d, t2 = (hi[i] - from[i]) / d;
                if (t1 > t2) (t1, t2) = (t2, t1);
                enter = System.Math.Max(enter, t1);
                exit = System.Math.Min(exit, t2);
                if (enter > exit) return null;
            }
            return enter * (b - a).magnitude;
        }
    }

    public class Rigidbody : Component
    {
        public bool isKinematic { get; set; }
    }

    public struct RaycastHit
    {
        public Collider collider { get; set; }
        public float distance { get; set; }
        public Transform transform => collider?.transform;
    }

    public struct Ray
    {
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction; }
    }

    public static class Physics
    {
        private static Collider[] Colliders(int layerMask, QueryTriggerInteraction query) =>
            Object.FindObjectsOfType<Collider>().Where(c => c.Live && (layerMask & (1 << c.gameObject.layer)) != 0 && !(c.isTrigger && query == QueryTriggerInteraction.Ignore)).ToArray();

        public static bool Linecast(Vector3 start, Vector3 end, int layerMask, QueryTriggerInteraction queryTriggerInteraction) =>
            Colliders(layerMask, queryTriggerInteraction).Any(c => c.Intersect(start, end) != null);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = default;
            var end = ray.origin + ray.direction.normalized * maxDistance;
            foreach (var collider in Colliders(layerMask, queryTriggerInteraction))
                if (collider.Intersect(ray.origin, end) is float distance && (hitInfo.collider == null || distance < hitInfo.distance))
                    hitInfo = new RaycastHit { collider = collider, distance = distance };
            return hitInfo.collider != null;
        }

        /// <summary>Sends OnTriggerStay to the behaviours of each trigger's object for every collider that overlaps it.</summary>
        internal static void SendTriggerMessages()
        {
            // Only the trigger's side gets OnTriggerStay, no Rigidbody is needed and disabled
            // behaviours are skipped; Unity messages both objects, needs a Rigidbody and reaches
            // disabled behaviours.
            var colliders = Object.FindObjectsOfType<Collider>().Where(c => c.Live).ToArray();
            foreach (var trigger in colliders.Where(c => c.isTrigger))
                foreach (var other in colliders.Where(c => c != trigger && c.gameObject != trigger.gameObject && c.Overlaps(trigger)))
                    foreach (var behaviour in trigger.gameObject.components.OfType<MonoBehaviour>().Where(b => b.enabled).ToArray())
                        Messages.Send(behaviour, "OnTriggerStay", other);
        }
    }
}
