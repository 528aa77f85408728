/*
 * Wraps a MediaApi to publish live lists of video and audio capture devices, and to deliver
 * captured frames and audio buffers onto a WPF dispatcher. The constructor registers device
 * listeners that keep the two DeviceCollections current, and Dispose releases those listeners
 * before the MediaApi. Video frames go into a bounded queue and the dispatcher takes only the
 * newest, so a slow UI skips frames instead of falling behind. Audio buffers are each copied and
 * posted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows.Threading;
using MediaSources;

namespace SollaZa.NewRecordingStudio.MediaCapture
{
	public class Capture2 : IDisposable
	{
		MediaApi mediaApi;
		
		public IObservable<IEnumerable<DeviceDesc>> VideoCaptureDevices
		{
			get { return videoDevices.Devices; }
		}
		
		public IObservable<IEnumerable<DeviceDesc>> AudioCaptureDevices
		{
			get { return audioDevices.Devices; }
		}
		
		DeviceCollection videoDevices = new DeviceCollection();
		DeviceCollection audioDevices = new DeviceCollection();
		
		CompositeDisposable subs = CompositeDisposable.Empty;
		
		public Capture2()
		{
			mediaApi = new MediaApi ();
			subs += mediaApi.ListenForVideoStreams(
                id => videoDevices.Add(id, mediaApi.GetStreamFriendlyName(id)),
                videoDevices.Remove
			);
			subs += mediaApi.ListenForAudioStreams (
                id => audioDevices.Add(id, mediaApi.GetStreamFriendlyName(id)),
                audioDevices.Remove
			);
		}
		
		public void Dispose()
		{
			subs.Dispose();
			mediaApi.Dispose();
		}
		
		public IEnumerable<VideoStreamFormat> VideoStreamFormats(int videoStreamId)
		{
			return mediaApi.GetSupportedVideoFormats(videoStreamId).ToList();
		}
		
		public void ShowVideoProperties(int videoStreamId, IntPtr owner)
		{
			mediaApi.ShowVideoPropertyPage(videoStreamId, owner);
		}
		
		public IDisposable ObserveVideoStream(int videoStreamId, VideoStreamFormat format, double fps, int bufferSize, Dispatcher dispatcher, Action<Tuple<RefCounted<VideoFrame>, TimeSpan>> onFrame)
		{
			var queue = new Queue<Tuple<VideoFrame, TimeSpan>>();
			
			DateTime firstFrame = DateTime.UtcNow;
			bool hasSetFirstFrame = false;
			
			Action<IVideoBuffer> onMediaFrame = frame => {
				// The first frame is stamped zero and starts the clock; each later frame gets the
				// wall-clock time elapsed since the first one arrived.
				TimeSpan frameTimestamp = TimeSpan.Zero;
				if (!hasSetFirstFrame) {
					hasSetFirstFrame = true;
					firstFrame = DateTime.UtcNow;
				} else {
					frameTimestamp = DateTime.UtcNow - firstFrame;
				}
				
				lock (queue) {
					queue.Enqueue (new Tuple<VideoFrame, TimeSpan> (BufferBuilders.MakeVideoFrame (frame), frameTimestamp));
					// Keeps at most bufferSize frames, and each evicted frame is disposed here.
					// With bufferSize 2, when a third frame arrives the oldest is dropped.
					while (queue.Count > bufferSize) {
						var oldestFrame = queue.Dequeue ();
						oldestFrame.Item1.Dispose ();
					}
				}

				// One dispatcher callback is queued per captured frame, at Background priority.
				// When several callbacks run after one drain, the later ones find the queue empty
				// and do nothing.
				dispatcher.BeginInvoke (new Action(() => {
					// Get the latest frame
					RefCounted<VideoFrame> latestFrame = null;
					TimeSpan latestTimestamp = TimeSpan.Zero;
					lock (queue) {
						// Frames older than the latest are dropped, so a dispatcher that runs behind
						// shows the newest frame with its own timestamp.
						while (queue.Count > 1) {
							queue.Dequeue ().Item1.Dispose ();
						}
						if (queue.Any ()) {
							var latest = queue.Dequeue ();
							// Once dequeued, the frame is no longer disposed by this method; it
							// passes to onFrame inside the RefCounted wrapper.
							latestFrame = latest.Item1.RefCount ();
							latestTimestamp = latest.Item2;
						}
					}
					
					// present it
					if (latestFrame != null) {
						onFrame (new Tuple<RefCounted<VideoFrame>, TimeSpan> (latestFrame, latestTimestamp));
					}
				}), DispatcherPriority.Background);
			};
			
			var subscription = mediaApi.ListenToVideoStream(
				videoStreamId, onMediaFrame, () => {}, () => {}, format, fps);
			
			// Stops the stream first so no new frames are enqueued, then disposes any frames still
			// waiting in the queue.
			return new AnonymousDisposable(() => {
				if (subscription != null) {
					subscription.Dispose();
				}
				lock (queue) {
					foreach (var queuedItem in queue) {
						queuedItem.Item1.Dispose();
					}
					queue.Clear();
				}
			});
		}
		
		public IDisposable ObserveAudioStream(int audioStreamId, Dispatcher dispatcher, Action<RefCounted<AudioBuffer>> onBuffer)
		{
			Action<IAudioBuffer> onMediaFrame = frame => {
				var copy = BufferBuilders.MakeAudioBuffer(frame);
				// Each buffer is copied on the capture side and posted at the default dispatcher
				// priority, with no dropping.
				dispatcher.BeginInvoke(new Action(() => {
					onBuffer(copy.RefCount());
				}));
			};
			
			return mediaApi.ListenToAudioStream(audioStreamId, onMediaFrame, () => {}, () => {});
		}
	}
	
	class DeviceCollection
	{
		public IObservable<IEnumerable<DeviceDesc>> Devices
		{
			get { return deviceSubject; }
		}
		
		List<DeviceDesc> devices = new List<DeviceDesc>();
		/// <summary>
		/// Starts with an empty list, so a new subscriber receives the current device list straight
		/// away.
		/// </summary>
		BehaviorSubject<IEnumerable<DeviceDesc>> deviceSubject = 
			new BehaviorSubject<IEnumerable<DeviceDesc>>(Enumerable.Empty<DeviceDesc>());
		
		public void Add(int id, string name)
		{
			devices.Add (new DeviceDesc(id, name));
			// A fresh copy is published, so lists already handed out don't change with later
			// edits. Adding an id that is already present adds a second entry.
			deviceSubject.OnNext(devices.ToList());
		}
		
		public void Remove(int id)
		{
			// Removes every entry with this id; an unknown id republishes the unchanged list.
			devices = devices.Where(x => x.Id != id).ToList();
			deviceSubject.OnNext(devices.ToList());
		}
	}
	
	public class DeviceDesc
	{
		public readonly int Id;
		public readonly string Name;
		
		public DeviceDesc(int id, string name)
		{
			this.Id = id;
			this.Name = name;
		}
	}
}
