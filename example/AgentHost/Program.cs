// The host's part, and no more: loads the plug-in as the agent does. It delivers the config
// items given as key=value arguments, all but the server's licence freeze, starts the
// maintenance service, waits a few seconds for an installation outcome, stops the service and
// prints the outcome.
using System;
using System.Threading;
using com.branovik.agent.framework;
using EndpointSecurity;

namespace AgentHost
{
    /// <summary>
    /// Console stand-in for the agent that hosts the Endpoint Security plug-in.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            new AgentConsoleILogImplementation();
            EndpointSecurityMaintenance maintenance = EndpointSecurityMaintenance.Instance;

            foreach (string arg in args)
            {
                int separator = arg.IndexOf('=');
                string key = arg.Substring(0, separator);
                // The licence freeze is the server's alone: the host does not deliver it.
                if (key != "EndpointSecurityFrozen")
                {
                    AgentConfigManager.SetConfigItem(key, arg.Substring(separator + 1));
                }
            }

            DateTime start = DateTime.Now;
            maintenance.Start();
            for (int i = 0; i < 100 && !maintenance.IsNewInstallationInfoAvaialable(start); i++)
            {
                Thread.Sleep(100);
            }
            maintenance.Stop();

            Console.WriteLine("EndpointSecurityInstallationStatus: {0}", AV1Config.Instance.EndpointSecurityInstallationStatus);
            bool thresholdExceeded;
            ErrorManager.EndpointSecurityErrorInfo error = ErrorManager.Instance.GetError(out thresholdExceeded);
            if (error != null)
            {
                error.Print();
                Console.WriteLine("ThresholdExceeded={0}", thresholdExceeded);
            }
            Console.WriteLine("NewReportAvailable={0}", maintenance.NewReportAvailable);
            Console.WriteLine("NewConfigurationUpdateAvailable={0}", maintenance.NewConfigurationUpdateAvailable);
        }
    }
}
