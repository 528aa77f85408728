/*
 * Uploads a video file to YouTube. Sign-in, including the browser dialog, and creation of the
 * upload address run synchronously on the caller's thread. Only the byte transfer runs as a
 * background task. Progress values go back to the calling thread's dispatcher, and a cancel takes
 * effect between chunks.
 */
using System;
using System.Windows.Threading;
using System.Threading;
using System.Threading.Tasks;
using SollaZa.Uploading.Youtube;
using SollaZa.Uploading.OAuth2;

namespace SollaZa.Uploading
{
	public static class ICPWinYoutubeUpload
	{
		private const string CLIENT_ID = "YOUR_CLIENT_ID.apps.googleusercontent.com";
		private const string CLIENT_SECRET = "YOUR_CLIENT_SECRET";
		private const string YoutubeApiKey = "YOUR_API_KEY";
		private const string FilmCategory = "Film";

		public static Task Upload(string filePath, string name, string description, string keywords,
			CancellationToken cancellation, Action<float> progressCallback)
		{
			// This is captured on the calling thread because inside the task CurrentDispatcher
			// would belong to the worker thread instead.
			Dispatcher dispatcher = Dispatcher.CurrentDispatcher;
			AuthTokens tokens = YoutubeApi.Authenticate(CLIENT_ID, CLIENT_SECRET);
			UploadUriResult result = YoutubeApi.GenerateResumableUploadURI(tokens.AccessToken, YoutubeApiKey, name, description, keywords, FilmCategory);
			if (result.Type != UploadUriResultType.Success)
			{
				throw new ApplicationException("Can't prepare upload: " + (result.Error ?? result.Type.ToString()));
			}
			// Do upload on a background thread
			return Task.Factory.StartNew(() =>
			{
				YoutubeApi.DoUpload(filePath, result.Uri, progress =>
				{
					// A cancel stops the running upload at its next chunk.
					cancellation.ThrowIfCancellationRequested();
					// Notify main thread of upload progress
					dispatcher.BeginInvoke(progressCallback, progress);
				});
			}, cancellation);
		}
	}
}
