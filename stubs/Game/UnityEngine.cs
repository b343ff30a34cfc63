// Stand-in for Unity's engine core (UnityEngine): a small scene graph of GameObjects and
// components that really works, the engine's frame, input and the plain value types. Written from
// what the plugin and the example host call; it is not Unity's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

/// <summary>
/// Unlike Unity, this Object does not overload ==, so a destroyed object does not compare equal to
/// null here.
/// </summary>
public class Object
{
    const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
    static readonly MethodInfo shallowCopy = typeof(object).GetMethod("MemberwiseClone", Members);
    static readonly List<Object> doomed = new();

    public virtual string name { get; set; }

    /// <summary>
    /// Copies the whole GameObject tree of the original with its components. References that point
    /// into the tree point into the copy; plain data objects are copied; assets and objects outside
    /// the tree are shared. For a component it returns the copy's matching component.
    /// </summary>
    public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
    {
        var top = original as GameObject ?? ((Component)(Object)original).gameObject;
        var tree = new HashSet<object>(ReferenceEqualityComparer.Instance);
        foreach (var t in top.GetComponentsInChildren<Transform>(true))
        {
            tree.Add(t.gameObject);
            tree.UnionWith(t.gameObject.components);
        }
        var copies = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
        object Copy(object value)
        {
            if (value == null || value is string || value is Delegate || value.GetType().IsValueType) return value;
            if (copies.TryGetValue(value, out var done)) return done;
            if (value is Object && !tree.Contains(value)) return value;
            var copy = value is Array array ? array.Clone() : shallowCopy.Invoke(value, null);
            copies[value] = copy;
            if (copy is Array items)
                for (int i = 0; i < items.Length; i++) items.SetValue(Copy(items.GetValue(i)), i);
            else
                for (var type = value.GetType(); type != null; type = type.BaseType)
                    foreach (var field in type.GetFields(Members | BindingFlags.DeclaredOnly))
                        field.SetValue(copy, Copy(field.GetValue(value)));
            return copy;
        }
        // Unity names a copied object with a "(Clone)" suffix. Here the copy keeps the original's
        // name unchanged.
        var result = (GameObject)Copy(top);
        // Copied behaviours only become live, with no Awake call, whereas Unity calls Awake on
        // active copies.
        foreach (var behaviour in result.GetComponentsInChildren<MonoBehaviour>(true)) MonoBehaviour.live.Add(behaviour);
        result.transform.SetParent(parent, worldPositionStays);
        return (T)copies[original];
    }

    /// <summary>Takes effect at the end of the frame.</summary>
    public static void Destroy(Object obj) => doomed.Add(obj);

    public static void DestroyImmediate(Object obj)
    {
        if (obj is GameObject go)
        {
            go.transform.SetParent(null, false);
            foreach (var behaviour in go.GetComponentsInChildren<MonoBehaviour>(true)) behaviour.Gone();
        }
        else if (obj is Component component)
        {
            component.gameObject.components.Remove(component);
            (component as MonoBehaviour)?.Gone();
        }
    }

    internal static void DestroyDoomed()
    {
        // An OnDestroy may destroy more, which goes in the same frame.
        while (doomed.Count > 0)
        {
            var obj = doomed[0];
            doomed.RemoveAt(0);
            DestroyImmediate(obj);
        }
    }
}

public sealed class GameObject : Object
{
    internal List<Component> components = new();

    public GameObject(string name, params Type[] components)
    {
        this.name = name;
        Attach(components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform());
        foreach (var type in components.Where(t => !typeof(Transform).IsAssignableFrom(t)))
            Attach((Component)Activator.CreateInstance(type));
    }

    public Transform transform => (Transform)components[0];
    public bool activeSelf { get; private set; } = true;
    public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

    /// <summary>
    /// Only the flag changes: no OnEnable or OnDisable is called, unlike in Unity.
    /// </summary>
    public void SetActive(bool value) => activeSelf = value;

    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

    /// <summary>Searches this object and the active objects below it.</summary>
    public T GetComponentInChildren<T>() => Below(false).OfType<T>().FirstOrDefault();

    public T[] GetComponentsInChildren<T>(bool includeInactive) => Below(includeInactive).OfType<T>().ToArray();

    IEnumerable<Component> Below(bool includeInactive) =>
        components.Concat(transform.children
            .Where(c => includeInactive || c.gameObject.activeSelf)
            .SelectMany(c => c.gameObject.Below(includeInactive)));

