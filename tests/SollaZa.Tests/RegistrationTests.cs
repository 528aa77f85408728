using System;
using System.IO;
using SollaZa.Registration;
using Xunit;

namespace SollaZa.Tests
{
    public class RegistrationTests : IDisposable
    {
        // A GUID of this test's own.
        private static readonly Guid TestGuid = new Guid("0b7c4f3e-52a1-4d8e-9c61-2f0e8a7d3b15");
        private static readonly TimeSpan TrialTime = TimeSpan.FromDays(30);
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own folder, which
        /// Dispose removes.
        /// </summary>
        private readonly string directory = Path.Combine(Path.GetTempPath(), "SollaZaRegistrationTests", Guid.NewGuid().ToString());

        private string FileName
        {
            get { return Path.Combine(directory, "Registration.xml"); }
        }

        public void Dispose()
        {
            if (Directory.Exists(directory))
            {
                Directory.Delete(directory, true);
            }
        }

        private RegistrationState LoadXml(string body)
        {
            Directory.CreateDirectory(directory);
            File.WriteAllText(FileName, "<Registration>" + body + "</Registration>");
            return RegistrationSerializer.Load(FileName, TrialTime, TestGuid, new string[0]);
        }

        [Fact]
        public void SavedStateLoadsBackWithItsKeyAndInstallTime()
        {
            // Fixed values, not a key made for any GUID.
            var key = new ProductKey(0x1234ABCD, 0x0F1E2D3C);
            // A Local kind checks that the kind survives along with the time.
            DateTime installTime = new DateTime(2021, 5, 17, 13, 45, 12, DateTimeKind.Local);
            var state = new RegistrationState(TrialTime, TestGuid, key, installTime, new string[0]);

            RegistrationSerializer.Save(FileName, state);
            Assert.Contains("<ProductKey>" + KeyParser.KeyToString(key) + "</ProductKey>", File.ReadAllText(FileName));

            RegistrationState loaded = RegistrationSerializer.Load(FileName, TrialTime, TestGuid, new string[0]);
            Assert.Equal(key, loaded.Key);
            Assert.Equal(installTime, loaded.InstallTime);
            Assert.Equal(DateTimeKind.Local, loaded.InstallTime.Value.Kind);

            // Typed keys parse without dashes and in lower case.
            string typed = KeyParser.KeyToString(key).Replace("-", " ").ToLowerInvariant();
            Assert.Equal(key, KeyParser.StringToKey(typed));
        }

        [Fact]
        public void MissingFileOrMalformedKeyOrInstallTimeIsIgnored()
        {
            // The directory is never created here, so the file is missing. That yields an empty
            // state, not an exception.
            RegistrationState missing = RegistrationSerializer.Load(FileName, TrialTime, TestGuid, new string[0]);
            Assert.Null(missing.Key);
            Assert.Null(missing.InstallTime);

            // A key of the wrong shape and an unparseable time both become null rather than
            // failing the load.
            RegistrationState state = LoadXml("<ProductKey>12AB-34CD-56EF</ProductKey><InstallTime>not a time</InstallTime>");
            Assert.Null(state.Key);
            Assert.Null(state.InstallTime);

            state = LoadXml("<ProductKey>XYZ!</ProductKey>");
            Assert.Null(state.Key);
        }

        [Fact]
        public void OlderTextInstallDateStillLoads()
        {
            // A plain text date with no offset is still accepted.
            RegistrationState state = LoadXml("<InstallTime>2019-11-02T08:30:00</InstallTime>");
            Assert.Equal(new DateTime(2019, 11, 2, 8, 30, 0), state.InstallTime);
        }
    }
}
