using System.Collections.Generic;
using System.IO;
using PAdminSDK;
using Xunit;
using ConfigType = EndpointSecurity.EndPointSecurityConfigurationData.ConfigType;
using FileType = EndpointSecurity.EndPointSecurityConfigurationData.FileType;
using Version = EndpointSecurity.Exchange.Exchange.ExchangeVersion;

namespace EndpointSecurity.Tests
{
    public class ConfigurationDataTests : PluginTest
    {
        private static EndPointSecurityConfigurationData Data
        {
            get { return EndPointSecurityConfigurationData.Instance; }
        }

        /// <summary>File names, roots, job IDs and messages that the profile application looks up.</summary>
        [Fact]
        public void LookupsGiveTheProfileFiles()
        {
            Assert.Equal("AVTC.JOB_OASFILES.xml", Data.getFileName(ConfigType.WORKSTATION, FileType.FILE));
            Assert.Equal("AVNT.JOB_OASFILES.xml", Data.getFileName(ConfigType.SERVER, FileType.MAIL));
            // A scan profile gives the ODS file whatever file type is asked for.
            Assert.Equal("AVTC.JOB_ODS.xml", Data.getFileName(ConfigType.SCAN, FileType.HTTP));
            Assert.Equal("MailResident", Data.getConfigFileRootName(FileType.MAIL));
            Assert.Equal(JobID.JOBPMTECS, Data.getPandaJobID("avnt.job_pmte_cs.xml"));
            // A bare job name without prefix and extension finds no job, while the lower-case full
            // name above is still found.
            Assert.Equal(JobID.INVALIDJOB, Data.getPandaJobID("JOB_ODS"));
            Assert.True(Data.isValidConfigFileName("JOB_PMTE_CS.xml"));
            // The two lookups do not accept the same names: a lower-case prefixed name is rejected
            // here, though a name without a prefix passes.
            Assert.False(Data.isValidConfigFileName("avtc.job_ods.xml"));
            Assert.Equal("Configuration file for OnDemand Scan", Data.getConfigApplyErrorMessage("AVTC.JOB_ODS.xml"));
            Assert.Equal("The configuration file is invalid", Data.getConfigErrorString(ConfigReturn.INVALIDFILECONTENT));
        }

        /// <summary>The scan profile writes hacking tools and jokes to their own paths.</summary>
        [Fact]
        public void ScanMapsHackingToolsApartFromJokes()
        {
            Dictionary<string, string> map = new Dictionary<string, string>();
            foreach (KeyValuePair<string, string> pair in Data.populateOnDemandScanItems())
            {
                // Indexer assignment rather than Add, so a key the list repeats keeps its last
                // value instead of throwing.
                map[pair.Key] = pair.Value;
            }
            Assert.Equal("/Scanner/Malware/DetectHackingTools", map["detectHackingTools"]);
            Assert.Equal("/Scanner/Malware/DetectJokes", map["detectJokes"]);
        }

        /// <summary>The Exchange version follows the server; without one it is taken as 2007.</summary>
        [Fact]
        public void ExchangeVersionFollowsServer()
        {
            MakeFile("Exchange", "2003");
            Assert.Equal(Version.Exchange2003, Exchange.Exchange.GetVersion());
            MakeFile("Exchange", "2007");
            Assert.Equal(Version.Exchange2007, Exchange.Exchange.GetVersion());
            // With no server file the SDK finds no Exchange, and the version still reads as 2007.
            File.Delete(Path.Combine(Root, "Exchange"));
            Assert.Equal(Version.Exchange2007, Exchange.Exchange.GetVersion());
        }

        /// <summary>Exchange counts as installed only when enabled, and a failing SDK call reads as not installed.</summary>
        [Fact]
        public void ExchangeInstalledOnlyWhenEnabled()
        {
            string server = MakeFile("Exchange", "2003");
            Directory.CreateDirectory(Path.Combine(Root, "Bin"));
            MakeFile("Products/EIS65", "1");
            try
            {
                // Server and product are both present, but ExchangeEnabled is still off.
                Assert.False(Exchange.Exchange.IsInstalled());
                Config.ExchangeEnabled = true;
                Assert.True(Exchange.Exchange.IsInstalled());
                File.Delete(server);
                // A link to a missing target makes reading the server file fail, which is how this
                // test gets a failing SDK call.
                File.CreateSymbolicLink(server, Path.Combine(Root, "missing"));
                Assert.False(Exchange.Exchange.IsInstalled());
            }
            finally
            {
                // Put back even when an assertion above fails, so the change does not outlive this
                // test.
                Config.ExchangeEnabled = false;
            }
        }
    }
}
