using System;
using System.Runtime.InteropServices;
using UnityEngine;
using EvmevoNative = ObreNix.EvmevoNative;

namespace evmevo
{
	internal class EvmevoChannelInfo
	{
		public EvmevoChannel PublicData;
		public Texture2D prevTexture = null;
		public Texture2D activeTexture = null;
		public Texture2D nextTexture = null;
		public UnityEngine.Video.VideoPlayer VideoPlayer = null;
		public RenderTexture VideoRenderTexture = null;

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		delegate void CustomTextureUpdaterFn(int renderId);

		public IntPtr prevTextureNativePtr = System.IntPtr.Zero;
		public IntPtr activeTextureNativePtr = System.IntPtr.Zero;
		public IntPtr nextTextureNativePtr = System.IntPtr.Zero;
		private IntPtr rawBufferPtr = System.IntPtr.Zero;

		public int AudioSampleRate = 0;
		public float[] AudioBuffer = null;
		public int AudioBufferSyncCount = 0;

		public bool hasTexture = false;
		public unsafe Color32* rawColorBuffer = (Color32*)0;
		public int width = -1;
		public int height = -1;
		public int bufferWidth = -1;
		public int bufferHeight = -1;
		public int nativeId = -1;
		public double Angle = 0.0;
		public double Visibility = 0.0;
		public double Viewability = 0.0;
		public int visibilityCount = 0;
		public int useCount = 0;
		public bool hasPlaybackInitiated = false;
		public String lastLoadedMediaFilename = "";

		public volatile bool needCreate = true;
		public volatile bool useNewTexture = true;
		public volatile bool rotatedTextures = false;
		public int readyForTextureUpdates = -1;
		public bool textureDataIsNew = false;
		public String mediaFilename = "";
		public bool appIsQuitting = false;
		public int hasActiveAlphaChannel = -1;
		public bool isPlayingDefaultClip = false;
		public bool shaderMaterialUpdated = true;
		public float ImpressionFullness = 0;
		public float PlaybackFullness = 0;

		public int TotalEmpties = 0;
		public int TotalImpressions = 0;

		public bool gotNewData = false;

		public Action OnCoreDisable = null;
		public Action OnPlaybackInit = null;

		public Action OnChannelEmpty = null;
		public Action OnChannelImpression = null;
		public Action OnPlaybackComplete = null;
		public Action OnPlaybackMaximize = null;
		public Action OnPlaybackStarted = null;

		public Action<String, int, int, int> OnPlaybackMediaInfo = null;
		public Action SetVisibilityStats = null;
		public Action ApplyFlips = null;
		public Action ResetVisibilityStats = null;
		public Action UpdateVisibilityStats = null;
		public Action EnableRendererIfNeeded = null;
		public Action<NextChannelInfoSetup> UpdateWithNextChannelInfo = null;
		public Action ApplyMaterialWithTexture = null;
		public Action ApplyShrinkToFit = null;

		public bool needUpdateMaterial = false;
		public bool needApplyMaterial = false;
		public int mediaClass = 0;
		public bool isClickable = false;
		public bool isFromLogic = true;
		public int playbackToken = 0;

		public bool isLogo = false;
		public float FallbackTimer = 0;

		public NextChannelInfoSetup channelInfoSetup = null;

		public void Destroy()
		{
			nativeId = -1;

			DestroyTexture(prevTexture, prevTextureNativePtr);
			DestroyTexture(activeTexture, activeTextureNativePtr);
			DestroyTexture(nextTexture, nextTextureNativePtr);
			
			prevTexture = null;
			activeTexture = null;
			nextTexture = null;

			UnityCustomCreativeLoader.DestroyUnityVideoObjects(VideoPlayer, VideoRenderTexture);
			VideoPlayer = null;
			VideoRenderTexture = null;

			if (rawBufferPtr != System.IntPtr.Zero)
			{
				System.Runtime.InteropServices.Marshal.FreeHGlobal(rawBufferPtr);
				rawBufferPtr = System.IntPtr.Zero;
			}
		}

