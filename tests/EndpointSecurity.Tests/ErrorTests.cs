using System;
using System.IO;
using System.Threading;
using System.Xml.Serialization;
using Xunit;
using Context = EndpointSecurity.ErrorManager.ContextType;
using Types = EndpointSecurity.EndpointSecurityErrorTypes;

namespace EndpointSecurity.Tests
{
    public class ErrorTests
    {
        private static ErrorManager NewManager()
        {
            // The true argument lets a non-public constructor be used, giving each test its own
            // manager apart from ErrorManager.Instance.
            return (ErrorManager)Activator.CreateInstance(typeof(ErrorManager), true);
        }

        private static void Note(ErrorManager manager, Context context, Types type)
        {
            // The message is the type's name, which the most-recent check compares against.
            manager.NoteError(context, new EndpointSecurityException(type, type.ToString()));
        }

        /// <summary>Thresholds come from ../config/ESErrorConfig.xml; missing elements keep their defaults.</summary>
        [Fact]
        public void ErrorConfigLoadsFileOverDefaults()
        {
            // Read before the file exists; the last assertion shows the singleton keeps this value
            // after the file is written.
            int singleton = ESErrorConfig.Instance[Types.ThirdPartyAV].Install;
            // The config folder is resolved relative to the test binaries' folder.
            string dir = Path.Combine(AppContext.BaseDirectory, "../config");
            string path = Path.Combine(dir, "ESErrorConfig.xml");
            Directory.CreateDirectory(dir);
            File.WriteAllText(path, "<ESErrorConfig><ThirdPartyAV_Install>7</ThirdPartyAV_Install></ESErrorConfig>");
            try
            {
                // A fresh instance, so the file just written is read.
                ESErrorConfig config = (ESErrorConfig)Activator.CreateInstance(typeof(ESErrorConfig), true);
                Assert.Equal(7, config[Types.ThirdPartyAV].Install);
                // Elements the file lacks keep their defaults: Download 5 and 24, and a
                // maintenance threshold of 3 for the other two.
                Assert.Equal(5, config[Types.Download].Install);
                Assert.Equal(24, config[Types.Download].Maintenance);
                Assert.Equal(3, config[Types.SignatureUpdate].Maintenance);
                Assert.Equal(3, config[Types.PandaAPIOrUnknown].Maintenance);
                Assert.Equal(singleton, ESErrorConfig.Instance[Types.ThirdPartyAV].Install);
            }
            finally
            {
                // Removed so later instances read the defaults again.
                File.Delete(path);
            }
        }

        /// <summary>ErrorThreshold's XML gives back its Install/Maintenance pair; an empty element reads as 0 and 0.</summary>
        [Fact]
        public void ThresholdXmlRoundTrips()
        {
            XmlSerializer serializer = new XmlSerializer(typeof(ErrorThreshold));
            StringWriter writer = new StringWriter();
            serializer.Serialize(writer, new ErrorThreshold(4, 11));
            ErrorThreshold read = (ErrorThreshold)serializer.Deserialize(new StringReader(writer.ToString()));
            Assert.Equal(4, read.Install);
            Assert.Equal(11, read.Maintenance);
            // An empty element gives 0 and 0, not the configuration defaults.
            ErrorThreshold empty = (ErrorThreshold)serializer.Deserialize(new StringReader("<ErrorThreshold />"));
            Assert.Equal(0, empty.Install);
            Assert.Equal(0, empty.Maintenance);
        }

        /// <summary>GetError gives null with no errors, else the most recent one while no threshold is exceeded.</summary>
        [Fact]
        public void GetErrorGivesMostRecentBelowThresholds()
        {
            ErrorManager manager = NewManager();
            bool exceeded;
            Assert.Null(manager.GetError(out exceeded));
            Assert.False(exceeded);
            Note(manager, Context.Install, Types.Download);
            // The pause keeps the two errors' times apart, as "most recent" is decided by time.
            Thread.Sleep(20);
            Note(manager, Context.Maintenance, Types.CatalogUpdate);
            ErrorManager.EndpointSecurityErrorInfo error = manager.GetError(out exceeded);
            Assert.Equal(Types.CatalogUpdate, error.ErrorType);
            Assert.Equal("CatalogUpdate", error.ErrorInfo.ErrorMessage);
            Assert.False(exceeded);
        }

        /// <summary>Once a threshold is exceeded, GetError gives only an error over its threshold, even if older.</summary>
        [Fact]
        public void GetErrorGivesErrorOverThreshold()
        {
            ErrorManager manager = NewManager();
            // A single ThirdPartyAV install error already exceeds its threshold, while one
            // Download error stays under its install threshold of 5.
            Note(manager, Context.Install, Types.ThirdPartyAV);
            Thread.Sleep(20);
            Note(manager, Context.Install, Types.Download);
            bool exceeded;
            ErrorManager.EndpointSecurityErrorInfo error = manager.GetError(out exceeded);
            Assert.Equal(Types.ThirdPartyAV, error.ErrorType);
            Assert.True(exceeded);
        }

        /// <summary>GetThreshold picks the pair's value by context, and each error type has its own text.</summary>
        [Fact]
        public void ThresholdByContextAndMessageByType()
        {
            ErrorManager manager = NewManager();
            Assert.Equal(5, manager.GetThreshold(Types.Download, Context.Install));
            Assert.Equal(24, manager.GetThreshold(Types.Download, Context.Maintenance));
            Assert.Equal("Error removing third-party AV product", manager.ErrorMessages[Types.ThirdPartyAV]);
            Assert.Equal("Error updating catalog file", manager.ErrorMessages[Types.CatalogUpdate]);
        }
    }
}
