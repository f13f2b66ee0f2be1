using System;
using System.Collections.Generic;
using UnityEngine;
using EvmevoNative = ObreNix.EvmevoNative;

namespace evmevo
{
    public static class ChannelManager
    {
        internal const float VisibilityCheckInterval = .2f;

        private const float _informChannelStatsInterval = .2f;
        private static float _visibilityCheckTimer = 0;
        private static float _informChannelStatsTimer = 0;

        private static List<EvmevoChannelInfo> _runningChannels = new List<EvmevoChannelInfo>();

        /// <summary>
        /// Gets whether the channel is visible
        /// </summary>
        /// <param name="id">Channel id</param>
        /// <returns> Visibility</returns>
        public static bool IsChannelVisible(int id)
        {
            EvmevoChannelInfo channel = GetChannelInfoWithNativeID(id);
            if (channel != null)
            {
                return channel.visibilityCount > 0;
            }

            return false;
        }

        /// <summary>
        /// Gets the name of a channel by id
        /// </summary>
        /// <param name="id">Channel id</param>
        /// <returns>Channel name</returns>
        public static string GetChannelNameByID(int id)
        {
            string retName = "";
            EvmevoChannelInfo channel = GetChannelInfoWithNativeID(id);
            if (channel != null)
            {
                retName = channel.PublicData.ChannelName;
            }
            else
            {
                EvmevoDebug.LogWarning("ChannelManager: Failed to find a channel with the ID: " + id);
            }

            return retName;
        }

        /// <summary>
        /// Returns a channel ID by name
        /// </summary>
        /// <param name="name">Channel name</param>
        /// <returns> Channel ID</returns>
        public static int GetChannelIDByName(string name)
        {
            int retID = -1;
            foreach (var channel in _runningChannels)
            {
                if (channel.PublicData.ChannelName == name)
                {
                    retID = channel.nativeId;
                }
            }

            //if no results found print warning no name found
            if (retID == -1)
            {
                EvmevoDebug.LogWarning("ChannelManager: Failed to find a channel named: " + name);
            }

            return retID;
        }


        internal static void Run()
        {
            foreach (EvmevoChannelInfo channel in _runningChannels)
            {
                CountForFallback(channel);
                UpdateTexture(channel);
            }

            UpdateVisibilityStats();
            InformVisibilityStats();
        }

        internal static void Initialize()
        {
        }

        internal static void UnInitialize()
        {
            DisableAllRunningTextures();
        }

        /// <summary>
        /// Gets an existing or new channel based on the native id.
        /// </summary>
        /// <param name="nativeId">The integer ID representing native resources.</param>
        /// <param name="channelData">The channel class to be provided given a texture.</param>
        /// <param name="requiresTexture">Flag if creating a new texture is required.</param>
        /// <returns>A proxy object to channel resources, or null when the native side created none (id 0).</returns>
        internal static EvmevoChannelInfo CreateOrGet(int nativeId, EvmevoChannel channelData, bool requiresTexture)
        {
            EvmevoChannelInfo channelRet = GetChannelInfoWithNativeID(nativeId);

            bool channelAvailable = channelRet != null;

            if (!channelAvailable && nativeId != 0)
            {
                channelRet = new EvmevoChannelInfo
                {
                    nativeId = nativeId,
                    hasTexture = requiresTexture,
                    PublicData = channelData
                };

                _runningChannels.Add(channelRet);
            }

            if (channelRet != null)
            {
                channelRet.useCount++;
            }

            return channelRet;
        }

        internal static void DestroyTextureInstance(EvmevoChannelInfo channel)
        {
            if (channel.nativeId != -1)
            {
                channel.useCount--;

                bool hasBeenDestroyed = EvmevoNative.TextureRemoveInstance(channel.nativeId);
                if (hasBeenDestroyed)
                {
                    _runningChannels.Remove(channel);
                    channel.Destroy();
                }
            }
        }

        /// <summary>
        /// Disables all running textures on Evmevo Core disable.
        /// This method should be called only once in EvmevoCore.
        /// </summary>
        internal static void DisableAllRunningTextures()
        {
            List<EvmevoChannelInfo> cachedRunningList = new List<EvmevoChannelInfo>();
            cachedRunningList.AddRange(_runningChannels);

            //Ordinarily, we'd call release on the channel info object,
            //but we are currently ignoring use counts
            foreach (EvmevoChannelInfo channel in cachedRunningList)
            {
                channel.OnCoreDisable?.Invoke();
            }
        }

        internal static EvmevoChannelInfo GetChannelInfoWithNativeID(int nid)
        {
            EvmevoChannelInfo ret = _runningChannels.Find(x =>
            {
                return (x.nativeId == nid);
            });

            return ret;
        }

