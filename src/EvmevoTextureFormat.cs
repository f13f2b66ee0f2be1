/*
 * Declares EvmevoTextureFormat, eight texture format names numbered 0 to 7, AUTOMATIC last.
 */
namespace evmevo
{
    public enum EvmevoTextureFormat
    {
        RGBA8888,
        DXT1,
        RGB565,
        ETC1,
        PVRTC1,
        ETC2_RGB,
        ASTC,
        AUTOMATIC
    }
}
