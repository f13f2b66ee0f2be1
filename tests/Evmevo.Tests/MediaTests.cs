/*
 * Drives ad channels through the frame loop and checks what ends up on the quad. It covers
 * textures from the Unity image loader or texture uploader, video played by a VideoPlayer with its
 * progress reported back, and the scale and UV fit of media whose aspect ratio differs from the
 * quad. It also checks the material values the SDK sets for its shader, and logos drawn into an
 * existing texture and then removed. ChannelTest helpers write a 4 by 2 image and create the
 * channel. Each test initializes the SDK with its own settings before creating the quad, then runs
 * frames so the media can load.
 */
using System.IO;
using evmevo;
using UnityEngine;
using UnityEngine.Video;
using Xunit;

namespace Evmevo.Tests
{
    public class MediaTests : ChannelTest
    {
        [Fact]
        public void UnityImageLoaderDecodesTheImage()
        {
            WriteImage("ad.png", 4, 2);
            AppSettings settings = Settings();
            settings.UseUnityImageLoader = true;
            EvmevoCore.Initialize(settings);
            GameObject quad = Quad(AdChannel(), Vector3.one);

            Frames(3);

            // With the Unity image loader, channelInfoSetup.Width is expected to stay 0, while the
            // material texture holds the real 4 by 2 pixels.
            Assert.Equal(0, ChannelInfo().channelInfoSetup.Width);
            Texture2D texture = MaterialTexture(quad);
            Assert.Equal(new[] { 4, 2 }, new[] { texture.width, texture.height });
            Assert.Equal(Texel(3, 1), (Color32)texture.GetPixel(3, 1));
        }

