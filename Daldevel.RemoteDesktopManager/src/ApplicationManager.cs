/*
 * Central static state and services for the application. It identifies the running build and
 * platform, keeps a per-installation ID bound to the machine name, and decides whether TLS server
 * certificates are accepted. ValidateCertificate answers from remembered decisions or from the
 * chain status, and queues certificates it cannot accept. ShowCertificatePrompt records the user's
 * answer in the in-memory, persisted or refused stores that ValidateCertificate reads next time,
 * and both touch those stores under CertificateLock. ValidateCertificateCallback is a separate
 * path built on CertificateManager's host pairs and the user certificate store, while Dispose
 * clears the temp folder, raises ApplicationClosing and logs off data sources.
 */
using Client.RPC;
using System;
using System.IO;
using System.Text;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Diagnostics;
using System.Net.Security;
using System.Reflection;
using System.Security.Cryptography;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Collections.Generic;

using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager
{
    using Properties;
    using Business;
    using Managers;
    

    public static class ApplicationManager
    {
        #region Members
        /// <summary>
        /// Cached descriptor; null means the Descriptor getter builds the default one on its next
        /// read.
        /// </summary>
        private static ApplicationDescriptor descriptor = null;
        private static readonly DateTime startDateTime;
        private static string applicationInstallIdHash;
        /// <summary>
        /// Starts empty so that the first read of ApplicationInstallUniqueID loads and checks the
        /// stored ID.
        /// </summary>
        private static string applicationInstallUniqueID = "";

        /// <summary>
        /// Bound by an absolute framework path, so the import resolves only on a system that has
        /// macOS's ApplicationServices framework at that location.
        /// </summary>
        [DllImport("/System/Library/Frameworks/ApplicationServices.framework/ApplicationServices")]
        private static extern bool AXIsProcessTrustedWithOptions(IntPtr options);

        #endregion

        #region Events
        /// <summary>
        /// Backing delegate for ApplicationClosing; Dispose invokes it with the current data source
        /// as sender.
        /// </summary>
        private static event EventHandler applicationclosing;
		public static event EventHandler ApplicationClosing
        {
            add { applicationclosing += value; }
            remove { applicationclosing -= value; }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Runs once before the class is first used, so StartDateTime marks that moment and
        /// RunningSinceText measures from it; DesignMode stays true until internal code clears it.
        /// </summary>
        static ApplicationManager()
        {
            StartDateTime = DateTime.Now;
			DesignMode = true;
        }

        #endregion

        #region Properties
        public static string ApplicationName
        {
            get { return Descriptor.ApplicationName; }
        }

        /// <summary>
        /// Builds a new array on each read, in this order: connection types, then session tools,
        /// then credential types.
        /// </summary>
        public static IConnectionTypeDescriptor[] ConnectionTypeDescriptors
        {
            get
            {
                List<IConnectionTypeDescriptor> descriptors = new List<IConnectionTypeDescriptor>();
                descriptors.AddRange(ConnectionTypeManager.Descriptors);
                descriptors.AddRange(SessionToolTypeManager.Descriptors);
                descriptors.AddRange(CredentialTypeManager.Descriptors);

                return descriptors.ToArray();
            }
        }

        /// <summary>
        /// Lazily creates a RemoteDesktopManagerDescriptor; assigning null makes the next read
        /// create a fresh default again.
        /// </summary>
        public static ApplicationDescriptor Descriptor
        {
            get
            {
                if (descriptor != null)
                {
                    return descriptor;
                }
                descriptor = new RemoteDesktopManagerDescriptor();
                return descriptor;
            }
            set { descriptor = value; }
        }

		public static bool DesignMode { get; internal set; }

		public static int InitialHttpBrowserLinkerPort { get; set; }

		public static bool Is32Bit
        {
            get { return SystemUtils.RunningInX86; }
        }

        /// <summary>
        /// Always the complement of Is32Bit, since both read the same SystemUtils flag.
        /// </summary>
        public static bool Is64Bit
        {
            get { return !SystemUtils.RunningInX86; }
        }

        public static bool IsAgent
        {
            get { return Descriptor.ApplicationType == ApplicationType.Agent; }
        }

        public static bool IsDVLSConsole
        {
            get { return false; }
        }

        public static bool IsExiting { get; set; }

        public static bool IsHubImporter
        {
            get { return Descriptor.ApplicationType == ApplicationType.HubImporter; }
        }

        public static bool IsLauncher { get { return false; } }

        public static bool IsRemoteDesktopManager { get { return Descriptor.ApplicationType == ApplicationType.RemoteDesktopManager; } }

        public static bool IsSleeping { get; set; }

        public static string MemoryUsageText { get { return string.Format(UIResources.lblMemoryUsageValue, SystemManager.CurrentMemoryUsage, UIResources.lblMB); } }

        public static string RunningSinceText { get { return string.Format(UIResources.lblRunningSinceValue, FormatManager.FormatTimeSpan(DateTime.Now - StartDateTime)); } }

        public static DateTime StartDateTime { get; private set; }

        public static string Version { get { return SystemManager.AssemblyVersion.ToString(); } }

        private static readonly object CertificateLock = new object();
        #endregion


        /// <summary>
        /// Loads the stored installation ID and its stored hash, then checks that the hex SHA-512
        /// of ID plus machine name matches that hash. If options move from machine PC1 to PC2, the
        /// hash of "idPC2" differs from the saved hash of "idPC1". A new GUID then replaces the ID,
        /// its hash is recomputed, both are written back and the option extension is saved. Later
        /// reads return the cached field without rehashing.
        /// </summary>
        public static string ApplicationInstallUniqueID
        {
            get
            {
                if (string.IsNullOrEmpty(applicationInstallUniqueID))
                {
                    applicationInstallUniqueID = OptionManager.OptionExtension.InstallationID;
                    applicationInstallIdHash = OptionManager.OptionExtension.InstallationIDHash;

                    var name = Environment.MachineName;
                    string hash;
                    using (var sha = new SHA512Managed())
                    {
                        hash = GetStringFromHash(sha.ComputeHash(Encoding.UTF8.GetBytes(applicationInstallUniqueID + name)));
                    }

                    if (applicationInstallIdHash != hash)
                    {
                        applicationInstallUniqueID = Guid.NewGuid().ToString();
                        using (var sha = new SHA512Managed())
                        {
                            applicationInstallIdHash = GetStringFromHash(sha.ComputeHash(Encoding.UTF8.GetBytes(applicationInstallUniqueID + name)));
                        }

                        OptionManager.OptionExtension.InstallationID = applicationInstallUniqueID;
                        OptionManager.OptionExtension.InstallationIDHash = applicationInstallIdHash;

                        OptionManager.SaveOptionExtension();
                    }
                }

                return applicationInstallUniqueID;
            }
		}

        /// <summary>
        /// Refused hostname-to-thumbprint pairs; ValidateCertificate honours them only within ten
        /// seconds of abortedCertificatesTimestamp and clears them all after that.
        /// </summary>
        private static Dictionary<string, string> AbortedCertificates = new Dictionary<string, string>();
		/// <summary>
		/// Certificates that failed validation, keyed by thumbprint; only the first chain and
		/// hostname seen for a thumbprint are kept.
		/// </summary>
		private static Dictionary<string, Tuple<X509Certificate2, X509Chain, string>> PendingCertificatePrompts = new Dictionary<string, Tuple<X509Certificate2, X509Chain, string>>();
		/// <summary>
		/// Hostname-to-thumbprint pairs accepted with OK in the prompt; they live only in memory,
		/// so they last until the process ends.
		/// </summary>
		private static Dictionary<string, string> KnownCertificatesMemory = new Dictionary<string, string>();
		/// <summary>
		/// Refreshed on every refusal and on each validation that ends in failure, so either one
		/// restarts the ten-second window for all refused pairs.
		/// </summary>
		private static DateTime abortedCertificatesTimestamp;

		public static bool InDesign { get; internal set; }

        public static bool InitialSupportsAutomaticGraphicsSwitching { get; set; }

		public static bool IsClosing { get; set; }

		/// <summary>
		/// Compares case-insensitively under both spellings of the variable, so container=Flatpak
		/// and CONTAINER=flatpak both count; a missing variable gives null and fails the
		/// comparison.
		/// </summary>
		public static bool IsFlatpak
		{
			get
			{
				return Environment.GetEnvironmentVariable("container")?.ToLower() == "flatpak" || Environment.GetEnvironmentVariable("CONTAINER")?.ToLower() == "flatpak";
			}
		}
        /// <summary>
        /// Only the upper-case CONTAINER variable is read here.
        /// </summary>
        public static bool IsAppImage
        {
            get
            {
                return Environment.GetEnvironmentVariable("CONTAINER")?.ToLower() == "appimage";
            }
        }

		public static bool IsMac
        {
            // Platform reports Unix on macOS as well as on Linux, so a Unix counts only where
            // macOS's own system folder exists.
            get { return Environment.OSVersion.Platform == PlatformID.MacOSX || ((Environment.OSVersion.Platform == PlatformID.Unix || (int)Environment.OSVersion.Platform == 128) && Directory.Exists("/System/Library/CoreServices")); }
        }

        /// <summary>
        /// Builds a text report for each certificate: names, issuer, expiry, thumbprint, revocation
        /// settings, the chain built for it, the current UTC time and certutil's output. Null or
        /// empty input, or a null chain, yields an empty string. The passed chain's policy is
        /// changed, and the chain is rebuilt for every certificate, so the caller's chain object
        /// ends up holding the last certificate's build.
        /// </summary>
        public static string DiagnoseCertificate(X509Certificate2Collection certificates, X509Chain chain)
        {
            if (certificates == null || certificates.Count <= 0 || chain == null)
            {
                return string.Empty;
            }

            bool checkForServerCertificateRevocation = OptionManager.Options.CheckForServerCertificateRevocation;


            // Policy overrides the user option: 1 forces the check on, 2 forces it off, and -1 or
            // any other value keeps the option.
            switch (PolicyManager.Policy.CheckForServerCertificateRevocation)
            {
                case -1:
                    break;
                case 1:
                    checkForServerCertificateRevocation = true;
                    break;
                case 2:
                    checkForServerCertificateRevocation = false;
                    break;
            }

            // Defaults to an online check that skips the root; it is switched to no check below
            // when disabled.
            chain.ChainPolicy.RevocationMode = X509RevocationMode.Online;
            chain.ChainPolicy.RevocationFlag = X509RevocationFlag.ExcludeRoot;

            if (!checkForServerCertificateRevocation)
            {
                chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
            }

            var report = string.Empty;
            
            foreach (var certificate in certificates)
            {
                var newLine = Environment.NewLine;
                report += "================================================" + newLine;
                report += "==============CERTIFICATE  DIAGNOSTIC FOR " + certificate.GetNameInfo(X509NameType.SimpleName, false) + " =================" + newLine;
                report += "ISSUED TO : " + certificate.GetNameInfo(X509NameType.SimpleName, false) + newLine;
                report += "ISSUER : " + certificate.Issuer + newLine;
                report += "EXPIRATION : " + certificate.GetExpirationDateString() + newLine;
                report += "THUMBPRINT : " + certificate.Thumbprint + newLine;
                report += "REVOCATION MODE : " + chain.ChainPolicy.RevocationMode.ToString() + newLine;
                report += "REVOCATION FLAG : " + chain.ChainPolicy.RevocationFlag.ToString() + newLine;
                // Build fills chain.ChainElements for this certificate, so the loop below lists
                // this certificate's chain rather than a previous one.
                report += "CERTIFICATE VALID : " + chain.Build(certificate).ToString() + newLine;
                report += "CERTIFICATE CHAIN :" + newLine;
                report += newLine;
                for (int i = 0; i < chain.ChainElements.Count; i++)
                {
                    X509ChainElement element = chain.ChainElements[i];
                    // An element with no status entries counts as valid.
                    bool isValid = element.ChainElementStatus.Length == 0;
                    string validState = "Valid";
                    if (!isValid)
                    {
                        validState = "Not Valid";
                    }
                    // Index 0 is the leaf, so a one-element chain is reported only as a leaf and
                    // never as a root.
                    if (i == 0)
                    {
                        report += "[LEAF] - " + validState + " - " + element.Certificate.Subject + newLine;
                        if (!isValid)
                        {
                            foreach (X509ChainStatus status in element.ChainElementStatus)
                            {
                                report += "Certificate status : " + status.Status.ToString() + "," + status.StatusInformation;
                            }
                        }
                    }
                    else
                    {
                        if (i == (chain.ChainElements.Count - 1))
                        {
                            // The root line carries no valid state or status detail.
                            report += "[Root] - " + element.Certificate.Subject + newLine;
                        }
                        else
                        {
                            report += "[Intermediate] - " + validState + " - " + element.Certificate.Subject + newLine;
                            if (!isValid)
                            {
                                foreach (X509ChainStatus status in element.ChainElementStatus)
                                {
                                    report += "Certificate status : " + status.Status.ToString() + "," + status.StatusInformation;
                                }
                            }
                        }
                    }
                }
                report += "TIME ISO-8601 UTC: " + DateTime.UtcNow.ToString("o") + newLine;

                report += "=================DIAGNOSE OUTPUT===================" + newLine;
                // Each certificate's section ends with the certutil output, which is empty if that
                // step failed.
                report += DiagnoseCertificateInternal(certificate);
                report += "=================DIAGNOSE END FOR " + certificate.GetNameInfo(X509NameType.SimpleName, false) + "===================" + newLine;
            }

            return report;
        }

        /// <summary>
        /// Use the certutil program to verify the certificate.
        /// </summary>
        /// <param name="certificate"></param>
        public static string DiagnoseCertificateInternal(X509Certificate certificate)
        {
            if (certificate == null)
            {
                return string.Empty;
            }
            try
            {
                //First verify
                string tempCertificatePath = Path.GetTempFileName();
                // The certificate is written in DER form to a temp file, which certutil reads by
                // its path.
                File.WriteAllBytes(tempCertificatePath, certificate.Export(X509ContentType.Cert));
                Process certutilsProcess = new Process();
                certutilsProcess.StartInfo.UseShellExecute = false;
                certutilsProcess.StartInfo.RedirectStandardOutput = true;
                certutilsProcess.StartInfo.CreateNoWindow = true;
                certutilsProcess.StartInfo.FileName = "certutil.exe";
                certutilsProcess.StartInfo.Arguments = "-verify " + tempCertificatePath;
                certutilsProcess.Start();
                //Capture the result of the command
                string output = certutilsProcess.StandardOutput.ReadToEnd();
                // Output is read to the end before waiting, so the child cannot stall on a full
                // output pipe while this thread waits for it to exit.
                certutilsProcess.WaitForExit();
                File.Delete(tempCertificatePath);
                return output;
            }
            catch (Exception ex)
            {
                // Any failure, including certutil not being found, is logged without UI and gives
                // an empty string.
                LogManager.LogSilentError(ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// Steps run in order: the temp folder is deleted first. ApplicationClosing handlers then
        /// run while data sources are still logged on. Finally, each logged-on data source is
        /// logged off.
        /// </summary>
        public static void Dispose()
		{
            var toDeletePath = FileManager.TempDirectory;

            FileUtils.DeleteDirectory(toDeletePath, true, true, true, false, [], [], [Path.Combine(toDeletePath, "org.sparkle-project.Sparkle")]);

			var source = ConnectionManager.DataSource;
			applicationclosing?.Invoke(source, EventArgs.Empty);
			try
            {
	            foreach (var ds in DataSourceManager.DataSources)
	            {
		            if (ds.IsLogged)
		            {
			            ds.Logoff();
		            }
	            }
            }
            catch (Exception ex)
            {
                // A logoff error ends the loop, so later data sources are not logged off; the
                // error is shown only on a development computer.
                if (SystemManager.IsDevelopmentComputer)
                {
                    UIService.ShowErrorMessage(ex.ToString(), false);
                }
            }
        }

        /// <summary>
        /// Repeats GLib main-loop iterations until one reports that nothing was dispatched,
        /// draining pending events.
        /// </summary>
        public static void DoEvents()
        {
            while (GLib.MainContext.Iteration());
        }

        public static void EnsureApplicationCurrentDirectory()
        {
            string path = System.IO.Path.GetDirectoryName(FileManager.ExecutablePath);

            // If the executable path gives no directory, the executing assembly's location is
            // tried; if both are empty, SetCurrentDirectory receives an empty string, which it
            // rejects with an ArgumentException.
            if (string.IsNullOrEmpty(path))
            {
                path = System.IO.Path.GetDirectoryName(SystemManager.AssemblyExecutingLocation);
            }

           System.IO.Directory.SetCurrentDirectory(StringUtils.NullToEmpty(path));
        }

        /// <summary>
        /// Locks the data source only when AutoLockOnClose is exactly True, so Default and False
        /// skip it; the application then shuts down and the result is always true.
        /// </summary>
        public static bool ForceExit(ConnectionEngine engine, bool doExit = true, bool unattended = false, bool saveOpenedConnections = true, bool saveOptions = true)
        {
            if (ConnectionManager.DataSourceSettings.AutoLockOnClose == DefaultBoolean.True)
            {
                LockManager.DisconnectDataSource(engine);
            }

            Services.Application.Shutdown();

            return true;
        }

        public static void Exit()
        {
	        Services.Application.Shutdown();
        }

        public static void RestartApplication()
        {
        }

		public static bool ShowCertificatePrompt(object sender, X509Certificate2 cert, X509Chain chain, string hostname)
		{
			// The hostname is resolved before the prompt so that the keys stored below match those
			// ValidateCertificate looks up.
			CertificateHelper.ResolveHostname(ref hostname, sender, cert);

			// The dialog runs before the lock is taken, so other validations are not held up while
			// it is open; only recording the answer is locked.
			var result = ThreadManager.InvokeAndReturn(() => UIService.ShowCertificatePrompt(cert, chain));

			lock (CertificateLock)
			{
                switch (result)
				{
					case DialogResult.OK:
						// A later answer for the same hostname replaces the earlier one.
						KnownCertificatesMemory[hostname] = cert.Thumbprint;
						return true;
                    // Yes stores the thumbprint without a hostname and saves it;
                    // ValidateCertificate moves it to the hostname-bound list on its next match.
                    case DialogResult.Yes:
						OptionManager.OptionSensitive.ApplicationKnownCertificates.Add(cert.Thumbprint);
						OptionManager.SaveOptionsSensitive();
						return true;
					case DialogResult.No:
					case DialogResult.Cancel:
						// No and Cancel both record a refusal that blocks this hostname and
						// thumbprint for ten seconds; any other result returns false with nothing
						// recorded.
						abortedCertificatesTimestamp = DateTime.Now;
						// A later refusal for the same hostname replaces the earlier one.
						AbortedCertificates[hostname] = cert.Thumbprint;
						break;
				}
			}

			return false;
		}

        /// <summary>
        /// Writes two upper-case hex digits per byte, so byte 0x0A gives "0A" and a 64-byte SHA-512
        /// digest gives 128 characters.
        /// </summary>
        private static string GetStringFromHash(byte[] hash)
        {
            StringBuilder sb = new StringBuilder();
            foreach (byte b in hash)
            {
                sb.Append(b.ToString("X2"));
            }
            return sb.ToString();
        }

        public static bool ValidateCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors? errors = null, string hostname = null, bool prompt = true)
		{
			// Accepts at once when either setting ignores certificate errors or errors is exactly
			// None; a null errors means unknown and goes through the full check.
			if (OptionManager.Options.IgnoreApplicationCertificateErrors || PolicyManager.Policy.IgnoreApplicationCertificateErrors || errors == SslPolicyErrors.None)
			{
				return true;
			}

			// Under the lock the checks run in this order: refused pairs, the thumbprint-only
			// known list, hostname-bound and in-memory pairs, then the chain build. A certificate
			// that fails all of them is queued and false is returned.
			lock (CertificateLock)
			{
				var cert = new X509Certificate2(certificate);

				if (hostname == null)
				{
					hostname = CertificateHelper.GetHostname(sender);
				}
				CertificateHelper.ResolveHostname(ref hostname, sender, cert);

				if (string.IsNullOrEmpty(hostname))
				{
					// With no hostname, the key becomes the sender's type name followed by the
					// thumbprint, such as "SslStream" plus the thumbprint, so decisions stay per
					// sender type and certificate.
					var senderType = sender.GetType().Name;
					LogManager.LogSilentError(string.Format(MsgResources.CertificateValidationHostnameNotFoundForTypeX, senderType));
					hostname = senderType + cert.Thumbprint;
				}

                //Lets say the sender asks for a cert, we want the user to determine if he wants to accept it and if it is allowed
                //Later, the same sender asks for the same cert again, we want to check first if we already know and are aware the cert validity
                //This avoid prompting multiple time for the same sender and prompting if we already denied the cert
                if (AbortedCertificates.Count > 0)
                {
                    // Example: a refusal at t=0s makes a retry of the same hostname and thumbprint
                    // at t=5s return false at once; at t=11s all refused pairs are cleared and
                    // validation carries on.
                    if (abortedCertificatesTimestamp.AddSeconds(10) < DateTime.Now)
                    {
                        AbortedCertificates.Clear();
                    }
                    else
                    {
                        if (AbortedCertificates.TryGetValue(hostname, out var thumb) && thumb == cert.Thumbprint)
                        {
                            return false;
                        }
                    }
                }

				// A thumbprint-only entry, which comes from a Yes answer, is accepted once and
				// moved into the hostname-bound list under this hostname, so later matches need
				// the same hostname.
				if (OptionManager.OptionSensitive.ApplicationKnownCertificates.Contains(cert.Thumbprint))
				{
					OptionManager.OptionSensitive.ApplicationKnownCertificates.Remove(cert.Thumbprint);
					OptionManager.OptionSensitive.ApplicationKnownCertificatesWithHostname.AddOrUpdate(hostname, cert.Thumbprint);
					return true;
				}

				// Accepts when the persisted or in-memory pair for this hostname holds the same
				// thumbprint; a different certificate for a known hostname falls through to the
				// chain check.
				if ((OptionManager.OptionSensitive.ApplicationKnownCertificatesWithHostname.TryGetValue(hostname, out var thumbprint) && thumbprint == cert.Thumbprint) ||
					(KnownCertificatesMemory.TryGetValue(hostname, out var memoryThumbprint) && memoryThumbprint == cert.Thumbprint))
				{
					return true;
				}

				//Security and performance. If we explicitely don't want revocation check, make sure it will really do it.
				chain.ChainPolicy.RevocationMode = X509RevocationMode.Online;
				chain.ChainPolicy.RevocationFlag = X509RevocationFlag.ExcludeRoot;

				var checkForServerCertificateRevocation = OptionManager.Options.CheckForServerCertificateRevocation;

				// Without internet access, revocation is never checked online, whatever the option
				// says.
				if (!SystemManager.AllowInternetAccess)
				{
					checkForServerCertificateRevocation = false;
				}

				if (!checkForServerCertificateRevocation)
				{
					chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
				}

                using (DebugStopwatchManager.Create("Certificate Validation - Chain.Build", true))
                {
				    // The decision below rests on chain.ChainStatus and errors rather than on
				    // Build's return value.
				    chain.Build(cert);
                }

                // A name mismatch rules out acceptance; with errors unknown, it starts as
                // acceptable. A chain status keeps it only when it holds no flag other than the two
                // offline-revocation ones. So an empty status list with no mismatch is accepted.
                var validOffline = errors == null || (errors.Value & SslPolicyErrors.RemoteCertificateNameMismatch) == 0;
                foreach (var status in chain.ChainStatus)
                {
                    if ((status.Status & ~(X509ChainStatusFlags.OfflineRevocation | X509ChainStatusFlags.RevocationStatusUnknown)) != 0)
                    {
                        validOffline = false;
                        break;
                    }
                }

                if (validOffline)
                {
                    return true;
                }

                // The full diagnostic report, including a certutil run, is produced only at Debug
                // level.
                if (OptionManager.Options.IsDebugLevel(DebugLevel.Debug))
				{
					LogCertificateValidation(cert, chain);
				}

                // Only the first failure per thumbprint is queued; later failures do not replace
                // its chain or hostname.
                if (!PendingCertificatePrompts.ContainsKey(cert.Thumbprint))
				{
					PendingCertificatePrompts.Add(cert.Thumbprint, Tuple.Create(cert, chain, hostname));
				}

				abortedCertificatesTimestamp = DateTime.Now;
            }

			return false;
		}

        #region Certificate Callback Validation

        //Use by sender not controlled by RDM internal code.
        public static bool ValidateCertificateCallback(ConnectionEngine engine, object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
        {
            // Accepts when there are no SSL errors, when CertificateManager already pairs this
            // hostname with the certificate, or when the certificate is in the current user's
            // personal store and matches the hostname.
            string hostname = CertificateHelper.GetHostname(sender);
            X509Certificate2 cert = new X509Certificate2(certificate);

            if (hostname == null)
            {
                LogManager.LogSilentError(string.Format(MsgResources.CertificateValidationHostnameNotFoundForTypeX, sender.GetType().Name));
                // The fallback key is the full type name, two spaces and the thumbprint, which is
                // a different form from the one ValidateCertificate builds.
                hostname = $"{sender.GetType()}  {cert.Thumbprint}";
            }

            bool allowCertificate = CertificateManager.FindCertificateHostPair(hostname, cert);

            bool sslErrors = errors != SslPolicyErrors.None;
            bool foundCert = CertificateManager.FindCertificate(cert.Thumbprint, StoreName.My, StoreLocation.CurrentUser)?.MatchesHostname(hostname) == true;
            if (!sslErrors || allowCertificate || foundCert)
            {
                return true;
            }

			// The prompt is shown directly on the calling thread, not through ThreadManager.
			DialogResult result = UIService.ShowCertificatePrompt(engine, cert);

            if (result == DialogResult.Yes)
            {
                // Yes also installs the certificate into the current user's personal store, so
                // FindCertificate can match it next time.
                CertificateManager.InstallCertificate(cert, StoreName.My, StoreLocation.CurrentUser);
            }

            var allow = result == DialogResult.Yes || result == DialogResult.OK;

            // Yes and OK both record the host pair if it is missing, so the next call for this
            // hostname and certificate is accepted without a prompt.
            if (allow && !CertificateManager.FindCertificateHostPair(hostname, cert))
            {
                CertificateManager.AddHostCertificatePair(hostname, cert);
            }

            return allow;
        }
        #endregion

        /// <summary>
        /// Drains pending events and waits 100 ms before handing args to RDMCommunicator.Open; any
        /// exception is logged at debug level and gives false.
        /// </summary>
        public static bool OpenOtherInstance(string[] args)
        {
            try
            {
                if (ArrayUtils.IsNullOrEmpty(args))
                {
                    LogManager.LogDebug("Another instance found");
                }
                else
                {
                    LogManager.LogDebug("Another instance found, opening with parameters");
                }
                for (var i = 0; i < args.Length; i++)
                {
                    LogManager.LogDebug($"OpenOtherInstance args[{i}] : {args[i]}", DebugLevel.Verbose);
                }

				DoEvents();
                Thread.Sleep(100);

                RDMCommunicator.Open(args);
                LogManager.LogDebug("RDMCommunicator.Open(args);", DebugLevel.Verbose);

                return true;
            }
            catch (Exception ex)
            {
	            LogManager.LogDebug(ex);
                return false;
            }
        }

        private static void LogCertificateValidation(X509Certificate2 certificate, X509Chain chain = null)
        {
            // Wraps the single certificate in a collection; with the default null chain,
            // DiagnoseCertificate returns an empty string.
            LogManager.LogDebug(DiagnoseCertificate(new X509Certificate2Collection(certificate), chain));
        }

    }
}
