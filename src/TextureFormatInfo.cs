/*
 * Holds which texture formats can be used and picks a format for a texture or a channel from those
 * flags. ConfigureSupport must run first to fill the Supports properties: with the Unity texture
 * uploader only RGBA8888 is marked supported; otherwise each format needs Unity to create a test
 * texture in it and the native side to accept it. GetTextureFormatFromTexture keeps an existing
 * texture's format when supported, GetTextureFormatAutomatically chooses one for a channel, and
 * both fall back to RGBA8888.
 */
using System;
using EvmevoNative = ObreNix.EvmevoNative;

namespace evmevo
{
    public static class TextureFormatInfo
    {
        public static bool SupportsRGBA8888 { get; private set; }
        public static bool SupportsDXT1 { get; private set; }
        public static bool SupportsRGB565 { get; private set; }
        public static bool SupportsETC1 { get; private set; }
        public static bool SupportsPVRTC1 { get; private set; }
        public static bool SupportsETC2_RGB { get; private set; }
        public static bool SupportsASTC { get; private set; }

        /// <summary>
        /// These switches are read only by GetTextureFormatAutomatically;
        /// GetTextureFormatFromTexture ignores them, and there is no switch for RGBA8888, the final
        /// fallback.
        /// </summary>
        public static bool DisableDXT1;
        public static bool DisableRGB565;
        public static bool DisableETC1;
        public static bool DisablePVRTC1;
        public static bool DisableETC2_RGB;
        public static bool DisableASTC;

        private static bool _warnedEtc1Etc2 = false;

        internal static void ConfigureSupport(bool isUsingUnityTextureUploader)
        {
            if(isUsingUnityTextureUploader)
            {
                SupportsRGBA8888 = true;
                SupportsDXT1 = false;
                SupportsETC1 = false;
                SupportsETC2_RGB = false;
                SupportsASTC = false;
                SupportsPVRTC1 = false;
                SupportsRGB565 = false;
            }
            else
            {
                // PVRTC1 is marked unsupported on both paths, and neither selection method returns
                // it.
                SupportsPVRTC1 = false;
                // DXT1 additionally fails on OpenGLCore, OpenGLES2 and OpenGLES3 even when Unity
                // and the native side accept it.
                SupportsDXT1 = TestTextureFormatByUnity(UnityEngine.TextureFormat.DXT1) && EvmevoNative.DoesSupportRenderFormat("DXT1") && IsDXT1SupportedByRenderingAPI();
                // This passes even when Unity hands back ETC2_RGB for an ETC_RGB4 request; see
                // TestTextureFormatByUnity.
                SupportsETC1 = TestTextureFormatByUnity(UnityEngine.TextureFormat.ETC_RGB4) && EvmevoNative.DoesSupportRenderFormat("ETC1");
                SupportsETC2_RGB = TestTextureFormatByUnity(UnityEngine.TextureFormat.ETC2_RGB) && EvmevoNative.DoesSupportRenderFormat("ETC2_RGB");
                SupportsASTC = TestTextureFormatByUnity(UnityEngine.TextureFormat.ASTC_4x4) && EvmevoNative.DoesSupportRenderFormat("ASTC");
                SupportsRGBA8888 = TestTextureFormatByUnity(UnityEngine.TextureFormat.RGBA32) && EvmevoNative.DoesSupportRenderFormat("RGBA8888");
                SupportsRGB565 = TestTextureFormatByUnity(UnityEngine.TextureFormat.RGB565) && EvmevoNative.DoesSupportRenderFormat("RGB565");
            }
        }

        internal static EvmevoTextureFormat GetTextureFormatFromTexture(UnityEngine.Texture2D texture)
        {
            if (texture != null)
            {
                // The texture's format must match exactly and be supported: a DXT1 texture with
                // SupportsDXT1 false, an RGBA32 or DXT5 texture, or a null texture all return
                // RGBA8888.
                if (texture.format == UnityEngine.TextureFormat.DXT1 && SupportsDXT1)
                {
                    return EvmevoTextureFormat.DXT1;
                }
                else if (texture.format == UnityEngine.TextureFormat.ETC2_RGB && SupportsETC2_RGB)
                {
                    return EvmevoTextureFormat.ETC2_RGB;
                }
                else if (texture.format == UnityEngine.TextureFormat.ETC_RGB4 && SupportsETC1)
                {
                    return EvmevoTextureFormat.ETC1;
                }
                else if (texture.format == UnityEngine.TextureFormat.ASTC_4x4 && SupportsASTC)
                {
                    return EvmevoTextureFormat.ASTC;
                }
                else if (texture.format == UnityEngine.TextureFormat.RGB565 && SupportsRGB565)
                {
                    return EvmevoTextureFormat.RGB565;
                }
            }
            return EvmevoTextureFormat.RGBA8888;
        }