    public T AddComponent<T>() where T : Component
    {
        return (T)Attach(Activator.CreateInstance<T>());
    }

    Component Attach(Component component)
    {
        component.gameObject = this;
        components.Add(component);
        if (component is MonoBehaviour behaviour)
        {
            MonoBehaviour.live.Add(behaviour);
            if (activeInHierarchy) behaviour.Call("Awake");
        }
        return component;
    }
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;

    public override string name
    {
        get => gameObject.name;
        set => gameObject.name = value;
    }

    public T GetComponent<T>() => gameObject.GetComponent<T>();
}

public class Behaviour : Component
{
    public bool enabled = true;
}

public class MonoBehaviour : Behaviour
{
    internal static readonly List<MonoBehaviour> live = new();

    internal void Call(string method) =>
        GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)?.Invoke(this, null);

    internal void Gone()
    {
        if (live.Remove(this)) Call("OnDestroy");
    }
}

public class Transform : Component, IEnumerable
{
    Transform parentTransform;
    internal List<Transform> children = new();
    public Vector3 localScale = Vector3.one;
    public Vector3 localEulerAngles;

    public Transform parent => parentTransform;

    /// <summary>
    /// worldPositionStays is ignored, and only the parent and child lists change.
    /// </summary>
    public void SetParent(Transform parent, bool worldPositionStays)
    {
        parentTransform?.children.Remove(this);
        parentTransform = parent;
        parent?.children.Add(this);
    }

    /// <summary>Follows a '/' path of child names, inactive children too.</summary>
    public Transform Find(string path)
    {
        var found = this;
        foreach (var part in path.Split('/'))
        {
            found = found?.children.FirstOrDefault(c => c.name == part);
        }
        return found;
    }

    public IEnumerator GetEnumerator() => children.GetEnumerator();

    public void SetAsFirstSibling()
    {
        parent.children.Remove(this);
        parent.children.Insert(0, this);
    }

    public void SetAsLastSibling()
    {
        parent.children.Remove(this);
        parent.children.Add(this);
    }
}

public class RectTransform : Transform
{
    public Vector2 anchorMin, anchorMax, pivot, anchoredPosition, sizeDelta;
}

public class Sprite : Object
{
}

public class Material : Object
{
}

/// <summary>The stand-in engine's player loop, which the host runs one frame at a time.</summary>
public static class Engine
{
    /// <summary>
    /// Runs Update on every live, enabled and active MonoBehaviour that has one, then carries out
    /// this frame's Destroy calls, then advances Time.frameCount.
    /// </summary>
    public static void Frame()
    {
        // Only Update is called here. Start is never called, while Unity calls it before a
        // behaviour's first Update.
        foreach (var behaviour in MonoBehaviour.live.ToArray())
        {
            if (MonoBehaviour.live.Contains(behaviour) && behaviour.enabled && behaviour.gameObject.activeInHierarchy)
                behaviour.Call("Update");
        }
        Object.DestroyDoomed();
        Time.frameCount++;
    }
}

public static class Time
{
    public static int frameCount { get; internal set; }
}

public static class Input
{
    /// <summary>The keys held in this frame and those that went down in it; the host sets both.</summary>
    public static readonly HashSet<KeyCode> held = new(), down = new();

    public static bool GetKey(KeyCode key) => held.Contains(key);

    public static bool GetKeyDown(KeyCode key) => down.Contains(key);
}

public enum KeyCode
{
    None,
    Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
    A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
    LeftShift, RightShift, LeftControl, RightControl, LeftAlt, RightAlt, LeftCommand, RightCommand,
}

public enum TextAnchor { UpperLeft, UpperCenter, MiddleLeft, MiddleCenter, MiddleRight }

public enum HorizontalWrapMode { Wrap, Overflow }

public struct Vector2
{
    public float x, y;

    public Vector2(float x, float y)
    {
        this.x = x;
        this.y = y;
    }

    public static Vector2 zero => new(0, 0);
    public static Vector2 one => new(1, 1);

    public static Vector2 operator +(Vector2 a, Vector2 b) => new(a.x + b.x, a.y + b.y);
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

    public static Vector3 zero => new(0, 0, 0);
    public static Vector3 one => new(1, 1, 1);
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

public struct Color32
{
    public byte r, g, b, a;

    public Color32(byte r, byte g, byte b, byte a)
    {
        this.r = r;
        this.g = g;
        this.b = b;
        this.a = a;
    }

    public static implicit operator Color(Color32 c) => new(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
}
