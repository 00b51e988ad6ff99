// A plain stand-in for the Unity engine's player loop: the part that the host (example/) drives. One fixed
// step a frame; Awake, Start, FixedUpdate, physics with its trigger messages, Update, coroutines, the
// animators, LateUpdate, due destroys and a scene load asked for during the frame.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        public static readonly List<GameObject> objects = new();
        internal static readonly List<(Object obj, float due)> destroys = new();
        static readonly List<(MonoBehaviour owner, IEnumerator routine, int frame, float until)> routines = new();
        static HashSet<(Collider2D, Collider2D)> touching = new();

        public static void Step()
        {
            Time.frameCount++;
            // Every frame is exactly one 0.02 s step, scaled by timeScale, with one FixedUpdate.
            // In Unity, deltaTime is the measured frame time, and FixedUpdate runs once for each
            // fixed step that fits, which can be none or several per frame.
            Time.deltaTime = 0.02f * Time.timeScale;
            Time.time += Time.deltaTime;
            // Awake waits for the next step after an object appears. Unity calls it during
            // Instantiate or the scene load itself, so here a clone has not run Awake until the
            // following frame.
            foreach (var s in Live<MonoBehaviour>().Where(s => !s.awoken))
            {
                s.awoken = true;
                Call(s, "Awake");
            }
            foreach (var s in Live<MonoBehaviour>().Where(s => s.enabled && !s.started))
            {
                s.started = true;
                Call(s, "Start");
            }
            if (Time.timeScale > 0)
            {
                Each("FixedUpdate");
                Physics();
            }
            Each("Update");
            foreach (var c in routines.ToList())
            {
                if (!c.owner || !c.owner.gameObject.activeInHierarchy)
                    routines.Remove(c);
                else if (c.frame < Time.frameCount && Time.time >= c.until)
                {
                    routines.Remove(c);
                    Run(c.owner, c.routine);
                }
            }
            foreach (var a in Live<Animator>())
                a.Advance();
            Each("LateUpdate");
            foreach (var d in destroys.Where(d => d.due <= Time.time).ToList())
            {
                destroys.Remove(d);
                Remove(d.obj);
            }
            if (SceneManager.pending >= 0)
                Load();
        }

        // Sets a serialized field by name, as loading a scene file does.
        public static T Set<T>(this T target, string field, object value) where T : Object
        {
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
            return target;
        }

        public static List<T> Live<T>() => objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToList();

        // Messages are the scripts' own methods, called by name.
        internal static void Send(GameObject target, string message, params object[] args)
        {
            foreach (var s in target.components.OfType<MonoBehaviour>().ToList())
                Call(s, message, args);
        }

        static void Call(MonoBehaviour script, string message, params object[] args) =>
            script.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(script, args);

        static void Each(string message)
        {
            foreach (var s in Live<MonoBehaviour>().Where(s => s.enabled))
                Call(s, message);
        }

        internal static void Run(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine.MoveNext())
                routines.Add((owner, routine, Time.frameCount, routine.Current is WaitForSeconds w ? Time.time + w.seconds : 0));
        }

        static void Remove(Object obj)
        {
            if (obj is Component c)
            {
                c.destroyed = true;
                c.gameObject.components.Remove(c);
                return;
            }
            foreach (var g in objects.Where(g => Under(g.transform, obj)).ToList())
            {
                g.destroyed = true;
                g.components.ForEach(x => x.destroyed = true);
                objects.Remove(g);
            }
        }

        static bool Under(Transform t, Object obj) => !(t is null) && (ReferenceEquals(t.gameObject, obj) || Under(t.parent, obj));

        static void Load()
        {
            int index = SceneManager.pending;
            SceneManager.pending = -1;
            foreach (var g in objects.ToList())
                Remove(g);
            routines.Clear();
            destroys.Clear();
            touching.Clear();
            SceneManager.scenes[index]();
        }

        // Gravity on Dynamic bodies; velocity moves Dynamic and Kinematic ones; solid colliders of objects
        // with no Dynamic body stop Dynamic bodies.
        static void Physics()
        {
            // Only colliders without a Dynamic body block Dynamic bodies, so two Dynamic bodies
            // pass through each other, and no OnCollision messages are ever sent. In Unity,
            // Dynamic bodies collide with one another.
            var solids = Live<Collider2D>().Where(c => c.enabled && !c.isTrigger && c.body?.bodyType != RigidbodyType2D.Dynamic).ToList();
            foreach (var rb in Live<Rigidbody2D>().Where(rb => rb.bodyType != RigidbodyType2D.Static))
            {
                if (rb.bodyType == RigidbodyType2D.Dynamic)
                    rb.linearVelocity += (rb.force + new Vector2(0, -9.81f * rb.gravityScale)) * Time.deltaTime;
                rb.force = default;
                Move(rb, true, solids);
                Move(rb, false, solids);
            }

            var colliders = Live<Collider2D>().Where(c => c.enabled).ToList();
            var now = new HashSet<(Collider2D, Collider2D)>();
            for (int i = 0; i < colliders.Count; i++)
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    Collider2D a = colliders[i], b = colliders[j];
                    Rigidbody2D ra = a.body, rb = b.body;
                    if ((a.isTrigger || b.isTrigger) && ra != rb && a.Overlaps(b.center, b.size) &&
                        (ra?.bodyType == RigidbodyType2D.Dynamic || rb?.bodyType == RigidbodyType2D.Dynamic))
                        now.Add((a, b));
                }
            foreach (var p in now)
                Pair(p, touching.Contains(p) ? "OnTriggerStay2D" : "OnTriggerEnter2D");
            foreach (var p in touching.Where(p => !now.Contains(p) && p.Item1 && p.Item2))
                Pair(p, "OnTriggerExit2D");
            touching = now;
        }

        static void Pair((Collider2D a, Collider2D b) p, string message)
        {
            Send(p.a.gameObject, message, p.b);
            Send(p.b.gameObject, message, p.a);
        }

        static void Move(Rigidbody2D rb, bool x, List<Collider2D> solids)
        {
            float d = (x ? rb.linearVelocity.x : rb.linearVelocity.y) * Time.deltaTime;
            rb.transform.position += x ? new Vector3(d, 0, 0) : new Vector3(0, d, 0);
            if (rb.bodyType != RigidbodyType2D.Dynamic || d == 0)
                return;
            foreach (var c in rb.gameObject.components.OfType<Collider2D>().Where(c => c.enabled && !c.isTrigger))
                foreach (var s in solids.Where(s => c.Overlaps(s.center, s.size)))
                {
                    float gap = x ? c.center.x - s.center.x : c.center.y - s.center.y;
                    float depth = (x ? c.size.x + s.size.x : c.size.y + s.size.y) / 2 - System.Math.Abs(gap);
                    float back = d > 0 ? -depth : depth;
                    rb.transform.position += x ? new Vector3(back, 0, 0) : new Vector3(0, back, 0);
                    rb.linearVelocity = x ? new Vector2(0, rb.linearVelocity.y) : new Vector2(rb.linearVelocity.x, 0);
                }
        }
    }
}
