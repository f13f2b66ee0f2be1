/*
 * Routes messages from the native layer to public static events and to per-channel state held in
 * EvmevoChannelInfo. Initialize subscribes handlers to LegacyNativeMessageReader, whose messages
 * name a subtype and carry a text or JSON payload, and to NativeMessageReader, whose queued events
 * carry parsed fields. Both paths funnel into the Execute methods, which look up the channel by
 * native id, raise the global event, then the channel's own callback, and update its fields. The
 * playback token stored at init filters out messages that carry another token. UnInitialize
 * detaches the handler set that Initialize attached.
 */
using UnityEngine;
using System;
using EvmevoNative = ObreNix.EvmevoNative;

namespace evmevo
{
    public static class ChannelEventManager
    {
        // Control if SDK methods are to be executed from the default Unity thread or
        // from the background thread, this has greater performance on the main thread
        // but callbacks are difficult to implement, resulting in polling instead.
        static bool _simpleRunLoop = false;

        #region Callback dispatchers

        /// <summary>
        /// Explicit accessors forward to the private delegate fields below, so dispatch code can
        /// null-check and invoke a field directly; every event passes the native channel id.
        /// </summary>
        public static event Action<int> OnChannelEmpty
        {
            add { _OnChannelEmpty += value; }
            remove { _OnChannelEmpty -= value; }
        }
        
        public static event Action<int> OnPlaybackInit
        {
            add { _OnPlaybackInit += value; }
            remove { _OnPlaybackInit -= value; }
        }
        
        public static event Action<int> OnChannelImpression
        {
            add { _OnChannelImpression += value; }
            remove { _OnChannelImpression -= value; }
        }
        
        public static event Action<int> OnPlaybackComplete
        {
            add { _OnPlaybackComplete += value; }
            remove { _OnPlaybackComplete -= value; }
        }
        
        public static event Action<int> OnPlaybackMaximize
        {
            add { _OnPlaybackMaximize += value; }
            remove { _OnPlaybackMaximize -= value; }
        }

        public static event Action<int> OnChannelInterstitialStart
        {
            add { _OnChannelInterstitialStart += value; }
            remove { _OnChannelInterstitialStart -= value; }
        }

        public static event Action<int> OnChannelInterstitialEnd
        {
            add { _OnChannelInterstitialEnd += value; }
            remove { _OnChannelInterstitialEnd -= value; }
        }
        
        /// <summary>
        /// A null field means no subscribers; each dispatcher checks for null before invoking.
        /// </summary>
        static Action<int> _OnChannelEmpty = null;
        static Action<int> _OnPlaybackInit = null;
        static Action<int> _OnChannelImpression = null;
        static Action<int> _OnPlaybackComplete = null;
        static Action<int> _OnPlaybackMaximize = null;
        static Action<int> _OnChannelInterstitialStart = null;
        static Action<int> _OnChannelInterstitialEnd = null;
        
        #endregion

        #region Parsing structures

        /// <summary>
        /// Payload shapes for JSON messages, deserialized through EvmevoJsonUtility; id is looked
        /// up as the native channel id and token is compared with the channel's playbackToken.
        /// </summary>
        [Serializable]
        class PlaybackInit
        {
            public int id = 0;
            public int token = 0;
        }
        
        [Serializable]
        class PlaybackError
        {
            public int id = 0;
            public int token = 0;
        }
        
        [Serializable]
        class ProgressInfo
        {
            public int id = 0;
            public float fullness = 0;
            public int token = 0;
        }
        
        [Serializable]
        class CompleteInfo
        {
            public int id = 0;
            public int token = 0;
        }
        [Serializable]
        class MaximizeInfo
        {
            public int id = 0;
            public int token = 0;
        }
        
        [Serializable]
        class PlaybackInfo
        {
            public int id = 0;
            public int width = 0;
            public int height = 0;
            public float aspectRatio = 1;
            public int scaleMode = 0;
            public bool hasBuffer = false;
            public bool shouldSwitchRB = false;
            public bool audio = false;
            public bool mipmaps = false;
            public bool clickable = true;
            public int token = 0;
            public float visibleNormWidth = 1;
            public string filename = null;
            public string sha256 = null;
            public bool fromLogic = false;
            public int @class = 0; // placement class to track mime/type of asset
        }
        #endregion
        