		public unsafe void CreateBuffer(out bool needsAllocateRawPixel, int w, int h, bool requireRawPixels, int mediaClass, bool willUseUnityImageLoader)
		{
			needsAllocateRawPixel = false;

			// determine the texture format
			TextureFormat newTextureFormat;
			bool isCurrentTextureFormatSupported;
			switch (PublicData.TextureFormat)
			{
				case EvmevoTextureFormat.RGBA8888:
					newTextureFormat = TextureFormat.RGBA32;
					isCurrentTextureFormatSupported = TextureFormatInfo.SupportsRGBA8888;
					break;
				case EvmevoTextureFormat.DXT1:
					newTextureFormat = TextureFormat.DXT1;
					isCurrentTextureFormatSupported = TextureFormatInfo.SupportsDXT1;
					break;
				case EvmevoTextureFormat.RGB565:
					newTextureFormat = TextureFormat.RGB565;
					isCurrentTextureFormatSupported = TextureFormatInfo.SupportsRGB565;
					break;
				case EvmevoTextureFormat.ETC1:
					newTextureFormat = TextureFormat.ETC_RGB4;
					isCurrentTextureFormatSupported = TextureFormatInfo.SupportsETC1;
					break;
				case EvmevoTextureFormat.PVRTC1:
					newTextureFormat = TextureFormat.PVRTC_RGB4;
					isCurrentTextureFormatSupported = TextureFormatInfo.SupportsPVRTC1;
					break;
				case EvmevoTextureFormat.ETC2_RGB:
					newTextureFormat = TextureFormat.ETC2_RGB;
					isCurrentTextureFormatSupported = TextureFormatInfo.SupportsETC2_RGB;
					break;
				case EvmevoTextureFormat.ASTC:
					newTextureFormat = TextureFormat.ASTC_RGB_4x4;
					isCurrentTextureFormatSupported = TextureFormatInfo.SupportsASTC;
					break;
				default:
					EvmevoDebug.LogWarning("*** Warning - Trying to take over an unsupported format: " + PublicData.TextureFormat.ToString() + " reverting to RGBA32");
					newTextureFormat = TextureFormat.RGBA32;
					isCurrentTextureFormatSupported = TextureFormatInfo.SupportsRGBA8888;
					break;
			}

			bufferWidth = w;
			bufferHeight = h;

			if (hasTexture)
			{
				// generate mipmaps when supported
				bool doMipmap = PublicData.GenerateMipmaps;

				// if we're using evmevo-generated textures, and we support this format, then we're going to use it
				bool nativeTextureGenerate = isCurrentTextureFormatSupported && EvmevoCore.IsUsingEvmevoGeneratedTextures;

				// create the new texture
				nextTexture = CreateTexture(bufferWidth, bufferHeight, newTextureFormat, out nextTextureNativePtr, doMipmap, mediaClass, nativeTextureGenerate, willUseUnityImageLoader);

				if (bufferWidth != 0 && bufferHeight != 0)
				{
					EvmevoDebug.LogDebug("Created texture with " + bufferWidth + "," + bufferHeight + " --> " + nextTexture.format.ToString() + (doMipmap ? " + mips" : ""));
				}

				if (isCurrentTextureFormatSupported && !requireRawPixels && RenderUtility.GetNativeRendererCallback(EvmevoCore.IsUsingUnityTextureUploader) != System.IntPtr.Zero)
				{
					// can use pachenko rendering and doesn't require raw pixels, don't need these
					rawColorBuffer = (Color32*)0;
					if (rawBufferPtr != System.IntPtr.Zero)
					{
						System.Runtime.InteropServices.Marshal.FreeHGlobal(rawBufferPtr);
						rawBufferPtr = System.IntPtr.Zero;
					}
				}
				else
				{
					needsAllocateRawPixel = true;
				}
			}
			else
			{
				if (requireRawPixels)
					needsAllocateRawPixel = true;
			}

			if (needsAllocateRawPixel && rawBufferPtr != System.IntPtr.Zero && width == w && height == h)
				needsAllocateRawPixel = false;

			width = w;
			height = h;
			useNewTexture = true;
		}

		public unsafe void AllocateRawPixel()
		{
			int bufferSize;

			switch (PublicData.TextureFormat)
			{
				case EvmevoTextureFormat.ASTC:
					bufferSize = (bufferWidth * bufferHeight);
					break;
				case EvmevoTextureFormat.DXT1:
				case EvmevoTextureFormat.PVRTC1:
				case EvmevoTextureFormat.ETC1:
				case EvmevoTextureFormat.ETC2_RGB:
					bufferSize = (bufferWidth * bufferHeight / 2);
					break;
				case EvmevoTextureFormat.RGB565:
					bufferSize = (bufferWidth * bufferHeight * 2);
					break;
				case EvmevoTextureFormat.RGBA8888:
				default:
					bufferSize = (bufferWidth * bufferHeight * 4);
					break;
			}

			if (rawBufferPtr != System.IntPtr.Zero)
			{
				System.Runtime.InteropServices.Marshal.FreeHGlobal(rawBufferPtr);
			}

			// unsafe, doesn't initialize the memory to 0, but saves time
			rawBufferPtr = System.Runtime.InteropServices.Marshal.AllocHGlobal(bufferSize);
			rawColorBuffer = (Color32*)rawBufferPtr.ToPointer();
		}

