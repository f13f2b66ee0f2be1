/*
 * Checks how an ad quad's visibility is measured and reported: the share of the screen it covers,
 * the share of it left unobstructed, and its angle to the camera, all read from LastReport. It
 * also covers the limits that turn those numbers into a visible flag, impressions after time in
 * view, and answers to texture audit requests. StartAd sets up the SDK and quad before a scene
 * changes anything, and Frames runs enough ticks for the readings to settle.
 */
using System;
using System.Collections.Generic;
using evmevo;
using UnityEngine;
using Xunit;

namespace Evmevo.Tests
{
    public class VisibilityTests : ChannelTest
    {
        /// <summary>Shares measured after the media is on (it resets them) and a tick has passed.</summary>
        /// <remarks>The 2x2 quad, shrunk to 2x1 for the 2:1 media, 10 units in front of a 60 degree camera covers 0.84% of a 16:9 screen.</remarks>
        private const float OnScreen = 0.844f;

        /// <summary>
        /// Initializes the SDK before creating the quad, then returns the quad so the caller can
        /// change the scene around it.
        /// </summary>
        private GameObject StartAd(EvmevoChannel channel = null)
        {
            WriteImage("ad.png", 4, 2);
            EvmevoCore.Initialize(Settings());
            return Quad(channel ?? AdChannel(), new Vector3(2, 2, 1));
        }

        /// <summary>
        /// Each row gives the expected visibility in percent of the screen, the viewability out of
        /// 100, and the angle in degrees. A canvas rect over the centre drops viewability to 0. The
        /// small crate in front of the centre, or a custom raycast that only sees points left of x
        /// 640, halves it to 50.
        /// </summary>
        [Theory]
        [InlineData("on screen", OnScreen, 100, 0)]
        [InlineData("behind the camera", 0, 0, 180)]
        [InlineData("turned away", 0, 0, 180)]
        [InlineData("renderer disabled", 0, 0, 180)]
        [InlineData("canvas rect over it", OnScreen, 0, 0)]
        [InlineData("collider in front of its centre", OnScreen, 50, 0)]
        [InlineData("custom raycasting sees the left half", OnScreen, 50, 0)]
        [InlineData("mesh beside its pivot", OnScreen, 100, 0)]
        public void VisibilityIsMeasuredAndReported(string scene, float visibility, float viewability, float angle)
        {
            GameObject ad = StartAd();
            RectTransform banner = null;
            switch (scene)
            {
                case "behind the camera":
                    // Turning the camera around puts the quad behind it: nothing is measured as
                    // visible and the angle reads 180.
                    Camera.transform.rotation = Quaternion.Euler(0, 180, 0);
                    break;
                case "turned away":
                    ad.transform.rotation = Quaternion.Euler(0, 180, 0);
                    break;
                case "renderer disabled":
                    ad.GetComponent<Renderer>().enabled = false;
                    break;
                case "canvas rect over it":
                    banner = new GameObject("Banner").AddComponent<RectTransform>();
                    banner.position = new Vector3(640, 360, 0);
                    banner.sizeDelta = new Vector2(200, 200);
                    CanvasObstructionManager.AddRect(banner);
                    break;
                case "collider in front of its centre":
                    GameObject box = new GameObject("Crate");
                    box.transform.position = new Vector3(0, 0, -5);
                    box.AddComponent<BoxCollider>().size = new Vector3(0.5f, 0.5f, 0.5f);
                    break;
                case "mesh beside its pivot":
                    // Mesh and collider move one unit right of the pivot together, and the
                    // readings are expected to match a centred quad, so measurement follows the
                    // mesh rather than the transform position.
                    ad.GetComponent<MeshFilter>().mesh.vertices = new[] { new Vector3(0.5f, -0.5f, 0), new Vector3(1.5f, -0.5f, 0), new Vector3(0.5f, 0.5f, 0), new Vector3(1.5f, 0.5f, 0) };
                    ad.GetComponent<BoxCollider>().center = new Vector3(1, 0, 0);
                    break;
                case "custom raycasting sees the left half":
                    // This replaces the built-in raycast with one that hits only the ad and only
                    // for points left of screen centre.
                    EvmevoPhysicsUtility.SetCustomRaycasting((GameObject target, LayerMask mask, List<GameObject> interfering, Camera camera, Vector2 point, out Vector3 closest) =>
                    {
                        closest = Vector3.zero;
                        return target == ad && point.x < 640;
                    });
                    break;
            }
            try
            {
                Frames(20);
            }
            finally
            {
                // The rect list is static, so removal runs even when the frames throw; scenes that
                // made no banner pass null here.
                CanvasObstructionManager.RemoveRect(banner);
            }

            float[] report = LastReport();
            Assert.Equal(visibility, report[0], 2);
            Assert.Equal(viewability, report[1], 2);
            Assert.Equal(angle, report[2], 2);
            // With no limits posted, the channel counts as visible exactly when some of it is
            // viewable.
            Assert.Equal(viewability > 0, ChannelManager.IsChannelVisible(ChannelId()));
        }

