using System;
using System.Collections.Generic;
using UnityEngine;
using EvmevoNative = ObreNix.EvmevoNative;

namespace evmevo
{
    // render callback function must be a static funtion
    internal static class RenderUtility
    {
        // cache callbacks only once
        static IntPtr cachedNativeRendererCallback = IntPtr.Zero;
        static bool cachedNativeRendererCallbackWasSet = false;
        static IntPtr cachedNativeCreatorCallback = IntPtr.Zero;
        static bool cachedNativeCreatorCallbackWasSet = false;
        static IntPtr cachedNativeDestructorCallback = IntPtr.Zero;
        static bool cachedNativeDestructorCallbackWasSet = false;
        
        // mapping from native texture pointers to Unity textures (for rendering this frame)
        static Dictionary<IntPtr, RunningTextureInfo_t> _runningTexturePtrs = new Dictionary<IntPtr, RunningTextureInfo_t> ();

        // We aren't rendering in Unity GL texture callbacks, we're handling the texture rendering ourselves
        public static void UpdateTexturePtrMap(IntPtr tptr, Texture2D tex, int mc, bool evmevoGenerated) {
#if !EVMEVO_DESKTOP && !EVMEVO_PI
            if (tptr != IntPtr.Zero) {
#else
            if (tptr != IntPtr.Zero && evmevoGenerated) {
#endif
                if (tex == null) {
                    if (_runningTexturePtrs.ContainsKey(tptr)) {
                        _runningTexturePtrs.Remove(tptr);
                    }
                } else {
                    _runningTexturePtrs[tptr] = new RunningTextureInfo_t(tex, mc, evmevoGenerated);
                }
            }
        }
        
        public static RunningTextureInfo_t RunningTextureForTexturePtr(IntPtr texp) {
            RunningTextureInfo_t t = null;
            _runningTexturePtrs.TryGetValue(texp, out t);
            return t;
        }

        public static IntPtr GetNativeDestructorCallback() {
            if (!cachedNativeDestructorCallbackWasSet) {
                cachedNativeDestructorCallback = EvmevoNative.Evmevo___Texture_NativeRenderer_GetDestroyerCallback();
                cachedNativeDestructorCallbackWasSet = true;
            }
            
            return cachedNativeDestructorCallback;
        }

#if !EVMEVO_NO_DESKTOP_GL
        public static IntPtr GetNativeCreatorCallback() {
            if (!cachedNativeCreatorCallbackWasSet) {
                cachedNativeCreatorCallback = EvmevoNative.Evmevo___Texture_NativeRenderer_GetCreatorCallback();
                cachedNativeCreatorCallbackWasSet = true;
            }

            return cachedNativeCreatorCallback;
        }
#endif

        public static IntPtr GetNativeRendererCallback(bool isUsingUnityTextureUploader) {
            if (!cachedNativeRendererCallbackWasSet) {
                if (isUsingUnityTextureUploader) {
                    // ensure we have Unity texture upload method
                    EvmevoNative.Evmevo___Texture_NativeRenderer_CanGenerateNativeTexture("Undefined", IntPtr.Zero);
                    EvmevoNative.AssignCustomTextureHandler(MyTextureUpdater, IntPtr.Zero);
                }

                cachedNativeRendererCallback = EvmevoNative.Evmevo___Texture_NativeRenderer_GetUpdaterCallback();
                cachedNativeRendererCallbackWasSet = true;
            }
            
            return cachedNativeRendererCallback;
        }

        public static void ResetNativeRendererCallbacks() {
            cachedNativeRendererCallbackWasSet = false;
            cachedNativeCreatorCallbackWasSet = false;
            cachedNativeDestructorCallbackWasSet = false;
        }

        // AOT.MonoPInvokeCallbackAttribute is needed for IL2CPP to generate static method suitable
        // to dynamically find and build the code which references the function at runtime
        [AOT.MonoPInvokeCallbackAttribute(typeof(EvmevoNative.OnCustomTextureUpdateCallback))]
        static unsafe void MyTextureUpdater(IntPtr userData, IntPtr texturePtr, int width, int height, IntPtr data, int textureSize) {
            RunningTextureInfo_t t = RenderUtility.RunningTextureForTexturePtr(texturePtr);
            if (t != null && t.texture != null) {
                // for textures with no mipmap support, writing data and applying is enough
                // Texture has to have correct width/height!!!
                if (t.texture.mipmapCount == 1) {
                    t.texture.LoadRawTextureData(data, textureSize);
                }
                else {
                    // create new colors buffer if needed (if size of texture changed or is first texture)
                    if (t.colors == null || t.colors.Length != width * height) {
                        t.colors = t.texture.GetPixels32();
                        if (t.colors.Length != width * height) {
                            t.colors = new Color32[width * height];  
                        }
                    }
                    
                    // only copy texture data into buffer allocated during initialization
                    fixed (Color32* colorsPtr = t.colors) {
                        EvmevoNative.NativeMemcpy((IntPtr)colorsPtr, data, textureSize);
                    }
                    
                    t.texture.SetPixels32(0, 0, width, height, t.colors);
                }

                bool isVideo = t.mediaClass == (int)EvmevoMediaClasses.VIDEO;
                if (isVideo) {
                    t.colors = null;
                }

                t.texture.Apply(true, false);
            }
            else {
                EvmevoDebug.LogDebug("My texture updater did not receive texture to update");
            }
        }
    }
}
