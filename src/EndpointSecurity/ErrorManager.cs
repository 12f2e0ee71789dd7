/*
 * Records Endpoint Security errors by type and by install or maintenance context on top of
 * MultiContextErrorManager, and reports the one that matters most. Failing code raises
 * EndpointSecurityException carrying an EndpointSecurityErrorTypes value, and NoteError passes
 * that type and its message to the base class under a context. GetThreshold overrides the base
 * limit lookup and reads the limits from ESErrorConfig.Instance. GetError returns the newest
 * error, choosing only among threshold-exceeding errors when any threshold is exceeded.
 * ESErrorMessages maps each type to fixed display text.
 */
using System;
using System.Collections.Generic;
using com.branovik.agent.framework;
using com.branovik.agent.framework.ErrorManagement;
using log4net;

namespace EndpointSecurity
{
    /// <summary>
    /// Custom exception to wrap all Error Types for Endpoint Security
    /// </summary>
    public class EndpointSecurityException : Exception
    {
        private EndpointSecurityErrorTypes errorType;

        public EndpointSecurityErrorTypes ErrorType
        {
            get { return errorType; }
            set { errorType = value; }
        }

        /// <summary>
        /// Without a message, the base Exception supplies its default message, and NoteError
        /// records that text.
        /// </summary>
        public EndpointSecurityException(EndpointSecurityErrorTypes errorType)
        {
            this.errorType = errorType;
        }

        public EndpointSecurityException(EndpointSecurityErrorTypes errorType, string message)
            : base(message)
        {
            this.errorType = errorType;
        }

        public EndpointSecurityException(EndpointSecurityErrorTypes errorType, string message, Exception innerException)
            : base(message, innerException)
        {
            this.errorType = errorType;
        }
    }

    /// <summary>
    /// Error manager for Endpoint Security plug-in
    /// </summary>
    public class ErrorManager : MultiContextErrorManager<EndpointSecurityErrorTypes, ErrorManager.ContextType>
    {
        /// <summary>
        /// Context for thresholds.
        /// </summary>
        public enum ContextType { Install, Maintenance };

        /// <summary>
        /// Created by the static initializer; with the constructor private, this is the only
        /// instance.
        /// </summary>
        private static readonly ErrorManager instance = new ErrorManager();

        /// <summary>
        /// Public field for callers to turn an error type into display text.
        /// </summary>
        public ESErrorMessages ErrorMessages = new ESErrorMessages();

        private static AgentLog logger = new AgentLog(LogManager.GetLogger(typeof(ErrorManager)));

        /// <summary>
        /// Private constructor.
        /// </summary>
        private ErrorManager() { }

        /// <summary>
        /// Singleton instance of ErrorManager class.
        /// </summary>
        public static ErrorManager Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// Returns the configured threshold for the error type in the given context.
        /// </summary>
        public override int GetThreshold(EndpointSecurityErrorTypes errorType, ContextType context)
        {
            // Any context other than Install falls through to the maintenance value. For example,
            // SignatureUpdate with the defaults gives 0 at install and 3 at maintenance.
            if (context == ContextType.Install)
            {
                return ESErrorConfig.Instance[errorType].Install;
            }
            return ESErrorConfig.Instance[errorType].Maintenance;
        }

        /// <summary>
        /// Makes a note of an error occurring.
        /// </summary>
        /// <param name="contextType"></param>
        /// <param name="ex"></param>
        public void NoteError(ContextType contextType, EndpointSecurityException ex)
        {
            // Only ErrorType and Message reach the base class; the stack trace and inner exception
            // are not passed on.
            base.NoteError(contextType, ex.ErrorType, ex.Message);
        }

        /// <summary>
        /// Class encapsulates both the type and info for the error.
        /// </summary>
        public class EndpointSecurityErrorInfo
        {
            private EndpointSecurityErrorTypes errorType;
            private ErrorInfoWithContext errorInfo;

            public EndpointSecurityErrorTypes ErrorType
            {
                get { return errorType; }
                set { errorType = value;}
            }

            public ErrorInfoWithContext ErrorInfo
            {
                get { return errorInfo; }
                set { errorInfo = value; }
            }

            public EndpointSecurityErrorInfo(EndpointSecurityErrorTypes errorType, ErrorInfoWithContext errorInfo)
            {
                this.errorType = errorType;
                this.errorInfo = errorInfo;
            }

            /// <summary>
            /// Writes to standard output. Milliseconds are printed separately with three digits (7
            /// becomes .007) because the default DateTime text omits them.
            /// </summary>
            public void Print()
            {
                Console.WriteLine("ErrorType={0}", errorType);
                Console.WriteLine("ErrorInfoWithContext.Context={0}", errorInfo.Context);
                Console.WriteLine("ErrorInfoWithContext.ErrorMessage={0}", errorInfo.ErrorMessage);
                Console.WriteLine("ErrorInfoWithContext.TimeOccurred={0}.{1:000}", errorInfo.TimeOccurred, errorInfo.TimeOccurred.Millisecond);
            }
        }

