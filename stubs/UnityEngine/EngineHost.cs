// Stand-in for the Unity engine (not the engine itself): EngineHost plays the engine's part for
// a game. It starts the application as Unity does ([RuntimeInitializeOnLoadMethod] methods of the
// game's assemblies around the scene set-up), runs frames, pauses and quits; its messages reach
// MonoBehaviours by name, as Unity's do. It renders nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineHost
    {
        /// <summary>
        /// Starts the application: BeforeSceneLoad methods, then the scene set-up handed in, then
        /// AfterSceneLoad methods.
        /// </summary>
        public static void Start(Action loadScene)
        {
            List<Assembly> scripts = ScriptAssemblies();
            InvokeRuntimeInitializeMethods(scripts, RuntimeInitializeLoadType.BeforeSceneLoad);
            if (loadScene != null) loadScene();
            InvokeRuntimeInitializeMethods(scripts, RuntimeInitializeLoadType.AfterSceneLoad);
        }

        /// <summary>
        /// Runs frames: Start once before a behaviour's first Update, then Update, on active and
        /// enabled behaviours.
        /// </summary>
        public static void RunFrames(int count, float deltaTime)
        {
            for (int frame = 0; frame < count; frame++)
            {
                Time.deltaTime = deltaTime;
                foreach (MonoBehaviour behaviour in Behaviours().Where(b => !b.started))
                {
                    behaviour.started = true;
                    SendMessage(behaviour, "Start");
                }
                foreach (MonoBehaviour behaviour in Behaviours())
                {
                    SendMessage(behaviour, "Update");
                }
            }
        }

        public static void Pause(bool paused)
        {
            foreach (MonoBehaviour behaviour in Behaviours()) SendMessage(behaviour, "OnApplicationPause", paused);
        }

        /// <summary>The audio thread's call: OnAudioFilterRead on the behaviours of objects that have an AudioSource.</summary>
        public static void FilterAudio(float[] data, int channels)
        {
            foreach (MonoBehaviour behaviour in Behaviours().Where(b => b.GetComponent<AudioSource>() != null))
            {
                SendMessage(behaviour, "OnAudioFilterRead", data, channels);
            }
        }

        /// <summary>Raises Application.quitting, then destroys every game object.</summary>
        public static void Quit()
        {
            Application.Quit();
            foreach (GameObject gameObject in GameObject.all.ToList()) Object.Destroy(gameObject);
        }

        internal static IEnumerable<T> Active<T>()
        {
            return GameObject.all.SelectMany(g => g.components.OfType<T>()).ToList();
        }

        private static List<MonoBehaviour> Behaviours()
        {
            return Active<MonoBehaviour>().Where(b => b.enabled).ToList();
        }

        /// <summary>Calls the behaviour's method of that name, if it has one; an exception is logged, as Unity does.</summary>
        internal static void SendMessage(MonoBehaviour behaviour, string methodName, params object[] args)
        {
            if (behaviour.destroyed && methodName != "OnDestroy") return;
            MethodInfo method = behaviour.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            try
            {
                if (method != null) method.Invoke(behaviour, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
            }
        }

        /// <summary>The loaded assemblies that use the engine, and those that they reference.</summary>
        private static List<Assembly> ScriptAssemblies()
        {
            Func<Assembly, bool> usesEngine = a => a.GetReferencedAssemblies().Any(n => n.Name == "UnityEngine");
            List<Assembly> scripts = AppDomain.CurrentDomain.GetAssemblies().Where(usesEngine).ToList();
            for (int i = 0; i < scripts.Count; i++)
            {
                foreach (AssemblyName name in scripts[i].GetReferencedAssemblies())
                {
                    Assembly referenced = Assembly.Load(name);
                    if (!scripts.Contains(referenced) && usesEngine(referenced)) scripts.Add(referenced);
                }
            }
            return scripts;
        }

        private static void InvokeRuntimeInitializeMethods(List<Assembly> scripts, RuntimeInitializeLoadType loadType)
        {
            foreach (MethodInfo method in scripts.SelectMany(a => a.GetTypes()).SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)))
            {
                RuntimeInitializeOnLoadMethodAttribute attribute = method.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>();
                if (attribute != null && attribute.loadType == loadType) method.Invoke(null, null);
            }
        }
    }
}
