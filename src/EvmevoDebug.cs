/*
 * Filters SDK log messages against a static threshold and sends them either to a user-registered
 * logger or to the Unity console with an "EVMEVO: " prefix. Initialize subscribes to the log event
 * of one of two native message readers depending on simpleRunLoop, and UnInitialize uses the
 * stored flag to unsubscribe from that same reader. SetLogLevel pushes the new threshold to the
 * native side as an int and then notifies listeners added through AddOnLogLevelChangedCallback.
 */
using System;
using EvmevoNative = ObreNix.EvmevoNative;

namespace evmevo
{
    public static class EvmevoDebug
    {
        private const string evmevoHeader = "EVMEVO: ";
        public delegate void OnLogLevelChangedDelegate(EvmevoLogLevel levelLog);
        public delegate void LoggerDelegate(int logLevelIndex, string logMessage);

        private static OnLogLevelChangedDelegate OnLogLevelChangedCallback = null;
        /// <summary>
        /// Threshold used by SpecifiedLog; starts at Debug until SetLogLevel changes it.
        /// </summary>
        private static EvmevoLogLevel sdkLogLevel = EvmevoLogLevel.Debug;

        private static LoggerDelegate UserLoggerCallback = null;

        private static bool _simpleRunLoop;

        internal static void Initialize(bool simpleRunLoop)
        {
            _simpleRunLoop = simpleRunLoop;
            if(!simpleRunLoop)
            {
                NativeMessageReader.OnLogEvent += OnLogEvent;
            }
            else
            {
                LegacyNativeMessageReader.OnLogEvent += OnLegacyLogEvent;
            }
        }

        internal static void UnInitialize()
        {
            if(!_simpleRunLoop)
            {
                NativeMessageReader.OnLogEvent -= OnLogEvent;
            }
            else
            {
                LegacyNativeMessageReader.OnLogEvent -= OnLegacyLogEvent;
            }
        }

        public static EvmevoLogLevel GetLogLevel()
        {
            return sdkLogLevel;
        }

        public static void SetLogLevel(EvmevoLogLevel logLevel)
        {
            sdkLogLevel = logLevel;
            EvmevoNative.SetLogLevel((int)sdkLogLevel);
            if (OnLogLevelChangedCallback != null)
            {
                OnLogLevelChangedCallback.Invoke(sdkLogLevel);
            }
        }

        public static void LogVerbose(string logMessage, UnityEngine.Object referenceObject = null)
        {
            SpecifiedLog(EvmevoLogLevel.Verbose, logMessage, referenceObject);
        }

        public static void LogDebug(string logMessage, UnityEngine.Object referenceObject = null)
        {
            SpecifiedLog(EvmevoLogLevel.Debug, logMessage, referenceObject);
        }

        public static void LogWarning(string logMessage, UnityEngine.Object referenceObject = null)
        {
            SpecifiedLog(EvmevoLogLevel.Warning, logMessage, referenceObject);
        }

        public static void LogError(string logMessage, UnityEngine.Object referenceObject = null)
        {
            SpecifiedLog(EvmevoLogLevel.Error, logMessage, referenceObject);
        }

        public static void SpecifiedLog(EvmevoLogLevel logLevel, string logMessage, UnityEngine.Object referenceObject = null)
        {
            // A message tagged None is dropped whatever the threshold.
            if (logLevel != EvmevoLogLevel.None)
            {
                // Compares the enum's integer values: with the threshold at Warning, a message
                // passes when its level's value is at least Warning's, so the declared order of
                // EvmevoLogLevel decides what is shown.
                bool hasEnoughLogLevel = (int)sdkLogLevel <= (int)logLevel;
                if (hasEnoughLogLevel)
                {
                    // A user logger replaces console output completely and receives the level as
                    // an int and the message without the prefix.
                    if (UserLoggerCallback != null)
                    {
                        UserLoggerCallback(((int)logLevel), logMessage);
                    }
                    else
                    {
                        // Debug and Verbose both go to Debug.Log; any level value outside the four
                        // cases prints nothing.
                        switch (logLevel)
                        {
                            case EvmevoLogLevel.Debug:
                                UnityEngine.Debug.Log(evmevoHeader + logMessage, referenceObject);
                                break;
                            case EvmevoLogLevel.Verbose:
                                UnityEngine.Debug.Log(evmevoHeader + logMessage, referenceObject);
                                break;
                            case EvmevoLogLevel.Warning:
                                UnityEngine.Debug.LogWarning(evmevoHeader + logMessage, referenceObject);
                                break;
                            case EvmevoLogLevel.Error:
                                UnityEngine.Debug.LogError(evmevoHeader + logMessage, referenceObject);
                                break;
                        }
                    }
                }
            }
        }

        public static void AddOnLogLevelChangedCallback(OnLogLevelChangedDelegate callback)
        {
            // Multicast combine: adding the same callback twice makes it fire twice per change,
            // and removing one that was never added has no effect.
            OnLogLevelChangedCallback += callback;
        }

        public static void RemoveOnLogLevelChangedCallback(OnLogLevelChangedDelegate callback)
        {
            OnLogLevelChangedCallback -= callback;
        }

        private static void OnLogEvent(QueuedEvent m)
        {
            // Queued events already carry a level, so they go through the same threshold filter as
            // SDK messages.
            SpecifiedLog(m.level, m.msg);
        }

        private static void OnLegacyLogEvent(Message m)
        {
            // Subtype strings are matched exactly and case-sensitively; anything else is reported
            // through LogError, so it appears whenever errors pass the threshold.
            if (m.subtype == "debug")
                LogDebug(m.data);
            else if (m.subtype == "verbose")
                LogVerbose(m.data);
            else if (m.subtype == "error")
                LogError(m.data);
            else if (m.subtype == "warning")
                LogWarning(m.data);
            else
                LogError("unhandled log subtype: " + m.subtype);
        }

        public static void AddLoggerCallback(LoggerDelegate cb)
        {
            // With several loggers combined, each one receives every message that passes the
            // threshold.
            UserLoggerCallback += cb;
        }

        public static void RemoveLoggerCallback(LoggerDelegate cb)
        {
            UserLoggerCallback -= cb;
        }
    }
}
