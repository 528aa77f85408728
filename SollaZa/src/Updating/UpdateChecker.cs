/*
 * Checks a web service for a newer release of the running assembly on a background thread and
 * publishes the outcome as an observable. The constructor starts the check at once. Subscribers to
 * Result first see a Waiting result, then the final result, which is posted through the given
 * dispatcher so that observers run on that dispatcher's thread.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Windows.Threading;
using System.Reflection;
using SollaZa.net.lorsarix.webservices;

namespace SollaZa.Updating
{
	public class UpdateChecker
	{
		public IObservable<UpdateCheckResult> Result { get { return resultSubject; } }
		/// <summary>
		/// A BehaviorSubject replays its latest value, so a subscriber that attaches after the
		/// check has finished still receives the outcome.
		/// </summary>
		BehaviorSubject<UpdateCheckResult> resultSubject
			= new BehaviorSubject<UpdateCheckResult>(new UpdateCheckResult(UpdateResultType.Waiting, null));
		Thread thread;
		string appId;
		Dispatcher dispatcher;

		public UpdateChecker(string appId, Dispatcher dispatcher)
		{
			if (dispatcher == null)
			{
				throw new ArgumentNullException("dispatcher");
			}
			this.appId = appId;
			this.dispatcher = dispatcher;
			thread = new Thread(new ThreadStart(SendRequest));
			thread.Start();
		}

		public void Abort()
		{
			thread.Abort();
		}

		void SendRequest()
		{
			UpdateCheckResult checkResult = null;
			try
			{
				Assembly executingAssembly = Assembly.GetExecutingAssembly();
				AssemblyName assemblyName = new AssemblyName(executingAssembly.FullName);
				string appVersion = assemblyName.Version.ToString(4);
				VersionQuery webService = new VersionQuery();
				UpdateInfo updateInfo = webService.QueryForProductUpdate(appId, appVersion);
				if (updateInfo.UpdateAvailable)
				{
					checkResult = new UpdateCheckResult(UpdateResultType.UpdateAvailable, updateInfo.DownloadUrl);
				}
				else
				{
					// A result with no update carries an empty string, while error and waiting
					// results carry null.
					checkResult = new UpdateCheckResult(UpdateResultType.UpdateNotFound, "");
				}
			}
			catch (Exception)
			{
				// Any failure becomes ConnectionError with no URL, including a null updateInfo,
				// which throws on the property read above.
				checkResult = new UpdateCheckResult(UpdateResultType.ConnectionError, null);
			}

			dispatcher.BeginInvoke(new Action(() =>
			{
				resultSubject.OnNext(checkResult);
			}));
		}
	}

	public class UpdateCheckResult
	{
		public UpdateResultType UpdateResultType { get; private set; }
		public string DownloadUrl { get; private set; }

		public UpdateCheckResult(UpdateResultType resultType, string downloadUrl)
		{
			UpdateResultType = resultType;
			this.DownloadUrl = downloadUrl;
		}
	}
}
