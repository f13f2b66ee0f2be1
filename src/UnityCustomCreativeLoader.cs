using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.Video;
using EvmevoNative = ObreNix.EvmevoNative;

namespace evmevo
{
    //A static class that loads image and video creative into Evmevo
    internal static class UnityCustomCreativeLoader
    {
        #region Evmevo Struct
        //c++ struct of VideoPlayProgress
        private struct CustomVideoPlayerProgress
        {
            public int channelId;
            public float totalDuration;
            public float currentPosition;
        }
        #endregion


        static private string[] _supportedVideoFormats = null;

        //Setup custom loaders
        public static void SetupLoaders(bool useUnityImageLoader, bool useUnityVideoLoader)
        {
            EvmevoNative.InternalDebugging((IntPtr)EvmevoNative.InternalDebugFlags.UseCustomImageLoader, (IntPtr)((useUnityImageLoader) ? 1 : 0));

            bool usingAnyUnityLoader = useUnityImageLoader || useUnityVideoLoader;

            if (usingAnyUnityLoader)
            {
                EvmevoNative.InternalDebugging((IntPtr)EvmevoNative.InternalDebugFlags.EnableClassesForCustomLoader, (IntPtr)((usingAnyUnityLoader) ? 1 : 0));
            }


            if (useUnityImageLoader)
            {
                SetupImageLoader();
            }

            if (useUnityVideoLoader)
            {
                SetupVideoLoader();
            }
        }

        //Load in image creative using Unity
        public static void LoadImage(NextChannelInfoSetup cis, EvmevoChannelInfo ci)
        {
            //if there is a filename change.
            if (ci.lastLoadedMediaFilename.CompareTo(ci.mediaFilename) != 0)
            {
                ci.lastLoadedMediaFilename = ci.mediaFilename;

                //attempt to load with unity wwww.
                if (Application.platform == RuntimePlatform.Android && ci.mediaFilename.Contains("://"))
                {
                    //Attempt to load image file using unity web stream.
                    WWW urlAsset = new WWW(ci.mediaFilename);

                    while (!urlAsset.isDone)
                    {
                        //spinlock until im done.
                    }

                    //make sure theres no error.
                    if (string.IsNullOrEmpty(urlAsset.error))
                    {
                        Texture2D useTexture = ci.nextTexture;


                        //if we have no texture. or the texture sizes are wrong. or if genmips and the generated mips is supposed to be on but theres no mip chain.
                        if (useTexture == null || ci.width != urlAsset.texture.width || ci.height != urlAsset.texture.height || ((ci.PublicData.GenerateMipmaps) && ci.PublicData.TextureFormat != EvmevoTextureFormat.RGBA8888))
                        {
                            cis.Width = urlAsset.texture.width;
                            cis.Height = urlAsset.texture.height;

                            // dont need init the image (as no known way to tell if it needs to be called) but need create.
                            bool cleanUpRawPixels = false;

                            ci.PrepareNextTextureBuffers(cis, false, true);

                            if (ci.needCreate)
                            {
                                ci.CreateBuffer(out cleanUpRawPixels, urlAsset.texture.width, urlAsset.texture.height, false, ci.mediaClass, true);
                            }

                            if (cleanUpRawPixels)
                            {
                                ci.AllocateRawPixel();
                            }
                            ci.ResumePlayback();
                            ci.readyForTextureUpdates = 0;
                            useTexture = ci.nextTexture;
                        }

                        //If still no texture bomb out.
                        if (useTexture != null)
                        {
                            //push texture from www into texture.
                            urlAsset.LoadImageIntoTexture(useTexture);

                            //set up standard image settings for non media creative
                            ci.bufferWidth = ci.width = useTexture.width;
                            ci.bufferHeight = ci.height = useTexture.height;
                            cis.AspectRatio = (float)useTexture.width / (float)useTexture.height;
                        }
                        else
                        {
                            EvmevoDebug.LogError("Invalid texture instance");
                        }

                    }
                    else
                    {
                        EvmevoDebug.LogError("Failed loading image file using unity image loader:" + urlAsset.error);
                    }
                }
                else
                {
                    //open up the filestream
                    Stream stream = new FileStream(ci.mediaFilename, FileMode.Open, FileAccess.Read, FileShare.Read);
                    BinaryReader reader = new BinaryReader(stream);

                    //read the entire file.
                    byte[] data = reader.ReadBytes((int)stream.Length);
                    reader.Close();

                    //Check if is logo, if its logo. logos dont need to be scaled with the aspect ratio. other non media creative. logos need the true res of the image.
                    //For non logo creative. use the cis aspect ratio if the decoder doesnt have buffers. see below.
                    bool isLogo = ci.isLogo || !cis.DecoderHasBuffers;

                    //if texture buffers were requested. or the decoder doesnt have buffers. (non logo)
                    bool mustCleanUpForTextures = false;

                    //Indicate if the actual texture buffers are to be used. For non media creative. For logos. to be used only when buffers are requested or when the aspect ratio is different (for non logo) to get around the looping loading issue.
                    ci.PrepareNextTextureBuffers(cis, isLogo, true);

                    if (ci.needCreate)
                    {
                        //Create the buffer.
                        ci.CreateBuffer(out mustCleanUpForTextures, cis.Width, cis.Height, isLogo, ci.mediaClass, true);
                    }

                    if (mustCleanUpForTextures)
                    {
                        //allocate raw pixel.
                        ci.AllocateRawPixel();
                    }

                    ci.ResumePlayback();
                    ci.readyForTextureUpdates = 0;

                    Texture2D useTexture = ci.nextTexture;

                    if (useTexture != null)
                    {
                        //Apply the image to texture and get the raw pixels.
                        UnityAPIWrapper.ApplyImageToTexture(useTexture, data);

                        //set up standard image settings for non media creative
                        ci.bufferWidth = ci.width = useTexture.width;
                        ci.bufferHeight = ci.height = useTexture.height;
                        cis.AspectRatio = (float)useTexture.width / (float)useTexture.height;
                    }
                }

                //FinalizeExternalRenderSetup
                {
                    //undo any pending textures if theres new data.
                    if (ci.gotNewData || ci.useNewTexture)
                    {
                        if (ci.useNewTexture)
                        {
                            ci.needApplyMaterial = true;
                            ci.rotatedTextures = false;
                            ci.useNewTexture = false;
                        }
                        else if (ci.gotNewData)//else because useNewTexture overrides update material.
                        {
                            ci.needUpdateMaterial = true;
                            ci.gotNewData = false;
                        }
                    }
                }
            }
        }

