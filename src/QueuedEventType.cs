/*
 * Declares the internal QueuedEventType enumeration of ten event kinds, numbered 0 to 9 in
 * declaration order.
 */
namespace evmevo
{
    internal enum QueuedEventType
    {
        QET_IMPRESSION,
        QET_LOG,
        QET_PLAY_PROGRESS,
        QET_IMPRESSION_PROGRESS,
        QET_TEXTURE_INFO,
        QET_TEXTURE_INIT,
        QET_TEXTURE_UPDATED,
        QET_TEXTURE_COMPLETE,
        QET_COLOR_AUDIT,
        QET_OPENURL
    }
}
