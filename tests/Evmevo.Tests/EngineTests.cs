/*
 * Exercises engine-facing SDK helpers inside the scene that SdkTest builds: which camera is
 * active, the display and viewport corners, raycast checks that hide points, canvas rects that
 * block screen points, texture format choice and the runtime platform. Each test creates its own
 * GameObjects and initializes the SDK where a helper reads the settings. SdkTest.Dispose resets
 * the manual camera, the raycast hooks and the static settings. Tests that change other static
 * state, such as Display.displays, DisableRGB565 or the canvas rect list, restore it in finally
 * blocks so later tests start from the same state.
 */
using System.Collections.Generic;
using System.Reflection;
using evmevo;
using UnityEngine;
using Xunit;

namespace Evmevo.Tests
{
    public class EngineTests : SdkTest
    {
        /// <summary>
        /// Puts each camera on its own GameObject 10 units back along -Z, so anything at the origin
        /// lies in front of it; the tag lets a test mark a camera EditorOnly.
        /// </summary>
        private static Camera NewCamera(string name, string tag = "Untagged")
        {
            Camera camera = new GameObject(name) { tag = tag }.AddComponent<Camera>();
            camera.transform.position = new Vector3(0, 0, -10);
            return camera;
        }

        [Fact]
        public void ActiveCameraSkipsEditorOnlyAndPrefersTheManualOne()
        {
            // The EditorOnly camera is created first, yet ActiveCamera is expected to pass over it
            // and return Main.
            NewCamera("Scene view", "EditorOnly");
            Camera main = NewCamera("Main");
            Camera manual = NewCamera("Manual");
            Assert.Same(main, EvmevoCamera.ActiveCamera);

            EvmevoCamera.SetManualCamera(manual);
            // Null is refused with a warning and leaves the manual camera set on the line above in
            // place, as the next two asserts check.
            EvmevoCamera.SetManualCamera(null);
            Assert.Same(manual, EvmevoCamera.ActiveCamera);
            Assert.True(Logged("Warning: Cannot set a null reference as the manual camera."));

            // Resetting drops the manual choice, so the lookup falls back to Main again.
            EvmevoCamera.ResetManualCamera();
            Assert.Same(main, EvmevoCamera.ActiveCamera);
        }

        /// <summary>
        /// Each row gives the expected display edges in pixels. With VR calculations on, the edges
        /// move inward: left 128 and right 1152 keep 1024 of the 1280 pixels, and the height runs
        /// from 180 to 540. The viewport rect's left edge is always 640 because the camera rect
        /// starts at half of the 1280-wide display.
        /// </summary>
        [Theory]
        [InlineData(false, 0, 1280, 0, 720)]
        [InlineData(true, 128, 1152, 180, 540)]
        public void ViewCornersFollowTheDisplayAndVrCalculations(bool vr, float left, float right, float bottom, float top)
        {
            AppSettings settings = Settings();
            settings.UseVRCalculations = vr;
            EvmevoCore.Initialize(settings);
            NewCamera("Main").rect = new Rect(0.5f, 0, 0.5f, 1);

            EvmevoCamera.UpdateViewCorners();

            // Corners are compared in the order top-left, top-right, bottom-right, bottom-left.
            Assert.Equal(new[] { new Vector2(left, top), new Vector2(right, top), new Vector2(right, bottom), new Vector2(left, bottom) }, EvmevoCamera.GetDisplayCorners());
            Assert.Equal(new[] { new Vector2(640, top), new Vector2(right, top), new Vector2(right, bottom), new Vector2(640, bottom) }, EvmevoCamera.GetViewportRectCorners());
        }

        [Fact]
        public void ViewCornersUseTheFirstDisplayWhenTheTargetOneIsNotConnected()
        {
            EvmevoCore.Initialize(Settings());
            // Display index 3 is not in the two-entry list installed below, so the corners are
            // expected to come from the first display.
            NewCamera("Main").targetDisplay = 3;
            Display[] connected = Display.displays;
            // Display.displays is static, so the finally block puts the real list back before any
            // assert can fail.
            Display.displays = new[] { new Display(), new Display { renderingWidth = 640, renderingHeight = 480 } };
            try
            {
                EvmevoCamera.UpdateViewCorners();
            }
            finally
            {
                Display.displays = connected;
            }

            // Index 1 is the top-right corner, so 1280 by 720 is the first display's size and not
            // the 640 by 480 of the second.
            Assert.Equal(new Vector2(1280, 720), EvmevoCamera.GetDisplayCorners()[1]);
        }

