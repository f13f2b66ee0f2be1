/*
 * Overlays channel media onto sub-rectangles of game textures and puts the original pixels back
 * when the last user lets go. A static map keyed by channel name holds one shared entry per
 * channel. CreateFromTextureOrGet makes or reuses that entry and counts references, and Release
 * undoes one count. Attach saves the original pixels under each placement before anything is
 * drawn. UpdateSubtextures then copies or alpha-blends the channel's current frame into every
 * enabled placement for that channel, and RestorePixels writes the saved pixels back. Attach must
 * run before the first update, because the blending path reads its background from those saved
 * pixels.
 */
using System;
using System.Linq;
using UnityEngine;
using System.Collections.Generic;

namespace evmevo
{
/// <summary>
/// Class that handles units of data in a list of textures tied to a game object.
/// </summary>
internal class ModifiedTextureInfo
{
	/// <summary>
	/// List of ModifiedTextureInfo objects to be tracked.
	/// </summary>
	private static Dictionary<string, ModifiedTextureInfo> modifiedTextures = new Dictionary<string, ModifiedTextureInfo>();
	/// <summary>
	/// The texture itself.
	/// </summary>
	public Texture2D texture = null;
	/// <summary>
	/// The reference count.
	/// </summary>
	public int refCount = 0;
	/// <summary>
	/// List of the LogoPlacement objects that reference this texture.
	/// </summary>
	private Dictionary<int, LogoPlacement> logoPlacements = new Dictionary<int, LogoPlacement>();

	/// <summary>
	/// Tell ModifiedTextureInfo that it will modify a sub-area of its texture.
	/// </summary>
	/// <param name="lp">Data for the sub-area and transformation.</param>
	public void Attach(LogoPlacement lp)
	{
		// Placements are keyed by this hash, so attaching an equal placement again is ignored and
		// the first saved pixels are kept; the texture field must already be set.
		int refHash = lp.SimplifiedHash(texture);
		if (!logoPlacements.ContainsKey(refHash))
		{
			// Footprint in texels from the fractional size; for example size.x 0.25 on a 512-wide
			// texture gives 128.
			int origWidth = (int)(lp.size.x * texture.width);
			int origHeight = (int)(lp.size.y * texture.height);
			// A quarter turn lays the placement sideways, so the saved rectangle takes the swapped
			// dimensions.
			if (lp.Angle == 90.0f || lp.Angle == 270.0f)
			{
				int tempWidth = origWidth;
				origWidth = origHeight;
				origHeight = tempWidth;
			}
			// Centre the rectangle on the fractional position: with position.x 0.5, width 512 and
			// footprint 128, (int)(0.5 * 511) - 64 = 191.
			int xStart = (int)(lp.position.x * (texture.width - 1)) - origWidth / 2;
			int yStart = (int)(lp.position.y * (texture.height - 1)) - origHeight / 2;

			// Widen by one texel on every side, clamped to the texture, leaving a margin around
			// the footprint for the rounding in the draw loops; continuing the example, xStart
			// becomes 190 and the width min(130, 322) = 130.
			xStart = Math.Max(0, xStart - 1);
			yStart = Math.Max(0, yStart - 1);
			origWidth = Math.Min(origWidth + 2, texture.width - xStart);
			origHeight = Math.Min(origHeight + 2, texture.height - yStart);

			// GetPixels copies the region as it is now; this copy is what RestorePixels and the
			// blending path later read back through GetPixel.
			Color[] tempColors = texture.GetPixels(xStart, yStart, origWidth, origHeight);
			lp.SetOrigPixels(xStart, yStart, origWidth, origHeight, tempColors);
			logoPlacements.Add(refHash, lp);
		}
	}
	/// <summary>
	/// Restores modified regions to their original pixels.
	/// </summary>
	private void RestorePixels()
	{
		// Each placement's saved rectangle is written back texel by texel at its own offset; where
		// saved rectangles overlap, the one visited later wins.
		foreach (KeyValuePair<int, LogoPlacement> kvp in logoPlacements)
		{
			LogoPlacement lp = kvp.Value;
			int origWidth = lp.Width();
			int origHeight = lp.Height();
			int xStart = lp.OffsetX();
			int yStart = lp.OffsetY();

			for (int row = 0, texy = yStart; row < origHeight; row++, texy++)
			{
				for (int col = 0, texx = xStart; col < origWidth; col++, texx++)
				{
					// GetPixel returns the texel that Attach saved at these texture coordinates.
					Color c = lp.GetPixel(texx, texy);
					texture.SetPixel(texx, texy, c);
				}
			}
		}
		// One upload after all placements, with mipmaps rebuilt so the smaller levels also lose
		// the ad.
		texture.Apply(true);
		// Emptying the map means placements must be attached again before a later update can draw
		// into this texture.
		logoPlacements.Clear();
	}

