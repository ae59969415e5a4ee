// Stand-in for the Unity engine's objects and player loop, not the engine: just enough for the
// game's scripts to get their messages, coroutines and trigger contacts as Unity gives them.
// Positions add up along the parents; rotations are each transform's own and are not inherited.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        internal bool destroyed;

        /// <summary>
        /// The object goes at the end of the frame.
        /// </summary>
        public static void Destroy(Object obj)
        {
            // Only GameObjects can be destroyed in this stub: passing a component throws
            // InvalidCastException, while Unity's Destroy also removes a single component.
            Engine.destroying.Add((GameObject)obj);
        }

        /// <summary>
        /// A component passed here throws InvalidCastException in this stub, whereas Unity accepts
        /// a component and keeps its GameObject.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
            ((GameObject)target).kept = true;
        }

        /// <summary>
        /// As in Unity, a destroyed object counts as null.
        /// </summary>
        public static implicit operator bool(Object obj) => !(obj is null) && !obj.destroyed;
        public static bool operator ==(Object a, Object b) => a ? ReferenceEquals(a, b) : !b;
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => base.Equals(other);
        public override int GetHashCode() => base.GetHashCode();
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool kept;
        bool active = true;

        public string tag = "Untagged";
        public Transform transform { get; }
        public GameObject gameObject => this;

        public GameObject(string name = "New Game Object")
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            Engine.objects.Add(this);
        }

        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            bool was = activeInHierarchy;
            active = value;
            if (activeInHierarchy != was)
                Engine.Activate(this, !was);
        }

        /// <summary>
        /// On an active object a behaviour wakes at once; on an inactive one it waits for activation.
        /// </summary>
        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            components.Add(component);
            if (activeInHierarchy && component is MonoBehaviour behaviour)
                Engine.Wake(behaviour);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        /// <summary>
        /// Calls the method, public or not, on each behaviour that has it, with the value where it
        /// takes one.
        /// </summary>
        public void SendMessage(string methodName, object value = null)
        {
            // In this stub a method that no behaviour has is skipped silently; Unity's SendMessage
            // logs an error by default when the message has no receiver.
            foreach (MonoBehaviour behaviour in GetComponents<MonoBehaviour>())
                behaviour.Call(methodName, value);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public bool CompareTag(string tag) => gameObject.tag == tag;
    }

    public class Behaviour : Component
    {
        bool isEnabled = true;

        public bool enabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled == value)
                    return;
                isEnabled = value;
                if (this is MonoBehaviour behaviour && behaviour.awoken && gameObject.activeInHierarchy)
                    behaviour.Call(value ? "OnEnable" : "OnDisable");
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal class Routine
        {
            public IEnumerator body;
            public string name;
            public object wait;
            public double until;
        }

        internal bool awoken, started;
        internal readonly List<Routine> routines = new List<Routine>();

        /// <summary>
        /// Runs the body at once up to its first yield.
        /// </summary>
        public void StartCoroutine(IEnumerator routine) => Run(new Routine { body = routine });
        public void StartCoroutine(string methodName) => Run(new Routine { body = (IEnumerator)Method(methodName).Invoke(this, null), name = methodName });

        /// <summary>
        /// Stops only the coroutines started by that name.
        /// </summary>
        public void StopCoroutine(string methodName) => routines.RemoveAll(routine => routine.name == methodName);

        void Run(Routine routine)
        {
            routines.Add(routine);
            Step(routine);
        }

        void Step(Routine routine)
        {
            try
            {
                if (routine.body.MoveNext())
                {
                    routine.wait = routine.body.Current;
                    if (routine.wait is WaitForSeconds wait)
                        routine.until = Time.now + wait.seconds;
                    return;
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
            routines.Remove(routine);
        }

        internal void RunCoroutines()
        {
            foreach (Routine routine in routines.ToArray())
            {
                bool ready = routine.wait is WaitForSeconds ? Time.now >= routine.until - 1e-6 : !(routine.wait is AsyncOperation load) || load.isDone;
                if (ready && routines.Contains(routine))
                    Step(routine);
            }
        }

        MethodInfo Method(string name) => GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

        /// <summary>
        /// An exception is logged and the caller goes on, as in Unity.
        /// </summary>
        internal void Call(string name, object value = null)
        {
            try
            {
                MethodInfo method = Method(name);
                method?.Invoke(this, method.GetParameters().Length == 0 ? null : new[] { value });
            }
            catch (Exception e)
            {
                Debug.LogError((e as TargetInvocationException)?.InnerException ?? e);
            }
        }
    }

    public class Transform : Component
    {
        Transform parentTransform;
        public readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion localRotation;

        public Transform parent
        {
            get => parentTransform;
            set
            {
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
            }
        }

        public Vector3 position
        {
            get => parentTransform ? parentTransform.position + localPosition : localPosition;
            set => localPosition = parentTransform ? value - parentTransform.position : value;
        }

        public Quaternion rotation
        {
            get => localRotation;
            set => localRotation = value;
        }

        public void Translate(Vector3 translation)
        {
            localPosition = localPosition + translation;
        }
    }

    /// <summary>
    /// A box of the given size around its object's position.
    /// </summary>
    public class Collider : Component
    {
        public bool isTrigger;
        public Vector3 size = new Vector3(1, 1, 1);
    }

    /// <summary>
    /// The host's side: the objects, the scene builders by name, and the frame.
    /// </summary>
    public static class Engine
    {
        public static readonly List<GameObject> objects = new List<GameObject>();
        public static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        internal static readonly List<GameObject> destroying = new List<GameObject>();
        static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();
        static double fixedTime;

        public static List<GameObject> Roots() => objects.Where(o => o.transform.parent == null).ToList();

        /// <summary>
        /// Destroys every object that DontDestroyOnLoad does not keep, then builds the scene.
        /// </summary>
        public static void Load(string scene)
        {
            foreach (GameObject root in Roots())
                if (!root.kept)
                    Remove(root);
            scenes[scene]();
        }

        /// <summary>
        /// Starts over: every object goes, kept ones too, and time runs at normal speed.
        /// </summary>
        public static void Reset()
        {
            Roots().ForEach(Remove);
            Application.loading = null;
            Time.timeScale = 1;
        }

        public static void Frame(float dt)
        {
            Application.Advance(dt);
            Time.deltaTime = dt * Time.timeScale;
            Time.now += Time.deltaTime;
            // FixedUpdate runs here before the Start loop below, so a behaviour activated since
            // the last frame gets FixedUpdate before its Start; Unity calls Start before the first
            // FixedUpdate.
            for (fixedTime += Time.deltaTime; fixedTime >= 0.02 - 1e-6; fixedTime -= 0.02)
            {
                Send("FixedUpdate");
                Triggers();
            }
            foreach (MonoBehaviour behaviour in Live())
            {
                if (!behaviour.started && Ready(behaviour))
                {
                    behaviour.started = true;
                    behaviour.Call("Start");
                }
            }
            Send("Update");
            foreach (MonoBehaviour behaviour in Live())
                behaviour.RunCoroutines();
            Send("LateUpdate");
            foreach (GameObject gameObject in destroying.ToArray())
                Remove(gameObject);
            destroying.Clear();
        }

        static List<MonoBehaviour> Live() => objects.Where(o => o.activeInHierarchy).SelectMany(o => o.GetComponents<MonoBehaviour>()).ToList();

        static bool Ready(MonoBehaviour behaviour) => !behaviour.destroyed && behaviour.enabled && behaviour.gameObject.activeInHierarchy;

        static void Send(string message)
        {
            foreach (MonoBehaviour behaviour in Live())
                if (Ready(behaviour))
                    behaviour.Call(message);
        }

        /// <summary>
        /// OnTriggerEnter goes to both objects when two colliders, one a trigger, begin to overlap.
        /// </summary>
        static void Triggers()
        {
            List<Collider> colliders = objects.Where(o => o.activeInHierarchy).SelectMany(o => o.GetComponents<Collider>()).ToList();
            HashSet<(Collider, Collider)> now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < colliders.Count; i++)
            {
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    Collider a = colliders[i], b = colliders[j];
                    // In this stub no Rigidbody is needed for a contact, unlike Unity, and only
                    // OnTriggerEnter is sent, never OnTriggerStay or OnTriggerExit.
                    if ((a.isTrigger || b.isTrigger) && Overlap(a, b) && now.Add((a, b)) && !touching.Contains((a, b)))
                    {
                        a.gameObject.SendMessage("OnTriggerEnter", b);
                        b.gameObject.SendMessage("OnTriggerEnter", a);
                    }
                }
            }
            touching = now;
        }

        static bool Overlap(Collider a, Collider b)
        {
            Vector3 d = a.transform.position - b.transform.position;
            return Math.Abs(d.x) * 2 < a.size.x + b.size.x && Math.Abs(d.y) * 2 < a.size.y + b.size.y && Math.Abs(d.z) * 2 < a.size.z + b.size.z;
        }

        /// <summary>
        /// Awake once, when first active in the hierarchy; then OnEnable while it stays active.
        /// </summary>
        internal static void Wake(MonoBehaviour behaviour)
        {
            if (!behaviour.awoken)
            {
                behaviour.awoken = true;
                behaviour.Call("Awake");
            }
            if (behaviour.enabled && behaviour.gameObject.activeInHierarchy)
                behaviour.Call("OnEnable");
        }

        /// <summary>
        /// An activation or deactivation reaches the children that are active themselves.
        /// </summary>
        internal static void Activate(GameObject gameObject, bool on)
        {
            foreach (MonoBehaviour behaviour in gameObject.GetComponents<MonoBehaviour>())
            {
                if (on && gameObject.activeInHierarchy)
                {
                    Wake(behaviour);
                }
                else if (!on)
                {
                    behaviour.routines.Clear();
                    if (behaviour.enabled && behaviour.awoken)
                        behaviour.Call("OnDisable");
                }
            }
            foreach (Transform child in gameObject.transform.children.ToArray())
                if (child.gameObject.activeSelf)
                    Activate(child.gameObject, on);
        }

        static void Remove(GameObject gameObject)
        {
            if (gameObject.destroyed)
                return;
            if (gameObject.activeInHierarchy)
                Activate(gameObject, false);
            gameObject.transform.parent = null;
            Mark(gameObject);
        }

        /// <summary>
        /// No OnDestroy is called in this stub, whereas Unity calls OnDestroy on the behaviours of
        /// a destroyed object that had been active.
        /// </summary>
        static void Mark(GameObject gameObject)
        {
            gameObject.destroyed = gameObject.transform.destroyed = true;
            gameObject.components.ForEach(component => component.destroyed = true);
            objects.Remove(gameObject);
            gameObject.transform.children.ForEach(child => Mark(child.gameObject));
        }
    }
}
