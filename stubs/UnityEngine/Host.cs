// Stand-in for the engine's frame loop and host state: time, screen, mouse, stored preferences,
// resources, logging and layers. The host's part sets the screen and the mouse and steps frames
// through EngineHost.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public static class EngineHost
    {
        /// <summary>Exceptions thrown by scripts; the engine logs them and goes on with the frame.</summary>
        public static readonly List<Exception> Errors = new List<Exception>();

        /// <summary>One frame: time advances, eye cameras take the head pose of a loaded VR device, then Start, Update and the coroutines run.</summary>
        public static void Step(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            Scene.Step();
            Input.previous = Input.mouseButtonHeld;
        }

        /// <summary>An empty scene at time 0, with default host state.</summary>
        public static void Reset()
        {
            Scene.Clear();
            Errors.Clear();
            Time.time = Time.deltaTime = 0;
            Screen.width = 1920;
            Screen.height = 1080;
            Screen.dpi = 400;
            Input.mousePosition = Vector3.zero;
            Input.mouseButtonHeld = Input.previous = false;
            PlayerPrefs.values.Clear();
            Resources.assets.Clear();
            UnityEngine.VR.VRSettings.loadedDeviceName = "";
            UnityEngine.VR.InputTracking.headRotation = UnityEngine.VR.InputTracking.recenter = Quaternion.identity;
        }

        internal static void Report(Exception e)
        {
            Errors.Add(e);
            Console.Error.WriteLine(e);
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
    }

    /// <summary>Set by the host's part.</summary>
    public static class Screen
    {
        public static int width = 1920, height = 1080;
        public static float dpi = 400;
    }

    /// <summary>Mouse button 0 and the pointer, set by the host's part; edges are counted per frame.</summary>
    public static class Input
    {
        public static Vector3 mousePosition;
        public static bool mouseButtonHeld;
        internal static bool previous;

        public static bool GetMouseButton(int button) { return button == 0 && mouseButtonHeld; }
        public static bool GetMouseButtonDown(int button) { return button == 0 && mouseButtonHeld && !previous; }
        public static bool GetMouseButtonUp(int button) { return button == 0 && !mouseButtonHeld && previous; }
    }

    /// <summary>Kept in memory for the life of the program.</summary>
    public static class PlayerPrefs
    {
        internal static readonly Dictionary<string, int> values = new Dictionary<string, int>();
        public static bool HasKey(string key) { return values.ContainsKey(key); }
        public static int GetInt(string key) { int v; return values.TryGetValue(key, out v) ? v : 0; }
        public static void SetInt(string key, int value) { values[key] = value; }
        public static void Save() { }
    }

    public static class Resources
    {
        internal static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        /// <summary>Makes an object loadable by path; a game object leaves the scene and becomes an asset.</summary>
        public static void Register(string path, Object asset)
        {
            if (asset is GameObject) Scene.RemoveTree((GameObject)asset);
            assets[path] = asset;
        }

        public static Object Load(string path) { return Load(path, typeof(Object)); }

        /// <summary>A registered asset, else Resources/&lt;path&gt;.png beside the program, else null.</summary>
        public static Object Load(string path, Type type)
        {
            Object asset;
            if (!assets.TryGetValue(path, out asset))
            {
                string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".png");
                if (File.Exists(file)) asset = Texture2D.FromPng(File.ReadAllBytes(file));
            }
            return type.IsInstanceOfType(asset) ? asset : null;
        }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
    }

    public static class SystemInfo
    {
        public static string deviceModel { get { return Environment.MachineName + " (" + RuntimeInformation.OSArchitecture + ")"; } }
        public static string operatingSystem { get { return RuntimeInformation.OSDescription; } }
    }

    public static class LayerMask
    {
        static readonly Dictionary<string, int> layers = new Dictionary<string, int>();

        /// <summary>User layers are numbered from 8 in the order their names are first asked for.</summary>
        public static int GetMask(params string[] names)
        {
            int mask = 0;
            foreach (string name in names)
            {
                if (!layers.ContainsKey(name)) layers[name] = 8 + layers.Count;
                mask |= 1 << layers[name];
            }
            return mask;
        }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    public enum StereoTargetEyeMask { None = 0, Left = 1, Right = 2, Both = 3 }
}
