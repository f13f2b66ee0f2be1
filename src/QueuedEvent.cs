/*
 * Plain record of one queued event: type, ids, progress, log message, normalized position and
 * colour.
 */
using System;

namespace evmevo
{
	internal class QueuedEvent
	{
	    public QueuedEventType type;
	    public int id;
	    public int token;
	    public float progress;
	    public EvmevoLogLevel level;
	    public String msg;
		public float normX, normY;
		public uint rgba;
	}
}