		private Texture2D CreateTexture(int width, int height, TextureFormat format, out IntPtr newTextureNatPtr, bool doMipmap, int mediaClass, bool nativeGenerate, bool willUseUnityImageLoader)
		{
			Texture2D createdTexture = null;
			newTextureNatPtr = System.IntPtr.Zero;

			bool createdByEvmevo = false;

			if (nativeGenerate)
			{
				// get a new pair of native texture object, on gl-thread
				int textureCreateParamsIndex = EvmevoNative.Evmevo___Texture_NativeRenderer_CreateNative_PrepareTextureCreationParams(nativeId, width, height);
				if (textureCreateParamsIndex > 0)
				{
					GL.IssuePluginEvent(RenderUtility.GetNativeCreatorCallback(), textureCreateParamsIndex);
					newTextureNatPtr = EvmevoNative.Evmevo___Texture_NativeRenderer_CreateNative_GetNativeResource(textureCreateParamsIndex);

					if (newTextureNatPtr != System.IntPtr.Zero)
					{
						try
						{
							createdTexture = Texture2D.CreateExternalTexture(width, height, format, doMipmap, true, newTextureNatPtr);
							createdByEvmevo = true;
							EvmevoDebug.LogDebug("Evmevo Created Native Texture");
						}
						catch (System.Exception e)
						{
							EvmevoDebug.LogWarning("Got Unity exception while creating native texture: " + e.Message);
							createdTexture = null;
							// release the native resource: the texture that Unity creates instead is mapped under its own pointer
							GL.IssuePluginEvent(RenderUtility.GetNativeDestructorCallback(), EvmevoNative.Evmevo___Texture_NativeRenderer_CreateNative_PrepareTextureDeletionParams(newTextureNatPtr));
							newTextureNatPtr = System.IntPtr.Zero;
						}
					}

				}

				if (createdTexture == null || newTextureNatPtr == System.IntPtr.Zero || textureCreateParamsIndex <= 0)
				{
					EvmevoDebug.LogWarning("Failed creating native texture");
					createdTexture = CreateTextureByUnity(width, height, format, doMipmap);
				}
			}
			else
			{
				createdTexture = CreateTextureByUnity(width, height, format, doMipmap);
			}

			createdTexture.name = "EvmevoTexture";


			if (!willUseUnityImageLoader)
			{
				// have to do this in case we didn't create a native one, since we need a pointer for mapping the evmevo texture to response in frame data
				if (newTextureNatPtr == System.IntPtr.Zero)
				{
					newTextureNatPtr = createdTexture.GetNativeTexturePtr();
				}

				RenderUtility.UpdateTexturePtrMap(newTextureNatPtr, createdTexture, mediaClass, createdByEvmevo);
			}

			// success
			return createdTexture;
		}

		private Texture2D CreateTextureByUnity(int width, int height, TextureFormat format, bool doMipmap)
		{
			Texture2D createdTexture = new Texture2D(width, height, format, doMipmap);

#if !((UNITY_4_3 || UNITY_4_5 || UNITY_4_6 || UNITY_4_7 || UNITY_5_0 || UNITY_5_1 || UNITY_5_2 || UNITY_5_3 || UNITY_5_4) && UNITY_IOS)
			if (UnityEngine.SystemInfo.graphicsDeviceType == UnityEngine.Rendering.GraphicsDeviceType.Metal)
			{
#endif
			int multiple = EvmevoNative.EvmevoTestUnityIosMetalTextureSizeBug(createdTexture.GetNativeTexturePtr(), width, height);
			if (multiple > 1)
			{
				UnityEngine.Object.Destroy(createdTexture);

				// apply the correction
				width *= multiple;
				height *= multiple;
				createdTexture = new Texture2D(width, height, format, doMipmap);
			}
#if !((UNITY_4_3 || UNITY_4_5 || UNITY_4_6 || UNITY_4_7 || UNITY_5_0 || UNITY_5_1 || UNITY_5_2 || UNITY_5_3 || UNITY_5_4) && UNITY_IOS)
			}
#endif

			EvmevoDebug.LogDebug("Unity created texture");

			return createdTexture;
		}

