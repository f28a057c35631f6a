// Stand-in for the Unity engine's player loop (not a Unity API): the host drives frames, scenes, input and
// application events through this class; lifecycle calls, messages, coroutines, invokes, destroys and
// Instantiate's cloning live here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public static class Engine
    {
        static readonly List<GameObject> s_Objects = new List<GameObject>();
        static readonly List<Component> s_Live = new List<Component>();
        static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        static readonly List<InvokeEntry> s_Invokes = new List<InvokeEntry>();
        static readonly List<KeyValuePair<Object, float>> s_Destroys = new List<KeyValuePair<Object, float>>();
        static readonly List<KeyValuePair<string, Action>> s_Scenes = new List<KeyValuePair<string, Action>>();
        static int s_PendingScene = -1;
        static bool s_InFrame, s_Building;
        static double s_FixedAcc;
        static Transform s_PrefabHolder;

        class InvokeEntry { public MonoBehaviour target; public string method; public float time; }

        public static readonly List<string> GuiLabels = new List<string>();
        public static readonly List<Exception> Exceptions = new List<Exception>(); // thrown by the game's callbacks (the first 1000)
        public static Action<float> PhysicsStep;
        public static Vector3 Acceleration;
        public static bool QuitRequested;

        public static IEnumerable<GameObject> Objects
        {
            get { var r = new List<GameObject>(s_Objects.Count); foreach (var g in s_Objects) if (!g.m_Destroyed) r.Add(g); return r; }
        }

        public static Transform PrefabHolder
        {
            get
            {
                if (s_PrefabHolder == null)
                {
                    var go = new GameObject("PrefabHolder");
                    go.m_ActiveSelf = false;
                    go.m_DontDestroy = true;
                    s_PrefabHolder = go.transform;
                }
                return s_PrefabHolder;
            }
        }

        // ---- host API ----
        public static void RegisterScene(string name, Action build) { s_Scenes.Add(new KeyValuePair<string, Action>(name, build)); }
        public static void LoadScene(string name)
        {
            int i = s_Scenes.FindIndex(s => s.Key == name);
            if (i < 0) Debug.LogError("Scene '" + name + "' couldn't be loaded");
            else LoadScene(i);
        }
        public static void LoadScene(int index)
        {
            if (index < 0 || index >= s_Scenes.Count) { Debug.LogError("Scene " + index + " couldn't be loaded"); return; }
            s_PendingScene = index;
            if (!s_InFrame && !s_Building) LoadPending();
        }
        // As in a scene load, Awake/OnEnable of the built objects wait until the whole scene is built.
        static void LoadPending()
        {
            while (s_PendingScene >= 0)
            {
                int index = s_PendingScene;
                s_PendingScene = -1;
                foreach (var go in s_Objects.ToArray())
                    if (!go.m_Destroyed && (object)go.m_Transform.m_Parent == null && !go.m_DontDestroy) DestroyNow(go);
                Application.s_Level = index;
                Application.s_LevelName = s_Scenes[index].Key;
                s_Building = true;
                Guard(s_Scenes[index].Value);
                s_Building = false;
                foreach (var go in s_Objects.ToArray())
                    if ((object)go.m_Transform.m_Parent == null) Refresh(go, true);
            }
        }

        public static void Frames(int n) { for (int i = 0; i < n; i++) Frame(); }
        // A scene loaded in a frame is built at the start of the next one, so its Start runs before that
        // frame ends and the screen is drawn.
        public static void Frame()
        {
            Time.Advance();
            LoadPending();
            s_InFrame = true;
            Input.BeginFrame();
            RunStarts();
            float fdt = Time.fixedDeltaTime;
            s_FixedAcc += Time.s_Delta;
            while (fdt > 0f && s_FixedAcc >= fdt - 1E-05)
            {
                s_FixedAcc -= fdt;
                Time.s_FixedTime += fdt;
                Time.s_InFixed = true;
                CallAll("FixedUpdate", true);
                if (PhysicsStep != null) Guard(() => PhysicsStep(fdt));
                Time.s_InFixed = false;
            }
            RunStarts();
            CallAll("Update", true);
            RunInvokes();
            ResumeCoroutines();
            CallAll("LateUpdate", true);
            GuiLabels.Clear();
            CallAll("OnGUI", true);
            for (int i = 0; i < s_Destroys.Count; i++)
                if (s_Destroys[i].Value <= Time.s_Time)
                {
                    var o = s_Destroys[i].Key;
                    s_Destroys.RemoveAt(i--);
                    if (!o.m_Destroyed) DestroyNow(o);
                }
            Input.EndFrame();
            s_InFrame = false;
        }

        public static void Reset()
        {
            foreach (var go in s_Objects)
            {
                go.m_Destroyed = true;
                foreach (var c in go.m_Components) c.m_Destroyed = true;
            }
            s_Objects.Clear(); s_Live.Clear(); s_Coroutines.Clear(); s_Invokes.Clear(); s_Destroys.Clear(); s_Scenes.Clear();
            s_PendingScene = -1; s_InFrame = s_Building = false; s_FixedAcc = 0; s_PrefabHolder = null;
            GuiLabels.Clear(); Exceptions.Clear();
            Acceleration = Vector3.zero; QuitRequested = false;
            Application.s_Level = -1; Application.s_LevelName = "";
            Time.Reset();
            Input.Reset();
            Random.InitState(0);
            PlayerPrefs.Reload();
            AudioListener.volume = 1f; AudioListener.pause = false; Physics.gravity = new Vector3(0f, -9.81f, 0f);
        }

        public static void SetKey(KeyCode key, bool held) { Input.SetKey(key, held); }
        // The touches of the next frame; afterwards Began/Moved ones stay as Stationary until replaced, Ended ones go.
        public static void SetTouches(params Touch[] touches) { Input.s_FedTouches = touches ?? new Touch[0]; }

        public static void ApplicationPause(bool paused)
        {
            CallOnActive("OnApplicationPause", paused);
            if (paused) PlayerPrefs.Save();
        }
        // As Unity quits: OnApplicationQuit, then every object is disabled and destroyed.
        public static void ApplicationQuit()
        {
            CallOnActive("OnApplicationQuit", null);
            foreach (var go in s_Objects.ToArray())
                if (!go.m_Destroyed && (object)go.m_Transform.m_Parent == null) DestroyNow(go);
            PlayerPrefs.Save();
        }

        // ---- lifecycle ----
        internal static void Register(GameObject go) { s_Objects.Add(go); }

        static bool IsEnabled(Component c) { var b = c as Behaviour; return b == null || b.m_Enabled; }

        // Brings Awake/OnEnable/OnDisable of the object (and its children) in line with its activation.
        internal static void Refresh(GameObject go, bool children)
        {
            if (go.m_Destroyed || s_Building) return;
            foreach (var c in go.m_Components.ToArray())
            {
                if (c.m_Destroyed) continue;
                bool active = go.activeInHierarchy;
                if (active && !c.m_Awoken)
                {
                    c.m_Awoken = true;
                    CallMessage(c, "Awake");
                    if (c.m_Destroyed) continue;
                    active = go.activeInHierarchy;
                }
                bool live = active && IsEnabled(c);
                if (live && !c.m_Live)
                {
                    c.m_Live = true;
                    if (HasFrameMethods(c.GetType())) s_Live.Add(c);
                    CallMessage(c, "OnEnable");
                }
                else if (!live && c.m_Live)
                {
                    c.m_Live = false;
                    RemoveRef(s_Live, c);
                    CallMessage(c, "OnDisable");
                }
                // A deactivated object's coroutines stop (a disabled behaviour's go on).
                if (!active && c is MonoBehaviour) StopCoroutines((MonoBehaviour)c, x => true);
            }
            if (children)
                foreach (var t in go.m_Transform.m_Children.ToArray()) Refresh(t.m_GameObject, true);
        }

        static readonly Dictionary<Type, bool> s_FrameTypes = new Dictionary<Type, bool>();
        static bool HasFrameMethods(Type t)
        {
            bool r;
            if (!s_FrameTypes.TryGetValue(t, out r))
                s_FrameTypes[t] = r = Array.Exists(new[] { "Start", "Update", "FixedUpdate", "LateUpdate", "OnGUI" }, n => FindMethod(t, n, false) != null);
            return r;
        }

        // Objects made by a Start are started in the same pass, before the physics step reaches them.
        static void RunStarts()
        {
            for (bool again = true; again; )
            {
                again = false;
                foreach (var c in s_Live.ToArray())
                    if (c.m_Live && !c.m_Started)
                    {
                        c.m_Started = again = true;
                        CallMessage(c, "Start");
                    }
            }
        }

        static void CallAll(string method, bool startedOnly)
        {
            foreach (var c in s_Live.ToArray())
                if (c.m_Live && (c.m_Started || !startedOnly)) CallMessage(c, method);
        }

        static void CallOnActive(string method, object arg)
        {
            foreach (var go in s_Objects.ToArray())
                if (!go.m_Destroyed && go.activeInHierarchy)
                    foreach (var c in go.m_Components.ToArray())
                        if (c is MonoBehaviour && !c.m_Destroyed)
                        {
                            var m = FindMethod(c.GetType(), method, arg != null);
                            if (m != null) Invoke(c, m, arg);
                        }
        }

        static readonly Dictionary<Type, Dictionary<string, MethodInfo>> s_Methods = new Dictionary<Type, Dictionary<string, MethodInfo>>();
        // Instance method by name, private ones and base classes' included; withArg prefers one parameter.
        internal static MethodInfo FindMethod(Type type, string name, bool withArg)
        {
            Dictionary<string, MethodInfo> cache;
            if (!s_Methods.TryGetValue(type, out cache)) s_Methods[type] = cache = new Dictionary<string, MethodInfo>();
            string key = withArg ? name + "/1" : name;
            MethodInfo found;
            if (cache.TryGetValue(key, out found)) return found;
            MethodInfo none = null, one = null;
            for (var t = type; t != null && t != typeof(Object); t = t.BaseType)
                foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != name || m.IsGenericMethodDefinition) continue;
                    int n = m.GetParameters().Length;
                    if (n == 0 && none == null) none = m;
                    if (n == 1 && one == null) one = m;
                }
            found = withArg ? (one ?? none) : (none ?? one);
            cache[key] = found;
            return found;
        }

        internal static void CallMessage(Object target, string method)
        {
            var m = FindMethod(target.GetType(), method, false);
            if (m != null && m.GetParameters().Length == 0) Invoke(target, m, null);
        }

        static object Invoke(Object target, MethodInfo m, object arg)
        {
            try
            {
                var ps = m.GetParameters();
                object[] args = null;
                if (ps.Length == 1)
                {
                    var pt = ps[0].ParameterType;
                    if (arg == null && pt.IsValueType) arg = Activator.CreateInstance(pt);
                    else if (arg != null && !pt.IsInstanceOfType(arg)) arg = Convert.ChangeType(arg, pt);
                    args = new[] { arg };
                }
                object r = m.Invoke(target, args);
                var e = r as IEnumerator;
                if (e != null && target is MonoBehaviour) StartCoroutine((MonoBehaviour)target, e);
                return r;
            }
            catch (TargetInvocationException ex) { Report(ex.InnerException); }
            catch (InvalidCastException ex) { Report(ex); }
            return null;
        }

        static void Report(Exception e)
        {
            if (Exceptions.Count < 1000) Exceptions.Add(e);
            Debug.LogException(e);
        }
        static void Guard(Action a)
        {
            try { a(); }
            catch (Exception e) { Report(e); }
        }

        // Sends to every MonoBehaviour of an active object, enabled or not; true when one received it.
        internal static bool SendMessage(GameObject go, string method, object value)
        {
            if (go.m_Destroyed || !go.activeInHierarchy) return false;
            bool any = false;
            foreach (var c in go.m_Components.ToArray())
            {
                if (!(c is MonoBehaviour) || c.m_Destroyed) continue;
                var m = FindMethod(c.GetType(), method, value != null);
                if (m == null) continue;
                any = true;
                Invoke(c, m, value);
            }
            return any;
        }

        // ---- coroutines ----
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) return null;
            if (owner.m_Destroyed || !owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { m_Owner = owner, m_Routine = routine };
            s_Coroutines.Add(c);
            Step(c);
            return c;
        }

        static void Step(Coroutine c)
        {
            if (c.m_Done) return;
            if (c.m_Owner.m_Destroyed) { Finish(c); return; }
            bool more;
            try { more = c.m_Routine.MoveNext(); }
            catch (Exception e) { Report(e); more = false; }
            if (c.m_Done) return;
            if (!more) { Finish(c); return; }
            object y = c.m_Routine.Current;
            c.m_Frame = Time.frameCount;
            var e2 = y as IEnumerator;
            if (e2 != null)
            {
                y = StartCoroutine(c.m_Owner, e2);
                if (y == null) { Step(c); return; }
            }
            var wait = y as WaitForSeconds;
            if (wait != null) c.m_Until = Time.s_Time + wait.m_Seconds;
            c.m_Wait = y;
            var child = y as Coroutine;
            if (child != null && child.m_Done) Step(c);
        }

        static void Finish(Coroutine c)
        {
            c.m_Done = true;
            s_Coroutines.Remove(c);
            foreach (var p in s_Coroutines.ToArray())
                if (p.m_Wait == c && !p.m_Done) Step(p);
        }

        // After Update: null, seconds, WWW.
        static void ResumeCoroutines()
        {
            foreach (var c in s_Coroutines.ToArray())
            {
                if (c.m_Done) continue;
                object w = c.m_Wait;
                bool go;
                // Any yielded value that is not a WaitForSeconds or a Coroutine resumes the
                // routine after the next frame's Update here. In Unity, a WaitForFixedUpdate
                // instead resumes after a physics step, and a WaitForEndOfFrame resumes once the
                // frame is drawn.
                if (c.m_Frame >= Time.frameCount) go = false;
                else if (w is WaitForSeconds) go = Time.s_Time >= c.m_Until;
                else if (w is Coroutine) go = false;
                else go = true;
                if (go) Step(c);
            }
        }

        internal static void StopCoroutines(MonoBehaviour owner, Predicate<Coroutine> match)
        {
            foreach (var c in s_Coroutines.ToArray())
                if (c.m_Owner == (object)owner && match(c)) { c.m_Done = true; s_Coroutines.Remove(c); }
        }

        // ---- invokes ----
        internal static void AddInvoke(MonoBehaviour target, string method, float time)
        {
            s_Invokes.Add(new InvokeEntry { target = target, method = method, time = Time.time + time });
        }
        internal static void CancelInvoke(MonoBehaviour target, string method)
        {
            s_Invokes.RemoveAll(i => i.target == (object)target && (method == null || i.method == method));
        }
        internal static bool IsInvoking(MonoBehaviour target, string method)
        {
            return s_Invokes.Exists(i => i.target == (object)target && (method == null || i.method == method));
        }
        static void RunInvokes()
        {
            foreach (var i in s_Invokes.ToArray())
            {
                if (i.target.m_Destroyed) { s_Invokes.Remove(i); continue; }
                if (i.time > Time.s_Time || !s_Invokes.Contains(i)) continue;
                s_Invokes.Remove(i);
                var m = FindMethod(i.target.GetType(), i.method, false);
                if (m != null) Invoke(i.target, m, null);
                else Debug.LogError("Trying to Invoke method: " + i.method + " couldn't be called.");
            }
        }

        // ---- destroy ----
        internal static void ScheduleDestroy(Object obj, float delay) { s_Destroys.Add(new KeyValuePair<Object, float>(obj, Time.s_Time + delay)); }

        internal static void DestroyNow(Object obj)
        {
            var go = obj as GameObject;
            if (go != null)
            {
                if (go.m_Dying) return;
                var all = new List<GameObject>();
                CollectTree(go, all);
                foreach (var g in all) g.m_Dying = true;
                foreach (var g in all)
                    foreach (var c in g.m_Components.ToArray()) Disable(c);
                foreach (var g in all)
                    foreach (var c in g.m_Components.ToArray())
                        if (c.m_Awoken && !c.m_Destroyed) CallMessage(c, "OnDestroy");
                foreach (var g in all)
                {
                    foreach (var c in g.m_Components) Forget(c);
                    g.m_Destroyed = true;
                    RemoveRef(s_Objects, g);
                }
                var p = go.m_Transform.m_Parent;
                if ((object)p != null) RemoveRef(p.m_Children, go.m_Transform);
                go.m_Transform.m_Parent = null;
                return;
            }
            var comp = obj as Component;
            if (comp != null)
            {
                // A Transform is left as it is here, with no message. Unity refuses to destroy a
                // Transform component and logs an error saying to destroy its GameObject instead.
                if (comp is Transform || comp.m_Destroyed) return;
                Disable(comp);
                if (comp.m_Awoken) CallMessage(comp, "OnDestroy");
                Forget(comp);
                if ((object)comp.m_GameObject != null) RemoveRef(comp.m_GameObject.m_Components, comp);
                return;
            }
            obj.m_Destroyed = true;
        }
        // By reference: destroyed objects compare equal to each other.
        static void RemoveRef<T>(List<T> list, T item) where T : class
        {
            int i = list.FindIndex(x => ReferenceEquals(x, item));
            if (i >= 0) list.RemoveAt(i);
        }
        static void CollectTree(GameObject go, List<GameObject> all)
        {
            all.Add(go);
            foreach (var t in go.m_Transform.m_Children) CollectTree(t.m_GameObject, all);
        }
        static void Disable(Component c)
        {
            if (!c.m_Live) return;
            c.m_Live = false;
            RemoveRef(s_Live, c);
            CallMessage(c, "OnDisable");
        }
        static void Forget(Component c)
        {
            c.m_Destroyed = true;
            RemoveRef(s_Live, c);
            var mb = c as MonoBehaviour;
            if (mb != null) { StopCoroutines(mb, x => true); CancelInvoke(mb, null); }
        }

        internal static void ReplaceTransform(GameObject go, Type type)
        {
            var old = go.m_Transform;
            var t = (Transform)Activator.CreateInstance(type, true);
            t.m_GameObject = go;
            t.m_LocalPosition = old.m_LocalPosition; t.m_LocalRotation = old.m_LocalRotation; t.m_LocalScale = old.m_LocalScale;
            t.m_Parent = old.m_Parent;
            if ((object)t.m_Parent != null) t.m_Parent.m_Children[t.m_Parent.m_Children.IndexOf(old)] = t;
            foreach (var ch in old.m_Children) { ch.m_Parent = t; t.m_Children.Add(ch); }
            go.m_Components[0] = t;
            go.m_Transform = t;
            old.m_Destroyed = true;
        }

        // ---- Instantiate ----
        internal static Object Clone(Object original, Transform parent, bool worldSpace, Vector3? pos, Quaternion? rot)
        {
            if (Object.IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            var srcGo = original as GameObject ?? (original is Component ? ((Component)original).m_GameObject : null);
            if (srcGo == null)
            {
                var copy = (Object)s_MemberwiseClone.Invoke(original, null);
                copy.m_InstanceID = Object.NextId();
                copy.m_Name = original.m_Name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<object, Object>(ReferenceEqualityComparer.Instance);
            var root = CloneTree(srcGo, map);
            foreach (var kv in map)
                if (kv.Key is Component) CopyFields(kv.Key, kv.Value, map, 0);
            root.m_Name = srcGo.m_Name + "(Clone)";
            var rt = root.m_Transform;
            if (parent != null) { rt.m_Parent = parent; parent.m_Children.Add(rt); }
            if (parent == null || worldSpace)
            {
                var st = srcGo.m_Transform;
                rt.position = st.position;
                rt.rotation = st.rotation;
                if (parent == null) rt.m_LocalScale = st.lossyScale;
            }
            if (pos.HasValue) rt.position = pos.Value;
            if (rot.HasValue) rt.rotation = rot.Value;
            Refresh(root, true);
            return map[original];
        }

        static readonly MethodInfo s_MemberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        static GameObject CloneTree(GameObject src, Dictionary<object, Object> map)
        {
            var go = new GameObject(src.m_Name, src.m_Transform.GetType(), true);
            go.m_ActiveSelf = src.m_ActiveSelf;
            go.tag = src.tag;
            go.layer = src.layer;
            map[src] = go;
            map[src.m_Transform] = go.m_Transform;
            foreach (var c in src.m_Components)
            {
                if (c is Transform || c.m_Destroyed) continue;
                var nc = (Component)Activator.CreateInstance(c.GetType(), true);
                nc.m_GameObject = go;
                go.m_Components.Add(nc);
                map[c] = nc;
            }
            foreach (var t in src.m_Transform.m_Children)
            {
                var cg = CloneTree(t.m_GameObject, map);
                cg.m_Transform.m_Parent = go.m_Transform;
                go.m_Transform.m_Children.Add(cg.m_Transform);
            }
            return go;
        }

        static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();
        static readonly object Skip = new object();

        // Serialized fields: public or [SerializeField], not static/const/readonly/[NonSerialized], of a serializable type.
        static FieldInfo[] SerializedFields(Type type)
        {
            FieldInfo[] r;
            if (s_Fields.TryGetValue(type, out r)) return r;
            var l = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && Serializable(f.FieldType))
                        l.Add(f);
            return s_Fields[type] = l.ToArray();
        }

        static bool Serializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            // Element types go through this same test, so nested containers such as int[][] or
            // List<List<int>> count as serializable here and are copied by Instantiate. Unity's
            // serializer does not serialize a container whose elements are themselves arrays or
            // lists.
            if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
            if (t.IsGenericType) return t.GetGenericTypeDefinition() == typeof(List<>) && Serializable(t.GetGenericArguments()[0]);
            if (t.IsValueType) return t.Namespace == "UnityEngine" || t.IsDefined(typeof(SerializableAttribute), false);
            return t.IsClass && !t.IsAbstract && !typeof(Delegate).IsAssignableFrom(t) && t.IsDefined(typeof(SerializableAttribute), false)
                && t.Namespace != "System" && (t.Namespace == null || !t.Namespace.StartsWith("System."));
        }

        static void CopyFields(object src, object dst, Dictionary<object, Object> map, int depth)
        {
            foreach (var f in SerializedFields(src.GetType()))
            {
                object v = CopyValue(f.GetValue(src), f.FieldType, map, depth);
                if (v != Skip) f.SetValue(dst, v);
            }
        }

        static object CopyValue(object v, Type type, Dictionary<object, Object> map, int depth)
        {
            if (v == null) return null;
            var o = v as Object;
            if (o != null) { Object r; return map.TryGetValue(o, out r) ? r : o; }
            var t = v.GetType();
            if (t.IsValueType || t == typeof(string)) return v;
            if (depth > 7) return Skip;
            if (t.IsArray)
            {
                var a = (Array)v;
                var et = t.GetElementType();
                var na = Array.CreateInstance(et, a.Length);
                for (int i = 0; i < a.Length; i++) { var e = CopyValue(a.GetValue(i), et, map, depth + 1); na.SetValue(e == Skip ? null : e, i); }
                return na;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var et = t.GetGenericArguments()[0];
                var nl = (IList)Activator.CreateInstance(t);
                foreach (var e in (IList)v) { var ne = CopyValue(e, et, map, depth + 1); nl.Add(ne == Skip ? null : ne); }
                return nl;
            }
            if (!Serializable(t)) return Skip;
            object inst;
            try { inst = Activator.CreateInstance(t, true); }
            catch (MissingMethodException) { inst = RuntimeHelpers.GetUninitializedObject(t); }
            CopyFields(v, inst, map, depth + 1);
            return inst;
        }
    }
}
