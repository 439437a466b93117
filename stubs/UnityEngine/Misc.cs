// Stand-in for the engine's logging, editor drawing, inspector attributes, resources, particles
// and UI text. Drawing and the attributes do nothing here.
using System;
using System.IO;
using System.Linq;

namespace UnityEngine {
    public static class Debug {
        public static void Log(object a_Message) {
            Console.WriteLine(a_Message);
        }

        public static void DrawRay(Vector3 a_Start, Vector3 a_Direction, Color a_Color, float a_Duration) {
        }
    }

    public static class Gizmos {
        public static Color color;

        public static void DrawWireSphere(Vector3 a_Centre, float a_Radius) {
        }

        public static void DrawLine(Vector3 a_From, Vector3 a_To) {
        }
    }

    public class HideInInspector : Attribute {
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class SpaceAttribute : Attribute {
        public SpaceAttribute(float a_Height) { }
    }

    public class HeaderAttribute : Attribute {
        public HeaderAttribute(string a_Header) { }
    }

    public class RangeAttribute : Attribute {
        public RangeAttribute(float a_Min, float a_Max) { }
    }

    /// <summary>Counts the particles emitted; they never die.</summary>
    public class ParticleSystem : Component {
        public int particleCount { get; private set; }

        public void Emit(int a_Count) {
            particleCount += a_Count;
        }
    }

    public static class Resources {
        /// <summary>
        /// Reads Resources/a_Path.prefab beside the program: each "--- !u!" block is headed by its
        /// type's name; a GameObject block names the object by m_Name, the blocks after it are
        /// its components. The object is an asset, out of the scene, until it is instantiated.
        /// </summary>
        public static Object Load(string a_Path) {
            string[] l_lines = File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "Resources", a_Path + ".prefab"));
            GameObject l_object = null;
            for (int i = 0; i + 1 < l_lines.Length; i++) {
                if (!l_lines[i].StartsWith("--- !u!")) {
                    continue;
                }
                string l_type = l_lines[i + 1].TrimEnd(':');
                if (l_type == "GameObject") {
                    string l_name = l_lines.Skip(i + 2).First(l => l.Trim().StartsWith("m_Name:")).Split(':')[1].Trim();
                    l_object = new GameObject(l_name, false);
                } else if (l_type != "Transform") {
                    l_object.AddComponent(AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType("UnityEngine." + l_type) ?? a.GetType(l_type)).First(t => t != null));
                }
            }
            return l_object;
        }
    }
}

namespace UnityEngine.UI {
    public class Text : MonoBehaviour {
        public string text = "";
    }
}
