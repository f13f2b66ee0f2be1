using AOT;
using System;
using UnityEngine;
using EvmevoNative = ObreNix.EvmevoNative;

namespace evmevo
{
    /// <summary>
    /// Main user facing component interface for developers to integrate Evmevo
    /// services into their application.
    /// </summary>
    public static class EvmevoCore
    {
        public static SDKState State { get; private set; } = SDKState.Disabled;
        public static bool IsUsingEvmevoGeneratedTextures { get; private set; }

        public static bool IsUsingUnityImageLoader { get; private set; }
        public static bool IsUsingUnityVideoLoader { get; private set; }
        public static bool IsUsingUnityTextureUploader { get; private set; }

        public static bool IsUsingDirectGpuTextureUpdates { get; private set; }
        public static bool IsUsingVRCalculations { get; private set; }

        /// <summary>
        /// Initializes the Evmevo SDK. This method is only called in Awake() once
        /// during runtime. Please do not expect this method call to be cheap!
        /// </summary>
        public static void Initialize(AppSettings appSettings)
        {
            //Verify that the Evmevo SDK is disabled!
            if (State != SDKState.Disabled)
            {
                EvmevoDebug.LogWarning("Cannot set AppSettings while EvmevoCore is running!");
                return;
            }

            if (appSettings == null)
            {
                EvmevoDebug.LogError("AppSettings object is null!");
                return;
            }

            AppSettings _appSettings = appSettings.Clone() as AppSettings;
            SDKInit_Validate(_appSettings);
            SDKInit_Adapter(_appSettings);
            SDKInit_Native(_appSettings);

            State = SDKState.Active;
        }

        /// <summary>
        /// To be called in the GameObject update message. Responsible for:
        /// - Reading events from native plugin.
        /// - Running per Evmevo channel main thread operations.
        /// </summary>
        public static void Update()
        {
            if (State == SDKState.Active)
            {
                try
                {
                    NativeMessageReader.Run();
                    LegacyNativeMessageReader.Run();
                    
                }
                catch (Exception e)
                {
                    EvmevoDebug.LogError("Exception in message handling: " + e);
                }

                //Channel management:
                ChannelManager.Run();
            }
        }

        /// <summary>
        /// Un-Initializes the Evmevo SDK. This should only be called in OnDestroy()
        /// representing the App is closing. Deinitialization cannot be reversed.
        /// </summary>
        public static void Uninitialize()
        {
            if (State != SDKState.Disabled)
            {
                State = SDKState.Disabled;

                AuditColorUtility.UnInitialize();
                ChannelManager.UnInitialize();
                RenderUtility.ResetNativeRendererCallbacks();

                EvmevoNative.Uninitialize();
                EvmevoNative.ApplicationActive(false);
                EvmevoNative.ApplicationQuit();
                EvmevoDebug.UnInitialize();
                LimitsUtility.UnInitialize();
                ChannelEventManager.UnInitialize();
                LegacyNativeMessageReader.OnStatusEvent -= OnStatusEvent;

                UserMessageUtility.UnInitialize();
                NativeMessageReader.UnInitialize();
                UriSchemaCallbackManager.UnInitialize();
            }
            else
            {
                EvmevoDebug.LogDebug("EvmevoCore is already uninitialized!");
            }
        }

        /// <summary>
        /// Pauses and resumes the Evmevo SDK based on pause state. This should be
        /// called every time the Unity Application requests a new pause state.
        /// </summary>
        /// <param name="pause">New pause state</param>
        public static void SetPauseState(bool pause)
        {
            bool isPausing = pause && State == SDKState.Active;
            bool isResuming = !pause && State == SDKState.Paused;

            if (isPausing)
            {
                State = SDKState.Paused;
                EvmevoNative.ApplicationActive(false);
            }
            else if (isResuming)
            {
                State = SDKState.Active;
                EvmevoNative.ApplicationActive(true);
            }
        }

        /// <summary>
        /// Invoked once the Logic Module has completed initialization.
        /// </summary>
        public static event Action OnLogicInit = null;

        /// <summary>
        /// Invoked once the Logic Module has received configurations from the
        /// config CDN, focused and available for fetching.
        /// </summary>
        public static event Action OnLogicReady = null;

        /// <summary>
        /// Invoked when there is a compatibility or other error related to the
        /// config object.
        /// </summary>
        public static event Action<string> OnConfigError = null;

        /// <summary>
        /// Sets the resulting GDPR regulations for this user. By default, the
        /// user is considered not protected by GDPR if not specified.
        /// </summary>
        /// <param name="hasConsent">User's decision for custom consentable partner lists</param>
        /// <param name="TCF2ConsentString">The resulting string of a TCF2 CMP(CMP SHOULD follow IAB guidelines)</param>
        public static void SetGDPRConsent(bool hasConsent, string TCF2ConsentString = null)
        {
            EvmevoNative.SetGDPRConsent(hasConsent, TCF2ConsentString);
        }

        /// <summary>
        /// Synchronously calls config data fetch operation if the config data
        /// is dirty, which is dependent on the caching settings of the config
        /// object (EvmevoConfig).
        /// </summary>
        public static void Sync()
        {
            EvmevoNative.Sync();
        }

