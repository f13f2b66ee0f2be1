/*
 * Checks how the engine's start drives the SDK from a settings asset in Resources. The asset's
 * entry for the running platform (Linux, since Application.platform reports LinuxPlayer) chooses
 * the settings. InitSDKOnAppStart false leaves the start to the game, and a missing asset, an
 * empty key or an unmatched editor key stop initialization with a logged reason. Each test writes
 * the asset before EngineHost.Start, because the asset is read at start. Dispose removes the asset
 * and resets isEditor so later tests start clean.
 */
using System.IO;
using evmevo;
using UnityEngine;
using Xunit;

namespace Evmevo.Tests
{
    public class AppStartTests : ChannelTest
    {
        /// <summary>
        /// Resources.Load maps the asset name EvmevoAppSettings to
        /// &lt;dataPath&gt;/Resources/&lt;name&gt;.json, so this is the file it reads.
        /// </summary>
        private static readonly string AssetPath = Path.Combine(Application.dataPath, "Resources", "EvmevoAppSettings.json");

        /// <summary>Writes the Resources asset the engine loads; null leaves it out.</summary>
        private static void Asset(string json)
        {
            // A fresh working directory has no Resources folder, and the write below would throw
            // without it; the JSON starts with m_Script so Resources.Load can find AppSettingsSO
            // by full name and fill its fields from the other keys.
            Directory.CreateDirectory(Path.GetDirectoryName(AssetPath));
            // File.Delete does not throw when the file is absent, so Dispose can call this after
            // tests that wrote no asset.
            if (json == null) File.Delete(AssetPath);
            else File.WriteAllText(AssetPath, "{\"m_Script\":\"evmevo.AppSettingsSO\"," + json + "}");
        }

        public override void Dispose()
        {
            base.Dispose();
            Asset(null);
            Application.isEditor = false;
        }

        [Fact]
        public void AppStartInitializesWithTheRunningPlatformsSettingsAndQuitUninitializes()
        {
            // Two platform entries, so the Initialize log line proves the Linux one was picked
            // over Android.
            Asset("\"Linux\":{\"AppKey\":\"linux-key\",\"AppIdentifier\":\"com.example.game\",\"LogLevel\":0},\"Android\":{\"AppKey\":\"android-key\"}");

            EngineHost.Start(null);
            Frames();
            Assert.Equal(SDKState.Active, EvmevoCore.State);
            Assert.True(Logged("Debug: Initialize appIdentifier=com.example.game appKey=linux-key"));

            // Quitting the application alone must bring the SDK back to Disabled.
            EngineHost.Quit();
            Assert.Equal(SDKState.Disabled, EvmevoCore.State);
        }

        [Fact]
        public void SettingsAreReadByPlatform()
        {
            Asset("\"InitSDKOnAppStart\":false,\"Android\":{\"AppKey\":\"android-key\",\"UseSimpleRunLoop\":true}");
            // The file exists, but nothing is loaded before Start, so the lookup returns null and
            // warns.
            Assert.Null(AppSettingsSORuntimeManager.GetAppSettingsByPlatform(EvmevoPlatform.Android));
            Assert.True(Logged("Warning: AppSettingsSO not found in Resources. Cannot retrieve AppSettings."));

            EngineHost.Start(null);
            AppSettings android = AppSettingsSORuntimeManager.GetAppSettingsByPlatform(EvmevoPlatform.Android);

            Assert.Equal("android-key", android.AppKey);
            Assert.True(android.UseSimpleRunLoop);
            // Linux has no entry in the asset, yet its lookup returns settings with an empty key
            // rather than null.
            Assert.Equal("", AppSettingsSORuntimeManager.GetAppSettingsByPlatform(EvmevoPlatform.Linux).AppKey);
        }

        [Fact]
        public void InitSdkOnAppStartFalseWaitsForTheGame()
        {
            Asset("\"InitSDKOnAppStart\":false,\"Linux\":{\"AppKey\":\"linux-key\",\"DirectGpuTextureUpdates\":false}");
            WriteImage("ad.png", 4, 2);
            GameObject quad = null;

            // The callback builds the ad quad during start; two frames later the SDK is still
            // Disabled because the asset asked not to start it.
            EngineHost.Start(() => quad = Quad(AdChannel(), Vector3.one));
            Frames(2);
            Assert.Equal(SDKState.Disabled, EvmevoCore.State);

            // The game's own call initializes with the Linux settings, and ten frames later the
            // 4x2 fallback reaches the quad's material.
            AppSettingsSORuntimeManager.InitSDKWithPlatformSettings();
            Assert.Equal(SDKState.Active, EvmevoCore.State);
            Frames(10);
            Assert.Equal(4, MaterialTexture(quad).width);
        }

        [Theory]
        [InlineData(null, false, "Warning: AppSettingsSO not found in Resources. Initialization canceled.")]
        [InlineData("\"Linux\":{\"AppKey\":\"\"}", false, "Error: Initialization canceled due to empty appkey in AppSettings (Linux)")]
        [InlineData("\"AppKeyToLoadInEditor\":\"Switch\",\"Linux\":{\"AppKey\":\"linux-key\"}", true, "Warning: Could not determine AppSettings to load. Initialization canceled.")]
        public void AppStartIsRefused(string asset, bool inEditor, string message)
        {
            Asset(asset);
            // Only the third row runs as the editor, where AppKeyToLoadInEditor names the settings
            // to load; Switch matches no entry even though a Linux entry exists.
            Application.isEditor = inEditor;

            EngineHost.Start(null);

            Assert.Equal(SDKState.Disabled, EvmevoCore.State);
            Assert.True(Logged(message));
        }
    }
}
