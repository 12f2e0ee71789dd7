using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using com.branovik.agent.framework;
using com.branovik.agent.framework.ErrorManagement;
using EndpointSecurity;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCollectionOrderer("EndpointSecurity.Tests.FrozenLastOrderer", "EndpointSecurity.Tests")]

namespace EndpointSecurity.Tests
{
    /// <summary>
    /// Base of the tests: each test gets a fresh stand-in machine (PADMINSDK_ROOT) and the
    /// plug-in's settings back at a plain not-installed state. The saved settings of an earlier
    /// run are removed before the plug-in first loads them, so every run starts on a clean agent.
    /// </summary>
    public abstract class PluginTest
    {
        protected readonly string Root;

        static PluginTest()
        {
            string configDir = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../config"));
            if (Directory.Exists(configDir))
            {
                Directory.Delete(configDir, true);
            }
        }

        protected PluginTest()
        {
            Root = Path.Combine(Path.GetTempPath(), "es-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Root);
            Environment.SetEnvironmentVariable("PADMINSDK_ROOT", Root);

            // Made first, as the agent does: the service registers the config items.
            EndpointSecurityMaintenance maintenance = Maintenance;
            AV1Config config = AV1Config.Instance;
            config.EndpointSecurityInstallationStatus = EndpointSecurityInstallationStatus.Unknown;
            config.Enabled = TriState.UnknownState;
            config.ExchangeEnabled = false;
            config.AllowUpgrade = false;
            config.ForceInstall = false;
            config.CleanUp = false;
            config.AV1Timestamp = 0;
            EndpointSecurityData.Instance.InstallationFailureTime = null;
            EndpointSecurityData.Instance.Save();
            Deliver("SIS URL=http://localhost/sis", "ProbeList=localhost");
        }

        protected static EndpointSecurityMaintenance Maintenance
        {
            get { return EndpointSecurityMaintenance.Instance; }
        }

        protected static AV1Config Config
        {
            get { return AV1Config.Instance; }
        }

        /// <summary>
        /// Delivers key=value config items as the agent does when the server sends them.
        /// </summary>
        protected static void Deliver(params string[] items)
        {
            foreach (string item in items)
            {
                int separator = item.IndexOf('=');
                AgentConfigManager.SetConfigItem(item.Substring(0, separator), item.Substring(separator + 1));
            }
        }

        /// <summary>
        /// Starts and stops the service; Stop returns once the queued work has run.
        /// </summary>
        protected static void RunService()
        {
            Maintenance.Start();
            Maintenance.Stop();
        }

        /// <summary>
        /// Makes a file of the stand-in machine, with its folders.
        /// </summary>
        protected string MakeFile(string relativePath, string content)
        {
            string path = Path.Combine(Root, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, content);
            return path;
        }

        protected bool Exists(string relativePath)
        {
            string path = Path.Combine(Root, relativePath);
            return File.Exists(path) || Directory.Exists(path);
        }

        /// <summary>
        /// The latest error of a type that the error manager holds, or null.
        /// </summary>
        protected static ErrorInfoWithContext LatestError(ErrorManager manager, EndpointSecurityErrorTypes type)
        {
            MethodInfo method = typeof(ErrorManager).BaseType.GetMethod("GetAllCurrentErrors", BindingFlags.Instance | BindingFlags.NonPublic);
            foreach (KeyValuePair<EndpointSecurityErrorTypes, ErrorInfoWithContext> pair in
                (IEnumerable<KeyValuePair<EndpointSecurityErrorTypes, ErrorInfoWithContext>>)method.Invoke(manager, null))
            {
                if (pair.Key == type)
                {
                    return pair.Value;
                }
            }
            return null;
        }

        /// <summary>
        /// Calls a private member of the maintenance service.
        /// </summary>
        protected static object CallPrivate(string name, params object[] args)
        {
            return typeof(EndpointSecurityMaintenance).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Maintenance, args);
        }
    }
}
