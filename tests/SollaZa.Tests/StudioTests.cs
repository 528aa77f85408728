using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MediaSources;
using SollaZa.NewRecordingStudio;
using SollaZa.NewRecordingStudio.Controllers;
using SollaZa.NewRecordingStudio.MediaCapture;
using SollaZa.NewRecordingStudio.VideoRecording;
using SollaZa.Rendering2;
using SollaZa.Uploading.Youtube;
using Xunit;

namespace SollaZa.Tests
{
    public class StudioTests
    {
        class Sample
        {
            public int Input;
            public long Time;
            public byte[] Data;
        }

        // Reads the samples back from the WindowsMediaLib stand-in's output file: a header with
        // each stream and input media type, then input number, time, flags, length and bytes.
        static List<Sample> ReadStubFile(string path)
        {
            var samples = new List<Sample>();
            // FileShare.None fails to open while the recorder still holds the file, so this also
            // checks that Dispose closed it.
            using (var reader = new BinaryReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.None), Encoding.UTF8))
            {
                Assert.Equal("SZWMSTUB", Encoding.ASCII.GetString(reader.ReadBytes(8)));
                int streams = reader.ReadInt32();
                for (int i = 0; i < streams; i++)
                {
                    // The header fields are only skipped. Their order and sizes must match the
                    // writer exactly, or every sample after them is misread.
                    reader.ReadInt16();
                    reader.ReadString();
                    reader.ReadInt32();
                    for (int m = 0; m < 2; m++)
                    {
                        reader.ReadBytes(48);
                        reader.ReadBytes(reader.ReadInt32());
                    }
                }
                while (reader.BaseStream.Position < reader.BaseStream.Length)
                {
                    var sample = new Sample { Input = reader.ReadInt32(), Time = reader.ReadInt64() };
                    // The flags are skipped.
                    reader.ReadInt32();
                    sample.Data = reader.ReadBytes(reader.ReadInt32());
                    samples.Add(sample);
                }
            }
            return samples;
        }

        static RefCounted<VideoFrame> Frame(int width, int height, byte fill)
        {
            // 3 bytes per pixel, so a 4 × 2 frame holds 24 bytes.
            var frame = new VideoFrame(width, height, width * height * 3, false);
            // Every byte is set to the fill value, so a sample's first byte tells which frame it
            // was.
            Marshal.Copy(Enumerable.Repeat(fill, frame.DataLength).ToArray(), 0, frame.Data, frame.DataLength);
            return frame.RefCount();
        }

        static RefCounted<AudioBuffer> Audio(int samplesPerSecond, int bitsPerSample, int channels, byte[] data)
        {
            var buffer = new AudioBuffer(samplesPerSecond, bitsPerSample, channels, data.Length);
            Marshal.Copy(data, 0, buffer.Data, data.Length);
            return buffer.RefCount();
        }

        static byte[] Samples16(params short[] values)
        {
            // The bytes come in the machine's byte order, as BitConverter gives it.
            return values.SelectMany(BitConverter.GetBytes).ToArray();
        }

        [Fact]
        public void Recorder2_WritesFramesAndAudioToTheirInputsAndClosesTheFile()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".wmv");
            try
            {
                var recorder = new Recorder2(RecorderMode.AudioAndVideo, path);
                // 100 ms of 16-bit stereo at 44100 Hz.
                byte[] audioData = Enumerable.Range(0, 17640).Select(i => (byte)i).ToArray();

                // The caller releases every frame and buffer right after the call, as the
                // recording screen does, so the recorder must have used them by then.
                Action<RefCounted<VideoFrame>, int> video = (frame, ms) =>
                {
                    recorder.AppendVideoFrame(frame, TimeSpan.FromMilliseconds(ms));
                    frame.Release();
                };
                Action audio = () =>
                {
                    var buffer = Audio(44100, 16, 2, audioData);
                    recorder.AppendAudioSample(buffer);
                    buffer.Release();
                };

                // The encoder waits for the audio format, so this frame is dropped.
                video(Frame(4, 2, 1), 0);
                audio();
                video(Frame(4, 2, 2), 33);
                audio();
                video(Frame(4, 2, 3), 66);
                recorder.Dispose();

                var samples = ReadStubFile(path);
                var videoSamples = samples.Where(s => s.Input == 0).ToList();
                var audioSamples = samples.Where(s => s.Input == 1).ToList();
                // Every sample belongs to input 0 (video) or input 1 (audio).
                Assert.Equal(samples.Count, videoSamples.Count + audioSamples.Count);

                // Times are in 100 ns units: 33 ms is 330000 and 66 ms is 660000.
                Assert.Equal(new[] { 330000L, 660000L }, videoSamples.Select(s => s.Time));
                Assert.Equal(new byte[] { 2, 3 }, videoSamples.Select(s => s.Data[0]));
                Assert.All(videoSamples, s => Assert.Equal(4 * 2 * 3, s.Data.Length));
                // All bytes still equal shows the frame data was copied before the caller released
                // it.
                Assert.All(videoSamples, s => Assert.All(s.Data, b => Assert.Equal(s.Data[0], b)));

                // Audio starts at the video time reached when the encoder opened and advances by
                // each buffer's duration.
                Assert.Equal(new[] { 0L, 1000000L }, audioSamples.Select(s => s.Time));
                Assert.All(audioSamples, s => Assert.Equal(audioData, s.Data));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void Recorder2_WithoutSamples_WritesNoFile()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".wmv");
            // A single audio buffer with no video frame leaves nothing to write.
            var recorder = new Recorder2(RecorderMode.AudioAndVideo, path);
            var buffer = Audio(44100, 16, 2, new byte[400]);
            recorder.AppendAudioSample(buffer);
            buffer.Release();
            recorder.Dispose();
            Assert.False(File.Exists(path));
        }

        [Fact]
        public void VideoFormats_ChoosesWidestUpTo640AmongLeastCompressed()
        {
            var formats = new[]
            {
                new VideoStreamFormat(320, 240, 0, 5, 30),
                new VideoStreamFormat(640, 480, 0, 5, 30),
                new VideoStreamFormat(800, 600, 0, 5, 15),
                new VideoStreamFormat(640, 360, 1, 5, 30),
            };
            Assert.Equal(3, VideoFormats.GetUserVisibleFormats(formats).Count());
            Assert.Same(formats[1], VideoFormats.GetBestFormat(formats));
            // Without the 320-wide format, 640 × 480 still wins, because 800 is over the limit.
            Assert.Same(formats[1], VideoFormats.GetBestFormat(formats.Skip(1)));

            // With nothing at most 640 wide, the narrowest visible format is chosen.
            var wide = new[] { new VideoStreamFormat(1280, 720, 0, 5, 30), new VideoStreamFormat(960, 720, 0, 5, 30) };
            Assert.Same(wide[1], VideoFormats.GetBestFormat(wide));
            // An empty list gives null rather than throwing.
            Assert.Null(VideoFormats.GetBestFormat(new VideoStreamFormat[0]));

            Assert.True(VideoFormats.FormatMatchesSize(formats[1], new System.Windows.Size(640, 480)));
            // A match needs both width and height equal.
            Assert.False(VideoFormats.FormatMatchesSize(formats[1], new System.Windows.Size(640, 360)));
        }

        [Fact]
        public void MemoryCell_ReplaysCurrentValueAndSkipsRepeats()
        {
            var cell = new MemoryCell<RecordingCompositingMode>(new RecordingCompositingMode { Type = CompositingMode.ChromaKey });
            var seen = new List<RecordingCompositingMode>();
            // FromNow hands the current value to a new subscriber at once, so seen[0] is the
            // starting mode.
            cell.FromNow.Subscribe(seen.Add);

            // An equal mode in a new instance is a repeat; another corner is a change.
            cell.SetValue(new RecordingCompositingMode { Type = CompositingMode.ChromaKey });
            cell.SetValue(new RecordingCompositingMode { Type = CompositingMode.PictureInPicture, PipCorner = PipCorner.TopRight });
            cell.SetValue(new RecordingCompositingMode { Type = CompositingMode.PictureInPicture, PipCorner = PipCorner.TopRight });

            Assert.Equal(2, seen.Count);
            Assert.Equal(CompositingMode.ChromaKey, seen[0].Type);
            Assert.Equal(PipCorner.TopRight, seen[1].PipCorner);

            var late = new List<RecordingCompositingMode>();
            cell.FromNow.Subscribe(late.Add);
            // A late subscriber gets only the latest value, not the history.
            Assert.Equal(new[] { seen[1] }, late);
        }

        [Fact]
        public void ObservableValue_ReplaysToEachSubscriberSkipsRepeatsAndFeedsCombinedSubscriptions()
        {
            var volume = new ObservableValue<double>(0.25);
            var lifetime = new CancellationTokenSource();
            var seen = new List<double>();
            // The subscriber receives 0.25 at once. Setting 0.25 again is a repeat and is skipped.
            volume.CurrentAndFuture.Subscribe(lifetime.Token, seen.Add);

            volume.Value = 0.25;
            volume.Value = 0.5;
            Assert.Equal(new[] { 0.25, 0.5 }, seen);

            // Combined with a cell, the action runs at once with both current values.
            var slide = new MemoryCell<int>(3);
            var combined = new List<string>();
            Observing.Subscribe2(lifetime.Token, volume.CurrentAndFuture, slide.FromNow, (v, s) => combined.Add(v + "/" + s));
            Assert.Equal(new[] { "0.5/3" }, combined);

            // Cancelling the token ends both subscriptions, but the value itself still changes.
            lifetime.Cancel();
            volume.Value = 0.75;
            slide.SetValue(4);
            Assert.Equal(new[] { 0.25, 0.5 }, seen);
            Assert.Single(combined);
            Assert.Equal(0.75, volume.Value);
        }

        [Fact]
        public void AudioBufferProcessing_PeakLevelAndDuration()
        {
            var loud = Audio(44100, 16, 2, Samples16(0, 16384, -32768, 100));
            var quiet = Audio(44100, 16, 1, Samples16(0, -16384, 8192));
            var eightBit = Audio(8000, 8, 1, new byte[] { 0, 255, 128 });
            // Consistent with dividing the peak magnitude by 32768: −32768 gives 1.0 and −16384
            // gives 0.5.
            Assert.Equal(1.0, AudioBufferProcessing.MaxSample(loud.Value));
            Assert.Equal(0.5, AudioBufferProcessing.MaxSample(quiet.Value));
            Assert.Equal(0.0, AudioBufferProcessing.MaxSample(eightBit.Value));

            // 17640 / (44100 × 2 channels × 2 bytes) = 0.1 s. 2000 / (8000 × 1 × 1) = 0.25 s.
            Assert.Equal(TimeSpan.FromMilliseconds(100), Audio(44100, 16, 2, new byte[17640]).Value.GetDuration());
            Assert.Equal(TimeSpan.FromMilliseconds(250), Audio(8000, 8, 1, new byte[2000]).Value.GetDuration());
        }

        [Fact]
        public void YoutubeApi_DoUpload_SendsTheFileReportsProgressAndReadsTheWatchLink()
        {
            int port;
            // HttpListener prefixes need a concrete port, so a free one is found through a
            // TcpListener on port 0 first.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            string path = Path.GetTempFileName();
            // Varied bytes make a reordered or truncated body show up in the comparison.
            byte[] content = Enumerable.Range(0, 5000).Select(i => (byte)(i * 7)).ToArray();
            File.WriteAllBytes(path, content);

            var listener = new HttpListener();
            // The session URL below falls under this prefix.
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/upload/");
            listener.Start();
            try
            {
                string method = null;
                byte[] received = null;
                var server = Task.Run(() =>
                {
                    // Only one request is served, so the whole upload must arrive as one request.
                    var context = listener.GetContext();
                    method = context.Request.HttpMethod;
                    using (var body = new MemoryStream())
                    {
                        context.Request.InputStream.CopyTo(body);
                        received = body.ToArray();
                    }
                    // DoUpload reads the returned link from the media:player url in this Atom
                    // entry.
                    byte[] reply = Encoding.UTF8.GetBytes(
                        "<?xml version='1.0'?><entry xmlns='http://www.w3.org/2005/Atom' xmlns:media='http://search.yahoo.com/mrss/'>" +
                        "<media:group><media:player url='https://www.youtube.com/watch?v=abc123'/></media:group></entry>");
                    context.Response.ContentType = "application/atom+xml";
                    context.Response.OutputStream.Write(reply, 0, reply.Length);
                    context.Response.Close();
                });

                var progress = new List<float>();
                string link = YoutubeApi.DoUpload(path, new Uri("http://127.0.0.1:" + port + "/upload/session"), progress.Add);
                // The 10 s limit makes a hung server fail the test instead of blocking it.
                Assert.True(server.Wait(10000));

                Assert.Equal("https://www.youtube.com/watch?v=abc123", link);
                Assert.Equal("PUT", method);
                Assert.Equal(content, received);
                Assert.Equal(1f, progress.Last());
                // With 5000 bytes, progress is reported more than twice, never decreases and ends
                // at 1.
                Assert.True(progress.Count > 2);
                Assert.True(progress.Zip(progress.Skip(1), (a, b) => a <= b).All(x => x));
            }
            finally
            {
                listener.Close();
                File.Delete(path);
            }
        }
    }
}