        //Load in video creative using Unity
        public static void LoadVideo(EvmevoChannelInfo channelInfo)
        {
            //if true will we need to clean up the raw channel pixel.
            bool mustCleanUpForTextures = false;
            //Get the channel info.
            NextChannelInfoSetup cis = channelInfo.channelInfoSetup;

            //Check if is logo, if its logo. logos dont need to be scaled with the aspect ratio. other non media creative. logos need the true res of the image.
            //For non logo creative. use the cis aspect ratio if the decoder doesnt have buffers. see below.
            bool isLogo = channelInfo.isLogo || !cis.DecoderHasBuffers;

            //Indicate if the actual texture buffers are to be used. For non media creative. For logos. to be used only when buffers are requested or when the aspect ratio is different (for non logo) to get around the looping loading issue.
            channelInfo.PrepareNextTextureBuffers(cis, isLogo, true);

            if (channelInfo.needCreate)
            {
                //Create the buffer.
                channelInfo.CreateBuffer(out mustCleanUpForTextures, cis.Width, cis.Height, isLogo, channelInfo.mediaClass, true);
            }

            if (mustCleanUpForTextures)
            {
                //allocate raw pixel.
                channelInfo.AllocateRawPixel();
            }

            channelInfo.ResumePlayback();
            channelInfo.readyForTextureUpdates = 0;

            Texture2D useTexture = channelInfo.nextTexture;

            if (useTexture != null)
            {
                //Get the file path.
                string filePathToSet = cis.Filename;

                //Start to setup the video player.
                VideoPlayer player = channelInfo.VideoPlayer;
                RenderTexture targetRenderTexture = channelInfo.VideoRenderTexture;

                //Mute audio if audio support is not allowed.
                bool muteOption = !channelInfo.PublicData.AllowAudioSupport;

                //Create a new video player if we dont have one.
                if (channelInfo.VideoPlayer == null)
                {
                    GameObject videoPlayerGO = new GameObject("EvmevoVideo");
                    player = videoPlayerGO.AddComponent<VideoPlayer>();
                }

                //Clean up target render texture if we already have one.
                if (targetRenderTexture != null)
                {
                    UnityEngine.Object.Destroy(targetRenderTexture);
                }

                //Setup a new texture descriptor to create a render texture.
                var renderTextureDescriptor = new RenderTextureDescriptor(cis.Width, cis.Height);
                targetRenderTexture = new RenderTexture(renderTextureDescriptor);
                targetRenderTexture.name = "EvmevoRenderTexture";

                //Set necessary parameters to start using the video player.
                player.renderMode = VideoRenderMode.RenderTexture;
                player.targetTexture = targetRenderTexture;
                player.url = filePathToSet;
                player.waitForFirstFrame = false;
                player.SetDirectAudioMute(0, muteOption);
                player.playOnAwake = false;
                player.isLooping = true;
                player.Prepare();
                player.Play();

                //Update the video player and target render texture in EvmevoChannelInfo.
                channelInfo.VideoPlayer = player;
                channelInfo.VideoRenderTexture = targetRenderTexture;

                //setup standard video creative values
                channelInfo.bufferWidth = channelInfo.width = useTexture.width;
                channelInfo.bufferHeight = channelInfo.height = useTexture.height;
                cis.AspectRatio = (float)useTexture.width / (float)useTexture.height;
            }

            //FinalizeExternalRenderSetup
            {
                //undo any pending textures if theres new data.
                if (channelInfo.gotNewData || channelInfo.useNewTexture)
                {
                    if (channelInfo.useNewTexture)
                    {
                        channelInfo.needApplyMaterial = true;
                        channelInfo.rotatedTextures = false;
                        channelInfo.useNewTexture = false;
                    }
                    else if (channelInfo.gotNewData)//else because useNewTexture overrides update material.
                    {
                        channelInfo.needUpdateMaterial = true;
                        channelInfo.gotNewData = false;
                    }
                }
            }
        }

