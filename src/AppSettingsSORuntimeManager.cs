/*
 * Holds a clone of the settings asset loaded from Resources before the first scene. After the
 * first scene, it passes the current platform's AppSettings to EvmevoCore.Initialize when the
 * asset's InitSDKOnAppStart is set. The static _appSettingsSO is shared by every method, so the
 * BeforeSceneLoad step must run first. InitSDKWithPlatformSettings repeats the same selection but
 * ignores InitSDKOnAppStart, and EvmevoCore.Uninitialize runs when the application quits.
 */
namespace evmevo
{
    public static class AppSettingsSORuntimeManager
    {
        /// <summary>
        /// Stays null when the asset is missing; every public path checks it before reaching
        /// GetAppSettingsByPlatformName, which dereferences it.
        /// </summary>
        private static AppSettingsSO _appSettingsSO = null;
        private const string _appSettingsSOFileName = "EvmevoAppSettings";

        public static void InitSDKWithPlatformSettings()
        {
            // Still does nothing when the asset failed to load, since the null check comes before
            // the flag.
            InitializeSDKWithLoadedAppSettingsSO(true);
        }

        public static AppSettings GetAppSettingsByPlatform(EvmevoPlatform platform)
        {
            AppSettings retrievedAppSettings = null;
            if (_appSettingsSO != null)
            {
                // The enum's name doubles as the field name, so EvmevoPlatform.PS4 reads the PS4
                // field.
                retrievedAppSettings = GetAppSettingsByPlatformName(platform.ToString());
            }
            else
            {
                EvmevoDebug.LogWarning("AppSettingsSO not found in Resources. Cannot retrieve AppSettings.");
            }
            return retrievedAppSettings;
        }

        [UnityEngine.RuntimeInitializeOnLoadMethod(UnityEngine.RuntimeInitializeLoadType.BeforeSceneLoad)]
        private static void RunBeforeSceneLoad()
        {
            // Subscribed whether or not the asset loads, so Uninitialize runs on quit even when
            // Initialize was never called.
            UnityEngine.Application.quitting += RunBeforeAppQuit;
            LoadAppSettingsSO();
        }

        [UnityEngine.RuntimeInitializeOnLoadMethod(UnityEngine.RuntimeInitializeLoadType.AfterSceneLoad)]
        private static void RunAfterSceneLoad()
        {
            InitializeSDKWithLoadedAppSettingsSO();
        }

        private static void LoadAppSettingsSO()
        {
            AppSettingsSO loadedSO = UnityEngine.Resources.Load(_appSettingsSOFileName) as AppSettingsSO;

            if (loadedSO != null)
            {
                AppSettingsSO clonedSO = UnityEngine.Object.Instantiate(loadedSO);
                _appSettingsSO = clonedSO;
            }
            else
            {
                EvmevoDebug.LogWarning("AppSettingsSO not found in Resources. Initialization canceled.");
            }
        }

        private static void InitializeSDKWithLoadedAppSettingsSO(bool forceInit = false)
        {
            if (_appSettingsSO != null)
            {
                if (_appSettingsSO.InitSDKOnAppStart || forceInit)
                {
                    // In the editor the name set in AppKeyToLoadInEditor replaces the detected
                    // platform; an empty or misspelled name, or any name outside EvmevoPlatform,
                    // gives index -1 and the final warning.
                    string selectedAppSettingsName = UnityEngine.Application.isEditor ? _appSettingsSO.AppKeyToLoadInEditor : CurrentRuntimePlatform.Name;
                    string[] definedAppSettings = System.Enum.GetNames(typeof(EvmevoPlatform));
                    int indexOfSelectedAppSettingsName = System.Array.IndexOf(definedAppSettings, selectedAppSettingsName);
                    bool validAppSettingsSelected = indexOfSelectedAppSettingsName != -1;

                    if (validAppSettingsSelected)
                    {
                        // Null when the enum has a name with no matching AppSettings field on the
                        // asset.
                        AppSettings selectedAppSettings = GetAppSettingsByPlatformName(selectedAppSettingsName);

                        if (selectedAppSettings != null)
                        {
                            bool nonEmptyAppKeyIsSet = !string.IsNullOrEmpty(selectedAppSettings.AppKey);
                            if (nonEmptyAppKeyIsSet)
                            {
                                EvmevoCore.Initialize(selectedAppSettings);
                            }
                            else
                            {
                                EvmevoDebug.LogError(string.Format("Initialization canceled due to empty appkey in AppSettings ({0})", selectedAppSettingsName));
                            }
                        }
                        else
                        {
                            EvmevoDebug.LogWarning(string.Format("AppSettings object for {0} not found.", selectedAppSettingsName));
                        }
                    }
                    else
                    {
                        EvmevoDebug.LogWarning("Could not determine AppSettings to load. Initialization canceled.");
                    }
                }
            }
        }

        private static AppSettings GetAppSettingsByPlatformName(string platformName)
        {
            AppSettings retrievedAppSettings = null;
            // GetField without binding flags finds public fields only and matches
            // case-sensitively, so "ios" would not find the iOS field.
            System.Reflection.FieldInfo fieldInfo = _appSettingsSO.GetType().GetField(platformName);

            if (fieldInfo != null)
            {
                retrievedAppSettings = fieldInfo.GetValue(_appSettingsSO) as AppSettings;
            }
            return retrievedAppSettings;
        }

        private static void RunBeforeAppQuit()
        {
            EvmevoCore.Uninitialize();
        }
    }
}
