// Stand-in for the Unity engine: only what SecondMelee and its example call.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public class Object
{
    internal const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
    public string name;
    bool destroyed;
    public static implicit operator bool(Object obj) => obj != null && !obj.destroyed;
    /// <summary>
    /// Unlike Unity, this stub calls no Awake on the copies and keeps the original name without
    /// adding "(Clone)".
    /// </summary>
    public static T Instantiate<T>(T original, Transform parent) where T : Component
    {
        var hierarchy = original.GetComponentsInChildren<Component>(true).SelectMany(c => new Object[] { c, c.gameObject }).Distinct();
        var result = (T)Copy(original, hierarchy.ToDictionary(obj => (object)obj, obj => (object)null));
        result.transform.parent = parent;
        return result;
    }
    public static void DestroyImmediate(Object obj)
    {
        // Only a GameObject is accepted here, and a component makes the cast throw, whereas
        // Unity's DestroyImmediate also destroys single components.
        var transform = ((GameObject)obj).transform;
        foreach (var component in transform.GetComponentsInChildren<Component>(true)) component.destroyed = component.gameObject.destroyed = true;
        transform.parent = null;
    }
    // Copies the hierarchy's objects and the arrays and plain objects they hold; other objects stay shared.
    static object Copy(object value, Dictionary<object, object> copies)
    {
        if (value == null || value is string || value is System.ValueType || value is Object && !copies.ContainsKey(value)) return value;
        if (copies.GetValueOrDefault(value) is object copy) return copy;
        copies[value] = copy = typeof(object).GetMethod("MemberwiseClone", Members).Invoke(value, null);
        if (copy is System.Array array) for (int i = 0; i < array.Length; i++) array.SetValue(Copy(array.GetValue(i), copies), i);
        for (var type = copy.GetType(); type != null; type = type.BaseType)
            foreach (var field in type.GetFields(Members | BindingFlags.DeclaredOnly)) field.SetValue(copy, Copy(field.GetValue(copy), copies));
        return copy;
    }
}
public class Component : Object
{
    public GameObject gameObject;
    public Transform transform => gameObject.transform;
    /// <summary>
    /// includeInactive is ignored, since the stub has no active state, and components in the whole
    /// subtree are returned.
    /// </summary>
    public T[] GetComponentsInChildren<T>(bool includeInactive) =>
        gameObject.components.OfType<T>().Concat(transform.children.SelectMany(c => c.GetComponentsInChildren<T>(includeInactive))).ToArray();
}
public sealed class GameObject : Object
{
    internal readonly List<Component> components = new();
    public GameObject(string name) { this.name = name; AddComponent<Transform>(); }
    public Transform transform => (Transform)components[0];
    public T AddComponent<T>() where T : Component, new()
    {
        var component = new T { gameObject = this };
        components.Add(component);
        typeof(T).GetMethod("Awake", Members)?.Invoke(component, null);
        return component;
    }
}
public class Transform : Component
{
    public Vector3 localPosition;
    internal readonly List<Transform> children = new();
    public Transform parent
    {
        get;
        // Unlike Unity, whose parent setter keeps the world position, this stub leaves
        // localPosition unchanged when reparenting.
        set
        {
            field?.children.Remove(this);
            (field = value)?.children.Add(this);
        }
    }
}
public class Behaviour : Component { }
public class MonoBehaviour : Behaviour { }
public record struct Vector2(float x, float y);
public record struct Vector3(float x, float y)
{
    public static Vector3 right => new(1, 0);
    public static Vector3 up => new(0, 1);
    public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y);
    public static Vector3 operator -(Vector3 a, Vector3 b) => a + b * -1;
    public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d);
}
public static class Mathf
{
    public static float Abs(float f) => System.Math.Abs(f);
}