        //Determine if Unity loader to load image is required
        public static bool IsUnityImageLoadRequired(string fileName)
        {
            bool isUnityLoadRequired = false;

            if (fileName != null && EvmevoCore.IsUsingUnityImageLoader)
            {
                string lowerCaseFilename = fileName.ToLower();

                if (lowerCaseFilename.EndsWith(".png") || lowerCaseFilename.EndsWith(".jpeg") || lowerCaseFilename.EndsWith(".jpg"))
                {
                    isUnityLoadRequired = true;
                }
            }

            return isUnityLoadRequired;
        }

        //Determines if Unity loader to load video is required
        public static bool IsUnityVideoLoadRequired(string fileName)
        {
            bool isUnityLoadRequired = false;

            if (fileName != null && EvmevoCore.IsUsingUnityVideoLoader)
            {
                string lowerCaseFilename = fileName.ToLower();

                isUnityLoadRequired = _supportedVideoFormats.Any(
                    (string ext) => { return lowerCaseFilename.EndsWith(ext); }
                );
            }

            return isUnityLoadRequired;
        }

        //Copy video frames to active texture and send video progress data to native
        public static void CopyVideoTextureAndUpdateProgress(EvmevoChannelInfo channelInfo)
        {
            Graphics.CopyTexture(channelInfo.VideoRenderTexture, channelInfo.activeTexture);
            UpdateVideoProgressToNative(channelInfo);
        }

        //Update progress & duration of the current video to native
        private static void UpdateVideoProgressToNative(EvmevoChannelInfo channelInfo)
        {
            VideoPlayer player = channelInfo.VideoPlayer;

            float currentPosition = (float)player.time;
            float totalDuration = (float)player.length;
            float progressPercentage = currentPosition / totalDuration;

            if (progressPercentage == float.PositiveInfinity || progressPercentage > 1f)
            {
                currentPosition = totalDuration;
            }

            CustomVideoPlayerProgress progress = new CustomVideoPlayerProgress()
            {
                channelId = channelInfo.nativeId,
                currentPosition = currentPosition,
                totalDuration = totalDuration
            };

            int size = Marshal.SizeOf(progress);
            IntPtr progressPtr = Marshal.AllocHGlobal(size);

            Marshal.StructureToPtr(progress, progressPtr, true);
            EvmevoNative.InternalDebugging((IntPtr)EvmevoNative.InternalDebugFlags.SetVideoPlayProgress, progressPtr);

            Marshal.FreeHGlobal(progressPtr);
            progressPtr = IntPtr.Zero;
        }

        //Destroy Video Player & Video Render Texture objects
        public static void DestroyUnityVideoObjects(VideoPlayer videoPlayer, RenderTexture renderTexture)
        {
            if (videoPlayer != null)
            {
                UnityEngine.Object.Destroy(videoPlayer.gameObject);
            }

            UnityEngine.Object.Destroy(renderTexture);
        }

