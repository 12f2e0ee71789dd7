using System;
using com.branovik.agent.framework;
using dradaria.agent.repository;

namespace EndpointSecurity
{
    /// <summary>
    /// Routes the config items that the server delivers to the settings they set.
    /// </summary>
    public partial class EndpointSecurityMaintenance
    {
        /// <summary>
        /// Called by the agent for each registered key whose value arrives, and by SetConfigValue.
        /// </summary>
        private void OnConfigItemChanged(string key, string value)
        {
            switch (key)
            {
                case KEY_ENDPOINT_SECURITY_ALLOW_REBOOT:
                    DealWithBooleanConfigItem(key, value, GetAllowReboot, SetAllowReboot);
                    break;
                case KEY_ENDPOINT_SECURITY_UPGRADE_ALLOW_REBOOT:
                    DealWithBooleanConfigItem(key, value, GetUpgradeAllowReboot, SetUpgradeAllowReboot);
                    break;
                case KEY_ENDPOINT_SECURITY_CLEAN_UP:
                    DealWithBooleanConfigItem(key, value, GetCleanUp, SetCleanUp);
                    break;
                case KEY_ENDPOINT_SECURITY_ENABLED:
                    bool enabled;
                    DealWithBooleanConfigItem(key, value, Boolean.TryParse(value, out enabled) && !enabled ? new GetBoolConfigItemHandler(GetNotDisabled) : GetEnabled, SetEnabled);
                    break;
                case KEY_ENDPOINT_SECURITY_EXCHANGE_ENABLED:
                    DealWithBooleanConfigItem(key, value, GetExchangeEnabled, SetExchangeEnabled);
                    break;
                case KEY_ENDPOINT_SECURITY_ALLOW_UPGRADE:
                    DealWithBooleanConfigItem(key, value, GetAllowUpgrade, SetAllowUpgrade);
                    break;
                case KEY_ENDPOINT_SECURITY_EXCHANGE_ALLOW_UPGRADE:
                    DealWithBooleanConfigItem(key, value, GetExchangeAllowUpgrade, SetExchangeAllowUpgrade);
                    break;
                case KEY_ENDPOINT_SECURITY_FORCE_INSTALL:
                    DealWithBooleanConfigItem(key, value, GetForceInstall, SetForceInstall);
                    break;
                case KEY_ENDPOINT_SECURITY_FROZEN:
                    DealWithBooleanConfigItem(key, value, GetFrozen, SetFrozen);
                    break;
                case KEY_ENDPOINT_SECURITY_AV1_TIMESTAMP:
                    DealWithIntConfigItem(key, value, GetAV1Timestamp, SetAV1Timestamp);
                    break;
                case KEY_EXCHANGE_USER:
                    DealWithStringConfigItem(key, value, GetExchangeUser, SetExchangeUser);
                    break;
                case KEY_EXCHANGE_PASSWORD:
                    DealWithStringConfigItem(key, value, GetExchangePassword, SetExchangePassword, true);
                    break;
                case "SIS URL":
                    DealWithStringConfigItem(key, value, GetSISServerURL, SetSISServerURL);
                    break;
                case "ProbeList":
                    DealWithStringConfigItem(key, value, GetProbeList, SetProbeList);
                    break;
                default:
                    if (logger.IsWarnEnabled)
                    {
                        logger.WarnFormat("OnConfigItemChanged: Unknown key {0} ignored.", key);
                    }
                    break;
            }
        }

        #region config item get/set handlers

        static bool GetAllowReboot()
        {
            return AV1Config.Instance.AllowReboot;
        }

        static void SetAllowReboot(bool value)
        {
            AV1Config.Instance.AllowReboot = value;
        }

        static bool GetUpgradeAllowReboot()
        {
            return AV1Config.Instance.UpgradeAllowReboot;
        }

        static void SetUpgradeAllowReboot(bool value)
        {
            AV1Config.Instance.UpgradeAllowReboot = value;
        }

        static bool GetCleanUp()
        {
            return AV1Config.Instance.CleanUp;
        }

        static void SetCleanUp(bool value)
        {
            AV1Config.Instance.CleanUp = value;
        }

        /// <summary>
        /// Only TrueState reads as true, so a true that arrives on an unknown state is a change. A
        /// false is compared with GetNotDisabled instead, so either valid value lands on an unknown
        /// state.
        /// </summary>
        static bool GetEnabled()
        {
            return AV1Config.Instance.Enabled == TriState.TrueState;
        }

        /// <summary>
        /// Only FalseState reads as false, so a false that arrives on an unknown state is a change.
        /// </summary>
        static bool GetNotDisabled()
        {
            return AV1Config.Instance.Enabled != TriState.FalseState;
        }

        static void SetEnabled(bool value)
        {
            AV1Config.Instance.Enabled = value ? TriState.TrueState : TriState.FalseState;
        }

        static bool GetExchangeEnabled()
        {
            return AV1Config.Instance.ExchangeEnabled;
        }

        static void SetExchangeEnabled(bool value)
        {
            AV1Config.Instance.ExchangeEnabled = value;
        }

        static bool GetAllowUpgrade()
        {
            return AV1Config.Instance.AllowUpgrade;
        }

        static void SetAllowUpgrade(bool value)
        {
            AV1Config.Instance.AllowUpgrade = value;
        }

        static bool GetExchangeAllowUpgrade()
        {
            return AV1Config.Instance.ExchangeAllowUpgrade;
        }

        static void SetExchangeAllowUpgrade(bool value)
        {
            AV1Config.Instance.ExchangeAllowUpgrade = value;
        }

        static bool GetForceInstall()
        {
            return AV1Config.Instance.ForceInstall;
        }

        static void SetForceInstall(bool value)
        {
            AV1Config.Instance.ForceInstall = value;
        }

        static bool GetFrozen()
        {
            return AV1Config.Instance.Frozen;
        }

        static void SetFrozen(bool value)
        {
            AV1Config.Instance.Frozen = value;
        }

        static int GetAV1Timestamp()
        {
            return AV1Config.Instance.AV1Timestamp;
        }

        static void SetAV1Timestamp(int value)
        {
            AV1Config.Instance.AV1Timestamp = value;
        }

        static string GetSISServerURL()
        {
            return ApplianceConfig.Instance.SISServerURL;
        }

        static void SetSISServerURL(string value)
        {
            ApplianceConfig.Instance.SISServerURL = value;
        }

        static string GetProbeList()
        {
            string[] endpoints = ApplianceConfig.Instance.ProbeRepositoryEndpoints;
            return endpoints == null ? null : String.Join(",", endpoints);
        }

        /// <summary>
        /// A comma-separated list; an empty value leaves the probe list unset.
        /// </summary>
        static void SetProbeList(string value)
        {
            ApplianceConfig.Instance.ProbeRepositoryEndpoints = String.IsNullOrEmpty(value) ? null : value.Split(',');
        }

        #endregion
    }
}
