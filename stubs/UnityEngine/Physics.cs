// Stand-in for the Unity engine's physics (PhysX): every enabled collider is a sphere round its transform; queries,
// trigger and collision messages, CharacterController.Move and Rigidbody forces. Plain, not the engine.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }

    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
        public Vector3 center;
        internal virtual float Radius { get { return 0.5f; } }
        internal Vector3 WorldCenter { get { return transform.position + transform.rotation * center; } }
    }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;
        internal override float Radius { get { return radius; } }
    }

    public class BoxCollider : Collider
    {
        public Vector3 size = new Vector3(1f, 1f, 1f);
        /// <summary>
        /// Every box is treated as a sphere of half its longest side, so a size of (1, 2, 4) gives
        /// a radius of 2.
        /// </summary>
        internal override float Radius { get { return Mathf.Max(size.x, Mathf.Max(size.y, size.z)) / 2f; } }
    }

    public class CharacterController : Collider
    {
        public float radius = 0.5f;
        internal override float Radius { get { return radius; } }

        /// <summary>
        /// This only moves the transform, with no sliding or blocking by other colliders, where
        /// Unity's Move resolves collisions and returns CollisionFlags.
        /// </summary>
        public void Move(Vector3 motion) { transform.position += motion; }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public float mass = 1f;
        public bool useGravity = true;
        public bool isKinematic;

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            float dt = mode == ForceMode.Force || mode == ForceMode.Acceleration ? Time.deltaTime : 1f;
            float m = mode == ForceMode.Force || mode == ForceMode.Impulse ? mass : 1f;
            // Velocity changes at once rather than at the next physics step. For example, Force
            // mode with a force of 10, a mass of 2 and a deltaTime of 0.02 adds 10 × 0.02 / 2 =
            // 0.1.
            velocity += force * (dt / m);
        }
    }

    public class Collision
    {
        public Collider collider;
        public GameObject gameObject { get { return collider.gameObject; } }
        public Transform transform { get { return collider.transform; } }
    }

    public struct RaycastHit
    {
        public Collider collider;
        public Vector3 point;
        public float distance;
        public Transform transform { get { return collider.transform; } }
    }

    public static class Physics
    {
        static readonly Vector3 gravity = new Vector3(0f, -9.81f, 0f);
        internal static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        static List<Collider> Colliders(int layerMask)
        {
            return Engine.LiveObjects().Where(go => go.activeInHierarchy && (layerMask & (1 << go.layer)) != 0)
                .SelectMany(go => go.GetComponents<Collider>()).Where(c => c.enabled).ToList();
        }

        public static bool CheckSphere(Vector3 position, float radius, int layerMask = -1)
        {
            return OverlapSphere(position, radius, layerMask).Length > 0;
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = -1)
        {
            return Colliders(layerMask).Where(c => Vector3.Distance(c.WorldCenter, position) <= radius + c.Radius).ToArray();
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = -1)
        {
            return Raycast(origin, direction, out RaycastHit hit, maxDistance, layerMask);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = -1)
        {
            hitInfo = default(RaycastHit);
            Vector3 dir = direction.normalized;
            float best = maxDistance;
            foreach (var c in Colliders(layerMask))
            {
                Vector3 toCenter = c.WorldCenter - origin;
                float along = Vector3.Dot(toCenter, dir);
                float off2 = toCenter.sqrMagnitude - along * along;
                float r2 = c.Radius * c.Radius;
                if (off2 > r2) continue;
                float d = along - Mathf.Sqrt(r2 - off2);
                // An origin inside a sphere hits it at distance 0, whereas Unity's raycast does
                // not hit a collider that the ray starts inside.
                if (d < 0f) d = along + Mathf.Sqrt(r2 - off2) >= 0f ? 0f : -1f;
                if (d < 0f || d > best) continue;
                best = d;
                hitInfo = new RaycastHit { collider = c, distance = d, point = origin + dir * d };
            }
            return hitInfo.collider != null;
        }

        static bool Related(Collider a, Collider b)
        {
            return a.transform.IsChildOf(b.transform) || b.transform.IsChildOf(a.transform);
        }

        internal static void Step(float dt)
        {
            var all = Colliders(-1);
            foreach (var body in Engine.LiveObjects().Where(go => go.activeInHierarchy).Select(go => go.GetComponent<Rigidbody>()).Where(r => r != null && !r.isKinematic))
            {
                Collider own = body.GetComponent<Collider>();
                bool supported = own != null && all.Any(c => c != own && !c.isTrigger && !Related(c, own) && Overlap(c, own));
                if (body.useGravity && !supported) body.velocity += gravity * dt;
                body.transform.position += body.velocity * dt;
            }

            var now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < all.Count; i++)
            {
                for (int j = i + 1; j < all.Count; j++)
                {
                    if (!Related(all[i], all[j]) && Overlap(all[i], all[j])) now.Add((all[i], all[j]));
                }
            }
            // Any overlapping pair gets messages, even with no Rigidbody on either side, which
            // Unity requires. Solid pairs get only OnCollisionEnter, never OnCollisionStay or
            // OnCollisionExit.
            foreach (var (a, b) in now)
            {
                bool trigger = a.isTrigger || b.isTrigger;
                bool was = touching.Contains((a, b));
                if (trigger) Send(a, b, was ? "OnTriggerStay" : "OnTriggerEnter");
                else if (!was) { a.gameObject.SendMessage("OnCollisionEnter", new Collision { collider = b }, SendMessageOptions.DontRequireReceiver); b.gameObject.SendMessage("OnCollisionEnter", new Collision { collider = a }, SendMessageOptions.DontRequireReceiver); }
            }
            foreach (var (a, b) in touching.Where(p => !now.Contains(p) && p.Item1 && p.Item2 && (p.Item1.isTrigger || p.Item2.isTrigger)).ToList())
            {
                Send(a, b, "OnTriggerExit");
            }
            touching = now;
        }

        static bool Overlap(Collider a, Collider b)
        {
            return Vector3.Distance(a.WorldCenter, b.WorldCenter) <= a.Radius + b.Radius;
        }

        static void Send(Collider a, Collider b, string message)
        {
            if (a && b && a.gameObject.live && b.gameObject.live)
            {
                a.gameObject.SendMessage(message, b, SendMessageOptions.DontRequireReceiver);
                b.gameObject.SendMessage(message, a, SendMessageOptions.DontRequireReceiver);
            }
        }
    }
}
