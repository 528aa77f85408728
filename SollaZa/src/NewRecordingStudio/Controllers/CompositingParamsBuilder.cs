/*
 * Copies the current chroma key settings and compositing mode out of a RecordingState into a new
 * CompositingParameters object. Each setting's value is read at the moment of the call.
 */
using System;
using SollaZa.Rendering2;
using System.Windows;

namespace SollaZa.NewRecordingStudio.Controllers
{
	public static class CompositingParamsBuilder
	{
		public static CompositingParameters GetCompositingParams(RecordingState recordingState)
		{
			var compParams = new CompositingParameters { 
                KeyColor = recordingState.chromaColor.GetValue(),
                ForegroundLimit = recordingState.chromaTolerance.GetValue(),
                BackgroundLimit = recordingState.chromaSmoothness.GetValue()
            };
			// The type, split-screen mode and PiP corner are all read from the same compositing
			// mode value.
			compParams.CompositingMode = recordingState.compositingMode.Value.Type;
			compParams.SplitScreenMode = recordingState.compositingMode.Value.SplitScreenMode;
			compParams.PipCorner = recordingState.compositingMode.Value.PipCorner;
			
			return compParams;
		}
	}
}