        private static void SDKInit_Validate(AppSettings appSettings)
        {
            //Validation of features with restricted conditions
            appSettings.DirectGpuTextureUpdates = EvmevoPlatformSupport.CheckFeatureDirectGPUUpdates(appSettings.DirectGpuTextureUpdates);
            appSettings.UseEvmevoGeneratedTextures = EvmevoPlatformSupport.CheckFeatureEvmevoGeneratedTextures(appSettings.UseEvmevoGeneratedTextures, appSettings.DirectGpuTextureUpdates);

            //Determines the pipeline for Evmevo Native plugin to update Unity's
            //textures (requires knowing whether the Unity pipeline is setup).
            //The callback will be null if a native renderer (C++ version) is active.
            IntPtr rendererCallback = EvmevoNative.Evmevo___Texture_NativeRenderer_GetUpdaterCallback();
            bool isNativeRendererUsingCallback = rendererCallback == IntPtr.Zero && appSettings.DirectGpuTextureUpdates;
            bool canUseUnityTextureUploader = EvmevoPlatformSupport.CheckFeatureUnityTextureUploader(appSettings.UseUnityTextureUploader);
            appSettings.UseUnityTextureUploader = isNativeRendererUsingCallback && canUseUnityTextureUploader;

            //Update runtime variables only after validation:
            IsUsingVRCalculations = appSettings.UseVRCalculations;
            IsUsingUnityImageLoader = appSettings.UseUnityImageLoader;
            IsUsingUnityVideoLoader = appSettings.UseUnityVideoLoader;
            IsUsingEvmevoGeneratedTextures = appSettings.UseEvmevoGeneratedTextures;
            IsUsingUnityTextureUploader = appSettings.UseUnityTextureUploader;
            IsUsingDirectGpuTextureUpdates = appSettings.DirectGpuTextureUpdates;
        }

        private static void SDKInit_Adapter(AppSettings appSettings)
        {
            LimitsUtility.Initialize();
            AuditColorUtility.Initialize(EvmevoNative.TextureAuditColorResult);
            ShaderUtility.InitializeShaderKeywords();

            //Start the Evmevo debugger
            bool isSimpleMainThread = appSettings.UseSimpleRunLoop;
            EvmevoDebug.Initialize(isSimpleMainThread);
            ChannelEventManager.Initialize(isSimpleMainThread);
            LegacyNativeMessageReader.OnStatusEvent += OnStatusEvent;
            UserMessageUtility.Initialize();

            //Apply EvmevoDebug.LogLevel settings from App Settings:
            EvmevoDebug.SetLogLevel(appSettings.LogLevel);

            //Initialize unity's json utility and physics dependency
            EvmevoJsonUtility.SetUnityJsonDeserializer();
            EvmevoPhysicsUtility.SetUnityPhysics(appSettings.RaycastTriggerIgnore);
        }

        private static void SDKInit_Native(AppSettings appSettings)
        {
            if (string.IsNullOrEmpty(appSettings.AppKey))
            {
                EvmevoDebug.LogError("EVMEVO: Loaded AppSettings has an empty AppKey!");
            }

            if (string.IsNullOrEmpty(appSettings.AppIdentifier))
            {
                EvmevoDebug.LogWarning("EVMEVO: Loaded AppSettings has an empty AppIdentifier!");
            }

            EvmevoPlatformSupport.PlatformInitializeOnAwake(
                appSettings.DisableIDFAPopupOnSDKInit,
                appSettings.UseEvmevoGeneratedTextures,
                appSettings.UseUnityTextureUploader
                );

            UnityCustomCreativeLoader.SetupLoaders(
                appSettings.UseUnityImageLoader,
                appSettings.UseUnityVideoLoader
            );

            //ACOMMON 3902 - Revert texture updates based on app settings feature(test feature)
            EvmevoNative.InternalDebugging(new IntPtr(3235797762), new IntPtr(appSettings.DirectGpuTextureUpdates ? 0 : 1));

            // Create message readers
            bool simpleRunLoop = appSettings.UseSimpleRunLoop;
            LegacyNativeMessageReader.Initialize(simpleRunLoop);
            NativeMessageReader.Initialize(simpleRunLoop);

            EvmevoPlatformSupport.PlatformInitializeOnStart();

            //Determine the texture formats supported by the platform at runtime
            TextureFormatInfo.ConfigureSupport(IsUsingUnityTextureUploader);

            RenderUtility.GetNativeRendererCallback(IsUsingUnityTextureUploader);

            //Finally, initialize Evmevo before Channels are accessible.
            EvmevoNative.Initialize(appSettings.AppIdentifier, appSettings.AppKey);
            EvmevoNative.ApplicationActive(true);
        }

        private static void OnStatusEvent(Message m)
        {
            if (m.subtype == "initialize")
            {
                if (m.data == "ok")
                {
                    EvmevoDebug.LogVerbose("Initializing Evmevo SDK...");
                }
                else
                {
                    EvmevoDebug.LogError("Unhandled Evmevo status");
                }
            }
            else if (m.subtype == "config")
            {
                if (m.data == "load")
                {
                    EvmevoDebug.LogVerbose("Evmevo SDK is initialized.");
                }
                else if (m.data == "init")
                {
                    OnLogicInit?.Invoke();
                }
                else if (m.data == "ready")
                {
                    //The Evmevo Configuration has been received by the SDK (native)
                    OnLogicReady?.Invoke();
                }
            }
            else if (m.subtype == "warning")
            {
                EvmevoDebug.LogWarning(m.data);
            }
            else if (m.subtype == "error")
            {
                OnConfigError?.Invoke(m.data);
            }
            else if (m.subtype == "uninitialize" || m.subtype == "regulations" || m.subtype == "session" || m.subtype == "limits")
            {
                //ignore
            }
            else
            {
                EvmevoDebug.LogError("Unrecognized Evmevo status subtype: " + m.subtype);
            }
        }
    }
}
