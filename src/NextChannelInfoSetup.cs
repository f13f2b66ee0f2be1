/*
 * Plain mutable holder of public fields that default to zero, false or null, except IsNew, which
 * starts true.
 */
namespace evmevo
{
    internal class NextChannelInfoSetup
    {
        public int Width = 0;
        public int Height = 0;
        /// <summary>
        /// Not derived from Width and Height; it stays 0 until assigned.
        /// </summary>
        public float AspectRatio = 0.0f;
        public int ScaleMode = 0;
        public bool DecoderHasBuffers = false;
        public bool ShouldSwitchRB = false;
        public bool DecodesAudio = false;
        public bool HasMipmaps = false;
        public bool Clickable = false;
        public float VisibleNormWidth = 0.0f;
        public string Filename = null;
        public int MediaClass = 0;
        public bool FromLogic = false;
        public bool IsNew = true;
    }
}