        /// <summary>
        /// Returns most recent error or null if no errors occurred.
        /// </summary>
        /// <param name="thresholdExceeded">Whether errors indicate threshold was exceeded.</param>
        /// <returns></returns>
        public EndpointSecurityErrorInfo GetError(out bool thresholdExceeded)
        {
            // Holds the base class's dictionary lock so that the threshold check and the error
            // list are read from the same state.
            lock (errorHandlersDictionaryLock)
            {
                thresholdExceeded = false;

                List<KeyValuePair<EndpointSecurityErrorTypes, ErrorInfoWithContext>> errorsToConsider;
                // When any threshold is exceeded, only those errors are candidates, so an older
                // over-threshold error wins over a newer error still under its limit.
                if (IsThresholdExceeded())
                {
                    thresholdExceeded = true;
                    IEnumerable<KeyValuePair<EndpointSecurityErrorTypes, ErrorInfoWithContext>> errorsExceedingThreshold =
                        GetThresholdExceededErrors();

                    // Copied into a List so it can be counted and sorted in place.
                    errorsToConsider = new List<KeyValuePair<EndpointSecurityErrorTypes, ErrorInfoWithContext>>(errorsExceedingThreshold);
                }
                else
                {
                    IEnumerable<KeyValuePair<EndpointSecurityErrorTypes, ErrorInfoWithContext>> allCurrentErrors =
                        GetAllCurrentErrors();

                    errorsToConsider = new List<KeyValuePair<EndpointSecurityErrorTypes, ErrorInfoWithContext>>(allCurrentErrors);
                }

                if (0 == errorsToConsider.Count)
                {
                    // No candidates: returns null, and thresholdExceeded still reports what
                    // IsThresholdExceeded returned.
                    return null;
                }
                else
                {
                    if (1 < errorsToConsider.Count)
                    {
                        // Newest first: errors at 10:00 and 10:05 sort as 10:05, 10:00, so index 0
                        // is the latest. List.Sort is not stable, so errors with equal times may
                        // come back in either order.
                        errorsToConsider.Sort(Compare);
                    }

                    KeyValuePair<EndpointSecurityErrorTypes, ErrorInfoWithContext> errInfo = errorsToConsider[0];
                    return new EndpointSecurityErrorInfo(errInfo.Key, errInfo.Value);
                }
            }
        }

        /// <summary>
        /// For sorting based on time in reverse order, i.e. most recent first.
        /// </summary>
        private int Compare(KeyValuePair<EndpointSecurityErrorTypes, ErrorInfoWithContext> x, 
                            KeyValuePair<EndpointSecurityErrorTypes, ErrorInfoWithContext> y)
        {
            // Comparing y against x reverses the default ascending DateTime order.
            return y.Value.TimeOccurred.CompareTo(x.Value.TimeOccurred);                  
        }
        
        /// <summary>
        /// Class to differentiate between the different error messages.
        /// </summary>
        public class ESErrorMessages
        {
            /// <summary>
            /// Returns user defined message which indexes the error type.
            /// </summary>
            /// <param name="errorType">The error object.</param>
            public string this[EndpointSecurityErrorTypes errorType]
            {
                // Returns a fixed string for each type, with no configuration lookup.
                get
                {
                    switch (errorType)
                    {                   
                    case EndpointSecurityErrorTypes.Download:
                        return "Error downloading resource";
                    
                    case EndpointSecurityErrorTypes.CatalogUpdate:
                        return "Error updating catalog file";
                    
                    case EndpointSecurityErrorTypes.InstallSDK:
                        return "Panda installing Panda API (PadminSDK)";
                    
                    case EndpointSecurityErrorTypes.UninstallSDK:
                        return "Panda un-installing Panda API (PadminSDK)";
                    
                    case EndpointSecurityErrorTypes.ThirdPartyAV:
                        return "Error removing third-party AV product";
                    
                    case EndpointSecurityErrorTypes.InstallEndointSecurityProtection:
                        return "Error installing Endpoint Security Protection";
                    
                    case EndpointSecurityErrorTypes.UninstallEndpointSecurityProtection:
                        return "Error un-installing Endpoint Security Protection";
                    
                    case EndpointSecurityErrorTypes.InstallExchangeProtection:
                        return "Error installing Exchange E-mail Protection";
                    
                    case EndpointSecurityErrorTypes.UninstallExchangeProtection:
                        return "Error un-installing Exchange E-mail Protection";
                    
                    case EndpointSecurityErrorTypes.SignatureUpdate:
                        return "Initial Signature update Pending";
                    
                    case EndpointSecurityErrorTypes.SignatureUpdateExchange:
                        return "Signature file update failed for Exchange";
                    
                    case EndpointSecurityErrorTypes.ProfileApplication:
                        return "Error applying profile";
                    
                    case EndpointSecurityErrorTypes.ProfileApplicationExchange:
                        return "Error applying profile for Exchange E-mail Protection";
                    
                    case EndpointSecurityErrorTypes.PandaAPIOrUnknown:
                        return "Panda API or unknown error";
                    
                    // Any value without a case, such as an int cast to the enum, gets this generic
                    // text.
                    default:
                        return "Unknown error";

                    }
                }
            }
        }
    }
}
