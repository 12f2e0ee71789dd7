using System;
using System.IO;
using System.Reflection;
using com.branovik.agent.framework;
using com.branovik.agent.framework.ErrorManagement;
using EndpointSecurity;
using Xunit;

namespace EndpointSecurity.Tests
{
    /// <summary>
    /// The maintenance service's install and uninstall work, as the agent drives it.
    /// </summary>
    public class InstallTests : PluginTest
    {
        /// <summary>
        /// Start runs the work at once: with the install items delivered, the SDK, third-party AV
        /// removal and the product give Installed; the Exchange product only when it is enabled.
        /// </summary>
        [Fact]
        public void InstallsWhenEnabled()
        {
            MakeFile("ThirdPartyAV/OtherAV", "");
            MakeFile("Exchange", "2003");
            DateTime start = DateTime.Now;
            Deliver("AV1Timestamp=7", "EndpointSecurityEnabled=true");

            RunService();

            Assert.Equal(EndpointSecurityInstallationStatus.Installed, Config.EndpointSecurityInstallationStatus);
            Assert.True(Maintenance.IsNewInstallationInfoAvaialable(start));
            Assert.True(Exists("Bin"));
            Assert.Equal("7", File.ReadAllText(Path.Combine(Root, "Products/AV1")));
            Assert.False(Exists("ThirdPartyAV/OtherAV"));
            Assert.False(Exists("Products/EIS65"));
            Assert.Null(EndpointSecurityData.Instance.InstallationFailureTime);
        }

        /// <summary>
        /// A third-party AV that will not go fails the run with the 6-hour retry mode and the
        /// ThirdPartyAV error; the next run resumes and installs once it has gone.
        /// </summary>
        [Fact]
        public void ThirdPartyAVFailureRetriesAndResumes()
        {
            string otherAV = MakeFile("ThirdPartyAV/OtherAV", "");
            File.SetAttributes(otherAV, FileAttributes.ReadOnly);
            DateTime start = DateTime.Now;
            Deliver("EndpointSecurityEnabled=true");

            RunService();

            Assert.Equal(EndpointSecurityInstallationStatus.InstallationFailed, Config.EndpointSecurityInstallationStatus);
            Assert.True(EndpointSecurityData.Instance.InstallationFailureTime >= start);
            Assert.Equal("OtherAV", Config.Last3PAVDetected);
            Assert.Equal("NonNetwork", GetPrivateField("installationFailureMode").ToString());
            ErrorInfoWithContext error = LatestError(ErrorManager.Instance, EndpointSecurityErrorTypes.ThirdPartyAV);
            Assert.Equal(ErrorManager.ContextType.Install, error.Context);
            Assert.True(error.TimeOccurred >= start);
            Assert.True(Exists("Bin"));
            Assert.False(Exists("Products/AV1"));

            File.SetAttributes(otherAV, FileAttributes.Normal);
            RunService();

            Assert.Equal(EndpointSecurityInstallationStatus.Installed, Config.EndpointSecurityInstallationStatus);
            Assert.Equal("None", GetPrivateField("installationFailureMode").ToString());
        }

        /// <summary>
        /// ForceInstall goes on past a third-party AV that will not go.
        /// </summary>
        [Fact]
        public void ForceInstallGoesPastThirdPartyAV()
        {
            File.SetAttributes(MakeFile("ThirdPartyAV/OtherAV", ""), FileAttributes.ReadOnly);
            Deliver("EndpointSecurityForceInstall=true", "EndpointSecurityEnabled=true");

            RunService();

            Assert.Equal(EndpointSecurityInstallationStatus.Installed, Config.EndpointSecurityInstallationStatus);
            Assert.True(Exists("ThirdPartyAV/OtherAV"));
        }

