// Stand-in for Unity's physics (Rigidbody, Collider, Collision, SpringJoint, CharacterController, Physics): plain values, no simulation; forces change velocity by Unity's ForceMode maths.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode
    {
        Force = 0,
        Impulse = 1,
        VelocityChange = 2,
        Acceleration = 5
    }

    [System.Flags]
    public enum RigidbodyConstraints
    {
        None = 0,
        FreezeRotation = 112
    }

    [System.Flags]
    public enum CollisionFlags
    {
        None = 0
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public float mass { get; set; } = 1f;
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
        public RigidbodyConstraints constraints { get; set; }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic)
            {
                return;
            }
            velocity = velocity + VelocityDelta(force, mode);
        }

        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
        {
            // No torque from the lever arm: only the linear part is kept.
            AddForce(force, mode);
        }

        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic)
            {
                return;
            }
            // Inertia taken as the mass (no inertia tensor).
            angularVelocity = angularVelocity + VelocityDelta(torque, mode);
        }

        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier = 0f, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic)
            {
                return;
            }
            Vector3 centre = explosionPosition - upwardsModifier * Vector3.up;
            Vector3 away = transform.position - centre;
            float distance = away.magnitude;
            if (explosionRadius > 0f && distance > explosionRadius)
            {
                return;
            }
            float falloff = explosionRadius > 0f ? 1f - distance / explosionRadius : 1f;
            Vector3 direction = distance > 0.0001f ? away / distance : Vector3.up;
            AddForce(explosionForce * falloff * direction, mode);
        }

        public void MovePosition(Vector3 position)
        {
            // The transform moves at once, while Unity's Rigidbody.MovePosition takes effect in
            // the next physics step.
            transform.position = position;
        }

        public void MoveRotation(Quaternion rotation)
        {
            transform.rotation = rotation;
        }

        public Vector3 ClosestPointOnBounds(Vector3 position)
        {
            Collider[] colliders = GetComponentsInChildren<Collider>();
            if (colliders.Length == 0)
            {
                return transform.position;
            }
            Vector3 min;
            Vector3 max;
            colliders[0].GetWorldBox(out min, out max);
            for (int i = 1; i < colliders.Length; i++)
            {
                Vector3 otherMin;
                Vector3 otherMax;
                colliders[i].GetWorldBox(out otherMin, out otherMax);
                min = new Vector3(System.Math.Min(min.x, otherMin.x), System.Math.Min(min.y, otherMin.y), System.Math.Min(min.z, otherMin.z));
                max = new Vector3(System.Math.Max(max.x, otherMax.x), System.Math.Max(max.y, otherMax.y), System.Math.Max(max.z, otherMax.z));
            }
            return Collider.Clamp(position, min, max);
        }

        private Vector3 VelocityDelta(Vector3 amount, ForceMode mode)
        {
            // A mass of zero or less counts as 1 here, so a force or impulse on such a body never
            // divides by zero.
            float m = mass > 0f ? mass : 1f;
            switch (mode)
            {
                case ForceMode.Force:
                    // The change lands in velocity at the moment of the call, while Unity gathers
                    // added forces and applies them during the next physics step. For example,
                    // with mass 2 and fixedDeltaTime 0.02, a Force of (100, 0, 0) adds (1, 0, 0)
                    // at once, and an Impulse of the same size adds (50, 0, 0).
                    return amount * (Time.fixedDeltaTime / m);
                case ForceMode.Acceleration:
                    return amount * Time.fixedDeltaTime;
                case ForceMode.Impulse:
                    return amount / m;
                default:
                    return amount;
            }
        }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;

        // The Rigidbody on this object or the nearest parent, as in Unity.
        public Rigidbody attachedRigidbody
        {
            get { return GetComponentInParent<Rigidbody>(); }
        }

        public Vector3 ClosestPointOnBounds(Vector3 position)
        {
            Vector3 min;
            Vector3 max;
            GetWorldBox(out min, out max);
            return Clamp(position, min, max);
        }

        // The world-space box that bounds this collider (a point at the transform for the base class).
        internal virtual void GetWorldBox(out Vector3 min, out Vector3 max)
        {
            min = transform.position;
            max = transform.position;
        }

        internal void BoxAround(Vector3 localCenter, Vector3 localHalfSize, out Vector3 min, out Vector3 max)
        {
            Vector3 centre = transform.TransformPoint(localCenter);
            Vector3 scale = transform.lossyScale;
            Vector3 half = new Vector3(System.Math.Abs(localHalfSize.x * scale.x), System.Math.Abs(localHalfSize.y * scale.y), System.Math.Abs(localHalfSize.z * scale.z));
            min = centre - half;
            max = centre + half;
        }

        internal static Vector3 Clamp(Vector3 p, Vector3 min, Vector3 max)
        {
            return new Vector3(System.Math.Clamp(p.x, min.x, max.x), System.Math.Clamp(p.y, min.y, max.y), System.Math.Clamp(p.z, min.z, max.z));
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = new Vector3(1f, 1f, 1f);

        internal override void GetWorldBox(out Vector3 min, out Vector3 max)
        {
            BoxAround(center, size * 0.5f, out min, out max);
        }
    }

    public class CharacterController : Collider
    {
        // No collision: the transform moves by the whole vector.
        public CollisionFlags Move(Vector3 motion)
        {
            transform.position = transform.position + motion;
            return CollisionFlags.None;
        }
    }

    public struct ContactPoint
    {
        public Vector3 point { get; set; }
    }

    // Built by a test (no physics sends it): set the other body's collider and/or rigidbody.
    public class Collision
    {
        private GameObject otherObject;

        public Collider collider { get; set; }
        public Rigidbody rigidbody { get; set; }
        public Vector3 relativeVelocity { get; set; }
        public ContactPoint[] contacts { get; set; } = new ContactPoint[0];

        public GameObject gameObject
        {
            get
            {
                if (otherObject != null)
                {
                    return otherObject;
                }
                if (rigidbody != null)
                {
                    return rigidbody.gameObject;
                }
                return collider != null ? collider.gameObject : null;
            }
            set { otherObject = value; }
        }

        public Transform transform
        {
            get
            {
                GameObject go = gameObject;
                return go != null ? go.transform : null;
            }
        }
    }

    public class Joint : Component
    {
        public Rigidbody connectedBody { get; set; }
        public Vector3 anchor { get; set; }
        public Vector3 connectedAnchor { get; set; }
    }

    public class SpringJoint : Joint
    {
        public float spring { get; set; } = 10f;
    }

    public static class Physics
    {
        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

        // No collision world: the enabled colliders of active objects whose bounds the sphere touches.
        public static Collider[] OverlapSphere(Vector3 position, float radius)
        {
            List<Collider> hits = new List<Collider>();
            foreach (Collider collider in Object.FindObjectsOfType<Collider>())
            {
                if (!collider.enabled || !collider.gameObject.activeInHierarchy)
                {
                    continue;
                }
                if ((collider.ClosestPointOnBounds(position) - position).magnitude <= radius)
                {
                    hits.Add(collider);
                }
            }
            return hits.ToArray();
        }

        internal static void Reset()
        {
            gravity = new Vector3(0f, -9.81f, 0f);
        }
    }
}
