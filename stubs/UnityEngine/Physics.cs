// Stand-in for the Unity engine: plain physics. Colliders are boxes, taken as the axis-aligned box
// around their turned shape; bodies fall, move by their velocity and stop where they meet another box.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
    public struct ContactPoint {
        public Vector3 point;
        public Collider otherCollider;
    }

    public class Collision {
        public ContactPoint[] contacts;
        public Vector3 impactForceSum;
    }

    /// <summary>
    /// Only point, collider and rigidbody are kept here; Unity's RaycastHit also gives distance and
    /// normal, which this stub never fills.
    /// </summary>
    public struct RaycastHit {
        public Vector3 point;
        public Collider collider;
        public Rigidbody rigidbody;
    }

    public static class Physics {
        const float EPSILON = 0.0001f;
        public static Vector3 gravity = new Vector3(0, -9.81f, 0);
        static HashSet<Tuple<Collider, Collider>> touching = new HashSet<Tuple<Collider, Collider>>();

        static IEnumerable<BoxCollider> Colliders() {
            return Engine.SceneObjects().SelectMany(g => g.components.OfType<BoxCollider>()).Where(c => c.enabled && !c.destroyed);
        }

        /// <summary>
        /// Unity tests a turned box in its true orientation, but here it counts as the axis-aligned
        /// box around it, so a turned box is larger: a 1 by 1 square turned 45 degrees spans about
        /// 1.41 on both x and y.
        /// </summary>
        static void Box(BoxCollider c, out Vector3 min, out Vector3 max) {
            Transform t = c.transform;
            Vector3 center = t.TransformPoint(c.center), half = Vector3.Scale(t.lossyScale, c.size) / 2;
            Vector3 ax = t.rotation * new Vector3(half.x, 0, 0), ay = t.rotation * new Vector3(0, half.y, 0), az = t.rotation * new Vector3(0, 0, half.z);
            Vector3 extent = new Vector3(Math.Abs(ax.x) + Math.Abs(ay.x) + Math.Abs(az.x),
                Math.Abs(ax.y) + Math.Abs(ay.y) + Math.Abs(az.y), Math.Abs(ax.z) + Math.Abs(ay.z) + Math.Abs(az.z));
            min = center - extent;
            max = center + extent;
        }

        static Rigidbody BodyOf(Collider c) {
            Rigidbody body = c.rigidbody;
            Transform parent = c.transform.parent;
            return body == null && parent != null ? parent.rigidbody : body;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit) {
            hit = new RaycastHit();
            Vector3 d = direction.normalized;
            float best = float.PositiveInfinity;
            foreach (BoxCollider c in Colliders()) {
                Vector3 min, max;
                Box(c, out min, out max);
                float near = 0, far = float.PositiveInfinity;
                bool inside = true, missed = false;
                for (int i = 0; i < 3 && !missed; i++) {
                    float o = Axis(origin, i), v = Axis(d, i), lo = Axis(min, i), hi = Axis(max, i);
                    inside &= o > lo && o < hi;
                    if (Math.Abs(v) < 1e-9) {
                        missed = o < lo || o > hi;
                        continue;
                    }
                    float t1 = (lo - o) / v, t2 = (hi - o) / v;
                    near = Math.Max(near, Math.Min(t1, t2));
                    far = Math.Min(far, Math.Max(t1, t2));
                    missed = near > far;
                }
                if (!missed && !inside && near < best) {
                    best = near;
                    hit.point = origin + d * near;
                    hit.collider = c;
                    hit.rigidbody = BodyOf(c);
                }
            }
            return !float.IsPositiveInfinity(best);
        }

        static float Axis(Vector3 v, int i) { return i == 0 ? v.x : i == 1 ? v.y : v.z; }

        static bool Overlap(Vector3 a_min, Vector3 a_max, Vector3 b_min, Vector3 b_max) {
            for (int i = 0; i < 3; i++)
                if (Axis(a_min, i) >= Axis(b_max, i) - EPSILON || Axis(a_max, i) <= Axis(b_min, i) + EPSILON)
                    return false;
            return true;
        }

        // One plain step: each free body falls and moves, or moves up to the first box it meets and stops.
        internal static void Step(float dt) {
            List<BoxCollider> colliders = Colliders().ToList();
            var now_touching = new HashSet<Tuple<Collider, Collider>>();
            foreach (BoxCollider own in colliders) {
                Rigidbody body = own.rigidbody;
                if (body == null || body.isKinematic || own.destroyed || !own.enabled) continue;
                body.velocity += gravity * dt;
                Vector3 move = body.velocity * dt, min, max;
                Box(own, out min, out max);
                // a box it already overlaps, as where it was made, does not hold it
                BoxCollider other = null;
                float part = float.PositiveInfinity;
                foreach (BoxCollider box in colliders) {
                    if (box.gameObject == own.gameObject || !box.enabled || box.destroyed) continue;
                    float meets = Meets(box, min, max, move);
                    if (meets < part) {
                        part = meets;
                        other = box;
                    }
                }
                if (other == null) {
                    own.transform.position += move;
                    continue;
                }
                own.transform.position += move * part;
                var pair = Tuple.Create<Collider, Collider>(own, other);
                now_touching.Add(pair);
                Rigidbody other_body = BodyOf(other);
                Vector3 impact = (body.velocity - (other_body != null ? other_body.velocity : Vector3.zero)) * body.mass;
                // The body loses all its velocity on contact, unlike Unity, which removes only the
                // motion into the surface and can make it bounce.
                body.velocity = Vector3.zero;
                if (touching.Contains(pair)) continue;
                Vector3 o_min, o_max, c = (min + max) / 2;
                Box(other, out o_min, out o_max);
                Vector3 point = new Vector3(Mathf.Clamp(c.x, o_min.x, o_max.x), Mathf.Clamp(c.y, o_min.y, o_max.y), Mathf.Clamp(c.z, o_min.z, o_max.z));
                // Only OnCollisionEnter is sent, once while a pair stays in contact; Unity also
                // sends OnCollisionStay and OnCollisionExit.
                Engine.SendToObject(own.gameObject, "OnCollisionEnter", Contact(point, other, impact));
                Engine.SendToObject(other.gameObject, "OnCollisionEnter", Contact(point, own, impact));
            }
            touching = now_touching;
        }

        // The part of the move (0 to 1) made before the body's box meets the collider's box; infinity
        // when the move would not overlap that box, or the body overlaps it already.
        static float Meets(BoxCollider c, Vector3 min, Vector3 max, Vector3 move) {
            Vector3 c_min, c_max;
            Box(c, out c_min, out c_max);
            if (!Overlap(min + move, max + move, c_min, c_max) || Overlap(min, max, c_min, c_max)) return float.PositiveInfinity;
            float part = 0;
            for (int i = 0; i < 3; i++) {
                // the gap on an axis where they are apart closes after this part of the move
                float m = Axis(move, i);
                if (m > 0) part = Math.Max(part, (Axis(c_min, i) - Axis(max, i)) / m);
                if (m < 0) part = Math.Max(part, (Axis(c_max, i) - Axis(min, i)) / m);
            }
            return Math.Min(part, 1);
        }

        static Collision Contact(Vector3 point, Collider other, Vector3 impact) {
            return new Collision { contacts = new[] { new ContactPoint { point = point, otherCollider = other } }, impactForceSum = impact };
        }
    }
}
