using System;
using System.IO;
using System.Reflection;
using System.Threading;
using EndpointSecurity;
using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Repository.Hierarchy;
using Xunit;

namespace EndpointSecurity.Tests
{
    /// <summary>
    /// The two console harnesses of the maintenance service.
    /// </summary>
    public class HarnessTests : PluginTest
    {
        /// <summary>
        /// Test watches the reports folder next to the SDK's install folder, and a new report
        /// there raises NewReportAvailable. Setting the monitoring up again, as each hourly run
        /// does, still reports a new report once.
        /// </summary>
        [Fact]
        public void TestHarnessReportsNewReports()
        {
            MakeFile("Bin/uninstall", "");
            Directory.CreateDirectory(Path.Combine(Root, "PavReport"));
            Maintenance.NewReportAvailable = false;
            MemoryAppender appender = new MemoryAppender();
            Hierarchy hierarchy = (Hierarchy)LogManager.GetRepository(typeof(EndpointSecurityMaintenance).Assembly);
            hierarchy.Root.AddAppender(appender);
            hierarchy.Configured = true;

            try
            {
                RunHarness("Test");
                Maintenance.SetupESEventsReportsMonitoring();
                MakeFile("PavReport/{" + Guid.NewGuid().ToString("N") + "}_body", "report");

                for (int i = 0; i < 50 && !Maintenance.NewReportAvailable; i++)
                {
                    Thread.Sleep(100);
                }
                Thread.Sleep(500);
            }
            finally
            {
                hierarchy.Root.RemoveAppender(appender);
            }
            Assert.True(Maintenance.NewReportAvailable);
            Assert.Equal(Path.Combine(Root, "PavReport"), File.ReadAllText(Path.Combine(Root, "reportsdir")));
            int reported = 0;
            foreach (LoggingEvent logged in appender.GetEvents())
            {
                if (logged.RenderedMessage.StartsWith("New report found"))
                {
                    reported++;
                }
            }
            Assert.Equal(1, reported);
        }

        /// <summary>
        /// TestGetRam prints the machine's RAM in MB and what CheckRAM returns.
        /// </summary>
        [Fact]
        public void TestGetRamPrintsMegabytes()
        {
            ulong bytes = (ulong)GC.GetGCMemoryInfo().TotalAvailableMemoryBytes;

            string output = RunHarness("TestGetRam");

            Assert.Contains("RAM in MB = " + (bytes / (1024 * 1024)) + Environment.NewLine, output);
            Assert.Contains("CheckRAM() returns: True", output);
        }

        /// <summary>
        /// Runs a harness's Main with no input and returns what it printed.
        /// </summary>
        private static string RunHarness(string name)
        {
            TextWriter oldOut = Console.Out;
            TextReader oldIn = Console.In;
            StringWriter output = new StringWriter();
            try
            {
                Console.SetOut(output);
                Console.SetIn(new StringReader(""));
                typeof(EndpointSecurityMaintenance).GetNestedType(name, BindingFlags.NonPublic)
                    .GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { new string[0] });
            }
            finally
            {
                Console.SetOut(oldOut);
                Console.SetIn(oldIn);
            }
            return output.ToString();
        }
    }
}