        internal static EvmevoTextureFormat GetTextureFormatAutomatically(EvmevoChannel evmevoChannel)
        {
            bool isOpenGLES2 = UnityEngine.SystemInfo.graphicsDeviceType == UnityEngine.Rendering.GraphicsDeviceType.OpenGLES2;
            bool isOpenGLES3 = UnityEngine.SystemInfo.graphicsDeviceType == UnityEngine.Rendering.GraphicsDeviceType.OpenGLES3;
            // Mipmaps count only on OpenGLES2 or OpenGLES3: GenerateMipmaps on Vulkan leaves
            // needsMipmaps false.
            bool needsMipmaps = evmevoChannel.GenerateMipmaps && (isOpenGLES2 || isOpenGLES3);

            //use RGB565 if channel can display videos or websites to reduce performance impact
            if (needsMipmaps || evmevoChannel.AllowsVideos || evmevoChannel.AllowsWeb)
            {
                // When any of these conditions holds and RGB565 is unavailable, the compressed
                // formats are skipped and RGBA8888 is returned.
                if (SupportsRGB565 && !DisableRGB565)
                {
                    return EvmevoTextureFormat.RGB565;
                }
            }
            else if (evmevoChannel.AllowsImages)
            {
                // Tried in the order DXT1, ETC2_RGB, ETC1, ASTC, RGB565, taking the first
                // supported and not disabled; for example, with DXT1 supported but DisableDXT1 set
                // and ETC2_RGB supported, the result is ETC2_RGB.
                if (SupportsDXT1 && !DisableDXT1)
                {
                    return EvmevoTextureFormat.DXT1;
                }
                else if (SupportsETC2_RGB && !DisableETC2_RGB)
                {
                    return EvmevoTextureFormat.ETC2_RGB;
                }
                else if (SupportsETC1 && !DisableETC1)
                {
                    return EvmevoTextureFormat.ETC1;
                }
                else if (SupportsASTC && !DisableASTC)
                {
                    return EvmevoTextureFormat.ASTC;
                }
                else if (SupportsRGB565 && !DisableRGB565)
                {
                    return EvmevoTextureFormat.RGB565;
                }
            }

            // Also reached by a channel that allows no videos, web or images and needs no mipmaps.
            return EvmevoTextureFormat.RGBA8888;
        }

        private static bool IsDXT1SupportedByRenderingAPI()
        {
            bool isAPISupported = UnityEngine.SystemInfo.graphicsDeviceType != UnityEngine.Rendering.GraphicsDeviceType.OpenGLCore &&
                UnityEngine.SystemInfo.graphicsDeviceType != UnityEngine.Rendering.GraphicsDeviceType.OpenGLES2 &&
                UnityEngine.SystemInfo.graphicsDeviceType != UnityEngine.Rendering.GraphicsDeviceType.OpenGLES3;

            return isAPISupported;
        }

        private static bool TestTextureFormatByUnity(UnityEngine.TextureFormat textureFormat)
        {
            bool bResult = false;
            // An exception from the support query or texture creation leaves the result false,
            // counting the format as unsupported.
            try
            {
                if (UnityEngine.SystemInfo.SupportsTextureFormat(textureFormat))
                {
                    // An 8x8 texture without mipmaps, hidden and not saved; its format is checked
                    // afterwards because Unity may create a different format than requested.
                    UnityEngine.Texture2D tex = new UnityEngine.Texture2D(8, 8, textureFormat, false) { hideFlags = UnityEngine.HideFlags.HideAndDontSave };
                    if (tex.format == textureFormat)
                    {
                        bResult = true;
                    }
                    else if (textureFormat == UnityEngine.TextureFormat.ETC_RGB4 && tex.format == UnityEngine.TextureFormat.ETC2_RGB)
                    {
                        // The static flag limits this message to one per run, while later ETC1
                        // tests still return true.
                        if (!_warnedEtc1Etc2)
                        {
                            _warnedEtc1Etc2 = true;
                            EvmevoDebug.LogDebug("Format ETC_RGB4 should be supported by HW but ETC2_RGB was generated instead - Will try to emulate...");
                        }
                        bResult = true;
                    }
                    else
                    {
                        // Here the result stays false and the format counts as unsupported.
                        EvmevoDebug.LogWarning("Format " + textureFormat.ToString() + " should be supported by HW but " + tex.format.ToString() + " was generated instead");
                    }

                    UnityEngine.Object.Destroy(tex);
                }
            }
            catch
            {
            }

            return bResult;
        }
    }
}
