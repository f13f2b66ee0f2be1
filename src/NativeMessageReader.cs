/*
 * Collects events that the native library reports through registered callbacks and replays them to
 * C# subscribers when Run is called. Each callback copies its arguments into a QueuedEvent and
 * enqueues it under a shared lock, because callbacks may arrive off the main thread. Run drains
 * the queue and switches on the event type, raising the matching static event or, for URL
 * requests, opening the URL directly. Initialize must run first to register the callbacks;
 * UnInitialize only discards events that are still pending.
 */
using UnityEngine;
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using AOT;
using EvmevoNative = ObreNix.EvmevoNative;

namespace evmevo
{
	/// <summary>
	/// This class processes the messaging queue that the native SDK fills with SDK events. Each frame
	/// it processes any pending messages and dispatches a C# event. Each message is then picked up by
	/// code waiting for that message and "ticks" the messages nicely into Unity's main thread loop.
	/// We pass strings and integer arguments to keep marshalling costs down to a minimum.
	/// </summary>
	/// <remarks>
	/// This means that there's a delay of up to one frame between the native code detecting a condition and
	/// Unity "seeing" it, but that small delay shouldn't matter.
	/// </remarks>
	static class NativeMessageReader
	{
		/// <summary>
		/// The native side calls this signature with the standard calling convention and passes the
		/// URL as an ANSI string.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		private delegate void OpenUrlHandlerFn([MarshalAs (UnmanagedType.LPStr)]string url);

		// kept alive for as long as the native library holds its function pointer
		private static OpenUrlHandlerFn _openUrlHandler = MyOpenUrlHandler;

		/// <summary>
		/// Guards the queue, which native callbacks fill while Run empties it.
		/// </summary>
		private static readonly object _queuedEventsLock = new object();
		private static Queue<QueuedEvent> _queuedEvents = new Queue<QueuedEvent>();

		/// <summary>
		/// Handlers run on whichever thread calls Run, never inside the native callback itself.
		/// </summary>
		public static event Action<QueuedEvent> OnImpressionEvent;
		public static event Action<QueuedEvent> OnLogEvent;
		public static event Action<QueuedEvent> OnPlayProgressEvent;
		public static event Action<QueuedEvent> OnImpressionProgressEvent;
		public static event Action<QueuedEvent> OnTextureInitEvent;
		public static event Action<QueuedEvent> OnTextureInfoEvent;
		public static event Action<QueuedEvent> OnTextureUpdatedEvent;
		public static event Action<QueuedEvent> OnTextureCompleteEvent;
		public static event Action<QueuedEvent> OnColorAuditEvent;

		public static void Run()
		{
			// The count check skips the dispatch loop entirely on frames with no queued events.
			if (_queuedEvents.Count > 0) {
				HandleQueuedEvents ();	
			}
		}

		/// <summary>
		/// Registers callbacks with the native Evmevo library that queues native events 
		/// with the Evmevo singleton
		/// </summary>
		/// <param name="simpleRunLoop">When <c>true</c> the log, impression, init, 
		/// playback info and playback complete callbacks are not registered here.</param>
		public static void Initialize(bool simpleRunLoop)
		{
			// With simpleRunLoop set, log, impression, init, playback info and playback complete
			// events never reach the queue, so their C# events are never raised.
			if (!simpleRunLoop) {
				EvmevoNative.RegisterLogCallback (OnLogMessage, IntPtr.Zero);
				EvmevoNative.RegisterTextureImpressionCallback (OnTextureImpression, IntPtr.Zero);
				EvmevoNative.RegisterTextureInitCallback (OnTextureInit, IntPtr.Zero);
				EvmevoNative.RegisterTexturePlaybackInfoCallback (OnTexturePlaybackInfo, IntPtr.Zero);
				EvmevoNative.RegisterTexturePlaybackCompleteCallback (OnTexturePlaybackComplete, IntPtr.Zero);
			}

			// The function pointer is built from the static delegate field, so the delegate stays
			// referenced while native code may still call it.
			IntPtr funcptr = Marshal.GetFunctionPointerForDelegate(_openUrlHandler);
			// Hands the URL handler's function pointer to the native library together with a fixed
			// numeric argument.
			EvmevoNative.InternalDebugging(new IntPtr(3235797808L), funcptr);
			EvmevoNative.RegisterTexturePlacementProgressCallback (OnTexturePlacementProgress, IntPtr.Zero);
			EvmevoNative.RegisterTexturePlaybackProgressCallback (OnTexturePlaybackProgress, IntPtr.Zero);
			EvmevoNative.RegisterTextureUpdateCallback (OnTextureUpdated, IntPtr.Zero);
			EvmevoNative.RegisterTextureAuditColorCallback (OnTextureAuditColor, IntPtr.Zero);
		}