        #region Event subscribers/unsubscribers

        /// <summary>
        /// Legacy handlers are always attached. The impression, texture init, complete and info
        /// handlers on NativeMessageReader are skipped when simpleRunLoop is true. Texture update,
        /// play progress, impression progress and color audit are attached in both modes. Calling
        /// this twice without UnInitialize attaches every handler twice.
        /// </summary>
        internal static void Initialize(bool simpleRunLoop)
        {
            LegacyNativeMessageReader.OnTextureEvent += OnLegacyTextureEvent;
            LegacyNativeMessageReader.OnInterstitialEvent += OnLegacyInterstitialEvent;
            LegacyNativeMessageReader.OnPlacementEvent += OnLegacyPlacementEvent;

            _simpleRunLoop = simpleRunLoop;
            
            if (!simpleRunLoop)
            {
                NativeMessageReader.OnImpressionEvent += OnImpression;
                NativeMessageReader.OnTextureInitEvent += OnTextureInit;
                NativeMessageReader.OnTextureCompleteEvent += OnTextureComplete;
                NativeMessageReader.OnTextureInfoEvent += OnTextureInfo;
            }
            
            NativeMessageReader.OnTextureUpdatedEvent += OnTextureUpdate;
            NativeMessageReader.OnPlayProgressEvent += OnPlayProgress;
            NativeMessageReader.OnImpressionProgressEvent += OnPlacementProgress;
            NativeMessageReader.OnColorAuditEvent += OnColorAudit;
        }


        /// <summary>
        /// Relies on the flag saved by Initialize, so it must follow that call to remove the
        /// matching set; removing a delegate that was never added does nothing.
        /// </summary>
        internal static void UnInitialize()
        {
            LegacyNativeMessageReader.OnTextureEvent -= OnLegacyTextureEvent;
            LegacyNativeMessageReader.OnInterstitialEvent -= OnLegacyInterstitialEvent;
            LegacyNativeMessageReader.OnPlacementEvent -= OnLegacyPlacementEvent;
            
            if (!_simpleRunLoop)
            {
                NativeMessageReader.OnImpressionEvent -= OnImpression;
                NativeMessageReader.OnTextureInitEvent -= OnTextureInit;
                NativeMessageReader.OnTextureCompleteEvent -= OnTextureComplete;
                NativeMessageReader.OnTextureInfoEvent -= OnTextureInfo;
            }
            
            NativeMessageReader.OnTextureUpdatedEvent -= OnTextureUpdate;
            NativeMessageReader.OnPlayProgressEvent -= OnPlayProgress;
            NativeMessageReader.OnImpressionProgressEvent -= OnPlacementProgress;
            NativeMessageReader.OnColorAuditEvent -= OnColorAudit;
        }
        #endregion


        #region Legacy dispatchers

