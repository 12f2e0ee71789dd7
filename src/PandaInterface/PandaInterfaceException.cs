using System;

namespace PandaInterface
{
    /// <summary>
    /// PandaInterfaceException is used to capture exceptions arising in this library.
    /// 
    /// From this class we can extend the Excetion Codes and exceptions to which we want to provide a level 
    /// of specification.
    /// </summary>
    public class PandaInterfaceException : Exception
    {
        /// <summary>
        /// Set only by the constructor and exposed read-only, so a caught exception always reports
        /// the code it was raised with.
        /// </summary>
        private ExceptionCode code;

        public PandaInterfaceException.ExceptionCode Code
        {
            get { return code; }
        }

        /// <summary>
        /// The message goes to the base Exception, so callers read it from Message.
        /// </summary>
        public PandaInterfaceException(PandaInterfaceException.ExceptionCode code, string message)
            : base(message)
        {
            this.code = code;
        }

        /// <summary>
        /// This enum defines the different kinds of error codes this library triggers
        /// </summary>
        public enum ExceptionCode
        {
            /// <summary>
            /// Raised when the management kit's uninstaller cannot be found.
            /// </summary>
            SDKUninstallerNotFound,
            PandaUninstallerNotFound,
        }
    }
}
