using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using evmevo;
using UnityEngine;

namespace Evmevo.Tests
{
    /// <summary>The game's part: it pumps the SDK every frame.</summary>
    public class Game : MonoBehaviour
    {
        void Update() { EvmevoCore.Update(); }
    }

    /// <summary>
    /// A game scene with the SDK's log collected; the ad service's part is played through the
    /// native stand-in. Each test leaves the SDK uninitialized and the scene empty.
    /// </summary>
    public abstract class SdkTest : IDisposable
    {
        [DllImport("evmevo")] private static extern void EvmevoStandIn_PostMessage(string type, string subtype, string data);
        [DllImport("evmevo")] protected static extern void EvmevoStandIn_OpenUri(string uri);

        protected readonly List<string> Log = new List<string>();

        protected SdkTest()
        {
            new GameObject("Game").AddComponent<Game>();
            EvmevoDebug.AddLoggerCallback(OnLog);
        }

        /// <summary>Ends the game's run; what a new process would not keep is cleared.</summary>
        public virtual void Dispose()
        {
            // messages still queued would reach the next run: the SDK cannot be initialized twice in a game
            EvmevoCore.SetPauseState(false);
            EvmevoCore.Update();
            EvmevoCore.Uninitialize();
            EngineHost.Quit();
            StopCollectingLog();
            EvmevoPhysicsUtility.CheckRaycast = null;
            EvmevoPhysicsUtility.BeginRaycast = null;
            EvmevoPhysicsUtility.EndRaycast = null;
            EvmevoJsonUtility.SetCustomJsonDeserializer(null);
            EvmevoCamera.ResetManualCamera();
            typeof(LimitsUtility).GetField("limitsInfo", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            typeof(AppSettingsSORuntimeManager).GetField("_appSettingsSO", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        protected void StopCollectingLog() { EvmevoDebug.RemoveLoggerCallback(OnLog); }

        private void OnLog(int level, string message) { Log.Add((EvmevoLogLevel)level + ": " + message); }

        protected static AppSettings Settings(bool simpleRunLoop = false)
        {
            return new AppSettings { AppKey = "key", AppIdentifier = "app", LogLevel = EvmevoLogLevel.Debug, UseSimpleRunLoop = simpleRunLoop, DirectGpuTextureUpdates = false };
        }

        protected static void Frames(int count = 1, float deltaTime = 0.05f) { EngineHost.RunFrames(count, deltaTime); }

        protected static void Post(string type, string subtype, string data) { EvmevoStandIn_PostMessage(type, subtype, data); }

        protected bool Logged(string text) { return Log.Any(line => line.Contains(text)); }

        /// <summary>What the engine printed while the action ran.</summary>
        protected static string Printed(Action action)
        {
            TextWriter previous = Console.Out;
            StringWriter writer = new StringWriter();
            Console.SetOut(writer);
            try { action(); }
            finally { Console.SetOut(previous); }
            return writer.ToString();
        }
    }
}