        /// <summary>
        /// The subtype picks the payload class and the dispatcher. For example, a "progress"
        /// payload parsed to a ProgressInfo with id 3, token 7 and fullness 0.5 becomes
        /// ExecuteOnPlayProgress(3, 7, 0.5). An unknown subtype logs an error and dispatches
        /// nothing.
        /// </summary>
        static void OnLegacyTextureEvent(Message m)
        {
            //Dispatch callback events
            if (m.subtype == "init")
            {
                PlaybackInit playbackInit = (PlaybackInit)EvmevoJsonUtility.JsonDeserializer(typeof(PlaybackInit), m.data);
                ExecuteOnTextureInit(playbackInit.id, playbackInit.token);
            }
            else if (m.subtype == "error")
            {
                PlaybackError playbackError = (PlaybackError) EvmevoJsonUtility.JsonDeserializer(typeof(PlaybackError), m.data);
                ExecuteOnPlaybackError(playbackError.id, playbackError.token);
            }
            else if (m.subtype == "info")
            {
                PlaybackInfo playbackInfo = (PlaybackInfo) EvmevoJsonUtility.JsonDeserializer(typeof(PlaybackInfo), m.data);
                ExecuteOnPlaybackInfo(playbackInfo);
            }
            else if (m.subtype == "progress")
            {
                ProgressInfo progressInfo = (ProgressInfo) EvmevoJsonUtility.JsonDeserializer(typeof(ProgressInfo), m.data);
                ExecuteOnPlayProgress(progressInfo.id, progressInfo.token, progressInfo.fullness);
            }
            else if (m.subtype == "complete")
            {
                CompleteInfo completeInfo = (CompleteInfo) EvmevoJsonUtility.JsonDeserializer(typeof(CompleteInfo), m.data);
                ExecuteOnTextureComplete(completeInfo.id, completeInfo.token);
            }
            else if (m.subtype == "maximize")
            {
                MaximizeInfo maximizeInfo = (MaximizeInfo) EvmevoJsonUtility.JsonDeserializer(typeof(MaximizeInfo), m.data);
                ExecuteOnTextureMaximize(maximizeInfo.id, maximizeInfo.token);
            }
            else
            {
                EvmevoDebug.LogError("Unrecognized Evmevo texture subtype");
            }
        }

        /// <summary>
        /// Interstitial start and stop are raised straight to the public events, with no channel
        /// lookup and no token check.
        /// </summary>
        static void OnLegacyInterstitialEvent(Message m)
        {
            int id;
            // When the parse fails TryParse leaves id at 0, and the event is still raised with
            // that 0.
            int.TryParse(m.data, out id);
            if (m.subtype == "start")
            {
                if (_OnChannelInterstitialStart != null)
                {
                    _OnChannelInterstitialStart(id);
                }
            }
            else if (m.subtype == "stop")
            {
                if (_OnChannelInterstitialEnd != null)
                {
                    _OnChannelInterstitialEnd(id);
                }
            }
            else
            {
                EvmevoDebug.LogError("Unrecognized Evmevo interstitial subtype");
            }
        }

        /// <summary>
        /// Impression and empty messages carry the bare channel id as text; progress carries a
        /// ProgressInfo whose token is ignored.
        /// </summary>
        static void OnLegacyPlacementEvent(Message m)
        {
            if (m.subtype == "impression")
            {
                int id;
                int.TryParse(m.data, out id);
                ExecuteOnPlacementImpression(id);
            }
            else if (m.subtype == "empty")
            {
                int id;
                int.TryParse(m.data, out id);
                ExecuteOnPlacementEmpty(id);
            }
            else if (m.subtype == "progress")
            {
                ProgressInfo progressInfo = (ProgressInfo) EvmevoJsonUtility.JsonDeserializer(typeof(ProgressInfo), m.data);
                ExecuteOnPlacementProgress(progressInfo.id, progressInfo.fullness);
            }
            else
            {
                EvmevoDebug.LogError("Unrecognized Evmevo placement subtype");
            }
        }
        #endregion
        
        
        #region Native dispatchers

        /// <summary>
        /// Queued events arrive with id, token and progress already parsed, so these handlers pass
        /// the fields straight through; only texture info still needs its msg deserialized from
        /// JSON.
        /// </summary>
        static void OnTextureInit(QueuedEvent m)
        {
            ExecuteOnTextureInit(m.id, m.token);
        }
        
        
        static void OnTextureInfo(QueuedEvent m)
        {
            PlaybackInfo playbackInfo = (PlaybackInfo) EvmevoJsonUtility.JsonDeserializer( typeof(PlaybackInfo), m.msg );
            ExecuteOnPlaybackInfo(playbackInfo);
        }

        /// <summary>
        /// Raises no event. It only flags that fresh texture data exists, and only when the token
        /// matches the current playback, so updates from a replaced playback are dropped.
        /// </summary>
        static void OnTextureUpdate(QueuedEvent m)
        {
            EvmevoChannelInfo channelInfo = ChannelManager.GetChannelInfoWithNativeID(m.id);
            if (channelInfo != null && m.token == channelInfo.playbackToken)
            {
                channelInfo.textureDataIsNew = true;
            }
        }