        private static void CountForFallback(EvmevoChannelInfo channel)
        {
            if (channel.FallbackTimer > 0)
            {
                channel.FallbackTimer -= Time.deltaTime;
                if (channel.FallbackTimer <= 0)
                {
                    // Play fallback
                    Fallback.PlayFallbackIfNeeded(channel);
                }
            }
        }

        private static void UpdateTexture(EvmevoChannelInfo channelInfo)
        {
            try
            {
                //Check for Channel info (not an empty response):
                if (channelInfo.channelInfoSetup != null && channelInfo.channelInfoSetup.IsNew)
                {
                    channelInfo.channelInfoSetup.IsNew = false;

                    NextChannelInfoSetup nextChannelInfoSetup = channelInfo.channelInfoSetup;
                    bool isImageClass = nextChannelInfoSetup.MediaClass == (int)EvmevoMediaClasses.IMAGE;
                    bool useUnityImageLoader = false;
                    bool useUnityVideoLoader = false;

                    // Initialize new content: Copy values from this structure
                    // into the texture management class:
                    if (nextChannelInfoSetup != null)
                    {
                        channelInfo.isClickable = nextChannelInfoSetup.Clickable;
                        channelInfo.mediaClass = nextChannelInfoSetup.MediaClass;
                        channelInfo.isFromLogic = nextChannelInfoSetup.FromLogic;

                        if (isImageClass)
                        {
                            useUnityImageLoader = UnityCustomCreativeLoader.IsUnityImageLoadRequired(
                                nextChannelInfoSetup.Filename);
                        }
                        else
                        {
                            useUnityVideoLoader = UnityCustomCreativeLoader.IsUnityVideoLoadRequired(
                                nextChannelInfoSetup.Filename);
                        }

                        bool customTextureLoader = (useUnityImageLoader || useUnityVideoLoader);

                        //Enable Mipmaps for custom creative loading
                        if (customTextureLoader && channelInfo.PublicData.GenerateMipmaps)
                        {
                            nextChannelInfoSetup.HasMipmaps = true;
                        }

                        //Information is received and immediately committed here:
                        //For custom creative loaders, update with next channel information is deferred
                        //to a time when we have a media class textures
                        if (!customTextureLoader)
                        {
                            channelInfo.UpdateWithNextChannelInfo?.Invoke(channelInfo.channelInfoSetup);
                        }

                        channelInfo.textureDataIsNew = false;
                    }

                    bool bufferUpdatesRequired = channelInfo.isLogo ||
                                               !channelInfo.channelInfoSetup.DecoderHasBuffers;
                    bool preloadPixels = false;

                    // Manage double pointers to textures based on dimensions:
                    channelInfo.PrepareNextTextureBuffers(channelInfo.channelInfoSetup, bufferUpdatesRequired, useUnityImageLoader);

                    //Platform dependent texture out of date or not present:
                    if (channelInfo.needCreate)
                    {
                        channelInfo.CreateBuffer(out preloadPixels, channelInfo.channelInfoSetup.Width,
                                               channelInfo.channelInfoSetup.Height,
                                               bufferUpdatesRequired,
                                               channelInfo.mediaClass,
                                               useUnityImageLoader);
                    }
                    else if (!channelInfo.useNewTexture)
                    {
                        channelInfo.gotNewData = true;
                        channelInfo.needUpdateMaterial = false;
                        channelInfo.EnableRendererIfNeeded?.Invoke();
                    }

                    if (preloadPixels)
                    {
                        channelInfo.AllocateRawPixel();
                    }

                    channelInfo.ResumePlayback();
                    if (isImageClass)
                    {
                        if (useUnityImageLoader)
                        {
                            UnityCustomCreativeLoader.LoadImage(channelInfo.channelInfoSetup, channelInfo);
                        }
                        else
                        {
                            // We do this so we can check if the unity needs to load a media:
                            channelInfo.lastLoadedMediaFilename = "";
                        }
                    }
                    else if (useUnityVideoLoader)
                    {
                        UnityCustomCreativeLoader.LoadVideo(channelInfo);
                    }

                    channelInfo.readyForTextureUpdates = 0; // Force entry to next if!!!
                }

                // Clean up old content, procure new content, update channel when
                // ready:
                if (channelInfo.readyForTextureUpdates >= 0 && channelInfo.textureDataIsNew)
                {
                    if (channelInfo.readyForTextureUpdates > 0)
                    {
                        //Waiting for evmevo to finish booting
                        channelInfo.readyForTextureUpdates--;
                    }
                    else if (channelInfo.PixelsFromNativeToUnity())
                    {
                        ModifiedTextureInfo.UpdateSubtextures(channelInfo.PublicData.ChannelName, channelInfo);
                        //Slide apply:
                        if (channelInfo.gotNewData ||
                            channelInfo.useNewTexture)
                        {
                            if (channelInfo.useNewTexture)
                            {
                                channelInfo.needApplyMaterial = true;
                                channelInfo.rotatedTextures = false;
                                channelInfo.useNewTexture = false;
                            }
                            else if (channelInfo.gotNewData)
                            {
                                channelInfo.needUpdateMaterial = true;
                                channelInfo.gotNewData = false;
                            }
                        }
                    }
                }

                //Update textures and assign
                if (channelInfo.needApplyMaterial)
                {
                    EvmevoDebug.LogDebug("Evmevo is applying new texture to material");
                    // Overwrite the material with the filled texture on first frame
                    if (!channelInfo.rotatedTextures)
                    {
                        channelInfo.AdvanceTexturePointers();
                        channelInfo.rotatedTextures = true;
                    }

                    // Apply texture to material with main texture:
                    //Method defined in EvmevoTextureManager:OnChannelInitialized to define multiple possible targets.
                    channelInfo.ApplyMaterialWithTexture?.Invoke();

                    // Resize material based on parent?
                    if (!channelInfo.isLogo && channelInfo.channelInfoSetup != null &&
                        channelInfo.activeTexture != null)
                    {
                        //Set default scale mode based on default setting:
                        NextChannelInfoSetup channelSetup = channelInfo.channelInfoSetup;
                        switch (channelSetup.ScaleMode)
                        {
                            case (int)NativeScaleMode.OVERRIDE_SHRINK:
                                channelSetup.ScaleMode = (int)NativeScaleMode.SHRINK_TO_FIT;
                                break;
                            case (int)NativeScaleMode.OVERRIDE_STRETCH:
                                channelSetup.ScaleMode = (int)NativeScaleMode.ZOOM_TO_FILL;
                                break;
                            default:
                                channelSetup.ScaleMode = (channelInfo.PublicData.AllowShrinkToFit) ? (int)NativeScaleMode.SHRINK_TO_FIT : (int)NativeScaleMode.ZOOM_TO_FILL;
                                break;
                        }

                        channelInfo.ApplyShrinkToFit?.Invoke();
                    }
                    else
                    {
                        // Can't resize logos!
                    }

                    channelInfo.ApplyFlips?.Invoke();
                    channelInfo.OnPlaybackStarted?.Invoke();
                    channelInfo.ResetVisibilityStats?.Invoke();

                    // Deallocate previous buffer
                    channelInfo.DestroyPreviousTexture();

                    channelInfo.needApplyMaterial = false;
                    channelInfo.EnableRendererIfNeeded?.Invoke();
                }
                else if (channelInfo.needUpdateMaterial)
                {
                    if (!channelInfo.isLogo && !channelInfo.shaderMaterialUpdated)
                    {
                        channelInfo.shaderMaterialUpdated = true;
                    }

                    channelInfo.needUpdateMaterial = false;
                    channelInfo.EnableRendererIfNeeded?.Invoke();
                    channelInfo.OnPlaybackStarted?.Invoke();
                    channelInfo.ResetVisibilityStats?.Invoke();
                }

                if (channelInfo.VideoPlayer != null)
                {
                    UnityCustomCreativeLoader.CopyVideoTextureAndUpdateProgress(channelInfo);
                }
            }
            catch (Exception e)
            {
                EvmevoDebug.LogError("Exception in update texture: " + e);
            }
        }


