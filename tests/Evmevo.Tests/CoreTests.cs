/*
 * Checks the SDK core with no channels: the Disabled, Active and Paused states, feature checks on
 * this Linux OpenGL Core host, message dispatch in both run loops, status messages turned into
 * logic events, and consent and sync calls. Several results appear only after Frames, so native
 * calls and replies are handled on the frame rather than during the call.
 */
using System;
using System.Collections.Generic;
using evmevo;
using Xunit;

namespace Evmevo.Tests
{
    public class CoreTests : SdkTest
    {
        [Fact]
        public void LifecycleMovesThroughItsStates()
        {
            // Null settings are refused and the SDK stays Disabled.
            EvmevoCore.Initialize(null);
            Assert.True(Logged("Error: AppSettings object is null!"));
            Assert.Equal(SDKState.Disabled, EvmevoCore.State);

            EvmevoCore.Initialize(Settings());
            Assert.Equal(SDKState.Active, EvmevoCore.State);
            // A second Initialize while running is refused with a warning and does not replace the
            // settings.
            EvmevoCore.Initialize(Settings());
            Assert.True(Logged("Warning: Cannot set AppSettings while EvmevoCore is running!"));

            EvmevoCore.SetPauseState(true);
            Assert.Equal(SDKState.Paused, EvmevoCore.State);
            EvmevoCore.SetPauseState(false);
            Assert.Equal(SDKState.Active, EvmevoCore.State);
            // The pause reaches the native side on the frame as active=0.
            Frames();
            Assert.True(Logged("ApplicationActive active=0"));

            EvmevoCore.Uninitialize();
            Assert.Equal(SDKState.Disabled, EvmevoCore.State);
        }

        [Fact]
        public void FeatureChecksTurnOffWhatCannotRun()
        {
            AppSettings settings = Settings();
            // Requested, but this host cannot support it, so it is turned off with a log; direct
            // GPU texture updates are off as well.
            settings.UseEvmevoGeneratedTextures = true;
            EvmevoCore.Initialize(settings);

            Assert.False(EvmevoCore.IsUsingEvmevoGeneratedTextures);
            Assert.False(EvmevoCore.IsUsingDirectGpuTextureUpdates);
            Assert.True(Logged("UseEvmevoGeneratedTextures is not supported here and has been turned off."));
            Frames();
            // The first frame tells the native side the platform, Linux, as Application.platform
            // reports it.
            Assert.True(Logged("InternalDebugging SetRuntimePlatform=Linux"));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void NativeMessagesReachTheirHandlersInBothRunLoops(bool simpleRunLoop)
        {
            // Counts OnLogicReady: it stays 0 during Initialize and is 1 after one frame in either
            // run loop.
            int ready = 0;
            Action onReady = () => ready++;
            EvmevoCore.OnLogicReady += onReady;
            try
            {
                EvmevoCore.Initialize(Settings(simpleRunLoop));
                Assert.Equal(0, ready);
                Frames();
                Assert.Equal(1, ready);
                Assert.True(Logged("Verbose: Evmevo SDK is initialized."));
            }
            finally
            {
                EvmevoCore.OnLogicReady -= onReady;
            }
        }

        [Fact]
        public void StatusMessagesRaiseLogicEvents()
        {
            var seen = new List<string>();
            Action onInit = () => seen.Add("init");
            Action<string> onError = error => seen.Add("error " + error);
            EvmevoCore.OnLogicInit += onInit;
            EvmevoCore.OnConfigError += onError;
            try
            {
                EvmevoCore.Initialize(Settings());
                // An error raises OnConfigError, a warning is only logged, and an unknown subtype
                // logs an error; OnLogicInit fires once, before the error.
                Post("status", "error", "bad config");
                Post("status", "warning", "config is old");
                Post("status", "surprise", "");
                Frames();

                Assert.Equal(new[] { "init", "error bad config" }, seen);
                Assert.True(Logged("Warning: config is old"));
                Assert.True(Logged("Error: Unrecognized Evmevo status subtype: surprise"));
            }
            finally
            {
                EvmevoCore.OnLogicInit -= onInit;
                EvmevoCore.OnConfigError -= onError;
            }
        }

        [Fact]
        public void ConsentAndSyncReachTheNativeSide()
        {
            EvmevoCore.Initialize(Settings());
            // The consent string is passed through unchanged, and true is sent as hasConsent=1.
            EvmevoCore.SetGDPRConsent(true, "CPXxRfAPXxRfAAfKABENB-CgAAAAAAAAAAYgAAAAAAAA");
            EvmevoCore.Sync();
            Frames();

            Assert.True(Logged("SetGDPRConsent hasConsent=1 TCF2ConsentString=CPXxRfAPXxRfAAfKABENB-CgAAAAAAAAAAYgAAAAAAAA"));
            Assert.True(Logged("Debug: Sync"));
        }
    }
}
