/*
 * Static Unity audio helpers: reading the output sample rate, adding an AudioSource to a
 * GameObject, and filling an audio callback buffer from the native library. FillAudioBuffers is
 * the data path: it refills a cached per-channel buffer from native code only every useCount
 * calls, or when no buffer exists yet, then copies that cache into Unity's buffer.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Runtime.InteropServices;
using EvmevoNative = ObreNix.EvmevoNative;

namespace evmevo
{
    static class AudioManager
    {        
        public static int GetCurrentSampleRate(bool audioSupport)
		{
			int currentSampleRate = 0;
			// The result stays 0 when audio support is off, when the configured rate is 0, or when
			// reading the settings throws.
			if (audioSupport)
			{
				try
		        {
		            if (AudioSettings.GetConfiguration().sampleRate != 0)
		            {
		               	currentSampleRate = AudioSettings.outputSampleRate;
		            }
				}
				catch (Exception ex)
		        {
					currentSampleRate = 0;
					EvmevoDebug.LogWarning("Audio sample rate could not be obtained. Exception: " + ex);
		        }
			}
			return currentSampleRate;
		}

        public static void AttachSourceToObject(GameObject gameObject, bool is3D)
        {
            AudioSource existingSource = gameObject.GetComponent<AudioSource>();
            if (existingSource == null)
            {
                AudioSource newSource = gameObject.AddComponent<AudioSource>();
                // Only a newly added source gets this: 1 is fully 3D and 0 is fully 2D, and an
                // existing source keeps its blend.
                newSource.spatialBlend = is3D ? 1.0f : 0.0f;
            }
        }

		public static void FillAudioBuffers(float[] data, int channels, EvmevoChannelInfo channel)
		{
            if(channel.PublicData.AllowAudioSupport)
            {
                channel.AudioBufferSyncCount++;
                // With useCount 3, the native refill runs on every third call; a null buffer
                // forces the first refill, and a useCount of 0 or less refills on every call.
                if (channel.AudioBufferSyncCount >= channel.useCount || channel.AudioBuffer == null)
                { 
                    channel.AudioBufferSyncCount = 0;
                    float[] temp = new float[data.Length];

                    // Pinning keeps the garbage collector from moving temp while native code
                    // writes through the raw pointer.
                    GCHandle pinnedArray = GCHandle.Alloc(temp, GCHandleType.Pinned);
                    IntPtr pointer = pinnedArray.AddrOfPinnedObject();

                    // The frame count is floats divided by channels, so 2048 stereo floats give
                    // 1024 frames.
                    EvmevoNative.TextureFillAudioBuffers(channel.nativeId, pointer, temp.Length / channels, channel.AudioSampleRate, channels);

                    pinnedArray.Free();

                    channel.AudioBuffer = temp;
                }

                // On a length mismatch, data is left untouched.
                if (data.Length == channel.AudioBuffer.Length)
                { 
                    channel.AudioBuffer.CopyTo(data, 0);
                }
            }
		}
    }
}
