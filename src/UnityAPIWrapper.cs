/*
 * LoadImage is resolved once and cached in static fields, so later calls skip reflection. The flag
 * records which form was found: the static ImageConversion form takes the texture as its first
 * argument, while the instance form is called on the texture.
 */
using System;
using UnityEngine;
using System.Reflection;

namespace evmevo
{
    /// <summary>
    /// Finds LoadImage on the texture type or, where it has moved, on UnityEngine.ImageConversion,
    /// and calls it through reflection.
    /// </summary>
    static class UnityAPIWrapper
    {
        private static MethodInfo _loadImageMethod = null;
        private static bool _hadImageConversionModule = false;

        public static void ApplyImageToTexture(Texture2D tex, byte[] data)
        {
            if (_loadImageMethod == null)
            {
                Type baseTexType = tex.GetType();

                // The lookup uses the runtime type of the first texture passed, and the cached
                // result then serves every later texture.
                _loadImageMethod = baseTexType.GetMethod("LoadImage", new Type[] { typeof(byte[]), typeof(bool) });

                if(_loadImageMethod == null)
                {
                    Assembly asm = Assembly.Load("UnityEngine.ImageConversionModule");
                    if (asm != null)
                    {
                        // The flag is set once the assembly loads; if the type or method is then
                        // not found, the method stays null and the next call repeats the whole
                        // lookup.
                        _hadImageConversionModule = true;

                        Type imageConversion = asm.GetType("UnityEngine.ImageConversion");

                        if (imageConversion != null)
                        {
                            _loadImageMethod = imageConversion.GetMethod("LoadImage", BindingFlags.Public | BindingFlags.Static, null, new Type[] { typeof(Texture2D), typeof(byte[]), typeof(bool) }, null);
                        }
                    }
                }
                    
            }

            if (_loadImageMethod != null)
            {
                if (_hadImageConversionModule)
                {
                    // The trailing true is LoadImage's markNonReadable argument, so the texture is
                    // no longer readable afterwards.
                    _loadImageMethod.Invoke(null, new object[] { tex, data, true });
                }
                else
                {
                    _loadImageMethod.Invoke(tex, new object[] { data, true });
                }
            }
            else
            {
                // When neither form is found, the texture is left unchanged and this error is
                // logged on every call.
                EvmevoDebug.LogError("LoadImage function could not be found!");
            }
        }
    }
}