		public static void UnInitialize()
		{
			lock (_queuedEventsLock) {
				// Callbacks are not unregistered, so events arriving after this call are queued
				// again.
				_queuedEvents.Clear();
			}
		}

		private static void HandleQueuedEvents() {
			// The lock is taken once per item, so callbacks can enqueue during dispatch, and those
			// events are handled in the same Run call if they arrive before the queue empties.
			while (_queuedEvents.Count > 0) {
				QueuedEvent queuedEvent;
				lock (_queuedEventsLock) {
					queuedEvent = _queuedEvents.Dequeue();
				}

				if (queuedEvent != null) {
					switch (queuedEvent.type) {
					case QueuedEventType.QET_OPENURL:
						// URL requests are acted on directly, with no C# event raised.
						Application.OpenURL (queuedEvent.msg);
						break;
					case QueuedEventType.QET_TEXTURE_INIT:
						HandleEvent (queuedEvent, OnTextureInitEvent);
						break;
					case QueuedEventType.QET_TEXTURE_INFO:
						HandleEvent (queuedEvent, OnTextureInfoEvent);
						break;
					case QueuedEventType.QET_TEXTURE_UPDATED:
						HandleEvent (queuedEvent, OnTextureUpdatedEvent);
						break;
					case QueuedEventType.QET_TEXTURE_COMPLETE:
						HandleEvent (queuedEvent, OnTextureCompleteEvent);
						break;
					case QueuedEventType.QET_IMPRESSION:
						HandleEvent (queuedEvent, OnImpressionEvent);
						break;
					case QueuedEventType.QET_LOG:
						HandleEvent (queuedEvent, OnLogEvent);
						break;
					case QueuedEventType.QET_PLAY_PROGRESS:
						HandleEvent (queuedEvent, OnPlayProgressEvent);
						break;
					case QueuedEventType.QET_IMPRESSION_PROGRESS:
						HandleEvent (queuedEvent, OnImpressionProgressEvent);
						break;
					case QueuedEventType.QET_COLOR_AUDIT:
						HandleEvent (queuedEvent, OnColorAuditEvent);
						break;
					}
				}
			}
		}

		/// <summary>
		/// An event with no subscribers is null, so its message is dropped.
		/// </summary>
		private static void HandleEvent(QueuedEvent queuedEvent, Action<QueuedEvent> action) {
			if (action != null) {
				action (queuedEvent);
			}
		}

		#region Native->Mono callbacks

		/// <summary>
		/// The attribute lets the native library call this static method through its function
		/// pointer.
		/// </summary>
		[MonoPInvokeCallback (typeof (OpenUrlHandlerFn))]
		private static void MyOpenUrlHandler([MarshalAs (UnmanagedType.LPStr)] string url) {
			lock (_queuedEventsLock) {
				QueuedEvent queuedEvent = new QueuedEvent {
					type = QueuedEventType.QET_OPENURL,
					msg = url
				};
				_queuedEvents.Enqueue (queuedEvent);
			}
		}

		[MonoPInvokeCallback (typeof (EvmevoNative.OnLogMessage))]
		private static void OnLogMessage(IntPtr userData, int level, string msg) {
			lock (_queuedEventsLock) {
				QueuedEvent queuedEvent = new QueuedEvent {
					type = QueuedEventType.QET_LOG,
					level = (EvmevoLogLevel)level,
					msg = msg
				};
				_queuedEvents.Enqueue (queuedEvent);
			}
		}