        static void OnTextureComplete(QueuedEvent m)
        {
            ExecuteOnTextureComplete(m.id, m.token);
        }

        static void OnImpression(QueuedEvent m)
        {
            ExecuteOnPlacementImpression(m.id);
        }

        // Play progress task
        static void OnPlayProgress(QueuedEvent m)
        {
            ExecuteOnPlayProgress(m.id, m.token, m.progress);
        }

        static void OnPlacementProgress(QueuedEvent m)
        {
            ExecuteOnPlacementProgress(m.id, m.progress);
        }

        /// <summary>
        /// Events for unknown ids are dropped; otherwise the event token, progress value,
        /// normalized coordinates, rgba value and the channel's current playback token all go to
        /// AuditColorUtility.
        /// </summary>
        static void OnColorAudit(QueuedEvent m)
        {
            // Find channel for this color audit event
            EvmevoChannelInfo channelInfo = ChannelManager.GetChannelInfoWithNativeID(m.id);

            // We will perform a color audit on this channel
            if (channelInfo != null)
            {
                // Perform color audit
                AuditColorUtility.OnAuditColorRequest(m.token, m.progress, m.normX, m.normY, m.rgba, channelInfo.playbackToken);
            }
        }
        #endregion


        #region Event dispatchers

        // Execute texture init callbacks
        static void ExecuteOnTextureInit(int id, int token)
        {
            // The global event fires for any id, even one with no registered channel.
            if (_OnPlaybackInit != null)
            {
                _OnPlaybackInit(id);
            }

            EvmevoChannelInfo channelInfo = ChannelManager.GetChannelInfoWithNativeID(id);
            if (channelInfo != null)
            {
                // The channel callback runs before the fields below change, so inside it
                // playbackToken still holds the previous playback's token.
                if (channelInfo.OnPlaybackInit != null)
                {
                    channelInfo.OnPlaybackInit();
                }
                channelInfo.isPlayingDefaultClip = false;
                // The token is adopted without comparison. From here on it is the value that
                // complete, progress, error, maximize, update and info messages are matched
                // against.
                channelInfo.playbackToken = token;
                channelInfo.hasPlaybackInitiated = true;
            }
        }

        // Execute texture complete callbacks
        static void ExecuteOnTextureComplete(int id, int token)
        {
            // The global completion event is raised whatever the token; only the per-channel
            // callback needs a matching token.
            if (_OnPlaybackComplete != null)
            {
                _OnPlaybackComplete(id);
            }
            
            EvmevoChannelInfo channelInfo = ChannelManager.GetChannelInfoWithNativeID(id);
            if (channelInfo != null && channelInfo.playbackToken == token && channelInfo.OnPlaybackComplete != null)
            {
                channelInfo.OnPlaybackComplete();
            }
        }

        // Update texture playback progress
        static void ExecuteOnPlayProgress(int id, int token, float fullness)
        {
            EvmevoChannelInfo channelInfo = ChannelManager.GetChannelInfoWithNativeID(id);
            // Progress carrying a different token is ignored, so a stale playback cannot overwrite
            // PlaybackFullness.
            if (channelInfo != null && channelInfo.playbackToken == token)
            {
                channelInfo.PlaybackFullness = fullness;
            }
        }

        // Update placement impression progress
        static void ExecuteOnPlacementProgress(int id, float fullness)
        {
            // Impression progress has no token check; the latest value for the id wins.
            EvmevoChannelInfo channelInfo = ChannelManager.GetChannelInfoWithNativeID(id);
            if (channelInfo != null)
            {
                channelInfo.ImpressionFullness = fullness;
            }
        }

        // Execute texture impression callbacks
        static void ExecuteOnPlacementImpression(int id)
        {
            if (_OnChannelImpression != null)
            {
                _OnChannelImpression(id);
            }
            
            EvmevoChannelInfo channelInfo = ChannelManager.GetChannelInfoWithNativeID(id);
            if (channelInfo != null)
            {
                // Counted before the callback runs, so the callback sees the incremented total.
                ++channelInfo.TotalImpressions;

                if (channelInfo.OnChannelImpression != null)
                {
                    channelInfo.OnChannelImpression();
                }
            }
        }

