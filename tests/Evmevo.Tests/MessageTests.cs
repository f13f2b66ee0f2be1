/*
 * Covers messages arriving from the native side: URIs routed to registered schema hooks, user
 * messages and URLs to open, the limits status that sets minimum visibility, minimum viewability
 * and maximum angle, and a custom JSON deserializer used for these messages. Posted messages are
 * handled only when Frames runs, so those asserts come after a frame. The URI hook tests assert
 * straight after the OpenUri call.
 */
using System;
using System.Collections.Generic;
using evmevo;
using UnityEngine;
using Xunit;

namespace Evmevo.Tests
{
    public class MessageTests : SdkTest
    {
        [Fact]
        public void UriHookGetsTheDecodedUriSplitIntoBaseAndArguments()
        {
            EvmevoCore.Initialize(Settings());
            var received = new List<UriHookData>();
            UriSchemaCallbackManager.RegisterHook("game", data => received.Add(data));
            // A second hook for the same schema is rejected with a warning, so only the first hook
            // receives data.
            UriSchemaCallbackManager.RegisterHook("game", data => { });

            // Escapes are decoded only after the URI is split at its literal ? and & signs, so
            // encoded ?, &, + and = stay literal in the base and in values. An argument with no =
            // gets an empty value, and the multi-byte escape decodes as UTF-8.
            EvmevoStandIn_OpenUri("game://chest%20room%3F?item=sword%20%26%20shield&count=2&vip&sum=1%2B1%3D2&name=caf%C3%A9");

            UriHookData hook = Assert.Single(received);
            Assert.Equal("game://chest room?", hook.BaseUri);
            Assert.Equal(new Dictionary<string, string> { { "item", "sword & shield" }, { "count", "2" }, { "vip", "" }, { "sum", "1+1=2" }, { "name", "caf\u00e9" } }, hook.Arguments);
            Assert.True(Logged("Warning: Schema \"game\" already exists. Callback will not be added."));
        }

        [Fact]
        public void UriHookErrorsAreLogged()
        {
            EvmevoCore.Initialize(Settings());
            UriSchemaCallbackManager.RegisterHook("game", data => { });

            // A URI with no query string is an error, and schema lookup is case sensitive, so GAME
            // does not find the game hook.
            EvmevoStandIn_OpenUri("game://reward");
            EvmevoStandIn_OpenUri("GAME://reward?item=1");

            Assert.True(Logged("Error: Could not parse schema data: no query string found."));
            Assert.True(Logged("Error: No callback registered for key: GAME"));
        }

        [Fact]
        public void UserMessagesAndOpenUrlRequestsReachTheGame()
        {
            EvmevoCore.Initialize(Settings());
            var messages = new List<string>();
            Action<string> onMessage = messages.Add;
            UserMessageUtility.OnUserMessage += onMessage;
            try
            {
                Post("usermsg", "text", "double coins today");
                // A URL with no matching hook is passed on to be opened, which the engine prints
                // to the console during the frame.
                EvmevoStandIn_OpenUri("https://example.com/offer");
                string printed = Printed(() => Frames());

                Assert.Equal(new[] { "double coins today" }, messages);
                Assert.Contains("OpenURL: https://example.com/offer", printed);
            }
            finally
            {
                UserMessageUtility.OnUserMessage -= onMessage;
            }
        }

        [Fact]
        public void LimitsComeFromTheLimitsMessage()
        {
            EvmevoCore.Initialize(Settings());
            // Before any limits message arrives, the values are 0, 0 and 180.
            Assert.Equal(new[] { 0f, 0f, 180f }, new[] { LimitsUtility.GetMinVisibility(), LimitsUtility.GetMinViewability(), LimitsUtility.GetMaxAngle() });

            Post("status", "limits", "{\"min_visibility\":10,\"min_viewability\":20,\"max_angle\":45}");
            Frames();

            Assert.Equal(new[] { 10f, 20f, 45f }, new[] { LimitsUtility.GetMinVisibility(), LimitsUtility.GetMinViewability(), LimitsUtility.GetMaxAngle() });
            // No log line containing Error is expected while the limits JSON is handled.
            Assert.False(Logged("Error"));
        }

        [Fact]
        public void CustomJsonDeserializerParsesNativeMessages()
        {
            var parsed = new List<Type>();
            // The deserializer is installed before Initialize so that it handles the first native
            // messages; SdkTest.Dispose clears it.
            EvmevoJsonUtility.SetCustomJsonDeserializer((type, json) => { parsed.Add(type); return JsonUtility.FromJson(json, type); });
            int ready = 0;
            Action onReady = () => ready++;
            EvmevoCore.OnLogicReady += onReady;
            try
            {
                EvmevoCore.Initialize(Settings());
                Frames();

                // OnLogicReady fires once within the first frame, and Message is among the types
                // handed to the custom deserializer.
                Assert.Equal(1, ready);
                Assert.Contains(typeof(Message), parsed);
            }
            finally
            {
                EvmevoCore.OnLogicReady -= onReady;
            }
        }
    }
}