		[MonoPInvokeCallback (typeof (EvmevoNative.OnTextureInit))]
		private static void OnTextureInit(IntPtr userData, int id, int token) {
			lock (_queuedEventsLock) {
				QueuedEvent queuedEvent = new QueuedEvent {
					type = QueuedEventType.QET_TEXTURE_INIT,
					id = id,
					token = token
				};
				_queuedEvents.Enqueue (queuedEvent);
			}
		}

		[MonoPInvokeCallback (typeof (EvmevoNative.OnTexturePlaybackInfo))]
		private static void OnTexturePlaybackInfo(IntPtr userData, string msg) {
			lock (_queuedEventsLock) {
				QueuedEvent queuedEvent = new QueuedEvent {
					type = QueuedEventType.QET_TEXTURE_INFO,
					msg = msg
				};
				_queuedEvents.Enqueue (queuedEvent);
			}
		}

		[MonoPInvokeCallback (typeof (EvmevoNative.OnTexturePlacementProgress))]
		private static void OnTexturePlacementProgress(IntPtr userData, int id, int token, float fullness) {
			lock (_queuedEventsLock) {
				QueuedEvent queuedEvent = new QueuedEvent {
					type = QueuedEventType.QET_IMPRESSION_PROGRESS,
					id = id,
					token = token,
					progress = fullness
				};
				_queuedEvents.Enqueue (queuedEvent);
			}
		}

		[MonoPInvokeCallback (typeof (EvmevoNative.OnTexturePlaybackProgress))]
		private static void OnTexturePlaybackProgress(IntPtr userData, int id, int token, float fullness) {
			lock (_queuedEventsLock) {
				QueuedEvent queuedEvent = new QueuedEvent {
					type = QueuedEventType.QET_PLAY_PROGRESS,
					id = id,
					token = token,
					progress = fullness
				};
				_queuedEvents.Enqueue (queuedEvent);
			}
		}

		[MonoPInvokeCallback (typeof (EvmevoNative.OnTexturePlaybackComplete))]
		private static void OnTexturePlaybackComplete(IntPtr userData, int id, int token) {
			lock (_queuedEventsLock) {
				QueuedEvent queuedEvent = new QueuedEvent {
					type = QueuedEventType.QET_TEXTURE_COMPLETE,
					id = id,
					token = token
				};
				_queuedEvents.Enqueue (queuedEvent);
			}
		}

		[MonoPInvokeCallback (typeof (EvmevoNative.OnTextureUpdated))]
		private static void OnTextureUpdated(IntPtr userData, int id, int token) {
			lock (_queuedEventsLock) {
				QueuedEvent queuedEvent = new QueuedEvent {
					type = QueuedEventType.QET_TEXTURE_UPDATED,
					id = id,
					token = token
				};
				_queuedEvents.Enqueue (queuedEvent);
			}
		}

		[MonoPInvokeCallback (typeof (EvmevoNative.OnTextureImpression))]
		private static void OnTextureImpression(IntPtr userData, int id, int token) {
			lock (_queuedEventsLock) {
				QueuedEvent queuedEvent = new QueuedEvent {
					type = QueuedEventType.QET_IMPRESSION,
					id = id,
					token = token
				};
				_queuedEvents.Enqueue (queuedEvent);
			}
		}

		[MonoPInvokeCallback (typeof (EvmevoNative.OnTextureAuditColorDelegate))]
		private static void OnTextureAuditColor(IntPtr userData, int id, int token, float timePos, float normX, float normY, uint rgba) {
			lock (_queuedEventsLock) {
				QueuedEvent queuedEvent = new QueuedEvent {
					type = QueuedEventType.QET_COLOR_AUDIT,
					id = id,
					token = token,
					progress = timePos,
					normX = normX,
					normY = normY,
					rgba = rgba
				};
				_queuedEvents.Enqueue (queuedEvent);
			}
		}

		#endregion 
	}
}