        private static void UpdateVisibilityStats()
        {
            _visibilityCheckTimer += Time.deltaTime;
            {
                if (_visibilityCheckTimer > VisibilityCheckInterval)
                {
                    _visibilityCheckTimer = 0;

                    EvmevoCamera.UpdateViewCorners();

                    foreach (EvmevoChannelInfo channel in _runningChannels)
                    {
                        if (channel.UpdateVisibilityStats != null)
                        {
                            //Visibility is always calculated even if visibility inform functionality
                            //is disabled by the algorithm
                            channel.UpdateVisibilityStats();

                            //Finally: AuditColorAPI Usage (and some cleanup)
                            AuditColorUtility.ClearRequests();
                        }
                    }
                }
            }
        }

        private static void InformVisibilityStats()
        {
            _informChannelStatsTimer += Time.deltaTime;
            if (_informChannelStatsTimer >= _informChannelStatsInterval)
            {
                _informChannelStatsTimer = 0;

                foreach (EvmevoChannelInfo channel in _runningChannels)
                {
                    channel.Angle = 180;
                    channel.Visibility = 0;
                    channel.Viewability = 0;

                    channel.SetVisibilityStats?.Invoke();

                    EvmevoNative.TextureSetVisibilityScore(channel.nativeId,
                        (float)channel.Visibility, (float)channel.Viewability, (float)channel.Angle);
                }
            }
        }
    }
}