		// do this on the main thread
		private void DestroyTexture(Texture2D tex, System.IntPtr texPtr)
		{
			if (!appIsQuitting && tex != null && tex.name == "EvmevoTexture")
			{
				tex.name = "";

				bool evmevoCreatedTexture = false;
				RunningTextureInfo_t runningTextureInfo = RenderUtility.RunningTextureForTexturePtr(texPtr);

				if (runningTextureInfo != null)
				{
					evmevoCreatedTexture = runningTextureInfo.evmevoGenerated;
				}

				RenderUtility.UpdateTexturePtrMap(texPtr, null, 0, evmevoCreatedTexture);

				if (evmevoCreatedTexture)
				{
					int textureDestructorParamsIndex = EvmevoNative.Evmevo___Texture_NativeRenderer_CreateNative_PrepareTextureDeletionParams(tex.GetNativeTexturePtr());
					GL.IssuePluginEvent(RenderUtility.GetNativeDestructorCallback(), textureDestructorParamsIndex);
				}

				UnityEngine.Object.Destroy(tex);
			}
		}

		public void DestroyPreviousTexture()
		{
			DestroyTexture(prevTexture, prevTextureNativePtr);
		}

		// call from the main thread, copies native pixels into unity if its driving its pixels
		// this is slower but works on any device with any texture format
		public unsafe bool PixelsFromNativeToUnity()
		{
			bool updated = false;
			Texture2D curTexture = null;
			IntPtr curTextureNativePtr = System.IntPtr.Zero;

			// get the appropriate texture
			if (useNewTexture)
			{
				curTexture = nextTexture;
				curTextureNativePtr = nextTextureNativePtr;
			}
			else
			{
				curTexture = activeTexture;
				curTextureNativePtr = activeTextureNativePtr;
			}

			if (nativeId != -1)
			{
				bool isCurrentTextureFormatSupported =
					
					((PublicData.TextureFormat == EvmevoTextureFormat.RGBA8888 && TextureFormatInfo.SupportsRGBA8888)
					|| (PublicData.TextureFormat == EvmevoTextureFormat.RGB565 && TextureFormatInfo.SupportsRGB565)
					|| (PublicData.TextureFormat == EvmevoTextureFormat.DXT1 && TextureFormatInfo.SupportsDXT1)
					|| (PublicData.TextureFormat == EvmevoTextureFormat.PVRTC1 && TextureFormatInfo.SupportsPVRTC1)
					|| (PublicData.TextureFormat == EvmevoTextureFormat.ETC2_RGB && TextureFormatInfo.SupportsETC2_RGB)
					|| (PublicData.TextureFormat == EvmevoTextureFormat.ASTC && TextureFormatInfo.SupportsASTC)
					|| (PublicData.TextureFormat == EvmevoTextureFormat.ETC1 && TextureFormatInfo.SupportsETC1));

				// if we're using pachenko rendering, no need to fire this
				if (curTexture != null && curTextureNativePtr != System.IntPtr.Zero && EvmevoCore.IsUsingDirectGpuTextureUpdates && isCurrentTextureFormatSupported)
				{
					int renderMethod;

					if (UnityEngine.Application.platform == RuntimePlatform.PS4)
					{
						EvmevoChannelInfo.TilingMode tiling = new EvmevoChannelInfo.TilingMode();

						int tilingModeSize = System.Runtime.InteropServices.Marshal.SizeOf(tiling);
						IntPtr tilingModePtr = System.Runtime.InteropServices.Marshal.AllocHGlobal(tilingModeSize);
						System.Runtime.InteropServices.Marshal.StructureToPtr(tiling, tilingModePtr, true);

						renderMethod = EvmevoNative.TextureNativeRendererGetRenderID(nativeId, curTextureNativePtr, bufferWidth, bufferHeight, tilingModePtr, tilingModeSize);

						System.Runtime.InteropServices.Marshal.FreeHGlobal(tilingModePtr);
						tilingModePtr = IntPtr.Zero;
					}
					else
					{
						renderMethod = EvmevoNative.TextureNativeRendererGetRenderID(nativeId, curTextureNativePtr, bufferWidth, bufferHeight, IntPtr.Zero, 0);
					}

					if (renderMethod != 0)
					{
						IntPtr funcPointer = RenderUtility.GetNativeRendererCallback(EvmevoCore.IsUsingUnityTextureUploader);

						if (EvmevoCore.IsUsingUnityTextureUploader)
						{
							CustomTextureUpdaterFn ctu = (CustomTextureUpdaterFn)Marshal.GetDelegateForFunctionPointer(funcPointer, typeof(CustomTextureUpdaterFn));
							ctu(renderMethod);
						}
						else
						{
							GL.IssuePluginEvent(funcPointer, renderMethod);
						}

						textureDataIsNew = false;
						return true;
					}

					textureDataIsNew = false;
					return false;
				}

				// copy the native texture pixel back into unity
				// determine the expected size

				int expectedSize = 0;

				switch (PublicData.TextureFormat)
				{
					case EvmevoTextureFormat.DXT1:
					case EvmevoTextureFormat.ETC1:
					case EvmevoTextureFormat.PVRTC1:
					case EvmevoTextureFormat.ETC2_RGB:
						expectedSize = bufferWidth * bufferHeight / 2;
						break;

					case EvmevoTextureFormat.RGBA8888:
						expectedSize = (bufferWidth * bufferHeight * 4);
						break;

					case EvmevoTextureFormat.RGB565:
						expectedSize = (bufferWidth * bufferHeight * 2);
						break;

					case EvmevoTextureFormat.ASTC:
						expectedSize = (bufferWidth * bufferHeight);
						break;
				}

				if (rawBufferPtr != System.IntPtr.Zero)
				{
					updated = EvmevoNative.TextureUpdateData(nativeId, rawBufferPtr, bufferWidth, bufferHeight);
					if (updated && hasTexture && curTexture.isReadable)
					{
						curTexture.LoadRawTextureData(rawBufferPtr, expectedSize);
					}
				}
				else
				{
					if (curTexture != null)
					{
						byte[] rawTextureData = curTexture.GetRawTextureData();

						if (rawTextureData.Length >= expectedSize)
						{
							fixed (byte* p = rawTextureData)
							{
								updated = EvmevoNative.TextureUpdateData(nativeId, (System.IntPtr)p, bufferWidth, bufferHeight);
								// the array is a copy of the texture's data: load it back
								if (updated && hasTexture)
								{
									curTexture.LoadRawTextureData((System.IntPtr)p, rawTextureData.Length);
								}
							}
						}
					}
					else
					{
						EvmevoDebug.LogDebug("Texture to update is null!");
					}
				}

				if (updated && hasTexture)
				{
					// upload the data to the GPU
					curTexture.Apply(true);
				}

			}

			return updated;
		}

