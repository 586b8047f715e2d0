// A plain stand-in for the game engine, not the engine itself: only the members that src/, the
// example and the tests call. Engine.Frame runs one frame of the player.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public class SerializeField : Attribute { }

public struct Vector2
{
    public static Vector2 zero => default;
}

public struct Vector3
{
    public float x, y, z;
    public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
    public static Vector3 zero => default;
    public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);
    public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
    // Vectors closer than 1e-5 are equal, as the engine compares them.
    public static bool operator ==(Vector3 a, Vector3 b) => (a - b).magnitude < 1e-5f;
    public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
    public override bool Equals(object other) => other is Vector3 v && this == v;
    public override int GetHashCode() => (x, y, z).GetHashCode();

    public static Vector3 MoveTowards(Vector3 current, Vector3 target, float maxDistanceDelta)
    {
        Vector3 way = target - current;
        float distance = way.magnitude;
        return distance <= maxDistanceDelta ? target : current + way * (maxDistanceDelta / distance);
    }
}

// Only the identity is used, so a clone always starts unrotated.
public struct Quaternion
{
    public static Quaternion identity => default;
}

public class Object
{
    public string name { get; set; }

    public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
    {
        GameObject clone = new GameObject(original.name + "(Clone)") { tag = original.tag, active = original.active };
        clone.components.Clear();
        foreach (Component c in original.components) clone.Bind(c.Copy());
        clone.transform.position = position;
        clone.transform.eulerAngles = Vector3.zero;
        return clone;
    }

    public static T[] FindObjectsOfType<T>() where T : Component =>
        Engine.objects.Where(o => o.active).SelectMany(o => o.components.OfType<T>()).ToArray();
}

public class GameObject : Object
{
    internal readonly List<Component> components = new List<Component>();
    public string tag { get; set; } = "Untagged";
    public bool active { get; internal set; } = true;
    public Transform transform => GetComponent<Transform>();

    public GameObject(string name)
    {
        this.name = name;
        AddComponent<Transform>();
        Engine.Join(this);
    }

    public bool CompareTag(string tag) => this.tag == tag;
    public void SetActive(bool value) => active = value;
    public T AddComponent<T>() where T : Component, new() => (T)Bind(new T());
    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

    internal Component Bind(Component c)
    {
        c.gameObject = this;
        components.Add(c);
        return c;
    }
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;
    internal Component Copy() => (Component)MemberwiseClone();
}

public class Transform : Component
{
    public Vector3 position { get; set; }
    public Vector3 localScale { get; set; } = new Vector3(1, 1, 1);
    public Vector3 eulerAngles { get; set; }
    public void Rotate(float xAngle, float yAngle, float zAngle) => eulerAngles += new Vector3(xAngle, yAngle, zAngle);
}

public class MonoBehaviour : Component
{
    internal bool started;
    public static void print(object message) => Console.WriteLine(message);
}

public class Material : Object { }
public class AudioClip : Object { }
public class Texture2D : Object { }

public class MeshRenderer : Component
{
    Material[] list = new Material[0];
    public Material[] materials { get => (Material[])list.Clone(); set => list = value; }
}

// A box of the given center (from the object's position) and size, in world units.
public class BoxCollider : Component
{
    public Vector3 center, size;
}

public class AudioSource : Component
{
    public AudioClip clip { get; set; }
    public AudioClip played { get; private set; }    // the clip that played last
    public void Play() => played = clip;
}

public enum CursorMode { Auto }

public static class Cursor
{
    public static Texture2D texture { get; private set; }    // the cursor set last
    public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) => Cursor.texture = texture;
}

public static class Time
{
    public static float deltaTime { get; internal set; }
}

public static class Random
{
    static readonly System.Random source = new System.Random();
    public static int Range(int minInclusive, int maxExclusive) => source.Next(minInclusive, maxExclusive);
}

public static class Input
{
    internal static Vector3? click;    // set only during the frame of a click
    public static Vector3 mousePosition => click ?? Vector3.zero;
    public static bool GetMouseButtonDown(int button) => button == 0 && click != null;
}

// A ray along +z, the only way the camera looks.
public struct Ray
{
    public Vector3 origin;
}

public struct RaycastHit
{
    public Transform transform;
}

// A plain orthographic camera looking along +z: screen point (x, y) is world point (x, y).
public class Camera : Component
{
    public Ray ScreenPointToRay(Vector3 pos) => new Ray { origin = new Vector3(pos.x, pos.y, transform.position.z) };
}

public static class Physics
{
    // The nearest box that the ray crosses; rotation and scale are ignored.
    public static bool Raycast(Ray ray, out RaycastHit hit)
    {
        Vector3 o = ray.origin;
        hit.transform = Object.FindObjectsOfType<BoxCollider>().Where(box =>
        {
            Vector3 low = box.transform.position + box.center - box.size * 0.5f, high = low + box.size;
            return o.x >= low.x && o.x <= high.x && o.y >= low.y && o.y <= high.y && high.z >= o.z;
        }).OrderBy(box => box.transform.position.z + box.center.z - box.size.z / 2).FirstOrDefault()?.transform;
        return hit.transform != null;
    }
}

public static class Application
{
    public static bool hasQuit { get; private set; }    // the host's loop ends once it is set
    public static void Quit() => hasQuit = true;
}

// The player: the objects of the current scene and the frame loop.
public static class Engine
{
    internal static readonly List<GameObject> objects = new List<GameObject>();
    // Objects made while a scene is built or a frame runs belong to the scene; others are assets.
    static bool inScene;

    internal static void Join(GameObject o)
    {
        if (inScene) objects.Add(o);
    }

    internal static void Build(Action scene)
    {
        objects.Clear();
        bool was = inScene;
        inScene = true;
        scene();
        inScene = was;
    }

    // Start once then Update on each MonoBehaviour of the active objects that the frame begins
    // with, then OnMouseUp on those of the object whose collider was clicked.
    public static void Frame(float deltaTime, Vector3? click = null)
    {
        RaycastHit hit = default;
        if (click != null) Physics.Raycast(Object.FindObjectsOfType<Camera>()[0].ScreenPointToRay(click.Value), out hit);
        MonoBehaviour[] behaviours = Object.FindObjectsOfType<MonoBehaviour>();
        Time.deltaTime = deltaTime;
        Input.click = click;
        inScene = true;
        foreach (MonoBehaviour b in behaviours.Where(b => !b.started))
        {
            b.started = true;
            Call(b, "Start");
        }
        foreach (MonoBehaviour b in behaviours) Call(b, "Update");
        if (hit.transform != null)
            foreach (MonoBehaviour b in hit.transform.gameObject.components.OfType<MonoBehaviour>()) Call(b, "OnMouseUp");
        inScene = false;
        Input.click = null;
    }

    static void Call(MonoBehaviour b, string method) =>
        b.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(b, null);
}
