// The engine's part of loading a scene, without its content: a component is made as the engine
// deserializes it, and each serialized reference is given a blank placeholder of its type.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public static class Placeholders
{
    public static int arrayLength = 10;
    const int maxDepth = 3;

    // Makes an inactive GameObject with T, fills T's references, lets the caller set what the scene
    // would hold, then activates everything made, so that Awake and OnEnable see a loaded scene.
    public static T create<T>(string name, Action<T> configure = null) where T : Component
    {
        var made = new List<GameObject>();
        var go = new GameObject(name);
        go.SetActive(false);
        T component = go.AddComponent<T>();
        fill(component, made, 0, null);
        if (configure != null) configure(component);
        foreach (var placeholder in made) placeholder.SetActive(true);
        go.SetActive(true);
        return component;
    }

    static void fill(object target, List<GameObject> made, int depth, Transform owner)
    {
        for (var type = target.GetType(); type != null && type != typeof(MonoBehaviour) && type != typeof(ScriptableObject) && type != typeof(object); type = type.BaseType)
        {
            foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (!isSerialized(field) || field.GetValue(target) != null && !isEmptyArray(field.GetValue(target))) continue;
                var value = make(field.FieldType, field.Name, made, depth, owner);
                if (value != null) field.SetValue(target, value);
            }
        }
    }

    static bool isSerialized(FieldInfo field)
    {
        if (field.IsInitOnly || field.IsDefined(typeof(NonSerializedAttribute), false) || field.IsDefined(typeof(HideInInspector), true)) return false;
        return field.IsPublic || field.IsDefined(typeof(SerializeField), true);
    }

    static bool isEmptyArray(object value)
    {
        return value is Array && ((Array)value).Length == 0;
    }

    static object make(Type type, string name, List<GameObject> made, int depth, Transform owner)
    {
        if (type == typeof(string)) return "";
        if (type.IsArray)
        {
            var elementType = type.GetElementType();
            if (elementType.IsArray) return null;
            var array = Array.CreateInstance(elementType, arrayLength);
            if (!elementType.IsValueType)
                for (int i = 0; i < arrayLength; i++) array.SetValue(make(elementType, name + "_" + i, made, depth, owner), i);
            return array;
        }
        if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(type);
        if (type == typeof(AnimationCurve)) return new AnimationCurve();
        if (type.IsAbstract || type.IsInterface || type.IsValueType || typeof(Delegate).IsAssignableFrom(type)) return null;
        if (type == typeof(GameObject)) return blankObject(name, made, owner);
        if (typeof(Component).IsAssignableFrom(type))
        {
            var go = blankObject(name, made, owner);
            if (typeof(Transform).IsAssignableFrom(type)) return go.transform;
            var component = go.AddComponent(type);
            if (depth < maxDepth && isGameType(type)) fill(component, made, depth + 1, go.transform);
            return component;
        }
        if (type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null) return null;
        if (typeof(UnityEngine.Object).IsAssignableFrom(type))
        {
            var asset = (UnityEngine.Object)Activator.CreateInstance(type, true);
            asset.name = name;
            if (depth < maxDepth && isGameType(type)) fill(asset, made, depth + 1, null);
            return asset;
        }
        if (!type.IsDefined(typeof(SerializableAttribute), false) || depth >= maxDepth) return null;
        var instance = Activator.CreateInstance(type, true);
        fill(instance, made, depth + 1, owner);
        return instance;
    }

    // The references of a referenced object are its children, as in a prefab; the others each sit
    // under a blank parent of their own, as scene objects sit under a canvas or a group. A scene's UI
    // objects all have a RectTransform, which the code also asks of them.
    static GameObject blankObject(string name, List<GameObject> made, Transform owner)
    {
        var go = new GameObject(name);
        go.AddComponent<RectTransform>();
        if (owner != null)
        {
            go.transform.SetParent(owner, false);
            return go;
        }
        var holder = new GameObject(name + "Parent");
        holder.AddComponent<RectTransform>();
        go.transform.SetParent(holder.transform, false);
        holder.SetActive(false);
        made.Add(holder);
        return go;
    }

    static bool isGameType(Type type)
    {
        return type.Assembly == typeof(Game).Assembly;
    }
}
