// Stand-in for UnityEngine.Bounds (Unity engine): an axis-aligned box (center and size).
using System;

namespace UnityEngine
{
    public struct Bounds
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; }
        public Vector3 extents { get => size * 0.5f; set => size = value * 2f; }
        public Vector3 min => center - extents;
        public Vector3 max => center + extents;

        public Bounds(Vector3 center, Vector3 size) { this.center = center; this.size = size; }

        public void Encapsulate(Vector3 point)
        {
            Vector3 lo = min, hi = max;
            lo = new Vector3(Math.Min(lo.x, point.x), Math.Min(lo.y, point.y), Math.Min(lo.z, point.z));
            hi = new Vector3(Math.Max(hi.x, point.x), Math.Max(hi.y, point.y), Math.Max(hi.z, point.z));
            center = (lo + hi) * 0.5f;
            size = hi - lo;
        }
    }
}
