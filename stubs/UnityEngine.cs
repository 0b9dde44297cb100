// Stand-in for the Unity engine's scripting API (UnityEngine), which no registry serves: only the members
// that the project calls, with Unity's names and shapes, doing their work in memory. Machine.cs runs the
// frames of each machine; the host (example/) builds the scenes and passes the player's input on.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class CreateAssetMenu : Attribute
    {
    }

    /// <summary>
    /// Unity's fake null: a destroyed object equals null and is false as a bool.
    /// </summary>
    public class Object
    {
        public string name;
        internal bool Destroyed;

        public static implicit operator bool(Object o) => !(o is null) && !o.Destroyed;

        public static bool operator ==(Object a, Object b) => a ? ReferenceEquals(a, b) : !b;

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other) => other is Object o && this == o;

        public override int GetHashCode() => base.GetHashCode();

        /// <summary>Takes effect at the end of the frame.</summary>
        public static void Destroy(Object obj)
        {
            if (obj)
                Machine.Current.Destroying.Add(obj);
        }

        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null);

        /// <summary>
        /// Clones the object and its children with new components whose serialized fields are copied, the
        /// references inside the original pointing at their clones; Awake runs once the clone is parented.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            var source = original as GameObject ?? ((Component) (Object) original).gameObject;
            var map = new Dictionary<Object, Object>();
            var clone = Clone(source, parent, map);
            clone.name = source.name + "(Clone)";
            foreach (var pair in map)
            {
                if (pair.Key is Component from && !(from is Transform))
                    foreach (var field in Serialized(from.GetType()))
                        field.SetValue(pair.Value, Remap(field.GetValue(from), map));
            }
            foreach (var component in map.Values.OfType<Component>())
                Machine.Current?.Awaken(component);
            return (T) map[original];
        }

        private static GameObject Clone(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            var clone = new GameObject(source.name, source.transform.GetType()) {ActiveSelf = source.activeSelf};
            map[source] = clone;
            map[source.transform] = clone.transform;
            clone.transform.CopyFrom(source.transform);
            clone.transform.SetParent(parent);
            foreach (var component in source.Components.Where(c => !(c is Transform)))
                map[component] = clone.Attach((Component) Activator.CreateInstance(component.GetType(), true));
            foreach (var child in source.transform.Children)
                Clone(child.gameObject, clone.transform, map);
            return clone;
        }

        private static object Remap(object value, Dictionary<Object, Object> map)
        {
            if (value is Object o)
                return map.TryGetValue(o, out var clone) ? clone : o;
            if (!(value is Array array))
                return value;
            var copy = (Array) array.Clone();
            for (var i = 0; i < copy.Length; i++)
                copy.SetValue(Remap(copy.GetValue(i), map), i);
            return copy;
        }

        /// <summary>
        /// The fields Unity serializes: public or [SerializeField], not static, readonly or the engine's own. The
        /// host fills these when it builds a scene.
        /// </summary>
        public static IEnumerable<FieldInfo> Serialized(Type type)
        {
            for (; type != typeof(Component); type = type.BaseType)
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public |
                                                     BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!field.IsInitOnly && (field.IsPublic || field.IsDefined(typeof(SerializeField))))
                        yield return field;
        }
    }

    public class ScriptableObject : Object
    {
    }

    public class Sprite : Object
    {
    }

    public class AudioClip : Object
    {
    }

    public class GameObject : Object
    {
        internal readonly List<Component> Components = new List<Component>();
        internal bool ActiveSelf = true;
        internal readonly Machine Machine;
        public Transform transform { get; }

        /// <summary>A new object belongs to the current machine's scene; made with no current machine, it is a prefab.</summary>
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            Machine = Machine.Current;
            Machine?.Objects.Add(this);
            transform = (Transform) Attach(components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform());
            foreach (var type in components.Where(t => !typeof(Transform).IsAssignableFrom(t)))
                AddComponent(type);
        }

        public GameObject gameObject => this;

        public bool activeSelf => ActiveSelf;

        public bool activeInHierarchy => ActiveSelf && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// This stub only sets the flag. Unity would also call OnEnable or OnDisable on the
        /// object's behaviours, and Awake on first activation.
        /// </summary>
        public void SetActive(bool value) => ActiveSelf = value;

        internal Component Attach(Component component)
        {
            component.gameObject = this;
            Components.Add(component);
            if (component is MonoBehaviour behaviour)
                Machine?.Behaviours.Add(behaviour);
            return component;
        }

        /// <summary>Runs the constructor, then Awake.</summary>
        public Component AddComponent(Type componentType)
        {
            // This stub sends Awake at once even when the object is inactive, unlike Unity, which
            // holds Awake back until the object is first active in the hierarchy.
            var component = Attach((Component) Activator.CreateInstance(componentType, true));
            Machine?.Awaken(component);
            return component;
        }

        public T AddComponent<T>() where T : Component => (T) AddComponent(typeof(T));

        public T GetComponent<T>() => Components.OfType<T>().FirstOrDefault();

        public T[] GetComponents<T>() => Components.OfType<T>().ToArray();

        public T GetComponentInParent<T>()
        {
            for (var t = transform; !(t is null); t = t.parent)
                foreach (var component in t.gameObject.Components.OfType<T>())
                    return component;
            return default;
        }

        /// <summary>The active objects of the tree, this one first, as Unity's default leaves the inactive out.</summary>
        public T[] GetComponentsInChildren<T>()
        {
            if (!activeInHierarchy)
                return new T[0];
            return Components.OfType<T>().Concat(transform.Children.SelectMany(c => c.gameObject.GetComponentsInChildren<T>())).ToArray();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();

        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// A plain field here, so changing it calls neither OnEnable nor OnDisable, unlike Unity's
        /// enabled property.
        /// </summary>
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>Runs the routine to its first yield at once; it belongs to this behaviour and ends with it.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine(this, routine);
            // The routine starts even when this object is inactive, unlike Unity, which logs an
            // error and does not start it.
            Machine.Current.Coroutines.Add(coroutine);
            Machine.Current.Step(coroutine);
            return coroutine;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null)
                routine.Done = true;
        }

        public void StopAllCoroutines()
        {
            foreach (var coroutine in Machine.Current.Coroutines.Where(c => c.Owner == this))
                coroutine.Done = true;
        }
    }

    /// <summary>
    /// Parent and children, with position = parent's position + localPosition (no rotation or scale
    /// inheritance); euler angles are read back in [0, 360).
    /// </summary>
    public class Transform : Component
    {
        internal readonly List<Transform> Children = new List<Transform>();
        private Vector3 _eulerAngles;
        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;

        public Transform parent { get; private set; }

        public int childCount => Children.Count;

        public Transform GetChild(int index) => Children[index];

        public Vector3 position
        {
            get => (parent is null ? Vector3.zero : parent.position) + localPosition;
            set => localPosition = value - (parent is null ? Vector3.zero : parent.position);
        }

        public Vector3 eulerAngles
        {
            get => _eulerAngles;
            set => _eulerAngles = new Vector3(Wrap(value.x), Wrap(value.y), Wrap(value.z));
        }

        private static float Wrap(float angle) => (angle % 360 + 360) % 360;

        public void Rotate(Vector3 eulers) => eulerAngles += eulers;

        /// <summary>
        /// The local position is kept, so the world position moves with the new parent. Unity's
        /// SetParent with one argument keeps the world position instead and recomputes the local
        /// one.
        /// </summary>
        public void SetParent(Transform newParent)
        {
            parent?.Children.Remove(this);
            parent = newParent;
            newParent?.Children.Add(this);
        }

        public int GetSiblingIndex() => parent is null ? 0 : parent.Children.IndexOf(this);

        /// <summary>An index past the last place puts the object last.</summary>
        public void SetSiblingIndex(int index)
        {
            if (parent is null)
                return;
            parent.Children.Remove(this);
            parent.Children.Insert(Mathf.Clamp(index, 0, parent.Children.Count), this);
        }

        internal virtual void CopyFrom(Transform other)
        {
            localPosition = other.localPosition;
            localScale = other.localScale;
            _eulerAngles = other._eulerAngles;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;

        internal override void CopyFrom(Transform other)
        {
            base.CopyFrom(other);
            sizeDelta = ((RectTransform) other).sizeDelta;
        }
    }

    public class SpriteRenderer : Component
    {
        public Sprite sprite;
        public int sortingOrder;
    }

    /// <summary>There is no sound device here: Play plays nothing.</summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1;

        public void Play()
        {
        }
    }

    public sealed class Coroutine
    {
        internal readonly MonoBehaviour Owner;
        internal readonly IEnumerator Routine;
        internal bool Done;
        internal int Frame;
        internal float Until;
        internal object Wait;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Owner = owner;
            Routine = routine;
        }
    }

    public sealed class WaitForSeconds
    {
        internal readonly float Seconds;

        public WaitForSeconds(float seconds) => Seconds = seconds;
    }

    public sealed class WaitForFixedUpdate
    {
    }

    public static class Time
    {
        public static float time => Machine.Time;

        public static float deltaTime => Machine.DeltaTime;
    }

    /// <summary>Each machine has its own generator, seeded by InitState.</summary>
    public static class Random
    {
        public static void InitState(int seed) => Machine.Current.Random = new System.Random(seed);

        /// <summary>The max is excluded.</summary>
        public static int Range(int minInclusive, int maxExclusive) =>
            maxExclusive <= minInclusive ? minInclusive : Machine.Current.Random.Next(minInclusive, maxExclusive);

        /// <summary>The max is included.</summary>
        public static float Range(float minInclusive, float maxInclusive) =>
            minInclusive + (maxInclusive - minInclusive) * (float) (Machine.Current.Random.Next() / (double) (int.MaxValue - 1));
    }

    public static class Mathf
    {
        public static float Abs(float f) => Math.Abs(f);

        public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
    }

    public enum KeyCode
    {
        Escape = 27
    }

    public static class Input
    {
        public static Vector3 mousePosition => Machine.Current.MousePosition;

        /// <summary>True only during the frame in which the host pressed the key.</summary>
        public static bool GetKeyDown(KeyCode key) => Machine.Current.KeysDown.Contains(key);
    }

    /// <summary>Kept per machine.</summary>
    public static class PlayerPrefs
    {
        public static int GetInt(string key, int defaultValue) =>
            Machine.Current.Prefs.TryGetValue(key, out var value) ? value : defaultValue;

        public static void SetInt(string key, int value) => Machine.Current.Prefs[key] = value;
    }

    public static class Application
    {
        /// <summary>Closes the machine; the host takes it out of the frames.</summary>
        public static void Quit() => Machine.Current.Closed = true;
    }

    public static class Debug
    {
        public static void Log(object message) => Machine.Print(message?.ToString());

        public static void LogException(Exception exception) => Machine.Print("Exception: " + exception);
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
    }

    /// <summary>Equality is approximate, as in Unity: within 1e-5.</summary>
    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 zero => new Vector2(0, 0);

        public static Vector2 Lerp(Vector2 a, Vector2 b, float t)
        {
            t = t < 0 ? 0 : t > 1 ? 1 : t;
            return new Vector2(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t);
        }

        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);

        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);

        public static Vector2 operator -(Vector2 a) => new Vector2(-a.x, -a.y);

        public static Vector2 operator *(float d, Vector2 a) => new Vector2(a.x * d, a.y * d);

        public static bool operator ==(Vector2 a, Vector2 b) => (a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y) < 1e-10f;

        public static bool operator !=(Vector2 a, Vector2 b) => !(a == b);

        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);

        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);

        public override bool Equals(object other) => other is Vector2 v && this == v;

        /// <summary>
        /// Every vector hashes to 0, unlike Unity, which hashes the components. Hashed collections
        /// keyed by vectors still work but put all keys in one bucket.
        /// </summary>
        public override int GetHashCode() => 0;

        public override string ToString() => $"({x:0.##}, {y:0.##})";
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

        public static Vector3 zero => new Vector3(0, 0, 0);

        public static Vector3 one => new Vector3(1, 1, 1);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);

        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);

        public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);

        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);

        public static bool operator ==(Vector3 a, Vector3 b) => (Vector2) a == (Vector2) b && Math.Abs(a.z - b.z) < 1e-5f;

        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);

        public override bool Equals(object other) => other is Vector3 v && this == v;

        public override int GetHashCode() => 0;
    }
}