        // Execute placement empty callbacks
        static void ExecuteOnPlacementEmpty(int id)
        {
            if (_OnChannelEmpty != null)
            {
                _OnChannelEmpty(id);
            }
            
            EvmevoChannelInfo channelInfo = ChannelManager.GetChannelInfoWithNativeID(id);
            if (channelInfo != null)
            {
                // Same order as impressions: the count rises before OnChannelEmpty is called.
                ++channelInfo.TotalEmpties;

                if (channelInfo.OnChannelEmpty != null)
                {
                    channelInfo.OnChannelEmpty();
                }
            }
        }

        // Execute texture error callbacks
        static void ExecuteOnPlaybackError(int id, int token)
        {
            // Only clears hasPlaybackInitiated for the matching playback; no event is raised.
            EvmevoChannelInfo channelInfo = ChannelManager.GetChannelInfoWithNativeID(id);
            if (channelInfo != null && channelInfo.playbackToken == token)
            {
                channelInfo.hasPlaybackInitiated = false;
            }
        }
        
        static void ExecuteOnPlaybackInfo(PlaybackInfo playbackInfo)
        {
            // Exceptions from the lookup or the copying, including a null playbackInfo failing at
            // playbackInfo.id, are logged instead of reaching the message reader. Deserialization
            // happens in the callers, outside this block.
            try
            {
                EvmevoChannelInfo channelInfo = ChannelManager.GetChannelInfoWithNativeID(playbackInfo.id );
                if (channelInfo != null)
                {
                    // Accepts info for the current playback or for a channel whose token is still
                    // 0. For example, a channel holding token 7 accepts info with token 7 and
                    // rejects token 6.
                    if (playbackInfo.token == channelInfo.playbackToken || channelInfo.playbackToken == 0)
                    {
                        // Set to -1 before the new setup is attached.
                        channelInfo.readyForTextureUpdates = -1;
                        var channelInfoSetup = new NextChannelInfoSetup();
                        channelInfoSetup.Width = playbackInfo.width;
                        channelInfoSetup.Height = playbackInfo.height;
                        channelInfoSetup.AspectRatio = playbackInfo.aspectRatio;
                        channelInfoSetup.ScaleMode = playbackInfo.scaleMode;
                        channelInfoSetup.DecoderHasBuffers = playbackInfo.hasBuffer;
                        channelInfoSetup.ShouldSwitchRB = playbackInfo.shouldSwitchRB;
                        channelInfoSetup.DecodesAudio = playbackInfo.audio;
                        channelInfoSetup.HasMipmaps = playbackInfo.mipmaps;
                        channelInfoSetup.Clickable = playbackInfo.clickable;
                        channelInfoSetup.VisibleNormWidth = playbackInfo.visibleNormWidth;
                        channelInfoSetup.Filename = playbackInfo.filename;
                        channelInfoSetup.MediaClass = playbackInfo.@class;
                        channelInfoSetup.FromLogic = playbackInfo.fromLogic;
                        // A fresh setup object replaces the previous one instead of being edited
                        // in place.
                        channelInfo.channelInfoSetup = channelInfoSetup;
                    }
                }
            }
            catch (Exception e)
            {
                EvmevoDebug.LogError("*** Exception in texture:info message: " + e);
            }
        }

        static void ExecuteOnTextureMaximize(int id, int token)
        {
            EvmevoChannelInfo channelInfo = ChannelManager.GetChannelInfoWithNativeID(id);
            // Nothing happens for an unknown id or a mismatched token.
            if (channelInfo != null && channelInfo.playbackToken == token)
            {
                // A subscriber to OnPlaybackMaximize takes over: when any is attached,
                // TextureSetMaximized is not called. The channel callback runs in either case.
                if (_OnPlaybackMaximize != null)
                {
                    _OnPlaybackMaximize(id);
                }
                else
                {
                    EvmevoNative.TextureSetMaximized(id);
                }
                
                if (channelInfo.OnPlaybackMaximize != null)
                {
                    channelInfo.OnPlaybackMaximize();
                }
            }
        }


        #endregion
    }
}