	/// <summary>
	/// Updates all subregions of the object's texture, performing data transformations.
	/// </summary>
	/// <remarks>
	/// This performs an alpha-over blend on each channel (texture/image) tied to this object with the media.
	/// For each pixel in the destination rectangle, we calculate the appropriate read location within the media.
	/// </remarks>
	/// <param name="channelName">Name of the channel to update.</param>
	/// <param name="channelInfo">Reference to an EvmevoChannelInfo object.</param>
	public static void UpdateSubtextures(string channelName, EvmevoChannelInfo channelInfo)
	{
		// Every tracked texture is scanned because any of them may hold placements for this
		// channel; the entry key is not compared with channelName here.
		foreach (KeyValuePair<string, ModifiedTextureInfo> pair in modifiedTextures)
		{
			// Set only when a placement matches, so textures with nothing to draw are not uploaded
			// again.
			Texture2D tex = null;

			foreach (KeyValuePair<int, LogoPlacement> kvp in pair.Value.logoPlacements)
			{
				LogoPlacement lp = kvp.Value;
				// Disabled placements and those of other channels are skipped, leaving their
				// pixels as they are.
				if (lp.enabled && lp.ChannelName() == channelName)
				{
					tex = pair.Value.texture;
					// Flips are carried as a step sign: -1 makes the draw loops walk the texture
					// backwards along that axis while the media is still read forwards.
					int multX = lp.FlipX() ? -1 : +1;
					int multY = lp.FlipY() ? -1 : +1;
					// Unswapped footprint; the 90 and 270 degree paths swap the axes when they
					// write, not here.
					int placementWidth = (int)(lp.size.x * tex.width);
					int placementHeight = (int)(lp.size.y * tex.height);

					//detect shrink to fit and calculate blend area
					float newAR = (float)channelInfo.width / (float)channelInfo.height;
					// Shrink to fit compares the media's aspect ratio with the footprint's and
					// keeps the whole media visible by narrowing one side of the blend area and
					// centring it.
					float origAR = (float)placementWidth / (float)placementHeight;
					int blendWidth = placementWidth;
					int blendHeight = placementHeight;
					int blendStartX = 0;
					int blendStartY = 0;
					// Without shrinking, the blend area is the whole footprint and the media is
					// stretched to fill it.
					if (lp.Shrinks())
					{
						if (newAR != origAR)
						{
							// Media wider than the footprint keeps the full width and gets a
							// shorter height. With 640x360 media (about 1.778) in a 200x200
							// footprint, blendHeight = (int)(200 / 1.778) = 112 and blendStartY =
							// (200 - 112) / 2 = 44, so rows 44 to 155 get media.
							if (newAR > origAR)
							{
								blendHeight = (int)(placementWidth / newAR);
								blendStartY = (placementHeight - blendHeight) / 2;
							}
							else
							{
								// Media taller than the footprint keeps the full height and gets a
								// narrower width, centred horizontally the same way.
								blendWidth = (int)(placementHeight * newAR);
								blendStartX = (placementWidth - blendWidth) / 2;
							}
						}
					}
					// Exclusive ends of the blend area in footprint coordinates, tested as col <
					// pastEndX and row < pastEndY.
					int pastEndX = blendStartX + blendWidth;
					int pastEndY = blendStartY + blendHeight;
					// Sizes minus one let the draw loops map the first and last blend texels
					// exactly onto the first and last media texels.
					int channelWidthMinus1 = channelInfo.width - 1;
					int channelHeightMinus1 = channelInfo.height - 1;
					int blendWidthMinus1 = blendWidth - 1;
					int blendHeightMinus1 = blendHeight - 1;

					// calculate the rest of this stuff inside these two functions
					bool colorblend = channelInfo.PublicData.AllowsLogos;
					// The channel's logo setting picks the path: without it, media texels are
					// copied opaquely; with it, they are tinted and alpha-blended over the saved
					// original pixels.
					if (colorblend)
					{
						UpdateSubtextureWithColorblend(lp, channelInfo, tex, multX, multY, placementWidth, placementHeight,
							blendStartX, blendStartY, pastEndX, pastEndY,
							channelWidthMinus1, channelHeightMinus1, blendWidthMinus1, blendHeightMinus1);
					}
					else
					{
						UpdateSubtextureWithoutColorblend(lp, channelInfo, tex, multX, multY, placementWidth, placementHeight,
							blendStartX, blendStartY, pastEndX, pastEndY,
							channelWidthMinus1, channelHeightMinus1, blendWidthMinus1, blendHeightMinus1);
					}
				}
			}
			// One upload per texture after all its matching placements, with mipmaps rebuilt.
			if (tex != null) tex.Apply(true);
		}
	}


