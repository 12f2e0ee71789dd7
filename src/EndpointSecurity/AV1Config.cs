using System;
using com.branovik.agent.framework;
using com.branovik.agent.framework.Configuration;

namespace EndpointSecurity
{
    /// <summary>
    /// The plug-in's settings and installation state, kept in AV1Config.xml. Each setter saves the
    /// file, so a value survives a restart of the service.
    /// </summary>
    [ConfigurationFile("AV1Config.xml", "../config")]
    public class AV1Config : ConfigurationFile
    {
        [ConfigurationItem("Whether Endpoint Security is to be installed.")]
        private TriState enabled = TriState.UnknownState;

        [ConfigurationItem("Whether Exchange e-mail protection is to be installed.")]
        private bool exchangeEnabled;

        [ConfigurationItem("Whether the installation may reboot the machine.")]
        private bool allowReboot;

        [ConfigurationItem("Whether an upgrade may reboot the machine.")]
        private bool upgradeAllowReboot;

        [ConfigurationItem("Whether the uninstallation also removes the SDK.")]
        private bool cleanUp;

        [ConfigurationItem("Whether the product may be upgraded.")]
        private bool allowUpgrade;

        [ConfigurationItem("Whether the Exchange product may be upgraded.")]
        private bool exchangeAllowUpgrade;

        [ConfigurationItem("Whether the installation goes on past a third-party AV that will not go.")]
        private bool forceInstall;

        [ConfigurationItem("Whether Endpoint Security is frozen due to licensing.")]
        private bool frozen;

        [ConfigurationItem("When Endpoint Security was frozen.")]
        private DateTime? frozenDateTime;

        [ConfigurationItem("Timestamp of the product version to install.")]
        private int av1Timestamp;

        [ConfigurationItem("User for the Exchange product installation.")]
        private string exchangeUser;

        [ConfigurationItem("Password for the Exchange product installation.")]
        private string exchangePassword;

        [ConfigurationItem("The installation status of Endpoint Security.")]
        private EndpointSecurityInstallationStatus endpointSecurityInstallationStatus = EndpointSecurityInstallationStatus.Unknown;

        [ConfigurationItem("Whether the product is only pretended to be installed.")]
        private bool fakeInstallMode;

        [ConfigurationItem("The last third-party AV product detected.")]
        private string last3PAVDetected;

        private static readonly AV1Config instance = new AV1Config();

        /// <summary>
        /// Loads the stored values once, when the singleton is first used.
        /// </summary>
        private AV1Config()
        {
            Load();
        }

        public static AV1Config Instance
        {
            get { return instance; }
        }

        public TriState Enabled
        {
            get { return enabled; }
            set { enabled = value; Save(); }
        }

        public bool ExchangeEnabled
        {
            get { return exchangeEnabled; }
            set { exchangeEnabled = value; Save(); }
        }

        public bool AllowReboot
        {
            get { return allowReboot; }
            set { allowReboot = value; Save(); }
        }

        public bool UpgradeAllowReboot
        {
            get { return upgradeAllowReboot; }
            set { upgradeAllowReboot = value; Save(); }
        }

        public bool CleanUp
        {
            get { return cleanUp; }
            set { cleanUp = value; Save(); }
        }

        public bool AllowUpgrade
        {
            get { return allowUpgrade; }
            set { allowUpgrade = value; Save(); }
        }

        public bool ExchangeAllowUpgrade
        {
            get { return exchangeAllowUpgrade; }
            set { exchangeAllowUpgrade = value; Save(); }
        }

        public bool ForceInstall
        {
            get { return forceInstall; }
            set { forceInstall = value; Save(); }
        }

        /// <summary>
        /// The licence state that the server pushes. Freezing stamps FrozenDateTime when none is
        /// stored; unfreezing clears it.
        /// </summary>
        public bool Frozen
        {
            get { return frozen; }
            set
            {
                frozen = value;
                if (!value)
                {
                    frozenDateTime = null;
                }
                else if (!frozenDateTime.HasValue)
                {
                    frozenDateTime = DateTime.Now;
                }
                Save();
            }
        }

        /// <summary>
        /// When the freeze began; only Frozen's setter stamps or clears it.
        /// </summary>
        public DateTime? FrozenDateTime
        {
            get { return frozenDateTime; }
        }

        public int AV1Timestamp
        {
            get { return av1Timestamp; }
            set { av1Timestamp = value; Save(); }
        }

        public string ExchangeUser
        {
            get { return exchangeUser; }
            set { exchangeUser = value; Save(); }
        }

        public string ExchangePassword
        {
            get { return exchangePassword; }
            set { exchangePassword = value; Save(); }
        }

        public EndpointSecurityInstallationStatus EndpointSecurityInstallationStatus
        {
            get { return endpointSecurityInstallationStatus; }
            set { endpointSecurityInstallationStatus = value; Save(); }
        }

        public bool FakeInstallMode
        {
            get { return fakeInstallMode; }
            set { fakeInstallMode = value; Save(); }
        }

        public string Last3PAVDetected
        {
            get { return last3PAVDetected; }
            set { last3PAVDetected = value; Save(); }
        }
    }
}
