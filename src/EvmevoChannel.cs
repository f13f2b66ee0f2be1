using System;

namespace evmevo
{
/// <summary>
/// Class containing client-side channel settings.
/// </summary>
[Serializable]
public class EvmevoChannel
{
	/// <summary>
	/// Target texture resolution of the channel's ad.
	/// </summary>
	public float AspectRatio = 1.0f;
	/// <summary>
	/// Comma-separated strings for matching and filtering.
	/// </summary>
	[UnityEngine.Tooltip("Comma-separated strings for matching and filtering.")]
	public string ChannelTags = "";
	/// <summary>
	/// Name for this channel.
	/// </summary>
	public string ChannelName = "";
	/// <summary>
	/// Show only the first ad, disabling rotation.
	/// </summary>
	[UnityEngine.Tooltip("Show only the first ad, disabling rotation.")]
	public bool StaticContent = false;
	/// <summary>
	/// Allows an EvmevoAdInput interactive that relies on a web URL.
	/// </summary>
	public bool AllowsInteractive = false;
	/// <summary>
	/// Automatically scale to fit the aspect ratio.
	/// </summary>
	[UnityEngine.Tooltip("Automatically scale to fit the aspect ratio.")]
	public bool AllowShrinkToFit = true;
	/// <summary>
	/// Allows serving image media.
	/// </summary>
	public bool AllowsImages = true;
	/// <summary>
	/// Allows serving video media.
	/// </summary>
	public bool AllowsVideos = true;
	/// <summary>
	/// Play audio when serving videos with sound.
	/// </summary>
	[UnityEngine.Tooltip("Play audio when serving videos with sound.")]
	public bool AllowAudioSupport = false;
	/// <summary>
	/// Allows transparency and blend logos.
	/// </summary>
	public bool AllowsLogos = false;
	/// <summary>
	/// Indicates if web interactives are permissible.
	/// </summary>
	[UnityEngine.HideInInspector]
	internal bool AllowsWeb = false;
	/// <summary>
	/// Default media in case of 'Empty' or timeout.
	/// </summary>
	[UnityEngine.Tooltip("Default media in case of 'Empty' or timeout.")]
	public string FallbackClipPath = "";
	/// <summary>
	/// Timeout duration (in seconds) before playing fallback media.
	/// </summary>
	[UnityEngine.Tooltip("Timeout duration (in seconds) before playing fallback media.")]
	public float FallbackTimeout = 0.0f;
	/// <summary>
	/// Generate mipmaps on supported devices.
	/// </summary>
	[UnityEngine.Tooltip("Generate mipmaps on supported devices.")]
	public bool GenerateMipmaps = false;
	/// <summary>
	/// Force texture resolution width. Use 0 for auto resolution. Negative values are treated as zero.
	/// </summary>
	[UnityEngine.Tooltip("Force texture resolution width. Use 0 for auto resolution. Negative values are treated as zero.")]
	public int ForcedWidth = 0;
	/// <summary>
	/// Force texture resolution height. Use 0 for auto resolution. Negative values are treated as zero.
	/// </summary>
	[UnityEngine.Tooltip("Force texture resolution height. Use 0 for auto resolution. Negative values are treated as zero.")]
	public int ForcedHeight = 0;
	/// <summary>
	/// Format of the ad's texture.
	/// </summary>
	public EvmevoTextureFormat TextureFormat = EvmevoTextureFormat.AUTOMATIC;
}
}