	/// <summary>
	/// Updates the sub-region of the texture attached to the logo/sprite, performing data transformations.
	/// </summary>
	/// <remarks>
	/// The data transformation that replaces the pixel data is called here. So the logic to read/replace pixel data is broken.
	/// </remarks>
	/// <param name="lp">LogoPlacement object.</param>
	/// <param name="channelInfo">Reference to an EvmevoChannelInfo object.</param>
	/// <param name="tex">Texture2D to modify.</param>
	/// <param name="multX">-1 if flipping horizontally, otherwise +1.</param>
	/// <param name="multY">-1 if flipping vertically, otherwise +1.</param>
	/// <param name="placementWidth">Width (in pixels) of the sprite.</param>
	/// <param name="placementHeight">Height (in pixels) of the sprite.</param>
	/// <param name="blendStartX">pixel offset of the left boundary/edge of the new (blended) area.</param>
	/// <param name="blendStartY">pixel offset of the bottom boundary/edge of the new (blended) area.</param>
	/// <param name="pastEndX">pixel offset past the right boundary/edge of the new (blended) area.</param>
	/// <param name="pastEndY">pixel offset past the top boundary/edge of the new (blended) area.</param>
	/// <param name="channelWidthMinus1">The size in pixels (column) of the texture(channel), 1-based.</param>
	/// <param name="channelHeightMinus1">The size in pixels (row) of the texture(channel), 1-based.</param>
	/// <param name="blendWidthMinus1">The size in pixels (column) of the new (blended) area in the texture, 1-based.</param>
	/// <param name="blendHeightMinus1">The size in pixels (row) of the new (blended) area in the texture, 1-based.</param>
	private unsafe static void UpdateSubtextureWithoutColorblend(LogoPlacement lp,
		EvmevoChannelInfo channelInfo, Texture2D tex, int multX, int multY,
		int placementWidth, int placementHeight, int blendStartX, int blendStartY, int pastEndX, int pastEndY,
		int channelWidthMinus1, int channelHeightMinus1, int blendWidthMinus1, int blendHeightMinus1)
	{
		// The four supported angles are compared exactly; any other angle draws nothing.
		if (lp.Angle == 0.0)
		{
			// Start at the footprint's edge on the side the step moves away from: with a flip,
			// multX is -1, so the walk starts on the right half and moves left.
			int xStart = (int)(lp.position.x * (tex.width - 1)) - multX * (placementWidth / 2);
			int yStart = (int)(lp.position.y * (tex.height - 1)) - multY * (placementHeight / 2);

			// row and col count through the footprint, while texy and texx follow in texture space
			// by the step signs; texels outside the texture are skipped, not clamped.
			for (int row = 0, texy = yStart; row < placementHeight; row++, texy += multY)
			{
				bool insideBlendRow = (row >= blendStartY && row < pastEndY);
				if (texy >= 0 && texy < tex.height)
				{
					// Media row offset for this footprint row. Multiplying before the integer
					// division maps blend row 0 to media row 0 and the last blend row to the last
					// media row: with blendHeightMinus1 at 111 and 360 media rows, row 44 + 111
					// gives 111 * 359 / 111 = 359. Rows outside the blend area give unused
					// offsets, since insideLogo gates the read.
					int channelRowLoc = (row - blendStartY) * channelHeightMinus1 / blendHeightMinus1 * channelInfo.width;
					for (int col = 0, texx = xStart; col < placementWidth; col++, texx += multX)
					{
						if (texx >= 0 && texx < tex.width)
						{
							bool insideLogo = (insideBlendRow && col >= blendStartX && col < pastEndX);
							if (insideLogo)
							{
								// Same scaling across columns; the sum indexes the media's
								// row-major buffer of Color32 values.
								int channelColLoc = (col - blendStartX) * channelWidthMinus1 / blendWidthMinus1;
								// The Color32 to Color conversion scales each byte to the 0 to 1
								// range. The media texel replaces the texture texel outright,
								// alpha included, and footprint texels outside the blend area keep
								// whatever they already hold.
								Color c = channelInfo.rawColorBuffer[channelRowLoc + channelColLoc];
								tex.SetPixel(texx, texy, c);
							}
						}
					}
				}
			}
		}
		else if (lp.Angle == 90.0)
		{
			// Quarter turn: the position components trade places and every write below swaps texx
			// and texy, transposing the footprint onto the texture.
			int xStart = (int)(lp.position.y * (tex.width - 1)) - multX * (placementWidth / 2);
			int yStart = (int)(lp.position.x * (tex.height - 1)) - multY * (placementHeight / 2);

			for (int row = 0, texy = yStart; row < placementHeight; row++, texy += multY)
			{
				bool insideBlendRow = (row >= blendStartY && row < pastEndY);
				if (texy >= 0 && texy < tex.height)
				{
					// Media rows are read from the bottom up; combined with the transposed write,
					// this turns the image rather than mirroring it across the diagonal.
					int channelRowLoc = (blendHeightMinus1 - (row - blendStartY)) * channelHeightMinus1 / blendHeightMinus1 * channelInfo.width;
					for (int col = 0, texx = xStart; col < placementWidth; col++, texx += multX)
					{
						if (texx >= 0 && texx < tex.width)
						{
							bool insideLogo = (insideBlendRow && col >= blendStartX && col < pastEndX);
							if (insideLogo)
							{
								int channelColLoc = (col - blendStartX) * channelWidthMinus1 / blendWidthMinus1;
								Color c = channelInfo.rawColorBuffer[channelRowLoc + channelColLoc];
								// Coordinates are swapped on write, so texx selects the texture
								// row and texy the column.
								tex.SetPixel(texy, texx, c);
							}
						}
					}
				}
			}
		}
		else if (lp.Angle == 180.0)
		{
			// Half turn: start at the opposite edge (position plus half) and step backwards on
			// both axes, so the media appears upside down and reversed; a flip sign reverses that
			// direction again.
			int xStart = (int)(lp.position.x * (tex.width - 1)) + multX * (placementWidth / 2);
			int yStart = (int)(lp.position.y * (tex.height - 1)) + multY * (placementHeight / 2);

			for (int row = 0, texy = yStart; row < placementHeight; row++, texy -= multY)
			{
				bool insideBlendRow = (row >= blendStartY && row < pastEndY);
				if (texy >= 0 && texy < tex.height)
				{
					int channelRowLoc = (row - blendStartY) * channelHeightMinus1 / blendHeightMinus1 * channelInfo.width;
					for (int col = 0, texx = xStart; col < placementWidth; col++, texx -= multX)
					{
						if (texx >= 0 && texx < tex.width)
						{
							bool insideLogo = (insideBlendRow && col >= blendStartX && col < pastEndX);
							if (insideLogo)
							{
								int channelColLoc = (col - blendStartX) * channelWidthMinus1 / blendWidthMinus1;
								Color c = channelInfo.rawColorBuffer[channelRowLoc + channelColLoc];
								tex.SetPixel(texx, texy, c);
							}
						}
					}
				}
			}
		}
		else if (lp.Angle == 270.0)
		{
			// Three-quarter turn: the quarter turn's transpose and bottom-up row reading combined
			// with the half turn's backward walk.
			int xStart = (int)(lp.position.y * (tex.width - 1)) + multX * (placementWidth / 2);
			int yStart = (int)(lp.position.x * (tex.height - 1)) + multY * (placementHeight / 2);

			for (int row = 0, texy = yStart; row < placementHeight; row++, texy -= multY)
			{
				bool insideBlendRow = (row >= blendStartY && row < pastEndY);
				if (texy >= 0 && texy < tex.height)
				{
					int channelRowLoc = (blendHeightMinus1 - (row - blendStartY)) * channelHeightMinus1 / blendHeightMinus1 * channelInfo.width;
					for (int col = 0, texx = xStart; col < placementWidth; col++, texx -= multX)
					{
						if (texx >= 0 && texx < tex.width)
						{
							bool insideLogo = (insideBlendRow && col >= blendStartX && col < pastEndX);
							if (insideLogo)
							{
								int channelColLoc = (col - blendStartX) * channelWidthMinus1 / blendWidthMinus1;
								Color c = channelInfo.rawColorBuffer[channelRowLoc + channelColLoc];
								tex.SetPixel(texy, texx, c);
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Updates the sub-region of the texture attached to the logo/sprite, performing data transformations.
	/// </summary>
	/// <remarks>
	/// The data transformation that replaces the pixel data is called here. So the logic to read/replace pixel data is broken.
	/// </remarks>
	/// <param name="lp">LogoPlacement object.</param>
	/// <param name="channelInfo">Reference to an EvmevoChannelInfo object.</param>
	/// <param name="tex">Texture2D to modify.</param>
	/// <param name="multX">-1 if flipping horizontally, otherwise +1.</param>
	/// <param name="multY">-1 if flipping vertically, otherwise +1.</param>
	/// <param name="placementWidth">Width (in pixels) of the sprite.</param>
	/// <param name="placementHeight">Height (in pixels) of the sprite.</param>
	/// <param name="blendStartX">pixel offset of the left boundary/edge of the new (blended) area.</param>
	/// <param name="blendStartY">pixel offset of the bottom boundary/edge of the new (blended) area.</param>
	/// <param name="pastEndX">pixel offset past the right boundary/edge of the new (blended) area.</param>
	/// <param name="pastEndY">pixel offset past the top boundary/edge of the new (blended) area.</param>
	/// <param name="channelWidthMinus1">The size in pixels (column) of the texture(channel), 1-based.</param>
	/// <param name="channelHeightMinus1">The size in pixels (row) of the texture(channel), 1-based.</param>
	/// <param name="blendWidthMinus1">The size in pixels (column) of the new (blended) area in the texture, 1-based.</param>
	/// <param name="blendHeightMinus1">The size in pixels (row) of the new (blended) area in the texture, 1-based.</param>
	private unsafe static void UpdateSubtextureWithColorblend(LogoPlacement lp,
		EvmevoChannelInfo channelInfo, Texture2D tex, int multX, int multY,
		int placementWidth, int placementHeight, int blendStartX, int blendStartY, int pastEndX, int pastEndY,
		int channelWidthMinus1, int channelHeightMinus1, int blendWidthMinus1, int blendHeightMinus1)
	{
		// Tinting is on whenever tintColor is not fully transparent black; the media then supplies
		// only coverage and the tint supplies the colour.
		bool tint = lp.tintColor != Color.clear;
		// Only the first media texel is sampled; its colour decides for the whole frame whether
		// coverage is inverted below.
		Color32 c0 = channelInfo.rawColorBuffer[0];
		// Check for black which sometimes (but not always) indicates an empty buffer
		bool isBlack = ((c0.r | c0.g | c0.b) == 0);
		// If there is an alpha channel, but it's not properly indicated by the texture plugin
		// then we have to assume that if it doesn't have full opacity, we need to have it tracked.
		// Technically we can't know the opacity without an alpha channel either - but we make an
		// assumption that is is fully opaque.
		bool hasAlpha = true;
		// When tinting non-black media whose channel reports an active alpha channel, coverage
		// comes from the media's alpha; in every other case it comes from the media's luminance.
		if (tint && !isBlack && channelInfo.HasActiveAlphaChannel())
		{
			hasAlpha = false;
		}
		if (lp.Angle == 0.0)
		{
			int xStart = (int)(lp.position.x * (tex.width - 1)) - multX * (placementWidth / 2);
			int yStart = (int)(lp.position.y * (tex.height - 1)) - multY * (placementHeight / 2);

			for (int row = 0, texy = yStart; row < placementHeight; row++, texy += multY)
			{
				bool insideBlendRow = (row >= blendStartY && row < pastEndY);
				if (texy >= 0 && texy < tex.height)
				{
					int channelRowLoc = (row - blendStartY) * channelHeightMinus1 / blendHeightMinus1 * channelInfo.width;
					for (int col = 0, texx = xStart; col < placementWidth; col++, texx += multX)
					{
						if (texx >= 0 && texx < tex.width)
						{
							// The background comes from the saved original through lp.GetPixel
							// rather than from the texture, so repeated updates blend each new
							// frame over the untouched pixels instead of piling onto earlier
							// frames.
							Color currentColor = lp.GetPixel(texx, texy);
							bool insideLogo = (insideBlendRow && col >= blendStartX && col < pastEndX);
							if (insideLogo)
							{
								int channelColLoc = (col - blendStartX) * channelWidthMinus1 / blendWidthMinus1;
								Color c = channelInfo.rawColorBuffer[channelRowLoc + channelColLoc];
								if (tint)
								{
									float luma = 1.0f;
									// calculate luminance for monochrome images: note that with the 'isBlack' logic, this path is unlikely to be taken.
									// This is because luminance is always 0.0 in this mode, thus the texture will always be calculated fully transparent.
									// but we allow it to function in case stuff changes down the road.
									if (hasAlpha)
									{
										// Weighted luminance of the media texel; for example pure
										// white gives 1 and pure red about 0.21.
										luma = 0.2126f * c.r + 0.7152f * c.g + 0.0722f * c.b;
									}
									else
									{
										luma = c.a;
									}
									// For media whose first texel is black, coverage is inverted
									// so dark areas become the opaque parts of the tint.
									if (isBlack) luma = 1.0f - luma;
									c.r = lp.tintColor.r;
									c.g = lp.tintColor.g;
									c.b = lp.tintColor.b;
									c.a = luma;
								}
								// "alpha over" blend
								if (c.a == 1.0f) // if alpha == 1, it blocks the background entirely (don't read the background pixel value at all)
								{
									// Fully opaque: take the media or tint colour but keep the
									// background's alpha, so the texture's own transparency is
									// unchanged.
									c.a = currentColor.a;
									currentColor = c;

								}
								else if (c.a == 0.0f) // if alpha == 0 background remains completely unchanged (don't read or write)
								{
								}
								else // alpha blend: read background and alpha blend with background
								{
									float oneMinusAlpha = 1.0f - c.a;
									// Alpha-over on colour only: with c.a 0.25, c.r 1 and
									// background r 0.2, the result is 0.25 + 0.15 = 0.4; the
									// background alpha is kept.
									currentColor.r = c.r * c.a + currentColor.r * oneMinusAlpha;
									currentColor.g = c.g * c.a + currentColor.g * oneMinusAlpha;
									currentColor.b = c.b * c.a + currentColor.b * oneMinusAlpha;
								}
							}
							// Every in-range footprint texel is written, including those outside
							// the blend area and those with zero coverage, which get the saved
							// original back; this clears what an earlier frame left there, such as
							// the bands beside shrunk media.
							tex.SetPixel(texx, texy, currentColor);
						}
					}
				}
			}
		}
		else if (lp.Angle == 90.0)
		{
			int xStart = (int)(lp.position.y * (tex.width - 1)) - multX * (placementWidth / 2);
			int yStart = (int)(lp.position.x * (tex.height - 1)) - multY * (placementHeight / 2);

			for (int row = 0, texy = yStart; row < placementHeight; row++, texy += multY)
			{
				bool insideBlendRow = (row >= blendStartY && row < pastEndY);
				if (texy >= 0 && texy < tex.height)
				{
					int channelRowLoc = (blendHeightMinus1 - (row - blendStartY)) * channelHeightMinus1 / blendHeightMinus1 * channelInfo.width;
					for (int col = 0, texx = xStart; col < placementWidth; col++, texx += multX)
					{
						if (texx >= 0 && texx < tex.width)
						{
							// The saved original is read with the same swapped coordinates as the
							// write below, so background and destination stay the same texel.
							Color currentColor = lp.GetPixel(texy, texx);
							bool insideLogo = (insideBlendRow && col >= blendStartX && col < pastEndX);
							if (insideLogo)
							{
								int channelColLoc = (col - blendStartX) * channelWidthMinus1 / blendWidthMinus1;
								Color c = channelInfo.rawColorBuffer[channelRowLoc + channelColLoc];
								if (tint)
								{
									float luma = 1.0f;
									// same deal as above
									if (hasAlpha)
									{
										luma = 0.2126f * c.r + 0.7152f * c.g + 0.0722f * c.b;
									}
									else
									{
										luma = c.a;
									}
									if (isBlack) luma = 1.0f - luma;
									c.r = lp.tintColor.r;
									c.g = lp.tintColor.g;
									c.b = lp.tintColor.b;
									c.a = luma;
								}
								if (c.a == 1.0f) // if alpha == 1, it blocks the background entirely (don't read the background pixel value at all)
								{
									c.a = currentColor.a;
									currentColor = c;

								}
								else if (c.a == 0.0f) // if alpha == 0 background remains completely unchanged (don't read or write)
								{
								}
								else // alpha blend: read background and alpha blend with background
								{
									float oneMinusAlpha = 1.0f - c.a;
									currentColor.r = c.r * c.a + currentColor.r * oneMinusAlpha;
									currentColor.g = c.g * c.a + currentColor.g * oneMinusAlpha;
									currentColor.b = c.b * c.a + currentColor.b * oneMinusAlpha;
								}
							}
							tex.SetPixel(texy, texx, currentColor);
						}
					}
				}
			}
		}
		else if (lp.Angle == 180.0)
		{
			int xStart = (int)(lp.position.x * (tex.width - 1)) + multX * (placementWidth / 2);
			int yStart = (int)(lp.position.y * (tex.height - 1)) + multY * (placementHeight / 2);

			for (int row = 0, texy = yStart; row < placementHeight; row++, texy -= multY)
			{
				bool insideBlendRow = (row >= blendStartY && row < pastEndY);
				if (texy >= 0 && texy < tex.height)
				{
					int channelRowLoc = (row - blendStartY) * channelHeightMinus1 / blendHeightMinus1 * channelInfo.width;
					for (int col = 0, texx = xStart; col < placementWidth; col++, texx -= multX)
					{
						if (texx >= 0 && texx < tex.width)
						{
							Color currentColor = lp.GetPixel(texx, texy);
							bool insideLogo = (insideBlendRow && col >= blendStartX && col < pastEndX);
							if (insideLogo)
							{
								int channelColLoc = (col - blendStartX) * channelWidthMinus1 / blendWidthMinus1;
								Color c = channelInfo.rawColorBuffer[channelRowLoc + channelColLoc];
								if (tint)
								{
									float luma = 1.0f;
									// same deal as above
									if (hasAlpha)
									{
										luma = 0.2126f * c.r + 0.7152f * c.g + 0.0722f * c.b;
									}
									else
									{
										luma = c.a;
									}
									if (isBlack) luma = 1.0f - luma;
									c.r = lp.tintColor.r;
									c.g = lp.tintColor.g;
									c.b = lp.tintColor.b;
									c.a = luma;
								}
								if (c.a == 1.0f) // if alpha == 1, it blocks the background entirely (don't read the background pixel value at all)
								{
									c.a = currentColor.a;
									currentColor = c;

								}
								else if (c.a == 0.0f) // if alpha == 0 background remains completely unchanged (don't read or write)
								{
								}
								else // alpha blend: read background and alpha blend with background
								{
									float oneMinusAlpha = 1.0f - c.a;
									currentColor.r = c.r * c.a + currentColor.r * oneMinusAlpha;
									currentColor.g = c.g * c.a + currentColor.g * oneMinusAlpha;
									currentColor.b = c.b * c.a + currentColor.b * oneMinusAlpha;
								}
							}
							tex.SetPixel(texx, texy, currentColor);
						}
					}
				}
			}
		}
		else if (lp.Angle == 270.0)
		{
			int xStart = (int)(lp.position.y * (tex.width - 1)) + multX * (placementWidth / 2);
			int yStart = (int)(lp.position.x * (tex.height - 1)) + multY * (placementHeight / 2);

			for (int row = 0, texy = yStart; row < placementHeight; row++, texy -= multY)
			{
				bool insideBlendRow = (row >= blendStartY && row < pastEndY);
				if (texy >= 0 && texy < tex.height)
				{
					int channelRowLoc = (blendHeightMinus1 - (row - blendStartY)) * channelHeightMinus1 / blendHeightMinus1 * channelInfo.width;
					for (int col = 0, texx = xStart; col < placementWidth; col++, texx -= multX)
					{
						if (texx >= 0 && texx < tex.width)
						{
							Color currentColor = lp.GetPixel(texy, texx);
							bool insideLogo = (insideBlendRow && col >= blendStartX && col < pastEndX);
							if (insideLogo)
							{
								int channelColLoc = (col - blendStartX) * channelWidthMinus1 / blendWidthMinus1;
								Color c = channelInfo.rawColorBuffer[channelRowLoc + channelColLoc];
								if (tint)
								{
									float luma = 1.0f;
									// same deal as above
									if (hasAlpha)
									{
										luma = 0.2126f * c.r + 0.7152f * c.g + 0.0722f * c.b;
									}
									else
									{
										luma = c.a;
									}
									if (isBlack) luma = 1.0f - luma;
									c.r = lp.tintColor.r;
									c.g = lp.tintColor.g;
									c.b = lp.tintColor.b;
									c.a = luma;
								}
								if (c.a == 1.0f) // if alpha == 1, it blocks the background entirely (don't read the background pixel value at all)
								{
									c.a = currentColor.a;
									currentColor = c;

								}
								else if (c.a == 0.0f) // if alpha == 0 background remains completely unchanged (don't read or write)
								{
								}
								else // alpha blend: read background and alpha blend with background
								{
									float oneMinusAlpha = 1.0f - c.a;
									currentColor.r = c.r * c.a + currentColor.r * oneMinusAlpha;
									currentColor.g = c.g * c.a + currentColor.g * oneMinusAlpha;
									currentColor.b = c.b * c.a + currentColor.b * oneMinusAlpha;
								}
							}
							tex.SetPixel(texy, texx, currentColor);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Creates a new texture based on an original texture or returns a reference to the existing modified texture.
	/// </summary>
	/// <param name="origTexture">Original target texture the game object renderer or brush component uses.</param>
	/// <param name="takeOverOriginalTexture">
	/// If true, the modified texture will take over and modify the original texture.
	/// The reference (and property) of the original texture will be taken out of the game object.
	/// </param>
	/// <param name="channelName">Name of the channel tied to the new texture.</param>
	/// <returns>A reference to a ModifiedTextureInfo object or null if a new texture could not be created.</returns>
	public static ModifiedTextureInfo CreateFromTextureOrGet(Texture origTexture, bool takeOverOriginalTexture, string channelName)
	{
		ModifiedTextureInfo mtinfo;
		// Entries are keyed by channel name, so every caller for one channel shares a single
		// texture and one set of saved pixels, whatever origTexture is passed later.
		if (Has(channelName))
		{
			mtinfo = modifiedTextures[channelName];
		}
		else
		{
			mtinfo = new ModifiedTextureInfo();

			Texture2D orig2D = origTexture as Texture2D;
			// An RGBA32 Texture2D is modified in place when takeover is requested; any other
			// format, or no takeover, gets a copy.
			if (takeOverOriginalTexture && orig2D.format == TextureFormat.RGBA32)
			{
				mtinfo.texture = orig2D;
			}
			else
			{
				EvmevoDebug.LogWarning("Channel: " + channelName + ", format: " + orig2D.format + ", mipmaps: " + orig2D.mipmapCount 
					+ " -- It is best to set modifyiable textures to RGBA32, it avoids a memory copy operation to create a fast workable texture");
				// The copy is ARGB32 at the original size and gets mipmaps only when the original
				// has more than one level.
				mtinfo.texture = new Texture2D(origTexture.width, origTexture.height, TextureFormat.ARGB32, orig2D.mipmapCount > 1);
				try
				{
					// GetPixels32 and SetPixels32 carry the top level across, and Apply uploads it
					// before any placement draws.
					mtinfo.texture.SetPixels32(orig2D.GetPixels32());
					mtinfo.texture.Apply();
				}
				catch (Exception ex)
				{
					EvmevoDebug.LogError(ex.Message);
					// we don't want any possibility of not restoring the original pixels, so just disable the channel.
					GameObject.Destroy(mtinfo.texture);
					mtinfo.texture = null;
				}
			}
			// Only a usable texture is registered; on failure the method returns null and no
			// reference is counted.
			if (mtinfo.texture != null)
				modifiedTextures.Add(channelName, mtinfo);
			else
				mtinfo = null;
		}
		// Both a new and a reused entry gain one reference, so each successful call needs a
		// matching Release.
		if (mtinfo != null) mtinfo.refCount++;
		return mtinfo;
	}

	/// <summary>
	/// Determine whether a ModifiedTextureInfo object exists.
	/// </summary>
	/// <param name="name">Name of the texture objeect to search for.</param>
	/// <returns>True if it exists, false otherwise.</returns>
	public static bool Has(string name)
	{
		return modifiedTextures.ContainsKey(name);
	}
	/// <summary>
	/// Reduce the reference count of a ModifiedTextureInfo object by 1. If count is 0, restore pixels.
	/// </summary>
	/// <param name="name">Name of the texture objeect to search for.</param>
	public static void Release(string name)
	{
		// Unknown names are ignored, so an extra Release does nothing.
		if (modifiedTextures.ContainsKey(name))
		{
			ModifiedTextureInfo mtinfo = modifiedTextures[name];
			// Only the last Release restores the saved pixels and drops the entry; earlier ones
			// just lower the count.
			if (--mtinfo.refCount == 0)
			{
				mtinfo.RestorePixels();
				modifiedTextures.Remove(name);
			}
		}
	}
}
}
