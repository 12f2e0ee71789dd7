// Stands in for the agent's repository of appliance settings.
namespace dradaria.agent.repository
{
    /// <summary>
    /// The appliance settings the server pushes to the agent.
    /// </summary>
    public sealed class ApplianceConfig
    {
        private static ApplianceConfig instance = new ApplianceConfig();

        private ApplianceConfig()
        {
        }

        public static ApplianceConfig Instance { get { return instance; } }

        public string SISServerURL { get; set; }

        /// <summary>
        /// null = not set.
        /// </summary>
        public string[] ProbeRepositoryEndpoints { get; set; }
    }
}
