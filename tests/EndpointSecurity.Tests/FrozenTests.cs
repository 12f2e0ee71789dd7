using System;
using System.IO;
using System.Reflection;
using com.branovik.agent.framework;
using EndpointSecurity;
using Xunit;

namespace EndpointSecurity.Tests
{
    /// <summary>
    /// The licence freeze. Runs last (FrozenLastOrderer): the freeze then holds for the rest of
    /// the run.
    /// </summary>
    public class FrozenTests : PluginTest
    {
        /// <summary>
        /// The server's freeze stamps its time and blocks the install; frozen for more than 90
        /// days, the product is uninstalled.
        /// </summary>
        [Fact]
        public void FreezeBlocksInstallAndUninstallsAfterNinetyDays()
        {
            DateTime start = DateTime.Now;
            Deliver("EndpointSecurityEnabled=true", "EndpointSecurityFrozen=true");
            Assert.True(Config.Frozen);
            Assert.True(Config.FrozenDateTime >= start);

            RunService();

            Assert.Equal(EndpointSecurityInstallationStatus.NotInstalled, Config.EndpointSecurityInstallationStatus);
            Assert.False(Exists("Bin"));

            MakeFile("Bin/uninstall", "");
            MakeFile("Products/AV1", "1");
            MakeFile("Products/AV1.uninstall", "");
            Config.EndpointSecurityInstallationStatus = EndpointSecurityInstallationStatus.Installed;
            typeof(AV1Config).GetField("frozenDateTime", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(Config, DateTime.Now.AddDays(-91));
            Config.Save();

            RunService();

            Assert.Equal(EndpointSecurityInstallationStatus.NotInstalled, Config.EndpointSecurityInstallationStatus);
            Assert.False(Exists("Products/AV1"));
        }
    }
}
