/*
 * Starts looping playback of a channel's fallback clip on its native texture when nothing has
 * started playing yet. PlayDefaultClip resolves the clip path against streamingAssetsPath, keeping
 * any "?" tag suffix on the path. When streaming assets sit inside an OBB archive, the clip is
 * first written out to persistentDataPath and the copy is played. A lock-guarded dictionary, keyed
 * by the tag-free filename, records whether a copy is in progress (false) or finished (true), so
 * concurrent requests for one clip do not copy it twice.
 */
using System;
using System.Collections.Generic;
using System.IO;
using EvmevoNative = ObreNix.EvmevoNative;

namespace evmevo
{
	/// <summary>
	/// This class handles file maipulations to setup the Evmevo Fallback video. Since the SDK is only
	/// able to read/write to non-read-only directories in the OBB, we copy these fallback videos
	/// to the apps persistentDataPath.
	/// </summary>
	static class Fallback
	{
		// We always want to video fallback to loop
		const bool loopVideoPlayback = true;

		#region public methods

		/// <summary>
		/// A null channel, or one whose playback has already begun, leaves playback untouched.
		/// </summary>
		public static void PlayFallbackIfNeeded(EvmevoChannelInfo channelInfo) {
			if (channelInfo != null && channelInfo.hasPlaybackInitiated == false) {
				PlayDefaultClip (channelInfo);
			}
		}

		public static void PlayDefaultClip(EvmevoChannelInfo channelInfo)
		{
			bool attemptedPlayback = false;

			// If the default clip is already playing, playback was already attempted
			if (channelInfo.isPlayingDefaultClip) {
				attemptedPlayback = true;
			}

			// The fallback clip path comes from the channel's public data; a null or empty path
			// means the call does nothing.
			EvmevoChannel thisInstance = channelInfo.PublicData;

			if ((thisInstance.FallbackClipPath != null) 
				&& (thisInstance.FallbackClipPath.Length > 0)) {

				// A streaming-assets path containing ".obb!" points inside an archive, which is
				// why this branch copies the clip out before playing it.
				if(UnityEngine.Application.streamingAssetsPath.Contains(".obb!"))
				{
					if(!attemptedPlayback)
					{
						// The flag is set before copying starts, so a later call sees
						// attemptedPlayback and does not start the same clip again.
						channelInfo.isPlayingDefaultClip = true;
						CopyStreamingAssetMediaAndPlay(channelInfo, thisInstance.FallbackClipPath);
					}
				}
				else
				{
					// Example: "clip.mp4?loop=1" splits into two parts and gives
					// streamingAssetsPath/clip.mp4?loop=1; "a?b?c" splits into three, so only
					// streamingAssetsPath/a? is kept.
					var filenameWithoutTags = thisInstance.FallbackClipPath.Split('?');
					string fullPath;
					
					if(filenameWithoutTags.Length > 1)
					{
						fullPath = Path.Combine(UnityEngine.Application.streamingAssetsPath, filenameWithoutTags[0]);
						fullPath += "?";
						
						if(filenameWithoutTags.Length == 2)
						{
							fullPath += filenameWithoutTags[1];
						}
					}
					else
					{
						fullPath = Path.Combine(UnityEngine.Application.streamingAssetsPath, 
						                                  thisInstance.FallbackClipPath);
					}
					
					if(!attemptedPlayback)
					{
						channelInfo.isPlayingDefaultClip = true;
						PlayFile(channelInfo, fullPath, loopVideoPlayback);
					}
				}
			}
		}
		
		#endregion
		
		#region private methods

		/// <summary>
		/// Plays nothing for a null channel or an empty path; the final native argument is always
		/// true here.
		/// </summary>
		private static void PlayFile(EvmevoChannelInfo channelInfo, string fullPath, bool loop)
		{
			if (channelInfo != null) {

                if (fullPath != null && fullPath.Length > 0)
                {
                    EvmevoNative.TexturePlayFile(channelInfo.nativeId, fullPath, loop, true);
                }
			}
		}

		private static void CopyStreamingAssetMediaAndPlay(EvmevoChannelInfo channelInfo, string filename) 
		{  
			// Tags after the first "?" are dropped for the stored file name, so "clip.mp4?x" is
			// saved as persistentDataPath/clip.mp4.
			var tagIndex = filename.IndexOf("?"); 

			// Filename is assigned to the persistent media path
			string internalFilename; 

			// Filename needs to be stripped of tags to store locally
			if(tagIndex != -1) 
			{ 
				internalFilename = filename.Substring(0, tagIndex); 
			} 
			else 
			{ 
				internalFilename = filename; 
			} 

			string newFilename =  Path.Combine(UnityEngine.Application.persistentDataPath, internalFilename);  
			bool isInStreamingAssets = false;
			bool isInPersistentPath = false;

			// A new entry starts as false and marks this caller as the one that copies; a caller
			// that finds true plays the copy; a caller that finds false plays nothing.
			lock (_streamingAssetMediaReadLock) {
				if (!_streamingAssetMediaState.ContainsKey (internalFilename)) {
					_streamingAssetMediaState.Add(internalFilename, false);
					isInStreamingAssets = true;
				} else {
					if (_streamingAssetMediaState [internalFilename]) {
						isInPersistentPath = true;
					}
				}
			}

			if (isInStreamingAssets) {
				// A copy left from an earlier run is reused without loading the asset again.
				if (!File.Exists (newFilename)) {
					UnityEngine.WWW loader  = new UnityEngine.WWW(Path.Combine(UnityEngine.Application.streamingAssetsPath, internalFilename));  

					while (!loader.isDone ) {} 

					if (String.IsNullOrEmpty (loader.error)) {
						File.WriteAllBytes (newFilename, loader.bytes); 
						_streamingAssetMediaState [internalFilename] = true;

						// The path played keeps the original tags and is built from
						// persistentDataPath, so the native side receives the tag suffix again.
						PlayFile(channelInfo, Path.Combine(UnityEngine.Application.persistentDataPath, filename), true);
					} else {
						EvmevoDebug.LogError ("Failure loading image file url: " + loader.error); 

						// Remove the flag so an upload of this file can be retried
						lock (_streamingAssetMediaReadLock) {
							_streamingAssetMediaState.Remove(internalFilename);
						}
					}

					loader.Dispose ();  
					loader = null;
				} else {
					_streamingAssetMediaState [internalFilename] = true;
					PlayFile(channelInfo, Path.Combine(UnityEngine.Application.persistentDataPath, filename), true);
				}
			}

			if (isInPersistentPath) {
				PlayFile(channelInfo, Path.Combine(UnityEngine.Application.persistentDataPath, filename), true);
			}
		} 
		#endregion

		#region Member Variables

		/// <summary>
		/// Both members are shared by every channel, and the lock guards additions to and removals
		/// from the dictionary.
		/// </summary>
		static private object _streamingAssetMediaReadLock = new object();
		static private Dictionary<string, bool> _streamingAssetMediaState = new Dictionary<string, bool>();

		#endregion
	}
}
