// Stand-in for the Unity engine (not the engine itself): application, resources, logging, JSON,
// time and the answers of a desktop OpenGL Core machine running as a Linux player.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor, OSXPlayer, WindowsPlayer, WindowsEditor, IPhonePlayer, Android, LinuxPlayer, LinuxEditor, PS4, PS5, XboxOne, tvOS }

    public static class Application
    {
        public static event Action quitting;

        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
        /// <summary>False for a player; a host that plays the game in the editor sets it.</summary>
        public static bool isEditor { get; set; }
        public static string dataPath { get { return Path.Combine(Environment.CurrentDirectory, "Assets"); } }
        public static string streamingAssetsPath { get { return Path.Combine(dataPath, "StreamingAssets"); } }
        public static string persistentDataPath { get { return Path.Combine(Environment.CurrentDirectory, "PersistentData"); } }

        public static void OpenURL(string url) { Console.WriteLine("OpenURL: " + url); }

        /// <summary>Raises quitting once; the handlers go with the application that quits.</summary>
        internal static void Quit()
        {
            Action handlers = quitting;
            quitting = null;
            if (handlers != null) handlers();
        }
    }

    public static class Resources
    {
        /// <summary>
        /// Reads &lt;dataPath&gt;/Resources/&lt;path&gt;.json: "m_Script" is the full name of the ScriptableObject class,
        /// the other keys are its fields. Null when there is no such asset.
        /// </summary>
        public static Object Load(string path)
        {
            string file = Path.Combine(Application.dataPath, "Resources", path + ".json");
            if (!File.Exists(file)) return null;
            string json = File.ReadAllText(file);
            string script = (string)JObject.Parse(json)["m_Script"];
            Type type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(script)).FirstOrDefault(t => t != null);
            if (type == null) return null;
            Object asset = (Object)Activator.CreateInstance(type, true);
            JsonUtility.FromJsonOverwrite(json, asset);
            asset.name = path;
            return asset;
        }
    }

    /// <summary>Serializes public fields only, as Unity does; unknown keys are ignored.</summary>
    public static class JsonUtility
    {
        private class FieldsOnly : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                return objectType.GetFields(BindingFlags.Public | BindingFlags.Instance).Cast<MemberInfo>().ToList();
            }
        }

        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings { ContractResolver = new FieldsOnly() };

        public static object FromJson(string json, Type type) { return JsonConvert.DeserializeObject(json, type, Settings); }
        public static void FromJsonOverwrite(string json, object objectToOverwrite) { JsonConvert.PopulateObject(json, objectToOverwrite, Settings); }
        public static string ToJson(object obj) { return JsonConvert.SerializeObject(obj, Settings); }
    }

    /// <summary>Prints to standard output, level first.</summary>
    public static class Debug
    {
        public static void Log(object message, Object context = null) { Console.WriteLine("Log: " + message); }
        public static void LogWarning(object message, Object context = null) { Console.WriteLine("Warning: " + message); }
        public static void LogError(object message, Object context = null) { Console.WriteLine("Error: " + message); }

        /// <summary>Lines are drawn in the editor's scene view only; a player draws nothing.</summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration, bool depthTest) { }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
    }

    public static class SystemInfo
    {
        public static Rendering.GraphicsDeviceType graphicsDeviceType { get { return Rendering.GraphicsDeviceType.OpenGLCore; } }

        public static bool SupportsTextureFormat(TextureFormat format)
        {
            return format == TextureFormat.RGBA32 || format == TextureFormat.ARGB32 || format == TextureFormat.RGB565 || format == TextureFormat.DXT1;
        }
    }

    public static class GL
    {
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void RenderEventFunc(int eventID);

        /// <summary>Calls the native render event function with the event id.</summary>
        public static void IssuePluginEvent(IntPtr callback, int eventID)
        {
            if (callback != IntPtr.Zero)
            {
                ((RenderEventFunc)Marshal.GetDelegateForFunctionPointer(callback, typeof(RenderEventFunc)))(eventID);
            }
        }
    }

    public class Display
    {
        public static Display[] displays = { new Display() };

        public int renderingWidth = 1280;
        public int renderingHeight = 720;
    }
}

namespace UnityEngine.Rendering
{
    public enum GraphicsDeviceType { OpenGLES2 = 8, OpenGLES3 = 11, Metal = 16, OpenGLCore = 17 }
}