        /// <summary>
        /// The fog trigger sits between the camera at z -10 and the ad at the origin. When triggers
        /// are ignored, the ray reaches the ad's front face at z 0. When triggers count, the fog is
        /// hit first and listed as interfering, and the hit point is its front face at z -3.5,
        /// which is its centre at -3 minus half of its default unit size.
        /// </summary>
        [Theory]
        [InlineData(true, true)]
        [InlineData(false, false)]
        public void UnityRaycastDecidesWhetherAPointIsHidden(bool ignoreTriggers, bool visible)
        {
            AppSettings settings = Settings();
            settings.RaycastTriggerIgnore = ignoreTriggers;
            EvmevoCore.Initialize(settings);
            Camera camera = NewCamera("Main");
            GameObject ad = new GameObject("Ad");
            ad.AddComponent<BoxCollider>().size = new Vector3(4, 4, 0);
            GameObject fog = new GameObject("Fog");
            fog.transform.position = new Vector3(0, 0, -3);
            fog.AddComponent<BoxCollider>().isTrigger = true;
            EvmevoCamera.UpdateViewCorners();

            var interfering = new List<GameObject>();
            Vector3 hit;
            Assert.Equal(visible, EvmevoPhysicsUtility.CheckRaycast(ad, ~0, interfering, camera, new Vector2(640, 360), out hit));
            Assert.Equal(visible ? new GameObject[0] : new[] { fog }, interfering);
            Assert.Equal(visible ? new Vector3(0, 0, 0) : new Vector3(0, 0, -3.5f), hit);

            // Pixel x 1000 is well right of centre, so the ray misses the 4-unit-wide ad, and the
            // check is expected to be false for both trigger settings.
            Assert.False(EvmevoPhysicsUtility.CheckRaycast(ad, ~0, interfering, camera, new Vector2(1000, 360), out hit));
        }

        [Fact]
        public void CanvasRectsAreRegisteredOnceAndBlockPoints()
        {
            RectTransform banner = new GameObject("Banner").AddComponent<RectTransform>();
            banner.position = new Vector3(100, 100, 0);
            banner.sizeDelta = new Vector2(50, 20);
            try
            {
                // Null and the duplicate are each rejected with their own warning, so exactly one
                // rect stays registered.
                CanvasObstructionManager.AddRect(null);
                CanvasObstructionManager.AddRect(banner);
                CanvasObstructionManager.AddRect(banner);
                Assert.True(Logged("Warning: A null reference cannot be added to CanvasObstructionManager."));
                Assert.True(Logged("Warning: RectTransform \"Banner\" already exists in CanvasObstructionManager!"));
                Assert.Equal(new[] { banner }, CanvasObstructionManager.GetCopyOfRectList());

                var interfering = new List<GameObject>();
                // The 50-wide rect centred at x 100 spans 75 to 125, so x 120 is blocked and x 130
                // is not; the banner goes into interfering only once, from the blocked call.
                Assert.True(CanvasObstructionManager.IsPointBlocked(new Vector2(120, 105), interfering));
                Assert.False(CanvasObstructionManager.IsPointBlocked(new Vector2(130, 105), interfering));
                Assert.Equal(new[] { banner.gameObject }, interfering);
            }
            finally
            {
                // The rect list is static, so removal runs in finally to keep the banner out of
                // later tests.
                CanvasObstructionManager.RemoveRect(banner);
            }
            Assert.Empty(CanvasObstructionManager.GetCopyOfRectList());
        }

        [Fact]
        public void TextureFormatSupportComesFromEngineAndNative()
        {
            EvmevoCore.Initialize(Settings());

            // After Initialize, the support flags reflect what the engine and native side report;
            // with only RGBA8888 supported, the automatic choice is RGBA8888.
            Assert.True(TextureFormatInfo.SupportsRGBA8888);
            Assert.False(TextureFormatInfo.SupportsDXT1);
            Assert.False(TextureFormatInfo.SupportsRGB565);
            Assert.Equal(EvmevoTextureFormat.RGBA8888, TextureFormatInfo.GetTextureFormatAutomatically(new EvmevoChannel()));
        }

        [Fact]
        public void AutomaticFormatHonoursDisableFlags()
        {
            EvmevoCore.Initialize(Settings());
            // Reflection forces SupportsRGB565 to true, which makes RGB565 the automatic choice
            // for both video and image channels.
            typeof(TextureFormatInfo).GetProperty("SupportsRGB565").SetValue(null, true);
            EvmevoChannel video = new EvmevoChannel { AllowsVideos = true };
            EvmevoChannel image = new EvmevoChannel { AllowsVideos = false };

            Assert.Equal(EvmevoTextureFormat.RGB565, TextureFormatInfo.GetTextureFormatAutomatically(video));
            Assert.Equal(EvmevoTextureFormat.RGB565, TextureFormatInfo.GetTextureFormatAutomatically(image));
            // DisableRGB565 is static. While it is set, the choice falls back to RGBA8888 even
            // though RGB565 is reported as supported, and the finally block clears it again.
            TextureFormatInfo.DisableRGB565 = true;
            try
            {
                Assert.Equal(EvmevoTextureFormat.RGBA8888, TextureFormatInfo.GetTextureFormatAutomatically(video));
                Assert.Equal(EvmevoTextureFormat.RGBA8888, TextureFormatInfo.GetTextureFormatAutomatically(image));
            }
            finally
            {
                TextureFormatInfo.DisableRGB565 = false;
            }
        }

        [Fact]
        public void RuntimePlatformIsTheRunningOne()
        {
            // The expected name ties this test to runs on Linux.
            Assert.Equal("Linux", CurrentRuntimePlatform.Name);
            Assert.True(CurrentRuntimePlatform.IsEvmevoSupported);
        }
    }
}
