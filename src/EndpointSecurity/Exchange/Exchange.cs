using System;
using PandaInterface;
using PAdminSDK;
using EndpointSecurity;
using com.branovik.agent.framework;

namespace EndpointSecurity.Exchange
{
    /// <summary>
    /// Represents the Exchange product.
    /// </summary>
    public class Exchange
    {
        public static AgentLog ConfigLogger = new AgentLog(log4net.LogManager.GetLogger("EndpointSecurity.Exchange")); //Class will log with namespace path.
        /// <summary>
        /// Indicates which version of Exchange is installed.
        /// </summary>
        public enum ExchangeVersion
        {
            Exchange2003,
            Exchange2007,
            Exchange2007TRANSPORT
        }

        /// <summary>
        /// Get the version of the currently installed Exchange.
        /// </summary>
        /// <returns>
        /// The version of the currently installed Exchange or
        /// Exchange2007 if the version cannot be determined.
        /// </returns>
        public static ExchangeVersion GetVersion()
        {
            // Only the IMS65 and EIS65 product IDs are mapped; every other ID, including one for
            // which no Exchange was found, falls through to the 2007 default below.
            ProductID ExchangeProductID = Panda.GetSystemProductIDForExchange();
            if(ExchangeProductID == ProductID.IMS65)
            {
                return ExchangeVersion.Exchange2007;
            }
            if(ExchangeProductID == ProductID.EIS65)
            {
                return ExchangeVersion.Exchange2003 ;
            }
            // Exchange2007TRANSPORT is never returned by this method, so callers that need it must
            // detect it some other way.
            ConfigLogger.Info("GetVersion: Assuming 2007.");
            return ExchangeVersion.Exchange2007;
        }
          
        /// <summary>
        /// Returns whether Panda Exchange is installed in our admin database or not.
        /// </summary>
        /// <returns><c>True</c>, if Panda Exchange is installed, otherwise <c>false</c>.</returns>
        public static bool IsInstalled()
        {
            // The enabled flag in the agent config is checked first, so a disabled Exchange option
            // reports false without ever calling into Panda.
            if (!AV1Config.Instance.ExchangeEnabled)
            {
                ConfigLogger.Info("IsInstalled: Exchange is not enabled therefore returning false.");
                return false;
            }

            bool ret = false;

            // Any exception from the Panda query is logged and turned into false, so callers
            // cannot tell "not installed" from "could not ask".
            try
            {
                ret = Panda.PandaIsExchangeInstalled();
            }
            catch (Exception e)
            {
                if (ConfigLogger.IsErrorEnabled)
                {
                    ConfigLogger.Error("IsInstalled: Failed to determine if Panda Exchange is installed returning false.", e);
                }
                ret = false;
            }

            return ret;
        }
    }
}
