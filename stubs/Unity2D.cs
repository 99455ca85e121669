// Stand-in for Unity's 2D physics, the host's, which does not run here: axis-aligned box colliders,
// gravity and velocity for bodies, and landing on top of a solid box. No other contact is solved.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct LayerMask
    {
        public int value;
        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new() { value = value };
    }

    public enum RigidbodyType2D { Dynamic, Kinematic, Static }

    public class Rigidbody2D : Component
    {
        public Vector2 linearVelocity;
        public RigidbodyType2D bodyType;
        public float gravityScale = 1f;
    }

    public class Collider2D : Behaviour { public bool isTrigger; }
    public class BoxCollider2D : Collider2D { public Vector2 size = new(1, 1); }

    // Holds the wind's settings only: no force is applied.
    public class AreaEffector2D : Behaviour { public float forceAngle, forceMagnitude; }

    public static class Physics2D
    {
        public static Vector2 gravity = new(0, -9.81f);

        public static Collider2D OverlapBox(Vector2 point, Vector2 size, float angle, int layerMask) =>
            Boxes().FirstOrDefault(b => (layerMask & 1 << b.gameObject.layer) != 0 && Overlap(b, point, size));

        static IEnumerable<BoxCollider2D> Boxes() => Engine.objects.ToArray().SelectMany(o => o.GetComponents<BoxCollider2D>()).Where(b => b.enabled);

        static bool Overlap(BoxCollider2D b, Vector2 point, Vector2 size)
        {
            Vector2 c = b.transform.position;
            return Near(c.x, point.x, b.size.x + size.x) && Near(c.y, point.y, b.size.y + size.y);
        }

        // Whether two boxes whose sizes add up to span overlap along one axis.
        static bool Near(float a, float b, float span) => Math.Abs(a - b) * 2 < span;

        // Runs after the FixedUpdates of each step.
        internal static void Step(float dt)
        {
            foreach (var body in Engine.objects.ToArray().SelectMany(o => o.GetComponents<Rigidbody2D>()))
            {
                if (body.bodyType == RigidbodyType2D.Static) continue;
                bool dynamic = body.bodyType == RigidbodyType2D.Dynamic;
                if (dynamic) body.linearVelocity += gravity * (body.gravityScale * dt);
                var t = body.transform;
                var box = body.GetComponent<BoxCollider2D>();
                float half = box ? box.size.y / 2 : 0, bottom = t.position.y - half;
                t.localPosition += (Vector3)(body.linearVelocity * dt);
                if (!dynamic || !box || box.isTrigger || body.linearVelocity.y >= 0) continue;

                // A falling body stops on top of the first solid box that it passed into.
                var floor = Boxes().FirstOrDefault(b => b.gameObject != body.gameObject && !b.isTrigger
                    && Near(b.transform.position.x, t.position.x, b.size.x + box.size.x)
                    && bottom >= Top(b) - 0.01f && t.position.y - half < Top(b));
                if (!floor) continue;
                t.localPosition += new Vector3(0, Top(floor) - (t.position.y - half), 0);
                body.linearVelocity = new Vector2(body.linearVelocity.x, 0);
            }
        }

        static float Top(BoxCollider2D b) => b.transform.position.y + b.size.y / 2;
    }
}
