using System;
using com.branovik.agent.framework.Configuration;

namespace EndpointSecurity
{
    /// <summary>
    /// State of the maintenance service kept in EndpointSecurityData.xml. Callers Save() after a
    /// change.
    /// </summary>
    [ConfigurationFile("EndpointSecurityData.xml", "../config")]
    public class EndpointSecurityData : ConfigurationFile
    {
        [ConfigurationItem("When the first installation failure of the current run happened.")]
        private DateTime? installationFailureTime;

        private static readonly EndpointSecurityData instance = new EndpointSecurityData();

        private EndpointSecurityData()
        {
            Load();
        }

        public static EndpointSecurityData Instance
        {
            get { return instance; }
        }

        public DateTime? InstallationFailureTime
        {
            get { return installationFailureTime; }
            set { installationFailureTime = value; }
        }
    }
}
