// Stand-in for the engine's scene objects: game objects, components, the transform hierarchy
// (positions and turns about z) and behaviours with their coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
    /// <summary>
    /// Keeps a scene of game objects, each built with its own transform and a list of components;
    /// objects made in the scene are listed by Engine, and their behaviours are registered with it
    /// as they are attached. Transforms form a tree whose world positions and turns are worked out
    /// through their parents. Coroutines start at once and are then resumed by Engine.
    /// </summary>
    public class Object {
        /// <summary>
        /// This flag only marks the object. Object has no == overload in this stub, so a destroyed
        /// object still compares unequal to null, unlike in Unity, where it compares equal to null.
        /// </summary>
        internal bool m_destroyed;

        /// <summary>
        /// Copies a game object with its components and children into the scene. Components are
        /// copied field by field, so references they hold are shared with the original.
        /// </summary>
        public static Object Instantiate(Object a_Original, Vector3 a_Position, Quaternion a_Rotation) {
            // The rotation argument is ignored here, unlike Unity, which gives the copy that
            // rotation. The cast also throws if a component is passed, whereas Unity accepts a
            // component and returns its copy.
            GameObject l_copy = ((GameObject)a_Original).copy(null);
            l_copy.name += "(Clone)";
            l_copy.transform.position = a_Position;
            return l_copy;
        }

        /// <summary>The object goes at the end of the frame in which a_Delay seconds have passed.</summary>
        public static void Destroy(Object a_Object, float a_Delay = 0) {
            Engine.s_destroys.Add(Tuple.Create(a_Object, Time.time + a_Delay));
        }

        public static T FindObjectOfType<T>() where T : Object {
            return Engine.s_objects.SelectMany(o => o.m_components).OfType<T>().FirstOrDefault();
        }

        internal Object copyFields() {
            return (Object)MemberwiseClone();
        }
    }

    public class GameObject : Object {
        public string name;
        public int layer;
        internal List<Component> m_components = new List<Component>();
        private readonly bool m_inScene;

        public GameObject(string a_Name) : this(a_Name, true) {
        }

        /// <summary>An object out of the scene is an asset, such as a loaded prefab: it never runs.</summary>
        internal GameObject(string a_Name, bool a_InScene) {
            name = a_Name;
            m_inScene = a_InScene;
            transform = new Transform();
            attach(transform);
            if (m_inScene) {
                Engine.s_objects.Add(this);
            }
        }

        public Transform transform { get; private set; }

        public T AddComponent<T>() where T : Component {
            return (T)AddComponent(typeof(T));
        }

        internal Component AddComponent(Type a_Type) {
            return attach((Component)Activator.CreateInstance(a_Type));
        }

        private Component attach(Component a_Component) {
            a_Component.gameObject = this;
            m_components.Add(a_Component);
            if (m_inScene && a_Component is MonoBehaviour) {
                Engine.register((MonoBehaviour)a_Component);
            }
            return a_Component;
        }

        public T GetComponent<T>() {
            return m_components.OfType<T>().FirstOrDefault();
        }

        public T GetComponentInParent<T>() {
            for (Transform l_t = transform; l_t != null; l_t = l_t.parent) {
                T l_found = l_t.gameObject.GetComponent<T>();
                if (l_found != null) {
                    return l_found;
                }
            }
            return default(T);
        }

        public T GetComponentInChildren<T>() {
            return GetComponentsInChildren<T>().FirstOrDefault();
        }

        /// <summary>This object's own components first, then its children's, depth first.</summary>
        public T[] GetComponentsInChildren<T>() {
            return tree().SelectMany(o => o.m_components.OfType<T>()).ToArray();
        }

        public static GameObject Find(string a_Name) {
            // Only an exact name matches in this stub. In Unity, a name containing '/' is read as
            // a path through the hierarchy.
            return Engine.s_objects.FirstOrDefault(o => o.name == a_Name);
        }

        internal IEnumerable<GameObject> tree() {
            return new[] { this }.Concat(transform.m_children.SelectMany(c => c.gameObject.tree()));
        }

        internal GameObject copy(Transform a_Parent) {
            GameObject l_copy = new GameObject(name) { layer = layer };
            l_copy.transform.localPosition = transform.localPosition;
            l_copy.transform.m_angle = transform.m_angle;
            l_copy.transform.setParent(a_Parent);
            foreach (Component l_c in m_components.Where(c => !(c is Transform))) {
                Component l_clone = (Component)l_c.copyFields();
                MonoBehaviour l_b = l_clone as MonoBehaviour;
                if (l_b != null) {
                    l_b.m_awoken = l_b.m_started = false;
                }
                l_copy.attach(l_clone);
            }
            foreach (Transform l_child in transform.m_children) {
                l_child.gameObject.copy(l_copy.transform);
            }
            return l_copy;
        }
    }

    public class Component : Object {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }

        public T GetComponent<T>() {
            return gameObject.GetComponent<T>();
        }

        public T GetComponentInChildren<T>() {
            return gameObject.GetComponentInChildren<T>();
        }
    }

    /// <summary>
    /// Position relative to the parent and a turn about z in degrees; there is no scale.
    /// </summary>
    public class Transform : Component {
        public Vector3 localPosition;
        internal float m_angle;
        internal List<Transform> m_children = new List<Transform>();
        private Transform m_parent;

        /// <summary>Setting the parent keeps the world position and turn, as the engine's does.</summary>
        public Transform parent {
            get { return m_parent; }
            set {
                Vector3 l_position = position;
                float l_angle = angle;
                setParent(value);
                position = l_position;
                m_angle = l_angle - (value == null ? 0 : value.angle);
            }
        }

        internal void setParent(Transform a_Parent) {
            if (m_parent != null) {
                m_parent.m_children.Remove(this);
            }
            m_parent = a_Parent;
            if (a_Parent != null) {
                a_Parent.m_children.Add(this);
            }
        }

        private float angle { get { return m_angle + (m_parent == null ? 0 : m_parent.angle); } }

        /// <summary>The world turn, in degrees from 0 to 360.</summary>
        public Vector3 eulerAngles { get { return new Vector3(0, 0, ((angle % 360) + 360) % 360); } }

        public Vector3 position {
            get { return m_parent == null ? localPosition : m_parent.TransformPoint(localPosition); }
            set { localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value); }
        }

        public Vector3 TransformPoint(Vector3 a_Point) {
            return position + turn(a_Point, angle);
        }

        public Vector3 InverseTransformPoint(Vector3 a_Point) {
            return turn(a_Point - position, -angle);
        }

        private static Vector3 turn(Vector3 a_V, float a_Degrees) {
            double l_rad = a_Degrees * Math.PI / 180, l_cos = Math.Cos(l_rad), l_sin = Math.Sin(l_rad);
            return new Vector3((float)(a_V.x * l_cos - a_V.y * l_sin), (float)(a_V.x * l_sin + a_V.y * l_cos), a_V.z);
        }

        /// <summary>Turns this transform, and so its children, about a_Point; only the z axis is turned about.</summary>
        public void RotateAround(Vector3 a_Point, Vector3 a_Axis, float a_Degrees) {
            a_Degrees *= Mathf.Sign(a_Axis.z);
            position = a_Point + turn(position - a_Point, a_Degrees);
            m_angle += a_Degrees;
        }

        public int childCount { get { return m_children.Count; } }

        public Transform GetChild(int a_Index) {
            return m_children[a_Index];
        }

        /// <summary>Finds a descendant by a path of names such as "a/b".</summary>
        public Transform FindChild(string a_Path) {
            Transform l_t = this;
            foreach (string l_name in a_Path.Split('/')) {
                l_t = l_t.m_children.FirstOrDefault(c => c.gameObject.name == l_name);
                if (l_t == null) {
                    return null;
                }
            }
            return l_t;
        }
    }

    public class MonoBehaviour : Component {
        internal bool m_awoken, m_started;

        public Coroutine StartCoroutine(IEnumerator a_Routine) {
            Coroutine l_c = new Coroutine(this, a_Routine);
            Engine.s_coroutines.Add(l_c);
            l_c.advance();
            return l_c;
        }

        public void StopCoroutine(Coroutine a_Coroutine) {
            a_Coroutine.m_done = true;
        }
    }

    /// <summary>A coroutine runs at once up to its first yield, then as its yielded value says.</summary>
    public sealed class Coroutine {
        internal readonly MonoBehaviour m_owner;
        private readonly IEnumerator m_routine;
        internal object m_wait;
        internal float m_resumeAt;
        internal int m_frame;
        internal bool m_done;

        internal Coroutine(MonoBehaviour a_Owner, IEnumerator a_Routine) {
            m_owner = a_Owner;
            m_routine = a_Routine;
        }

        internal void advance() {
            m_frame = Engine.frameCount;
            if (!m_routine.MoveNext()) {
                m_done = true;
                return;
            }
            m_wait = m_routine.Current;
            WaitForSeconds l_seconds = m_wait as WaitForSeconds;
            m_resumeAt = l_seconds == null ? 0 : Time.time + l_seconds.m_seconds;
        }
    }

    public sealed class WaitForSeconds {
        internal readonly float m_seconds;

        public WaitForSeconds(float a_Seconds) {
            m_seconds = a_Seconds;
        }
    }

    public sealed class WaitForEndOfFrame {
    }
}
