// The scene builders' tools: objects, components with their inspector fields set by name (private
// [SerializeField] ones too), UI texts and buttons wired to a component's method, placeholder art.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

public static class HostBuild
{
    const BindingFlags kAll = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

    /// <summary>
    /// A new object under parent (a root when null) at a local position.
    /// </summary>
    public static GameObject Obj(string name, Transform parent, Vector3 pos = default(Vector3), bool active = true)
    {
        GameObject go = new GameObject(name);
        if (!active)
        {
            go.SetActive(false);
        }
        if (parent != null)
        {
            go.transform.SetParent(parent, false);
        }
        go.transform.localPosition = pos;
        return go;
    }

    /// <summary>
    /// A UI object (with a RectTransform) under parent.
    /// </summary>
    public static GameObject Ui(string name, Transform parent, bool active = true)
    {
        GameObject go = new GameObject(name, typeof(RectTransform));
        if (!active)
        {
            go.SetActive(false);
        }
        if (parent != null)
        {
            go.transform.SetParent(parent, false);
        }
        return go;
    }

    /// <summary>
    /// Adds a component and sets its fields from name/value pairs.
    /// </summary>
    public static T Add<T>(GameObject go, params object[] fields) where T : Component
    {
        T c = go.GetComponent<T>();
        if (c == null || typeof(T) == typeof(AudioSource) || typeof(Collider).IsAssignableFrom(typeof(T)))
        {
            c = go.AddComponent<T>();
        }
        Set(c, fields);
        return c;
    }

    public static T Set<T>(T target, params object[] fields)
    {
        for (int i = 0; i + 1 < fields.Length; i += 2)
        {
            SetMember(target, (string)fields[i], fields[i + 1]);
        }
        return target;
    }

    /// <summary>
    /// Sets a field (walking base classes, any visibility) or else a settable property by name.
    /// Arrays and lists are converted to the member's collection type.
    /// </summary>
    public static void SetMember(object target, string name, object value)
    {
        for (Type t = target.GetType(); t != null; t = t.BaseType)
        {
            FieldInfo f = t.GetField(name, kAll | BindingFlags.DeclaredOnly);
            if (f != null)
            {
                f.SetValue(target, Convert(value, f.FieldType));
                return;
            }
            PropertyInfo p = t.GetProperty(name, kAll | BindingFlags.DeclaredOnly);
            if (p != null && p.CanWrite)
            {
                p.SetValue(target, Convert(value, p.PropertyType));
                return;
            }
        }
        Console.Error.WriteLine("host: " + target.GetType().Name + " has no member " + name);
    }

    static object Convert(object value, Type type)
    {
        if (value == null || type.IsInstanceOfType(value))
        {
            return value;
        }
        if (value is IEnumerable && !(value is string))
        {
            Type element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
            IList list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(element));
            foreach (object o in (IEnumerable)value)
            {
                list.Add(Convert(o, element));
            }
            if (!type.IsArray)
            {
                return list;
            }
            Array array = Array.CreateInstance(element, list.Count);
            list.CopyTo(array, 0);
            return array;
        }
        if (value is Component && typeof(GameObject) == type)
        {
            return ((Component)value).gameObject;
        }
        if (value is GameObject && typeof(Component).IsAssignableFrom(type))
        {
            return ((GameObject)value).GetComponent(type);
        }
        return System.Convert.ChangeType(value, type);
    }

    /// <summary>
    /// A UI text; with a key, LocalizedText shows the key's string from the strings file.
    /// </summary>
    public static Text Label(string name, Transform parent, string text, string key = null, bool active = true)
    {
        GameObject go = Ui(name, parent, active);
        Text t = go.AddComponent<Text>();
        t.text = text;
        if (key != null)
        {
            Add<LocalizedText>(go, "key", key);
        }
        return t;
    }

    /// <summary>
    /// A button with an image and a child "Text" label; a click calls target's method (a
    /// persistent call, kept by Instantiate), with arg as its argument when given.
    /// </summary>
    public static Button Button(string name, Transform parent, UnityEngine.Object target, string method, string key = null, UnityEngine.Object arg = null, bool active = true)
    {
        GameObject go = Ui(name, parent, active);
        Image image = go.AddComponent<Image>();
        Button b = go.AddComponent<Button>();
        b.image = image;
        if (key != null)
        {
            Label("Text", go.transform, key, key);
        }
        if (target != null)
        {
            Listen(b, target, method, arg);
        }
        return b;
    }

    public static void Listen(Button b, UnityEngine.Object target, string method, UnityEngine.Object arg = null)
    {
        b.onClick.AddPersistentListener(target, method, arg);
    }

    /// <summary>
    /// A canvas root for screen UI, with a CanvasGroup when asked.
    /// </summary>
    public static GameObject Canvas(string name, Transform parent, bool group = false, bool active = true)
    {
        GameObject go = Ui(name, parent, active);
        go.AddComponent<Canvas>();
        if (group)
        {
            go.AddComponent<CanvasGroup>();
        }
        return go;
    }

    // ---- placeholder art ----

    static readonly Dictionary<string, UnityEngine.Object> msArt = new Dictionary<string, UnityEngine.Object>();

    public static void ClearArt()
    {
        msArt.Clear();
    }

    static T Art<T>(string name, Func<T> make) where T : UnityEngine.Object
    {
        UnityEngine.Object o;
        if (!msArt.TryGetValue(typeof(T).Name + ":" + name, out o) || o == null)
        {
            o = make();
            o.name = name;
            msArt[typeof(T).Name + ":" + name] = o;
        }
        return (T)o;
    }

    /// <summary>
    /// A blank asset of type T: its parameterless constructor, or else its first one with default
    /// arguments.
    /// </summary>
    static T New<T>()
    {
        try
        {
            return (T)Activator.CreateInstance(typeof(T), true);
        }
        catch (MissingMethodException)
        {
            ConstructorInfo c = typeof(T).GetConstructors(kAll)[0];
            ParameterInfo[] ps = c.GetParameters();
            object[] args = new object[ps.Length];
            for (int i = 0; i < ps.Length; i++)
            {
                args[i] = ps[i].ParameterType.IsValueType ? Activator.CreateInstance(ps[i].ParameterType) : null;
            }
            return (T)c.Invoke(args);
        }
    }

    public static AudioClip Clip(string name)
    {
        return Art(name, New<AudioClip>);
    }

    public static Texture2D Tex(string name)
    {
        return Art(name, New<Texture2D>);
    }

    public static Sprite Sprite(string name)
    {
        return Art(name, () => UnityEngine.Sprite.Create(Tex(name), new Rect(0f, 0f, 4f, 4f), new Vector2(0.5f, 0.5f)));
    }

    public static Material Mat(string name)
    {
        return Art(name, New<Material>);
    }


    /// <summary>
    /// A blank visible mesh: a MeshRenderer with a placeholder material.
    /// </summary>
    public static MeshRenderer Visual(GameObject go, string material = "Blank")
    {
        MeshRenderer r = go.AddComponent<MeshRenderer>();
        r.sharedMaterial = Mat(material);
        return r;
    }

    public static BoxCollider Box(GameObject go, Vector3 center, Vector3 size, bool trigger = false)
    {
        BoxCollider c = go.AddComponent<BoxCollider>();
        Set(c, "center", center, "size", size);
        c.isTrigger = trigger;
        return c;
    }

    public static Rigidbody Body(GameObject go, float mass, bool kinematic)
    {
        Rigidbody r = go.AddComponent<Rigidbody>();
        r.mass = mass;
        r.isKinematic = kinematic;
        return r;
    }
}