        /// <summary>
        /// Limits are posted before the frames run. A share of 0.844 passes a 0.8 minimum but not
        /// 1, full viewability meets a minimum of 100, and a 40 degree turn exceeds a 30 degree
        /// maximum.
        /// </summary>
        [Theory]
        [InlineData("{\"min_visibility\":0.8}", 0, true)]
        [InlineData("{\"min_visibility\":1}", 0, false)]
        [InlineData("{\"min_viewability\":100}", 0, true)]
        [InlineData("{\"max_angle\":30}", 40, false)]
        public void LimitsDecideWhetherTheChannelCountsAsVisible(string limits, float turn, bool visible)
        {
            GameObject ad = StartAd();
            ad.transform.rotation = Quaternion.Euler(0, turn, 0);
            Post("status", "limits", limits);

            Frames(20);

            // The reported angle is expected to equal the quad's turn, to one decimal place.
            Assert.Equal(turn, LastReport()[2], 1);
            Assert.Equal(visible, ChannelManager.IsChannelVisible(ChannelId()));
        }

        [Fact]
        public void ImpressionFollowsASecondInView()
        {
            int impressions = 0;
            Action<int> onImpression = id => impressions++;
            ChannelEventManager.OnChannelImpression += onImpression;
            try
            {
                StartAd();
                // Ten frames of 0.05 s give half a second in view and no impression yet; thirty
                // more frames bring the total to two seconds and exactly one impression.
                Frames(10);
                Assert.Equal(0, impressions);

                Frames(30);
                Assert.Equal(1, impressions);
                Assert.Equal(1, ChannelInfo().TotalImpressions);
                Assert.Equal(1f, ChannelInfo().ImpressionFullness);
            }
            finally
            {
                ChannelEventManager.OnChannelImpression -= onImpression;
            }
        }

        [Fact]
        public void AuditRequestIsMatchedAgainstTheMeasuredPointsAndAnswered()
        {
            StartAd();
            Frames(10);
            // The audit request carries the current playback token; the second request below uses
            // a different token and is expected to get no reply.
            int token = ChannelInfo().playbackToken;

            // Normalized (0.375, 0.625) on the 4 by 2 image falls at texel x 1, y 1, as 1.5 and
            // 1.25 round down.
            Post("texture", "audit", "{\"id\":" + ChannelId() + ",\"token\":" + token + ",\"timePos\":0,\"normX\":0.375,\"normY\":0.625,\"rgba\":4278190335}");
            Post("texture", "audit", "{\"id\":" + ChannelId() + ",\"token\":" + (token + 1) + ",\"timePos\":0,\"normX\":0.125,\"normY\":0.125,\"rgba\":1}");
            Frames(6);

            // Exactly one result line shows that the request with the wrong token was dropped.
            Assert.Single(Log, line => line.Contains("TextureAuditColorResult"));
            Assert.True(Logged("TextureAuditColorResult token=" + token + " x=1 y=1 rgba=ff0000ff"));
        }
    }
}