		public unsafe void PrepareNextTextureBuffers(NextChannelInfoSetup ncis, bool requireRawPixels, bool willUseUnityImageLoader)
		{
			mediaFilename = ncis.Filename;

			needCreate = false;
			try
			{
				if (ncis.Width == 0 && ncis.Height == 0)
				{
					// use the last height and width we used, bc this could just be a playback change
					if (width < 0 || height < 0)
					{
						ncis.Width = 0;
						ncis.Height = 0;
					}
					else
					{
						ncis.Width = width;
						ncis.Height = height;
					}
				}

				hasActiveAlphaChannel = -1;

				// don't create a new one if the dimensions are the same, and thats all that's different
				needCreate = ncis.Width != width || ncis.Height != height || (requireRawPixels && rawColorBuffer == null) || willUseUnityImageLoader;
			}
			catch (Exception e)
			{
				EvmevoDebug.LogError("*** Exception in PrepareNextTextureBuffers: " + e);
			}
		}

		public unsafe bool HasActiveAlphaChannel()
		{
			if (rawColorBuffer != null && hasActiveAlphaChannel == -1)
			{
				Color32 c = rawColorBuffer[0];

				for (int i=1; i < bufferWidth*bufferHeight; ++i)
				{
					Color32 d = rawColorBuffer[i];

					if (d.a != c.a)
					{
						hasActiveAlphaChannel = 1;
						return true;
					}
				}

				hasActiveAlphaChannel = 0;
			}
			
			return hasActiveAlphaChannel == 1;
		}

		public void ResumePlayback()
		{
			if (nativeId != -1)
			{
				EvmevoNative.TextureResumePlayback(nativeId);
			}
		}

		public void ResetTags(String tags)
		{
			if (nativeId != -1)
			{
				EvmevoNative.TextureResetTags(nativeId, tags);
			}
		}

		public void Resync()
		{
			if (nativeId != -1)
			{
				EvmevoNative.TextureResync(nativeId);
			}
		}

		public void Interact(String name, int button)
		{
			if (nativeId != -1)
			{
				EvmevoNative.Interact(nativeId, name, button);
			}
		}

		public void Interact(String name, Vector2 normalizedPosition, int button)
		{
			if (nativeId != -1)
			{
				EvmevoNative.Interact(nativeId, name, normalizedPosition, button);
			}
		}

		public void AdvanceTexturePointers()
		{
			// advance
			prevTexture = activeTexture;
			prevTextureNativePtr = activeTextureNativePtr;

			activeTexture = nextTexture;
			activeTextureNativePtr = nextTextureNativePtr;

			nextTexture = null;
			nextTextureNativePtr = System.IntPtr.Zero;
		}

		private struct TilingMode
		{
			private bool tiling;
		}
	}
}
