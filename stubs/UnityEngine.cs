// Stand-in for the UnityEngine host (not the engine): plain objects with only the members the mod calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        private string _name = "";
        internal bool Dead;

        public virtual string name { get { return _name; } set { _name = value; } }

        private static bool Alive(Object o) => (object)o != null && !o.Dead;

        public static bool operator ==(Object a, Object b)
        {
            bool la = Alive(a), lb = Alive(b);
            return la && lb ? ReferenceEquals(a, b) : la == lb;
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => Alive(o);

        public override bool Equals(object o) => o is Object other ? this == other : o == null && Dead;

        public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);

        public override string ToString() => Dead ? "null" : name + " (" + GetType().Name + ")";

        /// <summary>Destroys at once: OnDisable/OnDestroy run, and the object compares == null after.</summary>
        public static void Destroy(Object o)
        {
            if (!Alive(o)) return;
            if (o is GameObject go) go.Kill();
            else if (o is Component c) c.gameObject.Remove(c);
            else o.Dead = true;
        }

        public static void DestroyImmediate(Object o) => Destroy(o);

        public static void DontDestroyOnLoad(Object o) { }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            List<T> found = new List<T>();
            foreach (GameObject go in GameObject.All.ToArray())
            {
                if (!go.activeInHierarchy) continue;
                if (go is T g) found.Add(g);
                foreach (Component c in go.Components)
                    if (c is T t) found.Add(t);
            }
            return found.ToArray();
        }

        /// <summary>Copies the original's hierarchy; components are shallow copies of the originals.</summary>
        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null);

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            GameObject source = original as GameObject ?? ((Component)(Object)original).gameObject;
            GameObject copy = source.Copy(parent);
            if (original is GameObject) return (T)(Object)copy;
            return (T)(Object)copy.Components[source.Components.IndexOf((Component)(Object)original)];
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            GameObject source = original as GameObject ?? ((Component)(Object)original).gameObject;
            // Placed before it wakes, as Unity does, so Awake sees the position.
            bool active = source.activeSelf;
            source.activeSelf = false;
            T copy;
            try { copy = Instantiate(original, null); }
            finally { source.activeSelf = active; }
            GameObject go = copy as GameObject ?? ((Component)(Object)copy).gameObject;
            go.transform.position = position;
            go.transform.rotation = rotation;
            go.SetActive(active);
            return copy;
        }

        internal Object Clone() => (Object)MemberwiseClone();
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> All = new List<GameObject>();
        internal List<Component> Components = new List<Component>();
        internal bool activeSelfField = true;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            All.Add(this);
            Components.Add(Array.IndexOf(components ?? Type.EmptyTypes, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform());
            Components[0].go = this;
            Components[0].Awoken = true;
            foreach (Type type in components ?? Type.EmptyTypes)
                if (type != typeof(RectTransform)) AddComponent(type);
        }

        public Transform transform => (Transform)Components[0];
        public GameObject gameObject => this;

        public bool activeSelf { get { return activeSelfField; } internal set { activeSelfField = value; } }

        public bool activeInHierarchy => activeSelfField && !Dead && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (activeSelfField == value) return;
            bool was = activeInHierarchy;
            activeSelfField = value;
            Changed(was);
        }

        /// <summary>Runs Awake/OnEnable or OnDisable over the hierarchy when activeInHierarchy changed.</summary>
        internal void Changed(bool was)
        {
            bool now = activeInHierarchy;
            if (was == now) return;
            foreach (Component c in Components.ToArray())
            {
                if (c.Dead) continue;
                if (now) Messages.Wake(c);
                else if (c is Behaviour b && b.enabled) Messages.Send(c, "OnDisable");
            }
            foreach (Transform child in transform)
                if (child.gameObject.activeSelfField) child.gameObject.Changed(was);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            if (type == typeof(Transform) || type == typeof(RectTransform) && transform is RectTransform) return transform;
            if (type == typeof(RectTransform))
            {
                RectTransform rect = new RectTransform();
                rect.Take(transform);
                Components[0] = rect;
                return rect;
            }
            Component c = (Component)Activator.CreateInstance(type, true);
            c.go = this;
            Components.Add(c);
            if (activeInHierarchy) Messages.Wake(c);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in Components)
                if (c is T t) return t;
            return default(T);
        }

        public Component GetComponent(string type) => Components.Find(c => c.GetType().Name == type);

        public T[] GetComponents<T>()
        {
            List<T> found = new List<T>();
            foreach (Component c in Components)
                if (c is T t) found.Add(t);
            return found.ToArray();
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            T[] all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> found = new List<T>();
            Collect(found, includeInactive);
            return found.ToArray();
        }

        // Active from the object asked down, so a prefab under the example's inactive holder reads as one outside the scene.
        private void Collect<T>(List<T> found, bool includeInactive)
        {
            if (!includeInactive && (!activeSelf || Dead)) return;
            found.AddRange(GetComponents<T>());
            foreach (Transform child in transform) child.gameObject.Collect(found, includeInactive);
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default(T);
        }

        internal void Remove(Component c)
        {
            if (c is Transform) return;
            if (c.Awoken && activeInHierarchy && c is Behaviour b && b.enabled) Messages.Send(c, "OnDisable");
            if (c.Awoken) Messages.Send(c, "OnDestroy");
            c.Dead = true;
            Components.Remove(c);
            Messages.Stop(c);
        }

        internal void Kill()
        {
            if (Dead) return;
            foreach (Transform child in transform) child.gameObject.Kill();
            bool active = activeInHierarchy;
            foreach (Component c in Components.ToArray())
            {
                if (c is Transform || c.Dead) continue;
                if (c.Awoken && active && c is Behaviour b && b.enabled) Messages.Send(c, "OnDisable");
            }
            foreach (Component c in Components.ToArray())
            {
                if (c is Transform || c.Dead) continue;
                if (c.Awoken) Messages.Send(c, "OnDestroy");
                c.Dead = true;
                Messages.Stop(c);
            }
            transform.Unlink();
            transform.Dead = true;
            Dead = true;
            All.Remove(this);
        }

        internal GameObject Copy(Transform parent)
        {
            GameObject copy = (GameObject)Clone();
            copy.name = name + (parent == null ? "(Clone)" : "");
            copy.Components = new List<Component>();
            copy.activeSelfField = false;
            All.Add(copy);
            foreach (Component c in Components)
            {
                Component cc = (Component)c.Clone();
                cc.go = copy;
                cc.Awoken = cc is Transform;
                if (cc is MonoBehaviour m) m.Started = false;
                copy.Components.Add(cc);
            }
            copy.transform.Reset(parent);
            foreach (Transform child in transform) child.gameObject.Copy(copy.transform);
            copy.activeSelfField = activeSelfField;
            copy.Changed(false);
            return copy;
        }
    }

    public class Component : Object
    {
        internal GameObject go;
        internal bool Awoken;

        public GameObject gameObject => go;
        public Transform transform => go?.transform;
        public override string name { get { return go.name; } set { go.name = value; } }
        public T GetComponent<T>() => go.GetComponent<T>();
        public Component GetComponent(string type) => go.GetComponent(type);
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => go.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => go.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => go.GetComponentInParent<T>();
    }

    public class Behaviour : Component
    {
        private bool _enabled = true;

        public bool enabled
        {
            get { return _enabled; }
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (Awoken && !Dead && go.activeInHierarchy) Messages.Send(this, value ? "OnEnable" : "OnDisable");
            }
        }

        public bool isActiveAndEnabled => _enabled && !Dead && go.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool Started;

        /// <summary>Runs the routine to its first yield now, then on from frame to frame.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine c = new Coroutine { Owner = this, Routine = routine };
            Messages.Routines.Add(c);
            c.Step();
            return c;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine == null) return;
            routine.Done = true;
            Messages.Routines.Remove(routine);
        }
    }

    /// <summary>Whatever the routine yields, it goes on in the next frame.</summary>
    public sealed class Coroutine
    {
        internal MonoBehaviour Owner;
        internal IEnumerator Routine;
        internal bool Done;

        internal void Step()
        {
            if (Done) return;
            bool more;
            try { more = Routine.MoveNext(); }
            catch (Exception e) { Debug.LogException(e); more = false; }
            if (!more)
            {
                Done = true;
                Messages.Routines.Remove(this);
            }
        }
    }

    /// <summary>Sends Unity's messages (Awake, Start, Update...) by name, as the engine does.</summary>
    internal static class Messages
    {
        private static readonly Dictionary<(Type, string), MethodInfo> Found = new Dictionary<(Type, string), MethodInfo>();
        internal static readonly List<Coroutine> Routines = new List<Coroutine>();

        internal static void Send(Object target, string message)
        {
            Type type = target.GetType();
            if (!Found.TryGetValue((type, message), out MethodInfo method))
            {
                for (Type t = type; t != null && method == null; t = t.BaseType)
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                Found[(type, message)] = method;
            }
            if (method == null) return;
            // As in Unity, a thrown message is logged and the caller goes on.
            try { method.Invoke(target, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        internal static void Wake(Component c)
        {
            if (!c.Awoken)
            {
                c.Awoken = true;
                Send(c, "Awake");
            }
            if (c is Behaviour b && b.enabled && !c.Dead) Send(c, "OnEnable");
        }

        internal static void Stop(Component c)
        {
            foreach (Coroutine r in Routines.ToArray())
                if (r.Owner == (object)c)
                {
                    r.Done = true;
                    Routines.Remove(r);
                }
        }
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform _parent;
        internal List<Transform> _children = new List<Transform>();
        internal Vector3 _localPosition;
        private Quaternion _localRotation = Quaternion.identity;
        private Vector3 _localScale = Vector3.one;

        public virtual Vector3 localPosition { get { return _localPosition; } set { _localPosition = value; } }
        public Vector3 localScale { get { return _localScale; } set { _localScale = value; } }

        public Vector3 position
        {
            get { return _parent == null ? localPosition : _parent.TransformPoint(localPosition); }
            set { localPosition = _parent == null ? value : _parent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return _parent == null ? _localRotation : _parent.rotation * _localRotation; }
            set { _localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value; }
        }

        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
        public Vector3 lossyScale => _parent == null ? _localScale : Vector3.Scale(_parent.lossyScale, _localScale);
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;

        public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 local = Quaternion.Inverse(rotation) * (p - position);
            Vector3 s = lossyScale;
            return new Vector3(local.x / s.x, local.y / s.y, local.z / s.z);
        }

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                Matrix4x4 local = Matrix4x4.TRS(localPosition, _localRotation, _localScale);
                return _parent == null ? local : _parent.localToWorldMatrix * local;
            }
        }

        public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;

        public Transform parent { get { return _parent; } set { SetParent(value, true); } }

        public void SetParent(Transform p) => SetParent(p, true);

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == (object)_parent) return;
            Vector3 pos = position;
            Quaternion rot = rotation;
            Vector3 scale = lossyScale;
            bool was = gameObject.activeInHierarchy;
            Unlink();
            _parent = p;
            p?._children.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                Vector3 ps = p == null ? Vector3.one : p.lossyScale;
                _localScale = new Vector3(scale.x / ps.x, scale.y / ps.y, scale.z / ps.z);
            }
            gameObject.Changed(was);
        }

        internal void Unlink()
        {
            _parent?._children.Remove(this);
            _parent = null;
        }

        /// <summary>Starts a copy made by Instantiate: no children yet, under the given parent.</summary>
        internal void Reset(Transform p)
        {
            _children = new List<Transform>();
            _parent = p;
            p?._children.Add(this);
        }

        /// <summary>Takes the place of the Transform a RectTransform replaces.</summary>
        internal void Take(Transform old)
        {
            go = old.go;
            Awoken = true;
            _localPosition = old._localPosition;
            _localRotation = old._localRotation;
            _localScale = old._localScale;
            _parent = old._parent;
            if (_parent != null) _parent._children[_parent._children.IndexOf(old)] = this;
            _children = old._children;
            foreach (Transform child in _children) child._parent = this;
            old.Dead = true;
        }

        public Transform Find(string path)
        {
            Transform at = this;
            foreach (string part in path.Split('/'))
            {
                Transform next = null;
                foreach (Transform child in at._children)
                    if (child.name == part)
                    {
                        next = child;
                        break;
                    }
                if (next == null) return null;
                at = next;
            }
            return at;
        }

        public bool IsChildOf(Transform p)
        {
            for (Transform t = this; t != null; t = t._parent)
                if (t == (object)p) return true;
            return false;
        }

        public void SetAsFirstSibling()
        {
            if (_parent == null) return;
            _parent._children.Remove(this);
            _parent._children.Insert(0, this);
        }

        /// <summary>Walks a copy of the child list, so children can be destroyed while walking.</summary>
        public IEnumerator GetEnumerator() => _children.ToArray().GetEnumerator();
    }

    public sealed class RectTransform : Transform
    {
        public enum Axis { Horizontal, Vertical }

        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public Vector2 anchoredPosition;
        public Vector2 sizeDelta = new Vector2(100, 100);

        /// <summary>The parent rect's size; a root canvas fills the screen.</summary>
        private Vector2 ParentSize => _parent is RectTransform p ? p.rect.size : Vector2.zero;

        private bool ScreenRoot => !(_parent is RectTransform) && go != null && go.GetComponent<Canvas>() != null;

        public Rect rect
        {
            get
            {
                Vector2 size = ScreenRoot ? new Vector2(Screen.width, Screen.height)
                    : Vector2.Scale(ParentSize, anchorMax - anchorMin) + sizeDelta;
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }

        private Vector2 AnchorPoint
        {
            get
            {
                Rect r = ((RectTransform)_parent).rect;
                return r.min + Vector2.Scale(r.size, anchorMin + Vector2.Scale(anchorMax - anchorMin, pivot));
            }
        }

        public override Vector3 localPosition
        {
            get
            {
                if (!(_parent is RectTransform)) return _localPosition;
                Vector2 p = AnchorPoint + anchoredPosition;
                return new Vector3(p.x, p.y, _localPosition.z);
            }
            set
            {
                _localPosition = value;
                if (_parent is RectTransform) anchoredPosition = new Vector2(value.x, value.y) - AnchorPoint;
            }
        }

        public Vector2 offsetMin
        {
            get { return anchoredPosition - Vector2.Scale(sizeDelta, pivot); }
            set
            {
                Vector2 change = value - offsetMin;
                sizeDelta -= change;
                anchoredPosition += Vector2.Scale(change, Vector2.one - pivot);
            }
        }

        public Vector2 offsetMax
        {
            get { return anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot); }
            set
            {
                Vector2 change = value - offsetMax;
                sizeDelta += change;
                anchoredPosition += Vector2.Scale(change, pivot);
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            int i = (int)axis;
            sizeDelta[i] = size - ParentSize[i] * (anchorMax[i] - anchorMin[i]);
        }

        /// <summary>Bottom left, top left, top right, bottom right, in world space.</summary>
        public void GetWorldCorners(Vector3[] corners)
        {
            Rect r = rect;
            corners[0] = TransformPoint(new Vector3(r.xMin, r.yMin));
            corners[1] = TransformPoint(new Vector3(r.xMin, r.yMax));
            corners[2] = TransformPoint(new Vector3(r.xMax, r.yMax));
            corners[3] = TransformPoint(new Vector3(r.xMax, r.yMin));
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public static class Screen
    {
        public static int width => 1920;
        public static int height => 1080;
    }

    public static class Input
    {
        public static bool GetKeyDown(KeyCode key) => UnityHost.Down.Contains(key);
        public static bool GetKey(KeyCode key) => UnityHost.Down.Contains(key);
    }

    public enum KeyCode
    {
        None, Backspace, Tab, Clear, Return, Pause, Escape, Space, Delete, Insert, Home, End, PageUp, PageDown,
        UpArrow, DownArrow, RightArrow, LeftArrow,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Keypad0, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadPeriod, KeypadDivide, KeypadMultiply, KeypadMinus, KeypadPlus, KeypadEnter,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, F13, F14, F15,
        Numlock, CapsLock, ScrollLock, RightShift, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Comma, Minus, Period, Slash, Semicolon, Equals, LeftBracket, Backslash, RightBracket, BackQuote, Quote,
        Mouse0, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6,
    }

    /// <summary>Logs go to standard error, so standard output keeps what the game prints.</summary>
    public static class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine(message);
        public static void LogWarning(object message) => Console.Error.WriteLine("Warning: " + message);
        public static void LogException(Exception e) => Console.Error.WriteLine("Exception: " + e);
    }

    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public sealed class Canvas : Behaviour
    {
        public delegate void WillRenderCanvases();

        /// <summary>Raised at the end of every host frame, where Unity lays out before drawing.</summary>
        public static event WillRenderCanvases willRenderCanvases;

        internal static void Render() => willRenderCanvases?.Invoke();

        public RenderMode renderMode;
        public bool overrideSorting;
        public int sortingOrder;
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool interactable = true;
        public bool blocksRaycasts = true;
    }

    /// <summary>There is no physics engine: a collider is a box of its scale (a metre unscaled) around its position, and casts test these boxes.</summary>
    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
        public Bounds bounds => new Bounds(transform.position, transform.lossyScale);
    }

    public class Rigidbody : Component
    {
        public Vector3 linearVelocity;
    }

    public struct RaycastHit
    {
        public Collider collider { get; set; }
        public Vector3 point { get; set; }
        public float distance { get; set; }
    }

    public static class Physics
    {
        /// <summary>The enabled colliders whose box the ray enters within maxDistance, in no set order.</summary>
        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance, int layerMask)
        {
            int count = 0;
            foreach (Collider collider in Object.FindObjectsOfType<Collider>())
            {
                if (count == results.Length || !collider.enabled) continue;
                Bounds box = collider.bounds;
                float near = 0f, far = maxDistance;
                for (int axis = 0; axis < 3; axis++)
                {
                    float low = box.center[axis] - box.extents[axis], high = box.center[axis] + box.extents[axis];
                    if (Math.Abs(direction[axis]) < 1e-6f)
                    {
                        if (origin[axis] < low || origin[axis] > high) far = -1f;
                        continue;
                    }
                    float t1 = (low - origin[axis]) / direction[axis], t2 = (high - origin[axis]) / direction[axis];
                    near = Math.Max(near, Math.Min(t1, t2));
                    far = Math.Min(far, Math.Max(t1, t2));
                }
                if (near <= far) results[count++] = new RaycastHit { collider = collider, point = origin + direction * near, distance = near };
            }
            return count;
        }

        /// <summary>The enabled colliders whose box meets the box (turned by nothing).</summary>
        public static int OverlapBoxNonAlloc(Vector3 center, Vector3 halfExtents, Collider[] results, Quaternion orientation, int layerMask)
        {
            int count = 0;
            foreach (Collider collider in Object.FindObjectsOfType<Collider>())
            {
                Bounds box = collider.bounds;
                if (count < results.Length && collider.enabled &&
                    Math.Abs(box.center.x - center.x) <= box.extents.x + halfExtents.x &&
                    Math.Abs(box.center.y - center.y) <= box.extents.y + halfExtents.y &&
                    Math.Abs(box.center.z - center.z) <= box.extents.z + halfExtents.z)
                    results[count++] = collider;
            }
            return count;
        }
    }

    public enum TextureFormat { RGBA32 }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public sealed class Texture2D : Texture
    {
        private readonly Color[] _pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true, false) { }

        public Texture2D(int width, int height, TextureFormat format, bool mipChain, bool linear)
        {
            this.width = width;
            this.height = height;
            _pixels = new Color[width * height];
        }

        public void SetPixel(int x, int y, Color color) => _pixels[y * width + x] = color;
        public void Apply() { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
    }

    public static class Shader
    {
        private static readonly Dictionary<string, int> Ids = new Dictionary<string, int>();

        public static int PropertyToID(string name)
        {
            if (!Ids.TryGetValue(name, out int id)) Ids[name] = id = Ids.Count + 1;
            return id;
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<int, Texture> _textures = new Dictionary<int, Texture>();
        public Texture GetTexture(int id) => _textures.TryGetValue(id, out Texture t) ? t : null;
        public void SetTexture(int id, Texture value) => _textures[id] = value;
    }

    public class Mesh : Object
    {
        public Bounds bounds;
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }

    public enum SpriteMeshType { FullRect, Tight }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border)
            => new Sprite { texture = texture };
    }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
}
