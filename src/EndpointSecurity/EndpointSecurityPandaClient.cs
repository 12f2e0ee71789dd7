using System;
using com.branovik.agent.framework;
using log4net;
using PAdminSDK;
using PandaInterface;

namespace EndpointSecurity
{
    /// <summary>
    /// Installs, uninstalls and detects Endpoint Security through the Panda SDK. Each install step
    /// skips what is already done, so a resumed run continues where a cut-short one stopped.
    /// </summary>
    public class EndpointSecurityPandaClient : IEndpointSecurityClient
    {
        /// <summary>
        /// The error type noted for a failure at each InstallationStates step, in step order.
        /// </summary>
        private static readonly EndpointSecurityErrorTypes[] installErrorTypes = new EndpointSecurityErrorTypes[]
        {
            EndpointSecurityErrorTypes.UninstallEndpointSecurityProtection,
            EndpointSecurityErrorTypes.InstallSDK,
            EndpointSecurityErrorTypes.ThirdPartyAV,
            EndpointSecurityErrorTypes.InstallEndointSecurityProtection,
            EndpointSecurityErrorTypes.InstallExchangeProtection
        };

        private AgentLog logger = new AgentLog(LogManager.GetLogger(typeof(EndpointSecurityPandaClient)));

        public AgentLog Logger
        {
            set { logger = value; }
        }

        public EndpointSecurityInstallationStatus DetectEndpointSecurityInstallationStatus()
        {
            if (Panda.PandaIsInstalled())
            {
                return EndpointSecurityInstallationStatus.Installed;
            }
            return EndpointSecurityInstallationStatus.NotInstalled;
        }

        /// <summary>
        /// Takes the steps of InstallationStates in order; state is the step reached. A failure is
        /// noted with the error type of that step and returns false.
        /// </summary>
        public bool InstallEndpointSecurity(WorkStart start, out InstallationStates state)
        {
            AV1Config config = AV1Config.Instance;
            bool upgrade = false;
            state = InstallationStates.UninstallAV;
            try
            {
                if (Panda.PandaIsInstalled() && config.AllowUpgrade && Panda.PandaGetTimestamp() != config.AV1Timestamp)
                {
                    if (logger.IsInfoEnabled)
                    {
                        logger.Info("InstallEndpointSecurity: uninstalling the installed version to upgrade it.");
                    }
                    Panda.PandaUninstall();
                    upgrade = true;
                }

                state = InstallationStates.InstallSDK;
                if (String.IsNullOrEmpty(Panda.SDKGetInstallDir()))
                {
                    Panda.SDKInstall();
                }

                state = InstallationStates.Uninstall3PAV;
                foreach (string product in Panda.GetThirdPartyAVProducts())
                {
                    config.Last3PAVDetected = product;
                    if (!Panda.UninstallThirdPartyAV(product) && !config.ForceInstall)
                    {
                        throw new InvalidOperationException("Could not uninstall third-party AV product " + product);
                    }
                }

                state = InstallationStates.InstallAV;
                if (!Panda.PandaIsInstalled())
                {
                    Panda.PandaInstall(config.AV1Timestamp, upgrade ? config.UpgradeAllowReboot : config.AllowReboot);
                }

                state = InstallationStates.InstallExchange;
                if (config.ExchangeEnabled && Panda.GetSystemProductIDForExchange() != ProductID.NONE
                    && (!Panda.PandaIsExchangeInstalled() || config.ExchangeAllowUpgrade))
                {
                    Panda.PandaInstallExchange(config.ExchangeUser, config.ExchangePassword);
                }
                return true;
            }
            catch (Exception e)
            {
                NoteError(ErrorManager.ContextType.Install, installErrorTypes[(int)state], e);
                return false;
            }
        }

        /// <summary>
        /// Removes the Exchange product, then the product, then the SDK when CleanUp is set.
        /// </summary>
        public bool UninstallEndpointSecurity(WorkStart start)
        {
            EndpointSecurityErrorTypes errorType = EndpointSecurityErrorTypes.UninstallExchangeProtection;
            try
            {
                if (Panda.PandaIsExchangeInstalled())
                {
                    Panda.PandaUninstallExchange();
                }

                errorType = EndpointSecurityErrorTypes.UninstallEndpointSecurityProtection;
                if (Panda.PandaIsInstalled())
                {
                    Panda.PandaUninstall();
                }

                errorType = EndpointSecurityErrorTypes.UninstallSDK;
                if (AV1Config.Instance.CleanUp && !String.IsNullOrEmpty(Panda.SDKGetInstallDir()))
                {
                    Panda.SDKUninstall();
                }
                return true;
            }
            catch (Exception e)
            {
                NoteError(ErrorManager.ContextType.Install, errorType, e);
                return false;
            }
        }

        /// <summary>
        /// Updates the product's catalog; a failure is noted as a maintenance error.
        /// </summary>
        public void UpdateCatalog()
        {
            try
            {
                Panda.UpdateCatalog();
            }
            catch (Exception e)
            {
                NoteError(ErrorManager.ContextType.Maintenance, EndpointSecurityErrorTypes.CatalogUpdate, e);
            }
        }

        private void NoteError(ErrorManager.ContextType context, EndpointSecurityErrorTypes errorType, Exception e)
        {
            if (logger.IsErrorEnabled)
            {
                logger.Error(errorType + " failed: " + e.Message, e);
            }
            ErrorManager.Instance.NoteError(context, new EndpointSecurityException(errorType, e.Message, e));
        }
    }
}
