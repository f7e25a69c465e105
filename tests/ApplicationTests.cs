/*
 * Tests ApplicationManager's static behavior: status texts, an installation id bound to the
 * machine by a hash, certificate validation with its prompts and diagnostics, temp cleanup on
 * dispose, handing arguments to a running instance, and ending the GTK main loop. Each test calls
 * TestEnvironment.Reset first because ApplicationManager, OptionManager and PolicyManager keep
 * static state shared across tests. Certificates come from openssl into a per-run temp folder.
 * Private static fields of ApplicationManager are read or set through reflection to reach caches
 * and queues the public members hide.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Security;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using Client.RPC;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;
using Xunit;

namespace Daldevel.RemoteDesktopManager.Tests
{
    public class ApplicationTests
    {
        /// <summary>
        /// Passed as the reported error to act like an untrusted chain, so acceptance must come
        /// from options, policy, known thumbprints or a chain that builds.
        /// </summary>
        private const SslPolicyErrors ChainErrors = SslPolicyErrors.RemoteCertificateChainErrors;

        /// <summary>
        /// Made once per run under a fresh GUID in "N" form (32 hex digits), so key and certificate
        /// files of separate runs never mix.
        /// </summary>
        private static readonly string CertificateFolder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "daldevel-tests", Guid.NewGuid().ToString("N"))).FullName;

        /// <summary>
        /// A certificate for the host, made by openssl (Mono has no CertificateRequest):
        /// self-signed, or signed by the one made last for the issuer host.
        /// </summary>
        private static X509Certificate2 MakeCertificate(string host, string issuer = null)
        {
            // With an issuer, openssl signs with that host's .der and .key from the same folder,
            // so the issuer must be made first in this run; making a host again overwrites its
            // files with a new key.
            var signer = issuer == null ? "" : $" -CA {issuer}.der -CAkey {issuer}.key";
            var start = new ProcessStartInfo("openssl", $"req -x509 -newkey rsa:2048 -nodes -keyout {host}.key -subj /CN={host} -addext subjectAltName=DNS:{host} -days 2 -outform DER -out {host}.der{signer}") { UseShellExecute = false, RedirectStandardError = true, WorkingDirectory = CertificateFolder };
            using (var process = Process.Start(start))
            {
                // Draining the redirected stderr before waiting keeps openssl from blocking on a
                // full pipe; the text is discarded, so a failed run only shows when the .der file
                // below cannot be read.
                process.StandardError.ReadToEnd();
                process.WaitForExit();
            }
            // Only the DER public certificate is loaded, with no private key, which is all
            // validation needs.
            return new X509Certificate2(File.ReadAllBytes(Path.Combine(CertificateFolder, host + ".der")));
        }

        private static X509Chain NoRevocationChain()
        {
            // The test certificates have no revocation endpoints, so NoCheck keeps revocation from
            // adding chain errors of its own.
            var chain = new X509Chain();
            chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
            return chain;
        }

        private static FieldInfo Field(string name)
        {
            // Returns null for a name that is not a non-public static field, which makes the later
            // GetValue or SetValue call throw.
            return typeof(ApplicationManager).GetField(name, BindingFlags.NonPublic | BindingFlags.Static);
        }

        [Fact]
        public void StatusTextsShowVersionMemoryAndRunningTime()
        {
            TestEnvironment.Reset();

            Assert.Equal(typeof(ApplicationManager).Assembly.GetName().Version.ToString(), ApplicationManager.Version);
            Assert.Matches(@"^Running since \d\d:\d\d:\d\d$", ApplicationManager.RunningSinceText);
            // The pattern forbids a leading zero, so a reported 0 MB fails.
            Assert.Matches(@"^[1-9]\d* MB$", ApplicationManager.MemoryUsageText);
            Assert.False(ApplicationManager.IsMac);
        }

        [Fact]
        public void InstallationIdIsKeptWhileItsHashMatchesAndReplacedOtherwise()
        {
            // The property caches its id in this field; emptying it before each read makes it
            // consult the options again.
            var field = Field("applicationInstallUniqueID");
            string Hash(string id)
            {
                using (var sha = SHA512.Create())
                {
                    // SHA-512 of the UTF-8 id followed by the machine name, as 128 uppercase hex
                    // characters; for example "kept-id" on a machine named HOST hashes
                    // "kept-idHOST".
                    return string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(id + Environment.MachineName)).Select(b => b.ToString("X2")));
                }
            }

            TestEnvironment.Reset();
            OptionManager.OptionExtension.InstallationID = "kept-id";
            OptionManager.OptionExtension.InstallationIDHash = Hash("kept-id");
            field.SetValue(null, "");
            Assert.Equal("kept-id", ApplicationManager.ApplicationInstallUniqueID);

            TestEnvironment.Reset();
            OptionManager.OptionExtension.InstallationID = "copied-id";
            // A hash of another id stands for options copied from a different machine, so the
            // stored id must be dropped for a new GUID.
            OptionManager.OptionExtension.InstallationIDHash = Hash("copied-id-from-another-machine");
            field.SetValue(null, "");
            var id = ApplicationManager.ApplicationInstallUniqueID;
            Assert.True(Guid.TryParse(id, out _));
            // Reloading proves the new id and its matching hash were saved, not only cached.
            OptionManager.Reload();
            Assert.Equal(id, OptionManager.OptionExtension.InstallationID);
            Assert.Equal(Hash(id), OptionManager.OptionExtension.InstallationIDHash);
        }

        [Fact]
        public void ValidateCertificateIgnoresErrorsByOptionOrPolicyAndQueuesUnknownOnes()
        {
            TestEnvironment.Reset();
            var cert = MakeCertificate("unknown.test");

            Assert.True(ApplicationManager.ValidateCertificate("unknown.test", cert, NoRevocationChain(), SslPolicyErrors.None));
            OptionManager.Options.IgnoreApplicationCertificateErrors = true;
            // Each setting alone, option or policy, is enough to accept a chain error, and each is
            // turned off again before the next check.
            Assert.True(ApplicationManager.ValidateCertificate("unknown.test", cert, NoRevocationChain(), ChainErrors));
            OptionManager.Options.IgnoreApplicationCertificateErrors = false;
            PolicyManager.Policy.IgnoreApplicationCertificateErrors = true;
            Assert.True(ApplicationManager.ValidateCertificate("unknown.test", cert, NoRevocationChain(), ChainErrors));
            PolicyManager.Policy.IgnoreApplicationCertificateErrors = false;

            // With neither set, the certificate is refused and queued for a prompt under its
            // thumbprint; the host kept is "unknown.test", so scheme, port and path are stripped
            // from the URL.
            Assert.False(ApplicationManager.ValidateCertificate("https://unknown.test:8443/path", cert, NoRevocationChain(), ChainErrors));
            var pending = (System.Collections.IDictionary)Field("PendingCertificatePrompts").GetValue(null);
            Assert.Equal("unknown.test", ((Tuple<X509Certificate2, X509Chain, string>)pending[cert.Thumbprint]).Item3);
        }

        [Fact]
        public void ValidateCertificateAcceptsAChainThatBuildsAndAThumbprintBoundToItsFirstHost()
        {
            TestEnvironment.Reset();
            var root = MakeCertificate("root.test");
            var signed = MakeCertificate("signed.test", "root.test");
            using (var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadWrite);
                // The root goes into the current user's trusted roots so the signed certificate's
                // chain can build; the finally block removes it even when an assertion fails.
                store.Add(root);
                try
                {
                    // With the revocation check on, Mono reports that revocation could not be checked.
                    foreach (var revocationCheck in new[] { false, true })
                    {
                        OptionManager.Options.CheckForServerCertificateRevocation = revocationCheck;
                        // The caller's chain error is overridden once the chain builds, with
                        // revocation checking on or off, but a name mismatch stays refused.
                        Assert.True(ApplicationManager.ValidateCertificate("signed.test", signed, new X509Chain(), ChainErrors));
                        Assert.False(ApplicationManager.ValidateCertificate("signed.test", signed, new X509Chain(), SslPolicyErrors.RemoteCertificateNameMismatch));
                    }
                }
                finally
                {
                    store.Remove(root);
                }
            }

            var cert = MakeCertificate("first.test");
            // A thumbprint known without a host is accepted for the first host it meets, still
            // accepted there, then refused for any other host.
            OptionManager.OptionSensitive.ApplicationKnownCertificates.Add(cert.Thumbprint);
            Assert.True(ApplicationManager.ValidateCertificate("first.test", cert, NoRevocationChain(), ChainErrors));
            Assert.True(ApplicationManager.ValidateCertificate("first.test", cert, NoRevocationChain(), ChainErrors));
            Assert.False(ApplicationManager.ValidateCertificate("second.test", cert, NoRevocationChain(), ChainErrors));
        }

        [Fact]
        public void ShowCertificatePromptTrustsForTheSessionAlwaysOrRefusesForTenSeconds()
        {
            TestEnvironment.Reset();
            var session = MakeCertificate("session.test");
            var always = MakeCertificate("always.test");
            var refused = MakeCertificate("refused.test");

            // The same host made again gets a new key and so a different thumbprint, standing for
            // a renewed certificate.
            var renewed = MakeCertificate("session.test");

            // Two Ok answers, one for each prompt below; Ok trusts a certificate for this session
            // only, so later validation of each passes.
            TestEnvironment.Answer(d => d.Respond(Gtk.ResponseType.Ok), d => d.Respond(Gtk.ResponseType.Ok));
            Assert.True(ApplicationManager.ShowCertificatePrompt("session.test", session, NoRevocationChain(), null));
            Assert.True(ApplicationManager.ValidateCertificate("session.test", session, NoRevocationChain(), ChainErrors));
            Assert.True(ApplicationManager.ShowCertificatePrompt("session.test", renewed, NoRevocationChain(), null));
            Assert.True(ApplicationManager.ValidateCertificate("session.test", renewed, NoRevocationChain(), ChainErrors));

            TestEnvironment.Answer(d => d.Respond(Gtk.ResponseType.Yes));
            // With no host, the prompt takes it from the last argument; Yes stores the trust in
            // the options, so it survives the reload.
            Assert.True(ApplicationManager.ShowCertificatePrompt(null, always, NoRevocationChain(), "always.test"));
            OptionManager.Reload();
            Assert.True(ApplicationManager.ValidateCertificate("always.test", always, NoRevocationChain(), ChainErrors));

            TestEnvironment.Answer(d => d.Respond(Gtk.ResponseType.No), d => d.Respond(Gtk.ResponseType.Cancel));
            // No and Cancel both refuse, each for one prompt.
            Assert.False(ApplicationManager.ShowCertificatePrompt(null, refused, NoRevocationChain(), "refused.test"));
            Assert.False(ApplicationManager.ShowCertificatePrompt(null, refused, NoRevocationChain(), "refused.test"));
            OptionManager.OptionSensitive.ApplicationKnownCertificatesWithHostname["refused.test"] = refused.Thumbprint;
            // A refusal blocks validation for ten seconds even when the options bind this
            // thumbprint to the host; moving the timestamp eleven seconds back lifts the block.
            Assert.False(ApplicationManager.ValidateCertificate("refused.test", refused, NoRevocationChain(), ChainErrors));
            Field("abortedCertificatesTimestamp").SetValue(null, DateTime.Now.AddSeconds(-11));
            Assert.True(ApplicationManager.ValidateCertificate("refused.test", refused, NoRevocationChain(), ChainErrors));
        }

        [Fact]
        public void DiagnoseCertificateReportsASelfSignedCertificate()
        {
            TestEnvironment.Reset();
            var cert = MakeCertificate("diagnose.test");
            // An empty certificate collection gives an empty report.
            Assert.Equal(string.Empty, ApplicationManager.DiagnoseCertificate(new X509Certificate2Collection(), new X509Chain()));

            // Policy value 2 must show as NoCheck, and the self-signed certificate is reported
            // invalid because its root is not trusted.
            PolicyManager.Policy.CheckForServerCertificateRevocation = 2;
            var chain = new X509Chain();
            var report = ApplicationManager.DiagnoseCertificate(new X509Certificate2Collection(cert), chain);

            Assert.Contains("ISSUED TO : diagnose.test", report);
            Assert.Contains("THUMBPRINT : " + cert.Thumbprint, report);
            Assert.Contains("REVOCATION MODE : NoCheck", report);
            Assert.Contains("CERTIFICATE VALID : False", report);
            Assert.Contains("[LEAF] - Not Valid - CN=diagnose.test", report);
            Assert.Contains("=================DIAGNOSE END FOR diagnose.test", report);

            OptionManager.Options.CheckForServerCertificateRevocation = false;
            // The policy wins over the option: value 1 sets Online, and the mode is written into
            // the chain passed in.
            PolicyManager.Policy.CheckForServerCertificateRevocation = 1;
            ApplicationManager.DiagnoseCertificate(new X509Certificate2Collection(cert), chain);
            Assert.Equal(X509RevocationMode.Online, chain.ChainPolicy.RevocationMode);
        }

        [Fact]
        public void ValidateCertificateCallbackAcceptsAStoredHostPair()
        {
            TestEnvironment.Reset();
            var cert = MakeCertificate("pair.test");
            CertificateManager.AddHostCertificatePair("pair.test", cert);
            // Reloading shows the host pair was saved to the options; the callback then accepts it
            // despite the chain error, with no sender.
            OptionManager.Reload();

            Assert.True(ApplicationManager.ValidateCertificateCallback(null, new Uri("https://pair.test/"), cert, NoRevocationChain(), ChainErrors));
        }

        [Fact]
        public void DisposeEmptiesTheTempFolderButSparkleAnnouncesTheClosingAndLogsOff()
        {
            TestEnvironment.Reset();
            var temp = FileManager.TempDirectory;
            var sparkle = Directory.CreateDirectory(Path.Combine(temp, "org.sparkle-project.Sparkle")).FullName;
            File.WriteAllText(Path.Combine(sparkle, "update.xml"), "");
            File.WriteAllText(Path.Combine(temp, "old.tmp"), "");
            File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(temp, "session")).FullName, "file"), "");
            // Two data sources are opened so the test can check that both are logged off and that
            // the closing event names the current one.
            DataSourceManager.OpenDataSource(DataSourceManager.GetDefaultDataSource());
            var first = ConnectionManager.DataSource;
            var second = new LocalDataSource { FileName = "Second.xml" };
            DataSourceManager.OpenDataSource(second);
            object closing = null;
            EventHandler onClosing = (sender, e) => closing = sender;
            ApplicationManager.ApplicationClosing += onClosing;
            try
            {
                ApplicationManager.Dispose();
            }
            finally
            {
                ApplicationManager.ApplicationClosing -= onClosing;
                // Cleared even if Dispose throws, so no engine leaks into later tests.
                EngineCurrencyManager.DataSourceEngine = null;
            }

            // Everything in the temp folder goes except the Sparkle folder, which keeps its
            // contents.
            Assert.Equal(new[] { sparkle }, Directory.GetFileSystemEntries(temp));
            Assert.True(File.Exists(Path.Combine(sparkle, "update.xml")));
            Assert.Same(second, closing);
            Assert.False(first.IsLogged || second.IsLogged);
        }

        [Fact]
        public void OpenOtherInstanceHandsTheArgumentsToTheListeningInstance()
        {
            TestEnvironment.Reset();
            // Without a listener the call reports false instead of waiting.
            Assert.False(ApplicationManager.OpenOtherInstance(new[] { "nobody listens" }));

            string[] received = null;
            var done = new ManualResetEventSlim();
            // The callback may run on another thread, so the test waits up to five seconds on the
            // event; arguments with spaces and non-ASCII text must arrive unchanged.
            RDMCommunicator.Listen(args =>
            {
                received = args;
                done.Set();
            });
            try
            {
                Assert.True(ApplicationManager.OpenOtherInstance(new[] { "/open a b", "é" }));
                Assert.True(done.Wait(5000));
                Assert.Equal(new[] { "/open a b", "é" }, received);
            }
            finally
            {
                // Stopping in finally frees the listener for later tests even when an assertion
                // fails.
                RDMCommunicator.StopListening();
            }
        }

        /// <summary>
        /// Runs the GTK main loop, calling the action from it; false when the loop had to be ended
        /// by the five-second guard.
        /// </summary>
        private static bool RunMainLoopUntilEnded(Action action)
        {
            Gtk.Application.Init();
            var ended = true;
            // Returning false from a timeout callback runs it once; the guard quits the loop after
            // five seconds and marks it as not ended by the action.
            var guard = GLib.Timeout.Add(5000, () =>
            {
                ended = false;
                Gtk.Application.Quit();
                return false;
            });
            // The action runs 10 ms after the loop starts, from inside the loop, since Exit and
            // ForceExit must end a running loop.
            GLib.Timeout.Add(10, () =>
            {
                action();
                return false;
            });

            Gtk.Application.Run();
            if (ended)
            {
                // The guard is removed when the action ended the loop, so it cannot fire later and
                // quit another test's loop.
                GLib.Source.Remove(guard);
            }
            return ended;
        }

        [Fact]
        public void ExitAndForceExitEndTheMainLoopAndForceExitLocksWhenAsked()
        {
            TestEnvironment.Reset();
            Assert.True(RunMainLoopUntilEnded(ApplicationManager.Exit));

            DataSourceManager.OpenDataSource(DataSourceManager.GetDefaultDataSource());
            var engine = EngineCurrencyManager.DataSourceEngine;
            try
            {
                // With automatic lock on close, ForceExit must log off the engine's data source as
                // well as ending the loop.
                ConnectionManager.DataSourceSettings.AutoLockOnClose = DefaultBoolean.True;
                Assert.True(RunMainLoopUntilEnded(() => ApplicationManager.ForceExit(engine)));
                Assert.False(engine.DataSource.IsLogged);
            }
            finally
            {
                EngineCurrencyManager.DataSourceEngine = null;
            }
        }
    }
}
