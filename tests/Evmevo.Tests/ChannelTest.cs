using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using evmevo;
using UnityEngine;

namespace Evmevo.Tests
{
    /// <summary>A scene with a camera at z -10 looking at an ad quad at the origin.</summary>
    public abstract class ChannelTest : SdkTest
    {
        protected readonly Camera Camera;

        protected ChannelTest()
        {
            Camera = new GameObject("Main Camera").AddComponent<Camera>();
            Camera.transform.position = new Vector3(0, 0, -10);
        }

        /// <summary>The colour of texel (x, y), counted from the bottom-left, in the test images.</summary>
        protected static Color32 Texel(int x, int y, byte alpha = 255) { return new Color32((byte)(x * 60), (byte)(y * 100), 50, alpha); }

        /// <summary>Writes a width x height PNG of Texel colours into StreamingAssets.</summary>
        protected static void WriteImage(string name, int width, int height, byte alpha = 255)
        {
            Directory.CreateDirectory(UnityEngine.Application.streamingAssetsPath);
            using (Bitmap bitmap = new Bitmap(width, height))
            {
                for (int x = 0; x < width; x++)
                    for (int y = 0; y < height; y++)
                    {
                        Color32 c = Texel(x, y, alpha);
                        bitmap.SetPixel(x, height - 1 - y, System.Drawing.Color.FromArgb(c.a, c.r, c.g, c.b));
                    }
                bitmap.Save(Path.Combine(UnityEngine.Application.streamingAssetsPath, name), ImageFormat.Png);
            }
        }

        protected static EvmevoChannel AdChannel(string fallback = "ad.png")
        {
            return new EvmevoChannel { ChannelName = "billboard", FallbackClipPath = fallback };
        }

        /// <summary>A 1x1 quad facing the camera, with a collider and the channel's texture manager.</summary>
        protected static GameObject Quad(EvmevoChannel channel, Vector3 scale, params LogoPlacement[] logoPlacements)
        {
            GameObject quad = new GameObject("Ad");
            quad.transform.localScale = scale;
            quad.AddComponent<MeshFilter>().mesh = new Mesh { vertices = new[] { new Vector3(-0.5f, -0.5f, 0), new Vector3(0.5f, -0.5f, 0), new Vector3(-0.5f, 0.5f, 0), new Vector3(0.5f, 0.5f, 0) } };
            quad.AddComponent<MeshRenderer>();
            quad.AddComponent<BoxCollider>().size = new Vector3(1, 1, 0);
            EvmevoChannelSO channelAsset = ScriptableObject.CreateInstance<EvmevoChannelSO>();
            channelAsset.ChannelData = channel;
            EvmevoTextureManager manager = quad.AddComponent<EvmevoTextureManager>();
            manager.Channel = channelAsset;
            manager.LogoPlacements = logoPlacements;
            return quad;
        }

        protected static Texture2D MaterialTexture(GameObject quad) { return quad.GetComponent<Renderer>().material.mainTexture as Texture2D; }

        protected static int ChannelId() { return ChannelManager.GetChannelIDByName("billboard"); }

        internal static EvmevoChannelInfo ChannelInfo() { return ChannelManager.GetChannelInfoWithNativeID(ChannelId()); }

        /// <summary>Visibility, viewability and angle of the last report that reached the native side.</summary>
        protected float[] LastReport()
        {
            string line = Log.Last(l => l.Contains("TextureSetVisibilityScore"));
            return new[] { "visibility=", "viewability=", "angle=" }
                .Select(key => float.Parse(line.Substring(line.IndexOf(key) + key.Length).Split(' ')[0], CultureInfo.InvariantCulture)).ToArray();
        }
    }
}
