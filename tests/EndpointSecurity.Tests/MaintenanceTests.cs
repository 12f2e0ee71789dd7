using System;
using System.IO;
using System.Reflection;
using System.Threading;
using com.branovik.agent.framework;
using dradaria.agent.framework.util;
using dradaria.agent.repository;
using EndpointSecurity;
using Xunit;

namespace EndpointSecurity.Tests
{
    /// <summary>
    /// The maintenance service's start, hourly tick, config items and quarantine reports.
    /// </summary>
    public class MaintenanceTests : PluginTest
    {
        /// <summary>
        /// Reports go under the agent's temp folder, not the per-test Root, so they pile up across
        /// tests; FindReport tells them apart only by the unique quarantined name.
        /// </summary>
        private static readonly string ReportsFolder = Utility.GetTempFolder() + "\\AV1Reports";

        /// <summary>
        /// With the product installed, Start re-sends the quarantine info, raises
        /// NewReportAvailable and runs the work at once.
        /// </summary>
        [Fact]
        public void StartResendsQuarantineInfo()
        {
            // A fresh name, so that a report left by an earlier test cannot match.
            string quarantined = "q" + Guid.NewGuid().ToString("N");
            MakeFile("Quarantine/" + quarantined, "x");
            Config.EndpointSecurityInstallationStatus = EndpointSecurityInstallationStatus.Installed;
            // Cleared first, so the assertion shows that Start set it and not an earlier test.
            Maintenance.NewReportAvailable = false;

            // Stop returns once the queued work has run, so the checks below see its effects.
            RunService();

            Assert.True(Maintenance.NewReportAvailable);
            Assert.NotNull(FindReport(quarantined));
            Assert.Equal(EndpointSecurityInstallationStatus.Installed, Config.EndpointSecurityInstallationStatus);
        }

        /// <summary>
        /// The hourly tick deletes report files created more than 3 days ago from the reports
        /// folder and its Completed and Failed subfolders, and keeps newer ones.
        /// </summary>
        [Fact]
        public void TickDeletesOldReports()
        {
            // The reports folder and its Completed and Failed subfolders each get an old and a new
            // report.
            string[] folders = new string[] { ReportsFolder, Path.Combine(ReportsFolder, "Completed"), Path.Combine(ReportsFolder, "Failed") };
            foreach (string folder in folders)
            {
                Directory.CreateDirectory(folder);
                string oldReport = Path.Combine(folder, "old" + Guid.NewGuid().ToString("N"));
                string newReport = Path.Combine(folder, "new" + Guid.NewGuid().ToString("N"));
                File.WriteAllText(oldReport, "");
                File.WriteAllText(newReport, "");
                // Four days back is past the 3-day limit. The new report keeps its current
                // creation time and must survive.
                File.SetCreationTime(oldReport, DateTime.Now.AddDays(-4));

                // The tick runs once per folder, so each pass checks only that folder's pair of
                // reports.
                CallPrivate("MaintenanceTimerElapsed");

                Assert.False(File.Exists(oldReport));
                Assert.True(File.Exists(newReport));
            }
        }

        /// <summary>
        /// The retry backoff of the hourly tick after an installation failure.
        /// </summary>
        [Theory]
        [InlineData(null, "None", true)]
        [InlineData(1, "None", true)]
        [InlineData(1, "Network", true)]
        [InlineData(1, "NonNetwork", false)]
        [InlineData(7, "NonNetwork", true)]
        [InlineData(73, "Network", false)]
        public void TickRetriesByFailureMode(int? hoursSinceFailure, string mode, bool retries)
        {
            // Runs anything already queued, so the later check counts only what the tick queues.
            // By the rows: mode None always retries and clears the failure time; Network retries
            // at 1 hour but not at 73; NonNetwork does not retry at 1 hour but does at 7.
            QueuedWorkRan();
            FieldInfo modeField = typeof(EndpointSecurityMaintenance).GetField("installationFailureMode", BindingFlags.Instance | BindingFlags.NonPublic);
            // Parsed to the field's own enum type, so the rows can name the mode as a string.
            modeField.SetValue(Maintenance, Enum.Parse(modeField.FieldType, mode));
            // Without hours the failure time stays null, as the base constructor leaves it.
            if (hoursSinceFailure.HasValue)
            {
                EndpointSecurityData.Instance.InstallationFailureTime = DateTime.Now.AddHours(-hoursSinceFailure.Value);
            }

            CallPrivate("MaintenanceTimerElapsed");

            Assert.Equal(retries, QueuedWorkRan());
            if (mode == "None")
            {
                // Mode None also clears the stored failure time.
                Assert.Null(EndpointSecurityData.Instance.InstallationFailureTime);
            }
        }

