/*
 * Holds SDK configuration as a serializable class whose public fields carry Tooltip attributes for
 * the Unity inspector, with defaults set by the field initializers, and Clone returns a copy made
 * by MemberwiseClone.
 */
using UnityEngine;

namespace evmevo
{
    [System.Serializable]
    public class AppSettings : System.ICloneable
    {
        [Tooltip("Your app key (as set on evmevo dashboard)")]
        public string AppKey = "";

        [Tooltip("Your App store ID (as set on app store)")]
        public string AppIdentifier = "";

        [Tooltip("Log detail level")]
        public EvmevoLogLevel LogLevel = EvmevoLogLevel.Verbose;

        [Tooltip("You should leave this option unchecked, setting this option on uses polling instead of callbacks, it is mainly for troubleshooting experimental runtime versions")]
        public bool UseSimpleRunLoop = false;

        [Tooltip("Allows direct GPU texture updates, enabling this makes texture updates faster and reduce memory use")]
        public bool DirectGpuTextureUpdates = true;

        [Tooltip("Ignore colliders with isTrigger enabled")]
        public bool RaycastTriggerIgnore = true;

        [Tooltip("Use unity image loader")]
        public bool UseUnityImageLoader = false;

        [Tooltip("Use unity video loader")]
        public bool UseUnityVideoLoader = false;

        [Tooltip("Use unity texture uploader")]
        public bool UseUnityTextureUploader = false;

        [Tooltip("Enabling this setting will disable IDFA request done by Evmevo and you will have to trigger it by yourself (iOS14+)")]
        public bool DisableIDFAPopupOnSDKInit = false;

        [Tooltip("Let Evmevo create textures")]
        public bool UseEvmevoGeneratedTextures = false;

        [Tooltip("Use VR calculations")]
        public bool UseVRCalculations = false;

        public object Clone()
        {
            // MemberwiseClone copies each field shallowly, but every field is a string, an enum or
            // a bool, so the clone shares no mutable state with the original and changing one
            // leaves the other as it was.
            return this.MemberwiseClone();
        }
    }
}
