// Stand-in for the engine's frame loop, its clock and its keyboard. Engine is the host's side,
// which the engine has no class for: the host builds a scene, then steps it frame by frame.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
    public static class Engine {
        internal static List<GameObject> s_objects = new List<GameObject>();
        internal static List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        internal static List<Coroutine> s_coroutines = new List<Coroutine>();
        internal static List<Tuple<Object, float>> s_destroys = new List<Tuple<Object, float>>();
        private static readonly Dictionary<Tuple<Type, string>, MethodInfo> s_methods = new Dictionary<Tuple<Type, string>, MethodInfo>();
        private static bool s_running;

        public static int frameCount { get; private set; }

        /// <summary>Empties the scene and sets the clock, the keys, the random seed and the sounds back.</summary>
        public static void Reset() {
            s_objects.Clear();
            s_behaviours.Clear();
            s_coroutines.Clear();
            s_destroys.Clear();
            s_running = false;
            frameCount = 0;
            Time.time = 0;
            // Twice, so that no key is held in the frame before the first either.
            Input.beginFrame(new KeyCode[0]);
            Input.beginFrame(new KeyCode[0]);
            Random.s_random = new System.Random(0);
            DarkTonic.MasterAudio.MasterAudio.s_endTimes.Clear();
        }

        /// <summary>
        /// One frame with a_Held held down, in the engine's order: Awake for what is new, Start
        /// before a first Update, Update, coroutines waiting on null or on seconds, LateUpdate,
        /// coroutines waiting on the end of the frame, then the destroys that are due.
        /// </summary>
        public static void Step(params KeyCode[] a_Held) {
            frameCount++;
            Time.time = (float)(frameCount * (double)Time.deltaTime);
            Input.beginFrame(a_Held);
            s_running = true;
            foreach (MonoBehaviour l_b in live().Where(b => !b.m_awoken)) {
                awake(l_b);
            }
            foreach (MonoBehaviour l_b in live().Where(b => !b.m_started)) {
                l_b.m_started = true;
                call(l_b, "Start");
            }
            foreach (MonoBehaviour l_b in live()) {
                call(l_b, "Update");
            }
            resume(false);
            foreach (MonoBehaviour l_b in live()) {
                call(l_b, "LateUpdate");
            }
            resume(true);
            foreach (Tuple<Object, float> l_d in s_destroys.Where(d => d.Item2 <= Time.time).ToList()) {
                s_destroys.Remove(l_d);
                destroy(l_d.Item1);
            }
        }

        /// <summary>A behaviour added while the scene runs wakes at once; one the host adds before waits for the first frame.</summary>
        internal static void register(MonoBehaviour a_Behaviour) {
            s_behaviours.Add(a_Behaviour);
            if (s_running) {
                awake(a_Behaviour);
            }
        }

        private static IEnumerable<MonoBehaviour> live() {
            return s_behaviours.ToList().Where(b => !b.m_destroyed);
        }

        private static void awake(MonoBehaviour a_Behaviour) {
            a_Behaviour.m_awoken = true;
            call(a_Behaviour, "Awake");
        }

        private static void resume(bool a_EndOfFrame) {
            s_coroutines.RemoveAll(c => c.m_done || c.m_owner.m_destroyed);
            foreach (Coroutine l_c in s_coroutines.ToList()) {
                bool l_due = a_EndOfFrame ? l_c.m_wait is WaitForEndOfFrame
                    : !(l_c.m_wait is WaitForEndOfFrame) && l_c.m_frame < frameCount && Time.time >= l_c.m_resumeAt;
                if (l_due && !l_c.m_done && !l_c.m_owner.m_destroyed) {
                    l_c.advance();
                }
            }
        }

        private static void destroy(Object a_Object) {
            GameObject l_object = a_Object as GameObject;
            Component l_component = a_Object as Component;
            if (l_object != null) {
                l_object.transform.setParent(null);
                foreach (GameObject l_o in l_object.tree().ToList()) {
                    s_objects.Remove(l_o);
                    l_o.m_destroyed = true;
                    l_o.m_components.ForEach(c => destroy(c));
                }
            } else if (l_component != null) {
                l_component.gameObject.m_components.Remove(l_component);
                l_component.m_destroyed = true;
                s_behaviours.Remove(l_component as MonoBehaviour);
            }
        }

        /// <summary>Lifecycle methods are found by name, private ones and those of base classes too.</summary>
        private static void call(MonoBehaviour a_Behaviour, string a_Name) {
            Tuple<Type, string> l_key = Tuple.Create(a_Behaviour.GetType(), a_Name);
            MethodInfo l_method;
            if (!s_methods.TryGetValue(l_key, out l_method)) {
                for (Type l_t = l_key.Item1; l_method == null && l_t != typeof(MonoBehaviour); l_t = l_t.BaseType) {
                    l_method = l_t.GetMethod(a_Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                s_methods[l_key] = l_method;
            }
            if (l_method != null) {
                l_method.Invoke(a_Behaviour, BindingFlags.DoNotWrapExceptions, null, null, null);
            }
        }
    }

    public static class Time {
        public static float deltaTime { get { return 1f / 60; } }
        public static float time { get; internal set; }
        public static float timeScale = 1;
    }

    public enum KeyCode {
        None, Space, Q, E, LeftArrow, RightArrow
    }

    /// <summary>Keys are those the host holds during the frame; down and up compare with the frame before.</summary>
    public static class Input {
        private static HashSet<KeyCode> s_held = new HashSet<KeyCode>(), s_before = new HashSet<KeyCode>();

        internal static void beginFrame(IEnumerable<KeyCode> a_Held) {
            s_before = s_held;
            s_held = new HashSet<KeyCode>(a_Held);
        }

        public static bool GetKey(KeyCode a_Key) { return s_held.Contains(a_Key); }
        public static bool GetKeyDown(KeyCode a_Key) { return s_held.Contains(a_Key) && !s_before.Contains(a_Key); }
        public static bool GetKeyUp(KeyCode a_Key) { return !s_held.Contains(a_Key) && s_before.Contains(a_Key); }
    }
}