        /// <summary>
        /// Each registered key sets its setting; empty or bad values are ignored; a changed value
        /// queues work and an unchanged one does not; an unknown key changes nothing.
        /// </summary>
        [Fact]
        public void ConfigItemsSetTheirSettings()
        {
            // Each row pairs a config key with an AV1Config property name. A renamed property
            // makes GetProperty return null, and the GetValue call then throws.
            string[,] boolItems = new string[,]
            {
                { "EndpointSecurityReboot", "AllowReboot" },
                { "EndpointSecurityUpgradeReboot", "UpgradeAllowReboot" },
                { "EndpointSecurityCleanUp", "CleanUp" },
                { "ExchangeEmailProtectionEnabled", "ExchangeEnabled" },
                { "EndpointSecurityUpgradeStatus", "AllowUpgrade" },
                { "EndpointSecurityForceInstall", "ForceInstall" },
                { "ExchangeEmailProtectionUpgrade", "ExchangeAllowUpgrade" }
            };
            for (int i = 0; i < boolItems.GetLength(0); i++)
            {
                PropertyInfo property = typeof(AV1Config).GetProperty(boolItems[i, 1]);
                Maintenance.SetConfigValue(boolItems[i, 0], "true");
                // The key is passed as the message, so a failure names the item.
                Assert.True((bool)property.GetValue(Config), boolItems[i, 0]);
                Maintenance.SetConfigValue(boolItems[i, 0], "false");
                Assert.False((bool)property.GetValue(Config), boolItems[i, 0]);
            }
            // The loop left AllowReboot false. "True" must set it, so parsing ignores case, while
            // "yes" and the empty value must leave it true.
            Maintenance.SetConfigValue("EndpointSecurityReboot", "True");
            Maintenance.SetConfigValue("EndpointSecurityReboot", "yes");
            Maintenance.SetConfigValue("EndpointSecurityReboot", "");
            Assert.True(Config.AllowReboot);

            // Deliver goes through AgentConfigManager, the path the server's items take, not
            // SetConfigValue directly.
            Deliver("EndpointSecurityEnabled=false");
            Assert.Equal(TriState.FalseState, Config.Enabled);
            Deliver("EndpointSecurityEnabled=true");
            Assert.Equal(TriState.TrueState, Config.Enabled);

            // "4x" and 99999999999 must both be rejected, leaving 42.
            Deliver("AV1Timestamp=42", "AV1Timestamp=4x", "AV1Timestamp=99999999999");
            Assert.Equal(42, Config.AV1Timestamp);

            Deliver("ExchangeEmailProtectionUsername=admin", "ExchangeEmailProtectionPassword=secret", "SIS URL=http://localhost/other", "ProbeList=a,b");
            Assert.Equal("admin", Config.ExchangeUser);
            Assert.Equal("secret", Config.ExchangePassword);
            Assert.Equal("http://localhost/other", ApplianceConfig.Instance.SISServerURL);
            Assert.Equal(new string[] { "a", "b" }, ApplianceConfig.Instance.ProbeRepositoryEndpoints);
            // An empty probe list clears the endpoints to null, not to an empty array.
            Deliver("ProbeList=");
            Assert.Null(ApplianceConfig.Instance.ProbeRepositoryEndpoints);

            // Drains earlier work, so only the next calls are counted.
            QueuedWorkRan();
            // An unknown key, and 42 (already set above), must queue nothing. Only the change to
            // 43 queues work.
            Maintenance.SetConfigValue("NoSuchKey", "1");
            Maintenance.SetConfigValue("AV1Timestamp", "42");
            Assert.False(QueuedWorkRan());
            Maintenance.SetConfigValue("AV1Timestamp", "43");
            Assert.True(QueuedWorkRan());
        }

        /// <summary>
        /// SendQuarantineFileInfo lists the chosen quarantine folder; the watcher, launched once,
        /// sends the list again on each new quarantined file.
        /// </summary>
        [Fact]
        public void QuarantineInfoIsSentAndWatched()
        {
            string exchangeItem = "e" + Guid.NewGuid().ToString("N");
            MakeFile("ExchangeQuarantine/" + exchangeItem, "x");
            // Only the File folder is listed, so the Exchange item must not appear yet.
            QuarantineDataCollector.Instance.SendQuarantineFileInfo(QuarantineDataCollector.QuarantineType.File);
            Assert.Null(FindReport(exchangeItem));
            QuarantineDataCollector.Instance.SendQuarantineFileInfo(QuarantineDataCollector.QuarantineType.Exchange);
            Assert.Contains("Type=\"Exchange\"", FindReport(exchangeItem));

            // The watched folder exists before the watcher is launched.
            Directory.CreateDirectory(Path.Combine(Root, "Quarantine"));
            // The collector is a single instance across tests. Clearing the flag lets this test
            // launch a watcher on its own Root.
            typeof(QuarantineDataCollector).GetField("watcherLaunched", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(QuarantineDataCollector.Instance, false);
            QuarantineDataCollector.Instance.LaunchQuarantineDirectoryWatcher();
            // The second launch is expected to do nothing once the flag is set.
            QuarantineDataCollector.Instance.LaunchQuarantineDirectoryWatcher();
            string quarantined = "q" + Guid.NewGuid().ToString("N");
            MakeFile("Quarantine/" + quarantined, "x");

            string report = null;
            // The watcher reports on its own thread, so this polls up to 50 × 100 ms = 5 s.
            for (int i = 0; i < 50 && report == null; i++)
            {
                Thread.Sleep(100);
                report = FindReport(quarantined);
            }
            Assert.Contains("Type=\"File\"", report);
        }

        /// <summary>
        /// Runs what the service has queued, and tells whether that was the work: the work
        /// detects an unknown installation status.
        /// </summary>
        private static bool QueuedWorkRan()
        {
            // Set to Unknown so that any run of the work changes it.
            Config.EndpointSecurityInstallationStatus = EndpointSecurityInstallationStatus.Unknown;
            TriggeredThreadUsingDelegates worker = (TriggeredThreadUsingDelegates)typeof(EndpointSecurityMaintenance)
                .GetField("maintenanceThread", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Maintenance);
            worker.Start();
            worker.Stop();
            // Read after Stop, so the queued work must be finished by then.
            return Config.EndpointSecurityInstallationStatus != EndpointSecurityInstallationStatus.Unknown;
        }

        /// <summary>
        /// The text of the quarantine report that names the file, or null.
        /// </summary>
        private static string FindReport(string quarantinedName)
        {
            // Returns the first report that names the file, in Directory.GetFiles order.
            foreach (string file in Directory.GetFiles(ReportsFolder, "Quarantine_*.xml"))
            {
                string text = File.ReadAllText(file);
                if (text.Contains(quarantinedName))
                {
                    return text;
                }
            }
            return null;
        }
    }
}
