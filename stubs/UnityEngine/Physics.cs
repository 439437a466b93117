// Stand-in for the engine's 2D physics queries: rays against the edges of edge and polygon
// colliders, in world space, and the layer names of the project's settings.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine {
    public abstract class Collider2D : Component {
        public bool isTrigger;

        /// <summary>The collider's edges as pairs of local points.</summary>
        internal abstract IEnumerable<Vector2[]> edges();
    }

    public class EdgeCollider2D : Collider2D {
        public Vector2[] points = new Vector2[0];

        internal override IEnumerable<Vector2[]> edges() {
            for (int i = 0; i + 1 < points.Length; i++) {
                yield return new[] { points[i], points[i + 1] };
            }
        }
    }

    /// <summary>Each path is closed: its last point joins its first.</summary>
    public class PolygonCollider2D : Collider2D {
        private List<Vector2[]> m_paths = new List<Vector2[]> { new Vector2[0] };

        public Vector2[] points {
            get { return m_paths[0]; }
            set { m_paths[0] = value; }
        }

        public int pathCount {
            get { return m_paths.Count; }
            set {
                while (m_paths.Count < value) m_paths.Add(new Vector2[0]);
                m_paths.RemoveRange(value, m_paths.Count - value);
            }
        }

        public void SetPath(int a_Index, Vector2[] a_Points) {
            m_paths[a_Index] = a_Points;
        }

        internal override IEnumerable<Vector2[]> edges() {
            foreach (Vector2[] l_path in m_paths) {
                for (int i = 0; i < l_path.Length; i++) {
                    yield return new[] { l_path[i], l_path[(i + 1) % l_path.Length] };
                }
            }
        }
    }

    public struct RaycastHit2D {
        public Collider2D collider;
        public Vector2 point;
        public float distance;
    }

    public static class Physics2D {
        /// <summary>
        /// The nearest crossing of the ray with an edge of a collider whose object's layer is in
        /// a_LayerMask; a miss has no collider. Triggers are hit too, as the engine does by default.
        /// </summary>
        public static RaycastHit2D Raycast(Vector2 a_Origin, Vector2 a_Direction, float a_Distance, int a_LayerMask) {
            RaycastHit2D l_hit = new RaycastHit2D();
            double l_best = a_Distance;
            Vector2 l_dir = a_Direction.normalized;
            foreach (Collider2D l_c in Engine.s_objects.Where(o => (a_LayerMask & (1 << o.layer)) != 0)
                .SelectMany(o => o.m_components.OfType<Collider2D>())) {
                foreach (Vector2[] l_edge in l_c.edges()) {
                    Vector2 l_a = l_c.transform.TransformPoint(l_edge[0]), l_b = l_c.transform.TransformPoint(l_edge[1]);
                    // Solves origin + t*dir = a + s*(b - a) for t along the ray and s along the edge.
                    double l_ex = l_b.x - l_a.x, l_ey = l_b.y - l_a.y, l_ox = l_a.x - a_Origin.x, l_oy = l_a.y - a_Origin.y;
                    double l_den = l_dir.x * l_ey - l_dir.y * l_ex;
                    if (Math.Abs(l_den) < 1e-12) {
                        continue;
                    }
                    double l_t = (l_ox * l_ey - l_oy * l_ex) / l_den, l_s = (l_ox * l_dir.y - l_oy * l_dir.x) / l_den;
                    if (l_t >= 0 && l_t <= l_best && l_s >= 0 && l_s <= 1) {
                        l_best = l_t;
                        l_hit.collider = l_c;
                        l_hit.distance = (float)l_t;
                        l_hit.point = a_Origin + l_dir * (float)l_t;
                    }
                }
            }
            return l_hit;
        }
    }

    /// <summary>Layer names come from ProjectSettings/TagManager.asset beside the program, one a line under "layers:".</summary>
    public struct LayerMask {
        private static string[] s_names;

        private static string[] names {
            get {
                if (s_names == null) {
                    string[] l_lines = File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "ProjectSettings", "TagManager.asset"));
                    s_names = l_lines.SkipWhile(l => l.Trim() != "layers:").Skip(1)
                        .TakeWhile(l => l.TrimStart().StartsWith("-")).Select(l => l.Trim().Substring(1).Trim()).ToArray();
                }
                return s_names;
            }
        }

        public static string LayerToName(int a_Layer) {
            return a_Layer >= 0 && a_Layer < names.Length ? names[a_Layer] : "";
        }

        public static int NameToLayer(string a_Name) {
            return Array.IndexOf(names, a_Name);
        }
    }
}