        [Fact]
        public void UnityTextureUploaderTakesTheNativePixelsFromTheFirstInitialize()
        {
            WriteImage("ad.png", 4, 2);
            AppSettings settings = Settings();
            // Both flags are set, and the test expects IsUsingUnityTextureUploader to be true and
            // the native pixels to reach the material.
            settings.DirectGpuTextureUpdates = true;
            settings.UseUnityTextureUploader = true;
            EvmevoCore.Initialize(settings);
            GameObject quad = Quad(AdChannel(), Vector3.one);

            Frames(10);

            Assert.True(EvmevoCore.IsUsingUnityTextureUploader);
            Assert.Equal(Texel(3, 1), (Color32)MaterialTexture(quad).GetPixel(3, 1));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void UnityVideoLoaderPlaysTheFileAndReportsProgress(bool audio)
        {
            Directory.CreateDirectory(Application.streamingAssetsPath);
            // The player's url must match this path, and the file has to exist there.
            File.WriteAllText(Path.Combine(Application.streamingAssetsPath, "ad.mp4"), "a video");
            AppSettings settings = Settings();
            settings.UseUnityVideoLoader = true;
            EvmevoCore.Initialize(settings);
            EvmevoChannel channel = AdChannel("ad.mp4");
            channel.AllowAudioSupport = audio;
            Quad(channel, Vector3.one);

            Frames(3);

            VideoPlayer player = GameObject.Find("EvmevoVideo").GetComponent<VideoPlayer>();
            Assert.Equal(Path.Combine(Application.streamingAssetsPath, "ad.mp4"), player.url);
            Assert.True(player.isPlaying);
            // Audio track 0 is muted exactly when the channel's audio support is off.
            Assert.Equal(!audio, player.GetDirectAudioMute(0));
            // Setting time and length by hand makes the next frames report position 2 and duration
            // 8 for this channel.
            player.time = 2;
            player.length = 8;
            Frames(2);
            Assert.True(Logged("SetVideoPlayProgress channel=" + ChannelId() + " position=2 duration=8"));
        }

        /// <summary>
        /// A 4 by 2 image goes on a 2 by 2 quad. With shrink-to-fit, the quad becomes 2 by 1 and
        /// shows the whole texture. Without it, the quad stays 2 by 2 and shows half the texture
        /// width: scale 0.5 with offset 0.25 centres that half.
        /// </summary>
        [Theory]
        [InlineData(true, 2, 1, 1, 1, 0, 0)]
        [InlineData(false, 2, 2, 0.5f, 1, 0.25f, 0)]
        public void MediaIsShrunkToFitOrZoomedToFill(bool shrink, float scaleX, float scaleY, float textureScaleX, float textureScaleY, float offsetX, float offsetY)
        {
            WriteImage("ad.png", 4, 2);
            EvmevoCore.Initialize(Settings());
            EvmevoChannel channel = AdChannel();
            channel.AllowShrinkToFit = shrink;
            GameObject quad = Quad(channel, new Vector3(2, 2, 1));

            Frames(10);

            Material material = quad.GetComponent<Renderer>().material;
            Assert.Equal(new Vector3(scaleX, scaleY, 1), quad.transform.localScale);
            Assert.Equal(new Vector2(textureScaleX, textureScaleY), material.mainTextureScale);
            Assert.Equal(new Vector2(offsetX, offsetY), material.mainTextureOffset);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void EvmevoShaderGetsTheMediaInfo(bool unityImageLoader)
        {
            WriteImage("ad.png", 4, 2);
            AppSettings settings = Settings();
            settings.UseUnityImageLoader = unityImageLoader;
            EvmevoCore.Initialize(settings);
            GameObject quad = Quad(AdChannel(), Vector3.one);
            Material material = quad.GetComponent<Renderer>().material;
            // These are set to values other than the expected ones, so the asserts after the
            // frames show the SDK overwrote them.
            material.SetInt("_ShouldSwitchRB", 1);
            material.SetFloat("_VisibleNormWidth", 0);
            material.SetOverrideTag("EvmevoShaderType", "Ad");

            Frames(3);

            Assert.Equal(0, material.GetInt("_ShouldSwitchRB"));
            Assert.Equal(1f, material.GetFloat("_VisibleNormWidth"));
            // A still image turns on the image keyword and leaves the video keyword off.
            Assert.True(material.IsKeywordEnabled("MEDIA_CLASS_IMAGE"));
            Assert.False(material.IsKeywordEnabled("MEDIA_CLASS_VIDEO"));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void LogoPlacementsAreDrawnIntoTheTextureAndRestored(bool allowsLogos)
        {
            // Alpha 128 makes the media about half transparent, so blending over the gray wall
            // shows in the expected colour.
            WriteImage("ad.png", 4, 2, alpha: 128);
            EvmevoCore.Initialize(Settings());
            EvmevoChannel channel = AdChannel();
            channel.AllowShrinkToFit = false;
            channel.AllowsLogos = allowsLogos;
            Texture2D wall = new Texture2D(20, 20, TextureFormat.RGBA32, false);
            Color gray = new Color32(128, 128, 128, 255);
            for (int x = 0; x < 20; x++)
                for (int y = 0; y < 20; y++)
                    wall.SetPixel(x, y, gray);
            // The test expects pixel (13,13) of the 20 by 20 wall to fall inside the drawn logo
            // region and pixel (3,3) to stay outside it.
            GameObject ad = Quad(channel, Vector3.one, new LogoPlacement { size = new Vector2(0.5f, 0.5f) });
            ad.GetComponent<Renderer>().material.mainTexture = wall;

            Frames(10);

            Color media = Texel(3, 1, 128);
            // With logos allowed, the media is alpha-blended over gray, each channel being media
            // times a plus gray times (1 - a) with a about 0.5. Without logos, the media pixel
            // replaces the wall pixel unchanged.
            Color expected = allowsLogos ? new Color(media.r * media.a + gray.r * (1 - media.a), media.g * media.a + gray.g * (1 - media.a), media.b * media.a + gray.b * (1 - media.a), 1) : media;
            // The wall texture itself is drawn into, not swapped for a copy.
            Assert.Same(wall, MaterialTexture(ad));
            Assert.Equal((Color32)expected, (Color32)wall.GetPixel(13, 13));
            Assert.Equal((Color32)gray, (Color32)wall.GetPixel(3, 3));

            // Destroying the ad is expected to restore the wall's original pixels at once, with no
            // frame in between.
            UnityEngine.Object.Destroy(ad);
            Assert.Equal((Color32)gray, (Color32)wall.GetPixel(13, 13));
        }
    }
}
