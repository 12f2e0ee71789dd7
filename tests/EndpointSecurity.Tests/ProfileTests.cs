using System;
using System.IO;
using System.Xml;
using com.branovik.agent.framework.ErrorManagement;
using EndpointSecurity;
using Xunit;

namespace EndpointSecurity.Tests
{
    /// <summary>
    /// Profile items written into the product's job files and applied.
    /// </summary>
    public class ProfileTests : PluginTest
    {
        /// <summary>
        /// Before the install a profile value is only kept. Once installed, a profile value that
        /// arrives is written into its job file, a double source list as one element per item, and
        /// applied.
        /// </summary>
        [Fact]
        public void ProfileItemIsAppliedWhenInstalled()
        {
            MakeFile("Bin/uninstall", "");
            Deliver("profile.workstationAntivirus.enableAntivirusProtection=1");
            ConfigurationApplyManager.Instance.Shutdown();
            Assert.False(Exists("Config"));

            Config.EndpointSecurityInstallationStatus = EndpointSecurityInstallationStatus.Installed;
            Maintenance.NewConfigurationUpdateAvailable = false;

            Deliver("profile.workstationAntivirus.enableAntivirusProtection=1", @"profile.workstationAntivirus.foldersToExclude.doubleSourceList=C:\a,C:\b");
            ConfigurationApplyManager.Instance.Shutdown();

            XmlDocument applied = new XmlDocument();
            applied.Load(Path.Combine(Root, "Config/AVTC.JOB_OASFILES.xml"));
            Assert.Equal("1", applied.SelectSingleNode("/FileResident/Active").InnerText);
            Assert.Equal(2, applied.SelectNodes("/FileResident/Exclusions/Directories/Directory").Count);
            Assert.Equal(@"C:\b", applied.SelectNodes("/FileResident/Exclusions/Directories/Directory")[1].InnerText);
            Assert.True(Maintenance.NewConfigurationUpdateAvailable);
        }

        /// <summary>
        /// A refused apply is noted as a ProfileApplication error with the file's and the code's
        /// texts; a file name outside the known job files is not applied.
        /// </summary>
        [Fact]
        public void FailedOrInvalidApplyIsNotApplied()
        {
            DateTime start = DateTime.Now;
            Config.EndpointSecurityInstallationStatus = EndpointSecurityInstallationStatus.Installed;
            Deliver("profile.serverAntivirus.detectHoaxes=0");
            ConfigurationApplyManager.Instance.Shutdown();
            ErrorInfoWithContext error = LatestError(ErrorManager.Instance, EndpointSecurityErrorTypes.ProfileApplication);
            Assert.True(error.TimeOccurred >= start);
            Assert.Equal("Configuration file for File Protection: Interface not available", error.ErrorMessage);

            MakeFile("Bin/uninstall", "");
            ConfigurationApplyManager.Instance.Apply("WORKSTATION", "avtc.job_ods.xml", "<a/>", EndpointSecurityErrorTypes.ProfileApplication);
            ConfigurationApplyManager.Instance.Shutdown();
            Assert.False(Exists("Config/avtc.job_ods.xml"));
        }

        /// <summary>
        /// After an install, every file with values is applied, and with Exchange the content
        /// filter with its dangerous extensions filled in.
        /// </summary>
        [Fact]
        public void InstallReappliesProfileAndExchangeContentFilter()
        {
            MakeFile("Exchange", "2003");
            Deliver("system=1", "ExchangeEmailProtectionEnabled=true", "ExchangeEmailProtectionUsername=admin",
                "ExchangeEmailProtectionPassword=secret", "EndpointSecurityEnabled=true");

            RunService();

            Assert.True(Exists("Products/EIS65"));
            XmlDocument scan = new XmlDocument();
            scan.Load(Path.Combine(Root, "Config/AVTC.JOB_ODS.xml"));
            Assert.Equal("1", scan.SelectSingleNode("/Scanner/WhatToAnalyze/System").InnerText);
            XmlDocument filter = new XmlDocument();
            filter.Load(Path.Combine(Root, "Config/JOB_PMTE_CS.xml"));
            XmlNodeList inclusions = filter.SelectNodes("//FilesFilter/DangerousExtensions/Inclusions/ElementName");
            Assert.Equal(10, inclusions.Count);
            Assert.Equal("exe", inclusions[0].InnerText);
        }
    }
}
