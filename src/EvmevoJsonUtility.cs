using System;
using UnityEngine;

namespace evmevo
{
    // A serialized json utility. This uses a partialy function which allows for
    // compatibility with .Net Standard 2, and Unity json
    public static class EvmevoJsonUtility
    {
        // We do not assume json serializer will be Unity's by default, and allow
        // custom serializers to be specified if needed:
        // Calls into a supplied method so that the user may choose which json
        // engine to use:
        public delegate object JsonDeserializerDelegate(Type objectType, string jsonString);

        // The current, or desired json deserializer function:
        public static JsonDeserializerDelegate JsonDeserializer { get; private set; } = null;

        public static void SetUnityJsonDeserializer()
        {
            if (JsonDeserializer == null)
            {
                try
                {
                    JsonDeserializer += FromJson;
                }
                catch (Exception e)
                {
                    EvmevoDebug.LogWarning("Unity JsonUtility:" + e.Data);
                }
            }
            else
            {
                EvmevoDebug.LogVerbose("JsonDeserializer has already been set!");
            }
        }

        /// <summary>
        /// Set the proxy evmevo json function to use if Unity properties interfere
        /// with deserializing custom structured data.
        /// </summary>
        /// <param name="jsonDeserializerDelegate">An implementation which converts
        /// a json string to an object via a provided type.</param>
        public static void SetCustomJsonDeserializer(JsonDeserializerDelegate jsonDeserializerDelegate)
        {
            JsonDeserializer = null;
            JsonDeserializer += jsonDeserializerDelegate;
        }

        /// <summary>
        /// The unuty implementation for Json deserialization. Users should not call
        /// this method themselves.
        /// </summary>
        /// <param name="objectType">The actual type returned by Unity's
        /// JsonUtility.FromJson(...) method.</param>
        /// <param name="jsonString">The source file in string form.</param>
        /// <returns>An untyped object, specified by the objectType parameter.</returns>
        private static object FromJson(Type objectType, string jsonString)
        {
            return JsonUtility.FromJson(jsonString, objectType);
        }
    }
}
