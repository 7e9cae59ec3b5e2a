// Stand-in for the Unity engine core (UnityEngine): only the members the game calls, run headless by a host.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms {
    public interface ISocialPlatform {
        void ReportScore(long score, string board, Action<bool> callback);
        void ShowLeaderboardUI();
    }
}

namespace UnityEngine {
    public class SerializeField : Attribute { }

    public struct Vector3 {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => new Vector3();
    }

    public struct Quaternion {
        public static Quaternion identity => new Quaternion();
    }

    public struct Ray {
        public Vector3 origin;
        public Ray(Vector3 origin) { this.origin = origin; }
    }

    public struct RaycastHit {
        public Collider collider;
    }

    public static class Mathf {
        public const float Infinity = float.PositiveInfinity;
    }

    public class Object {
        private bool destroyed;
        public string name;

        private static bool Alive(Object o) => !ReferenceEquals(o, null) && !o.destroyed;
        public static implicit operator bool(Object o) => Alive(o);
        public static bool operator ==(Object a, Object b) => Alive(a) || Alive(b) ? ReferenceEquals(a, b) : true;
        public static bool operator !=(Object a, Object b) => !(a == b);

        internal virtual Object Copy() => (Object)MemberwiseClone();

        /// <summary>
        /// Takes effect at once: the object leaves the scene list and its components are marked
        /// dead immediately, while Unity waits until after the current frame's updates.
        /// </summary>
        public static void Destroy(Object o) {
            if (o is GameObject go) {
                GameObject.scene.Remove(go);
                go.components.ForEach(c => c.destroyed = true);
            } else if (o is Component c) {
                c.gameObject.components.Remove(c);
            }
            o.destroyed = true;
        }

        /// <summary>
        /// Does nothing here; Unity keeps the object alive when a new scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object o) { }

        /// <summary>
        /// Accepts only GameObjects, and any other original fails the cast, while Unity can also
        /// copy components and other objects.
        /// </summary>
        public static T Instantiate<T>(T original) where T : Object => (T)(Object)((GameObject)(Object)original).Clone();

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object {
            T copy = Instantiate(original);
            ((GameObject)(Object)copy).transform.position = position;
            ((GameObject)(Object)copy).transform.rotation = rotation;
            return copy;
        }

        public static T[] FindObjectsOfType<T>() where T : Object =>
            GameObject.scene.Cast<Object>().Concat(GameObject.scene.SelectMany(g => g.components)).OfType<T>().ToArray();
    }

    public class GameObject : Object {
        internal static List<GameObject> scene = new List<GameObject>();
        internal List<Component> components = new List<Component>();
        private bool active = true, prefab;
        public Transform transform;

        // A prefab stays out of the scene: it gets no Awake or Update, its copies do.
        public GameObject(string name = "GameObject", bool prefab = false) {
            this.name = name;
            this.prefab = prefab;
            if (!prefab) scene.Add(this);
            transform = AddComponent<Transform>();
        }

        public bool activeSelf => active;

        public void SetActive(bool value) {
            active = value;
            Wake();
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type) {
            Component c = (Component)Activator.CreateInstance(type);
            c.gameObject = this;
            components.Add(c);
            Wake();
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        /// <summary>
        /// Searches only this object's own components, as there are no child objects here; Unity
        /// also searches children.
        /// </summary>
        public T[] GetComponentsInChildren<T>() => components.OfType<T>().ToArray();

        internal GameObject Clone() {
            GameObject copy = new GameObject(name) { active = active };
            copy.components = components.Select(c => (Component)c.Copy()).ToList();
            copy.components.ForEach(c => c.gameObject = copy);
            copy.transform = copy.GetComponent<Transform>();
            copy.Wake();
            return copy;
        }

        private void Wake() {
            if (!active || prefab) return;
            foreach (MonoBehaviour b in components.OfType<MonoBehaviour>().ToList()) {
                if (!b.awoken) {
                    b.awoken = true;
                    b.Send("Awake");
                }
            }
        }
    }

    public class Component : Object {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
    }

    public class Transform : Component {
        public Vector3 position;
        public Quaternion rotation;
    }

    public class WaitForSeconds {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class MonoBehaviour : Behaviour {
        internal bool awoken, started;
        private List<KeyValuePair<IEnumerator, float>> routines = new List<KeyValuePair<IEnumerator, float>>();

        public static void print(object message) => Console.WriteLine(message);

        // A copy is a new behaviour: it wakes, starts and runs its own coroutines.
        internal override Object Copy() {
            MonoBehaviour copy = (MonoBehaviour)base.Copy();
            copy.awoken = copy.started = false;
            copy.routines = new List<KeyValuePair<IEnumerator, float>>();
            return copy;
        }

        internal void Send(string message) {
            for (Type t = GetType(); t != typeof(MonoBehaviour); t = t.BaseType) {
                MethodInfo m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null) {
                    m.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
                    return;
                }
            }
        }

        public void StartCoroutine(string methodName, object value) {
            MethodInfo m = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            Advance((IEnumerator)m.Invoke(this, BindingFlags.DoNotWrapExceptions, null, new[] { value }, null));
        }

        public void StopAllCoroutines() => routines.Clear();

        // Runs a routine to its next yield; a WaitForSeconds resumes it on the frame clock.
        private void Advance(IEnumerator routine) {
            routines.RemoveAll(r => r.Key == routine);
            if (routine.MoveNext()) {
                routines.Add(new KeyValuePair<IEnumerator, float>(routine, Application.time + ((routine.Current as WaitForSeconds)?.seconds ?? 0)));
            }
        }