        /// <summary>
        /// A failure at the product step gives the hourly (network) retry mode and the product's
        /// error type.
        /// </summary>
        [Fact]
        public void ProductFailureRetriesHourly()
        {
            MakeFile("Products", "a file where the products folder goes");
            DateTime start = DateTime.Now;
            Deliver("EndpointSecurityEnabled=true");

            RunService();

            Assert.Equal(EndpointSecurityInstallationStatus.InstallationFailed, Config.EndpointSecurityInstallationStatus);
            Assert.Equal("Network", GetPrivateField("installationFailureMode").ToString());
            Assert.True(LatestError(ErrorManager.Instance, EndpointSecurityErrorTypes.InstallEndointSecurityProtection).TimeOccurred >= start);
        }

        /// <summary>
        /// An installed product of another timestamp is replaced when upgrades are allowed, and
        /// kept when they are not.
        /// </summary>
        [Fact]
        public void UpgradesOnlyWhenAllowed()
        {
            MakeFile("Bin/uninstall", "");
            MakeFile("Products/AV1", "1");
            MakeFile("Products/AV1.uninstall", "");
            Deliver("AV1Timestamp=2", "EndpointSecurityEnabled=true");

            RunService();
            Assert.Equal("1", File.ReadAllText(Path.Combine(Root, "Products/AV1")));

            Deliver("EndpointSecurityUpgradeStatus=true");
            RunService();
            Assert.Equal("2", File.ReadAllText(Path.Combine(Root, "Products/AV1")));
            Assert.Equal(EndpointSecurityInstallationStatus.Installed, Config.EndpointSecurityInstallationStatus);
        }

        /// <summary>
        /// On a fresh agent the product is detected as installed. The server's first false
        /// removes the Exchange product and the product, and keeps the SDK; CleanUp removes that too.
        /// </summary>
        [Fact]
        public void UninstallsWhenDisabled()
        {
            MakeFile("Bin/uninstall", "");
            MakeFile("Exchange", "2007");
            MakeFile("Products/IMS65", "1");
            MakeFile("Products/IMS65.uninstall", "");
            MakeFile("Products/AV1", "1");
            MakeFile("Products/AV1.uninstall", "");

            RunService();
            Assert.Equal(EndpointSecurityInstallationStatus.Installed, Config.EndpointSecurityInstallationStatus);

            Deliver("EndpointSecurityEnabled=false");
            RunService();

            Assert.Equal(EndpointSecurityInstallationStatus.NotInstalled, Config.EndpointSecurityInstallationStatus);
            Assert.False(Exists("Products/IMS65"));
            Assert.False(Exists("Products/AV1"));
            Assert.True(Exists("Bin"));

            Deliver("EndpointSecurityCleanUp=true");
            RunService();
            Assert.False(Exists("Bin"));
        }

        /// <summary>
        /// A missing uninstaller gives UninstallationFailed and notes the SDK door's message.
        /// </summary>
        [Fact]
        public void MissingUninstallerFailsUninstall()
        {
            MakeFile("Bin/uninstall", "");
            MakeFile("Products/AV1", "1");
            Deliver("EndpointSecurityEnabled=false");

            RunService();

            Assert.Equal(EndpointSecurityInstallationStatus.UninstallationFailed, Config.EndpointSecurityInstallationStatus);
            Assert.Contains("Uninstaller for AV1 not found", LatestError(ErrorManager.Instance, EndpointSecurityErrorTypes.UninstallEndpointSecurityProtection).ErrorMessage);
        }

        /// <summary>
        /// RunUpdateCatalog updates the catalog through the SDK; without it, a CatalogUpdate error
        /// is noted in the maintenance context.
        /// </summary>
        [Fact]
        public void RunUpdateCatalogUpdatesOrNotesError()
        {
            DateTime start = DateTime.Now;
            Maintenance.RunUpdateCatalog();
            ErrorInfoWithContext error = LatestError(ErrorManager.Instance, EndpointSecurityErrorTypes.CatalogUpdate);
            Assert.Equal(ErrorManager.ContextType.Maintenance, error.Context);
            Assert.True(error.TimeOccurred >= start);

            MakeFile("Bin/uninstall", "");
            Maintenance.RunUpdateCatalog();
            Assert.True(Exists("catalog"));
        }

        private static object GetPrivateField(string name)
        {
            return typeof(EndpointSecurityMaintenance).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Maintenance);
        }
    }
}
