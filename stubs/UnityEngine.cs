// A plain stand-in for the Unity engine (no registry serves it): objects, components, maths, time, physics
// bodies and the animator, with only the members that src/ and the start (example/) call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using N = System.Numerics;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        public string name;

        public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;
        // A destroyed object compares equal to null, as in Unity.
        public static bool operator ==(Object a, Object b) => a ? b && ReferenceEquals(a, b) : !b;
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => base.Equals(o);
        public override int GetHashCode() => base.GetHashCode();

        // Clones a prefab (an inactive object) into an active one with copies of its components.
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            // Only a GameObject original works here, and only its own components are copied, as
            // shallow copies whose fields still point where the original's did. Unity also takes a
            // component, clones the children, keeps the original's active state and points
            // references inside the clone at the clone.
            var source = original as GameObject;
            var copy = new GameObject(source.name + "(Clone)") { layer = source.layer };
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            foreach (var c in source.components.Where(c => c is not Transform))
                copy.Attach((Component)c.MemberwiseClone());
            return copy as T;
        }

        public static void Destroy(Object obj, float t = 0) => Engine.destroys.Add((obj, Time.time + t));
    }

    public class GameObject : Object
    {
        public int layer;
        public bool activeSelf { get; private set; } = true;
        internal readonly List<Component> components = new();
        public Transform transform { get; }

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            Engine.objects.Add(this);
        }

        public bool activeInHierarchy => activeSelf && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);
        /// <summary>
        /// Only the flag changes here; Unity also sends OnEnable or OnDisable to the scripts.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;
        public T AddComponent<T>() where T : Component, new() => Attach(new T());
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        internal T Attach<T>(T component) where T : Component
        {
            component.gameObject = this;
            components.Add(component);
            return component;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public bool TryGetComponent<T>(out T component) => (component = GetComponent<T>()) != null;
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;
        /// <summary>
        /// This returns nothing, whereas Unity's returns a Coroutine that can be used to stop it.
        /// </summary>
        public void StartCoroutine(IEnumerator routine) => Engine.Run(this, routine);
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public class SerializeField : Attribute { }

    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    // Children follow their parent's position and rotation.
    public class Transform : Component
    {
        /// <summary>
        /// This is a plain field, so assigning it keeps localPosition and the world position jumps.
        /// Unity's parent setter keeps the world position instead.
        /// </summary>
        public Transform parent;
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;

        public Vector3 position
        {
            get => parent is null ? localPosition : parent.position + parent.rotation * localPosition;
            set => localPosition = parent is null ? value : parent.rotation.Inverse() * (value - parent.position);
        }

        public Quaternion rotation
        {
            get => parent is null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent is null ? value : parent.rotation.Inverse() * value;
        }

        public Vector3 right => rotation * new Vector3(1, 0, 0);
        public Vector3 up => rotation * new Vector3(0, 1, 0);
        public void Rotate(float x, float y, float z) => localRotation *= Quaternion.Euler(x, y, z);
        public Vector3 TransformDirection(float x, float y, float z) => rotation * new Vector3(x, y, z);
        public Vector3 InverseTransformDirection(Vector3 direction) => rotation.Inverse() * direction;
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public float magnitude => MathF.Sqrt(x * x + y * y);
        public static Vector2 operator +(Vector2 a, Vector2 b) => new(a.x + b.x, a.y + b.y);
        public static Vector2 operator *(Vector2 a, float d) => new(a.x * d, a.y * d);
        public static implicit operator Vector3(Vector2 v) => new(v.x, v.y, 0);
        public static implicit operator Vector2(Vector3 v) => new(v.x, v.y);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);
    }

    public struct Quaternion
    {
        N.Quaternion q;
        public static Quaternion identity => new() { q = N.Quaternion.Identity };
        const float Radians = MathF.PI / 180;
        // Unity's order: z, then x, then y.
        public static Quaternion Euler(float x, float y, float z) =>
            new() { q = N.Quaternion.CreateFromYawPitchRoll(y * Radians, x * Radians, z * Radians) };
        internal Quaternion Inverse() => new() { q = N.Quaternion.Inverse(q) };
        public static Quaternion operator *(Quaternion a, Quaternion b) => new() { q = a.q * b.q };
        public static Vector3 operator *(Quaternion r, Vector3 v)
        {
            var t = N.Vector3.Transform(new N.Vector3(v.x, v.y, v.z), r.q);
            return new Vector3(t.X, t.Y, t.Z);
        }
    }

    public static class Mathf
    {
        public static float Min(float a, float b) => Math.Min(a, b);
        public static float Max(float a, float b) => Math.Max(a, b);
    }

    public static class Random
    {
        static readonly System.Random rng = new();
        // Both ends can come up.
        public static float Range(float min, float max) => min + (max - min) * (rng.Next(16777217) / 16777216f);
        // max is left out.
        public static int Range(int min, int max) => rng.Next(min, max);
    }

    public static class Time
    {
        public static float deltaTime, time, timeScale = 1;
        public static int frameCount;
    }

    public enum CursorLockMode { None, Locked }

    public static class Cursor
    {
        public static CursorLockMode lockState;
        public static bool visible = true;
    }

    // Editor drawing: nothing to draw here.
    public static class Gizmos
    {
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
    }

    public struct LayerMask
    {
        public int value;
        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new() { value = value };
    }

    public enum RigidbodyType2D { Dynamic, Kinematic, Static }
    public enum ForceMode2D { Force, Impulse }

    public class Rigidbody2D : Component
    {
        public Vector2 linearVelocity;
        public float gravityScale = 1;
        public RigidbodyType2D bodyType;
        internal Vector2 force;

        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
        {
            if (mode == ForceMode2D.Impulse)
                linearVelocity += force;
            else
                this.force += force;
        }
    }

    // An axis-aligned box; its offset turns with its object.
    public class Collider2D : Behaviour
    {
        /// <summary>
        /// Unity's Collider2D is abstract and has no size. This one acts as a BoxCollider2D, whose
        /// default size is also one by one.
        /// </summary>
        public Vector2 offset, size = new(1, 1);
        public bool isTrigger;

        internal Vector2 center => transform.position + transform.rotation * offset;

        internal Rigidbody2D body
        {
            get
            {
                for (var t = transform; !(t is null); t = t.parent)
                    if (t.GetComponent<Rigidbody2D>() is { } rb)
                        return rb;
                return null;
            }
        }

        internal bool Overlaps(Vector2 point, Vector2 extent) =>
            Math.Abs(center.x - point.x) < (size.x + extent.x) / 2 - 1e-4f &&
            Math.Abs(center.y - point.y) < (size.y + extent.y) / 2 - 1e-4f;
    }

    public static class Physics2D
    {
        static IEnumerable<Collider2D> On(int layerMask) =>
            Engine.Live<Collider2D>().Where(c => c.enabled && (layerMask & 1 << c.gameObject.layer) != 0);

        /// <summary>
        /// The angle is ignored here; Unity turns the box by it.
        /// </summary>
        public static Collider2D OverlapBox(Vector2 point, Vector2 size, float angle, int layerMask) =>
            On(layerMask).FirstOrDefault(c => c.Overlaps(point, size));

        public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask) =>
            On(layerMask).FirstOrDefault(c =>
            {
                float dx = Math.Max(Math.Abs(point.x - c.center.x) - c.size.x / 2, 0);
                float dy = Math.Max(Math.Abs(point.y - c.center.y) - c.size.y / 2, 0);
                return dx * dx + dy * dy < radius * radius;
            });
    }

    public class AudioSource : Behaviour
    {
        public float pitch = 1;
        // No sound here.
        public void Play() { }
    }

    public struct AnimatorStateInfo
    {
        public float length;
    }

    // Each state lasts clipLength ÷ speed, then returns to Idle; the host maps triggers to states and
    // attaches animation events (clip time → method name) to states.
    public class Animator : Behaviour
    {
        public float speed = 1, clipLength = 0.5f;
        public string state = "Idle";
        float stateTime;
        public readonly Dictionary<string, object> parameters = new();
        public readonly Dictionary<string, string> triggers = new();
        public readonly Dictionary<string, (float time, string method)[]> events = new();

        public void SetBool(string name, bool value) => parameters[name] = value;
        public void SetInteger(string name, int value) => parameters[name] = value;

        public void SetTrigger(string name)
        {
            if (triggers.TryGetValue(name, out var target))
                Play(target);
        }

        public void Play(string stateName)
        {
            state = stateName;
            stateTime = 0;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new() { length = clipLength / speed };

        internal void Advance()
        {
            if (state == "Idle")
                return;
            float from = stateTime;
            stateTime += Time.deltaTime * speed;
            foreach (var e in events.GetValueOrDefault(state, []))
                if (e.time > from && e.time <= stateTime)
                    Engine.Send(gameObject, e.method);
            if (stateTime >= clipLength)
                Play("Idle");
        }
    }
}