        internal void RunCoroutines() {
            foreach (var r in routines.ToList()) {
                if (routines.Contains(r) && Application.time >= r.Value) Advance(r.Key);
            }
        }
    }

    public class Behaviour : Component {
        public bool enabled = true;
    }

    public class Camera : Component {
        /// <summary>
        /// Returns the first camera found; Unity returns the first enabled camera tagged
        /// MainCamera.
        /// </summary>
        public static Camera main => Object.FindObjectsOfType<Camera>().FirstOrDefault();

        // A top-down camera: screen x,y are world x,z, and the ray goes straight down.
        public Ray ScreenPointToRay(Vector3 point) => new Ray(new Vector3(point.x, transform.position.y, point.y));
    }

    public class Collider : Component { }

    public class BoxCollider : Collider {
        public Vector3 size = new Vector3(1, 1, 1);
    }

    public static class Physics {
        // Hits the highest active box under the ray.
        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance) {
            hit = new RaycastHit();
            foreach (BoxCollider box in Object.FindObjectsOfType<BoxCollider>()) {
                Vector3 p = box.transform.position;
                float distance = ray.origin.y - p.y - box.size.y / 2;
                if (box.gameObject.activeSelf && Math.Abs(ray.origin.x - p.x) <= box.size.x / 2 && Math.Abs(ray.origin.z - p.z) <= box.size.z / 2
                    && distance >= 0 && distance <= maxDistance) {
                    maxDistance = distance;
                    hit.collider = box;
                }
            }
            return hit.collider != null;
        }
    }

    public class Texture : Object { }

    public class Material : Object {
        public Texture mainTexture;
    }

    public class Renderer : Behaviour {
        public Material material;
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer { }

    public class AudioClip : Object { }

    public class AudioSource : Behaviour {
        public float volume = 1;
        public AudioClip clip;
        public bool isPlaying;
        /// <summary>
        /// Only sets the flag; nothing is heard and the clip is never read.
        /// </summary>
        public void Play() => isPlaying = true;
    }

    public static class Input {
        public static Vector3 mousePosition;
        private static bool down, up;

        // Host only: presses or releases the left button for the next frame.
        public static void SetMouseButton(bool pressed) {
            if (pressed) down = true; else up = true;
        }

        /// <summary>
        /// The button number is ignored, so every button reads as the one the host set; Unity
        /// reports buttons 0, 1 and 2 separately.
        /// </summary>
        public static bool GetMouseButtonDown(int button) => down;
        public static bool GetMouseButtonUp(int button) => up;
        internal static void EndFrame() => down = up = false;
    }

    public static class Resources {
        private static Dictionary<string, GameObject> loaded = new Dictionary<string, GameObject>();

        // A blank placeholder prefab carrying the component named by the path's last part.
        public static Object Load(string path, Type type) {
            if (!loaded.TryGetValue(path, out GameObject prefab)) {
                string name = path.Substring(path.LastIndexOf('/') + 1);
                prefab = loaded[path] = new GameObject(name, true);
                prefab.AddComponent(AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).First(t => t != null));
                prefab.AddComponent<BoxCollider>();
                prefab.AddComponent<SkinnedMeshRenderer>().material = new Material();
                prefab.AddComponent<AudioSource>();
            }
            return prefab;
        }
    }

    public static class PlayerPrefs {
        private static string file = Path.Combine(AppContext.BaseDirectory, "PlayerPrefs.txt");

        private static Dictionary<string, string> Read() => File.Exists(file)
            ? File.ReadAllLines(file).Select(l => l.Split('=', 2)).ToDictionary(p => p[0], p => p[1]) : new Dictionary<string, string>();

        public static bool HasKey(string key) => Read().ContainsKey(key);

        public static float GetFloat(string key) => Read().TryGetValue(key, out string v) ? float.Parse(v, CultureInfo.InvariantCulture) : 0;

        public static void SetFloat(string key, float value) {
            Dictionary<string, string> prefs = Read();
            prefs[key] = value.ToString(CultureInfo.InvariantCulture);
            File.WriteAllLines(file, prefs.Select(p => p.Key + "=" + p.Value));
        }
    }

    public static class Social {
        public static ISocialPlatform Active { get; set; }

        public static void ReportScore(long score, string board, Action<bool> callback) => Active.ReportScore(score, board, callback);

        public static void ShowLeaderboardUI() => Active.ShowLeaderboardUI();
    }

    public static class Application {
        public static bool isPlaying = true;
        internal static float time;
        internal static event Action onFrame;

        /// <summary>
        /// Only clears isPlaying, which the host loop watches; in a Unity player Quit ends the
        /// application and isPlaying is read-only.
        /// </summary>
        public static void Quit() => isPlaying = false;

        // Host only: one frame of the player loop, deltaTime seconds after the last.
        public static void RunFrame(float deltaTime) {
            time += deltaTime;
            onFrame?.Invoke();
            MonoBehaviour[] behaviours = Object.FindObjectsOfType<MonoBehaviour>();
            foreach (MonoBehaviour b in behaviours) {
                if (b && b.gameObject.activeSelf && !b.started) {
                    b.started = true;
                    b.Send("Start");
                }
            }
            foreach (MonoBehaviour b in behaviours) {
                if (b && b.gameObject.activeSelf) b.Send("Update");
            }
            foreach (MonoBehaviour b in behaviours) {
                if (b && b.gameObject.activeSelf) b.RunCoroutines();
            }
            Input.EndFrame();
        }
    }
}
