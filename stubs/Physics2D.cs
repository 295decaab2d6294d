// Stand-in for Unity: plain 2D physics (bodies move by velocity; overlaps send trigger and collision messages).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Rigidbody2D : Component
    {
        public Vector2 linearVelocity { get; set; }
        public float angularVelocity { get; set; }

        // The body is where its transform is, so setting either one teleports it.
        public Vector2 position
        {
            get => transform.position;
            set => transform.position = new Vector3(value.x, value.y, transform.position.z);
        }

        public float rotation
        {
            get => transform.rotation.ZDegrees;
            set => transform.rotation = Quaternion.Euler(0f, 0f, value);
        }
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger { get; set; }

        public Rigidbody2D attachedRigidbody => owner?.GetComponentInParent<Rigidbody2D>();

        /// <summary>
        /// Collider offsets are not modelled: each shape is centred on its transform, whereas Unity
        /// shifts it by the collider's offset.
        /// </summary>
        internal Vector2 Center => transform.position;

        internal Vector2 Scale
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return new Vector2(Math.Abs(s.x), Math.Abs(s.y));
            }
        }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;

        internal float WorldRadius => radius * Math.Max(Scale.x, Scale.y);
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;

        internal Vector2 HalfExtents => new Vector2(size.x * Scale.x * 0.5f, size.y * Scale.y * 0.5f);
    }

    public class Collision2D
    {
        public Collider2D collider { get; internal set; }
        public Collider2D otherCollider { get; internal set; }
    }

    internal static class Physics2DWorld
    {
        private static readonly List<Rigidbody2D> bodies = new List<Rigidbody2D>();
        private static readonly List<Collider2D> colliders = new List<Collider2D>();
        // Pairs touching after the last step, keyed with the lower instance id first; the value is "trigger".
        private static readonly Dictionary<(Collider2D, Collider2D), bool> touching = new Dictionary<(Collider2D, Collider2D), bool>();

        internal static void Register(Component c)
        {
            if (c is Rigidbody2D body)
            {
                bodies.Add(body);
            }
            else if (c is Collider2D col)
            {
                colliders.Add(col);
            }
        }

        internal static void Clear()
        {
            bodies.Clear();
            colliders.Clear();
            touching.Clear();
        }

        private static bool Live(Collider2D c) => !c.destroyed && c.enabled && c.owner.activeInHierarchy;

        // Ends the contacts of colliders that were disabled, deactivated or destroyed.
        internal static void Prune()
        {
            foreach (var pair in new List<(Collider2D, Collider2D)>(touching.Keys))
            {
                if (touching.TryGetValue(pair, out bool trigger) && (!Live(pair.Item1) || !Live(pair.Item2)))
                {
                    touching.Remove(pair);
                    if (trigger)
                    {
                        Deliver(pair.Item1, "OnTriggerExit2D", pair.Item2);
                        Deliver(pair.Item2, "OnTriggerExit2D", pair.Item1);
                    }
                }
            }
        }

        internal static void Step(float dt)
        {
            bodies.RemoveAll(b => b.destroyed);
            colliders.RemoveAll(c => c.destroyed);
            // Positions and rotations change only by velocity here. No gravity is applied, and
            // solid colliders never push each other apart. In Unity, a dynamic body falls by its
            // gravity scale and is blocked by non-trigger colliders.
            foreach (Rigidbody2D body in bodies.ToArray())
            {
                if (body.owner.activeInHierarchy && !body.destroyed)
                {
                    if (body.linearVelocity != Vector2.zero)
                    {
                        body.position += body.linearVelocity * dt;
                    }
                    if (body.angularVelocity != 0f)
                    {
                        body.rotation += body.angularVelocity * dt;
                    }
                }
            }
            Prune();

            var live = colliders.FindAll(Live);
            var now = new List<(Collider2D, Collider2D)>();
            for (int i = 0; i < live.Count; i++)
            {
                for (int j = i + 1; j < live.Count; j++)
                {
                    Collider2D a = live[i];
                    Collider2D b = live[j];
                    Rigidbody2D ra = a.attachedRigidbody;
                    Rigidbody2D rb = b.attachedRigidbody;
                    if ((ra != null || rb != null) && ra != rb && Overlap(a, b))
                    {
                        now.Add(a.GetInstanceID() < b.GetInstanceID() ? (a, b) : (b, a));
                    }
                }
            }

            foreach (var pair in new List<(Collider2D, Collider2D)>(touching.Keys))
            {
                if (!now.Contains(pair) && touching.TryGetValue(pair, out bool trigger))
                {
                    touching.Remove(pair);
                    if (trigger)
                    {
                        Deliver(pair.Item1, "OnTriggerExit2D", pair.Item2);
                        Deliver(pair.Item2, "OnTriggerExit2D", pair.Item1);
                    }
                }
            }

            foreach (var pair in now)
            {
                (Collider2D a, Collider2D b) = pair;
                if (!Live(a) || !Live(b))
                {
                    continue;
                }
                bool trigger = a.isTrigger || b.isTrigger;
                bool was = touching.ContainsKey(pair);
                touching[pair] = trigger;
                // A solid contact gets OnCollisionStay2D on every step, including its first, and
                // never gets OnCollisionEnter2D or OnCollisionExit2D. Unity sends Enter when the
                // contact begins, Stay while it lasts and Exit when it ends.
                if (!trigger)
                {
                    Deliver(a, "OnCollisionStay2D", new Collision2D { collider = b, otherCollider = a });
                    if (touching.ContainsKey(pair))
                    {
                        Deliver(b, "OnCollisionStay2D", new Collision2D { collider = a, otherCollider = b });
                    }
                    continue;
                }
                string message = was ? "OnTriggerStay2D" : "OnTriggerEnter2D";
                Deliver(a, message, b);
                // A handler may have ended the contact (for example by deactivating its object).
                if (touching.ContainsKey(pair))
                {
                    Deliver(b, message, a);
                }
            }
        }

        // To every script on the collider's object and on its body's object, enabled or not, as Unity does.
        private static void Deliver(Collider2D own, string message, object arg)
        {
            var targets = new List<GameObject> { own.owner };
            Rigidbody2D body = own.attachedRigidbody;
            if (body != null && body.owner != own.owner)
            {
                targets.Add(body.owner);
            }
            foreach (GameObject go in targets)
            {
                foreach (Component c in go.components.ToArray())
                {
                    if (c is MonoBehaviour mb && !mb.destroyed)
                    {
                        Engine.Send(mb, message, arg);
                    }
                }
            }
        }

        private static bool Overlap(Collider2D a, Collider2D b)
        {
            if (a is CircleCollider2D ca && b is CircleCollider2D cb)
            {
                float sum = ca.WorldRadius + cb.WorldRadius;
                return (ca.Center - cb.Center).sqrMagnitude < sum * sum;
            }
            if (a is BoxCollider2D ba && b is BoxCollider2D bb)
            {
                // Boxes stay axis-aligned whatever the transform's rotation, unlike Unity, which
                // turns a box collider with its object.
                Vector2 d = ba.Center - bb.Center;
                Vector2 h = ba.HalfExtents + bb.HalfExtents;
                return Math.Abs(d.x) < h.x && Math.Abs(d.y) < h.y;
            }
            CircleCollider2D circle = a as CircleCollider2D ?? b as CircleCollider2D;
            BoxCollider2D box = a as BoxCollider2D ?? b as BoxCollider2D;
            if (circle is null || box is null)
            {
                return false;
            }
            Vector2 c = circle.Center;
            Vector2 bc = box.Center;
            Vector2 half = box.HalfExtents;
            var closest = new Vector2(Mathf.Clamp(c.x, bc.x - half.x, bc.x + half.x), Mathf.Clamp(c.y, bc.y - half.y, bc.y + half.y));
            float r = circle.WorldRadius;
            return (c - closest).sqrMagnitude < r * r;
        }
    }
}
