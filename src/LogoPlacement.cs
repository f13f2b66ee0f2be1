using UnityEngine;

namespace evmevo
{
/// <summary>
/// This class provides placement information for a logo to be overlaid onto an HMD ad.
/// </summary>
	[System.Serializable]
	public class LogoPlacement
	{
	/// <summary>
	/// Determines if this logo is displayed in the ad.
	/// </summary>
		public bool enabled = true;

	/// <summary>
	/// The center offset of the logo, with width and height normalized relative to image size.
	/// </summary>
        public Vector2 position = new Vector2(0.5f, 0.5f);

        /// <summary>
        /// The size of the logo, with width and height normalized relative to image size.
        /// (The aspect ratio of the logo is preserved during loading.)
        /// </summary>
        public Vector2 size = new Vector2(0.3f, 0.3f);

        /// <summary>
        /// The the rotation angle of the logo, in degrees.
        /// </summary>
        public float Angle = 0.0f;

        /// <summary>
        /// Multiply each pixel of the logo by this color
        /// (when the color is not black or transparent, indicating no effect)
        /// </summary>
        public Color tintColor = Color.clear;

        /// <summary>
		/// x offset coordinate in pixels of the flat image region where this logo is displayed.
		/// This field is populated automatically by the bridge, the user should not attempt to
		/// modify or use it.
		/// </summary>
		private int offsetX;

        /// <summary>
        /// y offset coordinate in pixels of the flat image region where this logo is displayed.
        /// This field is populated automatically by the bridge, the user should not attempt to
        /// modify or use it.
        /// </summary>
        private int offsetY;

        /// <summary>
        /// width in pixels of the flat image region where this logo is displayed.
        /// This field is populated automatically by the bridge, the user should not attempt to
        /// modify or use it.
        /// </summary>
        private int width;

        /// <summary>
        /// height in pixels of the flat image region where this logo is displayed.
        /// This field is populated automatically by the bridge, the user should not attempt to
        /// modify or use it.
        /// </summary>
        private int height;

        /// <summary>
        /// The name of the logo texture asset in the Resources folder.
        /// </summary>
        private string channelName;

		private bool flipX;
		private bool flipY;
		private bool shrinkToFitAspectRatio;

        /// <summary>
        /// Is mirrored around y
        /// </summary>
        public bool FlipX()
        {
			return flipX;
        }

        /// <summary>
        /// Is mirrored around x
        /// </summary>
        public bool FlipY()
        {
			return flipY;
        }

        /// <summary>
        /// applyImageShrink is true
        /// </summary>
        public bool Shrinks()
        {
			return shrinkToFitAspectRatio;
        }

        /// <summary>
        /// upper left x (pixel)
        /// </summary>
        public int OffsetX()
        {
			return offsetX;
        }

        /// <summary>
        /// upper left y (pixel)
        /// </summary>
        public int OffsetY()
        {
			return offsetY;
        }

        /// <summary>
        /// width in pixels
        /// </summary>
        public int Width()
        {
			return width;
        }

        /// <summary>
        /// height in pixels
        /// </summary>
        public int Height()
        {
			return height;
        }

		/// <summary>
		/// Hash or name of logo
		/// </summary>
		public int SimplifiedHash(Texture2D tex)
		{
			int w = (int)(size.x * tex.width);
			int h = (int)(size.y * tex.height);
			int a = (int)(position.x * tex.width);
			int b = (int)(position.y * tex.height);
			int hash = (this.channelName).GetHashCode();
			hash = ((hash * 314159) + (int)Angle);
			hash = ((hash * 314159) + a);
			hash = ((hash * 314159) + b);
			hash = ((hash * 314159) + w);
			hash = ((hash * 314159) + h);

			return hash;
		}

		/// <summary>
		/// Logo name as tagged by us
		/// </summary>
		public string ChannelName()
		{
			return( this.channelName );
		}

		public void SetOrigPixels(int x, int y, int w, int h, Color[] cols)
		{
		    offsetX = x;
		    offsetY = y;
		    width = w;
		    height = h;
		    origPixels = cols;
		}

		public void Setup(string name, bool flipx, bool flipy, bool shrink)
		{
			channelName = name;
			
			flipX = flipx;
			flipY = flipy;
			shrinkToFitAspectRatio = shrink;	
		}
		
		public void ApplyFlips(bool X, bool Y)
		{
	    	flipX = X;
	    	flipY = Y;
		}
		
		// These are the original texture data for the unflipped logo, the flip does not affect these
		private Color[] origPixels = null;		
	    public Color GetPixel(int x, int y)
	    {
	    	return origPixels[ (y-offsetY)*width + (x-offsetX) ];
	    }
	}
}
