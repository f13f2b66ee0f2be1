/*
 * Declares the P/Invoke entry points of the native library, grouped as lifecycle, callback
 * registration, metrics, texture instances and native renderer helpers. Texture calls take an int
 * id of the kind TextureCreateInstance returns; TextureAuditColorResult takes a token instead.
 * Callbacks can be registered only through the public wrappers, which pass each delegate through
 * Keep before the private extern receives it. By default, strings marshal as ANSI and bools as
 * 4-byte Win32 BOOL values, both as arguments and as return values.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;

namespace ObreNix
{
    /// <summary>
    /// Binding to the native Evmevo library (the ad service and renderer).
    /// Mono frees the thunk of a collected delegate, so every delegate handed to the
    /// native library is kept alive here for as long as the library may call it.
    /// </summary>
    public static class EvmevoNative
    {
        /// <summary>
        /// DllImport resolves this bare name with each platform's own library prefix and extension.
        /// </summary>
        private const string Lib = "evmevo";

        #region Delegates

        /// <summary>
        /// None of these delegates carries UnmanagedFunctionPointer, so each uses the platform's
        /// default calling convention, and each signature has to match the native callback it
        /// stands for.
        /// </summary>
        public delegate void OnMessage(IntPtr userData, string msg);
        public delegate void OnMessageEvent(IntPtr userData);
        public delegate void OnLogMessage(IntPtr userData, int level, string msg);
        public delegate void OnTextureInit(IntPtr userData, int id, int token);
        public delegate void OnTexturePlaybackInfo(IntPtr userData, string msg);
        public delegate void OnTexturePlacementProgress(IntPtr userData, int id, int token, float fullness);
        public delegate void OnTexturePlaybackProgress(IntPtr userData, int id, int token, float fullness);
        public delegate void OnTexturePlaybackComplete(IntPtr userData, int id, int token);
        public delegate void OnTextureUpdated(IntPtr userData, int id, int token);
        public delegate void OnTextureImpression(IntPtr userData, int id, int token);
        public delegate void OnTextureAuditColorDelegate(IntPtr userData, int id, int token, float timePos, float normX, float normY, uint rgba);
        /// <summary>
        /// Both strings are marshalled explicitly as narrow char pointers; isPost tells a POST with
        /// a body apart from a plain request.
        /// </summary>
        public delegate void OnUriSchemaHookDelegate(IntPtr userdata, bool isPost, [MarshalAs(UnmanagedType.LPStr)] string uri, [MarshalAs(UnmanagedType.LPStr)] string body);
        /// <summary>
        /// Receives raw pointers to a texture and to pixel data, with textureSize as the data's
        /// length; NativeMemcpy can copy such data between native pointers.
        /// </summary>
        public delegate void OnCustomTextureUpdateCallback(IntPtr userData, IntPtr texturePtr, int width, int height, IntPtr data, int textureSize);

        #endregion

        /// <summary>
        /// Selectors of InternalDebugging; the value that goes with each is a flag (0 or 1), a
        /// string or a structure, as named.
        /// </summary>
        public enum InternalDebugFlags : uint
        {
            /// <summary>
            /// The values are passed as the flag pointer of InternalDebugging. The flags that
            /// EvmevoPlatformSupport sets take 0 or 1 as their value pointer.
            /// </summary>
            UseCustomImageLoader = 0xC0DE5B10,
            EnableClassesForCustomLoader = 0xC0DE5B11,
            SetVideoPlayProgress = 0xC0DE5B12,
            AddSupportedMimeClass = 0xC0DE5B13,
            AddSupportedFileExt = 0xC0DE5B14,
            DisableIDFAPopup = 0xC0DE5B20,
            UseEvmevoGeneratedTextures = 0xC0DE5B21,
            UseUnityTextureUploader = 0xC0DE5B22,
            /// <summary>
            /// For this selector the value is a pointer to an ANSI string, which
            /// PlatformInitializeOnStart frees right after the call.
            /// </summary>
            SetRuntimePlatform = 0xC0DE5B23,
        }

        /// <summary>
        /// Static and never cleared, so every kept delegate stays reachable for the lifetime of the
        /// AppDomain. A later registration under the same key replaces the reference and leaves the
        /// earlier delegate free to be collected.
        /// </summary>
        private static readonly Dictionary<string, Delegate> _keptDelegates = new Dictionary<string, Delegate>();

        /// <summary>
        /// Stores the delegate and returns that same instance, so the object handed to the extern
        /// is exactly the one rooted here. Passing a freshly built delegate instead would leave the
        /// marshalled thunk unprotected.
        /// </summary>
        private static T Keep<T>(string key, T callback) where T : Delegate
        {
            _keptDelegates[key] = callback;
            return callback;
        }

        #region Lifecycle

        /// <summary>
        /// Both strings marshal as ANSI copies that are only guaranteed for the duration of the
        /// call.
        /// </summary>
        [DllImport(Lib)] public static extern void Initialize(string appIdentifier, string appKey);
        [DllImport(Lib)] public static extern void Uninitialize();
        [DllImport(Lib)] public static extern void ApplicationActive(bool active);
        [DllImport(Lib)] public static extern void ApplicationQuit();
        [DllImport(Lib)] public static extern void SetLogLevel(int level);
        [DllImport(Lib)] public static extern void SetGDPRConsent(bool hasConsent, string tcf2ConsentString);
        [DllImport(Lib)] public static extern void Sync();
        /// <summary>
        /// Takes two pointer-sized values: a selector from InternalDebugFlags and either a 0/1 flag
        /// or a pointer, depending on the selector.
        /// </summary>
        [DllImport(Lib)] public static extern void InternalDebugging(IntPtr flag, IntPtr value);
        /// <summary>
        /// A string return is read as a native char pointer and then released with the COM task
        /// allocator, so the native side has to return memory allocated that way.
        /// </summary>
        [DllImport(Lib)] public static extern string GetMessages();

        #endregion

        #region Callback registration

        /// <summary>
        /// The externs are private and bound through EntryPoint, so the public wrappers can keep
        /// the native names while callers cannot skip Keep.
        /// </summary>
        [DllImport(Lib, EntryPoint = "RegisterMessageCallback")] private static extern void RegisterMessageCallbackNative(OnMessage callback, IntPtr userData);
        [DllImport(Lib, EntryPoint = "RegisterMessageEventCallback")] private static extern void RegisterMessageEventCallbackNative(OnMessageEvent callback, IntPtr userData);
        [DllImport(Lib, EntryPoint = "RegisterLogCallback")] private static extern void RegisterLogCallbackNative(OnLogMessage callback, IntPtr userData);
        [DllImport(Lib, EntryPoint = "RegisterTextureInitCallback")] private static extern void RegisterTextureInitCallbackNative(OnTextureInit callback, IntPtr userData);
        [DllImport(Lib, EntryPoint = "RegisterTexturePlaybackInfoCallback")] private static extern void RegisterTexturePlaybackInfoCallbackNative(OnTexturePlaybackInfo callback, IntPtr userData);
        [DllImport(Lib, EntryPoint = "RegisterTexturePlacementProgressCallback")] private static extern void RegisterTexturePlacementProgressCallbackNative(OnTexturePlacementProgress callback, IntPtr userData);
        [DllImport(Lib, EntryPoint = "RegisterTexturePlaybackProgressCallback")] private static extern void RegisterTexturePlaybackProgressCallbackNative(OnTexturePlaybackProgress callback, IntPtr userData);
        [DllImport(Lib, EntryPoint = "RegisterTexturePlaybackCompleteCallback")] private static extern void RegisterTexturePlaybackCompleteCallbackNative(OnTexturePlaybackComplete callback, IntPtr userData);
        [DllImport(Lib, EntryPoint = "RegisterTextureUpdateCallback")] private static extern void RegisterTextureUpdateCallbackNative(OnTextureUpdated callback, IntPtr userData);
        [DllImport(Lib, EntryPoint = "RegisterTextureImpressionCallback")] private static extern void RegisterTextureImpressionCallbackNative(OnTextureImpression callback, IntPtr userData);
        [DllImport(Lib, EntryPoint = "RegisterTextureAuditColorCallback")] private static extern void RegisterTextureAuditColorCallbackNative(OnTextureAuditColorDelegate callback, IntPtr userData);
        /// <summary>
        /// The schema travels with the hook, and each schema gets its own slot in the dictionary of
        /// kept delegates.
        /// </summary>
        [DllImport(Lib, EntryPoint = "RegisterUriSchemaHook")] private static extern void RegisterUriSchemaHookNative(string schema, OnUriSchemaHookDelegate callback, IntPtr userData);
        [DllImport(Lib, EntryPoint = "AssignCustomTextureHandler")] private static extern void AssignCustomTextureHandlerNative(OnCustomTextureUpdateCallback callback, IntPtr userData);

        /// <summary>
        /// Each wrapper's key names the callback kind, so this library keeps only the latest
        /// delegate of each kind.
        /// </summary>
        public static void RegisterMessageCallback(OnMessage callback, IntPtr userData) { RegisterMessageCallbackNative(Keep("message", callback), userData); }
        public static void RegisterMessageEventCallback(OnMessageEvent callback, IntPtr userData) { RegisterMessageEventCallbackNative(Keep("messageEvent", callback), userData); }
        public static void RegisterLogCallback(OnLogMessage callback, IntPtr userData) { RegisterLogCallbackNative(Keep("log", callback), userData); }
        public static void RegisterTextureInitCallback(OnTextureInit callback, IntPtr userData) { RegisterTextureInitCallbackNative(Keep("init", callback), userData); }
        public static void RegisterTexturePlaybackInfoCallback(OnTexturePlaybackInfo callback, IntPtr userData) { RegisterTexturePlaybackInfoCallbackNative(Keep("info", callback), userData); }
        public static void RegisterTexturePlacementProgressCallback(OnTexturePlacementProgress callback, IntPtr userData) { RegisterTexturePlacementProgressCallbackNative(Keep("placementProgress", callback), userData); }
        public static void RegisterTexturePlaybackProgressCallback(OnTexturePlaybackProgress callback, IntPtr userData) { RegisterTexturePlaybackProgressCallbackNative(Keep("playbackProgress", callback), userData); }
        public static void RegisterTexturePlaybackCompleteCallback(OnTexturePlaybackComplete callback, IntPtr userData) { RegisterTexturePlaybackCompleteCallbackNative(Keep("complete", callback), userData); }
        public static void RegisterTextureUpdateCallback(OnTextureUpdated callback, IntPtr userData) { RegisterTextureUpdateCallbackNative(Keep("update", callback), userData); }
        public static void RegisterTextureImpressionCallback(OnTextureImpression callback, IntPtr userData) { RegisterTextureImpressionCallbackNative(Keep("impression", callback), userData); }
        public static void RegisterTextureAuditColorCallback(OnTextureAuditColorDelegate callback, IntPtr userData) { RegisterTextureAuditColorCallbackNative(Keep("auditColor", callback), userData); }
        /// <summary>
        /// For example, schema "ads" is kept under "uriSchema:ads", so hooks for different schemas
        /// do not replace one another.
        /// </summary>
        public static void RegisterUriSchemaHook(string schema, OnUriSchemaHookDelegate callback, IntPtr userData) { RegisterUriSchemaHookNative(schema, Keep("uriSchema:" + schema, callback), userData); }
        public static void AssignCustomTextureHandler(OnCustomTextureUpdateCallback callback, IntPtr userData) { AssignCustomTextureHandlerNative(Keep("customTexture", callback), userData); }

        #endregion

        #region Metrics

        /// <summary>
        /// Metric names are strings; the float functions and their S counterparts differ in the
        /// type of the value they carry.
        /// </summary>
        [DllImport(Lib)] public static extern bool MetricKeyExists(string name);
        [DllImport(Lib)] public static extern float MetricSet(string name, float value, int operation);
        [DllImport(Lib)] public static extern float SystemMetricSet(string name, float value, int operation);
        [DllImport(Lib)] public static extern void MetricSetS(string name, string value, int operation);
        [DllImport(Lib)] public static extern void SystemMetricSetS(string name, string value, int operation);
        /// <summary>
        /// Takes an int selecting the hash algorithm where the other setters take an operation.
        /// </summary>
        [DllImport(Lib)] public static extern void HashedMetricSetS(string name, string value, int hashAlgorithm);
        [DllImport(Lib)] public static extern float MetricUpdate(string name, float value);
        [DllImport(Lib)] public static extern float MetricGet(string name);
        [DllImport(Lib)] public static extern float SystemMetricGet(string name);
        [DllImport(Lib)] public static extern string MetricGetS(string name);
        [DllImport(Lib)] public static extern string SystemMetricGetS(string name);

        #endregion

        #region Textures

        /// <summary>
        /// Returns the int id that EvmevoTextureManager hands to ChannelManager; textureFormat is
        /// the int value of an EvmevoTextureFormat, which EvmevoTextureManager resolves from
        /// AUTOMATIC first.
        /// </summary>
        [DllImport(Lib)] public static extern int TextureCreateInstance(string channelName, string tags, float aspectRatio, bool allowsImages, bool allowsVideos, bool allowsInteractive, bool staticContent, int forcedWidth, int forcedHeight, int textureFormat);
        [DllImport(Lib)] public static extern bool TextureRemoveInstance(int id);
        [DllImport(Lib)] public static extern void TexturePlayFile(int id, string path, bool loop, bool isFallback);
        [DllImport(Lib)] public static extern void TextureResumePlayback(int id);
        [DllImport(Lib)] public static extern void TextureResetTags(int id, string tags);
        [DllImport(Lib)] public static extern void TextureResync(int id);
        [DllImport(Lib)] public static extern void TextureSetMaximized(int id);
        [DllImport(Lib)] public static extern void TextureSetVisibilityScore(int id, float visibility, float viewability, float angle);
        /// <summary>
        /// The buffer is a raw pointer, so the caller has to keep the pixel memory valid and
        /// unmoved for the whole call.
        /// </summary>
        [DllImport(Lib)] public static extern bool TextureUpdateData(int id, IntPtr buffer, int width, int height);
        [DllImport(Lib)] public static extern void TextureFillAudioBuffers(int id, IntPtr buffer, int samples, int sampleRate, int channels);
        /// <summary>
        /// Keyed by token rather than id; EvmevoTextureManager audits points under its channel's
        /// playbackToken.
        /// </summary>
        [DllImport(Lib)] public static extern void TextureAuditColorResult(int token, int x, int y, uint rgba);
        [DllImport(Lib)] public static extern void Interact(int id, string name, int button);
        /// <summary>
        /// An overload bound to the native "InteractAt"; the Vector2 goes by value as two floats.
        /// </summary>
        [DllImport(Lib, EntryPoint = "InteractAt")] public static extern void Interact(int id, string name, Vector2 normalizedPosition, int button);
        [DllImport(Lib)] public static extern bool DoesSupportRenderFormat(string format);
        [DllImport(Lib)] public static extern void NativeMemcpy(IntPtr destination, IntPtr source, int size);

        #endregion

        #region Native renderer

        /// <summary>
        /// tilingModeSize gives the byte length of the block that tilingMode points to.
        /// </summary>
        [DllImport(Lib)] public static extern int TextureNativeRendererGetRenderID(int id, IntPtr texturePtr, int width, int height, IntPtr tilingMode, int tilingModeSize);
        /// <summary>
        /// Each of these three returns a native function address as an IntPtr; nothing here invokes
        /// it through a delegate.
        /// </summary>
        [DllImport(Lib)] public static extern IntPtr Evmevo___Texture_NativeRenderer_GetUpdaterCallback();
        [DllImport(Lib)] public static extern IntPtr Evmevo___Texture_NativeRenderer_GetCreatorCallback();
        [DllImport(Lib)] public static extern IntPtr Evmevo___Texture_NativeRenderer_GetDestroyerCallback();
        [DllImport(Lib)] public static extern bool Evmevo___Texture_NativeRenderer_CanGenerateNativeTexture(string format, IntPtr userData);
        /// <summary>
        /// Returns an int that GetNativeResource then takes as paramsIndex, so the prepare call
        /// comes first.
        /// </summary>
        [DllImport(Lib)] public static extern int Evmevo___Texture_NativeRenderer_CreateNative_PrepareTextureCreationParams(int id, int width, int height);
        [DllImport(Lib)] public static extern IntPtr Evmevo___Texture_NativeRenderer_CreateNative_GetNativeResource(int paramsIndex);
        [DllImport(Lib)] public static extern int Evmevo___Texture_NativeRenderer_CreateNative_PrepareTextureDeletionParams(IntPtr texturePtr);
        [DllImport(Lib)] public static extern int EvmevoTestUnityIosMetalTextureSizeBug(IntPtr texturePtr, int width, int height);

        #endregion
    }
}
