/*
 * Adapts a delegate to ISampleGrabberCB so the audio grabber can call managed code for each
 * sample.
 */
using System;
using DirectShowLib;

namespace MediaSources.DirectShowHelpers
{
    class SGCallback: ISampleGrabberCB
    {
        private Func<double, IMediaSample, int> sampleCB;

        public SGCallback(Func<double, IMediaSample, int> sampleCB)
        {
            this.sampleCB = sampleCB;
        }

        /// <summary>
        /// Never called, because the grabber is registered with mode 0 (SampleCB); it returns 0.
        /// </summary>
        public int BufferCB(double SampleTime, IntPtr pBuffer, int BufferLen)
        {
            return 0;
        }

        public int SampleCB(double SampleTime, IMediaSample pSample)
        {
            return this.sampleCB(SampleTime, pSample);
        }
    }
}
