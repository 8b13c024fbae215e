// Stand-in for the Unity engine's 2D physics (colliders, point tests and raycasts): only what the scripts use.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public abstract class Collider2D : Behaviour
    {
        public bool isTrigger;

        // World-space closed outlines of this collider.
        internal abstract List<Vector2[]> WorldPaths();

        // Even-odd rule over all outlines, or within 1e-4 of an edge.
        public bool OverlapPoint(Vector2 p)
        {
            bool inside = false;
            foreach (var path in WorldPaths())
                for (int i = 0, j = path.Length - 1; i < path.Length; j = i++)
                {
                    Vector2 a = path[j], b = path[i];
                    if (SegmentDistance(p, a, b) <= 1e-4) return true;
                    if ((a.y > p.y) != (b.y > p.y) &&
                        p.x < (double)(b.x - a.x) * (p.y - a.y) / (b.y - a.y) + a.x)
                        inside = !inside;
                }
            return inside;
        }

        static double SegmentDistance(Vector2 p, Vector2 a, Vector2 b)
        {
            double ex = b.x - a.x, ey = b.y - a.y, px = p.x - a.x, py = p.y - a.y;
            double len2 = ex * ex + ey * ey;
            double t = len2 > 0 ? Math.Clamp((px * ex + py * ey) / len2, 0, 1) : 0;
            double dx = px - t * ex, dy = py - t * ey;
            return Math.Sqrt(dx * dx + dy * dy);
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 offset;
        public Vector2 size = new Vector2(1, 1);

        internal override List<Vector2[]> WorldPaths()
        {
            float hx = size.x / 2, hy = size.y / 2;
            var local = new[] { new Vector2(-hx, -hy), new Vector2(hx, -hy), new Vector2(hx, hy), new Vector2(-hx, hy) };
            return new List<Vector2[]> { local.Select(c => (Vector2)transform.TransformPoint(offset + c)).ToArray() };
        }
    }

    public class PolygonCollider2D : Collider2D
    {
        readonly List<Vector2[]> _paths = new List<Vector2[]>();

        public int pathCount
        {
            get => _paths.Count;
            set
            {
                while (_paths.Count > value) _paths.RemoveAt(_paths.Count - 1);
                while (_paths.Count < value) _paths.Add(new Vector2[0]);
            }
        }

        public void SetPath(int index, Vector2[] points) => _paths[index] = (Vector2[])points.Clone();
        public Vector2[] GetPath(int index) => (Vector2[])_paths[index].Clone();

        internal override List<Vector2[]> WorldPaths() =>
            _paths.Select(p => p.Select(v => (Vector2)transform.TransformPoint(v)).ToArray()).ToList();
    }

    /// <summary>
    /// Unity's hit also reports distance and fraction and converts to bool; this one carries only
    /// point, normal and collider, and a miss leaves collider null.
    /// </summary>
    public struct RaycastHit2D
    {
        public Vector2 point;
        public Vector2 normal;
        public Collider2D collider;
    }

    public static class Physics2D
    {
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            var hit = new RaycastHit2D();
            Vector2 d = direction.normalized;
            if (d == Vector2.zero) return hit;
            double best = double.MaxValue;
            foreach (var c in Engine.Live().OfType<Collider2D>())
            {
                if (!c.enabled || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                foreach (var path in c.WorldPaths())
                    for (int i = 0, j = path.Length - 1; i < path.Length; j = i++)
                    {
                        Vector2 a = path[j], e = path[i] - path[j], ao = a - origin;
                        double den = (double)d.x * e.y - (double)d.y * e.x;
                        if (Math.Abs(den) < 1e-12) continue; // parallel
                        double t = (ao.x * (double)e.y - ao.y * (double)e.x) / den;
                        double s = (ao.x * (double)d.y - ao.y * (double)d.x) / den;
                        // Only outline edges are tested, so a ray that starts inside a collider
                        // reports that collider's far edge, whereas Unity by default reports a hit
                        // at the origin.
                        if (s < -1e-9 || s > 1 + 1e-9 || t < 0 || t > distance || t >= best) continue;
                        best = t;
                        Vector2 n = new Vector2(-e.y, e.x).normalized;
                        if (Vector2.Dot(n, d) > 0) n = -n;
                        hit = new RaycastHit2D { point = origin + d * (float)t, normal = n, collider = c };
                    }
            }
            return hit;
        }
    }
}
