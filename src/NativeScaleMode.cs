namespace evmevo
{
    /// <summary>
    /// How the media fills its channel, as the native library reports it
    /// </summary>
    internal enum NativeScaleMode
    {
        SHRINK_TO_FIT,
        ZOOM_TO_FILL,
        OVERRIDE_SHRINK,
        OVERRIDE_STRETCH
    }
}
