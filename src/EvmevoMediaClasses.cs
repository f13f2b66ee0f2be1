namespace evmevo
{
    /// <summary>
    /// Media class of a playback, as the native library reports it
    /// </summary>
    internal enum EvmevoMediaClasses
    {
        IMAGE = 0,
        VIDEO = 1
    }
}
