// Stand-in for the Windows Media Format SDK writer: no WMV encoding is done. The output file gets
// a header describing the profile's streams and the inputs' media types, then every sample as
// written: input number, time (100 ns units), flags, length and the sample bytes.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace WindowsMediaLib
{
    internal class Writer : IWMWriter, IWMWriterAdvanced
    {
        private const string FileMagic = "SZWMSTUB";

        private Profile profile;
        private string fileName;
        private MediaProps[] inputs;
        private BinaryWriter output;

        internal bool IsLiveSource { get; private set; }

        /// <summary>
        /// The flag is only stored and never changes writing, while the SDK changes its buffering
        /// for live sources.
        /// </summary>
        public void SetLiveSource(bool isLiveSource)
        {
            IsLiveSource = isLiveSource;
        }

        public void SetProfile(IWMProfile profile)
        {
            CheckNotWriting();
            this.profile = profile as Profile;
            if (this.profile == null)
            {
                throw HResult.Error("No profile given.", HResult.E_POINTER);
            }
            inputs = new MediaProps[this.profile.Streams.Count];
            for (int i = 0; i < inputs.Length; i++)
            {
                inputs[i] = new MediaProps(this.profile.Streams[i].MajorType);
            }
        }

        public void SetOutputFilename(string fileName)
        {
            CheckNotWriting();
            this.fileName = fileName;
        }

        /// <summary>
        /// This always returns fresh properties with only the major type set, while the SDK returns
        /// the input's current media properties, including any set with SetInputProps.
        /// </summary>
        public void GetInputProps(int inputNum, out IWMInputMediaProps props)
        {
            CheckInput(inputNum);
            props = new MediaProps(inputs[inputNum].MajorType);
        }

        public void SetInputProps(int inputNum, IWMInputMediaProps props)
        {
            CheckNotWriting();
            CheckInput(inputNum);
            var media = props as MediaProps;
            if (media == null)
            {
                throw HResult.Error("No input properties given.", HResult.E_POINTER);
            }
            inputs[inputNum] = media;
        }

        public void BeginWriting()
        {
            CheckNotWriting();
            if (profile == null || string.IsNullOrEmpty(fileName))
            {
                throw HResult.Error("A profile and an output file are needed before writing.", HResult.E_UNEXPECTED);
            }
            try
            {
                output = new BinaryWriter(new FileStream(fileName, FileMode.Create, FileAccess.Write), Encoding.UTF8);
                output.Write(Encoding.ASCII.GetBytes(FileMagic));
                output.Write(profile.Streams.Count);
                for (int i = 0; i < profile.Streams.Count; i++)
                {
                    MediaProps stream = profile.Streams[i];
                    output.Write(stream.StreamNumber);
                    output.Write(stream.ConnectionName ?? "");
                    output.Write(stream.Bitrate);
                    WriteMediaType(stream);
                    WriteMediaType(inputs[i]);
                }
            }
            catch (IOException e)
            {
                CloseOutput();
                throw HResult.Error(e.Message, e.HResult);
            }
            catch (UnauthorizedAccessException e)
            {
                CloseOutput();
                throw HResult.Error(e.Message, e.HResult);
            }
        }

        public void EndWriting()
        {
            CheckWriting();
            try
            {
                output.Flush();
            }
            catch (IOException e)
            {
                throw HResult.Error(e.Message, e.HResult);
            }
            finally
            {
                CloseOutput();
            }
        }

        public void AllocateSample(int size, out INSSBuffer sample)
        {
            if (size < 0)
            {
                throw HResult.Error("Negative sample size.", HResult.E_INVALIDARG);
            }
            sample = SampleBuffer.Create(size);
        }

        public void WriteSample(int inputNum, long sampleTime, SampleFlag flags, INSSBuffer sample)
        {
            CheckWriting();
            CheckInput(inputNum);
            if (sample == null)
            {
                throw HResult.Error("No sample given.", HResult.E_POINTER);
            }
            byte[] data = SampleBuffer.GetBytes(sample);
            try
            {
                output.Write(inputNum);
                output.Write(sampleTime);
                output.Write((int)flags);
                output.Write(data.Length);
                output.Write(data);
            }
            catch (IOException e)
            {
                throw HResult.Error(e.Message, e.HResult);
            }
        }

        private void WriteMediaType(MediaProps media)
        {
            output.Write(media.MajorType.ToByteArray());
            output.Write(media.SubType.ToByteArray());
            output.Write(media.FormatType.ToByteArray());
            output.Write(media.Format.Length);
            output.Write(media.Format);
        }

        private void CloseOutput()
        {
            if (output != null)
            {
                output.Close();
                output = null;
            }
        }

        private void CheckInput(int inputNum)
        {
            if (inputs == null || inputNum < 0 || inputNum >= inputs.Length)
            {
                throw HResult.Error("No input " + inputNum + ".", HResult.E_INVALIDARG);
            }
        }

        private void CheckWriting()
        {
            if (output == null)
            {
                throw HResult.Error("The writer is not writing.", HResult.E_UNEXPECTED);
            }
        }

        private void CheckNotWriting()
        {
            if (output != null)
            {
                throw HResult.Error("The writer is already writing.", HResult.E_UNEXPECTED);
            }
        }
    }
}
