/*
 * Turns requested features into effective ones: a feature is on only when it is both requested and
 * supported, and a refused request logs a warning. Direct GPU updates and the Unity texture
 * uploader depend on CurrentRuntimePlatform.IsEvmevoSupported, while Evmevo-generated textures
 * depend on the result of the GPU check. PlatformInitializeOnAwake sends three 0/1 flags to the
 * native library, and PlatformInitializeOnStart sends the platform's name as an ANSI string.
 */
using System;
using System.Runtime.InteropServices;
using EvmevoNative = ObreNix.EvmevoNative;

namespace evmevo
{
    /// <summary>
    /// Decides which of the requested features the running platform can use and hands the
    /// platform's settings to the native library.
    /// </summary>
    internal static class EvmevoPlatformSupport
    {
        public static bool CheckFeatureDirectGPUUpdates(bool requested)
        {
            return CheckFeature("DirectGpuTextureUpdates", requested, CurrentRuntimePlatform.IsEvmevoSupported);
        }

        //Evmevo generated textures are updated on the GPU directly
        public static bool CheckFeatureEvmevoGeneratedTextures(bool requested, bool directGpuUpdates)
        {
            // For example, requested true with directGpuUpdates false logs a warning and returns
            // false.
            return CheckFeature("UseEvmevoGeneratedTextures", requested, directGpuUpdates);
        }

        public static bool CheckFeatureUnityTextureUploader(bool requested)
        {
            return CheckFeature("UseUnityTextureUploader", requested, CurrentRuntimePlatform.IsEvmevoSupported);
        }

        public static void PlatformInitializeOnAwake(bool disableIDFAPopup, bool useEvmevoGeneratedTextures, bool useUnityTextureUploader)
        {
            SetFlag(EvmevoNative.InternalDebugFlags.DisableIDFAPopup, disableIDFAPopup);
            SetFlag(EvmevoNative.InternalDebugFlags.UseEvmevoGeneratedTextures, useEvmevoGeneratedTextures);
            SetFlag(EvmevoNative.InternalDebugFlags.UseUnityTextureUploader, useUnityTextureUploader);
        }

        public static void PlatformInitializeOnStart()
        {
            // Copies the name into unmanaged ANSI memory. A null name yields IntPtr.Zero, and
            // freeing IntPtr.Zero does nothing.
            IntPtr charPointer = Marshal.StringToHGlobalAnsi(CurrentRuntimePlatform.Name);
            EvmevoNative.InternalDebugging((IntPtr)EvmevoNative.InternalDebugFlags.SetRuntimePlatform, charPointer);
            // Freed right after the call, so the pointer is valid only for the duration of
            // InternalDebugging.
            Marshal.FreeHGlobal(charPointer);
        }

        private static bool CheckFeature(string feature, bool requested, bool supported)
        {
            // A feature that was not requested returns false without a warning, whether or not it
            // is supported.
            if (requested && !supported)
            {
                EvmevoDebug.LogWarning(feature + " is not supported here and has been turned off.");
            }
            return requested && supported;
        }

        private static void SetFlag(EvmevoNative.InternalDebugFlags flag, bool value)
        {
            // True is sent as the value pointer 1 and false as 0.
            EvmevoNative.InternalDebugging((IntPtr)flag, (IntPtr)(value ? 1 : 0));
        }
    }
}
