/*
 * Reads and writes the flip flags, red/blue switching, visible width and media-class keyword on
 * materials that use the evmevo shader.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace evmevo
{
    internal static class ShaderUtility
    {
        private static List<string> _shaderKeywords = new List<string>();

        /// <summary>
        /// Must run before SetShaderKeywords is used, because with an empty list Contains rejects
        /// every name and all media-class keywords end up disabled. Each call appends the two names
        /// again.
        /// </summary>
        public static void InitializeShaderKeywords()
        {
            if (_shaderKeywords != null)
            {
                _shaderKeywords.Add("MEDIA_CLASS_IMAGE");
                _shaderKeywords.Add("MEDIA_CLASS_VIDEO");
            }
        }

        //Apply flips to evmevo shader.
        public static void ApplyFlips(Material evmevoShaderMaterial, bool flipX, bool flipY)
        {
            // Flags are stored as the ints 1 or 0, which DetectShaderFlipX and DetectShaderFlipY
            // read back unchanged.
            evmevoShaderMaterial.SetInt("_ShouldFlipX", (flipX ? 1 : 0));
            evmevoShaderMaterial.SetInt("_ShouldFlipY", (flipY ? 1 : 0));
        }

        //Detect Horizontal flip in evmevo shader.
        public static int DetectShaderFlipX(Material evmevoShaderMaterial)
        {
            return evmevoShaderMaterial.GetInt("_ShouldFlipX");
        }

        //Detect Vertical flip in evmevo shader.
        public static int DetectShaderFlipY(Material evmevoShaderMaterial)
        {
            return evmevoShaderMaterial.GetInt("_ShouldFlipY");
        }

        //Check if material is an evmevo shader material. (very basic check)
        public static bool DetectEvmevoShaderMaterial(Material material)
        {
            bool isSame = false;

            // A null material gives false, and any material that exposes _ShouldSwitchRB counts,
            // whatever its shader.
            if (material != null)
            {
                isSame = material.HasProperty("_ShouldSwitchRB");
            }

            return isSame;
        }

        //Updates shader for given Material with given parameters.
        public static void UpdateEvmevoShaderWithNewInfo(
            Material mat,
            int shouldSwitchRB,
            float visibleNormWidth,
            int mediaClass,
            Material evmevoShaderMaterial)
        {
            // The tag is read from mat, but the keywords are written to evmevoShaderMaterial. A
            // media class other than IMAGE or VIDEO leaves the current keywords as they were.
            string shaderTypeTag = mat.GetTag("EvmevoShaderType", false);
            bool hasEvmevoShaderTag = !string.IsNullOrEmpty(shaderTypeTag);

            if (hasEvmevoShaderTag)
            {
                if (mediaClass == ((int)EvmevoMediaClasses.IMAGE))
                {
                    SetShaderKeywords("MEDIA_CLASS_IMAGE", evmevoShaderMaterial);
                }
                else if (mediaClass == ((int)EvmevoMediaClasses.VIDEO))
                {
                    SetShaderKeywords("MEDIA_CLASS_VIDEO", evmevoShaderMaterial);
                }
            }

            // evmevo shader - use switch RB
            evmevoShaderMaterial.SetInt("_ShouldSwitchRB", shouldSwitchRB);

            // set visible normalized width.
            if (evmevoShaderMaterial.HasProperty("_VisibleNormWidth"))
            {
                // Unlike _ShouldSwitchRB, this property is written only if the material has it.
                evmevoShaderMaterial.SetFloat("_VisibleNormWidth", visibleNormWidth);
            }
        }

        private static void SetShaderKeywords(string keywords, Material evmevoShaderMaterial)
        {
            if (evmevoShaderMaterial != null)
            {
                // Every known keyword is disabled first, so at most one media class stays enabled;
                // a name that is not in the list leaves all of them off.
                foreach (var keyword in _shaderKeywords)
                {
                    evmevoShaderMaterial.DisableKeyword(keyword);
                }

                if (_shaderKeywords.Contains(keywords))
                {
                    evmevoShaderMaterial.EnableKeyword(keywords);
                }
            }
        }
    }
}
