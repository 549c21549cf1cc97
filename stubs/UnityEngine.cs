// Stand-in for the Unity engine, which is not on these machines and is not rebuilt here. It holds
// only the members that src/ and examples/Scene call, in plain code that behaves as Unity does
// where the game relies on it: the live GameObjects are the scene, rotation is about z only, and
// the start (examples/Scene) runs the frames and sets the input.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    public class Object
    {
        public string name;

        public static GameObject Instantiate(GameObject original)
        {
            var clone = new GameObject(original.name + "(Clone)");
            clone.transform.position = original.transform.position;
            clone.transform.rotation = original.transform.rotation;
            clone.transform.localScale = original.transform.localScale;
            foreach (var component in original.components)
            {
                var copy = (Component)component.MemberwiseClone();
                copy.gameObject = clone;
                clone.components.Add(copy);
            }
            clone.SetActive(original.activeSelf);
            return clone;
        }

        public static void Destroy(Object obj)
        {
            // Removes the object from the scene at once and does nothing when given a component;
            // Unity delays destruction to the end of the frame and can also destroy components.
            GameObject.all.Remove(obj as GameObject);
        }
    }

    public class GameObject : Object
    {
        /// <summary>The live objects: the scene. The start clears it before it builds a new one.</summary>
        public static readonly List<GameObject> all = new List<GameObject>();

        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            this.activeSelf = true;
            this.transform = new Transform { gameObject = this };
            all.Add(this);
        }

        public bool activeSelf { get; private set; }

        public Transform transform { get; }

        /// <summary>
        /// Only sets the flag; Unity also calls OnEnable or OnDisable on the object's scripts.
        /// </summary>
        public void SetActive(bool value) => this.activeSelf = value;

        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            this.components.Add(component);
            return component;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component GetComponent(Type type) => this.components.Find(type.IsInstanceOfType);

        public T GetComponent<T>() where T : Component => (T)GetComponent(typeof(T));

        /// <summary>
        /// Looks at this object only; Unity also searches its children.
        /// </summary>
        public T GetComponentInChildren<T>() where T : Component => GetComponent<T>();

        public T[] GetComponents<T>() where T : Component => this.components.FindAll(c => c is T).ConvertAll(c => (T)c).ToArray();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => this.gameObject.transform;

        public T GetComponent<T>() where T : Component => this.gameObject.GetComponent<T>();

        public T GetComponentInChildren<T>() where T : Component => this.gameObject.GetComponentInChildren<T>();
    }

    /// <summary>Start and Update are private methods that the start finds by name, as Unity does.</summary>
    public class MonoBehaviour : Component
    {
    }

    public enum Space
    {
        World,
        Self
    }

    public class Transform : Component
    {
        private float angle;

        public Vector3 position;

        public Vector3 localScale = new Vector3(1, 1, 1);

        public Quaternion rotation
        {
            get
            {
                var half = this.angle / 360 * Mathf.PI;
                return new Quaternion(0, 0, Mathf.Sin(half), Mathf.Cos(half));
            }
            set => this.angle = value.eulerAngles.z;
        }

        public Vector3 up => Turn(new Vector3(0, 1, 0));

        public void Rotate(Vector3 axis, float angle) => this.angle += axis.z * angle;

        public void Rotate(Vector3 axis, float angle, Space relativeTo) => Rotate(axis, angle);

        public void Rotate(Vector3 eulers) => this.angle += eulers.z;

        public void Translate(Vector3 translation, Space relativeTo)
        {
            var move = relativeTo == Space.Self ? Turn(translation) : translation;
            this.position = new Vector3(this.position.x + move.x, this.position.y + move.y, this.position.z + move.z);
        }

        private Vector3 Turn(Vector3 v)
        {
            var radians = this.angle / 180 * Mathf.PI;
            var sin = Mathf.Sin(radians);
            var cos = Mathf.Cos(radians);
            return new Vector3(v.x * cos - v.y * sin, v.x * sin + v.y * cos, v.z);
        }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 forward => new Vector3(0, 0, 1);

        public static Vector3 operator *(Vector3 v, float d) => new Vector3(v.x * d, v.y * d, v.z * d);

        public static Vector3 operator -(Vector3 v) => new Vector3(-v.x, -v.y, -v.z);

        /// <summary>
        /// Prints only x and y, to two decimals; Unity's Vector3.ToString prints all three
        /// components.
        /// </summary>
        public override string ToString() => string.Format("({0:F2}, {1:F2})", this.x, this.y);
    }

    public struct Quaternion
    {
        public float x, y, z, w;

        public Quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        /// <summary>Only a turn about z: its angle in degrees, from 0 up to 360.</summary>
        public Vector3 eulerAngles
        {
            get
            {
                var degrees = 2 * Mathf.Atan2(this.z, this.w) * 180 / Mathf.PI;
                return new Vector3(0, 0, ((degrees % 360) + 360) % 360);
            }
        }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
    }

    public static class Mathf
    {
        public const float PI = (float)Math.PI;

        public static float Abs(float f) => Math.Abs(f);

        public static float Pow(float f, float p) => (float)Math.Pow(f, p);

        public static float Sqrt(float f) => (float)Math.Sqrt(f);

        public static float Sin(float f) => (float)Math.Sin(f);

        public static float Cos(float f) => (float)Math.Cos(f);

        public static float Atan2(float y, float x) => (float)Math.Atan2(y, x);
    }

    public static class Random
    {
        private static readonly System.Random random = new System.Random();

        /// <summary>The upper bound is left out.</summary>
        public static int Range(int minInclusive, int maxExclusive) => random.Next(minInclusive, maxExclusive);
    }

    public static class Time
    {
        /// <summary>The seconds since the last frame: the start sets it as it runs each frame.</summary>
        public static float deltaTime;
    }

    public enum KeyCode
    {
        None,
        Escape
    }

    /// <summary>The start sets the pointer and the key for one frame.</summary>
    public static class Input
    {
        public static Vector3 mousePosition;

        public static KeyCode keyDown;

        public static bool GetKeyDown(KeyCode key) => key != KeyCode.None && key == keyDown;
    }

    public struct Ray
    {
        public Vector3 origin;
    }

    /// <summary>A screen point is the world point.</summary>
    public class Camera
    {
        public static Camera main { get; } = new Camera();

        public Ray ScreenPointToRay(Vector3 position) => new Ray { origin = position };

        public Vector3 ScreenToWorldPoint(Vector3 position) => position;
    }

    public struct RaycastHit
    {
        public Transform transform;
    }

    public class BoxCollider : Component
    {
        public Vector3 size = new Vector3(1, 1, 1);
    }

    public static class Physics
    {
        /// <summary>Hits the active object whose BoxCollider lies under the ray.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hit)
        {
            hit = new RaycastHit();
            // Takes the first match in creation order, ignoring z and the transform's scale; Unity
            // returns the nearest hit along the ray.
            foreach (var gameObject in GameObject.all)
            {
                var box = gameObject.GetComponent<BoxCollider>();
                var position = gameObject.transform.position;
                if (gameObject.activeSelf && box != null &&
                    Math.Abs(ray.origin.x - position.x) <= box.size.x / 2 &&
                    Math.Abs(ray.origin.y - position.y) <= box.size.y / 2)
                {
                    hit.transform = gameObject.transform;
                    return true;
                }
            }
            return false;
        }
    }

    public class Sprite : Object
    {
    }

    public class SpriteRenderer : Component
    {
        public Color color = new Color(1, 1, 1, 1);
    }

    public class TextMesh : Component
    {
        public string text;
    }

    public class CanvasGroup : Component
    {
        public float alpha = 1;
    }

    public class AudioSource : Component
    {
        public float time;

        public bool isPlaying { get; private set; }

        public void Play() => this.isPlaying = true;

        public void Stop() => this.isPlaying = false;
    }

    public static class Application
    {
        public static string persistentDataPath = Directory.CreateDirectory(
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PuzzleGame")).FullName;

        public static event Action quitting;

        public static void OpenURL(string url) => Console.WriteLine("open " + url);

        /// <summary>
        /// Raises quitting and returns, so the program keeps running; Unity's Quit ends the player.
        /// </summary>
        public static void Quit() => quitting?.Invoke();
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    /// <summary>There is no Android here: making one fails, as it does off the phone.</summary>
    public class AndroidJavaObject : IDisposable
    {
        public T Call<T>(string methodName, params object[] args) => default;

        public void Call(string methodName, params object[] args)
        {
        }

        public T GetStatic<T>(string fieldName) => default;

        public void Dispose()
        {
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) => throw new PlatformNotSupportedException(className);
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        private UnityAction listeners;

        public void AddListener(UnityAction call) => this.listeners += call;

        public void Invoke() => this.listeners?.Invoke();
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public class Text : Component
    {
        public string text;
    }

    public class Image : Component
    {
        public Sprite sprite;
    }

    public class Button : Component
    {
        public UnityEvent onClick = new UnityEvent();

        public bool interactable = true;

        public Image image => GetComponent<Image>();
    }
}

namespace UnityEngine.EventSystems
{
    public struct RaycastResult
    {
        public GameObject gameObject;
    }

    public class PointerEventData
    {
        public RaycastResult pointerPressRaycast;

        public RaycastResult pointerCurrentRaycast;
    }

    public interface IPointerDownHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerUpHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }

    public interface IDragHandler
    {
        void OnDrag(PointerEventData eventData);
    }
}
