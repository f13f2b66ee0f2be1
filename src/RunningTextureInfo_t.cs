using UnityEngine;

namespace evmevo
{
    /// <summary>
    /// An internal class that houses the information of the initialized 
    /// texture that is inside a running channel's DOM.
    /// E.G. load_bundle(...)
    /// </summary>
    class RunningTextureInfo_t
    {
        #region Member Variables

        public Texture2D texture;
        public int mediaClass;
        public Color32[] colors;
		public bool evmevoGenerated;

        #endregion

        #region Constructor

		public RunningTextureInfo_t(Texture2D tex, int mc, bool aGenerated)
        {
            texture = tex;
            mediaClass = mc;
            colors = null;
			evmevoGenerated = aGenerated;
        }

        #endregion
    } 
}
