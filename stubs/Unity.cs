// Stand-in for the Unity engine: objects, components, messages, frames, input, maths and movement.
using System.Reflection;

namespace UnityEngine;

public class Object
{
    internal bool destroyed;

    static bool Dead(Object o) => o is null || o.destroyed;
    public static bool operator ==(Object a, Object b) => Dead(a) ? Dead(b) : ReferenceEquals(a, b);
    public static bool operator !=(Object a, Object b) => !(a == b);

    public static GameObject Instantiate(GameObject original, Transform parent) => Clone(original, parent, default, default);
    public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation) => Clone(original, null, position, rotation);

    /// <summary>
    /// Children are not copied, and the clone starts active; Unity's Instantiate copies children
    /// and keeps the original's active state.
    /// </summary>
    static GameObject Clone(GameObject original, Transform parent, Vector3 position, Quaternion rotation)
    {
        var copy = new GameObject(original.name + "(Clone)") { tag = original.tag };
        foreach (var c in original.components.Skip(1)) copy.Add((Component)Activator.CreateInstance(c.GetType()));
        for (int i = 0; i < copy.components.Count; i++)
        {
            foreach (var f in copy.components[i].GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (!f.IsPublic && !f.IsDefined(typeof(SerializeField))) continue;
                var v = f.GetValue(original.components[i]);
                f.SetValue(copy.components[i], ReferenceEquals(v, original) ? copy : v is Component c && c.gameObject == original ? copy.components[original.components.IndexOf(c)] : v);
            }
        }
        copy.transform.parent = parent;
        copy.transform.position = position;
        copy.transform.rotation = rotation;
        copy.components.ForEach(copy.Wake);
        return copy;
    }

    /// <summary>
    /// Destruction is immediate here; Unity destroys at the end of the frame.
    /// </summary>
    public static void Destroy(GameObject gameObject)
    {
        foreach (var g in GameObject.all.Where(g => g.transform.IsChildOf(gameObject.transform)).ToList())
        {
            GameObject.all.Remove(g);
            g.destroyed = true;
            foreach (var c in g.components)
            {
                c.Send("OnDisable");
                c.Send("OnDestroy");
                c.destroyed = true;
            }
        }
    }

    public static void DontDestroyOnLoad(GameObject target) => target.kept = true;
}

public class GameObject : Object
{
    public static readonly List<GameObject> all = new();
    internal readonly List<Component> components = new();
    internal bool kept;
    public string name, tag = "Untagged";
    public bool activeSelf { get; private set; } = true;
    public Transform transform => (Transform)components[0];

    public GameObject(string name)
    {
        this.name = name;
        Add(new Transform());
        all.Add(this);
    }

    /// <summary>
    /// Only the flag changes here; Unity also calls OnEnable or OnDisable and deactivates the
    /// children.
    /// </summary>
    public void SetActive(bool value) => activeSelf = value;
    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    /// <summary>
    /// Inactive objects match here, and an unknown tag gives null; Unity skips inactive objects and
    /// throws for an undefined tag.
    /// </summary>
    public static GameObject FindGameObjectWithTag(string tag) => all.FirstOrDefault(g => g.tag == tag);

    public T AddComponent<T>() where T : Component, new()
    {
        var c = Add(new T());
        Wake(c);
        return c;
    }

    internal T Add<T>(T c) where T : Component
    {
        c.gameObject = this;
        components.Add(c);
        return c;
    }

    /// <summary>
    /// Awake and OnEnable run here even on an inactive object; Unity waits until the object is
    /// activated.
    /// </summary>
    internal void Wake(Component c)
    {
        c.Send("Awake");
        if (!destroyed) c.Send("OnEnable");
    }
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;
    public T GetComponent<T>() => gameObject.GetComponent<T>();
    internal void Send(string message) => GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);
}

public class MonoBehaviour : Component
{
    internal bool started;
}

public class Transform : Component
{
    public Vector3 position;
    public Quaternion rotation;
    public Transform parent;

    public Vector3 eulerAngles => new(0, Mathf.Repeat(rotation.yaw, 360), 0);
    public Vector3 forward => rotation * Vector3.forward;
    public Transform root => parent == null ? this : parent.root;
    public bool IsChildOf(Transform other) => ReferenceEquals(this, other) || parent != null && parent.IsChildOf(other);
}