        //Setup custom image loading support for Unity with GL Pixel Formats 
        private static void SetupImageLoader()
        {
            IntPtr charPointer;

            //Tell unmanaged code what CLASS types the script supports, so support code can be enabled
            charPointer = Marshal.StringToHGlobalAnsi("image/png");
            EvmevoNative.InternalDebugging((IntPtr)EvmevoNative.InternalDebugFlags.AddSupportedMimeClass, charPointer);
            Marshal.FreeHGlobal(charPointer);

            charPointer = Marshal.StringToHGlobalAnsi("image/jpeg");
            EvmevoNative.InternalDebugging((IntPtr)EvmevoNative.InternalDebugFlags.AddSupportedMimeClass, charPointer);
            Marshal.FreeHGlobal(charPointer);

            //alias keywords for compatibility with c++ script
            charPointer = Marshal.StringToHGlobalAnsi("image/jpg");
            EvmevoNative.InternalDebugging((IntPtr)EvmevoNative.InternalDebugFlags.AddSupportedMimeClass, charPointer);
            Marshal.FreeHGlobal(charPointer);

            //Tell unmanaged code what FILE EXTENSION types the script supports, so support code can be enabled
            charPointer = Marshal.StringToHGlobalAnsi("png");
            EvmevoNative.InternalDebugging((IntPtr)EvmevoNative.InternalDebugFlags.AddSupportedFileExt, charPointer);
            Marshal.FreeHGlobal(charPointer);

            charPointer = Marshal.StringToHGlobalAnsi("jpeg");
            EvmevoNative.InternalDebugging((IntPtr)EvmevoNative.InternalDebugFlags.AddSupportedFileExt, charPointer);
            Marshal.FreeHGlobal(charPointer);

            //alias keywords for compatibility with c++ script
            charPointer = Marshal.StringToHGlobalAnsi("jpg");
            EvmevoNative.InternalDebugging((IntPtr)EvmevoNative.InternalDebugFlags.AddSupportedFileExt, charPointer);
            Marshal.FreeHGlobal(charPointer);
        }

        //Setup custom video loader support for Unity based on the current runtime platform
        private static void SetupVideoLoader()
        {
            string currentPlatformName = CurrentRuntimePlatform.Name;
            EvmevoPlatform currentPlatform = (EvmevoPlatform)Enum.Parse(typeof(EvmevoPlatform), currentPlatformName);

            //get supported video formats for the current runtime platform.
            _supportedVideoFormats = GetSupportedVideoFormats(currentPlatform);

            IntPtr charPointer;

            //Tell unmanaged code what CLASS & FILE EXTENSION types the script supports, so support code can be enabled
            foreach (string ext in _supportedVideoFormats)
            {
                //the native side takes the extension without its dot, as for images
                charPointer = Marshal.StringToHGlobalAnsi("video/" + ext.Substring(1));
                EvmevoNative.InternalDebugging((IntPtr)EvmevoNative.InternalDebugFlags.AddSupportedMimeClass, charPointer);
                Marshal.FreeHGlobal(charPointer);

                charPointer = Marshal.StringToHGlobalAnsi(ext.Substring(1));
                EvmevoNative.InternalDebugging((IntPtr)EvmevoNative.InternalDebugFlags.AddSupportedFileExt, charPointer);
                Marshal.FreeHGlobal(charPointer);
            }
        }

        //Return supported video formats for the specified Unity runtime platform
        public static string[] GetSupportedVideoFormats(EvmevoPlatform platform)
        {
            string[] supportedVideoFormats = new string[0];

            switch (platform)
            {
                case EvmevoPlatform.Windows:
                    supportedVideoFormats = new string[] { ".mp4", ".wmv", ".avi", ".mov" };
                    break;
                case EvmevoPlatform.OSX:
                    supportedVideoFormats = new string[] { ".mp4", ".mov" };
                    break;
                case EvmevoPlatform.iOS:
                    supportedVideoFormats = new string[] { ".mp4", ".mov", ".avi" };
                    break;
                case EvmevoPlatform.Android:
                    supportedVideoFormats = new string[] { ".mp4", ".webm" };
                    break;
                case EvmevoPlatform.UWP:
                    supportedVideoFormats = new string[] { ".wmv", ".mp4" };
                    break;
                case EvmevoPlatform.PS4:
                    supportedVideoFormats = new string[] { ".mp4" };
                    break;
                case EvmevoPlatform.XboxOne:
                    supportedVideoFormats = new string[] { ".mp4" };
                    break;
                case EvmevoPlatform.Linux:
                    supportedVideoFormats = new string[] { ".mp4", ".webm" };
                    break;
                case EvmevoPlatform.tvOS:
                    supportedVideoFormats = new string[] { ".mp4", ".mov" };
                    break;
            }

            return supportedVideoFormats;
        }
    }
}
