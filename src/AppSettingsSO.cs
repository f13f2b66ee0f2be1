/*
 * ScriptableObject holding one AppSettings per platform plus two startup options;
 * AppSettingsSORuntimeManager loads it from Resources under the name EvmevoAppSettings and works
 * on a clone.
 */
namespace evmevo
{
    /// <summary>
    /// ScriptableObject used to configure and save an App Settings available on all platforms
    /// </summary>
    public class AppSettingsSO : UnityEngine.ScriptableObject
    {
        [UnityEngine.Tooltip("Determines wether EvmevoSDK initializes on 'BeforeSceneLoad' or if it stays disabled until otherwise called upon")]
        public bool InitSDKOnAppStart = true;
        [UnityEngine.Tooltip("Select which platform's appkey to use while running the app in 'EditMode'")]
        public string AppKeyToLoadInEditor = "";

        /// <summary>
        /// Field names must equal EvmevoPlatform names, because the runtime manager finds settings
        /// with GetField on the platform name; renaming a field makes that platform's lookup return
        /// null.
        /// </summary>
        public AppSettings OSX = new AppSettings();
        public AppSettings Windows = new AppSettings();
        public AppSettings Linux = new AppSettings();
        public AppSettings Android = new AppSettings();
        public AppSettings iOS = new AppSettings();
        public AppSettings tvOS = new AppSettings();
        public AppSettings UWP = new AppSettings();
        public AppSettings XboxOne = new AppSettings();
        public AppSettings PS4 = new AppSettings();
        public AppSettings PS5 = new AppSettings();
    }
}