public record struct Vector3(float x, float y, float z)
{
    public static Vector3 forward => new(0, 0, 1);
    public float magnitude => MathF.Sqrt(x * x + y * y + z * z);
    public Vector3 normalized => magnitude > 1e-5f ? this * (1 / magnitude) : default;
    public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);
    public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
}

public struct Quaternion
{
    internal float yaw;

    /// <summary>
    /// Only the y angle is kept here; Unity builds the full rotation.
    /// </summary>
    public static Quaternion Euler(float x, float y, float z) => new() { yaw = y };

    public static Vector3 operator *(Quaternion q, Vector3 v)
    {
        float a = q.yaw / Mathf.Rad2Deg, cos = MathF.Cos(a), sin = MathF.Sin(a);
        return new(v.x * cos + v.z * sin, v.y, v.z * cos - v.x * sin);
    }
}

public static class Mathf
{
    public const float Rad2Deg = 180 / MathF.PI;

    public static float Atan2(float y, float x) => MathF.Atan2(y, x);
    public static float Lerp(float a, float b, float t) => a + (b - a) * Math.Clamp(t, 0, 1);
    internal static float Repeat(float t, float length) => t - MathF.Floor(t / length) * length;

    public static float SmoothDampAngle(float current, float target, ref float currentVelocity, float smoothTime)
    {
        float delta = Repeat(target - current, 360);
        target = current + (delta > 180 ? delta - 360 : delta);
        float omega = 2 / smoothTime, x = omega * Time.deltaTime, decay = 1 / (1 + x + 0.48f * x * x + 0.235f * x * x * x);
        float change = current - target, spring = (currentVelocity + omega * change) * Time.deltaTime;
        currentVelocity = (currentVelocity - omega * spring) * decay;
        float output = target + (change + spring) * decay;
        if (target > current == output > target)
        {
            currentVelocity = 0;
            return target;
        }
        return output;
    }
}

public static class Time
{
    public static float deltaTime;
}

public enum KeyCode { Return }

public static class Input
{
    public static readonly HashSet<object> pressed = new();
    public static readonly Dictionary<string, float> axes = new();

    public static bool GetKeyDown(KeyCode key) => pressed.Contains(key);
    public static bool GetMouseButtonDown(int button) => pressed.Contains(button);
    public static float GetAxisRaw(string axisName) => axes.GetValueOrDefault(axisName);
}

public static class Application
{
    static List<MonoBehaviour> Live() => GameObject.all.Where(g => g.activeSelf).SelectMany(g => g.components).OfType<MonoBehaviour>().ToList();

    /// <summary>
    /// Only Start and Update run here, at a given step; Unity also runs FixedUpdate and LateUpdate.
    /// </summary>
    public static void Frame(float deltaTime)
    {
        Time.deltaTime = deltaTime;
        var live = Live();
        foreach (var b in live.Where(b => !b.started && !b.destroyed))
        {
            b.started = true;
            b.Send("Start");
        }
        foreach (var b in live.Where(b => b.started && !b.destroyed)) b.Send("Update");
        Input.pressed.Clear();
    }

    public static void Quit() => Live().ForEach(b => b.Send("OnApplicationQuit"));
}

public static class Debug
{
    public static void Log(object message) => Console.WriteLine(message);
    public static void LogError(object message, Object context) => Console.Error.WriteLine(message);
}

public class CharacterController : Component
{
    public bool isGrounded { get; private set; }

    /// <summary>
    /// Only the plane y = 0 stops motion here; Unity collides with scene colliders.
    /// </summary>
    public void Move(Vector3 motion)
    {
        var p = transform.position + motion;
        isGrounded = p.y <= 0;
        transform.position = isGrounded ? p with { y = 0 } : p;
    }
}

public class Rigidbody : MonoBehaviour
{
    public Vector3 velocity;

    /// <summary>
    /// Moves in Update with no gravity here; Unity's physics step applies gravity.
    /// </summary>
    void Update() => transform.position += velocity * Time.deltaTime;
}

public record struct Color32(byte r, byte g, byte b, byte a);
public struct RaycastHit { }
public class SerializeField : Attribute { }
public class RequireComponent(Type requiredComponent) : Attribute { }
