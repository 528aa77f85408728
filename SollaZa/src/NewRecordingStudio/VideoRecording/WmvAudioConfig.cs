/*
 * Chooses an audio stream configuration for a Windows Media profile by walking every format of
 * every audio codec the profile manager offers, with VBR turned off per codec. The first format
 * whose wave header matches the requested sample rate, channel count and bit depth is used. If
 * none matches, the first format enumerated is used instead, and null comes back only when there
 * are no formats at all.
 */
using System;
using WindowsMediaLib;
using WindowsMediaLib.Defs;

namespace SollaZa.NewRecordingStudio.VideoRecording
{
	public static class WmvAudioConfig
	{
		public static IWMStreamConfig FindAudioCodec(
			IWMProfileManager profileManager, int streamNum, 
			int samplesPerSec, int numChannels, int bitsPerSample)
		{
			IWMCodecInfo3 codecInfo = (IWMCodecInfo3)profileManager;
			IWMStreamConfig firstCodec = null; 
			IWMStreamConfig matchingCodec = null;
			
			// Enumeration continues after a match; only the first match and the first format are
			// kept.
			WithCodecFormats (codecInfo, config => {
				if (firstCodec == null) {
					firstCodec = config;
				}
				if (matchingCodec == null && AcceptFormat (config, samplesPerSec, numChannels, bitsPerSample)) {
					matchingCodec = config;
				}
			});
			
			var codec = matchingCodec != null ? matchingCodec : firstCodec;
			
			if (codec != null) {
				codec.SetStreamNumber ((short)streamNum);
				codec.SetConnectionName ("audio");
			}
			return codec;
		}
		
		static bool AcceptFormat (IWMStreamConfig config, int samplesPerSec, int numChannels, int bitsPerSample)
		{
			AMMediaType media = GetMediaType (config);
			try {
				// Only WaveEx formats are compared; any other format type is rejected.
				if (media.formatType != FormatType.WaveEx) {
					return false;
				}
				var format = new WaveFormatEx ();
				System.Runtime.InteropServices.Marshal.PtrToStructure (media.formatPtr, format);
				return format.nSamplesPerSec == samplesPerSec && format.nChannels == numChannels && format.wBitsPerSample == bitsPerSample;
			} finally {
				// Freed in finally so the format block is released whichever way the method
				// returns.
				WMUtils.FreeWMMediaType (media);
			}
		}
		
		static AMMediaType GetMediaType (IWMStreamConfig config)
		{
			IWMMediaProps mediaProps = (IWMMediaProps)config;
			
			int mediaTypeSize = 0;
			// The first call, with no media type, only reports the size needed; the second call
			// fills the media type.
			mediaProps.GetMediaType (null, ref mediaTypeSize);
			
			var media = new AMMediaType ();
			media.formatSize = mediaTypeSize;
			mediaProps.GetMediaType (media, ref mediaTypeSize);
			
			return media;
		}
		
		static void WithCodecFormats (IWMCodecInfo3 codecInfo, Action<IWMStreamConfig> action)
		{
			int numInfos;
			codecInfo.GetCodecInfoCount (MediaType.Audio, out numInfos);
			for (int c = 0; c < numInfos; ++c) {
				byte[] vbrDisabled = BitConverter.GetBytes (0);
				try {
					// A codec that rejects the VBR setting is still enumerated; the failure is
					// ignored.
					codecInfo.SetCodecEnumerationSetting (
						MediaType.Audio, c, "_VBRENABLED", AttrDataType.BOOL,
						vbrDisabled, vbrDisabled.Length
					);
				} catch {
					// Do nothing
				}
				
				int numFormats;
				codecInfo.GetCodecFormatCount (MediaType.Audio, c, out numFormats);
				for (int f = 0; f < numFormats; ++f) {
					IWMStreamConfig outputStreamConfig;
					codecInfo.GetCodecFormat (MediaType.Audio, c, f, out outputStreamConfig);
					action (outputStreamConfig);
				}
			}
		}
	}
}
