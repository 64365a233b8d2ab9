// Stand-in for the Unity engine (not Unity itself): the members that src/ calls, and in Engine the
// engine's own part, which loads a scene from the method that builds it and runs frames on a simulated clock.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            GameObject clone = Engine.Clone(original);
            clone.transform.SetParent(parent);
            return clone;
        }

        /// <summary>
        /// This stub ignores the rotation and sets the position as local, while Unity applies both
        /// in world space.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            GameObject clone = Engine.Clone(original);
            clone.transform.localPosition = position;
            Engine.roots.Add(clone);
            return clone;
        }

        /// <summary>
        /// Unlike Unity, this stub only detaches the object at the end of the frame when it falls
        /// due: no OnDestroy runs, its coroutines keep going, and references to it never compare
        /// equal to null.
        /// </summary>
        public static void Destroy(GameObject obj, float t = 0f) => Engine.destroys.Add((obj, Engine.time + t));

        public static T FindObjectOfType<T>() where T : Object => Engine.Components().OfType<T>().FirstOrDefault();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
        }

        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() where T : class => components.OfType<T>().FirstOrDefault();

        /// <summary>
        /// Inactive children are searched too, while Unity's GetComponentInChildren skips inactive
        /// objects by default.
        /// </summary>
        public T GetComponentInChildren<T>() where T : class =>
            GetComponent<T>() ?? transform.children.Select(child => child.gameObject.GetComponentInChildren<T>()).FirstOrDefault(found => found != null);
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() where T : class => gameObject.GetComponent<T>();

        internal Component Copy() => (Component)MemberwiseClone();
    }

    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();

        public Transform parent { get; private set; }
        public Vector3 localPosition;

        public Transform GetChild(int index) => children[index];

        public void SetParent(Transform newParent)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }

        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
    }

    public class MonoBehaviour : Component
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine { routine = routine };
            Engine.Step(coroutine);
            if (!coroutine.stopped) Engine.coroutines.Add(coroutine);
            return coroutine;
        }

        public void StopCoroutine(Coroutine routine) => routine.stopped = true;
    }

    public class Coroutine
    {
        internal IEnumerator routine;
        internal double resumeAt;
        internal bool stopped;
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    public class TextAsset : Object
    {
        public string text { get; internal set; }
    }

    public class Sprite : Object { }

    // Loads from the Resources folder copied beside the program: .png as Sprite, .prefab as an empty GameObject, else text.
    public static class Resources
    {
        public static T Load<T>(string path) where T : Object
        {
            string folder = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path));
            string name = Path.GetFileName(path);
            string file = Directory.Exists(folder) ? Directory.GetFiles(folder, name + ".*").FirstOrDefault() : null;
            if (file == null) return null;
            object asset = Path.GetExtension(file) switch
            {
                ".png" => new Sprite { name = name },
                ".prefab" => new GameObject(name),
                _ => new TextAsset { name = name, text = File.ReadAllText(file) }
            };
            return asset as T;
        }
    }

    public static class JsonUtility
    {
        static readonly System.Text.Json.JsonSerializerOptions options = new System.Text.Json.JsonSerializerOptions { IncludeFields = true };

        /// <summary>
        /// System.Text.Json fills public fields and properties, so unlike Unity's JsonUtility,
        /// private [SerializeField] fields stay unset and public properties are filled.
        /// </summary>
        public static T FromJson<T>(string json) => System.Text.Json.JsonSerializer.Deserialize<T>(json, options);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine(message);
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();

        public static int Range(int minInclusive, int maxExclusive) => random.Next(minInclusive, maxExclusive);
    }

    public static class Application
    {
        public static string persistentDataPath => Path.Combine(AppContext.BaseDirectory, "PersistentData");

        public static void Quit() => Engine.quit = true;
    }

    public record struct Vector3(float x, float y, float z)
    {
        public static Vector3 zero => default;
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
    }

    public struct Quaternion
    {
        public static Quaternion identity => default;
    }

    public record struct Color(float r, float g, float b, float a = 1f)
    {
        public static Color white => new Color(1f, 1f, 1f);
        public static Color green => new Color(0f, 1f, 0f);
    }

    public static class Mathf
    {
        public static int Abs(int value) => Math.Abs(value);
    }

    // The engine's own part, which no script calls: the example and the tests load the scene and advance the clock.
    public static class Engine
    {
        public const float FrameTime = 0.25f;

        static Func<GameObject> buildScene;
        static readonly HashSet<Component> started = new HashSet<Component>();
        static readonly List<Action> nextFrame = new List<Action>();
        internal static List<GameObject> roots = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<(GameObject target, double at)> destroys = new List<(GameObject, double)>();
        internal static bool sceneToLoad;

        public static double time { get; private set; }
        public static bool quit { get; internal set; }

        public static void Load(Func<GameObject> build)
        {
            buildScene = build;
            sceneToLoad = true;
            nextFrame.Clear();
            quit = false;
        }

        public static void NextFrame(Action action) => nextFrame.Add(action);

        // The active objects of the scene and the roots instantiated beside it, taken at the call.
        public static List<GameObject> Objects() => roots.SelectMany(Active).ToList();

        static IEnumerable<GameObject> Active(GameObject obj) =>
            obj.activeSelf ? obj.transform.children.SelectMany(child => Active(child.gameObject)).Prepend(obj) : Enumerable.Empty<GameObject>();

        public static List<Component> Components() => Objects().SelectMany(obj => obj.components).ToList();

        // One frame: a scene asked for loads, new components Start, last frame's callbacks come, the clock moves,
        // coroutines due resume, and destroys due happen at its end.
        public static void Frame(float deltaTime = 0f)
        {
            if (sceneToLoad)
            {
                sceneToLoad = false;
                coroutines.Clear();
                destroys.Clear();
                started.Clear();
                roots = new List<GameObject> { buildScene() };
            }
            foreach (Component component in Components().Where(started.Add))
            {
                // Only Start is called; unlike Unity, Awake, OnEnable and Update never run on any
                // component.
                component.GetType().GetMethod("Start", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(component, null);
            }
            List<Action> callbacks = nextFrame.ToList();
            nextFrame.Clear();
            callbacks.ForEach(callback => callback());
            time += deltaTime;
            foreach (Coroutine coroutine in coroutines.ToList().Where(c => !c.stopped && c.resumeAt <= time))
            {
                Step(coroutine);
            }
            coroutines.RemoveAll(c => c.stopped);
            foreach (var destroy in destroys.Where(d => d.at <= time).ToList())
            {
                destroys.Remove(destroy);
                destroy.target.transform.SetParent(null);
                roots.Remove(destroy.target);
            }
        }

        public static void Advance(float seconds)
        {
            for (double end = time + seconds; time < end;) Frame(FrameTime);
        }

        internal static void Step(Coroutine coroutine)
        {
            // Anything yielded other than WaitForSeconds, a nested coroutine included, resumes on
            // the next frame, while Unity waits for a nested coroutine to finish.
            if (!coroutine.routine.MoveNext()) coroutine.stopped = true;
            else coroutine.resumeAt = time + ((coroutine.routine.Current as WaitForSeconds)?.seconds ?? 0f);
        }

        // Copies a GameObject with its children and components; references into the original point into the copy,
        // and each copy gets its own UI events.
        internal static GameObject Clone(GameObject original)
        {
            Dictionary<object, object> copies = new Dictionary<object, object>();
            GameObject clone = Copy(original, copies);
            clone.name = original.name + "(Clone)";
            foreach (Component component in copies.Values.OfType<Component>().Where(c => !(c is Transform)))
            {
                for (Type type = component.GetType(); type != typeof(Component); type = type.BaseType)
                {
                    foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        object value = field.GetValue(component);
                        if (value != null && copies.TryGetValue(value, out object copy)) field.SetValue(component, copy);
                        else if (value is UnityEventBase) field.SetValue(component, Activator.CreateInstance(value.GetType()));
                    }
                }
            }
            return clone;
        }

        static GameObject Copy(GameObject original, Dictionary<object, object> copies)
        {
            GameObject copy = new GameObject(original.name);
            copy.SetActive(original.activeSelf);
            copy.transform.localPosition = original.transform.localPosition;
            copies[original] = copy;
            copies[original.transform] = copy.transform;
            foreach (Component component in original.components)
            {
                // MemberwiseClone copies every field, private ones included, and the copy shares
                // lists with the original, while Unity's Instantiate copies only serialized fields
                // and gives lists their own copies.
                Component componentCopy = component.Copy();
                componentCopy.gameObject = copy;
                copy.components.Add(componentCopy);
                copies[component] = componentCopy;
            }
            foreach (Transform child in original.transform)
            {
                Copy(child.gameObject, copies).transform.SetParent(copy.transform);
            }
            return copy;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        /// <summary>
        /// The build index is always 0 and LoadScene ignores its argument, so any load rebuilds the
        /// one scene, unlike Unity, which uses real indices.
        /// </summary>
        public int buildIndex => 0;
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() => default;

        // As in Unity, the scene loads on the next frame, built afresh.
        public static void LoadScene(int sceneBuildIndex) => Engine.sceneToLoad = true;
    }
}
