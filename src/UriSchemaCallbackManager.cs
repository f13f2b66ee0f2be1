/*
 * Binds managed callbacks to URI schemas and dispatches URIs reported by the native layer to them.
 * RegisterHook stores the callback keyed by schema and registers one static handler,
 * OnUriSchemaHookCallback, with the native side. When a URI arrives, the handler splits it at the
 * first '?' and decodes the base with DecodeURL. It then builds a dictionary from the query with
 * ParseArguments, takes the schema as the base up to its first ':', and invokes the stored
 * callback with a UriHookData. UnInitialize empties the managed map.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using AOT;
using UnityEngine;
using EvmevoNative = ObreNix.EvmevoNative;

namespace evmevo
{
    /// <summary>
    /// Struct that holds data for a registered uri schema hook
    /// </summary>
    public class UriHookData
    {
        /// <summary>
        /// Uri without the query string
        /// </summary>
        public string BaseUri;
        
        /// <summary>
        /// Uri arguments from the query string
        /// </summary>
        public Dictionary<string, string> Arguments;
    }
    
    /// <summary>
    /// Class for managing uri hook callbacks
    /// </summary>
    public static class UriSchemaCallbackManager
    {
        /// <summary>
        /// Uses the default string comparer, so schema lookup is ordinal and case-sensitive.
        /// </summary>
        private static Dictionary<string, Action<UriHookData>> _hookCallbacks = new Dictionary<string, Action<UriHookData>>();
        
        /// <summary>
        /// Registers a uri hook for the given schema that will invoke the given
        /// callback when that hook is invoked.
        /// </summary>
        public static void RegisterHook(string schema, Action<UriHookData> callback)
        {
            // A second registration for the same schema is rejected with a warning; the first
            // callback stays and the native side is not called again.
            bool hookExists = _hookCallbacks.ContainsKey(schema);
            if (hookExists)
            {
                EvmevoDebug.LogWarning($"Schema \"{schema}\" already exists. Callback will not be added.");
            }
            else
            {
                _hookCallbacks.Add(schema, callback);
                // The same static handler serves every schema, and IntPtr.Zero is passed as user
                // data; the handler finds the callback from the URI instead.
                EvmevoNative.RegisterUriSchemaHook(schema, OnUriSchemaHookCallback, IntPtr.Zero);
            }
        }
        
        internal static void UnInitialize()
        {
            _hookCallbacks.Clear();
        }
        
        #region Hook Callback Invoke

        /// <summary>
        /// The attribute lets ahead-of-time compiled builds expose this static method as a native
        /// function pointer.
        /// </summary>
        [MonoPInvokeCallback(typeof(EvmevoNative.OnUriSchemaHookDelegate))]
        private static void OnUriSchemaHookCallback(IntPtr userdata, bool isPost, [MarshalAs(UnmanagedType.LPStr)] string uri, [MarshalAs(UnmanagedType.LPStr)] string body)
        {
            int index = uri.IndexOf('?');
            // A URI with no '?', or one that starts with '?', is logged as an error and no
            // callback runs.
            if (index > 0)
            {
                // extract base and query string
                try
                {
                    // split before decoding, so that encoded '?', '&' and '=' stay in their parts
                    string baseUri = DecodeURL(uri.Substring(0, index));
                    string[] arguments = uri.Substring(index + 1).Split('&');

                    // arguments to dictionary
                    Dictionary<string, string> argumentDict = ParseArguments(arguments);
                    
                    // find callback from schema
                    string schema = baseUri.Split(':')[0];
                    if (_hookCallbacks.TryGetValue(schema, out Action<UriHookData> action))
                    {
                        UriHookData data = new UriHookData()
                        {
                            BaseUri = baseUri,
                            Arguments = argumentDict
                        };
                        
                        action.Invoke(data);
                    }
                    else
                    {
                        EvmevoDebug.LogError($"No callback registered for key: {schema}");
                    }
                }
                catch (Exception e)
                {
                    EvmevoDebug.LogError($"Failed to parse schema data: {e.Message}");
                }
            }
            else
            {
                EvmevoDebug.LogError("Could not parse schema data: no query string found.");
            }
        }
        
        /// <summary>
        /// Runs of %XX escapes are collected as bytes and decoded together as UTF-8, so "%C3%A9"
        /// becomes "é", while '+' is left as it is. A '%' without two following characters is
        /// copied literally, so "100%" stays "100%".
        /// </summary>
        private static string DecodeURL(string url)
        {
            int i = 0;
            int length = url.Length;
            StringBuilder sb = new StringBuilder(url.Length);
            // percent-encoded bytes, decoded together as UTF-8
            List<byte> bytes = new List<byte>();

            while (i < length)
            {
                char c = url[i];
                // Any invalid hex digit makes the result negative, because -1 shifted left and
                // ORed with a digit, or anything ORed with -1, is below 0. The '%' then takes the
                // literal branch after HexToInt has logged an error.
                int ch = c == '%' && i + 2 < length ? (HexToInt(url[i+1]) << 4) | HexToInt(url[i+2]) : -1;
                if (ch >= 0)
                {
                    bytes.Add((byte)ch);
                    i += 3;
                }
                else
                {
                    // Pending bytes are flushed before the literal character so the output keeps
                    // the input order; with none pending this appends an empty string.
                    sb.Append(Encoding.UTF8.GetString(bytes.ToArray()));
                    bytes.Clear();
                    sb.Append(c);
                    i += 1;
                }
            }
            return sb.Append(Encoding.UTF8.GetString(bytes.ToArray())).ToString();
        }
        
        /// <summary>
        /// Maps one hex character to 0–15 in either letter case; anything else logs an error and
        /// returns -1.
        /// </summary>
        private static int HexToInt(char hex)
        {
            if(hex >= '0' && hex <= '9')
            {
                return hex - '0';
            }
            if(hex >= 'a' && hex <= 'f')
            {
                return hex - 'a' + 10;
            }
            if(hex >= 'A' && hex <= 'F')
            {
                return hex - 'A' + 10;
            }
            EvmevoDebug.LogError("Invalid hex digit");
            return -1;
        }
        
        /// <summary>
        /// Each pair is split on '='. "a=b=c" has three parts and is dropped, "flag" maps to "", an
        /// empty pair from "&amp;&amp;" maps "" to "", and a repeated key keeps its last value.
        /// </summary>
        private static Dictionary<string, string> ParseArguments(string[] arguments)
        {
            Dictionary<string, string> argumentDict = new Dictionary<string, string>();
            foreach (string pair in arguments)
            {
                string[] tokens = pair.Split('=');
                if (tokens.Length >= 1 && tokens.Length <= 2)
                {
                    argumentDict[DecodeURL(tokens[0])] = tokens.Length == 2 ? DecodeURL(tokens[1]) : "";
                }
            }
            return argumentDict;
        }
        
        #endregion
    }

}
