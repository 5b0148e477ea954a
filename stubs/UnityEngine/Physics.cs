// Stands in for Unity's physics: box colliders, trigger messages (sent by Engine.cs) and
// SphereCastAll over the colliders' bounds.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool isTrigger;

        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = new Vector3(1f, 1f, 1f);

        /// <summary>
        /// Rotation and scale are ignored here, unlike Unity, whose box collider bounds follow
        /// both.
        /// </summary>
        public override Bounds bounds => new Bounds(transform.position + center, size);
    }

    public struct RaycastHit
    {
        public Collider collider;
        public float distance;
    }

    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public static class Physics
    {
        // The active colliders on the mask's layers whose bounds, grown by radius, the segment
        // crosses, nearest first.
        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            foreach (Collider c in Object.FindObjectsByType<Collider>(FindObjectsSortMode.None))
            {
                if ((layerMask & (1 << c.gameObject.layer)) == 0 || (c.isTrigger && queryTriggerInteraction == QueryTriggerInteraction.Ignore))
                    continue;
                Bounds b = c.bounds;
                // The sphere becomes the box grown by the radius on each side, so its corners
                // reach farther than Unity's real sphere sweep.
                b.size += new Vector3(2f, 2f, 2f) * radius;
                float enter = 0f, exit = maxDistance;
                float[] from = { origin.x, origin.y, origin.z }, dir = { direction.x, direction.y, direction.z };
                float[] min = { b.min.x, b.min.y, b.min.z }, max = { b.max.x, b.max.y, b.max.z };
                for (int axis = 0; axis < 3 && enter <= exit; axis++)
                {
                    if (Math.Abs(dir[axis]) < 1e-6f)
                    {
                        if (from[axis] < min[axis] || from[axis] > max[axis])
                            exit = -1f;
                        continue;
                    }
                    float t1 = (min[axis] - from[axis]) / dir[axis], t2 = (max[axis] - from[axis]) / dir[axis];
                    enter = Math.Max(enter, Math.Min(t1, t2));
                    exit = Math.Min(exit, Math.Max(t1, t2));
                }
                if (enter <= exit)
                    hits.Add(new RaycastHit { collider = c, distance = enter });
            }
            return hits.OrderBy(h => h.distance).ToArray();
        }
    }
}
