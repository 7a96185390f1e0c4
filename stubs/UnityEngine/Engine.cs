// Stand-in for the Unity engine's player loop, time, input, scenes and 2D physics queries.
// PlayerLoop is the stand-in's own driver: the start program calls RunFrame once a frame.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class PlayerLoop
    {
        private static readonly Dictionary<(Type, string), MethodInfo> messages = new();

        // One frame: Start before a behaviour's first Update, then Update and LateUpdate on the active ones.
        public static void RunFrame(float deltaTime = 1f / 60f)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            Time.frameCount++;
            foreach (var message in new[] { "Update", "LateUpdate" })
                foreach (var behaviour in Live())
                {
                    if (!behaviour.started) { behaviour.started = true; Send(behaviour, "Start"); }
                    if (behaviour.isActiveAndEnabled && !behaviour.destroyed) Send(behaviour, message);
                }
            Input.keysDown.Clear();
        }

        // Destroys every object, as when the game closes.
        public static void Shutdown()
        {
            foreach (var go in GameObject.all.Where(go => go.transform.parent == null).ToList()) Object.Destroy(go);
            Time.time = 0f;
            SceneManager.activeSceneName = "";
        }

        private static List<Behaviour> Live()
            => GameObject.all.Where(go => go.activeInHierarchy).SelectMany(go => go.components.OfType<Behaviour>())
                .Where(b => b.enabled).ToList();

        // Unity finds message methods by name, whatever their access.
        internal static void Send(Component target, string message)
        {
            var type = target.GetType();
            if (!messages.TryGetValue((type, message), out var method))
            {
                for (var t = type; t != null && method == null; t = t.BaseType)
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic
                        | BindingFlags.DeclaredOnly, Type.EmptyTypes);
                messages[(type, message)] = method;
            }
            try { method?.Invoke(target, null); }
            catch (TargetInvocationException e) { Console.WriteLine($"[Error  :     Unity] {e.InnerException}"); }
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; } = 1f / 60f;
        public static float time { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public enum KeyCode { F9 = 290 }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> keysDown = new();

        public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);

        // Stand-in for the keyboard: the key is down during the next frame.
        public static void Press(KeyCode key) => keysDown.Add(key);
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger { get; set; }
        public Vector2 size { get; set; }
        public Bounds bounds => new(transform.position, size);
    }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity { get; set; }
    }

    public static class Physics2D
    {
        public static Collider2D[] OverlapPointAll(Vector2 point)
            => Object.FindObjectsOfType<Collider2D>().Where(c => c.enabled && c.bounds.Contains(point)).ToArray();
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; set; }
    }

    public static class SceneManager
    {
        internal const string DontDestroyOnLoadScene = "DontDestroyOnLoad";
        internal static string activeSceneName = "";

        // Unloads the objects of the active scene; those kept with DontDestroyOnLoad stay.
        public static void LoadScene(string sceneName)
        {
            foreach (var go in GameObject.all.Where(go => go.transform.parent == null && go.sceneName == activeSceneName).ToList())
                Object.Destroy(go);
            activeSceneName = sceneName;
        }
    }
}
