// Stand-in for the Unity engine's object model: Object, GameObject, Component, Transform, Behaviour.
// No rendering and no scene files; the start program prints the live objects instead.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine.SceneManagement;

namespace UnityEngine;

[Flags]
public enum HideFlags
{
    None = 0, NotEditable = 8, DontSave = 52, HideAndDontSave = 61,
}

public class Object
{
    private string objectName;
    internal bool destroyed;

    public virtual string name { get => objectName; set => objectName = value; }
    public HideFlags hideFlags { get; set; }

    // Unity's null check: a destroyed object equals null.
    public static bool operator ==(Object a, Object b)
        => a is null || a.destroyed ? b is null || b.destroyed : ReferenceEquals(a, b);
    public static bool operator !=(Object a, Object b) => !(a == b);
    public override bool Equals(object other) => ReferenceEquals(this, other);
    public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);
    public override string ToString() => name;

    /// <summary>
    /// Destroys at once here: it unhooks the component and sends OnDestroy within the call. Unity
    /// delays destruction until after the current Update loop.
    /// </summary>
    public static void Destroy(Object target)
    {
        if (target is GameObject go) go.DestroyTree();
        else if (target is Component c && !c.destroyed)
        {
            c.gameObject.components.Remove(c);
            c.destroyed = true;
            PlayerLoop.Send(c, "OnDestroy");
        }
    }

    public static void DontDestroyOnLoad(Object target)
    {
        var go = target as GameObject ?? (target as Component)?.gameObject;
        // Here the root is marked even when the target is a child. Unity's DontDestroyOnLoad works
        // only on root objects or their components and just warns for any others.
        go.transform.root.gameObject.sceneName = SceneManager.DontDestroyOnLoadScene;
    }

    public static T[] FindObjectsOfType<T>(bool includeInactive = false) where T : Object
        => GameObject.all.Where(go => includeInactive || go.activeInHierarchy)
            .SelectMany(go => go.components.OfType<T>()).ToArray();
}

public sealed class GameObject : Object
{
    internal static readonly List<GameObject> all = new();
    internal readonly List<Component> components = new();
    internal string sceneName = SceneManager.activeSceneName;
    private bool active = true;

    public GameObject(string name, params Type[] components)
    {
        this.name = name;
        all.Add(this);
        transform = components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
        Attach(transform);
        foreach (var type in components.Where(t => t != typeof(RectTransform))) AddComponent(type);
    }

    public Transform transform { get; }
    public bool activeSelf => active;
    public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
    public Scene scene => new() { name = transform.root.gameObject.sceneName };

    /// <summary>
    /// Only flips the flag here; Unity also sends OnEnable or OnDisable to the object's behaviours.
    /// </summary>
    public void SetActive(bool value) => active = value;

    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

    public Component AddComponent(Type type)
    {
        var component = (Component)Activator.CreateInstance(type, nonPublic: true);
        Attach(component);
        // Awake is sent here even when the object is inactive; Unity holds it back until the
        // object is first activated.
        PlayerLoop.Send(component, "Awake");
        return component;
    }

    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

    private void Attach(Component component)
    {
        component.gameObject = this;
        components.Add(component);
    }

    internal void DestroyTree()
    {
        if (destroyed) return;
        foreach (var child in transform.children.ToList()) child.gameObject.DestroyTree();
        transform.SetParent(null);
        destroyed = true;
        all.Remove(this);
        foreach (var component in components.ToList()) Destroy(component);
    }
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;
    public override string name { get => gameObject.name; set => gameObject.name = value; }

    public T GetComponent<T>() => gameObject.GetComponent<T>();

    public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        => Tree(transform, includeInactive).SelectMany(go => go.components.OfType<T>()).ToArray();

    public T GetComponentInParent<T>(bool includeInactive = false)
    {
        for (var t = transform; t != null; t = t.parent)
            if (includeInactive || t.gameObject.activeInHierarchy)
                foreach (var c in t.gameObject.components.OfType<T>()) return c;
        return default;
    }

    private static IEnumerable<GameObject> Tree(Transform from, bool includeInactive)
    {
        if (!includeInactive && !from.gameObject.activeInHierarchy) yield break;
        yield return from.gameObject;
        foreach (var child in from.children.ToList())
            foreach (var go in Tree(child, includeInactive)) yield return go;
    }
}

public class Transform : Component
{
    internal readonly List<Transform> children = new();
    private Vector3 localPosition;

    public Transform parent { get; private set; }
    public Transform root => parent == null ? this : parent.root;

    public Vector3 position
    {
        // Only the parents' offsets add up here; Unity also applies their rotation and scale.
        get => parent == null ? localPosition : parent.position + localPosition;
        set => localPosition = parent == null ? value : value - parent.position;
    }

    public void SetParent(Transform newParent, bool worldPositionStays = true)
    {
        var at = position;
        parent?.children.Remove(this);
        parent = newParent;
        newParent?.children.Add(this);
        if (worldPositionStays) position = at;
    }
}

public class RectTransform : Transform
{
    public Vector2 anchorMin { get; set; }
    public Vector2 anchorMax { get; set; }
    public Vector2 pivot { get; set; }
    public Vector2 sizeDelta { get; set; }
    public Vector2 anchoredPosition { get; set; }
}

public class Behaviour : Component
{
    internal bool started;
    public bool enabled { get; set; } = true;
    public bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy;
}

public class MonoBehaviour : Behaviour
{
}
