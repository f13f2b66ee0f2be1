/*
 * Exercises ad channels through the ChannelTest scene, whose quads carry an EvmevoTextureManager.
 * The tests cover channel registration with the native side, fallback images reaching the
 * material, visibility reports, release and channel events. Each test initializes the SDK, builds
 * quads, then advances the engine with Frames so registration, loading and reports can happen.
 * Most asserts read the log lines printed for native calls or the texture on the quad's material.
 * Channel ids are looked up by the name billboard only after frames have run, since an
 * unregistered channel gives -1.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using evmevo;
using UnityEngine;
using UnityEngine.Video;
using Xunit;

namespace Evmevo.Tests
{
    public class ChannelTests : ChannelTest
    {
        [Fact]
        public void EmptyChannelPlaysTheFallbackWhosePixelsReachTheMaterial()
        {
            // Texels follow Texel(x, y), so pixels can be compared exactly.
            WriteImage("ad.png", 4, 2);
            EvmevoCore.Initialize(Settings());
            EvmevoChannel channel = AdChannel();
            GameObject quad = Quad(channel, Vector3.one);

            Frames(10);

            // The channel keeps its default format, RGBA8888, the only one served.
            Assert.Equal(EvmevoTextureFormat.RGBA8888, channel.TextureFormat);
            // With no served ad the channel counts one empty and plays its fallback file from
            // StreamingAssets.
            Assert.Equal(1, ChannelInfo().TotalEmpties);
            Assert.True(Logged("TexturePlayFile id=" + ChannelId() + " path=" + Path.Combine(Application.streamingAssetsPath, "ad.png")));
            Texture2D texture = MaterialTexture(quad);
            Assert.Equal(new[] { 4, 2 }, new[] { texture.width, texture.height });
            // These are opposite corners; WriteImage flips rows into PNG order, so matching both
            // shows the texture is neither flipped nor shifted.
            Assert.Equal(Texel(0, 0), (Color32)texture.GetPixel(0, 0));
            Assert.Equal(Texel(3, 1), (Color32)texture.GetPixel(3, 1));
        }

        [Fact]
        public void UnservedTextureFormatIsLoggedAndTheGameGoesOn()
        {
            WriteImage("ad.png", 4, 2);
            EvmevoCore.Initialize(Settings());
            EvmevoChannel channel = AdChannel();
            // SystemInfo reports RGB565 as supported, yet the channel refuses it: an error is
            // logged, no texture is set, and the SDK stays Active.
            channel.TextureFormat = EvmevoTextureFormat.RGB565;
            GameObject quad = Quad(channel, Vector3.one);

            Frames(10);

            Assert.True(Logged("Error: Channel billboard: texture format RGB565 is not served, only RGBA8888"));
            Assert.Null(MaterialTexture(quad));
            Assert.Equal(SDKState.Active, EvmevoCore.State);
        }

        [Fact]
        public void FallbackTimeoutPlaysTheFallback()
        {
            WriteImage("ad.png", 4, 2);
            EvmevoCore.Initialize(Settings());
            // Starts with no fallback path, so nothing can play until one is set.
            EvmevoChannel channel = AdChannel(fallback: "");
            channel.FallbackTimeout = 0.5f;
            Quad(channel, Vector3.one);

            Frames(5);
            // The path arrives after five frames, but play still waits for the 0.5 timeout, which
            // runs out between the ninth and eleventh frames.
            channel.FallbackClipPath = "ad.png";
            Frames(4);
            Assert.False(Logged("TexturePlayFile"));
            Frames(2);
            Assert.True(Logged("TexturePlayFile"));
        }

        [Fact]
        public void ChannelsAreFoundByNameAndId()
        {
            EvmevoCore.Initialize(Settings());
            Quad(AdChannel(), Vector3.one);
            Frames();

            int id = ChannelManager.GetChannelIDByName("billboard");
            Assert.Equal("billboard", ChannelManager.GetChannelNameByID(id));
            // Visibility needs more frames than registration, so five more pass before it is
            // checked.
            Frames(5);
            Assert.True(ChannelManager.IsChannelVisible(id));

            // Unknown lookups do not throw: a name gives -1 and an id gives an empty string and
            // false, each with a logged warning.
            Assert.Equal(-1, ChannelManager.GetChannelIDByName("lobby"));
            Assert.Equal("", ChannelManager.GetChannelNameByID(id + 1));
            Assert.False(ChannelManager.IsChannelVisible(id + 1));
            Assert.True(Logged("Warning: ChannelManager: Failed to find a channel named: lobby"));
            Assert.True(Logged("Warning: ChannelManager: Failed to find a channel with the ID: " + (id + 1)));
        }

        [Fact]
        public void ChannelIsReleasedOnDestroyAndOnUninitialize()
        {
            EvmevoCore.Initialize(Settings());
            GameObject quad = Quad(AdChannel(), Vector3.one);
            Frames();
            int id = ChannelId();

            // One frame after destroy, the native instance is removed and the name no longer
            // resolves.
            UnityEngine.Object.Destroy(quad);
            Frames();
            Assert.True(Logged("TextureRemoveInstance id=" + id));
            Assert.Equal(-1, ChannelId());

            Quad(AdChannel(), Vector3.one);
            Frames();
            Assert.NotEqual(-1, ChannelId());
            // Uninitialize releases the remaining channel at once, with no frame needed.
            EvmevoCore.Uninitialize();
            Assert.Equal(-1, ChannelId());
        }

        [Fact]
        public void ObjectWaitsForItsChannelWhileTheNativeSideCreatesNone()
        {
            EvmevoCore.Initialize(Settings());
            // 64 other channels are made first so the native side creates no channel for
            // billboard; its quad must wait without logging an error.
            GameObject[] full = Enumerable.Range(0, 64).Select(i => Quad(new EvmevoChannel { ChannelName = "slot" + i }, Vector3.one)).ToArray();
            Quad(AdChannel(fallback: ""), Vector3.one);

            Assert.DoesNotContain("Error", Printed(() => Frames(2)));
            Assert.Equal(-1, ChannelId());

            // Freeing one slot lets the waiting quad register on the next frame.
            UnityEngine.Object.Destroy(full[0]);
            Frames();
            Assert.NotEqual(-1, ChannelId());
        }

        [Fact]
        public void EveryObjectOnAChannelShowsTheMediaAndIsMeasuredUntilItIsReleased()
        {
            WriteImage("ad.png", 4, 2);
            EvmevoCore.Initialize(Settings());
            GameObject first = Quad(AdChannel(), Vector3.one);
            GameObject second = Quad(AdChannel(), Vector3.one);
            second.transform.position = new Vector3(2, 0, 0);
            // The second quad is moved aside and turned around, yet it still gets the media.
            second.transform.rotation = Quaternion.Euler(0, 180, 0);
            Frames(20);
            Assert.Equal(4, MaterialTexture(first).width);
            Assert.Equal(4, MaterialTexture(second).width);
            // Index 1 of LastReport is viewability; 100 means the channel is measured as fully
            // viewable.
            Assert.Equal(100f, LastReport()[1]);
            Assert.True(ChannelManager.IsChannelVisible(ChannelId()));

            UnityEngine.Object.Destroy(second);
            // Clearing the log makes LastReport read only reports made after the second object is
            // gone.
            Log.Clear();
            Assert.DoesNotContain("Error", Printed(() => Frames(10)));
            Assert.Equal(100f, LastReport()[1]);

            // A new object joins the channel, and Uninitialize still releases it.
            Quad(AdChannel(), Vector3.one);
            Frames();
            EvmevoCore.Uninitialize();
            Assert.Equal(-1, ChannelId());
        }

        [Fact]
        public void ChannelEventsFireWithTheChannelId()
        {
            WriteImage("ad.png", 4, 2);
            EvmevoCore.Initialize(Settings());
            var events = new List<string>();
            Action<int> empty = id => events.Add("empty " + id), init = id => events.Add("init " + id), impression = id => events.Add("impression " + id),
                complete = id => events.Add("complete " + id), maximize = id => events.Add("maximize " + id),
                start = id => events.Add("start " + id), stop = id => events.Add("stop " + id);
            ChannelEventManager.OnChannelEmpty += empty;
            ChannelEventManager.OnPlaybackInit += init;
            ChannelEventManager.OnChannelImpression += impression;
            ChannelEventManager.OnPlaybackComplete += complete;
            ChannelEventManager.OnChannelInterstitialStart += start;
            ChannelEventManager.OnChannelInterstitialEnd += stop;
            // The events are static, so the handlers are removed even if an assert fails, keeping
            // other tests' event lists clean.
            try
            {
                Quad(AdChannel(), Vector3.one);
                Frames(2);
                int channel = ChannelId();
                // Texture messages carry the channel id and its current playback token as JSON;
                // placement and interstitial messages carry the bare id.
                string playback = "{\"id\":" + channel + ",\"token\":" + ChannelInfo().playbackToken + "}";
                Post("placement", "impression", channel.ToString());
                Post("texture", "complete", playback);
                Post("texture", "maximize", playback);
                Post("interstitial", "start", channel.ToString());
                Post("interstitial", "stop", channel.ToString());
                Frames(2);
                // With no OnPlaybackMaximize handler, maximize goes to the native side.
                Assert.True(Logged("TextureSetMaximized id=" + channel));
                // The handler is added only now, so the first maximize is missing from events and
                // the second comes last.
                ChannelEventManager.OnPlaybackMaximize += maximize;
                Post("texture", "maximize", playback);
                Frames(2);

                Assert.Equal(new[] { "empty", "init", "impression", "complete", "start", "stop", "maximize" }.Select(e => e + " " + channel), events);
                // One log line across both posts: once a handler is attached, maximize is no
                // longer sent to the native side.
                Assert.Single(Log, line => line.Contains("TextureSetMaximized"));
            }
            finally
            {
                ChannelEventManager.OnChannelEmpty -= empty;
                ChannelEventManager.OnPlaybackInit -= init;
                ChannelEventManager.OnChannelImpression -= impression;
                ChannelEventManager.OnPlaybackComplete -= complete;
                ChannelEventManager.OnPlaybackMaximize -= maximize;
                ChannelEventManager.OnChannelInterstitialStart -= start;
                ChannelEventManager.OnChannelInterstitialEnd -= stop;
            }
        }

        [Fact]
        public void AudioChannelsGetAnAudioSourceFilledFromNative()
        {
            EvmevoChannel channel = AdChannel();
            // Audio support is set before the quad is built, so its manager adds an AudioSource.
            channel.AllowAudioSupport = true;
            EvmevoCore.Initialize(Settings());
            GameObject quad = Quad(channel, Vector3.one);
            Frames();

            // spatialBlend 1 makes the source fully 3D.
            Assert.Equal(1f, quad.GetComponent<AudioSource>().spatialBlend);
            Assert.Equal(AudioSettings.outputSampleRate, ChannelInfo().AudioSampleRate);
            // Four floats in two channels are two samples, hence samples=2 in the native fill
            // logged after the next frame.
            EngineHost.FilterAudio(new float[4], 2);
            Frames();
            Assert.True(Logged("TextureFillAudioBuffers id=" + ChannelId() + " samples=2 sampleRate=" + AudioSettings.outputSampleRate + " channels=2"));
        }
    }
}
