using System;
using System.Net;
using System.Net.Sockets;
using System.Reactive.Linq;
using System.Windows.Threading;
using SollaZa.net.lorsarix.webservices;
using SollaZa.Properties;
using SollaZa.Updating;
using UpdateService;
using Xunit;

namespace SollaZa.Tests
{
    /// <summary>
    /// The update check against stubs/UpdateService on a free loopback port, the program's
    /// service URL setting pointed at it. The installed version is SollaZa's assembly version,
    /// as UpdateChecker sends it.
    /// </summary>
    public class UpdateCheckTests : IDisposable
    {
        private const string UrlSetting = "SollaZa_net_lorsarix_webservices_VersionQuery";
        private const string DownloadUrl = "http://127.0.0.1/downloads/SollaZa-setup.exe";
        private static readonly Version Installed = typeof(UpdateChecker).Assembly.GetName().Version;

        private readonly UpdateServer server;
        private readonly string originalUrl;

        public UpdateCheckTests()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            server = new UpdateServer(new[]
            {
                new ProductRelease("newer", new Version(Installed.Major, Installed.Minor, Installed.Build + 1, 0), DownloadUrl),
                new ProductRelease("same", Installed, DownloadUrl),
            });
            server.Start("http://127.0.0.1:" + port + "/");
            originalUrl = Settings.Default.SollaZa_net_lorsarix_webservices_VersionQuery;
            Settings.Default[UrlSetting] = "http://127.0.0.1:" + port + "/VersionQuery.asmx";
        }

        public void Dispose()
        {
            server.Stop();
            Settings.Default[UrlSetting] = originalUrl;
        }

        [NotOnMonoFact]
        public void UpdateChecker_ReportsAvailableNotFoundAndConnectionError()
        {
            UpdateCheckResult newer = Check("newer");
            Assert.Equal(UpdateResultType.UpdateAvailable, newer.UpdateResultType);
            Assert.Equal(DownloadUrl, newer.DownloadUrl);

            Assert.Equal(UpdateResultType.UpdateNotFound, Check("same").UpdateResultType);

            server.Stop();
            Assert.Equal(UpdateResultType.ConnectionError, Check("newer").UpdateResultType);
        }

        // The web service call UpdateChecker makes, built the same way (URL from Settings); this
        // part also runs under Mono.
        [Fact]
        public void VersionQuery_AnswersFromServiceAndFailsWithoutIt()
        {
            string installed = Installed.ToString(4);

            UpdateInfo newer = new VersionQuery().QueryForProductUpdate("newer", installed);
            Assert.True(newer.UpdateAvailable);
            Assert.Equal(DownloadUrl, newer.DownloadUrl);

            Assert.False(new VersionQuery().QueryForProductUpdate("same", installed).UpdateAvailable);

            server.Stop();
            Assert.Throws<WebException>(() => new VersionQuery().QueryForProductUpdate("newer", installed));
        }

        /// <summary>Starts UpdateChecker as the program does and pumps the dispatcher until it reports.</summary>
        private static UpdateCheckResult Check(string appId)
        {
            Dispatcher dispatcher = Dispatcher.CurrentDispatcher;
            var frame = new DispatcherFrame();
            UpdateCheckResult result = null;
            var checker = new UpdateChecker(appId, dispatcher);
            using (checker.Result.Where(r => r.UpdateResultType != UpdateResultType.Waiting).Subscribe(r =>
            {
                result = r;
                frame.Continue = false;
            }))
            {
                var timeout = new DispatcherTimer(TimeSpan.FromSeconds(30), DispatcherPriority.Normal, (s, e) => frame.Continue = false, dispatcher);
                Dispatcher.PushFrame(frame);
                timeout.Stop();
            }
            Assert.NotNull(result);
            return result;
        }
    }

    /// <summary>
    /// Mono's Dispatcher does not implement BeginInvoke(Delegate, params object[]), through which
    /// UpdateChecker reports, so a test needing it is skipped there.
    /// </summary>
    internal sealed class NotOnMonoFactAttribute : FactAttribute
    {
        public NotOnMonoFactAttribute()
        {
            if (Type.GetType("Mono.Runtime") != null)
            {
                Skip = "Mono's Dispatcher.BeginInvoke(Delegate, object[]) is not implemented";
            }
        }
    }
}
